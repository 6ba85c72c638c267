/*
 * Stand-in for the host ERP's sales-order library (_sedso, and web_list_shipto of get): the dealer
 * entry points that create, read, change, finalize, void and list sales orders, list a customer's
 * ship-tos and end users, list the web's choice lists and assign lots to an order's lines. They
 * work on the SO records of the in-memory store and hand data in and out through MMDs numbered as
 * the plug-in's WebSalesOrderFields. An SO record keeps the text fields under the same numbers,
 * the customer (NAME), items (INVENTORY), end users (END_USER), ship-to (SHIP_TO) and assigned lots
 * (LOTS) as relations, and its state in FLAG_STRING ("0" void, "1" completed, as the OData side
 * reads it). New order numbers come from the "so/number/0" counter. A line's price is the item's
 * list price; when the request asked for another one, popup message 1 is left for the web.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Belrelor
{
    static class SalesOrders
    {
        /// <summary>Popup message left when a line's requested price was replaced by the list price.</summary>
        public const int PriceChangedMessage = 1;

        // MMD numbers (WebSalesOrderFields) that are not kept under the same number on the record.
        const int Number = 1, CustomerField = 3, ShipToField = 4, Finalized = 10, Voided = 11, EndUserField = 12, ItemField = 15, Species = 21, Variety = 22;
        const int Price = 18, CustomKeys = 29, CustomValues = 30;
        // The SO record's relations and its state and lot fields.
        const int Customer = 1, Item = 2, EndUser = 3, ShipTo = 4, Lots = 5, Flags = 31, LotLines = 32, LotQuantities = 33;
        const string VoidFlag = "0", CompletedFlag = "1";

        static readonly int[] headerFields = { 2, 5, 6, 7, 8, 9 };
        static readonly int[] lineFields = { 13, 14, 16, 17, 19, 20, 28 };

        static ManagedMMD Mmd(IntPtr handle) => new ManagedMMD(handle);

        /// <summary>A copy of the stored record at dma when it belongs to file, else null.</summary>
        static StoredRecord Load(ulong dma, short file)
        {
            var handle = RecordStore.Load(dma);
            var record = RecordStore.Buffer(handle);
            RecordStore.Free(handle);
            return record?.File == file ? record : null;
        }

        static StoredRecord OrderAt(ulong dma) => Load(dma, ManagedGlobalDatabases.SALESORDER);

        /// <summary>The open order named by relation 1 of the MMD, or null.</summary>
        static StoredRecord OpenOrder(ManagedMMD mmd)
        {
            var order = OrderAt(mmd.GetRelation(Number));
            return IsOpen(order) ? order : null;
        }

        static string Field(StoredRecord record, int field, int subfield = 1)
        {
            var list = record?.Fields.GetValueOrDefault(field);
            return list != null && subfield <= list.Count ? list[subfield - 1] : "";
        }

        static List<ulong> Relations(StoredRecord record, int field) => record.Relations.GetValueOrDefault(field) ?? new List<ulong>();

        static ulong Save(StoredRecord record)
        {
            var handle = RecordStore.NewBuffer(record.File);
            var buffer = RecordStore.Buffer(handle);
            buffer.Dma = record.Dma;
            foreach (var f in record.Fields) buffer.Fields[f.Key] = new List<string>(f.Value);
            foreach (var r in record.Relations) buffer.Relations[r.Key] = new List<ulong>(r.Value);
            var dma = RecordStore.Save(handle);
            RecordStore.Free(handle);
            return dma;
        }

        static void Clear(IntPtr mmd)
        {
            var buffer = RecordStore.Buffer(mmd);
            buffer?.Fields.Clear();
            buffer?.Relations.Clear();
        }

        static bool HasFlag(StoredRecord order, string flag) => Field(order, Flags).Split(',').Contains(flag);

        static void AddFlag(StoredRecord order, string flag)
        {
            var flags = Field(order, Flags).Split(',', StringSplitOptions.RemoveEmptyEntries).Append(flag);
            order.Fields[Flags] = new List<string> { string.Join(",", flags) };
        }

        static bool IsOpen(StoredRecord order) => order != null && !HasFlag(order, VoidFlag) && !HasFlag(order, CompletedFlag);

        static void SetMessage(int message)
        {
            if (ManagedPWS.Current != null) ManagedPWS.Current.WebPopupMsgID = message;
        }

        /// <summary>The item's list price: UNIT_PRICE (offset 8) in ten-thousandths.</summary>
        static string ListPrice(ulong itemDma)
        {
            var handle = RecordStore.Load(itemDma);
            var price = new ManagedMMD(handle).GetFixedFieldDouble(8) / 10000.0;
            RecordStore.Free(handle);
            return price.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the MMD's lines (one per entry of its item relation) to the order. False, and
        /// nothing added, when a line names no known item.
        /// </summary>
        static bool AddLines(ManagedMMD mmd, StoredRecord order)
        {
            var count = mmd.RelationCount(ItemField);
            var items = Enumerable.Range(1, count).Select(i => mmd.GetRelation(ItemField, i)).ToList();
            if (items.Any(dma => Load(dma, ManagedGlobalDatabases.INVENTORY) == null)) return false;
            var message = 0;
            for (var i = 1; i <= count; i++)
            {
                var line = Relations(order, Item).Count + 1;
                Put(order.Relations, Item, line, items[i - 1]);
                Put(order.Relations, EndUser, line, mmd.GetRelation(EndUserField, i));
                foreach (var field in lineFields) Put(order.Fields, field, line, mmd.GetFieldString(field, i));
                var price = ListPrice(items[i - 1]);
                var asked = mmd.GetFieldString(Price, i);
                if (asked.Length > 0 && asked != price) message = PriceChangedMessage;
                Put(order.Fields, Price, line, price);
            }
            SetMessage(message);
            return true;
        }

        static void Put<T>(Dictionary<int, List<T>> lists, int field, int subfield, T value)
        {
            if (!lists.TryGetValue(field, out var list)) lists[field] = list = new List<T>();
            while (list.Count < subfield) list.Add(default(T) is null ? (T)(object)"" : default);
            list[subfield - 1] = value;
        }

        static void SetHeader(ManagedMMD mmd, StoredRecord order)
        {
            foreach (var field in headerFields) order.Fields[field] = new List<string> { mmd.GetFieldString(field) };
            order.Relations[Customer] = new List<ulong> { mmd.GetRelation(CustomerField) };
            order.Relations[ShipTo] = new List<ulong> { mmd.GetRelation(ShipToField) };
        }

        static void ClearLines(StoredRecord order)
        {
            foreach (var field in lineFields.Append(Price).Append(LotLines).Append(LotQuantities)) order.Fields.Remove(field);
            foreach (var field in new[] { Item, EndUser, Lots }) order.Relations.Remove(field);
        }

        /// <summary>Writes the order into the MMD as the plug-in reads it, replacing what it held.</summary>
        static void Fill(IntPtr handle, StoredRecord order)
        {
            Clear(handle);
            var mmd = Mmd(handle);
            mmd.PutField(Number, 0, Field(order, Number));
            mmd.PutRelation(Number, 0, order.Dma);
            foreach (var field in headerFields) mmd.PutField(field, 0, Field(order, field));
            var customer = Relations(order, Customer).FirstOrDefault();
            mmd.PutRelation(CustomerField, 0, customer);
            mmd.PutField(CustomerField, 0, Field(Load(customer, ManagedGlobalDatabases.NAME), 1));
            var shipTo = Relations(order, ShipTo).FirstOrDefault();
            mmd.PutRelation(ShipToField, 0, shipTo);
            mmd.PutField(ShipToField, 0, Field(Load(shipTo, ManagedGlobalDatabases.NAME), 1));
            mmd.PutField(Finalized, 0, HasFlag(order, CompletedFlag) ? "1" : "0");
            mmd.PutField(Voided, 0, HasFlag(order, VoidFlag) ? "1" : "0");
            var keys = order.Fields.GetValueOrDefault(CustomKeys) ?? new List<string>();
            for (var i = 1; i <= keys.Count; i++)
            {
                mmd.PutField(CustomKeys, i, keys[i - 1]);
                mmd.PutField(CustomValues, i, Field(order, CustomValues, i));
            }
            var items = Relations(order, Item);
            for (var i = 1; i <= items.Count; i++)
            {
                var item = Load(items[i - 1], ManagedGlobalDatabases.INVENTORY);
                mmd.PutRelation(ItemField, i, items[i - 1]);
                mmd.PutField(ItemField, i, Field(item, 1));
                mmd.PutField(Species, i, Field(item, 2));
                mmd.PutField(Variety, i, Field(item, 3));
                var endUser = Relations(order, EndUser).ElementAtOrDefault(i - 1);
                mmd.PutRelation(EndUserField, i, endUser);
                mmd.PutField(EndUserField, i, Field(Load(endUser, ManagedGlobalDatabases.NAME), 1));
                foreach (var field in lineFields.Append(Price)) mmd.PutField(field, i, Field(order, field, i));
            }
        }

        static List<StoredRecord> Orders() => RecordStore.RecordsOf(ManagedGlobalDatabases.SALESORDER);

        static bool Exists(string number) => Orders().Any(o => string.Equals(Field(o, Number), number, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>The next free number of the "so/number/0" counter, which moves past it.</summary>
        static string NextNumber()
        {
            const string counter = "so/number/0";
            string number;
            do
            {
                number = HostDatabase.GetCounter(counter) ?? "SO1";
                HostDatabase.PutCounter(counter, NativeHost.NextDocument(number));
            }
            while (Exists(number));
            return number;
        }

        /// <summary>0 created, 1 refused (no such customer or item), 2 the number is taken.</summary>
        [UnmanagedCallersOnly]
        internal static int Create(IntPtr mmd)
        {
            var input = Mmd(mmd);
            if (Load(input.GetRelation(CustomerField), ManagedGlobalDatabases.NAME) == null) return 1;
            var number = input.GetFieldString(Number);
            if (number.Length > 0 && Exists(number)) return 2;
            var order = new StoredRecord { File = ManagedGlobalDatabases.SALESORDER };
            SetHeader(input, order);
            var keys = input.GetSubfieldArray(CustomKeys);
            order.Fields[CustomKeys] = keys.ToList();
            order.Fields[CustomValues] = Enumerable.Range(1, keys.Length).Select(i => input.GetFieldString(CustomValues, i)).ToList();
            if (!AddLines(input, order)) return 1;
            order.Fields[Number] = new List<string> { number.Length > 0 ? number : NextNumber() };
            order.Dma = Save(order);
            Fill(mmd, order);
            return 0;
        }

        /// <summary>Relation 2 names the order.</summary>
        [UnmanagedCallersOnly]
        internal static int Get(IntPtr mmd)
        {
            var order = OrderAt(Mmd(mmd).GetRelation(2));
            if (order == null) return 0;
            Fill(mmd, order);
            return 1;
        }

        /// <summary>Replaces the header and lines of an open order (relation 1); custom data and state stay.</summary>
        [UnmanagedCallersOnly]
        internal static int Update(IntPtr mmd)
        {
            var input = Mmd(mmd);
            var order = OpenOrder(input);
            if (order == null) return 0;
            SetHeader(input, order);
            ClearLines(order);
            if (!AddLines(input, order)) return 0;
            Save(order);
            Fill(mmd, order);
            return 1;
        }

        /// <summary>Appends lines to an open order (relation 1).</summary>
        [UnmanagedCallersOnly]
        internal static int AddLineItems(IntPtr mmd)
        {
            var input = Mmd(mmd);
            var order = OpenOrder(input);
            if (order == null || !AddLines(input, order)) return 0;
            Save(order);
            return 1;
        }

        [UnmanagedCallersOnly]
        internal static int Finalize(ulong orderDma, int flag)
        {
            var order = OrderAt(orderDma);
            if (!IsOpen(order)) return 0;
            AddFlag(order, CompletedFlag);
            Save(order);
            return 1;
        }

        /// <summary>Relation 1 holds the AR, 0 and the order; an order is voided once.</summary>
        [UnmanagedCallersOnly]
        internal static int Void(IntPtr mmd)
        {
            var order = OrderAt(Mmd(mmd).GetRelation(1, 3));
            if (order == null || HasFlag(order, VoidFlag)) return 0;
            AddFlag(order, VoidFlag);
            Save(order);
            return 1;
        }

        /// <summary>Relation 1 names the customer on the way in and lists its orders on the way out.</summary>
        [UnmanagedCallersOnly]
        internal static int ListOrders(IntPtr mmd)
        {
            var name = Mmd(mmd).GetRelation(1, 1);
            if (Load(name, ManagedGlobalDatabases.NAME) == null) return 0;
            Clear(mmd);
            var list = Mmd(mmd);
            var k = 0;
            foreach (var order in Orders().Where(o => Relations(o, Customer).FirstOrDefault() == name))
            {
                k++;
                list.AddRelation(1, 0, order.Dma);
                list.PutField(1, k, Field(order, Number));
                list.PutField(2, k, Field(order, 2));
                list.PutField(3, k, HasFlag(order, CompletedFlag) ? "1" : "0");
                list.PutField(4, k, HasFlag(order, VoidFlag) ? "1" : "0");
            }
            return 1;
        }

        /// <summary>The names that an AR record (relation 1 of the MMD) relates in field: relation and fields 2 to 9.</summary>
        static int ListNames(IntPtr mmd, int field)
        {
            var ar = Load(Mmd(mmd).GetRelation(1), ManagedGlobalDatabases.AR);
            if (ar == null) return 0;
            var list = Mmd(mmd);
            var k = 0;
            foreach (var dma in Relations(ar, field))
            {
                var name = Load(dma, ManagedGlobalDatabases.NAME);
                if (name == null) continue;
                k++;
                list.PutRelation(2, k, dma);
                var values = new[] { Field(name, 1), Field(name, 2), Field(name, 9), Field(name, 4), Field(name, 4, 2), Field(name, 5), Field(name, 6), Field(name, 7) };
                for (var f = 0; f < values.Length; f++) list.PutField(f + 2, k, values[f]);
            }
            return 1;
        }

        [UnmanagedCallersOnly]
        internal static int ListShipTos(IntPtr mmd) => ListNames(mmd, 2);

        [UnmanagedCallersOnly]
        internal static int ListEndUsers(IntPtr mmd) => ListNames(mmd, 13);

        /// <summary>The web's choice lists: each "LIST name=a|b" preference gives field 1 the name and field 4 the choices.</summary>
        [UnmanagedCallersOnly]
        internal static int ListAll(IntPtr mmd)
        {
            var list = Mmd(mmd);
            var k = 0;
            foreach (var (name, value) in HostSettings.Named("LIST "))
            {
                k++;
                list.PutField(1, k, name);
                list.PutField(4, k, value);
            }
            return 1;
        }

        /// <summary>Ten-thousandths of a lot's unit that orders other than except, and not void, hold of the lot.</summary>
        public static double Committed(ulong lotDma, ulong except = 0)
        {
            return Orders().Where(o => o.Dma != except && !HasFlag(o, VoidFlag))
                .Sum(o => Relations(o, Lots).Select((lot, k) => lot == lotDma ? double.Parse(Field(o, LotQuantities, k + 1), CultureInfo.InvariantCulture) : 0).Sum());
        }

        /// <summary>
        /// Assigns the order's lines the quantity they need from the item's lots that are not held
        /// (no lot flags), first lot first. An item sold by weight ("L") needs the weight in its
        /// HOW_SOLD per unit ordered; a lot in another weight unit is converted (Lots.Factor), and
        /// what it gives is kept in the lot's unit. 0 all covered, 1 some lines short (field 1, relation 1 the
        /// item, relation 2 the line, field 2 the units missing), 3 the order is void, 4 no such order.
        /// </summary>
        [UnmanagedCallersOnly]
        internal static int AddLots(ulong soDma, IntPtr resultsMmd)
        {
            var order = OrderAt(soDma);
            if (order == null) return 4;
            if (HasFlag(order, VoidFlag)) return 3;
            order.Relations.Remove(Lots);
            order.Fields.Remove(LotLines);
            order.Fields.Remove(LotQuantities);
            var results = Mmd(resultsMmd);
            var missing = 0;
            var items = Relations(order, Item);
            for (var line = 1; line <= items.Count; line++)
            {
                var item = Load(items[line - 1], ManagedGlobalDatabases.INVENTORY);
                var match = Regex.Match(Field(item, 28), "[0-9]*\\.?[0-9]+");
                var weight = Field(item, 71) == "L" && match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 1.0;
                var needed = double.Parse("0" + Field(order, 13, line), CultureInfo.InvariantCulture) * weight * 10000.0;
                foreach (var lotDma in Relations(item, 1))
                {
                    var lot = Load(lotDma, ManagedGlobalDatabases.LOT);
                    if (needed <= 0 || lot == null || Field(lot, 113).Length > 0) continue;
                    var handle = RecordStore.Load(lotDma);
                    var factor = Belrelor.Lots.Factor(lot, Field(item, 71));
                    var available = (new ManagedMMD(handle).GetFixedField64(-8) - Committed(lotDma, soDma)) * factor;
                    RecordStore.Free(handle);
                    var taken = Math.Min(needed, available);
                    if (taken <= 0) continue;
                    var k = Relations(order, Lots).Count + 1;
                    Put(order.Relations, Lots, k, lotDma);
                    Put(order.Fields, LotLines, k, line.ToString(CultureInfo.InvariantCulture));
                    Put(order.Fields, LotQuantities, k, (taken / factor).ToString(CultureInfo.InvariantCulture));
                    needed -= taken;
                }
                if (needed > 0)
                {
                    missing++;
                    results.PutField(1, missing, Field(item, 1));
                    results.PutRelation(1, missing, items[line - 1]);
                    results.PutRelation(2, missing, (ulong)line);
                    results.PutField(2, missing, (needed / 10000.0 / weight).ToString(CultureInfo.InvariantCulture));
                }
            }
            Save(order);
            return missing > 0 ? 1 : 0;
        }
    }
}
