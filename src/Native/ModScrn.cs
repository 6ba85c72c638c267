/*
 * Reads and writes a counter value through the native Modscrn library, identified by a screen
 * name, prompt label, subfield and value ID pointer. Both methods copy the strings into
 * NUL-terminated ASCII buffers and pin them with fixed, so the native code gets stable addresses.
 * The value travels in a 200-byte buffer. Put turns a nonzero native result into true. Get returns
 * the text left in that buffer, up to its first zero byte.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WebServices.Native
{
    internal static class ModScrn
    {
        public static unsafe bool PutModscreenCounter(ushort dbcur, string screenName, string promptLabel, int subfield, IntPtr valueID, string value)
        {

            // The fixed 200 bytes give the native side room to write. A value longer than 200
            // ASCII bytes makes GetBytes throw.
            var recordNumBytes = new byte[200];
            Encoding.ASCII.GetBytes(value, 0, value.Length, recordNumBytes, 0);

            // The one extra byte stays zero and becomes the native string terminator.
            var screenNameBytes = new byte[Encoding.ASCII.GetByteCount(screenName) + 1];
            Encoding.ASCII.GetBytes(screenName, 0, screenName.Length, screenNameBytes, 0);

            var promptLabelBytes = new byte[Encoding.ASCII.GetByteCount(promptLabel) + 1];
            Encoding.ASCII.GetBytes(promptLabel, 0, promptLabel.Length, promptLabelBytes, 0);

            fixed (byte* screenBytes = &screenNameBytes[0])
            fixed (byte* promptBytes = &promptLabelBytes[0])
            fixed (byte* valueBytes = &recordNumBytes[0])
            {
                // subfield is narrowed to ushort to fit the native signature, and valueID is
                // passed as a raw pointer.
                var res = Native.PutModscreenCounter(dbcur, screenBytes, promptBytes, (ushort)subfield, (byte*)valueID.ToPointer(), valueBytes);
                return res != 0;
            }

        }

        public static unsafe string GetModscreenCounter(ushort dbcur, string screenName, string promptLabel, int subfield, IntPtr valueID, string value)
        {
            var screenNameBytes = new byte[Encoding.ASCII.GetByteCount(screenName) + 1];
            Encoding.ASCII.GetBytes(screenName, 0, screenName.Length, screenNameBytes, 0);

            var promptLabelBytes = new byte[Encoding.ASCII.GetByteCount(promptLabel) + 1];
            Encoding.ASCII.GetBytes(promptLabel, 0, promptLabel.Length, promptLabelBytes, 0);

            var recordNumBytes = new byte[200];
            Encoding.ASCII.GetBytes(value, 0, value.Length, recordNumBytes, 0);

            fixed (byte* screenBytes = &screenNameBytes[0])
            fixed (byte* promptBytes = &promptLabelBytes[0])
            fixed (byte* valueBytes = &recordNumBytes[0])
            {
                // The returned pointer is ignored and the result is read back from valueBytes, so
                // if the call writes nothing, the input value comes back.
                Native.GetModscreenCounter(dbcur, screenBytes, promptBytes, (ushort)subfield, (byte*)valueID.ToPointer(), valueBytes);
                return Encoding.ASCII.GetString(recordNumBytes, 0, Helpers.Strlen(recordNumBytes));
            }
        }

        private static class Native
        {
            /// <summary>
            /// No calling convention is given here, so the platform default applies, unlike the
            /// Cdecl Get entry point.
            /// </summary>
            [DllImport("Modscrn.dll")]
            public unsafe static extern ushort PutModscreenCounter(ushort dbcur, byte* screenname, byte* promptlabel, ushort subfield, byte* valueID, byte* value);

            [DllImport("Modscrn.dll", CallingConvention = CallingConvention.Cdecl)]
            public unsafe static extern byte* GetModscreenCounter(ushort dbcur, byte* screenname, byte* promptlabel, ushort subfield, byte* valueID, byte* value);
        }
    }
}
