/*
 * Stand-in for the host ERP's native DLLs, managed side. Start loads libbelrelorhost.so (built by
 * gcc from native/belrelor_host.c next to this library), hands it the handlers below, and makes
 * every DllImport of the plug-in's assembly resolve to it, so that the native entry points work on
 * the same in-memory RecordStore, HostDatabase and HostSettings as the managed host types. The
 * sales-order, ship-to and lot entry points have no handler yet and answer 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Belrelor
{
    /// <summary>
    /// Connects the native library to the managed host types. Start loads the library once and
    /// passes it a struct of function pointers whose field order must match the native table. It
    /// also routes the plug-in's DllImports for the listed DLL names to that same library. Handlers
    /// read C strings as ASCII up to a length cap and look answers up in HostDatabase, HostSettings
    /// or ManagedPWS. They write text back zero-terminated and cut to the buffer size. Text
    /// returned by pointer sits in a per-thread 200-byte buffer that the next call on that thread
    /// overwrites.
    /// </summary>
    public static unsafe class NativeHost
    {
        static readonly string[] libraries =
        {
            "Record.dll", "index.dll", "db.dll", "Defusr.dll", "get.dll", "Acstuf.dll", "Modscrn.dll",
            "name.dll", "_sedinv.dll", "_sedsi.dll", "_sedso.dll", "tile0.dll"
        };

        static readonly HashSet<Assembly> resolved = new HashSet<Assembly>();
        static IntPtr library;

        [ThreadStatic]
        static IntPtr alphaName, docNo;

        /// <summary>In the order of host_calls in belrelor_host.c; a null entry has no handler.</summary>
        [StructLayout(LayoutKind.Sequential)]
        struct HostCalls
        {
            public delegate* unmanaged<ushort, IntPtr, byte*, ulong> ixexac;
            public delegate* unmanaged<ushort, IntPtr, byte*, ulong> ixbest;
            public delegate* unmanaged<ushort, IntPtr, byte*, short, ulong> ixstep;
            public delegate* unmanaged<ushort, ulong, uint, byte*, byte*> sumin;
            public delegate* unmanaged<ushort, ushort, ushort, IntPtr> ixopen;
            public delegate* unmanaged<ushort> get_thread_dbcur;
            public delegate* unmanaged<byte*, byte*, byte*, byte> GetPriv;
            public delegate* unmanaged<nint, short, byte*, byte*, byte*> get_pref;
            public delegate* unmanaged<IntPtr, int> web_list_shipto;
            public delegate* unmanaged<byte*, byte*> incdoc;
            public delegate* unmanaged<ushort> DatabaseIsSeedCompany;
            public delegate* unmanaged<ushort, byte*, byte*, ushort, byte*, byte*, ushort> PutModscreenCounter;
            public delegate* unmanaged<ushort, byte*, byte*, ushort, byte*, byte*, byte*> GetModscreenCounter;
            public delegate* unmanaged<byte*, byte*> make_alphaname;
            public delegate* unmanaged<IntPtr, ushort, ulong*, ulong, void> AddEnduserShipto;
            public delegate* unmanaged<IntPtr, void> LookupEnduserShipto;
            public delegate* unmanaged<ulong, IntPtr, double*, double*, sbyte*, sbyte*, sbyte*, double*, sbyte*, double*, double*, double*, byte*, void> get_lot_committedf;
            public delegate* unmanaged<double*, byte*, double*, ulong, IntPtr, byte*, double> FromLotUOMf;
            public delegate* unmanaged<ulong, IntPtr, int> AddLotsToWebSalesorder;
            public delegate* unmanaged<IntPtr, int> dealer_create_salesorder2, dealer_get_salesorder, dealer_update_salesorder;
            public delegate* unmanaged<ulong, int, int> dealer_finalize_salesorder;
            public delegate* unmanaged<IntPtr, int> dealer_void_salesorder, dealer_add_line_items, dealer_list_all, dealer_list_endusers, dealer_list_salesorders;
            public delegate* unmanaged<byte*, void> outprobe;
        }

        /// <summary>Registers the handlers once and the DllImport resolver once per assembly.</summary>
        public static void Start(Assembly plugin)
        {
            lock (resolved)
            {
                if (library == IntPtr.Zero)
                {
                    library = NativeLibrary.Load(Path.Combine(Path.GetDirectoryName(typeof(NativeHost).Assembly.Location), "libbelrelorhost.so"));
                    var calls = new HostCalls
                    {
                        ixexac = &IxExac,
                        ixbest = &IxBest,
                        ixstep = &IxStep,
                        sumin = &Sumin,
                        ixopen = &IxOpen,
                        get_thread_dbcur = &GetThreadDbCur,
                        GetPriv = &GetPriv,
                        get_pref = &GetPref,
                        web_list_shipto = &SalesOrders.ListShipTos,
                        incdoc = &IncDoc,
                        DatabaseIsSeedCompany = &DatabaseIsSeedCompany,
                        PutModscreenCounter = &PutModscreenCounter,
                        GetModscreenCounter = &GetModscreenCounter,
                        make_alphaname = &MakeAlphaName,
                        AddEnduserShipto = &EndUsers.Add,
                        LookupEnduserShipto = &EndUsers.Lookup,
                        get_lot_committedf = &Lots.Committed,
                        FromLotUOMf = &Lots.FromLotUom,
                        AddLotsToWebSalesorder = &SalesOrders.AddLots,
                        dealer_create_salesorder2 = &SalesOrders.Create,
                        dealer_get_salesorder = &SalesOrders.Get,
                        dealer_update_salesorder = &SalesOrders.Update,
                        dealer_finalize_salesorder = &SalesOrders.Finalize,
                        dealer_void_salesorder = &SalesOrders.Void,
                        dealer_add_line_items = &SalesOrders.AddLineItems,
                        dealer_list_all = &SalesOrders.ListAll,
                        dealer_list_endusers = &SalesOrders.ListEndUsers,
                        dealer_list_salesorders = &SalesOrders.ListOrders,
                        outprobe = &OutProbe,
                    };
                    ((delegate* unmanaged<HostCalls*, void>)NativeLibrary.GetExport(library, "belrelor_set_host"))(&calls);
                }
                if (resolved.Add(plugin))
                {
                    NativeLibrary.SetDllImportResolver(plugin, (name, assembly, path) => libraries.Contains(name) ? library : IntPtr.Zero);
                }
            }
        }

        internal static string Text(byte* text, int max = 200)
        {
            var length = 0;
            while (length < max && text[length] != 0) length++;
            return Encoding.ASCII.GetString(text, length);
        }

        /// <summary>Writes value and a terminating zero, cut to fit size bytes.</summary>
        static byte* Put(byte* buffer, int size, string value)
        {
            var bytes = Encoding.ASCII.GetBytes(value ?? "");
            var length = Math.Min(bytes.Length, size - 1);
            Marshal.Copy(bytes, 0, (IntPtr)buffer, length);
            buffer[length] = 0;
            return buffer;
        }

        /// <summary>A buffer of this thread that stays valid for the caller, as the host's static buffers do.</summary>
        static byte* ThreadBuffer(ref IntPtr buffer)
        {
            if (buffer == IntPtr.Zero) buffer = Marshal.AllocHGlobal(200);
            return (byte*)buffer;
        }

        static ulong Answer((string Key, ulong Dma)? found, byte* key, bool writeKey)
        {
            if (found == null)
            {
                key[0] = 0;
                return 0;
            }
            if (writeKey) Put(key, HostDatabase.KeySize + 1, found.Value.Key);
            return found.Value.Dma;
        }

        [UnmanagedCallersOnly]
        static ulong IxExac(ushort dbcur, IntPtr handle, byte* key) => Answer(HostDatabase.Seek(handle, Text(key, HostDatabase.KeySize), 0, true), key, false);

        [UnmanagedCallersOnly]
        static ulong IxBest(ushort dbcur, IntPtr handle, byte* key) => Answer(HostDatabase.Seek(handle, Text(key, HostDatabase.KeySize), 0, false), key, true);

        [UnmanagedCallersOnly]
        static ulong IxStep(ushort dbcur, IntPtr handle, byte* key, short step) => Answer(HostDatabase.Seek(handle, Text(key, HostDatabase.KeySize), step, false), key, true);

        [UnmanagedCallersOnly]
        static byte* Sumin(ushort dbcur, ulong pos, uint bytes, byte* buffer)
        {
            var element = HostDatabase.MasterListElement(pos);
            Marshal.Copy(element, 0, (IntPtr)buffer, (int)Math.Min(bytes, (uint)element.Length));
            return buffer;
        }

        [UnmanagedCallersOnly]
        static IntPtr IxOpen(ushort dbcur, ushort filnum, ushort ixnum) => HostDatabase.OpenIndex(filnum, ixnum);

        [UnmanagedCallersOnly]
        static ushort GetThreadDbCur() => ManagedPWS.Current?.dbapl ?? 1;

        /// <summary>Fills the privilege block: apl (100 bytes), 4 module sets, 32 privilege slots.</summary>
        [UnmanagedCallersOnly]
        static byte GetPriv(byte* userName, byte* password, byte* modsPrivs)
        {
            new Span<byte>(modsPrivs, 180).Clear();
            var user = HostSettings.FindUser(Text(userName), Text(password));
            if (user == null) return 0;
            Put(modsPrivs, 100, user.Apl);
            var mods = (uint*)(modsPrivs + 100);
            mods[0] = user.MainModules;
            mods[1] = user.SecondaryModules;
            var privs = (ushort*)(modsPrivs + 116);
            for (var i = 0; i < Math.Min(32, user.Privileges.Length); i++) privs[i] = user.Privileges[i];
            return 1;
        }

        [UnmanagedCallersOnly]
        static byte* GetPref(nint defaults, short subfield, byte* token, byte* pref) => Put(pref, 100, HostSettings.Get(Text(token)));

        /// <summary>The next document number: the last run of digits goes up by one, keeping its width.</summary>
        internal static string NextDocument(string text)
        {
            var end = text.Length;
            while (end > 0 && !char.IsDigit(text[end - 1])) end--;
            var start = end;
            while (start > 0 && char.IsDigit(text[start - 1])) start--;
            return start == end ? text + "1"
                : text.Substring(0, start) + (ulong.Parse(text.Substring(start, end - start)) + 1).ToString().PadLeft(end - start, '0') + text.Substring(end);
        }

        [UnmanagedCallersOnly]
        static byte* IncDoc(byte* docno) => Put(ThreadBuffer(ref docNo), 200, NextDocument(Text(docno)));

        /// <summary>The stand-in's database is an ordinary company, not the seed company.</summary>
        [UnmanagedCallersOnly]
        static ushort DatabaseIsSeedCompany() => 0;

        /// <summary>Counters are kept per screen, prompt and subfield; this host has one station.</summary>
        static string CounterName(byte* screenname, byte* promptlabel, ushort subfield) => $"{Text(screenname)}/{Text(promptlabel)}/{subfield}";

        [UnmanagedCallersOnly]
        static ushort PutModscreenCounter(ushort dbcur, byte* screenname, byte* promptlabel, ushort subfield, byte* valueID, byte* value)
        {
            HostDatabase.PutCounter(CounterName(screenname, promptlabel, subfield), Text(value));
            return 1;
        }

        [UnmanagedCallersOnly]
        static byte* GetModscreenCounter(ushort dbcur, byte* screenname, byte* promptlabel, ushort subfield, byte* valueID, byte* value)
        {
            var counter = HostDatabase.GetCounter(CounterName(screenname, promptlabel, subfield));
            return counter == null ? value : Put(value, 200, counter);
        }

        [UnmanagedCallersOnly]
        static byte* MakeAlphaName(byte* nameS) => Put(ThreadBuffer(ref alphaName), 200, EndUsers.Alpha(Text(nameS)));

        [UnmanagedCallersOnly]
        static void OutProbe(byte* message) => Console.WriteLine(Marshal.PtrToStringAnsi((IntPtr)message));
    }
}
