/*
 * Exposes sales-order operations to web callers. A method string picks a handler, and each handler
 * reads identifiers and payloads from a JSON token, turns those identifiers into numeric handles
 * through DmaManagement, and exchanges data with SedSO and Get routines through a ManagedMMD
 * record. Each handler that works on an existing order first checks that the order's relation slot
 * 1 equals the customer's handle before reading or changing it. Conversion helpers copy orders
 * into and out of the record, putting header values at subindex 0 and line items at subindices 1
 * and up. Every record obtained from MakeMMD or GetMMD is released through FreeMMD, either in a
 * finally block or before each return, and every handler answers with a string from Responses.
 */
namespace WebServices.Services
{
    using Newtonsoft.Json.Linq;
    using Belrelor;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using Native;
    using Models = Models;
    using Models;
    using Belrelor.PwsViews;

    /// <summary>
    /// Has no fields, so each call works only with the pws session and the request token it is
    /// given, and nothing carries over between requests.
    /// </summary>
    internal class SalesOrderService : IWebService
    {
        /// <summary>
        /// Dispatches on an exact, case-sensitive match against eleven method names and returns the
        /// chosen handler's result unchanged. Any other name, including null, falls through to the
        /// generic error below.
        /// </summary>
        public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
        {
            if (method == "select_endUserList")
            {
                Tile0.OutProbe("Sales Orders Service, Selecting End User List");
                return SelectEndUserList(pws, data);
            }
            if (method == "select_shipToList")
            {
                Tile0.OutProbe("Sales Orders Service, Selecting Ship To List");
                return SelectShipToList(pws, data);
            }
            if (method == "select_salesOrderList")
            {
                Tile0.OutProbe("Sales Orders Service, Selecting Sales Orders List");
                return SelectSalesOrderList(pws, data);
            }
            if (method == "select_salesOrder")
            {
                Tile0.OutProbe("Sales Orders Service, Selecting Sales Order");
                return SelectSalesOrder(pws, data);
            }
            // Create, finalize and void write their probe messages inside their handlers, so none
            // is written here.
            if (method == "create_salesOrder")
            {
                return CreateSalesOrder(pws, data);
            }
            if (method == "update_salesOrder")
            {
                Tile0.OutProbe("Sales Orders Service, Update Sales Order");
                return UpdateSalesOrder(pws, data);
            }
            if (method == "add_lineItems")
            {
                Tile0.OutProbe("Sales Orders Service, Add Line Items");
                return AddLineItems(pws, data);
            }
            if (method == "finalize_salesOrder")
            {
                return FinalizeSalesOrder(pws, data);
            }
            if (method == "void_salesOrder")
            {
                return VoidSalesOrder(pws, data);
            }
            // The common lists do not depend on a customer, so the request data is not passed on.
            if (method == "select_listContents")
            {
                Tile0.OutProbe("Sales Orders Service, Select List Contents");
                return SelectListContents(pws);
            }
            if (method == "select_userData")
            {
                Tile0.OutProbe("Sales Orders Service, Select User Data");
                return SelectUserData(pws, data);
            }

            // Reached only when no name matched; a null method ends the probe text with "Method is
            // " and nothing after it.
            Tile0.OutProbe("Sales Orders Service, No Known Function Given. Method is " + method);
            return Responses.CreateError("No function given.");
        }

