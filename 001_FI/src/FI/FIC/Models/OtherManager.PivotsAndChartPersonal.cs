/*
 * Builds chart and filter-list (pivot) data and stores per-user chart settings. The scatter-plot
 * helpers fill one point from a DataRow: the X value is unit-converted and formatted, and the
 * color and shape come from the first style whose filters accept the row. Those filters are
 * checked by building a DataTable.Select expression over a one-row copy of the row.
 * DeduplicationPivots first collects formula strings and resolves them once in the user's time
 * zone. It then flattens each pivot's item tree, removes duplicates, caps the list, rebuilds the
 * tree with FillTreePivots and fills in the selected values. The ChartPersonal methods read the
 * user's single saved JSON row for a chart, change one part and write it back, inserting when no
 * row was found; the GridWidth methods read saved column layouts.
 */
using Zenlanix.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.DataTableProvider;
using System.ServiceModel;
using System.ServiceModel.Web;
using FIDbAccessWrapper = Zenlanix.Data.FIDbAccess;

namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {
        /// <summary>
        /// Walks every entry of SXS. A ChartYType.飞阅字段 entry finds its column by FieldName, and a
        /// ChartYType.列 entry matches a column's Caption against chartY.Caption. Each match
        /// replaces data.XValue, so the last matching entry in SXS decides the point's X value.
        /// When nothing matches, XValue is left as it was.
        /// </summary>
        private static void GetScatterPlotXValue(BaseChartStructure chartStructrue, DataRow row, ScatterplotData data, Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits, string languageCode)
        {
            if (chartStructrue.SXS != null && chartStructrue.SXS.Count > 0)
            {
                foreach (ChartY chartY in chartStructrue.SXS)
                {
                    if (chartY.YType == ChartYType.飞阅字段)
                    {
                        if (row.Table.Columns.Contains(chartY.FieldName))
                        {
                            var columnIndex = row.Table.Columns.IndexOf(chartY.FieldName);
                            // 0m is the fallback value passed to GetFieldDecimal for a cell it
                            // cannot read as a decimal.
                            var  fieldDecimal = FIDbAccess.GetFieldDecimal(row.ItemArray[columnIndex], 0m);
                            data.XValue = new DisplayDecimalData(){Value = fieldDecimal};
                            // The ConvertUnit result goes through ToString and is parsed back, so
                            // Value ends up holding the converted amount as a decimal.
                            // DisplayValue below is formatted from that converted amount, not from
                            // the raw cell.
                            data.XValue.Value = decimal.Parse(ConvertUnit(data.XValue.Value, DBDataType.@decimal, sysUnits, chartY.MeasureCategory, chartY.OriginalUnit, chartY.DestinationUnit).ToString());
                            //格式化显示值
                            if (string.IsNullOrEmpty(chartY.Format) || chartY.Format == "{0}")
                            {
                                // An empty format or a bare "{0}" falls back to
                                // DEFAULT_DECIMAL_FORMAT; any other format string goes through
                                // DataFormat with the caller's language code.
                                data.XValue.DisplayValue = data.XValue.Value.ToString(DEFAULT_DECIMAL_FORMAT);
                            }
                            else
                            {
                                data.XValue.DisplayValue = DataFormat.FormatSingleValue(chartY.Format, data.XValue.Value, languageCode);
                            }
                        }
                    }
                    else if (chartY.YType == ChartYType.列)
                    {
                        // The break after the first caption match means only the first column with
                        // that caption is used for this entry.
                        for (int i = 0; i < row.Table.Columns.Count; i++)
                        {
                            if (row.Table.Columns[i].Caption.Equals(chartY.Caption))
                            {
                                var fieldDecimal = FIDbAccess.GetFieldDecimal(row.ItemArray[i], 0m);
                                data.XValue = new DisplayDecimalData() {Value = fieldDecimal};
                                data.XValue.Value = decimal.Parse(ConvertUnit(data.XValue.Value, DBDataType.@decimal, sysUnits, chartY.MeasureCategory, chartY.OriginalUnit, chartY.DestinationUnit).ToString());
                                //格式化显示值
                                if (string.IsNullOrEmpty(chartY.Format) || chartY.Format == "{0}")
                                {
                                    data.XValue.DisplayValue = data.XValue.Value.ToString(DEFAULT_DECIMAL_FORMAT);
                                    break;
                                }
                                data.XValue.DisplayValue = DataFormat.FormatSingleValue(chartY.Format, data.XValue.Value, languageCode);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Styles are tried in list order, and the first one that applies sets Color and Shape and
        /// returns. A style without filters applies to every row, so any style listed after it is
        /// never reached. If no style applies, data keeps whatever Color and Shape it already had.
        /// </summary>
        private static void InitScatterPlotResultData(ScatterplotData data, List<ScatterPlotStyle> styles, DataRow row)
        {
            if (styles != null && styles.Count > 0)
            {
                //通过行的所有列的值，匹配筛选器，最终确定：data.Color和data.Shape
                foreach (ScatterPlotStyle scatterPlotStyle in styles)
                {
                    if (scatterPlotStyle.Filters != null && scatterPlotStyle.Filters.Count > 0)
                    {
                        if (!IsScatterPlotStyle(scatterPlotStyle.Filters, row))
                        {
                            continue;
                        }
                        // A filtered style is applied only after IsScatterPlotStyle accepts the
                        // row; a rejected style moves the loop on to the next style.
                        data.Color = GetHTMLColor(scatterPlotStyle.Color);
                        data.Shape = scatterPlotStyle.Shape;
                        return;
                    }
                    data.Color = GetHTMLColor(scatterPlotStyle.Color);
                    data.Shape = scatterPlotStyle.Shape;
                    return;
                }
            }
        }

        /// <summary>
        /// 转换成Html颜色值
        /// </summary>
        /// <param name="rgb"></param>
        /// <returns></returns>
        public static string GetHTMLColor(int rgb)
        {
            // Color.FromArgb(int) reads rgb as packed ARGB, and the resulting color is not a named
            // color, so ToHtml writes it as "#RRGGBB" and drops alpha. For example, 0xFF0080FF
            // becomes "#0080FF".
            return ColorTranslator.ToHtml(Color.FromArgb(rgb));
        }

        /// <summary>
        /// 数据行是否满足该样式表
        /// </summary>
        /// <param name="Filters"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private static bool IsScatterPlotStyle(List<ScatterPlotFilter> Filters, DataRow row)
        {
            // Copies the row's values into a one-row clone of its table so that DataTable.Select
            // evaluates the filter expression against this row alone. The result is true when that
            // single row passes the expression.
            StringBuilder sb = new StringBuilder();
            var clone = row.Table.Clone();
            var newnewRow = clone.NewRow();
            newnewRow.ItemArray = row.ItemArray;
            clone.Rows.Add(newnewRow);
            string lastLogicMark = "";
            foreach (ScatterPlotFilter item in Filters)
            {
                // Filters naming a column the table lacks are skipped entirely and add nothing to
                // the expression.
                if (clone.Columns.Contains(item.FieldName))
                {
                    string condition = string.Empty;
                    if (string.IsNullOrEmpty(item.LogicMark))
                    {
                        // The default is written back onto the filter object itself, so it stays
                        // set on the style's filter list after this call.
                        item.LogicMark = "AND";
                    }
                    // Only operators containing "null" after their first character, such as "is
                    // null", count as null tests here. For Boolean columns, any other operator
                    // except = and <> is forced to =.
                    if (clone.Columns[item.FieldName].DataType.Name.Equals("Boolean") && item.OperatorString.ToLower().IndexOf("null") <= 0)
                    {
                        if (!item.OperatorString.Trim().ToLower().Equals("=") && !item.OperatorString.Trim().ToLower().Equals("<>"))
                        {
                            item.OperatorString = "=";
                        }
                    }
                    if (item.OperatorString.ToLower().Equals("in"))
                    {
                        // Produces text like " ( [Region] in ( values ) ) AND ". The value list
                        // comes from FreeChartItem.GetStrings, which is given the column
                        // collection.
                        condition = string.Format(" {0} [{1}] in ( {2} ) {3} {4} ", item.LeftMark, item.FieldName, FreeChartItem.GetStrings(item.FilterValue, item.FieldName, clone.Columns), item.RightMark, item.LogicMark);
                    }
                    else if (item.OperatorString.ToLower().Equals("between"))
                    {
                        // FilterValue must be "low,high". If either part is missing or empty,
                        // condition stays empty and the filter is dropped. For example, "10,20" on
                        // field F gives " ( [F] >= 10 AND [F] <= 20 ) AND " once the marks are
                        // filled in.
                        var strings = item.FilterValue.Split(new char[] {','});
                        if (strings.Length >= 2 && strings[0] != null && !string.IsNullOrEmpty(strings[0]) && strings[1] != null && !string.IsNullOrEmpty(strings[1]))
                        {
                            condition = string.Format(" ( {0} [{1}] >= {2} AND [{3}] <= {4} {5} ) {6} ", item.LeftMark, item.FieldName, FreeChartItem.GetStrings(strings[0], item.FieldName, clone.Columns), item.FieldName, FreeChartItem.GetStrings(strings[1], item.FieldName, clone.Columns), item.RightMark, item.LogicMark);
                        }
                    }
                    else if (item.OperatorString.ToLower().IndexOf("null") > 0)
                    {
                        // Null tests emit the operator without a value, for example "[F] is null".
                        condition = string.Format(" {0}  [{1}] {2} {3}  {4} ", item.LeftMark, item.FieldName, item.OperatorString, item.RightMark, item.LogicMark);
                    }
                    else
                    {
                        // Every other operator gives "[Field] op value", with the value rendered
                        // by FreeChartItem.GetStrings.
                        condition = string.Format(" {0} [{1}] {2} {3} {4} {5} ", item.LeftMark, item.FieldName, item.OperatorString, FreeChartItem.GetStrings(item.FilterValue, item.FieldName, clone.Columns), item.RightMark, item.LogicMark);
                    }
                    if (!string.IsNullOrEmpty(condition))
                    {
                        //拼接查询条件表达式前的过滤条件
                        lastLogicMark = item.LogicMark;
                        // Each appended condition ends with its own logic mark. The joined text
                        // therefore carries a trailing connector, and lastLogicMark records it so
                        // it can be removed afterwards.
                        sb.Append(condition);
                    }
                }
            }
            string queryCondition = sb.ToString().Trim();
            string queryConditionExpression = queryCondition;
            // Example: "[A] = 1 AND [B] > 2 OR" with lastLogicMark "OR" becomes "[A] = 1 AND [B] >
            // 2 ".
            if (!string.IsNullOrEmpty(lastLogicMark) && queryConditionExpression.EndsWith(lastLogicMark))
            {
                queryCondition = queryConditionExpression.Substring(0, queryConditionExpression.Length - lastLogicMark.Length);
            }
            // When the text ends with ")", everything from the last occurrence of lastLogicMark is
            // cut off and one ")" is appended, so the connector goes but a closing parenthesis
            // stays. This branch overrides the result of the previous one when both apply.
            if (!string.IsNullOrEmpty(lastLogicMark) && queryConditionExpression.EndsWith(")"))
            {
                queryCondition = string.Format("{0})", queryConditionExpression.Substring(0, queryConditionExpression.LastIndexOf(lastLogicMark)).Trim());
            }
            //在数据行中执行表达式查询
            try
            {
                // DataTable.Select with an empty expression returns every row. A style whose
                // filters were all skipped or dropped therefore matches.
                var dataRows = clone.Select(queryCondition);
                if (dataRows.Length > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // A malformed expression or a type mismatch is logged and treated as no match, so
                // the style is skipped rather than failing the whole chart.
                WriteLog("Error", typeof(OtherManager).FullName + ".IsScatterPlotStyle", e.Message, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 是否为属性类型为日期且值为空的参数
        /// </summary>
        /// <param name="p">参数</param>
        /// <returns>是否为属性类型为日期且值为空的参数</returns>
        private static bool IsPivotNullDate(FI.FIC.Contracts.DataObjects.Chart.Pivot p)
        {
            return p.DataType == (int)DBDataType.dateTime && IsPivotNull(p);
        }

        /// <summary>
        /// 参数值是否为空
        /// </summary>
        /// <param name="p">参数</param>
        /// <returns>参数值是否为空</returns>
        private static bool IsPivotNull(FI.FIC.Contracts.DataObjects.Chart.Pivot p)
        {
            // True only when at least one value is selected and the first one is null or empty. A
            // null or empty array is not "null" here, which is why callers also test those cases
            // separately.
            return p.SelectedValues != null && p.SelectedValues.Length > 0 && string.IsNullOrEmpty(p.SelectedValues[0]);
        }
        
        /// <summary>
        /// Returns the value of a global variable only when value equals one of the
        /// DTGlobalVariable.Items keys exactly. Input without "@@", or with no exact key, gives "".
        /// The key is used as a regex pattern when the value is substituted.
        /// </summary>
        internal static string GetGlobalVariableValue(string value)
        {
            if (value.Contains("@@"))
            {
                foreach (KeyValuePair<string, string> var in DTGlobalVariable.Items.ToList())
                {
                    if (value.Equals(var.Key))
                    {
                        //全局变量支持替换关键字
                        Regex r1 = new Regex(var.Key);
                        value = r1.Replace(value, var.Value);
                        return value;
                    }
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// 对传入进来的参数列表进行去重,并进行格式化
        /// </summary>
        /// <param name="query">参数列表</param>
        /// <param name="UserIID">当前登录的用户</param>
        /// <param name="languageCode">当前语种</param>
        /// <returns>格式化之后的参数列表</returns>
        public Pivot[] DeduplicationPivots(QueryPivots query, string UserIID, string languageCode)
        {
            // A null query gives an empty array. Otherwise each pivot in query.Pivots is changed
            // in place, and the same array is returned.
            if (query == null)
            {
                return new Pivot[] { };
            }
            // Maps each formula or default string to itself. The dictionary is handed to
            // FiltersHelper.ProcessSystemParam, and the later lookups read their resolved values
            // back from it with TryGetValue.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            foreach (var p in query.Pivots)
            {
                // A pivot with nothing selected adds its default value whether or not it is a
                // formula. A pivot with selections adds only the values IsSysparamFormula accepts.
                // Duplicate strings are added once.
                if (IsPivotNull(p) || p.SelectedValues == null || p.SelectedValues.Length == 0)
                {
                    if (p.DefaultValue != null && !dic.ContainsKey(p.DefaultValue))
                    {
                        dic.Add(p.DefaultValue, p.DefaultValue);
                    }
                    continue;
                }
                foreach (string value in p.SelectedValues)
                {
                    if (SystemParamDateProcess.IsSysparamFormula(value))
                    {
                        if (!dic.ContainsKey(value))
                        {
                            dic.Add(value, value);
                        }
                    }
                }
            }
            // UserIID must parse as a Guid, or the Guid constructor throws. It is stored in the
            // static FiltersHelper.CurrentUserIID before the system parameters are resolved with
            // the user's time zone.
            FiltersHelper.CurrentUserIID = new Guid(UserIID);
            var user = FICHostEnvironment.GetUserByIID(UserIID);
            string timeZone = FICUtility.GetUserTimeZone(user.UserTimeZone);
            FiltersHelper.ProcessSystemParam(dic, timeZone);

            for (int index = 0; index < query.Pivots.Length; index++)
            {
                Pivot p = query.Pivots[index];
                //去重
                List<PivotItem> result = new List<PivotItem>();
                // FlatList sets each item's PID to its parent's Value and clears its Children. The
                // incoming tree is taken apart here and rebuilt later by FillTreePivots.
                FlatList(result, p.PivotItemList, null);
                // Duplicates are removed as defined by PivotComparer.Default.
                List<PivotItem> distincts = result.Distinct(PivotComparer.Default).ToList();
                int maxCount = FICParams.PivotValueMaxCount;

                IEnumerable<PivotItem> moreThanMax = null;
                // "@all" items do not count toward the cap. For example, with a cap of 100 and 150
                // other items, distincts becomes the first 100 non-"@all" items. moreThanMax still
                // enumerates the full list, because Take captured the old list before distincts
                // was reassigned.
                var withoutAll = distincts.Where(pit => pit.Value != "@all");
                if (withoutAll.Count() > maxCount)
                {
                    moreThanMax = distincts.Take(distincts.Count);
                    distincts = withoutAll.Take(maxCount).ToList();
                }

                //之前选中的参数值若不在前maxCount条中，依旧保留到参数选中值中，避免选中值与可选值不一致导致的bug

                if (moreThanMax != null && p.SelectedValues != null)
                {
                    // A selected value is re-added only if it exists in the full list. Selections
                    // matching no item are not invented.
                    foreach (var sel in p.SelectedValues)
                    {
                        if (distincts.All(pit => pit.Value != sel))
                        {
                            PivotItem pi = moreThanMax.FirstOrDefault(pit => pit.Value == sel);
                            if (pi != null)
                            {
                                distincts.Add(pi);
                            }
                        }
                    }
                }

                IEnumerable<PivotItem> finalItems = moreThanMax ?? distincts;
                // The "@all" item is looked up in the full list when capped, otherwise in
                // distincts. If it exists, the top level becomes a single fresh copy of it with no
                // children, and FillTreePivots then hangs every root item under it.
                PivotItem allItem = finalItems.FirstOrDefault(pit => pit.Value == "@all");
                //分平结构
                if (allItem != null)
                {
                    //生成树
                    p.PivotItemList = new[]
                    {
                        new PivotItem()
                        {
                            HasData = allItem.HasData,
                            PID = allItem.PID,
                            Text = allItem.Text,
                            Value = allItem.Value,
                            Visible = allItem.Visible,
                        }
                    };
                }
                else
                {
                    // Without "@all", the top level is every item that had no parent.
                    p.PivotItemList = distincts.Where(pit => pit.PID == null).ToArray();
                }
                // Children are rebuilt only from distincts. Items beyond the cap therefore appear
                // in the tree only if they were re-added above as selections.
                FillTreePivots(p.PivotItemList, distincts, p.Format, p.DataType, languageCode);
                if (moreThanMax != null)
                {
                    //针对超过maxCount条的参数值，如果选中了，则分平结构发一部分也要处理
                    if (p.IsInstantSearch != 2)
                    {
                        // When capped, the whole uncapped list is also sent as PivotOtherItemList,
                        // except when IsInstantSearch is 2.
                        p.PivotOtherItemList = moreThanMax.ToArray();
                    }
                }

                // A default starting with "@@" is a global variable; it is only filled in when
                // nothing is selected, and then the rest of the default handling is skipped for
                // this pivot. Selected values still go on to the formula resolution below.
                if (p.DefaultValue != null && p.DefaultValue.IndexOf("@@") == 0)
                {
                    if (IsPivotNull(p) || p.SelectedValues == null || p.SelectedValues.Length == 0)
                    {
                        // Only a key equal to the whole DefaultValue is used. If no key matches,
                        // SelectedValues stays as it was, and the continue still skips the rest of
                        // the default handling.
                        foreach (KeyValuePair<string, string> var in DTGlobalVariable.Items.ToList())
                        {
                            if (p.DefaultValue.Equals(var.Key))
                            {
                                //全局变量支持替换关键字
                                Regex r1 = new Regex(var.Key);
                                var value = r1.Replace(p.DefaultValue, var.Value);
                                p.SelectedValues = new[] { value };
                            }
                        }
                        continue;
                    }
                }
                // From here, an empty selection is filled from DefaultValue. A non-empty selection
                // only has its formula values resolved.
                if (IsPivotNull(p) || p.SelectedValues == null || p.SelectedValues.Length == 0)
                {
                    string selValue = p.DefaultValue;
                    if (!string.IsNullOrEmpty(selValue))
                    {
                        bool isYearFormula = SystemParamDateProcess.IsSysparamFormula(selValue);
                        if (isYearFormula)
                        {
                            // The default was put into dic in the first pass. TryGetValue yields
                            // null if ProcessSystemParam left no entry for it.
                            dic.TryGetValue(p.DefaultValue, out selValue);
                        }
                        else
                        {
                            if (p.PivotItemList != null && p.PivotItemList.Length != 0)
                            {
                                // The flag tests only for "@last". A default containing "@first"
                                // still enters the branch, but only "@last" causes the descent to
                                // a leaf below.
                                var hasFirstOrLast = selValue.ToLower().IndexOf("@last", StringComparison.Ordinal) >= 0;
                                if ((selValue.ToLower().IndexOf("@first", StringComparison.Ordinal) >= 0)
                                    || hasFirstOrLast)
                                {
                                    PivotItem[] items = p.PivotItemList;
                                    // When the top level is the synthetic "@all" node, its
                                    // children are the real list to pick from.
                                    if (items[0].Value == "@all")
                                    {
                                        items = items[0].Children;
                                    }
                                    if (items != null && items.Length != 0)
                                    {
                                        // FiltersHelper.GetFirstOrLastExpressResult is given
                                        // items.Length - 1 as the highest index, and its result
                                        // indexes items directly.
                                        int index1 = FiltersHelper.GetFirstOrLastExpressResult(selValue, items.Length - 1);
                                        PivotItem selectedItem = items[index1];

                                        if (hasFirstOrLast)
                                        {
                                            // Follows first children until reaching an item
                                            // without children, so a "@last" default on a tree
                                            // selects a leaf value.
                                            while (selectedItem.Children != null && selectedItem.Children.Length > 0)
                                            {
                                                selectedItem = selectedItem.Children.First();
                                            }
                                        }
                                        selValue = selectedItem.Value;
                                    }
                                }
                            }
                        }
                    }
                    // An empty default leaves a one-element array holding null or "", which
                    // IsPivotNull then reports as null.
                    p.SelectedValues = new[] { selValue };
                }
                else
                {
                    // Formula selections are replaced in place with their resolved values; a key
                    // missing from dic becomes null.
                    for (int index1 = 0; index1 < p.SelectedValues.Length; index1++)
                    {
                        string sVal = p.SelectedValues[index1];
                        if (SystemParamDateProcess.IsSysparamFormula(sVal))
                        {
                            string v;
                            dic.TryGetValue(sVal, out v);
                            p.SelectedValues[index1] = v;
                        }
                    }
                }
            }
            return query.Pivots;
        }

        private static void FillTreePivots(PivotItem[] result, IEnumerable<PivotItem> pivots, string format, int DataType, string languageCode)
        {
            for (int i = 0; i < result.Length; i++)
            {
                PivotItem pivot = result[i];
                if (!string.IsNullOrEmpty(format) && format != "{0}")
                {
                    pivot.Text = DataFormat.FormatSingleValue(format, pivot.Value, true, languageCode, "", (DBDataType)DataType, false);
                }
                switch (pivot.Value)
                {
                    case "@all":
                        pivot.Text = "( All )";
                        break;

                    case "@null":
                        pivot.Text = "( Null )";
                        break;

                    case "":
                        pivot.Text = "( Blank )";
                        break;

                    default:
                        break;
                }
                IEnumerable<PivotItem> childrenPivots;
                if (pivot.Value == "@all")
                {
                    childrenPivots = pivots.Where(p => p.PID == pivot.Value
                    || (p.Value != "@all" && p.PID == null));
                }
                else
                {
                    childrenPivots = pivots.Where(p => p.PID == pivot.Value);
                }
                if (childrenPivots.Any())
                {
                    pivot.Children = childrenPivots.ToArray();
                    FillTreePivots(pivot.Children, pivots, format, DataType, languageCode);
                }
            }
        }

        /// <summary>
        /// 树转分平
        /// </summary>
        /// <param name="result"></param>
        /// <param name="items"></param>
        /// <param name="pid"></param>
        private static void FlatList(List<PivotItem> result, PivotItem[] items, string pid)
        {
            // Depth-first and parent-first. Example: A with children B and C, called with pid
            // null, appends A(PID null), B(PID A), C(PID A), and then clears A.Children.
            for (int index = 0; index < items.Length; index++)
            {
                var t = items[index];
                t.PID = pid;
                result.Add(t);
                if (t.Children != null && t.Children.Length != 0)
                {
                    FlatList(result, t.Children, t.Value);
                    t.Children = null;
                }
            }
        }

        /// <summary>
        /// 修改初始化图表工具栏的FRPT数据
        /// </summary>
        /// <param name="result"></param>
        /// <param name="Data"></param>
        /// <param name="userIID"></param>
        internal static void InitFRPTChartResult(FrptChartDataResult result, ChartResultData Data, string userIID)
        {
            // A null cast is passed on, and InitUserFrptChartColumnsWidth then leaves
            // HeaderChanged false.
            result.FrptData = Data.Data as FIFRSResultData;
            // AsofTime is stored as UTC ticks. The table's refresh time is used when set;
            // otherwise the current time is used only if AsofTime is still 0, so an earlier value
            // is kept.
            if (Data.DataTableLastRefreshDateTime != DateTime.MinValue)
            {
                result.AsofTime = Data.DataTableLastRefreshDateTime.ToUniversalTime().Ticks;
            }
            else if (result.AsofTime == 0)
            {
                result.AsofTime = DateTime.Now.ToUniversalTime().Ticks;
            }
            result.HeaderChanged = InitUserFrptChartColumnsWidth(result.IID, userIID, result.FrptData);   
        }

        /// <summary>
        ///  修改Frpt数据列宽度
        /// </summary>
        /// <param name="chartIID"></param>
        /// <param name="userIID"></param>
        /// <param name="fIFRSResultData"></param>
        /// <returns></returns>
        private static bool InitUserFrptChartColumnsWidth(string chartIID, string userIID, FIFRSResultData fIFRSResultData)
        {
            // Saved widths are applied only when the number of saved rows equals the number of
            // report columns, and rows are copied by position in ColumnKey order. For example, 3
            // rows and 3 columns replace ColWidths[0..2] and return true; 2 rows and 3 columns
            // change nothing and return false.
            bool headerChanged = false;
            if (fIFRSResultData != null)
            {
                EReportDisplayData eReportDisplayData = fIFRSResultData.FIFRSData as EReportDisplayData;
                if (eReportDisplayData != null && eReportDisplayData.ColWidths != null)
                {
                    DataTable dataTable = FICDbAccess.GetDataTableBySQL("select ColumnKey,Width,Sort from GridWidth where ObjectID={0} and UserIID={1} and ObjectType={2} order by  columnkey", new object[]
					{
						chartIID,
						userIID,
						EMGridWidthType.ColumnWidth.ToString()
					});
                    if (dataTable.Rows.Count > 0 && dataTable.Rows.Count == eReportDisplayData.ColWidths.Length)
                    {
                        headerChanged = true;
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            // 0 is the fallback passed to GetFieldInt for an unreadable Width
                            // cell.
                            eReportDisplayData.ColWidths[i] = FIDbAccess.GetFieldInt(dataTable.Rows[i]["Width"], 0);
                        }
                    }
                }
            }
            return headerChanged;
        }

        /// <summary>
        /// 获取指定用户IID以及管理报表IID的列宽配置列表
        /// </summary>
        /// <param name="userIID">用户IID</param>
        /// <param name="managementName"></param>
        /// <returns>列宽配置列表</returns>
        public static List<GridWidth> GetManagementChartGridLayout(string userIID, string managementName)
        {
            // Reads the user's saved layout for one management report, ordered by OrderIndex. Any
            // database error is rethrown through ErrorManager.AnalyzeException with the code from
            // ObjectCommon.GetExceptionCode.
            List<GridWidth> gridWidths = new List<GridWidth>();
            try
            {
                GridWidth[] items = FICDbAccess.GetObjectsBySQL<GridWidth>(
                    "select ColumnKey,Width,Sort,OrderIndex from GridWidth where ObjectID={0} and UserIID={1} and ObjectType={2} order by  OrderIndex",
                    new object[] { managementName, userIID, EMGridWidthType.Management.ToString() });
                gridWidths.AddRange(items);
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex),
                    1694659604u, ex);
            }
            return gridWidths;
        }


        /// <summary>
        /// Read-modify-write of the user's JSON settings for a chart: only ClientLanguage is
        /// replaced, and all other saved settings are kept. A failed lookup (null) and a missing
        /// row both start from a new ChartPersonal, which is later inserted as a new row.
        /// </summary>
        public static void SaveChartPersonalLanguage(ChartPersonalLanguage language, string chartIID, string userIID, string languageCode)
        {
            DataTable dataTable = GetChartPersonalDataTable(userIID, chartIID);
            ChartPersonal chartParameter;
            var iid = "";
            if (dataTable == null)
            {
                chartParameter = new ChartPersonal();
            }
            else if (dataTable.Rows.Count > 0)
            {
                iid = dataTable.Rows[0]["IID"].ToString();
                // Only the first matching row is read, and its Content is deserialized with
                // Newtonsoft.Json.
                chartParameter = JsonConvert.DeserializeObject<ChartPersonal>(dataTable.Rows[0]["Content"].ToString());
            }
            else
            {
                chartParameter = new ChartPersonal();
            }

            chartParameter.ClientLanguage = language;
            string content = JsonConvert.SerializeObject(chartParameter);
            // An empty iid makes SaveChartPersonal insert a new row; otherwise the existing row's
            // Content is updated.
            SaveChartPersonal(userIID, chartIID, content, iid);
        }

          /// <summary>
        /// 当所属用户配置修改表格列样式时，保存配置
        /// </summary>
        /// <param name="gridWiths">列样式设置列表</param>
        /// <param name="userIID">用户IID</param>
        /// <param name="chartIID">图表IID</param>
        /// <param name="languageCode"></param>
        public static void SaveChartPersonal(ChartPersonalLanguage language, ChartGridWidth[] gridWiths,string userIID, string chartIID, string languageCode)
        {
            // Same read-modify-write pattern, but it replaces GridWidths and ClientLanguage
            // together.
            DataTable dataTable = GetChartPersonalDataTable(userIID, chartIID);
            ChartPersonal chartParameter;
            var iid = "";
            if (dataTable == null)
            {
                chartParameter = new ChartPersonal();
            }
            else if (dataTable.Rows.Count > 0)
            {
                iid = dataTable.Rows[0]["IID"].ToString();
                chartParameter = JsonConvert.DeserializeObject<ChartPersonal>(dataTable.Rows[0]["Content"].ToString());
            }
            else
            {
                chartParameter = new ChartPersonal();
            }
            chartParameter.GridWidths = gridWiths;
            chartParameter.ClientLanguage = language;
            string content = JsonConvert.SerializeObject(chartParameter);
            SaveChartPersonal(userIID, chartIID, content,iid);
        }

        /// <summary>
        /// Same pattern, replacing only GridWidths.
        /// </summary>
        public static void SaveChartGridLayouts(ChartGridWidth[] gridWiths, string userIID, string chartIID)
        {
            DataTable dataTable = GetChartPersonalDataTable(userIID, chartIID);
            ChartPersonal chartParameter;
            var iid = "";
            if (dataTable == null)
            {
                chartParameter = new ChartPersonal();
            }
            else if (dataTable.Rows.Count > 0)
            {
                iid = dataTable.Rows[0]["IID"].ToString();
                chartParameter = JsonConvert.DeserializeObject<ChartPersonal>(dataTable.Rows[0]["Content"].ToString());
            }
            else
            {
                chartParameter = new ChartPersonal();
            }
            chartParameter.GridWidths = gridWiths;
            string content = JsonConvert.SerializeObject(chartParameter);
            SaveChartPersonal(userIID, chartIID, content, iid);
        }

        /// <summary>
        /// With an empty iid, a new Guid string becomes the row IID and a row is inserted;
        /// otherwise only Content is updated for that IID. Values go to FICDbAccess in an object
        /// array matched by position to the {n} placeholders, so the update's array order is iid
        /// first and content second.
        /// </summary>
        private static void SaveChartPersonal(string userIID, string chartIID, string content,string iid)
        {
            string query;
            if (string.IsNullOrEmpty(iid))
            {
                iid = Guid.NewGuid().ToString();
                query = "insert into ChartPersonal (IID,USERIID,CHARTIID,CONTENT) values ({0},{1},{2},{3})";
                FICDbAccess.ExecSQL(query, new object[] { iid, userIID, chartIID, content });
                return;
            }
            query = "update ChartPersonal set Content={1} where IID={0}";
            FICDbAccess.ExecSQL(query, new object[] { iid, content });
        }


        /// <summary>
        /// Any lookup error is swallowed and reported as null, which every caller in this class
        /// handles the same way as having no saved settings.
        /// </summary>
        private static DataTable GetChartPersonalDataTable(string userIID, string chartIID)
        {
            string query = "select * from ChartPersonal where UserIID={0} and ChartIID={1}";
            try
            {
                return FICDbAccess.GetDataTableBySQL(query, new object[] { userIID, chartIID });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw saved JSON, or "" when no row exists or the lookup failed.
        /// </summary>
        public static string GetChartPersonal(string userIID, string chartIID)
        {
            DataTable dataTable = GetChartPersonalDataTable(userIID, chartIID);
            if (dataTable == null) return "";
            if (dataTable.Rows.Count > 0)
            {
                return dataTable.Rows[0]["Content"].ToString();
            }
            return "";
        }

        /// <summary>
        /// 获取用户配置的报表列布局信息（批量）
        /// </summary>
        public static List<GridWidth> GetManagementGridLayouts(string userIID,string[] gridNames)
        {
            // Builds one {n} placeholder per grid name, starting at {2} because {0} and {1} hold
            // the user and the type. Example: names ["a","b"] give "ObjectID in ({2},{3})" with
            // parameters [userIID, "Management", "a", "b"]. Null names become "". A null gridNames
            // array throws at Length.
            List<GridWidth> gridWidths = new List<GridWidth>();

            var s = @"select ObjectID,ColumnKey,Width,Sort,OrderIndex from GridWidth where UserIID={0} and ObjectType={1} and ObjectID in ({groups}) order by  OrderIndex";
            var parameters = new List<object> { userIID, EMGridWidthType.Management.ToString() };
            var placeholders = new List<string>();
            for (int i = 0; i < gridNames.Length; i++)
            {
                placeholders.Add("{" + parameters.Count + "}");
                parameters.Add(gridNames[i] ?? "");
            }
            // An empty name list still gets one "" placeholder, so the IN clause is never left
            // empty.
            if (placeholders.Count == 0)
            {
                placeholders.Add("{" + parameters.Count + "}");
                parameters.Add("");
            }
            var groupsStr = string.Join(",", placeholders);
            s = s.Replace("{groups}", groupsStr);
            try
            {


                GridWidth[] items = FICDbAccess.GetObjectsBySQL<GridWidth>(s,
                    parameters.ToArray());
                gridWidths.AddRange(items);
            }
            catch (Exception ex)
            {
                // Database errors are rethrown the same way as in GetManagementChartGridLayout.
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex),
                    1694659604u, ex);
            }
            return gridWidths;
        }
    }
}
