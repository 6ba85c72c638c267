/*
 * Sends name requests through SystemTests.Call and checks the stored name and AR records. Record
 * follows a name id to its record, ArOf follows a customer's name record through relation 1 of
 * field 1 to its AR, and Related lists every relation of a field, numbered from 1 up to
 * RelationCount. The tests expect ship-tos in AR field 2 and end users in field 13, and inserted
 * names stay in the shared store.
 */
using System.Linq;
using Belrelor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>name.insert_name / check_name / associate_name / disassociate_name, read back from the stand-in store.</summary>
    public class NameTests
    {
        static JObject Call(string method, string data) => SystemTests.Call("name", method, data);

        static ManagedMMD Record(string id) => ManagedMMD.GetMMD(1, DmaManagement.GetNameDMA(Host.Program.Setup(), id));

        static ManagedMMD ArOf(string customerId) => ManagedMMD.GetMMD(1, Record(customerId).GetRelation(1, 1));

        static ulong[] Related(ManagedMMD record, int field) => Enumerable.Range(1, record.RelationCount(field)).Select(n => record.GetRelation(field, n)).ToArray();

        static string Insert(string customerId, string type, string name)
        {
            // Inserts with Id new; the answer's data is the new name's id.
            var answer = Call("insert_name", "{\"CustomerID\":\"" + customerId + "\",\"Type\":\"" + type + "\",\"Name\":{\"Id\":\"new\",\"Name\":\"" + name + "\","
                + "\"Address1\":\"5 Elm St\",\"City\":\"Minot\",\"State\":\"ND\",\"Zip\":\"58701\",\"Phone\":\"701-555-0199\"}}");
            return (string)answer["data"];
        }

        [Fact]
        public void InsertFilesAShipToOrEndUserOfTheCustomer()
        {
            var shipTo = Insert("C1001", "shipTo", "Ben North Bin");
            var endUser = Insert("C1000", "endUser", "Ike Moss");
            var record = Record(shipTo);
            // The ship-to's name is stored at field 2 and again, upper-cased with spaces removed,
            // at field 3, so Ben North Bin becomes BENNORTHBIN; the zip lands in field 7.
            Assert.Equal("Ben North Bin", record.GetFieldString(2, 1));
            Assert.Equal("BENNORTHBIN", record.GetFieldString(3, 1));
            Assert.Equal("58701", record.GetFieldString(7));
            Assert.Contains(DmaManagement.GetNameDMA(Host.Program.Setup(), shipTo), Related(ArOf("C1001"), 2));
            Assert.Contains(DmaManagement.GetNameDMA(Host.Program.Setup(), endUser), Related(ArOf("C1000"), 13));
            // The end user's own AR must carry the same field 62 as C1000's AR.
            Assert.Equal(ArOf("C1000").GetFieldString(62), ManagedMMD.GetMMD(1, Record(endUser).GetRelation(1, 1)).GetFieldString(62));
        }

        /// <summary>
        /// Criteria match without regard to case (dale, nd); an empty City does not narrow the
        /// match, and a zip that no record has gives an empty list.
        /// </summary>
        [Theory]
        [InlineData("\"Name\":\"dale\",\"State\":\"nd\"", "E3000")]
        [InlineData("\"Name\":\"Ben Seeds\",\"City\":\"\"", "S2000,S2001")]
        [InlineData("\"Name\":\"dale\",\"Zip\":\"99999\"", "")]
        public void CheckNameAnswersTheMatchingEndUsersAndShipTos(string criteria, string expected)
        {
            var answer = Call("check_name", "{\"Name\":{\"Id\":\"?\"," + criteria + "}}");
            Assert.Equal(expected, string.Join(",", answer["data"].Select(n => (string)n["Id"])));
        }

        [Theory]
        [InlineData("E3000", "endUser", 13, "end user")]
        [InlineData("S2000", "shipTo", 2, "ship to")]
        public void AssociateAndDisassociateEditTheCustomersList(string nameId, string type, int relation, string warning)
        {
            // The same request runs four times: the first associate succeeds, the second answers a
            // warning, disassociate removes the link, and a second disassociate answers a warning,
            // so C1002 ends as it began.
            var request = "{\"NameID\":\"" + nameId + "\",\"CustomerID\":\"C1002\",\"Type\":\"" + type + "\"}";
            var dma = DmaManagement.GetNameDMA(Host.Program.Setup(), nameId);
            Assert.Equal("success", (string)Call("associate_name", request)["status"]);
            Assert.Equal("warning: Already has " + warning + ".", (string)Call("associate_name", request)["message"]);
            Assert.Contains(dma, Related(ArOf("C1002"), relation));
            Assert.Equal("success", (string)Call("disassociate_name", request)["status"]);
            Assert.DoesNotContain(dma, Related(ArOf("C1002"), relation));
            Assert.Equal("warning: Does not have name associated.", (string)Call("disassociate_name", request)["message"]);
        }

        /// <summary>
        /// Each case names the message the service answers: a missing Type or Id, an unknown
        /// customer or name, and a method the name class lacks, which answers No function given.
        /// </summary>
        [Theory]
        [InlineData("insert_name", "{\"CustomerID\":\"C1000\",\"Name\":{\"Id\":\"new\"}}", "Bad Request")]
        [InlineData("insert_name", "{\"CustomerID\":\"ZZZ9\",\"Type\":\"endUser\",\"Name\":{\"Id\":\"new\",\"Phone\":\"1\"}}", "Customer ID required.")]
        [InlineData("check_name", "{\"Name\":{\"Name\":\"ben\"}}", "Bad Request")]
        [InlineData("associate_name", "{\"NameID\":\"E3000\",\"CustomerID\":\"ZZZ9\",\"Type\":\"endUser\"}", "Could not find name ZZZ9")]
        [InlineData("disassociate_name", "{\"CustomerID\":\"C1000\",\"Type\":\"endUser\"}", "Bad request.")]
        [InlineData("disassociate_name", "{\"NameID\":\"E3000\",\"CustomerID\":\"ZZZ9\",\"Type\":\"endUser\"}", "Customer ID required.")]
        [InlineData("rename", "{}", "No function given")]
        public void InvalidRequestsGetTheServicesError(string method, string data, string message)
        {
            var answer = Call(method, data);
            Assert.Equal("error", (string)answer["status"]);
            Assert.Equal(message, (string)answer["message"]);
        }
    }
}
