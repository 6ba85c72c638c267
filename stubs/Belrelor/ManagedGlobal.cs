/*
 * Stand-in for the host ERP's global database descriptors: the files the plug-in writes to and the
 * indexes it searches, each given as a ManagedMMD whose Native is the file number or the index
 * handle. StationIdP points at this station's id as a zero-terminated string.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrelor
{
    public static class ManagedGlobalDatabases
    {
        public const short NAME = 1, AR = 2, INVENTORY = 3, LOT = 4, SALESORDER = 5, IMAGE = 6, PURCHASEINVOICE = 7;

        /// <summary>An index handle names its file and index number: file * 256 + index.</summary>
        public static IntPtr IndexHandle(short file, ushort index) => new IntPtr(file * 256 + index);

        public static ManagedMMD NameFile(int db) => new ManagedMMD(new IntPtr(NAME));
        public static ManagedMMD ArFile(int db) => new ManagedMMD(new IntPtr(AR));
        public static ManagedMMD ImageFile(int db) => new ManagedMMD(new IntPtr(IMAGE));
        public static ManagedMMD NameIx1(int db) => new ManagedMMD(IndexHandle(NAME, 1));
        public static ManagedMMD ArIx1(int db) => new ManagedMMD(IndexHandle(AR, 1));
        public static ManagedMMD SalesOrderIx1(int db) => new ManagedMMD(IndexHandle(SALESORDER, 1));
        public static ManagedMMD InventoryIx1(int db) => new ManagedMMD(IndexHandle(INVENTORY, 1));
        public static ManagedMMD PurchaseInvoiceIx1(int db) => new ManagedMMD(IndexHandle(PURCHASEINVOICE, 1));
        public static ManagedMMD InventoryIx9(int db) => new ManagedMMD(IndexHandle(INVENTORY, 9));
    }

    public static class ManagedGlobal
    {
        static IntPtr stationIdP;

        public static string StationId { get; set; } = "1";

        public static IntPtr StationIdP
        {
            get
            {
                if (stationIdP == IntPtr.Zero) stationIdP = Marshal.StringToHGlobalAnsi(StationId);
                return stationIdP;
            }
        }
    }
}
