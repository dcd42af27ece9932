/*
 * Builds lookup maps of the chart fields a drill-down can refer to, with one map per axis group:
 * X/Z with series, Y, and pivot. Each method reads from the in-memory chart in args.ChartItem when
 * it is present. Otherwise it loads the rows of the chart named by drillDownChartIID from the
 * ChartXYZ or ChartPivot table. Keys identify a field, and values give its source: a field name
 * for fields taken from the source element, or the IID of the axis record for series. The methods
 * share no state; each returns a new dictionary, which is empty when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;


namespace FI.FIC.DataProviders.ResolveConditionHelper
{
    using System.Data;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Models;

    /// <summary>
    /// 分析XYZ View的时候， 传入对象
    /// </summary>
    internal static class OperationInXYZPivot
    {
        /// <summary>
        /// 返回XZ轴的字段及其来源
        /// 如果是从源元素获得的， 源ID为源元素字段
        /// 如果是从时间序列获得的，则源ID为Chart_XYZ记录的 IID
        /// </summary>
        /// <param name="args"></param>
        /// <param name="drillDownChartIID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetCaptionFieldXZ(DrillDownParameter args, string drillDownChartIID)
        {
            var result = new Dictionary<string, string>();
            var chartItem = args.ChartItem;
            // With no chart object the map comes from the database. Keys already present are
            // skipped, so the first row seen for a key wins: a FieldName found among the X/Z rows
            // keeps its field-name value even if a series row repeats it.
            if (chartItem == null)
            {
                //取X
                var xZTable = ManagerBase.FICDbAccess.GetDataTableBySQL(
                    @"select Caption,FieldName from ChartXYZ where ChartIID={0}
                                   and (XYZFLAG=2 OR XYZFLAG=0)", drillDownChartIID);
                foreach (DataRow dr in xZTable.Rows)
                {
                    if (!result.ContainsKey(dr["FieldName"].ToString()))
                    {
                        result.Add(dr["FieldName"].ToString(), dr["FieldName"].ToString());
                    }
                }

                //取Series
                var xYTable = ManagerBase.FICDbAccess.GetDataTableBySQL(
                    @"select IID,FieldName from ChartXYZ where ChartIID={0}
                                   and XYZFLAG=3", drillDownChartIID);
                foreach (DataRow dr in xYTable.Rows)
                {
                    if (!result.ContainsKey(dr["FieldName"].ToString()))
                    {
                        // Series rows map FieldName to the row's IID; for example, a series on
                        // field Sales with IID 7 gives Sales -> "7".
                        result.Add(dr["FieldName"].ToString(), dr["IID"].ToString());
                    }
                }
            }
            else
            {
                // From the chart object the indexer is used, so a later group overwrites an
                // earlier one on the same key. The order is XS, SXS, SeriesName, Z; for example, a
                // field present in both XS and SXS ends with the SXS record's IID as its value.
                if (chartItem.XS != null)
                {
                    foreach (ChartX chartx in chartItem.XS)
                    {
                        result[chartx.FieldName] = chartx.FieldName;
                    }
                }
                if (chartItem.SXS != null)
                {
                    foreach (ChartY chartY in chartItem.SXS)
                    {
                        result[chartY.FieldName] = chartY.IID.ToString();
                    }
                }
                if (chartItem.SeriesName != null)
                {
                    result[chartItem.SeriesName.FieldName] = chartItem.SeriesName.FieldName;
                }

                if (chartItem.Z != null)
                {
                    result[chartItem.Z.FieldName] = chartItem.Z.FieldName;
                }
            }
            return result;
        }


        /// <summary>
        /// 返回Y轴的字段及其来源
        /// 如果是从源元素获得的， 源ID为源元素字段
        /// 如果是从时间序列获得的，则源ID为Chart_XYZ记录的 IID
        /// </summary>
        /// <param name="args"></param>
        /// <param name="drillDownChartIID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetCaptionFieldY(DrillDownParameter args, string drillDownChartIID)
        {
            var result = new Dictionary<string, string>();
            var chartItem = args.ChartItem;
            if (chartItem == null)
            {
                // Flags 1 and 3 are read here, so series rows appear in the Y map as well as in
                // the X/Z map; both key and value are the record IID.
                string sql = @"select IID,FieldName from ChartXYZ where ChartIID={0} 
                                   and (XYZFLAG=1 OR XYZFLAG=3)";
                var xyTable = ManagerBase.FICDbAccess.GetDataTableBySQL(sql, drillDownChartIID);
                foreach (DataRow dr in xyTable.Rows)
                {
                    if (!result.ContainsKey(dr["IID"].ToString()))
                    {
                        result.Add(dr["IID"].ToString(), dr["IID"].ToString());
                    }
                }
            }
            else
            {
                // YS and then SXS are merged; an IID present in both lists yields a single entry,
                // since its key and value are the same.
                if (chartItem.YS != null)
                {
                    foreach (ChartY chartY in chartItem.YS)
                    {
                        result[chartY.IID.ToString()] = chartY.IID.ToString();
                    }
                }
                if (chartItem.SXS != null)
                {
                    foreach (ChartY chartY in chartItem.SXS)
                    {
                        result[chartY.IID.ToString()] = chartY.IID.ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 返回透视表轴的字段及其来源
        /// 如果是从源元素获得的， 源ID为源元素字段
        /// 如果是从时间序列获得的，则源ID为Chart_XYZ记录的 IID
        /// </summary>
        /// <param name="args"></param>
        /// <param name="drillDownChartIID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetCaptionFieldPivot(DrillDownParameter args, string drillDownChartIID)
        {
            var result = new Dictionary<string, string>();
            var chartItem = args.ChartItem;
            if (chartItem == null)
            {
                // Every ChartPivot row of the chart is taken, with no flag filter; a repeated IID
                // is kept once.
                string sql = @"select IID,FieldName from ChartPivot where ChartIID={0}";
                var xyTable = ManagerBase.FICDbAccess.GetDataTableBySQL(sql, drillDownChartIID);
                foreach (DataRow dr in xyTable.Rows)
                {
                    if (!result.ContainsKey(dr["IID"].ToString()))
                    {
                        result.Add(dr["IID"].ToString(), dr["IID"].ToString());
                    }
                }
            }
            else
            {
                // A null Pivots list leaves the map empty.
                if (chartItem.Pivots != null)
                {
                    foreach (ChartPivotStructure pivot in chartItem.Pivots)
                    {
                        result[pivot.IID.ToString()] = pivot.IID.ToString();
                    }
                }
            }
            return result;
        }
    }
}
