using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.DataProviders.ResolveConditionHelper;
using Zenlanix.Data;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;

namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Reads and writes the parts a customizable chart keeps in tables of their own, keyed by
    /// ChartIID: the X, Y and Z rows (ChartXYZ, told apart by XYZFlag), pivots with their sorts,
    /// filters, parameter values and drill-downs. A null transaction writes straight to the FIC
    /// database.
    /// </summary>
    public static partial class UniversalDataOP
    {
        private static FIDbAccess Db(FIDbTransaction tran)
        {
            return tran ?? ManagerBase.FICDbAccess;
        }

        #region X, Y, Z

        public static void AddX(FIDbTransaction tran, string chartIID, IEnumerable<ChartX> xs)
        {
            AddXYZ(tran, chartIID, xs, ChartXYZFlag.X);
        }

        public static void AddYS(FIDbTransaction tran, string chartIID, IEnumerable<ChartY> ys)
        {
            AddXYZ(tran, chartIID, ys, ChartXYZFlag.Y);
        }

        public static void AddZ(FIDbTransaction tran, string chartIID, ChartZ z)
        {
            if (z != null)
            {
                AddXYZ(tran, chartIID, new[] { z }, ChartXYZFlag.Z);
            }
        }

        /// <summary>
        /// One ChartXYZ row per item, in list order (OrderIndex from 0).
        /// </summary>
        private static void AddXYZ<T>(FIDbTransaction tran, string chartIID, IEnumerable<T> items, ChartXYZFlag flag)
        {
            if (items == null)
            {
                return;
            }
            int index = 0;
            foreach (T item in items)
            {
                EntityStore.Insert(Db(tran), "ChartXYZ", item,
                    EntityStore.Column("ChartIID", chartIID),
                    EntityStore.Column("XYZFlag", (int)flag),
                    EntityStore.Column("OrderIndex", index++));
            }
        }

        #endregion

        #region Pivots

        /// <summary>
        /// Writes the ChartPivot rows and, for each pivot, its ChartSort rows (ObjectIID is the
        /// pivot IID), as CustomizableChartOP reads them back.
        /// </summary>
        public static void AddPivots(FIDbTransaction tran, string chartIID, IEnumerable<ChartPivotStructure> pivots)
        {
            if (pivots == null)
            {
                return;
            }
            int index = 0;
            foreach (ChartPivotStructure pivot in pivots)
            {
                EntityStore.Insert(Db(tran), "ChartPivot", pivot,
                    EntityStore.Column("ChartIID", chartIID),
                    EntityStore.Column("OrderIndex", index++));
                if (pivot.Sorts != null)
                {
                    int sortIndex = 0;
                    foreach (ChartSort sort in pivot.Sorts)
                    {
                        EntityStore.Insert(Db(tran), "ChartSort", sort,
                            EntityStore.Column("ChartIID", chartIID),
                            EntityStore.Column("ObjectIID", pivot.IID),
                            EntityStore.Column("OrderIndex", sortIndex++));
                    }
                }
            }
        }

        #endregion

        #region Filters

        /// <summary>
        /// Filters are stored under the given owner IID (a chart, a message or an alert); a filter
        /// with a UserIID belongs to that user only.
        /// </summary>
        public static void AddFilters(FIDbTransaction tran, IEnumerable<ChartFilter> filters, string chartIID)
        {
            if (filters == null)
            {
                return;
            }
            foreach (ChartFilter filter in filters)
            {
                EntityStore.Insert(Db(tran), "ChartFilter", filter, EntityStore.Column("ChartIID", chartIID));
            }
        }

        /// <summary>
        /// The chart's own filters: the rows without a user.
        /// </summary>
        public static List<ChartFilter> GetChartFilters(string chartIID)
        {
            return ManagerBase.FICDbAccess.GetObjectsBySQL<ChartFilter>("select * from ChartFilter where ChartIID={0} and (UserIID is null or UserIID='')", chartIID).ToList();
        }

        /// <summary>
        /// Deletes the chart's own filters; the filters users keep on the chart stay.
        /// </summary>
        public static void DeleteChartFilters(FIDbTransaction tran, string chartIID)
        {
            Db(tran).ExecSQL("delete from ChartFilter where ChartIID={0} and (UserIID is null or UserIID='')", chartIID);
        }

        /// <summary>
        /// Deletes the filters one user keeps under the given owner IID.
        /// </summary>
        public static void DeleteChartFilters(FIDbTransaction tran, string chartIID, string userIID)
        {
            Db(tran).ExecSQL("delete from ChartFilter where ChartIID={0} and UserIID={1}", chartIID, userIID);
        }

        #endregion

        #region Parameter values

        public static void AddParamValues(FIDbTransaction tran, string chartIID, IEnumerable<ChartParamValue> paramValues)
        {
            if (paramValues == null)
            {
                return;
            }
            foreach (ChartParamValue value in paramValues)
            {
                EntityStore.Insert(Db(tran), "ChartParamValue", value, EntityStore.Column("ChartIID", chartIID));
            }
        }

        public static List<ChartParamValue> GetChartParaValues(string chartIID)
        {
            return ManagerBase.FICDbAccess.GetObjectsBySQL<ChartParamValue>("select * from ChartParamValue where ChartIID={0}", chartIID).ToList();
        }

        #endregion

        #region Drill-downs

        /// <summary>
        /// Each drill-down is a DrillDown row with its pivots (DrillDownDetail), filters
        /// (DrillDownFilter), Y mapping (DrillDownY) and URL targets (DrilldownForUrl, whose
        /// parameters go to DrilldownUrlParamValues under the URL target's IID).
        /// </summary>
        public static void AddDrillDowns(FIDbTransaction tran, IEnumerable<ChartDrillDown> drillDowns, string chartIID)
        {
            if (drillDowns == null)
            {
                return;
            }
            FIDbAccess db = Db(tran);
            foreach (ChartDrillDown drillDown in drillDowns)
            {
                EntityStore.Insert(db, "DrillDown", drillDown, EntityStore.Column("ChartIID", chartIID));
                if (drillDown.DrilldownPivots != null)
                {
                    foreach (DrillDownPivot pivot in drillDown.DrilldownPivots)
                    {
                        EntityStore.Insert(db, "DrillDownDetail", pivot, EntityStore.Column("DrillDownIID", drillDown.IID));
                    }
                }
                if (drillDown.DrillDownFilters != null)
                {
                    foreach (DrillDownFilter filter in drillDown.DrillDownFilters)
                    {
                        EntityStore.Insert(db, "DrillDownFilter", filter, EntityStore.Column("DrillDownIID", drillDown.IID));
                    }
                }
                if (drillDown.DrilldownY != null)
                {
                    EntityStore.Insert(db, "DrillDownY", drillDown.DrilldownY, EntityStore.Column("DrillDownIID", drillDown.IID));
                }
                if (drillDown.DrilldownUrl != null)
                {
                    foreach (DrilldownForUrl url in drillDown.DrilldownUrl)
                    {
                        EntityStore.Insert(db, "DrilldownForUrl", url, EntityStore.Column("DrilldownIID", drillDown.IID));
                        if (url.UrlParams != null)
                        {
                            foreach (DrilldownUrlParamValues param in url.UrlParams)
                            {
                                EntityStore.Insert(db, "DrilldownUrlParamValues", param, EntityStore.Column("IID", url.IID));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The chart's drill-downs with all their parts; an unknown chart gives an empty list.
        /// </summary>
        public static List<ChartDrillDown> GetChartDrillDowns(string chartIID)
        {
            FIDbAccess db = ManagerBase.FICDbAccess;
            List<ChartDrillDown> result = db.GetObjectsBySQL<ChartDrillDown>("select * from DrillDown where ChartIID={0}", chartIID).ToList();
            if (result.Count == 0)
            {
                return result;
            }
            const string ofChart = "(select IID from DrillDown where ChartIID={0})";
            var pivots = db.GetObjectsBySQL<DrillDownPivot>("select * from DrillDownDetail where DrillDownIID in " + ofChart + " order by OrderIndex", chartIID);
            var filters = db.GetObjectsBySQL<DrillDownFilter>("select * from DrillDownFilter where DrillDownIID in " + ofChart + " order by OrderIndex", chartIID);
            var ys = db.GetObjectsBySQL<DrillDownY>("select * from DrillDownY where DrillDownIID in " + ofChart, chartIID);
            var urls = db.GetObjectsBySQL<DrilldownForUrl>("select * from DrilldownForUrl where DrilldownIID in " + ofChart + " order by OrderIndex", chartIID);
            var urlParams = db.GetObjectsBySQL<DrilldownUrlParamValues>("select * from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrilldownIID in " + ofChart + ") order by OrderIndex", chartIID);
            foreach (ChartDrillDown drillDown in result)
            {
                drillDown.DrilldownPivots = pivots.Where(m => SameIID(m.DrillDownIID, drillDown.IID)).ToList();
                drillDown.DrillDownFilters = filters.Where(m => SameIID(m.DrillDownIID, drillDown.IID)).ToList();
                drillDown.DrilldownY = ys.FirstOrDefault(m => SameIID(m.DrillDownIID, drillDown.IID));
                drillDown.DrilldownUrl = urls.Where(m => SameIID(m.DrilldownIID, drillDown.IID)).ToList();
                foreach (DrilldownForUrl url in drillDown.DrilldownUrl)
                {
                    url.UrlParams = urlParams.Where(m => SameIID(m.IID, url.IID)).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the drill-downs of the chart with all their parts, children first.
        /// </summary>
        public static void DeleteDrillDowns(FIDbTransaction tran, string chartIID)
        {
            const string ofChart = "(select IID from DrillDown where ChartIID={0})";
            Db(tran).ExecSQL("delete from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrilldownIID in " + ofChart + ");\r\n" +
                "delete from DrilldownForUrl where DrilldownIID in " + ofChart + ";\r\n" +
                "delete from DrillDownDetail where DrillDownIID in " + ofChart + ";\r\n" +
                "delete from DrillDownFilter where DrillDownIID in " + ofChart + ";\r\n" +
                "delete from DrillDownY where DrillDownIID in " + ofChart + ";\r\n" +
                "delete from DrillDown where ChartIID={0}", chartIID);
        }

        private static bool SameIID(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Board pivots

        /// <summary>
        /// The chart class of a chart (Chart.ChartClassIID); empty for an unknown chart.
        /// </summary>
        public static string GetChartClassIID(Guid chartIID)
        {
            return FIDbAccess.GetFieldString(ManagerBase.FICDbAccess.GetRC1BySQL("select ChartClassIID from Chart where IID={0}", chartIID.ToString()));
        }

        /// <summary>
        /// A board pivot with the chart pivots it drives: the user's own links when the user has
        /// any, else the shared ones (UserIID null). Null for an unknown pivot.
        /// </summary>
        public static BoardPivot GetBoardPivotStructure(string pivotIID, string userIID)
        {
            FIDbAccess db = ManagerBase.FICDbAccess;
            var dt = db.GetDataTableBySQL("select * from BoardPivot where IID={0}", pivotIID);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            BoardPivot result = new BoardPivot();
            EntityStore.Fill(dt.Rows[0], result);
            if (dt.Columns.Contains("Caption"))
            {
                result.Caption = FIDbAccess.GetFieldString(dt.Rows[0]["Caption"]);
            }
            List<BoardChartPivot> links = string.IsNullOrEmpty(userIID) ? new List<BoardChartPivot>()
                : db.GetObjectsBySQL<BoardChartPivot>("select * from BoardChartPivot where BoardPivotIID={0} and UserIID={1}", pivotIID, userIID).ToList();
            if (links.Count == 0)
            {
                links = db.GetObjectsBySQL<BoardChartPivot>("select * from BoardChartPivot where BoardPivotIID={0} and UserIID is null", pivotIID).ToList();
            }
            result.BoardChartPivots = links;
            return result;
        }

        #endregion

        #region Drill-down captions

        /// <summary>
        /// X, Z and series fields of the drill-down's source chart, keyed by field name (see
        /// OperationInXYZPivot).
        /// </summary>
        public static Dictionary<string, string> GetCaptionFieldXZ(ChartDataInputDrillDown otherArgs)
        {
            return OperationInXYZPivot.GetCaptionFieldXZ(otherArgs.OriginalChartData, otherArgs.DrillDown.ChartIID);
        }

        public static Dictionary<string, string> GetCaptionFieldY(ChartDataInputDrillDown otherArgs)
        {
            return OperationInXYZPivot.GetCaptionFieldY(otherArgs.OriginalChartData, otherArgs.DrillDown.ChartIID);
        }

        public static Dictionary<string, string> GetCaptionFieldPivot(ChartDataInputDrillDown otherArgs)
        {
            return OperationInXYZPivot.GetCaptionFieldPivot(otherArgs.OriginalChartData, otherArgs.DrillDown.ChartIID);
        }

        #endregion
    }
}
