/*
 * Builds Excel workbooks, returned as byte arrays, for rental lists, rental change history, and
 * odometer and engine-hours adjustment history. It also passes export parameters through a
 * short-lived cache entry. Each export method first falls back to SystemParams.CompanyID when no
 * company is given and fetches records through a fleet service client. Rentals are then filtered
 * in memory, while the adjustment histories are filtered by the service. Sorting via OrderHandler
 * is optional, and the records fill a DataTable whose localized headers line up by index with each
 * row's cells and with a widths array passed to ExportToExcel.CreateExcel. SetExprotParams and
 * GetExportParams form a one-shot handoff: text stored under a fresh GUID key is read back once
 * and then removed.
 */
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Security;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Machines;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// Encodes the text as UTF-8, compresses it, and caches it under a new GUID key with a
        /// three-minute lifetime (TimeSpan hours, minutes, seconds = 0, 3, 0). The returned key is
        /// the only handle for reading the text back through GetExportParams.
        /// </summary>
        public static string SetExprotParams(string p)
        {
            string key = Guid.NewGuid().ToString();
            byte[] buff = Encoding.UTF8.GetBytes(p);
            buff = SecurityHelper.Compress(buff);
            CacheManager.SetValue(key, buff, new TimeSpan(0, 3, 0));
            return key;
        }
        /// <summary>
        /// Reverses SetExprotParams by decompressing the cached bytes and decoding them as UTF-8.
        /// Returns null when the cache holds nothing for the key. Because a successful read removes
        /// the entry, a second call with the same key also gets null.
        /// </summary>
        public static string GetExportParams(string key)
        {
            var buff = CacheManager.GetValue(key);
            if (buff != null)
            {
                buff = SecurityHelper.Decompress(buff);
                var jsonstr = Encoding.UTF8.GetString(buff);
                // Removal comes only after decompression and decoding have succeeded, so an
                // exception in either step leaves the entry cached for a retry.
                CacheManager.Remove(key);
                return jsonstr;
            }
            else return null;
        }

        /// <summary>
        /// The service narrows rentals by search text and user, and machine and date filtering
        /// happen here in memory. The result is a 13-column sheet with one row per remaining
        /// rental, in service order unless sortPath is given.
        /// </summary>
        public static byte[] ExportRentals(string lang, string sessionid, string companyid, long machineid, DateTime from, DateTime to, string searchtext, string useriid, string sortPath, bool desc)
        {
            // A null or empty company ID is replaced by the system default, and that value is used
            // for both the client and the query.
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;

            // No date range is sent to the service, so every matching rental is fetched before the
            // date window below trims the list.
            var rentals = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAssetRentals(companyid, searchtext, useriid);

            var list = new List<MachineRentalInfo>();
            foreach (var rental in rentals)
            {
                var item = new MachineRentalInfo();
                // Properties are copied across from the service record, then RentalRate is
                // assigned with an explicit decimal cast. The item therefore holds the converted
                // rate whatever the copy left there.
                Helper.CloneProperty(item, rental);
                item.RentalRate = (decimal)rental.RentalRate;
                list.Add(item);
            }
            var rentalList = list.ToArray();


            // A machine ID of zero or below means all machines are kept.
            if (machineid > 0)
                rentalList = rentalList.Where(m => m.MachineID == machineid).ToArray();
            // Both ends are inclusive and compare full DateTime values including the time. With to
            // set to midnight of a day, a rental dated 09:00 that same day is excluded.
            rentalList = rentalList.Where(m => m.RentalDate >= from && m.RentalDate <= to).ToArray();

            // With no sortPath the service order is kept. OrderHandler supplies the key for the
            // named property, and desc only chooses between ascending and descending order.
            if (!string.IsNullOrEmpty(sortPath))
            {
                if (desc)
                    rentalList = rentalList.OrderByDescending(m => OrderHandler(m, sortPath)).ToArray();
                else
                    rentalList = rentalList.OrderBy(m => OrderHandler(m, sortPath)).ToArray();
            }

            ExportToExcel export = new ExportToExcel();
            var dt = new DataTable();
            // Each header is looked up by text key for the requested language, with English text
            // passed alongside. The column order here must match the cell indices filled in the
            // row loop and the widths array.
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_VINSN", "VIN/SN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_OUTSIDEINTERNAL", "Outside/Internal") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALVENDOR", "Rental Vendor") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALRATE", "Rental Rate") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_TERM", "Term") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_TERMUNIT", "Term Unit") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALDATEON", "Rental Date On") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_PROJECTRETURNDATE", "Project Return Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RETURNDATE", "Return Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_PURCHASEORDERN", "Purchase Order #") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_INSUREDVALUE", "Insured Value") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_COMMENTS", "Comments") });
            foreach (var item in rentalList)
            {
                // The index restarts at 0 for each row and ++i advances it before each later
                // assignment, so cells land in columns 0 through 12. Inserting a column means
                // adding it at the same position here, in the headers and in the widths.
                int i = 0;
                var row = dt.NewRow();
                row[i] = item.VIN;
                row[++i] = item.DisplayName;
                row[++i] = item.Outside;
                row[++i] = item.Vendor;
                row[++i] = item.RentalRate;
                row[++i] = item.Term;
                row[++i] = item.TermUnit;
                row[++i] = item.RentalDateStr;
                row[++i] = item.ProjectReturnDateStr;
                row[++i] = item.ReturnDateStr;
                row[++i] = item.PONumber;
                row[++i] = item.InsuredValue;
                row[++i] = item.Comments;
                dt.Rows.Add(row);
            }
            // One width per column in header order, 13 in all, with the wider last entry for
            // Comments.
            var widths = new double[] { 180.0, 180.0, 180.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 200.0 };
            return export.CreateExcel(dt, null, widths);
        }

        /// <summary>
        /// Fetches the change history of one rental and narrows it by machine, rental ID and rental
        /// date. It outputs a 16-column sheet that adds rental ID, updating user and update time
        /// ahead of the rental columns.
        /// </summary>
        public static byte[] ExportRentalChanges(string lang, string sessionid, string companyid, long machineid, long rentalid, DateTime from, DateTime to, string searchtext, string useriid, string sortPath, bool desc)
        {
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;

            var revisions = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAssetRentalChangeHistory(companyid, Convert.ToInt64(rentalid));


            var list = new List<RentalChangeHistoryInfo>();
            foreach (var rental in revisions)
            {
                var item = new RentalChangeHistoryInfo();
                Helper.CloneProperty(item, rental);
                item.RentalRate = (decimal)rental.RentalRate;
                list.Add(item);
            }


            // As with rentals, only a positive machine ID filters. Likewise a positive rental ID
            // keeps only revisions carrying that RentalID.
            if (machineid > 0)
                list = list.Where(m => m.MachineID == machineid).ToList();
            if (rentalid > 0)
                list = list.Where(m => m.RentalID == rentalid).ToList();
            // Revisions are kept by their RentalDate, not by when they were updated, so every
            // revision of a rental whose date falls in the window is exported.
            list = list.Where(m => m.RentalDate >= from && m.RentalDate <= to).ToList();

            if (!string.IsNullOrEmpty(sortPath))
            {
                if (desc)
                    list = list.OrderByDescending(m => OrderHandler(m, sortPath)).ToList();
                else
                    list = list.OrderBy(m => OrderHandler(m, sortPath)).ToList();
            }

            ExportToExcel export = new ExportToExcel();
            var dt = new DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALID", "Rental ID") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_USERNAME", "User Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_LASTUPDATEDATE", "Last Update Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_VINSN", "VIN/SN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_OUTSIDEINTERNAL", "Outside/Internal") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALVENDOR", "Rental Vendor") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALRATE", "Rental Rate") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_TERM", "Term") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_TERMUNIT", "Term Unit") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RENTALDATEON", "Rental Date On") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_PROJECTRETURNDATE", "Project Return Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_RETURNDATE", "Return Date") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_PURCHASEORDERN", "Purchase Order #") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_INSUREDVALUE", "Insured Value") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MR_COMMENTS", "Comments") });
            // Cells fill indices 0 through 15, in the same order as the 16 headers above.
            foreach (var item in list)
            {
                int i = 0;
                var row = dt.NewRow();
                row[i] = item.RentalID;
                row[++i] = item.LastUpdateUserName;
                row[++i] = item.LastUpdateDateStr;
                row[++i] = item.VIN;
                row[++i] = item.DisplayName;
                row[++i] = item.Outside;
                row[++i] = item.Vendor;
                row[++i] = item.RentalRate;
                row[++i] = item.Term;
                row[++i] = item.TermUnit;
                row[++i] = item.RentalDateStr;
                row[++i] = item.ProjectReturnDateStr;
                row[++i] = item.ReturnDateStr;
                row[++i] = item.PONumber;
                row[++i] = item.InsuredValue;
                row[++i] = item.Comments;
                dt.Rows.Add(row);
            }
            // Sixteen widths matching the headers. The int literals are promoted to double in this
            // array.
            var widths = new double[] { 120.0, 150.0, 150.0, 180, 180, 180.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 150.0, 200.0 };
            return export.CreateExcel(dt, null, widths);

        }

        /// <summary>
        /// The asset is looked up once, and its name and VIN are repeated on every history row. The
        /// date range goes to the service, so no date filtering is done here. The machine ID is
        /// used without the positive check the rental exports make.
        /// </summary>
        public static byte[] ExportOdometerAdjustHistory(string lang, string sessionid, string companyid, long machineid, DateTime from, DateTime to, string sortPath, bool desc)
        {
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;
            var asset = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAssetBasicInfoByID(companyid, machineid);
            // A separate adjustment client is created for the history query, with the same company
            // and session as the asset lookup.
            var historys = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>(companyid, sessionid).GetOdometerAdjustmentHistory(companyid, machineid, from, to);

            if (!string.IsNullOrEmpty(sortPath))
            {
                if (desc)
                    historys = historys.OrderByDescending(m => OrderHandler(m, sortPath)).ToArray();
                else
                    historys = historys.OrderBy(m => OrderHandler(m, sortPath)).ToArray();
            }

            ExportToExcel export = new ExportToExcel();
            var dt = new DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_VIN", "VIN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_USERNAME", "User Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ADJUSTMENTTIME", "Adjustment Time") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ODOMETERENTERED", "Odometer Entered") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ODOMETERUOM", "Odometer UOM") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ODOMETERTIME", "Odometer Time") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_NOTES", "Notes") });
            foreach (var history in historys)
            {
                int i = 0;
                var row = dt.NewRow();
                row[i] = asset.DisplayName;
                row[++i] = asset.VIN;
                row[++i] = history.UserName;
                // The format writes month and day without leading zeros and a 12-hour clock with
                // an AM/PM marker. The "/" and "tt" parts take the current culture's date
                // separator and designator.
                row[++i] = history.AdjustmentLocalTime.ToString("M/d/yyyy h:mm tt");
                row[++i] = history.Odometer;
                row[++i] = history.UOM;
                row[++i] = history.OdometerLocalTime.ToString("M/d/yyyy h:mm tt");
                row[++i] = history.Notes;
                dt.Rows.Add(row);
            }
            // Eight widths in header order, with Notes widest at 300.
            var widths = new double[] { 200.0, 200.0, 200.0, 150, 150, 150, 150, 300 };
            return export.CreateExcel(dt, null, widths);

        }

        /// <summary>
        /// Mirrors the odometer export but reads engine-hours history and has no unit column,
        /// giving seven columns.
        /// </summary>
        public static byte[] ExportEngineHoursAdjustHistory(string lang, string sessionid, string companyid, long machineid, DateTime from, DateTime to, string sortPath, bool desc)
        {
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;
            var asset = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAssetBasicInfoByID(companyid, machineid);
            var historys = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>(companyid, sessionid).GetEngineHoursAdjustmentHistory(companyid, machineid, from, to);

            if (!string.IsNullOrEmpty(sortPath))
            {
                if (desc)
                    historys = historys.OrderByDescending(m => OrderHandler(m, sortPath)).ToArray();
                else
                    historys = historys.OrderBy(m => OrderHandler(m, sortPath)).ToArray();
            }

            ExportToExcel export = new ExportToExcel();
            var dt = new DataTable();
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ASSETNAME", "Asset Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_VIN", "VIN") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_USERNAME", "User Name") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ADJUSTMENTTIME", "Adjustment Time") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ENGINEHOURNTERED", "Engine Hours Entered") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ENGINEHOURSTIME", "Engine Hours Time") });
            dt.Columns.Add(new DataColumn() { ColumnName = SystemParams.GetTextByKey(lang, "P_MA_NOTES", "Notes") });
            foreach (var history in historys)
            {
                int i = 0;
                var row = dt.NewRow();
                row[i] = asset.DisplayName;
                row[++i] = asset.VIN;
                row[++i] = history.UserName;
                row[++i] = history.AdjustmentLocalTime.ToString("M/d/yyyy h:mm tt");
                // The engine-hours value fills index 4 and its local time index 5, matching the
                // seven headers above.
                row[++i] = history.EngineHours;
                row[++i] = history.EngineHoursLocalTime.ToString("M/d/yyyy h:mm tt");
                row[++i] = history.Notes;
                dt.Rows.Add(row);
            }
            // Seven widths matching the seven headers, with Notes widest at 300.
            var widths = new double[] { 200.0, 200.0, 200.0, 150, 150, 150, 300 };
            return export.CreateExcel(dt, null, widths);

        }
    }
}
