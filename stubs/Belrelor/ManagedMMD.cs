/*
 * Stand-in for the host ERP's record buffer (MMD). Native is the handle that the native calls and
 * FreeMMD take; the data sits in RecordStore. Subfield 0 names the whole field: writing it leaves
 * one subfield (none for an empty value), reading it gives the first. Subfields from 1 up address
 * one place each. A buffer with handle 0 reads as empty and ignores writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Belrelor
{
    public struct ManagedMMD
    {
        public IntPtr Native { get; }

        public ManagedMMD(IntPtr native)
        {
            Native = native;
        }

        public static ManagedMMD MakeMMD()
        {
            return new ManagedMMD(RecordStore.NewBuffer(0));
        }

        public static ManagedMMD MakeMMD(int db, ManagedMMD file)
        {
            return new ManagedMMD(RecordStore.NewBuffer((short)file.Native.ToInt64()));
        }

        public static ManagedMMD GetMMD(int db, ulong dma)
        {
            return new ManagedMMD(RecordStore.Load(dma));
        }

        public static ulong SaveMMD(int db, IntPtr handle)
        {
            return RecordStore.Save(handle);
        }

        public static ulong SaveMMDAndDump(int db, IntPtr handle)
        {
            var dma = RecordStore.Save(handle);
            RecordStore.Free(handle);
            return dma;
        }

        public static void FreeMMD(IntPtr handle)
        {
            RecordStore.Free(handle);
        }

        StoredRecord Record => RecordStore.Buffer(Native);

        static void Put<T>(Dictionary<int, List<T>> lists, int field, int subfield, T value, T empty)
        {
            if (!lists.TryGetValue(field, out var list))
            {
                lists[field] = list = new List<T>();
            }
            if (subfield <= 0)
            {
                list.Clear();
                if (!EqualityComparer<T>.Default.Equals(value, empty)) list.Add(value);
                return;
            }
            while (list.Count < subfield) list.Add(empty);
            list[subfield - 1] = value;
        }

        static T Get<T>(Dictionary<int, List<T>> lists, int field, int subfield, T empty)
        {
            if (lists == null || !lists.TryGetValue(field, out var list)) return empty;
            var i = Math.Max(subfield, 1) - 1;
            return i < list.Count ? list[i] : empty;
        }

        public void PutField(int field, int subfield, string value)
        {
            var record = Record;
            if (record != null) Put(record.Fields, field, subfield, value ?? "", "");
        }

        public string GetFieldString(int field, int subfield = 0)
        {
            return Get(Record?.Fields, field, subfield, "");
        }

        public int GetField32(int field, int subfield = 0)
        {
            return int.TryParse(GetFieldString(field, subfield).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        public double GetFieldDouble(int field, int subfield = 0)
        {
            return double.TryParse(GetFieldString(field, subfield).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        public int SubfieldCount(int field)
        {
            return GetSubfieldArray(field).Length;
        }

        public string[] GetSubfieldArray(int field)
        {
            var fields = Record?.Fields;
            return fields != null && fields.TryGetValue(field, out var list) ? list.ToArray() : new string[0];
        }

        public string GetAllSubfieldsString(int field)
        {
            return string.Join("\n", GetSubfieldArray(field));
        }

        public void PutRelation(int field, int subfield, ulong dma)
        {
            var record = Record;
            if (record != null) Put(record.Relations, field, subfield, dma, 0ul);
        }

        public ulong GetRelation(int field, int subfield = 0)
        {
            return Get(Record?.Relations, field, subfield, 0ul);
        }

        public int RelationCount(int field)
        {
            var relations = Record?.Relations;
            return relations != null && relations.TryGetValue(field, out var list) ? list.Count : 0;
        }

        /// <summary>Inserts before position (1 up); 0 or past the end appends.</summary>
        public void AddRelation(int field, int position, ulong dma)
        {
            var record = Record;
            if (record == null) return;
            if (!record.Relations.TryGetValue(field, out var list))
            {
                record.Relations[field] = list = new List<ulong>();
            }
            if (position <= 0 || position > list.Count) list.Add(dma);
            else list.Insert(position - 1, dma);
        }

        public void DeleteRelation(int field, int position)
        {
            var list = Record?.Relations.GetValueOrDefault(field);
            if (list != null && position >= 1 && position <= list.Count) list.RemoveAt(position - 1);
        }

        byte[] GetFixed(int offset, int size)
        {
            var bytes = new byte[size];
            var record = Record;
            if (record != null)
            {
                for (var i = 0; i < size; i++) bytes[i] = record.Fixed.GetValueOrDefault(offset + i);
            }
            return bytes;
        }

        void PutFixed(int offset, byte[] bytes)
        {
            var record = Record;
            if (record == null) return;
            for (var i = 0; i < bytes.Length; i++) record.Fixed[offset + i] = bytes[i];
        }

        public void PutFixedField16(int offset, short value) => PutFixed(offset, BitConverter.GetBytes(value));
        public byte GetFixedField8(int offset) => GetFixed(offset, 1)[0];
        public short GetFixedField16(int offset) => BitConverter.ToInt16(GetFixed(offset, 2), 0);
        public int GetFixedField32(int offset) => BitConverter.ToInt32(GetFixed(offset, 4), 0);
        public long GetFixedField64(int offset) => BitConverter.ToInt64(GetFixed(offset, 8), 0);
        public float GetFixedFieldSingle(int offset) => BitConverter.ToSingle(GetFixed(offset, 4), 0);
        public double GetFixedFieldDouble(int offset) => BitConverter.ToDouble(GetFixed(offset, 8), 0);

        public string GetFixedString(int offset, int size)
        {
            var bytes = GetFixed(offset, size);
            var length = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, length < 0 ? size : length);
        }
    }
}
