/*
 * Searches native B-tree indexes and copies record data into caller buffers through Record.dll.
 * The string overloads of IndexBest and IndexExact build a NUL-terminated ASCII key. The byte[]
 * overloads and IndexStep pin the caller's array as it is, so that array must not be empty and
 * must already hold any terminator the native side needs. The searches return the native 64-bit
 * result unchanged. Sumin copies size bytes from address dma into destination.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    internal static class Record
    {
        public static unsafe ulong IndexBest(ushort dbcur, IntPtr handle, string key)
        {
            // The buffer is sized by key.Length rather than the encoded count. ASCII writes one
            // byte per char, so the last byte stays zero as the terminator.
            var keyBytes = new byte[key.Length + 1];
            Encoding.ASCII.GetBytes(key, 0, key.Length, keyBytes, 0);
            fixed (byte* k = &keyBytes[0])
            {
                return Native.ixbest(dbcur, handle, k);
            }
        }

        public static unsafe ulong IndexBest(ushort dbcur, IntPtr handle, byte[] key)
        {
            // &key[0] throws IndexOutOfRangeException on an empty array and NullReferenceException
            // on null.
            fixed (byte* k = &key[0])
            {
                return Native.ixbest(dbcur, handle, k);
            }
        }

        public static unsafe ulong IndexExact(ushort dbcur, IntPtr handle, string key)
        {
            var keyBytes = new byte[key.Length + 1];
            Encoding.ASCII.GetBytes(key, 0, key.Length, keyBytes, 0);
            fixed (byte* k = &keyBytes[0])
            {
                return Native.ixexac(dbcur, handle, k);
            }
        }

        public static unsafe ulong IndexExact(ushort dbcur, IntPtr handle, byte[] key)
        {
            fixed (byte* k = &key[0])
            {
                return Native.ixexac(dbcur, handle, k);
            }
        }

        /// <summary>
        /// The sign of step is passed straight through to the native call, which picks the
        /// direction from it.
        /// </summary>
        public static unsafe ulong IndexStep(ushort dbcur, IntPtr handle, byte[] key, short step)
        {
            fixed (byte* k = &key[0])
            {
                return Native.ixstep(dbcur, handle, k, step);
            }
        }

        /// <summary>
        /// destination must point to at least size writable bytes, and nothing here checks that.
        /// </summary>
        public static unsafe void Sumin(ushort dbcur, ulong dma, uint size, IntPtr destination)
        {
            Native.sumin(dbcur, dma, size, (byte*)destination.ToPointer());
        }

        /// <summary>
        /// This class is public so that MasterListElement can call sumin directly with a pointer to
        /// its struct.
        /// </summary>
        public static class Native
        {
            // PURPOSE:Locate an exact match
            [DllImport("Record.dll")]
            public extern static unsafe ulong ixexac(ushort dbcur, IntPtr handle, byte* key);

            // PURPOSE:Best match search 
            [DllImport("Record.dll")]
            public extern static unsafe ulong ixbest(ushort dbcur, IntPtr handle, byte* key);

            // PURPOSE: Single step forward/backward on a Btree
            [DllImport("Record.dll")]
            public extern static unsafe ulong ixstep(ushort dbcur, IntPtr handle, byte* key, short step);

            //PURPOSE: Moves data from BELRELOR to user buffer 
            [DllImport("Record.dll", CallingConvention = CallingConvention.Cdecl)]
            public extern static unsafe byte* sumin(ushort handle, ulong pos, uint bytes, byte* buffer);
        }
    }
}
