/*
 * Defines status-code enums for customers, sales orders and images. Also defines IWebService,
 * whose Route takes a ManagedPWS, a method name, JSON data and the caller's claims, and returns a
 * string.
 */
using System.Security.Claims;
using Belrelor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServices.Services
{
    internal enum CustomerStatusCode
    {
        IncorrectLogin = 7,
        /// <summary>
        /// This member is implicitly 8, one more than IncorrectLogin; SalesOrderAlreadyExists is 8
        /// in the same way.
        /// </summary>
        AlreadyACustomer
    }

    internal enum SalesOrderStatusCode
    {
        ItemsExceedLotQuantity = 7,
        SalesOrderAlreadyExists
    }

    internal enum ImageStatusCode
    {
        BadRequest = 7
    }

    internal interface IWebService
    {
        /// <param name="claimsPrincipal">A ClaimsPrincipal representing an authenticated user's claims.</param>
        string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal);
    }
}
