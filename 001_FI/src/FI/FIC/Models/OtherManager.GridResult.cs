/*
 * Fills a GridResult with the columns, rows, optional total row and fixed-column settings for a
 * chart shown as a grid. It works from the DataTable in ChartResultData and the chart's X, Y, Z
 * and target-Y definitions. InitGridResult first builds the column list together with per-column
 * lists of formats, time zones and source-index pairs, plus Y-column and target-colour
 * descriptors. Rows are then built concurrently on the thread pool by initGridValues, which
 * receives those lists, and are put back into source order. Totals, localized captions and
 * fixed-column counts are applied afterwards to the finished columns and rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.Common;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Models;
using System.Threading;
using Zenlanix.Standard.Units;
using Newtonsoft.Json;
using System.Web.SessionState;

namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {
        /// <summary>
        /// Builds the grid in place on result and returns nothing. The selected Y is the first
        /// selected value of the Grid pivot. Its caption, alignment, format, width, clock format,
        /// back colour and filter flag are reused for Z columns, D3 Y columns and total columns.
        /// </summary>
        internal static void InitGridResult(GridResult result, ChartItem chartItem, ChartResultData data,string userIID,bool isPreview,string languageCode)
        {
            DataTable dt = data.Data as DataTable;

            // A missing table sets HasData to false and ends the method with nothing else set. An
            // empty table also sets HasData to false but carries on, so columns, an empty row
            // array, totals and fixed-column settings are still produced.
            if (dt == null)
            {
                result.HasData = false;
                return;
            }
            else if (dt.Rows.Count == 0)
            {
                result.HasData = false;
            }
            var sysUnits = GetSystemUnits();

            BaseChartStructure baseChartStructure = ChartManager.ToBaseChartStructure(chartItem);
            var columns = new List<ChartGridColumn>();
            var rows = new List<ChartGridRow>();
            List<string> Formats = new List<string>();
            List<string> TimeZones = new List<string>();
            // Formats, TimeZones and keyValueIndexs stay parallel to columns until the rows are
            // built. Every column added before then appends one entry to each list. The OnlyAsc
            // cases overwrite the entry just added instead of appending one.
            var keyValueIndexs = new List<KeyValuePair<int, int>>();
            // Each entry is the DataTable column index of a Y value, its ChartY definition and the
            // data type to use. For Z columns the definition is the selected Y, which may be null.
            var yIndexs = new List<Tuple<int, ChartY, DBDataType>>();
            var isD3Chart = chartItem is D3Chart;
            string seletedYCaption = string.Empty;
            string yFormat = string.Empty;
            var colBgColor = "";
            int colClockFormat = 0;
            decimal colWidth = 0;
            int canFilter = 0;
            var grid = result.Pivots.FirstOrDefault(m => m.Type == PivotType.Grid);

            int seletedAlignment = -1;
            ChartY chartY = null;
            // With no Y definitions or no Grid pivot, the selected-Y settings keep their defaults:
            // an empty caption and format, alignment -1, width 0 and clock format 0.
            if (baseChartStructure.YS != null && grid != null)
            {

                // The selected Y is matched case-insensitively by IID against the pivot's first
                // selected value.
                var seletedYBaseModel = baseChartStructure.YS.FirstOrDefault(m => m.IID.Equals(grid.SelectedValues[0], StringComparison.OrdinalIgnoreCase));

                if (seletedYBaseModel != null)
                {
                    seletedYCaption = seletedYBaseModel.Caption;
                    seletedAlignment = (int)seletedYBaseModel.Alignment;
                    yFormat = seletedYBaseModel.Format;
                    colWidth = seletedYBaseModel.ColumnWidth;
                    colClockFormat = seletedYBaseModel.ClockFormat;
                    colBgColor = seletedYBaseModel.ColumnBackColor;
                    var colorSetting = seletedYBaseModel.ColorSettings;
                    canFilter = seletedYBaseModel.CanFilter;
                    chartY = seletedYBaseModel;
                }
            }

            var targetY = baseChartStructure.TargetY;
            var exceptTargetYCaptions = new List<string>();
            // Each tuple holds the source column index, the target column index, the source unit,
            // the target unit and the proportion colours.
            var TargetColors = new List<Tuple<int, int, int, int, List<ChartDynamicYColor>>>();
            /*系统默认组件的TargetYColor*/
            Tuple<int, int, int, int, List<ChartDynamicYColor>> systemTargetColor = null;
            if (targetY != null && targetY.TargetYProportions != null)
            {
                bool isTargetY1Visible = ChartTargetVisible(baseChartStructure);

                if (isD3Chart)
                {

                    string targetCaption = string.Empty;

                    // For D3 charts every plain Y caption starts out hidden. Only the target
                    // chosen in the loop below is removed from the list again.
                    exceptTargetYCaptions.AddRange(baseChartStructure.YS.Where(y => y.YType == ChartYType.Y).Select(y => y.Caption));
                    foreach (var proportion in targetY.TargetYProportions)
                    {
                        // A proportion counts only when its source is the selected Y and its
                        // target caption names an existing plain Y definition.
                        if (proportion.SourceYCaption.Equals(seletedYCaption) && !string.IsNullOrEmpty(proportion.TargetYCaption) && baseChartStructure.YS.Where(y => y.YType == ChartYType.Y && y.Caption == proportion.TargetYCaption).Count() > 0)
                        {

                            // The target is kept visible when the proportion is visible, or when
                            // it is hidden and the chart's first target Y is hidden too.
                            // systemTargetColor is overwritten on each match, so the last matching
                            // proportion wins.
                            if (!proportion.Visible && !isTargetY1Visible)
                            {
                                targetCaption = proportion.TargetYCaption;
                            }
                            if (proportion.Visible)
                            {
                                targetCaption = proportion.TargetYCaption;
                            }
                            // The 0 in the first slot is never read. Each Z column later copies
                            // items two to five under its own column index.
                            systemTargetColor = new Tuple<int, int, int, int, List<ChartDynamicYColor>>(0, GetColumnIndexByCaption(dt, proportion.TargetYCaption), GetUnitByCaption(baseChartStructure, proportion.SourceYCaption), GetUnitByCaption(baseChartStructure, proportion.TargetYCaption), proportion.ProportionColors);
                        }
                    }
                    // Removing the chosen target leaves every other plain Y caption in the hidden
                    // list.
                    if (exceptTargetYCaptions.Contains(targetCaption))
                    {
                        exceptTargetYCaptions.Remove(targetCaption);
                    }
                }
                else
                {
                    if (baseChartStructure.YS.Where(y => y.YType == ChartYType.Y).Count() > 0)
                    {
                        foreach (var proportion in targetY.TargetYProportions)
                        {
                            // For the chart class with this constant IID, a proportion with a
                            // blank source caption hides its target column.
                            if (chartItem.ChartClassIID.ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD" && string.IsNullOrEmpty(proportion.SourceYCaption.Trim()) && !exceptTargetYCaptions.Contains(proportion.TargetYCaption))
                            {
                                exceptTargetYCaptions.Add(proportion.TargetYCaption);
                            }
                            // A colour entry needs both captions, and it maps the source and
                            // target columns in the table by caption.
                            if (!string.IsNullOrEmpty(proportion.TargetYCaption.Trim()) && !string.IsNullOrEmpty(proportion.SourceYCaption.Trim()))
                            {
                                TargetColors.Add(new Tuple<int, int, int, int, List<ChartDynamicYColor>>(GetColumnIndexByCaption(dt, proportion.SourceYCaption), GetColumnIndexByCaption(dt, proportion.TargetYCaption), GetUnitByCaption(baseChartStructure, proportion.SourceYCaption), GetUnitByCaption(baseChartStructure, proportion.TargetYCaption), proportion.ProportionColors));
                            }
                        }

                    }
                }
            }
            var tableFields = new DataTableManager().GetDataTableFields(baseChartStructure.DataTableIID);
            if (baseChartStructure.XS != null)
            {
                foreach (var x in baseChartStructure.XS)
                {
                    var col = new ChartGridColumn()
                    {
                        IID = x.IID,
                        Caption = x.Caption,
                        FieldName = x.FieldName
                    };
                    // An X with no caption falls back to its field name.
                    if (string.IsNullOrEmpty(col.Caption))
                    {
                        col.Caption = col.FieldName;
                    }
                    col.Type = ChartXYZFlag.X;
                    col.Alignment = x.Alignment;
                    var type = DataFormat.GetFieldType(tableFields, x.FieldName);
                    col.DBDataType = type;
                    col.Format = DataFormat.GetGridFormatString(x, type);
                    col.Visible = x.Visible;
                    col.Width = x.ColumnWidth;
                    col.CanFilter = x.CanFilter;
                    col.UseTimeZone = x.UseTimeZone;
                    Formats.Add(col.Format);
                    TimeZones.Add(FICUtility.GetTimeZone(userIID, col.UseTimeZone));
                    // dtIndex is looked up by caption. The originalIndex values below are looked
                    // up by the field's column name instead.
                    var dtIndex = GetColumnIndexByCaption(dt, x.Caption);
                    columns.Add(col);

                    if (x.UseDataSource == 1)
                    {
                        // KeyAscValue turns one X into two adjacent columns. The first is
                        // captioned with KeyCaption and uses the field-name column for both
                        // indexes. The second carries the caption, reads the caption column and
                        // uses the showDatasourcename format with no time zone. Example: a field
                        // at index 2 and a caption column at index 5 give the pairs (2,2) and
                        // (2,5).
                        if (x.ShowFlags == EShowFlags.KeyAscValue)
                        {
                            int originalIndex = GetColumnIndexByColumnName(dt, col.FieldName);
                            col.Caption = x.KeyCaption;
                            col.KeyCaption = x.Caption;
                            col.CanFilter = x.CanFilter;
                            keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, originalIndex));
                            col = columnCopy(col);
                            col.Caption = x.Caption;
                            col.ExpressionFieldName = dt.Columns[dtIndex].ColumnName;
                            col.Format = "showDatasourcename";
                            col.CanFilter = x.CanFilter;
                            Formats.Add("showDatasourcename");
                            TimeZones.Add("");
                            keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, dtIndex));
                            columns.Add(col);
                        }
                        else if (x.ShowFlags == EShowFlags.OnlyAsc)
                        {
                            // OnlyAsc keeps a single column but replaces the format and time zone
                            // just pushed. For example, a date format becomes showDatasourcename
                            // and the zone becomes empty.
                            int originalIndex = GetColumnIndexByColumnName(dt, col.FieldName);
                            col.ExpressionFieldName = dt.Columns[dtIndex].ColumnName;
                            Formats[Formats.Count - 1] = "showDatasourcename";
                            TimeZones[TimeZones.Count - 1] = "";
                            col.Format = "showDatasourcename";
                            col.CanFilter = x.CanFilter;
                            keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, dtIndex));
                        }
                        else
                        {
                            keyValueIndexs.Add(new KeyValuePair<int, int>(dtIndex, dtIndex));
                        }
                    }
                    else
                    {
                        keyValueIndexs.Add(new KeyValuePair<int, int>(dtIndex, dtIndex));
                    }

                }
            }
            //有Z值并且图表类型为透视属性图和关系图(特殊处理)
            if (isD3Chart)
            {
                // The Z definition is read without a null check, so a D3 chart structure must
                // carry Z.
                var zType = DataFormat.GetFieldType(tableFields, baseChartStructure.Z.FieldName);

                // The selected Y's format wins. Z's own grid format is used only when the selected
                // Y has none.
                string zFormat = string.IsNullOrEmpty(yFormat) ? DataFormat.GetGridFormatString(baseChartStructure.Z, zType) : yFormat;

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Table columns tagged with a ZValue extended property each become one Z grid
                    // column, in table order.
                    if (dt.Columns[i].ExtendedProperties.ContainsKey("ZValue"))
                    {
                        var zValue = dt.Columns[i].ExtendedProperties["ZValue"].ToString();
                        var colY = new ChartGridColumn()
                        {

                            Caption = GetZCaption(zValue, data.ZNotLevel, baseChartStructure.Z, zType, languageCode, userIID),
                            ZValue = zValue,
                            Visible = true,
                            DBDataType = zType,
                            Type = ChartXYZFlag.Z,
                            ExpressionFieldName = dt.Columns[i].ColumnName,
                            Alignment = (ColumnHorizontalAlignment)seletedAlignment,
                            Format = zFormat,
                            UseTimeZone = baseChartStructure.Z.UseTimeZone,
                            Width = colWidth,
                            ClockFormat = colClockFormat,
                            ColumnBackColor = colBgColor,
                            CanFilter = canFilter
                        };
                        columns.Add(colY);
                        // A clock format replaces the column format only in Formats. For example,
                        // ClockFormat 2 pushes "@CLOCK@2", while colY.Format keeps zFormat.
                        if (colY.ClockFormat > 0)
                        {
                            string format = "@CLOCK@" + colY.ClockFormat.ToString();
                            Formats.Add(format);

                        }
                        else
                        {
                            Formats.Add(colY.Format);
                        }
                        TimeZones.Add(FICUtility.GetTimeZone(userIID, colY.UseTimeZone));
                        keyValueIndexs.Add(new KeyValuePair<int, int>(i, i));
                        // Z values are always typed as numbers and described by the selected Y.
                        yIndexs.Add(new Tuple<int, ChartY, DBDataType>(i, chartY, DBDataType.Number));
                        // This gives each Z column a target-colour entry with itself as the source
                        // column.
                        if (systemTargetColor != null)
                        {
                            TargetColors.Add(new Tuple<int, int, int, int, List<ChartDynamicYColor>>(i, systemTargetColor.Item2, systemTargetColor.Item3, systemTargetColor.Item4, systemTargetColor.Item5));
                        }
                    }
                }

            }
            if (baseChartStructure.YS != null)
            {
                foreach (var y in baseChartStructure.YS)
                {

                    // In D3 charts only plain Y definitions get columns here. The other Y types
                    // are skipped.
                    if (!isD3Chart || y.YType == ChartYType.Y)
                    {
                        var col = new ChartGridColumn()
                        {
                            IID = y.IID,
                            Caption = y.Caption
                        };
                        // The field name is resolved against the table from both the definition's
                        // field name and its caption.
                        col.FieldName = GetColumnNameByCaption(dt, y.FieldName, col.Caption);

                        if (string.IsNullOrEmpty(col.Caption))
                        {
                            col.Caption = col.FieldName;
                        }
                        col.Type = ChartXYZFlag.Y;
                        col.IsURL = y.IsURL;
                        col.HyperlinkDisplayText = y.HyperlinkDisplayText;
                        // Blank or whitespace link text falls back to the column caption.
                        if(string.IsNullOrWhiteSpace( col.HyperlinkDisplayText))
                        {
                            col.HyperlinkDisplayText = col.Caption;
                        }
                        col.Visible = y.Visible;
                        col.Width = y.ColumnWidth;
                        var type = DataFormat.GetFieldType(tableFields, y.FieldName);
                        col.DBDataType = type;
                        // MapY columns are treated as numbers whatever the field's stored type is.
                        if (y.YType == ChartYType.MapY)
                        {
                            col.DBDataType = DBDataType.Number;
                        }
                        // D3 Y columns copy the selected Y's styling. Other charts use each Y's
                        // own settings.
                        if (isD3Chart)
                        {
                            col.Alignment = (ColumnHorizontalAlignment)seletedAlignment;
                            col.Format = yFormat;
                            col.ClockFormat = colClockFormat;
                            col.ColumnBackColor = colBgColor;
                            col.CanFilter = canFilter;

                        }
                        else
                        {
                            col.Alignment = y.Alignment;
                            col.Format = DataFormat.GetGridFormatString(y, type);
                            col.ClockFormat = y.ClockFormat;
                            col.ColumnBackColor = y.ColumnBackColor;
                            col.CanFilter = y.CanFilter;
                        }

                        // Same clock rule as for Z columns: Formats gets "@CLOCK@" plus the
                        // number, and col.Format is left unchanged.
                        if (col.ClockFormat > 0)
                        {
                            string format = "@CLOCK@" + col.ClockFormat.ToString();
                            Formats.Add(format);
                        }
                        else
                        {
                            Formats.Add(col.Format);
                        }
                        TimeZones.Add(FICUtility.GetTimeZone(userIID, y.UseTimeZone));
                        /*处理不带在图列显示的目标列*/
                        if (y.YType == ChartYType.Y && exceptTargetYCaptions.Count > 0)
                        {
                            if (exceptTargetYCaptions.Contains(col.Caption))
                            {
                                col.Visible = false;
                            }
                        }
                        else if (y.YType == ChartYType.Y && result.ClassIID.ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD" && targetY != null && targetY.TargetYProportions != null && targetY.TargetYProportions.Count > 0)
                        {
                            col.Visible = targetY.TargetYProportions[0].Visible;
                        }

                        var dtIndex = GetColumnIndexByCaption(dt, y.Caption);
                        columns.Add(col);
                        if (y.UseDataSource == 1)
                        {
                            // Same split as for X. In addition, the key column has IsURL cleared
                            // and the second column gets the original value back. Both columns add
                            // a yIndexs entry under the field-name index.
                            if (y.ShowFlags == EShowFlags.KeyAscValue)
                            {
                                int originalIndex = GetColumnIndexByColumnName(dt, col.FieldName);
                                col.Caption = y.KeyCaption;
                                col.KeyCaption = y.Caption;
                                col.CanFilter = y.CanFilter;
                                var cacheHyperlink = col.IsURL;
                                col.IsURL = 0;
                                keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, originalIndex));
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(originalIndex, y, type));

                                col = columnCopy(col);
                                col.Caption = y.Caption;
                                col.IsURL = cacheHyperlink;
                                col.CanFilter = y.CanFilter;
                                col.ExpressionFieldName = dt.Columns[dtIndex].ColumnName;
                                col.Format = "showDatasourcename";
                                Formats.Add("showDatasourcename");
                                TimeZones.Add("");
                                keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, dtIndex));
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(originalIndex, y, type));
                                columns.Add(col);

                            }
                            else if (y.ShowFlags == EShowFlags.OnlyAsc)
                            {
                                int originalIndex = GetColumnIndexByColumnName(dt, col.FieldName);
                                col.ExpressionFieldName = dt.Columns[dtIndex].ColumnName;
                                col.Format = "showDatasourcename";
                                col.CanFilter = y.CanFilter;
                                Formats[Formats.Count - 1] = "showDatasourcename";
                                TimeZones[TimeZones.Count - 1] = "";

                                keyValueIndexs.Add(new KeyValuePair<int, int>(originalIndex, dtIndex));
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(originalIndex, y, type));
                            }
                            else
                            {
                                keyValueIndexs.Add(new KeyValuePair<int, int>(dtIndex, dtIndex));
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(dtIndex, y, type));
                            }

                        }
                        else
                        {
                            keyValueIndexs.Add(new KeyValuePair<int, int>(dtIndex, dtIndex));

                            // Plain Y and MapY values are typed as numbers. Other Y types keep the
                            // field's type.
                            if (y.YType == ChartYType.Y || y.YType == ChartYType.MapY)
                            {
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(dtIndex, y, DBDataType.Number));
                            }
                            else
                            {
                                yIndexs.Add(new Tuple<int, ChartY, DBDataType>(dtIndex, y, type));
                            }
                        }
                    }
                }
            }
            // This uses the same class IID constant as above, here taken from the chart structure,
            // and is passed to each row build.
            bool isLHJCChart = baseChartStructure.ChartClassIID.ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD";

            // Rows are keyed by their source index, so the order in which the threads finish does
            // not matter.
            ConcurrentDictionary<int, ChartGridRow> dict = new ConcurrentDictionary<int, ChartGridRow>();
            int cnt = 0;
            // The worker limit is derived from the row count. The semaphore that enforces it
            // exists only when running in services; otherwise the thread pool alone schedules the
            // work.
            int processCount = FICUtility.GetServicesProcessCount(dt.Rows.Count);
            bool isHostUrl = FICHostEnvironment.RunInServices;
            Semaphore Pool = null;
            Exception rowError = null;
            if (isHostUrl)
            {
                Pool = new Semaphore(processCount, processCount);
            }
            WaitCallback callback = new WaitCallback(o =>
            {
                if (Pool != null)
                {
                    Pool.WaitOne();
                }
                try
                {
                    // The state object is a two-item array holding the row index and the DataRow.
                    var objs = (object[])o;
                    var index = (int)objs[0];
                    var row = (DataRow)objs[1];
                    ChartGridRow gridRow = new ChartGridRow()
                    {
                        Values = initGridValues(row, Formats, TimeZones, keyValueIndexs, TargetColors, isLHJCChart, yIndexs, sysUnits, languageCode)
                    };
                    if (dict.TryAdd(index, gridRow))
                    {
                        dict[index] = gridRow;
                    }
                }
                catch (Exception ex)
                {
                    // Only the first failure is kept. Later exceptions are dropped, and the
                    // remaining rows still run.
                    Interlocked.CompareExchange(ref rowError, ex, null);
                }
                finally
                {
                    // cnt must go down for every queued row, even when building the row fails,
                    // so the wait loop below always ends.
                    Interlocked.Decrement(ref cnt);
                    try
                    {
                        // Errors from releasing the semaphore are swallowed so the finally block
                        // always completes.
                        if (Pool != null)
                        {
                            Pool.Release();
                        }
                    }
                    catch
                    { }
                }
            });
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The counter is raised before the work is queued, so a fast worker cannot bring
                // it to zero too early. With no rows the loop never runs and the wait ends at
                // once.
                Interlocked.Increment(ref cnt);
                System.Threading.ThreadPool.QueueUserWorkItem(callback, new object[] { i, dt.Rows[i] });
            }
            // The calling thread blocks here, polling every 10 ms, until every queued row has
            // finished.
            while (cnt > 0)
            {
                Thread.Sleep(10);
            }
            // The first row failure is rethrown, wrapped, only after all rows have completed.
            if (rowError != null)
            {
                throw new AggregateException(rowError);
            }

            // Sorting by key restores the DataTable row order.
            rows.AddRange(dict.OrderBy(kv => kv.Key).Select(kv => kv.Value));

            if (baseChartStructure.TotalRow != null && baseChartStructure.TotalRow.Visible)
            {
                var totalRow = baseChartStructure.TotalRow;
                var totalColumns = totalRow.TotalColumns.Where(m => m.TotalType == ChartTotalType.Total).ToArray();
                if (totalColumns.Length > 0)
                {
                    foreach (var item in totalColumns)
                    {
                        // Only total definitions whose grid caption matches the selected Y add
                        // columns. Each expression adds a column captioned with its fixed value
                        // and styled like the selected Y, and SetTotalColumn fills its values into
                        // the existing rows. A clock format of 3, for instance, passes "@CLOCK@3"
                        // instead of yFormat.
                        if (item.GridCaption.Equals(seletedYCaption) && item.TotalStructure != null)
                        {
                            foreach (var totalCol in item.TotalStructure)
                            {
                                if (!string.IsNullOrEmpty(totalCol.Expression))
                                {
                                    columns.Add(new ChartGridColumn() { Caption = totalCol.FixValue, TotalColumn = true, Visible = true, Alignment = (ColumnHorizontalAlignment)seletedAlignment, Format = yFormat, ClockFormat = colClockFormat, ColumnBackColor = colBgColor, CanFilter = canFilter });
                                    string format = colClockFormat > 0 ? "@CLOCK@" + colClockFormat.ToString() : yFormat;
                                    SetTotalColumn(rows, totalCol.Expression, format, columns, languageCode);
                                }
                            }
                        }
                    }
                }
                var totalRows = new ChartGridRow();


                List<DisplayData> list = new List<DisplayData>();
                /*
                 * string 计算公式
                 * int 计算次数
                 */
                Dictionary<int, Dictionary<string, List<object>>> oriTypeCache = new Dictionary<int, Dictionary<string, List<object>>>();

                // The total row gets one value per column, total columns included, so it lines up
                // with columns. cacheIndex is the column's position, and oriTypeCache is shared
                // across all the calls.
                var cacheIndex = 0;
                foreach (var col in columns)
                {
                    var disPlayValue = GetTotalDisPlayValue(col, oriTypeCache, cacheIndex++, rows, columns, totalRow, dt, seletedYCaption, languageCode);
                    list.Add(new DisplayData() { Value = disPlayValue.Key, DisplayValue = disPlayValue.Value });

                }
                totalRows.Values = list.ToArray();
                // The full total-column definitions travel with the row as JSON.
                totalRows.Structure = JsonConvert.SerializeObject(totalRow.TotalColumns);

                result.TotalRow = totalRows;
            }

            // Localized captions are applied only after rows and totals are built, so those steps
            // use the original captions. A column takes CaptionForLanguage only when its
            // definition has no KeyCaption.
            foreach (var col in columns)
            {
                //增加RTF标题在数据库中的支持
                if (baseChartStructure.YS != null)
                {
                    ChartY chartYFirst = baseChartStructure.YS.FirstOrDefault(y => y.IID.Equals(col.IID));
                    if (chartYFirst != null &&
                        !string.IsNullOrEmpty(chartYFirst.CaptionForLanguage)
                        && string.IsNullOrEmpty(chartYFirst.KeyCaption))
                    {
                        col.Caption = chartYFirst.CaptionForLanguage;
                    }
                }
                if (baseChartStructure.XS != null)
                {
                    ChartX chartXFirst = baseChartStructure.XS.FirstOrDefault(x => x.IID.Equals(col.IID));
                    if (chartXFirst != null &&
                        !string.IsNullOrEmpty(chartXFirst.CaptionForLanguage)
                        && string.IsNullOrEmpty(chartXFirst.KeyCaption))
                    {
                        col.Caption = chartXFirst.CaptionForLanguage;
                    }
                }

            }

            result.Columns = columns.ToArray();
            result.Rows = rows.ToArray();
            // Outside preview, the chart's fixed columns are applied only when the result still
            // holds -1. In preview they are always applied.
            if (!isPreview)
            {
                if (result.FixedColumns == -1)
                {
                    result.FixedColumnsEnabled = true;
                    result.FixedColumns = baseChartStructure.FixedColumns;
                }
            }
            else
            {
                result.FixedColumnsEnabled = true;
                result.FixedColumns = baseChartStructure.FixedColumns;
            }
            // The chart's own fixed-column count is always recorded as the default.
            result.DefaultFixedColumns = baseChartStructure.FixedColumns;
        }
    }
}
