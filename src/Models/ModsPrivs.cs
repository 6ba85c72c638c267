/*
 * Describes licensed modules and access rights. PrimaryModules and Privileges are bit flags, each
 * member a distinct power of two, so several combine in one int. A ModsPrivs object carries an Apl
 * string, a primary module set, a secondary module set and a table of 32 privilege sets.
 */
using System;

namespace WebServices.Models
{
    /// <summary>
    /// The members run through single bits from 1 up to 2^28, so any mix fits in an int. For
    /// example, GeneralLedger | Inventory is 1 + 8 = 9.
    /// </summary>
    [Flags]
    public enum PrimaryModules
    {
        None = 0,
        GeneralLedger = 1,     // General Ledger Module
        AccountsPayable = 2,     // Accounts Payable Module
        AccountsReceivable = 4,     // Accounts Receivabale Module
        Inventory = 8,     // Inventory Module
        Payroll = 16,    // Payroll Module
        Reports = 32,    // Reports Module
        SystemMaintenance = 64,    // System Maintenance Module
        MultiCurrency = 128,  // MultiCurrency Module
        FixedAssets = 256,  // FixedAssets Module
        CPAToolbox = 512,  // CPAToolbox Module
        TimeAndBilling = 1024,  // TimeAndBilling Module
        Jobcost = 2048,  // Jobcost Module
        Owner = 4096,  // Owner Module
        SysOp = 8192,  // SysOp Module
        EntryLevelSystem = 16384, // Entry Level Module
        MidLevelSystem = 32768, // Mid Level Module
        HighLevelSystem = 65536, // High Level Module
        GLHLS = 131072, // GL High Level module
        APHLS = 262144, // AP High Level module
        ARHLS = 524288, // AR High Level module
        InvHLS = 1048576, // Inv High Level module
        PayHLS = 2097152, // Pay High Level module
        SoftwareFaultTolerant = 4194304,
        Var = 8388608,
        Developer = 16777216, // Developer Module
        FundAccounting = 33554432, // Fund Accounting Module
        SystemOperator = 67108864, // System Operator Module
        ProjectManagement = 134217728, // Project Management Module
        NoErrMsg = 268435456,              // No Error Msg when Module Not avail.
    }

    [Flags]
    public enum Privileges
    {
        None = 0,
        View = 1,   // Primary View Mode	
        Add = 2,    // Primary Add Mode	
        Change = 4,    // Primary Change Mode 	
        Void = 8,    // Primary Void Mode	
        Delete = 16,   // Primary Delete Mode 	
        Print = 32,   // Primary Print Mode	
        JeChange = 64,   // Journal Entry Change Mode 
        JeDelete = 128,  // Journal Entry Delete	Mode 
        Obscure = 256,  // Obscure Data Mode	
        /// <summary>
        /// The bits from 512 to 8192 have no member, and NoPriv and SysOp sit at bits 14 and 15.
        /// </summary>
        NoPriv = 16384, // No View Mode
        SysOp = 32768, // SysOp Mode
    }

    /// <summary>
    /// This enum has no [Flags] attribute, yet its values are distinct bits. Bitwise combinations
    /// still work, but ToString shows a combination as a number. 0x10 has no member, and no member
    /// is 0.
    /// </summary>
    public enum SecondaryModules
    {
        PointOfSale = 1, // Point of Sale module
        FreightCalc = 2, // Freight Calculator module
        CreditCardValidation = 4, // Credit Card Validation module
        DataImportExport = 8, //Data import export module
        ContactManagement = 0x20, // Contact Management Module
        HayBrokerage = 0x40, // Hay Brokerage Module
        SeedInventoryControl = 0x80, // Seed Inventory Control
        Entomology = 0x100, // Entomology
        MultiCurrency = 0x200, // Multi Currency Module
        PropertyManagement = 0x400,	// Properties
        LaborContractor = 0x800, // Labor Contractor Module
        CertifiedPayroll = 0x1000, // Certified Payroll Module
        SawSharpening = 0x2000, // Saw Sharpening Module
        CoffeeRoasting = 0x4000, // Coffee Roasting Module
        PackingShed = 0x8000, // Packing Shed Module
    }
}

namespace WebServices.Models
{
    internal class ModsPrivs
    {
        public string Apl { get; set; }
        public PrimaryModules MainModules { get; set; }
        public SecondaryModules SecondaryModules { get; set; }
        /// <summary>
        /// The array is fixed at 32 entries and has no setter, so callers fill its slots in place.
        /// Every slot starts as Privileges.None.
        /// </summary>
        public Privileges[] Privs { get; } = new Privileges[32];
    }
}
