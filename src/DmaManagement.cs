/*
 * Looks up stored record addresses in the native database: a name record's linked address through
 * its MMD, and order, name and inventory addresses by key through native index calls. The three
 * key lookups share one pattern. A null or empty ID returns 0. Otherwise the ID is copied as ASCII
 * into a zero-filled buffer of at least 40 bytes, and that buffer is pinned and passed with the
 * index handle taken from pws.dbapl.
 */
using Belrelor;
using System;
using System.Linq;
using System.Text;
using WebServices.Models;
using static WebServices.Native.Record;

namespace WebServices
{
    /// <summary>
    /// The database that AR records are read from and saved to.
    /// </summary>
    enum DmaType : ushort
    {
        AR = 1
    }

    static class DmaManagement
    {
        public static UInt64 GetARDMA(ManagedPWS pws, UInt64 nameDMA)
        {
            ManagedMMD mmdAR = ManagedMMD.GetMMD(pws.dbapl, nameDMA);
            var ardma = mmdAR.GetRelation(1, 0);
            // The native MMD is freed before returning, so only the UInt64 relation value leaves
            // the method.
            ManagedMMD.FreeMMD(mmdAR.Native);
            return ardma;
        }


        public static UInt64 GetOrderDMA(ManagedPWS pws, string orderID)
        {
            if (string.IsNullOrEmpty(orderID))
                return 0;

            // At least one byte after the ID stays zero, so the key is zero-terminated; "SO123"
            // fills bytes 0 to 4 and leaves bytes 5 to 39 zero. Characters outside ASCII are
            // written as '?'.
            var orderKeyBytes = new byte[Math.Max(40, orderID.Length + 1)];
            Encoding.ASCII.GetBytes(orderID, 0, orderID.Length, orderKeyBytes, 0);

            var apl = pws.dbapl;
            unsafe
            {
                fixed (byte* pByte = &orderKeyBytes[0])
                {
                    return Native.Record.Native.ixexac(apl, ManagedGlobalDatabases.SalesOrderIx1(apl).Native, pByte);
                }
            }
        }

        public static UInt64 GetNameDMA(ManagedPWS pws, string nameID)
        {
            if (string.IsNullOrEmpty(nameID))
                return 0;

            var nameKeyBytes = new byte[Math.Max(40, nameID.Length + 1)];
            Encoding.ASCII.GetBytes(nameID, 0, nameID.Length, nameKeyBytes, 0);

            var apl = pws.dbapl;
            unsafe
            {
                fixed (byte* pByte = &nameKeyBytes[0])
                {
                    // Uses ixbest where the order and inventory lookups use ixexac; the native
                    // result is returned unchanged.
                    return Native.Record.Native.ixbest(apl, ManagedGlobalDatabases.NameIx1(apl).Native, pByte);
                }
            }
        }

        public static UInt64 GetInventoryItemDMA(ManagedPWS pws, string inventoryItemID)
        {
            if (string.IsNullOrEmpty(inventoryItemID))
                return 0;

            var inventoryKeyBytes = new byte[Math.Max(40, inventoryItemID.Length + 1)];
            Encoding.ASCII.GetBytes(inventoryItemID, 0, inventoryItemID.Length, inventoryKeyBytes, 0);

            var apl = pws.dbapl;
            unsafe
            {
                fixed (byte* pByte = &inventoryKeyBytes[0])
                {
                    return Native.Record.Native.ixexac(apl, ManagedGlobalDatabases.InventoryIx1(apl).Native, pByte);
                }
            }
        }
    }
}
