/*
 * Handles the page's server-side data requests for work orders, their contacts, followers and
 * alerts, and for asset lookups and PM schedules. Each handler reads its input from the
 * "ClientData" form value and acts only when GetCurrentLoginSession returns a session. It then
 * calls a provider client scoped to SystemParams.CompanyID and returns the result object. Compound
 * inputs arrive either as a JSON string array or as segments separated by the 'ª' character, and
 * are usually HTML-decoded before parsing. Most handlers catch failures and return the exception
 * message in place of the normal result, so callers must accept a string there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Fleet;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Partner;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System.Web.UI;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;
using ContactInfo = Zenlanix.Fleet.Services.AssetHealth.WorkOrder.ContactInfo;
namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        /// <summary>
        /// 獲取工單
        /// </summary>
        /// <returns></returns>
        private object GetOpenWorkOrderID()
        {
            // Returns "assetText|WO1, WO2", listing the numbers of the asset's incomplete work
            // orders. For example, ClientData "42" with open orders A12 and A15 gives "42|A12,
            // A15". With no open orders it gives "42|".
            try
            {
                var sessionInfo = GetCurrentLoginSession();

                // Without a session the result is an empty string, not FailedResult as in the save
                // handlers.
                if (sessionInfo != null)
                {
                    var sClientDatas = Request.Form["ClientData"];
                    long assetid = 0;
                    // When the text is not a number, TryParse sets assetid to 0 and the query
                    // still runs with asset 0.
                    long.TryParse(sClientDatas,out assetid);
                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    var workOrders = workOrderClient.GetWorkOrderItemsByAsset(SystemParams.CompanyID, assetid);
                    List<string> wkOrderNumber = new List<string>();
                    foreach (var item in workOrders)
                    {
                        // Only orders whose Completed flag is false are collected, in the order
                        // the provider returns them.
                        if (item.Completed == false)
                            wkOrderNumber.Add(item.WorkOrderNumber);
                    }
                    var wkNumber = String.Join(", ", wkOrderNumber.ToArray());

                    // The raw ClientData text goes before the '|', not the parsed number, so an
                    // unparsable value is echoed even though asset 0 was queried.
                    wkNumber = sClientDatas + "|" + wkNumber;

                    return wkNumber;
                }
                return "";
            }
            catch (Exception ex)
            {
                // On failure, the message is logged and then returned as the method's result.
                AddLog("ERROR", "WorkOrderBasePage.GetOpenWorkOrderID", ex.Message, ex.ToString());
                return ex.Message;
            }
        }



        /// <summary>
        /// add or update work order
        /// </summary>
        /// <returns></returns>
        private object SaveWorkOrder()
        {
            // Adds a work order when its Id is -1 and otherwise updates it. On success it returns
            // a two-element string array of ID and number. It returns the int -1 when the user
            // lacks the create right, and a message string when an edit of a completed order is
            // refused.
            try
            {
               var sessionInfo = GetCurrentLoginSession();
                
                if (sessionInfo != null)
                {
                    // ClientData must be "workOrderJson ª alertIdsJson". If the separator is
                    // missing, reading paramse[1] throws, and the exception message is returned.
                    string[] paramse = Request.Form["ClientData"].Split('ª');
                    var workOrderJson = HttpUtility.HtmlDecode(paramse[0]);
                    var alertIDsJson = HttpUtility.HtmlDecode(paramse[1]);

                    // The alert IDs are used only on the add path, where they are attached as the
                    // order is created. An update ignores them.
                    long[] sAlertIDs = JsonConvert.DeserializeObject<long[]>(alertIDsJson);

                    WorkOrderInfoClient workOrder = JsonConvert.DeserializeObject<WorkOrderInfoClient>(workOrderJson);

                    // The completion date is normalized before saving. A completed order keeps the
                    // client's date, or gets the server's local time if none was sent. An
                    // uncompleted order always has its date cleared.
                    if (workOrder.Completed)
                    {
                        if (!workOrder.CompleteDate.HasValue)
                            workOrder.CompleteDate = DateTime.Now;
                    }
                    else
                    {
                        workOrder.CompleteDate = null;
                    }

                    // These start as the client's values and are replaced by the provider's on
                    // both the add and the update path.
                    var _woID = workOrder.Id;
                    var _woNum = workOrder.WorkOrderNumber;

                    WorkOrderProvider workOrderClient = CreateClient<WorkOrderProvider>(SystemParams.CompanyID);


                    // An Id of -1 marks an order that has not been stored yet.
                    if (workOrder.Id == -1)
                    {
                        //add, returns -1 when there is no permission
                        bool flag = CheckRight(SystemParams.CompanyID, (int)ForesightRight.EditWorkorder, Permissions.Create);
                        // The refusal is returned as the int -1, not a message, so the caller must
                        // check for that number.
                        if (!flag)
                            return -1;

                        //add customer contact
                        if (workOrder.CustomerId > 0 && workOrder.ContactsClient != null && workOrder.ContactsClient.Length > 0)
                        {
                            var partnerClient = CreateClient<BusinessPartnerProvider>();
                            for (int i = 0; i < workOrder.ContactsClient.Length; i++)
                            {
                                var m = workOrder.ContactsClient[i];
                                if (m.SaveToCustomer > 0)
                                {
                                    Zenlanix.Fleet.Services.Partner.ContactInfo sf = new Zenlanix.Fleet.Services.Partner.ContactInfo();
                                    Helper.CloneProperty(sf, m);
                                    sf.Active = true;
                                    // A positive Id means the contact already exists on the
                                    // customer, so it is updated. Otherwise it is added and gets a
                                    // new ID.
                                    if (m.Id > 0)
                                        partnerClient.UpdateContact(SystemParams.CompanyID, workOrder.CustomerId, sf);
                                    else
                                    {
                                        m.Id = partnerClient.AddContact(SystemParams.CompanyID, workOrder.CustomerId, sf);
                                        // Index i must address the same contact in Contacts as in
                                        // ContactsClient. Contacts needs at least as many entries,
                                        // in the same order.
                                        workOrder.Contacts[i].Id = m.Id;
                                    }

                                }
                            }
                        }

                        WorkOrderInfo wrwk = new WorkOrderInfo();
                        Helper.CloneProperty(wrwk, workOrder);
                        // The provider assigns the new ID. The sAlertIDs alerts are attached to
                        // the order in the same call.
                        _woID = workOrderClient.AddNewWorkOrder(SystemParams.CompanyID, wrwk, sAlertIDs);
                        // A new order's number is its ID as text. For example, ID 5012 is returned
                        // as ["5012", "5012"].
                        _woNum = _woID.ToString();

                        //Add followers
                        if (workOrder.Followers != null)
                        {
                            // Followers are added here only for a new order. An existing order
                            // gets followers through SaveWorkOrderFollower.
                            workOrderClient.AddWorkOrderFollower(SystemParams.CompanyID, _woID, workOrder.Followers);
                        }
                    }
                    else
                    {
                        var wr = new WorkOrderInfo();
                        Helper.CloneProperty(wr, workOrder);

                        //find wo by _woid
                        var existingWorkOrder = workOrderClient.GetWorkOrderInfo(SystemParams.CompanyID, _woID);

                        var _thisUser = UserManagement.GetUserByIID(sessionInfo.User.UID);

                        
                       // The RestoreWorkorder create right lets a non-administrator edit a
                       // completed order.
                       bool flag = CheckRight(SystemParams.CompanyID, (int)ForesightRight.RestoreWorkorder, Permissions.Create);

                      

                        // The edit is blocked only when all three conditions hold: the stored
                        // order is completed, the user ranks below Administrator, and the user
                        // lacks the restore right. For example, a regular user without the right
                        // is refused, while an administrator passes.
                        if (existingWorkOrder.Completed && _thisUser.UserType < UserTypes.Administrator && !flag)
                        {
                            return "You cannot edit a Completed Work Order.";
                        }

                        // The stored work order number overwrites whatever number the client sent,
                        // so an update cannot renumber an order.
                        wr.WorkOrderNumber = existingWorkOrder.WorkOrderNumber;

                        workOrderClient.UpdateWorkOrder(SystemParams.CompanyID, wr);
                        _woNum = existingWorkOrder.WorkOrderNumber;
                    }




                    return new string[] { _woID.ToString(), _woNum };
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                // Unlike the read handlers, failures here are not logged. Only the message is
                // returned.
                return ex.Message;
            }
        }


        /// <summary>
        /// update work order
        /// </summary>
        /// <returns></returns>
        private object UpdateWorkOrder()
        {
            // ClientData is a single WorkOrderInfo JSON object. It is saved through
            // UpdateWorkOrderList, and a WorkOrderInfoClient copy of the submitted, normalized
            // data is returned.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var workOrderJson = HttpUtility.HtmlDecode(Request.Form["ClientData"]); ;

                    // The second decode unwraps doubly encoded text. For example, "&amp;amp;"
                    // becomes "&amp;" after the first pass and "&" after the second.
                    workOrderJson = HttpUtility.HtmlDecode(workOrderJson);

                    WorkOrderInfo workOrder = JsonConvert.DeserializeObject<WorkOrderInfo>(workOrderJson);

                    // This uses the same completion-date rule as SaveWorkOrder: completed keeps or
                    // gets a date, and uncompleted is cleared.
                    if (workOrder.Completed)
                    {
                        if (!workOrder.CompleteDate.HasValue)
                            workOrder.CompleteDate = DateTime.Now;
                    }
                    else
                    {
                        workOrder.CompleteDate = null;
                    }

                    WorkOrderProvider workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.UpdateWorkOrderList(SystemParams.CompanyID, workOrder);
                   
                    var wr = new WorkOrderInfoClient();
                    // The returned copy is built from the submitted object, not read back from the
                    // provider.
                    Helper.CloneProperty(wr, workOrder);
                    return wr;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// 工單Contact
        /// </summary>
        /// <returns></returns>
        private object GetWorkOrderContacts()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();

                if (sessionInfo != null)
                {
                    var sWorkOrderId = Request.Form["ClientData"];
                    // ClientData is the work order ID. Convert.ToInt64 throws on non-numeric text,
                    // so the exception message is returned.
                    long woID = Convert.ToInt64(HttpUtility.HtmlDecode(sWorkOrderId));
                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    var woContacts =workOrderClient.GetWorkOrderContacts(SystemParams.CompanyID, woID);

                    // When there are no contacts, the result is an empty array rather than null.
                    if (woContacts == null || woContacts.Length == 0)
                        return new ContactInfoClient[0];
                    
                    var f = new List<ContactInfoClient>();

                    if (woContacts != null && woContacts.Length > 0)
                    {
                        // The preference label is localized with the language cookie for Text,
                        // Email and Phone only. Any other preference leaves ContactPreferenceStr
                        // unset.
                        string sLanguageCookie = GetLanguageCookie();
                        foreach (var item in woContacts)
                        {
                            var sf = new ContactInfoClient();
                            Helper.CloneProperty(sf, item);
                            if (sf.ContactPreference == ContactPreferences.Text)
                                sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_TEXT", "Text");
                            else if (sf.ContactPreference == ContactPreferences.Email)
                                sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_EMAIL", "Email");
                            else if (sf.ContactPreference == ContactPreferences.Phone)
                                sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_PHONE", "Phone");
                            f.Add(sf);
                        }
                    }
                    return f.ToArray();
                }
                // Without a session this returns an empty array, so the caller sees the same shape
                // as "no contacts".
                return new ContactInfoClient[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderContacts", ex.Message, ex.ToString());
                return ex.Message;
            }
        }


        /// <summary>
        /// save work order contacts
        /// </summary>
        /// <returns></returns>
        private object SaveWorkOrderContact()
        {
            // ClientData is a JSON string array [workOrderId, customerId, contactsJson]. The
            // contacts are saved on the work order, and the array is returned with any newly
            // assigned IDs.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    var _woId = Convert.ToInt64(infos[0]);
                    int CusID = Convert.ToInt32(infos[1]);
                    // The same contacts JSON is read twice. arry is the work-order contact type
                    // that gets saved, and arr1 is the client type that carries SaveToCustomer.
                    // Both come from one text, so their lengths and order match.
                    var arry = JsonConvert.DeserializeObject<ContactInfo[]>(infos[2]);
                    var arr1 = JsonConvert.DeserializeObject<ContactInfoClient[]>(infos[2]);

                    // Contacts are written to the customer only when a positive customer ID was
                    // given.
                    if (CusID > 0 && arr1 != null && arr1.Length > 0)
                    {
                        var partnerClient = CreateClient<BusinessPartnerProvider>();
                        for (int i = 0; i < arr1.Length; i++)
                        {
                            var m = arr1[i];
                            if (m.SaveToCustomer > 0)
                            {
                                Zenlanix.Fleet.Services.Partner.ContactInfo sf = new Zenlanix.Fleet.Services.Partner.ContactInfo();
                                Helper.CloneProperty(sf, m);
                                sf.Active = true;
                                if (m.Id > 0)
                                    partnerClient.UpdateContact(SystemParams.CompanyID, CusID, sf);
                                else
                                {
                                    m.Id = partnerClient.AddContact(SystemParams.CompanyID, CusID, sf);
                                    // The new customer contact ID is copied into arry at the same
                                    // index, so the work-order contact is saved with that ID.
                                    arry[i].Id = m.Id;
                                }

                            }
                        }
                    }
                            

                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    // The full contact set goes to the provider after the customer updates, so it
                    // includes the new IDs.
                    workOrderClient.SaveWorkOrderContact(SystemParams.CompanyID, _woId, CusID, arry);



                    return arry;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// add work order followers
        /// </summary>
        /// <returns></returns>
        private object SaveWorkOrderFollower()
        {
            // ClientData is a JSON string array [workOrderId, followersJson]. The followers are
            // added to that order, and OkResult is returned.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);



                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    string sWorkOrderId = infos[0];

                    // A non-numeric ID makes Convert.ToInt64 throw, and the message is returned.
                    var _woId = Convert.ToInt64(sWorkOrderId);

                    var arry = JsonConvert.DeserializeObject<WorkOrderFollowerInfo[]>(infos[1]);

                    
                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.AddWorkOrderFollower(SystemParams.CompanyID, _woId, arry);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Delete WorkOrder Follower
        /// </summary>
        /// <returns></returns>
        private object DeleteWorkOrderFollower()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var sClientData = Request.Form["ClientData"];

                    // ClientData is the follower's own ID, parsed as an int, not the work order
                    // ID.
                    int followerId = Convert.ToInt32(HttpUtility.HtmlDecode(sClientData));
                  
                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.DeleteWorkOrderFollower(SystemParams.CompanyID, followerId);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }



        /// <summary>
        /// Delete work order
        /// </summary>
        /// <returns></returns>
        private object DeleteWorkOrder()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var sClientData = Request.Form["ClientData"];

                    // ClientData is the work order ID. The provider receives an empty string as
                    // its third argument.
                    long woId = Convert.ToInt64(HttpUtility.HtmlDecode(sClientData));

                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.DeleteWorkOrder(SystemParams.CompanyID, woId, string.Empty);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// restore delete return OK
        /// </summary>
        /// <returns></returns>
        private object RestoreDeleteWorkOrder()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var sClientData = Request.Form["ClientData"];

                    // Takes the same input as DeleteWorkOrder: the decoded ClientData is the work
                    // order ID.
                    long woId = Convert.ToInt64(HttpUtility.HtmlDecode(sClientData));

                    var workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.RestoreDeleteWorkOrder(SystemParams.CompanyID, woId);
                    return OkResult;
                }
                return FailedResult;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// 公司聯络人
        /// </summary>
        /// <returns></returns>
        private object GetCustomerContacts()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var req = Request.Form["ClientData"];

                    req = HttpUtility.HtmlDecode(req);

                    // ClientData is the customer ID, and int.Parse throws on bad text. Only
                    // contacts with Active set are returned. A null from GetContacts would make
                    // Where throw, and the message is returned.
                    var _cus = CreateClient<BusinessPartnerProvider>().GetContacts(SystemParams.CompanyID,int.Parse(req)).Where(m=>m.Active).ToArray();

                    if (_cus == null || _cus.Length == 0)
                        return new Zenlanix.Fleet.Services.Partner.ContactInfo[0];

                    // The language cookie is read only when there are contacts to label.
                    string sLanguageCookie = GetLanguageCookie();

                    var _cusInfo = new List<ContactInfoClient>();
                    foreach (var item in _cus)
                    {
                        var sf = new ContactInfoClient();
                        Helper.CloneProperty(sf, item);
                        if (sf.ContactPreference == ContactPreferences.Text)
                            sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_TEXT", "Text");
                        else if (sf.ContactPreference == ContactPreferences.Email)
                            sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_EMAIL", "Email");
                        else if (sf.ContactPreference == ContactPreferences.Phone)
                            sf.ContactPreferenceStr = SystemParams.GetTextByKey(sLanguageCookie, "P_CR_PHONE", "Phone");

                        _cusInfo.Add(sf);
                    }
                    return _cusInfo.ToArray();
                }
                return new ContactInfoClient[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one has no try/catch, so parse or provider exceptions
        /// propagate to its caller.
        /// </summary>
        private UserInfo[] GetAssetContacts()
        {
            var sessionInfo = GetCurrentLoginSession();

            UserInfo[] wkAssetContacts = null;

            if (GetCurrentLoginSession() != null)
            {
                var sClientDatas = Request.Form["ClientData"];
                // ClientData is a JSON array [assetId, customerId, driverId] and is not
                // HTML-decoded. A shorter array throws IndexOutOfRangeException.
                var arr = JsonConvert.DeserializeObject<string[]>(sClientDatas);
                long assetid = 0;
                int custID = 0;
                int driverid=0;
                // Entries that fail to parse become 0 and are still passed on.
                long.TryParse(arr[0], out assetid);
                int.TryParse(arr[1], out custID);
                int.TryParse(arr[2], out driverid);
                // The session ID is passed along with the company, asset, customer and driver to
                // find the users a work order can be assigned to.
                wkAssetContacts = UserManagement.GetWorkOrderAssignToUsers(sessionInfo.SessionID, SystemParams.CompanyID, assetid, custID, driverid);

                return wkAssetContacts;
            }
            else
            {
                // Without a session the result is an empty array, never null.
                wkAssetContacts = new UserInfo[0];

                return wkAssetContacts;

            }          
        }

                
        /// <summary>
        /// Returns the user's assets as anonymous objects sorted by display name. There is no
        /// try/catch, so provider exceptions propagate.
        /// </summary>
        private object GetMachines()
        {
            var sessionInfo = GetCurrentLoginSession();
            MachineItem[] machines = null;

            if (GetCurrentLoginSession() != null)
            {
                var _aqClient = CreateClient<AssetQueryClient>(SystemParams.CompanyID);
                var _avItems = _aqClient.GetAssetListItemsByUser(SystemParams.CompanyID, sessionInfo.User.UID, string.Empty, false,0,true, null, null, null);

                return _avItems.Select(i => new
                {
                    Id = i.Id,
                    VIN = i.VIN,
                    MakeName = i.MakeName,
                    ModelName = i.ModelName,
                    TypeName = i.TypeName,
                    OnRoad = i.OnRoad,
                    EngineHours = Math.Round(i.EngineHours.GetValueOrDefault(), 2),
                    Odometer = Math.Round(i.Odometer.GetValueOrDefault(), 2),
                    DisplayName = GetDisplayName(i)
                }).OrderBy(g => g.DisplayName).ToArray();
            }
            else
            {
                machines = new MachineItem[0];
                // Without a session the array is empty, so the filter and sort yield an empty
                // result.
                return machines.Where(m => !m.Hide).OrderBy(m => m.DisplayName).ToArray();
            }
        }


        /// <summary>
        /// Picks the first non-blank value in this order: Name2, Name, VIN, then the numeric Id.
        /// For example, if Name2 is "  " and Name is "Loader 3", the result is "Loader 3". If all
        /// are blank and Id is 77, the result is "77".
        /// </summary>
        string GetDisplayName(Zenlanix.Fleet.Services.Asset.AssetListItemInfo a)
        {
            string _displayName = a.Name2;
            if (string.IsNullOrWhiteSpace(_displayName))
                _displayName = a.Name;
            if (string.IsNullOrWhiteSpace(_displayName))
                _displayName = a.VIN;
            if (string.IsNullOrWhiteSpace(_displayName))
                _displayName = a.Id.ToString();

            return _displayName;
        }

        /// <summary>
        /// ClientData is "ownerªassetId". Returns the provider's detail object, null without a
        /// session, or the exception message.
        /// </summary>
        private object GetAssetDetailInfo()
        {
            try
            {
                var sessionInfo =GetCurrentLoginSession();

                if (sessionInfo != null)
                {
                    var adInfo = Request.Form["ClientData"];

                    var sAdInfos = adInfo.Split('ª');

                    var _devOwner = HttpUtility.HtmlDecode(sAdInfos[0]);
                    var _devIID = HttpUtility.HtmlDecode(sAdInfos[1]);

                    long _iid = -1;
                    // TryParse sets _iid to 0 on failure, so the initial -1 never survives an
                    // unparsable ID.
                    long.TryParse(_devIID, out _iid);

                    // A blank owner falls back to the current company, for both the client scope
                    // and the query.
                    if (string.IsNullOrWhiteSpace(_devOwner))
                        _devOwner = SystemParams.CompanyID;

                    var _aqClient = CreateClient<AssetQueryClient>(_devOwner);
                    return _aqClient.GetAssetDetailInfo(_devOwner, _iid);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }



        /// <summary>
        /// 工單資料
        /// </summary>
        /// <returns></returns>
        private object GetNoneAssignedAlerts()
        {
            // Returns the asset's alerts that are not tied to a work order, as copies with
            // formatted descriptions and local times.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var sAssetId = Request.Form["ClientData"];

                    // Convert.ToInt64 returns 0 for a null string but throws on non-numeric text.
                    long iid = Convert.ToInt64(sAssetId);
                    var workOrderClient = CreateClient<WorkOrderProvider>();
                    var _aaInfos = workOrderClient.GetNoneAssignedAlerts(SystemParams.CompanyID,iid);

                    if (_aaInfos == null || _aaInfos.Length == 0)
                        return new AssetAlertInfo[0];

                    var r = new List<AssetAlertInfo>();
                    foreach (var _aaInfo in _aaInfos)
                    {
                        var wr = new AssetAlertInfo();
                        Helper.CloneProperty(wr, _aaInfo);
                        wr.Description = wr.FormatDescription(wr.Description);
                        // ToLocalTime uses the server's time zone. A Local time is returned
                        // unchanged, and an Unspecified time is treated as UTC.
                        wr.AlertTime = wr.AlertTime.ToLocalTime();
                        r.Add(wr);
                    }

                    return r.ToArray();
                }
                return new AssetAlertInfo[0];
            }
            catch (Exception ex)
            {
                // Errors are logged under the AlertsBasePage label, then the message is returned.
                AddLog("ERROR", "AlertsBasePage.GetNoneAssignedAlerts", ex.Message, ex.ToString());
                return ex.Message;
            }
        }


        /// <summary>
        /// 获取PmSchedule
        /// </summary>
        private object GetPMSchedulesByAsset()
        {
            // The inner catch handles every failure inside the try. The outer catch runs only if
            // that catch block itself throws, for example in AddLog.
            try
            {
                try
                {
                    var sessionInfo = GetCurrentLoginSession();
                    if (sessionInfo != null)
                    {
                        // Request.Params is read here instead of Request.Form, so ClientData may
                        // also come from the query string, cookies or server variables.
                        var adInfo = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                        long _iid =0;
                        long.TryParse(adInfo, out _iid);

                        // This client is created with the session ID, unlike the company-scoped
                        // clients elsewhere.
                        var pmClient = CreateClient<PMClient>(sessionInfo.SessionID);
                        var pmSchedules = pmClient.GetPMScheduleItemsByAssetID(SystemParams.CompanyID, _iid, string.Empty, string.Empty, false);
                        // A null schedule list becomes an empty array, so callers always get an
                        // array on success.
                        if (pmSchedules == null)
                            return new PMScheduleItem[0];
                        return pmSchedules;
                    }
                    return new PMScheduleItem[0];

                }
                catch (Exception ex)
                {
                    AddLog("ERROR", "AssetBasePage.GetPmSchedules", ex.Message, ex.ToString());
                    return ex.Message;
                }

            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetAssetSchedules", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// generate manual PM alerts
        /// </summary>
        /// <returns></returns>
        private object GenerateManualPMAlerts()
        {
            // ClientData is a JSON array [assetId, pmId, paramsJson], where the third entry is
            // itself a JSON string array. The input is not HTML-decoded.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var arr = Request.Form["ClientData"];

                    var _arrs = JsonConvert.DeserializeObject<string[]>(arr);


                    long _assetid = 0;
                    long.TryParse(_arrs[0], out _assetid);
                    long _pmid = 0;
                    long.TryParse(_arrs[1], out _pmid);

                    var param = JsonConvert.DeserializeObject<string[]>(_arrs[2]);

                    PMClient pmClient = CreateClient<PMClient>();
                   
                    // The current user's UID is passed with the request, and the provider's result
                    // is returned unchanged.
                    return pmClient.GenerateManualPMAlerts(SystemParams.CompanyID, _assetid, _pmid, param, sessionInfo.User.UID);
                }
                // Without a session the result is an empty string array, not FailedResult.
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }



        /// <summary>
        /// add or remove alerts from work order
        /// </summary>
        /// <returns></returns>
        private object AddOrRemoveAlertsFromWorkOrder()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    // ClientData must hold three 'ª'-separated parts: work order ID, alert ID JSON
                    // and an add flag. Fewer parts throw, and the message is returned.
                    string[] paramse = Request.Form["ClientData"].Split('ª');
                    var sWOID = HttpUtility.HtmlDecode(paramse[0]);
                    var alertIDsJson = HttpUtility.HtmlDecode(paramse[1]);
                    var sAdd = HttpUtility.HtmlDecode(paramse[2]);

                    // Helper.IsTrue decides the direction. True adds the alerts to the order, and
                    // anything else removes them.
                    bool bAdd = Helper.IsTrue(sAdd);

                    long[] sAlertIDs = JsonConvert.DeserializeObject<long[]>(alertIDsJson);

                    WorkOrderProvider workOrderClient = CreateClient<WorkOrderProvider>(null);
                    // Convert.ToInt64 throws on a non-numeric work order ID, before the provider
                    // is called.
                    workOrderClient.AddOrRemoveAlertsFromWorkOrder(SystemParams.CompanyID,Convert.ToInt64(sWOID), sAlertIDs, bAdd);

                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        
        /// <summary>
        /// ClientData is a JSON array [workOrderId, flag]. The flag is read with Helper.IsTrue and
        /// stored as the order's communication-acknowledged state.
        /// </summary>
        private object UpdateCommunicationAcknowledged()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    long wkID = Convert.ToInt64(infos[0]);
                    bool bFlag = Helper.IsTrue(infos[1]);

                    WorkOrderProvider workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.UpdateCommunicationAcknowledged(SystemParams.CompanyID, wkID, bFlag);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Takes the same input shape as UpdateCommunicationAcknowledged, but sets the
        /// estimate-acknowledged state.
        /// </summary>
        private object UpdateEstimateAcknowledged()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    long wkID = Convert.ToInt64(infos[0]);
                    bool bFlag = Helper.IsTrue(infos[1]);

                    WorkOrderProvider workOrderClient = CreateClient<WorkOrderProvider>(null);
                    workOrderClient.UpdateEstimateAcknowledged(SystemParams.CompanyID, wkID, bFlag);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        

        /// <summary>
        /// 获取AssetSegment单位
        /// </summary>
        /// <returns></returns>
        private object GetComponents()
        {
            // ClientData is an asset type ID, and unparsable text becomes 0. Without a session, an
            // empty SegmentClient is returned rather than an array.
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var assetTypeText = Request.Form["ClientData"];
                    int sAssetTypeID = 0;
                    int.TryParse(HttpUtility.HtmlDecode(assetTypeText), out sAssetTypeID);

                    var _woClient = CreateClient<WorkOrderProvider>(null);
                    return _woClient.GetComponents(SystemParams.CompanyID, sAssetTypeID);
                }
                return new SegmentClient();
            }
            catch (Exception ex)
            {
                // Errors are logged, then the message is returned as the result.
                AddLog("ERROR", "WorkOrderBasePage.GetComponents", ex.Message, ex.ToString());
                return ex.Message;
            }
        }



    }
}
