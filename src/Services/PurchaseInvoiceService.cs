/*
 * Handles purchase-invoice requests: "select_purchaseInvoice" goes to SelectPurchaseInvoice, and
 * any other method is passed to Tile0.OutProbe with its name and answered with an error.
 */
using System.Security.Claims;
using Newtonsoft.Json.Linq;
using Belrelor;
using WebServices.Native;

namespace WebServices.Services
{
	partial class PurchaseInvoiceService : IWebService
	{
		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{

			if (method == "select_purchaseInvoice")
			{
				return SelectPurchaseInvoice(pws, data);
			}
			Tile0.OutProbe("Purchase Invoice Service, No Known Function Given. Method is " + method);
			return Responses.CreateError("No function given.");
		}
	}
}
