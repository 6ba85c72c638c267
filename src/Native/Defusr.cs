/*
 * Reads a user preference through the native Defusr library, passing the token as a
 * zero-terminated ASCII string and copying the answer out of a fixed stack buffer. The struct lays
 * out the privilege block the native GetPriv call fills in.
 */
using System.Runtime.InteropServices;
using System.Text;
using WebServices.Models;

namespace WebServices.Native
{
    class Defusr
    {
        /// <summary>
        /// Sequential layout with fixed arrays matches the native block byte for byte: 100 signed
        /// bytes, then 4 uints, then 32 ushorts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        unsafe struct ModsPrivsNative
        {
            public fixed sbyte apl[100];
            public fixed uint mods[4];
            public fixed ushort privs[32];
        }

        static class Native
        {
            [DllImport("Defusr.dll", CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool GetPriv([MarshalAs(UnmanagedType.LPStr)] string userName,
                [MarshalAs(UnmanagedType.LPStr)] string password, out ModsPrivsNative modsPrivsNative);

            [DllImport("Defusr.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe byte* get_pref(nint defaults, short subfield, byte* token, byte* pref);
        }

        /// <summary>
        /// Fills modsPrivs from the native block when the user name and password are accepted:
        /// apl up to its first zero byte, mods[0] and mods[1] as the main and secondary modules,
        /// and each of the 32 privilege slots. On refusal modsPrivs is null.
        /// </summary>
        public static unsafe bool GetPriv(string userName, string password, out ModsPrivs modsPrivs)
        {
            if (!Native.GetPriv(userName, password, out var privsNative))
            {
                modsPrivs = null;
                return false;
            }

            modsPrivs = new ModsPrivs
            {
                Apl = Encoding.ASCII.GetString((byte*)privsNative.apl, Helpers.Strlen((byte*)privsNative.apl, 100)),
                MainModules = (PrimaryModules)privsNative.mods[0],
                SecondaryModules = (SecondaryModules)privsNative.mods[1]
            };
            for (var i = 0; i < modsPrivs.Privs.Length; i++)
            {
                modsPrivs.Privs[i] = (Privileges)privsNative.privs[i];
            }
            return true;
        }

        public static unsafe string GetPref(nint defaults, short subfield, string token)
        {
            // The native routine writes the preference into this 100-byte buffer, so it must not
            // write more than that.
            byte* val = stackalloc byte[100];
            // The extra byte stays zero from array creation and terminates the string for the
            // native side.
            byte[] tkn = new byte[Encoding.ASCII.GetByteCount(token) + 1];
            Encoding.ASCII.GetBytes(token, 0, token.Length, tkn, 0);
            // The array is pinned only while the native call runs.
            fixed (byte* p = &tkn[0])
            {
                Native.get_pref(defaults, subfield, p, val);
            }

            // Only the text left in the buffer is used; the pointer get_pref returns is ignored,
            // and a zero length gives an empty string.
            var l = Helpers.Strlen(val, 100);
            return l > 0 ? Encoding.ASCII.GetString(val, l) : "";
        }
    }
}
