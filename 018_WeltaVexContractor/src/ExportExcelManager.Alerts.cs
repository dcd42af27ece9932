/*
 * Turns alert data from the fleet services into Excel workbooks returned as byte arrays, one
 * method per view: individual alerts, per-asset alert totals, acknowledged alerts,
 * auto-acknowledge change history and alert mappings. Each method gets its rows from a service
 * client created for the given session, converts them into local info objects, and fills a
 * DataTable. The table's column headers are looked up for the requested language. The table and an
 * array of column widths then go to ExportToExcel.CreateExcel, which builds the workbook. The
 * first three methods share the same parsing of date range and status filters from a JSON query.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using WeltaVex.Contractor.Maintenance;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// Exports one row per alert item, matching the alert grid. The query is the JSON in
        /// clientdata, deserialized to AlertQueryParams.
        /// </summary>
        public static byte[] ExportAlertsView(string clientdata, string sessionid, string useriid, string lang)
        {
            AlertQueryParams qp = JsonConvert.DeserializeObject<AlertQueryParams>(clientdata);
            // TryParse writes DateTime.MinValue to its out value when it fails, so each fallback
            // assignment is needed to restore the open bound. An empty BeginDate becomes
            // Helper.DBMinDateTime and an empty EndDate becomes DateTime.MaxValue.
            DateTime begindate = Helper.DBMinDateTime, enddate = DateTime.MaxValue;
            if (!DateTime.TryParse(qp.BeginDate, out begindate)) begindate = Helper.DBMinDateTime;
            if (!DateTime.TryParse(qp.EndDate, out enddate)) enddate = DateTime.MaxValue;
            // A value of -1 tells the service not to filter on that status. Each one is narrowed
            // below only when exactly one side of its pair is selected.
            int wostatus = -1, assignstatus = -1;
            if (qp.AlertStatus != null && qp.AlertStatus.Length > 0)
            {
                // These checks use exact, case-sensitive matching on array elements. For example,
                // ["Unassigned","Completed"] gives assignstatus 0 and wostatus 1, while
                // ["Assigned","Unassigned"] leaves assignstatus at -1.
                if (qp.AlertStatus.Contains("Unassigned") && !qp.AlertStatus.Contains("Assigned")) assignstatus = 0;
                if (!qp.AlertStatus.Contains("Unassigned") && qp.AlertStatus.Contains("Assigned")) assignstatus = 1;
                if (qp.AlertStatus.Contains("Completed") && !qp.AlertStatus.Contains("Uncompleted")) wostatus = 1;
                if (!qp.AlertStatus.Contains("Completed") && qp.AlertStatus.Contains("Uncompleted")) wostatus = 0;
            }
            AssetAlertGridViewItem[] aalist = null;
            // A positive AssetID selects the per-asset query on the work order provider, which
            // takes no asset groups or user id. Otherwise the alert provider is queried with asset
            // groups and the user id.
            if (qp.AssetID > 0)
            {
                aalist = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>(sessionid).GetAssetAlertGridViewItemsByAsset(SystemParams.CompanyID, qp.AssetID,
                    begindate, enddate, qp.AlertTypes, qp.JobSites, assignstatus, wostatus, qp.SearchText, qp.IncludeunCompleted, qp.Category);
            }
            else 
            {
                aalist = FleetServiceClientHelper.CreateClient<AlertProvider>(sessionid).GetAssetAlertGridViewItems(SystemParams.CompanyID, begindate, enddate,
                    qp.AlertTypes, qp.AssetGroups, qp.JobSites, assignstatus, wostatus, qp.SearchText, useriid, qp.IncludeunCompleted, qp.Category);
            }
            List<AlertInfo> alertlist = new List<AlertInfo>();
            // A null or empty result leaves the list empty, so the workbook has only the header
            // row.
            if (aalist != null && aalist.Length > 0)
            {
                foreach (AssetAlertGridViewItem alert in aalist)
                {
                    AlertInfo ai = ConvertAlertObj(alert);
                    // The Latest Alert DateTime column is filled from AlertTime_UTC, so this
                    // assignment decides what that column shows.
                    ai.AlertTime_UTC = alert.LastAlertLocalTime;
                    alertlist.Add(ai);
                }
            }
            ExportToExcel exp = new ExportToExcel();
            System.Data.DataTable dt = new System.Data.DataTable();
            // Header text comes from GetTextByKey, with the English string as the fallback. The
            // order in which columns are added sets the column index used when the rows are
            // filled.
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_WORKORDERID", "Work Order ID") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_WORKORDERSTATUS", "Work Order Status") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MAKE", "Make") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MODEL", "Model") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_VIN", "SN/VIN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_CURRENTHOURS", "Current Hours") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_HOURS", "Hours") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ALERTTYPE", "Alert Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_DESCRIPTION", "Description") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ALERTCOUNT", "Alert Count") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_LATESTALERTDATETIME", "Latest Alert DateTime") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_OPENWORKORDERS", "Open Work Orders") });
            foreach (AlertInfo ai in alertlist)
            {
                // ci starts at the first column and is pre-incremented for each later cell. Every
                // value must stay in the same position as its header above.
                int ci = 0;
                DataRow dr = dt.NewRow();
                // A work order id of zero or below is written as an empty cell rather than as 0.
                dr[ci] = ai.WorkOrderID > 0 ? ai.WorkOrderID.ToString() : "";
                dr[++ci] = ai.WorkOrderStatus;
                dr[++ci] = ai.MachineName;
                dr[++ci] = ai.Make;
                dr[++ci] = ai.Model;
                dr[++ci] = ai.VIN;
                dr[++ci] = ai.CurrentHours;
                dr[++ci] = ai.EngineHours;
                dr[++ci] = ai.AlertType;
                dr[++ci] = ai.Description;
                dr[++ci] = ai.AlertCount;
                dr[++ci] = ai.AlertTime_UTC;
                dr[++ci] = ai.OpenWorkOrderCount;
                dt.Rows.Add(dr);
            }
            // Thirteen widths, one for each column and in header order.
            double[] wds = new double[] { 120, 140, 180, 120, 120, 180, 120, 120, 120, 240, 80, 150, 130 };
            return exp.CreateExcel(dt, null, wds, null);
        }
        /// <summary>
        /// Exports one row per asset. The filtered alert items are rolled up into alert counts by
        /// kind, with the newest alert time for each asset.
        /// </summary>
        public static byte[] ExportAssetView(string clientdata, string sessionid, string useriid, string lang)
        {
            AlertQueryParams qp = JsonConvert.DeserializeObject<AlertQueryParams>(clientdata);
            DateTime begindate = Helper.DBMinDateTime, enddate = DateTime.MaxValue;
            if (!DateTime.TryParse(qp.BeginDate, out begindate)) begindate = Helper.DBMinDateTime;
            if (!DateTime.TryParse(qp.EndDate, out enddate)) enddate = DateTime.MaxValue;
            int wostatus = -1, assignstatus = -1;
            if (qp.AlertStatus != null && qp.AlertStatus.Length > 0)
            {
                if (qp.AlertStatus.Contains("Unassigned") && !qp.AlertStatus.Contains("Assigned")) assignstatus = 0;
                if (!qp.AlertStatus.Contains("Unassigned") && qp.AlertStatus.Contains("Assigned")) assignstatus = 1;
                if (qp.AlertStatus.Contains("Completed") && !qp.AlertStatus.Contains("Uncompleted")) wostatus = 1;
                if (!qp.AlertStatus.Contains("Completed") && qp.AlertStatus.Contains("Uncompleted")) wostatus = 0;
            }
            AssetAlertGridViewItem[] aalist = null;
            if (qp.AssetID > 0)
            {
                aalist = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>(sessionid).GetAssetAlertGridViewItemsByAsset(SystemParams.CompanyID, qp.AssetID,
                    begindate, enddate, qp.AlertTypes, qp.JobSites, assignstatus, wostatus, qp.SearchText, qp.IncludeunCompleted, qp.Category);
            }
            else
            {
                aalist = FleetServiceClientHelper.CreateClient<AlertProvider>(sessionid).GetAssetAlertGridViewItems(SystemParams.CompanyID, begindate, enddate,
                    qp.AlertTypes, qp.AssetGroups, qp.JobSites, assignstatus, wostatus, qp.SearchText, useriid, qp.IncludeunCompleted, qp.Category);
            }
            List<MachineInfoForAlert> viewlist = new List<MachineInfoForAlert>();
            if (aalist != null && aalist.Length > 0)
            {
                foreach (AssetAlertGridViewItem alert in aalist)
                {
                    AlertInfo ai = ConvertAlertObj(alert);
                    // Assets are found by a linear search over the list built so far. The first
                    // alert seen for an asset supplies its name, make, model, VIN, hours and open
                    // work order count; later alerts for that asset only add to its counts.
                    MachineInfoForAlert dr = viewlist.FirstOrDefault(i => i.MachineID == ai.MachineID);
                    if (dr == null)
                    {
                        dr = new MachineInfoForAlert();
                        dr.MachineID = ai.MachineID;
                        dr.MachineName = ai.MachineName;
                        dr.VIN = ai.VIN;
                        dr.Make = ai.Make;
                        dr.Model = ai.Model;
                        // The Engine Hours column takes CurrentHours from that first alert.
                        dr.EngineHours = ai.CurrentHours;
                        dr.OpenWorkOrders = ai.OpenWorkOrderCount;
                        viewlist.Add(dr);
                    }
                    dr.Alerts.Add(ai);
                    // Each alert counts as itself plus its repeats. An alert with two repeated
                    // occurrences adds 3 to one of the totals.
                    int dtccnt = ai.RepeatedAlerts.Count + 1;
                    // The preventive maintenance names are compared exactly and checked first. Any
                    // other type is counted as an inspection when it matches an entry of INSPECT,
                    // ignoring case; everything else is counted under DTC alerts.
                    if (ai.AlertType == "Preventative Maintenance" || ai.AlertType == "PM_ALERT" || ai.AlertType == "TBM_ALERT" || ai.AlertType == "HM_ALERT" || ai.AlertType == "RDM_ALERT" || ai.AlertType == "ADM_ALERT") dr.PMAlertCount += dtccnt;
                    else if (INSPECT.Contains(ai.AlertType, StringComparer.OrdinalIgnoreCase)) dr.InspectAlertCount += dtccnt;
                    else dr.DTCAlertCount += dtccnt;
                    // Keeps the latest AlertLocalTime seen across all of the asset's alerts.
                    if (ai.AlertLocalTime > dr.LatestAlertDateTime) dr.LatestAlertDateTime = ai.AlertLocalTime;
                }
            }
            ExportToExcel exp = new ExportToExcel();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MAKE", "Make") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MODEL", "Model") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_VIN", "VIN/SN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ENGINEHOURS", "Engine Hours") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_DTCALERTS", "DTC Alerts") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_PMALERTS", "PM Alerts") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_INSPECTALERTS", "Inspect Alerts") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_OPENWORKORDERS", "Open Work Orders") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_LATESTALERTDATETIME", "Latest Alert DateTime") });
            foreach (MachineInfoForAlert ai in viewlist)
            {
                int ci = 0;
                DataRow dr = dt.NewRow();
                dr[ci] = ai.MachineName;
                dr[++ci] = ai.Make;
                dr[++ci] = ai.Model;
                dr[++ci] = ai.VIN;
                // Zero hours are shown as an empty cell.
                dr[++ci] = ai.EngineHours == 0d ? "" : ai.EngineHours.ToString();
                dr[++ci] = ai.DTCAlertCount;
                dr[++ci] = ai.PMAlertCount;
                dr[++ci] = ai.InspectAlertCount;
                dr[++ci] = ai.OpenWorkOrders;
                dr[++ci] = ai.LatestAlertDateTimeStr;
                dt.Rows.Add(dr);
            }
            // Ten widths, one for each of the ten columns in header order.
            double[] wds = new double[] { 150, 120, 120, 200, 150, 80, 80, 120, 120, 200 };
            return exp.CreateExcel(dt, null, wds, null);
        }
        /// <summary>
        /// Exports acknowledged alerts with who acknowledged them, when, and their comment. The
        /// same JSON query supplies the date range, alert types, asset groups and search text.
        /// </summary>
        public static byte[] ExportAcknowledgedAlerts(string clientdata, string sessionid, string useriid, string lang)
        {
            AlertQueryParams alertparam = JsonConvert.DeserializeObject<AlertQueryParams>(clientdata);
            DateTime begindate = Helper.DBMinDateTime, enddate = DateTime.MaxValue;
            if (!DateTime.TryParse(alertparam.BeginDate, out begindate)) begindate = Helper.DBMinDateTime;
            if (!DateTime.TryParse(alertparam.EndDate, out enddate)) enddate = DateTime.MaxValue;
            // Clears any status selection from the query.
            alertparam.AlertStatus = new string[0];
            // This call takes no asset id, so the single-asset case is filtered locally after
            // conversion.
            AcknowledgedAlertItem[] aalist = FleetServiceClientHelper.CreateClient<AlertProvider>(sessionid).GetAcknowledgedAlerts(SystemParams.CompanyID, begindate, enddate,
                    alertparam.AlertTypes, alertparam.AssetGroups, alertparam.SearchText);
            List<AlertInfo> alertlist = new List<AlertInfo>();
            foreach (AcknowledgedAlertItem alert in aalist)
            {
                AlertInfo ai = ConvertAlertObj2(alert);
                alertlist.Add(ai);
            }
            // An AssetID of zero or below keeps every acknowledged alert; a positive one keeps
            // only that asset's rows.
            if (alertparam.AssetID > 0) alertlist = alertlist.Where(m => m.MachineID == alertparam.AssetID).ToList();
            ExportToExcel exp = new ExportToExcel();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ACKNOWLEDGEDBY", "Acknowledged By") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ACKNOWLEDGEDDATETIME", "Acknowledged DateTime") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MAKE", "Make") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_MODEL", "Model") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_VIN", "SN/VIN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_HOURS", "Hours") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ALERTTYPE", "Alert Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_DESCRIPTION", "Description") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ALERTCOUNT", "Alert Count") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_LATESTALERTDATETIME", "Latest Alert DateTime") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_OPENWORKORDERS", "Open Work Orders") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ACKNOWLEDGEDCOMMENT", "Acknowledged Comment") });
            foreach (AlertInfo ai in alertlist)
            {
                int ci = 0;
                DataRow dr = dt.NewRow();
                dr[ci] = ai.AcknowledgedByName;
                // Dates go in as the preformatted local-time strings from AlertInfo.
                dr[++ci] = ai.AcknowledgedTime_LocalStr;
                dr[++ci] = ai.MachineName;
                dr[++ci] = ai.Make;
                dr[++ci] = ai.Model;
                dr[++ci] = ai.VIN;
                dr[++ci] = ai.EngineHours;
                dr[++ci] = ai.AlertType;
                dr[++ci] = ai.Description;
                dr[++ci] = ai.AlertCount;
                dr[++ci] = ai.AlertLocalTimeStr;
                dr[++ci] = ai.OpenWorkOrderCount;
                dr[++ci] = ai.AcknowledgedComment;
                dt.Rows.Add(dr);
            }
            // Thirteen widths matching the thirteen columns in order.
            double[] wds = new double[] { 150, 150, 150, 180, 120, 120, 180, 120, 120, 180, 240, 200, 240 };
            return exp.CreateExcel(dt, null, wds, null);
        }
        /// <summary>
        /// Exports the history of auto-acknowledge settings per alert type, as returned for this
        /// company and user.
        /// </summary>
        public static byte[] ExportAutoAcknowledChangeHistory(string sessionid, string useriid, string lang)
        {
            Zenlanix.Fleet.Services.AssetHealth.AutoAcknowledgeItem[] hislist = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>(sessionid).GetAutoAcknowledgeAlertTypesHistory(SystemParams.CompanyID, useriid);
            List<AutoAcknowledgeInfo> historylist = new List<AutoAcknowledgeInfo>();
            if (hislist != null && hislist.Length > 0)
            {
                foreach (Zenlanix.Fleet.Services.AssetHealth.AutoAcknowledgeItem hr in hislist)
                {
                    AutoAcknowledgeInfo hi = new AutoAcknowledgeInfo();
                    // Fills the new info object from the service item's properties.
                    Helper.CloneProperty(hi, hr);
                    // The sort below and the Update Date column both rely on LocalUpdatedOn, which
                    // is set from UpdatedOnLocal here.
                    hi.LocalUpdatedOn = hi.UpdatedOnLocal;
                    historylist.Add(hi);
                }
                // Sorted in ascending order so that the oldest change is on the first row.
                historylist = historylist.OrderBy(m => m.LocalUpdatedOn).ToList();
            }
            ExportToExcel exp = new ExportToExcel();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_ALERTTYPE", "Alert Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_AUTOACKNOWLEDGE1", "Auto Acknowledge") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_USERNAME", "User Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AM_UPDATEDATE", "Update Date") });
            foreach (AutoAcknowledgeInfo ai in historylist)
            {
                int ci = 0;
                DataRow dr = dt.NewRow();
                dr[ci] = ai.AlertType;
                // Any positive AutoAcknowledge value is written as "Yes", and zero or below as
                // "No". These two words are not localized.
                dr[++ci] = ai.AutoAcknowledge > 0 ? "Yes" : "No";
                dr[++ci] = ai.UpdatedByName;
                dr[++ci] = ai.LocalUpdatedOnStr;
                dt.Rows.Add(dr);
            }
            double[] wds = new double[] { 300, 150, 250, 180 };
            return exp.CreateExcel(dt, null, wds, null);
        }
        /// <summary>
        /// Exports alert mappings that match searchtxt. Each mapping's make and model ids are
        /// resolved to names.
        /// </summary>
        public static byte[] ExportAlertMappings(string lang, string sessionid,string searchtxt)
        {
            AlertProvider hp = FleetServiceClientHelper.CreateClient<AlertProvider>(sessionid);
            AlertMappingInfo[] ams = hp.GetAlertMappings(SystemParams.CompanyID, searchtxt,true);
            List<AlertMappingClient> mps = new List<AlertMappingClient>();
            if (ams != null && ams.Length > 0)
            {
                // The makes and models are loaded once, and only when there are mappings to
                // export. They are then used as lookup tables for every item.
                AssetClassProvider lp = FleetServiceClientHelper.CreateClient<AssetClassProvider>(sessionid);
                AssetMake[] makes = lp.GetAssetMakes("");
                AssetModel[] models = lp.GetAssetModels(-1, "");
                foreach (AlertMappingInfo m in ams)
                {
                    // A mapping with items gives one row per item. A mapping with no items still
                    // gives a single row, holding only its own fields.
                    if (m.Items.Count > 0)
                    {
                        foreach (AlertMappingItem i in m.Items)
                        {
                            AlertMappingClient amc = new AlertMappingClient();
                            // Copies the item's matching properties first. The mapping-level
                            // fields are then set over them, so they win where names overlap.
                            Helper.CloneProperty(amc, i);
                            amc.MappingId = m.Id;
                            amc.Source = m.Source;
                            amc.SPN = m.SPN;
                            amc.FMI = m.FMI;
                            amc.Description = m.Description;
                            amc.EnhancedDescription = m.EnhancedDescription;
                            // A make of -1 means every make. An id not found in the loaded makes
                            // leaves MakeName unset, which gives an empty cell.
                            if (amc.Make == -1) amc.MakeName = "(All)";
                            else { AssetMake make = makes.FirstOrDefault(mk => mk.ID == amc.Make); if (make != null) amc.MakeName = make.Name; }
                            if (amc.Models != null && amc.Models.Length > 0)
                            {
                                List<string> mds = new List<string>();
                                // Each model id becomes a name: -1 is "(All)" and unknown ids are
                                // skipped. For example, [-1, 5] where model 5 is named X gives
                                // "(All),X".
                                foreach (int modeid in amc.Models)
                                {
                                    if (modeid == -1) mds.Add("(All)");
                                    else { AssetModel md = models.FirstOrDefault(mo => mo.ID == modeid); if (md != null) mds.Add(md.Name); }
                                }
                                amc.ModelNames = string.Join(",", mds);
                            }
                            mps.Add(amc);
                        }
                    }
                    else
                    {
                        // An item-less mapping has no make, models, alert type or category, so
                        // those cells stay empty.
                        AlertMappingClient amc = new AlertMappingClient();
                        amc.MappingId = m.Id;
                        amc.Source = m.Source;
                        amc.SPN = m.SPN;
                        amc.FMI = m.FMI;
                        amc.Description = m.Description;
                        amc.EnhancedDescription = m.EnhancedDescription;
                        mps.Add(amc);
                    }
                }
            }
            ExportToExcel exp = new ExportToExcel();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_SOURCE", "Source") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_SPN", "SPN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_FMI", "FMI") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_DESCRIPTION", "Description") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_ENHANCEDDESCRIPTION", "Enhanced Description") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_MAKE", "Make") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_MODELS", "Models") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_ALERTTYPE", "Alert Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_AMP_CATEGORY", "Category") });
            foreach (AlertMappingClient m in mps)
            {
                int ci = 0;
                DataRow dr = dt.NewRow();
                // Cell order follows the nine headers added above.
                dr[ci] = m.Source;
                dr[++ci] = m.SPN;
                dr[++ci] = m.FMI;
                dr[++ci] = m.Description;
                dr[++ci] = m.EnhancedDescription;
                dr[++ci] = m.MakeName;
                dr[++ci] = m.ModelNames;
                dr[++ci] = m.AlertType;
                dr[++ci] = m.Category;
                dt.Rows.Add(dr);
            }
            // Width values are listed in the same order as the header columns.
            double[] wds = new double[] { 200, 200, 200, 200, 200, 180, 200, 200, 200, 200 };
            return exp.CreateExcel(dt, null, wds, null);
        }
    }
}
