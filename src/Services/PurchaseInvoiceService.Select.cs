/*
 * Reads one purchase invoice by its Id through the purchase invoice index, as the sales order
 * service selects one order by id.
 */
using Newtonsoft.Json.Linq;
using Belrelor;
using WebServices.Models;

namespace WebServices.Services
{
	partial class PurchaseInvoiceService
	{
		private string SelectPurchaseInvoice(ManagedPWS pws, JToken data)
		{
			var request = data?.ToObject<PurchaseInvoice>();
			if (string.IsNullOrEmpty(request?.Id)) return Responses.CreateError(ServiceStatusCode.RequestError, "Purchase invoice ID required.");

			var db = pws.dbapl;
			var invoiceDMA = Native.Record.IndexExact(db, ManagedGlobalDatabases.PurchaseInvoiceIx1(db).Native, request.Id);
			if (invoiceDMA == 0)
			{
				return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Purchase invoice " + request.Id + " does not exist.");
			}

			var mmd = ManagedMMD.GetMMD(db, invoiceDMA);
			try
			{
				return Responses.CreateSuccess(JObject.FromObject(new PurchaseInvoice { Id = mmd.GetFieldString(1, 0) }));
			}
			finally
			{
				ManagedMMD.FreeMMD(mmd.Native);
			}
		}
	}
}