        /// <summary>
        /// Requires customerID and orderID. It returns DoesNotExist when the order handle resolves
        /// to 0, NotAuthorized when the order does not belong to the customer, and RequestError
        /// when the order body is missing or fails SalesOrder.IsValid. Only then is a record built
        /// and passed to DealerUpdateSalesorder, and the order read back from that same record is
        /// what the response reports.
        /// </summary>
        private string UpdateSalesOrder(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer ID required.");

            var orderID = data["orderID"]?.Value<string>();
            if (string.IsNullOrEmpty(orderID)) return Responses.CreateError(ServiceStatusCode.RequestError, "Order ID required.");

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var orderDMA = DmaManagement.GetOrderDMA(pws, orderID);

            if (orderDMA == 0)
            {
                return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Order " + orderID + " does not exist.");
            }

            // sendUpdates picks the response shape, and the enum value 0 is used when it is
            // absent. Full returns the whole order read back, New returns the diff between the
            // request and the read-back order, and any other value returns only messageID.
            var responseType = (Models.SalesOrderWebResponse)(data["sendUpdates"]?.ToObject<SalesOrderWebResponse>() ?? 0);

            if (VerifyUserCanAccessOrder(pws, nameDMA, orderDMA) == false)
            {
                return Responses.CreateError(ServiceStatusCode.NotAuthorized, "User is not authorized to modify order.");
            }

            // The body is deserialized only after the ownership check, so an unauthorized caller
            // gets NotAuthorized even when the body is malformed.
            var newSo = data["order"]?.ToObject<SalesOrder>();

            if (newSo == null || newSo.IsValid() == false)
            {
                return Responses.CreateError(ServiceStatusCode.RequestError, "Bad Order");
            }

            // Released in the finally block, whether the update succeeds, fails or throws.
            var mmd = ManagedMMD.MakeMMD();
            try
            {
                // The request is written into the record, and after a successful update the same
                // record is read back, so finalSo reflects whatever the update call left in the
                // record rather than the raw request.
                SalesOrderToMMD(pws, mmd, nameDMA, orderDMA, newSo);
                if (SedSO.DealerUpdateSalesorder(mmd))
                {
                    SalesOrder finalSo = SalesOrderFromMMD(mmd);

                    var result = new JObject();
                    // messageID comes from a PwsWebServiceView over the session's native handle,
                    // read after the update, and is included on every successful update.
                    var pwsView = new PwsWebServiceView(pws.Native);
                    result.Add("messageID", pwsView.WebPopupMsgID);

                    if (responseType == Models.SalesOrderWebResponse.Full)
                    {
                        result.Add("item", JObject.FromObject(finalSo));
                    }
                    else if (responseType == Models.SalesOrderWebResponse.New)
                    {
                        result.Add("item", newSo.GetDiff(finalSo));
                    }

                    return Responses.CreateSuccess(result);
                }
                else
                {
                    return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't update sales order.");
                }
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Builds a new order from the request body and hands it to DealerCreateSalesorder. There
        /// is no ownership check, because the order does not exist yet. Status 0 means created, 1
        /// means failure and 2 means the ID already exists, and any other status is treated like 1.
        /// The record is released by hand on every branch rather than in a finally block, because
        /// the lot path must free it before calling SetupLotInfo.
        /// </summary>
        private string CreateSalesOrder(ManagedPWS pws, JToken data)
        {
            // The whole request is probed before any validation, so rejected requests also appear
            // in the probe output.
            Tile0.OutProbe(data.ToString());
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) { Tile0.OutProbe("Sales Orders Service, Create Sales Order, no customer id."); return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer Required"); }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);

            var responseType = (Models.SalesOrderWebResponse)(data["sendUpdates"]?.ToObject<SalesOrderWebResponse>() ?? 0);

            // Defaults to false when absent or null, so lot setup only runs when the caller asks
            // for it.
            var setupLotInfo = data["setupLotInfo"]?.Value<bool>() ?? false;

            // Uses NewSalesOrder rather than SalesOrder, and validation is whatever
            // NewSalesOrder.IsValid enforces. A failure here returns GeneralError, not the
            // RequestError that UpdateSalesOrder uses for a bad body.
            var soi = data["order"]?.ToObject<NewSalesOrder>();
            if (soi == null || soi.IsValid() == false)
            {
                Tile0.OutProbe("Sales Orders Service, Create Sales Order, bad request.");
                return Responses.CreateError(ServiceStatusCode.GeneralError, "Bad request.");
            }

            Tile0.OutProbe("Sales Orders Service, Create Sales Order, id " + soi.OrderID);

            var mmd = ManagedMMD.MakeMMD();
            NewSalesOrderToMMD(pws, mmd, nameDMA, soi);

            // The create routine reports through an integer status rather than the bool used by
            // the other SedSO calls, which lets the duplicate-ID case be told apart.
            var status = SedSO.DealerCreateSalesorder(mmd);

            if (status == 0)
            {
                // Both the order and its handle are read from the record before any FreeMMD call
                // below; after the free, the record can no longer be read.
                var so = SalesOrderFromMMD(mmd);
                // The new order's handle, read from the SO_number relation, is what SetupLotInfo
                // needs to attach lots.
                var orderDMA = mmd.GetRelation(WebSalesOrderFields.SO_number);
                if (setupLotInfo)
                {
                    // We need to free the mmd, do lot processing, then return response so we can get out of C# code and into native code.
                    Tile0.OutProbe("Sales order created, setting up lot info");

                    ManagedMMD.FreeMMD(mmd.Native);

                    // SetupLotInfo builds the response itself, so this path carries no messageID,
                    // unlike the branch below.
                    return SetupLotInfo(pws, orderDMA, responseType, soi, so);
                }

                Tile0.OutProbe("Sales order created, skipping lot info");

                var result = new JObject();
                var pwsView = new PwsWebServiceView(pws.Native);
                result.Add("messageID", pwsView.WebPopupMsgID);
                // Any value other than Full or New returns just the created order's ID. This is
                // how a caller that left OrderID empty learns the ID the order ended up with.
                if (responseType == Models.SalesOrderWebResponse.Full)
                {
                    result.Add("item", JObject.FromObject(so));
                }
                else if (responseType == Models.SalesOrderWebResponse.New)
                {
                    result.Add("item", soi.GetDiff(so));
                }
                else
                {
                    result.Add("orderID", so.OrderID);
                }

                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateSuccess(result);
            }
            else if (status == 1)
            {
                Tile0.OutProbe("Couldn't create sales order.");
                ManagedMMD.FreeMMD(mmd.Native);
                return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't create sales order.");
            }
            else if (status == 2)
            {
                ManagedMMD.FreeMMD(mmd.Native);

                var msg = "Sales order with id " + soi.OrderID + " already exists";
                Tile0.OutProbe(msg);
                return Responses.CreateError(SalesOrderStatusCode.SalesOrderAlreadyExists, msg);

            }
            else
            {
                Tile0.OutProbe("Couldn't create sales order.");
                ManagedMMD.FreeMMD(mmd.Native);
                return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't create sales order.");
            }
        }

        /// <summary>
        /// Unlike the update, add and void handlers, this one rejects an unknown customer early
        /// when its name handle resolves to 0. It then checks existence and ownership, and loads
        /// the order through DealerGetSalesorder into a record that is freed in finally.
        /// </summary>
        private string SelectSalesOrder(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer ID required.");

            var orderID = data["orderID"]?.Value<string>();
            if (string.IsNullOrEmpty(orderID)) return Responses.CreateError(ServiceStatusCode.RequestError, "Order ID required.");

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            if (nameDMA == 0) return Responses.CreateError(ServiceStatusCode.RequestError, "Not a valid customer.");

            // The AR handle is derived from the customer's name handle, not taken from the
            // request.
            var arDMA = DmaManagement.GetARDMA(pws, nameDMA);
            var orderDMA = DmaManagement.GetOrderDMA(pws, orderID);

            if (orderDMA == 0)
            {
                return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Order " + orderID + " does not exist.");
            }

            if (VerifyUserCanAccessOrder(pws, nameDMA, orderDMA) == false)
            {
                return Responses.CreateError(ServiceStatusCode.NotAuthorized, "User is not authorized to view order.");
            }

            var mmd = ManagedMMD.MakeMMD();
            try
            {
                // Seeds field 1 row 0 with the order ID string, and relation slots 1 and 2 row 0
                // with the AR and order handles. FinalizeSalesOrder seeds the same three values
                // before the same call.
                mmd.PutField(1, 0, orderID);
                mmd.PutRelation(1, 0, arDMA);
                mmd.PutRelation(2, 0, orderDMA);

                if (SedSO.DealerGetSalesorder(mmd))
                {
                    return Responses.CreateSuccess(JObject.FromObject(SalesOrderFromMMD(mmd)));
                }
                else
                {
                    return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Couldn't get sales order.");
                }
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Runs the same customer, existence and ownership checks as the other order handlers. It
        /// then passes the AR handle, a zero and the order handle in rows 1, 2 and 3 of relation
        /// slot 1, which differs from the row-0 layout that DealerGetSalesorder is given. Success
        /// returns the bare Responses.Success with no order data.
        /// </summary>
        private string VoidSalesOrder(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no customer id."); return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer ID required."); }

            var orderID = data["orderID"]?.Value<string>();
            if (string.IsNullOrEmpty(orderID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no order id."); return Responses.CreateError(ServiceStatusCode.RequestError, "Order ID required."); }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var arDMA = DmaManagement.GetARDMA(pws, nameDMA);

            Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, id " + orderID);
            
            var orderDMA = DmaManagement.GetOrderDMA(pws, orderID);

            if (orderDMA == 0)
            {
                return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Order " + orderID + " does not exist. Can not be finalized.");
            }

            if (VerifyUserCanAccessOrder(pws, nameDMA, orderDMA) == false)
            {
                return Responses.CreateError(ServiceStatusCode.NotAuthorized, "User is not authorized to finalize order.");
            }


            var mmd = ManagedMMD.MakeMMD();
            try
            {
                mmd.PutRelation(1, 1, arDMA);
                mmd.PutRelation(1, 2, 0);
                mmd.PutRelation(1, 3, orderDMA);

                if (SedSO.DealerVoidSalesorder(mmd))
                {
                    return Responses.Success;
                }
                else
                {
                    return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't finalize sales order.");
                }
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Finalization is called with just the order handle and a false flag, so no record is
        /// needed for it. sendUpdates and setupLotInfo are read only after it succeeds. Without
        /// setupLotInfo the response is the bare Success, and sendUpdates has no effect.
        /// </summary>
        private string FinalizeSalesOrder(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no customer id."); return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer ID required."); }

            var orderID = data["orderID"]?.Value<string>();
            if (string.IsNullOrEmpty(orderID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no order id."); return Responses.CreateError(ServiceStatusCode.RequestError, "Order ID required."); }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);

            Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, id " + orderID);

            var orderDMA = DmaManagement.GetOrderDMA(pws, orderID);

            if (orderDMA == 0)
            {
                return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Order " + orderID + " does not exist. Can not be finalized.");
            }

            if (VerifyUserCanAccessOrder(pws, nameDMA, orderDMA) == false)
            {
                return Responses.CreateError(ServiceStatusCode.NotAuthorized, "User is not authorized to finalize order.");
            }

            if (SedSO.DealerFinalizeSalesorder(orderDMA, false))
            {
                var responseType = (Models.SalesOrderWebResponse)(data["sendUpdates"]?.ToObject<SalesOrderWebResponse>() ?? 0);

                var setupLotInfo = data["setupLotInfo"]?.Value<bool>() ?? false;

                // To run lot setup, the finalized order is fetched again with the same seeding as
                // SelectSalesOrder, so SetupLotInfo has an order to report on.
                if (setupLotInfo)
                {
                    var mmd = ManagedMMD.MakeMMD();
                    try
                    {
                        ulong arDMA = DmaManagement.GetARDMA(pws, nameDMA);
                        mmd.PutField(1, 0, orderID);
                        mmd.PutRelation(1, 0, arDMA);
                        mmd.PutRelation(2, 0, orderDMA);


                        if (SedSO.DealerGetSalesorder(mmd))
                        {
                            SalesOrder so = SalesOrderFromMMD(mmd);
                            // A null newSalesOrder makes a New response type fall through to the
                            // orderID-only branch in SetupLotInfo, so only Full returns the whole
                            // order. SetupLotInfo allocates and frees its own record, and the
                            // fetch record here is freed by the finally block after it returns.
                            return SetupLotInfo(pws, orderDMA, responseType, null, so);
                        }
                        // This error is returned after DealerFinalizeSalesorder has already
                        // returned true.
                        return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't get sales order to set up its lots.");
                    }
                    finally
                    {
                        ManagedMMD.FreeMMD(mmd.Native);
                    }
                }

                return Responses.Success;

            }
            else
            {
                return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't finalize sales order.");
            }

        }

        /// <summary>
        /// Appends line items to an existing, owned order. Only the order handle at row 0 and the
        /// line rows are written, with no header fields.
        /// </summary>
        private string AddLineItems(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no customer id."); return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer ID required."); }

            var orderID = data["orderID"]?.Value<string>();
            if (string.IsNullOrEmpty(orderID)) { Tile0.OutProbe("Sales Orders Service, Finalize Sales Order, no order id."); return Responses.CreateError(ServiceStatusCode.RequestError, "Order ID required."); }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var orderDMA = DmaManagement.GetOrderDMA(pws, orderID);

            if (orderDMA == 0)
            {
                return Responses.CreateError(ServiceStatusCode.DoesNotExist, "Order " + orderID + " does not exist.");
            }

            if (VerifyUserCanAccessOrder(pws, nameDMA, orderDMA) == false)
            {
                return Responses.CreateError(ServiceStatusCode.NotAuthorized, "User is not authorized to add line items to order.");
            }

            var goodLines = false;

            // A missing items value leaves goodLines false and the request is rejected. An empty
            // array passes, because All is true for an empty sequence, and the call proceeds with
            // no line rows.
            var lineItems = data["items"]?.ToObject<List<LineItem>>();

            if (lineItems != null)
            {
                goodLines = lineItems.All((i) => i.IsValid());
            }


            if (goodLines == false)
            {
                return Responses.CreateError(ServiceStatusCode.RequestError, "Bad order.");
            }

            var mmd = ManagedMMD.MakeMMD();
            try
            {
                // The order handle at SO_number row 0 tells DealerAddLineItems which order to
                // extend.
                mmd.PutRelation(WebSalesOrderFields.SO_number, 0, orderDMA);

                // Lines are stored 1-based: items [A, B] go to rows 1 and 2. The end user and the
                // inventory item are each stored as both a resolved handle and the original ID
                // string.
                for (int i = 0; i < lineItems.Count; i++)
                {
                    LineItem li = lineItems[i];
                    ulong endUserDMA = DmaManagement.GetNameDMA(pws, li.EndUserID);
                    mmd.PutRelation(WebSalesOrderFields.SO_enduser, i + 1, endUserDMA);
                    mmd.PutField(WebSalesOrderFields.SO_enduser, i + 1, li.EndUserID);

                    mmd.PutField(WebSalesOrderFields.SO_qty_ordered, i + 1, li.QuantityOrdered.ToString());

                    mmd.PutField(WebSalesOrderFields.SO_uom, i + 1, li.UM);

                    ulong inventoryItemDMA = DmaManagement.GetInventoryItemDMA(pws, li.InventoryItemID);
                    mmd.PutRelation(WebSalesOrderFields.SO_inventory, i + 1, inventoryItemDMA);
                    mmd.PutField(WebSalesOrderFields.SO_inventory, i + 1, li.InventoryItemID);

                    // Optional text fields are written only when non-empty, so missing values
                    // leave the row unset. The conversion helpers, by contrast, write every field.
                    if (string.IsNullOrEmpty(li.HowPak) == false)
                        mmd.PutField(WebSalesOrderFields.SO_howpak, i + 1, li.HowPak);

                    if (string.IsNullOrEmpty(li.Description) == false)
                        mmd.PutField(WebSalesOrderFields.SO_description, i + 1, li.Description);

                    if (string.IsNullOrEmpty(li.CornSize) == false)
                        mmd.PutField(WebSalesOrderFields.SO_corn_size, i + 1, li.CornSize);

                    if (string.IsNullOrEmpty(li.Treatment) == false)
                        mmd.PutField(WebSalesOrderFields.SO_treatment, i + 1, li.Treatment);

                    if (string.IsNullOrEmpty(li.Program) == false)
                        mmd.PutField(WebSalesOrderFields.SO_program, i + 1, li.Program);

                    if (string.IsNullOrEmpty(li.UnitPrice) == false)
                        mmd.PutField(WebSalesOrderFields.SO_unit_price, i + 1, li.UnitPrice);
                }

                if (SedSO.DealerAddLineItems(mmd))
                {
                    return Responses.Success;
                }

                return Responses.CreateError(ServiceStatusCode.GeneralError, "Could not add line items.");
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// GetSalesOrders returns null only when the list call fails. A customer with no orders
        /// gets a success with an empty array.
        /// </summary>
        private string SelectSalesOrderList(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID))
            {
                return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer Required");
            }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);

            var salesOrders = GetSalesOrders(pws, nameDMA);

            if (salesOrders != null)
            {
                return Responses.CreateSuccess(JArray.FromObject(salesOrders));
            }

            return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Couldn't get sales order list.");
        }

        /// <summary>
        /// Holds a customer ID, and IsValid is true only when that ID is neither null nor empty.
        /// </summary>
        private class SelectUserDataRequest
        {
            public string CustomerID { get; internal set; }

            internal bool IsValid()
            {
                return string.IsNullOrEmpty(CustomerID) == false;
            }
        }
        /// <summary>
        /// Gathers the common lists, end users, ship-tos and sales orders into one object. They are
        /// fetched in that order, and the first null aborts with its own error. End users and
        /// ship-tos are looked up by the AR handle, and orders by the name handle.
        /// </summary>
        private string SelectUserData(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID))
            {
                return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer Required");
            }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var arDMA = DmaManagement.GetARDMA(pws, nameDMA);

            var commonItems = GetCommonItems(pws);
            if (commonItems == null) return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get common data.");

            var endUsers = GetEndUsers(pws, arDMA);
            if (endUsers == null)
            {
                return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get end user list.");
            }

            var shipTo = GetShipToList(pws, arDMA);
            if (shipTo == null)
            {
                return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get ship to list.");
            }

            var salesOrders = GetSalesOrders(pws, nameDMA);
            if (salesOrders == null)
            {
                return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get sales order list.");
            }

            var result = new JObject
            {
                {"common", commonItems },
                {"endUsers", JArray.FromObject(endUsers) },
                {"shipTos", JArray.FromObject(shipTo) },
                {"salesOrders",JArray.FromObject(salesOrders) }
            };

            return Responses.CreateSuccess(result);
        }

        /// <summary>
        /// Returns the category-to-options object from GetCommonItems, with no customer context.
        /// </summary>
        private string SelectListContents(ManagedPWS pws)
        {
            var commonItems = GetCommonItems(pws);

            if (commonItems != null)
            {
                return Responses.CreateSuccess(commonItems);
            }

            return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get data");
        }

        /// <summary>
        /// Resolves the customer to its AR handle and returns that account's ship-to entries as an
        /// array. An empty list is still a success.
        /// </summary>
        private string SelectShipToList(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID))
            {
                return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer Required");
            }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var arDMA = DmaManagement.GetARDMA(pws, nameDMA);

