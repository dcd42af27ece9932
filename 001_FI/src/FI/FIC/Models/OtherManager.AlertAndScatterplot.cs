/*
 * Turns query result tables into two kinds of display results: alert grids, where each cell may
 * hold per-language alert text as JSON, and scatterplots with X/Y points, series labels, target
 * lines and axis bounds. InitAlertResult builds identity-mapped columns, lets the user's saved
 * widths adjust them outside preview, and then fills each row through initAlertValues and
 * GetCurrentAlertContent. InitScatterplotResult first turns the chart's X and Y target items into
 * target lines and widens local min/max trackers with them. It then converts each table row into a
 * point through the per-axis and series helpers and widens the same trackers. Last, it snaps axis
 * bounds near zero and clears bounds that no target sets.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Standard.Units;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {
        /// <summary>
        /// Matches case-insensitively: "messagecontent" becomes "Content", "SHOWSTATE" becomes
        /// "lock", and any other caption passes through with its original casing.
        /// </summary>
        private static string GetCompatibleName(string name)
        {
            if(string.Compare(name, "MessageContent", true) == 0)
            {
                return "Content";
            }
            else if(string.Compare(name, "ShowState", true) == 0)
            {
                return "lock";
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Fills a grid result from data.Data when it is a DataTable. Columns are built first and
        /// may be reshaped by the user's saved layout; rows are then read through the resulting
        /// index map, so cell order always matches column order.
        /// </summary>
        internal static void InitAlertResult(GridResult result, ChartItem chartItem, ChartResultData data, string userIID, bool isPreview, string languageCode)
        {
            var table = data.Data as DataTable;
            // When the data is not a DataTable, the result keeps whatever columns and rows it
            // already had.
            if(table == null)
            {
                result.HasData = false;
                return;
            }
            // An empty table still gets its columns built, so the grid can show headers with no
            // rows; HasData is never set to true in this method.
            if(table.Rows.Count == 0)
            {
                result.HasData = false;
            }

            var columns = new List<ChartGridColumn>();
            var rows = new List<ChartGridRow>();
            var columnWidths = new List<string>();
            var keyValueIndexs = new List<KeyValuePair<int, int>>();

            // Every column starts visible with an empty width and an identity index pair (i, i),
            // so column i shows table field i until the width step changes the map.
            for(int i = 0; i < table.Columns.Count; i++)
            {
                var column = new ChartGridColumn()
                {
                    Caption = GetCompatibleName(table.Columns[i].Caption),
                    FieldName = table.Columns[i].ColumnName,
                    Visible = true
                };
                columns.Add(column);
                columnWidths.Add(string.Empty);
                keyValueIndexs.Add(new KeyValuePair<int, int>(i, i));
            }

            if(!isPreview)
            {
                // The three lists go by ref, so the called method may reorder, hide or drop
                // columns and rewrite the index pairs; its return value marks whether the header
                // differs from the stored layout.
                result.HeaderChanged = InitUserChartColumnsWidth(result, userIID, ref columns, ref columnWidths, ref keyValueIndexs, true, false);
            }

            // Rows are built only after the layout step so that each row follows the final column
            // map.
            for(int j = 0; j < table.Rows.Count; j++)
            {
                var row = new ChartGridRow()
                {
                   Values = initAlertValues(table.Rows[j], keyValueIndexs, languageCode)
                };
                rows.Add(row);
            }

            result.Columns = columns.ToArray();
            result.Rows = rows.ToArray();
        }

        /// <summary>
        /// Produces one display cell per entry in the index map, in map order, so the row's length
        /// equals the number of mapped columns rather than the table's column count.
        /// </summary>
        private static DisplayData[] initAlertValues(DataRow dataRow, List<KeyValuePair<int, int>> keyValueIndexs, string languageCode)
        {
            var result = new List<DisplayData>();
            foreach(var map in keyValueIndexs)
            {
                // When Key equals Value both indexes are the same, so in every case the cell read
                // is ItemArray[map.Value].
                var value = map.Key == map.Value ? GetCurrentAlertContent(dataRow.ItemArray[map.Key], languageCode) : GetCurrentAlertContent(dataRow.ItemArray[map.Value], languageCode);
                var data = new DisplayData()
                {
                    Value = value
                };

                // An empty format string makes the display text come from the default formatting
                // of the localized value.
                data.DisplayValue = DataFormat.FormatSingleValue(string.Empty, data.Value, languageCode); ;

                result.Add(data);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the text to show for one alert cell. DBNull turns into an empty string and
        /// passes through unchanged; only text containing the marker "LanguageCode": is parsed as a
        /// JSON list of AlertLanguages.
        /// </summary>
        private static string GetCurrentAlertContent(object obj, string languageCode)
        {
            var content = obj.ToString();
            if(content.IndexOf("\"LanguageCode\":") >= 0)
            {
                var jsonstr = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AlertLanguages>>(content);
                // With a single entry its Content is returned whatever its language, even if it is
                // empty.
                if(jsonstr.Count == 1)
                {
                    return jsonstr[0].Content;
                }
                else
                {
                    var result = "";
                    // Example with languageCode "fr-fr" and entries en-us "Hi" and de-de "Hallo":
                    // no match is found, en-us was remembered, so "Hi" is returned. With "de-de"
                    // the loop returns "Hallo" at once; a matching entry with empty Content is
                    // skipped.
                    foreach(var item in jsonstr)
                    {
                        if(item.LanguageCode.Equals(languageCode, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(item.Content))
                        {
                            return item.Content;
                        }
                        // If several en-us entries exist, the last one seen is kept.
                        if(item.LanguageCode.Equals("en-us", StringComparison.OrdinalIgnoreCase))
                        {
                            result = item.Content;
                        }
                    }
                    // When no en-us entry exists, or it has no content, the first entry in the
                    // list is used.
                    if(string.IsNullOrEmpty(result))
                    {
                        return jsonstr[0].Content;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
            else
            {
                return content;
            }
        }

        internal static String ParseSpecialResult(object result)
        {
            string specialString = result == null ? "@null" : result.ToString();
            switch(specialString)
            {
                case "@null":
                    return "( Null )";
                case "":
                    return "( Blank )";
                default:
                    return specialString;
            }
        }

        /// <summary>
        /// Builds the whole scatterplot result. The four min/max locals are shared by the target
        /// pass and the row pass; the final step compares them with target extremes to decide which
        /// axis bounds stay fixed and which become null.
        /// </summary>
        internal static void InitScatterplotResult(ScatterplotResult scatterplotResult, ChartItem chartItem, DataTable table, Dictionary<string, decimal> TargetData, string languageCode)
        {
            // 1 and -1 are the thresholds for the near-zero snapping at the end, and 1 is also the
            // default maximum for an empty plot.
            var intializeValue = 1;
            var intializeValue2 = -1;

            string x = string.Empty, xIID = null;
            string y = string.Empty, yIID = null;
            // Start each tracker at the opposite extreme so that the first compared value replaces
            // it.
            decimal yMax = decimal.MinValue;
            decimal yMin = decimal.MaxValue;
            decimal xMax = decimal.MinValue;
            decimal xMin = decimal.MaxValue;
            var datas = new List<ScatterplotData>();
            var targets = new List<ScatterplotTarget>();
            var sysUnits = GetSystemUnits();

            var chart = ChartManager.ToBaseChartStructure(chartItem);

            if(chart.SeriesName != null)
            {
                scatterplotResult.SeriesName = chart.SeriesName.FieldName;
            }
            var format = string.Empty;
            if(chart.SXS != null)
            {
                // SXS items are X-axis definitions: target items become vertical target lines
                // (isXTarget true), and any other item supplies the X caption and IID, the last
                // such item winning.
                foreach(var sxs in chart.SXS)
                {
                    if(sxs.YType == ChartYType.TARGET)
                    {
                        decimal value = 0;
                        AddScatterplotTarget(TargetData, targets, chart, sxs, true, ref value, sysUnits);
                        // If AddScatterplotTarget adds nothing, value stays 0, and that 0 still
                        // widens the X range.
                        if(value < xMin)
                        {
                            xMin = value;
                        }
                        if(value > xMax)
                        {
                            xMax = value;
                        }
                    }
                    else
                    {
                        x = sxs.CaptionbyLanguage;
                        xIID = sxs.IID;
                    }
                    // Only the first non-empty X format sets the axis format sent to the client.
                    if(string.IsNullOrEmpty(scatterplotResult.XAxisFormat) && !string.IsNullOrEmpty(sxs.Format))
                    {
                        scatterplotResult.XAxisFormat = ChartManager.GetJSValueFormatString(sxs.Format);
                    }

                    // format keeps the last X format other than "{0}" and is used below to format
                    // target values.
                    if(!string.IsNullOrEmpty(sxs.Format) && sxs.Format != "{0}")
                    {
                        format = sxs.Format;
                    }
                }
                // At this point targets holds only X targets, so only they are formatted here,
                // with two decimals when no usable format exists.
                foreach(var s in targets)
                {
                    if(string.IsNullOrEmpty(s.DisplayValue))
                    {
                        if(string.IsNullOrEmpty(format) || format == "{0}")
                        {
                            s.DisplayValue = string.Format("{0:n2}", s.Value);
                        }
                        else
                        {
                            s.DisplayValue = DataFormat.FormatSingleValue(format, s.Value, languageCode);
                        }
                    }
                }
            }
            // YS items mirror the X pass: target items become Y target lines (TargetType 1), and
            // the last non-target item supplies the Y caption and IID.
            if(chart.YS != null)
            {
                foreach(var ys in chart.YS)
                {
                    if(ys.YType == ChartYType.TARGET)
                    {
                        decimal value = 0;
                        AddScatterplotTarget(TargetData, targets, chart, ys, false, ref value, sysUnits);
                        if(value < yMin)
                        {
                            yMin = value;
                        }
                        if(value > yMax)
                        {
                            yMax = value;
                        }
                    }
                    else
                    {
                        y = ys.CaptionbyLanguage;
                        yIID = ys.IID;
                    }
                    if(string.IsNullOrEmpty(scatterplotResult.YAxisFormat) && !string.IsNullOrEmpty(ys.Format))
                    {
                        scatterplotResult.YAxisFormat = ChartManager.GetJSValueFormatString(ys.Format);
                    }

                    // Unlike the X pass, "{0}" is accepted here; when no Y item has a format,
                    // format keeps the value left by the X pass.
                    if(!string.IsNullOrEmpty(ys.Format))
                    {
                        format = ys.Format;
                    }
                }
                // X targets already have display text, so only the new Y targets are formatted in
                // this loop.
                foreach(var s in targets)
                {
                    if(string.IsNullOrEmpty(s.DisplayValue))
                    {
                        if(string.IsNullOrEmpty(format) || format == "{0}")
                        {
                            s.DisplayValue = string.Format("{0:n2}", s.Value);
                        }
                        else
                        {
                            s.DisplayValue = DataFormat.FormatSingleValue(format, s.Value, languageCode);
                        }
                    }
                }
            }

            // Each row becomes one point; the helpers fill X, Y, series text and style, then the
            // point widens both axis ranges.
            if(table != null && table.Rows.Count > 0)
            {
                foreach(DataRow row in table.Rows)
                {
                    var data = new ScatterplotData()
                    {
                        Shape = 0,
                        Color = string.Empty
                    };
                    GetScatterPlotXValue(chart, row, data, sysUnits, languageCode);
                    GetScatterPlotYValue(chart, row, data, sysUnits, languageCode);
                    GetScatterPlotSeriesValue(chart, row, data, languageCode);
                    InitScatterPlotResultData(data, chart.XYStyles, row);
                    datas.Add(data);
                    if(data.XValue.Value < xMin)
                    {
                        xMin = data.XValue.Value;
                    }
                    if(data.XValue.Value > xMax)
                    {
                        xMax = data.XValue.Value;
                    }

                    if(data.YValue.Value < yMin)
                    {
                        yMin = data.YValue.Value;
                    }
                    if(data.YValue.Value > yMax)
                    {
                        yMax = data.YValue.Value;
                    }
                }
            }


            // HideLabels is the inverse of IsShowLabel.
            scatterplotResult.HideLabels = !chart.IsShowLabel;
            scatterplotResult.Data = datas.ToArray();
            scatterplotResult.Target = targets.ToArray();
            scatterplotResult.XCaption = x;
            scatterplotResult.YCaption = y;
            scatterplotResult.XMax = xMax;
            scatterplotResult.XMin = xMin;
            scatterplotResult.YMax = yMax;
            scatterplotResult.YMin = yMin;
            scatterplotResult.XIID = xIID;
            scatterplotResult.YIID = yIID;

            // With no points and no targets, the axes default to 0..1 and the target and snapping
            // steps are skipped.
            if((table == null || table.Rows.Count == 0) && targets.Count == 0)
            {
                scatterplotResult.XMax = intializeValue;
                scatterplotResult.XMin = 0;
                scatterplotResult.YMax = intializeValue;
                scatterplotResult.YMin = 0;
                return;
            }

            bool xmax = false;
            bool xmin = false;
            bool ymax = false;
            bool ymin = false;
            // Target values already fed the trackers, so a tracker can equal the target extreme
            // but never pass it; the flags therefore mark an axis whose extreme is a target line,
            // and that bound is kept instead of cleared.
            if(targets.Count > 0)
            {
                var xTargets = targets.Where(m => m.TargetType == 0).ToArray();

                if(xTargets.Length > 0)
                {
                    var xTargetMax = xTargets.Max(m => m.Value);
                    if(xMax <= xTargetMax)
                    {
                        scatterplotResult.XMax = xTargetMax;
                        xmax = true;
                    }
                    var xTargetMin = xTargets.Min(m => m.Value);
                    if(xMin >= xTargetMin)
                    {
                        scatterplotResult.XMin = xTargetMin;
                        xmin = true;
                    }
                }

                var yTargets = targets.Where(m => m.TargetType == 1).ToArray();
                if(yTargets.Length > 0)
                {
                    var yTargetMax = yTargets.Max(m => m.Value);
                    if(yMax <= yTargetMax)
                    {
                        scatterplotResult.YMax = yTargetMax;
                        ymax = true;
                    }
                    var yTargetMin = yTargets.Min(m => m.Value);
                    if(yMin >= yTargetMin)
                    {
                        scatterplotResult.YMin = yTargetMin;
                        ymin = true;
                    }
                }
            }

            // Snapping example: XMax 0.4 becomes 1 and XMax -0.3 becomes 0; XMax 25, or exactly 0,
            // becomes null (left to the client) unless a target set it.
            if(scatterplotResult.XMax > 0 && scatterplotResult.XMax < intializeValue)
            {
                scatterplotResult.XMax = intializeValue;
            }
            else if(scatterplotResult.XMax < 0 && scatterplotResult.XMax > intializeValue2)
            {
                scatterplotResult.XMax = 0;
            }
            else
            {
                if(!xmax)
                {
                    scatterplotResult.XMax = null;
                }
            }

            // XMin 0.4 snaps to 0 and -0.3 snaps to -1; other values become null unless a target
            // set the minimum.
            if(scatterplotResult.XMin > 0 && scatterplotResult.XMin < intializeValue)
            {
                scatterplotResult.XMin = 0;
            }
            else if(scatterplotResult.XMin < 0 && scatterplotResult.XMin > intializeValue2)
            {
                scatterplotResult.XMin = intializeValue2;
            }
            else
            {
                if(!xmin)
                {
                    scatterplotResult.XMin = null;
                }
            }

            // Same rules as XMax, applied to the Y maximum.
            if(scatterplotResult.YMax > 0 && scatterplotResult.YMax < intializeValue)
            {
                scatterplotResult.YMax = intializeValue;
            }
            else if(scatterplotResult.YMax < 0 && scatterplotResult.YMax > intializeValue2)
            {
                scatterplotResult.YMax = 0;
            }
            else
            {
                if(!ymax)
                {
                    scatterplotResult.YMax = null;
                }
            }

            // Same rules as XMin, applied to the Y minimum.
            if(scatterplotResult.YMin > 0 && scatterplotResult.YMin < intializeValue)
            {
                scatterplotResult.YMin = 0;
            }
            else if(scatterplotResult.YMin < 0 && scatterplotResult.YMin > intializeValue2)
            {
                scatterplotResult.YMin = intializeValue2;
            }
            else
            {
                if(!ymin)
                {
                    scatterplotResult.YMin = null;
                }
            }
        }

        /// <summary>
        /// Adds at most one target line for a chart item and reports its converted value through
        /// value; value is left untouched when TargetData is null or no target line matches.
        /// </summary>
        private static void AddScatterplotTarget(Dictionary<string, decimal> TargetData, List<ScatterplotTarget> Target, BaseChartStructure chartStructrue, ChartY y, bool isXTarget, ref decimal value, Dictionary<MeasureCategory, int> sysUnits)
        {
            if(TargetData == null)
                return;
            // Target lines are matched on the item's Caption, not its localized caption, so
            // Targets must be set whenever TargetData is given.
            var targetLine = chartStructrue.Targets.FirstOrDefault(m => m.Name == y.Caption);
            if(targetLine != null)
            {
                var target = new ScatterplotTarget()
                {
                    Caption = y.CaptionbyLanguage,
                    Value = TargetData.ContainsKey(y.FieldName) ? TargetData[y.FieldName] : decimal.Zero,
                    Color = GetHTMLColor(targetLine.Color),
                    LineStyle = targetLine.LineStyle,
                    TargetType = isXTarget ? 0 : 1,
                    Visible = targetLine.Visible,
                    Weight = targetLine.Weight
                };
                // The converted value is read back through its string form; decimal.Parse uses the
                // current culture.
                target.Value = decimal.Parse(ConvertUnit(target.Value, DBDataType.INT, sysUnits, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit).ToString());
                Target.Add(target);
                value = target.Value;
            }
        }

        /// <summary>
        /// Sets the point's raw series value from the column named by the series field, and its
        /// text either from the alert caption column or from the formatted value. Nothing is set
        /// when there is no series or the column is missing.
        /// </summary>
        private static void GetScatterPlotSeriesValue(BaseChartStructure chartStructrue, DataRow row, ScatterplotData data, string languageCode)
        {
            if(chartStructrue.SeriesName != null)
            {
                var x = chartStructrue.SeriesName;
                if(row.Table.Columns.Contains(x.FieldName))
                {
                    var index = row.Table.Columns.IndexOf(x.FieldName);
                    data.SeriesValue = row.ItemArray[index];
                    // For alert-system link series, the text comes from the first column whose
                    // Caption exactly equals the series caption, which may be a different column
                    // from the one holding the value.
                    if(x.UseDataSource == (int)DataSourceType.AlertSystem && x.ShowFlags == EShowFlags.Links)
                    {
                        for(int i = 0; i < row.Table.Columns.Count; i++)
                        {
                            if(row.Table.Columns[i].Caption.Equals(x.Caption))
                            {
                                data.SeriesText = row.ItemArray[i].ToString();
                                break;
                            }
                        }
                    }
                    else
                    {
                        data.SeriesText = DataFormat.FormatSingleValue(x.Format, data.SeriesValue, languageCode);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the point's Y value from every normal or multi-series Y item that finds its column;
        /// each match overwrites the last, so the last matching item wins and target items are
        /// skipped.
        /// </summary>
        private static void GetScatterPlotYValue(BaseChartStructure chartStructrue, DataRow row, ScatterplotData data, Dictionary<MeasureCategory, int> sysUnits, string languageCode)
        {
            if(chartStructrue.YS != null && chartStructrue.YS.Count > 0)
            {
                foreach(var y in chartStructrue.YS)
                {
                    if(y.YType == ChartYType.Normal)
                    {
                        if(row.Table.Columns.Contains(y.FieldName))
                        {
                            var index = row.Table.Columns.IndexOf(y.FieldName);
                            // The cell is read as a decimal with 0 passed as the fallback, then
                            // converted between units before formatting.
                            decimal value = FIDbAccess.GetFieldDecimal(row.ItemArray[index], 0);
                            data.YValue = new DisplayDecimalData()
                            {
                                Value = value
                            };
                            data.YValue.Value = decimal.Parse(ConvertUnit(data.YValue.Value, DBDataType.INT, sysUnits, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit).ToString());
                            // Without a usable format, the display text uses
                            // DEFAULT_DECIMAL_FORMAT instead of the localized formatter.
                            if(string.IsNullOrEmpty(y.Format) || y.Format == "{0}")
                            {
                                data.YValue.DisplayValue = data.YValue.Value.ToString(DEFAULT_DECIMAL_FORMAT);
                            }
                            else
                            {
                                data.YValue.DisplayValue = DataFormat.FormatSingleValue(y.Format, data.YValue.Value, languageCode);
                            }
                        }
                    }
                    else if(y.YType == ChartYType.MultiSeries)
                    {
                        // Multi-series items find their column by exact Caption match, not by
                        // field name.
                        for(int i = 0; i < row.Table.Columns.Count; i++)
                        {
                            if(row.Table.Columns[i].Caption.Equals(y.Caption))
                            {
                                decimal value = FIDbAccess.GetFieldDecimal(row.ItemArray[i], 0);
                                data.YValue = new DisplayDecimalData()
                                {
                                    Value = value
                                };
                                data.YValue.Value = decimal.Parse(ConvertUnit(data.YValue.Value, DBDataType.INT, sysUnits, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit).ToString());

                                if(string.IsNullOrEmpty(y.Format) || y.Format == "{0}")
                                {
                                    data.YValue.DisplayValue = data.YValue.Value.ToString(DEFAULT_DECIMAL_FORMAT);
                                }
                                else
                                {
                                    data.YValue.DisplayValue = DataFormat.FormatSingleValue(y.Format, data.YValue.Value, languageCode);
                                }
                                // Only the first column with a matching caption is used.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
