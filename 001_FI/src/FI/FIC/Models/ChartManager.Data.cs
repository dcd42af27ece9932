using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using Zenlanix.Data;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;
using QueryFilter = FI.FIC.Contracts.DataObjects.Chart.ChartFilter;

namespace FI.FIC.Models
{
    /// <summary>
    /// What the chart data provider asks of a chart before it loads the data: the empty result of
    /// the chart's kind, its languages and axis labels, and the user's own filters as query
    /// filters.
    /// </summary>
    public partial class ChartManager
    {
        /// <summary>
        /// The result object of the chart's kind (a grid for grids, lists and stock quotes, a
        /// gauge, scatter plot, report or scorecard result for those charts, a customized result
        /// for feeds, videos, favorites, web forms, maps and alerts, a chart result for the rest),
        /// carrying the chart's IID, name, title, class and the settings of the same name. Null
        /// for no chart.
        /// </summary>
        public static ChartResultBase ChartItem2ChartBase(ChartItem chartItem, string userIID, string languageCode)
        {
            if (chartItem == null)
            {
                return null;
            }
            string classIID = (chartItem.ChartClassIID ?? string.Empty).ToUpperInvariant();
            ChartResultBase result;
            switch (classIID)
            {
                case ChartClassDefines.Grid2DIID:
                case ChartClassDefines.Grid3DIID:
                case ChartClassDefines.ListIID:
                case ChartClassDefines.StockIID:
                    result = new GridResult();
                    break;
                case ChartClassDefines.GaugeIID:
                    result = new GaugeResult();
                    break;
                case ChartClassDefines.ScatterPlotIID:
                    result = new ScatterplotResult();
                    break;
                case ChartClassDefines.FRPTIID:
                    result = new FrptChartDataResult();
                    break;
                case ChartClassDefines.FreeChartIID:
                    result = new ScorecardResult();
                    break;
                case ChartClassDefines.RSSIID:
                case ChartClassDefines.VideoIID:
                case ChartClassDefines.FavoritesIID:
                case ChartClassDefines.WebFormIID:
                case ChartClassDefines.MapViewIID:
                case ChartClassDefines.AlertIID:
                    result = new CustomizedChart();
                    break;
                default:
                    result = new ChartResult();
                    break;
            }
            CopySameNamed(chartItem, result);
            result.IID = chartItem.IID;
            result.Name = chartItem.ChartName;
            if (string.IsNullOrEmpty(result.Title))
            {
                result.Title = chartItem.ChartName;
            }
            result.ClassIID = chartItem.ChartClassIID;
            result.ClassName = ChartClassDefines.GetNameByChartClassID(chartItem.ChartClassIID);
            // The chart's pivots, whose options and selections the chart's data fills in.
            var pivots = new List<Pivot>();
            var customizable = chartItem as CustomizableChart;
            if (customizable != null && customizable.Pivots != null)
            {
                foreach (ChartPivotStructure p in customizable.Pivots)
                {
                    pivots.Add(new Pivot
                    {
                        IID = p.IID, Caption = p.Caption, Type = PivotType.Pivot, PivotType = p.ValueMode, Column = p.FieldName, DataType = p.DataType,
                        Format = p.Format, DefaultValue = p.DefaultValue, AllowMultiSelect = p.MultiSelect, IsInstantSearch = p.IsInstantSearch,
                        UseDataSource = p.UseDataSource != 0, ShowAll = p.NotShowALL == 0, Visible = true
                    });
                }
            }
            result.Pivots = pivots.ToArray();
            return result;
        }

        /// <summary>
        /// Puts the chart's names in all languages (ChartLanguage) on the structure.
        /// </summary>
        public static void GetChartLanguages(ref BaseChartStructure chart)
        {
            if (chart == null)
            {
                return;
            }
            chart.Languages = FICDbAccess.GetObjectsBySQL<ChartLanguage>("select * from ChartLanguage where ChartIID={0}", chart.IID).ToList();
        }

        /// <summary>
        /// The primary Y axis label in the language when the chart's ChartLanguage row for it has
        /// one (column YAxisLable), else the chart's own label.
        /// </summary>
        public static string GetPrimaryAxisLabelByLanguageCode(BaseChartStructure chart, string languageCode)
        {
            return GetAxisLabel(chart, languageCode, "YAxisLable", chart == null ? null : chart.YAxisLable);
        }

        /// <summary>
        /// As GetPrimaryAxisLabelByLanguageCode, for the secondary axis (column SecondYAxisLable).
        /// </summary>
        public static string GetSecondaryAxisLabelByLanguageCode(BaseChartStructure chart, string languageCode)
        {
            return GetAxisLabel(chart, languageCode, "SecondYAxisLable", chart == null ? null : chart.SecondYAxisLable);
        }

        /// <summary>
        /// The user's filters kept on a chart as the filters of a chart data query, in the same
        /// order. Null gives null.
        /// </summary>
        public static QueryFilter[] ChartFilter2QueryFilter(IEnumerable<ChartFilter> filters)
        {
            if (filters == null)
            {
                return null;
            }
            return filters.Select(m => new QueryFilter
            {
                IID = m.IID,
                ChartIID = m.ChartIID,
                DataSourceIID = m.DataSourceIID,
                ColumnName = m.ColumnName,
                ColumnType = m.ColumnType,
                OperationString = m.OperationString,
                FilterValue = m.FilterValue,
                LeftChar = m.LeftChar,
                RightChar = m.RightChar,
                JoinChar = m.JoinChar,
                FilterType = (int)m.FilterType,
                OrderIndex = m.OrderIndex
            }).ToArray();
        }

        private static string GetAxisLabel(BaseChartStructure chart, string languageCode, string column, string fallback)
        {
            if (chart == null || string.IsNullOrEmpty(languageCode))
            {
                return fallback;
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from ChartLanguage where ChartIID={0} and LanguageCode={1}", chart.IID, languageCode);
            if (dt.Rows.Count > 0 && dt.Columns.Contains(column))
            {
                string label = FIDbAccess.GetFieldString(dt.Rows[0][column]);
                if (!string.IsNullOrEmpty(label))
                {
                    return label;
                }
            }
            return fallback;
        }

        /// <summary>
        /// Copies every readable property onto the writable property of the same name whose type
        /// takes the value (the most derived one where a name is declared twice); others are left
        /// as they are.
        /// </summary>
        internal static void CopySameNamed(object source, object destination)
        {
            var targets = destination.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var pi in source.GetType().GetProperties())
            {
                System.Reflection.PropertyInfo target;
                if (!pi.CanRead || pi.GetIndexParameters().Length > 0 || !targets.TryGetValue(pi.Name, out target))
                {
                    continue;
                }
                object value = pi.GetValue(source, null);
                if (value != null && target.PropertyType.IsInstanceOfType(value))
                {
                    target.SetValue(destination, value, null);
                }
            }
        }
    }
}
