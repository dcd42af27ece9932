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
            try
            {
                var sessionInfo = GetCurrentLoginSession();

                if (sessionInfo != null)
                {
                    var sClientDatas = Request.Form["ClientData"];
                    long assetid = 0;
                    long.TryParse(sClientDatas,out assetid);
                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    var workOrders = _bspClient.GetWorkOrderItemsByAsset(SystemParams.CompanyID, assetid);
                    List<string> wkOrderNumber = new List<string>();
                    foreach (var item in workOrders)
                    {
                        if (item.Completed == false)
                            wkOrderNumber.Add(item.WorkOrderNumber);
                    }
                    var wkNumber = String.Join(", ", wkOrderNumber.ToArray());

                    wkNumber = sClientDatas + "|" + wkNumber;

                    return wkNumber;
                }
                return "";
            }
            catch (Exception ex)
            {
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
            try
            {
               var sessionInfo = GetCurrentLoginSession();
                
                if (sessionInfo != null)
                {
                    string[] paramse = Request.Form["ClientData"].Split('ª');
                    var sStaffInfoJSON = HttpUtility.HtmlDecode(paramse[0]);
                    var sLocationInoJSON = HttpUtility.HtmlDecode(paramse[1]);

                    long[] sAlertIDs = JsonConvert.DeserializeObject<long[]>(sLocationInoJSON);

                    WorkOrderInfoClient _userInfo = JsonConvert.DeserializeObject<WorkOrderInfoClient>(sStaffInfoJSON);

                    if (_userInfo.Completed)
                    {
                        if (!_userInfo.CompleteDate.HasValue)
                            _userInfo.CompleteDate = DateTime.Now;
                    }
                    else
                    {
                        _userInfo.CompleteDate = null;
                    }

                    var _woID = _userInfo.Id;
                    var _woNum = _userInfo.WorkOrderNumber;

                    WorkOrderProvider _bspClient = CreateClient<WorkOrderProvider>(SystemParams.CompanyID);


                    if (_userInfo.Id == -1)
                    {
                        //add, returns -1 when there is no permission
                        bool flag = CheckRight(SystemParams.CompanyID, (int)ForesightRight.EditWorkorder, Permissions.Create);
                        if (!flag)
                            return -1;

                        //add customer contact
                        if (_userInfo.CustomerId > 0 && _userInfo.ContactsClient != null && _userInfo.ContactsClient.Length > 0)
                        {
                            var _vdbClient = CreateClient<BusinessPartnerProvider>();
                            for (int i = 0; i < _userInfo.ContactsClient.Length; i++)
                            {
                                var m = _userInfo.ContactsClient[i];
                                if (m.SaveToCustomer > 0)
                                {
                                    Zenlanix.Fleet.Services.Partner.ContactInfo sf = new Zenlanix.Fleet.Services.Partner.ContactInfo();
                                    Helper.CloneProperty(sf, m);
                                    sf.Active = true;
                                    if (m.Id > 0)
                                        _vdbClient.UpdateContact(SystemParams.CompanyID, _userInfo.CustomerId, sf);
                                    else
                                    {
                                        m.Id = _vdbClient.AddContact(SystemParams.CompanyID, _userInfo.CustomerId, sf);
                                        _userInfo.Contacts[i].Id = m.Id;
                                    }

                                }
                            }
                        }

                        WorkOrderInfo wrwk = new WorkOrderInfo();
                        Helper.CloneProperty(wrwk, _userInfo);
                        _woID = _bspClient.AddNewWorkOrder(SystemParams.CompanyID, wrwk, sAlertIDs);
                        _woNum = _woID.ToString();

                        //Add followers
                        if (_userInfo.Followers != null)
                        {
                            _bspClient.AddWorkOrderFollower(SystemParams.CompanyID, _woID, _userInfo.Followers);
                        }
                    }
                    else
                    {
                        var wr = new WorkOrderInfo();
                        Helper.CloneProperty(wr, _userInfo);

                        //find wo by _woid
                        var _wk = _bspClient.GetWorkOrderInfo(SystemParams.CompanyID, _woID);

                        var _thisUser = UserManagement.GetUserByIID(sessionInfo.User.UID);

                        
                       bool flag = CheckRight(SystemParams.CompanyID, (int)ForesightRight.RestoreWorkorder, Permissions.Create);

                      

                        if (_wk.Completed && _thisUser.UserType < UserTypes.Administrator && !flag)
                        {
                            return "You cannot edit a Completed Work Order.";
                        }

                        wr.WorkOrderNumber = _wk.WorkOrderNumber;

                        _bspClient.UpdateWorkOrder(SystemParams.CompanyID, wr);
                        _woNum = _wk.WorkOrderNumber;
                    }




                    return new string[] { _woID.ToString(), _woNum };
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// update work order
        /// </summary>
        /// <returns></returns>
        private object UpdateWorkOrder()
        {
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var currentStatus = HttpUtility.HtmlDecode(Request.Form["ClientData"]); ;

                    currentStatus = HttpUtility.HtmlDecode(currentStatus);

                    WorkOrderInfo _userInfo = JsonConvert.DeserializeObject<WorkOrderInfo>(currentStatus);

                    if (_userInfo.Completed)
                    {
                        if (!_userInfo.CompleteDate.HasValue)
                            _userInfo.CompleteDate = DateTime.Now;
                    }
                    else
                    {
                        _userInfo.CompleteDate = null;
                    }

                    WorkOrderProvider _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.UpdateWorkOrderList(SystemParams.CompanyID, _userInfo);
                   
                    var wr = new WorkOrderInfoClient();
                    Helper.CloneProperty(wr, _userInfo);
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
                    var sSelPartnerName = Request.Form["ClientData"];
                    long woID = Convert.ToInt64(HttpUtility.HtmlDecode(sSelPartnerName));
                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    var woContacts =_bspClient.GetWorkOrderContacts(SystemParams.CompanyID, woID);

                    if (woContacts == null || woContacts.Length == 0)
                        return new ContactInfoClient[0];
                    
                    var f = new List<ContactInfoClient>();

                    if (woContacts != null && woContacts.Length > 0)
                    {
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
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    var _woId = Convert.ToInt64(infos[0]);
                    int CusID = Convert.ToInt32(infos[1]);
                    var arry = JsonConvert.DeserializeObject<ContactInfo[]>(infos[2]);
                    var arr1 = JsonConvert.DeserializeObject<ContactInfoClient[]>(infos[2]);

                    if (CusID > 0 && arr1 != null && arr1.Length > 0)
                    {
                        var _vdbClient = CreateClient<BusinessPartnerProvider>();
                        for (int i = 0; i < arr1.Length; i++)
                        {
                            var m = arr1[i];
                            if (m.SaveToCustomer > 0)
                            {
                                Zenlanix.Fleet.Services.Partner.ContactInfo sf = new Zenlanix.Fleet.Services.Partner.ContactInfo();
                                Helper.CloneProperty(sf, m);
                                sf.Active = true;
                                if (m.Id > 0)
                                    _vdbClient.UpdateContact(SystemParams.CompanyID, CusID, sf);
                                else
                                {
                                    m.Id = _vdbClient.AddContact(SystemParams.CompanyID, CusID, sf);
                                    arry[i].Id = m.Id;
                                }

                            }
                        }
                    }
                            

                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.SaveWorkOrderContact(SystemParams.CompanyID, _woId, CusID, arry);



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
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var appjson = HttpUtility.HtmlDecode(Request.Form["ClientData"]);



                    var infos = JsonConvert.DeserializeObject<string[]>(appjson);

                    string sWorkOrderId = infos[0];

                    var _woId = Convert.ToInt64(sWorkOrderId);

                    var arry = JsonConvert.DeserializeObject<WorkOrderFollowerInfo[]>(infos[1]);

                    
                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.AddWorkOrderFollower(SystemParams.CompanyID, _woId, arry);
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

                    int followerId = Convert.ToInt32(HttpUtility.HtmlDecode(sClientData));
                  
                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.DeleteWorkOrderFollower(SystemParams.CompanyID, followerId);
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

                    long woId = Convert.ToInt64(HttpUtility.HtmlDecode(sClientData));

                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.DeleteWorkOrder(SystemParams.CompanyID, woId, string.Empty);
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

                    long woId = Convert.ToInt64(HttpUtility.HtmlDecode(sClientData));

                    var _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.RestoreDeleteWorkOrder(SystemParams.CompanyID, woId);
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

                    var _cus = CreateClient<BusinessPartnerProvider>().GetContacts(SystemParams.CompanyID,int.Parse(req)).Where(m=>m.Active).ToArray();

                    if (_cus == null || _cus.Length == 0)
                        return new Zenlanix.Fleet.Services.Partner.ContactInfo[0];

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

        private UserInfo[] GetAssetContacts()
        {
            var sessionInfo = GetCurrentLoginSession();

            UserInfo[] wkAssetContacts = null;

            if (GetCurrentLoginSession() != null)
            {
                var sClientDatas = Request.Form["ClientData"];
                var arr = JsonConvert.DeserializeObject<string[]>(sClientDatas);
                long assetid = 0;
                int custID = 0;
                int driverid=0;
                long.TryParse(arr[0], out assetid);
                int.TryParse(arr[1], out custID);
                int.TryParse(arr[2], out driverid);
                wkAssetContacts = UserManagement.GetWorkOrderAssignToUsers(sessionInfo.SessionID, SystemParams.CompanyID, assetid, custID, driverid);

                return wkAssetContacts;
            }
            else
            {
                wkAssetContacts = new UserInfo[0];

                return wkAssetContacts;

            }          
        }

                
        private object GetMachines()
        {
            var sessionInfo = GetCurrentLoginSession();
            MachineItem[] cfxNames = null;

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
                cfxNames = new MachineItem[0];
                return cfxNames.Where(m => !m.Hide).OrderBy(m => m.DisplayName).ToArray();
            }
        }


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
                    long.TryParse(_devIID, out _iid);

                    if (string.IsNullOrWhiteSpace(_devOwner))
                        _devOwner = SystemParams.CompanyID;

                    var _aqClient = CreateClient<AssetQueryClient>(_devOwner);
                    var _devInfo = _aqClient.GetAssetDetailInfo(_devOwner, _iid);
                    

                    return _devInfo;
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
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var woJSON = Request.Form["ClientData"];

                    long iid = Convert.ToInt64(woJSON);
                    var _bspClient = CreateClient<WorkOrderProvider>();
                    var _aaInfos = _bspClient.GetNoneAssignedAlerts(SystemParams.CompanyID,iid);

                    if (_aaInfos == null || _aaInfos.Length == 0)
                        return new AssetAlertInfo[0];

                    var r = new List<AssetAlertInfo>();
                    foreach (var _aaInfo in _aaInfos)
                    {
                        var wr = new AssetAlertInfo();
                        Helper.CloneProperty(wr, _aaInfo);
                        wr.Description = wr.FormatDescription(wr.Description);
                        wr.AlertTime = wr.AlertTime.ToLocalTime();
                        r.Add(wr);
                    }

                    return r.ToArray();
                }
                return new AssetAlertInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetNoneAssignedAlerts", ex.Message, ex.ToString());
                return ex.Message;
            }
        }


        /// <summary>
        /// 获取PmSchedule
        /// </summary>
        private object GetPMSchedulesByAsset()
        {
            try
            {
                try
                {
                    var sessionInfo = GetCurrentLoginSession();
                    if (sessionInfo != null)
                    {
                        var adInfo = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                        long _iid =0;
                        long.TryParse(adInfo, out _iid);

                        var _hpmClient = CreateClient<PMClient>(sessionInfo.SessionID);
                        var pmSchedules = _hpmClient.GetPMScheduleItemsByAssetID(SystemParams.CompanyID, _iid, string.Empty, string.Empty, false);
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

                    PMClient _bspClient = CreateClient<PMClient>();
                   
                    var pR = _bspClient.GenerateManualPMAlerts(SystemParams.CompanyID, _assetid, _pmid, param, sessionInfo.User.UID);

                    return pR;
                }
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
                    string[] paramse = Request.Form["ClientData"].Split('ª');
                    var sWOID = HttpUtility.HtmlDecode(paramse[0]);
                    var sLocationInoJSON = HttpUtility.HtmlDecode(paramse[1]);
                    var sAdd = HttpUtility.HtmlDecode(paramse[2]);

                    bool bAdd = Helper.IsTrue(sAdd);

                    long[] sAlertIDs = JsonConvert.DeserializeObject<long[]>(sLocationInoJSON);

                    WorkOrderProvider _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.AddOrRemoveAlertsFromWorkOrder(SystemParams.CompanyID,Convert.ToInt64(sWOID), sAlertIDs, bAdd);

                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        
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

                    WorkOrderProvider _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.UpdateCommunicationAcknowledged(SystemParams.CompanyID, wkID, bFlag);
                    return OkResult;
                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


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

                    WorkOrderProvider _bspClient = CreateClient<WorkOrderProvider>(null);
                    _bspClient.UpdateEstimateAcknowledged(SystemParams.CompanyID, wkID, bFlag);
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
            try
            {
                var sessionInfo = GetCurrentLoginSession();
                if (sessionInfo != null)
                {
                    var sSelvin = Request.Form["ClientData"];
                    int sAssetTypeID = 0;
                    int.TryParse(HttpUtility.HtmlDecode(sSelvin), out sAssetTypeID);

                    var _woClient = CreateClient<WorkOrderProvider>(null);
                    var wr = _woClient.GetComponents(SystemParams.CompanyID, sAssetTypeID);

                    return wr;
                }
                return new SegmentClient();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetComponents", ex.Message, ex.ToString());
                return ex.Message;
            }
        }



    }
}
