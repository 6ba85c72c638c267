/*
 * Models a sales order without the finalized and voided flags, and compares it with a server's
 * full order. GetDiff wraps the server order's ID and a JSON array of line records in one object.
 * As in SalesOrder, the array stays empty when both orders have the same number of lines.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace WebServices.Models
{
    internal class NewSalesOrder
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

        public Dictionary<string, string> CustomData { get; set; }

        public List<LineItem> LineItems { get; set; } = new List<LineItem>();

        public JObject GetDiff(SalesOrder fullOrder)
        {
            JObject diff = new JObject();
            diff.Add("orderID", fullOrder.OrderID);
            var lineCount = LineItems.Count;
            var fullLineCount = fullOrder.LineItems.Count;

            JArray differences = new JArray();
            if (lineCount != fullLineCount)
            {
                // The walk stops when either list runs out, so extra lines on the longer side get
                // no record.
                for (int i = 0, j = 0; i < lineCount && j < fullLineCount; i++, j++)
                {
                    var toBeLine = LineItems[i];
                    var serverLine = fullOrder.LineItems[j];

                    // Any item mismatch is taken as an inserted server line: it is reported as
                    // AddBOX with the server line, and i is held back whatever the item ID.
                    // Example: [A,B] against [A,X,B] gives Same, AddBOX with X, Same.
                    if (toBeLine.InventoryItemID != serverLine.InventoryItemID)
                    {
                        var box = new JObject();
                        box.Add("type", "AddBOX");
                        var lineObject = JObject.FromObject(serverLine);
                        box.Add("box", lineObject);
                        differences.Add(box);
                        i--;
                    }
                    else
                    {
                        var unchanged = new JObject();
                        unchanged.Add("type", "Same");
                        differences.Add(unchanged);
                    }
                }
            }

            diff.Add("lineItems", differences);
            return diff;
        }


        /// <summary>
        /// Unlike SalesOrder, OrderID may be empty here. Only CustomerID and line validity are
        /// checked.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(CustomerID) ||
                LineItems != null && !LineItems.All(li => li.IsValid()))
            {
                return false;
            }

            return true;
        }
    }
}
