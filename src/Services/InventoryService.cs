/*
 * Answers inventory queries from database 1. "select" searches items by id or by keyword on the
 * ninth index, and "select_quantities" reports available lot quantities for items flagged for the
 * web. The constructor reads the LOT LOCATIONS preference into a list that CheckLots uses to
 * choose which lots count; an empty list counts every location. GetWebInventoryQuantities scans
 * the whole first index, and GetWebInventoryQuantitiesFor looks up given ids. Both pass each
 * eligible record to CheckLots, which sums its lots into a JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belrelor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using WebServices.Models;

namespace WebServices.Services
{
	class InventoryService : IWebService
	{
		List<string> locations = new List<string>();
		public InventoryService()
		{
			var prefString = Native.Defusr.GetPref(IntPtr.Zero, 0, "LOT LOCATIONS");
			if (prefString.Length > 0)
			{
				// Entries are trimmed and blank ones dropped, so " A, B ,,C" gives A, B and C.
				locations = prefString.Split(',').Select(l => l.Trim()).Where(l => l != "").ToList();
			}
		}

		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			if (method == "select") return Select(pws, data);
			else if (method == "select_quantities") return GetWebInventoryQuantities(pws, data);

			else return Responses.CreateError("Bad Request");
		}

		public string Select(ManagedPWS pws, JToken data)
		{
			try
			{
				var search = data.ToObject<Search>();
				return Responses.CreateSuccess(JArray.FromObject(GetRecords(pws, search)));
			}
			catch (Exception e)
			{
				return Responses.CreateError(ServiceStatusCode.GeneralError, e.Message);
			}
		}

		/// <summary>
		/// By id, IndexBest finds the nearest key, and the record is kept only when the key written
		/// back equals the keyword, ignoring case. By keyword, the ninth index is stepped from the
		/// upper-cased keyword, and records are collected while the returned key's first
		/// min(length, 8) characters match. For example, "ROSEBUD" compares seven characters and a
		/// 12-character keyword only eight.
		/// </summary>
		private List<InventoryItem> GetRecords(ManagedPWS pws, Search search)
		{
			ushort db = 1;
			List<ulong> invDMAs = new List<ulong>();
			foreach (var keyword in search.Keywords)
			{
				if (search.ById)
				{
					var inv_ix1 = ManagedGlobalDatabases.InventoryIx1(db);
					// The buffer is at least 40 bytes and one byte longer than the keyword, so a
					// zero byte always follows it.
					var temp = new byte[Math.Max(Encoding.ASCII.GetByteCount(keyword) + 1, 40)];
					Encoding.ASCII.GetBytes(keyword.ToUpper(), 0, keyword.Length, temp, 0);

					var invDMA = Native.Record.IndexBest(db, inv_ix1.Native, temp);
					if (string.Equals(Encoding.ASCII.GetString(temp, 0, Native.Helpers.Strlen(temp)), keyword, StringComparison.InvariantCultureIgnoreCase))
					{
						invDMAs.Add(invDMA);
					}
				}
				else
				{
					var count = Math.Min(keyword.Length, 8);
					var inv_ix9 = ManagedGlobalDatabases.InventoryIx9(db);
					short i = 0;
					var temp = new byte[Math.Max(Encoding.ASCII.GetByteCount(keyword) + 1, 40)];
					Encoding.ASCII.GetBytes(keyword.ToUpper(), 0, keyword.Length, temp, 0);
					while (true)
					{
						ulong invDMA = Native.Record.IndexStep(db, inv_ix9.Native, temp, i);

						if (invDMA == 0 || string.Compare(Encoding.ASCII.GetString(temp, 0, Native.Helpers.Strlen(temp)), 0, keyword, 0, count, true) != 0)
						{
							break;
						}

						invDMAs.Add(invDMA);

						if (i == 0)
						{
							i = 1;
						}
					}
				}
			}

			var results = new List<InventoryItem>();

			for (var i = 0; i < invDMAs.Count; i++)
			{
				var invMMD = ManagedMMD.GetMMD(db, invDMAs[i]);
				{
					var showWebFlags = invMMD.GetFieldString(36, 0);
					// A record is kept only when its flags include WEB and exclude DRM.
					if (Native.Strings.CheckFlagString(showWebFlags, "WEB") && !Native.Strings.CheckFlagString(showWebFlags, "DRM"))
					{
						var item = new InventoryItem();
						item.ItemId = invMMD.GetFieldString(1, 0);
						item.Specie = invMMD.GetFieldString(2, 0);
						item.Variety = invMMD.GetFieldString(3, 0);
						// Fixed field 8 is divided by 10000, so 125000 gives a unit price of 12.5.
						item.UnitPrice = invMMD.GetFixedFieldDouble(8) / 10000.0;
						item.PriceUOM = invMMD.GetFieldString(17, 0);
						results.Add(item);
					}
				}
				ManagedMMD.FreeMMD(invMMD.Native);
			}
			return results;
		}

		/// <summary>
		/// Null data or an object with neither key gives the full scan. "since" must be a value
		/// readable as a long, and "for" must be an array of ids. When both keys are present,
		/// "since" wins.
		/// </summary>
		public string GetWebInventoryQuantities(ManagedPWS pws, JToken data)
		{
			if (data == null)
			{
				return GetWebInventoryQuantities(pws);
			}

			if (data["since"] != null)
			{
				if (data["since"] is JValue jVal)
				{
					try
					{
						var since = jVal.Value<long>();
						return GetWebInventoryQuantitiesAsOf(pws, since);
					}
					catch (FormatException)
					{
						return Responses.CreateError("'since' is not a number");
					}
				}
				else
				{
					return Responses.CreateError("'since' is not a number");
				}
			}
			else if (data["for"] != null)
			{
				if (data["for"] is JArray jArr)
				{
					var idList = jArr.ToObject<List<string>>();
					return GetWebInventoryQuantitiesFor(pws, idList);
				}
				else
				{
					return Responses.CreateError("'for' is not an array of ids");
				}
			}
			else
			{
				return GetWebInventoryQuantities(pws);
			}
		}

		/// <summary>
		/// Sums the available quantity over the lots linked by relation 1 that pass the flag,
		/// item-key and location checks. It returns false with a null result when no lot passes.
		/// </summary>
		private bool CheckLots(UInt16 curDB, ManagedMMD record, out JToken result)
		{
			long totQty = 0;
			var hadSucc = false;
			var id = record.GetFieldString(1, 0);
			var uom = record.GetFieldString(71, 0);
			var whlUom = record.GetFieldString(28, 0);
			double whlWeight = 0.0;
			// Takes the first number in the field 28 text, so "Box 12.5 lb" gives a weight of
			// 12.5.
			Match match = Regex.Match(whlUom, "(\\b[0-9]*\\.*[0-9]+\\b)");
			if (match.Success)
			{
				whlWeight = double.Parse(match.Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			var relCount = record.RelationCount(1);
			for (var i = 1; i <= relCount; ++i)
			{
				var lotDMA = record.GetRelation(1, i);
				var lotMMD = Belrelor.ManagedMMD.GetMMD(curDB, lotDMA);
				try
				{

					var lotFlags = lotMMD.GetFieldString(113, 0);
					// Lots carrying any of these flags are skipped.
					if (Native.Strings.CheckFlagString(lotFlags, "ATQ,BRE,CNS,CUS,DRM,FOU,GRD,HLD,IND,LOQ,NOW,NOX,PMT,PRD,REG,RJT,RTN,STK,STP,TRL,WHL"))
						continue;

					var invKeyString = lotMMD.GetFieldString(76, 0);
					// The key is split at the first colon into item id and location; without a
					// colon the location is empty.
					int colonIndex = invKeyString.IndexOf(":");
					string invKey, loc;
					if (colonIndex >= 0)
					{
						loc = invKeyString.Substring(colonIndex + 1);
						invKey = invKeyString.Substring(0, colonIndex);
					}
					else
					{
						loc = "";
						invKey = invKeyString;
					}

					if (!string.Equals(id, invKey, StringComparison.InvariantCultureIgnoreCase))
						continue;

					if (locations.Count == 0 || locations.Any(l => l.Equals(loc, StringComparison.InvariantCultureIgnoreCase)))
					{
						// Lots with a negative quantity are skipped.
						var lotQty = lotMMD.GetFixedField64(-8);
						if (lotQty < 0)
							continue;
						double committed;
						Native.SedInv.GetLotCommitted(lotMMD.Native, out committed);
						var cost = lotMMD.GetFieldDouble(8, 0) / 10000.0;
						// Available is quantity minus committed, converted by FromLotUOMf, then
						// divided by 10000 and floored; for example, 1255000 gives 125.
						var q = lotQty - committed;

						Native.SedSI.FromLotUOMf(ref q, uom, ref cost, lotDMA, lotMMD.Native, invKey);
						q = Math.Floor(q / 10000.0);

						// For unit "L" with a known weight, the quantity becomes whole units: 125
						// / 12.5 gives 10.
						if (uom == "L" && whlWeight > 0)
						{
							var qUnits = (long)Math.Floor(q / whlWeight);
							totQty += qUnits;
						}
						else
						{
							totQty += (long)Math.Floor(q);
						}
						hadSucc = true;
					}
				}
				finally
				{
					ManagedMMD.FreeMMD(lotMMD.Native);
				}
			}
			if (hadSucc)
			{
				result = new JObject(
					new JProperty("id", id),
					new JProperty("quantity", totQty),
					new JProperty("weight", whlWeight),
					new JProperty("howSold", whlUom)
				);
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Steps the whole first index from an empty key, with funct 0 on the first call and 1
		/// afterwards. Items with flag W or WEB and without DRM are passed to CheckLots.
		/// </summary>
		public string GetWebInventoryQuantities(ManagedPWS pws)
		{
			ushort db = 1;
			var items = new JArray();
			var buffer = new byte[40];
			ManagedMMD inv_ix1 = ManagedGlobalDatabases.InventoryIx1(db);
			short i = 0;
			while (true)
			{
				var invDMA = Native.Record.IndexStep(db, inv_ix1.Native, buffer, i);
				if (invDMA == 0)
				{
					break;
				}
				i = 1;

				var invMMD = ManagedMMD.GetMMD(db, invDMA);
				var showWebFlags = invMMD.GetFieldString(36, 0);
				if (Native.Strings.CheckFlagString(showWebFlags, "W") || Native.Strings.CheckFlagString(showWebFlags, "WEB"))
				{
					if (!Native.Strings.CheckFlagString(showWebFlags, "DRM") && CheckLots(db, invMMD, out JToken val))
					{
						items.Add(val);
					}
				}
				ManagedMMD.FreeMMD(invMMD.Native);
			}

			Native.Tile0.OutProbe($"Found {items.Count} inventory items");
			return Responses.CreateSuccess(items);
		}

		public string GetWebInventoryQuantitiesAsOf(ManagedPWS pws, long time)
		{
			return GetWebInventoryQuantities(pws);
		}

		public string GetWebInventoryQuantitiesFor(ManagedPWS pws, List<string> ids)
		{
			ushort db = 1;
			var items = new JArray();
			foreach (var id in ids)
			{
				var inv_ix1 = ManagedGlobalDatabases.InventoryIx1(db);
				var temp = new byte[Math.Max(Encoding.ASCII.GetByteCount(id) + 1, 40)];
				Encoding.ASCII.GetBytes(id.ToUpper(), 0, id.Length, temp, 0);

				// The record is used only when the key written back equals the requested id,
				// ignoring case.
				var invDMA = Native.Record.IndexExact(db, inv_ix1.Native, temp);
				if (id.Equals(Encoding.ASCII.GetString(temp, 0, Native.Helpers.Strlen(temp)), StringComparison.InvariantCultureIgnoreCase))
				{
					var invMMD = Belrelor.ManagedMMD.GetMMD(db, invDMA);
					var showWebFlags = invMMD.GetFieldString(36, 0);
					if (Native.Strings.CheckFlagString(showWebFlags, "W,WEB") && !Native.Strings.CheckFlagString(showWebFlags, "DRM") && CheckLots(db, invMMD, out JToken val))
					{
						items.Add(val);
					}
					ManagedMMD.FreeMMD(invMMD.Native);
				}
			}
			Native.Tile0.OutProbe($"Found {items.Count} inventory items");
			return Responses.CreateSuccess(items);
		}
	}
}
