/*
 * Models one sales order line with its quantity, unit, item and pricing fields. A line is valid
 * only when InventoryItemID is non-empty.
 */
using Newtonsoft.Json;

namespace WebServices.Models
{
    internal class LineItem
    {
        public string EndUserID { get; set; }
        /// <summary>
        /// In JSON this property is written and read as qtyOrd instead of its property name.
        /// </summary>
        [JsonProperty("qtyOrd")]
        public int QuantityOrdered { get; set; }
        public string UM { get; set; }
        public string InventoryItemID { get; set; }
        public string HowPak { get; set; }
        public string Description { get; set; }
        public string CornSize { get; set; }
        public string Treatment { get; set; }
        public string Program { get; set; }
        /// <summary>
        /// UnitPrice is a string, so the order diff compares prices as plain text.
        /// </summary>
        public string UnitPrice { get; set; }
        public string Specie { get; internal set; }
        public string Variety { get; internal set; }
        

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(InventoryItemID);
        }
    }
}
