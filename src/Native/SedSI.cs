/*
 * Calls the native FromLotUOMf and returns its double result unchanged. units and cost are passed
 * by pointer, so the native call can change the caller's variables. tum and howpak go in as
 * NUL-terminated ASCII copies.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WebServices.Native
{
    internal static class SedSI
    {
        public static unsafe double FromLotUOMf(ref double units, string tum, ref double cost, ulong lotDMA, IntPtr lotMMD, string howpak)
        {
            var tumBytes = new byte[Encoding.ASCII.GetByteCount(tum) + 1];
            Encoding.ASCII.GetBytes(tum, 0, tum.Length, tumBytes, 0);

            var howBytes = new byte[Encoding.ASCII.GetByteCount(howpak) + 1];
            Encoding.ASCII.GetBytes(howpak, 0, howpak.Length, howBytes, 0);

            // units and cost are ref parameters, so fixed pins the caller's own storage and any
            // native writes land directly in the caller's variables.
            fixed (double* u = &units, c = &cost)
            fixed (byte* t = &tumBytes[0], h = &howBytes[0])
            {
                return Native.FromLotUOMf(u, t, c, lotDMA, lotMMD, h);
            }
        }

        private static class Native
        {
            [DllImport("_sedsi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe double FromLotUOMf(
                double* units,
                byte* tum,
                double* cost,
                ulong lotDMA,
                IntPtr lotMMD,
                byte* howpak);
        }
    }
}
