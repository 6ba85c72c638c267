/*
 * Runs inventory select and select_quantities through SystemTests.Call against the seed items and
 * lots, and in one test opens and voids a sales order to see the quantity it holds. Quantity picks
 * an item's quantity out of the answer's data array by id and gives null when the item is not
 * listed. Tests that change the store, by an order or by a field, undo the change before they end.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>inventory.select / select_quantities through ReceiveRequest, on the seed items and lots.</summary>
    public class InventoryTests
    {
        static JObject Call(string method, string data) => SystemTests.Call("inventory", method, data);

        static int? Quantity(JObject answer, string id) => (int?)answer["data"].FirstOrDefault(i => (string)i["id"] == id)?["quantity"];

        /// <summary>
        /// With ById the keyword must equal a whole item id apart from case, so CORN-1 finds
        /// nothing; without it, corn matches both CORN items, while soy and alf are expected to
        /// find none.
        /// </summary>
        [Theory]
        [InlineData("corn-100", true, "CORN-100")]
        [InlineData("CORN-1", true, "")]
        [InlineData("corn", false, "CORN-100,CORN-200")]
        [InlineData("soy", false, "")]
        [InlineData("alf", false, "")]
        public void SelectFindsWebItemsByIdOrSpecie(string keyword, bool byId, string expected)
        {
            var answer = Call("select", "{\"Keywords\":[\"" + keyword + "\"],\"ById\":" + (byId ? "true" : "false") + "}");
            Assert.Equal(expected, string.Join(",", answer["data"].Select(i => (string)i["ItemId"])));
        }

        [Fact]
        public void QuantitiesCountFreeLotsOfTheLocationsLessWhatOrdersHold()
        {
            // CORN-200: a 1000 KG lot at NORTH is 2204 LB, 27 bags of 80 LB; its SOUTH lot is not counted.
            var all = SystemTests.Call("inventory", "select_quantities", "{}");
            Assert.Equal(27, Quantity(all, "CORN-200"));
            Assert.Equal(120, Quantity(all, "SOY-200"));
            Assert.Null(Quantity(all, "ALF-300"));

            // Orders 5 of CORN-200 for C1001, which must drop its quantity from 27 to 22; voiding
            // the order brings it back to 27.
            var order = SystemTests.Call("salesOrders", "create_salesOrder", "{\"customerID\":\"C1001\",\"setupLotInfo\":true,\"order\":{\"orderID\":\"\","
                + "\"customerID\":\"C1001\",\"lineItems\":[{\"inventoryItemID\":\"CORN-200\",\"qtyOrd\":5}]}}");
            Assert.Equal(22, Quantity(Call("select_quantities", "{\"for\":[\"CORN-200\"]}"), "CORN-200"));
            SystemTests.Call("salesOrders", "void_salesOrder", "{\"customerID\":\"C1001\",\"orderID\":\"" + order["data"]["orderID"] + "\"}");
            Assert.Equal(27, Quantity(Call("select_quantities", "{\"for\":[\"CORN-200\"]}"), "CORN-200"));
        }

        [Fact]
        public void QuantitiesForIdsLeaveRetiredItemsOutAndCountUnweighedPounds()
        {
            Assert.Empty((JArray)Call("select_quantities", "{\"for\":[\"ALF-300\"]}")["data"]);
            // An item sold by a text with no weight in it counts the lots' pounds.
            var item = DmaManagement.GetInventoryItemDMA(Host.Program.Setup(), "CORN-200");
            // Field 28 of the item is set to BAG, a text with no weight in it, so the quantity
            // becomes the lots' 2204 pounds instead of bags; the old value is put back in finally.
            var howSold = HostTests.PutField(item, 28, "BAG");
            try
            {
                Assert.Equal(2204, Quantity(Call("select_quantities", "{\"for\":[\"CORN-200\"]}"), "CORN-200"));
            }
            finally
            {
                HostTests.PutField(item, 28, howSold);
            }
            Assert.True(Native.Strings.CheckFlagString("DRM", "WEB, DRM"));
        }

        [Theory]
        [InlineData("{\"since\":\"abc\"}", "'since' is not a number")]
        [InlineData("{\"since\":{}}", "'since' is not a number")]
        [InlineData("{\"for\":\"CORN-200\"}", "'for' is not an array of ids")]
        public void MalformedQuantityRequestsAreRefused(string data, string message)
        {
            Assert.Equal(message, (string)Call("select_quantities", data)["message"]);
        }
    }
}
