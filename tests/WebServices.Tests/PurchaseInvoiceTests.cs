/*
 * Reads the seeded PI file through select_purchaseInvoice and compares compact JSON text, so
 * property order and spacing matter.
 */
using Xunit;

namespace WebServices.Tests
{
    /// <summary>purchaseInvoice.select_purchaseInvoice on the seeded PI file of the stand-in store.</summary>
    public class PurchaseInvoiceTests
    {
        static string Select(string data)
        {
            Host.Program.Setup();
            return SystemTests.Call("purchaseInvoice", "select_purchaseInvoice", data).ToString(Newtonsoft.Json.Formatting.None);
        }

        [Fact]
        public void SelectReadsTheInvoiceByItsId()
        {
            // The id matches without regard to case, and only the Id comes back; an unknown id
            // answers code 4 and an empty one code 2.
            Assert.Equal("{\"status\":\"success\",\"data\":{\"Id\":\"PI-5002\"}}", Select("{\"Id\":\"pi-5002\"}"));
        }

        [Theory]
        [InlineData("{\"Id\":\"PI-9999\"}", 4)]
        [InlineData("{\"Id\":\"\"}", 2)]
        public void SelectRefusesAnUnknownOrEmptyId(string data, int code)
        {
            Assert.Contains("\"code\":" + code + "}", Select(data));
        }
    }
}
