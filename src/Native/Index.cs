/*
 * Opens an index through the native index library and returns its handle as an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    internal static class Index
    {
        /// <summary>
        /// dadID is passed as the native filnum argument.
        /// </summary>
        public static IntPtr OpenIndex(ushort dbcur, ushort dadID, ushort indexNumber)
        {
            return Native.ixopen(dbcur, dadID, indexNumber);
        }

        public static class Native
        {
            [DllImport("index.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ixopen(ushort dbcur, ushort filnum, ushort ixnum);
        }
    }
}
