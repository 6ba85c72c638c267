/*
 * Stand-in for the host ERP's seed-inventory libraries: get_lot_committedf (_sedinv) and
 * FromLotUOMf (_sedsi). A lot's quantity is kept in ten-thousandths of the lot's own unit, its
 * field 71 (UOM, as on the item), or of the item's unit when the lot names none. What is committed
 * of a lot is what the sales orders of the store hold of it (SalesOrders.Committed). Units convert
 * between the weights L (pounds) and K (kilograms); other units are taken as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Belrelor
{
    static unsafe class Lots
    {
        static readonly Dictionary<string, double> pounds = new Dictionary<string, double> { ["L"] = 1.0, ["K"] = 2.20462262185 };

        /// <summary>Units of tum in one unit of the lot.</summary>
        internal static double Factor(StoredRecord lot, string tum)
        {
            var unit = lot?.Fields.GetValueOrDefault(71)?.FirstOrDefault() ?? "";
            return pounds.TryGetValue(unit, out var from) && pounds.TryGetValue(tum, out var to) ? from / to : 1.0;
        }

        /// <summary>The lot is lotDMA, or the record in lotMMD when lotDMA is 0; only committed is answered.</summary>
        [UnmanagedCallersOnly]
        internal static void Committed(ulong lotDma, IntPtr lotMmd, double* committed, double* expected, sbyte* tu, sbyte* howpak,
            sbyte* howpakArray, double* howpakQty, sbyte* expHowpakArray, double* expHowpakQty, double* rejected, double* nosale, byte* expLocation)
        {
            *committed = SalesOrders.Committed(lotDma != 0 ? lotDma : RecordStore.Buffer(lotMmd)?.Dma ?? 0);
        }

        /// <summary>Turns units of the lot (lotMMD, else lotDMA) into units of tum, and the cost per unit with them.</summary>
        [UnmanagedCallersOnly]
        internal static double FromLotUom(double* units, byte* tum, double* cost, ulong lotDma, IntPtr lotMmd, byte* howpak)
        {
            var handle = lotMmd != IntPtr.Zero ? IntPtr.Zero : RecordStore.Load(lotDma);
            var factor = Factor(RecordStore.Buffer(lotMmd != IntPtr.Zero ? lotMmd : handle), NativeHost.Text(tum));
            RecordStore.Free(handle);
            *units *= factor;
            *cost /= factor;
            return *units;
        }
    }
}
