/*
 * Asks the native seed inventory library how much of a lot is committed, giving it the lotMMD
 * pointer and a pointer to the output double.
 */
using System;
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    internal static class SedInv
    {
        public static unsafe void GetLotCommitted(IntPtr lotMMD, out double committed)
        {
            // Pinning the out parameter hands the native code a pointer straight to the caller's
            // variable.
            fixed (double* lc = &committed)
            {
                // The lot address is 0 and every other output pointer is null, so the lot is given
                // only through lotMMD.
                Native.get_lot_committedf(0, lotMMD, lc, null, null, null, null, null, null, null, null, null, null);
            }

        }

        private static class Native
        {
            [DllImport("_sedinv.dll")]
            public static extern unsafe void get_lot_committedf(
                ulong lotDMA,
                IntPtr lotMMD,
                double* committed,
                double* expected,
                sbyte* tu,
                sbyte* howpak,
                sbyte* HowpakArray,
                double* HowpakQty,
                sbyte* expHowpakArray,
                double* expHowpakQty,
                double* rejected,
                double* nosale,
                byte* expLocation);
        }
    }
}
