/*
 * Routes four name requests to handlers that add, search, link and unlink end-user and ship-to
 * records. Each handler turns the JSON token into a private request class and rejects it through
 * IsValid. It then resolves customer and name codes to DMA values through DmaManagement and works
 * on an MMD record. Insert and lookup build a fresh MMD, hand its native pointer to Names, read
 * results back from its fields and free it. Associate and disassociate load the customer's AR
 * record, edit relation list 2 (ship-to) or 13 (end user), save it and free it in a finally block.
 */
using System;
using DateTime = System.DateTime;
using System.Linq;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.OData.UriParser;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Microsoft.OData;
using Belrelor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebServices.Models;
using WebServices.Services.OData;
using WebServices.Native;
using Microsoft.OData.Edm.Vocabularies;

namespace WebServices.Services
{
	class NameService : IWebService
	{
		private class InsertRequest
		{
			public SimpleEntity Name { get; set; }
			public string CustomerID { get; set; }
			public string Type { get; set; }

			/// <summary>
			/// Valid only when CustomerID and Type are non-empty and Name exists and passes its own
			/// check; a missing Name yields false through the null-conditional and the ?? fallback.
			/// </summary>
			public bool IsValid()
			{
				if (String.IsNullOrEmpty(CustomerID) || String.IsNullOrEmpty(Type))
				{
					return false;
				}
				return Name?.IsValid() ?? false;
			}
		}

		private class CheckRequest
		{
			public SimpleEntity Name { get; set; }

			public bool IsValid()
			{
				return Name.IsValid();
			}
		}

		private class AssociateRequest
		{
			public string NameID { get; set; }
			public string CustomerID { get; set; }
			public string Type { get; set; }

			/// <summary>
			/// All three identifiers must be non-empty; Type is checked only for presence here, and
			/// the handler picks ship-to or end user from its value.
			/// </summary>
			public bool IsValid()
			{
				return !String.IsNullOrEmpty(NameID) && !String.IsNullOrEmpty(CustomerID) && !String.IsNullOrEmpty(Type);
			}
		}

		private class DisassociateRequest
		{
			public string NameID { get; set; }
			public string CustomerID { get; set; }
			public string Type { get; set; }

			internal bool IsValid()
			{
				return !String.IsNullOrEmpty(NameID) && !String.IsNullOrEmpty(CustomerID) && !String.IsNullOrEmpty(Type);
			}
		}

		/// <summary>
		/// Dispatch uses exact, case-sensitive method strings; an unknown method returns an error
		/// response rather than throwing.
		/// </summary>
		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			if (method == "insert_name")
			{
				return InsertName(pws, data);
			}
			else if (method == "check_name")
			{
				return CheckName(pws, data);
			}
			else if (method == "associate_name")
			{
				return AssociateName(pws, data);
			}
			else if (method == "disassociate_name")
			{
				return DisassociateName(pws, data);
			}

			return Responses.CreateError("No function given");
		}

