/*
 * Answers the asset pages' AJAX calls: it reads the request parameter MethodName, runs the
 * matching private handler and writes that handler's result to the response as JSON. Most handlers
 * read a ClientData field from the request, either as values split on the 'ª' character or as a
 * JSON array or object, and most HTML-decode what they read. They then choose a company id, call a
 * fleet service client built with CreateClient for that company, and reshape the result into the
 * nested item types at the bottom of the class. SystemParams.IsDealer decides in several handlers
 * whether the company id sent by the client is used or the configured SystemParams.CompanyID
 * replaces it. Nearly every handler catches its own exceptions and returns the message text as its
 * result, so callers receive either data or a plain JSON string.
 */
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Fleet;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Standard;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using machines = WeltaVex.Contractor.Machines;

namespace WeltaVex.Contractor.Site.Asset
{
    /// <summary>
    /// The handlers use the login session, the permission check, the service client factory and the
    /// logger reached through this page and its base, and they share no fields; each request is
    /// handled on its own.
    /// </summary>
    public class AssetBasePage : ContractorBasePage
    {
        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="method"></param>
        protected void ProcessRequest(string method)
        {
            // obj starts as null, so a missing MethodName or a name that matches no handler is
            // written out as the JSON literal null.
            object obj = null;
            // Request.Params searches the query string, form, cookies and server variables
            // together, so MethodName may arrive in any of them.
            var text = base.Request.Params["MethodName"];
            try
            {
                if (text != null)
                {
                    // Upper-casing makes the match case-insensitive: "getMachineInfo" and
                    // "GETMACHINEINFO" reach the same handler.
                    var a = text.ToUpper();
                    // The nested negated comparisons form one chain: each level tests a single
                    // name, and only a mismatch falls through to the next level, so at most one
                    // handler runs per request.
                    if (!(a == "GETMACHINESBYCOMPANY"))
                    {
                        if (!(a == "GETMACHINEINFO"))
                        {
                            if (!(a == "SAVEMACHINE"))
                            {
                                if (!(a == "GETMACHINEATTRIBUTES"))
                                {
                                    if (!(a == "GETODOMETERADJUSTMENTHISTORY"))
                                    {
                                        if (!(a == "GETENGINEHOURSADJUSTMENTHISTORY"))
                                        {
                                            if (!(a == "REMOVEASSETFROMPMSCHEDULE"))
                                            {
                                                if (!(a == "ADDASSETTOPMSCHEDULE"))
                                                {
                                                    if (!(a == "GETASSETATTACHMENTINFO"))
                                                    {
                                                        if (!(a == "CHANGEMACHINEICONFILE"))
                                                        {
                                                            if (!(a == "GETPMSCHEDULESBYASSET"))
                                                            {
                                                                if (!(a == "GETCUSTOMERTIMEZONE"))
                                                                {
                                                                    if (!(a == "CHANGEASSETPROPERTY"))
                                                                    {
                                                                        if (!(a == "GETASSETDATASOURCES"))
                                                                        {
                                                                            if (!(a == "DELETEASSETS"))
                                                                            {
                                                                                if (!(a == "MERGEASSET"))
                                                                                {
                                                                                    if (!(a == "GETASSETS"))
                                                                                    {
                                                                                        // This is the last name tested and it has no else
                                                                                        // branch, so any other name leaves obj null.
                                                                                        if (a == "GETASSETHISTORYS")
                                                                                        {
                                                                                            obj = GetAssetHistorys();
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        obj = GetAssets();
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    obj = MergeAsset();
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                obj = DeleteAssets();
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            obj = GetAssetDatasources();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        obj = ChangeAssetProperty();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    obj = GetCustomerTimeZone();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                obj = GetPMSchedulesByAsset();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            obj = ChangeMachineIconFile();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        obj = GetAssetAttachmentInfo();
                                                    }
                                                }
                                                else
                                                {
                                                    obj = AddAssetToPMSchedule();
                                                }
                                            }
                                            else
                                            {
                                                obj = RemoveAssetFromPMSchedule();
                                            }
                                        }
                                        else
                                        {
                                            obj = GetEngineHoursAdjustmentHistory();
                                        }
                                    }
                                    else
                                    {
                                        obj = GetOdometerAdjustmentHistory();
                                    }
                                }
                                else
                                {
                                    obj = GetMachineAttributes();
                                }
                            }
                            else
                            {
                                obj = SaveMachine();
                            }
                        }
                        else
                        {
                            obj = GetMachineInfo();
                        }
                    }
                    else
                    {
                        obj = GetMachinesByCompany();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the serialization and Response.Write
                // below are skipped and nothing is written by this method for that request.
                SystemParams.WriteLog("error", "AssetBasePage", ex.Message, ex.ToString());
                throw ex;
            }
            
            // The result can be a string, an array, an ordered sequence or an anonymous object. An
            // error message returned by a handler is serialized as an ordinary JSON string, just
            // like data.
            var value = JsonConvert.SerializeObject(obj);
            base.Response.Write(value);
            // Response.End ends the response right after the JSON, so no further page output is
            // appended to it.
            base.Response.End();
        }

        #region "记录相关"
        /// <summary>
        ///     获取用户的所有Machine的信息
        /// </summary>
        /// <returns></returns>
        private object GetMachinesByCompany()
        {
            try
            {
                // Without a session the handler returns an empty string, which the serializer
                // writes as "".
                var currentLoginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (currentLoginSession == null)
                {
                    return string.Empty;
                }
                // ClientData carries four fields in order: company id, show-hidden flag, search
                // keyword and machine/attachment flag. With fewer than four fields, indexing
                // throws, and the catch below returns that message.
                var array = base.Request.Form["ClientData"].Split('ª');
                var text = HttpUtility.HtmlDecode(array[0]);
                var isShowHide = (HttpUtility.HtmlDecode(array[1]) == "1");
                var keyWord = HttpUtility.HtmlDecode(array[2]);
                // A flag of "1" selects type 0, and any other text, for example "0" or "", selects
                // type 2.
                var type = HttpUtility.HtmlDecode(array[3]) == "1" ? 0 : 2;  // Machine Only 0, Attachment Only 2
                if (string.IsNullOrEmpty(text))
                {
                    // An empty company id falls back to the configured company.
                    text = SystemParams.CompanyID;
                }
                // A dealer site with no company id at all gets an empty array instead of a query.
                if (string.IsNullOrWhiteSpace(text) && SystemParams.IsDealer)
                {
                    return new MachineItem[0];
                }

                // The query is filtered by company, keyword, the current user's UID and the type
                // chosen above.
                var source = this.CreateClient<AssetQueryClient>(text).GetAssetBasicInfoByUser(text, keyWord, currentLoginSession.User.UID, type);
                // 没有返回结果的，就返回空内容
                if (source == null || source.Length == 0)
                {
                    return string.Empty;
                }

                // Sorting by VIN before the loop fixes the order of the items in the joined
                // string.
                source = source.OrderBy(m => m.VIN).ToArray<AssetBasicInfo>();
                var stringBuilder = new StringBuilder();
                // Hidden assets are skipped unless the show-hidden flag was "1".
                foreach (var assetBasicInfo in source)
                {
                    // 如果没有选中显示隐藏的Machine，那么就跳过
                    if (!isShowHide && assetBasicInfo.Hide)
                    {
                        continue;
                    }
                    var assetBasicItem = new WeltaVex.Contractor.Machines.AssetBasicItem();
                    // After the item is filled from the service record, a null EngineHours or
                    // Odometer is replaced with 0.0, so the item's text never carries an empty
                    // reading.
                    Helper.CloneProperty(assetBasicItem, assetBasicInfo);
                    ((AssetBasicInfo)assetBasicItem).EngineHours = assetBasicInfo.EngineHours == null ? 0.0 : assetBasicInfo.EngineHours.Value;
                    ((AssetBasicInfo)assetBasicItem).Odometer = assetBasicInfo.Odometer == null ? 0.0 : assetBasicInfo.Odometer.Value;
                    // Every item is prefixed with the '´' separator, and the item's own ToString
                    // decides the field layout inside each entry.
                    stringBuilder.Append("´" + assetBasicItem.ToString());
                }
                if (stringBuilder.Length > 0)
                {
                    // Substring(1) drops the leading separator. For two items A and B, the builder
                    // holds "´A´B" and the result is "A´B".
                    return stringBuilder.ToString().Substring(1);
                }
                // This is reached when every returned asset was hidden and hidden ones were not
                // requested.
                return string.Empty;
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AssetBasePage.GetMachinesByCompany", ex.Message, ex.ToString());
                // The error is logged through the page logger and its message becomes the
                // response.
                return ex.Message;
            }
        }
        /// <summary>
        ///     获取编辑Asset需要的内容
        /// </summary>
        /// <returns></returns>
        private object GetMachineInfo()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (currentLoginSession == null)
                {
                    // Without a session the handler returns an empty detail item rather than null,
                    // so the client still receives an object.
                    return new machines.AssetDetailItem2();
                }
                // ClientData carries the company id and then the asset id.
                var array = base.Request.Form["ClientData"].Split('ª');
                var companyId = HttpUtility.HtmlDecode(array[0]);
                var s = HttpUtility.HtmlDecode(array[1]);

                var id = (long)-1;
                // long.TryParse writes 0 to its out value when parsing fails, so a non-numeric id
                // becomes 0, not the -1 set above.
                long.TryParse(s, out id);

                // 获取该Company的DataDataBase的连接字符串
                var dataDbConnectionString = string.Empty;
                // A non-dealer site ignores the company id sent by the client and always reads
                // from the configured company. A dealer site uses the id it was sent.
                if (!SystemParams.IsDealer)
                {
                    companyId = SystemParams.CompanyID;
                    dataDbConnectionString = SystemParams.DataDbConnectionString;
                }
                else
                {
                    var dbStringByCompany = SystemParams.GetDbStringByCompany(companyId);
                    dataDbConnectionString = dbStringByCompany;
                }

                // One client serves both calls: the main detail record and a second record with
                // job sites, contacts and groups.
                var assetClient = this.CreateClient<AssetDataAdjustClient>(companyId);
                var machineDetailInfo = assetClient.GetAssetDetailInfo2(companyId, id);
                var machineOtherInfo = assetClient.GetMachineOtherInfo(companyId, id);
                var machineDetailItem = new machines.AssetDetailItem2();
                Helper.CloneProperty(machineDetailItem, machineDetailInfo);
                machineDetailItem.JobSites = machineOtherInfo.JobSites;
                // Contact and group ids are stored as comma-separated text. "3,7" becomes
                // ["3","7"], and null or empty text becomes an empty array.
                machineDetailItem.ContactIDs = string.IsNullOrEmpty(machineOtherInfo.ContactIDs) ? new string[0] : machineOtherInfo.ContactIDs.Split(',');
                machineDetailItem.MachineGroupIDs = string.IsNullOrEmpty(machineOtherInfo.GroupIDs) ? new string[0] : machineOtherInfo.GroupIDs.Split(',');
                
                return machineDetailItem;
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "AssetBasePage.GetMachineInfo", ex.Message, ex.ToString());
                // The error is logged and its message is returned instead of the item.
                return ex.Message;
            }
        }
        /// <summary>
        ///     保存修改的Machine
        /// </summary>
        /// <returns></returns>
        private object SaveMachine()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                if (currentLoginSession == null)
                {
                    // Without a session the handler returns "Failed" and nothing is saved.
                    return "Failed";
                }
                // The edit permission is checked against the configured company even on a dealer
                // site. A refusal returns an empty string, not "Failed".
                if (!CheckRight(SystemParams.CompanyID, (int)Zenlanix.Fleet.Services.User.FeatureTypes.AssetMgmt, Zenlanix.Fleet.Services.User.Permissions.CanEditAssetInformation))
                {
                    return "";
                }
                // Unlike the split-field handlers, the whole ClientData value is HTML-decoded and
                // then parsed as one JSON detail item.
                var text = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                var machineDetailItem = JsonConvert.DeserializeObject<machines.AssetDetailItem2>(text);
                // On a dealer site the item must name its contractor, because that id chooses
                // which company's data is written.
                if(SystemParams.IsDealer && string.IsNullOrWhiteSpace(machineDetailItem.ContractorID))
                    return "Failed";
                
                var dataDbConnectionString = string.Empty;
                var companyId = string.Empty;
                
                // The chosen company id is used for every service call that follows, including job
                // sites, rental and attachment.
                if (SystemParams.IsDealer)
                {
                    var dbStringByCompany = SystemParams.GetDbStringByCompany(machineDetailItem.ContractorID);
                    dataDbConnectionString = dbStringByCompany;
                    companyId = machineDetailItem.ContractorID;
                }
                else
                {
                    dataDbConnectionString = SystemParams.DataDbConnectionString;
                    companyId = SystemParams.CompanyID;
                }
                var machineClient = this.CreateClient<AssetDataAdjustClient>(companyId);
                // An ID above 0 means an existing asset. If its stored record is shared with
                // status Customer, the stored VIN, make, model and type overwrite whatever the
                // client sent, so those four fields cannot be changed for such assets.
                if (machineDetailItem.ID > 0L)
                {
                    var machineDetailInfo = machineClient.GetAssetDetailInfo2(companyId, machineDetailItem.ID);
                    if (machineDetailInfo.ShareStatus == AssetShareStatus.Customer)
                    {
                        machineDetailItem.VIN = machineDetailInfo.VIN;
                        machineDetailItem.MakeID = machineDetailInfo.MakeID;
                        machineDetailItem.ModelID = machineDetailInfo.ModelID;
                        machineDetailItem.TypeID = machineDetailInfo.TypeID;
                    }
                }
                else if (!machineDetailItem.IgnoreDuplicate)
                {
                    // 说明是新增的时候，先检查是否存在VIN相同的Machine
                    var array = machineClient.FindAssetsByVIN(companyId, machineDetailItem.VIN);
                    // For a new asset (ID 0 or less), unless IgnoreDuplicate is set, any existing
                    // asset with the same VIN stops the save. The result then has State 0 and the
                    // matches, and nothing is written.
                    if (array.Length != 0)
                    {
                        return new { State = 0, array };
                    }
                }
                // 重新写值，保持Client端的隔离
                var machineDetailInfo2 = new AssetDetailInfo2();
                // The client item is copied into the service's own type before it is sent to
                // UpdateAssetInfo.
                Helper.CloneProperty(machineDetailInfo2, machineDetailItem);

                // UpdateAssetInfo returns the asset ID, and it is stored back on the record. A new
                // asset therefore has a real ID for the job-site, attribute, rental and attachment
                // steps that follow.
                machineDetailInfo2.ID = machineClient.UpdateAssetInfo(companyId, machineDetailInfo2, machineDetailItem.ContactIDs, machineDetailItem.MachineGroupIDs, currentLoginSession.User.UID);
                
                //add selected jobsite to asset jobSites
                var client = this.CreateClient<JobSiteProvider>(companyId);
                // Job-site assignment runs on every successful save, including for Customer-shared
                // assets.
                client.AddAssetToJobSites(companyId, machineDetailItem.OnSiteJobsiteIDs, machineDetailInfo2.ID, machineDetailInfo2.VIN);
                // 如果标记为状态为已分享的设备，那么不更新属性、租赁和附件信息

                long id = -1;
                // This tests ShareStatus on the record sent to UpdateAssetInfo. Only non-Customer
                // assets get their attributes, rental and attachment details written.
                if (machineDetailInfo2.ShareStatus != AssetShareStatus.Customer)
                {
                    // UpdateMachineAttributes rethrows failures as a plain Exception. That lands
                    // in the general catch below, after the asset info and job sites have already
                    // been sent.
                    this.UpdateMachineAttributes(machineDetailInfo2.ID, machineDetailItem.ContractorID, machineDetailItem.MachineAttributes, currentLoginSession.User.UID);
                    if (machineDetailItem.MachineRental != null)
                    {
                        // The rental is tied to the saved asset's ID first, since a new asset only
                        // has that ID from this point on.
                        machineDetailItem.MachineRental.MachineID = machineDetailInfo2.ID;
                        var rentalInfo = new AssetRentalInfo();
                        Helper.CloneProperty(rentalInfo, machineDetailItem.MachineRental);
                        // After the clone, RentalRate is set again explicitly as a double from the
                        // client value.
                        rentalInfo.RentalRate = (double)machineDetailItem.MachineRental.RentalRate;
                        // SaveAssetRental's return value is the rental id placed in the result.
                        id = this.CreateClient<AssetQueryClient>(companyId).SaveAssetRental(companyId, rentalInfo, currentLoginSession.User.UID);
                    }
                    // Attachment attributes are written only when the client sent them, and they
                    // are keyed by the saved asset's ID.
                    if (machineDetailItem.AttachmentInfo != null)
                    {
                        machineDetailItem.AttachmentInfo.AssetId = machineDetailInfo2.ID;
                        machineClient.UpdateAssetAttachmentAttribute(companyId, machineDetailItem.AttachmentInfo, currentLoginSession.User.UID);
                    }
                }
                // A successful save returns State 1 with an array of the asset ID and the rental
                // id, the latter -1 when none was saved.
                return new
                {
                    State = 1,
                    array = new long[]
                    {
                        machineDetailInfo2.ID,
                        id
                    }
                };
            }
            catch (BusinessException exception)
            {
                // A BusinessException message is returned without being logged; any other
                // exception is logged first.
                return exception.Message;
            }
            catch (Exception exception)
            {
                SystemParams.WriteLog("error", "AssetBasePage.SaveMachine", exception.Message, exception.ToString());
                return exception.Message;
            }
        }

        /// <summary>
        /// 获取Attachment的信息
        /// </summary>
        /// <returns></returns>
        private object GetAssetAttachmentInfo()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (currentLoginSession == null)
                {
                    // Without a session the handler returns an empty attachment item.
                    return new AttachmentAttributeItem();
                }

                // ClientData carries the company id and the asset id. An empty company id falls
                // back to the configured company on any site.
                var array = base.Request.Form["ClientData"].Split('ª');
                var companyId = HttpUtility.HtmlDecode(array[0]);
                if (string.IsNullOrEmpty(companyId))
                {
                    companyId = SystemParams.CompanyID;
                }
                var s = HttpUtility.HtmlDecode(array[1]);

                var id = (long)-1;
                // A non-numeric asset id parses to 0.
                long.TryParse(s, out id);
                

                var machineClient = this.CreateClient<AssetDataAdjustClient>(companyId);

                // The item stays null when the service finds no attachment attributes, and it is
                // then serialized as null.
                AttachmentAttributeItem attachmentAttributeItem = null;
                var attachmentAttributeInfo = machineClient.GetAssetAttachmentAttribute(companyId, id);
                if (attachmentAttributeInfo != null)
                {
                    attachmentAttributeItem = new AttachmentAttributeItem();
                    Helper.CloneProperty(attachmentAttributeItem, attachmentAttributeInfo);
                    
                    // Only a positive AttachedtoAssetId triggers a second lookup. If that asset is
                    // not found, AttachedtoAssetName stays null.
                    if (attachmentAttributeItem.AttachedtoAssetId.HasValue && attachmentAttributeItem.AttachedtoAssetId.Value > 0)
                    {
                        var attachItem = this.CreateClient<AssetQueryClient>(companyId).GetAssetBasicInfoByID(companyId, attachmentAttributeItem.AttachedtoAssetId.Value);
                        if (attachItem != null)
                            attachmentAttributeItem.AttachedtoAssetName = attachItem.DisplayName;
                    }
                }
                return attachmentAttributeItem;
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "AssetBasePage.GetAssetAttachmentInfo", ex.Message, ex.ToString());
                // The error is logged and its message is returned instead of the item.
                return ex.Message;
            }
        }
        /// <summary>
        ///     改变Asset的状态
        /// </summary>
        /// <returns></returns>
        private string ChangeAssetProperty()
        {
            try
            {
                // This handler checks the current user rather than the login session, and it
                // passes the user's IID to the service instead of a UID.
                var currentUser = GetCurrentUser();
                if (currentUser == null)
                {
                    return "Failed";
                }
                // Like SaveMachine, the permission is checked against the configured company.
                if (!CheckRight(SystemParams.CompanyID, (int)Zenlanix.Fleet.Services.User.FeatureTypes.AssetMgmt, Zenlanix.Fleet.Services.User.Permissions.CanEditAssetInformation))
                {
                    return "Failed";
                }
                var text = base.Request.Form["ClientData"];
                // ClientData is a JSON string array of company id, machine id, property key and
                // flag text, and it is not HTML-decoded here.
                var array = JsonConvert.DeserializeObject<string[]>(text);
                var text2 = array[0];
                if (string.IsNullOrWhiteSpace(text2))
                {
                    text2 = SystemParams.CompanyID;
                }
                var machineId = 0L;
                // A non-numeric machine id parses to 0.
                long.TryParse(array[1], out machineId);
                var key = array[2];
                // The flag text is turned into the bool that every branch below passes as the new
                // property value.
                var x = Helper.IsTrue(array[3]);
                // The key must match one of the five case-sensitive names exactly. An unknown key
                // changes nothing, yet the handler still returns "OK".
                switch (key)
                {
                    case "Hide":
                        // Every branch passes the same arguments in the same order: company,
                        // machine id, new value, an empty string, and the user IID.
                        this.CreateClient<AssetDataAdjustClient>(text2).ChangeAssetHideProperty(text2, machineId, x, "", currentUser.IID);
                        break;

                    case "OnRoad":
                        this.CreateClient<AssetDataAdjustClient>(text2).ChangeAssetOnRoadProperty(text2, machineId, x, "", currentUser.IID);
                        break;
                    case "TelematicsEnabled":
                        this.CreateClient<AssetDataAdjustClient>(text2).ChangeAssetTelematicsProperty(text2, machineId, x, "", currentUser.IID);
                        break;
                    case "Attachment":
                        this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(text2).ChangeAssetAttachmentProperty(text2, machineId, x, "", currentUser.IID);
                        break;
                    case "Preloaded":
                        this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(text2).ChangeAssetPreloadedProperty(text2, machineId, x, "", currentUser.IID);
                        break;
                }
                return "OK";
            }
            catch (Exception ex)
            {
                // Errors here are returned as the message without being logged.
                return ex.Message;
            }
        }

        /// <summary>
        ///     获取Machine的Attributes属性
        /// </summary>
        /// <returns></returns>
        private object GetMachineAttributes()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (currentLoginSession == null)
                {
                    // Without a session the handler returns an empty category array.
                    return new machines.MachineAttributeCategoryClient[0];
                }
                var array = base.Request.Form["ClientData"].Split('ª');
                var companyId = HttpUtility.HtmlDecode(array[0]);
                var value = HttpUtility.HtmlDecode(array[1]);
                // Convert.ToInt64 throws on non-numeric text, unlike the TryParse calls elsewhere,
                // so a bad id is returned as an exception message.
                var id = Convert.ToInt64(value);
                
                // 为空的时候，如果是Dealer，那么不返回任何结果
                if (string.IsNullOrWhiteSpace(companyId))
                {
                    // A blank company id yields no attributes on a dealer site, while a non-dealer
                    // site uses the configured company.
                    if (SystemParams.IsDealer)
                    {
                        return new machines.MachineAttributeCategoryClient[0];
                    }
                    companyId = SystemParams.CompanyID;
                }
                
                var arrList = this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(companyId).GetMachineAttributes(companyId, id);
                var list = new List<machines.MachineAttributeCategoryClient>();
                // The conversion runs only when the service returned a result that has at least
                // one category; otherwise the list stays empty.
                if (arrList != null && arrList.Category.Count > 0)
                {
                    ConvertMachineAttributesCategory(arrList, ref list);
                }
                // Categories are ordered by OrderIndex, which is the position of each category's
                // tab in the service's tab list.
                return list.OrderBy(m => m.OrderIndex);
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 更新设备属性值
        /// </summary>
        /// <param name="machineid"></param>
        /// <param name="companyid"></param>
        /// <param name="attributes"></param>
        /// <param name="useriid"></param>
        private void UpdateMachineAttributes(long machineid, string companyid, machines.MachineAttributeClient[] attributes, string useriid)
        {
            try
            {
                // A null or empty attribute array makes no service call at all.
                if (attributes != null && attributes.Length != 0)
                {
                    // SaveMachine passes ContractorID here, so a blank contractor id falls back to
                    // the configured company.
                    if (string.IsNullOrWhiteSpace(companyid))
                    {
                        companyid = SystemParams.CompanyID;
                    }
                    // All attributes, whatever their category, are packed into one category inside
                    // one MachineAttributes object and sent in a single update call.
                    var list = new List<Zenlanix.Fleet.Services.Asset.MachineAttributeItem>();
                    // 可以批量设置
                    foreach (var machineAttributeClient in attributes)
                    {
                        var machineAttributeItem = new Zenlanix.Fleet.Services.Asset.MachineAttributeItem();
                        Helper.CloneProperty(machineAttributeItem, machineAttributeClient);
                        list.Add(machineAttributeItem);
                    }
                    var list2 = new List<Zenlanix.Fleet.Services.Asset.MachineAttributeCategory>();
                    var machineAttributeCategory = new Zenlanix.Fleet.Services.Asset.MachineAttributeCategory();
                    machineAttributeCategory.Attributes.AddRange(list);
                    list2.Add(machineAttributeCategory);
                    var machineAttributes = new Zenlanix.Fleet.Services.Asset.MachineAttributes();
                    machineAttributes.Category.AddRange(list2);
                    this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(companyid).UpdateMachineAttributes(companyid, machineid, machineAttributes, useriid);
                }
            }
            catch (Exception exception)
            {
                // The failure is logged under this method's name before it is rethrown.
                this.AddLog("ERROR", "AssetBasePage.UpdateMachineAttributes", exception.Message, exception.ToString());
                // The new exception carries only the original message text, which is all the
                // caller's catch block gets to return.
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// 转换设备属性值
        /// </summary>
        /// <param name="abtc"></param>
        /// <param name="list"></param>
        private static void ConvertMachineAttributesCategory(Zenlanix.Fleet.Services.Asset.MachineAttributes abtc, ref List<machines.MachineAttributeCategoryClient> list)
        {
            // A null input or one with no categories leaves the list unchanged.
            if (abtc != null && abtc.Category.Count > 0)
            {
                foreach (var cateitem in abtc.Category)
                {
                    var machineAttributeCategoryClient = new machines.MachineAttributeCategoryClient();
                    Helper.CloneProperty(machineAttributeCategoryClient, cateitem);
                    
                    // Each category is matched to its tab by TabID. A category whose tab is
                    // missing is skipped, along with all of its attributes.
                    var tab = abtc.Tabs.FirstOrDefault(m => m.ID == cateitem.TabID);
                    if(tab == null)
                        continue;

                    machineAttributeCategoryClient.TabName = tab.Name;
                    // OrderIndex is the zero-based position of the tab, so a category on the third
                    // tab gets 2. Categories on the same tab share an index.
                    machineAttributeCategoryClient.OrderIndex = abtc.Tabs.IndexOf(tab);
                    machineAttributeCategoryClient.MachineAttributes = new List<machines.MachineAttributeClient>();

                    // The attributes are copied one by one into a new list that belongs to this
                    // category alone.
                    foreach (var categoryItem in cateitem.Attributes)
                    {
                        var items2 = new machines.MachineAttributeClient();
                        Helper.CloneProperty(items2, categoryItem);
                            
                        machineAttributeCategoryClient.MachineAttributes.Add(items2);
                    }
                    
                    list.Add(machineAttributeCategoryClient);
                    
                }
            }
        }
        /// <summary>
        /// 转换设备属性值
        /// </summary>
        /// <param name="abtc"></param>
        /// <param name="list"></param>
        private static void ConvertMachineAttributes(Zenlanix.Fleet.Services.Asset.MachineAttributes abtc, ref List<machines.MachineAttributeClient> list)
        {
            // This flattens the attributes of every category into a single list and ignores tabs
            // and category grouping.
            if (abtc != null && abtc.Category.Count > 0)
            {
                foreach (var machineAttributeCategory in abtc.Category)
                {
                    foreach (var machineAttributeItem in machineAttributeCategory.Attributes)
                    {
                        var machineAttribute = new machines.MachineAttributeClient();
                        Helper.CloneProperty(machineAttribute, machineAttributeItem);
                        list.Add(machineAttribute);
                    }
                }
            }
        }
        /// <summary>
        /// 获取设备的里程调整的历史记录
        /// </summary>
        /// <returns></returns>
        private object GetOdometerAdjustmentHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginsession == null)
                {
                    // Without a session the handler returns an empty odometer array.
                    return new machines.AssetOdometerAdjustItem[0];
                }

                // ClientData carries the company id, asset id, start date and end date.
                var array = base.Request.Form["ClientData"].Split('ª');

                var dealerId = HttpUtility.HtmlDecode(array[0]);
                var assetId = HttpUtility.HtmlDecode(array[1]);
                var startDateStr = HttpUtility.HtmlDecode(array[2]);
                var endDateStr = HttpUtility.HtmlDecode(array[3]);


                // 为空的时候，说明不是代理商
                if (string.IsNullOrEmpty(dealerId))
                {
                    // An empty company id falls back to the configured company.
                    dealerId = SystemParams.CompanyID;
                }

                var startTime = Helper.DBMinDateTime;
                var endTime = DateTime.MaxValue;
                // TryParse sets its out value to the default DateTime when parsing fails, so each
                // bound is set again explicitly. A blank start becomes Helper.DBMinDateTime, a
                // blank end becomes DateTime.MaxValue, and the range is open on either missing
                // side.
                if (!DateTime.TryParse(startDateStr, out startTime))
                {
                    startTime = Helper.DBMinDateTime;
                }

                if (!DateTime.TryParse(endDateStr, out endTime))
                {
                    endTime = DateTime.MaxValue;
                }

                // The asset id goes through Convert.ToInt64, which throws on non-numeric text. The
                // asset's basic info is fetched once so its name and VIN can be put on every
                // history row.
                var machineInfo = this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(dealerId).GetAssetBasicInfoByID(dealerId, Convert.ToInt64(assetId));
                var historys = this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(dealerId).GetOdometerAdjustmentHistory(dealerId, Convert.ToInt64(assetId), startTime, endTime);

                // A null or empty history gives an empty array, not null.
                if (historys == null || historys.Length == 0)
                {
                    return new machines.AssetOdometerAdjustItem[0];
                }
                var list = new List<machines.AssetOdometerAdjustItem>();
                foreach (var oda in historys)
                {
                    var machineItem = new machines.AssetOdometerAdjustItem();
                    Helper.CloneProperty(machineItem, oda);
                    // Each history row repeats the asset's DisplayName and VIN alongside its own
                    // cloned values.
                    machineItem.DisplayName = machineInfo.DisplayName;
                    machineItem.VIN = machineInfo.VIN;
                    list.Add(machineItem);
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 获取设备的引擎小时调整的历史记录
        /// </summary>
        /// <returns></returns>
        private object GetEngineHoursAdjustmentHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginsession == null)
                {
                    // Without a session the handler returns an empty engine-hours array.
                    return new machines.AssetEngineHoursAdjustItem[0];
                }

                // This follows the same four-field layout and date defaulting as the odometer
                // history, and it queries engine-hour adjustments instead.
                var array = base.Request.Form["ClientData"].Split('ª');

                var dealerId = HttpUtility.HtmlDecode(array[0]);
                var assetId = HttpUtility.HtmlDecode(array[1]);
                var startDateStr = HttpUtility.HtmlDecode(array[2]);
                var endDateStr = HttpUtility.HtmlDecode(array[3]);


                // 为空的时候，说明不是代理商
                if (string.IsNullOrEmpty(dealerId))
                {
                    dealerId = SystemParams.CompanyID;
                }

                var startTime = Helper.DBMinDateTime;
                var endTime = DateTime.MaxValue;
                // An unparseable start date falls back to Helper.DBMinDateTime and an unparseable
                // end date to DateTime.MaxValue.
                if (!DateTime.TryParse(startDateStr, out startTime))
                {
                    startTime = Helper.DBMinDateTime;
                }

                if (!DateTime.TryParse(endDateStr, out endTime))
                {
                    endTime = DateTime.MaxValue;
                }

                // One basic-info lookup supplies the DisplayName and VIN copied onto every
                // engine-hours row.
                var machineInfo = this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(dealerId).GetAssetBasicInfoByID(dealerId, Convert.ToInt64(assetId));
                var historys = this.CreateClient<Zenlanix.Fleet.Services.Asset.AssetDataAdjustClient>(dealerId).GetEngineHoursAdjustmentHistory(dealerId, Convert.ToInt64(assetId), startTime, endTime);

                if (historys == null || historys.Length == 0)
                {
                    // A null or empty history gives an empty array.
                    return new machines.AssetEngineHoursAdjustItem[0];
                }
                var list = new List<machines.AssetEngineHoursAdjustItem>();
                foreach (var oda in historys)
                {
                    var machineItem = new machines.AssetEngineHoursAdjustItem();
                    Helper.CloneProperty(machineItem, oda);
                    machineItem.DisplayName = machineInfo.DisplayName;
                    machineItem.VIN = machineInfo.VIN;
                    list.Add(machineItem);
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        ///     获取用户Timezone
        /// </summary>
        /// <returns></returns>
        private object GetCustomerTimeZone()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                if (currentLoginSession == null)
                {
                    // The thrown exception is caught just below, so a missing session is returned
                    // as the message "not login.".
                    throw new Exception("not login.");
                }
                // Here ClientData is the bare company id, neither split nor decoded.
                var text = base.Request.Form["ClientData"];
                FISqlConnection fiSqlConnection = null;
                // A dealer site uses the sent company id, falling back to the configured one when
                // it is empty. A non-dealer site always uses the configured company.
                if (SystemParams.IsDealer)
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        text = SystemParams.CompanyID;
                    }
                    var dbStringByCompany = SystemParams.GetDbStringByCompany(text);
                    fiSqlConnection = new FISqlConnection(dbStringByCompany);
                }
                else
                {
                    text = SystemParams.CompanyID;
                }
                var stringKeyValue = new StringKeyValue();
                // Key holds the company's time zone as the customer provider returns it.
                stringKeyValue.Key = this.CreateClient<CustomerProvider>(text).GetCustomerTimeZone(text);

                var tz = SystemParams.GetTimeZoneInfo(text);
                // Value holds the current UTC time converted for the logged-in user. It is
                // formatted with two-digit month and day, a four-digit year and 24-hour time with
                // seconds.
                var dt = SystemParams.ConvertToUserTimeFromUtc(currentLoginSession.User, DateTime.Now.ToUniversalTime());
                stringKeyValue.Value = dt.ToString("MM/dd/yyyy HH:mm:ss");
                return stringKeyValue;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 改变Machine自定义的图标
        /// </summary>
        /// <returns></returns>
        private object ChangeMachineIconFile()
        {
            try
            {
                var currentLoginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (currentLoginSession == null)
                {
                    // Without a session the handler returns "Failed" and the icon is left
                    // unchanged.
                    return "Failed";
                }
                
                var text = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // ClientData is a JSON key/value pair. Key is the company id, used on dealer
                // sites, and Value is the machine id.
                var keyValue = JsonConvert.DeserializeObject<StringKeyValue>(text);
                HttpPostedFile httpPostedFile = null;
                byte[] fileContent = null;
                // Only the first uploaded file is used. With no upload, the call below receives an
                // empty file name and null content.
                if (base.Request.Files.Count > 0)
                {
                    httpPostedFile = base.Request.Files[0];
                    fileContent = ConvertFile2bytes(httpPostedFile);
                }
                // The connection stays null on a non-dealer site; a dealer site opens one on the
                // chosen company's database.
                FISqlConnection fiSqlConnection = null;
                if (SystemParams.IsDealer)
                {
                    var dbStringByCompany = SystemParams.GetDbStringByCompany(keyValue.Key);
                    fiSqlConnection = new FISqlConnection(dbStringByCompany);
                }
                // The machine id comes from Value through Convert.ToInt64, which throws on
                // non-numeric text, and that message is returned.
                MachineManagement.ChangeMachineIconFile(Convert.ToInt64(keyValue.Value), (httpPostedFile == null) ? "" : httpPostedFile.FileName, fileContent, fiSqlConnection);
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 获取machine关联的PmSchedule
        /// </summary>
        /// <returns></returns>
        private object GetPMSchedulesByAsset()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginsession == null)
                {
                    // Without a session the handler returns an empty schedule array.
                    return new WeltaVex.Contractor.Maintenance.PmScheduleInfo[0];
                }

                // ClientData is the bare asset id. Text that does not parse gives 0.
                var assetIdStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                var assetId = (long)0;
                long.TryParse(assetIdStr, out assetId);
                
                // The lookup is made with the session id, not a company id.
                return MaintenanceManagement.GetPmScheduleByAsset(loginsession.SessionID, assetId, true);

            }
            catch (Exception ex)
            {
                this.AddLog("ERROR", "AssetBasePage.GetPmSchedules", ex.Message, ex.ToString());
                // The error is logged and its message is returned instead of the schedules.
                return ex.Message;
            }
        }
        /// <summary>
        /// 将machine添加到PmSchedule
        /// </summary>
        /// <returns></returns>
        private object AddAssetToPMSchedule()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession == null)
                {
                    // Without a session the handler returns "OK" and changes nothing.
                    return "OK";
                }

                var assetIdStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // ClientData is one JSON object naming the asset, the schedule and the asset's
                // starting values in that schedule.
                var clientData = JsonConvert.DeserializeObject<PMScheduleAssetItem>(assetIdStr);

                // Only the asset id and its four starting values go into the service's
                // PMAssetInfo. The schedule id and the interval id are used separately.
                PMAssetInfo asset = new PMAssetInfo();
                asset.AssetId = clientData.AssetId;
                asset.StartHours = clientData.StartHours;
                asset.StartOdometer = clientData.StartOdometer;
                asset.StartDate = clientData.StartDate;
                asset.StartIntervalValue = clientData.StartIntervalValue;

                var pmclient = CreateClient<PMClient>();
                // The schedule is always updated under the configured company, with no dealer
                // lookup.
                pmclient.UpdatePMScheduleAsset(SystemParams.CompanyID, clientData.PmScheduleID, asset, loginsession.User.UID);

                // A missed-PM alert is generated only when the client sent an interval id.
                if (!string.IsNullOrEmpty(clientData.SelectedIntervalID))
                {
                    pmclient.GenerateMissedPMAlert(SystemParams.CompanyID, clientData.SelectedIntervalID, asset.AssetId);
                }
                return "OK";

            }
            catch (Exception ex)
            {
                this.AddLog("ERROR", "AssetBasePage.GetPmSchedules", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// 从PmSchedule中移除machine
        /// </summary>
        /// <returns></returns>
        private object RemoveAssetFromPMSchedule()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession == null)
                {
                    // Without a session the handler returns "OK" and changes nothing.
                    return "OK";
                }

                var clientDataStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // ClientData is a JSON string array holding the asset id and then the schedule id.
                // A non-numeric asset id becomes 0.
                var clientData = JsonConvert.DeserializeObject<string[]>(clientDataStr);
                var assetId = (long)0;
                long.TryParse(clientData[0], out assetId);

                var pmScheduleId = clientData[1];
                var pmclient = CreateClient<PMClient>();
                // The single asset is wrapped in a one-element array for the batch delete call,
                // under the configured company.
                pmclient.DeleteAssetsFromSchedule(SystemParams.CompanyID, pmScheduleId, new long[] { assetId }, loginsession.User.UID);

                return "OK";

            }
            catch (Exception ex)
            {
                this.AddLog("ERROR", "AssetBasePage.GetPmSchedules", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// Remove asset.
        /// </summary>
        private object DeleteAssets()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回失败
                if (loginsession == null||loginsession.User.UserType != Zenlanix.Fleet.Services.User.UserTypes.Advanced)
                {
                    // Only users of type Advanced may delete. Anonymous and other users get
                    // "Failed".
                    return "Failed";
                }

                var clientDataStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // The second element of the array is itself JSON text holding the ids, for example
                // ["", "[12,15]"].
                var clientData = JsonConvert.DeserializeObject<string[]>(clientDataStr);
                var dealerId = clientData[0];
                var assetids = JsonConvert.DeserializeObject<long[]>(clientData[1]);
                var useriid = loginsession.User.UID;

                // The company id sent by the client is honoured only on a dealer site and only
                // when it is non-empty.
                if (string.IsNullOrEmpty(dealerId) || !SystemParams.IsDealer)
                {
                    dealerId = SystemParams.CompanyID;
                }

                var assetClient = this.CreateClient<AssetDataAdjustClient>(dealerId);
                // Assets are deleted one call at a time. A failure stops the loop, earlier
                // deletions stay done, and the message is returned.
                foreach (var id in assetids)
                {
                    assetClient.DeleteAsset(dealerId, Convert.ToInt64(id), useriid);
                }
                // An empty string signals success.
                return "";
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "AssetBasePage.DeleteAsset", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// merge asset
        /// </summary>
        private object MergeAsset()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回失败
                if (loginsession == null || loginsession.User.UserType != Zenlanix.Fleet.Services.User.UserTypes.Advanced)
                {
                    // Only users of type Advanced may merge. Anonymous and other users get
                    // "Failed".
                    return "Failed";
                }

                var clientDataStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // ClientData is a JSON string array holding the company id, the source asset id
                // and the target asset id.
                var clientData = JsonConvert.DeserializeObject<string[]>(clientDataStr);
                var dealerId = clientData[0];
                var formassetid = clientData[1];
                var toassetid = clientData[2];
                var useriid = loginsession.User.UID;

                if (string.IsNullOrEmpty(dealerId) || !SystemParams.IsDealer)
                {
                    dealerId = SystemParams.CompanyID;
                }

                var assetClient = this.CreateClient<AssetDataAdjustClient>(dealerId);
                // Both ids go through Convert.ToInt64, so non-numeric text throws and its message
                // is returned. An empty string signals success.
                assetClient.MergeAsset(dealerId,Convert.ToInt64(formassetid), Convert.ToInt64(toassetid), useriid);
                return "";
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "AssetBasePage.MergeAsset", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the data sources recorded for an asset, or an empty string array when there is
        /// no session or the service returns null.
        /// </summary>
        private object GetAssetDatasources()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginsession == null)
                {
                    return new string[0];
                }

                var assetdataStr = HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                // The whole ClientData value is HTML-decoded, parsed as a JSON array, and each
                // element is decoded once more.
                var assetdata = JsonConvert.DeserializeObject<string[]>(assetdataStr);
                var dealerId = HttpUtility.HtmlDecode(assetdata[0]);
                var assetIdStr = HttpUtility.HtmlDecode(assetdata[1]);
                var assetId = (long)-1;
                // A non-numeric asset id parses to 0.
                long.TryParse(assetIdStr, out assetId);
                
                // 不是Dealer的时候，使用当前Company
                if (!SystemParams.IsDealer)
                {
                    // A dealer site uses the sent company id exactly as given, even when empty,
                    // while a non-dealer site always uses the configured company.
                    dealerId = SystemParams.CompanyID;
                }

                var assetClient = this.CreateClient<AssetDataAdjustClient>(dealerId);
                var dataSource = assetClient.GetAssetDatasources(dealerId, assetId);
                if (dataSource == null)
                    return new string[0];
                return dataSource;
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "AssetBasePage.GetAssetDatasources", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// 获取Trip For报表的Asset List
        /// </summary>
        /// <returns></returns>
        private object GetAssets()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginSession == null)
                {
                    // Without a session the handler returns an empty array.
                    return new AssetGroupInfo[0];
                }
                // Only the first field of ClientData, the company id, is read. An empty one falls
                // back to the configured company.
                var array = base.Request.Form["ClientData"].Split('ª');
                var companyId = HttpUtility.HtmlDecode(array[0]);
                if (string.IsNullOrEmpty(companyId))
                {
                    companyId = SystemParams.CompanyID;
                }
                // The list is fetched for the current user with an empty filter string and fixed
                // values for the remaining options.
                var currentMachineInfos = this.CreateClient<AssetQueryClient>(companyId).GetAssetListItemsByUser(companyId, loginSession.User.UID, string.Empty, true, 0, false, null, null, null);
                // Each asset is reduced to an Id and a display name, in VIN order.
                var result = from i in currentMachineInfos.OrderBy(g => g.VIN) select new { Id = i.Id, Name = this.GetDisplayName(i) };
                return result.ToArray();
            }
            catch (Exception ex)
            {
                this.AddLog("ERROR", "MachineDeviceBasePage.GetAssetList", ex.Message, ex.ToString());
                // The error is logged under a MachineDeviceBasePage tag and its message is
                // returned.
                return ex.Message;
            }
        }

        /// <summary>
        /// get asset history records.
        /// </summary>
        /// <returns></returns>
        private object GetAssetHistorys()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                // 没有登录，只返回空内容
                if (loginsession == null)
                {
                    // Without a session the handler returns an empty history array.
                    return new AssetHistoryItem[0];
                }

                // ClientData is read raw, without HTML decoding, as a JSON array of company id,
                // asset id, start date and end date.
                var clientdataStr = base.Request.Params["ClientData"];
                var clientdata = JsonConvert.DeserializeObject<string[]>(clientdataStr);
                var dealerId = clientdata[0];
                // Convert.ToInt64 throws on a non-numeric asset id, and the message is returned.
                var assetId = Convert.ToInt64(clientdata[1]);
                
                var startTime = Helper.DBMinDateTime;
                var endTime = DateTime.MaxValue;
                // Missing or unparseable dates fall back to Helper.DBMinDateTime and
                // DateTime.MaxValue, so a blank range covers all history.
                if (!DateTime.TryParse(clientdata[2], out startTime))
                {
                    startTime = Helper.DBMinDateTime;
                }

                if (!DateTime.TryParse(clientdata[3], out endTime))
                {
                    endTime = DateTime.MaxValue;
                }

                // 为空的时候，使用当前Company
                if (string.IsNullOrWhiteSpace(dealerId))
                {
                    // A blank company id falls back to the configured company on any site.
                    dealerId = SystemParams.CompanyID;
                }

                // The query is passed an empty string as its last argument.
                var historys = this.CreateClient<AssetQueryClient>(dealerId).GetAssetHistorys(dealerId, assetId, startTime, endTime, "");

                if (historys == null || historys.Length == 0)
                {
                    return new AssetHistoryItem[0];
                }

                var list = new List<AssetHistoryItem>();
                foreach (var history in historys)
                {
                    // Each record is copied into AssetHistoryItem so the output also carries
                    // DateTimeStr.
                    var machineItem = new AssetHistoryItem();
                    Helper.CloneProperty(machineItem, history);
                    list.Add(machineItem);
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                // Errors are returned as the message without being logged.
                return ex.Message;
            }
        }
        /// <summary>
        /// 获取显示的名称
        /// </summary>
        /// <param name="assetInfo"></param>
        /// <returns></returns>
        private string GetDisplayName(AssetListItemInfo assetInfo)
        {
            // The name falls back from Name2 to Name, then VIN, then the numeric Id, and
            // whitespace-only text counts as missing. With Name2 " " and Name "Loader 4", the
            // result is "Loader 4". With all three blank and Id 57, it is "57".
            var displayName = assetInfo.Name2;
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = assetInfo.Name;
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = assetInfo.VIN;
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = assetInfo.Id.ToString();

            return displayName;
        }

        #endregion



        #region "子类继承类"

        /// <summary>
        /// 通用属性
        /// </summary>
        private class AssetHistoryItem : AssetHistoryInfo
        {
            /// <summary>
            /// This read-only property is serialized with the other fields. It holds the timestamp
            /// as text in the server's current culture, or "" when DateTime is null.
            /// </summary>
            public string DateTimeStr
            {
                get { return this.DateTime == null ? "" : this.DateTime.Value.ToString(); }
            }
        }

        /// <summary>
        ///     向PM Schedule中添加Asset的类
        /// </summary>
        private class PMScheduleAssetItem
        {
            /// <summary>
            ///     Asset Id
            /// </summary>
            public long AssetId { get; set; }
            /// <summary>
            ///     PM Schedule
            /// </summary>
            public string PmScheduleID { get; set; }
            /// <summary>
            ///     Start Hours
            /// </summary>
            public double? StartHours { get; set; }
            /// <summary>
            ///     Start Odometer
            /// </summary>
            public double? StartOdometer { get; set; }
            /// <summary>
            ///     Start Date
            /// </summary>
            public DateTime? StartDate { get; set; }
            /// <summary>
            ///     Start Interval Value
            /// </summary>
            public int? StartIntervalValue { get; set; }
            /// <summary>
            /// 暂时只用于处理缺失的PM，用于生成Alert使用
            /// </summary>
            public string SelectedIntervalID { get; set; }
        }



        /// <summary>
        /// 拓展类，增加了一个关联的Machine的Name
        /// </summary>
        private class AttachmentAttributeItem : AttachmentAttributeInfo
        {
            /// <summary>
            /// 显示的关联的Machine显示的名称
            /// </summary>
            public string AttachedtoAssetName { get; set; }
        }

        #endregion

        #region "AssetMerge"
        /// <summary>
        /// asset merge records.
        /// </summary>
        private class AssetMergeItem : AssetMergeInfo
        {
            /// <summary>
            /// A CompletedOn equal to DateTime.MinValue is treated as not set and shown as "".
            /// </summary>
            public string CompletedOnStr
            {
                get { return this.CompletedOn == DateTime.MinValue ? "" : this.CompletedOn.ToString(); }
            }
            /// <summary>
            /// MergeOn is handled the same way: DateTime.MinValue becomes "", and any other value
            /// is shown as current-culture text.
            /// </summary>
            public string MergeOnStr
            {
                get { return this.MergeOn == DateTime.MinValue ? "" : this.MergeOn.ToString(); }
            }
        }
        #endregion
    }
}
