/*
 * Reads a 32-byte master list record at a given address straight into a struct made of three
 * addresses, a size and two 16-bit values.
 */
namespace WebServices.Native
{
    internal struct MasterListElement
    {
        public ulong ML_fwdDMA;
        public ulong ML_bwdDMA;
        public ulong ML_rcdDMA;
        public uint ML_rcdsiz;
        public ushort ML_id;
        public ushort ML_spare;

        public static unsafe MasterListElement GetMLE(int dbcur, ulong dma)
        {
            var mle = new MasterListElement();
            // The count of 32 matches the struct's sequential layout: 3×8 + 4 + 2 + 2 bytes.
            Record.Native.sumin((ushort)dbcur, dma, 32u, (byte*)&mle);
            return mle;
        }
    }
}
