/*
 * These tests drive the salesOrders service for dealer C1001 through SystemTests.Call, which wraps
 * each method name and JSON data in a full request. The helpers build request bodies by joining
 * strings, so the order IDs and item codes passed in must not contain quote characters. Most tests
 * first create a fresh order and read back its assigned orderID. Later calls then select, update,
 * add lines to, finalize or void that order, and the tests compare the service's data, code or
 * message fields with the expected values.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>The salesOrders service through ReceiveRequest, on the dealer C1001 of the seed data.</summary>
    public class SalesOrderTests
    {
        static JObject Call(string method, string data) => SystemTests.Call("salesOrders", method, data);

        /// <summary>
        /// The customerId can be overridden so a test can ask for one dealer's order under another
        /// dealer's ID; with "C1000" the service answers code 5.
        /// </summary>
        static JObject Order(string orderId, string customerId = "C1001") => Call("select_salesOrder", "{\"customerID\":\"" + customerId + "\",\"orderID\":\"" + orderId + "\"}");

        static JObject Create(string lines, string extra = "")
        {
            // The orderID is sent empty and the test reads the new one back from data.orderID. The
            // extra fragment is spliced in right after the customerID value, so it must start with
            // a comma.
            return Call("create_salesOrder", "{\"customerID\":\"C1001\"" + extra + ",\"order\":{\"orderID\":\"\",\"customerID\":\"C1001\",\"shipToID\":\"S2001\","
                + "\"customData\":{\"po\":\"77\"},\"lineItems\":[" + lines + "]}}");
        }

        static string Line(string item, int quantity) => "{\"inventoryItemID\":\"" + item + "\",\"qtyOrd\":" + quantity + "}";

        /// <summary>
        /// Only the new order's ID is returned and the status is not checked, so a failed create
        /// shows up later as a null ID.
        /// </summary>
        static string Created(string lines) => (string)Create(lines)["data"]["orderID"];

        static JObject Send(string method, string orderId, string extra = "")
        {
            // This fragment is spliced in the same way as in Create, so any extra must also begin
            // with a comma.
            return Call(method, "{\"customerID\":\"C1001\",\"orderID\":\"" + orderId + "\"" + extra + "}");
        }

        [Theory]
        [InlineData("select_listContents", "howpak[0]", "50 LB BAG")]
        [InlineData("select_shipToList", "[1].Id", "S2001")]
        [InlineData("select_endUserList", "[0].Name", "Dale Okafor")]
        [InlineData("select_salesOrderList", "[0].OrderID", "SO0900")]
        [InlineData("select_userData", "shipTos[0].City", "Fargo")]
        public void ListsOfTheDealer(string method, string path, string expected)
        {
            // The path is resolved with SelectToken relative to data; for example "[1].Id" reads
            // the Id of the second ship-to entry.
            Assert.Equal(expected, (string)Call(method, "{\"customerID\":\"C1001\"}")["data"].SelectToken(path));
        }

        [Fact]
        public void CreatedOrderIsListedAndSelectedWithItsLines()
        {
            // The first line sends a unitPrice of "120.00", but the assertion below expects
            // "125.00" back, so the stored price is not the one sent.
            var answer = Create("{\"inventoryItemID\":\"CORN-100\",\"qtyOrd\":20,\"UM\":\"BAG\",\"endUserID\":\"E3000\",\"unitPrice\":\"120.00\"}," + Line("SOY-200", 5));
            Assert.Equal(1, (int)answer["data"]["messageID"]);
            var id = (string)answer["data"]["orderID"];
            Assert.Contains(id, Call("select_salesOrderList", "{\"customerID\":\"C1001\"}")["data"].Select(o => (string)o["OrderID"]));
            var order = Order(id)["data"];
            Assert.Equal("S2001", (string)order["ShipToID"]);
            Assert.Equal("77", (string)order["CustomData"]["po"]);
            Assert.Equal("E3000", (string)order["LineItems"][0]["EndUserID"]);
            Assert.Equal("125.00", (string)order["LineItems"][0]["UnitPrice"]);
            Assert.Equal("SOYBEAN", (string)order["LineItems"][1]["Specie"]);
            // A plain one-line create answers messageID 0, unlike the richer order above, which
            // answers 1.
            Assert.Equal(0, (int)Create(Line("SOY-200", 1))["data"]["messageID"]);
        }

        [Fact]
        public void UpdateReplacesHeaderAndLines()
        {
            var id = Created(Line("CORN-100", 2));
            // The replacement order sends no customData, yet the assertions still find po "77", so
            // custom data survives an update while the ship-to and line items are replaced.
            var answer = Send("update_salesOrder", id, ",\"sendUpdates\":2,\"order\":{\"orderID\":\"" + id + "\",\"customerID\":\"C1001\",\"shipToID\":\"S2000\","
                + "\"comments\":\"changed\",\"lineItems\":[" + Line("ALF-300", 3) + "]}");
            // With sendUpdates 2 the answer carries the updated order under data.item.
            Assert.Equal("changed", (string)answer["data"]["item"]["Comments"]);
            var order = Order(id)["data"];
            Assert.Equal("S2000", (string)order["ShipToID"]);
            Assert.Equal("ALF-300", (string)Assert.Single(order["LineItems"])["InventoryItemID"]);
            Assert.Equal("77", (string)order["CustomData"]["po"]);
        }

        [Fact]
        public void AddLineItemsAppendsLines()
        {
            var id = Created(Line("CORN-100", 2));
            Assert.Equal("success", (string)Send("add_lineItems", id, ",\"items\":[{\"inventoryItemID\":\"SOY-200\",\"qtyOrd\":7,\"program\":\"STANDARD\"}]")["status"]);
            var lines = Order(id)["data"]["LineItems"];
            Assert.Equal(2, lines.Count());
            Assert.Equal("STANDARD", (string)lines[1]["Program"]);
            // A line with no inventoryItemID is refused with the exact text "Bad order.".
            Assert.Equal("Bad order.", (string)Send("add_lineItems", id, ",\"items\":[{\"qtyOrd\":1}]")["message"]);
        }

        [Fact]
        public void FinalizeAndVoidCloseTheOrderOnce()
        {
            var finalized = Created(Line("CORN-100", 1));
            var voided = Created(Line("CORN-100", 1));
            Assert.Equal("success", (string)Send("finalize_salesOrder", finalized)["status"]);
            Assert.Equal("success", (string)Send("void_salesOrder", voided)["status"]);
            Assert.True((bool)Order(finalized)["data"]["Finalized"]);
            Assert.True((bool)Order(voided)["data"]["Voided"]);
            // A second finalize or void of the same order answers code 1 instead of success.
            Assert.Equal(1, (int)Send("finalize_salesOrder", finalized)["code"]);
            Assert.Equal(1, (int)Send("void_salesOrder", voided)["code"]);
            // The message differs in wording from the add_lineItems refusal below, so each
            // assertion pins its own exact text.
            var update = Send("update_salesOrder", finalized, ",\"order\":{\"orderID\":\"" + finalized + "\",\"customerID\":\"C1001\"}");
            Assert.Equal("Couldn't update sales order.", (string)update["message"]);
            Assert.Equal(1, (int)Send("add_lineItems", voided, ",\"items\":[" + Line("CORN-100", 1) + "]")["code"]);
        }

        [Fact]
        public void LotsCoverLinesUntilOtherOpenOrdersHoldThem()
        {
            // ALF-300 has one 1000 LB lot, sold in 25 LB bags: 40 bags.
            var first = Create(Line("ALF-300", 10), ",\"setupLotInfo\":true");
            Assert.Equal("success", (string)first["status"]);
            var second = Create(Line("ALF-300", 31), ",\"setupLotInfo\":true");
            // 10 of the 40 bags are already taken, so 30 remain for the 31 asked; the service
            // answers code 7 and lists the 1 missing bag under missingItems.
            Assert.Equal(7, (int)second["code"]);
            Assert.Equal(1.0, (double)second["data"]["missingItems"][0]["Quantity"]);
            Send("void_salesOrder", (string)first["data"]["orderID"]);
            // Voiding the first order frees its 10 bags, so all 40 are open again and the 31 fit.
            // The returned item uses the lower-case key qtyOrd, unlike the LineItems of
            // select_salesOrder.
            var finalize = Send("finalize_salesOrder", (string)second["data"]["orderID"], ",\"setupLotInfo\":true,\"sendUpdates\":2");
            Assert.Equal(31, (int)finalize["data"]["item"]["LineItems"][0]["qtyOrd"]);
        }

        [Fact]
        public void RequestErrorsGetTheServiceCodes()
        {
            var id = Created(Line("CORN-100", 1));
            // The request has no customerID and gets code 3; the next call has no orderID and gets
            // code 2.
            Assert.Equal(3, (int)Call("select_salesOrder", "{\"orderID\":\"" + id + "\"}")["code"]);
            Assert.Equal(2, (int)Call("void_salesOrder", "{\"customerID\":\"C1001\"}")["code"]);
            Assert.Equal(4, (int)Order("NO-SUCH")["code"]);
            Assert.Equal(5, (int)Order(id, "C1000")["code"]);
            // Creating an order whose orderID already exists answers code 8.
            Assert.Equal(8, (int)Call("create_salesOrder", "{\"customerID\":\"C1001\",\"order\":{\"orderID\":\"" + id + "\",\"customerID\":\"C1001\"}}")["code"]);
            Assert.Equal("Couldn't create sales order.", (string)Create(Line("NO-ITEM", 1))["message"]);
            Assert.Equal("Bad request.", (string)Create("{\"qtyOrd\":1}")["message"]);
            // The order object has no orderID and is refused with "Bad Order", which differs in
            // case and punctuation from the add_lineItems text.
            Assert.Equal("Bad Order", (string)Send("update_salesOrder", id, ",\"order\":{\"customerID\":\"C1001\"}")["message"]);
            Assert.Equal("No function given.", (string)Call("select_nothing", "{}")["message"]);
        }
    }
}
