/*
 * Handles the system endpoints. Route sends "login" and "refresh" to their handlers and answers
 * anything else with an error. Login checks the credentials through Defusr.GetPriv, builds a User
 * with modules and privileges, and returns an access token together with a refresh token. Refresh
 * takes a refresh token, reads its name claim and issues only a new access token, built from a
 * User that carries just the id and the fixed role. The small classes at the end are the JSON
 * shapes read from and written to clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WebServices.Models;
using WebServices.Native;
using WebServices.Services.OData;
using Newtonsoft.Json.Linq;
using System.Security.Claims;
using System.Collections.Concurrent;
using Belrelor;

namespace WebServices.Services {
    class SystemService : IWebService {
        public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal) {

            if (method == "login") {
                return this.Login(pws, data);
            }

            if (method == "refresh") {
                return this.Refresh(pws, data);
            }

            return Responses.CreateError("No function given.");

        }

        private string Refresh(ManagedPWS pws, JToken data) {

            Claim c;
            // The string form of the request data is used as the refresh token. The claim looked
            // up is the standard name claim URI, the ClaimTypes.Name value, and if the token is
            // refused or the claim is absent the call falls through to the error.
            if ((c = AuthenticationService.ConfirmRefreshToken(data.ToString())?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")) != null) {

                // The User passed here has only an id and the fixed role, with no modules or
                // privileges, unlike the one built at login.
                var nextAccess = AuthenticationService.CreateAccessTokenForUser(this.GetUserInfo(c.Value));

                return Responses.CreateSuccess(JObject.FromObject(new RefreshResponse {

                    AccessToken = nextAccess.Item1,
                    AccessExpires = nextAccess.Item2

                }));

            }

            return Responses.CreateError("Bad token or no user");
            
        }

        private string Login(ManagedPWS pws, JToken data) {

            var userLogin = data.ToObject<UserLogin>();

            // The username must be non-empty, but only a missing password is rejected, so an empty
            // password string passes this check.
            if( userLogin == null || string.IsNullOrEmpty(userLogin.Username) || userLogin.Password == null ) {
                return Responses.CreateError("No login info");
            }

            User user;
            if( this.CheckLogin(userLogin.Username, userLogin.Password, out user) ) {

                var access = AuthenticationService.CreateAccessTokenForUser(user);
                // The refresh token is made from the id alone, while the access token receives the
                // whole User.
                var refresh = AuthenticationService.CreateRefreshTokenForUser(user.Id);

                var resp = new LoginResponse {
                    User = user,
                    AccessToken = access.Item1,
                    AccessExpires = access.Item2,

                    RefreshToken = refresh.Item1,
                    RefreshExpires = refresh.Item2,
                };

                return Responses.CreateSuccess("Success", JObject.FromObject(resp));

            }

            return Responses.CreateError("Incorrect login");

        }

        /// <summary>
        /// Every user gets the role "User", and nothing here reads a role from the database.
        /// </summary>
        User GetUserInfo(string userId) {
            return new User {
                Id = userId,
                Role = "User"
            };
        }

        bool CheckLogin(string userName, string password, out User user) {

            // The username doubles as the user id, and the privileges from GetPriv fill the
            // modules and a new list of privileges.
            if (Defusr.GetPriv(userName, password, out var userPrivs)) {
                user = GetUserInfo(userName);
                user.Modules = userPrivs.MainModules;
                user.Privileges = userPrivs.Privs.ToList();
                return true;
            }

            user = null;
            return false;

        }
    }

    public class UserLogin {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }

    public class LoginResponse {
        public User User { get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessExpires { get; set; }
        public string RefreshToken { get; set; }
        public DateTime RefreshExpires { get; set; }
    }

    public class RefreshResponse {
        public string AccessToken { get; set; }
        public DateTime AccessExpires { get; set; }
    }

    public class User {
        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Role")]
        public string Role { get; set; }

        [JsonProperty(PropertyName = "Mods")]
        public PrimaryModules Modules { get; set; }

        [JsonProperty(PropertyName = "Privs")]
        public List<Privileges> Privileges { get; set; }
    }
}
