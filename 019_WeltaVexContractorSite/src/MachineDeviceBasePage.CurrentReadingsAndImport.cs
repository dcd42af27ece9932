/*
 * Serves the page's data requests for an asset's current readings, engine-hours corrections,
 * primary data-source changes and spreadsheet device import. Each handler reads the posted
 * "ClientData" value, either as HTML-decoded JSON or as a 'ª'-separated pair. When no customer ID
 * is given, it uses SystemParams.CompanyID, then calls a fleet service client created for that
 * customer. Service records are copied into site info types with Helper.CloneProperty. Handlers
 * never throw: they return an array, a status word or code, or a caught exception's message.
 * Writes need the AssetEditRequestCorrectionData write right unless the user is a Foresight user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Device;
using WeltaVex.Contractor.Assets;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.ExportExcel;
using UserTypes = Zenlanix.Fleet.Services.User.UserTypes;

namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage : ContractorBasePage
    {
        #region EngineHours
        /// <summary>
        /// Previews how an entered engine-hours value would change the OEMDD2 hour history without
        /// saving it. The client sends a local date plus its offset in minutes, and each returned
        /// row gets a local time rebuilt with that same offset.
        /// </summary>
        private object GetOEMDD2EngineHoursHistoryPreview()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo item = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    // Turns the client's local time into UTC by subtracting the offset; for
                    // example 10:00 with OffsetMinute -300 becomes 15:00 UTC.
                    DateTime UtcEngineHoursDate = item.EngineHoursDate.AddMinutes(-item.OffsetMinute);

                    // An empty or null service result gives an empty array rather than null, so
                    // the client always receives a list.
                    OEMDD2HourInfo[] rv = CreateClient<AssetDataAdjustClient>(item.CustomerID).GetOEMDD2HourHistoryPreview(item.CustomerID, item.AssetID,
                       item.EngineHours, "Hour", UtcEngineHoursDate);
                    if (rv == null || rv.Length == 0)
                        return new OEMDD2EngineHoursInfo[0];
                    List<OEMDD2EngineHoursInfo> collection = new List<OEMDD2EngineHoursInfo>();
                    foreach (var f in rv)
                    {
                        OEMDD2EngineHoursInfo machine = new OEMDD2EngineHoursInfo();
                        Helper.CloneProperty(machine, f);
                        // Reverses the earlier conversion: a row at 15:00 UTC with OffsetMinute
                        // -300 shows 10:00 local, the time the user typed.
                        machine.AsofTimeLocal = machine.AsofTime.AddMinutes(item.OffsetMinute);
                        // Raw and calculated hours are rounded to two decimals, so 1234.5678
                        // becomes 1234.57; Math.Round uses banker's rounding at exact midpoints,
                        // so 0.125 becomes 0.12.
                        machine.Raw = Math.Round(machine.Raw, 2);
                        machine.Calculated = Math.Round(machine.Calculated, 2);
                        collection.Add(machine);
                    }
                    return collection.ToArray();
                }
                return new PedigreeEngineHoursInfo[0];
            }
            catch (Exception ex)
            {
                // Any exception, such as one from unreadable or missing ClientData, is returned as
                // its message text in place of an array.
                return ex.Message;
            }
        }
        /// <summary>
        /// Saves an engine-hours correction for one data source of an asset. The service receives
        /// both a user-time and a UTC form of the same moment.
        /// </summary>
        private object SaveAdjustEngineHours()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo item = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    DateTime UtcEngineHoursDate = item.EngineHoursDate.AddMinutes(-item.OffsetMinute);
                    // The UTC time is converted into the logged-in user's configured time zone,
                    // which may differ from the browser offset the client sent. So the user-time
                    // date passed on need not equal the typed value.
                    DateTime EngineHoursDate = SystemParams.ConvertToUserTimeFromUtc(session.User, UtcEngineHoursDate);
                    // Foresight users skip the right check entirely. Other users need write access
                    // to AssetEditRequestCorrectionData, checked against the site company rather
                    // than item.CustomerID.
                    bool hasAssetEditRequestCorrectionDataRight = false;
                    if (!session.User.IsForesightUser)
                        hasAssetEditRequestCorrectionDataRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                    if (session.User.IsForesightUser || hasAssetEditRequestCorrectionDataRight)
                        CreateClient<AssetDataAdjustClient>(item.CustomerID).AdjustEngineHours(item.CustomerID, item.AssetID, item.DataSource, EngineHoursDate, UtcEngineHoursDate, item.EngineHours, item.Notes, session.User.UID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region Manually Input
        /// <summary>
        /// Records a manually entered engine-hours reading under the same permission rule as
        /// SaveAdjustEngineHours. Only the UTC time is sent, with the acting user's UID.
        /// </summary>
        private object AddManuallyInputEngineHours()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo item = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    DateTime UtcEngineHoursDate = item.EngineHoursDate.AddMinutes(-item.OffsetMinute);
                    bool hasAssetEditRequestCorrectionDataRight = false;
                    if (!session.User.IsForesightUser)
                        hasAssetEditRequestCorrectionDataRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                    if (session.User.IsForesightUser || hasAssetEditRequestCorrectionDataRight)
                        CreateClient<AssetDataAdjustClient>(item.CustomerID).AddManuallyInputEngineHours(item.CustomerID, item.AssetID, session.User.UID, item.EngineHours, UtcEngineHoursDate, item.Notes);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion
        #region Location      
        /// <summary>
        /// Returns the asset's current location records. Here ClientData is not JSON but a customer
        /// ID and an asset ID joined by 'ª', and each part is HTML-decoded on its own.
        /// </summary>
        private object GetAssetCurrentLocation()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    // A ClientData without the separator leaves strs with a single element, so
                    // strs[1] throws and the caught message is returned.
                    string[] strs = Request.Form["ClientData"].Split('ª');
                    string customerID = HttpUtility.HtmlDecode(strs[0]);
                    string assetID = HttpUtility.HtmlDecode(strs[1]);

                    if (string.IsNullOrEmpty(customerID))
                        customerID = SystemParams.CompanyID;
                    // Convert.ToInt64 throws on a non-numeric asset ID, which also ends in the
                    // message reply. An empty or null result becomes an empty LocationInfo array.
                    AssetLocationInfo[] location = CreateClient<AssetQueryClient>(customerID).GetAssetCurrentLocation(customerID, Convert.ToInt64(assetID));
                    if (location == null || location.Length == 0)
                        return new LocationInfo[0];
                    List<LocationInfo> collection = new List<LocationInfo>();
                    foreach (var f in location)
                    {
                        LocationInfo machine = new LocationInfo();
                        Helper.CloneProperty(machine, f);
                        collection.Add(machine);
                    }
                    return collection.ToArray();
                }
                return new LocationInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region Idle Hours
        /// <summary>
        /// Uses the same request shape and copying as GetAssetCurrentLocation, but for idle-hours
        /// records mapped into IdlehoursInfo.
        /// </summary>
        private object GetAssetCurrentIdleHours()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string[] strs = Request.Form["ClientData"].Split('ª');
                    string customerID = HttpUtility.HtmlDecode(strs[0]);
                    string assetID = HttpUtility.HtmlDecode(strs[1]);
                    if (string.IsNullOrEmpty(customerID))
                        customerID = SystemParams.CompanyID;
                    AssetIdlehoursInfo[] location = CreateClient<AssetQueryClient>(customerID).GetAssetCurrentIdleHours(customerID, Convert.ToInt64(assetID));

                    if (location == null || location.Length == 0)
                        return new IdlehoursInfo[0];
                    List<IdlehoursInfo> collection = new List<IdlehoursInfo>();
                    foreach (var f in location)
                    {
                        IdlehoursInfo machine = new IdlehoursInfo();
                        Helper.CloneProperty(machine, f);
                        collection.Add(machine);
                    }
                    return collection.ToArray();
                }
                return new IdlehoursInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region Fuel Used
        /// <summary>
        /// Current fuel-used records, parsed from the same 'ª'-separated pair and copied one to one
        /// into FuelusedInfo.
        /// </summary>
        private object GetAssetCurrentFuelUsed()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string[] strs = Request.Form["ClientData"].Split('ª');
                    string customerID = HttpUtility.HtmlDecode(strs[0]);
                    string assetID = HttpUtility.HtmlDecode(strs[1]);
                    if (string.IsNullOrEmpty(customerID))
                        customerID = SystemParams.CompanyID;
                    AssetFuelusedInfo[] location = CreateClient<AssetQueryClient>(customerID).GetAssetCurrentFuelUsed(customerID, Convert.ToInt64(assetID));
                    if (location == null || location.Length == 0)
                        return new FuelusedInfo[0];
                    List<FuelusedInfo> collection = new List<FuelusedInfo>();
                    foreach (var f in location)
                    {
                        FuelusedInfo item = new FuelusedInfo();
                        Helper.CloneProperty(item, f);
                        collection.Add(item);
                    }
                    return collection.ToArray();
                }
                return new FuelusedInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Fuel-remaining records come from AssetDataAdjustClient rather than AssetQueryClient, and
        /// are returned in the same FuelusedInfo shape as fuel used.
        /// </summary>
        private object GetAssetCurrentFuelRemaining()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string[] strs = Request.Form["ClientData"].Split('ª');
                    string customerID = HttpUtility.HtmlDecode(strs[0]);
                    string assetID = HttpUtility.HtmlDecode(strs[1]);
                    if (string.IsNullOrEmpty(customerID))
                        customerID = SystemParams.CompanyID;
                    AssetFuelusedInfo[] location = CreateClient<AssetDataAdjustClient>(customerID).GetAssetCurrentFuelRemaining(customerID, Convert.ToInt64(assetID), false);
                    if (location == null || location.Length == 0)
                        return new FuelusedInfo[0];
                    List<FuelusedInfo> collection = new List<FuelusedInfo>();
                    foreach (var f in location)
                    {
                        FuelusedInfo item = new FuelusedInfo();
                        Helper.CloneProperty(item, f);
                        // PercentText is set straight from the service record after the general
                        // property copy, so the reply carries the service's value.
                        item.PercentText = f.PercentText;
                        collection.Add(item);
                    }
                    return collection.ToArray();
                }
                return new FuelusedInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region Primary Data Source
        /// <summary>
        /// Switches which data source and sub-source count as primary for one reading series of an
        /// asset. Type picks the series: 0 odometer, 1 engine hours, 2 location, 3 idle hours, 4
        /// fuel used, 5 fuel remaining.
        /// </summary>
        private object ChangePrimaryDataSource()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    PrimaryDataSourceInfo item = JsonConvert.DeserializeObject<PrimaryDataSourceInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    bool hasAssetEditRequestCorrectionDataRight = false;
                    if (!session.User.IsForesightUser)
                        hasAssetEditRequestCorrectionDataRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                    // A Type outside 0 to 5 matches no branch, so no service call is made.
                    if (session.User.IsForesightUser || hasAssetEditRequestCorrectionDataRight)
                    {
                        if (item.Type == 0)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeOdometerPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                        else if (item.Type == 1)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeEngineHoursPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                        else if (item.Type == 2)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeLocationPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                        else if (item.Type == 3)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeIdlehoursPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                        else if (item.Type == 4)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeFuelUsedPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                        else if (item.Type == 5)
                        {
                            CreateClient<AssetDataAdjustClient>(item.CustomerID).
                                ChangeFuelRemainingPrimaryDataSource(item.CustomerID, item.AssetID, item.DataSource, item.SubSource, item.Notes, session.User.UID);
                        }
                    }
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Builds the machine-detail workspace URL. ClientData must be a JSON array of exactly two
        /// strings. The reply is a two-element array holding the menu item ID as text and then the
        /// URL, or an empty string for any other array length.
        /// </summary>
        private object GetMachineDetailURL()
        {
            string strmodel = this.Context.Request.Params["ClientData"];

            string[] strs = JsonConvert.DeserializeObject<string[]>(strmodel);
            if (strs.Length == 2)
            {
                int menu_item_id = 0;
                string url = MachineDetailWorkspace.GenerateMachineDetailWSPURL(strs[0], strs[1], out menu_item_id);
                return new[] { menu_item_id.ToString(), url };
            }
            return "";
        }


        /// <summary>
        /// Returns the time-zone list to logged-in users. Without a session, the thrown "not
        /// login." is caught below and sent back as that text.
        /// </summary>
        private object GetTimeZones()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    return SystemParams.GetTimeZones();
                }

                throw new Exception("not login.");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #region Adjust

        /// <summary>
        /// Checks the odometer date against the primary odometer's time range.
        /// </summary>
        /// <returns>
        /// true: no primary odometer; 0: valid; 1: earlier than the minimum time; 2: later than the maximum or current time
        /// </returns>
        private object CheckOdometerMinnimumTime()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustOdometerInfo item = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    // The date is made UTC the same way as for engine hours, so it can be compared
                    // with the service's as-of times and DateTime.UtcNow.
                    DateTime OdometerDate = item.OdometerDate.AddMinutes(-item.OffsetMinute);//UTC
                    // Only the odometer record flagged IsPrimary is checked. If none is primary,
                    // true is returned and the date is not range-checked at all.
                    AssetOdometerInfo odo = CreateClient<AssetQueryClient>(item.CustomerID).GetAssetCurrentOdometer(item.CustomerID, item.AssetID).FirstOrDefault(m => m.IsPrimary);//query primary odometer
                    if (odo == null)
                        return true;
                    AssetDataAdjustClient server = CreateClient<AssetDataAdjustClient>(item.CustomerID);
                    // Both bounds are read for the primary record's own data source and
                    // sub-source, not for whatever source the client sent.
                    DateTime MinimumAsofTime = server.GetAssetOdometerMinimumAsofTime(item.CustomerID, item.AssetID, odo.DataSource, odo.SubSource, false);//primary odometer
                    DateTime MaximumAsofTime = server.GetAssetOdometerMaximumAsofTime(item.CustomerID, item.AssetID, odo.DataSource, odo.SubSource, false);//primary odometer
                    // A date equal to the minimum passes. The upper bound allows one minute of
                    // slack: with a maximum of 12:00 UTC, 12:00:40 returns 0 while 12:01:30
                    // returns 2. Any date later than the current UTC time also returns 2.
                    if (OdometerDate < MinimumAsofTime)
                        return 1;
                    //time must less than current time.
                    if (OdometerDate > MaximumAsofTime.AddMinutes(1) || OdometerDate > DateTime.UtcNow)
                        return 2;
                    return 0;
                }
                throw new Exception("not login.");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Checks the engine hours date against the primary engine hours' time range.
        /// </summary>
        /// <returns>
        /// true: no primary engine hours; 0: valid; 1: earlier than the minimum time; 2: later than the maximum or current time
        /// </returns>
        private object CheckEngineHourMinimumTime()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo item = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientData);
                    if (string.IsNullOrEmpty(item.CustomerID))
                        item.CustomerID = SystemParams.CompanyID;
                    DateTime EngineHoursDate = item.EngineHoursDate.AddMinutes(-item.OffsetMinute);//UTC
                    // Mirrors the odometer check for engine hours; the variable odo here holds the
                    // primary engine-hours record, and no primary record returns true.
                    AssetEngineHoursInfo odo = CreateClient<AssetQueryClient>(item.CustomerID).GetAssetCurrentEngineHours(item.CustomerID, item.AssetID).FirstOrDefault(m => m.IsPrimary);//query primary engine hours
                    if (odo == null)
                        return true;
                    AssetDataAdjustClient server = CreateClient<AssetDataAdjustClient>(item.CustomerID);
                    DateTime MinimumAsofTime = server.GetAssetEngineHourMinimumAsofTime(item.CustomerID, item.AssetID, odo.DataSource, odo.SubSource, false);//primary engine hours
                    DateTime MaximumAsofTime = server.GetAssetEngineHourMaximumAsofTime(item.CustomerID, item.AssetID, odo.DataSource, odo.SubSource, false);//primary engine hours
                    // Uses the same bounds as the odometer check: before the minimum gives 1, more
                    // than one minute past the maximum or later than now gives 2, and anything
                    // else gives 0.
                    if (EngineHoursDate < MinimumAsofTime)
                        return 1;
                    //time must less than current time.
                    if (EngineHoursDate > MaximumAsofTime.AddMinutes(1) || EngineHoursDate > DateTime.UtcNow)
                        return 2;
                    return 0;
                }
                throw new Exception("not login.");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        /// <summary>
        /// Reports whether the user has write access to AssetEditRequestCorrectionData. Unlike the
        /// save handlers, Foresight users get no exemption here, and a missing session gives false.
        /// </summary>
        private object GetUserPermission()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                bool hasRight = false;
                if (session != null)
                {
                    //Right User: Write
                    hasRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                }
                return hasRight;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Whether the device has data
        /// </summary>
        /// <returns></returns>
        private object CalampDeviceHasData()
        {
            try
            {
                // A missing user and any exception both yield true, so a failed lookup answers the
                // same as a device that has data.
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientData = Request.Params["ClientData"];
                    // ClientData is a JSON array. The first element is the contractor ID, and an
                    // empty one falls back to the site company. The second element is passed on as
                    // given.
                    string[] strs = JsonConvert.DeserializeObject<string[]>(clientData);
                    string contractorid = strs[0];
                    if (string.IsNullOrEmpty(contractorid))
                        contractorid = SystemParams.CompanyID;
                    return CreateClient<DeviceProvider>().CalampDeviceHasData(contractorid, strs[1]);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Passes the decoded ClientData unchanged to the device provider. No user, or any error,
        /// gives an empty string.
        /// </summary>
        private object GetCalampDeviceSNInfo()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string input = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    return CreateClient<DeviceProvider>()._GetCalampDeviceSN(input);
                }
                return "";
            }
            catch
            {
                return "";

            }
        }



        /// <summary>
        /// Column headers of the uploaded machine import file
        /// </summary>
        /// <returns>the column headers</returns>
        private object GetImportMachineColumns()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    HttpPostedFile file = null;
                    byte[] bufferfILE = null;

                    // the file data attached to Request.Files
                    if (Request.Files.Count > 0)
                    {
                        // Only the first uploaded file is read, however many are posted. With no
                        // file, no headers or no session, an empty string array is returned.
                        file = Request.Files[0];
                        bufferfILE = ConvertFile2bytes(file);
                    }
                    if (bufferfILE != null)
                    {
                        ImportFromExcel im = new ImportFromExcel();
                        // The header row is returned only when it has at least one column.
                        // Otherwise the method falls through to the empty array.
                        string[] column = im.LoadExcelColumnHead(bufferfILE, 1);
                        if (column != null && column.Length > 0)
                            return column;
                    }
                }
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Column headers of the uploaded device import file
        /// </summary>
        /// <returns>the column headers</returns>
        private object GetImportDevicesColumns()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    HttpPostedFile file = null;
                    byte[] bufferfILE = null;

                    // the file data attached to Request.Files
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        bufferfILE = ConvertFile2bytes(file);
                    }
                    if (bufferfILE != null)
                    {
                        ImportFromExcel im = new ImportFromExcel();
                        // Header loading is identical to GetImportMachineColumns: the first posted
                        // file is read with the same LoadExcelColumnHead call.
                        string[] column = im.LoadExcelColumnHead(bufferfILE, 1);
                        if (column != null && column.Length > 0)
                            return column;
                    }
                }
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Imports or previews devices from an uploaded spreadsheet. With Get true, every converted
        /// row is returned in ImportResult.Datas for review. With Get false, rows are saved, Datas
        /// holds only rows that could not be saved, and Count holds how many succeeded. The reply
        /// is the ImportResult serialized to a JSON string, except 0 when the write right is
        /// missing and a message text on an outer exception.
        /// </summary>
        private object ImportDevices()
        {
            try
            {
                int count = 0;
                LoginSession session = GetCurrentLoginSession();
                var res = new ImportResult();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    string contractorid = HttpUtility.HtmlDecode(Request.Form["ContractorID"]);
                    // Convert.ToBoolean accepts "true" or "false" in any letter case. A missing
                    // Get field turns into false and so means import, while any other text throws
                    // into the outer catch.
                    bool get = Convert.ToBoolean(HttpUtility.HtmlDecode(Request.Form["Get"]));
                    // SelectedData is a comma-separated list lined up with the spreadsheet rows.
                    // An entry of exactly "false" marks its row to skip during import.
                    string selectedData = HttpUtility.HtmlDecode(Request.Form["SelectedData"]);
                    // ClientData holds the key-value pairs handed to ConvertToDeviceItem together
                    // with each row.
                    StringKeyValue[] propertys = JsonConvert.DeserializeObject<StringKeyValue[]>(clientData);

                    HttpPostedFile file = null;
                    byte[] bufferfILE = null;

                    // the file data attached to Request.Files
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        bufferfILE = ConvertFile2bytes(file);
                    }

                    if (bufferfILE != null)
                    {
                        // The DeviceManagement write right is checked only once a file is present.
                        // Without the right, the number 0 is returned instead of the JSON result.
                        if (!CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.DeviceManagement, Permissions.Write))
                            return 0;

                        ImportFromExcel im = new ImportFromExcel();
                        DataTable resultData = im.LoadExcelData(bufferfILE, 1);

                        var customerid = string.Empty;
                        // Dealer sites import into the contractor named in the form. Other sites
                        // always use their own company ID, whatever ContractorID says.
                        if (SystemParams.IsDealer)
                        {
                            customerid = contractorid;
                        }
                        else
                        {
                            customerid = SystemParams.CompanyID;
                        }
                        var server = CreateClient<AssetDataAdjustClient>(customerid);
                        if (resultData != null && resultData.Rows.Count > 0)
                        {
                            List<string> datas = new List<string>();
                            if (!string.IsNullOrEmpty(selectedData))
                            {
                                string[] str = selectedData.Split(',');
                                datas = str.ToList();
                            }
                            // index walks the rows in step with datas and is advanced in both
                            // branches, so entry n always belongs to row n.
                            int index = 0;
                            foreach (DataRow row in resultData.Rows)
                            {
                                // A row is skipped only when importing, a selection list exists,
                                // it has an entry at this position, and that entry is "false". For
                                // example, with SelectedData "true,false" and three rows, row 2 is
                                // skipped while rows 1 and 3 are imported, since row 3 has no
                                // entry.
                                if (!get && datas.Count > 0 && datas.Count >= index + 1 && datas[index] == "false")
                                    index++;
                                else
                                {
                                    //only get import item wrong log
                                    index++;
                                    DeviceItem item = null;
                                    try
                                    {
                                        // The last argument is true only for users of type
                                        // Install.
                                        item = ConvertToDeviceItem(row, propertys, server, customerid, session.User.UserType == UserTypes.Install);
                                        if (!get)
                                        {
                                            // Rows lacking a serial number or source are reported
                                            // back rather than saved. This check runs before the
                                            // ATU-RB-8 rule, so such rows still need some source
                                            // in the file.
                                            if (string.IsNullOrEmpty(item.SerialNumber) || string.IsNullOrEmpty(item.Source))
                                            {
                                                res.Datas.Add(item);
                                                continue;
                                            }
                                            // The ATU-RB-8 device type forces the source to
                                            // DigitalMatter, whatever the file said.
                                            if (item.DeviceType == "ATU-RB-8")
                                                item.Source = "DigitalMatter";
                                            // NimbeLink and DigitalMatter sources, matched
                                            // ignoring case, must carry a device type, or the row
                                            // is reported back unsaved.
                                            if (new string[] { "nimbelink", "digitalmatter" }.Contains(item.Source, StringComparer.OrdinalIgnoreCase) && string.IsNullOrEmpty(item.DeviceType))
                                            {
                                                res.Datas.Add(item);
                                                continue;
                                            }
                                            item.ContractorID = customerid;
                                            // customerid is normally set, but a blank dealer
                                            // ContractorID would leave it empty, so the site
                                            // company is used for the device record.
                                            if (string.IsNullOrWhiteSpace(item.ContractorID))
                                                item.ContractorID = SystemParams.CompanyID;
                                            DeviceInfo di = new DeviceInfo();
                                            Helper.CloneProperty(di, item);
                                            // Pairing data is copied into di only for a paired
                                            // asset with a positive ID.
                                            if (item.PairedAsset != null && item.PairedAsset.Id > 0)
                                                di.PairedAsset = new PairedAssetInfo() { Id = item.PairedAsset.Id, VIN = item.PairedAsset.VIN };
                                            DeviceProvider server1 = CreateClient<DeviceProvider>(item.ContractorID);
                                            // Devices are matched by source and serial number
                                            // within the contractor. A match is updated in place,
                                            // keeping its ID and alternative serial number;
                                            // anything else is added as a new device.
                                            DeviceInfo di1 = server1.GetDevicesBySN(item.ContractorID, di.Source, di.SerialNumber);
                                            if (di1 != null && di1.Id > 0)
                                            {
                                                di.Id = di1.Id;
                                                di.AlternativeSerialNumber = di1.AlternativeSerialNumber;
                                                server1.UpdateDevice(item.ContractorID, di);
                                            }
                                            else
                                                di = server1.AddNewDevice(item.ContractorID, di);

                                            DevicePairingInfo pair = new DevicePairingInfo();
                                            pair.Notes = item.Notes;
                                            // Only Install users pass the row's installer name and
                                            // installation flag. For everyone else the flag is
                                            // forced to false.
                                            if (session.User.UserType == UserTypes.Install)
                                            {
                                                pair.InstallerName = item.Installer;
                                                pair.FIInstalltion = item.FIInstalltion;
                                            }
                                            else
                                            {
                                                pair.FIInstalltion = false;
                                            }
                                            if (item.PairedAsset != null && item.PairedAsset.Id > 0)
                                                server1.PairAsset(item.ContractorID, di.Id, item.PairedAsset.Id, pair);
                                            // count grows for every row that got this far without
                                            // an exception, whether or not it was paired.
                                            count++;
                                        }
                                        else
                                        {
                                            res.Datas.Add(item);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // A failing row is reported only if it had been converted.
                                        // An error inside ConvertToDeviceItem leaves item null, so
                                        // that row appears neither in Datas nor in Count.
                                        if (item != null)
                                        {
                                            res.Datas.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!get)
                    {
                        // Count is left at its default in preview mode, where Datas alone carries
                        // the result.
                        res.Count = count;
                    }
                }
                return JsonConvert.SerializeObject(res);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

    }
}
