/*
 * Serves the work-order screens for a logged-in session. Each method reads the posted "ClientData"
 * form field, queries work-order and asset service clients scoped to SystemParams.CompanyID, and
 * reshapes the results into client-side objects. Each returns null, or an empty WorkOrderInfo in
 * GetWorkOrderInfo, when there is no session; on an exception it logs and returns the message
 * text. GetWorkOrders merges service work orders with optional maintenance work orders, sorts them
 * and packs five sections into one string: sections are split by µ, items by ´ and key/value pairs
 * by ¯. GetWorkOrderListItem normalizes a single order the same way, GetWorkOrderInfo adds
 * contacts and asset details to one order, and GetAlertsForWorkOrder pairs an order's alerts with
 * its asset's unassigned alerts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        /// <summary>
        /// Builds the packed work-order grid payload. Errors are caught and their message is
        /// returned, so a caller gets a string on both success and failure and must tell them apart
        /// by content.
        /// </summary>
        private object GetWorkOrders()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    // sbTime collects per-step durations. sTime marks the start for the total, and
                    // t1 is reset after each step so every entry measures only the step just
                    // finished.
                    StringBuilder sbTime = new StringBuilder();
                    DateTime sTime = DateTime.Now;
                    DateTime t1 = DateTime.Now;

                    // ClientData is HTML-decoded before JSON parsing. A missing field makes
                    // JsonConvert throw on the null string, which ends in the catch block.
                    var stringParam = Request.Form["ClientData"];
                    stringParam = System.Web.HttpUtility.HtmlDecode(stringParam);
                    var queryParam = JsonConvert.DeserializeObject<WorkOrderQueryParams>(stringParam);

                    var client = CreateClient<WorkOrderProvider>();
                    WorkOrderListItem[] list = null;
                    // A positive AssetID selects the asset-only query, and every other filter in
                    // queryParam is then ignored. Otherwise the filtered query is used.
                    if (queryParam.AssetID > 0) list = client.GetWorkOrderItemsByAsset(SystemParams.CompanyID, queryParam.AssetID);
                    else list = client.GetWorkOrderItems(SystemParams.CompanyID, queryParam.Contacts
                        , queryParam.Statuses, queryParam.OrderTypes
                        , queryParam.AssetGroups, queryParam.SearchText, queryParam.Completed
                        , queryParam.Locations, queryParam.Departments, queryParam.Advisors);

                    sbTime.AppendLine("GetWorkOrderItems: " + (DateTime.Now - t1));
                    t1 = DateTime.Now;

                    WorkOrderListItemClient[] maintenanceworkorder = null;
                    // Maintenance work orders are fetched only when requested. The array otherwise
                    // stays null, which skips the merge block below.
                    if (queryParam.ShowMaintenance)
                    {
                        maintenanceworkorder = MaintenanceManagement.GetMaintenanceWorkOrders(session.SessionID, SystemParams.CompanyID, queryParam.Contacts, queryParam.AssetGroups, queryParam.SearchText, session.User.UID);

                        sbTime.AppendLine("GetMaintenanceWorkOrders: " + (DateTime.Now - t1));
                        t1 = DateTime.Now;
                    }


                    // The full status list is kept for resolving each order's status further down.
                    // Only the status section of the output is narrowed to TechniciansAvailable
                    // statuses for TechnicianUnion users.
                    var listAllStastuses = client.GetWorkOrderStatuses(SystemParams.CompanyID);
                    var lstStatuses = listAllStastuses;
                    if (session.User.ContactType == Zenlanix.Fleet.Services.User.ContactTypes.TechnicianUnion)
                    {
                        lstStatuses = listAllStastuses.Where(m => m.TechniciansAvailable).ToArray();
                    }

                    sbTime.AppendLine("GetWorkOrderStatuses: " + (DateTime.Now - t1));
                    t1 = DateTime.Now;

                    List<WorkOrderListItemClient> lstWorkOrders = new List<WorkOrderListItemClient>();

                    // Maintenance orders are added as returned. They do not pass through the date,
                    // placeholder and single-element-array normalization applied to service items
                    // in the loop below.
                    if(maintenanceworkorder != null)
                    {
                        var us = GetCurrentUser();
                        // Users below mgr see only maintenance orders whose AssetId is in their
                        // available-asset set. A null set lets every order through, and managers
                        // and above get all of them.
                        if (us.UserType < UserTypes.mgr)
                        {
                            var set = CreateClient<AssetQueryClient>().GetAvailableAssetsForUsers(SystemParams.CompanyID, session.User.UID);
                            foreach (var m in maintenanceworkorder)
                            {
                                if (set != null && !set.Contains(m.AssetId))
                                    continue;

                                lstWorkOrders.Add(m);
                            }
                        }
                        else
                            lstWorkOrders.AddRange(maintenanceworkorder);

                        sbTime.AppendLine("maintenanceworkorders: " + (DateTime.Now - t1));
                        t1 = DateTime.Now;
                    }

                    // Each service item is copied into the client type and normalized before being
                    // added. A null list would throw here and be caught.
                    foreach (var i in list)
                    {
                        WorkOrderListItemClient wi = new WorkOrderListItemClient();
                        Helper.CloneProperty(wi, i);

                        // Dates are truncated to midnight, so the client sees only the day part.
                        if (wi.CreateDate != null) wi.CreateDate = wi.CreateDate.Value.Date;
                        if (wi.CreationDate != null) wi.CreationDate = wi.CreationDate.Value.Date;
                        if (wi.LastCommunicationDate != null) wi.LastCommunicationDate = wi.LastCommunicationDate.Value.Date;

                        var status = listAllStastuses.FirstOrDefault(s => s.Id == wi.Status);
                        if (status != null)
                            wi.WorkOrderStatus = new WorkOrderStatus[] { status };

                        // An AssignedTo of "-1" means no assignee. Clearing it keeps the blank
                        // check below from building an AssignedToUsers entry.
                        if (wi.AssignedTo == "-1")
                        {
                            wi.AssignedTo = "";
                            wi.AssignedToName = "";
                        }

                        if (!string.IsNullOrWhiteSpace(wi.AssignedTo))
                            wi.AssignedToUsers = new UserInfo[] { new UserInfo { IID = wi.AssignedTo, DisplayName = wi.AssignedToName } };

                        // Departments, Locations and Salespersons get a single-element array only
                        // when the id is positive or non-blank. Otherwise the cloned value is left
                        // as is.
                        if(wi.DepartmentId > 0) 
                            wi.Departments = new DepartmentInfo[] { 
                                new DepartmentInfo { Id = wi.DepartmentId, Name = wi.Department } 
                            };

                        if(wi.LocationId > 0) 
                            wi.Locations = new CustomerLocation[] { 
                                new CustomerLocation { ID = wi.LocationId, Name = wi.Location } 
                            };

                        if (!string.IsNullOrWhiteSpace(wi.SalespersonId))
                            wi.Salespersons = new StringKeyValue[] {
                                new StringKeyValue
                                {
                                    Key = wi.SalespersonId,
                                    Value = wi.SalespersonName
                                }
                            };


                        // An AdvisorId of "-1" is also treated as none and cleared together with
                        // its name.
                        if (wi.AdvisorId == "-1")
                        {
                            wi.AdvisorId = "";
                            wi.AdvisorName = "";
                        }

                        // Contacts are reordered by Name for display.
                        wi.Contacts = wi.Contacts.OrderBy(m => m.Name).ToList();

                        lstWorkOrders.Add(wi);
                    }

                    sbTime.AppendLine("Process WorkOrders: " + (DateTime.Now - t1));
                    t1 = DateTime.Now;

                    // Order types are sorted by their default ordering. A null result later yields
                    // an empty third section.
                    var responses = client.GetWorkOrderTypes(SystemParams.CompanyID);
                    if (responses != null)
                        responses = responses.OrderBy(m => m).ToArray();

                    sbTime.AppendLine("GetWorkOrderTypes: " + (DateTime.Now - t1));
                    t1 = DateTime.Now;


                    // The technician list holds TechnicianUnion users. The key is the lower-cased
                    // IID and the value is the display name.
                    List<StringKeyValue> kvs = new List<StringKeyValue>();
                    var allUsers = UserManagement.GetUsers();
                    foreach (var u in allUsers.Where(u => u.ContactType == WeltaVex.Contractor.Users.ContactTypes.TechnicianUnion))
                    {
                        StringKeyValue skv = new StringKeyValue();
                        skv.Key = u.IID.ToLower();
                        skv.Value = u.DisplayName;
                        kvs.Add(skv);
                    }

                    sbTime.AppendLine("GetUsers: " + (DateTime.Now - t1));
                    t1 = DateTime.Now;

                    // Numeric work order numbers are left-padded with zeros to 50 characters so
                    // that text order matches numeric order. For example, "9" and "12" become
                    // "0…09" and "0…12", so 9 sorts before 12 instead of after it. Non-numeric
                    // numbers are compared as they are.
                    lstWorkOrders = lstWorkOrders.OrderBy(m =>
                    {
                        var d = 0;
                        if (int.TryParse(m.WorkOrderNumber, out d))
                            return m.WorkOrderNumber.PadLeft(50, '0');
                        else
                            return m.WorkOrderNumber;
                    }).ToList();
                    // Section one is each work order's ToString, joined by ´.
                    StringBuilder sb = new StringBuilder();

                    foreach (var i in lstWorkOrders)
                    {
                        if (sb.Length > 0)
                            sb.Append("´" + i.ToString());
                        else
                            sb.Append(i.ToString());
                    }

                    StringBuilder sb2 = new StringBuilder();
                    // Section two is the (possibly narrowed) statuses, sorted by name and joined
                    // the same way.
                    var sortedStatuses = lstStatuses.OrderBy(s => s.Name).ToArray();
                    foreach (var i in sortedStatuses)
                    {
                        if (sb2.Length > 0)
                            sb2.Append("´" + i.ToString());
                        else
                            sb2.Append(i.ToString());
                    }

                    var responsesText = responses == null ? "" : string.Join('´'.ToString(), responses);

                    StringBuilder sb4 = new StringBuilder();
                    // Section four is the technicians, sorted by display name, each written as
                    // "key¯name".
                    var sortedTechnicians = kvs.OrderBy(m => m.Value).ToArray();
                    foreach (var i in sortedTechnicians)
                    {
                        var p = i.Key + "¯" + i.Value;
                        if (sb4.Length > 0)
                            sb4.Append("´" + p);
                        else
                            sb4.Append(p);
                    }

                    // Section five is the service's delete/restore pair for the search text as
                    // "Key¯Value", or empty when none is returned.
                    var item = client.GetDeleteAndRestoreWorkOrder(SystemParams.CompanyID, queryParam.SearchText);
                    string s1 = item == null ? "" : (item.Key + "¯" + item.Value);

                    // Sections are positional and joined by µ in a fixed order: work orders,
                    // statuses, types, technicians, delete/restore. Reordering or dropping one
                    // shifts the meaning of every later index. An empty section still keeps its
                    // separator.
                    StringBuilder sf = new StringBuilder();
                    sf.Append(sb.ToString());
                    sf.Append("µ" + sb2.ToString());
                    sf.Append("µ" + responsesText);
                    sf.Append("µ" + sb4.ToString());
                    sf.Append("µ" + s1);

                    sbTime.AppendLine("Process List: " + (DateTime.Now - t1));

                    // The summary line with the order count and total elapsed time is put first in
                    // the timing text.
                    sbTime.Insert(0, "Total: " + lstWorkOrders.Count() + "; Time: " + (DateTime.Now - sTime));

                    return sf.ToString();
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // The message is returned as the result after logging the full exception.
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrders", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns one work order, looked up by WorkOrderID together with the same filters as the
        /// list query. A null from the service ends in a null result.
        /// </summary>
        private object GetWorkOrderListItem()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var stringParam = Request.Form["ClientData"];
                    stringParam = System.Web.HttpUtility.HtmlDecode(stringParam);
                    var queryParam = JsonConvert.DeserializeObject<WorkOrderQueryParams>(stringParam);

                    var client = CreateClient<WorkOrderProvider>();
                    WorkOrderListItem list = null;
                    list = client.GetWorkOrderListItemById(SystemParams.CompanyID, queryParam.WorkOrderID, queryParam.Contacts
                        , queryParam.Statuses, queryParam.OrderTypes
                        , queryParam.AssetGroups, queryParam.SearchText, queryParam.Completed
                        , queryParam.Locations, queryParam.Departments, queryParam.Advisors);
                    if (list == null)
                        return null;

                    var listAllStastuses = client.GetWorkOrderStatuses(SystemParams.CompanyID);
                    var lstStatuses = listAllStastuses;
                    if (session.User.ContactType == Zenlanix.Fleet.Services.User.ContactTypes.TechnicianUnion)
                    {
                        lstStatuses = listAllStastuses.Where(m => m.TechniciansAvailable).ToArray();
                    }


                    // The normalization mirrors the list loop in GetWorkOrders. Two differences
                    // apply here: CreationDate is not truncated and contacts are not re-sorted.
                    WorkOrderListItemClient wi = new WorkOrderListItemClient();
                    Helper.CloneProperty(wi, list);

                    if (wi.CreateDate != null) wi.CreateDate = wi.CreateDate.Value.Date;
                    if (wi.LastCommunicationDate != null) wi.LastCommunicationDate = wi.LastCommunicationDate.Value.Date;

                    var status = listAllStastuses.FirstOrDefault(s => s.Id == wi.Status);
                    if (status != null)
                        wi.WorkOrderStatus = new WorkOrderStatus[] { status };

                    if (wi.AssignedTo == "-1")
                    {
                        wi.AssignedTo = "";
                        wi.AssignedToName = "";
                    }

                    if (!string.IsNullOrWhiteSpace(wi.AssignedTo))
                        wi.AssignedToUsers = new UserInfo[] { new UserInfo { IID = wi.AssignedTo, DisplayName = wi.AssignedToName } };

                    if (wi.DepartmentId > 0)
                        wi.Departments = new DepartmentInfo[] {
                                new DepartmentInfo { Id = wi.DepartmentId, Name = wi.Department }
                            };

                    if (wi.LocationId > 0)
                        wi.Locations = new CustomerLocation[] {
                                new CustomerLocation { ID = wi.LocationId, Name = wi.Location }
                            };

                    if (!string.IsNullOrWhiteSpace(wi.SalespersonId))
                        wi.Salespersons = new StringKeyValue[] {
                                new StringKeyValue
                                {
                                    Key = wi.SalespersonId,
                                    Value = wi.SalespersonName
                                }
                            };

                    if (wi.AdvisorId == "-1")
                    {
                        wi.AdvisorId = "";
                        wi.AdvisorName = "";
                    }

                    // Returns the same ToString form used for each item in the first section of
                    // GetWorkOrders.
                    return wi.ToString();
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrders", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData here is a bare work order id, not JSON. A non-numeric value makes
        /// Convert.ToInt64 throw, which ends in the catch block. With no session an empty
        /// WorkOrderInfo is returned rather than null.
        /// </summary>
        private object GetWorkOrderInfo()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var clientData = Request.Form["ClientData"];
                    var orderInfo = new WorkOrderInfoClient();

                    var client = CreateClient<WorkOrderProvider>();
                    var item = client.GetWorkOrderInfo(SystemParams.CompanyID, Convert.ToInt64(clientData));

                    Helper.CloneProperty(orderInfo, item);

                    // The "-1" placeholders for assignee and advisor are cleared as in the list
                    // methods.
                    if (orderInfo.AssignedTo == "-1")
                    {
                        orderInfo.AssignedTo = "";
                        orderInfo.AssignedToName = "";
                    }

                    if (orderInfo.AdvisorId == "-1")
                    {
                        orderInfo.AdvisorId = "";
                        orderInfo.AdvisorName = "";
                    }

                    List<ContactInfoClient> lstContactInfoClient = new List<ContactInfoClient>();
                    // Contacts are converted only when present. Otherwise orderInfo.Contacts keeps
                    // whatever CloneProperty copied.
                    if (item.Contacts != null && item.Contacts.Length > 0)
                    {
                        // The language cookie picks the localized preference label. The third
                        // argument is the fallback text. Preferences other than Text, Email and
                        // Phone leave ContactPreferenceStr unset.
                        var lang = GetLanguageCookie();

                        foreach (var cuc in item.Contacts)
                        {
                            ContactInfoClient tmp = new ContactInfoClient();
                            Helper.CloneProperty(tmp, cuc);

                            //convert ContactPreference
                            if (tmp.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.Text)
                                tmp.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_TEXT", "Text");
                            else if (tmp.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.Email)
                                tmp.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_EMAIL", "Email");
                            else if (tmp.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.Phone)
                                tmp.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_PHONE", "Phone");

                            lstContactInfoClient.Add(tmp);
                        }

                        orderInfo.Contacts = lstContactInfoClient.ToArray();
                    }

                    // Asset details are looked up by the order's AssetID. A null asset leaves VIN,
                    // names, make, model and type as cloned.
                    var asset = CreateClient<AssetQueryClient>().GetAssetBasicInfoByID(SystemParams.CompanyID, item.AssetID);
                    if (asset != null)
                    {
                        orderInfo.VIN = asset.VIN;
                        orderInfo.AssetName = asset.DisplayName;
                        orderInfo.MakeName = asset.MakeName;
                        orderInfo.ModelName = asset.ModelName;
                        orderInfo.TypeName = asset.TypeName;
                    }

                    return orderInfo;
                }
                else
                    return new WorkOrderInfo();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInfo", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData is a JSON string array of [workOrderId, assetId]. Fewer than two elements, or
        /// non-numeric values, throw and end in the catch block.
        /// </summary>
        private object GetAlertsForWorkOrder()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    var clientData = Request.Form["ClientData"];
                    clientData = System.Web.HttpUtility.HtmlDecode(clientData);
                    var array = JsonConvert.DeserializeObject<string[]>(clientData);

                    var clientDate1 = array[0];
                    var clientDate2 = array[1];

                    long workOrderID = Convert.ToInt64(clientDate1);
                    long assetID = Convert.ToInt64(clientDate2);

                    // Alerts linked to the work order come from AlertManager on the data database
                    // and are scoped by the session user.
                    var mgr = new AlertManager(SystemParams.DataDbConnectionString);
                    var res = mgr.GetAlertsByWorkOrder(workOrderID, session.User);

                    // Unassigned alerts of the asset are mapped into AlertInfo. Each description
                    // is copied first, then replaced by its formatted form.
                    var alerts = CreateClient<WorkOrderProvider>().GetNoneAssignedAlerts(SystemParams.CompanyID, assetID);

                    List<AlertInfo> lstAlerts = new List<AlertInfo>();
                    if (alerts != null)
                    {
                        foreach (var al in alerts)
                        {
                            AlertInfo tmpAlert = new AlertInfo();
                            tmpAlert.AlertID = al.ID;
                            tmpAlert.MachineID = al.AssetID;
                            tmpAlert.AlertType = al.AlertType;
                            tmpAlert.Description = al.Description;
                            tmpAlert.Description = tmpAlert.FormatDescription(tmpAlert.Description);
                            tmpAlert.AlertTime_UTC = al.AlertTime;
                            tmpAlert.AlertLocalTime = al.AlertLocalTime;
                            tmpAlert.ServiceDescription = al.ServiceDescription;

                            lstAlerts.Add(tmpAlert);
                        }
                    }

                    // Both lists are returned together. AssetAlerts is an empty array, not null,
                    // when the service returns nothing.
                    WorkorderAlerts ao = new WorkorderAlerts();
                    ao.Alerts = res;
                    ao.AssetAlerts = lstAlerts.ToArray();

                    return ao;
                }

                return null;
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAlertsByWorkOrder", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
    }
}
