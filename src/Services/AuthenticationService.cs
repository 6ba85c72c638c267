/*
 * Issues and checks HMAC-SHA256 signed JWTs for the web services. The two keys come from the
 * JWTKEY_ACCESS and JWTKEY_REFRESH preferences. Access tokens last one hour and refresh tokens
 * three months, and both carry the user id as the Name claim plus a RevokeId claim holding a Guid.
 * Each Confirm method checks signature, issuer, audience and lifetime with its own key, then
 * returns the principal, or null for the failures it catches. Issuer and audience are fixed and
 * shared, so only the key tells the two token kinds apart, and a refresh token fails access
 * validation unless both preferences hold the same key.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using WebServices.Native;

namespace WebServices.Services
{
    internal static class AuthenticationService
    {
        /// <summary>
        /// Claim type under which each token stores its revoke Guid; both Confirm methods reject a
        /// token that lacks this claim.
        /// </summary>
        public static string RevokeId { get; } = "RevokeId";

        /// <summary>
        /// Issuer and audience are constants written into every token and demanded by both Confirm
        /// methods, so changing either value invalidates every token already handed out.
        /// </summary>
        public static string GetIssuer()
        {
            return "Pilot";
        }

        public static string GetAudience()
        {
            return "CompanyDatabaseName";
        }

        public static Guid GetAccessRevokeId(string userName)
        {
            return Guid.NewGuid();
        }
        public static Guid GetRefreshRevokeId(string userName)
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// True only when both key preferences are non-empty. ConfirmDBConnection checks it before
        /// taking the token path, so a missing key sends requests to the user and password check
        /// instead.
        /// </summary>
        public static bool HasTokenService
        {
            get
            {
                return !string.IsNullOrEmpty(Defusr.GetPref(IntPtr.Zero, 0, "JWTKEY_ACCESS")) && !string.IsNullOrEmpty(Defusr.GetPref(IntPtr.Zero, 0, "JWTKEY_REFRESH"));
            }
        }
        public static SecurityKey GetJwtAccessKey()
        {
            string rawKey = Defusr.GetPref(IntPtr.Zero, 0, "JWTKEY_ACCESS");

            // ASCII encoding gives one byte per character, so the key's byte length equals the
            // preference's length, and any non-ASCII character becomes a '?' byte.
            var symmetricKey = Encoding.ASCII.GetBytes(rawKey);
            return new SymmetricSecurityKey(symmetricKey);
        }
        public static SecurityKey GetJwtRefreshKey()
        {
            string rawKey = Defusr.GetPref(IntPtr.Zero, 0, "JWTKEY_REFRESH");

            var symmetricKey = Encoding.ASCII.GetBytes(rawKey);
            return new SymmetricSecurityKey(symmetricKey);
        }

        public static (string jwt, DateTime expirationDate) CreateAccessTokenForUser(User user)
        {
            var symmetricSecurityKey = GetJwtAccessKey();

            var securityTokenHandler = new JwtSecurityTokenHandler();
            // The same expiry value goes into the token and back to the caller; for example, a
            // token created at 09:30 UTC expires at 10:30 UTC.
            var expirationUTC = DateTime.UtcNow.AddHours(1);
            // The token signs with the access key; the refresh descriptor below is built the same
            // way and differs only in its key and lifetime.
            var securityTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] {
                    new Claim(ClaimTypes.Name, user.Id.ToString()),
                    new Claim(RevokeId, GetAccessRevokeId(user.Id).ToString())
                }),
                Expires = expirationUTC,
                Audience = GetAudience(),
                Issuer = GetIssuer(),
                IssuedAt = DateTime.UtcNow,
                SigningCredentials = new SigningCredentials(symmetricSecurityKey, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };

            var securityToken = securityTokenHandler.CreateToken(securityTokenDescriptor);
            var token = securityTokenHandler.WriteToken(securityToken);

            return (token, expirationUTC);
        }
        public static (string jwt, DateTime expirationDate) CreateRefreshTokenForUser(string userId)
        {
            var symmetricSecurityKey = GetJwtRefreshKey();

            // AddMonths clamps to the end of a shorter month, so a token created on the 31st of a
            // month whose third following month has 30 days expires on the 30th.
            var expirationUTC = DateTime.UtcNow.AddMonths(3);
            var securityTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] {
                    new Claim(ClaimTypes.Name, userId.ToString()),
                    new Claim(RevokeId, GetRefreshRevokeId(userId).ToString())
                }),
                Expires = expirationUTC,
                Audience = GetAudience(),
                Issuer = GetIssuer(),
                IssuedAt = DateTime.UtcNow,
                SigningCredentials = new SigningCredentials(symmetricSecurityKey, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };
            var securityTokenHandler = new JwtSecurityTokenHandler();
            var securityToken = securityTokenHandler.CreateToken(securityTokenDescriptor);
            var token = securityTokenHandler.WriteToken(securityToken);

            return (token, expirationUTC);
        }


        public static ClaimsPrincipal ConfirmRefreshToken(string token)
        {
            var jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
            // CanReadToken is false for null, empty or non-JWT strings, which then yield null
            // before any key is read.
            if (jwtSecurityTokenHandler.CanReadToken(token))
            {

                try
                {
                    var symmetricKey = GetJwtRefreshKey();
                    // Lifetime is checked by default within the library's clock skew allowance,
                    // and RequireExpirationTime also rejects a token that has no exp claim.
                    var validationParameters = new TokenValidationParameters
                    {
                        ValidAudience = GetAudience(),
                        ValidIssuer = GetIssuer(),
                        IssuerSigningKey = symmetricKey,
                        RequireExpirationTime = true,
                        RequireAudience = true,
                        RequireSignedTokens = true
                    };

                    var principal = jwtSecurityTokenHandler.ValidateToken(token, validationParameters, out Microsoft.IdentityModel.Tokens.SecurityToken validatedToken);
                    var userIdClaim = principal.FindFirst(ClaimTypes.Name);
                    var revokeIdClaim = principal.FindFirst(RevokeId);
                    // A valid signature is not enough: both claims written at creation must be
                    // present, and IsRevoked must report false.
                    if (userIdClaim == null || revokeIdClaim == null || IsRevoked(userIdClaim.Value, revokeIdClaim.Value))
                    {
                        return null;
                    }
                    return principal;
                }
                catch (SecurityTokenExpiredException)
                {
                    // Only expiry and signing key failures map to null here; other validation
                    // failures, such as a wrong issuer, audience or signature, throw to the
                    // caller.
                    return null;
                }
                catch (SecurityTokenInvalidSigningKeyException)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same steps as ConfirmRefreshToken but with the access key, so it accepts only tokens
        /// made by CreateAccessTokenForUser unless the two key preferences match.
        /// </summary>
        public static ClaimsPrincipal ConfirmAccessToken(string token)
        {

            var jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
            if (jwtSecurityTokenHandler.CanReadToken(token))
            {
                try
                {
                    var symmetricKey = GetJwtAccessKey();
                    var validationParameters = new TokenValidationParameters
                    {
                        ValidAudience = GetAudience(),
                        ValidIssuer = GetIssuer(),
                        IssuerSigningKey = symmetricKey,
                        RequireExpirationTime = true,
                        RequireAudience = true,
                        RequireSignedTokens = true
                    };

                    var principal = jwtSecurityTokenHandler.ValidateToken(token, validationParameters, out Microsoft.IdentityModel.Tokens.SecurityToken validatedToken);
                    var userIdClaim = principal.FindFirst(ClaimTypes.Name);
                    var revokeIdClaim = principal.FindFirst(RevokeId);
                    if (userIdClaim == null || revokeIdClaim == null || IsRevoked(userIdClaim.Value, revokeIdClaim.Value))
                    {
                        return null;
                    }
                    return principal;
                }
                catch (SecurityTokenExpiredException)
                {
                    // Other validation exceptions propagate out of ConfirmDBConnection to the
                    // general catch in ReceiveRequest, which turns them into an "Unknown error"
                    // response carrying the exception message.
                    return null;
                }
                catch (SecurityTokenInvalidSigningKeyException)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private static bool IsRevoked(string userId, string revokeId)
        {
            return false;
        }
    }
}
