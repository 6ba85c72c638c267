/*
 * Holds integer codes for a native record store as compile-time constants that are inlined
 * wherever they are used, so nothing here is computed or shared at run time. DataDictionary names
 * the attribute codes of a dictionary and its fields. DataTypes names field type codes, plus flag
 * bits that can be combined with them.
 */
namespace WebServices.Native
{
    internal static class BelrelorConstants
    {
        /// <summary>
        /// Codes are grouped by the attribute they address, and the same number recurs across
        /// groups: 2 is F_FNAME, F_BITMAP_TRANS_RGB and F_XBUCKETDMA, and 3 is F_FTYPE and
        /// F_FCVTDMA. A code alone therefore does not say which constant was meant; its group does.
        /// </summary>
        public static class DataDictionary
        {
            // these are processed internally
            // and are not user definable
            public const int DAD_TYPE = -2; //  Dictionary Type
            public const int DAD_SUBTYPE = -4; //  Dictionary SubType
            public const int DAD_ID = -6; //  Dictionary ID
            public const int DAD_DATE = -14; //  Date dictionary was created

            // these are user definable
            // and can be modified
            public const int DAD_NAME = 1;

            // field level
            public const int F_FIXSZ = -10; // total size of record - ints
            public const int F_SZ = -8; // max nesting of tables

            public const int F_FNAME = 2; // field name
            public const int F_FTYPE = 3; // field type
            public const int F_FSIZE = 4; // field length

            /// <summary>
            /// Bitmap codes mix both ranges: two are positive and the rest are negative and even,
            /// like every other negative code in this class.
            /// </summary>
            public const int F_BITMAP_TRANS_RGB = 2;
            public const int F_BITMAP_DATA = 20;
            public const int F_BITMAP_W = -18;
            public const int F_BITMAP_D = -20;
            public const int F_BITMAP_TYPE = -22;
            public const int F_BITMAP_SIZE = -26;
            public const int F_BITMAP_X = -28;
            public const int F_BITMAP_Y = -30;


            public const int F_FCVTWHY = 5;
            public const int F_FCVTSOURCE = 6;
            public const int F_FCVTTILE = 7;
            public const int F_FCVTENTRY = 8;
            public const int F_FCVTDMA = 3;
            public const int F_FCVTARGS = 9;
            public const int F_FCVTWHEN = 10;

            public const int F_XNAME = 11;
            public const int F_XBUCKETDMA = 2;
            public const int F_XSIZE = 12;
            public const int F_XFLAGSTRING = 13;
            public const int F_XNUMFIELD = 14;
            public const int F_XTYPEFIELD = 15;
            public const int F_XSIGFIELD = 16;

            // relate fields
            public const int F_RNAME = 17;
            public const int F_SQLTYPE = 18;
            public const int F_RSQLTYPE = 19;
            public const int F_RFILETO = 1;
        }
        /// <summary>
        /// Base codes run from 0x01 to 0x14, and some names share a value: _DBLLWORD and _DOUBLEINT
        /// are both 4, _DBLFLOAT and _DOUBLE are both 6, and _INVTEST and _DBNUM are both 0x13. A
        /// stored type cannot tell these pairs apart.
        /// </summary>
        public static class DataTypes
        {
            public const int _BYTE = 0x0001;
            public const int _WORD = 0x0002;
            public const int _LWORD = 0x0003;
            public const int _DBLLWORD = 0x0004;
            public const int _DOUBLEINT = 0x0004;
            public const int _FLOAT = 0x0005;
            public const int _DBLFLOAT = 0x0006;
            public const int _DOUBLE = 0x0006;
            public const int _BUFFER = 0x0007;
            public const int _STRING = 0x0008;
            public const int _SOUNDEX = 0x0009;
            public const int _DATE = 0x000a;
            public const int _RELATE = 0x000b;
            public const int _SUBNUM = 0x000c;

            public const int _BITBYTE = 0x000d;
            public const int _BITWORD = 0x000e;
            public const int _BITLWORD = 0x000f;

            public const int _DMATEST = 0x0010; // used when converting data
            public const int _GLTEST = 0x0011; // used when converting data

            public const int _FLAGSTRING = 0x0012;
            public const int _INVTEST = 0x0013;	// invalid test
            public const int _DBNUM = 0x0013;
            public const int _BITLLWORD = 0x0014; // 64 bits

            // maskable types
            public const int _KEYWORD = 0x0080; // match buffer type
            public const int _SALPHA = 0x0100; // allow only a-z,A-Z
            public const int _NUMERIC = 0x0200; // allow only 0-9
            public const int _SSPACE = 0x0400; // allow only space for blank
            public const int _CMPSTRING = 0x0800;  // case insensative compare for strings
            public const int _CMPNUMBER = 0x1000;  // number compare
            public const int _MULTI = 0x2000;
            public const int _TOUPPER = 0x4000;  // convert all lower case to upper case
            public const int _NONULL = 0x8000;  // no 0 value
        }
    }
}
