/*
 * Builds Excel workbooks, returned as byte arrays, for asset, asset group and device lists, and
 * also formats work order contacts as text. Each export fetches records from a fleet service
 * client, fills a DataTable column by column, then applies a list of layout columns that reorders
 * the table, overrides captions, sets a sort and supplies widths before
 * `ExportToExcel.CreateExcel` renders it. In every table the columns are added in a fixed order
 * and each row is filled by a running position index, so the two lists must change together. The
 * asset export takes its layout from the caller, while the group and device exports use fixed
 * layouts in the same JSON shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlanix;
using System.Data;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services;
using WeltaVex.Contractor.Machines;

namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// Turns each contact into one line: the name, then a marker and contact detail chosen by
        /// the contact preference. Any preference other than the three checked writes the name
        /// alone.
        /// </summary>
        private static string GetWOContacts(List<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.ContactInfo> contacts)
        {
            var sb = new StringBuilder();
            // A null or empty list skips the loop and returns an empty string.
            if (contacts != null && contacts.Count > 0)
            {
                for (int i = 0; i < contacts.Count; i++)
                {
                    var item = contacts[i];
                    var c = item.Name;
                    // Email-and-text and phone-call contacts get a letter marker, then the display
                    // form of the mobile number. The number is added only when `MobilePhone` is
                    // not exactly an empty string, so a null value still passes the check.
                    if (item.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.EmailAndText)
                    {
                        c += " – T";
                        if (item.MobilePhone != "")
                            c += " – " + item.MobilePhoneDisplayText;
                    }
                    else if (item.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.Email)
                    {
                        // Email contacts get no marker, only the address, and only when `Email` is
                        // not an empty string.
                        if (item.Email != "")
                            c += " - " + item.Email;
                    }
                    else if (item.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.PhoneCall)
                    {
                        c += " – P";
                        if (item.MobilePhone != "")
                            c += " – " + item.MobilePhoneDisplayText;
                    }
                    // AppendLine puts each contact on its own line, so the result ends with a
                    // trailing newline, for example "Name – T – number" followed by a line break.
                    sb.AppendLine(c);
                }
            }
            return sb.ToString();
        }

        public static byte[] ExportManageAssets(string lang, string sessionid, string useriid,
            string clientdata, string layout, Zenlanix.Fleet.Services.User.UserInfo user)
        {
            // The client data is a JSON string array of company id, show-hidden flag, search text
            // and status flag. Fewer than four elements makes the index reads throw.
            var p = JsonConvert.DeserializeObject<string[]>(clientdata);
            var strCompanyiid = p[0];
            var filterhidden = p[1] == "1";
            var searchtxt = p[2];
            // A fourth element of "1" sends 0 to the asset query; any other value sends 2.
            int filterstatus = p[3] == "1" ? 0 : 2;


            // An empty company id falls back to the configured company.
            if (string.IsNullOrEmpty(strCompanyiid))
                strCompanyiid = SystemParams.CompanyID;

            // If the id is still blank and the system is a dealer, the method returns null instead
            // of a workbook. Non-dealers go on with the blank id.
            if (string.IsNullOrWhiteSpace(strCompanyiid))
            {
                if (SystemParams.IsDealer == true)
                    return null;
            }

            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>
                (strCompanyiid, sessionid);

            // The query is made for the given user, so the export holds only assets that call
            // returns for that user.
            var assets = client.GetAssetBasicInfoByUser(strCompanyiid, searchtxt, useriid, filterstatus);
            List<AssetBasicItem> items = new List<AssetBasicItem>();

            foreach (var ai in assets)
            {
                // Hidden assets are kept only when the show-hidden flag was "1".
                if (filterhidden == false && ai.Hide == true)
                    continue;
                AssetBasicItem item = new AssetBasicItem();
                // CloneProperty fills the export item from the service record. The nullable engine
                // hours and odometer are then set explicitly, with null becoming 0.
                Helper.CloneProperty(item, ai);
                item.EngineHours = ai.EngineHours ?? 0;
                item.Odometer = ai.Odometer ?? 0;
                items.Add(item);
            }
            // Rows are ordered by name first. A sort set in the layout later replaces this order
            // through the DataView.
            items = items.OrderBy(x => x.Name).ToList();

            // The layout comes from the caller as JSON and decides which columns appear, their
            // order, captions, sort and widths.
            var layoutCols = JsonConvert.DeserializeObject<LayoutColumn[]>(layout);
            // Edit and Delete have no table column. They are removed here because the widths array
            // is built from this list and would otherwise get extra entries.
            layoutCols = layoutCols.Where(x => x.ColumnKey != "Edit" && x.ColumnKey != "Delete").ToArray();
            // Users who are not FIAdmin lose these layout keys, so those columns are dropped by
            // the removal loop below.
            if (user.UserType != Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                layoutCols = layoutCols.Where(x => x.ColumnKey != "PMPlan" && x.ColumnKey != "DimensionCalc" && x.ColumnKey != "AssetGroup").ToArray();

            ExportToExcel excel = new ExportToExcel();
            DataTable dt = new DataTable();
            // The order of these columns is the order the row loop writes cells by index. Adding,
            // removing or moving one here needs the same change in the loop.
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_VINSN", "SN/VIN"), ColumnName = "VIN" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ASSETNAME", "Asset Name"), ColumnName = "Name" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ASSETNAME2", "Asset Name(Custom)"), ColumnName = "Name2" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_MAKE", "Make"), ColumnName = "Make" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_MODEL", "Model"), ColumnName = "Model" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_TYPE", "Asset Type"), ColumnName = "MachineType" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_YEAR", "Year"), ColumnName = "MakeYear" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ENGINEHOURS", "Engine Hours"), ColumnName = "EngineHours" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ENGINEHOURSDATE", "Engine Hours Date"), ColumnName = "EngineHoursDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ODOMETER", "Odometer"), ColumnName = "Odometer" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ODOMETERDATE", "Odometer Date"), ColumnName = "OdometerDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_DESCRIPTION", "Description"), ColumnName = "Description" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_JOBSITE", "Jobsite"), ColumnName = "Jobsite" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_PAIREDDEVICESN", "Paired Device SN"), ColumnName = "GpsDeviceSN" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ACQUISITIONTYPE", "Acquisition Type"), ColumnName = "AcquisitionType" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ADDEDON", "Added On"), ColumnName = "AddedOn" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_AVAILABILITY", "Availability"), ColumnName = "CustomStatus" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_PMPLAN", "PMPlan"), ColumnName = "PMPlan" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_JS_ASSETGROUP", "Asset Group"), ColumnName = "AssetGroups" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ONROAD", "On-Road"), ColumnName = "OnRoad" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_ATTACHMENT", "Attachment"), ColumnName = "Attachment" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_HIDE", "Hide"), ColumnName = "Hide" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_TELEMATICSENABLED", "Telematics Enabled"), ColumnName = "TelematicsEnabled" });

            // Preloaded is the last column and exists only for FIAdmin users. The row loop checks
            // the same condition, so the cell count matches the column count.
            if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
            {
                dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MA_PRELOADED", "Preloaded"), ColumnName = "Preloaded" });
            }

            foreach (var dr in items)
            {
                // idx starts at the first column, and every `++idx` moves to the next one in the
                // order the columns were added.
                int idx = 0;
                DataRow row = dt.NewRow();
                row[idx] = dr.VIN;
                row[++idx] = dr.Name;
                row[++idx] = dr.Name2;
                row[++idx] = dr.MakeName;
                row[++idx] = dr.ModelName;
                row[++idx] = dr.TypeName;
                // A make year of 0 is written as an empty cell instead of "0".
                row[++idx] = dr.MakeYear == 0 ? "" : dr.MakeYear.ToString() ?? "";
                row[++idx] = dr.EngineHours;
                row[++idx] = dr.EngineHoursDateStr;
                // The unit is appended only for positive readings. For example, 1200 gives "1200 "
                // plus the unit, and 0 gives just "0".
                row[++idx] = dr.Odometer.ToString() + (dr.Odometer > 0 ? " " + dr.OdometerUOM : "");
                row[++idx] = dr.OdometerDateStr;
                row[++idx] = dr.Description;
                row[++idx] = dr.Jobsites;
                row[++idx] = dr.CalampDeviceAirID;
                row[++idx] = dr.AcquisitionType;
                row[++idx] = dr.AddedTimeStr;
                // The availability status becomes localized text, and any other value becomes an
                // empty cell. Each branch advances idx exactly once, so the cells after it stay
                // aligned.
                if (dr.CustomStatus == Zenlanix.Fleet.Services.Asset.AssetCustomStatus.InUse)
                    row[++idx] = SystemParams.GetTextByKey(lang, "P_MA_INUSE", "In Use");
                else if (dr.CustomStatus == Zenlanix.Fleet.Services.Asset.AssetCustomStatus.Available)
                    row[++idx] = SystemParams.GetTextByKey(lang, "P_MA_AVAILABLE", "Available");
                else if (dr.CustomStatus == Zenlanix.Fleet.Services.Asset.AssetCustomStatus.Standby)
                    row[++idx] = SystemParams.GetTextByKey(lang, "P_MA_STANDBY", "Standby");
                else if (dr.CustomStatus == Zenlanix.Fleet.Services.Asset.AssetCustomStatus.Down)
                    row[++idx] = SystemParams.GetTextByKey(lang, "P_MA_DOWN", "Down");
                else
                    row[++idx] = "";
                // PMPlan and AssetGroups are filled for every user. Whether they stay in the
                // output depends on the layout columns.
                row[++idx] = dr.PMPlans;
                row[++idx] = dr.AssetGroups;
                // Boolean fields are written as literal "Yes" or "No", not localized text.
                row[++idx] = dr.OnRoad ? "Yes" : "No";
                row[++idx] = dr.Attachment ? "Yes" : "No";
                row[++idx] = dr.Hide ? "Yes" : "No";
                row[++idx] = dr.TelematicsEnabled ? "Yes" : "No";
                if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                {
                    row[++idx] = dr.Preloaded ? "Yes" : "No";
                }

                dt.Rows.Add(row);
            }

            // With an empty layout the widths stay null, and the table keeps every column in the
            // order it was built.
            double[] widths = null;
            if (layoutCols.Length > 0)
            {
                // Walking backwards lets RemoveAt drop a column without shifting the indexes still
                // to be visited. Any table column whose name matches no layout key is removed.
                for (int i = dt.Columns.Count - 1; i >= 0; i--)
                {
                    bool bExist = false;
                    for (int j = 0; j < layoutCols.Length; j++)
                    {
                        if (layoutCols[j].ColumnKey == dt.Columns[i].ColumnName)
                        {
                            bExist = true;
                            break;
                        }
                    }
                    if (!bExist)
                        dt.Columns.RemoveAt(i);
                }
                // Layout entries are applied in order. For each one the matching column takes the
                // layout caption when one is given, may set the sort, and is moved to the entry's
                // position.
                for (int i = 0; i < layoutCols.Length; i++)
                {
                    for (int j = dt.Columns.Count - 1; j >= 0; j--)
                    {
                        if (layoutCols[i].ColumnKey == dt.Columns[j].ColumnName)
                        {
                            if (!string.IsNullOrWhiteSpace(layoutCols[i].Caption))
                                dt.Columns[j].Caption = layoutCols[i].Caption;
                            // Sort 1 sorts ascending and -1 sorts descending by that column. Each
                            // assignment replaces the previous one, so the last entry with a
                            // non-zero sort wins.
                            if (layoutCols[i].Sort != 0)
                            {
                                if (layoutCols[i].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName;
                                else if (layoutCols[i].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName + " desc";
                            }
                            // SetOrdinal moves the column to the layout position. For example, a
                            // layout of Name then VIN puts Name at index 0, then VIN at index 1.
                            dt.Columns[j].SetOrdinal(i);
                            break;
                        }
                    }
                }
                // ToTable builds a new table from the view, so the chosen sort is applied to the
                // rows handed to the Excel writer.
                dt = dt.DefaultView.ToTable();

                // Widths follow layout order, which is now the column order of the table.
                widths = layoutCols.Select(x => x.Width).ToArray();
            }
            return excel.CreateExcel(dt, null, widths, null);
        }

        /// <summary>
        /// Exports asset groups, sorted by name, with Name, Description and Code columns, using the
        /// configured company rather than a caller-supplied one.
        /// </summary>
        public static byte[] ExportAssetGroups(string lang, string sessionid, string useriid,
           string searchtext)
        {
            var assetGroups = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>
                (SystemParams.CompanyID, sessionid).GetAssetGroups(SystemParams.CompanyID, searchtext, useriid);

            // Name order stands in the output because the fixed layout below sets no sort.
            assetGroups = assetGroups.OrderBy(p => p.Name).ToArray();

            // A fixed layout in the same JSON shape as caller layouts lets the shared reorder code
            // run. It gives widths 360, 360 and 200 to the three data columns.
            var colsLayout = "[{\"ColumnKey\":\"Name\",\"Width\":360,\"Sort\":0},{\"ColumnKey\":\"Description\",\"Width\":360,\"Sort\":0},"
                + "{\"ColumnKey\":\"Code\",\"Width\":200,\"Sort\":0},{\"ColumnKey\":\"Edit\",\"Width\":30,\"Sort\":0},"
                + "{\"ColumnKey\":\"Delete\",\"Width\":30,\"Sort\":0}]";

            var layouts = JsonConvert.DeserializeObject<LayoutColumn[]>(colsLayout);
            // Edit and Delete are dropped so that the widths array has exactly one entry per table
            // column.
            layouts = layouts.Where(p => p.ColumnKey != "Edit" && p.ColumnKey != "Delete").ToArray();

            ExportToExcel excel = new ExportToExcel();
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_AG_GROUPNAME", "Group Name"), ColumnName = "Name" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_AG_DESCRIPTION", "Description"), ColumnName = "Description" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_AG_CODE", "Code"), ColumnName = "Code" });
            // Cells are written in the order the three columns were added.
            foreach (var dr in assetGroups)
            {
                int idx = 0;
                DataRow row = dt.NewRow();
                row[idx] = dr.Name;
                row[++idx] = dr.Description;
                row[++idx] = dr.Code;
                dt.Rows.Add(row);
            }

            double[] widths = null;
            // Every table column has a layout entry in the same order, so no removal pass is
            // needed, and SetOrdinal leaves the order as built.
            if (layouts.Length > 0)
            {
                for (int i = 0; i < layouts.Length; i++)
                {
                    for (int j = dt.Columns.Count - 1; j >= 0; j--)
                    {
                        if (layouts[i].ColumnKey == dt.Columns[j].ColumnName)
                        {
                            if (!string.IsNullOrWhiteSpace(layouts[i].Caption))
                                dt.Columns[j].Caption = layouts[i].Caption;
                            if (layouts[i].Sort != 0)
                            {
                                if (layouts[i].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName;
                                else if (layouts[i].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName + " desc";
                            }
                            dt.Columns[j].SetOrdinal(i);
                            break;
                        }
                    }
                }
                // ToTable still runs, but with no sort set the rows keep the name order.
                dt = dt.DefaultView.ToTable();

                widths = layouts.Select(p => p.Width).ToArray();
            }
            return excel.CreateExcel(dt, null, widths, null);
        }

        /// <summary>
        /// Exports devices, together with details of each device's paired asset, for a company.
        /// Extra installer and sales order columns appear only for FIAdmin users.
        /// </summary>
        public static byte[] ExportManageDevices(string lang, string sessionid, 
            string clientdata, Zenlanix.Fleet.Services.User.UserInfo user)
        {
            // The client data here is a two-element JSON string array: company id, then search
            // text.
            var p = JsonConvert.DeserializeObject<string[]>(clientdata);
            var strCompanyiid = p[0];
            var searchtxt = p[1];

            if (string.IsNullOrEmpty(strCompanyiid))
                strCompanyiid = SystemParams.CompanyID;

            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(strCompanyiid, sessionid);

            var devices = client.GetDevices(strCompanyiid, searchtxt);
            // A null result from the service yields an empty byte array, not a workbook.
            if (devices == null)
                return new byte[0];

            List<DeviceItem> items = new List<DeviceItem>();

            foreach (var di in devices)
            {
                DeviceItem item = new DeviceItem();
                Helper.CloneProperty(item, di);
                // A paired asset is copied into its own PairedAssetItem. Devices without one keep
                // PairedAsset null, and the row loop writes empty cells for every asset column.
                if (di.PairedAsset != null)
                {
                    item.PairedAsset = new PairedAssetItem();
                    Helper.CloneProperty(item.PairedAsset, di.PairedAsset);
                }
                items.Add(item);
            }

            // The fixed layout lists the data columns in the same order as the table below, with
            // each width in the matching position. The key spelling "FIInstalltion" must match the
            // column name exactly.
            var colsLayout = "[{\"ColumnKey\":\"SerialNumber\",\"Width\":120,\"Sort\":0},{\"ColumnKey\":\"AlternativeSerialNumber\",\"Width\":120,\"Sort\":0},"
                + "{\"ColumnKey\":\"DeviceType\",\"Width\":120,\"Sort\":0},{\"ColumnKey\":\"SourceName\",\"Width\":120,\"Sort\":0},"
                + "{\"ColumnKey\":\"Status\",\"Width\":80,\"Sort\":0},{\"ColumnKey\":\"AddDate\",\"Width\":100,\"Sort\":0},{\"ColumnKey\":\"FIInstalltion\",\"Width\":100,\"Sort\":0},"
                + "{\"ColumnKey\":\"Installer\",\"Width\":100,\"Sort\":0},{\"ColumnKey\":\"Notes\",\"Width\":200,\"Sort\":0},"
                + "{\"ColumnKey\":\"ServiceStartDate\",\"Width\":110,\"Sort\":0},{\"ColumnKey\":\"VIN\",\"Width\":200,\"Sort\":0},"
                + "{\"ColumnKey\":\"Name\",\"Width\":200,\"Sort\":0},{\"ColumnKey\":\"Year\",\"Width\":80,\"Sort\":0},"
                + "{\"ColumnKey\":\"Make\",\"Width\":150,\"Sort\":0},{\"ColumnKey\":\"Model\",\"Width\":150,\"Sort\":0},"
                + "{\"ColumnKey\":\"MachineType\",\"Width\":150,\"Sort\":0},{\"ColumnKey\":\"EngineHours\",\"Width\":90,\"Sort\":0},"
                + "{\"ColumnKey\":\"EngineHoursDate\",\"Width\":120,\"Sort\":0},{\"ColumnKey\":\"InvoiceDate\",\"Width\":100,\"Sort\":0},"
                + "{\"ColumnKey\":\"InvoiceNumber\",\"Width\":120,\"Sort\":0},{\"ColumnKey\":\"SalesOrderNumber\",\"Width\":120,\"Sort\":0},"
                + "{\"ColumnKey\":\"Edit\",\"Width\":30,\"Sort\":0},{\"ColumnKey\":\"ONotes\",\"Width\":30,\"Sort\":0},{\"ColumnKey\":\"ChangeContractor\",\"Width\":30,\"Sort\":0}]";

            var layouts = JsonConvert.DeserializeObject<LayoutColumn[]>(colsLayout);
            // These are action columns with no table column. Dropping them keeps the widths
            // aligned with real columns.
            layouts = layouts.Where(x => x.ColumnKey != "Edit" && x.ColumnKey != "ONotes" && x.ColumnKey != "ChangeContractor").ToArray();
            // Admin-only columns are dropped for anyone who is not an FIAdmin, matching the table
            // built below.
            if (user.UserType != Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                layouts = layouts.Where(x => x.ColumnKey != "AssetGroup" && x.ColumnKey != "ChangeContractor"
                    && x.ColumnKey != "FIInstalltion" && x.ColumnKey != "Installer" && x.ColumnKey != "SalesOrderNumber").ToArray();


            // For an FIAdmin the table and the filtered layout each hold 21 columns. For other
            // users both hold 18, because the same three admin columns are left out of each.
            ExportToExcel excel = new ExportToExcel();
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_AIRDIORSN", "Air ID or SN"), ColumnName = "SerialNumber" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ESN", "ESN"), ColumnName = "AlternativeSerialNumber" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_DEVICETYPE", "Device Type"), ColumnName = "DeviceType" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_SOURCE", "Source"), ColumnName = "SourceName" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_STATUS", "Status"), ColumnName = "Status" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ADDDATE", "Add Date"), ColumnName = "AddDate" });
            // The two admin columns sit between Add Date and Notes. The row loop writes their
            // cells at the same point under the same condition.
            if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
            {
                dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_FIINSTALL", "FI Install"), ColumnName = "FIInstalltion" });
                dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_INSTALLER", "Installer"), ColumnName = "Installer" });
            }
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_NOTES", "Notes"), ColumnName = "Notes" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_SERVICESTATDATE", "Service Start Date"), ColumnName = "ServiceStartDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ASSETVINSN", "Asset VIN/SN"), ColumnName = "VIN" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ASSETNAME", "Asset Name"), ColumnName = "Name" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_YEAR", "Year"), ColumnName = "Year" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_MAKE", "Make"), ColumnName = "Make" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_MODEL", "Model"), ColumnName = "Model" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_TYPE", "Type"), ColumnName = "MachineType" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ENGINEHOURS", "Engine Hours"), ColumnName = "EngineHours" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_ENGINEHOURSDATE", "Engine Hours Date"), ColumnName = "EngineHoursDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_INVOICEDATE", "Invoice Date"), ColumnName = "InvoiceDate" });
            dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_INVOICENUMBER", "Invoice #"), ColumnName = "InvoiceNumber" });
            // Sales Order is the last column and exists only for FIAdmin users, matching the final
            // conditional cell in the row loop.
            if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
            {
                dt.Columns.Add(new DataColumn() { Caption = SystemParams.GetTextByKey(lang, "P_MD_SALESORDER", "Sales Order #"), ColumnName = "SalesOrderNumber" });
            }

            foreach (var di in items)
            {
                // idx tracks the column position and must advance once for each column actually
                // present for this user.
                int idx = 0;
                DataRow row = dt.NewRow();
                row[idx] = di.SerialNumber;
                row[++idx] = di.AlternativeSerialNumber;
                row[++idx] = di.DeviceType;
                row[++idx] = di.SourceName;
                // A status of 1 is written as "Active", and any other value as "Inactive".
                row[++idx] = di.Status == 1 ? "Active" : "Inactive";
                row[++idx] = di.AddDateStr;
                if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                {
                    row[++idx] = di.FIInstalltion ? "Yes" : "No";
                    row[++idx] = di.Installer;
                }
                row[++idx] = di.Notes;
                row[++idx] = di.ServiceStartDateStr;
                // Each paired-asset cell is written even when there is no paired asset, so the
                // positions of the later invoice cells do not shift.
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.VIN;
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.Name;
                // A missing paired asset or a year of 0 gives an empty cell.
                row[++idx] = di.PairedAsset == null || di.PairedAsset.Year == 0 ? "" : di.PairedAsset.Year.ToString() ?? "";
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.MakeName;
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.ModelName;
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.TypeName;
                // Engine hours that are missing, null or 0 all give an empty cell. Otherwise the
                // nullable value's text is written, for example "1523.5".
                row[++idx] = di.PairedAsset == null || di.PairedAsset.EngineHours == null || di.PairedAsset.EngineHours == 0 ? "" : di.PairedAsset.EngineHours.ToString();
                row[++idx] = di.PairedAsset == null ? "" : di.PairedAsset.EngineHoursDateStr;
                row[++idx] = di.InvoiceDateStr;
                row[++idx] = di.InvoiceNumber;
                if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                {
                    row[++idx] = di.SalesOrderNumber;
                }

                dt.Rows.Add(row);
            }

            double[] widths = null;
            // The layout and table hold the same keys in the same order, so no removal pass runs.
            // SetOrdinal keeps the order, and only layout captions or sorts would change anything.
            if (layouts.Length > 0)
            {
                for (int i = 0; i < layouts.Length; i++)
                {
                    for (int j = dt.Columns.Count - 1; j >= 0; j--)
                    {
                        if (layouts[i].ColumnKey == dt.Columns[j].ColumnName)
                        {
                            if (!string.IsNullOrWhiteSpace(layouts[i].Caption))
                                dt.Columns[j].Caption = layouts[i].Caption;
                            if (layouts[i].Sort != 0)
                            {
                                if (layouts[i].Sort == 1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName;
                                else if (layouts[i].Sort == -1)
                                    dt.DefaultView.Sort = dt.Columns[j].ColumnName + " desc";
                            }
                            dt.Columns[j].SetOrdinal(i);
                            break;
                        }
                    }
                }
                dt = dt.DefaultView.ToTable();

                // With the action columns removed, the widths line up one-to-one with the table
                // columns, for example 120 for the first serial number column.
                widths = layouts.Select(x => x.Width).ToArray();
            }
            return excel.CreateExcel(dt, null, widths, null);
        }
    }
}
