/*
 * Models a sales order with header fields, status flags, custom key-value data and line items, and
 * compares its lines with another order's. GetDiff walks both line lists in step and returns a
 * JSON array of change records. This happens only when the line counts differ; equal counts give
 * an empty array.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace WebServices.Models
{
    internal class SalesOrder
    {
        public string OrderID { get; set; }
        public string OrderDate { get; set; }
        public string CustomerID { get; set; }
        public string ShipToID { get; set; }
        public string ShipVia { get; set; }
        public string OrderedBy { get; set; }
        public string ShipDate { get; set; }
        public string Comments { get; set; }
        public string Zipcode { get; set; }
        public bool Finalized { get; set; }
        public bool Voided { get; set; }
        public Dictionary<string, string> CustomData { get; set; }

        /// <summary>
        /// The order is valid when OrderID and CustomerID are set and every line names an item. A
        /// null LineItems list passes.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(OrderID) ||
                string.IsNullOrEmpty(CustomerID) ||
                LineItems != null && !LineItems.All(li => li.IsValid()))
            {
                return false;
            }

            return true;
        }

        public List<LineItem> LineItems { get; set; } = new List<LineItem>();

        /// <summary>
        /// Two cursors advance together: i over this order and j over fullOrder. When the items
        /// differ and one side is a BOX line, the other cursor is held back by decrementing it, so
        /// the BOX is stepped over. Example: this [A,B] against full [A,BOX,B] gives Same, then
        /// AddBOX with the BOX line, then Same.
        /// </summary>
        public JArray GetDiff(SalesOrder fullOrder)
        {
            var lineCount = LineItems.Count;
            var fullLineCount = fullOrder.LineItems.Count;
            JArray differences = new JArray();

            // Equal counts skip the walk entirely, so a same-length order with changed prices
            // yields an empty array.
            if (lineCount != fullLineCount)
            {
                // The walk stops when either list runs out, so lines past the end of the shorter
                // list get no record.
                for (int i = 0, j = 0; i < lineCount && j < fullLineCount; i++, j++)
                {
                    var toBeLine = LineItems[i];
                    var serverLine = fullOrder.LineItems[j];

                    // When the items differ and neither is BOX, no record is added and both
                    // cursors move on.
                    if (toBeLine.InventoryItemID != serverLine.InventoryItemID)
                    {
                        if (serverLine.InventoryItemID == "BOX")
                        {
                            var box = new JObject();
                            box.Add("type", "AddBOX");
                            var lineObject = JObject.FromObject(serverLine);
                            box.Add("box", lineObject);
                            differences.Add(box);
                            i--;
                        }
                        else if (toBeLine.InventoryItemID == "BOX")
                        {
                            var newLine = new JObject();
                            newLine.Add("type", "RemoveBOX");
                            differences.Add(newLine);
                            // Holding j back lets the next pass compare this order's next line
                            // with the same server line. Example: [A,BOX,B] against [A,B] gives
                            // Same, RemoveBOX, Same.
                            j--;
                        }
                    }
                    else
                    {
                        // Prices compare as strings, so "5" against "5.00" counts as a change,
                        // reported with the server's price.
                        if (toBeLine.UnitPrice != serverLine.UnitPrice)
                        {
                            var newLine = new JObject();
                            newLine.Add("type", "PriceChange");
                            newLine.Add("newPrice", serverLine.UnitPrice.ToString());
                            differences.Add(newLine);
                        }
                        else
                        {
                            var unchanged = new JObject();
                            unchanged.Add("type", "Same");
                            differences.Add(unchanged);
                        }
                    }
                }
            }
            return differences;
        }
    }
}
