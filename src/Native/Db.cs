/*
 * Exposes the native get_thread_dbcur routine from db.dll, returning its 16-bit result unchanged.
 */
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    static class Db
    {
        public static ushort GetThreadDbCur()
        {
            return Native.get_thread_dbcur();
        }

        static class Native
        {
            /// <summary>
            /// Called with the stdcall convention, unlike the cdecl imports in the other native
            /// wrappers.
            /// </summary>
            [DllImport("db.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern ushort get_thread_dbcur();
        }
    }
}
