/*
 * Wraps the native sales order library for dealer operations: creating, getting, updating, voiding
 * and listing orders, adding line items, adding lots and finalizing. Each wrapper passes its
 * argument's Native value, or for finalizing an order address and a flag, straight to the native
 * entry point. It returns the result unchanged: an int from create and add lots, and a bool from
 * the rest.
 */
using System;
using System.Runtime.InteropServices;

namespace WebServices.Native
{
    internal static class SedSO
    {
        /// <summary>
        /// The native int is returned as it is, and no meaning is given to its values here.
        /// </summary>
        public static int AddLotsToWebSalesorder(ulong soDMA, Belrelor.ManagedMMD resultsMMD)
        {
            return Native.AddLotsToWebSalesorder(soDMA, resultsMMD.Native);
        }


        /// <summary>
        /// This binds to dealer_create_salesorder2 and passes its int result back without decoding
        /// it.
        /// </summary>
        public static int DealerCreateSalesorder(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_create_salesorder2(mmd.Native);
        }

        public static bool DealerGetSalesorder(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_get_salesorder(mmd.Native);
        }

        public static bool DealerUpdateSalesorder(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_update_salesorder(mmd.Native);
        }

        /// <summary>
        /// Unlike the other dealer calls, this one takes the order address directly instead of an
        /// MMD.
        /// </summary>
        public static bool DealerFinalizeSalesorder(ulong orderDMA, bool flag)
        {
            return Native.dealer_finalize_salesorder(orderDMA, flag);
        }

        public static bool DealerVoidSalesorder(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_void_salesorder(mmd.Native);
        }

        public static bool DealerAddLineItems(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_add_line_items(mmd.Native);
        }

        public static bool DealerListAll(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_list_all(mmd.Native);
        }

        public static bool DealerListEndusers(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_list_endusers(mmd.Native);
        }

        public static bool DealerListSalesOrders(Belrelor.ManagedMMD mmd)
        {
            return Native.dealer_list_salesorders(mmd.Native);
        }

        /// <summary>
        /// The bool returns use default marshaling, which reads a 4-byte Win32 BOOL, so any nonzero
        /// native int counts as true. The bool flag argument goes out as that same 4-byte form.
        /// </summary>
        private static class Native
        {
            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int AddLotsToWebSalesorder(ulong soDMA, IntPtr resultsMMD);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int dealer_create_salesorder2(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_get_salesorder(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_update_salesorder(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_finalize_salesorder(ulong orderDMA, bool flag);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_void_salesorder(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_add_line_items(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_list_all(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_list_endusers(IntPtr mmd);

            [DllImport("_sedso.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool dealer_list_salesorders(IntPtr mmd);

        }

    }
}
