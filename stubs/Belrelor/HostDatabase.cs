/*
 * Stand-in for the host ERP's database files, loaded from stubs/Host/database.json: the file
 * definitions (names, ids, fixed fields, indexes), the screen counters and the seed records. It
 * also serves what the host's native record library answers: the master list of each file, whose
 * 32-byte elements (fwd, bwd, record DMA, size, id, spare) chain the saved records of the file from
 * its MasterLinkDMA, and the indexes, whose keys are the upper-cased values of one record field.
 * Each thread keeps its own position in each index for stepping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Belrelor
{
    public static class HostDatabase
    {
        /// <summary>Longest key that an index keeps; callers pass 40-byte key buffers.</summary>
        public const int KeySize = 39;

        static readonly Dictionary<(short file, ushort ix), int> indexFields = new Dictionary<(short, ushort), int>();
        static readonly Dictionary<(short file, int offset), int> fixedTypes = new Dictionary<(short, int), int>();
        static readonly HashSet<short> files = new HashSet<short>();
        static readonly Dictionary<string, string> counters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        [ThreadStatic]
        static Dictionary<IntPtr, (string Key, ulong Dma)> cursors;

        /// <summary>The head element of a file's master list; it holds no record.</summary>
        public static ulong MasterLinkDMA(short file) => (ulong)file << 8;

        public static void Load(string path)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            var root = document.RootElement;
            var fileIds = new Dictionary<string, short>();
            foreach (var file in root.GetProperty("files").EnumerateArray())
            {
                var id = file.GetProperty("Id").GetInt16();
                fileIds[file.GetProperty("Name").GetString()] = id;
                files.Add(id);
                if (file.TryGetProperty("FixedProperties", out var fixedProperties))
                {
                    foreach (var f in fixedProperties.EnumerateObject())
                    {
                        fixedTypes[(id, f.Value.GetProperty("Offset").GetInt32())] = f.Value.GetProperty("FieldType").GetInt32();
                    }
                }
                if (file.TryGetProperty("IndexDefs", out var indexDefs))
                {
                    foreach (var ix in indexDefs.EnumerateObject())
                    {
                        var field = ix.Value.GetProperty("IndexElements")[0].GetProperty("Field").GetInt32();
                        indexFields[(id, ix.Value.GetProperty("IndexNum").GetUInt16())] = field;
                    }
                }
            }
            foreach (var counter in root.GetProperty("counters").EnumerateObject())
            {
                counters[counter.Name] = counter.Value.GetString();
            }

            // Records are saved first without relations, so that every reference has a DMA.
            var refs = new Dictionary<string, ulong>();
            var records = root.GetProperty("records").EnumerateArray().ToList();
            var dmas = new List<ulong>();
            foreach (var record in records)
            {
                var file = fileIds[record.GetProperty("file").GetString()];
                var handle = RecordStore.NewBuffer(file);
                var mmd = new ManagedMMD(handle);
                foreach (var field in record.GetProperty("fields").EnumerateObject())
                {
                    var values = field.Value.ValueKind == JsonValueKind.Array ? field.Value.EnumerateArray().Select(v => v.ToString()).ToList() : new List<string> { field.Value.ToString() };
                    for (var i = 0; i < values.Count; i++) mmd.PutField(int.Parse(field.Name), i + 1, values[i]);
                }
                if (record.TryGetProperty("fixed", out var fixedValues))
                {
                    foreach (var f in fixedValues.EnumerateObject())
                    {
                        PutFixed(RecordStore.Buffer(handle), int.Parse(f.Name), fixedTypes[(file, int.Parse(f.Name))], f.Value);
                    }
                }
                var dma = RecordStore.Save(handle);
                RecordStore.Free(handle);
                dmas.Add(dma);
                if (record.TryGetProperty("ref", out var name)) refs[name.GetString()] = dma;
            }
            for (var r = 0; r < records.Count; r++)
            {
                if (!records[r].TryGetProperty("relations", out var relations)) continue;
                var handle = RecordStore.Load(dmas[r]);
                var mmd = new ManagedMMD(handle);
                foreach (var relation in relations.EnumerateObject())
                {
                    foreach (var target in relation.Value.EnumerateArray()) mmd.AddRelation(int.Parse(relation.Name), 0, refs[target.GetString()]);
                }
                RecordStore.Save(handle);
                RecordStore.Free(handle);
            }
        }

        static void PutFixed(StoredRecord record, int offset, int type, JsonElement value)
        {
            byte[] bytes;
            switch (type & 127)
            {
                case 1: bytes = new[] { value.GetByte() }; break;
                case 2: case 10: bytes = BitConverter.GetBytes(value.GetInt16()); break;
                case 3: bytes = BitConverter.GetBytes(value.GetInt32()); break;
                case 5: bytes = BitConverter.GetBytes(value.GetSingle()); break;
                case 6: bytes = BitConverter.GetBytes(value.GetDouble()); break;
                default: bytes = BitConverter.GetBytes(value.GetInt64()); break;
            }
            for (var i = 0; i < bytes.Length; i++) record.Fixed[offset + i] = bytes[i];
        }

        public static string GetCounter(string name)
        {
            lock (counters) return counters.TryGetValue(name, out var value) ? value : null;
        }

        public static void PutCounter(string name, string value)
        {
            lock (counters) counters[name] = value;
        }

        /// <summary>The handle of an index that the files define, or 0.</summary>
        public static IntPtr OpenIndex(ushort file, ushort ix)
        {
            return indexFields.ContainsKey(((short)file, ix)) ? ManagedGlobalDatabases.IndexHandle((short)file, ix) : IntPtr.Zero;
        }

        static List<(string Key, ulong Dma)> Entries(IntPtr handle)
        {
            var file = (short)(handle.ToInt64() / 256);
            if (!indexFields.TryGetValue((file, (ushort)(handle.ToInt64() % 256)), out var field)) return new List<(string, ulong)>();
            return RecordStore.RecordsOf(file)
                .SelectMany(r => r.Fields.GetValueOrDefault(field, new List<string>()).Where(v => v.Length > 0)
                    .Select(v => (Key: Cut(v.ToUpperInvariant()), r.Dma)))
                .OrderBy(e => e.Key, StringComparer.Ordinal).ThenBy(e => e.Dma).ToList();
        }

        static string Cut(string key) => key.Length > KeySize ? key.Substring(0, KeySize) : key;

        static int Compare((string Key, ulong Dma) a, (string Key, ulong Dma) b)
        {
            var c = string.CompareOrdinal(a.Key, b.Key);
            return c != 0 ? c : a.Dma.CompareTo(b.Dma);
        }

        /// <summary>
        /// Finds an entry of the index: the one whose key is key (exact), the first whose key is
        /// not below key (step 0), or the one after (step above 0) or before (below 0) this
        /// thread's last position in the index, which is key itself when there is none. The entry
        /// found becomes the position; with none the result is null.
        /// </summary>
        public static (string Key, ulong Dma)? Seek(IntPtr handle, string key, short step, bool exact)
        {
            key = Cut(key.ToUpperInvariant());
            var entries = Entries(handle);
            cursors ??= new Dictionary<IntPtr, (string, ulong)>();
            var from = cursors.TryGetValue(handle, out var cursor) ? cursor : (key, step > 0 ? ulong.MaxValue : 0);
            int i;
            if (exact) i = entries.FindIndex(e => e.Key == key);
            else if (step == 0) i = entries.FindIndex(e => string.CompareOrdinal(e.Key, key) >= 0);
            else if (step > 0) i = entries.FindIndex(e => Compare(e, from) > 0);
            else i = entries.FindLastIndex(e => Compare(e, from) < 0);
            if (i < 0)
            {
                cursors.Remove(handle);
                return null;
            }
            cursors[handle] = entries[i];
            return entries[i];
        }

        /// <summary>The 32-byte master list element at dma; zeros where there is none.</summary>
        public static byte[] MasterListElement(ulong dma)
        {
            var element = new byte[32];
            var file = (short)(dma >> 8);
            var isHead = (dma & 0xff) == 0 && files.Contains(file) && dma == MasterLinkDMA(file);
            StoredRecord record = null;
            if (!isHead)
            {
                var handle = RecordStore.Load(dma);
                record = RecordStore.Buffer(handle);
                RecordStore.Free(handle);
                if (record == null) return element;
                file = record.File;
            }
            var chain = RecordStore.RecordsOf(file).Select(r => r.Dma).ToList();
            var at = record == null ? -1 : chain.IndexOf(dma);
            var fwd = at + 1 < chain.Count ? chain[at + 1] : 0;
            var bwd = record == null ? chain.LastOrDefault() : at > 0 ? chain[at - 1] : MasterLinkDMA(file);
            var size = record == null ? 0 : record.Fields.Values.Sum(l => l.Sum(s => s.Length + 1)) + 8 * record.Relations.Values.Sum(l => l.Count) + record.Fixed.Count;
            BitConverter.GetBytes(fwd).CopyTo(element, 0);
            BitConverter.GetBytes(bwd).CopyTo(element, 8);
            BitConverter.GetBytes(record == null ? 0ul : dma).CopyTo(element, 16);
            BitConverter.GetBytes((uint)size).CopyTo(element, 24);
            BitConverter.GetBytes((ushort)file).CopyTo(element, 28);
            return element;
        }
    }
}
