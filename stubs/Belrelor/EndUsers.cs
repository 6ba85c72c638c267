/*
 * Stand-in for the host ERP's name library (name.dll): the entry points that add and look up end
 * users and ship-tos. They work on the NAME records of the in-memory store and hand data in and out
 * through screen MMDs laid out as the plug-in's NameService fills and reads them. A new end user or
 * ship-to takes its number from the "name/enduser/0" or "name/shipto/0" counter and its alpha name
 * from the make_alphaname rule, and it is related both ways with the customer's AR record (AR
 * relation 2 ship-tos, 13 end users; the name's relation 1 the AR).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Belrelor
{
    static unsafe class EndUsers
    {
        const int ShipTos = 2, EndUserList = 13;

        /// <summary>The name as it sorts: upper case, letters and digits only.</summary>
        internal static string Alpha(string name) => new string(name.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());

        static string Field(StoredRecord record, int field) => record.Fields.GetValueOrDefault(field)?.FirstOrDefault() ?? "";

        /// <summary>
        /// Files screen fields 1 (name), 3 and 4 (streets), 5 city, 6 state, 7 zip and 8 phone as a
        /// new name of the AR at arDMA, a ship-to when type is 1, else an end user. Its DMA goes to
        /// nameDMA and its number to field 1; with no AR record nothing is filed.
        /// </summary>
        [UnmanagedCallersOnly]
        internal static void Add(IntPtr screenMmd, ushort type, ulong* nameDma, ulong arDma)
        {
            var arHandle = RecordStore.Load(arDma);
            try
            {
                if (RecordStore.Buffer(arHandle)?.File != ManagedGlobalDatabases.AR) return;
                var screen = new ManagedMMD(screenMmd);
                var counter = type == 1 ? "name/shipto/0" : "name/enduser/0";
                var id = HostDatabase.GetCounter(counter);
                HostDatabase.PutCounter(counter, NativeHost.NextDocument(id));

                var handle = RecordStore.NewBuffer(ManagedGlobalDatabases.NAME);
                var name = new ManagedMMD(handle);
                name.PutField(1, 0, id);
                name.PutField(2, 1, screen.GetFieldString(1));
                name.PutField(3, 1, Alpha(screen.GetFieldString(1)));
                name.PutField(4, 1, screen.GetFieldString(3));
                name.PutField(4, 2, screen.GetFieldString(4));
                for (var f = 5; f <= 7; f++) name.PutField(f, 0, screen.GetFieldString(f));
                name.PutField(9, 1, screen.GetFieldString(8));
                name.PutRelation(1, 1, arDma);
                *nameDma = RecordStore.Save(handle);
                RecordStore.Free(handle);

                new ManagedMMD(arHandle).AddRelation(type == 1 ? ShipTos : EndUserList, 0, *nameDma);
                RecordStore.Save(arHandle);
                screen.PutField(1, 0, id);
            }
            finally
            {
                RecordStore.Free(arHandle);
            }
        }

        /// <summary>
        /// Finds the end users and ship-tos of every AR that match subfield 1 of screen fields 1
        /// (the alpha name begins with it), 2 city, 3 state and 4 zip, an empty one matching all.
        /// Match n is then in subfield n of fields 1 id, 2 name, 3 street, 4 city, 5 state, 6 zip.
        /// </summary>
        [UnmanagedCallersOnly]
        internal static void Lookup(IntPtr screenMmd)
        {
            var screen = new ManagedMMD(screenMmd);
            var alpha = Alpha(screen.GetFieldString(1, 1));
            var criteria = new (int Field, string Value)[] { (5, screen.GetFieldString(2, 1)), (6, screen.GetFieldString(3, 1)), (7, screen.GetFieldString(4, 1)) };
            var related = RecordStore.RecordsOf(ManagedGlobalDatabases.AR)
                .SelectMany(ar => new[] { ShipTos, EndUserList }.SelectMany(r => ar.Relations.GetValueOrDefault(r) ?? new List<ulong>()))
                .ToHashSet();
            var matches = RecordStore.RecordsOf(ManagedGlobalDatabases.NAME)
                .Where(n => related.Contains(n.Dma) && Field(n, 3).StartsWith(alpha, StringComparison.Ordinal)
                    && criteria.All(c => c.Value.Length == 0 || string.Equals(Field(n, c.Field), c.Value.Trim(), StringComparison.OrdinalIgnoreCase)))
                .ToList();

            for (var f = 1; f <= 6; f++) screen.PutField(f, 0, "");
            for (var k = 1; k <= matches.Count; k++)
            {
                var values = new[] { Field(matches[k - 1], 1), Field(matches[k - 1], 2), Field(matches[k - 1], 4), Field(matches[k - 1], 5), Field(matches[k - 1], 6), Field(matches[k - 1], 7) };
                for (var f = 0; f < values.Length; f++) screen.PutField(f + 1, k, values[f]);
            }
        }
    }
}
