/*
 * Computes the data for a scatter chart from ResultData. It works out which series values apply:
 * either "@all" or the formatted child IDs of a tree level chosen in the UI. It then filters rows
 * by series, pivot selection and custom filter, and sums each Y field per series key. The sums,
 * counts and distinct counts go into dictionaries keyed by "_" plus the formatted series value. A
 * result DataTable is built from these and, for tree series, rolled up into one row per parent
 * using count-weighted averages. The table is then scaled by unit and stripped of helper columns.
 * Finally DoCalculate fills pivot value tables with linkage flags and collects target values, with
 * the private helpers below doing each step.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.HelpClass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.DataProviders.DataTableProvider;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Scatter-chart item on top of DimChartItem. It keeps no state of its own: every dictionary is
    /// created inside DoCalculate and passed to the helpers.
    /// </summary>
    class ScatterPlotChartItem : DimChartItem
    {
        /// <summary>
        /// Hands the chart structure to the base class unchanged.
        /// </summary>
        public ScatterPlotChartItem(BaseChartStructure ItemData)
            : base(ItemData)
        { }
        #region  计算预览
        /// <summary>
        /// Sets result.X (tree option only), result.Data, result.PivotValues and
        /// result.ScatterTargetData. It reads Data, Args, ResultData, TargetData and _Pivots from
        /// the base class and writes Data.XS.
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {
            TableField field;

            // Maps the series field name to the formatted values a row's series value must match
            // in IsTheRowInX. It holds a single "@all" entry when the series has no data source or
            // no tree option.
            Dictionary<string, List<string>> seriesName = new Dictionary<string, List<string>>();

            // Keyed by "_" plus the formatted series value. Each entry holds the raw series field
            // values of the first row that produced that key.
            Dictionary<string, Dictionary<string, object>> xvalues = new Dictionary<string, Dictionary<string, object>>();

            // Stays null unless the tree option branch runs, and a null value skips the rollup
            // block further down.
            Dictionary<string, Dictionary<string, List<string>>> options = null;

            // Maps a formatted parent ID back to its raw ID string, so rolled-up rows store the
            // raw ID in the series column.
            Dictionary<string, string> dicXAndOptionIDName = new Dictionary<string, string>();

            // Stays null when the series has no data source, which also skips the ID-to-name
            // replacement further down.
            DataTable sourceDT = null;
            Dictionary<string, DBDataType> fieldTypes = new Dictionary<string, DBDataType>();
            // Fills fieldTypes with every field of DTStructure. Later code indexes it directly, so
            // a field name missing from it, or differing in case, throws KeyNotFoundException.
            GetXAndPivotFieldType(fieldTypes);
            ChartX seriesNameX = Data.SeriesName;
            #region 为散点图的系列名称的上卷，从界面获取当前上卷级次
            if (Data.SeriesName.UseDataSource == (int)EUseDataSourceType.NO)
            {
                List<string> ns = new List<string>() { "@all" };
                seriesName.Add(Data.SeriesName.FieldName, ns);
            }
            else
            {
                // Overwrites Data.XS with a single entry, the series-name X. The assignment stays
                // on Data after this method returns.
                Data.XS = new List<ChartX>() { Data.SeriesName };
                sourceDT = GetSourceDataTable(CustomizableChartItem.DataSourceType.X, Data.SeriesName.FieldName);
                if (sourceDT == null)
                {
                    // Without the source table no series levels can be built, so the calculation
                    // stops here.
                    throw new Exception("Failed to get source data of series name.");
                }

                field = _filterHelper.GetFieldDataSource(Data.SeriesName.FieldName);

                //分析第二个控件[额外数据选项]选择的上卷级次
                if (Data.SeriesName.OptionMode == EOptionMode.TreeOption)
                {
                    // Falls back to "@all" as the default option when the UI has no selected
                    // value.
                    result.X = new OptionInfo() { DefVal = string.IsNullOrEmpty(Args.SelectedX.SelectedValue) ? "@all" : Args.SelectedX.SelectedValue };
                    PrepareXExpress();
                    DataTable xoptiontable = FormatXResultTable(sourceDT, true);
                    result.X.SetData(xoptiontable); //设置[额外数据选项]的数据
                    XPivotLevelHelper xHelper = new XPivotLevelHelper(sourceDT, "ID", "PID");
                    //上卷字段的存储结构ID及其子级ID的存储结构Dictionary，之后进行排序操作
                    Dictionary<object, List<object>> childrenDictByPid = new Dictionary<object, List<object>>();

                    // Fills childrenDictByPid from the selected value and the selected
                    // ChildrenLeave, with each key an ID and each value its child IDs. The source
                    // table is read through the "ID" and "PID" columns given to XPivotLevelHelper.
                    xHelper.GetSpecialLevelChildren(Args.SelectedX.SelectedValue, field.FieldDataType, Args.SelectedX.ChildrenLeave, childrenDictByPid, true);

                    //上卷级次内的系列名称
                    Dictionary<string, List<string>> specialLevelDict = new Dictionary<string, List<string>>(); //存储上卷级次内的ID层级关系，父字段ID作为key值上卷后子级ID作为值的List集合

                    List<string> orderedKeys = new List<string>(); //父字段ID及其所在子级ID按照运算相加、排序后的List集合
                    // For each parent, both the key and its children are formatted with the series
                    // format. A childless parent adds itself to orderedKeys, so its own rows still
                    // match. Example: P with children C1, C2 and a leaf Q give orderedKeys C1, C2,
                    // Q and specialLevelDict {P:[C1,C2], Q:[]}.
                    foreach (var kvp in childrenDictByPid)   //key值为父字段ID，
                    {
                        List<string> cValues = kvp.Value.Select(it => CommonOperation.FormatedVal(it, Data.SeriesName.Format, fieldTypes[Data.SeriesName.FieldName])).ToList();
                        string key = CommonOperation.FormatedVal(kvp.Key, Data.SeriesName.Format, fieldTypes[Data.SeriesName.FieldName]);
                        if (!dicXAndOptionIDName.ContainsKey(key))
                        {
                            dicXAndOptionIDName.Add(key, kvp.Key.ToString());
                        }

                        // Add throws ArgumentException if two parent IDs format to the same
                        // string.
                        specialLevelDict.Add(key, cValues);
                        if (cValues.Count > 0)
                        {
                            orderedKeys.AddRange(cValues);
                        }
                        else
                        {
                            orderedKeys.Add(key);
                        }
                    }

                    options = new Dictionary<string, Dictionary<string, List<string>>>()
                    { { Data.SeriesName.FieldName, specialLevelDict} };

                    // Only rows whose formatted series value is in orderedKeys pass IsTheRowInX,
                    // so rows outside the chosen level are dropped.
                    seriesName.Add(Data.SeriesName.FieldName, orderedKeys);
                }
                else
                {
                    List<string> ns = new List<string>() { "@all" };
                    seriesName.Add(Data.SeriesName.FieldName, ns);
                }
            }
            #endregion
            xvalues = new Dictionary<string, Dictionary<string, object>>();
            //每个X对应的记录中所对应的Y字段的累计值
            Dictionary<string, Dictionary<string, object>> resultDict = new Dictionary<string, Dictionary<string, object>>();
            //每个X对应的每个Y之统计数量
            Dictionary<string, Dictionary<string, int>> resultCount = new Dictionary<string, Dictionary<string, int>>();
            // Per series key and per Y field, counts how often each raw value occurs. It is passed
            // to CalcYHelper along with the sums and counts.
            Dictionary<string, Dictionary<string, Dictionary<object, int>>> dicDistinctCount = new Dictionary<string, Dictionary<string, Dictionary<object, int>>>();
            //x,y. 取除去被除数之后的表达式
            List<ChartY> ys = new List<ChartY>();
            // ys lists the X-axis measures (SXS) first, then the Y-axis measures (YS). The same
            // order is used by CopyDataRowToNew to decide averaging.
            var sXs = Data.SXS;
            ys.AddRange(sXs);
            var YSs = Data.YS;
            ys.AddRange(YSs);
            List<string> yfields = new List<string>();
            List<string> yexpressions = new List<string>();
            // yfields gets the plain fields plus every bracketed field named inside an expression;
            // yexpressions gets the expression texts. Both are deduplicated without regard to
            // case.
            AnalyzeYExpressionToYField(sXs, yfields, yexpressions, fieldTypes);
            AnalyzeYExpressionToYField(YSs, yfields, yexpressions, fieldTypes);

            Dictionary<string, List<string>> selectedPivotValues = new Dictionary<string, List<string>>();

            Dictionary<string, List<DataRow>> allPivotValues = new Dictionary<string, List<DataRow>>();

            // Pivots with IsFieldPivot equal to 1 get no selection list and take no part in row
            // filtering.
            foreach (var pi in _Pivots)
            {
                if (pi.Pivot.IsFieldPivot != 1)
                {
                    var selectedPivots = GetSelectedValuesFromPivotSetting(pi);
                    selectedPivotValues.Add(pi.PivotName, selectedPivots);

                    // Only pivots without a data source collect distinct rows. Their value lists
                    // are built later from the data itself.
                    if (pi.Pivot.UseDataSource == (int)EUseDataSourceType.NO)
                    {
                        allPivotValues.Add(pi.PivotName, new List<DataRow>());
                    }
                }
            }
            var pivotsDict = new Dictionary<string, ChartPivotStructure>();
            // pivotsDict is keyed by Pivot.FieldName, but later lookups use the PivotName keys of
            // selectedPivotValues and allPivotValues. The two names must therefore be equal for
            // each pivot.
            GetChartPivotDictionary(pivotsDict);

            // Linkage needs at least two pivots, because each pivot's linked values depend on the
            // other pivots' selections.
            bool needAnalyzeLinkage = Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1;

            Dictionary<string, List<string>> pivotLinkedValues = new Dictionary<string, List<string>>();

            // With this single series field, every key built by IsTheRowInX has the form "_" plus
            // one formatted value, which AddYValues relies on.
            var xFields = new List<ChartX>()
            {
                seriesNameX
            };

            // Every row is offered to allPivotValues before any filtering, so pivot value lists
            // show values from all rows, not just matching ones.
            foreach (DataRow dr in ResultData.Rows)
            {
                AddDataRowValuesInPivotValues(dr, allPivotValues, pivotsDict, fieldTypes);

                //当本行数据是最后一行时，IsSaveLastLine始终为true，无论是否满足筛选器
                bool IsSaveLastLine = ResultData.Rows.IndexOf(dr) == ResultData.Rows.Count - 1;
                string key;
                // The checks run in order: series, then pivot selection, then custom filter, and
                // each runs only if the one before passed. The last row is let through the outer
                // conditions even when it fails, so the final Y calculation below always runs
                // once.
                var isFilterByX = IsTheRowInX(seriesName, xFields, fieldTypes, dr, out key);
                if (isFilterByX || IsSaveLastLine)
                {
                    // The pivot check also records linkage values, but only for rows that already
                    // passed the series filter.
                    if (isFilterByX)
                    {
                        //本行数据是否在透视值里
                        isFilterByX = IsTheRowInPivot(selectedPivotValues, pivotsDict, dr, pivotLinkedValues, needAnalyzeLinkage);
                    }

                    if (isFilterByX || IsSaveLastLine)
                    {
                        if (isFilterByX)
                        {
                            //本行数据是否满足过滤器
                            isFilterByX = FCustomerFilter == null || DataCompareHelper.IsValid(dr, FCustomerFilter);
                        }
                        if (isFilterByX || IsSaveLastLine)
                        {
                            if (isFilterByX)
                            {
                                // Only the first row for a key supplies its X values; every
                                // passing row adds to the Y sums and counts.
                                AddDataRowValuesInXValues(key, dr, xFields, xvalues);
                                AddDataRowValuesInResultDictionary(key, dr, yfields, resultDict, resultCount, dicDistinctCount);
                            }

                            if (IsSaveLastLine)
                            {

                                // Runs once, after the last row's own values (if it passed) are
                                // added. When ResultData has no rows, this call never happens.
                                HelpClass.CalcYHelper.CalcAllYValueWtihCalcYTypeOptionForScatter(resultCount, resultDict, ys, dicDistinctCount);
                            }
                        }
                    }
                }
            }

            #region 建结果表
            // Columns are added in this order: series column, optional name column, plain Y
            // fields, then expression columns.
            DataTable resultDT = new DataTable();
            //在ConstructResultDTByX方法中添加定义series上卷相关字段
            Dictionary<string, string> xIDAndNameDict = new Dictionary<string, string>();
            // Fills xIDAndNameDict when the series shows names; the ID-to-name step below writes
            // into those columns.
            ConstructResultDTByX(resultDT, xFields, xIDAndNameDict, fieldTypes);
            ConstructResultDTByY(resultDT, yfields, false, fieldTypes);
            // Expression columns get a DataColumn.Expression, so their values are computed by the
            // DataTable from the plain Y columns.
            ConstructResultDTByY(resultDT, yexpressions, true, fieldTypes);

            #endregion

            //填表
            FillResultDataTable(resultDT, xvalues, resultDict);
            #region 散点图的上卷实现  选择【散点图】[数据选项]上卷级次如果不为【不上卷】则对数据进行上卷操作
            // A rollup happens only when the tree option built options and ChildrenLeave is not
            // -1.
            if (options != null && Args.SelectedX.ChildrenLeave != -1)
            {
                // Clone copies the schema, including expression columns, but no rows.
                DataTable newResultDT = resultDT.Clone();

                foreach (var groupKvp in options)
                {
                    string groupKey = groupKvp.Key;
                    DataRow newDR;
                    foreach (var kvp in groupKvp.Value)
                    {
                        newDR = newResultDT.NewRow();
                        // Uses the raw parent ID when known; otherwise it falls back to the
                        // formatted key.
                        newDR[groupKey] = dicXAndOptionIDName.ContainsKey(kvp.Key) ? dicXAndOptionIDName[kvp.Key] : kvp.Key;//解决时间筛选器当选择[每年的上半年]时因无不能生成查询条件而保存，导致替换筛选器条件时无效的问题

                        // Adds every detail row whose series value is one of this parent's
                        // children (or the parent itself when childless) into newDR, weighting
                        // averaged fields by their counts.
                        AddDetailRowToTotalRow(newDR, resultDT, Data.SeriesName, kvp, yfields, yexpressions, fieldTypes, resultCount, ys);

                        // pid is the same string AddYValues used as the resultCount key for this
                        // parent. resultCount[pid] therefore holds the summed child counts.
                        string pid = newDR[Data.SeriesName.FieldName].ToString();
                        //改变每个X值对应的ChartY的Y值
                        foreach (var chartY in YSs)
                        {
                            // Turns the weighted sum into a mean. Example: children with values 10
                            // (2 rows) and 4 (3 rows) give newDR 10×2+4×3=32 and a count of 5, so
                            // 32/5=6.4.
                            if (chartY.YType == ChartYType.Originate && chartY.CalcYType == CalcYTypeOption.Average && newDR[chartY.FieldName] != DBNull.Value && resultCount.ContainsKey(pid))
                            {
                                int tempCount = resultCount[pid][chartY.FieldName];
                                newDR[chartY.FieldName] = Convert.ToDecimal(newDR[chartY.FieldName]) / tempCount;
                            }
                        }
                        //改变SXS中的散点图X值
                        foreach (var chartY in sXs)
                        {
                            // The same averaging is applied to the X-axis measures.
                            if (chartY.YType == ChartYType.Originate && chartY.CalcYType == CalcYTypeOption.Average && newDR[chartY.FieldName] != DBNull.Value && resultCount.ContainsKey(pid))
                            {
                                int tempCount = resultCount[pid][chartY.FieldName];
                                newDR[chartY.FieldName] = Convert.ToDecimal(newDR[chartY.FieldName]) / tempCount;
                            }
                        }
                        newResultDT.Rows.Add(newDR);
                    }
                }

                // Detail rows are replaced by one row per parent, and detail rows that belong to
                // no group are dropped.
                resultDT = newResultDT;
            }
            #endregion

            if (Data.SeriesName.DisplayName && sourceDT != null)
            {
                // Maps each formatted source ID to its Name. ToDictionary throws if two IDs format
                // to the same string.
                var dictM = sourceDT.AsEnumerable().ToDictionary<DataRow, string, string>(r => CommonOperation.FormatedVal(r["ID"], Data.SeriesName.Format, fieldTypes[Data.SeriesName.FieldName]), r => r["Name"] == null ? "" : r["Name"].ToString());
                foreach (DataRow dr in resultDT.Rows)
                {
                    foreach (var kvp in xIDAndNameDict)
                    {
                        // A series value without a matching source ID shows its formatted ID in
                        // the name column instead.
                        var xvalstr = CommonOperation.FormatedVal(dr[kvp.Key], Data.SeriesName.Format, fieldTypes[Data.SeriesName.FieldName]);
                        if (dictM.ContainsKey(xvalstr))
                        {
                            dr[kvp.Value] = dictM[xvalstr];
                        }
                        else
                        {
                            dr[kvp.Value] = xvalstr;
                        }
                    }
                }
            }

            int colCount = resultDT.Columns.Count;

            //过滤非X轴、Y轴对应的字段
            var removeCols = new List<string>();
            // Marks fields that are not a FieldName of any X or Y measure, i.e. fields only
            // referenced inside expressions. They are removed once the expressions no longer need
            // them.
            for (int i = yfields.Count - 1; i >= 0; i--)
            {
                var isSXY = false;
                foreach (var sxy in Data.SXS)
                {
                    if (string.Equals(sxy.FieldName, yfields[i], StringComparison.OrdinalIgnoreCase))
                    {
                        isSXY = true;
                        break;
                    }
                }

                if (!isSXY)
                {
                    foreach (var sy in Data.YS)
                    {
                        if (string.Equals(sy.FieldName, yfields[i], StringComparison.OrdinalIgnoreCase))
                        {
                            isSXY = true;
                            break;
                        }
                    }
                    if (!isSXY)
                        removeCols.Add(yfields[i]);
                }
            }

            // Runs before unit scaling and column removal, so it sees the full result table.
            ProcessLastRecords(resultDT, result);

            // Scales the X-axis measures by their unit. Defined (target) measures are skipped here
            // because SetTargetValue scales them.
            foreach (var xy in Data.SXS)
            {
                if (xy.Unit != (int)ECoordinateUnit.Default && xy.YType != ChartYType.Defined)
                {
                    foreach (DataRow resultR in resultDT.Rows)
                    {
                        // Expression measures may have no FieldName, so their column is found by
                        // the expression text.
                        string exp = string.IsNullOrEmpty(xy.FieldName) ? xy.CellExpression : xy.FieldName;
                        if (!(resultR[exp] is DBNull))
                        {
                            // An expression column is rescaled once by wrapping its expression,
                            // e.g. "([A]+[B]) / 1000", and the break leaves the row loop. This
                            // only happens when a row with a non-null value exists.
                            if (!string.IsNullOrEmpty(resultDT.Columns[exp].Expression))
                            {
                                resultDT.Columns[exp].Expression = string.Format("({0}) / {1}", resultDT.Columns[exp].Expression, Unit(xy.Unit));
                                break;
                            }
                            // Plain columns are divided row by row. Example: with unit KB, 2500
                            // becomes 2.5.
                            resultR[exp] = Convert.ToDecimal(resultR[exp]) / Unit(xy.Unit);

                        }
                    }
                }
            }

            // Same unit scaling for the Y-axis measures.
            foreach (var xy in Data.YS)
            {
                if (xy.Unit != (int)ECoordinateUnit.Default && xy.YType != ChartYType.Defined)
                {
                    foreach (DataRow resultR in resultDT.Rows)
                    {
                        string exp = string.IsNullOrEmpty(xy.FieldName) ? xy.CellExpression : xy.FieldName;
                        if (!(resultR[exp] is DBNull))
                        {
                            if (!string.IsNullOrEmpty(resultDT.Columns[exp].Expression))
                            {
                                resultDT.Columns[exp].Expression = string.Format("({0}) / {1}", resultDT.Columns[exp].Expression, Unit(xy.Unit));
                                break;
                            }
                            resultR[exp] = Convert.ToDecimal(resultR[exp]) / Unit(xy.Unit);
                        }
                    }
                }
            }

            List<int> delCls = new List<int>();
            // Indices are collected from the highest down, so removing them in that order never
            // shifts an index still to be removed.
            for (int i = colCount - 1; i >= 0; i--)
            {
                var isDel = removeCols.Any(str => string.Equals(resultDT.Columns[i].ColumnName, str, StringComparison.OrdinalIgnoreCase));
                if (isDel)
                {
                    delCls.Add(i);
                }
            }

            if (delCls.Count > 0)
            {
                // The copy clears every Expression before rows are copied. Computed values are
                // then kept as plain data, and the columns those expressions referred to can be
                // removed.
                DataTable newresultDT = resultDT.Clone();
                foreach (DataColumn nrdc in newresultDT.Columns)
                {
                    nrdc.Expression = string.Empty;
                }
                for (int i = 0; i < resultDT.Rows.Count; i++)
                {
                    newresultDT.Rows.Add(resultDT.Rows[i].ItemArray);
                }

                foreach (var idx in delCls)
                {
                    newresultDT.Columns.RemoveAt(idx);
                }

                resultDT = newresultDT;
            }

            //赋值
            result.Data = resultDT;
            // Each pivot's result table is rebuilt below and registered here under its PivotValue
            // key.
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();

            foreach (var pp in _Pivots)
            {
                var pv = pp.PivotValue;
                var pvr = pp.PivotResult;
                pvr.AllData = true;

                //数据来源为数据源的透视值
                if (pp.Pivot.UseDataSource == (int)EUseDataSourceType.NO && pp.Pivot.IsFieldPivot == 0)
                {
                    DataTable dt = pvr.Table;

                    var allPDr = allPivotValues[pp.PivotName];
                    if (pp.Pivot.Sorts.Count > 0)
                    {
                        var localComparer = new DataRowCompareHelper(pp.Pivot.Sorts) { FieldTypesDict = fieldTypes };
                        allPDr.Sort(localComparer);
                    }
                    else
                    {
                        // Without configured sorts, values are sorted ascending by the pivot's own
                        // name.
                        var localComparer = new DataRowCompareHelper(new List<ChartSort>() { new ChartSort() { SortField = pp.PivotName, SortType = SortType.Value, SortDirection = "ASC" } }) { FieldTypesDict = fieldTypes };
                        allPDr.Sort(localComparer);
                    }

                    // String values are right-trimmed, matching the trimmed comparison used when
                    // the rows were collected.
                    List<object> distincts = allPDr.Select(dr =>
                    {
                        if (pp.Pivot.DataType == (int)DBDataType.String)
                        {
                            if (dr[pp.Pivot.FieldName] != null)
                            {
                                return dr[pp.Pivot.FieldName].ToString().TrimEnd();
                            }
                            return dr[pp.Pivot.FieldName];
                        }
                        return dr[pp.Pivot.FieldName];
                    }).ToList();
                    List<string> linkageVals = null;
                    // linkageVals stays null when linkage is off, so HasData is never set in that
                    // case.
                    if (needAnalyzeLinkage) pivotLinkedValues.TryGetValue(pp.Pivot.FieldName, out linkageVals);
                    var format = AnalyzeDateFormat(pp.Pivot.Format);//解决解析透视值时出现年月切换的问题
                    //是否显示全部
                    foreach (var d1 in distincts)
                    {
                        // val uses the pivot's own format for the linkage check, while the row's
                        // date cells use the format from AnalyzeDateFormat.
                        var val = CommonOperation.FormatedVal(d1, pp.Pivot.Format, (DBDataType)pp.Pivot.DataType);
                        DataRow newRow = dt.NewRow();
                        if (pp.Pivot.DataType == (int)DBDataType.DateTime)
                        {
                            newRow[0] = CommonOperation.FormatedVal(d1, format, (DBDataType)pp.Pivot.DataType);//解决解析透视值时出现年月切换的问题
                            newRow[1] = newRow[0];
                        }
                        else
                        {
                            newRow[0] = d1;
                            newRow[1] = d1;
                        }

                        if (pp.Pivot.DataType != (int)DBDataType.String)
                        {
                            // Empty or null non-string values are stored as "@null" in both cells.
                            if ((newRow[0] is DBNull) || newRow[0].ToString() == "")
                            {
                                newRow[0] = "@null";
                                newRow[1] = "@null";
                            }
                        }

                        if (needAnalyzeLinkage && linkageVals != null && IsTheValInSelectedList(val, linkageVals))
                        {
                            newRow["HasData"] = true;
                        }

                        dt.Rows.Add(newRow);
                    }
                }
                else if (needAnalyzeLinkage)//处理树状表
                {
                    // For tree or other data-source pivots, only linkage flags are set on the
                    // existing table.
                    DataTable dt = pvr.Table;
                    List<string> linkageVals;
                    pivotLinkedValues.TryGetValue(pp.Pivot.FieldName, out linkageVals);
                    if (linkageVals != null)
                    {
                        //树状表设置联动检查
                        if (pp.Pivot.UseDataSource == (int)EUseDataSourceType.YES && pp.Pivot.OptionMode == EOptionMode.TreeOption)
                        {
                            List<DataRow> linkageRows = new List<DataRow>();
                            //父节点
                            DataTable parentTab = dt.DefaultView.ToTable(true, new string[] { "PID" });
                            foreach (DataRow dr in dt.Rows)
                            {
                                string id = dr["ID"] is DBNull ? "" : dr["ID"].ToString();
                                // A row is a leaf when no row names its ID as PID. The ID is
                                // passed through InvaildCharReplaceInSQL before going into the
                                // Select filter string.
                                dr["IsEnd"] = parentTab.Select(string.Format("PID='{0}'", DatabaseProcessor.InvaildCharReplaceInSQL(id))).Length == 0;
                                //判断是否末级节点且符合条件
                                if ((bool)dr["IsEnd"] && IsTheValInSelectedList(id, linkageVals))
                                {
                                    dr["HasData"] = true;
                                    // Leaves with linked data are passed to DelaWithParentRow
                                    // together with linkageRows, which then decides HasData for
                                    // the non-leaf rows.
                                    DelaWithParentRow(dr, true, linkageRows);
                                }
                            }
                            dt.AcceptChanges();
                            //获取有联动标识的级别值
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Every non-leaf row's HasData is set from whether it ended up in
                                // linkageRows.
                                if (!(bool)dr["IsEnd"])
                                {
                                    if (linkageRows.Contains(dr)) dr["HasData"] = true;
                                    else dr["HasData"] = false;
                                }
                            }
                            dt.AcceptChanges();
                        }
                        else
                        {
                            // For flat tables, rows are flagged by their formatted ID against the
                            // linked values.
                            foreach (DataRow dr in dt.Rows)
                            {
                                string val = CommonOperation.FormatedVal(dr["ID"], pp.Pivot.Format, (DBDataType)pp.Pivot.DataType);
                                if (IsTheValInSelectedList(val, linkageVals))
                                {
                                    dr["HasData"] = true;
                                }
                            }
                        }

                    }

                }

                // When there are more rows than PivotValueMaxCount, a full copy is kept in
                // AllValueTable. It is made before the second DistinctPivotDataTable call, which
                // differs only in its fourth argument.
                if (pvr.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    pvr.AllValueTable = pvr.Table.Copy();
                    DistinctPivotDataTable(pvr.AllValueTable, pp.Pivot, pv.PValue, false, false);
                }

                DistinctPivotDataTable(pvr.Table, pp.Pivot, pv.PValue, true, false);

                result.PivotValues.Add(pv.PivotValue, pvr);
            }

            //使用元数据透视值排序
            foreach (var pi in _Pivots)
            {
                //数据来源为数据源的透视值

                if (pi.Pivot.UseDataSource == (int)EUseDataSourceType.YES)
                {
                    // Data-source pivots are re-sorted. The sorted rows are imported back into the
                    // same table instance, which result.PivotValues already references.
                    var table = SortPivotResult(pi.PivotResult.Table, pi.Pivot.Sorts, pi.PivotCaption);
                    pi.PivotResult.Table.Clear();

                    foreach (DataRow dr in table.Rows)
                    {
                        pi.PivotResult.Table.ImportRow(dr);
                    }
                }
            }

            //处理目标值
            List<string> autoMatchYs = new List<string>(); //无匹配字段，自动匹配的Y
            // Target measures keyed by field name; the first measure with a given name wins.
            Dictionary<string, ChartY> targetYs = new Dictionary<string, ChartY>();

            // Targets given as fixed numbers in CellExpression, keyed by field name.
            Dictionary<string, decimal> expressionTargetVals = new Dictionary<string, decimal>();
            decimal cell;
            foreach (var y in sXs)
            {
                if (y.YType == ChartYType.Defined)
                {
                    cell = 0.0M;
                    if (string.IsNullOrEmpty(y.CellExpression))
                    {
                        autoMatchYs.Add(y.FieldName);
                    }
                    else
                    {
                        // A CellExpression that does not parse leaves the target at 0.
                        decimal.TryParse(y.CellExpression, out cell);
                        // Add throws if two Defined measures share a FieldName and both carry an
                        // expression.
                        expressionTargetVals.Add(y.FieldName, cell);
                    }

                    if (!targetYs.ContainsKey(y.FieldName))
                    {
                        targetYs.Add(y.FieldName, y);
                    }
                }
            }

            foreach (var y in YSs)
            {
                if (y.YType == ChartYType.Defined)
                {
                    cell = 0.0M;
                    if (string.IsNullOrEmpty(y.CellExpression))
                    {
                        autoMatchYs.Add(y.FieldName);
                    }
                    else
                    {
                        decimal.TryParse(y.CellExpression, out cell);
                        expressionTargetVals.Add(y.FieldName, cell);
                    }

                    if (!targetYs.ContainsKey(y.FieldName))
                    {
                        targetYs.Add(y.FieldName, y);
                    }
                }
            }
            // Auto-matched targets need target data; without rows those measures get no target
            // value.
            if (autoMatchYs.Count > 0 && TargetData != null && TargetData.Rows.Count > 0)
            {
                // In preview the match fields come from the pivots; otherwise they come from the
                // stored '+'-separated list, with empty parts dropped.
                string[] matchFields = Args.IsPreview ? CreateMacthFields() : Data.TargetY.TargetYMatchFields.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < matchFields.Length; i++)
                {
                    matchFields[i] = StringProcessor.DataColumnNameRemoveWrapper(matchFields[i]);
                }

                List<PivotInfo> fieldPivots = new List<PivotInfo>();
                foreach (var mf in matchFields)
                {
                    // Receives the pivots found so far along with the field name; only non-null
                    // results are used as match pivots.
                    var pi = GetPivotInfoByField(mf, fieldPivots);
                    if (pi != null)
                    {
                        fieldPivots.Add(pi);
                    }
                }

                Dictionary<string, DBDataType> tfieldTypes = new Dictionary<string, DBDataType>();

                GetPivotFieldTypes(fieldPivots, tfieldTypes);

                //目标数据计算
                CustomizableChartItem.TargetDataComputer tContent = new CustomizableChartItem.TargetDataComputer(TargetData, new List<ChartX>(), fieldPivots, autoMatchYs, tfieldTypes);
                var pvs = GetPivotSelectedValue();

                // pvs has one entry per pivot, so with no pivots no auto-matched target values are
                // set.
                if (pvs.Count > 0)
                {
                    var tresult = tContent.GetTargetData(pvs, targetYs);
                    result.ScatterTargetData = new Dictionary<string, decimal>();

                    foreach (var r in tresult)
                    {
                        SetTargetValue(result, targetYs, r);
                    }
                }
            }
            //表达式情况，直接赋值
            if (expressionTargetVals.Count > 0)
            {
                // Created here when no auto-matched targets were set.
                if (result.ScatterTargetData == null)
                {
                    result.ScatterTargetData = new Dictionary<string, decimal>();
                }

                foreach (var r in expressionTargetVals)
                {
                    SetTargetValue(result, targetYs, r);
                }
            }
        }

        /// <summary>
        /// Stores one target value after unit scaling. Example: 5000 with unit MB becomes 0.005. A
        /// key without a Defined measure is stored as 0, and Add throws if the key is already
        /// present.
        /// </summary>
        private void SetTargetValue(ChartResultData result, Dictionary<string, ChartY> targetYs, KeyValuePair<string, decimal> kvp)
        {
            var val = 0.0M;
            if (targetYs.ContainsKey(kvp.Key))
            {
                if (targetYs[kvp.Key].Unit != (int)ECoordinateUnit.Default)
                {
                    val = kvp.Value / Unit(targetYs[kvp.Key].Unit);
                }
                else
                {
                    val = kvp.Value;
                }
            }
            result.ScatterTargetData.Add(kvp.Key, val);

        }
        /// <summary>
        /// Converts a unit code into its divisor: KB is 1000, MB is 1000000 and GB is 1000000000,
        /// which still fits in int. Default and any unknown code give 1.
        /// </summary>
        public int Unit(int unit)
        {
            switch (unit)
            {
                case ((int)ECoordinateUnit.Default):
                    return 1;
                case ((int)ECoordinateUnit.KB):
                    return 1000;
                case ((int)ECoordinateUnit.MB):
                    return 1000 * 1000;
                case ((int)ECoordinateUnit.GB):
                    return 1000 * 1000 * 1000;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Counts how many of the given values occur in xField of resultDT, each checked with a
        /// Select filter string. It returns 1 instead of 0 when the list is empty or nothing
        /// matches.
        /// </summary>
        private int GetSeriesCountInResult(DataTable resultDT, List<string> list, string xField)
        {
            if (list.Count == 0)
                return 1;
            int count = 0;
            foreach (var s in list)
            {
                if (resultDT.Select(string.Format("{0}='{1}'", xField, s)).Length != 0) count++;
            }
            if (count == 0) return 1;
            return count;
        }

        /// <summary>
        /// Builds the target match fields from the pivots: FieldName for non-field pivots and
        /// TargetFieldName otherwise. Null Pivots gives an empty array.
        /// </summary>
        protected override string[] CreateMacthFields()
        {
            List<string> refFieds = new List<string>();
            if (Data.Pivots != null)
            {
                foreach (ChartPivotStructure p in Data.Pivots)
                {
                    StringProcessor.AddInListWhetherNotIn(refFieds, p.IsFieldPivot == 0 ? p.FieldName : p.TargetFieldName, false);
                }
            }
            return refFieds.ToArray();
        }



        /// <summary>
        /// Returns each pivot's selected values, converted to the pivot's type and formatted. Field
        /// pivots are keyed by TargetFieldName and others by FieldName; two pivots with the same
        /// key make Add throw.
        /// </summary>
        private Dictionary<string, List<string>> GetPivotSelectedValue()
        {
            Dictionary<string, List<string>> pvs = new Dictionary<string, List<string>>();
            List<string> valuelist;
            string val;
            foreach (var pp in _Pivots)
            {
                valuelist = new List<string>();
                foreach (string pv in pp.PivotValue.PValue)
                {
                    val = GetFormatedVal(pv, (DBDataType)pp.Pivot.DataType, pp.Pivot.Format);
                    valuelist.Add(val);
                }
                pvs.Add(pp.Pivot.IsFieldPivot == 0 ? pp.Pivot.FieldName : pp.Pivot.TargetFieldName, valuelist);
            }
            return pvs;
        }

        /// <summary>
        /// Converts first so the value is formatted as its real type, not as the raw string.
        /// </summary>
        private string GetFormatedVal(object val, DBDataType typ, string format)
        {
            return CommonOperation.FormatedVal(ConvertValToSpecialType(val, typ), format, typ);
        }


        /// <summary>
        /// Adds into tdr every result row whose formatted series value equals (ignoring case) one
        /// of the children, or the parent key when there are no children. A child listed twice
        /// would add the same row twice.
        /// </summary>
        private void AddDetailRowToTotalRow(DataRow tdr, DataTable resultDT, ChartX x, KeyValuePair<string, List<string>> ckvp, List<string> yfields, List<string> yexpressions, Dictionary<string, DBDataType> fieldType, Dictionary<string, Dictionary<string, int>> dicCounts, List<ChartY> ys)
        {
            string val;
            foreach (DataRow dr in resultDT.Rows)
            {
                val = CommonOperation.FormatedVal(dr[x.FieldName], x.Format, fieldType[x.FieldName]);
                if (ckvp.Value.Count > 0)
                {
                    foreach (var str in ckvp.Value)
                    {
                        if (string.Equals(val, str, StringComparison.OrdinalIgnoreCase))
                        {
                            CopyDataRowToNew(dr, tdr, yfields, yexpressions, x.FieldName, dicCounts, ys);
                        }
                    }
                }
                else
                {
                    if (string.Equals(val, ckvp.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        CopyDataRowToNew(dr, tdr, yfields, yexpressions, x.FieldName, dicCounts, ys);
                    }
                }
            }
        }

        /// <summary>
        /// Accumulates each plain Y field into newDR, averaging only for Originate measures with
        /// Average. It uses the first measure whose FieldName equals the field exactly, case
        /// included. Expression columns are always summed without weighting.
        /// </summary>
        private void CopyDataRowToNew(DataRow dr, DataRow newDR, List<string> yfields, List<string> yexpressions, string xfield, Dictionary<string, Dictionary<string, int>> dicCounts, List<ChartY> ys)
        {
            foreach (var str in yfields)
            {
                bool needAvg = false;
                foreach (var it in ys)
                {
                    if (it.FieldName == str)
                    {
                        needAvg = it.YType == ChartYType.Originate && it.CalcYType == CalcYTypeOption.Average;
                        break;
                    }
                }
                AddYValues(newDR, dr, str, xfield, dicCounts, needAvg);
            }
            foreach (var exp in yexpressions)
            {
                AddYValues(newDR, dr, exp, xfield, null, false);
            }

        }


        /// <summary>
        /// Adds dr's value into tdr. A null, DBNull or unparsable total counts as 0, and so does an
        /// unparsable detail value. For averaged fields the detail value is multiplied by its row
        /// count, and that count is added to dicCounts under tdr's series string for the later
        /// division. Example: a total of 20 plus a value of 4 with count 3 gives 32.
        /// </summary>
        private void AddYValues(DataRow tdr, DataRow dr, string yfield, string xfield, Dictionary<string, Dictionary<string, int>> dicCounts, bool needAvg)
        {
            decimal val;
            if (tdr[yfield] == null || tdr[yfield] is DBNull)
            {
                val = 0.0M;
            }
            else
            {
                decimal.TryParse(tdr[yfield].ToString(), out val);
            }

            decimal tval;
            decimal.TryParse(dr[yfield].ToString(), out tval);

            if (needAvg)
            {
                string pid = tdr[xfield].ToString();
                // Reads the detail row's count through its "_"+value key, as built by IsTheRowInX.
                // First throws if DTStructure has no field with this exact name.
                int tempCount = dicCounts["_" + CommonOperation.FormatedVal(dr[xfield], Data.SeriesName.Format, DTStructure.Fields.First(f => f.FieldName == xfield).FieldDataType)][yfield];
                if (dicCounts.ContainsKey(pid))
                {
                    if (dicCounts[pid].ContainsKey(yfield))
                    {
                        dicCounts[pid][yfield] = dicCounts[pid][yfield] + tempCount;
                    }
                    else
                    {
                        dicCounts[pid].Add(yfield, tempCount);
                    }
                }
                else
                {
                    var kvp = new Dictionary<string, int>() { { yfield, tempCount } };
                    dicCounts.Add(pid, kvp);
                }

                val = val + tval * tempCount;
                tdr[yfield] = val;
            }
            else
            {
                val = val + tval;
                tdr[yfield] = val;
            }
        }

        /// <summary>
        /// Writes one row per series key. resultDict always has the same keys as xvalues, because
        /// both are added together for each passing row. Null sums are skipped, leaving the cell
        /// DBNull.
        /// </summary>
        private void FillResultDataTable(DataTable resultDT, Dictionary<string, Dictionary<string, object>> xvalues, Dictionary<string, Dictionary<string, object>> resultDict)
        {
            DataRow dr;
            foreach (var xkvp in xvalues)
            {
                dr = resultDT.NewRow();
                foreach (var kvp in xkvp.Value)
                {
                    dr[kvp.Key] = kvp.Value;
                }

                foreach (var kvp in resultDict[xkvp.Key])
                {
                    if (kvp.Value != null)
                    {
                        dr[kvp.Key] = kvp.Value;
                    }
                }
                resultDT.Rows.Add(dr);
            }
        }
        /// <summary>
        /// 建结果表的Key字段
        /// </summary>
        /// <param name="resultDT"></param>
        private void ConstructResultDTByKey(DataTable resultDT, string field)
        {
            // Column name and caption are both the field name, typed as string.
            DataColumn col = new DataColumn()
            {
                ColumnName = field,
                Caption = field,
                DataType = typeof(string)
            };
            resultDT.Columns.Add(col);
        }

        /// <summary>
        /// Adds one typed column per series field. For a data-source series that shows names, it
        /// also adds a string column with a new GUID as its name, recorded in xIDAndNameDict for
        /// the name fill-in.
        /// </summary>
        private void ConstructResultDTByX(DataTable resultDT, List<ChartX> seriesNameList, Dictionary<string, string> xIDAndNameDict, Dictionary<string, DBDataType> fieldTypes)
        {
            DataColumn col;
            foreach (var x in seriesNameList)
            {
                col = new DataColumn()
                {
                    Caption = x.Caption,
                    ColumnName = x.FieldName,
                    DataType = GenerateSameDataType(fieldTypes[x.FieldName]),
                    AllowDBNull = true
                };
                resultDT.Columns.Add(col);

                //解决将X轴设为上卷字段后添加的series上卷相关字段
                if (x.UseDataSource == (int)EUseDataSourceType.YES && x.DisplayName)
                {
                    // The ID column's caption becomes KeyCaption when the ID is displayed;
                    // otherwise it becomes a fresh GUID.
                    col.Caption = !x.DisplayID ? Guid.NewGuid().ToString() : x.KeyCaption;
                    col = new DataColumn()
                    {
                        Caption = x.Caption,
                        ColumnName = Guid.NewGuid().ToString(),
                        DataType = typeof(string),
                        AllowDBNull = true
                    };
                    resultDT.Columns.Add(col);
                    if (!xIDAndNameDict.ContainsKey(x.FieldName))
                    {
                        xIDAndNameDict.Add(x.FieldName, col.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one column per field or expression. The caption comes from the matching measure, or
        /// from the field itself when no measure matches.
        /// </summary>
        private void ConstructResultDTByY(DataTable resultDT, List<string> yfields, bool isExpression, Dictionary<string, DBDataType> fieldTypes)
        {
            DataColumn col;
            ChartY foundY;
            List<ChartY> ys = new List<ChartY>();
            ys.AddRange(Data.SXS);
            ys.AddRange(Data.YS);
            foreach (var f in yfields)
            {
                col = new DataColumn();
                var temp = f;
                col.ColumnName = f;
                foundY = GetChartYByField(f, ys);
                if (foundY == null)
                {
                    foreach (var item in fieldTypes)
                    {
                        if (item.Key.Equals(temp, StringComparison.OrdinalIgnoreCase))
                        {
                            temp = item.Key;
                        }
                    }
                    col.Caption = f;
                }
                else
                {
                    col.Caption = foundY.Caption;
                }



                // Expression columns are decimal, with their formula produced by
                // FICUtility.AnalyzeExpression.
                if (isExpression)
                {
                    col.DataType = typeof(decimal);
                    col.Expression = FICUtility.AnalyzeExpression(f);
                }
                else
                {
                    // Looks the type up by exact name. This works for fields taken from
                    // expressions because AnalyzeYExpressionToYField already set their case to
                    // match the fieldTypes key.
                    col.DataType = GenerateSameDataType(fieldTypes[f]);
                }


                col.AllowDBNull = true;
                resultDT.Columns.Add(col);
            }
        }

        /// <summary>
        /// 根据ColumnName查找
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private ChartY GetChartYByField(string field, List<ChartY> list)
        {
            ChartY foundY = null;
            // Returns the first measure whose FieldName or CellExpression equals the field,
            // ignoring case; otherwise it returns null.
            foreach (var sxy in list)
            {
                if (string.Equals(field, sxy.FieldName, StringComparison.OrdinalIgnoreCase) || string.Equals(field, sxy.CellExpression, StringComparison.OrdinalIgnoreCase))
                {
                    foundY = sxy;
                    break;
                }
            }
            return foundY;
        }

        /// <summary>
        /// Maps a data type to its .NET column type: Double becomes decimal, and any unlisted type
        /// becomes string.
        /// </summary>
        private Type GenerateSameDataType(DBDataType typ)
        {
            switch (typ)
            {
                case DBDataType.Boolean:
                    return typeof(bool);
                case DBDataType.DateTime:
                    return typeof(DateTime);
                case DBDataType.Double:
                    return typeof(decimal);
                case DBDataType.Guid:
                    return typeof(Guid);
                case DBDataType.Int:
                    return typeof(int);
                case DBDataType.String:
                    return typeof(string);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Keeps the X values of the first row seen for a key; later rows with the same key change
        /// nothing.
        /// </summary>
        private void AddDataRowValuesInXValues(string key, DataRow dr, List<ChartX> seriesNameList, Dictionary<string, Dictionary<string, object>> xvalues)
        {
            if (!xvalues.ContainsKey(key))
            {
                Dictionary<string, object> xs = new Dictionary<string, object>();
                foreach (var x in seriesNameList)
                {
                    xs.Add(x.FieldName, dr[x.FieldName]);
                }

                xvalues.Add(key, xs);
            }
        }

        /// <summary>
        /// For each pivot list, appends the row only if no stored row has the same formatted,
        /// right-trimmed value (ignoring case). Each list ends up with one representative row per
        /// distinct value.
        /// </summary>
        private void AddDataRowValuesInPivotValues(DataRow dr, Dictionary<string, List<DataRow>> availablePivotValues, Dictionary<string, ChartPivotStructure> pivotsDict,
            Dictionary<string, DBDataType> fieldTypes)
        {
            string val;
            string dd;
            ChartPivotStructure cp;
            bool isFind;
            foreach (var p in availablePivotValues)
            {
                cp = pivotsDict[p.Key];
                val = CommonOperation.FormatedVal(dr[p.Key], cp.Format, fieldTypes[p.Key]).TrimEnd();
                isFind = false;
                foreach (var d in p.Value)
                {
                    dd = CommonOperation.FormatedVal(d[p.Key], cp.Format, fieldTypes[p.Key]).TrimEnd();
                    if (string.Equals(val, dd, StringComparison.OrdinalIgnoreCase))
                    {
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                {
                    p.Value.Add(dr);
                }
            }
        }
        /// <summary>
        /// Accumulates one row into the per-key sums, row counts and distinct-value counts. A key
        /// seen for the first time gets each field's value as its sum, a count of 1 and a distinct
        /// count of 1.
        /// </summary>
        private void AddDataRowValuesInResultDictionary(string key, DataRow dr, List<string> yfields, Dictionary<string, Dictionary<string, object>> resultDict, Dictionary<string, Dictionary<string, int>> resultCount, Dictionary<string, Dictionary<string, Dictionary<object, int>>> dicDistinctCount)
        {
            Dictionary<string, object> newRow;
            Dictionary<string, int> ycount;
            Dictionary<string, Dictionary<object, int>> valInfo;
            // All three dictionaries gain a key together, so they either all contain it or none
            // do.
            if (resultDict.TryGetValue(key, out newRow) && resultCount.TryGetValue(key, out ycount) && dicDistinctCount.TryGetValue(key, out valInfo))
            {
                decimal val;
                foreach (var f in yfields)
                {
                    // Any exception skips the rest of that field for this row: for example, a
                    // failed conversion leaves the sum and count unchanged.
                    try
                    {
                        val = Convert.ToDecimal(newRow[f]);//将分组值转换为解密的double类型的值
                        var tempVal = dr[f];
                        val = val + FICUtility.ConvertToDecimal(dr[f], 0);//将数据集中的值转换为解密的double类型的值
                        newRow[f] = val;
                        ycount[f] = ycount[f] + 1;
                        if (valInfo.ContainsKey(f))
                        {
                            if (valInfo[f].ContainsKey(tempVal))
                            {
                                valInfo[f][tempVal] = valInfo[f][tempVal] + 1;
                            }
                            else
                            {
                                valInfo[f].Add(tempVal, 1);
                            }

                        }

                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // The first row for a key; a value that cannot be converted is stored as 0.
                newRow = new Dictionary<string, object>();
                ycount = new Dictionary<string, int>();
                var valCount = new Dictionary<string, Dictionary<object, int>>();
                foreach (var f in yfields)
                {
                    var tempVal = dr[f];
                    newRow.Add(f, FICUtility.ConvertToDecimal(tempVal, 0));
                    ycount.Add(f, 1);
                    if (valCount.ContainsKey(f))
                    {
                        if (valCount[f].ContainsKey(tempVal))
                        {
                            valCount[f][tempVal] = valCount[f][tempVal] + 1;
                        }
                        else
                        {
                            valCount[f].Add(tempVal, 1);
                        }
                    }
                    else
                    {
                        Dictionary<object, int> distinctCount = new Dictionary<object, int>();
                        distinctCount.Add(tempVal, 1);
                        valCount.Add(f, distinctCount);
                    }
                }
                resultDict.Add(key, newRow);
                resultCount.Add(key, ycount);
                dicDistinctCount.Add(key, valCount);
            }
        }

        /// <summary>
        /// Builds the row key by appending "_" and the formatted value of each series field, e.g.
        /// "_North" for one field. At the first value not in the selected list it returns false
        /// with an empty key.
        /// </summary>
        private bool IsTheRowInX(Dictionary<string, List<string>> series, List<ChartX> seriesX, Dictionary<string, DBDataType> fieldTypes, DataRow dr, out string key)
        {
            bool matchSeries = true;
            key = "";
            string field, xVal;
            foreach (var x in seriesX)
            {
                field = x.FieldName;
                xVal = CommonOperation.FormatedVal(dr[field], x.Format, fieldTypes[field]);
                if (IsTheValInSelectedList(xVal, series[field]))
                {
                    key = key + "_" + xVal;
                }
                else
                {
                    matchSeries = false;
                    break;
                }
            }

            if (!matchSeries)
            {
                key = "";
            }

            return matchSeries;
        }

        private bool IsTheRowInPivot(Dictionary<string, List<string>> selectedPivotValues, Dictionary<string, ChartPivotStructure> pivotsDict, DataRow dr, Dictionary<string, List<string>> pivotLinkedValues, bool IsPivotLinkage)
        {
            bool ismatch = true;
            object dd;
            string val;
            bool isFind;
            ChartPivotStructure cp;
            List<string> tList;
            foreach (var pp in selectedPivotValues)
            {
                dd = dr[pp.Key];
                cp = pivotsDict[pp.Key];
                val = CommonOperation.FormatedVal(dd, cp.Format, (DBDataType)cp.DataType);
                isFind = IsTheValInSelectedList(val, pp.Value);
                if (isFind && cp.NotShowALL == 1)
                {
                    foreach (var dd1 in pp.Value)
                    {
                        if (string.Equals(dd1, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            isFind = false;
                            break;
                        }
                    }
                }

                if (!isFind)
                {
                    ismatch = false;
                    break;
                }
            }

            // With linkage on, each pivot records the value of this row when the row passes every
            // other pivot's selection, whether or not it passes its own.
            if (IsPivotLinkage)
            {
                //存储符合条件
                foreach (var pp in selectedPivotValues)
                {
                    dd = dr[pp.Key];
                    cp = pivotsDict[pp.Key];
                    bool chart = false;
                    if (!ismatch)
                    {
                        // count starts with the pivot itself, then adds each other pivot that
                        // matches. Example with pivots A and B, where a row fails A but passes B:
                        // for A the count is 2 of 2, so A's value is recorded; for B the count is
                        // 1, so nothing is recorded.
                        int count = 0;
                        var tmpKey = pp.Key;
                        foreach (var pp2 in selectedPivotValues)
                        {
                            if (pp2.Key.Equals(tmpKey))
                            {
                                count++;
                                continue;
                            }
                            var cp2 = pivotsDict[pp2.Key];
                            val = CommonOperation.FormatedVal(dr[pp2.Key], cp2.Format, (DBDataType)cp2.DataType);
                            var isFind2 = IsTheValInSelectedList(val, pp2.Value);
                            if (isFind2 && cp2.NotShowALL == 1)
                            {
                                foreach (var dd1 in pp2.Value)
                                {
                                    if (string.Equals(dd1, "@all", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isFind2 = false;
                                        break;
                                    }
                                }
                            }


                            if (isFind2)
                            {
                                count++;
                            }
                        }

                        if (count.Equals(selectedPivotValues.Keys.Count))
                        {
                            chart = true;
                        }
                    }

                    // Each pivot's recorded values are kept without duplicates and later set
                    // HasData on its value table.
                    if (chart || ismatch)
                    {
                        val = CommonOperation.FormatedVal(dd, cp.Format, (DBDataType)cp.DataType);

                        if (pivotLinkedValues.TryGetValue(pp.Key, out tList))
                        {
                            if (!tList.Contains(val)) tList.Add(val);
                        }
                        else
                        {
                            tList = new List<string>();
                            if (!tList.Contains(val)) tList.Add(val);
                            pivotLinkedValues.Add(pp.Key, tList);
                        }
                    }
                }
            }


            return ismatch;
        }

        /// <summary>
        /// Maps each non-field pivot's FieldName to its structure. Two pivots with the same field
        /// make Add throw.
        /// </summary>
        private void GetChartPivotDictionary(Dictionary<string, ChartPivotStructure> pivotsDict)
        {
            ChartPivotStructure cp;
            foreach (var p in _Pivots)
            {
                if (p.Pivot.IsFieldPivot != 1)
                {
                    cp = GetChartPivotStructureByField(p.Pivot.FieldName);
                    pivotsDict.Add(p.Pivot.FieldName, cp);
                }
            }
        }


        /// <summary>
        /// Copies every field type of DTStructure. Duplicate field names make Add throw.
        /// </summary>
        private void GetXAndPivotFieldType(Dictionary<string, DBDataType> fieldTypes)
        {
            foreach (var f in DTStructure.Fields)
            {
                fieldTypes.Add(f.FieldName, f.FieldDataType);
            }
        }

        private List<string> GetSelectedValuesFromPivotSetting(PivotInfo pi)
        {
            var selectedValues = new List<string>();
            foreach (var name in pi.PivotValue.PivotValue.PValue)
            {
                if (name == null || string.Equals(name.ToString(), "@all", StringComparison.OrdinalIgnoreCase))
                {
                    selectedValues.Clear();
                    selectedValues.Add("@all");
                    break;
                }
                string val;
                if (pi.PivotValue.Values != null)
                {
                    foreach (var name1 in pi.PivotValue.Values)
                    {
                        val = CommonOperation.FormatedVal(name1, pi.Pivot.Format, (DBDataType)pi.Pivot.DataType);
                        if (!selectedValues.Contains(val))
                        {
                            selectedValues.Add(val);
                        }
                    }
                }
                else
                {
                    val = CommonOperation.FormatedVal(name, pi.Pivot.Format, (DBDataType)pi.Pivot.DataType);
                    if (!selectedValues.Contains(val))
                    {
                        selectedValues.Add(val);
                    }
                }

            }
            return selectedValues;
        }

        private void AnalyzeYExpressionToYField(List<ChartY> yss, List<string> yfields, List<string> yexpressions, Dictionary<string, DBDataType> fieldTypes)
        {
            //匹配"[...]"格式的字符串，其中...为ColumnName，
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\[[^\[\]]+\]");
            // An Originate measure contributes its field name; an Expression measure contributes
            // its text plus every bracketed name in it. Example: "[Sales]/[Qty]" adds the
            // expression, Sales and Qty.
            foreach (var chartY in yss)
            {
                //只是字段名
                if (chartY.YType == ChartYType.Originate)
                {
                    if (!Contains(yfields, chartY.FieldName))
                    {
                        yfields.Add(chartY.FieldName);
                    }
                }
                else if (chartY.YType == ChartYType.Expression)
                {
                    //expression多态，最外层用（）
                    System.Text.RegularExpressions.MatchCollection matchedc = reg.Matches(chartY.CellExpression);

                    //记录表达式到表达式列表
                    if (!Contains(yexpressions, chartY.CellExpression))
                    {
                        yexpressions.Add(chartY.CellExpression);
                    }
                    string field;
                    foreach (System.Text.RegularExpressions.Match ma in matchedc)
                    {
                        if (!string.IsNullOrEmpty(ma.Value))
                        {
                            field = ma.Value.Replace("[", "").Replace("]", "");
                            // Changes the name's case to the matching fieldTypes key, so later
                            // exact lookups find it. If several keys match ignoring case, the last
                            // one wins.
                            foreach (var item in fieldTypes)
                            {
                                if (item.Key.Equals(field, StringComparison.OrdinalIgnoreCase))
                                {
                                    field = item.Key;
                                }
                            }
                            //记录字段到字段列表
                            if (!Contains(yfields, field))
                            {
                                yfields.Add(field);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive membership test, used to keep yfields and yexpressions free of
        /// duplicates.
        /// </summary>
        private bool Contains(List<string> yfields, string y)
        {
            bool find = false;
            foreach (var s in yfields)
            {
                if (string.Equals(s, y, StringComparison.OrdinalIgnoreCase))
                {
                    find = true;
                    break;
                }
            }
            return find;
        }

        #endregion
    }
}
