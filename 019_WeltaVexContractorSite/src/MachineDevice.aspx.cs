/*
 * Serves the machine and device page's client-side calls: ProcessRequest picks a handler by the
 * MethodName request value, serializes whatever the handler returns to JSON and writes it as the
 * whole response. Each handler here follows the same path. It checks for a login session and
 * splits the posted ClientData field on 'ª'. It HTML-decodes each piece and settles on a company
 * ID, falling back to the site's own. It then asks an AssetQueryClient for that company and copies
 * the service objects into page-facing item types with Helper.CloneProperty. Without a session a
 * handler returns an empty object, and on an exception it returns the exception message, so the
 * client receives a JSON string instead of an HTTP error.
 */
namespace WeltaVex.Contractor.Site
{
    using Zenlanix.Fleet.Services.Asset;
    using Zenlanix.Fleet.Services.User;
    using WeltaVex.Contractor.Machines;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// 机器和设备页面
    /// </summary>
    public partial class MachineDeviceBasePage : ContractorBasePage
    {
        #region 请求结果处理

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="method">方法</param>
        protected void ProcessRequest(string method)
        {
            // Holds whatever the chosen handler returns; it stays null when MethodName matches no
            // case, and null is then serialized as the JSON literal null.
            object resutlt = null;
            try
            {
                string MethodName = Request.Params["MethodName"];
                // A missing MethodName becomes the empty string so no case matches, and ToUpper
                // makes the match case-insensitive, so "getAssetList" and "GETASSETLIST" reach the
                // same handler. Request.Params searches the query string, form, cookies and server
                // variables, so the name may arrive by any of them.
                switch (MethodName == null ? "" : MethodName.ToUpper())
                {
                    case "GETASSETSUMMARYINFO":
                        resutlt = GetAssetSummaryInfo();
                        break;
                    case "GETASSETEXTINFO":
                        resutlt = GetAssetExtInfo();
                        break;
                    case "SEARCHRENTALS":
                        resutlt = SearchRentals();
                        break;
                    case "GETRENTALINFO":
                        resutlt = GetRentalInfo();
                        break;
                    case "IMPORTDEVICES":
                        resutlt = ImportDevices();
                        break;
                    case "GETNIMBELINGTYPES":
                        resutlt = GetNimbelingTypes();
                        break;
                    case "GETDEVICECOMMENTS":
                        resutlt = GetDeviceComments();
                        break;
                    case "GETCONTRACTORS":
                        resutlt = GetContractors();
                        break;
                    case "DELETEMACHINEMAKE":
                        resutlt = DeleteMachineMake();
                        break;
                    case "SAVEMACHINEGROUP":
                        resutlt = SaveMachineGroup();
                        break;
                    case "SAVEMACHINEMODEL":
                        resutlt = SaveMachineModel();
                        break;
                    case "DELETEATTACHMENT":
                        resutlt = DeleteAttachment();
                        break;                  
                    case "SAVEASSETGROUP":
                        resutlt = SaveAssetGroup();
                        break;
                    case "DELETEASSETGROUP":
                        resutlt = DeleteAssetGroup();
                        break;
                    case "GETASSETCURRENTENGINEHOURS":
                        resutlt = GetAssetCurrentEngineHours();
                        break;
                    case "ADDINSTALLATIONNOTES":
                        resutlt = AddInstallationNotes();
                        break;
                    case "GETCONTRACTORSBYUSER":
                        resutlt = GetContractorsByUser();
                        break;
                    case "SEARCHRENTALSBYASSET":
                        resutlt = SearchRentalsByAsset();
                        break;
                    case "GETMACHINETYPES":
                        resutlt = GetMachineTypes();
                        break;
                    case "SAVEMACHINEMAKE":
                        resutlt = SaveMachineMake();
                        break;
                    case "GETASSETGROUPS":
                        resutlt = GetAssetGroups();
                        break;
                    case "GETASSETMODELS":
                        resutlt = GetAssetModels();
                        break;
                    case "GETATTACHMENTS":
                        resutlt = GetAttachments();
                        break;
                    case "IMPORTMACHINES":
                        resutlt = ImportMachines();
                        break;
                    case "DELETEMACHINEGROUP":
                        resutlt = DeleteMachineGroup();
                        break;
                    case "DELETEMACHINEMODEL":
                        resutlt = DeleteMachineModel();
                        break;
                    case "SAVEADJUSTODOMETER":
                        resutlt = SaveAdjustOdometer();
                        break;
                    case "GETASSETLIST":
                        resutlt = GetAssetList();
                        break;
                    case "DELETERENTAL":
                        resutlt = DeleteRental();
                        break;
                    case "SAVERENTAL":
                        resutlt = SaveRental();
                        break;
                    case "GETTIMEZONES":
                        resutlt = GetTimeZones();
                        break;
                    case "GETUSERASSIGNEDASSETS":
                        resutlt = GetUserAssignedAssets();
                        break;
                    case "GETMACHINEGROUPBYUSER":
                        resutlt = GetMachineGroupByUser();
                        break;
                    case "CHANGEMACHINEICONFILE":
                        resutlt = ChangeMachineIconFile();
                        break;
                    case "SAVEADJUSTENGINEHOURS":
                        resutlt = SaveAdjustEngineHours();
                        break;
                    case "GETCALAMPDEVICESNINFO":
                        resutlt = GetCalampDeviceSNInfo();
                        break;
                    case "GETPAIRINGATTACHMENTS":
                        resutlt = GetPairingAttachments();
                        break;                    
                    case "SEARCHRENTALCHANGEHISTORY":
                        resutlt = SearchRentalChangeHistory();
                        break;
                    case "GETSELECTMACHINESBYRENTAL":
                        resutlt = GetSelectMachinesByRental();
                        break;
                    case "CHECKODOMETERMINNIMUMTIME":
                        resutlt = CheckOdometerMinnimumTime();
                        break;
                    case "GETASSETCURRENTODOMETER":
                        resutlt = GetAssetCurrentOdometer();
                        break;
                    case "GETASSETCURRENTLOCATION":
                        resutlt = GetAssetCurrentLocation();
                        break;
                    case "GETASSETCURRENTFUELUSED":
                        resutlt = GetAssetCurrentFuelUsed();
                        break;
                    case "CHANGEGPSCONTRACTOR":
                        resutlt = ChangeGPSContractor();
                        break;
                    case "CHANGEPRIMARYDATASOURCE":
                        resutlt = ChangePrimaryDataSource();
                        break;
                    case "GETIMPORTMACHINECOLUMNS":
                        resutlt = GetImportMachineColumns();
                        break;
                    case "GETIMPORTDEVICESCOLUMNS":
                        resutlt = GetImportDevicesColumns();
                        break;
                    case "GETASSETCURRENTIDLEHOURS":
                        resutlt = GetAssetCurrentIdleHours();
                        break;
                    case "GETCALAMPODOMETERHISTORY":
                        resutlt = GetCalampOdometerHistory();
                        break;
                    case "ADDMANUALLYINPUTODOMETER":
                        resutlt = AddManuallyInputOdometer();
                        break;
                    case "GETCALAMPENGINEHOURSHISTORY":
                        resutlt = GetCalampEngineHoursHistory();
                        break;
                    case "GETOEMDD2ENGINEHOURSHISTORY":
                        resutlt = GetOEMDD2EngineHoursHistory();
                        break;
                    case "ADDMANUALLYINPUTENGINEHOURS":
                        resutlt = AddManuallyInputEngineHours();
                        break;
                    case "GETDEVICEPAIRINGLOGSBYASSET":
                        resutlt = GetDevicePairingLogsByAsset();
                        break;                  
                    case "GETCALAMPODOMETERHISTORYPREVIEW":
                        resutlt = GetCalampOdometerHistoryPreview();
                        break;
                    case "GETPEDIGREEODOMETERHISTORYPREVIEW":
                        resutlt = GetPedigreeOdometerHistoryPreview();
                        break;
                    case "GETSMARTWITNESSODOMETERHISTORY":
                        resutlt = GetSmartWitnessOdometerHistory();
                        break;
                    case "GETSMARTWITNESSODOMETERHISTORYPREVIEW":
                        resutlt = GetSmartWitnessOdometerHistoryPreview();
                        break;
                    case "GETPEDIGREEODOMETERHISTORY":
                        resutlt = GetPedigreeOdometerHistory();
                        break;
                    case "GETPEDIGREEENGINEHOURSHISTORY":
                        resutlt = GetPedigreeEngineHoursHistory();
                        break;
                    case "GETPEDIGREEENGINEHOURSHISTORYPREVIEW":
                        resutlt = GetPedigreeEngineHoursHistoryPreview();
                        break;
                    case "GETCALAMPENGINEHOURSHISTORYPREVIEW":
                        resutlt = GetCalampEngineHoursHistoryPreview();
                        break;
                    case "GETOEMDD2ENGINEHOURSHISTORYPREVIEW":
                        resutlt = GetOEMDD2EngineHoursHistoryPreview();
                        break;
                    case "GETASSETCURRENTFUELREMAINING":
                        resutlt = GetAssetCurrentFuelRemaining();
                        break;
                    case "GETPAIRINGSIGNATURE":
                        resutlt = GetPairingSignature();
                        break;
                    case "GETDEVICEPAIRINGLOGSBYDEVICE":
                        resutlt = GetDevicePairingLogsByDevice();
                        break;
                    case "UPDATEASSETDOCUMENT":
                        resutlt = UpdateAssetDocument();
                        break;
                    case "GETDEVICEINSTALLATIONNOTES":
                        resutlt = GetDeviceInstallationNotes();
                        break;
                    case "UPLOADASSETDOCUMENT":
                        resutlt = UploadAssetDocument();
                        break;
                    case "GETGPSDEVICES":
                        resutlt = GetGPSDevices();
                        break;
                    case "SAVEGPSDEVICE":
                        resutlt = SaveGPSDevice();
                        break;
                    case "GETUSERPERMISSION":
                        resutlt = GetUserPermission();
                        break;
                    case "GETACTIVEJOBSITES":
                        resutlt = GetActiveJobsites();
                        break;
                    case "GETGPSSOURCES":
                        resutlt = GetGPSSources();
                        break;
                    case "GETASSETMAKES":
                        resutlt = GetAssetMakes();
                        break;
                    case "GETCONTACTS":
                        resutlt = GetContacts();
                        break;
                    case "GETMACHINEDETAILURL":
                        resutlt = GetMachineDetailURL();
                        break;
                    case "CHECKENGINEHOURMINIMUMTIME":
                        resutlt = CheckEngineHourMinimumTime();
                        break;
                    case "ADDDEVICECOMMENT":
                        resutlt = AddDeviceComment();
                        break;
                    case "GETJOBSITEASSETLIST":
                        resutlt = GetJobsiteAssetList();
                        break;
                    case "CALAMPDEVICEHASDATA":
                        resutlt = CalampDeviceHasData();
                        break;
                    case "GETMACHINEGROUPS":
                        resutlt = GetMachineGroups();
                        break;
                    case "GETASSETSBYGROUP":
                        resutlt = GetAssetsByGroup();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape a handler land here; they are logged under "error"
                // with the full exception text and rethrown, which skips the JSON write below.
                SystemParams.WriteLog("error", "MachineDeviceBasePage", ex.Message, ex.ToString());
                throw ex;
            }

            // The handler's object is turned into JSON as-is, so a handler that returned an error
            // message produces a quoted JSON string. Response.End then stops page processing so no
            // page markup follows the JSON.
            string jsonString = JsonConvert.SerializeObject(resutlt);
            Response.Write(jsonString);
            Response.End();
        }

        #region 资产
        /// <summary>
        /// 获取资产的摘要信息
        /// </summary>
        /// <returns>资产的摘要信息</returns>
        private object GetAssetSummaryInfo()
        {
            try
            {
                // Without a current login session the method returns an empty AssetSummaryItem
                // rather than failing.
                LoginSession session = this.GetCurrentLoginSession();

                if (session != null)
                {
                    // ClientData carries company ID then asset ID, separated by 'ª'. A missing
                    // ClientData field or fewer than two pieces throws, and the catch below turns
                    // that into a returned message.
                    string[] clientData = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string assetId = HttpUtility.HtmlDecode(clientData[1]);

                    // An empty company ID falls back to the site's company. If it is still blank
                    // and the site is a dealer site, an empty item is returned; a non-dealer site
                    // goes on to the service call with the blank value.
                    if (string.IsNullOrEmpty(companyID))
                        companyID = SystemParams.CompanyID;
                    if (string.IsNullOrWhiteSpace(companyID))
                        if (SystemParams.IsDealer)
                            return new AssetSummaryItem();

                    AssetQueryClient client = this.CreateClient<AssetQueryClient>(companyID);
                    // Convert.ToInt64 throws a FormatException for a non-numeric asset ID, which
                    // ends in the catch block.
                    AssetSummaryInfo assetSummaryInfo = client.GetAssetSummaryInfo(companyID, Convert.ToInt64(assetId));

                    AssetSummaryItem item = new AssetSummaryItem();
                    // Copies the properties of the service result onto the page item so the
                    // summary is returned in the page's own type.
                    Helper.CloneProperty(item, assetSummaryInfo);

                    // Guarantees a Location object so the rounding below cannot dereference null;
                    // an asset with no location reaches the client as a default address object.
                    if (item.Location == null)
                        item.Location = new AssetAddressInfo();
                    // Math.Round with no mode rounds halves to the even neighbour, so 42.5 becomes
                    // 42 and 43.5 becomes 44.
                    item.Location.Speed = Math.Round(item.Location.Speed);
                    item.Location.PostedSpeedLimit = Math.Round(item.Location.PostedSpeedLimit);
                    // The abbreviation comes from the site settings, not from the asset, so every
                    // summary shows the site's time zone label.
                    item.TimeZoneAbbreviation = SystemParams.TimeZoneAbbreviation;
                    return item;
                }
                else
                    return new AssetSummaryItem();
            }
            catch (Exception ex)
            {
                // The error is logged and its message returned as the result, so the caller must
                // tell a string apart from an item object.
                AddLog("ERROR", "MachineDeviceBasePage.GetAssetSummaryInfo", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// 获取资产的扩展信息
        /// </summary>
        /// <returns>资产的扩展信息</returns>
        private object GetAssetExtInfo()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();

                if (session != null)
                {
                    // ClientData here has a third piece, the provider, which is passed through to
                    // the service unchanged.
                    string[] clientData = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string assetId = HttpUtility.HtmlDecode(clientData[1]);
                    string provider = HttpUtility.HtmlDecode(clientData[2]);
                    if (string.IsNullOrEmpty(companyID))
                        companyID = SystemParams.CompanyID;
                    // For a dealer site with no company ID this handler returns an empty
                    // AssetSummaryItem, the same shape as the summary handler, not an
                    // AssetExtItem.
                    if (string.IsNullOrWhiteSpace(companyID))
                        if (SystemParams.IsDealer)
                            return new AssetSummaryItem();
                    AssetExtItem assetExt = new AssetExtItem();
                    AssetQueryClient client = this.CreateClient<AssetQueryClient>(companyID);
                    AssetExtInfo assetExtInfo = client.GetAssetExtInfo(companyID, Convert.ToInt64(assetId), provider);
                    Helper.CloneProperty(assetExt, assetExtInfo);

                    // The inspection report is replaced by an InspectReportInfo copy from
                    // SingleAssetViewBasePage. Its commit and last-updated times are then set from
                    // the local-time values.
                    if (assetExt.InspectReportItem != null)
                    {
                        SingleAssetViewBasePage.InspectReportInfo inspectReport = new SingleAssetViewBasePage.InspectReportInfo();
                        Helper.CloneProperty(inspectReport, assetExt.InspectReportItem);
                        assetExt.InspectReportItem = inspectReport;
                        Helper.CloneProperty(assetExt.InspectReportItem, assetExt.InspectReportItem);
                        // When a local time is absent the field is set to DateTime.MinValue
                        // instead of being left as it was.
                        assetExt.InspectReportItem.CommitTime = assetExt.InspectReportItem.LocalCommitTime.HasValue ? assetExt.InspectReportItem.LocalCommitTime.Value : DateTime.MinValue;
                        assetExt.InspectReportItem.LastUpdatedTime = assetExt.InspectReportItem.LocalLastUpdatedTime.HasValue ? assetExt.InspectReportItem.LocalLastUpdatedTime.Value : DateTime.MinValue;
                    }

                    // Each alert is copied into an AssetAlertItem and its description cut at the
                    // first line break. For example, "Low fuel\r\nCheck tank" has "\r\n" at index
                    // 8 and becomes "Low fuel".
                    if (assetExt.Alerts != null)
                    {
                        var alerts = new List<AssetAlertItem>();
                        foreach (AssetAlertsInfo p in assetExt.Alerts)
                        {
                            AssetAlertItem item = new AssetAlertItem();
                            Helper.CloneProperty(item, p);
                            // Both tests use > 0, so a break at position 0 is left in place:
                            // "\nText" is not cut. A null Description throws here and sends the
                            // whole call to the catch block.
                            if (item.Description.IndexOf("\r\n") > 0)
                                item.Description = item.Description.Substring(0, item.Description.IndexOf("\r\n"));
                            // The second test catches bare "\n" breaks. After a "\r\n" cut no "\n"
                            // remains, so this check then changes nothing.
                            if (item.Description.IndexOf("\n") > 0)
                                item.Description = item.Description.Substring(0, item.Description.IndexOf("\n"));

                            alerts.Add(item);
                        }
                        assetExt.AlertItems = alerts.ToArray();
                    }

                    // PM plans are copied one by one into PMPlanItems. The original PMPlanInfos
                    // array stays on the object and is serialized too.
                    if (assetExt.PMPlanInfos != null)
                    {
                        var pMPlanItems = new List<AssetPMPlanItem>();
                        foreach (AssetPMPlanInfo p in assetExt.PMPlanInfos)
                        {
                            AssetPMPlanItem item = new AssetPMPlanItem();
                            Helper.CloneProperty(item, p);
                            pMPlanItems.Add(item);
                        }
                        assetExt.PMPlanItems = pMPlanItems.ToArray();
                    }

                    // The maintenance record is copied into a new MaintenanceRecordItem only when
                    // the service supplied one; otherwise that field keeps its default.
                    if (assetExt.AssetMaintenanceRecord != null)
                    {
                        assetExt.MaintenanceRecordItem = new AssetMaintenanceRecordItem();
                        Helper.CloneProperty(assetExt.MaintenanceRecordItem, assetExt.AssetMaintenanceRecord);
                    }

                    // Dealer sites never receive an inspection report. This runs after the
                    // conversion above, so the field is null in the output whatever the service
                    // returned.
                    if (SystemParams.IsDealer)
                        assetExt.InspectReportItem = null;

                    return assetExt;
                }
                else
                    return new AssetSummaryItem();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetAssetExtInfo", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        #endregion

        #region 租赁

        /// <summary>
        /// 查询设备租赁信息列表
        /// </summary>
        /// <returns>设备租赁信息列表</returns>
        private object SearchRentals()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();

                if (session != null)
                {
                    // ClientData holds company ID, asset ID, start date, end date and machine ID,
                    // in that order; all five pieces must be present.
                    string[] clientData = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string assetid = HttpUtility.HtmlDecode(clientData[1]);
                    string starttime = HttpUtility.HtmlDecode(clientData[2]);
                    string endtime = HttpUtility.HtmlDecode(clientData[3]);
                    string machineid = HttpUtility.HtmlDecode(clientData[4]);

                    if (string.IsNullOrEmpty(companyID))
                        companyID = SystemParams.CompanyID;
                    if (string.IsNullOrWhiteSpace(companyID))
                        if (SystemParams.IsDealer)
                            return new MachineRentalInfo[] { };

                    AssetQueryClient client = this.CreateClient<AssetQueryClient>(companyID);
                    // Rentals are fetched for the asset and the current user's UID. Every filter
                    // below is applied in memory to that list.
                    AssetRentalInfo[] rentals = client.GetAssetRentals(companyID, assetid, session.User.UID);

                    // A null service result becomes an empty array, so the client always receives
                    // a JSON array on this path.
                    if (rentals == null)
                        return new MachineRentalInfo[] { };

                    #region 按照条件进行筛选
                    List<MachineRentalInfo> result = new List<MachineRentalInfo>();
                    foreach (AssetRentalInfo item in rentals)
                    {
                        MachineRentalInfo rtitem = new MachineRentalInfo();
                        Helper.CloneProperty(rtitem, item);
                        // RentalRate is set explicitly through Convert.ToDecimal after the
                        // property copy, so the item carries a decimal rate.
                        rtitem.RentalRate = Convert.ToDecimal(item.RentalRate);
                        result.Add(rtitem);
                    }

                    // The machine filter keeps only rentals for that machine ID. Convert.ToInt64
                    // runs inside the lambda for each item, so a non-numeric ID throws only when
                    // there is at least one rental.
                    if (!string.IsNullOrWhiteSpace(machineid))
                        result = result.Where(m => m.MachineID == Convert.ToInt64(machineid)).ToList();
                    if (!string.IsNullOrWhiteSpace(starttime))
                    {
                        // Convert.ToDateTime parses with the server's current culture, so the
                        // client's date format must match it.
                        DateTime startdate = Convert.ToDateTime(starttime);
                        result = result.Where(m => m.RentalDate >= startdate).ToList();
                    }
                    if (!string.IsNullOrWhiteSpace(endtime))
                    {
                        DateTime end = Convert.ToDateTime(endtime);
                        // The end bound is made inclusive of its whole day: a date-only value D
                        // becomes D 23:59:59. If the value carries a time, say 14:00, the bound
                        // becomes 13:59:59 on the next day.
                        end = end.AddDays(1);
                        DateTime enddate = end.AddSeconds(-1);
                        result = result.Where(m => m.RentalDate <= enddate).ToList();
                    }
                    #endregion

                    // Results are ordered by rental date, oldest first. The ordered sequence is
                    // enumerated when ProcessRequest serializes it.
                    return result.OrderBy(m => m.RentalDate);
                }
                else
                    return new MachineRentalInfo[] { };
            }
            catch (Exception ex)
            {
                // Unlike the asset handlers, this catch does not log; it only returns the message,
                // so rental failures leave no log entry.
                return ex.Message;
            }
        }
        #endregion
        #endregion
    }
}
