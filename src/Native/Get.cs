/*
 * Wraps the native web_list_shipto routine, passing it the raw native pointer held by a ManagedMMD
 * and returning its success flag.
 */
using System;
using System.Runtime.InteropServices;
using Belrelor;

namespace WebServices.Native
{
    static class Get
    {
        public static bool WebListShipto(Belrelor.ManagedMMD screenMMD)
        {
            return Native.web_list_shipto(screenMMD.Native);
        }

        static class Native
        {
            /// <summary>
            /// With no MarshalAs, the bool result is marshaled as a 4-byte Win32 BOOL.
            /// </summary>
            [DllImport("get.dll", CallingConvention=CallingConvention.Cdecl)]
            public static extern bool web_list_shipto(IntPtr screenMMD);
        }
    }
}
