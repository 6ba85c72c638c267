/*
 * Queries the odata class with URLs and asks GetMetaData for the model, checking the answers
 * against the seed records. Get calls Setup first and passes the URL as one JSON string through
 * SystemTests.Call. Values pulls one property from each entity of a collection answer, in the
 * order given.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>odata.get and odata.GetMetaData on the seed records of the stand-in store.</summary>
    public class ODataTests
    {
        static JObject Get(string url)
        {
            Host.Program.Setup();
            return SystemTests.Call("odata", "get", JsonConvert.ToString(url));
        }

        static string[] Values(JObject answer, string property)
        {
            return answer["data"]["value"].Select(e => (string)e[property]).ToArray();
        }

        [Fact]
        public void MetaDataIsTheModelAndIsWrittenToDataModel()
        {
            Host.Program.Setup();
            // The CSDL must list the ARs set, and the call must also write csdl.xml and
            // PilotTables.json into DataModel under the current directory.
            var csdl = (string)SystemTests.Call("odata", "GetMetaData", "null")["data"];
            Assert.Contains("<EntitySet Name=\"ARs\" EntityType=\"Pilot.NS.AR\">", csdl);
            Assert.True(File.Exists(Path.Combine("DataModel", "csdl.xml")));
            // INVENTORY's SPECIE and VARIETY indexes are two alternate keys, not one of two fields.
            var inventory = csdl.Substring(csdl.IndexOf("<EntityType Name=\"INVENTORY\""));
            inventory = inventory.Substring(0, inventory.IndexOf("</EntityType>"));
            Assert.Equal(2, inventory.Split("Type=\"OData.Community.Keys.V1.AlternateKey\"").Length - 1);
            Assert.True(File.Exists(Path.Combine("DataModel", "PilotTables.json")));
        }

        [Fact]
        public void EntitySetWalksTheMasterListWithTheSelectedFields()
        {
            // With $select only @odata.type, ID and CITY appear, in that order; Subset requires
            // the listed seed ids to be among all the NAME ids.
            var names = (JArray)Get("NAMEs?$select=ID,CITY")["data"]["value"];
            var ben = (JObject)names.Single(e => (string)e["ID"] == "C1001");
            Assert.Equal(new[] { "@odata.type", "ID", "CITY" }, ben.Properties().Select(p => p.Name));
            Assert.Equal("Fargo", (string)ben["CITY"]);
            Assert.Subset(names.Select(e => (string)e["ID"]).ToHashSet(), new[] { "C1000", "C1002", "S2000", "S2001", "E3000" }.ToHashSet());
        }

        [Fact]
        public void KeyLookupFindsOnlyTheExactKey()
        {
            // The key matches without regard to case, so c1001 finds C1001, and the date is
            // written as yyyy-MM-dd; the partial key C answers an error.
            var ben = Get("NAMEs('c1001')");
            Assert.Equal("C1001", (string)ben["data"]["ID"]);
            Assert.Equal("1978-09-15", (string)ben["data"]["DATE_ESTABLISHED"]);
            Assert.Equal("error", (string)Get("NAMEs('C')")["status"]);
        }

        /// <summary>
        /// Cases cover string eq and ne, integer and date comparisons joined with and, a
        /// parenthesised or compared to true, and has on the SO flags, where Completed or a bare
        /// quoted name matches SO0900 but Void or Completed,Void does not.
        /// </summary>
        [Theory]
        [InlineData("NAMEs", "ID eq 'C1001'", "ID", "C1001")]
        [InlineData("NAMEs", "ID ne 'C1001' and DATE_ESTABLISHED gt 1900-01-01", "ID", "C1000,C1002")]
        [InlineData("NAMEs", "TYPE eq 16 and ID eq 'E3000'", "ID", "E3000")]
        [InlineData("NAMEs", "TYPE gt 16", "ID", "")]
        [InlineData("NAMEs", "DATE_ESTABLISHED le 1978-09-15 and DATE_ESTABLISHED ne 1900-01-01", "ID", "C1000,C1001")]
        [InlineData("NAMEs", "DATE_ESTABLISHED eq 1985-03-02", "ID", "C1002")]
        [InlineData("NAMEs", "(ID eq 'C1000' or ID eq 'C1002') eq true", "ID", "C1000,C1002")]
        [InlineData("SOs", "FLAG_STRING has Pilot.NS.SalesOrderStatuses'Completed' and ORDER_NUMBER eq 'SO0900'", "ORDER_NUMBER", "SO0900")]
        [InlineData("SOs", "FLAG_STRING has Pilot.NS.SalesOrderStatuses'Void' and ORDER_NUMBER eq 'SO0900'", "ORDER_NUMBER", "")]
        [InlineData("SOs", "FLAG_STRING has Pilot.NS.SalesOrderStatuses'Completed,Void' and ORDER_NUMBER eq 'SO0900'", "ORDER_NUMBER", "")]
        [InlineData("SOs", "FLAG_STRING has 'Completed' and ORDER_NUMBER eq 'SO0900'", "ORDER_NUMBER", "SO0900")]
        public void FilterComparesStringsIntegersDatesBooleansAndEnums(string set, string filter, string key, string expected)
        {
            var answer = Get(set + "?$filter=" + filter + "&$select=" + key);
            Assert.Equal(expected, string.Join(",", Values(answer, key)));
        }

        [Fact]
        public void FlagLettersPastBit31AreNotLowerFlags()
        {
            // W is bit 32 of the SO's flags, which has no member; it is no Void.
            var order = DmaManagement.GetOrderDMA(Host.Program.Setup(), "SO0900");
            // With field 31 set to 1,W, the Void filter must find nothing and FLAG_STRING must
            // read only Completed; the old value is restored in finally.
            var flags = HostTests.PutField(order, 31, "1,W");
            try
            {
                Assert.Empty(Values(Get("SOs?$filter=FLAG_STRING has Pilot.NS.SalesOrderStatuses'Void' and ORDER_NUMBER eq 'SO0900'&$select=ORDER_NUMBER"), "ORDER_NUMBER"));
                Assert.Equal("Completed", (string)Get("SOs('SO0900')?$select=FLAG_STRING")["data"]["FLAG_STRING"]);
            }
            finally
            {
                HostTests.PutField(order, 31, flags);
            }
        }

        [Fact]
        public void SkipPassesOverTheFirstRecordsThatTheFilterAccepts()
        {
            // $skip counts after $filter: with PI-5001 filtered out, skipping 1 leaves PI-5003
            // first, while skip 1 and top 1 alone give PI-5002.
            Assert.Equal(new[] { "PI-5002" }, Values(Get("PIs?$skip=1&$top=1&$select=ID"), "ID"));
            Assert.Equal(new[] { "PI-5003" }, Values(Get("PIs?$filter=ID ne 'PI-5001'&$skip=1&$select=ID"), "ID"));
        }

        [Fact]
        public void ExpandWritesRelationsAndComplexFields()
        {
            // Nested $select and $filter, separated by semicolons, apply inside each expanded
            // relation; SO0900's line items carry ORIGINAL_QUANTITY, which the order itself lacks,
            // and NAME expands to one object, not an array.
            var ben = Get("ARs('BEN@SEEDS.EXAMPLE')?$select=LOGIN&$expand=SHIP_TOS($select=ID;$filter=CITY eq 'Bismarck'),END_USERS($select=ID)")["data"];
            Assert.Equal("S2001", (string)ben["SHIP_TOS"].Single()["ID"]);
            Assert.Equal("E3000", (string)ben["END_USERS"].Single()["ID"]);

            var order = Get("SOs('SO0900')?$expand=LineItems,NAME($select=ID)")["data"];
            Assert.Null(order["ORIGINAL_QUANTITY"]);
            Assert.Equal(10, (int)order["LineItems"].Single()["ORIGINAL_QUANTITY"]);
            Assert.Equal("C1001", (string)order["NAME"]["ID"]);
        }

        [Fact]
        public void UnknownSetAndBadUrlAnswerTheError()
        {
            Assert.Equal("Resource not found for the segment 'Foo'.", (string)Get("Foo")["message"]);
            Assert.Equal("Bad Request - Error in query syntax.", (string)Get("ARs((")["message"]);
        }
    }
}
