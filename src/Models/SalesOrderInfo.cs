/*
 * Summarizes an order by its ID, date and finalized and voided flags, without customer or line
 * data.
 */
namespace WebServices.Models
{
    internal class SalesOrderInfo
    {
        public string OrderID { get; set; }
        public string OrderDate { get; set; }
        public bool Finalized { get; set; }
        public bool Voided { get; set; }
    }
}
