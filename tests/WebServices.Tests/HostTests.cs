/*
 * Sends raw request bodies to WebResponder.ReceiveRequest with the PWS from Host.Program.Setup;
 * PutField is shared with other test classes to change a stored field and put it back.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>Requests through the plug-in as the host example joins it to the stand-in host.</summary>
    public class HostTests
    {
        internal static JObject Send(string body)
        {
            return JObject.Parse(WebResponder.ReceiveRequest(Host.Program.Setup(), body));
        }

        /// <summary>Writes the first subfield of a stored record's field and answers what it held.</summary>
        internal static string PutField(ulong dma, int field, string value)
        {
            // Overwrites subfield 0 and saves with SaveMMDAndDump; callers keep the returned old
            // value to restore it in a finally block.
            var mmd = Belrelor.ManagedMMD.GetMMD(1, dma);
            var old = mmd.GetFieldString(field, 0);
            mmd.PutField(field, 0, value);
            Belrelor.ManagedMMD.SaveMMDAndDump(1, mmd.Native);
            return old;
        }

        [Fact]
        public void LoginOfAHostUserGetsTokens()
        {
            // system.login takes a lower-case username; the access token must pass
            // ConfirmAccessToken and a refresh token must be present.
            var answer = Send("{\"function\":{\"Class\":\"system\",\"Method\":\"login\"},\"data\":{\"username\":\"admin\",\"password\":\"admin-secret\"}}");
            Assert.Equal("success", (string)answer["status"]);
            Assert.Equal(15, (int)answer["data"]["User"]["Mods"]);
            Assert.NotNull(Services.AuthenticationService.ConfirmAccessToken((string)answer["data"]["AccessToken"]));
            Assert.False(string.IsNullOrEmpty((string)answer["data"]["RefreshToken"]));
        }

        [Fact]
        public void WrongWebUserPasswordIsRefused()
        {
            // A request naming user webservice with a wrong password answers Incorrect db login.
            var answer = Send("{\"user\":\"webservice\",\"password\":\"wrong\",\"function\":{\"Class\":\"customer\",\"Method\":\"login\"},\"data\":{}}");
            Assert.Equal("Incorrect db login", (string)answer["message"]);
        }
    }
}
