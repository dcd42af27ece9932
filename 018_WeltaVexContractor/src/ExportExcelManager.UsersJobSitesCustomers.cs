/*
 * Builds Excel workbooks, returned as byte arrays, for five lists: users, job sites, job-site
 * requirements, customer records and dispatch requests. Users come from UserManagement and the
 * other four lists come from a fleet service client created for the caller's session. Each method
 * fills a DataTable whose headers are looked up by language key with an English fallback, then
 * passes the table and column widths to ExportToExcel.CreateExcel. The user and job-site exports
 * also apply a JSON layout that drops, renames, reorders and sorts columns, while the other three
 * use fixed columns and widths. Rows are written by position, so the order of the dt.Columns.Add
 * calls must match the order of the dr[++ind] assignments.
 */
using Zenlanix.Standard;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.Partner;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.JobSite;
namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// Returns the user list as a workbook: lang selects header text, searchtext filters users,
        /// and layout is a JSON array of LayoutColumn entries that shapes the columns.
        /// </summary>
        public static byte[] ExportUsers(string lang, string searchtext, string layout)
        {
            // Rows are pre-sorted by DisplayName, so that order is kept unless a layout entry sets
            // its own sort.
            UserInfo[] tmpusers = UserManagement.GetUsers(null, searchtext).OrderBy(c => c.DisplayName).ToArray();
            // layout must be a JSON array. Only entries with Visible true are kept, and an empty
            // result leaves all 15 columns in their default order with default widths.
            LayoutColumn[] layoutColumns = JsonConvert.DeserializeObject<LayoutColumn[]>(layout);
            layoutColumns = layoutColumns.Where(c => c.Visible == true).ToArray();
            ExportToExcel export = new ExportToExcel();

            DataTable dt = new DataTable();
            // ColumnName is the key that LayoutColumn.ColumnKey is matched against, and Caption is
            // the localized header text. Because no DataType is given, every column holds strings.
            dt.Columns.Add(new DataColumn() { ColumnName = "ID", Caption = SystemParams.GetTextByKey(lang, "P_UM_USERID", "User ID") });
            dt.Columns.Add(new DataColumn() { ColumnName = "DisplayName", Caption = SystemParams.GetTextByKey(lang, "P_UM_USERNAME", "User Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = "UserType", Caption = SystemParams.GetTextByKey(lang, "P_UM_USERTYPE", "User Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = "Active", Caption = SystemParams.GetTextByKey(lang, "P_UM_ACTIVE", "Active") });
            dt.Columns.Add(new DataColumn() { ColumnName = "IsUser", Caption = SystemParams.GetTextByKey(lang, "P_UM_ISUSER", "Is User") });
            dt.Columns.Add(new DataColumn() { ColumnName = "AssignedWorkOrders", Caption = SystemParams.GetTextByKey(lang, "P_UM_ASSIGNEDWORKORDERS", "Assigned Work Orders") });
            dt.Columns.Add(new DataColumn() { ColumnName = "TextAddress", Caption = SystemParams.GetTextByKey(lang, "P_UM_TEXTADDRESS", "Text Address") });
            dt.Columns.Add(new DataColumn() { ColumnName = "Mobile", Caption = SystemParams.GetTextByKey(lang, "P_UM_MOBILE", "Mobile") });
            dt.Columns.Add(new DataColumn() { ColumnName = "BusinessPhone", Caption = SystemParams.GetTextByKey(lang, "P_UM_BUSINESSPHONE", "Business Phone") });
            dt.Columns.Add(new DataColumn() { ColumnName = "ContactTypeName", Caption = SystemParams.GetTextByKey(lang, "P_UM_CONTACTTYPE", "Contact Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = "FOB", Caption = SystemParams.GetTextByKey(lang, "P_UM_EMPLOYEEIDORFOB", "Employee ID or FOB") });
            dt.Columns.Add(new DataColumn() { ColumnName = "ManagerName", Caption = SystemParams.GetTextByKey(lang, "P_UM_MANAGER", "Manager") });
            dt.Columns.Add(new DataColumn() { ColumnName = "EmailOptOut", Caption = SystemParams.GetTextByKey(lang, "P_UM_OPTOUTOFFICOMMUNICATIONS", "Opt Out of FI Communications?") });
            dt.Columns.Add(new DataColumn() { ColumnName = "Notes", Caption = SystemParams.GetTextByKey(lang, "P_UM_NOTES", "Notes") });
            dt.Columns.Add(new DataColumn() { ColumnName = "GroupNames", Caption = SystemParams.GetTextByKey(lang, "P_UM_GROUPNAME", "Group Name") });
            if (tmpusers != null && tmpusers.Length > 0)
            {
                foreach (var usr in tmpusers)
                {
                    string tmpText = "";
                    // Admin and Common keep their names, and any other user type is exported as
                    // "Read Only".
                    if (usr.UserType == UserTypes.Admin) tmpText = "Admin";
                    else if (usr.UserType == UserTypes.Common) tmpText = "Common";
                    else tmpText = "Read Only";
                    // ind starts at 0 for ID, and each pre-increment moves one column to the
                    // right, so the 15 writes land in columns 0 to 14 in the order the columns
                    // were added. Rows are filled before the layout removes any column, so these
                    // positions always line up.
                    var ind = 0;
                    DataRow dr = dt.NewRow();
                    dr[ind] = usr.ID;
                    dr[++ind] = usr.DisplayName;
                    dr[++ind] = tmpText;
                    // Boolean flags are written as "Yes" or "No" rather than as true or false.
                    dr[++ind] = usr.Active ? "Yes" : "No";
                    dr[++ind] = usr.IsUser ? "Yes" : "No";
                    dr[++ind] = usr.AssignedWorkOrders ? "Yes" : "No";
                    dr[++ind] = usr.TextAddressDisplayText;
                    dr[++ind] = usr.MobilePhoneDisplayText;
                    dr[++ind] = usr.BusinessPhoneDisplayText;
                    dr[++ind] = usr.ContactTypeName;
                    dr[++ind] = usr.FOB;
                    dr[++ind] = usr.ManagerName;
                    dr[++ind] = usr.EmailOptOut ? "Yes" : "No";
                    dr[++ind] = usr.Notes;
                    dr[++ind] = usr.GroupNamesStr;
                    dt.Rows.Add(dr);
                }
            }
            // widths stays null when the layout has no visible entries, and CreateExcel then
            // receives null for the widths.
            double[] widths = null;
            if (layoutColumns.Length > 0)
            {
                // Walks backwards so that RemoveAt only shifts columns that have already been
                // checked. For example, removing column 3 leaves columns 0 to 2 at the same
                // indexes for the next steps.
                for (int ind = dt.Columns.Count - 1; ind >= 0; ind--)
                {
                    bool find = false;
                    for (int ind2 = 0; ind2 < layoutColumns.Length; ind2++)
                    {
                        // A column survives only if some visible layout entry's ColumnKey equals
                        // its ColumnName exactly. Layout keys that name no column are ignored in
                        // this pass.
                        if (layoutColumns[ind2].ColumnKey == dt.Columns[ind].ColumnName)
                        { find = true; break; }
                    }
                    if (!find)
                        dt.Columns.RemoveAt(ind);
                }
                // Second pass, in layout order: for each entry, find its column, apply any caption
                // override and sort, then move the column to the entry's position.
                for (int ind = 0; ind < layoutColumns.Length; ind++)
                {
                    for (int ind2 = dt.Columns.Count - 1; ind2 >= 0; ind2--)
                    {
                        if (layoutColumns[ind].ColumnKey == dt.Columns[ind2].ColumnName)
                        {
                            // A blank or whitespace caption in the layout keeps the localized
                            // header.
                            if (!string.IsNullOrWhiteSpace(layoutColumns[ind].Caption))
                                dt.Columns[ind2].Caption = layoutColumns[ind].Caption;

                            // Sort 1 means ascending, -1 means descending and 0 means none. Each
                            // match overwrites DefaultView.Sort, so when several entries set a
                            // sort, only the last one in layout order takes effect.
                            if (layoutColumns[ind].Sort != 0)
                            {
                                if (layoutColumns[ind].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[ind2].ColumnName;
                                else if (layoutColumns[ind].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[ind2].ColumnName + " desc";
                            }
                            // The target ordinal is the layout index. For a layout of [Mobile,
                            // ID], Mobile moves to 0 and ID to 1. Positions match the layout only
                            // when every visible entry names an existing column.
                            dt.Columns[ind2].SetOrdinal(ind);
                            break;
                        }
                    }
                }
                // ToTable copies the rows in view order, so the sort becomes the actual row order
                // of the exported table. The current column order is kept.
                dt = dt.DefaultView.ToTable();
                // Widths follow layout order, which matches the reordered columns under the same
                // condition as the ordinals.
                widths = layoutColumns.Select(r => r.Width).ToArray();
            }
            return export.CreateExcel(dt, null, widths);
        }

        /// <summary>
        /// Returns job sites as a workbook. typesdata is a JSON string array of job-site types and
        /// active is passed to the service as is. Column shaping by layout works as in ExportUsers.
        /// </summary>
        public static byte[] ExportJobSites(string lang, string sessionid, string useriid, string searchtext, string typesdata, bool active, string layout)
        {
            string[] types = JsonConvert.DeserializeObject<string[]>(typesdata);
            // This client is created from the session id alone, while the dispatch provider below
            // also receives the company id.
            var provider = FleetServiceClientHelper.CreateClient<JobSiteProvider>(sessionid);
            var jobsites = provider.GetJobSiteItems(SystemParams.CompanyID, searchtext, types, active);
            LayoutColumn[] layoutColumns = JsonConvert.DeserializeObject<LayoutColumn[]>(layout);
            layoutColumns = layoutColumns.Where(c => c.Visible == true).ToArray();
            List<JobSiteViewItem> jslist = new List<JobSiteViewItem>();
            // Each service item is converted to a JobSiteViewItem, whose display properties such
            // as RadiusStr and the date strings supply the exported text.
            foreach (var js in jobsites)
            {
                var tempjs = new JobSiteViewItem();
                // After CloneProperty, the following assignments handle the members whose names or
                // types differ between the two classes, such as BaseOnMachineID, Types, Color and
                // Radius_UOM.
                Helper.CloneProperty(tempjs, js);
                tempjs.BaseOnMachineID = js.BaseonMachineID;
                // The single JobSiteTypes string is wrapped in a one-element array, and the row
                // writer reads it back as Types[0].
                tempjs.Types = new string[] { js.JobSiteTypes };
                tempjs.ColorString = js.Color;
                // The parsed color defaults to orange. ColorTranslator.FromHtml throws on text it
                // cannot read, so the empty catch keeps orange in that case, while ColorString
                // still keeps the original text that is exported.
                System.Drawing.Color colorTemp = System.Drawing.Color.Orange;
                try
                {
                    colorTemp = System.Drawing.ColorTranslator.FromHtml(tempjs.ColorString);
                }
                catch { }
                tempjs.Color = new IIColor() { Alpha = colorTemp.A, Red = colorTemp.R, Green = colorTemp.G, Blue = colorTemp.B };
                // Missing dates become DateTime.MinValue instead of staying null.
                tempjs.StartDate = js.StartDate.HasValue ? js.StartDate.Value : DateTime.MinValue;
                tempjs.ProjectedEndDate = js.ProjectedEndDate.HasValue ? js.ProjectedEndDate.Value : DateTime.MinValue;
                tempjs.EndDate = js.EndDate.HasValue ? js.EndDate.Value : DateTime.MinValue;
                tempjs.Radius_UOM = js.RadiusUOM;
                // The polygon is converted point by point into PostionItem latitude/longitude
                // pairs. This only happens when the service returned at least one point.
                if (js.Polygon != null && js.Polygon.Length > 0)
                {
                    List<PostionItem> pplist = new List<PostionItem>();
                    foreach (var pp in js.Polygon)
                    {
                        pplist.Add(new PostionItem(pp.Latitude, pp.Longtitude));
                    }
                    tempjs.Polygon = pplist.ToArray();
                }
                jslist.Add(tempjs);
            }

            ExportToExcel export = new ExportToExcel();
            // Holds 25 columns. Layout keys must use these ColumnName values, for example
            // ColorString, RadiusStr and BaseonAsset, even where the row value comes from a
            // differently named property.
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_NAME", "Name"), ColumnName = "Name" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_REGION", "Region"), ColumnName = "Region" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_NUMBER", "Number"), ColumnName = "Number" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_CODE", "Code"), ColumnName = "Code" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_TYPES", "Types"), ColumnName = "Types" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_LATITUDE", "Latitude"), ColumnName = "Latitude" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_LONGITUDE", "Longitude"), ColumnName = "Longitude" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_COLOR", "Color"), ColumnName = "ColorString" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_RADIUS", "Radius"), ColumnName = "RadiusStr" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_BINDINGTOASSET", "Binding to Asset"), ColumnName = "BaseonAsset" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_FOREMAN", "Foreman"), ColumnName = "Foreman" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_MANAGER", "Manager"), ColumnName = "Manager" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_PHONE", "Phone"), ColumnName = "Phone" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_EMAIL", "Email"), ColumnName = "Email" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_GROUP", "Group"), ColumnName = "Group" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_DELIVERYADDRESS1", "Delivery Address 1"), ColumnName = "Address1" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_DELIVERYADDRESS2", "Delivery Address 2"), ColumnName = "Address2" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_CITY", "City"), ColumnName = "City" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_STATE", "State"), ColumnName = "State" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_ZIP", "Zip"), ColumnName = "Zip" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_COUNTY", "County"), ColumnName = "County" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_STATDATE", "Start Date"), ColumnName = "StartDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_PROJECTEDENDDATE", "Projected End Date"), ColumnName = "ProjectedEndDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_ENDDATE", "End Date"), ColumnName = "EndDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_NOTES", "Notes"), ColumnName = "Notes" });
            if (jslist != null)
            {
                foreach (var jse in jslist)
                {
                    var ind = 0;
                    DataRow dr = dt.NewRow();
                    dr[ind] = jse.Name;
                    dr[++ind] = jse.Region;
                    dr[++ind] = jse.Number;
                    dr[++ind] = jse.Code;
                    // An item with no types is written as an empty string.
                    dr[++ind] = (jse.Types == null || jse.Types.Length == 0) ? "" : jse.Types[0];
                    dr[++ind] = jse.Latitude;
                    dr[++ind] = jse.Longitude;
                    dr[++ind] = jse.ColorString;
                    dr[++ind] = jse.RadiusStr;
                    dr[++ind] = jse.BaseonMachineName;
                    dr[++ind] = jse.Foreman;
                    dr[++ind] = jse.Manager;
                    dr[++ind] = jse.Phone;
                    dr[++ind] = jse.Email;
                    dr[++ind] = jse.Group;
                    dr[++ind] = jse.Address1;
                    dr[++ind] = jse.Address2;
                    dr[++ind] = jse.City;
                    dr[++ind] = jse.State;
                    dr[++ind] = jse.Zip;
                    dr[++ind] = jse.County;
                    // The start, projected end and end dates are written through their Str
                    // properties rather than as raw DateTime values.
                    dr[++ind] = jse.StartDateStr;
                    dr[++ind] = jse.ProjectedEndDateStr;
                    dr[++ind] = jse.EndDateStr;
                    dr[++ind] = jse.Notes;
                    dt.Rows.Add(dr);
                }
            }

            double[] widths = null;
            // Applies the same drop, caption, sort and reorder passes as ExportUsers, with the
            // same matching rules and the same effect on widths.
            if (layoutColumns.Length > 0)
            {
                for (int ind = dt.Columns.Count - 1; ind >= 0; ind--)
                {
                    bool find = false;
                    for (int ind2 = 0; ind2 < layoutColumns.Length; ind2++)
                    {
                        if (layoutColumns[ind2].ColumnKey == dt.Columns[ind].ColumnName)
                        { find = true; break; }
                    }
                    if (!find)
                        dt.Columns.RemoveAt(ind);
                }
                for (int ind = 0; ind < layoutColumns.Length; ind++)
                {
                    for (int ind2 = dt.Columns.Count - 1; ind2 >= 0; ind2--)
                    {
                        if (layoutColumns[ind].ColumnKey == dt.Columns[ind2].ColumnName)
                        {
                            if (!string.IsNullOrWhiteSpace(layoutColumns[ind].Caption))
                                dt.Columns[ind2].Caption = layoutColumns[ind].Caption;

                            if (layoutColumns[ind].Sort != 0)
                            {
                                if (layoutColumns[ind].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[ind2].ColumnName;
                                else if (layoutColumns[ind].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[ind2].ColumnName + " desc";
                            }
                            dt.Columns[ind2].SetOrdinal(ind);
                            break;
                        }
                    }
                }
                dt = dt.DefaultView.ToTable();
                widths = layoutColumns.Select(r => r.Width).ToArray();
            }
            return export.CreateExcel(dt, null, widths);
        }

        /// <summary>
        /// Returns job-site requirements as a workbook. clientdata is a JSON
        /// JobSiteRequirementQueryItem carrying the latest start date, job sites, regions and an
        /// unscheduled-only flag.
        /// </summary>
        public static byte[] ExportRequirements(string lang, string sessionid, string clientdata)
        {
            JobSiteRequirementQueryItem quey = JsonConvert.DeserializeObject<JobSiteRequirementQueryItem>(clientdata);
            DateTime latestbegindate = Helper.DBMinDateTime;
            // On failure, DateTime.TryParse sets the out value to DateTime.MinValue, so the value
            // is reset to Helper.DBMinDateTime. Any missing or unparseable LatestStartDate
            // therefore queries from the database minimum date.
            if (!DateTime.TryParse(quey.LatestStartDate, out latestbegindate))
            { latestbegindate = Helper.DBMinDateTime; }

            var list = new List<JobSiteRequirmentItem>();
            // The dispatch provider client is created with both the company id and the session id.
            var provider = FleetServiceClientHelper.CreateClient<JobSiteDispatchProvider>(SystemParams.CompanyID, sessionid);
            var requiremts = provider.GetRequirmentItems(SystemParams.CompanyID, latestbegindate, quey.JobSites, quey.Regions, quey.UnScheduledOnly);
            if (requiremts != null && requiremts.Length > 0)
            {
                foreach (var r in requiremts)
                {
                    var tmpr = new JobSiteRequirmentItem();
                    // Each service item is copied into a JobSiteRequirmentItem, whose Str and Name
                    // properties supply the exported text.
                    Helper.CloneProperty(tmpr, r);
                    list.Add(tmpr);
                }
            }
            // Sorted ascending by BeginDate. OrderBy is stable, so requirements with the same date
            // keep the order the service returned.
            list = list.OrderBy(r => r.BeginDate).ToList();

            ExportToExcel export = new ExportToExcel();
            DataTable dt = new DataTable();
            // Here the localized text is the ColumnName itself, with no layout step.
            // DataColumnCollection rejects duplicate names, so the translations used in one table
            // must all differ.
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_BEGINDATE", "Begin Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_ENDDATE", "End Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_ASSETTYPE", "Asset Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_QUANTITY", "Quantity") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_SCHEDULED", "Scheduled") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JOBSITE", "Jobsite") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_NUMBEROFDAYS", "Number of Days") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_NOTES", "Notes") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_POINTOFCONTACT", "Point Of Contact") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_CREATOR", "Creator") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_FULFILLEDBY", "Fulfilled By") });
            // Eleven values are written per row, in the same order as the eleven columns above.
            foreach (var r in list)
            {
                var ind = 0;
                DataRow dr = dt.NewRow();
                dr[ind] = r.BeginDateStr;
                dr[++ind] = r.EndDateStr;
                dr[++ind] = r.AssetTypeName;
                // Quantity and ScheduledQuantity are stored in string columns, so they reach the
                // sheet as text.
                dr[++ind] = r.Quantity;
                dr[++ind] = r.ScheduledQuantity;
                dr[++ind] = r.JobSiteName;
                dr[++ind] = r.NumberOfDays;
                dr[++ind] = r.Notes;
                dr[++ind] = r.PointOfContact;
                dr[++ind] = r.AddedByName;
                dr[++ind] = r.FulfilledByName;
                dt.Rows.Add(dr);
            }
            // One fixed width per column, in column order, giving eleven widths for eleven
            // columns.
            double[] widths = new[] { 150d, 150d, 150d, 120d, 120d, 120d, 150d, 180d, 180d, 150d, 150d };
            return export.CreateExcel(dt, null, widths);
        }

        /// <summary>
        /// Returns business partners that match searchtext as a workbook with six fixed columns.
        /// </summary>
        public static byte[] ExportCustomerRecords(string lang, string sessionid, string searchtext)
        {
            // This client is created from the session id alone, like the job-site provider.
            var provider = FleetServiceClientHelper.CreateClient<BusinessPartnerProvider>(sessionid);
            BusinessPartnerInfo[] customers = provider.GetPartners(SystemParams.CompanyID, searchtext);

            ExportToExcel export = new ExportToExcel();
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_CODE", "Code") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_COMPANYNAME", "Company Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_SALESPERSONCODE", "Salesperson Code") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_SALESPERSONNAME", "Salesperson Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_ADDRESS", "Address") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_CR_NOTES", "Notes") });
            // Partners are exported in the order the service returned them.
            foreach (var r in customers)
            {
                var ind = 0;
                DataRow dr = dt.NewRow();
                dr[ind] = r.Code;
                dr[++ind] = r.Name;
                dr[++ind] = r.SalespersonCode;
                dr[++ind] = r.SalespersonName;
                dr[++ind] = r.Address;
                dr[++ind] = r.Notes;
                dt.Rows.Add(dr);
            }
            // Six widths, one for each of the six columns.
            double[] widths = new[] { 150d, 150d, 150d, 150d, 150d, 180d };
            return export.CreateExcel(dt, null, widths);
        }

        /// <summary>
        /// Returns asset dispatch items as a workbook. filter uses the same
        /// JobSiteRequirementQueryItem JSON and the same date fallback as ExportRequirements.
        /// </summary>
        public static byte[] ExportDispatchRequests(string lang, string sessionid, string filter)
        {
            JobSiteRequirementQueryItem quey = JsonConvert.DeserializeObject<JobSiteRequirementQueryItem>(filter);
            DateTime latestbegindate = Helper.DBMinDateTime;
            // This reset is needed because a failed TryParse leaves DateTime.MinValue, not
            // Helper.DBMinDateTime.
            if (!DateTime.TryParse(quey.LatestStartDate, out latestbegindate))
            { latestbegindate = Helper.DBMinDateTime; }

            var provider = FleetServiceClientHelper.CreateClient<JobSiteDispatchProvider>(SystemParams.CompanyID, sessionid);
            // The items are not re-sorted, so rows follow the order the service returned.
            var assetDispatchItems = provider.GetAssetDispatchItems(SystemParams.CompanyID, latestbegindate, quey.JobSites, quey.Regions, quey.UnScheduledOnly);

            ExportToExcel export = new ExportToExcel();
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_MOVEDATE", "Move Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_ASSETTYPE", "Asset Type") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_MODEL", "Model") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_FROMJOBSITE", "From Jobsite") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_TOJOBSITE", "To Jobsite") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_MARKCOMPLETE", "Mark Complete") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_COMPLETEDATE", "Completed Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_NOTES", "Notes") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_ASSIGNEDTO", "Assigned To") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_JS_POINTOFCONTACT", "Point Of Contact") });
            foreach (var assetDispatch in assetDispatchItems)
            {
                var ind = 0;
                DataRow dr = dt.NewRow();
                // A missing BeginDate becomes an empty cell. In the custom format, the "/" is
                // replaced by the current culture's date separator, and month and day have no
                // leading zeros.
                dr[ind] = assetDispatch.BeginDate != null ? assetDispatch.BeginDate.Value.ToString("M/d/yyyy") : "";
                dr[++ind] = assetDispatch.AssetName;
                dr[++ind] = assetDispatch.AssetTypeName;
                dr[++ind] = assetDispatch.AssetModelName;
                dr[++ind] = assetDispatch.CurrentJobSiteName;
                dr[++ind] = assetDispatch.RequiredJobSiteName;
                // The Completed bool is stored in a string column, so it is written as its text
                // form rather than as Yes or No.
                dr[++ind] = assetDispatch.Completed;
                // A completed date appears only when the item is marked complete and has a
                // CompletedTime. Otherwise the cell is empty.
                dr[++ind] = assetDispatch.Completed ? assetDispatch.CompletedTime != null ? assetDispatch.CompletedTime.Value.ToString("M/d/yyyy") : "" : "";
                dr[++ind] = assetDispatch.Notes;
                dr[++ind] = assetDispatch.AssignedToAssetName;
                dr[++ind] = assetDispatch.PointOfContact;
                dt.Rows.Add(dr);
            }
            // Eleven fixed widths, matching the eleven columns in order.
            double[] widths = new[] { 100d, 200d, 180d, 180d, 120d, 120d, 100d, 120d, 200d, 200d, 200d };
            return export.CreateExcel(dt, null, widths);
        }
    }
}
