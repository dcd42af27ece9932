/*
 * Reads work order data from the database and the fleet services, checks whether a user may open a
 * work order, and renders work orders and survey reports as HTML. GenerateWorkOrderPrintHtml is
 * the main rendering path. It loads the order through WorkOrderProvider and appends, in order, the
 * asset and order table, one block per segment, the alert grids from WorkorderAlertsFormart, and
 * one table per linked inspection; each part comes from a private static helper that returns an
 * HTML fragment. The alert grids come from GetWorkOrderAlerts, which groups and counts alerts by
 * category and totals the expected PM cost before AlertsFormat lays them out. The instance query
 * methods use the connection string given to the constructor, while the static methods reach
 * services only through the session or company id passed to them. GetSurveyReportEmail stands
 * apart: it draws charts to JPEG images and returns them as attachments that the HTML body
 * references by content id.
 */
using Zenlanix.Data;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using Zenlanix.Fleet.Services.Inspection;
using System.IO;
using Zenlanix.Fleet.Services.AssetHealth;

namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// 工单Manager
    /// </summary>
    public class WorkOrderManager : BusinessBase
    {
        /// <summary>
        /// Passes the connection string to BusinessBase; the instance query methods below run their
        /// SQL through the helpers that base class provides.
        /// </summary>
        public WorkOrderManager(string dbstr) : base(dbstr)
        {
        }
        /// <summary>
        /// Returns the ids of work orders on one machine whose STATUS is anything other than
        /// 'Completed' and that are not flagged deleted, with a NULL DELETED counting as not
        /// deleted. Returns an empty array when no row matches.
        /// </summary>
        public long[] GetOpenWorkOrderID(string machineid)
        {
            var dt = GetDataTableBySQL("select WORKORDERID from WORKORDER where MACHINEID={0} and STATUS<>'Completed' and isnull(DELETED,0)=0", machineid);
            var list = new List<long>();
            foreach (DataRow dr in dt.Rows)
            {
                // Each id is read with GetFieldInt using a default of 0 and then stored in the
                // long list.
                list.Add(FIDbAccess.GetFieldInt(dr[0], 0));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 判断否有权限访问此工单
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="woid"></param>
        /// <param name="mid"></param>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public bool CanAccessWorkOrder(string sessionid, string woid, string mid, string useriid)
        {
            // Access starts granted, and each of the two checks below can only revoke it: an
            // assignment check for mechanics and an asset check for user types ordered below
            // ForesightManager. A user who fits neither rule keeps access.
            var isOK = true;
            // The user record is fetched by IID from the user service, so the checks below depend
            // on its IsForesightUser, ContactType and UserType values.
            var client = FleetServiceClientHelper.CreateClient<UserQueryClient>(sessionid);
            var user = client.GetUserByIID(useriid);
            // A mechanic who is not a Foresight user passes only if the WORKORDER row with this id
            // has ASSIGNEDTO equal to the user's IID; a count of 0, or a null result read as 0,
            // denies access.
            if (!user.IsForesightUser && user.ContactType == ContactTypes.Mechanic)
            {
                //获取分配给此技师的所有工单
                isOK = FIDbAccess.GetFieldInt(GetRC1BySQL("select count(1) from WORKORDER where WORKORDERID={0} and ASSIGNEDTO={1}", woid, useriid), 0) > 0;
            }
            // Runs only while access is still granted, so a mechanic who has already been denied
            // skips the service calls below.
            if (isOK && user.UserType < UserTypes.ForesightManager)
            {
                //获取用户可访问的资产信息
                long AssetOwnerID = -1;
                // When the caller supplies mid, it is taken as the asset id and the work order is
                // not loaded. If mid is not a valid long, TryParse leaves AssetOwnerID at 0, and 0
                // is the value checked against the user's assets.
                if (!string.IsNullOrEmpty(mid))
                    long.TryParse(mid, out AssetOwnerID);
                else
                {
                    //查询工单关联资产信息
                    var wp = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(sessionid);
                    // Without mid, the asset id comes from the work order itself, so woid must
                    // parse as a long here or Convert.ToInt64 throws.
                    var woinfo = wp.GetWorkOrderInfo(SystemParams.CompanyID, Convert.ToInt64(woid));
                    AssetOwnerID = woinfo.AssetID;
                }
                var client_asset = FleetServiceClientHelper.CreateClient<AssetQueryClient>(sessionid);
                // Asks the asset service which asset ids this user may see in the configured
                // company.
                var assetids = client_asset.GetAvailableAssetsForUsers(SystemParams.CompanyID, useriid);
                // A null list imposes no restriction and leaves access as it was; an empty list
                // denies every asset, since it contains nothing.
                if (assetids != null)
                {
                    if (!assetids.Contains(AssetOwnerID))
                        isOK = false;
                }
            }
            return isOK;
        }
        /// <summary>
        /// Lists the invoice numbers of maintenance log entries tied to this work order's alerts,
        /// newest entry first, skipping machines marked hidden and entries without an invoice
        /// number. The query has no DISTINCT, so one invoice logged against two alerts appears
        /// twice.
        /// </summary>
        public string[] GetInvoiceNumber(string woid)
        {
            // The comma join to MACHINES with the a.MACHINEID condition makes the left join act as
            // an inner one: work order alerts with no matching log row are dropped.
            var dt = GetDataTableBySQL("select a.INVOICENUMBER from WORKORDER_ALERTS t  left join MAINTENANCELOG a on a.ALERTID=t.ALERTID,MACHINES b \r\n            where t.WORKORDERID={0} and a.MACHINEID = b.MACHINEID and ISNULL(b.HIDE,0)<>1 and ISNULL(a.INVOICENUMBER,'')<>'' ORDER BY a.ADDEDON DESC", woid);
            if (dt.Rows.Count == 0) return new string[0];
            var list = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // The SQL already excludes empty invoice numbers; this check also drops any blank
                // value read through the empty-string default.
                var aStr = FIDbAccess.GetFieldString(dr["INVOICENUMBER"], string.Empty);
                if (!string.IsNullOrEmpty(aStr))
                    list.Add(aStr);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Returns every distinct, non-empty LOCATION across all work orders; the query has no
        /// machine or company filter.
        /// </summary>
        public string[] GetLocations()
        {
            var dt = GetDataTableBySQL("select distinct LOCATION from WORKORDER where ISNULL(LOCATION,'')<>''");
            if (dt.Rows.Count == 0) return new string[0];
            var list = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                var aStr = FIDbAccess.GetFieldString(dr["LOCATION"], string.Empty);
                if (!string.IsNullOrEmpty(aStr))
                    list.Add(aStr);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Same pattern as GetLocations, applied to the DEPARTMENT column.
        /// </summary>
        public string[] GetDepartments()
        {
            var dt = GetDataTableBySQL("select distinct DEPARTMENT from WORKORDER where ISNULL(DEPARTMENT,'')<>''");
            if (dt.Rows.Count == 0) return new string[0];
            var list = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                var aStr = FIDbAccess.GetFieldString(dr["DEPARTMENT"], string.Empty);
                if (!string.IsNullOrEmpty(aStr))
                    list.Add(aStr);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Same pattern as GetLocations, applied to the ADVISOR column.
        /// </summary>
        public string[] GetAdvisors()
        {
            var dt = GetDataTableBySQL("select distinct ADVISOR from WORKORDER where ISNULL(ADVISOR,'')<>''");
            if (dt.Rows.Count == 0) return new string[0];
            var list = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                var aStr = FIDbAccess.GetFieldString(dr["ADVISOR"], string.Empty);
                if (!string.IsNullOrEmpty(aStr))
                    list.Add(aStr);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds a printable HTML fragment for one work order in this order: a title, the asset
        /// and work order table, one block per segment, then the alert grids and inspection reports
        /// inside a shared indented div. The result has no html or body wrapper. Labels are looked
        /// up for the given language through SystemParams.GetTextByKey, with the English text
        /// passed as the third argument.
        /// </summary>
        public static string GenerateWorkOrderPrintHtml(string sessionid, string companyid, long woid, string lang)
        {
            //加载工单
            var wp = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(companyid, sessionid);
            // The work order, its segments and its inspection items are loaded with the company id
            // given by the caller. The alert grids go through GetWorkOrderAlerts, which uses
            // SystemParams.CompanyID instead.
            var wo = wp.GetWorkOrderInfo(companyid, woid);

            // The whole fragment is built in one StringBuilder; each helper returns its own
            // string, which is appended here in order.
            var ht = new StringBuilder();

            ht.AppendLine("<H1 style='text-align:center;'>" + SystemParams.GetTextByKey(lang, "P_WORKORDER", "Work Order") + "</H1>");
            // The localized sentence holds the placeholder {0} wrapped in angle brackets. The
            // brackets are escaped to entities so they print as text, and AppendFormat then fills
            // {0} with the HTML-encoded work order number. Any other braces in a translation would
            // be read as format items.
            var s1 = SystemParams.GetTextByKey(lang, "P_WO_DETAILFORWORKORDERARELISTEDBELOW", "Details for work order <{0}> are listed below:").Replace("<", "&lt;").Replace(">", "&gt;");
            ht.AppendFormat("<div style='font-weight:bold;padding-bottom:5px;'>" + s1 + "</div>", HttpUtility.HtmlEncode(wo.WorkOrderNumber));
            ht.AppendLine("");

            ht.AppendLine("<div style='padding-left:30px;margin-bottom:36px;'>");
            //资产情况
            var assetclient = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid);
            // Asset details are fetched by the work order's AssetID and rendered together with the
            // order by GenerateWorkOrderInfoHtml.
            var asset = assetclient.GetAssetDetailInfo(companyid, wo.AssetID);
            ht.Append(GenerateWorkOrderInfoHtml(asset, wo, lang));
            ht.AppendLine("</div>");

            // Segments are numbered from 1 in the order the service returns them; a null or empty
            // array writes no segment blocks.
            var sesegments = wp.GetSegments(companyid, woid);
            if (sesegments != null && sesegments.Length > 0)
            {
                for (int i = 0; i < sesegments.Length; i++)
                {
                    var se = sesegments[i];
                    ht.Append(GenerateSegmentHtml(se, i + 1, lang));
                }
            }

            // This div stays open around the alert grids and every inspection table and is closed
            // after the inspection loop.
            ht.Append("<div style='margin-bottom:36px;margin-left:30px;'>");
            ht.Append(WorkorderAlertsFormart(woid, lang, sessionid));


            // Each linked inspection is fetched by its item Id through a new AssetInspectClient
            // per item and appended as its own table.
            var items = wp.GetWOInspectItems(companyid, woid);
            if (items != null && items.Length > 0)
            {
                foreach (var item in items)
                {
                    var report = FleetServiceClientHelper.CreateClient<AssetInspectClient>(companyid, sessionid).GetInspection(companyid, item.Id);

                    ht.Append(GenerateInspectionHtml(report, lang));
                }
            }
            ht.Append("</div>");


            return ht.ToString();
        }
        /// <summary>
        /// Builds a two-column label and value table. Text values are HTML-encoded, while numbers,
        /// booleans and dates are formatted directly. The meter, cost, invoice and billing rows
        /// appear only when the work order is completed, and Notes is always the last row.
        /// </summary>
        private static string GenerateWorkOrderInfoHtml(Zenlanix.Fleet.Services.Asset.AssetDetailInfo  asset, WorkOrderInfo wo, string lang)
        {
            var ht = new StringBuilder();
            ht.Append("<table>");
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_ASSETNAME", "Asset Name") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.Name));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_ASSETNAMECUSTOM", "Asset Name (Custom)") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.Name2));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_VIN", "VIN/SN") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.VIN));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_MAKE", "Make") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.MakeName));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_MODEL", "Model") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.ModelName));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_ASSETTYPE", "Asset Type") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.TypeName));
            ht.AppendLine("");
            // On-road assets show the corrected odometer and all others the corrected hour meter,
            // formatted with thousands separators and no decimals, so 12345.6 appears as 12,346. A
            // missing reading leaves the cell empty.
            if (asset.OnRoad)
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_CURRENTODOMETER", "Current Odometer") + "</td><td>{0}</td></tr>", asset.CurrentOdometer == null ? "" : asset.CurrentOdometer.Corrected.ToString("#,##0"));
            else
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_CURRENTHOURS", "Current Hours") + "</td><td>{0}</td></tr>", asset.CurrentHours == null ? "" : asset.CurrentHours.Corrected.ToString("#,##0"));
            ht.AppendLine("");
            // Jobsite names are encoded as one string; the location row stays empty when the asset
            // has no CurrentLocation.
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_CURRJOBSITE", "Current Jobsite") + " </td><td>{0}</td></tr>", HttpUtility.HtmlEncode(asset.CurrentJobSiteNames));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_CURRLOCATION", "Current Location") + " </td><td>{0}</td></tr>", asset.CurrentLocation == null ? "" : HttpUtility.HtmlEncode(asset.CurrentLocation.Address));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_WORKORDERTYPE", "Work Order Type") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.WorkOrderType));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_COMPONENT", "Work Order Type") + "</td><td>{0}</td></tr>", wo.Completed);
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_ASSIGNEDTO", "Assigned To") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.AssignedToName));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_STATUS", "Status") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.StatusName));
            ht.AppendLine("");
            // Dates are printed with ToShortDateString, so their format follows the current thread
            // culture, not lang.
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_DUEDATE", "Due Date") + "</td><td>{0}</td></tr>", wo.DueDate == null ? "" : wo.DueDate.Value.ToShortDateString());
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_NEXTFOLLOWUPDATE", "Next Follow Up Date") + "</td><td>{0}</td></tr>", wo.NextFollowUpDate == null ? "" : wo.NextFollowUpDate.Value.ToShortDateString());
            ht.AppendLine("");
            // The description is encoded first and only then has its newlines turned into br tags,
            // so the inserted tags are not escaped themselves.
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_DESCRIPTION", "Description") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.Description ?? "").Replace("\n", "<br>"));
            ht.AppendLine("");

            // Rows from Meter Type through Bill To Job are written only when Completed is true.
            if (wo.Completed)
            {
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_METERTYPE", "Meter Type") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.MeterType));
                ht.AppendLine("");
                // MeterType is compared ignoring case. 'Both' shows the hour meter row and the
                // odometer row, 'HourMeter' or 'Odometer' shows only one of them, and any other
                // value shows neither. These two rows are not followed by AppendLine.
                if (string.Compare(wo.MeterType, "HourMeter", true) == 0 || string.Compare(wo.MeterType, "Both", true) == 0)
                    ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_HOURMETER", "Hour Meter") + "</td><td>{0}</td></tr>", wo.HourMeter);
                if (string.Compare(wo.MeterType, "Odometer", true) == 0 || string.Compare(wo.MeterType, "Both", true) == 0)
                    ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_ODOMETER", "Odometer") + "</td><td>{0}&nbsp;{1}</td></tr>", wo.Odometer, HttpUtility.HtmlEncode(wo.OdometerUnits));
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_WORKORDERTOTALCOST", "Work Order Total Costs ($)") + "</td><td>{0}</td></tr>", wo.WorkOrderTotalCost);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_OTHERCOST", "Other Cost ($)") + "</td><td>{0}</td></tr>", wo.OtherCost);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_PARTSCOST", "Parts Cost ($)") + "</td><td>{0}</td></tr>", wo.PartsCost);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_TRAVELTIMECOST", "Travel Time Cost ($)") + "</td><td>{0}</td></tr>", wo.TravelTimeCost);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_LABORCOST", "Labor Cost ($)") + "</td><td>{0}</td></tr>", wo.LaborCost);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_HOURLYRATE", "Hourly Rate") + "</td><td>{0}</td></tr>", wo.HourlyRate);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_TIMETOCOMPLATEHOURS", "Labor Hours") + "</td><td>{0}</td></tr>", wo.HoursToComplete);
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_COMPLETEDDATE", "Completed Date") + "</td><td>{0}</td></tr>", wo.CompleteDate == null ? "" : wo.CompleteDate.Value.ToShortDateString());
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_INTERNALID", "Internal ID") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.InternalID));
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_INVOICENUMBER", "Invoice Number") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.InvoiceNumber));
                ht.AppendLine("");
                // The Billable and Bill To Job labels are fixed English text and are not looked up
                // by language.
                ht.AppendFormat("<tr><td class='label'>Billable</td><td>{0}</td></tr>", wo.Billable ? "Yes" : "No");
                ht.AppendLine("");
                ht.AppendFormat("<tr><td class='label'>Bill To Job</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.BillToJobName));
                ht.AppendLine("");
            }
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_NOTES", "Notes") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(wo.Notes ?? "").Replace("\n", "<br>"));
            ht.AppendLine("");
            ht.AppendFormat("</table>");
            return ht.ToString();
        }
        /// <summary>
        /// Renders one segment as its own indented table headed 'Segment n', where n is the 1-based
        /// position that GenerateWorkOrderPrintHtml passes in.
        /// </summary>
        private static string GenerateSegmentHtml(WorkOrderSegmentInfo se, int index, string lang)
        {
            var ht = new StringBuilder();
            ht.AppendLine("<div style='margin-bottom:36px;margin-left:30px;'>");
            ht.AppendLine("<table>");
            // The header row spans both columns and puts a non-breaking space between the label
            // and the number.
            ht.AppendFormat("<tr><td class='label' colspan='2' style='text-align:left;'>" + SystemParams.GetTextByKey(lang, "P_WO_SEGMENT", "Segment") + "&nbsp;{0}</td></tr>", index);
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label' style='width:170px;'>" + SystemParams.GetTextByKey(lang, "P_WO_USER", "User") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.UserName));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_HOURS", "Hours") + "</td><td>{0}</td></tr>", se.Hours);
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_JOBSITE", "Jobsite") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.JobsiteName));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_COST", "Cost") + "</td><td>{0}</td></tr>", se.Cost);
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_COMPONENT", "Component") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.Component));
            ht.AppendLine("");
            // Booleans print as Yes or No in English, whatever lang is.
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_COMPLETED", "Completed") + "</td><td>{0}</td></tr>", se.Completed ? "Yes" : "No");
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_COMPLETEDDATE", "Completed Date") + "</td><td>{0}</td></tr>", se.CompletedDate == null ? "" : se.CompletedDate.Value.ToShortDateString());
            ht.AppendFormat("<tr><td class='label'>Segment Type</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.SegmentType));
            ht.AppendFormat("<tr><td class='label'>Billable</td><td>{0}</td></tr>", se.Billable ? "Yes" : "No");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_DESCRIPTION", "Description") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.Description));
            ht.AppendLine("");
            ht.AppendFormat("<tr><td class='label'>" + SystemParams.GetTextByKey(lang, "P_WO_NOTES", "Notes") + "</td><td>{0}</td></tr>", HttpUtility.HtmlEncode(se.Notes ?? "").Replace("\n", "<br>"));
            ht.AppendLine("");
            ht.AppendLine("</table>");
            ht.AppendLine("</div>");
            return ht.ToString();
        }
        /// <summary>
        /// Renders one inspection as a table: a heading row with the template name and commit time,
        /// then one row per question across all pages and sections in template order. Each row has
        /// a label cell and, depending on the question type, one or more value cells built from the
        /// answers whose QuestionId matches the question Id after both are lower-cased. A question
        /// with no answer gets a single empty cell.
        /// </summary>
        private static string GenerateInspectionHtml(InspectReportInfo report, string lang)
        {
            var ht = new StringBuilder();
            ht.AppendLine("<div style='margin-bottom:36px;'>");
            ht.AppendLine("<table>");
            // The commit time is left blank when it equals DateTime.MinValue; otherwise it prints
            // as month/day/year with a 12-hour clock and AM or PM.
            ht.AppendFormat("<tr><td class='label' colspan='2' style='text-align:left;'>" + HttpUtility.HtmlEncode(report.Template.Name) + "&nbsp;<span style='margin-left:30px;'>" + (report.CommitTimeLocal == DateTime.MinValue ? "" : report.CommitTimeLocal.ToString("M/d/yyyy h:mm tt")) + "</span></td></tr>");
            ht.AppendLine("");
            // Rows come from the template's questions, not from the answers, so an answer whose
            // question is not in the template is never shown.
            foreach (var page in report.Template.Pages)
            {
                foreach (var section in page.Sections)
                {
                    foreach (var q in section.Questions)
                    {
                        ht.AppendLine("<tr><td class='label' style='width:170px;'>" + HttpUtility.HtmlEncode(q.DisplayText) + "</td>");
                        // The question's own severity label is the default; the choice branches
                        // below replace it with the severity of the selected item.
                        var levelStr = "<span style='float:right;padding-right:3px;'>" + ShowSeverityLevel(lang, (int)q.SeverityLevel) + "</span>";
                        var answers = report.Answers.Where(m => m.QuestionId.ToLower() == q.Id.ToLower()).ToArray();
                        if (answers != null && answers.Length > 0)
                        {
                            foreach (var answer in answers)
                            {
                                // ops lists the question types that have their own rendering
                                // branch below.
                                var ops = new QuestionTypes[] { QuestionTypes.ChooseOne, QuestionTypes.ChooseMany, QuestionTypes.DropDown, QuestionTypes.Image, QuestionTypes.WorkCode, QuestionTypes.ItemList };
                                // Plain-text path: any type outside ops, plus ItemList with a
                                // SubType other than 15 (subtype 15 goes to the image branch).
                                if (!ops.Contains(q.QuestionType) || (q.QuestionType == QuestionTypes.ItemList && q.SubType != 15))
                                {
                                    var result = answer.Result;
                                    // A null Result is treated as an empty string so the string
                                    // operations below can run on it.
                                    if (result == null) result = "";
                                    // For a Date answer only the text before the first space is
                                    // kept, which drops any time part.
                                    if (q.QuestionType == QuestionTypes.Date)
                                    {
                                        if (result.IndexOf(' ') >= 0)
                                            result = result.Split(' ')[0];

                                    }
                                    // Range, Odometer and ItemList subtypes 8 and 10 get their
                                    // unit appended after a space, so 120 with unit 'mile' shows
                                    // as '120 Mile(s)'. ConvertUnits needs answer.Units to be
                                    // non-null here.
                                    if (q.QuestionType == QuestionTypes.Range || q.QuestionType == QuestionTypes.Odometer || (q.QuestionType == QuestionTypes.ItemList && q.SubType == 8) || (q.QuestionType == QuestionTypes.ItemList && q.SubType == 10))
                                        result = result + " " + ConvertUnits(answer.Units);
                                    // For Numbertext with an expected value, an answer that
                                    // differs from TextToCompare, ignoring case, is shown in red
                                    // followed by the expected value in parentheses; a matching
                                    // answer is shown plainly.
                                    if (q.QuestionType == QuestionTypes.Numbertext && q.TextToCompare != null && result.ToLower() != q.TextToCompare.ToLower())
                                        ht.AppendLine("<td><span style='color:red'>" + HttpUtility.HtmlEncode(result) + "<span><span style='margin-left:6px'>(" + HttpUtility.HtmlEncode(q.TextToCompare) + ")<span>" );
                                    else
                                        ht.AppendLine("<td>" + HttpUtility.HtmlEncode(result) );
                                    ht.AppendLine(levelStr+ "</td>");
                                    // The break ends the answer loop, so a plain-text question
                                    // shows only its first matching answer. The choice, work code
                                    // and image branches below add one cell per answer instead.
                                    break;
                                }
                                else if (q.QuestionType == QuestionTypes.ChooseOne)
                                {
                                    // ChooseOne shows only the first selected item with its color
                                    // dot, text and severity. An answer with no selected items
                                    // adds no cell, which leaves the row with just its label.
                                    if (answer.SelectedItems != null && answer.SelectedItems.Count > 0)
                                    {
                                        levelStr = "<span style='float:right;padding-right:3px;'>" + ShowSeverityLevel(lang, (int)answer.SelectedItems[0].SeverityLevel) + "</span>";
                                        var textStr = "<label style='margin-left:5px; '>" + HttpUtility.HtmlEncode(answer.SelectedItems[0].Text) + "</lable>";
                                        var color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;'></div>";
                                        // Without a BackgroundColor the dot is drawn with no fill;
                                        // a color value is attribute-encoded before it goes into
                                        // the style.
                                        if (!string.IsNullOrEmpty(answer.SelectedItems[0].BackgroundColor))
                                        {
                                            color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;background-color:" + HttpUtility.HtmlAttributeEncode(answer.SelectedItems[0].BackgroundColor) + "'></div>";
                                        }
                                        // The cell holds the color dot, then the label text, then
                                        // the severity span floated to the right.
                                        ht.AppendLine("<td>" + color + textStr + levelStr + "</td>");

                                    }
                                }
                                else if (q.QuestionType == QuestionTypes.ChooseMany || q.QuestionType == QuestionTypes.DropDown || (q.QuestionType == QuestionTypes.ItemList && q.SubType == 6) || (q.QuestionType == QuestionTypes.ItemList && q.SubType == 9))
                                {
                                    // With MultipleSelect, each selected item becomes a numbered
                                    // row in a nested table, starting at 1, with its own color dot
                                    // and severity. Otherwise only the first selected item is
                                    // shown, as for ChooseOne.
                                    if (q.MultipleSelect)
                                    {
                                        if (answer.SelectedItems != null && answer.SelectedItems.Count > 0)
                                        {
                                            var sbb = new StringBuilder();
                                            sbb.AppendLine("<table class='inptable'>");
                                            for (int i = 0; i < answer.SelectedItems.Count; i++)
                                            {
                                                sbb.AppendLine("<tr>");
                                                levelStr = "<span style='float:right;padding-right:3px;'>" + ShowSeverityLevel(lang, (int)answer.SelectedItems[i].SeverityLevel) + "</span>";
                                                var textStr = "<label style='margin-left:5px; '>" + (i + 1).ToString() + ". " + HttpUtility.HtmlEncode(answer.SelectedItems[i].Text) + "</lable>";
                                                var color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;'></div>";
                                                if (!string.IsNullOrEmpty(answer.SelectedItems[i].BackgroundColor))
                                                {
                                                    color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;background-color:" + HttpUtility.HtmlAttributeEncode(answer.SelectedItems[i].BackgroundColor) + "'></div>";
                                                }
                                                sbb.AppendLine("<td>" + color + textStr + levelStr + "</td>");
                                                sbb.AppendLine("</tr>");
                                            }
                                            sbb.AppendLine("</table>");
                                            ht.AppendLine("<td>" + sbb.ToString() + "</td>");
                                        }
                                    }
                                    else
                                    {
                                        if (answer.SelectedItems != null && answer.SelectedItems.Count > 0)
                                        {
                                            levelStr = "<span style='float:right;padding-right:3px;'>" + ShowSeverityLevel(lang, (int)answer.SelectedItems[0].SeverityLevel) + "</span>";
                                            var textStr = "<label style='margin-left:5px; '>" + HttpUtility.HtmlEncode(answer.SelectedItems[0].Text) + "</lable>";
                                            var color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;'></div>";
                                            if (!string.IsNullOrEmpty(answer.SelectedItems[0].BackgroundColor))
                                            {
                                                color = "<div style=' width: 12px; height: 12px; border-radius: 6px; display: inline-block;background-color:" + HttpUtility.HtmlAttributeEncode(answer.SelectedItems[0].BackgroundColor) + "'></div>";
                                            }
                                            ht.AppendLine("<td>" + color + textStr + levelStr + "</td>");
                                        }
                                    }
                                }
                                else if (q.QuestionType == QuestionTypes.WorkCode)
                                {
                                    // Work code answers list every selected item as a numbered row
                                    // showing its text and its Value.
                                    if (answer.SelectedItems != null && answer.SelectedItems.Count > 0)
                                    {
                                        var sbb = new StringBuilder();
                                        sbb.AppendLine("<table class='inptable'>");
                                        for (int i = 0; i < answer.SelectedItems.Count; i++)
                                        {
                                            sbb.AppendLine("<tr>");
                                            var textStr = "<label>" + (i + 1).ToString() + ". " + HttpUtility.HtmlEncode(answer.SelectedItems[i].Text) + "<" + HttpUtility.HtmlEncode(answer.SelectedItems[i].Value) + "</lable>";
                                            sbb.AppendLine("<td>" + textStr + "</td>");
                                            sbb.AppendLine("</tr>");
                                        }
                                        sbb.AppendLine("</table>");
                                        ht.AppendLine("<td>" + sbb.ToString() + "</td>");

                                    }
                                }
                                else if (q.QuestionType == QuestionTypes.Image || (q.QuestionType == QuestionTypes.ItemList && q.SubType == 15))
                                {
                                    // Image answers show every media item in the report whose
                                    // AnswerId matches this answer's Id, ignoring case. The
                                    // container div is written even when no media matches, giving
                                    // an empty box at least 80 pixels high.
                                    var sbb = new StringBuilder();
                                    sbb.AppendLine("<div style='min-height:80px;overflow:auto;'>");
                                    if (report.Medias != null && report.Medias.Count > 0)
                                    {
                                        for (int i = 0; i < report.Medias.Count; i++)
                                        {
                                            var media = report.Medias[i];
                                            if (media.AnswerId.ToLower() == answer.Id.ToLower())
                                            {
                                                var playtypes = new string[] { ".mp4", ".mov" };
                                                // FileType is lower-cased and compared with '.mp4'
                                                // and '.mov', so it must include the leading dot to
                                                // count as video; videos get a placeholder span and
                                                // everything else an img pointing at the thumbnail
                                                // URL.
                                                if (playtypes.Contains(media.FileType.ToLower()))
                                                {
                                                    sbb.AppendLine("<div class='media'><span class='video'></span></div>");
                                                }
                                                else
                                                {
                                                    sbb.AppendLine("<img class='media' src='" + HttpUtility.HtmlAttributeEncode(media.ThumbnailUrl) + "'></img>");
                                                }
                                            }
                                        }
                                    }
                                    sbb.AppendLine("</div>");
                                    ht.AppendLine("<td>" + sbb.ToString() + "</td>");
                                }
                                else
                                    ht.AppendLine("<td></td>");
                            }
                            // The row is closed once, after all answers, so several answers to a
                            // choice or image question become several value cells in one row.
                            ht.AppendLine("</tr>");
                            ht.AppendLine("");
                        }
                        else
                        {
                            ht.AppendLine("<td></td>");
                            ht.AppendLine("</tr>");
                            ht.AppendLine("");
                        }
                    }
                }
            }
            ht.AppendLine("</table>");
            ht.AppendLine("</div>");
            return ht.ToString();
        }
        /// <summary>
        /// Maps a unit name, compared in lower case, to a display label: 'kilometre' and
        /// 'kilometer' both give 'Kilometer', and 'gal' and 'gallon' both give 'Gallon'. Any other
        /// unit is returned unchanged with its original casing. u must not be null, since ToLower
        /// is called on it.
        /// </summary>
        private static string ConvertUnits(string u)
        {
            var ut = u.ToLower();
            switch (ut)
            {
                case "mile":
                    return "Mile(s)";
                case "kilometer":
                    return "Kilometer";
                case "percent":
                    return "Percent";
                case "gallon":
                    return "Gallon";
                case "kilometre":
                    return "Kilometer";
                case "gal":
                    return "Gallon";
                case "litre":
                    return "Litre";
                default:
                    return u;
            }
        }
        /// <summary>
        /// Returns the localized 'Severity Level: ' prefix followed by Low, Medium or High for
        /// levels 1, 2 and 3. Level 0 returns an empty string, and any other value returns the
        /// prefix with nothing after it, so level 4 gives just 'Severity Level: '.
        /// </summary>
        private static string ShowSeverityLevel(string lang, int level)
        {
            var levelStr = SystemParams.GetTextByKey(lang, "P_IPT_SEVERITYLEVEL_COLON", "Severity Level: ");
            if (level == 0)
                levelStr = "";
            if (level == 1)
                levelStr += SystemParams.GetTextByKey(lang, "P_IPT_SL_LOW", "Low");
            else if (level == 2)
                levelStr += SystemParams.GetTextByKey(lang, "P_IPT_SL_MEDIUM", "Medium");
            else if (level == 3)
                levelStr += SystemParams.GetTextByKey(lang, "P_IPT_SL_HIGH", "High");
            return levelStr;
        }

        /// <summary>
        /// Concatenates one grid per alert category in a fixed order (DTC, PM, Inspect, then Oil)
        /// and skips null or empty categories. Returns an empty string when GetWorkOrderAlerts
        /// returns null, which happens when the service returns no alert list.
        /// </summary>
        public static string WorkorderAlertsFormart(long woid, string lang, string sessionid)
        {
            var alerts = GetWorkOrderAlerts(woid, sessionid);
            var alertsformat = string.Empty;
            if (alerts != null)
            {
                if (alerts.DTCAlerts != null && alerts.DTCAlerts.Length > 0)
                {
                    alertsformat += AlertsFormat(alerts.DTCAlerts, SystemParams.GetTextByKey(lang, "P_WO_DTCALERTS", "DTC Alerts"), lang);
                }
                if (alerts.PMAlerts != null && alerts.PMAlerts.Length > 0)
                {
                    // AlertsFormat compares this title with 'PM Alerts' to decide whether to add
                    // the Service Description column. The column therefore appears only when the
                    // localized title equals that text, ignoring case.
                    alertsformat += AlertsFormat(alerts.PMAlerts, SystemParams.GetTextByKey(lang, "P_WO_PMALERTS", "PM Alerts"), lang);
                }
                if (alerts.InspectAlerts != null && alerts.InspectAlerts.Length > 0)
                {
                    alertsformat += AlertsFormat(alerts.InspectAlerts, SystemParams.GetTextByKey(lang, "P_WO_INSPECTALERTS", "Inspect Alerts"), lang);
                }
                if (alerts.OilAlerts != null && alerts.OilAlerts.Length > 0)
                {
                    alertsformat += AlertsFormat(alerts.OilAlerts, SystemParams.GetTextByKey(lang, "P_WO_OILALERTS", "Oil Alerts"), lang);
                }

            }
            return alertsformat;
        }

        /// <summary>
        /// Builds one bordered alert grid. It first assembles a format template, with {0} for the
        /// title and {1} for the body rows, and fills both with string.Format. The header texts are
        /// concatenated into that template, so a brace in a localized header would be read as a
        /// format item. The title row spans six columns; the Service Description column is added
        /// only when type equals 'PM Alerts' ignoring case, so other grids have five columns.
        /// </summary>
        public static string AlertsFormat(AlertInfo[] alerts, string type, string lang)
        {
            // The style strings contain no braces, so only {0} and {1} act as format items.
            var gridStyle = "<table style=\"border:solid 1px #e1dbdb;border-collapse: collapse;margin-bottom:36px;\"><tr>";
            gridStyle += "<td colspan=\"6\"><span style=\"font-weight:700;\">{0}</span></td></tr>";
            //表头样式
            gridStyle += "<tr style=\"height:30px; background-color:#f1f1f1;\">";
            gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_HOURS", "Hours") + "</td>";
            gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_ALERTTYPE", "Alert Type") + "</td>";
            gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_DESCRIPTION", "Description") + "</td>";
            if (string.Compare(type, "PM Alerts", true) == 0)
                gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_SERVICEDESCRIPTION", "Service Description") + "</td>";
            gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_COUNT", "Count") + "</td>";
            gridStyle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_WO_LATESTDATETIME", "Latest DateTime") + "</td>";
            gridStyle += "</tr>";
            //表单体
            gridStyle += "{1}";
            gridStyle += "</table>";
            // A null array returns an empty string, while an empty array still returns the title
            // and header with no body rows.
            if (alerts != null)
            {
                var itemstyle = string.Empty;
                foreach (var alert in alerts)
                {
                    itemstyle += "<tr>";
                    // Engine hours and counts are written as plain numbers; the text fields are
                    // HTML-encoded.
                    itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + alert.EngineHours.ToString() + "</td>";
                    itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(alert.AlertType) + "</td>";
                    itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(alert.Description) + "</td>";
                    if (string.Compare(type, "PM Alerts", true) == 0)
                        itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(alert.ServiceDescription) + "</td>";
                    itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + alert.AlertCount.ToString() + "</td>";
                    itemstyle += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(alert.AlertLocalTimeStr) + "</td>";
                    itemstyle += "</tr>";
                }
                return string.Format(gridStyle, type, itemstyle);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads the raw alerts of a work order and condenses them into four category arrays plus a
        /// total expected cost. Alerts are walked newest first. Within a category, an alert whose
        /// Description matches an entry already kept is folded into that entry: its count rises and
        /// its ID is added to RepeatedAlerts. Returns null when the service returns null.
        /// </summary>
        public static AlertItems GetWorkOrderAlerts(long workorderid, string sessionid)
        {
            var client = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(sessionid);
            var items = client.GetWorkOrderAlerts(SystemParams.CompanyID, workorderid);
            if (items != null)
            {
                var ai = new AlertItems();
                var dtc = new List<AlertInfo>();
                var pm = new List<AlertInfo>();
                var inspect = new List<AlertInfo>();
                var oil = new List<AlertInfo>();
                // addrepeated groups the kept PM alerts by ScheduleID so that cost can be totalled
                // per schedule below.
                var addrepeated = new Dictionary<string, List<AlertInfo>>();
                // Because the walk is newest first, the entry kept for each description is the
                // most recent alert, and older repeats only add to its count.
                foreach (var alertitem in items.OrderByDescending(ai => ai.AlertTime))
                {
                    List<AlertInfo> list = null;
                    // PM alerts go to pm, Service to oil and Inspection to inspect; every other
                    // category falls into the DTC list.
                    if (alertitem.Category == AssetAlertCategory.PM)
                        list = pm;
                    else if (alertitem.Category == AssetAlertCategory.Service)
                        list = oil;
                    else if (alertitem.Category == AssetAlertCategory.Inspection)
                        list = inspect;
                    else
                        list = dtc;

                    // The match compares the incoming raw Description with the stored one, which
                    // ConvertAlert has passed through FormatDescription, and only within the same
                    // category list. For example, three PM alerts with one description leave one
                    // entry with AlertCount 3 and two IDs in RepeatedAlerts.
                    var repeatedaa = list.FirstOrDefault(ai => ai.Description == alertitem.Description);
                    if (repeatedaa != null)
                    {
                        repeatedaa.AlertCount += 1;
                        if (repeatedaa.RepeatedAlerts == null)
                            repeatedaa.RepeatedAlerts = new List<long>();
                        repeatedaa.RepeatedAlerts.Add(alertitem.ID);
                    }
                    else
                    {
                        var alert = ConvertAlert(alertitem);
                        alert.AlertCount = 1;
                        list.Add(alert);
                        // Only the first kept PM alert for each description is grouped by
                        // ScheduleID. Folded repeats never enter addrepeated, so their cost is not
                        // counted.
                        if (alertitem.Category == AssetAlertCategory.PM)
                        {
                            if (!addrepeated.ContainsKey(alert.ScheduleID))
                                addrepeated[alert.ScheduleID] = new List<AlertInfo>();
                            addrepeated[alert.ScheduleID].Add(alert);
                        }
                    }
                }
                // The lists become arrays only after every alert has been folded in, so the
                // AlertCount values are final.
                ai.DTCAlerts = dtc.ToArray();
                ai.PMAlerts = pm.ToArray();
                ai.InspectAlerts = inspect.ToArray();
                ai.OilAlerts = oil.ToArray();
                //计算总的费用
                ai.AllExpectedCost = 0;
                //In order to filter out duplicate cost data, a data was first retrieved through the scheduleid
                foreach (var m in addrepeated)
                {
                    //Add the sum of the expectedcost from all data with Recurring as false 
                    ai.AllExpectedCost += m.Value.Where(m => !m.Recurring).Sum(m => m.ExpectedCost);//The duplicate cost is filtered out from the data with Recurring as true and is added to AllExpectedCost
                    //Prevent repeated interval id
                    var minPriority = m.Value.Select(m => m.Priority).Min();//The interval with the highest priority * Remember that 1 is the highest priority the smaller the more priorities when Priority is a number without a decimal point
                    // Within one schedule, the cost of every non-recurring alert has already been
                    // added. Recurring alerts are added only if they have a positive cost and
                    // share the lowest Priority in the whole group, non-recurring alerts included.
                    // For example, non-recurring 50 at priority 2, recurring 100 at priority 1 and
                    // recurring 200 at priority 3 add 50 + 100 = 150. If the non-recurring alert
                    // had priority 1 and both recurring ones priority 2, only 50 would be added.
                    var recurrings = m.Value.Where(m => m.Priority == minPriority && m.Recurring && m.ExpectedCost > 0);//Based on the priority and located in the same interval as the priority of 1
                    if (recurrings != null && recurrings.Count() > 0)
                        ai.AllExpectedCost += recurrings.Sum(m => m.ExpectedCost);
                }
                return ai;

            }
            else
                return null;
        }
        /// <summary>
        /// Copies the service alert fields into an AlertInfo and passes the description through
        /// AlertInfo.FormatDescription; AlertCount and RepeatedAlerts are left for
        /// GetWorkOrderAlerts to set.
        /// </summary>
        private static AlertInfo ConvertAlert(AssetAlertItem alertitem)
        {
            var alert = new AlertInfo();
            alert.AlertID = alertitem.ID;
            alert.MachineID = alertitem.AssetID;
            alert.AlertType = alertitem.AlertType;
            alert.Description = alertitem.Description;
            alert.Description = alert.FormatDescription(alert.Description);
            alert.AlertTime_UTC = alertitem.AlertTime;
            alert.AlertLocalTime = alertitem.AlertLocalTime;
            alert.EngineHours = alertitem.EngineHours;
            alert.ServiceDescription = alertitem.ServiceDescription;
            alert.ScheduleID = alertitem.ScheduleID;
            alert.IntervalID = alertitem.IntervalID;
            alert.Recurring = alertitem.Recurring;
            alert.Priority = alertitem.Priority;
            alert.ExpectedCost = alertitem.ExpectedCost;
            return alert;
        }

        /// <summary>
        /// Builds an HTML email body that summarizes a survey report, together with its chart
        /// images. Each chart is drawn onto a bitmap, saved as JPEG into memory and added as an
        /// attachment named img001, img002 and so on. The body references each one with a cid: URL
        /// of the same name, so attachment names and img tags must stay in step. Questions of any
        /// type other than CharCode, TrueOrFalse and Level produce nothing, not even a title.
        /// </summary>
        public static (string, KeyValuePair<string, byte[]>[]) GetSurveyReportEmail(SurveyReportInfo report)
        {
            var attachements = new List<KeyValuePair<string, byte[]>>();
            var body = new System.Text.StringBuilder();
            body.AppendLine("<div>");
            // The template name heads the body in large centered text, followed by the total
            // SurveyCount.
            body.AppendLine("<div style=\"font-size: 24px; font-weight: bold; text-align: center\">" + HttpUtility.HtmlEncode(report.TemplateName) + "</div>");
            body.AppendLine($"<div style=\"font-size: 16px; font-weight: bold; text-align: center\">There are {report.SurveyCount} survey(s) in total.</div>");
            body.AppendLine("<br/><br/>");
            // imgIndex is shared across all questions, so names keep counting up: a CharCode
            // question yields img001 and img002, and a TrueOrFalse question after it yields
            // img003.
            int imgIndex = 0;
            string index;
            foreach (var question in report.Questions)
            {
                if (question.QuestionType == SurveyQuestionTypes.CharCode)
                {
                    body.AppendLine("<div style=\"font-size: 24px; font-weight: bold; padding-left: 10px\">" + HttpUtility.HtmlEncode(question.Title) + "</div>");

                    // CharCode questions get a column chart with one labelled column per value and
                    // labels slanted at -45, followed by a pie chart of the same counts with a
                    // legend, both on 800 by 300 images.
                    var column = new Zenlanix.Chart.Drawer.ColumnChartDrawer
                    {
                        Data = new Zenlanix.Chart.Drawer.Contracts.ChartData
                        {
                            XAxis = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.XValue
                            {
                                Label = v.DisplayText
                            }).ToArray(),
                            XInclinedValue = -45,
                            Series = new Zenlanix.Chart.Drawer.Contracts.DataSeries[]
                            {
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Column,
                                    Color = System.Drawing.Color.FromArgb(67, 134, 216),
                                    DataPoints = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                    {
                                        Y = v.Count
                                    }).ToArray()
                                }
                            }
                        }
                    };
                    // Each bitmap is drawn by the chart drawer and saved as JPEG into a new
                    // MemoryStream, whose bytes become the attachment.
                    var bitmap = new System.Drawing.Bitmap(800, 300);
                    column.DrawChart(bitmap);
                    var image = new System.IO.MemoryStream();
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Flush();
                    // index is assigned inside the call so that the img tag on the next line uses
                    // the name just added; the 000 format pads the number to three digits.
                    attachements.Add(new KeyValuePair<string, byte[]>(index = $"img{++imgIndex:000}", image.ToArray()));
                    body.AppendLine($"<img src=\"cid:{index}\"/>");

                    var pie = new Zenlanix.Chart.Drawer.PieChartDrawer
                    {
                        Data = new Zenlanix.Chart.Drawer.Contracts.ChartData
                        {
                            Series = new Zenlanix.Chart.Drawer.Contracts.DataSeries[]
                            {
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Pie,
                                    DataPoints = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                    {
                                        Name = v.DisplayText,
                                        Y = v.Count,
                                        DisplayValue = v.Count.ToString()
                                    }).ToArray()
                                }
                            },
                            ShowLegend = true
                        }
                    };
                    bitmap = new System.Drawing.Bitmap(800, 300);
                    pie.DrawChart(bitmap);
                    image = new System.IO.MemoryStream();
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Flush();
                    attachements.Add(new KeyValuePair<string, byte[]>(index = $"img{++imgIndex:000}", image.ToArray()));
                    body.AppendLine($"<img src=\"cid:{index}\"/>");
                }
                else if (question.QuestionType == SurveyQuestionTypes.TrueOrFalse)
                {
                    body.AppendLine("<div style=\"font-size: 24px; font-weight: bold; padding-left: 10px\">" + HttpUtility.HtmlEncode(question.Title) + "</div>");

                    // TrueOrFalse questions are drawn as a bar chart on a 700 by 220 image, with
                    // one unlabelled category and two series read from Values[0] and Values[1], so
                    // the question needs at least two values.
                    var column = new Zenlanix.Chart.Drawer.BarChartDrawer
                    {
                        Data = new Zenlanix.Chart.Drawer.Contracts.ChartData
                        {
                            XAxis = new Zenlanix.Chart.Drawer.Contracts.XValue[]
                            {
                                new Zenlanix.Chart.Drawer.Contracts.XValue
                                {
                                    Label = string.Empty
                                },
                            },
                            Series = new Zenlanix.Chart.Drawer.Contracts.DataSeries[] {
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    Name = question.Values[0].DisplayText,
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Bar,
                                    DataPoints = new Zenlanix.Chart.Drawer.Contracts.DataPoint[]
                                    {
                                        new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                        {
                                            Y = question.Values[0].Count
                                        }
                                    }
                                },
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    Name = question.Values[1].DisplayText,
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Bar,
                                    DataPoints = new Zenlanix.Chart.Drawer.Contracts.DataPoint[]
                                    {
                                        new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                        {
                                            Y = question.Values[1].Count
                                        }
                                    }
                                },
                            },
                            ShowLegend = true
                        }
                    };
                    var bitmap = new System.Drawing.Bitmap(700, 220);
                    column.DrawChart(bitmap);
                    var image = new System.IO.MemoryStream();
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Flush();
                    attachements.Add(new KeyValuePair<string, byte[]>(index = $"img{++imgIndex:000}", image.ToArray()));
                    body.AppendLine($"<img src=\"cid:{index}\"/>");
                }
                else if (question.QuestionType == SurveyQuestionTypes.Level)
                {
                    body.AppendLine("<div style=\"font-size: 24px; font-weight: bold; padding-left: 10px\">" + HttpUtility.HtmlEncode(question.Title) + "</div>");

                    // Level questions are charted the same way as CharCode questions: a column
                    // chart followed by a pie chart.
                    var column = new Zenlanix.Chart.Drawer.ColumnChartDrawer
                    {
                        Data = new Zenlanix.Chart.Drawer.Contracts.ChartData
                        {
                            XAxis = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.XValue
                            {
                                Label = v.DisplayText
                            }).ToArray(),
                            XInclinedValue = -45,
                            Series = new Zenlanix.Chart.Drawer.Contracts.DataSeries[]
                            {
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Column,
                                    Color = System.Drawing.Color.FromArgb(67, 134, 216),
                                    DataPoints = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                    {
                                        Y = v.Count
                                    }).ToArray()
                                }
                            }
                        }
                    };
                    var bitmap = new System.Drawing.Bitmap(800, 300);
                    column.DrawChart(bitmap);
                    var image = new System.IO.MemoryStream();
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Flush();
                    attachements.Add(new KeyValuePair<string, byte[]>(index = $"img{++imgIndex:000}", image.ToArray()));
                    body.AppendLine($"<img src=\"cid:{index}\"/>");

                    var pie = new Zenlanix.Chart.Drawer.PieChartDrawer
                    {
                        Data = new Zenlanix.Chart.Drawer.Contracts.ChartData
                        {
                            Series = new Zenlanix.Chart.Drawer.Contracts.DataSeries[]
                            {
                                new Zenlanix.Chart.Drawer.Contracts.DataSeries
                                {
                                    SeriesType = Zenlanix.Chart.Drawer.Contracts.SeriesType.Pie,
                                    DataPoints = question.Values.Select(v => new Zenlanix.Chart.Drawer.Contracts.DataPoint
                                    {
                                        Name = v.DisplayText,
                                        Y = v.Count,
                                        DisplayValue = v.Count.ToString()
                                    }).ToArray()
                                }
                            },
                            ShowLegend = true
                        }
                    };
                    bitmap = new System.Drawing.Bitmap(800, 300);
                    pie.DrawChart(bitmap);
                    image = new System.IO.MemoryStream();
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Flush();
                    attachements.Add(new KeyValuePair<string, byte[]>(index = $"img{++imgIndex:000}", image.ToArray()));
                    body.AppendLine($"<img src=\"cid:{index}\"/>");
                }
                else
                {
                    // continue also skips the trailing line breaks, so unsupported question types
                    // add nothing to the body.
                    continue;
                }
                body.AppendLine("<br/><br/>");
            }
            body.AppendLine("</div>");
            // Returns the body and the attachments as a tuple; the attachment keys are the content
            // ids that the body references.
            return (body.ToString(), attachements.ToArray());
        }
    }
}
