/*
 * Adds display subclasses of asset, alert, PM plan, maintenance, status, document and pairing-log
 * data, whose string properties format dates and readings for pages. Unset times
 * (DateTime.MinValue) show as an empty string. MainBasePage.ProcessRequest reads the MethodName
 * parameter and routes to a handler. Each handler checks the current login session, writes a JSON
 * body or a default when there is no user, and ends the response. SetRecentOpenedDashboard stores
 * a per-user JSON list under "RecentOpenedDashboard", and GetDashboardList reads it back to move
 * recently opened dashboards to the front. PrintBasePage.ProcessRequest reads "pt" and either
 * returns print HTML for a work order or dispatch requests, or streams attachment bytes itself.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.Inspection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Zenlanix.Fleet.Services.User;
using Newtonsoft.Json;
using WeltaVex.Contractor.Users;
using System.IO;
using System.Net;
using System.Drawing.Imaging;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Site.JobSite;
using System.Drawing.Printing;
using System.Net.Mail;
using Zenlanix;

namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage : ContractorBasePage
    {
        public partial class AssetExtItem : AssetExtInfo
        {
            public AssetPMPlanItem[] PMPlanItems { get; set; }
            /// <summary>
            /// History Maintenance
            /// </summary>
            public AssetMaintenanceRecordItem MaintenanceRecordItem { get; set; }
            public AssetStatusItem[] AssetStatusItems { get; set; }
            /// <summary>
            /// Empty when there is no inspection report or its commit time is unset; otherwise the
            /// date uses month and day without leading zeros and a four-digit year, with no time
            /// part.
            /// </summary>
            public string CommitTimeStr
            {
                get
                {
                    return InspectReportItem == null || InspectReportItem.CommitTime == DateTime.MinValue ? "" : InspectReportItem.CommitTime.ToString("M/d/yyyy");
                }
            }
            /// <summary>
            /// Same rule as CommitTimeStr, applied to the report's LastUpdatedTime.
            /// </summary>
            public string LastUpdatedTimeStr
            {
                get
                {
                    return InspectReportItem == null || InspectReportItem.LastUpdatedTime == DateTime.MinValue ? "" : InspectReportItem.LastUpdatedTime.ToString("M/d/yyyy");
                }
            }
        }
        /// <summary>
        /// Splits AlertLocalTime into separate date and time strings; both are empty when the time
        /// is unset.
        /// </summary>
        public class AssetAlertItem:AssetAlertsInfo
        {
            public string  AlertLocalDateStr
            {
                get 
                {
                    return AlertLocalTime == DateTime.MinValue ? "" : AlertLocalTime.ToString("M/d/yyyy");
                }
            }
            public string AlertLocalTimeStr
            {
                get
                {
                    // "h:mm:ss tt" gives a 12-hour clock with an AM/PM designator and no leading
                    // zero on the hour.
                    return AlertLocalTime == DateTime.MinValue ? "" : AlertLocalTime.ToString("h:mm:ss tt");
                }
            }
        }
        public class AssetPMPlanItem : AssetPMPlanInfo
        {
            public string NextPlan
            {
                get
                {
                    // The sign of DueIn is dropped from the number and shown as the word OVERDUE
                    // instead. For example, DueIn -1234.5 with UOM "Mile" gives "1,234.5 Miles
                    // OVERDUE". A non-negative DueIn fills the last slot with an empty string,
                    // leaving a trailing space.
                    return string.Format("{0:#,##0.##} {1} {2}", 
                        Math.Abs(DueIn),FormatUOM(),
                        DueIn < 0 ? "OVERDUE" : "");
                }
            }
            
            public string NextPlanDetail
            {
                get
                {
                    // Day-based plans show a calendar date computed as AlertTime plus DueIn days.
                    // A negative DueIn moves the date backward. For example, DueIn -3 gives the
                    // date three days before AlertTime, followed by "overdue 3 Days".
                    if (UOM.Equals("Days", StringComparison.OrdinalIgnoreCase))
                    {
                        if(DueIn>=0)
                            return string.Format("{0} due in {1} {2} ({3})",
                                AlertTime.AddDays(DueIn).ToShortDateString(),Math.Abs(DueIn),FormatUOM(),ServiceName);
                        else
                            return string.Format("{0} overdue {1} {2} ({3})",
                                AlertTime.AddDays(DueIn).ToShortDateString(), Math.Abs(DueIn), FormatUOM(), ServiceName);
                    }
                    else
                    {
                        // Meter-based plans show the DueAt reading instead of a date; format slot
                        // {2} is used twice so the unit follows both numbers. For example, DueAt
                        // 5000, DueIn 120 and UOM "Mile" give "5,000 Miles due in 120 Miles
                        // (service)". DueIn in slot {1} has no number format, so it prints with
                        // default formatting.
                        if (DueIn >= 0)
                            return string.Format("{0:#,##0.##} {2} due in {1} {2} ({3})",
                                DueAt, Math.Abs(DueIn), FormatUOM(), ServiceName);
                        else
                            return string.Format("{0:#,##0.##} {2} overdue {1} {2} ({3})",
                                DueAt, Math.Abs(DueIn), FormatUOM(), ServiceName);
                    }
                }
            }
            /// <summary>
            /// Appends "s" only when the unit starts with K or M, ignoring case, so "Kilometer"
            /// becomes "Kilometers" and "Mile" becomes "Miles". Every other unit is returned
            /// unchanged.
            /// </summary>
            private string FormatUOM()
            {
                if (UOM.StartsWith("K", StringComparison.OrdinalIgnoreCase)
                    || UOM.StartsWith("M", StringComparison.OrdinalIgnoreCase))
                    return UOM + "s";
                else
                    return UOM;
            }
            public bool LastAlertUnAddressed
            {
                get
                {
                    // True when an alert exists (positive LastAlertID) and no maintenance value is
                    // recorded, which counts both an empty value and the literal "0".
                    return LastAlertID > 0 && (string.IsNullOrEmpty(LastMaintenanceValue) || LastMaintenanceValue == "0");
                }
            }
        }
        /// <summary>
        /// Plain record of a completed maintenance event, not derived from a service type;
        /// LastCompletedText turns it into one summary sentence.
        /// </summary>
        public class AssetMaintenanceRecordItem
        {
            public string ID { get; set; }

            public long AssetID { get; set; }

            public double? Hours { get; set; }

            public double? Odometer { get; set; }

            public string OdometerUom { get; set; }

            public DateTime CompetedTime { get; set; }

            public DateTime CompetedLocalTime { get; set; }
            public string CompetedLocalTimeStr
            {
                get
                {
                    return CompetedLocalTime == DateTime.MinValue ? "" : CompetedLocalTime.ToString("M/d/yyyy");
                }
            }

            public DateTime AlertTime { get; set; }

            public string AlertType { get; set; }

            public double? AlertHours { get; set; }

            public double? AlertOdometer { get; set; }
            
            public string CompletedByUserIID { get; set; }

            public string CompletedByUserName { get; set; }

            public string PMPlanName { get; set; }

            public string LastCompletedText
            {
                get
                {
                    string lastCompleted = "";
                    // The template is chosen by AlertType. PM_ALERT and HM_ALERT describe hour
                    // readings, and TBM_ALERT names the plan. Any other value, including null, is
                    // treated as a distance plan. A missing completer name is shown as "N/A" in
                    // every branch.
                    if (AlertType == "PM_ALERT" || AlertType == "HM_ALERT")
                    {
                        // Nullable doubles format as empty text when null. For example, Hours 250
                        // and AlertHours 1000 give "Completed 250 Hour plan at 1000 Hours on
                        // <date> by N/A" when no user name is set.
                        lastCompleted = string.Format("Completed {0} Hour plan at {1} Hours on {2} by {3}",
                            Hours, AlertHours,
                            CompetedLocalTimeStr, string.IsNullOrEmpty(CompletedByUserName) ? "N/A" : CompletedByUserName);
                    }
                    else if (AlertType == "TBM_ALERT")
                    {
                        lastCompleted = string.Format("Completed ({0}) on {1} by {2}",
                            PMPlanName, CompetedLocalTimeStr, string.IsNullOrEmpty(CompletedByUserName) ? "N/A" : CompletedByUserName);
                    }
                    else
                    {
                        // The odometer unit is resolved twice, once for the singular word and once
                        // for the plural. Anything that does not resolve to Miles gets the
                        // kilometer words. For example, Odometer 5000, AlertOdometer 45000 in
                        // miles give "Completed 5000 Mile plan at 45000 Miles on …".
                        lastCompleted = string.Format("Completed {0} {2} plan at {1} {3} on {4} by {5}",
                            Odometer, AlertOdometer, Zenlanix.Standard.Units.DistanceNumber.DetermineDistanceUnits(OdometerUom) == Zenlanix.Standard.Units.DistanceUnits.Miles ? "Mile" : "Kilometer",
                            Zenlanix.Standard.Units.DistanceNumber.DetermineDistanceUnits(OdometerUom) == Zenlanix.Standard.Units.DistanceUnits.Miles ? "Miles" : "Kilometers", CompetedLocalTimeStr, string.IsNullOrEmpty(CompletedByUserName) ? "N/A" : CompletedByUserName);
                    }
                    return lastCompleted;
                }
            }
        }
        /// <summary>
        /// One attribute result recorded for an asset at an event time, with the local date
        /// preformatted like the other items.
        /// </summary>
        public class AssetStatusItem
        {
            public long AssetID { get; set; }
            public long AttributeID { get; set; }
            public string AttributeName { get; set; }
            public string Result { get; set; }
            public DateTime EventTime { get; set; }
            public DateTime EventLocalTime { get; set; }
            public string EventLocalTimeStr
            {
                get
                {
                    return EventLocalTime == DateTime.MinValue ? "" : EventLocalTime.ToString("M/d/yyyy");
                }
            }
        }
    }
    /// <summary>
    /// Adds the owning customer and asset ids to a document. AddedOnLocal.ToString() uses the
    /// current culture's default date-and-time format, unlike the fixed M/d/yyyy used above.
    /// </summary>
    public class AssetDocumentItem : AssetDocumentInfo
    {
        public string CustomerID { get; set; }
        public long AssetID { get; set; }
        public string AddedOnLocalStr
        {
            get
            {
                return AddedOnLocal == DateTime.MinValue ? "" : AddedOnLocal.ToString();
            }
        }
    }
    /// <summary>
    /// Install time uses the same culture-default date-and-time text, and is empty when unset.
    /// </summary>
    public class DevicePairingLogItem : DevicePairingLog
    {
        public string InstallTime_LocalStr
        {
            get
            {
                return InstallTime_Local == DateTime.MinValue ? "" : InstallTime_Local.ToString();
            }
        }
    }
    public class MapViewBasePage : ContractorBasePage
    {
        /// <summary>
        /// Takes no action, so a map view request processed through this base produces no response
        /// content from this class.
        /// </summary>
        protected void ProcessRequest()
        {
        }
    }
    public class MainBasePage : ContractorBasePage
    {
        protected void ProcessRequest()
        {
            // Request.Params searches the query string, form, cookies and server variables
            // together. A missing or unknown MethodName falls to default, which writes nothing and
            // does not end the response.
            string methodname = Request.Params["MethodName"];           
            switch (methodname)
            {   
                case "GetUserData":
                    GetUserData();
                    break;
                case "UploadUserAvatar":
                    UploadUserAvatar();
                    break;
                case "GetAppModules":
                    GetAppModules();
                    break;
                case "GetSiteHeaderNote":
                    GetSiteHeaderNote();
                    break;
                case "GetFavoriteItems":
                    GetFavoriteItems();
                    break;
                case "SetFavorites":
                    SetFavorites();
                    break;
                case "GetDashboardList":
                    GetDashboardList();
                    break;
                case "GetVersions":
                    GetVersions();
                    break;
                case "SetRecentOpenedDashboard":
                    SetRecentOpenedDashboard();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Writes the user's name wrapped in ValueObject&lt;string&gt; as JSON, or an empty body when there
        /// is no logged-in user.
        /// </summary>
        private void GetUserData()
        {
            string retStr = "";
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                string userName = session.User.Name;
                var item = new ValueObject<string>(userName);
                retStr = JsonConvert.SerializeObject(item);
            }
            Response.Write(retStr);
            // Response.End stops page processing after the write, so no page markup is appended to
            // the JSON body; every handler here ends the same way.
            Response.End();
        }
        /// <summary>
        /// Only the first posted file is read. With no file, photoData stays null and is still
        /// passed to SetUserAvatar. "OK" is written whether or not a user is logged in.
        /// </summary>
        private void UploadUserAvatar()
        {
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                byte[] photoData = null;
                if (Request.Files.Count > 0)
                {
                    HttpPostedFile myFile = Request.Files[0];
                    photoData = ConvertFile2bytes(myFile);
                }
                UserManagement.SetUserAvatar(session.SessionID, session.User.UID, photoData);

            }
            Response.Write(JsonConvert.SerializeObject("OK"));
            Response.End();
        }
        /// <summary>
        /// Without a session the result is an empty JSON array. Any exception is logged and its
        /// message is serialized as a JSON string, so the client receives a string instead of an
        /// array.
        /// </summary>
        private void GetAppModules()
        {
            try
            {
                AppModuleInfo[] apps = null;
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    List<AppModuleInfo> modules = Acl.GetAvailableAppModuleInfos(session.User.UID).ToList();
                    apps = modules.ToArray();
                }
                else
                {
                    apps = new AppModuleInfo[0];
                }
                string retStr = JsonConvert.SerializeObject(apps);
                Response.Write(retStr);
            }
            catch (Exception err)
            {
                AddLog("Error", "GetAppModules", err.Message, err.ToString());
                Response.Write(JsonConvert.SerializeObject(err.Message));
            }
            Response.End();
        }
        /// <summary>
        /// A logged-in user gets two entries, the site version first and then the FIC version;
        /// otherwise the array is empty.
        /// </summary>
        private void GetVersions()
        {
            List<string> versions = new List<string>();
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                versions.Add(SystemParams.GetVersion());
                versions.Add(SystemParams.GetFICVersion());
            }
            string retStr = JsonConvert.SerializeObject(versions.ToArray());
            Response.Write(retStr);
            Response.End();
        }
        /// <summary>
        /// Uses the user-level note first and falls back to the company's customer record when that
        /// note is empty. Anonymous callers get an empty JSON string.
        /// </summary>
        private void GetSiteHeaderNote()
        {
            string siteHeaderNote = "";
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                siteHeaderNote = UserManagement.GetSiteHeaderNote(session.User.UID);
                if (string.IsNullOrEmpty(siteHeaderNote))
                {
                    var info = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().GetCustomerDetail(SystemParams.CompanyID);
                    if (info != null)
                        siteHeaderNote = info.SiteHeaderNotes;
                }
            }
            
            string retStr = JsonConvert.SerializeObject(siteHeaderNote);
            Response.Write(retStr);
            Response.End();
        }
        private void GetFavoriteItems()
        {
            string clientData = string.Empty;
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                clientData = UserParams.GetStringParameter(session.User.UID, "FavoriteSites");
            }
            // The stored value is the JSON that SetFavorites saved, so it is written verbatim
            // without re-serializing. Nothing stored yields "[]".
            string retStr = string.IsNullOrEmpty(clientData) ? JsonConvert.SerializeObject(new FavoriteInfo[0]) : clientData;
            Response.Write(retStr);
            Response.End();
        }
        private void SetFavorites()
        {
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                string clientData = Request.Form["ClientData"];
                // HtmlDecode reverses entity encoding done by the client, for example &quot; back
                // to a quote. The text is then stored as given.
                string clientData1 = HttpUtility.HtmlDecode(clientData);
                UserParams.SetStringParameter(session.User.UID, "FavoriteSites", clientData1);
            }
            Response.Write(JsonConvert.SerializeObject("OK"));
            Response.End();
        }
        private void GetDashboardList()
        {
            List<DashboardInfo> ret = new List<DashboardInfo>();
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                // ClientData is a JSON array of two strings: the search keyword at index 0 and an
                // asset id at index 1.
                string[] items = JsonConvert.DeserializeObject<string[]>(Request.Form["ClientData"]);
                string keyword = HttpUtility.HtmlDecode(items[0]);
                int assetID = 0;
                // A non-numeric asset id becomes 0, and that value is passed on to both workspace
                // and chart queries.
                if (!int.TryParse(items[1], out assetID))
                {
                    assetID = 0;
                }
                
                var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.FIC.FICObjectProvider>();
                var workspaces = client.GetWorkSpaces(SystemParams.CompanyID, keyword, false, assetID);
                var charts = client.GetCharts(SystemParams.CompanyID, keyword,assetID);
                // Workspaces are added first and then charts. IsChart tells them apart, and Notes
                // comes from Description for workspaces and ChartNotes for charts.
                foreach (var item in workspaces)
                {
                    DashboardInfo model = new DashboardInfo();
                    Helper.CloneProperty(model, item);
                    model.IsChart = false;
                    model.Notes = item.Description;
                    ret.Add(model);
                }
                foreach (var item in charts)
                {
                    DashboardInfo model = new DashboardInfo();
                    Helper.CloneProperty(model, item);
                    model.IsChart = true;
                    model.Notes = item.ChartNotes;
                    ret.Add(model);
                }
                // The recent list is sorted oldest first, and each match is moved to index 0 in
                // turn, so the newest ends up first. For example, with recents A then B and list
                // [X, A, B], moving A gives [A, X, B] and moving B gives [B, A, X]. IDs not in the
                // results are skipped.
                var ordered = GetRecentOpenedDashboards(session.User.UID);

                foreach (var item in ordered)
                {
                    var info = ret.FirstOrDefault(m => m.ID == item.ID);
                    if (info != null)
                    {
                        ret.Remove(info);
                        ret.Insert(0, info);
                    }
                }
            }
            string retStr = JsonConvert.SerializeObject(ret.ToArray());

            Response.Write(retStr);
            Response.End();
        }
        /// <summary>
        /// Refreshes the time of an already listed id or appends a new entry, then re-sorts by time
        /// and saves the list. Entries are only added or refreshed here, never removed.
        /// </summary>
        private void SetRecentOpenedDashboard()
        {
            LoginSession session = GetCurrentLoginSession();
            if (session != null && session.User != null)
            {
                string id = Request.Form["ClientData"];
                string id1 = HttpUtility.HtmlDecode(id);

                var openedlist = GetRecentOpenedDashboards(session.User.UID);
                var opened = openedlist.FirstOrDefault(m => m.ID == id1);
                if (opened == null)
                {
                    var item = new RecentOpenedDashboardItem { ID = id1, Time = DateTime.UtcNow };
                    openedlist.Add(item);
                }
                else
                    opened.Time = DateTime.UtcNow;

                // Times are UTC so the ascending order stays comparable across users' time zones;
                // GetDashboardList relies on this oldest-first order.
                openedlist = openedlist.OrderBy(m => m.Time).ToList();

                string clientdata = JsonConvert.SerializeObject(openedlist);
                UserParams.SetStringParameter(session.User.UID, "RecentOpenedDashboard", clientdata);
            }
            Response.Write(JsonConvert.SerializeObject("OK"));
            Response.End();
        }

        /// <summary>
        /// A null deserialization result becomes an empty list; otherwise entries are returned
        /// oldest first by Time.
        /// </summary>
        private List<RecentOpenedDashboardItem> GetRecentOpenedDashboards(string uid)
        {
            string clientData = UserParams.GetStringParameter(uid, "RecentOpenedDashboard");
            var recents = JsonConvert.DeserializeObject<List<RecentOpenedDashboardItem>>(clientData);
            if (recents == null)
                return new List<RecentOpenedDashboardItem>();
            else
                return recents.OrderBy(m => m.Time).ToList();
        }
    }
    public class FavoriteInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int FavoriteType { get; set; }
    }
    /// <summary>
    /// Common shape for workspaces and charts, filled by property copying and then by setting
    /// IsChart and Notes explicitly.
    /// </summary>
    public class DashboardInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public bool IsChart { get; set; }
    }
    /// <summary>
    /// Time is written as DateTime.UtcNow and is the only sort key for the recent list.
    /// </summary>
    public class RecentOpenedDashboardItem
    {
        public string ID { get; set; }
        public DateTime Time { get; set; }
    }
    public class PrintBasePage : ContractorBasePage
    {
        protected string ProcessRequest()
        { 
            int printtype = -1;
            string pt = Request.Params["pt"];
            // A missing or non-numeric pt returns an empty string. The attachment type writes and
            // ends the response itself, so html stays empty for it.
            if (!int.TryParse(pt, out printtype))
                return "";

           string html = "";
           switch (printtype)
           {
               case (int)PrintType.WorkOrder:
                   html = PrintWorkOrder();
                   break;
               case (int)PrintType.DispatchRequest:
                   html = PrintDispatchRequest();
                   break;
               case (int)PrintType.Attachment:
                   PrintAttachment();
                   break;
               default:
                   break;
           }
           return html;
        }
        /// <summary>
        /// "at" selects the source. 1 is an asset attachment and 2 is a work order attachment, both
        /// with a numeric id, and 3 is inspection media with a string id. Each fetch writes an
        /// export audit entry with the file data.
        /// </summary>
        protected void PrintAttachment()
        {
            string at = Request.Params["at"];
            string id = Request.Params["id"];
            byte[] filedata = null;
            string filetype = "";
            string contentType = "application/octet-stream";
            try
            {
                var session = GetCurrentLoginSession();
                if (at == "1" || at == "2")
                {
                    long ptaID = 0;
                    // A non-numeric id returns before any response is written.
                    if (!long.TryParse(id, out ptaID))
                        return;
                    var client = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(SystemParams.CompanyID, GetCurrentLoginSession().SessionID);
                    var data = new Tuple<string, byte[]>("", null);
                    if (at == "1")
                    {
                        data = client.GetAssetAttachmentData(SystemParams.CompanyID, ptaID);
                        FI.FIC.FICHostEnvironment.WriteExportAuditTrail(session.User.UID, "AssetAttachment", "", "Print", data.Item1, "", data.Item2);
                    }
                    else
                    {
                        data = client.GetWorkOrderAttachmentData(SystemParams.CompanyID, ptaID);
                        FI.FIC.FICHostEnvironment.WriteExportAuditTrail(session.User.UID, "WorkOrderAttachment","", "Print", data.Item1,"", data.Item2);
                    }
                    if (data != null)
                    {
                        filedata = data.Item2;
                        filetype = data.Item1;
                    }
                }
                else if (at == "3")
                {
                    var client = FleetServiceClientHelper.CreateClient<AssetInspectClient>(SystemParams.CompanyID, GetCurrentLoginSession().SessionID);
                    var mediaInfo = client.DownloadMediaContent(SystemParams.CompanyID, id);
                    FI.FIC.FICHostEnvironment.WriteExportAuditTrail(session.User.UID, "MediaContent", "", "DownLoad", "", mediaInfo.FileType, mediaInfo.Content);
                    if (mediaInfo != null)
                    {
                        filedata = mediaInfo.Content;
                        filetype = mediaInfo.FileType;
                    }
                }
                // The file type is first looked up as given. If that fails, it is reduced to an
                // extension and looked up again. TryGetValue sets contentType to null on a miss,
                // which is why a second miss assigns the octet-stream default back.
                if (!Helper.FileTypes.TryGetValue(filetype, out contentType))
                    filetype = Helper.GetFileExtention(filetype);
                if (!Helper.FileTypes.TryGetValue(filetype, out contentType))
                    contentType = "application/octet-stream";
            }
            catch (Exception err)
            {
                // After a logged error, the response is still sent with whatever file data and
                // content type were set before the failure.
                SystemParams.WriteLog("Error", "PrintAttachment", err.Message, err.ToString());
            }

            Response.ContentType = contentType;
            Response.BinaryWrite(filedata);
            Response.End();
        }
        private string DownloadString(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            return DownloadString(request);
        }
        /// <summary>
        /// Reads the whole response body as a string; StreamReader's default detection applies,
        /// with UTF-8 when no byte-order mark is found.
        /// </summary>
        private string DownloadString(HttpWebRequest request)
        {
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                string retStr = reader.ReadToEnd();
                response.Close();
                return retStr;
            }
        }
        /// <summary>
        /// Generate HTML String for Print use
        /// </summary>
        /// <returns></returns>
        private string PrintWorkOrder()
        {
            // The work order id comes from "wo" and must parse to a positive long; otherwise the
            // result is an empty string.
            string id = Request.Params["wo"];
            long woid = -1;
            if (!long.TryParse(id, out woid))
                return "";

            if (woid <= 0)
                return "";

            var session = GetCurrentLoginSession();
            // The page language comes from the language cookie, and the audit entry is written
            // after the HTML is built.
            string html = WorkOrderManager.GenerateWorkOrderPrintHtml(session.SessionID, SystemParams.CompanyID, woid, GetLanguageCookie());
            FI.FIC.FICHostEnvironment.WriteExportAuditTrail(session.User.UID,"WorkOrder", "", "Print", "", "", null);
            return html;
        }
        private string PrintDispatchRequest()
        {
            // "t" equal to 0 means the ids are requirement ids; any other integer means they are
            // dispatch ids.
            int type = -1;
            string t = Request.Params["t"];
            if (!int.TryParse(t, out type))
                return "";

            var requirementIds = Request.Params["ids"];
            // "ids" must be a JSON array of longs. A null or empty result returns an empty string
            // before any service call.
            var ids = JsonConvert.DeserializeObject<long[]>(requirementIds);
            if (ids == null || ids.Length == 0)
                return "";
            // Decoded here and HTML-encoded again when written into the heading.
            string assignto = HttpUtility.HtmlDecode(Request.Params["assignto"]);

            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteDispatchProvider>(SystemParams.CompanyID, GetCurrentLoginSession().SessionID);
            var dispatchs = new Zenlanix.Fleet.Services.JobSite.JobSiteAssetDispatchInfo[0];
            if (type == 0)
            {
                dispatchs = client.GetAssetDispatchsByRequirementIds(SystemParams.CompanyID, ids);
            }
            else
            {
                dispatchs = client.GetAssetDispatchsByIds(SystemParams.CompanyID, ids);
            }

            // No matching dispatches gives an empty string, and no audit entry is written.
            if (dispatchs == null || dispatchs.Length == 0)
                return "";

            string html = GenerateDispatchPrintHtml(GetLanguageCookie(), dispatchs, assignto);
            var session = GetCurrentLoginSession();
            FI.FIC.FICHostEnvironment.WriteExportAuditTrail(session.User.UID,"Dispatch", "", "Print", "", "", null);
            return html;
        }
        /// <summary>
        /// Builds a centered, localized title, with English defaults when a text key is missing. A
        /// second heading naming the asset is added only when assignto is non-empty. The dispatch
        /// table markup comes from JobSiteRequirementsBasePage.
        /// </summary>
        public static string GenerateDispatchPrintHtml(string lang, Zenlanix.Fleet.Services.JobSite.JobSiteAssetDispatchInfo[] dispatchs, string assignto)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<H1 style='text-align:center;'>" + SystemParams.GetTextByKey(lang, "P_JS_DISPATCHREQUESTS", "Dispatch Requests") + "</H1>");
            if (!string.IsNullOrEmpty(assignto))
                sb.AppendLine("<H2 style='text-align:center;'>" + SystemParams.GetTextByKey(lang, "P_JS_FORASSET_COLON", "For Asset:") + " " + HttpUtility.HtmlEncode(assignto) + "</H2>");
            sb.Append(JobSiteRequirementsBasePage.GenerateDispatchHtml(lang, dispatchs, string.Empty, string.Empty));
            return sb.ToString();
        }

        /// <summary>
        /// Values match the numeric "pt" request parameter read by ProcessRequest.
        /// </summary>
        protected enum PrintType
        {
            WorkOrder = 1,
            DispatchRequest = 2,
            Attachment = 3
        }
    }
}
