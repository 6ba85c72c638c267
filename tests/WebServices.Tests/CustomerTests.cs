/*
 * Drives customer insert, login and update through SystemTests.Call and, after an insert, reads
 * the name and AR records back through Host.Program.Setup, DmaManagement and ManagedMMD. Insert
 * and Login join their arguments into the JSON unescaped. All tests share the store that Setup
 * loads once, so every insert here uses an email of its own.
 */
using Belrelor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>customer.insert / login / update through ReceiveRequest, read back from the stand-in store.</summary>
    public class CustomerTests
    {
        static JObject Call(string method, string data) => SystemTests.Call("customer", method, data);

        static string Insert(string email)
        {
            // Inserts with password pw and answers the data, which the tests then use as the
            // customer id.
            var answer = Call("insert", "{\"Password\":\"pw\",\"Customer\":{\"Email\":\"" + email + "\",\"Names\":[\"Dan Oak\"],"
                + "\"Phones\":[{\"Label\":\"Cell\",\"Country\":\"1\",\"Telephone\":\"555-0100\",\"Extension\":\"7\"}],"
                + "\"Address\":{\"Streets\":[\"1 Mill Rd\"],\"City\":\"Ames\",\"State\":\"IA\",\"Zip\":\"50010\",\"Country\":\"US\"}}}");
            Assert.Equal("success", (string)answer["status"]);
            return (string)answer["data"];
        }

        static JObject Login(string email, string password)
        {
            return Call("login", "{\"Email\":\"" + email + "\",\"password\":\"" + password + "\"}");
        }

        [Fact]
        public void InsertCreatesRelatedNameAndArRecords()
        {
            var id = Insert("insert@barn.example");
            var pws = Host.Program.Setup();
            // Relation 1 of the name's field 1 leads to the AR record; the email is expected at
            // name field 22 and at AR field 62, and the AR links back to the same name.
            var name = ManagedMMD.GetMMD(1, DmaManagement.GetNameDMA(pws, id));
            var ar = ManagedMMD.GetMMD(1, name.GetRelation(1, 1));
            Assert.Equal("insert@barn.example", name.GetFieldString(22));
            Assert.Equal("555-0100", name.GetFieldString(9, 1));
            Assert.Equal("insert@barn.example", ar.GetFieldString(62, 1));
            // AR field 63 must not hold the plain password, and field 42 must hold today's date as
            // yyyyMMdd; a second insert must get another id.
            Assert.NotEqual("pw", ar.GetFieldString(63, 1));
            Assert.Equal(System.DateTime.Now.ToString("yyyyMMdd"), ar.GetFieldString(42, 1));
            Assert.Equal(DmaManagement.GetNameDMA(pws, id), ar.GetRelation(1, 1));
            Assert.NotEqual(id, Insert("second@barn.example"));
        }

        [Fact]
        public void InsertTakesTheNameCounterWhenTheArCounterIsEmpty()
        {
            // With the AR counter emptied, the id comes from the name counter, N4000, which then
            // reads N4001; only the AR counter is put back afterwards.
            var arCounter = HostDatabase.GetCounter("ar/s4/0");
            HostDatabase.PutCounter("ar/s4/0", "");
            HostDatabase.PutCounter("name/id/0", "N4000");
            try
            {
                Assert.Equal("N4000", Insert("counter@barn.example"));
                Assert.Equal("N4001", HostDatabase.GetCounter("name/id/0"));
            }
            finally
            {
                HostDatabase.PutCounter("ar/s4/0", arCounter);
            }
        }

        [Fact]
        public void InsertOfAnExistingCustomerIsRefused()
        {
            var answer = Call("insert", "{\"Password\":\"x\",\"Customer\":{\"Email\":\"ADA@farms.example\"}}");
            Assert.Equal(8, (int)answer["code"]);
        }

        [Fact]
        public void LoginAnswersTheCustomer()
        {
            // On a company that is not the seed company, field 63 is the password and no dealer flag.
            var answer = Login("ben@seeds.example", "ben-pass,C");
            Assert.Equal("C1001", (string)answer["data"]["CustomerId"]);
            Assert.Equal("Customer", (string)answer["data"]["Role"]);
            Assert.Equal("Suite 2", (string)answer["data"]["Address"]["Streets"][1]);
        }

        [Fact]
        public void LoginFallsBackToHostUsersAndRefusesOthers()
        {
            // UserName in place of Email logs in the host user admin, with Role User and Mods 15;
            // a wrong customer password answers code 7.
            var user = Call("login", "{\"UserName\":\"admin\",\"password\":\"admin-secret\"}");
            Assert.Equal("User", (string)user["data"]["Role"]);
            Assert.Equal(15, (int)user["data"]["Mods"]);
            Assert.Equal(7, (int)Login("ada@farms.example", "wrong")["code"]);
            Assert.Equal("No username given", (string)Call("login", "{\"password\":\"x\"}")["message"]);
        }

        [Fact]
        public void UpdateChangesWhatLoginSees()
        {
            // The update sends a new name, a new address and an empty Phones array; logging in
            // again with pw must show all three.
            var id = Insert("update@barn.example");
            var answer = Call("update", "{\"CustomerId\":\"" + id + "\",\"Email\":\"update@barn.example\",\"Names\":[\"Dan Oakes\"],\"Phones\":[],"
                + "\"Address\":{\"Streets\":[\"2 Elm\"],\"City\":\"Boone\",\"State\":\"IA\",\"Zip\":\"50036\",\"Country\":\"US\"}}");
            Assert.Equal("success", (string)answer["status"]);
            var customer = Login("update@barn.example", "pw")["data"];
            Assert.Equal("Dan Oakes", (string)customer["Names"][0]);
            Assert.Equal("Boone", (string)customer["Address"]["City"]);
            Assert.Empty((JArray)customer["Phones"]);
        }

        [Fact]
        public void UpdateWithoutAKnownCustomerIsRefused()
        {
            // Without CustomerId the request is a Bad Request; an unknown id with every field
            // given answers code 4.
            Assert.Equal("Bad Request", (string)Call("update", "{\"Email\":\"x\"}")["message"]);
            Assert.Equal(4, (int)Call("update", "{\"CustomerId\":\"Z9999\",\"Email\":\"x\",\"Names\":[],\"Phones\":[],\"Address\":{\"Streets\":[]}}")["code"]);
        }
    }
}
