/*
 * Stand-in for the host ERP's record store (the host is not on this machine). Records live in
 * memory: each has elastic fields (lists of subfields), fixed fields addressed by byte offset and
 * relations (lists of DMAs). A buffer is reached through a handle; a saved record is kept under a
 * 64-bit DMA.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belrelor
{
    public class StoredRecord
    {
        public short File { get; set; }
        public ulong Dma { get; set; }
        public Dictionary<int, List<string>> Fields { get; } = new Dictionary<int, List<string>>();
        public Dictionary<int, List<ulong>> Relations { get; } = new Dictionary<int, List<ulong>>();
        public Dictionary<int, byte> Fixed { get; } = new Dictionary<int, byte>();

        public StoredRecord Copy()
        {
            var copy = new StoredRecord { File = File, Dma = Dma };
            foreach (var f in Fields) copy.Fields[f.Key] = new List<string>(f.Value);
            foreach (var r in Relations) copy.Relations[r.Key] = new List<ulong>(r.Value);
            foreach (var b in Fixed) copy.Fixed[b.Key] = b.Value;
            return copy;
        }
    }

    public static class RecordStore
    {
        static readonly object sync = new object();
        static readonly Dictionary<ulong, StoredRecord> saved = new Dictionary<ulong, StoredRecord>();
        static readonly Dictionary<long, StoredRecord> buffers = new Dictionary<long, StoredRecord>();
        static long nextHandle = 0x1000;
        static ulong nextDma = 0x10000;

        public static IntPtr NewBuffer(short file)
        {
            return Hold(new StoredRecord { File = file });
        }

        static IntPtr Hold(StoredRecord record)
        {
            lock (sync)
            {
                nextHandle += 16;
                buffers[nextHandle] = record;
                return new IntPtr(nextHandle);
            }
        }

        /// <summary>The buffer behind a handle, or null for 0 or a freed handle.</summary>
        public static StoredRecord Buffer(IntPtr handle)
        {
            lock (sync)
            {
                return buffers.TryGetValue(handle.ToInt64(), out var record) ? record : null;
            }
        }

        /// <summary>A new buffer holding a copy of what is stored under dma; 0 when nothing is.</summary>
        public static IntPtr Load(ulong dma)
        {
            lock (sync)
            {
                return saved.TryGetValue(dma, out var record) ? Hold(record.Copy()) : IntPtr.Zero;
            }
        }

        /// <summary>Stores the buffer under its DMA, giving it a new one the first time.</summary>
        public static ulong Save(IntPtr handle)
        {
            lock (sync)
            {
                var record = Buffer(handle);
                if (record == null) return 0;
                if (record.Dma == 0)
                {
                    nextDma += 0x100;
                    record.Dma = nextDma;
                }
                saved[record.Dma] = record.Copy();
                return record.Dma;
            }
        }

        public static void Free(IntPtr handle)
        {
            lock (sync)
            {
                buffers.Remove(handle.ToInt64());
            }
        }

        /// <summary>Copies of the stored records of one file, in the order they were first saved.</summary>
        public static List<StoredRecord> RecordsOf(short file)
        {
            lock (sync)
            {
                return saved.Values.Where(r => r.File == file).OrderBy(r => r.Dma).Select(r => r.Copy()).ToList();
            }
        }
    }
}
