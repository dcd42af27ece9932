/*
 * Builds Excel workbooks, returned as byte arrays, for three lists: maintenance log records,
 * inspection history items and work order history. Each export fetches rows from a service call
 * and writes them into a DataTable. Captions come from SystemParams.GetTextByKey in the requested
 * language. The table and a set of column widths then go to ExportToExcel.CreateExcel. The first
 * two exports share one layout step: a JSON list of layout columns is filtered by Visible, then
 * used to reorder columns, override captions, optionally sort through DefaultView and supply
 * widths. The work order export uses fixed widths instead and relies on GetWorkOrderHistoryStr to
 * turn numeric and enum codes into localized labels.
 */
using Zenlanix.Fleet.Services.Inspection;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Inspect;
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
        /// Exports maintenance log records filtered by machine, type, state, PIN and date range,
        /// optionally sorted in memory, into a 19-column sheet shaped by a built-in layout.
        /// </summary>
        public static byte[] ExportMaintenanceRecords(string lang, string sessionid, string useriid, string clientdata)
        {
            // clientdata is a JSON string array read by position: machine ID, type, state, PIN,
            // sort option, sort direction, start date, end date. It must hold at least eight
            // entries or the indexing below throws.
            string[] cldatas = JsonConvert.DeserializeObject<string[]>(clientdata);

            long machineID = -1;
            long.TryParse(cldatas[0], out machineID);

            string type = cldatas[1];
            string state = cldatas[2];
            string pin = cldatas[3];
            string sortOption = cldatas[4];
            string sortSequence = cldatas[5];
            string dateFrom = cldatas[6];
            string dateTo = cldatas[7];

            // These defaults make the range unbounded, with DBMinDateTime as the lower bound and
            // DateTime.MaxValue as the upper bound.
            DateTime dtFrom = Helper.DBMinDateTime;
            DateTime dtTo = DateTime.MaxValue;

            // TryParse writes default(DateTime) into its out argument on failure, so the fallbacks
            // must be reassigned here. An empty or unparsable date leaves that side of the range
            // open.
            if (!DateTime.TryParse(dateFrom, out dtFrom)) dtFrom = Helper.DBMinDateTime;
            if (!DateTime.TryParse(dateTo, out dtTo)) dtTo = DateTime.MaxValue;

            // A blank state is sent as -1. Any other value goes through Convert.ToInt32, which
            // throws on non-numeric text, so state must be blank or an integer string.
            MaintenanceLogInfo[] mrecords = MaintenanceManagement.GetMaintenanceLog(sessionid, machineID, type, string.IsNullOrWhiteSpace(state) ? -1 : Convert.ToInt32(state), pin,
                dtFrom, dtTo, useriid);

            // Option "1" orders by MaintenanceDate and "2" by AlertTime. Any other option,
            // including blank, keeps the order GetMaintenanceLog returned.
            if (!string.IsNullOrWhiteSpace(sortOption))
            {
                if (string.Compare(sortOption, "1", true) == 0)
                {
                    // Only "DESC", in any casing, sorts descending; every other sortSequence,
                    // including empty, sorts ascending.
                    if (string.Compare(sortSequence, "DESC", true) == 0)
                    {
                        mrecords = mrecords.OrderByDescending(m => m.MaintenanceDate).ToArray(); ;
                    }
                    else
                    {
                        mrecords = mrecords.OrderBy(m => m.MaintenanceDate).ToArray(); ;
                    }
                }
                // This is a separate if rather than else-if, but since "1" and "2" differ, at most
                // one of the two branches runs.
                if (string.Compare(sortOption, "2", true) == 0)
                {
                    if (string.Compare(sortSequence, "DESC", true) == 0)
                    {
                        mrecords = mrecords.OrderByDescending(m => m.AlertTime).ToArray(); ;
                    }
                    else
                    {
                        mrecords = mrecords.OrderBy(m => m.AlertTime).ToArray(); ;
                    }
                }
            }

            // Every entry has Sort 0, so no view sort is applied. The Attachment, Edit and Delete
            // keys match no table column, so they move nothing, but if visible they still add
            // widths after the 19 real columns.
            string headerSettingStr = @"[{""ColumnKey"":""MachineID"",""Width"":120,""Sort"":0},{""ColumnKey"":""MachinePin"",""Width"":200,""Sort"":0},{""ColumnKey"":""DisplayName"",""Width"":200,""Sort"":0},
                                        {""ColumnKey"":""MaintenanceDate"",""Width"":120,""Sort"":0},{""ColumnKey"":""LogType"",""Width"":130,""Sort"":0},{""ColumnKey"":""MaintenanceHours"",""Width"":120,""Sort"":0},
                                        {""ColumnKey"":""ODOMeter"",""Width"":120,""Sort"":0},{""ColumnKey"":""ODOMemterUOM"",""Width"":120,""Sort"":0},{""ColumnKey"":""Cost"",""Width"":120,""Sort"":0},
                                        {""ColumnKey"":""InvoiceNumber"",""Width"":120,""Sort"":0},{""ColumnKey"":""CompletedByName"",""Width"":150,""Sort"":0},{""ColumnKey"":""Notes"",""Width"":200,""Sort"":0},
                                        {""ColumnKey"":""MachineMake"",""Width"":150,""Sort"":0},{""ColumnKey"":""MachineModel"",""Width"":150,""Sort"":0},{""ColumnKey"":""MachineType"",""Width"":150,""Sort"":0},
                                        {""ColumnKey"":""AlertID"",""Width"":80,""Sort"":0},{""ColumnKey"":""AlertTitle"",""Width"":200,""Sort"":0},{""ColumnKey"":""AlertType"",""Width"":150,""Sort"":0},
                                        {""ColumnKey"":""AlertTime"",""Width"":120,""Sort"":0},{""ColumnKey"":""Attachment"",""Width"":30,""Sort"":0},
                                        {""ColumnKey"":""Edit"",""Width"":30,""Sort"":0},{""ColumnKey"":""Delete"",""Width"":30,""Sort"":0}]";

            LayoutColumn[] headerSetting = JsonConvert.DeserializeObject<LayoutColumn[]>(headerSettingStr);
            // The JSON sets no Visible value, so which entries survive depends on LayoutColumn's
            // default for that property. If none survive, widths stays null and the table keeps
            // its build order.
            headerSetting = headerSetting.Where(h => h.Visible == true).ToArray();

            ExportToExcel exporter = new ExportToExcel();

            // Columns are added without a DataType, so each one holds strings: the values assigned
            // below are stored as text, and a view sort compares them as text. Each ColumnName
            // must equal a layout ColumnKey for the layout step to find it.
            DataTable exportTable = new DataTable();
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ASSETID", "Asset ID"), ColumnName = "MachineID" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_SN", "SN"), ColumnName = "MachinePin" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_NAME", "Name"), ColumnName = "DisplayName" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MAINTENANCEDATE", "Maintenance Date"), ColumnName = "MaintenanceDate" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MAINTENANCETYPE", "Maintenance Type"), ColumnName = "LogType" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MAINTENANCEHOURS", "Maintenance Hours"), ColumnName = "MaintenanceHours" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MAINTENANCEDISTANCE", "Maintenance Distance"), ColumnName = "ODOMeter" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_DISTANCEUOM", "Distance UOM"), ColumnName = "ODOMemterUOM" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_COST", "Cost"), ColumnName = "Cost" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_INVOICENUMBER", "Invoice Number"), ColumnName = "InvoiceNumber" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_COMPLETEDBY", "Completed By"), ColumnName = "CompletedByName" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_DESCRIPTION", "Description"), ColumnName = "Notes" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MAKE", "Make"), ColumnName = "MachineMake" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_MODEL", "Model"), ColumnName = "MachineModel" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ASSETTYPE", "Type"), ColumnName = "MachineType" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ALERTID", "Alert ID"), ColumnName = "AlertID" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ALERTTITLE", "Alert Title"), ColumnName = "AlertTitle" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ALERTTYPE", "Alert Type"), ColumnName = "AlertType" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MRM_ALERTTIME", "Alert Time"), ColumnName = "AlertTime" });

            // Cells are filled by position, so the order of the assignments must match the
            // Columns.Add order above. Adding or moving a column means changing both places.
            foreach (MaintenanceLogInfo mr in mrecords)
            {
                string logType = mr.LogType;
                // Two log type codes get readable labels; every other LogType is written
                // unchanged.
                if (mr.LogType == "TimeOffRoad") logType = "Time/Off-Road";
                else if (mr.LogType == "TimeOverRoad") logType = "Time/Over Road";

                int column = 0;
                // NewRow only creates a row with the table's schema; the row joins the table at
                // Rows.Add.
                DataRow dr = exportTable.NewRow();
                dr[column] = mr.MachineID;
                dr[++column] = mr.MachinePin;
                dr[++column] = mr.DisplayName;
                dr[++column] = mr.StrForMaintenanceDate;
                dr[++column] = logType;
                dr[++column] = mr.MaintenanceHours;
                dr[++column] = mr.ODOMeter;
                dr[++column] = mr.ODOMemterUOM;
                dr[++column] = mr.Cost;
                dr[++column] = mr.InvoiceNumber;
                dr[++column] = mr.CompletedByName;
                dr[++column] = mr.Notes;
                dr[++column] = mr.MachineMake;
                dr[++column] = mr.MachineModel;
                dr[++column] = mr.MachineType;
                // An AlertID of zero or less leaves the cell blank instead of showing a number.
                dr[++column] = (mr.AlertID > 0) ? mr.AlertID.ToString() : "";
                dr[++column] = mr.AlertTitle;
                dr[++column] = mr.AlertType;
                dr[++column] = mr.StrForAlertTime;
                exportTable.Rows.Add(dr);
            }

            // Passed to CreateExcel as null when no layout entry is visible.
            double[] widths = null;
            if (headerSetting.Length > 0)
            {
                // Walks the layout in order and moves each matching column to the layout's index.
                // Example: table [A,B,C] with visible layout [A,C] puts A at 0 and C at 1, giving
                // [A,C,B]. Columns without a visible entry are not removed, only pushed after the
                // others.
                for (int hs = 0; hs < headerSetting.Length; hs++)
                {
                    // Column names in a DataTable are unique, so at most one column matches, and
                    // the break ends the search once it is found.
                    for (int tc = exportTable.Columns.Count - 1; tc >= 0; tc--)
                    {
                        if (headerSetting[hs].ColumnKey == exportTable.Columns[tc].ColumnName)
                        {
                            // A non-empty Caption in the layout replaces the localized caption set
                            // when the column was added.
                            if (!string.IsNullOrWhiteSpace(headerSetting[hs].Caption)) exportTable.Columns[tc].Caption = headerSetting[hs].Caption;

                            // Each nonzero Sort overwrites DefaultView.Sort, so if several entries
                            // set one, the last in layout order wins. A Sort of 1 sorts ascending,
                            // -1 sorts descending, and other values are ignored.
                            if (headerSetting[hs].Sort != 0)
                            {
                                if (headerSetting[hs].Sort == 1) exportTable.DefaultView.Sort = exportTable.Columns[tc].ColumnName;
                                else if (headerSetting[hs].Sort == -1) exportTable.DefaultView.Sort = exportTable.Columns[tc].ColumnName + " desc";
                            }

                            // SetOrdinal shifts the other columns to make room, which is why
                            // processing hs in ascending order yields the layout order.
                            exportTable.Columns[tc].SetOrdinal(hs);
                            break;
                        }
                    }
                }

                // ToTable copies the rows into a new table in the view's sort order and the
                // current column order, and that copy is what gets exported.
                exportTable = exportTable.DefaultView.ToTable();
                // One width per visible layout entry, in layout order, whether or not that entry
                // matched a column.
                widths = headerSetting.Select(h => (double)h.Width).ToArray();
            }

            return exporter.CreateExcel(exportTable, null, widths, null);
        }

        /// <summary>
        /// Exports inspection history as a five-column sheet. clientdata must be a JSON string
        /// array with at least two entries: a flag that picks the data source, and an HTML-encoded
        /// status string used as the filter.
        /// </summary>
        public static byte[] ExportInspectChanges(string lang, string sessionid, string clientdata)
        {
            string[] cldatas = JsonConvert.DeserializeObject<string[]>(clientdata);

            bool isDeliverdAlert = Helper.IsTrue(cldatas[0]);
            // The status text arrives HTML-encoded and is decoded before it goes to the service.
            string inspectStatusStr = HttpUtility.HtmlDecode(cldatas[1]);

            AssetInspectItem[] inspectHisties = null;
            // A true flag reads from TeamIntelligenceClient, otherwise from AssetInspectClient.
            // Both are built from the session ID, are asked for SystemParams.CompanyID with the
            // same status text, and return AssetInspectItem arrays.
            if (isDeliverdAlert)
            {
                TeamIntelligenceClient client = FleetServiceClientHelper.CreateClient<TeamIntelligenceClient>(sessionid);
                inspectHisties = client.GetInspectHistoryItems(
                    SystemParams.CompanyID,
                    inspectStatusStr
                );
            }
            else
            {
                AssetInspectClient client = FleetServiceClientHelper.CreateClient<AssetInspectClient>(sessionid);
                inspectHisties = client.GetInspectHistoryItems(
                     SystemParams.CompanyID,
                     inspectStatusStr
                );
            }

            // A null or empty result returns a zero-length byte array rather than a workbook with
            // only headers, so callers must handle empty output.
            if (inspectHisties == null || inspectHisties.Length == 0) return new byte[0];

            List<AssetInspectInfo> results = new List<AssetInspectInfo>();
            // Helper.CloneProperty is used to populate a fresh AssetInspectInfo from each service
            // item. That object supplies LastUpdatedTimeLocalStr for the date column below.
            foreach (AssetInspectItem itm in inspectHisties)
            {
                AssetInspectInfo it = new AssetInspectInfo();
                Helper.CloneProperty(it, itm);
                results.Add(it);
            }

            // Every key here matches one of the five table columns and has Sort 0. The layout step
            // therefore applies no sort and reorders only if Visible filtering drops entries.
            string headerSettingStr = @"[{""ColumnKey"":""LastUpdatedByUserName"",""Width"":250,""Sort"":0},{""ColumnKey"":""LastUpdatedTimeLocal"",""Width"":150,""Sort"":0},
                                        {""ColumnKey"":""VIN"",""Width"":200,""Sort"":0},{""ColumnKey"":""AssetName"",""Width"":200,""Sort"":0},{""ColumnKey"":""WorkOrderNumber"",""Width"":200,""Sort"":0}]";
            LayoutColumn[] headerSetting = JsonConvert.DeserializeObject<LayoutColumn[]>(headerSettingStr);
            headerSetting = headerSetting.Where(h => h.Visible == true).ToArray();

            ExportToExcel exporter = new ExportToExcel();

            // String-typed columns whose ColumnName values must match the layout keys above.
            DataTable exportTable = new DataTable();
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_IPT_USERNAME", "User Name"), ColumnName = "LastUpdatedByUserName" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_IPT_DATETIME", "Date Time"), ColumnName = "LastUpdatedTimeLocal" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_IPT_VINSN", "VIN/SN"), ColumnName = "VIN" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_IPT_ASSETNAME", "Asset Name"), ColumnName = "AssetName" });
            exportTable.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_IPT_WORKORDER", "Work Order #"), ColumnName = "WorkOrderNumber" });


            // Positional fill again: the five assignments follow the Columns.Add order.
            foreach (AssetInspectInfo ins in results)
            {
                int column = 0;
                DataRow dr = exportTable.NewRow();
                dr[column] = ins.LastUpdatedByUserName;
                dr[++column] = ins.LastUpdatedTimeLocalStr;
                dr[++column] = ins.VIN;
                dr[++column] = ins.AssetName;
                dr[++column] = ins.WorkOrderNumber;

                exportTable.Rows.Add(dr);
            }

            double[] widths = null;
            // Same layout step as the maintenance export: reorder by layout index, apply any
            // caption or view sort, then copy through DefaultView.ToTable.
            if (headerSetting.Length > 0)
            {
                for (int hs = 0; hs < headerSetting.Length; hs++)
                {
                    for (int tc = exportTable.Columns.Count - 1; tc >= 0; tc--)
                    {
                        if (headerSetting[hs].ColumnKey == exportTable.Columns[tc].ColumnName)
                        {
                            if (!string.IsNullOrWhiteSpace(headerSetting[hs].Caption)) exportTable.Columns[tc].Caption = headerSetting[hs].Caption;

                            if (headerSetting[hs].Sort != 0)
                            {
                                if (headerSetting[hs].Sort == 1) exportTable.DefaultView.Sort = exportTable.Columns[tc].ColumnName;
                                else if (headerSetting[hs].Sort == -1) exportTable.DefaultView.Sort = exportTable.Columns[tc].ColumnName + " desc";
                            }

                            exportTable.Columns[tc].SetOrdinal(hs);
                            break;
                        }
                    }
                }

                // The table is recreated from the view even with no sort set, giving a copy in the
                // final column order.
                exportTable = exportTable.DefaultView.ToTable();
                widths = headerSetting.Select(h => (double)h.Width).ToArray();
            }

            return exporter.CreateExcel(exportTable, null, widths, null);
        }

        /// <summary>
        /// Exports the history of one work order between from and to, narrowed by filter, as a
        /// six-column sheet with fixed widths. A null or empty companyid falls back to
        /// SystemParams.CompanyID, and that value is used both to create the WorkOrderProvider
        /// client and in the query.
        /// </summary>
        public static byte[] ExportWorkOrderHistory(string lang, string sessionid, string companyid, long woid, DateTime from, DateTime to, string filter)
        {
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;
            var client = FleetServiceClientHelper
                .CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>(companyid, sessionid);
            var results = client.GetWorkOrderHistorys(companyid, woid, from, to, filter);

            ExportToExcel exporter = new ExportToExcel();

            // The localized text is the ColumnName itself and no Caption is set. There is no
            // layout step, and columns are addressed only by position.
            DataTable exportTable = new DataTable();
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_DATETIMESTAMP", "Date/Time Stamp") });
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_UPDATE", "Update") });
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_UPDATETYPE", "Update Type") });
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_BY", "By") });
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_CATEGORY", "Category") });
            exportTable.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_WO_HIS_DETAIL", "Detail") });

            foreach (var r in results)
            {
                int column = 0;
                string type = "";
                string status = "";
                string category = "";

                // Turns the record's numeric update type, status enum and category code into
                // localized labels for the row.
                GetWorkOrderHistoryStr(lang, r, out type, out status, out category);

                DataRow dr = exportTable.NewRow();
                // DateTime.ToString() with no format uses the current thread culture.
                dr[column] = r.DateTime.ToString();
                // Status goes into the Update column and type into Update Type, following the
                // Columns.Add order rather than the order of the out parameters.
                dr[++column] = status;
                dr[++column] = type;
                dr[++column] = r.UpdateBy;
                dr[++column] = category;
                dr[++column] = r.Detail;

                exportTable.Rows.Add(dr);
            }

            // Six widths, one per column in the order added above; the two lists must change
            // together.
            double[] widths = { 150, 80, 120, 200, 200, 400 };
            return exporter.CreateExcel(exportTable, null, widths, null);
        }

        /// <summary>
        /// Maps a work order history record to three display strings in the requested language. The
        /// out parameters start as empty strings, so a code with no mapping leaves its value blank
        /// rather than unassigned.
        /// </summary>
        private static void GetWorkOrderHistoryStr(string lang, Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderHistoryInfo r, out string type, out string status, out string category)
        {
            type = "";
            status = "";
            category = "";
            // UpdateType 0, 1 and 2 map to Manually, Automatically and System; any other value
            // leaves type empty.
            if (r.UpdateType == 0)
                type = SystemParams.GetTextByKey(lang, "P_WO_HIS_MANUALLY", "Manually");
            else if (r.UpdateType == 1)
                type = SystemParams.GetTextByKey(lang, "P_WO_HIS_AUTOMATICALLY", "Automatically");
            else if (r.UpdateType == 2)
                type = SystemParams.GetTextByKey(lang, "P_WO_HIS_SYSTEM", "System");

            // Modified, Modified2 and Reopen_Modified all share the Modified label. Any status not
            // listed in this chain leaves status empty.
            if (r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Created)
                status = SystemParams.GetTextByKey(lang, "P_WO_HIS_CREATED", "Created");
            else if (r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Modified
                || r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Modified2
                    || r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Reopen_Modified)
                status = SystemParams.GetTextByKey(lang, "P_WO_HIS_MODIFIED", "Modified");
            else if (r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Closed)
                status = SystemParams.GetTextByKey(lang, "P_WO_HIS_CLOSED", "Closed");
            else if (r.UpdateStatus == Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderUpdateStatus.Reopen)
                status = SystemParams.GetTextByKey(lang, "P_WO_HIS_REOPENED", "Re_Opened");

            // Category codes 0 to 48 and 97 to 99 each have their own label. Any other code, for
            // example 50, falls to the default and shows Other.
            switch (r.Category)
            {
                case 0:
                    category = SystemParams.GetTextByKey(lang, "P_WO_WORKORDERSTATUS", "Work Order Status");
                    break;
                case 1:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ASSIGNEDTO", "Assigned To");
                    break;
                case 2:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ADVISOR", "Advisor");
                    break;
                case 3:
                    category = SystemParams.GetTextByKey(lang, "P_WO_WORKORDERTYPE", "Work Order Type");
                    break;
                case 4:
                    category = SystemParams.GetTextByKey(lang, "P_WO_LOCATION", "Location");
                    break;
                case 5:
                    category = SystemParams.GetTextByKey(lang, "P_WO_DEPARTMENT", "Department");
                    break;
                case 6:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ALTERNATESTATUS", "Alternate Status");
                    break;
                case 7:
                    category = SystemParams.GetTextByKey(lang, "P_WO_DESCRIPTION", "Description");
                    break;
                case 8:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INVOICENUMBER", "Invoice Number");
                    break;
                case 9:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INTERNALID", "Internal ID");
                    break;
                case 10:
                    category = SystemParams.GetTextByKey(lang, "P_WO_COMPLETEDATE", "Complete Date");
                    break;
                case 11:
                    category = SystemParams.GetTextByKey(lang, "P_WO_NEXTFOLLOWUPDATE", "Next Follow Up Date");
                    break;
                case 12:
                    category = SystemParams.GetTextByKey(lang, "P_WO_DUEDATE", "Due Date");
                    break;
                case 13:
                    category = SystemParams.GetTextByKey(lang, "P_WO_PARTSEXPECTEDDATE", "Parts Expected Date");
                    break;
                case 14:
                    category = SystemParams.GetTextByKey(lang, "P_WO_LASTLABORDATE", "Last Labor Date");
                    break;
                case 15:
                    category = SystemParams.GetTextByKey(lang, "P_WO_TOTALCOST", "Total Cost");
                    break;
                case 16:
                    category = SystemParams.GetTextByKey(lang, "P_WO_EXPECTEDCOST", "Expected Cost");
                    break;
                case 17:
                    category = SystemParams.GetTextByKey(lang, "P_WO_PARTSCOST1", "Parts Cost");
                    break;
                case 18:
                    category = SystemParams.GetTextByKey(lang, "P_WO_TRAVELTIMECOST1", "Travel Time Cost");
                    break;
                case 19:
                    category = SystemParams.GetTextByKey(lang, "P_WO_LABORCOST1", "Labor Cost");
                    break;
                case 20:
                    category = SystemParams.GetTextByKey(lang, "P_WO_OTHERCOST1", "Other Cost");
                    break;
                case 21:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ESTIMATE", "Estimate");
                    break;
                case 22:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INSPECTION", "Inspection");
                    break;
                case 23:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INVOICE", "Invoice");
                    break;
                case 24:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTUSER", "Segment User");
                    break;
                case 25:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTHOURS", "Segment Hours");
                    break;
                case 26:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTJOBSITE", "Segment Jobsite");
                    break;
                case 27:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTCOST", "Segment Cost");
                    break;
                case 28:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTCOMPONENT", "Segment Component");
                    break;
                case 29:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTCOMPLETED", "Segment Completed");
                    break;
                case 30:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTCOMPLETEDDATE", "Segment Completed Date");
                    break;
                case 31:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTDESCRIPTION", "Segment Description");
                    break;
                case 32:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTNOTES", "Segment Notes");
                    break;
                case 33:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENT", "Segment");
                    break;
                case 34:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ALERTS", "Alerts");
                    break;
                case 35:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTTYPE", "Segment Type");
                    break;
                case 36:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SEGMENTBILLABLE", "Segment Billable");
                    break;
                case 37:
                    category = SystemParams.GetTextByKey(lang, "P_WO_COMPONENT", "Component");
                    break;
                case 38:
                    category = SystemParams.GetTextByKey(lang, "P_WO_BILLABLE", "Billable");
                    break;
                case 39:
                    category = SystemParams.GetTextByKey(lang, "P_WO_BILLTOJOB", "Bill to job");
                    break;
                case 40:
                    category = SystemParams.GetTextByKey(lang, "P_WO_WORKORDERATTACHMENT", "Work Order Attachment");
                    break;
                case 41:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ESTIMATEATTACHMENT", "Estimate Attachment");
                    break;
                case 42:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INVOICEATTACHMENT", "Invoice Attachment");
                    break;
                case 43:
                    category = SystemParams.GetTextByKey(lang, "P_WO_COMPANYNAME", "Company Name");
                    break;
                case 44:
                    category = SystemParams.GetTextByKey(lang, "P_WO_ASSET", "Asset");
                    break;
                case 45:
                    category = SystemParams.GetTextByKey(lang, "P_WO_PARTSORDERNUMBER", "Parts Order Number");
                    break;
                case 46:
                    category = SystemParams.GetTextByKey(lang, "P_WO_PARTSSTATUS", "Parts Status");
                    break;
                case 47:
                    category = SystemParams.GetTextByKey(lang, "P_WO_SALESPERSON", "Salesperson");
                    break;
                case 48:
                    category = SystemParams.GetTextByKey(lang, "P_WO_INSPECTIONTEMPLATE", "Inspection Template");
                    break;
                case 97:
                    category = SystemParams.GetTextByKey(lang, "P_WO_HIS_DELETED", "Deleted");
                    break;
                case 98:
                    category = SystemParams.GetTextByKey(lang, "P_WO_HIS_RESTORED", "Restored");
                    break;
                case 99:
                    category = SystemParams.GetTextByKey(lang, "P_WO_HIS_WOLIFECYCLE", "WO Life Cycle");
                    break;
                // The default means every unlisted category code still yields a label, unlike type
                // and status above.
                default:
                    category = SystemParams.GetTextByKey(lang, "P_WO_HIS_OTHER", "Other");
                    break;
            }
        }
    }
}
