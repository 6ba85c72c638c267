namespace WebServices.Models
{
    internal class PurchaseInvoice
    {
        public string Id { get; set; }
    }
}
