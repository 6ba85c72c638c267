/*
 * Sends a message to the native tile0 outprobe entry point, marshaled as a NUL-terminated ANSI
 * string.
 */
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    internal static class Tile0
    {
        public static void OutProbe(string message)
        {
            Native.outprobe(message);
        }

        private static class Native
        {
            [DllImport("tile0.dll")]
            public static extern void outprobe([MarshalAs(UnmanagedType.LPStr)] string message);
        }
    }
}
