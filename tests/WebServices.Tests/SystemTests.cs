/*
 * These tests cover login, token refresh and how a request proves who sent it. Call builds the
 * request envelope from an auth fragment, a Class and Method pair, and raw JSON data, then hands
 * the text to HostTests.Send. Auth is by user and password, by an access token from system.login,
 * or not given at all. Tests run one at a time because one test swaps the process-wide console
 * writer.
 */
using System;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using WebServices.Services;
using Xunit;

// LOGWEB output is read from the console, and the requests share one stand-in store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebServices.Tests
{
    /// <summary>system.login / system.refresh and the authentication of requests, through ReceiveRequest.</summary>
    public class SystemTests
    {
        /// <summary>
        /// This is the default auth fragment for Call, joined as the first members of the envelope
        /// object.
        /// </summary>
        internal const string WebUser = "\"user\":\"webservice\",\"password\":\"web-secret\"";

        internal static JObject Call(string service, string method, string data, string auth = WebUser)
        {
            // The data is inserted as raw JSON, so a string value needs its own quotes, as the
            // refresh calls show.
            return HostTests.Send("{" + auth + ",\"function\":{\"Class\":\"" + service + "\",\"Method\":\"" + method + "\"},\"data\":" + data + "}");
        }

        static JObject Login()
        {
            // The auth fragment "x":0 carries no user, password or token, yet login still answers
            // with AccessToken and RefreshToken in data.
            return (JObject)Call("system", "login", "{\"username\":\"clerk\",\"password\":\"clerk-secret\"}", "\"x\":0")["data"];
        }

        [Fact]
        public void RefreshTokenGetsANewAccessToken()
        {
            // The refresh token is sent as a bare JSON string for data, not inside an object.
            var answer = Call("system", "refresh", "\"" + Login()["RefreshToken"] + "\"");
            Assert.Equal("success", (string)answer["status"]);
            // ConfirmAccessToken validates the new token and yields a principal whose Name claim
            // should be the user who logged in.
            var principal = AuthenticationService.ConfirmAccessToken((string)answer["data"]["AccessToken"]);
            Assert.Equal("clerk", principal.FindFirst(ClaimTypes.Name).Value);
        }

        [Fact]
        public void AccessTokenAuthenticatesARequest()
        {
            // Here the access token stands in for the web user's password in the envelope.
            var answer = Call("customer", "login", "{\"Email\":\"ada@farms.example\",\"password\":\"ada-pass\"}", "\"token\":\"" + Login()["AccessToken"] + "\"");
            Assert.Equal("C1000", (string)answer["data"]["CustomerId"]);
        }

        [Fact]
        public void LogWebLogsRequestsWithTheSecretsBlanked()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Output is captured, and the console is always restored in finally, even if Call
            // throws.
            Console.SetOut(output);
            try
            {
                Call("customer", "login", "{\"Email\":\"logged@example\",\"password\":\"x\"}");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("logged@example", output.ToString());
            Assert.DoesNotContain("web-secret", output.ToString());
        }

        [Fact]
        public void BadLoginsAndTokensAreRefused()
        {
            Assert.Equal("Incorrect login", (string)Call("system", "login", "{\"username\":\"clerk\",\"password\":\"wrong\"}")["message"]);
            Assert.Equal("No login info", (string)Call("system", "login", "{\"username\":\"clerk\"}")["message"]);
            Assert.Equal("Bad token or no user", (string)Call("system", "refresh", "\"not-a-token\"")["message"]);
            Assert.Equal("Incorrect db login", (string)Call("customer", "login", "{}", "\"token\":\"not-a-token\"")["message"]);
            // A user without a password fails the same way as a bad token.
            Assert.Equal("Incorrect db login", (string)Call("customer", "login", "{}", "\"user\":\"webservice\"")["message"]);

            // The token has the real signing key, audience, issuer and a RevokeId claim but
            // expired two hours ago, so only its lifetime makes it invalid.
            var expired = new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "clerk"), new Claim(AuthenticationService.RevokeId, Guid.NewGuid().ToString()) }),
                NotBefore = DateTime.UtcNow.AddHours(-3),
                IssuedAt = DateTime.UtcNow.AddHours(-3),
                Expires = DateTime.UtcNow.AddHours(-2),
                Audience = AuthenticationService.GetAudience(),
                Issuer = AuthenticationService.GetIssuer(),
                SigningCredentials = new SigningCredentials(AuthenticationService.GetJwtAccessKey(), SecurityAlgorithms.HmacSha256)
            });
            Assert.Equal("Incorrect db login", (string)Call("customer", "login", "{}", "\"token\":\"" + expired + "\"")["message"]);
        }

        [Fact]
        public void UnknownMethodsAndServicesAreRefused()
        {
            // An unknown system method ends its message with a period, an unknown customer method
            // does not, and an unknown class is named in its message.
            Assert.Equal("No function given.", (string)Call("system", "logout", "{}")["message"]);
            Assert.Equal("No function given", (string)Call("customer", "delete", "{}")["message"]);
            Assert.Equal("No service of type nothing.", (string)Call("nothing", "select", "{}")["message"]);
        }
    }
}
