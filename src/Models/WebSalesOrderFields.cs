/*
 * Assigns the numbers 1 through 30, each used once, to sales order header fields, line fields,
 * list fields and a custom data key and value. They are static readonly rather than const, so they
 * cannot serve as switch case labels or attribute arguments.
 */
namespace WebServices.Models
{
    internal static class WebSalesOrderFields
    {
        /// <summary>
        /// Numbers 1 to 11 follow SalesOrder's header properties and flags in declaration order.
        /// From 12 on they follow LineItem's properties, then lists and totals, with SO_program
        /// placed at 28 after the list fields.
        /// </summary>
        public static readonly int SO_number = 1;
        public static readonly int SO_order_date = 2;
        public static readonly int SO_customer = 3;
        public static readonly int SO_ship_to = 4;
        public static readonly int SO_ship_via = 5;
        public static readonly int SO_ordered_by = 6;
        public static readonly int SO_ship_date = 7;
        public static readonly int SO_comments = 8;
        public static readonly int SO_zipcode = 9;
        public static readonly int SO_finalized = 10;
        public static readonly int SO_voided = 11;
        public static readonly int SO_enduser = 12;
        public static readonly int SO_qty_ordered = 13;
        public static readonly int SO_uom = 14;
        public static readonly int SO_inventory = 15;
        public static readonly int SO_howpak = 16;
        public static readonly int SO_description = 17;
        public static readonly int SO_unit_price = 18;
        public static readonly int SO_corn_size = 19;
        public static readonly int SO_treatment = 20;
        public static readonly int SO_species = 21;
        public static readonly int SO_variety = 22;
        public static readonly int SO_howpak_list = 23;
        public static readonly int SO_treatment_list = 24;
        public static readonly int SO_total_dollars = 25;
        public static readonly int SO_program_list = 26;
        public static readonly int SO_cornsize_list = 27;
        public static readonly int SO_program = 28;
        /// <summary>
        /// The key and the value of one CustomData entry get separate numbers, 29 and 30.
        /// </summary>
        public static readonly int SO_customDataKey = 29;
        public static readonly int SO_customDataValue = 30;
    }
}
