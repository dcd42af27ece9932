/*
 * Answers AJAX calls from a single-asset view page. ProcessRequest reads the MethodName parameter,
 * runs the matching private handler, then writes the handler's result to the response as JSON and
 * ends the response. Most handlers split a 'ª'-separated ClientData form field whose first entry
 * is a company ID, which falls back to SystemParams.CompanyID when blank, and whose second entry
 * is an asset ID. They then call a fleet service client and copy the result into local view-model
 * classes that add formatted or computed fields. Many handlers catch their own exceptions and
 * return the message text, so the client can receive a JSON string where it expects an object.
 */
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Machines;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Base page for asset pages; a derived page calls ProcessRequest to serve its data requests,
    /// and the service clients and session come from ContractorBasePage.
    /// </summary>
    public class SingleAssetViewBasePage : ContractorBasePage
    {
        /// <summary>
        /// Picks one handler by MethodName and serializes what it returns. An unknown or absent
        /// MethodName leaves jsonData null, so the response body is the JSON literal null.
        /// </summary>
        protected void ProcessRequest(string method)
        {
            object jsonData = null;
            try
            {
                // Request.Params merges query string, form fields, cookies and server variables,
                // so MethodName may arrive by GET or POST.
                string methodName = this.Request.Params["MethodName"];
                if (methodName != null)
                {
                    // Upper-casing the name makes matching case-insensitive; "getPMInfo" and
                    // "GETPMINFO" both reach GetPMInfo.
                    switch (methodName.ToUpper())
                    {
                        case "GETASSETDETAILINFO":
                            jsonData = GetAssetDetailInfo();
                            break;
                        case "GETPMINFO":
                            jsonData = GetPMInfo();
                            break;
                        case "GETASSETRENTAL":
                            jsonData = GetAssetRental();
                            break;
                        case "GETASSETDETAILWORKSPACECONFIG":
                            jsonData = GetAssetDetailWorkspaceConfig();
                            break;
                        case "GETASSETONOFFTIMELINE":
                            jsonData = GetAssetOnOffTimeline();
                            break;
                        case "GETASSETSONOFFTIMELINE":
                            jsonData = GetAssetsOnOffTimeline();
                            break;

                        case "ISCALAMPPRIMARYLOCATION":
                            jsonData = IsCalampPrimaryLocation();
                            break;
                        case "GETASSETEXTINFO":
                            jsonData = GetAssetExtInfo();
                            break;
                        case "GETASSETMAPATTACHMENTS":
                            jsonData = GetAssetMapAttachments();
                            break;
                        case "GETNOWFORMATDATE":
                            jsonData = GetNowFormatDate();
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only exceptions that a handler does not catch itself reach this block, for
                // example from GetAssetMapAttachments or GetNowFormatDate. They are logged with
                // the full exception text and rethrown, so nothing is written to the response.
                SystemParams.WriteLog("error", "SingleAssetViewBasePage", ex.Message, ex.ToString());
                throw ex;
            }
            // Serialization sits outside the try block. Lazily evaluated handler results, such as
            // the timeline queries, actually run here, so their exceptions are neither logged nor
            // turned into messages.
            string result = JsonConvert.SerializeObject(jsonData);
            Response.Write(result);
            // Response.End stops the rest of the page pipeline so no page markup follows the JSON.
            Response.End();
        }

        /// <summary>
        /// JSON shape for GetAssetDetailInfo, filled by Helper.CloneProperty from the service's
        /// AssetDetailInfo. The nested attribute items use this page's own types so that their
        /// computed properties are serialized too.
        /// </summary>
        class AssetDetailItem
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public string Name2 { get; set; }
            public string VIN { get; set; }
            public int MakeID { get; set; }
            public int TypeID { get; set; }
            public int ModelID { get; set; }
            public string MakeName { get; set; }
            public string ModelName { get; set; }
            public string TypeName { get; set; }
            public int MakeYear { get; set; }
            public string Description { get; set; }
            public string AquisitionType { get; set; }
            public string CostCenter { get; set; }
            public DateTime? DateAddedUtc { get; set; }
            /// <summary>
            /// Nullable ToString gives an empty string when DateAddedUtc has no value, otherwise
            /// the date in the server's current culture format.
            /// </summary>
            public string DateAddedUtcStr
            {
                get
                {
                    return DateAddedUtc.ToString();
                }
            }
            public DateTime? DateAddedLocal { get; set; }
            public string DateAddedLocalStr
            {
                get
                {
                    return DateAddedLocal.ToString();
                }
            }
            public string GroupNames { get; set; }
            public string CurrentJobSiteNames { get; set; }
            public string LastForeman { get; set; }
            public string AssetIconUrl { get; set; }
            public string MapViewIconUrl { get; set; }
            public bool OnRoad { get; set; }
            public bool TelematicsEnabled { get; set; }
            public double? FuelLevel { get; set; }
            public string CurrentOperator { get; set; }
            public AssetShareStatus ShareStatus { get; set; }
            public AssetAddressItem CurrentLocation { get; set; }
            public AssetEngineHoursItem CurrentHours { get; set; }
            public AssetIdlehoursItem CurrentIdleHours { get; set; }
            public AssetOdometerItem CurrentOdometer { get; set; }
            /// <summary>
            /// Falls back through Name2, Name, VIN and then ID, skipping blank or whitespace
            /// values. For example, Name2 " " and Name "Loader 7" give "Loader 7", and if all three
            /// strings are blank with ID 42 the result is "42".
            /// </summary>
            public string DisplayName
            {
                get
                {

                    string displayname = this.Name2;
                    if (string.IsNullOrWhiteSpace(displayname)) displayname = this.Name;
                    if (string.IsNullOrWhiteSpace(displayname)) displayname = this.VIN;
                    if (string.IsNullOrWhiteSpace(displayname)) displayname = this.ID.ToString();
                    return displayname;
                }
            }
            public AssetMoveStatus MoveStatus { get; set; }
        }

        /// <summary>
        /// Adds short-date strings to an inspection report. DateTime.MinValue marks a missing time
        /// and becomes "", and GetAssetExtInfo sets the times to MinValue when the local times are
        /// null.
        /// </summary>
        public class InspectReportInfo : Zenlanix.Fleet.Services.Inspection.InspectReportItem
        {
            public string CommitTimeStr
            {
                get
                {
                    if (this.CommitTime == DateTime.MinValue) return "";
                    // The "M/d/yyyy" format has no zero padding on month or day, so the first day
                    // of the first month prints as 1/1 followed by the year.
                    return this.CommitTime.ToString("M/d/yyyy");
                }
            }
            public string LastUpdatedTimeStr
            {
                get
                {
                    if (this.LastUpdatedTime == DateTime.MinValue) return "";
                    return this.LastUpdatedTime.ToString("M/d/yyyy");
                }
            }
        }
        /// <summary>
        /// Shared timestamp and source fields for the asset readings (location, engine hours, idle
        /// hours, odometer). AsofTime is compared against UTC now and AsofTimeLocal against
        /// server-local now.
        /// </summary>
        class AssetAttributeItemBase
        {
            public long AssetID { get; set; }
            public DateTime AsofTime { get; set; }
            public string AsofTimeStr
            {
                get
                {
                    // Times earlier than Helper.DBMinDateTime are treated as unset and shown as an
                    // empty string.
                    return AsofTime < Helper.DBMinDateTime ? "" : AsofTime.ToString();
                }
            }
            public DateTime AsofTimeLocal { get; set; }
            public string AsofTimeLocalStr
            {
                get
                {
                    return AsofTimeLocal < Helper.DBMinDateTime ? "" : AsofTimeLocal.ToString();
                }
            }
            public bool AsofTimeOverdue
            {
                get
                {
                    // True when the reading is more than three days older than UTC now. For
                    // example, a reading taken four days ago is overdue. An unset MinValue time
                    // also counts as overdue here.
                    return AsofTime < DateTime.Now.ToUniversalTime().AddDays(-3);
                }
            }
            public string DataSource { get; set; }
            public string SubSource { get; set; }
            public string DataSourceName { get; set; }
            public bool IsRed
            {
                get
                {
                    bool isred = false;
                    // Unlike AsofTimeOverdue, this check skips DateTime.MinValue, so a reading
                    // with no local time is never flagged red. It also uses the server's local
                    // clock rather than UTC.
                    if (this.AsofTimeLocal != DateTime.MinValue && this.AsofTimeLocal < DateTime.Now.AddDays(-3))
                    {
                        isred = true;
                    }
                    return isred;
                }
            }
        }
        /// <summary>
        /// Location reading copied from the service's current-location object; only properties that
        /// CloneProperty can match by name receive values.
        /// </summary>
        class AssetAddressItem : AssetAttributeItemBase
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string Street { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string PostalCode { get; set; }
            public string Country { get; set; }
            public bool IsPrimary { get; set; }
            public string Address { get; set; }
            public string EventType { get; set; }
            public string SpeedLimitUnits { get; set; }
            public string SpeedUnits { get; set; }
            public int Heading { get; set; }
            public double PostedSpeedLimit { get; set; }
            public double Speed { get; set; }
            public string MsgUID { get; set; }
        }
        /// <summary>
        /// Engine hours reading. Hours is stored as given, while Corrected is normalized.
        /// </summary>
        class AssetEngineHoursItem : AssetAttributeItemBase
        {
            public double Hours { get; set; }
            private double _Corrected;
            public double Corrected
            {
                get { return _Corrected; }
                set
                {
                    // Negative corrected hours are clamped to 0, and the value is then rounded to
                    // two decimals, so -5 becomes 0 and 1234.567 becomes 1234.57.
                    value = value > 0 ? value : 0;
                    _Corrected = Math.Round(value, 2);
                }
            }
            public bool IsPrimary { get; set; }
        }
        /// <summary>
        /// Idle hours reading; the Hours setter clamps negatives to 0 and rounds to two decimals,
        /// the same as engine hours.
        /// </summary>
        class AssetIdlehoursItem : AssetAttributeItemBase
        {
            private double _Hours;
            public double Hours
            {
                get { return _Hours; }
                set
                {
                    value = value > 0 ? value : 0;
                    _Hours = Math.Round(value, 2);
                }
            }
            public bool IsPrimary { get; set; }
        }
        /// <summary>
        /// Odometer reading with its unit of measure in UOM. Both the raw and corrected values are
        /// clamped at 0 and rounded to two decimals on assignment.
        /// </summary>
        class AssetOdometerItem : AssetAttributeItemBase
        {
            private double _Odometer;
            private double _Corrected;
            public string UOM { get; set; }
            public double Odometer
            {
                get { return _Odometer; }
                set
                {
                    value = value > 0 ? value : 0;
                    _Odometer = Math.Round(value, 2);
                }
            }
            public double Corrected
            {
                get { return _Corrected; }
                set
                {
                    value = value > 0 ? value : 0;
                    _Corrected = Math.Round(value, 2);
                }
            }
            public bool IsPrimary { get; set; }
        }
        /// <summary>
        /// Result of GetPMInfo: schedule names joined into one display string, plus the alert
        /// messages as returned by the service.
        /// </summary>
        class PMInfo
        {
            public string ScheduleNames { get; set; }
            public string[] AlertMessages { get; set; }
        }

        /// <summary>
        /// Returns an AssetDetailItem for the requested asset. Without a login session it returns
        /// an empty item, and on any exception it returns the exception message instead.
        /// </summary>
        private object GetAssetDetailInfo()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();
                if (session != null)
                {
                    // Entry 0 is the company ID and entry 1 is the asset ID, both HTML-decoded.
                    // Too few entries throw an index exception, which is caught below and returned
                    // as text.
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string paramAssetID = HttpUtility.HtmlDecode(clientData[1]);
                    long assetID = -1;
                    // TryParse sets assetID to 0 when parsing fails, so the -1 starting value is
                    // overwritten and the service is asked for asset 0.
                    long.TryParse(paramAssetID, out assetID);
                    if (string.IsNullOrWhiteSpace(companyID)) companyID = SystemParams.CompanyID;

                    AssetDetailInfo detailInfo = CreateClient<AssetQueryClient>(companyID).GetAssetDetailInfo(companyID, assetID);
                    AssetDetailItem item = new AssetDetailItem();
                    // The flat fields are cloned first. Each nested reading is then copied into
                    // this page's type only when the service supplied one, and a reading that is
                    // absent stays null in the JSON.
                    Helper.CloneProperty(item, detailInfo);
                    item.MoveStatus = detailInfo.MoveStatus;
                    if (detailInfo.CurrentLocation != null)
                    {
                        item.CurrentLocation = new AssetAddressItem();
                        Helper.CloneProperty(item.CurrentLocation, detailInfo.CurrentLocation);
                    }
                    if (detailInfo.CurrentHours != null)
                    {
                        item.CurrentHours = new AssetEngineHoursItem();
                        Helper.CloneProperty(item.CurrentHours, detailInfo.CurrentHours);
                    }
                    if (detailInfo.CurrentIdleHours != null)
                    {
                        item.CurrentIdleHours = new AssetIdlehoursItem();
                        Helper.CloneProperty(item.CurrentIdleHours, detailInfo.CurrentIdleHours);
                    }
                    if (detailInfo.CurrentOdometer != null)
                    {
                        item.CurrentOdometer = new AssetOdometerItem();
                        Helper.CloneProperty(item.CurrentOdometer, detailInfo.CurrentOdometer);
                    }
                    return item;
                }
                return new AssetDetailItem();

            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds MachineDeviceBasePage.AssetExtItem from the service's AssetExtInfo. The third
        /// ClientData entry carries location subscription IDs, which are passed through unchanged.
        /// Errors are logged through AddLog and returned as message text. Without a session the
        /// result is an empty AssetExtInfo.
        /// </summary>
        private object GetAssetExtInfo()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();
                if (session != null)
                {
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string paramAssetID = HttpUtility.HtmlDecode(clientData[1]);
                    string locationSubscriptionIDs = HttpUtility.HtmlDecode(clientData[2]);
                    long assetID = -1;
                    long.TryParse(paramAssetID, out assetID);
                    if (string.IsNullOrWhiteSpace(companyID)) companyID = SystemParams.CompanyID;
                    MachineDeviceBasePage.AssetExtItem item = new MachineDeviceBasePage.AssetExtItem();
                    AssetExtInfo extInfo = CreateClient<AssetQueryClient>(companyID).GetAssetExtInfo(companyID, assetID, locationSubscriptionIDs);
                    Helper.CloneProperty(item, extInfo);
                    // The report is replaced by an InspectReportInfo so that its date strings are
                    // serialized. CommitTime and LastUpdatedTime are then overwritten with the
                    // local times, or MinValue when those are null, so the strings reflect local
                    // time or come out empty.
                    if (item.InspectReportItem != null)
                    {
                        InspectReportInfo inspectReportInfo = new InspectReportInfo();
                        Helper.CloneProperty(inspectReportInfo, item.InspectReportItem);
                        item.InspectReportItem = inspectReportInfo;
                        item.InspectReportItem.CommitTime = item.InspectReportItem.LocalCommitTime == null ? DateTime.MinValue : item.InspectReportItem.LocalCommitTime.Value;
                        item.InspectReportItem.LastUpdatedTime = item.InspectReportItem.LocalLastUpdatedTime == null ? DateTime.MinValue : item.InspectReportItem.LocalLastUpdatedTime.Value;
                    }
                    if (item.Alerts != null)
                    {
                        List<MachineDeviceBasePage.AssetAlertItem> itms = new List<MachineDeviceBasePage.AssetAlertItem>();
                        foreach (AssetAlertsInfo i in item.Alerts)
                        {
                            MachineDeviceBasePage.AssetAlertItem ai = new MachineDeviceBasePage.AssetAlertItem();
                            Helper.CloneProperty(ai, i);
                            // Cuts each alert description at its first line break, so "Low
                            // fuel\r\nDetails" becomes "Low fuel". A break at index 0 is left
                            // alone because the test is > 0. The second check handles text with a
                            // lone "\n". A null Description throws, which ends the whole request
                            // with a message.
                            if (ai.Description.IndexOf("\r\n") > 0)
                                ai.Description = ai.Description.Substring(0, ai.Description.IndexOf("\r\n"));
                            if (ai.Description.IndexOf("\n") > 0)
                                ai.Description = ai.Description.Substring(0, ai.Description.IndexOf("\n"));
                            itms.Add(ai);
                        }
                        // The converted alerts go into AlertItems; the original Alerts collection
                        // cloned from the service stays on the item as well.
                        item.AlertItems = itms.ToArray();
                    }
                    if (item.PMPlanInfos != null)
                    {
                        // PM plans and statuses below follow the same pattern: each service object
                        // is cloned into the MachineDeviceBasePage item type and stored in a
                        // separate array property.
                        List<MachineDeviceBasePage.AssetPMPlanItem> itms = new List<MachineDeviceBasePage.AssetPMPlanItem>();
                        foreach (AssetPMPlanInfo i in item.PMPlanInfos)
                        {
                            MachineDeviceBasePage.AssetPMPlanItem ai = new MachineDeviceBasePage.AssetPMPlanItem();
                            Helper.CloneProperty(ai, i);
                            itms.Add(ai);
                        }
                        item.PMPlanItems = itms.ToArray();
                    }
                    if (item.AssetStatus != null)
                    {
                        List<MachineDeviceBasePage.AssetStatusItem> itms = new List<MachineDeviceBasePage.AssetStatusItem>();
                        foreach (AssetStatusInfo i in item.AssetStatus)
                        {
                            MachineDeviceBasePage.AssetStatusItem ai = new MachineDeviceBasePage.AssetStatusItem();
                            Helper.CloneProperty(ai, i);
                            itms.Add(ai);
                        }
                        item.AssetStatusItems = itms.ToArray();
                    }
                    if (item.AssetMaintenanceRecord != null)
                    {
                        // The maintenance record is copied into its own item type only when
                        // present, leaving MaintenanceRecordItem null otherwise.
                        item.MaintenanceRecordItem = new MachineDeviceBasePage.AssetMaintenanceRecordItem();
                        Helper.CloneProperty(item.MaintenanceRecordItem, item.AssetMaintenanceRecord);
                    }

                    return item;
                }
                return new AssetExtInfo();

            }
            catch (System.Exception ex)
            {
                AddLog("ERROR", "SingleAssetViewBasePage.GetAssetExtInfo", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Without a session this returns a PMInfo whose fields are both null. With a session it
        /// makes two service calls on one client instance.
        /// </summary>
        private object GetPMInfo()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();
                PMInfo item = new PMInfo();
                if (session != null)
                {
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string paramAssetID = HttpUtility.HtmlDecode(clientData[1]);
                    long assetID = -1;
                    long.TryParse(paramAssetID, out assetID);
                    if (string.IsNullOrWhiteSpace(companyID)) companyID = SystemParams.CompanyID;
                    var assetQueryClient = CreateClient<AssetQueryClient>(companyID);
                    string[] PMScheduleNames = assetQueryClient.GetAssetPMScheduleNames(companyID, assetID);
                    // Names are joined with ", ", so ["Oil", "Filter"] becomes "Oil, Filter". A
                    // null array from the service makes string.Join throw, and the message is
                    // returned.
                    item.ScheduleNames = string.Join(", ", PMScheduleNames);
                    item.AlertMessages = assetQueryClient.GetAssetPMAlertMessagess(companyID, assetID);
                }
                return item;
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Maps the asset's current rental into a MachineRentalInfo. It returns null, serialized as
        /// null, both when there is no session and when the asset has no current rental.
        /// </summary>
        private object GetAssetRental()
        {
            try
            {
                LoginSession session = this.GetCurrentLoginSession();
                if (session != null)
                {
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientData[0]);
                    string paramAssetID = HttpUtility.HtmlDecode(clientData[1]);
                    long assetID = -1;
                    long.TryParse(paramAssetID, out assetID);
                    if (string.IsNullOrWhiteSpace(companyID)) companyID = SystemParams.CompanyID;
                    var rental = CreateClient<AssetQueryClient>(companyID).GetAssetCurrentRentalSimpleInfo(companyID, assetID);
                    if (rental != null)
                    {
                        MachineRentalInfo info = new MachineRentalInfo();
                        info.RentalID = rental.ID;
                        info.ProjectReturnDate = rental.PrjReturnDate;
                        // The service rate is converted to decimal for
                        // MachineRentalInfo.RentalRate.
                        info.RentalRate = Convert.ToDecimal(rental.Rate);
                        info.RentalDate = rental.RentalDate;
                        info.ReturnDate = rental.ReturnDate;
                        info.Term = rental.Term;
                        info.TermUnit = rental.TermUnit;
                        return info;
                    }
                    return null;
                }
                return null;

            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Picks the end, in seconds since midnight, for an event that has no Off time. If the
        /// viewed date is the customer's current date and the event has no On or began before now,
        /// the end is now's time of day. Otherwise it is dayEnd. For example, viewing today at
        /// 14:30 with On at 08:00 gives 52200. A past date gives dayEnd.
        /// </summary>
        private static double GetTimelineEnd(DateTime now, DateTime date, DateTime? on, double dayEnd)
        {
            if (now.Date == date.Date && (!on.HasValue || now > on.Value))
                return now.TimeOfDay.TotalSeconds;
            return dayEnd;
        }

        /// <summary>
        /// Returns one asset's on/off periods for a date as seconds-since-midnight ranges. There is
        /// no session check. long.Parse and DateTime.Parse throw on bad input, and those errors are
        /// returned as the message. Entry 2 is parsed without HTML-decoding.
        /// </summary>
        private object GetAssetOnOffTimeline()
        {
            try
            {
                string[] clientData = this.Request.Form["ClientData"].Split('ª');
                string companyid = HttpUtility.HtmlDecode(clientData[0]);
                if (string.IsNullOrEmpty(companyid))
                {
                    companyid = SystemParams.CompanyID;
                }
                var id = long.Parse(clientData[1]);
                var date = DateTime.Parse(clientData[2]);
                var locationclient = CreateClient<Zenlanix.Fleet.Services.Asset.AssetLocationQueryClient>(companyid);
                var systemclient = CreateClient<SystemUtil>();

                // The location service is called here, but the projection is a deferred query that
                // runs while ProcessRequest serializes it. GetCustomerDateTimeNow is called once
                // for each event without an Off time. A missing On gives Start 0, and dayEnd is
                // 86399, the last whole second of the day.
                var timeline = from s in locationclient.GetAssetOnOffTimeline(companyid, id, date)
                               let endd = s.Off.HasValue ? s.Off.Value.TimeOfDay.TotalSeconds :
                               GetTimelineEnd(systemclient.GetCustomerDateTimeNow(companyid), date, s.On, 24d * 60d * 60d - 1d)
                               select new OnOffItem { HasOn = s.On.HasValue, Start = s.On.HasValue ? s.On.GetValueOrDefault().TimeOfDay.TotalSeconds : 0d,HasOff=s.Off.HasValue, End = endd };
                return timeline;
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// One on/off period in seconds since midnight. HasOn and HasOff tell a missing endpoint
        /// apart from a real midnight value of 0.
        /// </summary>
        class OnOffItem
        {
            public bool HasOn { get; set; }
            public bool HasOff { get; set; }
            public double Start { get; set; }
            public double End { get; set; }
        }
        /// <summary>
        /// Multi-asset form of GetAssetOnOffTimeline. Entry 1 holds comma-separated asset IDs, for
        /// example "3,5,9", and any non-numeric ID throws. The date is truncated to midnight before
        /// the service call.
        /// </summary>
        private object GetAssetsOnOffTimeline()
        {
            try
            {
                string[] clientData = this.Request.Form["ClientData"].Split('ª');
                string companyid = HttpUtility.HtmlDecode(clientData[0]);
                if (string.IsNullOrEmpty(companyid))
                {
                    companyid = SystemParams.CompanyID;
                }
                var ids = clientData[1].Split(',').Select(i => long.Parse(i)).ToArray();
                var date = DateTime.Parse(clientData[2]).Date;
                var locationclient = CreateClient<Zenlanix.Fleet.Services.Asset.AssetLocationQueryClient>(companyid);
                var systemclient = CreateClient<SystemUtil>();
                // The outer query stays deferred until serialization, while each asset's events
                // are materialized with ToArray as that asset is reached. Here dayEnd is
                // 86399.999, which covers fractional seconds up to midnight.
                var timelines = from s in locationclient.GetAssetsOnOffTimeline(companyid, ids, date)
                                select new OnOffItems
                                {
                                    AssetId = s.AssetId,
                                    Items = (from i in s.Events
                                             let endd = i.Off.HasValue ? i.Off.Value.TimeOfDay.TotalSeconds :
                                             GetTimelineEnd(systemclient.GetCustomerDateTimeNow(companyid), date, i.On, 24d * 60d * 60d - 0.001)
                                             select new OnOffItem { HasOn = i.On.HasValue, Start = i.On.HasValue ? i.On.GetValueOrDefault().TimeOfDay.TotalSeconds : 0d, HasOff = i.Off.HasValue, End = endd
                                             }).ToArray()
                                };
                return timelines;
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Timeline for one asset in the multi-asset response, keyed by the asset ID the service
        /// returned.
        /// </summary>
        class OnOffItems
        {
            public long AssetId { get; set; }
            public OnOffItem[] Items { get; set; }
        }

        /// <summary>
        /// Returns "1" or "0" as a string, which serializes as a JSON string. On error the message
        /// text comes back instead, so a caller should test for "1" rather than just for something
        /// other than "0".
        /// </summary>
        private string IsCalampPrimaryLocation()
        {
            try
            {
                string[] clientData = this.Request.Form["ClientData"].Split('ª');
                string companyid = HttpUtility.HtmlDecode(clientData[0]);
                if (string.IsNullOrEmpty(companyid))
                {
                    companyid = SystemParams.CompanyID;
                }
                var id = long.Parse(clientData[1]);
                var locationclient = CreateClient<AssetQueryClient>(companyid);
                var isCalampPrimary = locationclient.IsCalampPrimaryLocation(companyid, id);
                return isCalampPrimary ? "1" : "0";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the workspace layout config from MachineDetailWorkspace with no session check
        /// and no arguments.
        /// </summary>
        private object GetAssetDetailWorkspaceConfig()
        {
            return MachineDetailWorkspace.GetConfig();
        }

        /// <summary>
        /// Unlike the other handlers, ClientData here is a JSON string array rather than a
        /// 'ª'-separated value, and the company ID is not HTML-decoded. An asset ID that does not
        /// parse returns null. The map client is created with the session's ID, and there is no try
        /// block, so failures go to ProcessRequest's log-and-rethrow.
        /// </summary>
        private object GetAssetMapAttachments()
        {
            LoginSession session = this.GetCurrentLoginSession();
            if (session != null)
            {
                var clientdata = Context.Request.Params["ClientData"];
                var args = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(clientdata);
                var companyID = args[0];
                if (string.IsNullOrEmpty(companyID)) companyID = SystemParams.CompanyID;
                long assetId = 0;
                if (!long.TryParse(args[1], out assetId)) return null;
                var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.MapView.MapViewQueryClient>(companyID, session.SessionID);
                return client.GetAssetDocumentsOnMap(companyID, assetId);
            }
            return null;
        }

        private string GetNowFormatDate()
        {
            LoginSession session = this.GetCurrentLoginSession();
            if (session != null)
            {
                // Converts the current UTC time to the session user's time and formats it with a
                // 12-hour clock and AM/PM designator, for example "2:07:09 PM" after the date.
                // Without a session it returns "".
                return SystemParams.ConvertToUserTimeFromUtc(session.User, DateTime.UtcNow).ToString("M/d/yyyy h:mm:ss tt");
            }
            return "";
        }
    }
}
