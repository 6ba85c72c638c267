/*
 * Wraps three entry points of the native name library: building an alpha name from a name string,
 * and adding or looking up an end-user ship-to for a screenMMD pointer. The string method passes a
 * NUL-terminated ASCII copy and turns the returned pointer into a managed string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WebServices.Native
{
    internal static class Names
    {
        public static unsafe string MakeAlphaName(string names)
        {
            var nameBytes = new byte[Encoding.ASCII.GetByteCount(names) + 1];
            Encoding.ASCII.GetBytes(names, 0, names.Length, nameBytes, 0);
            fixed (byte* n = &nameBytes[0])
            {
                var result = Native.make_alphaname(n);
                // new string(sbyte*) copies bytes up to the first zero, so the native result must
                // be NUL-terminated. That native buffer is not freed here.
                return new string(result);
            }
        }

        public static void AddEndUserShipTo(IntPtr screenMMD, bool type, ref ulong nameDMA, ulong arDMA)
        {
            // The bool type is sent as 1 or 0. nameDMA is passed by ref, so the native call can
            // change the caller's variable.
            Native.AddEnduserShipto(screenMMD, type ? (ushort)1 : (ushort)0, ref nameDMA, arDMA);
        }

        public static void LookupEnduserShipto(IntPtr screenMMD)
        {
            Native.LookupEnduserShipto(screenMMD);
        }

        private static class Native
        {
            [DllImport("name.dll", CallingConvention = CallingConvention.Cdecl)]
            public unsafe static extern sbyte* make_alphaname(byte* nameS);

            [DllImport("name.dll", CallingConvention = CallingConvention.Cdecl)]
            public unsafe static extern void AddEnduserShipto(IntPtr screenMMD, ushort type, ref ulong nameDMA, ulong arDMA);

            [DllImport("name.dll", CallingConvention = CallingConvention.Cdecl)]
            public unsafe static extern void LookupEnduserShipto(IntPtr screenMMD);
        }
    }
}
