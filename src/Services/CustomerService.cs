/*
 * Handles customer accounts for the web service. Route sends "insert", "login" and "update"
 * requests to methods that create, authenticate and edit customer records in the native database.
 * Insert builds a name record and an AR record, links each to the other through relation 1, and
 * stores a PBKDF2 hash of the password in the AR record's login fields. Login, ConfirmCustomer and
 * DoesCustomerExist walk the AR index from the first ten characters of the login. Which AR fields
 * hold the login and password depends on whether the database is the seed company. Update rewrites
 * the name record it finds by customer id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belrelor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using WebServices.Models;
using WebServices.Native;

namespace WebServices.Services
{
	partial class CustomerService : IWebService
	{
		/// <summary>
		/// Body of a login request; Login accepts either Email or UserName and uses Email when both
		/// are set.
		/// </summary>
		class LoginInfo
		{
			public string Email { get; set; }
			
			public string UserName { get; set; }

			public string Password { get; set; }
		}
		
		/// <summary>
		/// Method names are matched case-sensitively, and any other name yields an error response.
		/// </summary>
		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			if (method == "insert") return Insert(pws, data);
			else if (method == "login") return Login(pws, data);
			else if (method == "update") return Update(pws, data);
			else return Responses.CreateError("No function given");
		}

		/// <summary>
		/// Rejects a duplicate email before allocating an id. It fills and saves the name record to
		/// get its address, builds and saves the AR record that points at it, and then writes the
		/// back-link into the name record and saves that again. The name record is saved twice
		/// because each record's address exists only after its own save.
		/// </summary>
		public string Insert(ManagedPWS pws, JToken data)
		{
			var newEntity = data.ToObject<NewEntity>();
			var customer = newEntity.Customer;

			if (DoesCustomerExist(pws, customer.Email))
			{
				return Responses.CreateError(CustomerStatusCode.AlreadyACustomer, "You are already a customer. Please log in.");
			}

			ushort db = pws.dbapl;
			var nameMMD = ManagedMMD.MakeMMD(db, ManagedGlobalDatabases.NameFile(db));
			// The "ar"/"s4" counter is used when it yields a value, otherwise the "name"/"id"
			// counter. In both branches FindUniqueId moves the id past any existing name-index
			// key, and the counter is stored as IncDoc of that id, so the next insert starts after
			// it.
			var cust_no = Native.ModScrn.GetModscreenCounter(db, "ar", "s4", 0, Belrelor.ManagedGlobal.StationIdP, "");
			if (!string.IsNullOrEmpty(cust_no))
			{
				cust_no = FindUniqueId(pws, cust_no);
				nameMMD.PutField(1, 0, cust_no);
				Native.ModScrn.PutModscreenCounter(db, "ar", "s4", 0, Belrelor.ManagedGlobal.StationIdP, Native.Acstuf.IncDoc(cust_no));
			}
			else
			{
				cust_no = Native.ModScrn.GetModscreenCounter(db, "name", "id", 0, Belrelor.ManagedGlobal.StationIdP, cust_no);
				cust_no = FindUniqueId(pws, cust_no);
				nameMMD.PutField(1, 0, cust_no);
				Native.ModScrn.PutModscreenCounter(db, "name", "id", 0, Belrelor.ManagedGlobal.StationIdP, Native.Acstuf.IncDoc(cust_no));
			}

			nameMMD.PutField(22, 0, customer.Email);

			for (var i = 0; i < customer.Names.Count; i++)
			{
				var name = customer.Names[i];
				nameMMD.PutField(2, i + 1, name);
				nameMMD.PutField(3, i + 1, Native.Names.MakeAlphaName(name));
			}

			// After the alpha forms of the names, one more subfield of field 3 holds the email cut
			// to 11 characters; with two names it goes to subfield 3.
			nameMMD.PutField(3, customer.Names.Count + 1, customer.Email.Length > 11 ? customer.Email.Substring(0, 11) : customer.Email);

			// A shared index i + 1 ties the four parts of each phone together, and SelectName
			// reads them back at the same indexes.
			for (var i = 0; i < customer.Phones.Count; i++)
			{
				var phone = customer.Phones[i];
				nameMMD.PutField(21, i + 1, phone.Label);
				nameMMD.PutField(25, i + 1, phone.Country);
				nameMMD.PutField(9, i + 1, phone.Telephone);
				nameMMD.PutField(24, i + 1, phone.Extension);
			}

			for (var i = 0; i < customer.Address.Streets.Count; i++)
			{
				nameMMD.PutField(4, i + 1, customer.Address.Streets[i]);
			}

			nameMMD.PutField(5, 0, customer.Address.City);
			nameMMD.PutField(6, 0, customer.Address.State);
			nameMMD.PutField(7, 0, customer.Address.Zip);
			nameMMD.PutField(8, 0, customer.Address.Country);

			const short type = 16;
			nameMMD.PutFixedField16(-2, type);

			var nameDMA = ManagedMMD.SaveMMD(db, nameMMD.Native);

			var login = customer.Email;
			// Only the salted hash is stored; VerifyPassword recognises it by its prefix.
			var pass = HashPassword(newEntity.Password);
			// The AR sort key is the first name, or the email when the name list is empty.
			var sortKey = customer.Names.FirstOrDefault() ?? customer.Email;
			var arMMD = ManagedMMD.MakeMMD(db, ManagedGlobalDatabases.ArFile(db));
			// On the seed company the login and password go to fields 66 and 67, elsewhere to 62
			// and 63; ConfirmCustomer and DoesCustomerExist read the same pairs.
			if (Native.Acstuf.DatabaseIsSeedCompany())
			{
				arMMD.PutField(66, 0, login);
				arMMD.PutField(67, 0, pass);
			}
			else
			{
				arMMD.PutField(62, 0, login);
				arMMD.PutField(63, 0, pass);
			}

			arMMD.PutField(8, 0, "COD");
			arMMD.PutField(42, 0, DateTime.Now.ToString("yyyyMMdd"));
			arMMD.PutField(1, 0, sortKey);
			arMMD.PutRelation(1, 1, nameDMA);

			var arDMA = ManagedMMD.SaveMMD(db, arMMD.Native);
			// Back-link from the name record to the AR record, which has an address only after the
			// save above.
			nameMMD.PutRelation(1, 1, arDMA);
			ManagedMMD.SaveMMDAndDump(db, nameMMD.Native);
			return Responses.CreateSuccess("Id is " + cust_no, cust_no);
		}

		/// <summary>
		/// Tries the credentials as a customer first and returns the customer's data with Role
		/// "Customer" or "Dealer" and empty Mods and Privs. Failing that, it tries them as a system
		/// user through GetPriv. IncorrectLogin is returned only when both fail.
		/// </summary>
		public string Login(ManagedPWS pws, JToken data)
		{
			var loginInfo = data.ToObject<LoginInfo>();
			if (string.IsNullOrEmpty(loginInfo.Email) && string.IsNullOrEmpty(loginInfo.UserName))
				return Responses.CreateError("No username given");

			var userName = string.IsNullOrEmpty(loginInfo.Email) ? loginInfo.UserName : loginInfo.Email;
			var passwd = loginInfo.Password;

			var userDMA = ConfirmCustomer(pws, userName, passwd);
			if (userDMA != 0)
			{
				var model = SelectName(pws, userDMA);
				model.Email = userName;
				var output = JObject.FromObject(model);
				output.Add("Role", model.IsDealer ? "Dealer" : "Customer");
				output.Add("Mods", new JArray());
				output.Add("Privs", new JArray());
				return Responses.CreateSuccess(output);
			}
			ModsPrivs privs;
			if (Native.Defusr.GetPriv(userName, passwd, out privs))
			{
				var entity = new JObject();
				entity.Add("Id", userName);
				entity.Add("Role", "User");
				entity.Add("Apl", privs.Apl);
				entity.Add("Mods", (int)privs.MainModules);
				entity.Add("Extensions", (int)privs.SecondaryModules);

				var privArr = new JArray();
				// The privilege array is read up to its first zero entry, so zero ends the list
				// and any later entries are dropped.
				for (var i = 0; i < privs.Privs.Length && privs.Privs[i] != 0; i++)
				{
					privArr.Add(privs.Privs[i]);
				}
				entity.Add("Privs", privArr);
				return Responses.CreateSuccess(entity);
			}

			return Responses.CreateError(CustomerStatusCode.IncorrectLogin, "Login Failure.");
		}

		/// <summary>
		/// Reads the AR record for the dealer flag and the link to its name record and frees it. It
		/// then reads the names, phones and address from the name record and frees that too. A
		/// session database of 0 falls back to database 1.
		/// </summary>
		private Entity SelectName(ManagedPWS pws, ulong arDMA)
		{
			var db = pws.dbapl == 0 ? (ushort)1 : pws.dbapl;

			var arMMD = ManagedMMD.GetMMD(db, arDMA);
			var entity = new Entity();
			// Field 63 holds the dealer flags only on the seed company; elsewhere it is the password.
			if (Native.Acstuf.DatabaseIsSeedCompany() && Strings.CheckFlagString(arMMD.GetFieldString(63, 1), "C"))
			{
				entity.IsDealer = true;
			}
			else
			{
				entity.IsDealer = false;
			}

			var nameDMA = arMMD.GetRelation(1, 1);
			ManagedMMD.FreeMMD(arMMD.Native);

			var nameMMD = ManagedMMD.GetMMD(db, nameDMA);
			entity.CustomerId = nameMMD.GetFieldString(1, 0);

			entity.Names = new List<string>();
			// Names are counted by field 2; the alpha forms in field 3 are not read back.
			var nameCount = nameMMD.SubfieldCount(2);
			for (var i = 0; i < nameCount; i++)
			{
				entity.Names.Add(nameMMD.GetFieldString(2, i + 1));
			}

			entity.Phones = new List<Phone>();
			// The count comes from the telephone subfields of field 9; label, country and
			// extension are read at the same indexes.
			var phoneCount = nameMMD.SubfieldCount(9);
			for (var i = 0; i < phoneCount; i++)
			{
				var phone = new Phone
				{
					Label = nameMMD.GetFieldString(21, i + 1),
					Country = nameMMD.GetFieldString(25, i + 1),
					Telephone = nameMMD.GetFieldString(9, i + 1),
					Extension = nameMMD.GetFieldString(24, i + 1)
				};
				entity.Phones.Add(phone);
			}


			entity.Address = new Address
			{
				Streets = new List<string>(),
				City = nameMMD.GetFieldString(5, 0),
				State = nameMMD.GetFieldString(6, 0),
				Zip = nameMMD.GetFieldString(7, 0),
				Country = nameMMD.GetFieldString(8, 0)
			};

			var streetCount = nameMMD.SubfieldCount(4);
			for (var i = 0; i < streetCount; i++)
			{
				entity.Address.Streets.Add(nameMMD.GetFieldString(4, i + 1));
			}
			ManagedMMD.FreeMMD(nameMMD.Native);

			return entity;
		}

		/// <summary>
		/// Seeds a 40-byte key with up to the first ten ASCII characters of the user name and steps
		/// the first AR index. Funct 0 positions the index at the key and 1 moves it to the next
		/// entry. IndexStep writes the found key back into the buffer. The loop ends when no record
		/// comes back or when that key no longer matches the first ten characters, ignoring case.
		/// Returns the first record whose full login and password match, otherwise 0.
		/// </summary>
		private ulong ConfirmCustomer(ManagedPWS pws, string userName, string password)
		{
			var db = pws.dbapl == 0 ? (ushort)1 : pws.dbapl;
			var ar_source = new byte[40];

			// For example, a 25-character login seeds the key with its first ten characters, and
			// the full name is compared per record below.
			Encoding.ASCII.GetBytes(userName, 0, Math.Min(10, userName.Length), ar_source, 0);
			ulong arDMA;
			var funct = 0;

			while ((arDMA = Native.Record.IndexStep(db, Belrelor.ManagedGlobalDatabases.ArIx1(db).Native, ar_source, (short)funct)) != 0
				&& string.Compare(userName, 0, Encoding.ASCII.GetString(ar_source, 0, Native.Helpers.Strlen(ar_source)), 0, Math.Min(10, userName.Length), true) == 0)
			{
				var arMMD = ManagedMMD.GetMMD(db, arDMA);
				// A record that cannot be loaded ends the search, which then returns 0.
				if (arMMD.Native == IntPtr.Zero)
				{
					break;
				}

				// Set before the checks, so every later IndexStep moves forward instead of
				// repositioning.
				funct = 1;

				try
				{
					if (Native.Acstuf.DatabaseIsSeedCompany())
					{
						if (string.Equals(arMMD.GetFieldString(66, 1), userName, StringComparison.InvariantCultureIgnoreCase) &&
							VerifyPassword(arMMD.GetFieldString(67, 1), password))
						{
							return arDMA;
						}
					}
					else
					{
						if (string.Equals(arMMD.GetFieldString(62, 1), userName, StringComparison.InvariantCultureIgnoreCase) &&
							VerifyPassword(arMMD.GetFieldString(63, 1), password))
						{
							return arDMA;
						}
					}
				}
				finally
				{
					// Runs on every path, including the returns inside the try.
					if (arMMD.Native != IntPtr.Zero)
					{
						ManagedMMD.FreeMMD(arMMD.Native);
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Steps the AR index from the first ten characters of the email, as ConfirmCustomer does,
		/// and looks for an AR record whose login is that email.
		/// </summary>
		private bool DoesCustomerExist(ManagedPWS pws, string email)
		{
			var db = pws.dbapl == 0 ? (ushort)1 : pws.dbapl;
			var ar_source = new byte[40];
			Encoding.ASCII.GetBytes(email, 0, Math.Min(10, email.Length), ar_source, 0);
			ulong arDMA;
			short funct = 0;

			while ((arDMA = Native.Record.IndexStep(db, Belrelor.ManagedGlobalDatabases.ArIx1(db).Native, ar_source, funct)) != 0
				&& string.Compare(email, 0, Encoding.ASCII.GetString(ar_source, 0, Native.Helpers.Strlen(ar_source)), 0, Math.Min(10, email.Length), true) == 0)
			{
				// From the second pass on, the index steps forward instead of repositioning at the
				// key.
				funct = 1;
				var arMMD = ManagedMMD.GetMMD(db, arDMA);
				var login = arMMD.GetFieldString(Native.Acstuf.DatabaseIsSeedCompany() ? 66 : 62, 1);
				// The record is freed before the comparison, so the early return below leaves
				// nothing loaded.
				ManagedMMD.FreeMMD(arMMD.Native);
				if (string.Equals(login, email, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the name record by customer id and rewrites the names, the short email slot,
		/// phones, streets and address. The id, field 22 and the AR link are left as they are. Each
		/// repeating field is written empty at subfield 0 before its new entries go into subfields
		/// starting at 1.
		/// </summary>
		public string Update(ManagedPWS pws, JToken data)
		{
			var request = data.ToObject<Entity>();

			if (!request.IsValid())
			{
				return Responses.CreateError(ServiceStatusCode.GeneralError, "Bad Request");
			}

			// Zero means no name record has that id.
			var nameDMA = DmaManagement.GetNameDMA(pws, request.CustomerId);
			if (nameDMA != 0)
			{
				var db = pws.dbapl;
				var nameMMD = ManagedMMD.GetMMD(db, nameDMA);
				nameMMD.PutField(2, 0, "");
				nameMMD.PutField(3, 0, "");

				var i = 0;
				for (; i < request.Names.Count; i++)
				{
					var name = request.Names[i];
					nameMMD.PutField(2, i + 1, name);
					nameMMD.PutField(3, i + 1, Native.Names.MakeAlphaName(name));
				}

				// After the loop i equals the number of names, so the email slot follows the last
				// name, cut to 11 characters as in Insert.
				if (request.Email.Length > 11)
				{
					nameMMD.PutField(3, i + 1, request.Email.Substring(0, 11));
				}
				else
				{
					nameMMD.PutField(3, i + 1, request.Email);
				}

				nameMMD.PutField(21, 0, "");
				nameMMD.PutField(25, 0, "");
				nameMMD.PutField(9, 0, "");
				nameMMD.PutField(24, 0, "");
				int j = 1;
				foreach (var phone in request.Phones)
				{
					nameMMD.PutField(21, j, phone.Label);
					nameMMD.PutField(25, j, phone.Country);
					nameMMD.PutField(9, j, phone.Telephone);
					nameMMD.PutField(24, j, phone.Extension);
					j++;
				}

				nameMMD.PutField(4, 0, "");
				for (var k = 0; k < request.Address.Streets.Count; k++)
				{
					nameMMD.PutField(4, k + 1, request.Address.Streets[k]);
				}

				nameMMD.PutField(5, 0, request.Address.City);
				nameMMD.PutField(6, 0, request.Address.State);
				nameMMD.PutField(7, 0, request.Address.Zip);
				nameMMD.PutField(8, 0, request.Address.Country);

				ManagedMMD.SaveMMDAndDump(db, nameMMD.Native);
				return Responses.Success;
			}
			return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Could not find account with id " + request.CustomerId);
		}

		/// <summary>
		/// Looks the candidate up in the first name index with IndexBest, which writes the closest
		/// key into the buffer. While that key equals the candidate exactly, IncDoc advances the id
		/// and the loop tries again. The buffer is cleared each pass so that leftover bytes from a
		/// longer key do not trail a shorter candidate.
		/// </summary>
		private string FindUniqueId(ManagedPWS pws, string value)
		{
			var buffer = new byte[40];
			while (true)
			{
				Array.Clear(buffer, 0, buffer.Length);
				Encoding.ASCII.GetBytes(value, 0, value.Length, buffer, 0);
				Native.Record.IndexBest(pws.dbapl, Belrelor.ManagedGlobalDatabases.NameIx1(pws.dbapl).Native, buffer);

				var res = Encoding.ASCII.GetString(buffer, 0, Native.Helpers.Strlen(buffer));
				if (!value.Equals(res))
				{
					break;
				}

				value = Native.Acstuf.IncDoc(value);
			}
			return value;
		}

		const string PasswordHashPrefix = "pbkdf2$";
		/// <summary>
		/// HashPassword and VerifyPassword share this count, so changing it would make every stored
		/// hash fail to verify.
		/// </summary>
		const int PasswordHashIterations = 100000;

		/// <summary>
		/// The password as the AR record keeps it: "pbkdf2$salt$hash", a salted PBKDF2-SHA256 hash
		/// in base64.
		/// </summary>
		private static string HashPassword(string password)
		{
			// A new 16-byte salt for each password gives equal passwords different stored strings.
			var salt = RandomNumberGenerator.GetBytes(16);
			// A null password is hashed as empty, and the hash is 32 bytes.
			var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, PasswordHashIterations, HashAlgorithmName.SHA256, 32);
			return PasswordHashPrefix + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
		}

		/// <summary>
		/// Checks a password against the AR record's field: a hash that HashPassword made, or the
		/// plain text that records filed by the host hold.
		/// </summary>
		private static bool VerifyPassword(string stored, string password)
		{
			if (stored == null || !stored.StartsWith(PasswordHashPrefix, StringComparison.Ordinal))
			{
				return string.Equals(stored, password);
			}
			// Splitting "pbkdf2$salt$hash" on '$' puts the salt at index 1 and the hash at index
			// 2; base64 text never contains '$'.
			var parts = stored.Split('$');
			var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromBase64String(parts[1]), PasswordHashIterations, HashAlgorithmName.SHA256, 32);
			// The comparison takes the same time however many leading bytes match.
			return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[2]));
		}
	}
}
