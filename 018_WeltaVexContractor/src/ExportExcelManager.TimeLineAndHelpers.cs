/*
 * Builds a one-day Excel timeline of how long each asset was on in each hour, and adds small
 * helpers that copy alert items into AlertInfo and read a property by name. ExportAssetsTimeLine
 * calls two fleet service clients, one for on/off timelines and one for basic asset info, and
 * joins their results by asset id. It writes one row per asset with four text columns and 24
 * hourly columns, then adds a grey totals row. An event with no off time ends at the customer's
 * current time when the requested date is today, and otherwise runs to the end of the day. The
 * alert converters and OrderHandler do not depend on the export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.JobSite;
using WeltaVex.Contractor.Assets;
using WeltaVex.Contractor.JobSite;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeltaVex.Contractor
{
    public partial class ExportExcelManager
    {
        /// <summary>
        /// lang picks the localized header and label text, and date picks the day to fetch and
        /// becomes the sheet caption. The method returns whatever bytes CreateExcel produces, and
        /// it still returns a workbook when no asset has events.
        /// </summary>
        public static byte[] ExportAssetsTimeLine(string lang, string sessionid, string companyid, long[] assetids, DateTime date)
        {

            // If no company id is given, the system company is used, so both service clients and
            // the current-time lookup below work against the same company.
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;

            AssetsOnOffEvent[] assetsOnOffEvents = FleetServiceClientHelper
                .CreateClient<AssetLocationQueryClient>(companyid, sessionid)
                .GetAssetsOnOffTimeline(companyid, assetids, date);

            AssetBasicInfo[] assetBasicInfos = FleetServiceClientHelper
                .CreateClient<AssetQueryClient>(companyid, sessionid)
                .GetAssetBasicInfo(companyid, assetids, 0);

            var objs = new List<AssetsOnOffEventInfo>();
            // Each event set is matched to basic info by a linear search on asset id. A set with
            // no matching info is skipped, so it gets no row and does not count toward the total
            // shown in the last row.
            foreach (var assetsOnOffEvent in assetsOnOffEvents)
            {
                var obj = new AssetsOnOffEventInfo();
                var assetInfo = assetBasicInfos.FirstOrDefault(info => info.ID == assetsOnOffEvent.AssetId);
                if (assetInfo == null)
                    continue;
                obj.DisplayName = assetInfo.DisplayName;
                obj.VIN = assetInfo.VIN;
                obj.MakeName = assetInfo.MakeName;
                obj.ModelName = assetInfo.ModelName;
                obj.AssetId = assetsOnOffEvent.AssetId;
                // The events are added to the new object's existing Events collection instead of
                // replacing it.
                obj.Events.AddRange(assetsOnOffEvent.Events);
                objs.Add(obj);
            }

            var excelExport = new ExportToExcel();
            var dataTable = new DataTable();
            // The first four columns take the asset name, VIN, make and model in this order,
            // matching the index writes 0 to 3 in the row loop and beginCol = 4.
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = SystemParams.GetTextByKey(lang, "P_MA_ASSETNAME", "Asset Name"),
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = SystemParams.GetTextByKey(lang, "P_MA_VIN", "VIN/SN"),
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = SystemParams.GetTextByKey(lang, "P_MA_MAKENAME", "Make Name"),
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = SystemParams.GetTextByKey(lang, "P_MA_MODELNAME", "Model Name"),
                DataType = typeof(object)
            });
            // There are 24 hourly columns at table indexes 4 to 27, and column 4 + i holds hour i
            // of the day. Their captions are fixed English text and are not localized.
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "12AM-1AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "1AM-2AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "2AM-3AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "3AM-4AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "4AM-5AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "5AM-6AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "6AM-7AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "7AM-8AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "8AM-9AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "9AM-10AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "10AM-11AM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "11AM-12PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "12PM-1PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "1PM-2PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "2PM-3PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "3PM-4PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "4PM-5PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "5PM-6PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "6PM-7PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "7PM-8PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "8PM-9PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "9PM-10PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "10PM-11PM",
                DataType = typeof(object)
            });
            dataTable.Columns.Add(new DataColumn
            {
                ColumnName = "11PM-12AM",
                DataType = typeof(object)
            });
            // table body
            int beginCol = 4;
            // This is the customer's local "now". It is used only to close events that are still
            // open when the export is for today.
            DateTime curTime = FleetServiceClientHelper.CreateClient<SystemUtil>(sessionid).GetCustomerDateTimeNow(companyid);
            var allAssetTotalValues = new List<double[]>();
            // Rows are sorted by display name. Each asset gets its own 24-slot array of seconds,
            // which is also kept for the totals row.
            foreach (var obj in objs.OrderBy(i => i.DisplayName))
            {
                int col = 0;
                var newRow = dataTable.NewRow();
                newRow[col] = obj.DisplayName;
                newRow[++col] = obj.VIN;
                newRow[++col] = obj.MakeName;
                newRow[++col] = obj.ModelName;
                // Slot i adds up the seconds the asset was on during hour i, summed over all of
                // its events.
                double[] totalSenconds = new double[24];
                foreach (var e in obj.Events)
                {
                    // Only the time of day is used, so the date parts of On and Off are ignored. A
                    // missing On counts from midnight, which is 0 seconds.
                    var onSecond = e.On.HasValue
                        ? e.On.GetValueOrDefault().TimeOfDay.TotalSeconds
                        : 0;
                    double offSecond = 0;
                    if (!e.Off.HasValue)
                    {
                        // An open event ends "now" only when the requested date is the customer's
                        // today and either On is missing or now is past On. Otherwise it ends at
                        // 86399.999 s, which is just before midnight.
                        if (curTime.Date == date.Date && (!e.On.HasValue || curTime > e.On.Value))
                            offSecond = curTime.TimeOfDay.TotalSeconds;
                        else
                        {
                            offSecond = ((24 * 3600) - 0.001);
                        }
                    }
                    else
                        offSecond = e.Off.Value.TimeOfDay.TotalSeconds;

                    var onHour = onSecond / 3600;
                    var offHour = offSecond / 3600;
                    // An event contributes nothing when its off time of day is not later than its
                    // on time of day. This includes an event whose Off falls on a later day at an
                    // earlier clock time.
                    if (offSecond > onSecond)
                    {
                        // Worked example: on at 5400 s (1:30) and off at 12000 s (3:20) give
                        // beginHour 1 and endHour Ceiling(3.33) = 4, so hours 1, 2 and 3 are
                        // visited. They receive 1800, 3600 and 1200 seconds. endHour is at most
                        // 24, so i stays within 0 to 23.
                        var beginHour = (int)Math.Floor(onHour);
                        var endHour = (int)Math.Ceiling(offHour);
                        for (int i = beginHour; i < endHour; i++)
                        {
                            var begin = (i * 3600.0); //转为秒
                            var end = ((i + 1) * 3600.0); //转为秒
                            // The first visited hour starts at the on time instead of the hour
                            // boundary.
                            if (onSecond > begin)
                            {
                                begin = onSecond;
                            }
                            // The hour's end is pulled back to the off time only when the boundary
                            // is at least 1 s past it. An end-of-day value of 86399.999 therefore
                            // counts hour 23 through to 86400 and gives it a full 3600 s.
                            if (end - offSecond >= 1)
                            {
                                end = offSecond;
                            }
                            var total = (end - begin);
                            // Overlapping events add into the same slot, so a slot can go above
                            // 3600.
                            totalSenconds[i] += total;
                        }
                    }
                }

                // Each per-asset cell is blank at 0 seconds and "01:00:00" at 3600 or more,
                // including overlap totals above an hour. Other values are shown as 00:mm:ss, so
                // 1200 s becomes "00:20:00".
                for (int i = 0; i < totalSenconds.Length; i++)
                {
                    var runtime = "";
                    if (totalSenconds[i] > 0)
                    {
                        if (totalSenconds[i] >= 3600)
                            runtime = "01:00:00";
                        else
                        {
                            runtime = "00:" + Math.Floor(totalSenconds[i] / 60).ToString().PadLeft(2, '0') + ":" + Math.Round(totalSenconds[i] % 60).ToString().PadLeft(2, '0');
                        }
                    }
                    newRow[beginCol + i] = runtime;
                }
                allAssetTotalValues.Add(totalSenconds);
                dataTable.Rows.Add(newRow);
            }

            // The totals row is added only when at least one asset row was written. Its first cell
            // appends the asset count to the label, for example "Total:" + 3.
            if (allAssetTotalValues.Count > 0)
            {
                var lastRow = dataTable.NewRow();
                // CExcelCellValue carries both the text and the grey background that marks the
                // totals row.
                lastRow[0] = new CExcelCellValue
                {
                    Value = SystemParams.GetTextByKey(lang, "P_MA_TOTALCOLON", "Total:") + allAssetTotalValues.Count,
                    BackgroundColor = Color.FromArgb(170, 170, 170)
                };
                lastRow[1] = new CExcelCellValue
                {
                    Value = "",
                    BackgroundColor = Color.FromArgb(170, 170, 170)
                };
                lastRow[2] = new CExcelCellValue
                {
                    Value = "",
                    BackgroundColor = Color.FromArgb(170, 170, 170)
                };
                lastRow[3] = new CExcelCellValue
                {
                    Value = SystemParams.GetTextByKey(lang, "P_MA_TOTALRUNTIMECOLON", "Total Runtime:"),
                    BackgroundColor = Color.FromArgb(170, 170, 170)
                };
                for (int i = 0; i < 24; i++)
                {
                    var runtime = "";
                    // The per-hour total adds every asset's raw seconds and is not capped. It is
                    // formatted as hh:mm:ss, so 9000 s from three assets becomes "02:30:00".
                    var total = allAssetTotalValues.Sum(s => s[i]);
                    if (total > 0)
                    {
                        runtime = Math.Floor(total / 3600).ToString().PadLeft(2, '0') + ":" + Math.Floor((total % 3600) / 60).ToString().PadLeft(2, '0') + ":" + Math.Round(total % 60).ToString().PadLeft(2, '0');
                    }

                    var cell = new CExcelCellValue
                    {
                        Value = runtime,
                        BackgroundColor = Color.FromArgb(170, 170, 170)
                    };
                    lastRow[beginCol + i] = cell;
                }

                dataTable.Rows.Add(lastRow);
            }

            // There are 28 widths, one per column: four for the text columns and then 24 equal
            // widths for the hours.
            double[] colWidth = { 180, 160, 100, 100,
                94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94,
                94, 94, 94, 94, 94, 94, 94, 94, 94 };
            // The requested date, as a short date string, is passed to CreateExcel along with the
            // table and the widths.
            return excelExport.CreateExcel(dataTable, date.ToShortDateString(), colWidth, null);
        }
        private static readonly string[] INSPECT = new[] { "Red-Inspect", "Yellow-Inspect", "Green-Inspect", "Info-Inspect" };
        /// <summary>
        /// Copies a grid alert into AlertInfo. Description is replaced by the result of
        /// FormatDescription. AlertCount counts the alert itself plus its repeats, so 2 repeats
        /// give 3. RepeatedAlerts must not be null, because its Count is read here.
        /// </summary>
        private static AlertInfo ConvertAlertObj(AssetAlertGridViewItem item)
        {
            AlertInfo AlertItem = new AlertInfo();
            AlertItem.AlertID = item.ID;
            AlertItem.WorkOrderID = item.WorkOrderId;
            AlertItem.WorkOrderStatus = item.WorkOrderStatus;
            AlertItem.AlertType = item.AlertType;
            AlertItem.AlertTime_UTC = item.LastAlertTime;
            AlertItem.AlertLocalTime = item.AlertLocalTime;
            AlertItem.Completed = item.Completed;
            AlertItem.MachineID = item.AssetID;
            AlertItem.Model = item.ModelName;
            AlertItem.Make = item.MakeName;
            AlertItem.VIN = item.VIN;
            AlertItem.MachineName = item.AssetName;
            AlertItem.EngineHours = item.EngineHours;
            AlertItem.CurrentHours = item.CurrentEngineHours;
            AlertItem.Description = item.Description;
            AlertItem.Description = AlertItem.FormatDescription(AlertItem.Description);
            AlertItem.RepeatedAlerts = item.RepeatedAlerts;
            AlertItem.AlertCount = item.RepeatedAlerts.Count + 1;
            AlertItem.OpenWorkOrderCount = item.OpenWorkOrderCount;
            return AlertItem;
        }

        /// <summary>
        /// Does the same copy for an acknowledged alert, but does not set WorkOrderStatus,
        /// Completed or CurrentHours. It also fills the four acknowledgement fields.
        /// </summary>
        private static AlertInfo ConvertAlertObj2(AcknowledgedAlertItem item)
        {
            AlertInfo AlertItem = new AlertInfo();
            AlertItem.AlertID = item.ID;
            AlertItem.WorkOrderID = item.WorkOrderId;
            AlertItem.AlertType = item.AlertType;
            AlertItem.AlertTime_UTC = item.LastAlertTime;
            AlertItem.AlertLocalTime = item.AlertLocalTime;
            AlertItem.MachineID = item.AssetID;
            AlertItem.Model = item.ModelName;
            AlertItem.Make = item.MakeName;
            AlertItem.VIN = item.VIN;
            AlertItem.MachineName = item.AssetName;
            AlertItem.EngineHours = item.EngineHours;
            AlertItem.Description = item.Description;
            AlertItem.Description = AlertItem.FormatDescription(AlertItem.Description);
            AlertItem.RepeatedAlerts = item.RepeatedAlerts;
            AlertItem.AlertCount = item.RepeatedAlerts.Count + 1;
            AlertItem.OpenWorkOrderCount = item.OpenWorkOrderCount;

            AlertItem.AcknowledgedByName = item.AcknowledgedBy;
            AlertItem.AcknowledgedTime_UTC = item.AcknowledgedTime;
            AlertItem.AcknowledgedTime_Local = item.AcknowledgedLocalTime;
            AlertItem.AcknowledgedComment = item.AcknowledgedComment;
            return AlertItem;
        }

        /// <summary>
        /// Reads the property named sortPath from the object's runtime type through reflection. It
        /// returns null when no such property exists, so a missing property cannot be told apart
        /// from a null value. A null obj throws on GetType.
        /// </summary>
        private static object OrderHandler(object obj, string sortPath)
        {
            Type myType = obj.GetType();
            System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(sortPath);
            if (myPropInfo != null)
                return myPropInfo.GetValue(obj, null);
            return null;
        }
    }
}
