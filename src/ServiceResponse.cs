/*
 * Defines the service's status codes, numbered upward from OK at 0, a collection type enum and the
 * kinds of sales order response.
 */
namespace WebServices
{
    public enum ElasticCollectionType
    {
        None = 0,
        Collection = 1,
        MultilineString = 2,
    }

    public enum ServiceStatusCode
    {
        OK = 0,
        GeneralError = 1,
        RequestError = 2,
        CustomerRequired = 3,
        DoesNotExist = 4,
        NotAuthorized = 5,
        CouldNotGetData = 6,

        /// <summary>
        /// Count follows the last code, so it equals the number of codes, 7.
        /// </summary>
        Count
    }
}

namespace WebServices.Models
{
    internal enum SalesOrderWebResponse
    {
        None = 0,               // Default must have value of 0, not used
        New = 1,
        // see WebSalesOrderFields for possible values of Full
        Full = 2
    }
}
