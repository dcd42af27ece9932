/*
 * Turns fuel records and work orders into Excel workbooks and returns them as byte arrays. Each
 * export loads rows through session-bound service clients, copies them into local item types and
 * fills a DataTable whose rows are written by position, so the order of values in each row must
 * match the order of the columns. The table and one numeric value per column go to
 * ExportToExcel.CreateExcel. The work order export also reshapes the table to the caller's JSON
 * layout, which sets visible columns, captions, order and sort, and then drops customer-related
 * columns unless both the CustomerRecord license and a specific user right are present.
 * GetEstimateStatus supplies the localized estimate text for one of those columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Maintenance;
using Newtonsoft.Json;

namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// Loads fuel records for the company, type, date range and search text, optionally narrows
        /// them to one asset, resolves fueling asset names and writes a twelve-column table to a
        /// workbook.
        /// </summary>
        public static byte[] ExportFuelRecordManagement(string lang, string sessionid, string searchtext, DateTime beginDate, DateTime endDate, string type, long assetid)
        {
            // The type text is converted with Convert.ToInt64, so null becomes 0 and non-numeric
            // text throws before any service call is made.
            FuelRecord[] fuelrecords = FleetServiceClientHelper.CreateClient<FuelManagementClient>(sessionid).GetFuelRecords(SystemParams.CompanyID, Convert.ToInt64(type), beginDate, endDate, searchtext);

            // A non-positive assetid keeps every record. The filter is on AssetID, not on the
            // FuelingAsset value that is looked up below.
            if (assetid > 0)
                fuelrecords = fuelrecords.Where(m => m.AssetID == assetid).ToArray();

            // Basic info for all company assets is loaded once, so the loop below resolves names
            // in memory instead of calling the service for each record.
            var assets = FleetServiceClientHelper.CreateClient<AssetQueryClient>(sessionid).GetAssetBasicInfo(SystemParams.CompanyID);

            List<FuelRecordInfo> fuelrecordinfos = new List<FuelRecordInfo>();
            foreach (var record in fuelrecords)
            {
                FuelRecordInfo fi = new FuelRecordInfo();
                // The service record is copied into FuelRecordInfo because that type carries
                // FuelingAssetName, which the service record does not fill.
                Helper.CloneProperty(fi, record);

                // Records with FuelingAsset 0 or less skip the lookup, so their FuelingAssetName
                // is not set here.
                if (fi.FuelingAsset > 0)
                {
                    // When no asset matches, the numeric id is shown instead. For example,
                    // FuelingAsset 42 with no asset 42 in the list is exported as "42".
                    var foundasset= assets.FirstOrDefault(m => m.ID == fi.FuelingAsset);
                    fi.FuelingAssetName = foundasset == null ? fi.FuelingAsset.ToString() : foundasset.DisplayName;
                }

                fuelrecordinfos.Add(fi);
            }    

            ExportToExcel eExcel = new ExportToExcel();

            DataTable dtExport = new DataTable();
            // The localized header text is used as the ColumnName itself. The twelve columns must
            // stay in the same order as the values written in the row loop below.
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_ASSETNAME", "Asset Name") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_MAKE", "Make") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_MODEL", "Model") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_SNVIN", "SN/VIN") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_TRANSACTIONDATE", "Transaction Date") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_DISTRIBUTEDBY", "Distributed By") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_RETAILERNAME", "Retailer Name") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_ASSET", "Asset") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_QUANTITY", "Quantity") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_UOM", "UOM") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_UOMCOST", "Unit Cost") });
            dtExport.Columns.Add(new DataColumn { ColumnName = SystemParams.GetTextByKey(lang, "P_FR_TOTALCOST", "Total Cost") });

            foreach (var fi in fuelrecordinfos)
            {
                // i is the column index. It starts at 0, and each ++i moves the write to the next
                // column, so inserting a column means inserting a value at the same position.
                int i = 0;
                var dr = dtExport.NewRow();

                dr[i] = fi.AssetName;
                dr[++i] = fi.AssetMake;
                dr[++i] = fi.AssetModel;
                dr[++i] = fi.VIN;
                dr[++i] = fi.TransactionLocalDateStr;
                // Only 0 maps to "Fueling Station" and any other value maps to "Fueling Asset".
                // These two strings are not passed through GetTextByKey.
                dr[++i] = fi.DistributedBy == 0 ? "Fueling Station" : "Fueling Asset";
                dr[++i] = fi.RetailerName;
                dr[++i] = fi.FuelingAssetName;
                // The "#,##0.##" format adds group separators and keeps at most two decimals. For
                // example, 1234.5 gives "1,234.5", 2.345 gives "2.35" and 0 gives "0".
                dr[++i] = fi.Quantity.ToString("#,##0.##");
                dr[++i] = fi.Uom;
                dr[++i] = fi.UnitCost.ToString("#,##0.##");
                dr[++i] = fi.TotalCost.ToString("#,##0.##");
                dtExport.Rows.Add(dr);
            }
            // There is one value per column, in column order, so the twelve entries match the
            // twelve columns. Adding a column needs a matching entry here.
            double[] marginsarray = new double[] { 180, 120, 120, 180, 120, 120, 180, 180, 80, 80, 80, 80 };
            return eExcel.CreateExcel(dtExport, null, marginsarray, null);
        }

        /// <summary>
        /// Exports the work order list by merging service work orders with optional maintenance
        /// work orders. It sorts them by work order number, fills a fixed set of columns and then
        /// applies the client layout and customer-data restrictions.
        /// </summary>
        public static byte[] ExportWorkOrders(string lang, Zenlanix.Fleet.Services.User.UserInfo user, string sessionid, string clientdata, string layout)
        {
            // clientdata arrives HTML-encoded, so an entity such as &quot; must become a plain
            // quote before the JSON can be parsed.
            clientdata = System.Web.HttpUtility.HtmlDecode(clientdata);
            WorkOrderQueryParams queryParams = JsonConvert.DeserializeObject<WorkOrderQueryParams>(clientdata);

            WorkOrderListItem[] wolistitems = null;

            // A positive AssetID switches to the per-asset query, and in that case every other
            // filter in queryParams is ignored for service work orders.
            if (queryParams.AssetID > 0)
                wolistitems = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(sessionid).GetWorkOrderItemsByAsset(SystemParams.CompanyID, queryParams.AssetID);
            else
                wolistitems = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(sessionid).GetWorkOrderItems(SystemParams.CompanyID, queryParams.Contacts, queryParams.Statuses, queryParams.OrderTypes, queryParams.AssetGroups, queryParams.SearchText, queryParams.Completed, queryParams.Locations, queryParams.Departments, queryParams.Advisors);
            // Only visible layout entries are kept. They later decide which columns remain, in
            // which order, with which captions and sort, and with which widths.
            var layoutColumns = JsonConvert.DeserializeObject<LayoutColumn[]>(layout);
            layoutColumns = layoutColumns.Where(cl => cl.Visible).ToArray();

            List<WeltaVex.Contractor.Maintenance.WorkOrderListItemClient> workOrdersList = new List<WeltaVex.Contractor.Maintenance.WorkOrderListItemClient>();

            WeltaVex.Contractor.Maintenance.WorkOrderListItemClient[] maintenanceitems = null;
            // Maintenance work orders are fetched only when ShowMaintenance is set. Otherwise
            // maintenanceitems stays null and the block below is skipped.
            if (queryParams.ShowMaintenance)
                maintenanceitems = WeltaVex.Contractor.Maintenance.MaintenanceManagement.GetMaintenanceWorkOrders(sessionid, SystemParams.CompanyID, queryParams.Contacts, queryParams.AssetGroups, queryParams.SearchText, user.UID);

            if (maintenanceitems != null)
            {
                // Users below Admin see only maintenance items whose asset is in their list of
                // available assets. Admin and higher get every item.
                if (user.UserType < UserTypes.Admin)
                {
                    var availableassetids = FleetServiceClientHelper.CreateClient<AssetQueryClient>(sessionid).GetAvailableAssetsForUsers(SystemParams.CompanyID, user.UID);

                    // remove unavailable assets.
                    foreach (var mi in maintenanceitems)
                    {
                        // When the service returns a null id list, nothing is filtered out and
                        // every maintenance item is kept.
                        if (availableassetids != null && !availableassetids.Contains(mi.AssetId))
                            continue;

                        workOrdersList.Add(mi);
                    }
                }
                else
                    workOrdersList.AddRange(maintenanceitems);
            }

            // Each service item is copied into the same client type as the maintenance items, so
            // both lists can be sorted and written by the same code. These items are appended
            // after the maintenance items.
            foreach (var wi in wolistitems)
            {
                var element = new WeltaVex.Contractor.Maintenance.WorkOrderListItemClient();
                Helper.CloneProperty(element, wi);

                // enforce date type for sorting
                if (element.CreateDate.HasValue)
                    element.CreateDate = element.CreateDate.Value.Date;
                if (element.LastCommunicationDate.HasValue)
                    element.LastCommunicationDate = element.LastCommunicationDate.Value.Date;
                if (element.LastInternalCommunicationDate.HasValue)
                    element.LastInternalCommunicationDate = element.LastInternalCommunicationDate.Value.Date;

                workOrdersList.Add(element);
            }

            // The first layout column with a non-zero Sort decides the initial order. Only "Id"
            // with -1 gives descending order, and every other case, including no sorted column,
            // sorts ascending.
            var firstcolumn = layoutColumns.FirstOrDefault(c => c.Sort != 0);
            if (firstcolumn != null && firstcolumn.ColumnKey == "Id" && firstcolumn.Sort == -1)
            {
                // A null WorkOrderNumber is treated as "", so such items come last in descending
                // order and first in ascending order.
                workOrdersList = workOrdersList.OrderByDescending(wol => wol.WorkOrderNumber ?? "").ToList();
            }
            else
            {
                // The ordering compares strings, not numbers, so "10" comes before "9".
                workOrdersList = workOrdersList.OrderBy(wol => wol.WorkOrderNumber ?? "").ToList();
            }

            ExportToExcel eExcel = new ExportToExcel();

            DataTable dt = new DataTable();
            // ColumnName is the key that layout entries match through ColumnKey, and Caption is
            // the header text. Renaming a ColumnName breaks the match with saved layouts.
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_WORKORDERNUMBER", "Work Order Number"), ColumnName = "Id" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_WORKORDERTYPE", "Work Order Type"), ColumnName = "WorkOrderType" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_ASSIGNEDTO", "Assigned To"), ColumnName = "AssignedToName" });
            // The object type lets this column hold a CExcelCellValue carrying a background color,
            // not only plain text.
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_STATUS", "Status"), ColumnName = "StatusName", DataType = typeof(object) });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_DESCRIPTION", "Description"), ColumnName = "Description" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_ASSET", "Asset"), ColumnName = "AssetName" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_VIN", "VIN"), ColumnName = "VIN" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_MAKE", "Make"), ColumnName = "Make" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_MODEL", "Model"), ColumnName = "Model" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_CUSTOMERCODE", "Customer Code"), ColumnName = "CustomerCode" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_CR_COMPANYNAME", "Company Name"), ColumnName = "Customer" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTCOMMUNICATIONTEXT", "Last Communication Text"), ColumnName = "LastCommunication" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTCOMMUNICATIONBY", "Last Communication By"), ColumnName = "LastCommunicationBy" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTCOMMUNICATIONDATE", "Last Communication Date"), ColumnName = "LastCommunicationDate" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_DEPARTMENT", "Department"), ColumnName = "Department" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LOCATION", "Location"), ColumnName = "Location" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_ADVISOR", "Advisor"), ColumnName = "Advisor" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_SALESPERSON", "Salesperson"), ColumnName = "SalespersonName" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_CURRJOBSITE", "Current Jobsite"), ColumnName = "CurrentJobsites" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_CREATEDDATE", "Created Date"), ColumnName = "CreateDate" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_CREATIONDATE", "Creation Date"), ColumnName = "CreationDate" });
            // This column and the two date columns after it use object for the same reason, so an
            // overdue date can be stored as a colored CExcelCellValue.
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_DUEDATE", "Due Date"), ColumnName = "DueDate", DataType = typeof(object) });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_NEXTFOLLOWUPDATE", "Next Follow Up Date"), ColumnName = "NextFollowUpDate", DataType = typeof(object) });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_PARTSEXPECTEDDATE", "Parts Expected Date"), ColumnName = "PartsExpectedDate", DataType = typeof(object) });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTLABORDATE", "Last Labor Date"), ColumnName = "LastLaborDate" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_COMPLETEDDATE", "Completed Date"), ColumnName = "CompleteDate" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_INVOICENUMBER", "Invoice Number"), ColumnName = "InvoiceNumber" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_ALTERNATESTATUS", "Alternate Status"), ColumnName = "AlternateStatus" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_INSPECTIONS", "Inspections"), ColumnName = "InspectionCount" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_INSPECTIONREQUIRED", "Inspection Required"), ColumnName = "InspectionRequired" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_AUTOSENDCOMMUNICATIONENABLED", "Auto-send Communication Enabled"), ColumnName = "AutoText" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_NOTES", "Notes"), ColumnName = "Notes" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_CONTACTS", "Contacts"), ColumnName = "Contacts" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_ESTIMATESTATUS", "Estimate Status"), ColumnName = "EstimateStatus" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_PUBLISHEDESTIMATES", "Published Estimates"), ColumnName = "PublishedEstimates" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_APPROVEDESTIMATES", "Approved Estimates"), ColumnName = "ApprovedEstimates" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_REJECTEDESTIMATES", "Rejected Estimates"), ColumnName = "RejectedEstimates" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_PENDINGESTIMATES", "Pending Estimates"), ColumnName = "PendingEstimates" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_COMPONENT", "Component"), ColumnName = "Component" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_BILLABLE", "Billable"), ColumnName = "Billable" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_BILLTOJOB", "Bill to job"), ColumnName = "BillToJob" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_PARTSORDERNUMBER", "Parts Order Number"), ColumnName = "PartsOrderNumber" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_PARTSSTATUS", "Parts Status"), ColumnName = "PartsStatus" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTINTERNALCOMMUNICATION", "Last Internal Communication"), ColumnName = "LastInternalCommunication" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTINTERNALCOMMUNICATIONBY", "Last Internal Communication By"), ColumnName = "LastInternalCommunicationBy" });
            dt.Columns.Add(new DataColumn { Caption = SystemParams.GetTextByKey(lang, "P_WO_LASTINTERNALCOMMUNICATIONDATE", "Last Internal Communication Date"), ColumnName = "LastInternalCommunicationDate" });

            foreach (var workOrdersItem in workOrdersList)
            {
                // Values are written by position in the order the columns were added above, so
                // both lists must change together.
                int i = 0;
                var dr = dt.NewRow();

                // When there is no work order number, a positive Id is used instead. For example,
                // a null number with Id 57 is written as "57", while Id 0 leaves the cell empty.
                var strWorkOrderNumber = workOrdersItem.WorkOrderNumber ?? "";
                if (String.IsNullOrEmpty(strWorkOrderNumber) && workOrdersItem.Id > 0)
                    strWorkOrderNumber = workOrdersItem.Id.ToString();

                dr[i] = strWorkOrderNumber;
                dr[++i] = workOrdersItem.WorkOrderType;
                dr[++i] = workOrdersItem.AssignedToName;

                // White is the default status background. ColorTranslator.FromHtml accepts
                // HTML-style values such as "#FF8800" or color names.
                var color = System.Drawing.Color.White;
                // An unparsable color string throws, and the empty catch keeps white so that one
                // bad value does not stop the export.
                try
                {
                    if (!string.IsNullOrWhiteSpace(workOrdersItem.StatusColor))
                        color = System.Drawing.ColorTranslator.FromHtml(workOrdersItem.StatusColor);
                }
                catch { }

                // The status text is always wrapped with its color, even when the color stayed
                // white.
                CExcelCellValue val = new CExcelCellValue { Value = workOrdersItem.StatusName, BackgroundColor = color };
                dr[++i] = val;

                dr[++i] = workOrdersItem.Description;
                dr[++i] = workOrdersItem.AssetName;
                dr[++i] = workOrdersItem.VIN;
                dr[++i] = workOrdersItem.Make;
                dr[++i] = workOrdersItem.Model;
                dr[++i] = workOrdersItem.CustomerCode;
                dr[++i] = workOrdersItem.CustomerName;
                dr[++i] = workOrdersItem.LastCommunication;
                dr[++i] = workOrdersItem.LastCommunicationBy;
                dr[++i] = workOrdersItem.LastCommunicationDateStr;
                dr[++i] = workOrdersItem.Department;
                dr[++i] = workOrdersItem.Location;
                dr[++i] = workOrdersItem.AdvisorName;
                dr[++i] = workOrdersItem.SalespersonName;
                dr[++i] = workOrdersItem.CurrentJobsites;
                dr[++i] = workOrdersItem.CreateDateStr;
                dr[++i] = workOrdersItem.CreationDateStr;

                color = System.Drawing.Color.White;
                // A date is overdue only if the work order is not completed and the date is
                // strictly before today. For example, a due date of yesterday turns red, while a
                // due date of today or a completed order stays plain text.
                if (!workOrdersItem.Completed && workOrdersItem.DueDate != null && workOrdersItem.DueDate.Value < DateTime.Now.Date)
                    color = System.Drawing.Color.Red;

                if (color == Color.Red)
                {
                    dr[++i] = new CExcelCellValue { Value = workOrdersItem.DueDateStr, BackgroundColor = color };
                }
                else
                    dr[++i] = workOrdersItem.DueDateStr;


                color = System.Drawing.Color.White;
                // Same overdue rule, applied to the next follow-up date.
                if (!workOrdersItem.Completed && workOrdersItem.NextFollowUpDate != null && workOrdersItem.NextFollowUpDate.Value < DateTime.Now.Date)
                    color = System.Drawing.Color.Red;

                if (color == Color.Red)
                {
                    dr[++i] = new CExcelCellValue { Value = workOrdersItem.NextFollowUpDateStr, BackgroundColor = color };
                }                    
                else
                    dr[++i] = workOrdersItem.NextFollowUpDateStr;


                color = System.Drawing.Color.White;
                // Same overdue rule, applied to the parts expected date.
                if (!workOrdersItem.Completed && workOrdersItem.PartsExpectedDate != null && workOrdersItem.PartsExpectedDate.Value < DateTime.Now.Date)
                    color = System.Drawing.Color.Red;

                if (color == Color.Red)
                {
                    dr[++i] = new CExcelCellValue { Value = workOrdersItem.PartsExpectedDateStr, BackgroundColor = color };
                }
                else
                    dr[++i] = workOrdersItem.PartsExpectedDateStr;

                dr[++i] = workOrdersItem.LastLaborDateStr;
                dr[++i] = workOrdersItem.CompleteDateStr;
                dr[++i] = workOrdersItem.InvoiceNumber;
                dr[++i] = workOrdersItem.AlternateStatus;
                dr[++i] = workOrdersItem.InspectionCount;
                // These Yes/No values, like the Billable one below, are not localized.
                dr[++i] = workOrdersItem.InspectionRequired ? "Yes" : "No";
                dr[++i] = workOrdersItem.AutoText ? "Yes" : "No";
                dr[++i] = workOrdersItem.Notes;
                dr[++i] = GetWOContacts(workOrdersItem.Contacts);
                // The estimate status enum is turned into localized text, and NoEstimate becomes
                // an empty cell.
                dr[++i] = GetEstimateStatus(workOrdersItem.EstimateStatus, lang);
                dr[++i] = workOrdersItem.PublishedEstimates;
                dr[++i] = workOrdersItem.ApprovedEstimates;
                dr[++i] = workOrdersItem.RejectedEstimates;
                dr[++i] = workOrdersItem.PendingEstimates;
                dr[++i] = workOrdersItem.Component;
                dr[++i] = workOrdersItem.Billable ? "Yes" : "No";
                dr[++i] = workOrdersItem.BillToJobName;
                dr[++i] = workOrdersItem.PartsOrderNumber;
                dr[++i] = workOrdersItem.PartsStatus;
                dr[++i] = workOrdersItem.LastInternalCommunication;
                dr[++i] = workOrdersItem.LastInternalCommunicationBy;
                dr[++i] = workOrdersItem.LastInternalCommunicationDateStr;

                dt.Rows.Add(dr);
            }
            // This stays null when the layout has no visible entries, and CreateExcel then
            // receives null in place of per-column values.
            double[] marginsarray = null;

            // The table is reshaped only when visible layout entries exist. Otherwise every column
            // is exported in the order it was added.
            if (layoutColumns.Length > 0)
            {
                // Layout entries whose key names no column in the table are ignored.
                layoutColumns = layoutColumns.Where(c => dt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == c.ColumnKey)).ToArray();

                // REMOVE all columns that don't exist in layoutcolumns
                for (int ci = dt.Columns.Count - 1; ci >= 0; ci--)
                {
                    // fcol records whether any layout entry names the current column. The loop
                    // runs backward so that removing a column does not shift the columns not yet
                    // checked.
                    bool fcol = false;
                    for (int fi = 0; fi < layoutColumns.Length; fi++)
                    {
                        if (layoutColumns[fi].ColumnKey == dt.Columns[ci].ColumnName)
                        {
                            fcol = true;
                            break;
                        }
                    }

                    if (!fcol)
                        dt.Columns.RemoveAt(ci);

                }

                // Removal left only columns named in the layout, and every layout key now names a
                // column. So moving each matched column to index fi puts the columns in layout
                // order. For example, layout [Make, Id] puts Make at 0 and Id at 1.
                for (int fi = 0; fi < layoutColumns.Length; fi++)
                {
                    for (int ci = dt.Columns.Count - 1; ci >= 0; ci--)
                    {
                        if (layoutColumns[fi].ColumnKey == dt.Columns[ci].ColumnName)
                        {
                            // A non-blank layout caption replaces the localized header, and a
                            // blank one keeps it.
                            if (!string.IsNullOrWhiteSpace(layoutColumns[fi].Caption))
                                dt.Columns[ci].Caption = layoutColumns[fi].Caption;


                            // Each assignment to DefaultView.Sort replaces the one before, so when
                            // several layout columns carry a sort, the last one in layout order
                            // decides the row order.
                            if (layoutColumns[fi].Sort != 0 && dt.Columns[ci].Caption != "Id")
                            {
                                if (layoutColumns[fi].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[ci].ColumnName;
                                else if (layoutColumns[fi].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[ci].ColumnName + " desc";
                            }

                            dt.Columns[ci].SetOrdinal(fi);

                            break;
                        }
                    }

                }

                // ToTable copies the rows in the view's sort order into a new table. With no sort
                // set, the rows keep the work order number order built above.
                dt = dt.DefaultView.ToTable();

                // One value per layout entry, two thirds of its width. For example, a width of 150
                // becomes 100.
                marginsarray = layoutColumns.Select(c => ((double)c.Width)*2/3).ToArray();
            }


            // Customer columns need both the CustomerRecord license and full control on the right
            // with id 235. Missing either one removes them.
            var hasCustomerRecordLicense = SystemParams.HasLicense("CustomerRecord");
            var hasCustomerPermission = SystemParams.CheckRight(SystemParams.CompanyID, user,
                235,
                Permissions.FullControl);

            if (!hasCustomerRecordLicense || !hasCustomerPermission)
            {
                // The loop walks columns backward so that removing one does not skip the next.
                // Names absent from the table, because the layout removed them, are simply not
                // found.
                for (int ci = dt.Columns.Count - 1; ci >= 0; ci--)
                {
                    var col = dt.Columns[ci];
                    var items = new[] { "Advisor", "CustomerCode", "Contacts", "LastCommunication", "LastCommunicationDate", "LastCommunicationBy", "AlternateStatus", "EstimateStatus", "PublishedEstimates", "ApprovedEstimates", "RejectedEstimates", "PendingEstimates", "AutoText" };
                    if (items.Contains(col.ColumnName))
                        dt.Columns.Remove(col);
                }
            }


            // These removals happen after marginsarray was built from the layout, so the array is
            // passed unchanged.
            return eExcel.CreateExcel(dt, null,marginsarray , null);
        }

        /// <summary>
        /// Maps an estimate status to its localized label, using GetTextByKey with an English
        /// fallback for each listed value.
        /// </summary>
        private static string GetEstimateStatus(WorkOrderEstimateStatus s, string lang)
        {
            string strStatus = "";

            if (s == WorkOrderEstimateStatus.Draft)
                strStatus = SystemParams.GetTextByKey(lang, "P_WO_DRAFT", "Draft");
            else if (s == WorkOrderEstimateStatus.AwaitingCustomerApproval)
                strStatus = SystemParams.GetTextByKey(lang, "P_WO_AWAITINGCUSTOMERAPPROVAL", "Awaiting Customer Approval");
            else if (s == WorkOrderEstimateStatus.CancelledByDealer)
                strStatus = SystemParams.GetTextByKey(lang, "P_WO_CANCELLEDBYDEALER", "Cancelled by Dealer");
            else if (s == WorkOrderEstimateStatus.CustomerRejected)
                strStatus = SystemParams.GetTextByKey(lang, "P_WO_CUSTOMERREJECTED", "Customer Rejected");
            else if (s == WorkOrderEstimateStatus.CustomerApproved)
                strStatus = SystemParams.GetTextByKey(lang, "P_WO_CUSTOMERAPPROVED", "Customer Approved");
            else if (s == WorkOrderEstimateStatus.NoEstimate)
                strStatus = "";

            // NoEstimate, and any value not listed above, returns an empty string.
            return strStatus;
        }
    }
}
