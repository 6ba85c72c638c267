/*
 * Takes JSON web requests and routes them, and also holds the table and field metadata types that
 * the OData service is built from. ReceiveRequest parses a request, authenticates it through
 * ConfirmDBConnection with either a JWT access token or the configured web user and password, and
 * optionally logs it with credentials blanked. It then calls Route on the service named by
 * function.Class, inside a PWS that is created before the call and destroyed after it. Responses
 * builds the status-bearing JSON strings used for ReceiveRequest's own errors. Initialize must
 * succeed for the odata class to be routable.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using WebServices.Native;
using Belrelor;
using WebServices.Services;
using Tile0 = WebServices.Native.Tile0;
using Newtonsoft.Json;
using WebServices.Models;
using System.IO;


namespace WebServices
{
    /// <summary>
    /// Fluent builder of per-table overrides: each Add method returns this so calls chain, and each
    /// dictionary stays null until its first entry is added, so readers must check for null.
    /// </summary>
    internal class TableOverrideInfo
    {
        public TableOverrideInfo(PrimaryModules pilotModules)
        {
            PilotModules = pilotModules;
        }

        public Dictionary<string, ElasticOverride> ElasticOverrides { get; set; }
        public Dictionary<string, RelationOverride> RelationOverrides { get; set; }
        public Dictionary<string, ComplexTypeDef> ComplexTypes { get; set; }

        public PrimaryModules PilotModules { get; }
        /// <summary>
        /// Null unless AddOwnershipFilter was called, since the setter is private.
        /// </summary>
        public Func<FileEntry, ManagedMMD, Services.OData.PilotODataContext, bool> OwnershipFilter { get; private set; }

        public TableOverrideInfo AddPropertyOverride(string propertyName, ElasticOverride elasticOverride)
        {
            if (ElasticOverrides == null) ElasticOverrides = new Dictionary<string, ElasticOverride>();
            // Dictionary.Add throws ArgumentException on a repeated name, so a property can have
            // only one elastic override, and separately only one relation override.
            ElasticOverrides.Add(propertyName, elasticOverride);
            return this;
        }
        public TableOverrideInfo AddPropertyOverride(string propertyName, RelationOverride relationOverride)
        {
            if (RelationOverrides == null) RelationOverrides = new Dictionary<string, RelationOverride>();
            RelationOverrides.Add(propertyName, relationOverride);
            return this;
        }
        public TableOverrideInfo AddComplexType(ComplexTypeDef complexTypeDef)
        {
            if (ComplexTypes == null) ComplexTypes = new Dictionary<string, ComplexTypeDef>();
            // Keyed by TypeName; adding a second definition with the same name throws.
            ComplexTypes.Add(complexTypeDef.TypeName, complexTypeDef);
            return this;
        }

        public TableOverrideInfo AddOwnershipFilter(Func<FileEntry, ManagedMMD, Services.OData.PilotODataContext, bool> filter)
        {
            // Replaces any earlier filter rather than combining with it.
            this.OwnershipFilter = filter;
            return this;
        }
    }
    internal class ComplexTypeDef
    {
        public string TypeName { get; set; }
        public string FieldName { get; set; }
        public bool IsCollection { get; set; } = false;
        public Microsoft.OData.Edm.EdmEntityType EdmType { get; internal set; }
        public EdmNavigationProperty EdmNavigationProperty { get; set; }
        public EdmEntitySet EntitySet { get; internal set; }
    }
    internal abstract class FieldOverrideInfo
    {

    }

    internal class ElasticOverride : FieldOverrideInfo
    {
        public ElasticCollectionType IsCollection { get; set; }
        public string ComplexField { get; set; }
        /// <summary>
        /// Elastic fields are treated as strings unless the override names another primitive kind.
        /// </summary>
        public EdmPrimitiveTypeKind BaseType { get; set; } = EdmPrimitiveTypeKind.String;
        public string EnumType { get; set; } = null;
    }
    internal class RelationOverride : FieldOverrideInfo
    {
        public bool IsCollection { get; set; } = true;
        public string TableDADName { get; set; }
        public string ComplexField { get; set; }
    }
    public class FileEntry
    {
        public Dictionary<string, FixedFieldDef> FixedProperties { get; set; } = new Dictionary<string, FixedFieldDef>();
        public Dictionary<string, ElasticFieldDef> ElasticProperties { get; set; } = new Dictionary<string, ElasticFieldDef>();
        public Dictionary<string, RelationDef> RelationProperties { get; set; } = new Dictionary<string, RelationDef>();
        public Dictionary<string, IndexDef> IndexDefs { get; set; } = new Dictionary<string, IndexDef>();

        internal TableOverrideInfo OverrideInfo { get; set; }
        internal Dictionary<string,ComplexTypeDef>ComplexFields { get; set; }
        public short Id { get; set; }
        public ulong FileDefDMA { get; set; }
        public ulong MasterLinkDMA { get; set; }
        internal Microsoft.OData.Edm.EdmEntityType EdmEntityType { get; set; }
        public string Name { get; set; }
        public Microsoft.OData.Edm.EdmEntitySet EntitySet { get; set; }
    }


    public class FixedFieldDef
    {
        public int Index { get; set; }
        public int Offset { get; set; }
        public int FieldType { get; set; }
        public int FieldSize { get; set; }
        public string FieldName { get; set; }
        public string ComplexType { get; set; }
        internal EdmStructuralProperty EdmStructuralProperty { get; set; }

        public override string ToString()
        {
            return $"{FieldName} (Fixed {FieldSize})";
        }
    }
    public class ElasticFieldDef
    {
        public int Index { get; set; }
        public ElasticCollectionType IsCollection { get; set; } = ElasticCollectionType.Collection;
        public string FieldName { get; set; }
        public bool IsKey { get; set; }
        public string ComplexField { get; set; }
        internal Microsoft.OData.Edm.EdmPrimitiveTypeKind Type { get; set; } = EdmPrimitiveTypeKind.String;
        public Microsoft.OData.Edm.EdmEnumType EnumType { get; internal set; }
        internal EdmStructuralProperty EdmStructuralProperty { get; set; }
        public override string ToString()
        {
            return FieldName;
        }
    }
    public class RelationDef
    {
        public int Index { get; set; }
        public string RelationName { get; set; }
        public string DADNameOfRelation { get; set; }
        public bool IsCollection { get; set; } = true;
        public bool IsKey { get; set; }
        public string ComplexField { get; set; }
        public Microsoft.OData.Edm.EdmNavigationProperty EdmNavigationProperty { get; set; }
        public FileEntry TargetFileEntry { get; internal set; }
        public override string ToString()
        {
            return RelationName;
        }
        internal RelationOverride Override { get; set; }
    }
    public class IndexDef
    {
        public List<IndexElement> IndexElements { get; set; } = new List<IndexElement>();
        public string FieldName { get; set; }
        public ushort IndexNum { get; set; }

        public override string ToString()
        {
            return FieldName;
        }
    }
    public class IndexElement
    {
        public int Field { get; set; }
        public int XType { get; set; }
        public string Sig { get; set; }
        public string Flag { get; set; }
        internal Microsoft.OData.Edm.EdmPrimitiveTypeKind EdmType { get; set; }
    }

    public class RequestFunction
    {
        public string Class { get; set; }
        public string Method { get; set; }
    }

    public static class WebResponder
    {
        /// <summary>
        /// Keys compare case-insensitively, so a class of "SalesOrders" or "SALESORDERS" finds the
        /// sales order service. The odata entry is added later by Initialize.
        /// </summary>
        private static Dictionary<string, IWebService> webServices = new Dictionary<string, IWebService>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"image", new ImageService()},
            {"customer", new CustomerService()},
            {"salesOrders", new SalesOrderService()},
            {"inventory", new InventoryService()},
            {"name", new NameService()},
            {"purchaseInvoice", new PurchaseInvoiceService()},
            {"system", new SystemService()}
        };

        /// <summary>
        /// Stays null until LogWeb is first read; the LOGWEB preference is then read once and
        /// cached in this static, so later changes to it are not seen by this process.
        /// </summary>
        private static bool? logWeb = null;
        public static bool LogWeb
        {
            get
            {
                if (logWeb == null)
                {
                    // Only "true", in any letter case, turns logging on; an empty or any other
                    // value leaves it off.
                    logWeb = string.Equals("true", Defusr.GetPref(IntPtr.Zero, 0, "LOGWEB"), StringComparison.InvariantCultureIgnoreCase);
                }
                return logWeb.Value;
            }
        }

        public static void Initialize(Dictionary<string, List<FileEntry>> entityTypes)
        {
            try
            {
                // If construction throws, the map gets no odata entry, and requests naming that
                // class receive the "No service of type" error.
                var odataService = new ODataService(entityTypes);
                webServices["odata"] = odataService;
            }
            catch (Exception)
            {
                // do nothing, since odata is an optional service used for Bridge.NET
            }
        }

        public static string ReceiveRequest(ManagedPWS web_pws, string request)
        {
            try
            {
                JObject jsonRequest = JObject.Parse(request);

                // function must deserialize to an object with Class and Method; data is passed to
                // the service as it is and may be null.
                var function = jsonRequest["function"]?.ToObject<RequestFunction>();
                var data = jsonRequest["data"];

                if (function == null || string.IsNullOrEmpty(function.Class) || string.IsNullOrEmpty(function.Method))
                {
                    return Responses.CreateError("No function given.");
                }

                // Authentication runs for every request, but its failure is ignored when Class is
                // system in any case and Method is exactly "login". The login route then receives
                // whatever principal the check produced, possibly null.
                if (!ConfirmDBConnection(jsonRequest, out System.Security.Claims.ClaimsPrincipal claimsPrincipal)
                    && !(string.Equals(function.Class, "system", StringComparison.InvariantCultureIgnoreCase) && function.Method == "login"))
                {
                    if (LogWeb)
                    {
                        Tile0.OutProbe("Incorrect db login from " + (jsonRequest["user"]?.Value<string>() ?? "no user"));
                    }
                    return Responses.CreateError("Incorrect db login");
                }

                // Logging must come after authentication because it overwrites user, password and
                // token in the parsed request. data was taken out earlier, so the routed call is
                // unaffected. user and password are added as empty strings even when the request
                // had neither.
                if (LogWeb)
                {
                    jsonRequest["user"] = "";
                    jsonRequest["password"] = "";
                    if (jsonRequest["token"] != null)
                    {
                        jsonRequest["token"] = "";
                    }
                    Tile0.OutProbe(jsonRequest.ToString());
                }

                if (webServices.TryGetValue(function.Class, out IWebService service))
                {
                    // The service runs on its own PWS derived from web_pws; the finally block
                    // restores web_pws as current even when Route throws.
                    var oppws = SetupOperationPWS(web_pws);
                    try
                    {
                        return service.Route(oppws, function.Method, data, claimsPrincipal);
                    }
                    finally
                    {
                        CleanupOperationPWS(web_pws, oppws);
                    }
                }
                else
                {
                    Tile0.OutProbe("No service of type " + function.Class + ".");
                    return Responses.CreateError("No service of type " + function.Class + ".");
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // Malformed JSON gives a fixed message. Any other exception, for instance from
                // Route or from token validation, returns its own message inside the error.
                return Responses.CreateError("Error parsing JSON.");
            }
            catch (Exception ex)
            {
                return Responses.CreateError("Unknown error: " + ex.Message);
        }
        }

        /// <summary>
        /// Chooses the check from the request. A JValue token with both JWT keys configured goes to
        /// ConfirmAccessToken; otherwise user and password are matched against WEBUSER and
        /// WEBPASSWORD. A token whose value is not a string, such as a number, returns false
        /// without trying the password.
        /// </summary>
        private static bool ConfirmDBConnection(JObject jsonRequest, out System.Security.Claims.ClaimsPrincipal claimsPrincipal)
        {
            if (jsonRequest["token"] is JValue validatedToken && AuthenticationService.HasTokenService)
            {
                if (validatedToken.Value is string tokenString)
                {
                    claimsPrincipal = AuthenticationService.ConfirmAccessToken(tokenString);
                    return claimsPrincipal != null;
                }
            }
            else
            {
                var passwd = Defusr.GetPref(IntPtr.Zero, 0, "WEBPASSWORD");
                var user = Defusr.GetPref(IntPtr.Zero, 0, "WEBUSER");
                // An empty WEBUSER or WEBPASSWORD preference turns password login off, so no
                // request can authenticate this way.
                if (user.Length == 0 || passwd.Length == 0)
                {
                    claimsPrincipal = null;
                    return false;
                }

                string case_sensitive_user = jsonRequest["user"]?.Value<string>();
                string case_sensitive_password = jsonRequest["password"]?.Value<string>();
                if (case_sensitive_user == null || case_sensitive_password == null)
                {
                    claimsPrincipal = null;
                    return false;
                }

                // Both comparisons are ordinal and case-sensitive; for example, user "Admin" does
                // not match a configured "admin".
                if (case_sensitive_user != user || case_sensitive_password != passwd)
                {
                    claimsPrincipal = null;
                    return false;
                }
                claimsPrincipal = new System.Security.Claims.ClaimsPrincipal();
                // Password logins get a principal whose name identifier claim is the fixed value
                // $$$WebUser, unlike token principals, which carry the user id in the Name claim.
                claimsPrincipal.AddIdentity(new System.Security.Claims.ClaimsIdentity(new[] { new System.Security.Claims.Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "$$$WebUser") }));
                return true;
            }
            claimsPrincipal = null;
            return false;
        }

        /// <summary>
        /// Creates a PWS from web_pws, increments its InUse count, sets FLAG_DONT_LOG_SLOWED and
        /// makes it current. Each call must be paired with CleanupOperationPWS.
        /// </summary>
        private static ManagedPWS SetupOperationPWS(ManagedPWS web_pws)
        {
            var oppws = ManagedPWS.Create(web_pws);
            oppws.InUse++;
            oppws.Control14 |= PwsControl14Flags.FLAG_DONT_LOG_SLOWED;
            ManagedPWS.SetCurent(oppws);
            return oppws;
        }
        /// <summary>
        /// Undoes SetupOperationPWS: InUse is decremented before Destroy, and web_pws is then made
        /// current again.
        /// </summary>
        private static void CleanupOperationPWS(ManagedPWS web_pws, ManagedPWS oppws)
        {
            oppws.InUse--;
            ManagedPWS.Destroy(oppws, null);
            ManagedPWS.SetCurent(web_pws);
        }

    }

    /// <summary>
    /// Builds JSON response strings. Each one has status set to success or error, followed by
    /// whichever of message, code and data the overload takes, in that order.
    /// </summary>
    internal static class Responses
    {
        /// <summary>
        /// Serialized once at type initialization and reused for every plain success reply.
        /// </summary>
        public static string Success { get; } = new JObject(new JProperty("status", "success")).ToString();
        public static string CreateError(string message)
        {
            return new JObject(new JProperty("status", "error"), new JProperty("message", message)).ToString();
        }

        public static string CreateError<T>(T code, string message) where T : Enum
        {
            return new JObject(new JProperty("status", "error"), new JProperty("message", message), new JProperty("code", code)).ToString();
        }

        public static string CreateError<T>(T code) where T : Enum
        {
            return new JObject(new JProperty("status", "error"), new JProperty("code", code)).ToString();
        }

        public static string CreateError<T>(T code, string message, object data) where T : Enum
        {
            return new JObject(new JProperty("status", "error"), new JProperty("message", message), new JProperty("code", code), new JProperty("data", data)).ToString();
        }

        public static string CreateSuccess(string message)
        {
            return new JObject(new JProperty("status", "success"), new JProperty("message", message)).ToString();
        }

        public static string CreateSuccess(JToken data)
        {
            return new JObject(new JProperty("status", "success"), new JProperty("data", data)).ToString();
        }

        public static string CreateSuccess(string message, JToken data)
        {
            return new JObject(new JProperty("status", "success"), new JProperty("message", message), new JProperty("data", data)).ToString();
        }
    }
}
