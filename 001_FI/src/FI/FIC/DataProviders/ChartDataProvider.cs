using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Models;
using FI.FIC.Models.Chart;
using FI.FIC.Models.Security;
using Zenlanix;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Diagnostics;
using FI.FIC.DataProviders.UrlGenerator;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections;
using VALRITRA.FI.UrlGenerator;
using ChartItem = FI.FIC.Contracts.DataObjects.BaseObject.ChartItem;
using FreeChartCellType = FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCellType;

namespace FI.FIC.DataProviders
{
    /// <summary>
    /// Holds per-request state for one chart load. GetChartData replaces evt, _ChartItem and
    /// _result on every call and the worker reads them, so one instance should serve one
    /// GetChartData call at a time.
    /// </summary>
    public class ChartDataProvider
    {
        /// <summary>
        /// Fallback wait in milliseconds that WaitTime uses when the GetDataRequestMaxWaitTime
        /// setting is absent or does not parse as an integer.
        /// </summary>
        private const int DefMaxWait = 25000;
        /// <summary>
        /// Latest data published by InternalGetChartData. It is first the cached or empty
        /// placeholder, then the loaded result, and GetChartData reads it after its wait ends or
        /// times out.
        /// </summary>
        private ChartResultData _result;
        /// <summary>
        /// Set to 1 by GetChartData just before it returns. A worker that finishes later sees it
        /// and stores its data in the subscribe cache under the ticket, because nobody reads
        /// _result any more.
        /// </summary>
        private int _requestReturned;
        /// <summary>
        /// Wait token from the chart item. It is the key in the subscribe cache and is returned to
        /// the client as SecondGetIdentitifer when the data is not ready.
        /// </summary>
        private string _waitTicket;
        /// <summary>
        /// Created per GetChartData call and set in the worker's finally block, so the caller's
        /// wait ends on success and on failure alike.
        /// </summary>
        private ManualResetEvent evt;
        /// <summary>
        /// Loader built by ChartItemFactory for the current request; GetChartData sets it to null
        /// after a wait that completed in time.
        /// </summary>
        private IChartItem _ChartItem;
        /// <summary>
        /// Mapped exception stored by the worker when the load fails while GetChartData is still
        /// waiting; GetChartData rethrows it when no data arrived.
        /// </summary>
        private FIException _LoadDataException;
        /// <summary>
        /// Language for result texts, messages and value formatting; several methods use it instead
        /// of the languageCode argument they receive.
        /// </summary>
        private string LanguageCode;

        public ChartDataProvider(string languageCode)
        {
            // This language, not a per-call argument, drives FillChartData, pivot texts and error
            // messages.
            this.LanguageCode = languageCode;
        }

