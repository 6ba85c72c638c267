/*
 * These tests call WebResponder.ReceiveRequest directly on a raw body and check the error answers
 * for bad input and failing services.
 */
using Belrelor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebServices.Tests
{
    public class WebResponderTests
    {
        static JObject Send(string body)
        {
            // The ManagedPWS built here has no setup, which is enough for bodies refused before
            // any service runs.
            return JObject.Parse(WebResponder.ReceiveRequest(new ManagedPWS(1), body));
        }

        [Fact]
        public void RequestWithoutFunctionIsRefused()
        {
            var answer = Send("{\"data\":{}}");
            Assert.Equal("error", (string)answer["status"]);
            Assert.Equal("No function given.", (string)answer["message"]);
        }

        [Fact]
        public void ServiceThatThrowsGivesBackTheCurrentPws()
        {
            var pws = Host.Program.Setup();
            var answer = JObject.Parse(WebResponder.ReceiveRequest(pws, "{" + SystemTests.WebUser + ",\"function\":{\"Class\":\"customer\",\"Method\":\"insert\"},\"data\":{}}"));
            Assert.StartsWith("Unknown error", (string)answer["message"]);
            // Even after the service fails, ManagedPWS.Current must still be the same object that
            // was passed in.
            Assert.Same(pws, ManagedPWS.Current);
        }

        [Fact]
        public void BodyThatIsNotJsonIsRefused()
        {
            var answer = Send("this is not json");
            Assert.Equal("error", (string)answer["status"]);
            Assert.Equal("Error parsing JSON.", (string)answer["message"]);
        }
    }
}
