/*
 * Stand-in for the host ERP's process work spaces (PWS): the database number that a request works
 * on, a use count, control flags and the id of the popup message that the last native call left
 * for the web. Native is a handle that finds the PWS again.
 */
using System;
using System.Collections.Generic;

namespace Belrelor
{
    [Flags]
    public enum PwsControl14Flags
    {
        None = 0,
        FLAG_DONT_LOG_SLOWED = 1,
    }

    public class ManagedPWS
    {
        static readonly Dictionary<long, ManagedPWS> all = new Dictionary<long, ManagedPWS>();
        static long nextHandle = 0x100;

        [ThreadStatic]
        static ManagedPWS current;

        public ushort dbapl { get; set; }
        public IntPtr Native { get; }
        public int InUse { get; set; }
        public PwsControl14Flags Control14 { get; set; }
        public int WebPopupMsgID { get; set; }

        public ManagedPWS(ushort db)
        {
            dbapl = db;
            lock (all)
            {
                nextHandle += 8;
                Native = new IntPtr(nextHandle);
                all[nextHandle] = this;
            }
        }

        public static ManagedPWS Current => current;

        public static ManagedPWS Find(IntPtr native)
        {
            lock (all)
            {
                return all.TryGetValue(native.ToInt64(), out var pws) ? pws : null;
            }
        }

        /// <summary>A new PWS on the same database as parent.</summary>
        public static ManagedPWS Create(ManagedPWS parent)
        {
            return new ManagedPWS(parent?.dbapl ?? 0);
        }

        public static void Destroy(ManagedPWS pws, ManagedPWS owner)
        {
            lock (all)
            {
                all.Remove(pws.Native.ToInt64());
            }
        }

        public static void SetCurent(ManagedPWS pws)
        {
            current = pws;
        }
    }
}

namespace Belrelor.PwsViews
{
    public class PwsWebServiceView
    {
        readonly ManagedPWS pws;

        public PwsWebServiceView(IntPtr native)
        {
            pws = ManagedPWS.Find(native);
        }

        public int WebPopupMsgID => pws?.WebPopupMsgID ?? 0;
    }
}
