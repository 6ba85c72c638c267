/*
 * Increments document numbers in managed code and asks the native library whether the current
 * database is the seed company.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Belrelor;

namespace WebServices.Native
{
    static class Acstuf
    {
        static readonly Regex numInc = new Regex(@"(\d+)");

        /// <summary>
        /// Every run of digits is incremented: "INV0099" becomes "INV100", since leading zeros are
        /// lost, and "A1-B9" becomes "A2-B10"; a run too long for a long throws.
        /// </summary>
        public static string IncDoc(string docNo)
        {
            string newDocNo = numInc.Replace(docNo, s => (long.Parse(s.Groups[1].Value) + 1).ToString());
            // With no digits nothing changes, so "2" is appended: "ABC" becomes "ABC2".
            if (newDocNo == docNo)
            {
                newDocNo = docNo + "2";
            }

            return newDocNo;
        }

        public static bool DatabaseIsSeedCompany()
        {
            // Any nonzero native result counts as true.
            return Native.DatabaseIsSeedCompany() != 0;
        }

        static class Native
        {
            [DllImport("Acstuf.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe byte* incdoc(byte* docno);

            [DllImport("Acstuf.dll")]
            public static extern ushort DatabaseIsSeedCompany();
        }
    }
}
