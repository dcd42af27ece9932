using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models.Chart;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Charts as a whole: loading a chart (the Chart row plus what its chart operation keeps in
    /// the other tables), its target data, its level and the users' pins.
    /// </summary>
    public partial class ChartManager : ManagerBase
    {
        /// <summary>
        /// Loads the chart: the Chart row gives the class, ChartItemFactory makes the matching
        /// chart object, and the chart operation fills in the rest. The name is taken from
        /// ChartLanguage when the chart has one in the given language. Returns null for an unknown
        /// chart or chart class.
        /// </summary>
        public static ChartItem GetChartItem(string chartIID, string userIID, string languageCode)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from Chart where IID={0}", chartIID);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            ChartItem item = ChartItemFactory.Create(dt.Rows[0]["ChartClassIID"].ToString());
            if (item == null)
            {
                return null;
            }
            EntityStore.Fill(dt.Rows[0], item);
            ChartOPFactory.Create(item).OtherInformationGet(item);
            if (!string.IsNullOrEmpty(languageCode))
            {
                string name = FIDbAccess.GetFieldString(FICDbAccess.GetRC1BySQL("select ChartName from ChartLanguage where ChartIID={0} and LanguageCode={1}", chartIID, languageCode));
                if (!string.IsNullOrEmpty(name))
                {
                    item.ChartName = name;
                }
            }
            return item;
        }

        /// <summary>
        /// The flat structure of a chart: every property of the same name whose type fits is copied
        /// over.
        /// </summary>
        public static BaseChartStructure ToBaseChartStructure(ChartItem chartItem)
        {
            if (chartItem == null)
            {
                return null;
            }
            BaseChartStructure result = new BaseChartStructure();
            CopySameNamed(chartItem, result);
            return result;
        }

        /// <summary>
        /// The chart's target data as its chart operation gives it; null for an unknown chart.
        /// </summary>
        public static DataTable GetTargetData(string chartIID, string languageCode)
        {
            ChartItem item = GetChartItem(chartIID, null, languageCode);
            if (item == null)
            {
                return null;
            }
            return ChartOPFactory.Create(item).GetTargetData(item);
        }

        /// <summary>
        /// Turns a value format (such as "#,##0.00") into the composite form the chart clients
        /// format axis labels with ("{0:#,##0.00}"). An empty format stays empty and a composite
        /// format is kept as it is.
        /// </summary>
        public static string GetJSValueFormatString(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            if (format.Contains("{0"))
            {
                return format;
            }
            return "{0:" + format + "}";
        }

        /// <summary>
        /// Raises the chart to the given level if it is below it, and with it every chart it
        /// drills down to, so a published chart never leads to an unpublished one. Charts already
        /// at the level or above are left as they are.
        /// </summary>
        public static void AlterLevelByCheck(FIDbTransaction tran, string chartIID, int level, string languageCode)
        {
            AlterLevelByCheck(tran, chartIID, level, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        private static void AlterLevelByCheck(FIDbTransaction tran, string chartIID, int level, HashSet<string> done)
        {
            if (string.IsNullOrEmpty(chartIID) || !done.Add(chartIID))
            {
                return;
            }
            FIDbAccess db = tran ?? FICDbAccess;
            db.ExecSQL("update Chart set IsPublic={1},Level={1} where IID={0} and IsPublic<{1}", chartIID, level);
            foreach (DataRow row in db.GetDataTableBySQL("select DestChartIID from DrillDown where ChartIID={0}", chartIID).Rows)
            {
                AlterLevelByCheck(tran, FIDbAccess.GetFieldString(row["DestChartIID"]), level, done);
            }
        }

        /// <summary>
        /// The user's chart pins (ChartBorderPin, ChartPivotPin in UserDefaultInfo), by chart IID
        /// and pin type. A value counts as pinned when it reads "true" or "1".
        /// </summary>
        public static Dictionary<string, Dictionary<EMUserDefaultInfoType, bool>> GetAllPinnedStatus(string userIID)
        {
            var result = new Dictionary<string, Dictionary<EMUserDefaultInfoType, bool>>(StringComparer.OrdinalIgnoreCase);
            DataTable dt = FICDbAccess.GetDataTableBySQL("select ObjectIID,UserDefaultType,ObjectValue from UserDefaultInfo where UserID={0} and UserDefaultType in ({1},{2})",
                userIID, (int)EMUserDefaultInfoType.ChartBorderPin, (int)EMUserDefaultInfoType.ChartPivotPin);
            foreach (DataRow row in dt.Rows)
            {
                string chartIID = FIDbAccess.GetFieldString(row["ObjectIID"]);
                Dictionary<EMUserDefaultInfoType, bool> pins;
                if (!result.TryGetValue(chartIID, out pins))
                {
                    pins = new Dictionary<EMUserDefaultInfoType, bool>();
                    result.Add(chartIID, pins);
                }
                pins[(EMUserDefaultInfoType)FIDbAccess.GetFieldInt(row["UserDefaultType"], 0)] = IsTrue(row["ObjectValue"]);
            }
            return result;
        }

        internal static bool IsTrue(object value)
        {
            string text = FIDbAccess.GetFieldString(value).Trim();
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