		/**
		 * Inserts a new end user / ship to into the database
		 * Returns the id of the new name
		 */
		public string InsertName(ManagedPWS pws, JToken data)
		{
			var req = data.ToObject<InsertRequest>();
			if (req == null || !req.IsValid())
			{
				return Responses.CreateError("Bad Request");
			}

			// The customer code resolves first to a name DMA and then to its AR DMA; a zero from
			// either step means not found, and both report the same message.
			ulong nameDma = DmaManagement.GetNameDMA(pws, req.CustomerID);
			if (nameDma == 0)
			{
				return Responses.CreateError("Customer ID required.");
			}
			ulong arDma = DmaManagement.GetARDMA(pws, nameDma);
			if (arDma == 0)
			{
				return Responses.CreateError("Customer ID required.");
			}

			// Type "shipTo" in any letter case creates a ship-to; every other non-empty value
			// creates an end user.
			var shipTo = req.Type.Equals("shipTo", StringComparison.InvariantCultureIgnoreCase);

			// The new record's data goes into subfield 0 of fields 1 to 8: name, a cleared field
			// 2, two address lines, city, state, zip and phone.
			var newName = ManagedMMD.MakeMMD();
			newName.PutField(1, 0, req.Name.Name);
			newName.PutField(2, 0, "");
			newName.PutField(3, 0, req.Name.Address1);
			newName.PutField(4, 0, req.Name.Address2);
			newName.PutField(5, 0, req.Name.City);
			newName.PutField(6, 0, req.Name.State);
			newName.PutField(7, 0, req.Name.Zip);

			// Telephone number stuff
			var num = new string(req.Name.Phone.Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			newName.PutField(8, 0, req.Name.Phone);


			// Starts at zero so that AddEndUserShipTo writing a DMA through the ref parameter is
			// the only sign of success; a zero afterwards means the add failed.
			var newNameDma = 0ul;
			Names.AddEndUserShipTo(newName.Native, shipTo, ref newNameDma, arDma);
			if (newNameDma == 0)
			{
				return Responses.CreateError(ServiceStatusCode.GeneralError, "Could not add name");
			}

			// Field 1 is read after AddEndUserShipTo has run and before FreeMMD releases the
			// native record, so the read must stay ahead of the free.
			var jobj = new JValue(newName.GetFieldString(1, 0));
			ManagedMMD.FreeMMD(newName.Native);
			return Responses.CreateSuccess(jobj);
		}

		/**
		 * Check if name exists in database
		 * Returns an array with each possible match,
		 * each possible match has the following format
		 * "ID": name id
		 * "Name": customer name
		 * "Address1": street address
		 * "City": city ,
		 * "State": state short form,
		 * "Zip": zip
		 */
		public string CheckName(ManagedPWS pws, JToken data)
		{
			var req = data.ToObject<CheckRequest>();
			if (req == null || !req.IsValid())
			{
				return Responses.CreateError("Bad Request");
			}

			var name = req.Name;

			// Search criteria go into subfield 1 of fields 1 to 4 (name, city, state, zip);
			// LookupEnduserShipto then fills the same record with matches.
			var newName = ManagedMMD.MakeMMD();
			newName.PutField(1, 1, name.Name);
			newName.PutField(2, 1, name.City);
			newName.PutField(3, 1, name.State);
			newName.PutField(4, 1, name.Zip);

			Names.LookupEnduserShipto(newName.Native);


			var objs = new List<SimpleEntity>();

			// Matches are stored column-wise: the count comes from field 1's subfields, and match
			// n takes subfield n of fields 1 to 6. With three subfields, three entities come back;
			// with none, the loop never runs and an empty array is returned as success.
			var matchCount = newName.SubfieldCount(1);
			for (var n = 1; n <= matchCount; n++)
			{
				var e = new SimpleEntity
				{
					Id = newName.GetFieldString(1, n),
					Name = newName.GetFieldString(2, n),
					Address1 = newName.GetFieldString(3, n),
					City = newName.GetFieldString(4, n),
					State = newName.GetFieldString(5, n),
					Zip = newName.GetFieldString(6, n),
				};
				objs.Add(e);
			}
			ManagedMMD.FreeMMD(newName.Native);

			return Responses.CreateSuccess(JArray.FromObject(objs));
		}

		/**
		 * Associates an end user or ship to with a customer.
		 * Returns status string
		 */
		public string AssociateName(ManagedPWS pws, JToken data)
		{
			var req = data.ToObject<AssociateRequest>();
			if (req == null || !req.IsValid())
			{
				return Responses.CreateError("Bad Request");
			}

			var dma = DmaManagement.GetNameDMA(pws, req.NameID);
			var cusDma = DmaManagement.GetNameDMA(pws, req.CustomerID);
			// Only the customer lookup is checked for zero here.
			if (cusDma == 0)
			{
				return Responses.CreateError("Could not find name " + req.CustomerID);
			}

			var shipTo = req.Type.Equals("shipTo", StringComparison.InvariantCultureIgnoreCase);

			var arDma = DmaManagement.GetARDMA(pws, cusDma);

			// Starts as the default value so the finally block can tell whether GetMMD returned a
			// record before freeing it.
			ManagedMMD customer = default(ManagedMMD);
			try
			{
				customer = ManagedMMD.GetMMD((ushort)DmaType.AR, arDma);

				if (shipTo)
				{
					// Relation indices are 1-based. An existing link returns a success carrying a
					// warning, and the record is not saved.
					var shipToCount = customer.RelationCount(2);
					for (var n = 1; n <= shipToCount; n++)
					{
						var currDma = customer.GetRelation(2, n);
						if (currDma == dma)
						{
							return Responses.CreateSuccess("warning: Already has ship to.");
						}
					}
					customer.AddRelation(2, 1, dma);

				}
				else
				{
					var enduserCount = customer.RelationCount(13);
					for (var n = 1; n <= enduserCount; n++)
					{
						var currDma = customer.GetRelation(13, n);
						if (currDma == dma)
						{
							return Responses.CreateSuccess("warning: Already has end user.");
						}
					}
					customer.AddRelation(13, 1, dma);
				}

				// Reached only after a relation was added; the early warning returns skip the
				// save, but the finally block still frees the record.
				ManagedMMD.SaveMMDAndDump((ushort)DmaType.AR, customer.Native);
				return Responses.Success;
			}
			finally
			{
				if (customer.Native != IntPtr.Zero)
				{
					ManagedMMD.FreeMMD(customer.Native);
				}
			}
		}

		/**
		 * Disassociates an end user or ship to from a customer
		 * Returns status string
		 */
		public string DisassociateName(ManagedPWS pws, JToken data)
		{
			var req = data.ToObject<DisassociateRequest>();
			if (req == null || !req.IsValid())
			{
				return Responses.CreateError("Bad request.");
			}

			var nameCode = req.NameID;
			var dma = DmaManagement.GetNameDMA(pws, nameCode);

			var customerCode = req.CustomerID;
			var customerDma = DmaManagement.GetNameDMA(pws, customerCode);
			if (customerDma == 0)
			{
				return Responses.CreateError("Customer ID required.");
			}

			var shipTo = req.Type.Equals("shipTo", StringComparison.InvariantCultureIgnoreCase);

			var arDma = DmaManagement.GetARDMA(pws, customerDma);

			ManagedMMD customer = default(ManagedMMD);
			try
			{
				customer = ManagedMMD.GetMMD((ushort)DmaType.AR, arDma);

				if (shipTo)
				{
					var shipToCount = customer.RelationCount(2);
					for (var n = 1; n <= shipToCount; n++)
					{
						var currDma = customer.GetRelation(2, n);
						if (currDma == dma)
						{
							// The first matching relation is deleted, and the record is saved at
							// once. The immediate return means the loop never continues over
							// indices shifted by the deletion.
							customer.DeleteRelation(2, n);
							ManagedMMD.SaveMMDAndDump((ushort)DmaType.AR, customer.Native);
							return Responses.Success;
						}
					}

				}
				else
				{
					var enduserCount = customer.RelationCount(13);
					for (var n = 1; n <= enduserCount; n++)
					{
						var currDma = customer.GetRelation(13, n);
						if (currDma == dma)
						{
							customer.DeleteRelation(13, n);
							ManagedMMD.SaveMMDAndDump((ushort)DmaType.AR, customer.Native);
							return Responses.Success;
						}
					}
				}

				// Reached when no relation matched. This is reported as success with a warning,
				// and nothing is saved.
				return Responses.CreateSuccess("warning: Does not have name associated.");
			}
			finally
			{
				if (customer.Native != IntPtr.Zero)
				{
					ManagedMMD.FreeMMD(customer.Native);
				}
			}
		}
	}
}