        internal FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure GetChartStructure(string iid, string languageCode, string currentUserIID)
        {
            // Copies the stored chart definition into a BaseChartStructure and replaces default
            // texts with translations for languageCode: axis labels for one chart class, label
            // cells, and extension-column headers and titles. A translation replaces a text only
            // when it exists and is not blank, so missing translations leave the stored text. Any
            // exception is logged and rethrown unchanged.
            try
            {
                var chartItem = ChartManager.GetChartItem(iid, currentUserIID, languageCode);
                var res = new FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure();
                // ShadowClone fills res from chartItem; all the language edits below act on res.
                FICUtility.ShadowClone(chartItem, res);
                // Passed by ref so the call can fill or replace res before the language lookups
                // below read its lists.
                ChartManager.GetChartLanguages(ref res);
                // Axis label translation happens for this one chart class ID only; other classes
                // keep the labels copied from the item.
                if (string.Equals(res.ChartClassIID,"2254A334-3C12-4F1C-A12C-82FADA556BA4",StringComparison.OrdinalIgnoreCase))
                {
                    res.YAxisLable = ChartManager.GetPrimaryAxisLabelByLanguageCode(res, languageCode);
                    res.SecondYAxisLable = ChartManager.GetSecondaryAxisLabelByLanguageCode(res, languageCode);
                }
                
                if (res.FCells != null)
                {
                    foreach (var cell in res.FCells)
                    {
                        // Only label cells are translated, and a cell needs a non-empty language
                        // list; a translation must match both the cell's own IID and the exact
                        // language code.
                        if (cell.CellType == FreeChartCellType.Lable && cell.Languages != null && cell.Languages.Count > 0)
                        {
                            var cellLanguage = cell.Languages.Find(t => t.CellIID == cell.IID && t.LanguageCode == languageCode);
                            if (cellLanguage != null && !string.IsNullOrWhiteSpace(cellLanguage.CellValue))
                            {
                                cell.CellValue = cellLanguage.CellValue;
                            }
                        }
                    }
                }
                if(res.EColumns != null)
                {
                    foreach (var eColumn in res.EColumns)
                    {
                        if (eColumn.ColumnLanguage != null)
                        {
                            // Header and title are replaced independently, so a translation that
                            // has only a title keeps the default header.
                            var columnLanguage = eColumn.ColumnLanguage.Find(t => t.IID == eColumn.IID && t.LanguageCode == languageCode);
                            if (columnLanguage != null && !string.IsNullOrWhiteSpace(columnLanguage.ColumnHeader))
                            {
                                eColumn.ColumnHeader = columnLanguage.ColumnHeader;
                            }
                            if (columnLanguage != null && !string.IsNullOrWhiteSpace(columnLanguage.ColumnTitle))
                            {
                                eColumn.ColumnTitle = columnLanguage.ColumnTitle;
                            }
                        }
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                // The log entry records the full exception text, and throw keeps the original
                // exception and stack for the caller.
                FICHostEnvironment.WriteLog("Error", "SYSTEM", "ChartDataProvider.GetChartStructure", ex.Message, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 记录性能日志，用于性能调试
        /// </summary>
        private void LogPerformance(Stopwatch sw, string step, string iid)
        {
            // Each call opens a connection and inserts one row holding the chart IID, the step
            // name and the milliseconds since the stopwatch last restarted, with the literal
            // 'PERF' in the chartfilter column.
            var db = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            db.ExecSQL("insert into DTPERFLOG(iid,dtiid,dtname,chartfilter,querytimes,logtime) values(newid(),{0},{1},'PERF',{2},{3})", iid, step, sw.ElapsedMilliseconds.ToString(), DateTime.Now);
            // Restart makes each logged time cover only the step since the previous log call; e.g.
            // 120 ms logged for GetChartItem and then 40 ms for ChartItem2ChartBase, not a running
            // total of 160.
            sw.Restart();
        }

        /// <summary>
        /// 万用表GetChartQueryResult
        /// </summary>
        /// <param name="queryparam">万用表查询参数</param>
        /// <param name="languageCode">语言</param>
        /// <param name="CurrentUserIID">当前用户IID</param>
        /// <param name="originalChartIID">穿透源万用表</param>
        /// <param name="item">预览用参数，默认取数据库</param>
        /// <param name="targetTable">自定义万用表目标y轴</param>
        /// <returns></returns>
        public ChartQueryResult GetChartQueryResult(ChartQueryParam queryparam, string languageCode, string CurrentUserIID, string originalChartIID = "", ChartItem item = null, DataTable targetTable = null, bool wait = true, bool nouser = false)
        {
            // Starts empty. Exceptions raised while loading are caught below and turned into
            // ErrorCode and ErrorMessage, so the caller gets a result object rather than an
            // exception from the load.
            var result = new ChartQueryResult();
            // Without a user IID the empty result comes back with no data and no error code.
            if (string.IsNullOrEmpty(CurrentUserIID))
            {
                return result;
            }
            ChartResultBase chartBase = null;
            
            // When the performance flag is on, every major step below writes one timing row
            // through LogPerformance, all keyed by this chart IID.
            var logPerformance = FICParams.AllowChartPerformanceLog;
            #region logpf1
            Stopwatch sw = null;
            if (logPerformance)
            {
                sw = new Stopwatch();
                sw.Reset();
                sw.Start();
            }
            var chartiid = queryparam.ChartIID;
            
            #endregion
            try
            {
                ChartItem chartItem;
                // Preview uses the item the caller supplies and skips both the stored definition
                // and the user's saved settings.
                if (queryparam.Preview)
                {
                    chartItem = item;
                }
                else
                {
                    chartItem = ChartManager.GetChartItem(queryparam.ChartIID, CurrentUserIID, languageCode);
                    #region logpf2
                    if (logPerformance)
                    {

                        LogPerformance(sw, "GetChartItem", chartiid);
                    } 
                    #endregion
                }
                
                #region logpf3
                // Uses the instance LanguageCode, while GetChartItem above received the
                // languageCode argument.
                chartBase = ChartManager.ChartItem2ChartBase(chartItem, CurrentUserIID, LanguageCode);
                if (logPerformance)
                {
                    LogPerformance(sw, "ChartItem2ChartBase", chartiid);
                }
                #endregion

                if (!queryparam.Preview)
                {
                    // Must run before GetChartData: on first load it can fill queryparam.Filters
                    // and queryparam.Pivots from the user's saved choices, and the data load reads
                    // them from there.
                    LoadChartUserSelfInfo(chartBase, CurrentUserIID, queryparam);

                    #region logpf4
                    if (logPerformance)
                    {
                        LogPerformance(sw, "LoadChartUserSelfInfo", chartiid);
                    } 
                    #endregion
                }

                //switch chartBase.ClassIID
                switch (chartBase.ClassIID.ToUpper())
                {
                    // The class IID picks the path, compared after ToUpper against these
                    // upper-case IDs. The four classes handled first build their result here
                    // without GetChartData or FillChartData; every other class goes to the default
                    // branch.
                    case "A43A7DC9-F8F3-4202-84F8-34B3239960CC"://Rss
                        // The cast expects the item type to match its class ID; an
                        // InvalidCastException lands in the catch below and is reported with the
                        // generic error code.
                        var rssItem = (RSS)chartItem;
                        var url = rssItem.URL;
                        // The content fetched through the proxy, given the item URL and
                        // MaxRecCount, becomes the whole result; no pivots or user filters are set
                        // on this path.
                        var rssStr= RSSProcess.GetRSSProxyContent(chartBase, url, rssItem.MaxRecCount);
                        result.Data = rssStr;
                        break;
                    case "2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB"://Stock
                        var gr = chartBase as GridResult;
                        var stockitem = (Stock)chartItem;
                        var stockCode = stockitem.StockCode;
                        // Stock information is built into the grid-shaped chartBase, with the
                        // preview flag and the instance language.
                        result.Data = StockProcess.GetStockInformation(stockCode, CurrentUserIID, gr, queryparam.Preview, this.LanguageCode);
                        break;
                    case "1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F"://Video
                        string videoUrl;
                        // A non-empty originalChartIID marks a drilldown. The video URL then comes
                        // from mapping the source chart's drilldown values through the drilldown
                        // argument builder, not from the stored VideoUrl.
                        if (!string.IsNullOrEmpty(originalChartIID)) //isdrilldownchart
                        {
                            var chart = FI.FIC.Models.ChartManager.ToBaseChartStructure(chartItem);
                            var argsdd = GetLoadChartDataArgument(chart, queryparam, originalChartIID, CurrentUserIID, item, languageCode);
                            videoUrl = ResolveConditionHelper.MapDrilldownHelper.MapDrilldownValues(argsdd, null, languageCode);
                        }
                        else
                        {
                            var videoItem = (Video)chartItem;
                            videoUrl = videoItem.VideoUrl;
                        }

                        // When chartBase is not a CustomizedChart, result.Data stays null and no
                        // error code is set.
                        var videoResult = chartBase as CustomizedChart;
                        if (videoResult != null)
                        {
                            videoResult.ChartData = videoUrl;
                            result.Data = videoResult;
                        }

                        break;
                    case "FBA92B54-E4A1-4CED-8C71-72BA307909C5"://Favorite
                        var fi = (Favorites)chartItem;
                        // The favorite items are copied into an array and sent as the chart data
                        // of the customized result.
                        var favoriteItems = fi.FavoriteItems.ToArray();
                        var fr = chartBase as CustomizedChart;
                        if (fr != null)
                        {
                            fr.ChartData = favoriteItems;
                            result.Data = fr;
                        }
                        break;
                    default:
                        // Filled by GetChartData through ref; GetPivotResult later reads it to
                        // mark the selected X, Z and series in the pivots.
                        LoadChartDataArgument args = null;
                        //ChartResultData
                        var Data = GetChartData(chartItem, queryparam, CurrentUserIID, originalChartIID, languageCode, ref args, item, targetTable, wait, nouser);
                        #region logpf7
                        if (logPerformance)
                        {
                            LogPerformance(sw, "GetChartData", chartiid);
                        }
                        #endregion
                        // Pie results need the doughnut flag, which only the pie item carries.
                        if (chartItem is Pie)
                        {
                            chartBase.Doughnut = ((Pie)chartItem).Doughnut;
                        }

                        // A positive error code still returns the chart shell. Pivots are rebuilt
                        // as far as possible, any failure there is swallowed, and the error code
                        // and localized message set here are what the client sees.
                        if (Data.ErrorCode > 0)
                        {
                            result.ErrorCode = Data.ErrorCode;
                            result.ErrorMessage = ResManager.ExceptionFormat(FIError.Exception(Data.ErrorCode), LanguageCode);
                            try
                            {
                                // The return value is not stored; GetPivotResult edits the entries
                                // of chartBase.Pivots in place.
                                GetPivotResult(chartBase, Data, queryparam, args, chartItem, CurrentUserIID);
                            }
                            catch
                            {
                            }
                            result.Data = chartBase;
                        }
                        else
                        {
                            // FillChartData either returns only a wait ticket or fills pivots,
                            // user filters and the class-specific data into result.Data.
                            FillChartData(result, chartBase, chartItem, Data, queryparam, args, CurrentUserIID);
                            #region logpf8
                            if (logPerformance)
                            {
                                LogPerformance(sw, "FillChartData", chartiid);
                            }
                            #endregion
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged here; known FIException codes are mapped to user-facing
                // codes below and any other exception gets the generic code.
                FIException fiex = null;
                FICHostEnvironment.WriteLog("Error", "FIC","", ex.Message, ex.ToString());
                var code = ObjectCommon.GetExceptionCode(ex);
                var fex = ex as FIException;
                if (fex != null)
                {
                    // ResolveGetChartDataException returns null for codes it cannot map, and then
                    // the original FIException is kept.
                    fiex = ResolveGetChartDataException(code, ex) ?? fex;
                }
                else
                {
                    //未知异常，取错误代码1694662680
                    result.ErrorCode = 1694662680;
                    // Overwritten below by the formatted message of fiex, which this branch always
                    // sets.
                    result.ErrorMessage = ex.Message;
                    fiex = FIError.Exception(1694662680, "Error_VALRITRA_FIC_BLC_BLChartData_A0011", ex);
                }

                // If the exception, inner exception first, carries pivot values under
                // TmpPivotValuesFromDataSource, the pivot lists are rebuilt from them so the error
                // result still has pivot items.
                var iex = ex.InnerException ?? ex;
                if (iex != null && iex.Data.Contains("TmpPivotValuesFromDataSource"))
                {
                    // For an FrptChartDataResult the mapped error code also goes into its report
                    // data, with the current UTC ticks as the as-of time.
                    var frpt = chartBase as FrptChartDataResult;
                    if (frpt != null)
                    {
                        frpt.FrptData = new FIFRSResultData { ErrorCode = ObjectCommon.GetExceptionCode(fiex) };
                        frpt.AsofTime = DateTime.Now.ToUniversalTime().Ticks;
                    }


                    if (chartBase != null)
                    {
                        // The entry must be a Dictionary of PivotValue to PivotValueResult; any
                        // other type is skipped by the as cast.
                        var pivotValuesFromDataSource = iex.Data["TmpPivotValuesFromDataSource"] as Dictionary<PivotValue, PivotValueResult>;
                        if (pivotValuesFromDataSource != null && chartBase.Pivots != null)
                        {
                            var values = pivotValuesFromDataSource.Keys.ToList();
                            // The same pivot fill as GetPivotResult, but run in sequence and
                            // without sorting the items or copying IsMulting.
                            for (var pivotIndex = 0; pivotIndex < chartBase.Pivots.Length; pivotIndex++)
                            {
                                var info = chartBase.Pivots[pivotIndex];
                                if (info.Type == PivotType.Pivot)
                                {
                                    var pivot = values.FirstOrDefault(m => m.PivotIID == info.IID);
                                    PivotValueResult pivotValueResult = null;
                                    if (pivot != null)
                                    {
                                        pivotValueResult = pivotValuesFromDataSource[pivot];
                                        info.AllowMultiSelect = pivot.CanMutiSelect.GetValueOrDefault();
                                        info.SelectedValues = FormartSelectValues(pivot.PValue);
                                        info.SelectedDisplayValues = FormartDisplaySelectValues(pivot.PValue, info);
                                        // A null default becomes empty, and '@all' in any casing
                                        // becomes lower-case '@all'.
                                        info.DefaultValue = pivot.DefaultValue == null ? "" : pivot.DefaultValue.Equals("@all", StringComparison.OrdinalIgnoreCase) ? "@all" : pivot.DefaultValue;
                                    }

                                    if (pivotValueResult != null)
                                    {
                                        // Table-driven pivots get their item tree unless they use
                                        // instant search.
                                        if (info.PivotType == ChartPivotValueMode.DataTable && info.IsInstantSearch != (int)PivotSearchMode.Instant)
                                        {
                                            GetPivotItems(info, pivotValueResult.Table);
                                        }

                                        // The all-values list is built only when that table has
                                        // rows and the pivot does not use its data source.
                                        if (pivotValueResult.AllValueTable != null && pivotValueResult.AllValueTable.Rows.Count > 0 && !info.UseDataSource)
                                        {
                                            GetALLPivotItems(info, pivotValueResult.AllValueTable, pivotValueResult.Table);
                                        }
                                    }
                                }
                            }




                        }
                    }
                }
                // Both branches above set fiex, so the code and the localized message always come
                // from it.
                if (fiex != null)
                {
                    result.ErrorCode = fiex.ErrorCode;
                    result.ErrorMessage = ResManager.ExceptionFormat(fiex, LanguageCode);
                }
                // chartBase is null when the failure came before ChartItem2ChartBase returned, and
                // result.Data then stays null.
                if (chartBase != null)
                {
                    result.Data = chartBase;
                }

            }
            return result;
        }

        private void FillChartData(ChartQueryResult result, ChartResultBase chartResult, ChartItem chartItem, ChartResultData Data, ChartQueryParam queryParam, LoadChartDataArgument args, string userIID)
        {
            // Fills result.Data after a load without error code. A pending ticket returns early
            // with only the ticket; otherwise pivots and user filters are set, cache flag and
            // as-of time copied, and the chart class decides how Data.Data becomes the
            // class-specific result.
            var logPerformance = FICParams.AllowChartPerformanceLog;
            Stopwatch sw = null;
            if (logPerformance)
            {
                sw = new Stopwatch();
                sw.Reset();
                sw.Start();
            }
            var chartiid = queryParam.ChartIID;


            // A non-empty SecondGetIdentitifer means the data is not ready. The client gets a bare
            // ChartResult carrying only the ticket, or '@NoCalc@' from GetChartData, and must ask
            // again with it.
            if (!string.IsNullOrEmpty(Data.SecondGetIdentitifer))
            {
                result.Data = new ChartResult { SecondGetIdentitifer = Data.SecondGetIdentitifer };
                return;
            }
            chartResult.Pivots = GetPivotResult(chartResult, Data, queryParam, args, chartItem, userIID);
            #region logpf10
            if (logPerformance)
            {
                LogPerformance(sw, "    GetPivotResult", chartiid);
            }
            #endregion
            // Runs after the pivots, using the saved filters LoadChartUserSelfInfo put on
            // chartResult.
            chartResult.ChartUserSelfValue = GetUserFilterResult(chartResult, queryParam);

            #region logpf11
            if (logPerformance)
            {
                LogPerformance(sw, "    GetUserFilterResult", chartiid);
            }
            #endregion

            // The as-of time goes to the client as UTC ticks of the data table's last refresh
            // time.
            chartResult.CacheExpired = Data.CacheExpired;
            //Update AsOfTime
            chartResult.AsofTime = Data.DataTableLastRefreshDateTime.ToUniversalTime().Ticks;

            switch (chartResult.ClassIID.ToUpper())
            {
                // Gauge: scale minimum, maximum and segments come from the load, while value, unit
                // and labels come from the item's first Y series.
                case "FD555BDE-8BAC-4F89-99CC-09C5D9C11F58"://Gauge
                    var gaugeResult = chartResult as GaugeResult;
                    if (gaugeResult != null)
                    {
                        if (Data.GaugeScaleValue != null)
                        {
                            gaugeResult.SegmentValue = Data.GaugeScaleValue.SegmentValue;
                            gaugeResult.MinValue = Data.GaugeScaleValue.MinValue;
                            gaugeResult.MaxValue = Data.GaugeScaleValue.MaxValue;
                        }
                        var gaugeItem = chartItem as Gauge;
                        if (gaugeItem != null)
                        {
                            gaugeResult.DefaultY = gaugeItem.DefaultY;
                            // The item's HTML color string is split into red, green, blue and
                            // alpha for the client color.
                            var sysColor = ColorTranslator.FromHtml(gaugeItem.GaugeColor);
                            gaugeResult.GaugeColor = new FICColor { Red = sysColor.R, Green = sysColor.G, Blue = sysColor.B, Alpha = sysColor.A };
                            // The item must have at least one Y series; the first one supplies
                            // unit, format and unit conversion.
                            var y = gaugeItem.YS[0];
                            var divUnitValue = 0;
                            divUnitValue = y.Unit;
                            string unit;
                            // Unit codes 2, 3 and 4 give divisors of one thousand, one million and
                            // one billion with a matching label; any other code means divisor 1
                            // and no label. E.g. code 3 gives divisor 1000000 and
                            // 'Unit:(000,000)'.
                            switch (divUnitValue)
                            {
                                case 2:
                                    divUnitValue = 1000;
                                    unit = "Unit:(000)";
                                    break;
                                case 3:
                                    divUnitValue = 1000000;
                                    unit = "Unit:(000,000)";
                                    break;
                                case 4:
                                    divUnitValue = 1000000000;
                                    unit = "Unit:(000,000,000)";
                                    break;
                                default:
                                    divUnitValue = 1;
                                    unit = null;
                                    break;
                            }
                            var dt = Data.Data as DataTable;
                            if (dt != null)
                            {
                                if (dt.Rows.Count == 0)
                                {
                                    gaugeResult.HasData = false;
                                }
                                // Only the first cell of the first row is read. An empty table or
                                // DBNull keeps 0, and text that does not parse also leaves 0
                                // because TryParse sets the out value to 0 on failure.
                                decimal value = 0;
                                if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
                                {
                                    if (dt.Rows[0][0] != DBNull.Value)
                                    {
                                        decimal.TryParse(dt.Rows[0][0].ToString(), out value);
                                    }
                                }
                                // The value goes through conversion from the series' original unit
                                // to its destination unit; if the converted text does not parse,
                                // value becomes 0.
                                decimal.TryParse(OtherManager.ConvertUnit((object)value, DBDataType.Numeric, null, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit).ToString(), out value);
                                var format = y.Format;
                                if (string.IsNullOrEmpty(format))
                                {
                                    format = "{0}";
                                }
                                // DisplayValue shows the value as read, while Value is multiplied
                                // by the divisor; e.g. 2.5 with unit code 2 shows 2.5 through the
                                // default '{0}' format and carries Value 2500.
                                gaugeResult.Value = new DisplayData { DisplayValue = string.Format(format, value), Value = value * divUnitValue };
                            }
                            else
                            {
                                gaugeResult.HasData = false;
                            }
                            // Null when the unit code has no scaling, so the client shows no unit
                            // label.
                            gaugeResult.UnitLabel = unit;
                            var gaugeFormat = gaugeItem.GaugeFormat;
                            if (string.IsNullOrEmpty(gaugeFormat))
                            {
                                // Default label format: two decimals with thousands separators,
                                // negatives in parentheses.
                                gaugeFormat = "{0:#,#0.00;(#,#0.00)}";
                            }
                            // Six labels split the minimum-to-maximum range into five equal steps;
                            // e.g. min 0 and max 100 give 0, 20, 40, 60, 80, 100, each shown after
                            // dividing by the unit divisor.
                            gaugeResult.Labels = new DisplayData[6];
                            for (var i = 0; i < 6; i++)
                            {
                                var v = gaugeResult.MinValue + (gaugeResult.MaxValue - gaugeResult.MinValue) * i / 5;
                                gaugeResult.Labels[i] = new DisplayData { Value = v, DisplayValue = string.Format(gaugeFormat, v / divUnitValue) }; ;
                            }
                        }
                        // Colors are copied whenever scale data exists, even if the item is not a
                        // Gauge.
                        if (Data.GaugeScaleValue != null)
                        {
                            gaugeResult.Colors = Data.GaugeScaleValue.Colors;
                        }
                    }
                    result.Data = gaugeResult;
                    break;
                // Free chart: the display data must be a FreeChartDisplayData array; null data or
                // any other type marks the result as having no data.
                case "7F8C5164-5960-4A65-9501-3DF88F90F4E5"://FreeChart
                    var scard = chartResult as ScorecardResult;
                    if (Data.Data != null)
                    {
                        var displayData = Data.Data as FreeChartDisplayData[];
                        if (displayData != null)
                        {
                            // An empty array still builds the layout below, only flagged as having
                            // no data.
                            if (displayData.Length == 0)
                            {
                                scard.HasData = false;
                            }
                            var fchart = chartItem as FreeChart;
                            if (fchart != null && scard != null)
                            {
                                // Columns and rows are rebuilt from the item's layout, and each
                                // row picks its cell values from displayData.
                                scard.Columns = FreeChartRows2FColumns(fchart.FColumns);
                                scard.Rows = FreeChartRows2FRows(fchart, displayData);
                            }
                        }
                        else
                        {
                            scard.HasData = false;
                        }
                    }
                    else
                    {
                        scard.HasData = false;
                    }
                    result.Data = scard;
                    break;
                // The three grid classes share one initializer, timed as a separate performance
                // step.
                case "0C0D543E-C659-4E9F-B408-CE9392A495AD"://Grid
                case "10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F"://VariableGrid
                case "A570F4BD-79A9-488B-8D26-7D3871061718"://UniversalGrid
                    var gr = chartResult as GridResult;
                    OtherManager.InitGridResult(gr, chartItem, Data, userIID, queryParam.Preview, languageCode: LanguageCode);
                    #region logpf12
                    if (logPerformance)
                    {
                        LogPerformance(sw, "    InitGridResult", chartiid);
                    }
                    #endregion
                    result.Data = gr;
                    break;
                // Alert results use the grid shape with their own initializer.
                case "DD84F196-0028-4E38-A36D-27C214F65C53"://Alert 520
                    var galert = chartResult as GridResult;
                    OtherManager.InitAlertResult(galert, chartItem, Data, userIID, queryParam.Preview, languageCode: LanguageCode);
                    result.Data = galert;
                    break;
                case "3E47D021-F7E6-42EC-96E3-C4626C7E176B"://Scatterplot
                    var sp = chartResult as ScatterplotResult;
                    // A non-table result or an empty table marks the scatterplot as having no
                    // data; the initializer still runs for an empty table, with the target data of
                    // the load.
                    var table = Data.Data as DataTable;
                    if (table != null)
                    {
                        if (table.Rows.Count == 0)
                        {
                            sp.HasData = false;
                        }
                        OtherManager.InitScatterplotResult(sp, chartItem, table, Data.ScatterTargetData, LanguageCode);
                    }
                    else
                    {
                        sp.HasData = false;
                    }
                    result.Data = sp;
                    break;
                case "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA"://FRPTChart
                    var fr = chartResult as FrptChartDataResult;
                    // The report chart initializer gets the loaded data and the user IID.
                    OtherManager.InitFRPTChartResult(fr, Data, userIID);
                    result.Data = fr;
                    break;
                case "6F35DB66-32A8-43AE-8B4E-FB74FC8BA971"://WebPortalPageChart
                    // The string form of Data.Data is stored as DataTableIID, and nothing else
                    // from the load is sent.
                    chartResult.DataTableIID = Data.Data.ToString();
                    result.Data = chartResult;
                    break;
                case "0C71443C-49B5-474D-B1CD-1A53030DEC53"://MapView
                    // Map view copies map path and title from the item before the common chart
                    // initializer runs.
                    var view = chartItem as MapView;
                    chartResult.MapPath = view.MapPath;
                    chartResult.MapPathTitle = view.MapPathTitle;
                    var rs = chartResult as ChartResult;
                    OtherManager.InitChartResult(rs, chartItem, Data, LanguageCode, userIID);
                    result.Data = rs;
                    break;
                default:
                    // Every other class goes through the common chart initializer with the
                    // instance language.
                    var r = chartResult as ChartResult;
                    OtherManager.InitChartResult(r, chartItem, Data, LanguageCode, userIID);
                    result.Data = r;
                    break;
            }

        }

        private ChartUserSelfInfoIntf GetUserFilterResult(ChartResultBase chartResult, ChartQueryParam queryParam)
        {
            // Returns the user settings sent with the chart: the saved ones from
            // LoadChartUserSelfInfo, with the filter list replaced by the request's filters when a
            // non-preview request changed a pivot or the series.
            ChartUserSelfInfoIntf userSelfInfoResult = null;
            if (chartResult.ChartUserSelfValue != null)
            {
                userSelfInfoResult = chartResult.ChartUserSelfValue;
            }
            // Without that change the saved settings come back unchanged, which is null when
            // nothing was saved.
            if ((queryParam.Filters != null) && (!queryParam.Preview) && queryParam.PivotOrSelectedYChanged)
            {
                if (userSelfInfoResult == null)
                {
                    userSelfInfoResult = new ChartUserSelfInfoIntf();
                }
                List<ChartFilter> filters = new List<ChartFilter>();
                foreach (ChartFilter filter in queryParam.Filters)
                {
                    // Each filter becomes a new ChartFilter with the same field values, so later
                    // edits to the result do not change queryParam.Filters.
                    ChartFilter result = new ChartFilter
                    {
                        ChartIID = filter.ChartIID,
                        ColumnName = filter.ColumnName,
                        FilterValue = filter.FilterValue,
                        IID = filter.IID,
                        OperationString = filter.OperationString,
                        OrderIndex = filter.OrderIndex,
                        LeftChar = filter.LeftChar,
                        RightChar = filter.RightChar,
                        JoinChar = filter.JoinChar,
                        FilterType = filter.FilterType,
                        ColumnType = filter.ColumnType,
                        DataSourceIID = filter.DataSourceIID
                    };
                    filters.Add(result);
                }
                userSelfInfoResult.UserChartFilter = filters.ToArray<ChartFilter>();
            }
            return userSelfInfoResult;
        }

        private Pivot[] GetPivotResult(ChartResultBase chartStruct, ChartResultData Data, ChartQueryParam queryParam, LoadChartDataArgument args, ChartItem chartItem, string userIID)
        {
            // Fills every pivot of chartStruct in place and returns the same array. Ordinary
            // pivots get item lists and selections from the loaded pivot values, SelectX and
            // SelectZ get hierarchy levels, and SelectY gets the selected series IID and caption.
            // Pivots are handled as thread-pool work items, and the method returns after all of
            // them have finished.
            var selectXlevel = -1;
            var selectXValues = string.Empty;
            var selectZlevel = -1;
            var selectZValues = string.Empty;
            var selectYIID = string.Empty;
            var SelectYCaption = string.Empty;
            // X and Z selections come from the load arguments; the level sent back is
            // ChildrenLeave plus 1, the reverse of the minus 1 in GetPivots. E.g. client level 3
            // becomes ChildrenLeave 2 and returns as 3.
            if (args != null)
            {
                if (args.SelectedX != null)
                {
                    selectXValues = args.SelectedX.SelectedValue;
                    selectXlevel = args.SelectedX.ChildrenLeave + 1;
                }
                if (args.SelectedZ != null)
                {
                    selectZValues = args.SelectedZ.SelectedValue;
                    selectZlevel = args.SelectedZ.ChildrenLeave + 1;
                }
                // args.YIID is a Guid, so an unset series shows as the empty Guid string and falls
                // back to the item's DefaultY.
                selectYIID = args.YIID.ToString();
                if (args.Item != null)
                {
                    if (selectYIID == Guid.Empty.ToString() || string.IsNullOrEmpty(selectYIID))
                    {
                        selectYIID = args.Item.DefaultY;//系列选择为空，取2253中默认系列
                    }
                    if (args.Item.YS != null)
                    {
                        // The caption of the selected series, in the item's language, becomes the
                        // SelectY caption.
                        var y = args.Item.YS.FirstOrDefault(m => m.IID.Equals(selectYIID, StringComparison.OrdinalIgnoreCase));
                        if (y != null)
                        {
                            SelectYCaption = y.CaptionForLanguage;
                        }
                    }
                }
            }
            // Still no series, also when args is null: DefaultY of the chart item's base structure
            // is used.
            if (string.IsNullOrEmpty(selectYIID) || selectYIID == Guid.Empty.ToString())
            {
                var item = FI.FIC.Models.ChartManager.ToBaseChartStructure(chartItem);
                if (!string.IsNullOrEmpty(item.DefaultY))
                {
                    selectYIID = item.DefaultY;
                }
            }

            // Without pivots or without loaded pivot values nothing changes and the array is
            // returned as it is.
            if (chartStruct.Pivots != null && chartStruct.Pivots.Length > 0 && Data.PivotValues != null)
            {
                var pivotValues = Data.PivotValues.Keys.ToList();
                var cnt = 0;
                // In services mode a semaphore limits concurrent pivot work items to the count
                // from GetServicesProcessCount; outside services no limit is applied.
                var services = FICHostEnvironment.RunInServices;
                var processCount = FICUtility.GetServicesProcessCount(chartStruct.Pivots.Length);
                Semaphore Pool = null;
                if (services)
                {
                    Pool = new Semaphore(processCount, processCount);
                }
                for (var pivotIndex = 0; pivotIndex < chartStruct.Pivots.Length; pivotIndex++)
                {
                    var pivotInfo = chartStruct.Pivots[pivotIndex];
                    // cnt counts work items that have not finished; each item decrements it at its
                    // end, and the loop below waits for it to reach 0.
                    Interlocked.Increment(ref cnt);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
                    {
                        if (Pool != null)
                        {
                            Pool.WaitOne();
                        }
                        // The pivot is passed as the work item's state object rather than taken
                        // from the loop variable.
                        var info = (FI.FIC.Contracts.DataObjects.Chart.Pivot)o;
                        switch (info.Type)
                        {
                            case PivotType.Pivot:
                                #region 普通维度,获取维度值
                                // The loaded pivot value is found by pivot IID; without one, the
                                // pivot keeps its current selections.
                                var pivot = pivotValues.FirstOrDefault(m => m.PivotIID == info.IID);
                                PivotValueResult pivotValueResult = null;
                                if (pivot != null)
                                {
                                    pivotValueResult = Data.PivotValues[pivot];
                                    // Only this chart class takes the multi-select flag from the
                                    // loaded pivot.
                                    if (chartStruct.ClassIID.ToUpper() == "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA")
                                    {
                                        info.AllowMultiSelect = pivot.CanMutiSelect.GetValueOrDefault();
                                    }

                                    // Selections are normalised for '@all' and also formatted for
                                    // display with the pivot's format and the user's time zone.
                                    info.SelectedValues = FormartSelectValues(pivot.PValue);
                                    info.SelectedDisplayValues = FormartDisplaySelectValues(pivot.PValue, info);
                                    // A null default keeps the pivot's existing default; '@all' in
                                    // any casing becomes '@all'.
                                    if (pivot.DefaultValue != null)
                                    {
                                        info.DefaultValue = pivot.DefaultValue.Equals("@all", StringComparison.OrdinalIgnoreCase) ? "@all" : pivot.DefaultValue;
                                    }
                                }

                                // IsMulting is echoed back from the request pivot with the same
                                // IID.
                                var queryPivot = queryParam.Pivots == null ? null : queryParam.Pivots.FirstOrDefault(p => p.IID == info.IID);
                                if (queryPivot != null)
                                {
                                    info.IsMulting = queryPivot.IsMulting;
                                }

                                if (pivotValueResult != null)
                                {
                                    // Table-driven pivots without instant search get their item
                                    // tree here, and items with data are sorted ahead of items
                                    // without.
                                    if (info.PivotType == ChartPivotValueMode.DataTable && info.IsInstantSearch != (int)PivotSearchMode.Instant)
                                    {
                                        GetPivotItems(info, pivotValueResult.Table);
                                        info.PivotItemList = SortPivots(info.PivotItemList);
                                    }

                                    // The flat all-values list is built only when that table has
                                    // rows and the pivot does not use its data source, and is
                                    // sorted the same way.
                                    if (pivotValueResult.AllValueTable != null && pivotValueResult.AllValueTable.Rows.Count > 0 && !info.UseDataSource)
                                    {
                                        GetALLPivotItems(info, pivotValueResult.AllValueTable, pivotValueResult.Table);
                                        info.PivotOtherItemList = SortPivots(info.PivotOtherItemList);
                                    }
                                }
                                break;
                            #endregion
                            case PivotType.SelectX:
                                // X and Z hierarchies use the loaded X or Z option table and the
                                // selection taken from args above.
                                InitXZLevel(Data.X, selectXlevel, info, selectXValues, userIID);
                                break;
                            case PivotType.SelectY:
                                info.SelectCaption = SelectYCaption;
                                // The series selection is a single value, the resolved series IID.
                                info.SelectedValues = new string[] { selectYIID };
                                break;
                            case PivotType.SelectZ:
                                InitXZLevel(Data.Z, selectZlevel, info, selectZValues, userIID);
                                break;
                        }
                        // Date pivots shown from a column with no format get the short date
                        // pattern of the instance language.
                        if (info.Type == PivotType.Pivot && string.IsNullOrEmpty(info.Format) && info.DataType == (int)DBDataType.DateTime && info.PivotType == ChartPivotValueMode.Column)
                        {
                            info.Format = DataFormat.GetCulture(LanguageCode).DateTimeFormat.ShortDatePattern;
                        }
                        Interlocked.Decrement(ref cnt);
                        if (Pool != null)
                        {
                            try
                            {
                                // A failure in Release is ignored; cnt has already been
                                // decremented.
                                Pool.Release();
                            }
                            catch
                            {
                            }
                        }
                    }), pivotInfo);
                }
                // Polls every 50 ms until all queued pivot items have decremented cnt.
                while (cnt > 0)
                {
                    Thread.Sleep(50);
                }
            }
            return chartStruct.Pivots;
        }

        private PivotItem[] SortPivots(PivotItem[] items)
        {
            // Orders items with HasData before items without, each group keeping its original
            // order, and sorts every child list the same way in place. E.g. A without data, B
            // with, C without becomes B, A, C. Null or empty input is returned unchanged.
            if (items == null || items.Length == 0)
            {
                return items;
            }
            var hasData = new List<PivotItem>();
            var notHasData = new List<PivotItem>();
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.HasData)
                {
                    hasData.Add(item);
                }
                else
                {
                    notHasData.Add(item);
                }
                if (item.Children != null && item.Children.Length > 0)
                {
                    item.Children = SortPivots(item.Children);
                }
            }
            return hasData.Concat(notHasData).ToArray();
        }

        private string[] FormartSelectValues(List<string> list)
        {
            // Copies the list and turns '@all' in any casing into '@all'; the list must not be
            // null.
            var values = new List<string>();
            foreach (var value in list)
            {
                values.Add(value.Equals("@all", StringComparison.OrdinalIgnoreCase) ? "@all" : value);
            }
            return values.ToArray();
        }

        private string[] FormartDisplaySelectValues(List<string> list, Pivot info)
        {
            // Like FormartSelectValues, but every other value is formatted for display with the
            // pivot's format and data type, the instance language and the user's time zone.
            var values = new List<string>();
            foreach (var value in list)
            {
                var timezone = FICUtility.GetUserTimeZone(info.UseTimeZone);
                values.Add(value.Equals("@all", StringComparison.OrdinalIgnoreCase) ? "@all" : DataFormat.FormatSingleValue(info.Format, value, true, LanguageCode, timezone, (DBDataType)info.DataType));
            }
            return values.ToArray();
        }

        /// <summary>
        /// 判断是否为特定客户的地区层级
        /// </summary>
        /// <param name="info">数据维度</param>
        /// <returns>是否为特定客户的地区层级</returns>
        private bool IsPellenoLevel(Pivot info)
        {
            // True only for a pivot on the Location column when the licensed company ID equals
            // this constant; InitXZLevel then uses fixed English level names.
            if ((info.Column.Equals("Location", StringComparison.OrdinalIgnoreCase)) && (FICLicense.CompanyID.Equals("JD_0077", StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        private void InitXZLevel(OptionInfo Z, int selectZlevel, Pivot info, string selectValues, string userIID)
        {
            // Builds level names and visibility of a SelectX or SelectZ pivot from hierarchy table
            // Z. Level 0 is the top name, and one level is added for each depth below the selected
            // node, as measured by GetLevel. SelectedLevel is the name stored at selectZlevel, or
            // '-1' when no level has that key.
            Dictionary<int, string> level = null;
            var isPellenoLevel = IsPellenoLevel(info);
            level = new Dictionary<int, string>();
            if (isPellenoLevel == true)
            {
                level.Add(0, "Location");
            }
            else
            {
                level.Add(0, ResManager.GetLanguage(LanguageCode, "VALRITRA_MULTILANGUAGE_COMMON_A028"));
            }
            int nowLevel = 0;
            int selected = 0;
            int child = 0;
            // An empty selection falls back to the hierarchy's default value, which also becomes
            // the pivot's single selected value.
            var defValue = !string.IsNullOrEmpty(selectValues) ? selectValues : Z.DefVal.ToString();
            info.SelectedValues = new string[] { defValue };
            GetPivotItems(info, Z.Table);
            // GetLevel sets selected to the depth of the node whose value equals defValue, and
            // child to the deepest depth found below it.
            GetLevel(info.PivotItemList, ref nowLevel, ref selected, ref child, 0, defValue, false);
            // One name per depth below the selected node; e.g. selected 0 and child 2 add '1' at
            // key 1 and '2' at key 2, or 'Company' and 'District' in the special case.
            for (var i = selected; i < child; i++)
            {
                if (isPellenoLevel == true)
                {
                    switch (i)
                    {
                        case 0: level.Add(1, "Company");
                            break;
                        case 1: level.Add(2, "District");
                            break;
                        default: level.Add(i + 1, (i + 1).ToString());
                            break;
                    }
                }
                else
                {
                    level.Add(i + 1, (i + 1).ToString());
                }
            }
            // With ShowAll the first item is the '@all' wrapper, so the pivot is hidden when the
            // wrapper has no children; without ShowAll it is hidden when the list is null or
            // empty.
            if (info.ShowAll)
            {
                if (info.PivotItemList[0].Children == null || (info.PivotItemList[0].Children != null && info.PivotItemList[0].Children.Length == 0))
                {
                    info.Visible = false;
                }
            }
            else
            {
                if (info.PivotItemList == null || (info.PivotItemList != null && info.PivotItemList.Length == 0))
                {
                    info.Visible = false;
                }
            }

            info.Level = level.Values.ToArray();
            // E.g. selectZlevel 1 gives the name at key 1; -1, the value when nothing was
            // selected, gives '-1'.
            info.SelectedLevel = level.ContainsKey(selectZlevel) ? level[selectZlevel] : "-1";
        }

        private void GetLevel(PivotItem[] items, ref int levelCount, ref int selectedLevel, ref int ChildLevel, int nowLevel, string selectedValue, bool isChild)
        {
            // Walks the item tree depth first. levelCount keeps the deepest depth seen. When a
            // node outside a selected branch matches selectedValue, selectedLevel becomes its
            // depth and ChildLevel restarts there; every node under it counts as a child.
            if (items == null)
            {
                return;
            }
            if (levelCount < nowLevel)
            {
                levelCount = nowLevel;
            }
            // Depth grows by one per call, so raising ChildLevel by one whenever a deeper child
            // depth is entered keeps it equal to the deepest child depth; e.g. a match at depth 0
            // with grandchildren moves ChildLevel 0, 1, 2.
            if (ChildLevel < nowLevel & isChild)
            {
                ChildLevel = ChildLevel + 1;
            }
            foreach (var item in items)
            {
                if (!isChild)
                {
                    // Matching uses ordinal string equality on the item value.
                    if (selectedValue.Equals(item.Value))
                    {
                        selectedLevel = nowLevel;
                        ChildLevel = selectedLevel;
                        GetLevel(item.Children, ref levelCount, ref selectedLevel, ref ChildLevel, nowLevel + 1, selectedValue, true);
                    }
                    else
                    {
                        GetLevel(item.Children, ref levelCount, ref selectedLevel, ref ChildLevel, nowLevel + 1, selectedValue, false);
                    }
                }
                else
                {
                    // Inside a selected branch every descendant keeps isChild true, so deeper
                    // matches do not move selectedLevel.
                    GetLevel(item.Children, ref levelCount, ref selectedLevel, ref ChildLevel, nowLevel + 1, selectedValue, true);
                }
            }
        }

        private void GetPivotItems(Pivot info, DataTable table)
        {
            // Builds the pivot's item tree from the table. With ShowAll the whole tree goes under
            // one '@all' item whose text comes from the language resources; otherwise the tree
            // itself is the list, or null when the table gave no items.
            var timezone = FICUtility.GetUserTimeZone(info.UseTimeZone);
            var items = InitPivotItemList(info.DisplayField, (DBDataType)info.DataType, table, info.Format, string.Empty, null, timezone);
            if (info.ShowAll)
            {
                info.PivotItemList = new PivotItem[]
                {
                    new PivotItem{Value="@all",Text=ResManager.GetLanguage(LanguageCode,"VALRITRA_FIC_CHARTS_COMMONCHART_A007"),Children=items!=null?items.ToArray():null}
                };
            }
            else
            {
                info.PivotItemList = items != null ? items.ToArray() : null;
            }
        }

        private void GetALLPivotItems(Pivot info, DataTable Alltable, DataTable table)
        {
            // Builds a flat list, with no children, of every row of Alltable, led by a fixed '(
            // All )' item when ShowAll is set.
            var list = new List<PivotItem>();
            if (info.ShowAll)
            {
                list.Add(new PivotItem { Value = "@all", Text = "( All )" });
            }
            var timezone = FICUtility.GetUserTimeZone(info.UseTimeZone);
            if (Alltable != null && Alltable.Rows.Count > 0)
            {
                // Rows are read from a copy of the table.
                foreach (DataRow row in Alltable.Copy().Rows)
                {
                    var item = ReadTreeValueFromRow(row, info.DisplayField, (DBDataType)info.DataType, timezone, info.Format);
                    list.Add(item);
                }
            }
            info.PivotOtherItemList = list.ToArray();
        }

        private string rowFilterReplace(string rowFilter)
        {
            // Escapes a value for a DataView RowFilter string literal: brackets, '*' and '%' are
            // wrapped in brackets and single quotes doubled. Brackets pass through temporary '[[ '
            // and ' ]]' markers so the brackets added around '*' and '%' are not escaped again.
            // E.g. a[b]' becomes a[[]b[]]''.
            var strTmp = rowFilter.Replace("[", "[[ ")
                              .Replace("]", " ]]")
                              .Replace("*", "[*]")
                              .Replace("%", "[%]")
                              .Replace("[[ ", "[[]")
                              .Replace(" ]]", "[]]")
                              .Replace("'", "''");
            return strTmp;
        }

        /// <summary>
        /// 加载维度值
        /// </summary>
        internal List<PivotItem> InitPivotItemList(DisplayFlag displayField, DBDataType dataType, DataTable dataTable, string format, string p, Dictionary<string, string> nodes, string timezone)
        {
            // Builds the pivot tree from a table with ID, PID, Name and HasData columns. A call
            // with empty p takes rows whose PID is empty or null as roots, and each row's children
            // come from a recursive call with its ID as p. nodes collects the IDs placed; at root
            // level, rows never reached are appended as extra roots. Returns null instead of an
            // empty list.
            List<PivotItem> itemList = new List<PivotItem>();
            if ((dataTable != null) && (dataTable.Rows.Count > 0))
            {
                // p is escaped before it goes into the filter literal.
                string str = "PID='" + this.rowFilterReplace(p) + "'";
                if (string.IsNullOrEmpty(p))
                {
                    str = str + " or PID is null";
                    // The root call starts a fresh node set and ignores the one passed in.
                    nodes = new Dictionary<string, string>();
                }
                // Sets the filter on the shared DefaultView; every recursive call changes it
                // again, which is why the matching rows are copied into tyblTemp before the loop.
                dataTable.DefaultView.RowFilter = str;
                DataTable tyblTemp = dataTable.DefaultView.ToTable();
                #region 根据指定父节点构建树
                if (tyblTemp.Rows.Count > 0)
                {
                    foreach (DataRow tmpRow in tyblTemp.Rows)
                    {
                        var item = ReadTreeValueFromRow(tmpRow, displayField, dataType, timezone, format);
                        // A repeated ID is recorded once.
                        if (!nodes.ContainsKey(item.Value))
                        {
                            nodes.Add(item.Value, item.Value);
                        }
                        // An empty ID gets no children; recursing with an empty p would reapply
                        // the root filter and never end.
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            var pivots = InitPivotItemList(displayField, dataType, dataTable, format, item.Value, nodes, timezone);
                            item.Children = pivots != null ? pivots.ToArray() : null;
                        }
                        itemList.Add(item);
                    }
                }
                #endregion
                #region 构建整个树
                else if (string.IsNullOrEmpty(p))
                {
                    // No row has an empty or null PID: every row becomes a flat root item without
                    // children.
                    foreach (DataRow tmpRow in dataTable.Rows)
                    {
                        var item = ReadTreeValueFromRow(tmpRow, displayField, dataType, timezone, format);
                        if (!nodes.ContainsKey(item.Value))
                        {
                            nodes.Add(item.Value, item.Value);
                        }
                        itemList.Add(item);
                    }
                }
                #endregion
            }
            if (string.IsNullOrEmpty(p))
            {
                if (nodes == null)
                {
                    nodes = new Dictionary<string, string>();
                }
                // When the table has more rows than IDs placed, rows whose ID is not in nodes are
                // added as roots; e.g. a row whose PID names no existing ID. With repeated IDs the
                // counts differ even when nothing is missing, but the ContainsKey check then adds
                // nothing.
                if (dataTable != null && dataTable.Rows.Count != nodes.Count)
                {
                    //出现游离节点
                    foreach (DataRow tmpRow in dataTable.Rows)
                    {
                        if (!nodes.ContainsKey(tmpRow["ID"].ToString()))
                        {
                            var item = ReadTreeValueFromRow(tmpRow, displayField, dataType, timezone, format);
                            itemList.Add(item);
                        }
                    }
                }
            }
            return itemList.Count > 0 ? itemList : null;
        }

        private PivotItem ReadTreeValueFromRow(DataRow row, DisplayFlag displayField, DBDataType dataType, string timezone, string format)
        {
            // Maps one row to a PivotItem. A null row gives an empty item.
            PivotItem item = new PivotItem();
            if (row != null)
            {
                // A null ID becomes the empty string.
                item.Value = FIDbAccess.GetFieldString(row["ID"], string.Empty);
                item.HasData = ReadBoolean(row["HasData"]);

                // DisplayFlag.Value shows the formatted ID; any other flag shows the Name column
                // as text.
                if (displayField == DisplayFlag.Value)
                {
                    item.Text = DataFormat.FormatSingleValue(format, item.Value, true, LanguageCode, timezone, dataType);
                }
                else
                {
                    var value = row["Name"];
                    item.Text = value.ToString();
                }
            }
            return item;
        }

        private bool ReadBoolean(object obj)
        {
            // DBNull counts as false; any other value goes through Convert.ToBoolean.
            return obj != DBNull.Value && Convert.ToBoolean(obj);
        }

        private void LoadChartUserSelfInfo(ChartResultBase chart, string userIID, ChartQueryParam queryparam)
        {
            #region 是否使用用户选择
            // Applies the user's saved settings for this chart to the result and to the query.
            // Saved filters go to the result, and into the query when it has none; display flags
            // come from the saved record. On first load only, pivot selections absent from the
            // request are added from saved values or the pivot default, so the data load uses
            // them.
            if (string.IsNullOrEmpty(userIID))
            {
                return;
            }
            ChartUserSelfInfo userSelfInfo = ChartManager.GetChartUserSelfInfo(chart.IID, userIID);
            if (userSelfInfo != null && userSelfInfo.UserChartFilter != null)
            {
                List<ChartFilter> userSelfFilter = new List<ChartFilter>();
                foreach (var macFilter in userSelfInfo.UserChartFilter)
                {
                    ChartFilter result = new ChartFilter()
                    {
                        ChartIID = macFilter.ChartIID,
                        ColumnName = macFilter.ColumnName,
                        FilterValue = macFilter.FilterValue,
                        IID = macFilter.IID,
                        OperationString = macFilter.OperationString,
                        OrderIndex = macFilter.OrderIndex,
                        LeftChar = macFilter.LeftChar,
                        RightChar = macFilter.RightChar,
                        JoinChar = macFilter.JoinChar,
                        FilterType = (int)macFilter.FilterType,
                        ColumnType = macFilter.ColumnType,
                        DataSourceIID = macFilter.DataSourceIID
                    };
                    userSelfFilter.Add(result);
                }
                // The result carries a copy of the saved filters for the client.
                chart.ChartUserSelfValue = new ChartUserSelfInfoIntf
                {
                    UserChartFilter = userSelfFilter.ToArray()
                };
                // Request filters win; saved filters fill in only when the request has none.
                if (queryparam.Filters == null)
                {
                    queryparam.Filters = ChartManager.ChartFilter2QueryFilter(userSelfInfo.UserChartFilter);
                }
            }
            if (userSelfInfo != null)
            {
                if (userSelfInfo.SetYAxisToZero != null)
                {
                    // A saved Y-axis-at-zero flag overrides the chart's own; without one the chart
                    // setting stays.
                    chart.StarZero = userSelfInfo.SetYAxisToZero.Value;
                }
                // AutoRefresh and UseChartPersonal default to true when nothing is saved.
                chart.AutoRefresh = (userSelfInfo.AutoRefresh == null) || userSelfInfo.AutoRefresh.Value;
                chart.UseChartPersonal = (userSelfInfo.UseChartPersonal == null) || userSelfInfo.UseChartPersonal.Value;
                // No saved fixed-column setting turns it off with -1 columns; a saved flag is used
                // as is, with 0 columns when no count is saved.
                if (userSelfInfo.FixedColumnsEnabled == null)
                {
                    chart.FixedColumnsEnabled = false;
                    chart.FixedColumns = -1;
                }
                else
                {
                    chart.FixedColumnsEnabled = (userSelfInfo.FixedColumnsEnabled == null) || userSelfInfo.FixedColumnsEnabled.Value;
                    chart.FixedColumns = (userSelfInfo.FixedColumns == null) ? 0 : userSelfInfo.FixedColumns.Value;
                }
            }
            // The pivot restore below runs only on first load; later requests carry the client's
            // own selections.
            if (!queryparam.IsFirstLoad)
            {
                return;
            }

            #endregion 

            #region 是否使用维度选择保存
            if ((chart.Pivots != null) && (chart.Pivots.Length > 0))
            {
                // Works on a list copy of the request pivots; the array is replaced at the end.
                queryparam.Pivots = queryparam.Pivots ?? new ChartQueryPivot[] { };
                List<ChartQueryPivot> queryPivot = queryparam.Pivots.ToList<ChartQueryPivot>();
                foreach (var pv in chart.Pivots)
                {

                    if (pv.Type == PivotType.SelectX || pv.Type == PivotType.SelectZ)
                    {
                        #region   SelectX
                        // SelectX and SelectZ entries are added only when saved levels exist. A
                        // saved level with the same IID and type supplies level and values; with
                        // no values the pivot default is used.
                        if (userSelfInfo != null && userSelfInfo.Levels != null && userSelfInfo.Levels.Count > 0)
                        {
                            ChartQueryPivot piv = new ChartQueryPivot()
                            {
                                IID = pv.IID,
                                PivotType = pv.Type
                            };

                            var lv = userSelfInfo.Levels.FirstOrDefault(m => m.IID.Equals(pv.IID, StringComparison.OrdinalIgnoreCase) && m.Type == pv.Type);
                            if (lv != null)
                            {
                                piv.SelectedChildrenLeave = lv.Level;
                                piv.Values = lv.PValue.ToArray();
                            }
                            if (piv.Values.Length == 0)
                            {
                                piv.Values = new string[] { pv.DefaultValue };
                            }
                            queryPivot.Add(piv);
                        }
                        #endregion
                    }
                    else if (pv.Type == PivotType.Pivot)
                    {
                        #region   Pivot
                        // An ordinary pivot already in the request is filled only when it has no
                        // values: saved values first, then the pivot default.
                        var tmpQueryPivot = queryparam.Pivots.FirstOrDefault(m => m.IID != null && m.IID.Equals(pv.IID, StringComparison.OrdinalIgnoreCase));
                        if (tmpQueryPivot != null)
                        {
                            if (tmpQueryPivot.Values.Length == 0)
                            {
                                if (userSelfInfo != null && userSelfInfo.PivotValues != null)
                                {
                                    var tmpPivotValue = userSelfInfo.PivotValues.FirstOrDefault(m => m.PivotIID.Equals(pv.IID, StringComparison.OrdinalIgnoreCase));
                                    if (tmpPivotValue != null)
                                    {
                                        tmpQueryPivot.Values = tmpPivotValue.PValue.ToArray();
                                    }
                                }
                                if (tmpQueryPivot.Values.Length == 0)
                                {
                                    tmpQueryPivot.Values = new string[] { pv.DefaultValue };
                                }
                            }
                        }
                        else
                        {
                            // An ordinary pivot missing from the request is added, filled the same
                            // way from saved values or the default.
                            tmpQueryPivot = new ChartQueryPivot
                            {
                                IID = pv.IID
                            };
                            if (userSelfInfo != null && userSelfInfo.PivotValues != null)
                            {
                                var tmpPivotValue = userSelfInfo.PivotValues.FirstOrDefault(m => m.PivotIID.Equals(pv.IID));
                                if (tmpPivotValue != null)
                                {
                                    tmpQueryPivot.Values = tmpPivotValue.PValue.ToArray();
                                }
                            }
                            if (tmpQueryPivot.Values.Length == 0)
                            {
                                tmpQueryPivot.Values = new string[] { pv.DefaultValue };
                            }
                            queryPivot.Add(tmpQueryPivot);
                        }
                        #endregion
                    }
                }
                // The query now carries the merged pivots that GetChartData reads.
                queryparam.Pivots = queryPivot.ToArray();
            }
            #endregion
        }

        private ChartResultData GetChartData(ChartItem chartItem, ChartQueryParam queryparam, string userIID, string originalChartIID, string languageCode, ref LoadChartDataArgument args, ChartItem original, DataTable dtTarget = null, bool wait = true, bool nouser = false)
        {
            #region logpf1
            // Loads the data for one request. It builds the load arguments, drilldown or plain,
            // saves changed user selections, then either redeems a pending ticket from the
            // subscribe cache or starts InternalGetChartData on the thread pool and waits. args
            // returns the arguments the chart item reports back.
            var logPerformance = FICParams.AllowChartPerformanceLog;
            Stopwatch sw = null;
            if (logPerformance)
            {
                sw = new Stopwatch();
                sw.Reset();
                sw.Start();
            }
            var chartiid = queryparam.ChartIID;
            #endregion
            ChartResultData Data = null;
            var chartStructure = ChartManager.ToBaseChartStructure(chartItem);
            LoadChartDataArgument argsTmp;
            // A non-empty originalChartIID marks a drilldown; that path neither sets TargetYData
            // nor saves user selections.
            if (!string.IsNullOrEmpty(originalChartIID))//isdrilldownchart
            {
                argsTmp = GetLoadChartDataArgument(chartStructure, queryparam, originalChartIID, userIID, original, languageCode);
            }
            else
            {
                argsTmp = GetLoadChartDataArgument(chartStructure, queryparam);
                #region logpf2
                if (logPerformance)
                {
                    LogPerformance(sw, "    GetLoadChartDataArgument", chartiid);
                }
                #endregion

                // The target-series table for customizable charts travels inside the arguments.
                argsTmp.TargetYData = dtTarget;

                // A non-preview request that changed a pivot or the series saves pivot values,
                // filters and X/Z levels as the user's settings, unless nouser is set;
                // LoadChartUserSelfInfo reads them back on later first loads.
                if (!nouser && !queryparam.Preview && queryparam.PivotOrSelectedYChanged)
                {
                    ChartUserSelfInfo userSelfInfo = new ChartUserSelfInfo
                    {
                        PivotValues = argsTmp.PivotValues,
                        UserChartFilter = argsTmp.Filter
                    };
                    if (queryparam.Pivots != null)
                    {
                        var levels = new List<LevelValue>();
                        foreach (var item in queryparam.Pivots)
                        {
                            if (item.PivotType == PivotType.SelectX || item.PivotType == PivotType.SelectZ)
                            {
                                var leaveValue = new LevelValue();
                                leaveValue.IID = item.IID;
                                leaveValue.Type = item.PivotType;
                                leaveValue.Level = item.SelectedChildrenLeave;
                                leaveValue.PValue = item.Values.ToList();
                                levels.Add(leaveValue);
                            }
                        }
                        if (levels.Count > 0)
                        {
                            userSelfInfo.Levels = levels;
                        }
                    }
                    // Saved under the chart item's IID for this user.
                    ChartManager.SaveChartUserSelfInfo(null, userSelfInfo, userIID, chartItem.IID);
                    #region logpf2
                    if (logPerformance)
                    {
                        LogPerformance(sw, "    SaveChartUserSelfInfo", chartiid);
                    } 
                    #endregion
                }
            }

            // The loader gets the request language, not the instance LanguageCode.
            argsTmp.LangaugeID = languageCode;
            //设置当前万用表语言ID

            //设置服务器TimeZoneOffset
            argsTmp.TimeZoneOffset = (int)(TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1);

            args = argsTmp;

            var identifier = queryparam.SecondGetIdentitifer;
            // A request carrying a ticket starts no new load. It returns the cached result if
            // stored; otherwise '@NoCalc@' when the ticket is not in
            // CustomizableChartItem._CalculatingList, or the same ticket so the client asks again.
            if (!string.IsNullOrEmpty(identifier))
            {
                Data = GetSubscribeChartResultData(identifier);
                if (Data == null)
                {
                    if (!CustomizableChartItem._CalculatingList.Contains(identifier))
                    {
                        Data = new ChartResultData { SecondGetIdentitifer = "@NoCalc@" };
                    }
                    else
                    {
                        Data = new ChartResultData { SecondGetIdentitifer = identifier };
                    }
                }
                return Data;
            }

            // A new loader per call; after PrepareForLoadData, args is replaced by what the loader
            // returns from GetArgs.
            _ChartItem = ChartItemFactory.GetChartItem(chartStructure);
            _ChartItem.PrepareForLoadData(argsTmp, new Guid(userIID), languageCode);
            #region logpf2
            if (logPerformance)
            {
                LogPerformance(sw, "    PrepareForLoadData", chartiid);
            } 
            #endregion

            args = _ChartItem.GetArgs();

            // The worker signals evt in its finally block, so the wait ends on success or failure.
            evt = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(new WaitCallback(InternalGetChartData), args);
            bool allDone;
            // wait true bounds the wait by WaitTime; wait false blocks until the worker is done.
            if (wait)
            {
                allDone = evt.WaitOne(WaitTime, false);
            }
            else
            {
                allDone = evt.WaitOne();
            }
            #region logpf2
            if (logPerformance)
            {
                LogPerformance(sw, "    InternalGetChartData", chartiid);
            } 
            #endregion

            // Finished in time: the worker's result is used. No data and no stored exception puts
            // a wait ticket on the data object; no data with an exception rethrows it to
            // GetChartQueryResult's catch.
            if (allDone)
            {
                Data = _result;
                if (Data == null || Data.Data == null)
                {
                    if (_LoadDataException == null)
                    {
                        _waitTicket = _ChartItem.GetWaitToken();
                        if (Data != null) Data.SecondGetIdentitifer = _waitTicket;
                    }
                }
                if (Data == null || Data.Data == null)
                {
                    if (_LoadDataException != null)
                    {
                        throw _LoadDataException;
                    }
                }

                // Clears the shared fields after a wait that completed.
                _ChartItem = null;
                _result = null;
            }
            else
            {
                // Timed out: takes whatever the worker has published so far, the cached copy or an
                // empty placeholder, and a ticket. Without data, or when args.parameters is not
                // null, the client gets only the ticket; otherwise it gets the cached data.
                Interlocked.Exchange(ref Data, _result);
                _waitTicket = _ChartItem.GetWaitToken();
                if (Data == null || Data.Data == null || args.parameters != null)
                {
                    Data = new ChartResultData { SecondGetIdentitifer = _waitTicket };
                }
            }

            // Tells a worker that finishes later that nobody is waiting, so it stores its data in
            // the subscribe cache under the ticket.
            Interlocked.Exchange(ref _requestReturned, 1);

            return Data;
        }

        /// <summary>
        /// Shared by every instance and read from configuration under _lock; 0 means not loaded
        /// yet.
        /// </summary>
        static int _maxWait = 0;
        int WaitTime
        {
            get
            {
                lock (_lock)
                {
                    if (_maxWait == 0)
                    {
                        try
                        {
                            // The setting is multiplied by 10000 to give the milliseconds passed
                            // to WaitOne; e.g. a setting of 3 gives 30000 ms. An absent or
                            // non-numeric setting falls back to DefMaxWait, and a setting of 0
                            // keeps 0, so it is read again on each call.
                            _maxWait = int.Parse(ConfigurationManager.AppSettings["GetDataRequestMaxWaitTime"]) * 10000;
                        }
                        catch
                        {
                            _maxWait = DefMaxWait;
                        }
                    }
                }
                return _maxWait;
            }
        }

        /// <summary>
        /// Guards _maxWait, _waitTokens and the worker's ticket handling.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Tickets whose data was not ready when first checked; a worker that later finishes with
        /// data for such a ticket removes it and stores the data in the subscribe cache.
        /// </summary>
        private static readonly List<string> _waitTokens = new List<string>();
        void InternalGetChartData(object param)
        {
            // Runs on the thread pool. Publishes a cached or empty result first, then the real
            // load. A ticket-only or empty load registers the ticket; real data is cached when the
            // caller has returned or the ticket was waited on. Failures become a cached error
            // result or, while the caller still waits, _LoadDataException.
            LoadChartDataArgument args = param as LoadChartDataArgument;
            ChartResultData Data = null;
            try
            {
                //try cache data
                if (args != null && !args.IsPreview && !args.RefreshDataImmediate)
                {
                    // Cached data is tried only for non-preview requests that do not force a
                    // refresh.
                    Data = _ChartItem.LoadCachedData();
                }
                if (Data == null)
                {
                    Data = new ChartResultData();
                }
                // Publishing the placeholder first lets a timed-out GetChartData return cached
                // data instead of nothing.
                Interlocked.Exchange(ref _result, Data);
                //load
                Data = _ChartItem.LoadData();
                // The real result replaces the placeholder, possibly with null.
                Interlocked.Exchange(ref _result, Data);

                _waitTicket = _ChartItem.GetWaitToken();

                // A result with its own identifier or without data is not final: a result already
                // stored under the ticket is used, else the ticket is registered and a ticket-only
                // result published.
                if ((Data != null && !string.IsNullOrEmpty(Data.SecondGetIdentitifer)) || Data == null || Data.Data == null)
                {
                    lock (_lock)
                    {
                        if (args != null && !args.IsPreview && !args.RefreshDataImmediate)
                        {
                            // ChartResultCacheManager is looked up only when caching is allowed
                            // for this request.
                            _result = ChartResultCacheManager.GetData(_waitTicket);
                        }
                        if (_result == null || _result.Data == null)
                        {
                            if (!_waitTokens.Contains(_waitTicket))
                                _waitTokens.Add(_waitTicket);
                            _result = new ChartResultData { SecondGetIdentitifer = _waitTicket };
                        }
                    }
                    return;
                }
                bool isSecond;
                // Data is stored only when GetChartData has returned or the ticket is registered;
                // a caller still waiting reads _result directly. The lock keeps the check and
                // removal of a ticket together.
                lock (_lock)
                {
                    isSecond = _waitTokens.Contains(_waitTicket);
                    if (isSecond)
                        _waitTokens.Remove(_waitTicket);
                    if (_requestReturned == 1 || isSecond)
                    {
                        if (args != null)
                            SetSubscribeChartResultData(_waitTicket, Data, 300, args.Item.IID, args.Item.DataTableIID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Error path, itself wrapped so no exception leaves the work item.
                try
                {
                    FIException fiex = null;
                    var code = ObjectCommon.GetExceptionCode(ex);
                    var fex = ex as FIException;
                    if (fex != null)
                    {
                        // Mapping as in GetChartQueryResult's catch; only non-FIException errors
                        // are logged here.
                        fiex = ResolveGetChartDataException(code, ex) ?? fex;
                    }
                    else
                    {
                        fiex = FIError.Exception(1694662680, "Error_VALRITRA_FIC_BLC_BLChartData_A0011", ex);
                        FICHostEnvironment.WriteLog("Error", "SYSTEM", "ChartDataProvider.GetChartQueryResult", ex.Message, ex.ToString());
                    }
                    bool isSecond;
                    lock (_lock)
                    {
                        isSecond = _waitTokens.Contains(_waitTicket);
                    }
                    // When the result will be collected later, a generic error result with the raw
                    // message goes into the subscribe cache for 300 seconds; otherwise the waiting
                    // caller gets the mapped exception and a null _result.
                    if (_requestReturned == 1 || isSecond)
                    {
                        Data = new ChartResultData { ErrorCode = 1694662680, ErrorMsg = ex.Message };
                        if (args != null && args.Item != null)
                            SetSubscribeChartResultData(_waitTicket, Data, 300, args.Item.IID, args.Item.DataTableIID);
                    }
                    else
                    {
                        Interlocked.Exchange(ref _result, null);
                        Interlocked.Exchange(ref _LoadDataException, fiex);
                    }
                }
                catch { }
            }
            finally
            {
                // Set even after failures, so the caller's wait ends without running into the
                // timeout.
                evt.Set();
            }
        }

        /// <summary>
        /// 当数据量比較大时，递交任务ID（waitTICKET）到服务器，待计算完成后使用新的WaitTICKET来获取结果
        /// <para>TIMEOUTSeconds:如果超出此时间，则waitTicket对应的数据清空</para>
        /// </summary>
        private ChartResultData GetSubscribeChartResultData(string identitifer)
        {
            // Reads the result stored under the ticket from the subscribe cache.
            return SubscribeCacheManager.GetData<ChartResultData>(identitifer);
        }
        private void SetSubscribeChartResultData(string identifier, ChartResultData data, int timeoutseconds, string chartIID, string dataTableIID)
        {
            // Stores a result under the ticket with a lifetime in seconds and the chart and data
            // table IIDs; the calls here pass 300.
            SubscribeCacheManager.SetData(identifier, data, timeoutseconds, chartIID, dataTableIID);
        }

        private LoadChartDataArgument GetLoadChartDataArgument(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructure, ChartQueryParam queryparam, string originalChartIID, string userIID, ChartItem original, string languageCode)
        {
            string YIID = string.Empty;
            // Builds load arguments for a drilldown target chart. Selections come from the request
            // via GetPivots, the drilldown definition depends on what was clicked, the source
            // values go into OriginalChartData, and the series comes from the request, the source
            // series or the drilldown's series map, falling back to DefaultY. X and Z default to
            // '@all' at level -1.
            HierarchyParameter selectX = new HierarchyParameter
            {
                SelectedValue = "@all",
                ChildrenLeave = -1
            };
            HierarchyParameter selectZ = new HierarchyParameter
            {
                SelectedValue = "@all",
                ChildrenLeave = -1
            };
            List<PivotValue> pivots = GetPivots(queryparam, chartStructure, ref YIID, ref selectX, ref selectZ);

            // The load uses this chart's own pivot defaults; the request pivots go into
            // OriginalChartData instead.
            var currentChartPivot = GetCurrentChartPivots(chartStructure);

            LoadChartDataArgument args = new LoadChartDataArgument
            {
                Item = chartStructure,
                PivotValues = currentChartPivot,
                IsPreview = queryparam.Preview,
                SelectedX = selectX,
                SelectedZ = selectZ,
                RefreshDataImmediate = queryparam.ForceRefresh
            };



            //给DrillDown、OriginalChartData赋值
            ChartDrillDown drilldown = null;
            var fItem = original as CustomizableChart;
            // Drilldown source, in order: a clicked extension cell on the source chart, an alert
            // message, the first drilldown of a customizable source item, else the first drilldown
            // stored for the source chart.
            if (!string.IsNullOrEmpty(queryparam.DrilldownParameter.DrilldownCellIID)) //点击主体上的超链接单元格
            {
                DimChart dimChart = fItem as DimChart;
                if (dimChart == null)
                {
                    //读取穿透来源万用表
                    dimChart = (DimChart)ChartManager.GetChartItem(originalChartIID, userIID, languageCode);
                }
                if (dimChart.EColumns != null)
                {
                    foreach (var eColumn in dimChart.EColumns)
                    {
                        if (eColumn.IID.Equals(queryparam.DrilldownParameter.DrilldownCellIID, StringComparison.OrdinalIgnoreCase))
                        {
                            // The matching link column, compared case-insensitively by IID,
                            // becomes a chart drilldown.
                            drilldown = ConvertDrilldownCellToChart(eColumn);
                            break;
                        }
                    }
                }
            }
            else if (queryparam.DrilldownParameter.IsAlert == 1)//520推送报警
            {
                drilldown = UniversalDataOP.GetChartDrillDowns(queryparam.DrilldownParameter.MessageID).FirstOrDefault();
                // For alerts the series values are replaced by the message's original data before
                // OriginalChartData is built.
                queryparam.DrilldownParameter.YSValues = new MessageTypeManager().GetMessageOriginalData(queryparam.DrilldownParameter.MessagePoolIID, queryparam.DrilldownParameter.MessageID, userIID, LanguageCode).ToArray();

            }
            else if (fItem != null && fItem.DrillDowns != null && fItem.DrillDowns.Count > 0)//自定义万用表穿透
            {
                drilldown = fItem.DrillDowns[0];
            }
            else//点击Y系列上的超链接
            {
                drilldown = UniversalDataOP.GetChartDrillDowns(originalChartIID).FirstOrDefault();
            }

            //Generate OriginalChartData
            var oData = DrillDownParamterPase(queryparam.DrilldownParameter);
            oData.SelectedXValue = selectX.SelectedValue;
            oData.SelectedZValue = selectZ.SelectedValue;
            oData.PivotValues = pivots;
            oData.CopyPivotValues = pivots;
            if (fItem != null)
            {
                // The source item's structure is attached only for customizable sources.
                oData.ChartItem = FI.FIC.Models.ChartManager.ToBaseChartStructure(fItem);
            }

            args.DrillDown = drilldown;

            args.OriginalChartData = oData;
            args.IsDrilldownChart = true;

            Guid yiid = Guid.Empty, defaultyiid = Guid.Empty;
            Guid.TryParse(chartStructure.DefaultY, out defaultyiid);
            // No series in the request: the key of the first series value sent by the source is
            // used.
            if (string.IsNullOrEmpty(YIID) && oData.YSValues != null && oData.YSValues.Count > 0)
            {
                YIID = oData.YSValues.ElementAt(0).Key;
            }

            // When the user changed pivots or the series on the target, source pivots are dropped
            // and the requested series is used if it parses as a Guid.
            if (queryparam.PivotOrSelectedYChanged)
            {
                //undrilldown
                oData.PivotValues = null;
                if (Guid.TryParse(YIID, out yiid))
                {
                    args.YIID = yiid;
                }
            }
            else//穿透传参数保证参数与系列同步
            {
                // Otherwise the series follows the drilldown: a fixed string gives the target
                // series ID from DestYCaption, else the map translates the source series IID. A
                // match in this chart's YS sets YIID to that series if visible, otherwise to
                // DefaultY; text that is not a Guid leaves YIID unset.
                if (args.DrillDown != null && args.DrillDown.DrilldownY != null)
                {
                    string syid = "";
                    if (args.DrillDown.DrilldownY.IsFixedString)
                    {
                        syid = args.DrillDown.DrilldownY.DestYCaption;
                    }
                    else
                    {
                        foreach (DictionaryEntry entry in args.DrillDown.DrilldownY.Maps)
                        {
                            if (entry.Key.ToString().Equals(YIID, StringComparison.OrdinalIgnoreCase))
                            {
                                syid = Convert.ToString(entry.Value);
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(syid))
                    {
                        //检查系列IID是否在2253中
                        foreach (var y in chartStructure.YS)
                        {
                            if (string.Equals(y.IID.ToString(), syid, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!Guid.TryParse(y.Visible ? y.IID : chartStructure.DefaultY, out yiid))
                                {
                                    break;
                                }

                                args.YIID = yiid;
                                break;
                            }
                        }
                    }
                }
            }

            //使用原万用表传参

            if (args.YIID == Guid.Empty)
            {
                // Any unresolved series ends as DefaultY, or the empty Guid when DefaultY is not a
                // Guid.
                args.YIID = defaultyiid;
            }

            // Request filters are converted with this chart's data table IID as their data source.
            args.Filter = QueryFilter2ChartFilter(queryparam.Filters, chartStructure.DataTableIID);
            //万用万式穿透时系统自动保存选择条件，其他式样穿透时只取系统默认，查询时不重现
            if (!queryparam.IsFirstLoad)
            {
                //用于和普通穿透区别开，普通穿透直接取数据源数据
                args.parameters = new Dictionary<string, object>();
            }
            else if (queryparam.Params != null)
            {
                // On first load the request Params are added, overwriting equal keys; after first
                // load parameters was set to an empty dictionary above, which GetChartData checks
                // after a timeout.
                args.parameters = args.parameters ?? new Dictionary<string, object>();
                foreach (var tmpParam in queryparam.Params)
                {
                    args.parameters[tmpParam.Key] = tmpParam.Value;
                }
            }
            return args;
        }

        /// <summary>
        /// 取当前万用表默认维度值，用于穿透时传参
        /// </summary>
        /// <param name="chartStructure"></param>
        /// <returns></returns>
        private List<PivotValue> GetCurrentChartPivots(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructure)
        {
            // One PivotValue per chart pivot holding only its default value; an empty list when
            // the chart has no pivots.
            var defaultpivots = new List<PivotValue>();
            if (chartStructure.Pivots != null)
            {
                foreach (var pivot in chartStructure.Pivots)
                {
                    var defpivots = new PivotValue
                    {
                        PivotIID = pivot.IID,
                        PValue = new List<string> { pivot.DefaultValue },
                        DTIID = pivot.ParamDTIID,
                        PivotCaption = pivot.Caption,
                        DefaultValue = pivot.DefaultValue
                    };
                    defaultpivots.Add(defpivots);
                }
            }
            return defaultpivots;
        }

        /// <summary>
        /// 取穿透时所有下级维度
        /// </summary>
        /// <param name="queryparam"></param>
        /// <param name="chartStructure"></param>
        /// <param name="YIID">series选择</param>
        /// <param name="selectX"></param>
        /// <param name="selectZ"></param>
        /// <returns></returns>
        private List<PivotValue> GetPivots(ChartQueryParam queryparam, FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructure, ref string YIID, ref HierarchyParameter selectX, ref HierarchyParameter selectZ)
        {
            // Splits the request pivots: SelectY gives the series IID, SelectX and SelectZ the
            // hierarchy selections, and every other type becomes a PivotValue completed from the
            // chart's pivot definition. Chart pivots with a PivotRelation are then appended.
            var pivots = new List<PivotValue>();
            if (queryparam.Pivots != null)
            {
                foreach (var pivot in queryparam.Pivots)
                {
                    PivotValue pv;
                    switch (pivot.PivotType)
                    {
                        case PivotType.SelectY:
                            // A series pivot with no values gives an empty series IID.
                            YIID = pivot.Values != null && pivot.Values.Length > 0 ? pivot.Values[0] : string.Empty;
                            break;
                        case PivotType.SelectX:
                            // ChildrenLeave is one less than the client level; e.g. level 2
                            // becomes 1, and a negative level becomes -1. No value means '@all'.
                            selectX = new HierarchyParameter { SelectedValue = pivot.Values != null && pivot.Values.Length > 0 ? pivot.Values[0] : "@all", ChildrenLeave = pivot.SelectedChildrenLeave >= 0 ? pivot.SelectedChildrenLeave - 1 : -1 };
                            break;
                        case PivotType.SelectZ:
                            selectZ = new HierarchyParameter { SelectedValue = pivot.Values != null && pivot.Values.Length > 0 ? pivot.Values[0] : "@all", ChildrenLeave = pivot.SelectedChildrenLeave >= 0 ? pivot.SelectedChildrenLeave - 1 : -1 };
                            break;
                        default:
                            pv = new PivotValue() { PivotIID = pivot.IID, PValue = (pivot.Values != null ? pivot.Values.ToList() : null) };

                            if (chartStructure.Pivots != null)
                            {
                                // The pivot definition is matched by case-sensitive IID; without a
                                // match the value keeps only IID and values.
                                var pi = chartStructure.Pivots.FirstOrDefault(m => m.IID.Equals(pv.PivotIID));
                                if (pi != null)
                                {
                                    pv.DTIID = pi.ParamDTIID;
                                    pv.PivotCaption = pi.Caption;
                                    pv.DefaultValue = pi.DefaultValue;
                                }
                            }
                            pivots.Add(pv);
                            break;
                    }
                }

            }
            // Falls back to the drilldown's selected series.
            if (string.IsNullOrEmpty(YIID) && queryparam.DrilldownParameter != null && !string.IsNullOrEmpty(queryparam.DrilldownParameter.SelectedY))
            {
                YIID = queryparam.DrilldownParameter.SelectedY;
            }
            //加载没有出现在Pivot集合中的已设置默认值的参数
            if (chartStructure.Pivots != null)
            {
                // Chart pivots whose PivotRelation is not the empty Guid are appended with the
                // values of the request pivot named by PivotRelation, or with no values when the
                // request has none.
                foreach (var item in chartStructure.Pivots.Where(m => !m.PivotRelation.Equals(Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    var pv = new PivotValue { PivotIID = item.IID, DTIID = item.ParamDTIID, PValue = new List<string>(), PivotCaption = item.Caption, DefaultValue = item.DefaultValue };
                    if (queryparam.Pivots != null)
                    {
                        var tmpQueryPivot = queryparam.Pivots.FirstOrDefault(m => m.IID.Equals(item.PivotRelation.ToString(), StringComparison.OrdinalIgnoreCase));
                        if (tmpQueryPivot != null)
                        {
                            pv.PValue = tmpQueryPivot.Values.ToList();
                        }
                    }
                    pivots.Add(pv);
                }
            }
            return pivots;
        }

        private LoadChartDataArgument GetLoadChartDataArgument(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructure, ChartQueryParam queryparam)
        {
            // Builds load arguments for a plain load from the request pivots. The requested series
            // is used only if it parses as a Guid and is one of the chart's series; otherwise
            // DefaultY, or the empty Guid when DefaultY does not parse. After first load
            // parameters is an empty dictionary.
            var YIID = string.Empty;
            var selectX = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter { SelectedValue = "@all", ChildrenLeave = -1 };
            var selectZ = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter { SelectedValue = "@all", ChildrenLeave = -1 };
            var pivots = GetPivots(queryparam, chartStructure, ref YIID, ref selectX, ref selectZ);
            LoadChartDataArgument args = new LoadChartDataArgument
            {
                Item = chartStructure,
                PivotValues = pivots,
                IsPreview = queryparam.Preview,
                SelectedX = selectX,
                SelectedZ = selectZ,
                RefreshDataImmediate = queryparam.ForceRefresh,
                IsDrilldownRefresh = queryparam.IsDrilldownRefresh
            };
            var guidYIID = Guid.Empty;
            Guid defaultyiid = Guid.Empty;
            Guid.TryParse(chartStructure.DefaultY, out defaultyiid);
            // A series that is not in YS is ignored and DefaultY applies below.
            if (Guid.TryParse(YIID, out guidYIID))
            {
                //原始万用表设置了系列才能还原
                if (chartStructure.YS != null && chartStructure.YS.Count > 0)
                {
                    var yTmp = chartStructure.YS.FirstOrDefault(m => m.IID.Equals(guidYIID.ToString(), StringComparison.OrdinalIgnoreCase));
                    if (yTmp != null)
                    {
                        args.YIID = guidYIID;
                    }
                }
            }
            if (args.YIID == Guid.Empty)
            {
                args.YIID = defaultyiid;
            }

            args.Filter = QueryFilter2ChartFilter(queryparam.Filters, chartStructure.DataTableIID);
            //万用万式穿透时系统自动保存选择条件，其他式样穿透时只取系统默认，查询时不重现
            if (!queryparam.IsFirstLoad)
            {
                //用于和普通穿透区别开，普通穿透直接取数据源数据
                args.parameters = new Dictionary<string, object>();
            }
            return args;
        }

        private List<FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter> QueryFilter2ChartFilter(IEnumerable<FI.FIC.Contracts.DataObjects.Chart.ChartFilter> filters, string DataSourceIID)
        {
            // Null in gives null out; otherwise one base filter per request filter, tagged with
            // the given data source IID and carrying only the fields listed.
            if (filters == null)
            {
                return null;
            }
            return filters.Select(filter => new FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter
            {
                ColumnName = filter.ColumnName,
                DataSourceIID = DataSourceIID,
                FilterValue = filter.FilterValue,
                JoinChar = filter.JoinChar,
                LeftChar = filter.LeftChar,
                OperationString = filter.OperationString,
                RightChar = filter.RightChar,
                FilterType = (FI.FIC.Contracts.DataObjects.Enumeration.EMFilterType)filter.FilterType,
            }).ToList();
        }

        private DrillDownParameter DrillDownParamterPase(DrilldownParameter dp)
        {
            // Converts the client drilldown parameter into the business object; null gives an
            // empty object.
            DrillDownParameter dpb = new DrillDownParameter();
            if (dp == null)
            {
                return dpb;
            }
            dpb.SelectedY = dp.SelectedY;
            dpb.SelectedXValue = dp.SelectedXValue;
            dpb.SelectedZValue = dp.SelectedZValue;
            // X and series values become dictionaries keyed by IID, with null values stored as
            // empty strings and the last value kept for a repeated IID.
            if (dp.XValues != null)
            {
                dpb.XValues = new Dictionary<string, string>();
                foreach (var item in dp.XValues)
                {
                    dpb.XValues[item.IID] = item.Value ?? string.Empty;
                }
            }

            if (dp.YSValues != null)
            {
                dpb.YSValues = new Dictionary<string, string>();
                foreach (var item in dp.YSValues)
                {
                    dpb.YSValues[item.IID] = item.Value ?? string.Empty;
                }
            }
            if (dp.ZValues != null)
            {
                // ToDictionary throws on a repeated IID and keeps null values.
                dpb.ZValues = dp.ZValues.ToDictionary(m => m.IID, m => m.Value);
            }
            dpb.DrilldownCellIID = dp.DrilldownCellIID;
            dpb.IsAlert = dp.IsAlert;
            dpb.MessageID = dp.MessageID;
            dpb.MessagePoolIID = dp.MessagePoolIID;
            return dpb;
        }

        /// <summary>
        /// 解决GetChartQueryResult方法的异常
        /// </summary>
        private FIException ResolveGetChartDataException(uint code, Exception ex)
        {
            // Maps known low-level error codes to user-facing codes, several sources sharing one
            // target. Unknown codes are logged and passed to DataBaseExceptionAnalyse, whose
            // thrown FIException becomes the result; if it throws none, null comes back and
            // callers keep the original exception.
            FIException fiex = null;
            switch (code)
            {
                case 1694642177:
                    fiex = FIError.Exception(1694654464u, ex);
                    break;
                case 1694642178:
                    fiex = FIError.Exception(1694654465u, ex);
                    break;
                case 1694655025:
                    fiex = FIError.Exception(1694655025u, ex);
                    break;
                case 1694642181:
                case 1694642182:
                case 1694642183:
                    fiex = FIError.Exception(1694654466u, ex);
                    break;
                case 1694642179:
                case 1694642180:
                case 1694642184:
                    fiex = FIError.Exception(1694654467u, ex);
                    break;
                case 1694646277:
                case 1694646278:
                case 1694646287:
                case 1694646288:
                    fiex = FIError.Exception(1694654468u, ex);
                    break;
                case 1694646280:
                case 1694646281:
                case 1694646282:
                case 1694646283:
                case 1694646284:
                case 1694646289:
                    fiex = FIError.Exception(1694654469u, ex);
                    break;
                case 1694646285:
                    fiex = FIError.Exception(1694654470u, ex);
                    break;
                case 1694646286:
                    fiex = FIError.Exception(1694654471u, ex);
                    break;
                case 1694630169:
                case 1694630176:
                    fiex = FIError.Exception(1694654481u, ex);
                    break;
                case 1694630152:
                case 1694630177:
                    fiex = FIError.Exception(1694654482u, ex);
                    break;
                case 1694646290:
                    fiex = FIError.Exception(1694654483u, ex);
                    break;
                case 1694662678:
                    fiex = FIError.Exception(1694662678u, ex);
                    break;
                case 1694630145:
                case 1694630161:
                case 1694630162:
                case 1694630178:
                case 1694630179:
                case 1694630180:
                case 1694630182:
                case 1694646279:
                    fiex = FIError.Exception(1694654472u, ex);
                    break;
                case 1694630166:
                    fiex = FIError.Exception(1694654473u, ex);
                    break;
                case 1694630167:
                    fiex = FIError.Exception(1694654480u, ex);
                    break;
                case 1694644480:
                case 1694644481:
                case 1694644482:
                case 1694644483:
                    fiex = FIError.Exception(1694654484u, ex);
                    break;
                case 1694630163:
                    fiex = FIError.Exception(1694654485u, ex);
                    break;
                case 1694630164:
                    fiex = FIError.Exception(1694654486u, ex);
                    break;
                case 1694630165:
                    fiex = FIError.Exception(1694654487u, ex);
                    break;
                case 1694630181:
                    fiex = FIError.Exception(1694654488u, ex);
                    break;
                case 1694646291:
                    fiex = FIError.Exception(1694654489u, ex);
                    break;
                case 1694646292:
                    fiex = FIError.Exception(1694654490u, ex);
                    break;
                case 1694646293:
                    fiex = FIError.Exception(1694654491u, ex);
                    break;
                case 1694646294:
                    fiex = FIError.Exception(1694654492u, ex);
                    break;
                case 1694646295:
                    fiex = FIError.Exception(1694654493u, ex);
                    break;
                case 1694646296:
                    fiex = FIError.Exception(1694654494u, ex);
                    break;
                default:
                    FICHostEnvironment.WriteLogAsyc("Error", "FIC","", ex.Message, ex.ToString());
                    try
                    {
                        ObjectCommon.DataBaseExceptionAnalyse(code, ex);
                    }
                    catch (FIException e)
                    {
                        fiex = e;
                    }
                    break;
            }
            return fiex;
        }

        /// <summary>
        /// 取分类项list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private FreeChartColumn[] FreeChartRows2FColumns(IEnumerable<FI.FIC.Contracts.DataObjects.BaseObject.FreeChartColumn> list)
        {
            // Copies the column layout to the contract type and sorts by OrderIndex; null gives an
            // empty array.
            var result = new List<FreeChartColumn>();
            if (list == null)
            {
                return result.ToArray();
            }

            result.AddRange(list.Select(col => new FreeChartColumn

            {
                IID = col.IID.ToString(),
                ChartIID = col.ChartIID.ToString(),
                BackColor = col.BackColor,
                Border = col.Border,
                BorderColor = col.BorderColor,
                FontColor = col.FontColor,
                Format = col.Format,
                ColumnWidth = col.ColumnWidth,
                HAlign = col.HAlign,
                VAlign = col.VAlign,
                Indent = col.Indent,
                Bold = col.Bold,
                Italic = col.Italic,
                UnderLine = col.UnderLine,
                FontSize = col.FontSize,
                LinkPath = col.LinkPath,
                OrderIndex = col.OrderIndex,
                Visible = col.Visible
            }));
            return result.OrderBy(m => m.OrderIndex).ToArray();
        }
        /// <summary>
        /// 取数据项list
        /// </summary>
        private FreeChartRow[] FreeChartRows2FRows(FreeChart freeChart, FreeChartDisplayData[] CellDatas)
        {
            // Builds each row with the cells whose RowIndex equals the row's OrderIndex, attaches
            // the display value with the same row and column index, and formats it with the cell
            // format or else the format of the column whose OrderIndex equals the cell's
            // ColumnIndex. Null rows give an empty array.
            var result = new List<FreeChartRow>();
            if (freeChart.FRows == null)
            {
                return result.ToArray();
            }

            // ToDictionary throws when two columns share an OrderIndex.
            var columns = freeChart.FColumns.ToDictionary(m => m.OrderIndex, m => m.Format);
            string format = string.Empty;
            foreach (var row in freeChart.FRows)
            {
                format = row.Format;
                var resRow = new FreeChartRow
                {
                    IID = row.IID.ToString(),
                    ChartIID = row.ChartIID.ToString(),
                    BackColor = row.BackColor,
                    Border = row.Border,
                    BorderColor = row.BorderColor,
                    FontColor = row.FontColor,
                    Format = row.Format,
                    RowHeight = row.RowHight,
                    HAlign = row.HAlign,
                    VAlign = row.VAlign,
                    Indent = row.Indent,
                    Bold = row.Bold,
                    Italic = row.Italic,
                    UnderLine = row.UnderLine,
                    FontSize = row.FontSize,
                    OrderIndex = row.OrderIndex,
                    Visible = row.Visible
                };

                var cells = freeChart.FCells.Where(m => m.RowIndex == row.OrderIndex);
                var fcells = FreeChartRows2FCells(cells);

                foreach (var cell in fcells)
                {
                    // Cells without a matching display value keep null data and get no text.
                    cell.Data = CellDatas.FirstOrDefault(m => m.RowIndex == cell.RowIndex && m.ColumnIndex == cell.ColumnIndex);

                    format = cell.Format;
                    if (string.IsNullOrEmpty(format) && columns.ContainsKey(cell.ColumnIndex))
                    {
                        format = columns[cell.ColumnIndex];
                    }
                    if (cell.Data != null)
                    {
                        // Formatted with an empty time zone and data type 0.
                        cell.Data.Text = DataFormat.FormatSingleValue(format, cell.Data.Data, false, LanguageCode, string.Empty, 0, true);
                    }
                }

                // Cells are ordered left to right by ColumnIndex, rows by OrderIndex.
                resRow.FCells = fcells.OrderBy(m => m.ColumnIndex).ToArray();

                result.Add(resRow);
            }

            return result.OrderBy(m => m.OrderIndex).ToArray();
        }
        /// <summary>
        /// 取数据项list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private FreeChartCell[] FreeChartRows2FCells(IEnumerable<FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCell> list)
        {
            // Copies cells to the contract type and sorts by row, then column; null gives an empty
            // array.
            var result = new List<FreeChartCell>();

            if (list == null)
            {
                return result.ToArray().OrderBy(m => m.RowIndex).ThenBy(m => m.ColumnIndex).ToArray();
            }
            result.AddRange(list.Select(cell => new FreeChartCell
            {
                IID = cell.IID.ToString(),
                ChartIID = cell.ChartIID.ToString(),
                CellCalcType = cell.CellCalcType,
                CellType = cell.CellType,
                CellValue = cell.CellValue,
                BackColor = cell.BackColor,
                Border = cell.Border,
                BorderColor = cell.BorderColor,
                FontColor = cell.FontColor,
                Format = cell.Format,
                ColSpan = cell.ColSpan,
                ColumnIndex = cell.ColumnIndex,
                RowSpan = cell.RowSpan,
                RowIndex = cell.RowIndex,
                HAlign = cell.HAlign,
                VAlign = cell.VAlign,
                Indent = cell.Indent,
                Bold = cell.Bold,
                Italic = cell.Italic,
                UnderLine = cell.UnderLine,
                FontSize = cell.FontSize,
                ValueType = cell.ValueType,
            }));
            return result.OrderBy(m => m.RowIndex).ThenBy(m => m.ColumnIndex).ToArray();
        }

        /// <summary>
        /// 取万用表URL
        /// </summary>
        /// <param name="userIID">用户iid</param>
        /// <param name="sessionId"></param>
        /// <param name="ChartIID">万用表iid</param>
        /// <returns></returns>
        public GeneratorUrl[] GetGeneratorUrls(string userIID, string sessionId, string ChartIID, ChartQueryParam queryparam, FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure structure = null)
        {
            // Builds drilldown URLs for a chart: loads the structure unless one is given, reads
            // selections through GetPivots, picks the drilldown in the same order as the drilldown
            // argument builder, and generates one URL per DrilldownUrl entry.
            var chartStruct = structure ?? FI.FIC.Models.ChartManager.ToBaseChartStructure(FI.FIC.Models.ChartManager.GetChartItem(ChartIID, userIID, this.LanguageCode));
            var YIID = string.Empty;
            var selectX = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter { SelectedValue = "@all", ChildrenLeave = -1 };
            var selectZ = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter { SelectedValue = "@all", ChildrenLeave = -1 };
            var pivots = GetPivots(queryparam, chartStruct, ref YIID, ref selectX, ref selectZ);
            //给DrillDown、OriginalChartData赋值
            FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown drilldown = null;
            // A clicked link column is looked up on this chart itself and turned into one custom
            // URL entry.
            if (!string.IsNullOrEmpty(queryparam.DrilldownParameter.DrilldownCellIID)) //点击主体上的超链接单元格
            {
                if (chartStruct.EColumns != null)
                {
                    foreach (var eColumn in chartStruct.EColumns)
                    {
                        if (eColumn.IID.Equals(queryparam.DrilldownParameter.DrilldownCellIID, StringComparison.OrdinalIgnoreCase))
                        {
                            drilldown = ConvertDrilldownCellToUrl(eColumn, sessionId);
                            break;
                        }
                    }
                }
            }
            else if (queryparam.DrilldownParameter.IsAlert == 1)//520推送报警
            {
                drilldown = UniversalDataOP.GetChartDrillDowns(queryparam.DrilldownParameter.MessageID).FirstOrDefault();
                // For alerts the series values are replaced by the message's original data.
                queryparam.DrilldownParameter.YSValues = new MessageTypeManager().GetMessageOriginalData(queryparam.DrilldownParameter.MessagePoolIID, queryparam.DrilldownParameter.MessageID, userIID, LanguageCode).ToArray();

            }
            else if (structure != null && structure.DrillDowns != null && structure.DrillDowns.Count > 0)//自定义万用表穿透
            {
                // A customizable structure passed in supplies its first drilldown.
                drilldown = structure.DrillDowns[0];
            }
            else//点击Y系列上的超链接
            {
                drilldown = UniversalDataOP.GetChartDrillDowns(ChartIID).FirstOrDefault();
            }

            //Generate OriginalChartData
            var oData = DrillDownParamterPase(queryparam.DrilldownParameter);
            // OriginalChartData carries this chart's structure and the request's selections;
            // PivotValues holds the request pivots.
            oData.ChartItem = chartStruct;
            oData.SelectedXValue = selectX.SelectedValue;
            oData.SelectedZValue = selectZ.SelectedValue;
            oData.PivotValues = pivots;

            var args = new FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown();
            return GetGeneratorUrls(userIID, oData, drilldown, args).ToArray();
        }

        /// <summary>
        /// 根据具体参数生成由万用表产生的URL列表
        /// </summary>
        /// <param name="originalChartData">万用表原始数据</param>
        /// <param name="drillDown">钻取方式</param>
        /// <param name="args">生成参数</param>
        /// <returns></returns>
        private List<GeneratorUrl> GetGeneratorUrls(string userIID, FI.FIC.Contracts.DataObjects.BLObject.DrillDownParameter originalChartData, FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown drillDown, FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown args)
        {
            // For each URL entry, takes parameter values from GetUrlParamsWhileDrillDown keyed by
            // entry IID, picks a generator, sets each of its parameters found in those values and
            // adds the generated URL with the entry IID.
            List<GeneratorUrl> urlList = new List<GeneratorUrl>();
            args.UserIID = userIID;
            if (args.SelectedX == null)
                args.SelectedX = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter();
            if (args.SelectedZ == null)
                args.SelectedZ = new FI.FIC.Contracts.DataObjects.Chart.HierarchyParameter();
            args.OriginalChartData = originalChartData;
            args.DrillDown = drillDown;
            FI.FIC.Models.Chart.ChartOperation chartOper = new FI.FIC.Models.Chart.ChartOperation();
            Dictionary<Guid, Dictionary<string, string>> dicValues = chartOper.GetUrlParamsWhileDrillDown(args, this.LanguageCode, userIID);
            UrlGeneratorManager urlManager = new UrlGeneratorManager();
            Dictionary<string, string> values = null;
            foreach (FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl durl in args.DrillDown.DrilldownUrl)
            {
                string[] parameters = null;
                // On a failed lookup TryGetValue sets values to null, which skips the parameter
                // loop below.
                if (dicValues.TryGetValue(new Guid(durl.IID), out values))
                {
                    string[] tps = new string[values.Count];
                    values.Keys.CopyTo(tps, 0);
                    parameters = tps;
                }
                VALRITRA.FI.UrlGenerator.IUrlGenerator iUrlGenerator;
                string generatedUrl;
                // The generator ID set by ConvertDrilldownCellToUrl selects CommonUrlGenerator,
                // whose parameter names come from the values; any other ID comes from the manager
                // and uses the generator's own parameter list.
                if (string.Equals(durl.UrlGeneratorID, "335F9999-4EA9-4E7E-A81F-EA26FE6BEC7A", StringComparison.OrdinalIgnoreCase))
                {
                    iUrlGenerator = new CommonUrlGenerator();
                }
                else
                {
                    iUrlGenerator = urlManager.GetIUrlGenerator(durl.UrlGeneratorID);
                    parameters = iUrlGenerator.Parameters;
                }
                if (!string.IsNullOrEmpty(durl.BaseAddress))
                {
                    // An empty base address keeps the generator's own.
                    iUrlGenerator.BaseAddress = durl.BaseAddress;
                }
                // The user's login ID is looked up for each entry.
                iUrlGenerator.UserID = FI.FIC.Models.UserManager.GetUser(userIID).UserID;
                if (parameters != null && values != null)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Parameters without a value are not set here.
                        if (values.ContainsKey(parameters[i]))
                        {
                            iUrlGenerator.SetParamValue(parameters[i], values[parameters[i]]);
                        }
                    }
                }
                generatedUrl = iUrlGenerator.GetUrl();
                urlList.Add(new GeneratorUrl() { IID = durl.IID, URL = generatedUrl });
            }
            return urlList;
        }

        /// <summary>
        /// 将万用表的链接单元格由Chart转换为DrillDown对像
        /// </summary>
        /// <param name="chartExtensionColumn"></param>
        /// <returns></returns>
        private FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown ConvertDrilldownCellToChart(FI.FIC.Contracts.DataObjects.BaseObject.ChartExtensionColumn chartExtensionColumn)
        {
            // Turns a link column into a chart drilldown to DestChartIID, copying pivot mappings,
            // filters and the series mapping when present; null in gives null.
            if (chartExtensionColumn == null)
                return null;
            FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown drilldown = new FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown
            {
                IID = chartExtensionColumn.IID,
                ChartIID = chartExtensionColumn.ChartIID,
                DestChartIID = chartExtensionColumn.DestChartIID,
                Type = FI.FIC.Contracts.DataObjects.Enumeration.EMDrilldownType.Chart
            };
            if (chartExtensionColumn.Details != null && chartExtensionColumn.Details.Count > 0)
            {
                drilldown.DrilldownPivots = new List<FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot>();
                foreach (FI.FIC.Contracts.DataObjects.BaseObject.ChartExtensionDetail detail in chartExtensionColumn.Details)
                {
                    FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot dpivot = new FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot
                    {
                        IID = detail.IID,
                        DrillDownIID = drilldown.IID,
                        Des = detail.Des,
                        DrilldownValueMode = detail.DrilldownValueMode,
                        DrilldownValue = detail.DrilldownValue,
                        OrderIndex = detail.OrderIndex,
                        PivotCaption = detail.PivotCaption,
                        PivotIID = detail.PivotIID
                    };
                    drilldown.DrilldownPivots.Add(dpivot);
                }
            }
            if (chartExtensionColumn.Filters != null && chartExtensionColumn.Filters.Count > 0)
            {
                drilldown.DrillDownFilters = new List<FI.FIC.Contracts.DataObjects.BaseObject.DrillDownFilter>();
                foreach (FI.FIC.Contracts.DataObjects.BaseObject.ChartExtensionFilter filter in chartExtensionColumn.Filters)
                {
                    FI.FIC.Contracts.DataObjects.BaseObject.DrillDownFilter dfilter = new FI.FIC.Contracts.DataObjects.BaseObject.DrillDownFilter
                    {
                        IID = filter.IID,
                        DrillDownIID = drilldown.IID,
                        ColumnName = filter.ColumnName,
                        OperationString = filter.OperationString,
                        FilterValue = filter.FilterValue,
                        OrderIndex = filter.OrderIndex,
                        Expresion = filter.Expresion,
                        FilterType = filter.FilterType
                    };
                    drilldown.DrillDownFilters.Add(dfilter);
                }
            }
            if (chartExtensionColumn.ChartExtensionY != null)
            {
                drilldown.DrilldownY = new FI.FIC.Contracts.DataObjects.BaseObject.DrillDownY
                {
                    IID = chartExtensionColumn.ChartExtensionY.IID,
                    DrillDownIID = drilldown.IID,
                    IsFixedString = chartExtensionColumn.ChartExtensionY.IsFixedString,
                    DestYCaption = chartExtensionColumn.ChartExtensionY.DestYCaption,
                    Map = chartExtensionColumn.ChartExtensionY.Map
                };
            }
            return drilldown;
        }
        /// <summary>
        /// 将万用表的链接单元格由Url转换为DrillDown对像
        /// </summary>
        /// <param name="chartExtensionColumn"></param>
        /// <returns></returns>
        private FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown ConvertDrilldownCellToUrl(FI.FIC.Contracts.DataObjects.BaseObject.ChartExtensionColumn chartExtensionColumn, string sessionid)
        {
            // Turns a link column into a URL drilldown with a new IID and a single custom entry
            // whose base address is the column URL and whose parameters come from the column.
            FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown drilldown = new FI.FIC.Contracts.DataObjects.BLObject.ChartDrillDown
            {
                IID = Guid.NewGuid().ToString(),
                ChartIID = chartExtensionColumn.ChartIID
            };

            List<FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl> drilDownUrls = new List<FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl>();
            FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl urlItem = new FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl
            {
                DrilldownIID = drilldown.IID,
                BaseAddress = chartExtensionColumn.ColumnURL,
                IID = chartExtensionColumn.IID,
                OrderIndex = chartExtensionColumn.OrderIndex,
                Type = FI.FIC.Contracts.DataObjects.Enumeration.EMDrilldownForUrl.Custom,
                UrlGeneratorID = "335F9999-4EA9-4E7E-A81F-EA26FE6BEC7A"
            };
            List<FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues> urlParamValue = new List<FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues>();
            if (chartExtensionColumn.UrlParams != null && chartExtensionColumn.UrlParams.Count > 0)
            {

                foreach (FI.FIC.Contracts.DataObjects.BaseObject.ChartExtensionColumnParamValue param in chartExtensionColumn.UrlParams)
                {
                    urlParamValue.Add(new FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues
                    {
                        IID = urlItem.IID,
                        OrderIndex = param.OrderIndex,
                        ParamExpression = param.ParamExpression,
                        ParamName = param.ParamName
                    });
                }
            }
            // With SendAuthentication 1, a 'tk' parameter is added: UTC time and session ID joined
            // by '|', encrypted with DES using the constants below. Its order index is the count
            // of parameters before it; e.g. two column parameters give index 2.
            if (chartExtensionColumn.SendAuthentication == 1)//加密
            {
                string sendStr = string.Format("{0:yyyy-MM-dd HH:mm:ss}|{1}", DateTime.UtcNow, sessionid);
                SymmetricCrypt sc = new SymmetricCrypt(CryptType.DES);
                string token = sc.Encrypt(sendStr, DES_Key, DES_IV);
                urlParamValue.Add(new FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues
                {
                    IID = urlItem.IID,
                    OrderIndex = urlParamValue.Count,
                    ParamExpression = token,
                    ParamName = "tk"
                });
            }
            urlItem.UrlParams = urlParamValue;
            drilDownUrls.Add(urlItem);
            drilldown.DrilldownUrl = drilDownUrls;
            return drilldown;
        }

        /// <summary>
        /// Key and IV handed to SymmetricCrypt for the DES encryption of the 'tk' URL token.
        /// </summary>
        public const string DES_Key = "REPLACE_WITH_DES_KEY";//base64Str
        public const string DES_IV = "REPLACE_WITH_DES_IV";
    }
}