            var shipTo = GetShipToList(pws, arDMA);

            if (shipTo != null)
            {
                return Responses.CreateSuccess(JArray.FromObject(shipTo));
            }

            return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get ship to list.");
        }

        /// <summary>
        /// Same flow as SelectShipToList, but through GetEndUsers.
        /// </summary>
        private string SelectEndUserList(ManagedPWS pws, JToken data)
        {
            var customerID = data["customerID"]?.Value<string>();
            if (string.IsNullOrEmpty(customerID))
            {
                return Responses.CreateError(ServiceStatusCode.CustomerRequired, "Customer Required");
            }

            var nameDMA = DmaManagement.GetNameDMA(pws, customerID);
            var arDMA = DmaManagement.GetARDMA(pws, nameDMA);

            var endUsers = GetEndUsers(pws, arDMA);

            if (endUsers != null)
            {
                return Responses.CreateSuccess(JArray.FromObject(endUsers));
            }

            return Responses.CreateError(ServiceStatusCode.CouldNotGetData, "Could not get end user list.");
        }

        /// <summary>
        /// Returns null only when DealerListSalesOrders fails. Otherwise it reads rows 1 to
        /// RelationCount(1) of fields 1 to 4, so no rows yields an empty list. The customer handle
        /// goes into relation slot 1 row 0 through AddRelation.
        /// </summary>
        private List<SalesOrderInfo> GetSalesOrders(ManagedPWS pws, ulong nameDMA)
        {
            var mmd = ManagedMMD.MakeMMD();
            try
            {
                mmd.AddRelation(1, 0, nameDMA);

                if (SedSO.DealerListSalesOrders(mmd))
                {
                    List<SalesOrderInfo> results = new List<SalesOrderInfo>();

                    var orderCount = mmd.RelationCount(1);

                    for (var i = 0; i < orderCount; i++)
                    {
                        var relId = i + 1;
                        var so = new SalesOrderInfo
                        {
                            OrderID = mmd.GetFieldString(1, relId),
                            OrderDate = mmd.GetFieldString(2, relId),
                            Finalized = mmd.GetField32(3, relId) == 1,
                            Voided = mmd.GetField32(4, relId) == 1
                        };
                        results.Add(so);
                    }

                    return results;
                }

                return null;
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Uses Get.WebListShipto rather than a SedSO routine. The row count comes from
        /// SubfieldCount(2), and fields 2 to 9 of rows 1 to n map to Id through Zip. The results
        /// list is allocated before the call but is returned only on success.
        /// </summary>
        private List<SimpleEntity> GetShipToList(ManagedPWS pws, ulong arDMA)
        {
            var mmd = ManagedMMD.MakeMMD();
            try
            {
                mmd.PutRelation(1, 0, arDMA);

                List<SimpleEntity> results = new List<SimpleEntity>();

                if (Get.WebListShipto(mmd))
                {
                    var relationCount = mmd.SubfieldCount(2);
                    for (int i = 1; i <= relationCount; i++)
                    {
                        var se = new SimpleEntity
                        {
                            Id = mmd.GetFieldString(2, i),
                            Name = mmd.GetFieldString(3, i),
                            Phone = mmd.GetFieldString(4, i),
                            Address1 = mmd.GetFieldString(5, i),
                            Address2 = mmd.GetFieldString(6, i),
                            City = mmd.GetFieldString(7, i),
                            State = mmd.GetFieldString(8, i),
                            Zip = mmd.GetFieldString(9, i)
                        };
                        results.Add(se);
                    }

                    return results;
                }

                return null;
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Same field layout as GetShipToList, but the count comes from RelationCount(2). The
        /// zero-based loop adds one, so the rows read are also 1 to n.
        /// </summary>
        private List<SimpleEntity> GetEndUsers(ManagedPWS pws, ulong arDMA)
        {
            var mmd = ManagedMMD.MakeMMD();
            try
            {
                mmd.PutRelation(1, 0, arDMA);

                if (SedSO.DealerListEndusers(mmd))
                {
                    var relationCount = mmd.RelationCount(2);

                    List<SimpleEntity> results = new List<SimpleEntity>();

                    for (int i = 0; i < relationCount; i++)
                    {
                        var se = new SimpleEntity
                        {
                            Id = mmd.GetFieldString(2, i + 1),
                            Name = mmd.GetFieldString(3, i + 1),
                            Phone = mmd.GetFieldString(4, i + 1),
                            Address1 = mmd.GetFieldString(5, i + 1),
                            Address2 = mmd.GetFieldString(6, i + 1),
                            City = mmd.GetFieldString(7, i + 1),
                            State = mmd.GetFieldString(8, i + 1),
                            Zip = mmd.GetFieldString(9, i + 1)
                        };
                        results.Add(se);
                    }

                    return results;
                }

                return null;
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Builds one JSON property per category. Rows 1 to SubfieldCount(1) give the name in field
        /// 1 and a pipe-separated option string in field 4. For example, a row named "Treatment"
        /// with options "A|B" becomes "treatment": ["A","B"]. Returns null when DealerListAll
        /// fails.
        /// </summary>
        private JObject GetCommonItems(ManagedPWS pws)
        {
            var mmd = ManagedMMD.MakeMMD();
            try
            {
                if (SedSO.DealerListAll(mmd))
                {
                    var numCategories = mmd.SubfieldCount(1);

                    JObject result = new JObject();
                    for (int i = 0; i < numCategories; i++)
                    {
                        // Names are lowercased into keys, so two categories differing only in case
                        // would collide, and JObject.Add throws on a duplicate property name.
                        var cat = mmd.GetFieldString(1, i + 1).ToLower();
                        // An empty option string splits into a single empty string, giving [""]
                        // rather than [].
                        var opts = mmd.GetFieldString(4, i + 1).Split('|');
                        result.Add(cat, JArray.FromObject(opts));
                    }

                    return result;
                }

                return null;
            }
            finally
            {
                ManagedMMD.FreeMMD(mmd.Native);
            }
        }

        /// <summary>
        /// Calls AddLotsToWebSalesorder with the order handle and maps its integer result. Status 0
        /// is success, 1 means some lines exceed the available lot quantity, 2 means the invoice
        /// failed, and 3 and 4 are other failures, with anything else unknown. The record is freed
        /// before each return. Statuses 1 and 2 still report orderID, because the order exists at
        /// that point.
        /// </summary>
        private string SetupLotInfo(ManagedPWS pws, ulong soDMA, SalesOrderWebResponse responseType, NewSalesOrder newSalesOrder, SalesOrder finalSalesOrder)
        {
            var mmd = ManagedMMD.MakeMMD();

            int lotStatus = SedSO.AddLotsToWebSalesorder(soDMA, mmd);

            if (lotStatus == 0)
            {
                var result = new JObject();

                // Status 0 answers in the same shapes as CreateSalesOrder, but without messageID.
                if (responseType == Models.SalesOrderWebResponse.Full)
                {
                    result.Add("item", JObject.FromObject(finalSalesOrder));
                }
                else if (responseType == Models.SalesOrderWebResponse.New && newSalesOrder != null)
                {
                    var diff = newSalesOrder.GetDiff(finalSalesOrder);
                    result.Add("item", diff);
                }
                else
                {
                    result.Add("orderID", finalSalesOrder.OrderID);
                }

                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateSuccess(result);
            }
            else if (lotStatus == 1)
            {
                // Each row from 1 to RelationCount(1) describes one short line: the inventory ID
                // in field 1, the line number in relation slot 2, narrowed from ulong to int, and
                // the quantity in field 2 as a double. For example, a count of 2 yields two
                // MissingItem entries.
                var count = mmd.RelationCount(1);

                List<MissingItem> missingItems = new List<MissingItem>();
                for (int i = 1; i <= count; i++)
                {
                    string invId = mmd.GetFieldString(1, i);
                    ulong lineNumber = mmd.GetRelation(2, i);
                    double qty = mmd.GetFieldDouble(2, i);
                    MissingItem mi = new MissingItem { LineNumber = (int)lineNumber, InventoryID = invId, Quantity = qty };
                    missingItems.Add(mi);
                }


                JObject response = new JObject();
                response.Add("orderID", finalSalesOrder.OrderID);
                response.Add("missingItems", JArray.FromObject(missingItems));

                ManagedMMD.FreeMMD(mmd.Native);

                // An error code with a payload: the caller learns the order exists under orderID
                // and which lines could not be covered.
                return Responses.CreateError(SalesOrderStatusCode.ItemsExceedLotQuantity, "Items exceed lot quantity available. Sales order still created.", response);
            }
            else if (lotStatus == 2)
            {
                JObject response = new JObject();
                response.Add("orderID", finalSalesOrder.OrderID);

                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateError(ServiceStatusCode.GeneralError, "Couldn't create Sales Invoice.", response);
            }
            else if (lotStatus == 3)
            {
                // Statuses 3 and 4 return no payload, so the caller does not get the order ID from
                // these answers.
                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateError(ServiceStatusCode.GeneralError, "New order created as closed. This should not happen.");
            }
            else if (lotStatus == 4)
            {
                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateError(ServiceStatusCode.GeneralError, "Did not create sales order.");
            }
            else
            {
                ManagedMMD.FreeMMD(mmd.Native);

                return Responses.CreateError(ServiceStatusCode.GeneralError, "Did not create sales order. Unknown error.");
            }
        }

        /// <summary>
        /// Reads header fields through the GetFieldString and GetField32 overloads that take no row
        /// index. Finalized and Voided are true only when the stored value is exactly 1, matching
        /// the "1"/"0" that SalesOrderToMMD writes. Species and variety are read for each line even
        /// though neither writer in this class sets them.
        /// </summary>
        private SalesOrder SalesOrderFromMMD(ManagedMMD mmd)
        {
            SalesOrder so = new SalesOrder();
            so.OrderID = mmd.GetFieldString(WebSalesOrderFields.SO_number);
            so.OrderDate = mmd.GetFieldString(WebSalesOrderFields.SO_order_date);
            so.CustomerID = mmd.GetFieldString(WebSalesOrderFields.SO_customer);
            so.ShipToID = mmd.GetFieldString(WebSalesOrderFields.SO_ship_to);
            so.ShipVia = mmd.GetFieldString(WebSalesOrderFields.SO_ship_via);
            so.OrderedBy = mmd.GetFieldString(WebSalesOrderFields.SO_ordered_by);
            so.ShipDate = mmd.GetFieldString(WebSalesOrderFields.SO_ship_date);
            so.Comments = mmd.GetFieldString(WebSalesOrderFields.SO_comments);
            so.Zipcode = mmd.GetFieldString(WebSalesOrderFields.SO_zipcode);
            so.Finalized = mmd.GetField32(WebSalesOrderFields.SO_finalized) == 1;
            so.Voided = mmd.GetField32(WebSalesOrderFields.SO_voided) == 1;

            // CustomData is created only when at least one key row exists; otherwise it stays as
            // SalesOrder initializes it. Key and value share a row index, and a repeated key keeps
            // the last value.
            var customDataCount = mmd.SubfieldCount(WebSalesOrderFields.SO_customDataKey);
            if (customDataCount > 0)
            {
                so.CustomData = new Dictionary<string, string>();
            }

            for (int i = 1; i <= customDataCount; i++)
            {
                string key = mmd.GetFieldString(WebSalesOrderFields.SO_customDataKey, i);
                string value = mmd.GetFieldString(WebSalesOrderFields.SO_customDataValue, i);
                so.CustomData[key] = value;
            }

            // The line count comes from the inventory relations, and lines are read from rows 1 to
            // n, matching the 1-based rows the writers use.
            var lineItemCount = mmd.RelationCount(WebSalesOrderFields.SO_inventory);

            for (int i = 0; i < lineItemCount; i++)
            {
                LineItem li = new LineItem();
                li.EndUserID = mmd.GetFieldString(WebSalesOrderFields.SO_enduser, i + 1);
                // Read back as a 32-bit integer, while the writers store the quantity as its
                // ToString text.
                li.QuantityOrdered = mmd.GetField32(WebSalesOrderFields.SO_qty_ordered, i + 1);
                li.UM = mmd.GetFieldString(WebSalesOrderFields.SO_uom, i + 1);
                li.HowPak = mmd.GetFieldString(WebSalesOrderFields.SO_howpak, i + 1);
                li.Description = mmd.GetFieldString(WebSalesOrderFields.SO_description, i + 1);
                li.CornSize = mmd.GetFieldString(WebSalesOrderFields.SO_corn_size, i + 1);
                li.Treatment = mmd.GetFieldString(WebSalesOrderFields.SO_treatment, i + 1);
                li.Program = mmd.GetFieldString(WebSalesOrderFields.SO_program, i + 1);
                li.InventoryItemID = mmd.GetFieldString(WebSalesOrderFields.SO_inventory, i + 1);
                li.UnitPrice = mmd.GetFieldString(WebSalesOrderFields.SO_unit_price, i + 1);
                li.Specie = mmd.GetFieldString(WebSalesOrderFields.SO_species, i + 1);
                li.Variety = mmd.GetFieldString(WebSalesOrderFields.SO_variety, i + 1);
                so.LineItems.Add(li);
            }

            return so;
        }

        /// <summary>
        /// Used by UpdateSalesOrder. It writes the order handle and ID, the customer handle and ID,
        /// the ship-to resolved through GetNameDMA, and the header text, with Finalized and Voided
        /// stored as "1" or "0". Every line field is written to rows 1 to n even when empty. Unit
        /// price and custom data are not written here, unlike NewSalesOrderToMMD.
        /// </summary>
        private void SalesOrderToMMD(ManagedPWS pws, ManagedMMD mmd, ulong nameDMA, ulong orderDMA, SalesOrder salesOrder)
        {

            mmd.PutField(WebSalesOrderFields.SO_number, 0, salesOrder.OrderID);
            mmd.PutRelation(WebSalesOrderFields.SO_number, 0, orderDMA);
            mmd.PutField(WebSalesOrderFields.SO_order_date, 0, salesOrder.OrderDate);
            mmd.PutRelation(WebSalesOrderFields.SO_customer, 0, nameDMA);
            mmd.PutField(WebSalesOrderFields.SO_customer, 0, salesOrder.CustomerID);

            var shipTo = DmaManagement.GetNameDMA(pws, salesOrder.ShipToID);
            mmd.PutRelation(WebSalesOrderFields.SO_ship_to, 0, shipTo);
            mmd.PutField(WebSalesOrderFields.SO_ship_to, 0, salesOrder.ShipToID);
            mmd.PutField(WebSalesOrderFields.SO_ship_via, 0, salesOrder.ShipVia);
            mmd.PutField(WebSalesOrderFields.SO_ordered_by, 0, salesOrder.OrderedBy);
            mmd.PutField(WebSalesOrderFields.SO_ship_date, 0, salesOrder.ShipDate);
            mmd.PutField(WebSalesOrderFields.SO_comments, 0, salesOrder.Comments);
            mmd.PutField(WebSalesOrderFields.SO_zipcode, 0, salesOrder.Zipcode);
            mmd.PutField(WebSalesOrderFields.SO_finalized, 0, salesOrder.Finalized ? "1" : "0");
            mmd.PutField(WebSalesOrderFields.SO_voided, 0, salesOrder.Voided ? "1" : "0");

            for (int i = 0; i < salesOrder.LineItems.Count; i++)
            {
                LineItem li = salesOrder.LineItems[i];
                ulong endUserDMA = DmaManagement.GetNameDMA(pws, li.EndUserID);
                mmd.PutRelation(WebSalesOrderFields.SO_enduser, i + 1, endUserDMA);
                mmd.PutField(WebSalesOrderFields.SO_enduser, i + 1, li.EndUserID);

                mmd.PutField(WebSalesOrderFields.SO_qty_ordered, i + 1, li.QuantityOrdered.ToString());

                mmd.PutField(WebSalesOrderFields.SO_uom, i + 1, li.UM);

                ulong inventoryItemDMA = DmaManagement.GetInventoryItemDMA(pws, li.InventoryItemID);
                mmd.PutRelation(WebSalesOrderFields.SO_inventory, i + 1, inventoryItemDMA);
                mmd.PutField(WebSalesOrderFields.SO_inventory, i + 1, li.InventoryItemID);

                mmd.PutField(WebSalesOrderFields.SO_howpak, i + 1, li.HowPak);

                mmd.PutField(WebSalesOrderFields.SO_description, i + 1, li.Description);

                mmd.PutField(WebSalesOrderFields.SO_corn_size, i + 1, li.CornSize);

                mmd.PutField(WebSalesOrderFields.SO_treatment, i + 1, li.Treatment);

                mmd.PutField(WebSalesOrderFields.SO_program, i + 1, li.Program);
            }
        }

        /// <summary>
        /// Used by CreateSalesOrder. No order handle or finalized/voided values are written, since
        /// the order does not exist yet. Custom data and unit price are included, and every line
        /// field is written even when empty.
        /// </summary>
        private void NewSalesOrderToMMD(ManagedPWS pws, ManagedMMD mmd, ulong nameDMA, NewSalesOrder salesOrder)
        {
            // When OrderID is empty, SO_number is left unwritten; CreateSalesOrder reads the
            // resulting ID back from the record after the create call.
            if (salesOrder.OrderID.Length > 0)
            {
                mmd.PutField(WebSalesOrderFields.SO_number, 0, salesOrder.OrderID);
            }

            mmd.PutField(WebSalesOrderFields.SO_order_date, 0, salesOrder.OrderDate);
            mmd.PutRelation(WebSalesOrderFields.SO_customer, 0, nameDMA);
            mmd.PutField(WebSalesOrderFields.SO_customer, 0, salesOrder.CustomerID);

            var shipTo = DmaManagement.GetNameDMA(pws, salesOrder.ShipToID);
            mmd.PutRelation(WebSalesOrderFields.SO_ship_to, 0, shipTo);
            mmd.PutField(WebSalesOrderFields.SO_ship_to, 0, salesOrder.ShipToID);
            mmd.PutField(WebSalesOrderFields.SO_ship_via, 0, salesOrder.ShipVia);
            mmd.PutField(WebSalesOrderFields.SO_ordered_by, 0, salesOrder.OrderedBy);
            mmd.PutField(WebSalesOrderFields.SO_ship_date, 0, salesOrder.ShipDate);
            mmd.PutField(WebSalesOrderFields.SO_comments, 0, salesOrder.Comments);
            mmd.PutField(WebSalesOrderFields.SO_zipcode, 0, salesOrder.Zipcode);

            // Custom data goes into rows starting at 1, in dictionary enumeration order, with key
            // and value on the same row so SalesOrderFromMMD can pair them. For example, {a:1,
            // b:2} becomes row 1 a/1 and row 2 b/2.
            if (salesOrder.CustomData != null)
            {
                // put key value pairs into order
                int nextFieldId = 1;
                foreach (var item in salesOrder.CustomData)
                {
                    mmd.PutField(WebSalesOrderFields.SO_customDataKey, nextFieldId, item.Key);
                    mmd.PutField(WebSalesOrderFields.SO_customDataValue, nextFieldId, item.Value);
                    nextFieldId++;
                }
            }

            for (int i = 0; i < salesOrder.LineItems.Count; i++)
            {
                LineItem li = salesOrder.LineItems[i];
                ulong endUserDMA = DmaManagement.GetNameDMA(pws, li.EndUserID);
                mmd.PutRelation(WebSalesOrderFields.SO_enduser, i + 1, endUserDMA);
                mmd.PutField(WebSalesOrderFields.SO_enduser, i + 1, li.EndUserID);

                mmd.PutField(WebSalesOrderFields.SO_qty_ordered, i + 1, li.QuantityOrdered.ToString());

                mmd.PutField(WebSalesOrderFields.SO_uom, i + 1, li.UM);

                ulong inventoryItemDMA = DmaManagement.GetInventoryItemDMA(pws, li.InventoryItemID);
                mmd.PutRelation(WebSalesOrderFields.SO_inventory, i + 1, inventoryItemDMA);
                mmd.PutField(WebSalesOrderFields.SO_inventory, i + 1, li.InventoryItemID);

                mmd.PutField(WebSalesOrderFields.SO_howpak, i + 1, li.HowPak);

                mmd.PutField(WebSalesOrderFields.SO_description, i + 1, li.Description);

                mmd.PutField(WebSalesOrderFields.SO_corn_size, i + 1, li.CornSize);

                mmd.PutField(WebSalesOrderFields.SO_treatment, i + 1, li.Treatment);

                mmd.PutField(WebSalesOrderFields.SO_program, i + 1, li.Program);

                mmd.PutField(WebSalesOrderFields.SO_unit_price, i + 1, li.UnitPrice);
            }
        }

        /// <summary>
        /// Loads the stored order by its handle and returns true only when the order's relation
        /// slot 1 equals the given customer handle exactly. A dbapl of 0 is replaced with 1 before
        /// the lookup, and the loaded record is freed in finally.
        /// </summary>
        private bool VerifyUserCanAccessOrder(ManagedPWS pws, ulong nameDMA, ulong orderDMA)
        {
            var dbapl = pws.dbapl;

            if (dbapl == 0)
            {
                dbapl = 1;
            }

            ManagedMMD order = ManagedMMD.GetMMD(dbapl, orderDMA);
            try
            {
                return order.GetRelation(1) == nameDMA;
            }
            finally
            {
                ManagedMMD.FreeMMD(order.Native);
            }
        }


        /// <summary>
        /// Serialized into the missingItems array of the status-1 lot response. LineNumber holds
        /// the value narrowed from the record's ulong relation.
        /// </summary>
        private class MissingItem
        {
            public int LineNumber { get; set; }
            public string InventoryID { get; set; }
            public double Quantity { get; set; }
        }
    }
}
