/*
 * Computes what a gauge chart shows: one aggregated or computed Y value, the distinct value list
 * of each pivot, and the scale bounds, segment thresholds and colors. DoCalculate first runs
 * SelfDoCalculate, which filters the rows of ResultData by the selected pivot values and any
 * custom filter, sums the Y columns into a one-row "result" table and rebuilds result.PivotValues.
 * DoCalculate then maps each pivot to a PivotFieldFilterCreator keyed by its target caption and
 * passes the target-Y table to Get. Get narrows that table to one row per combination of selected
 * values, built by GetAll into the shared lstFilter field. When a combination has no exact row,
 * GetRowFilterWrapper retries with more and more columns set to the "@*" wildcard, using CombClass
 * to pick which columns to relax.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data;

using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

using FI.FIC.DataProviders.DataSource;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;

using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Models;
using FI.FIC.Models.Chart;
using System;


namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Gauge chart item built on CustomizableChartItem. It reads the base class state Data, Args,
    /// ResultData, _Pivots, _pivotsFromDataTable, PivotValues and FCustomerFilter, and writes its
    /// output into the ChartResultData passed to DoCalculate.
    /// </summary>
    class GaugeChartItem : CustomizableChartItem
    {
        /// <summary>
        /// Column names whose per-row values are summed for the Y value. The positions in this list
        /// match the slots of colSumValue in SelfDoCalculate. For a computed Y it holds each
        /// referenced field once; otherwise it holds the plain field name. It is filled by
        /// SelfDoCalculate and never cleared in this class.
        /// </summary>
        private readonly List<string> colsInExpress = new List<string>();
        public GaugeChartItem(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure Data) : base(Data) { }


        /// <summary>
        /// The order of the steps matters. SelfDoCalculate rebuilds result.PivotValues, and the
        /// loop below reads those entries to build the scale filters, so it must run first. The
        /// final loop then trims the pivot tables that SelfDoCalculate filled.
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {
            SelfDoCalculate(result);
            var pfList = new Dictionary<string, PivotFieldFilterCreator>();
            // The target table is cached on Args, so only the first calculation queries
            // ChartManager. Later calls reuse the same DataTable, including any columns renamed
            // below.
            if (this.Args.TargetYData == null)
            {
                this.Args.TargetYData = ChartManager.GetTargetData(this.Data.IID,
                    FICUtility.DefaultLanguageCode); // 非Dynamic目标y轴数据取一次
            }
            var tagCol = default(DataColumn);
            // Each pivot is matched to its entry in result.PivotValues by comparing the
            // lower-cased string forms of the two IIDs. pfList.Add throws if two pivots share a
            // TargetCaption.
            foreach (var info in this._Pivots)
            {
                foreach (var kv in result.PivotValues)
                {
                    if (kv.Key.PivotIID.ToString().ToLower() == info.Pivot.IID.ToString().ToLower())
                    {
                        var filter = new PivotFieldFilterCreator
                        {
                            AllValues = kv.Value.Table,
                            CurrentValue = kv.Key.PValue,
                        };
                        // A non-field pivot (IsFieldPivot 0) filters the target table on its
                        // FieldName column; a field pivot filters on its TargetFieldName column.
                        if (info.Pivot.IsFieldPivot == 0)
                        {
                            filter.FieldName = info.Pivot.FieldName;
                            pfList.Add(info.Pivot.TargetCaption, filter);
                            tagCol = this.Args.TargetYData.Columns[info.Pivot.FieldName];
                        }
                        else
                        {
                            filter.FieldName = info.Pivot.TargetFieldName;
                            pfList.Add(info.Pivot.TargetCaption, filter);
                            tagCol = this.Args.TargetYData.Columns[info.Pivot.TargetFieldName];
                        }
                        // A missing column leaves the filter in pfList but skips the rename.
                        // Because the cached table keeps the rename, a later call looks up the old
                        // name, may get null and skips the rename again.
                        if (tagCol == null) break;
                        // The target column is renamed to the caption so that the pfList keys,
                        // which GetAll turns into filter column names and Get reads with row[col],
                        // match the column names of TargetYData.
                        tagCol.ColumnName = info.Pivot.TargetCaption;
                        break;
                    }
                }
            }
            // Get returns null when no target row survives the filtering, so GaugeScaleValue can
            // be null.
            result.GaugeScaleValue = Get(this.Args.TargetYData, pfList, this.Data.GaugeValueSetting);
            // A value table with more rows than FICParams.PivotValueMaxCount first gets a full
            // copy in AllValueTable, processed with the fourth argument false. The visible table
            // is then processed with that argument true.
            foreach (var info in this._Pivots)
            {
                var cpv = info.PivotValue;
                var rv = info.PivotResult;
                if (rv.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    rv.AllValueTable = rv.Table.Copy();
                    DistinctPivotDataTable(rv.AllValueTable, info.Pivot, cpv.PValue, false, false);
                }
                DistinctPivotDataTable(rv.Table, info.Pivot, cpv.PValue, true, false);
            }
        }

        /// <summary>
        /// Builds the dynamic target data for a gauge. The entity must be a Gauge, or the cast
        /// throws. The x expression is the "+"-joined pivot field names, and the field list is
        /// ScaleMinValue, one SegmentSign column per color boundary, then ScaleMaxValue. Guid.Empty
        /// is passed as the id.
        /// </summary>
        public DataTable GetTargetData(ChartItem entity)
        {
            var gentity = (Gauge)entity;
            var targetXValue = CreateDynamicX(gentity);
            List<string> targetFields = CreateDynamicFields(gentity.GaugeValueSetting);
            return DynamicYDataOP.GetGaugeDynamicData(gentity, Guid.Empty, targetXValue, targetFields);
        }


        /// <summary>
        /// Joins the field names of the pivots with "+", in pivot order. For example, pivots on
        /// Region then Year give "Region+Year"; a single pivot gives its name alone, and no pivots
        /// give an empty string.
        /// </summary>
        private string CreateDynamicX(Gauge tempEntity)
        {
            var targetXValue = "";
            foreach (ChartPivotStructure p in tempEntity.Pivots)
            {
                if (string.IsNullOrEmpty(targetXValue))
                {
                    targetXValue = p.FieldName;
                }
                else
                {
                    targetXValue = targetXValue + "+" + p.FieldName;
                }
            }
            return targetXValue;
        }

        private DataTable GetScaleTable()
        {
            return null;
        }

        #region 源头数据计算
        /// <summary>
        /// Does one pass over ResultData. Each row adds its pivot values to the distinct lists in
        /// pDict, and under linkage also to pDictLinkage. The row is then tested against the
        /// selected pivot values and the custom filter, and a passing row adds its Y columns to
        /// colSumValue. At the last row the sums are turned into the final Y values. The method
        /// then builds result.Data, fills and sorts each pivot's value table, and, under linkage,
        /// hands the linked lists to ProcessPivotLinkage.
        /// </summary>
        private void SelfDoCalculate(ChartResultData result)
        {
            var dicColsType = new Dictionary<string, string>();
            // Only the first Y definition is used, so YS must hold at least one element.
            var ycol = this.Data.YS[0];
            var calcuy = new calcuY(ycol);
            // For a computed Y, every referenced field is summed separately, and duplicates are
            // skipped so that each column is summed once.
            if (calcuy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.COMPUTED)
            {
                foreach (var reffield in calcuy.RefFields)
                {
                    if (!this.colsInExpress.Contains(reffield))
                        this.colsInExpress.Add(reffield);
                }
            }
            else
            {
                this.colsInExpress.Add(calcuy.FieldName);
            }


            #region 结果集
            // A computed Y gets one slot per entry of colsInExpress, in the same order; any other
            // Y type gets a single slot.
            var colSumValue = calcuy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.COMPUTED ? new object[colsInExpress.Count] : new object[] { 0 };  //初值必须为int，否则当结果集为空返回的初值为：0.0
            if (calcuy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.COMPUTED)
                for (var i = 0; i < colsInExpress.Count; i++)
                    colSumValue[i] = 0;
            else
                colSumValue[0] = 0;


            #endregion

            #region 分组集
            // Linkage needs at least two pivots, because with one pivot there is nothing for
            // another pivot to narrow.
            var pLinkage = this.Data.PivotLinkage && this.Data.Pivots != null && this.Data.Pivots.Count > 1;//是否联动,当维度个数>1时才联动
            // With linkage, only the non-field pivots of _Pivots take part. Without it, the base
            // class list _pivotsFromDataTable is used. Index i of _pivots, pDict and pvtLen always
            // refers to the same pivot.
            var _pivots = pLinkage ? this._Pivots.Where(pinfo => pinfo.Pivot.IsFieldPivot == 0).ToList() : this._pivotsFromDataTable;
            var pvtCount = _pivots.Count;
            int[] pvtLen = new int[pvtCount];
            // pDict[i] maps a lower-cased pivot value to an array holding the row's sort-field
            // values followed by the display value; pvtLen[i] is the number of sort fields. For
            // example, with two sort fields each array has length 3 and the display value sits at
            // index 2.
            var pDict = new Dictionary<string, object[]>[pvtCount];
            for (var i = 0; i < pvtCount; i++)
            {
                pDict[i] = new Dictionary<string, object[]>();
                pvtLen[i] = _pivots[i].Pivot.Sorts.Count;
            }

            // pDictLinkage has the same shape but holds only the values from rows that pass the
            // cross-pivot check below. It is only allocated and used when pLinkage is true.
            Dictionary<string, object[]>[] pDictLinkage = null;
            if (pLinkage)
            {
                pDictLinkage = new Dictionary<string, object[]>[pvtCount];
                for (var i = 0; i < pvtCount; i++)
                {
                    pDictLinkage[i] = new Dictionary<string, object[]>();
                }
            }
            #endregion

            // Each result column is classified as decimal, datetime or string by its CLR type name
            // and stored under its lower-cased column name. Every later lookup lower-cases the
            // name first. Two column names that differ only in case would make Add throw.
            for (var i = 0; i < this.ResultData.Columns.Count; i++)
            {
                var aTypeStr = this.ResultData.Columns[i].DataType.Name.ToLower();//只出现过int64\int32\datetime\decimal\double，默认string
                switch (aTypeStr)
                {
                    case "double":
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "single":
                    case "decimal":
                        dicColsType.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "decimal");
                        break;
                    case "datetime":
                        dicColsType.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    default:
                        dicColsType.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }

            #region 查询并处理
            // tmpDict counts how often each value of the first Y column occurs, for COUNTBYYVALUE.
            // countForY counts the rows that passed both filters.
            var tmpDict = new Dictionary<object, int>();
            var countForY = 0;
            foreach (DataRow row in this.ResultData.Rows)
            {
                object value;
                string pivotvalue;
                //获取维度分组集
                for (var index = 0; index < pvtCount; index++)
                {
                    var pinfo = _pivots[index];
                    // DBNull becomes an empty string and trailing spaces are trimmed. Keys are
                    // lower-cased, so "ABC" and "abc" become one entry that keeps whichever
                    // spelling was seen first.
                    pivotvalue = row[pinfo.PivotName] is DBNull ? "" : row[pinfo.PivotName].ToString().TrimEnd();
                    if (!pDict[index].ContainsKey(pivotvalue.ToLower()))
                    {
                        object[] vals;
                        // A pivot that uses a data source, or has no sort fields, stores only the
                        // display value, so its array has length 1.
                        if (pinfo.Pivot.UseDataSource == 1 || pvtLen[index] == 0)
                        {
                            vals = new object[1];
                            vals[0] = pivotvalue;
                        }
                        else
                        {
                            vals = new object[pvtLen[index] + 1];
                            for (int pvtindex = 0; pvtindex < pvtLen[index]; pvtindex++)
                            {
                                vals[pvtindex] = row[pinfo.Pivot.Sorts[pvtindex].SortField] is DBNull ? "" : row[pinfo.Pivot.Sorts[pvtindex].SortField].ToString().TrimEnd();
                            }
                            vals[pvtLen[index]] = pivotvalue;
                        }
                        pDict[index].Add(pivotvalue.ToLower(), vals);
                    }
                }

                //联动用多维过滤条件集
                if (pLinkage)
                {
                    // A row adds to pivot index's linked list only if every pivot accepts it. A
                    // pivot accepts when it shares that pivot's field, has an empty field, has
                    // "@all" as its first selected value, or has a selected value that matches the
                    // row.
                    var pass = false;
                    for (var index = 0; index < pvtCount; index++)
                    {
                        pass = false;
                        var validationPassTrueCount = 0;
                        var validationPassFlag = false;
                        string colVTxt = string.Empty;
                        foreach (var kv in _pivots)
                        {
                            colVTxt = kv.Pivot.FieldName;
                            // A pivot never filters its own value list, so a pivot with the same
                            // field always counts as passed.
                            if (colVTxt == _pivots[index].Pivot.FieldName)//字段一致
                            {
                                validationPassTrueCount++;
                            }
                            else if (colVTxt == "" || (kv.PivotValue.PValue.Count > 0 && string.Equals(kv.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase)))
                            {
                                validationPassTrueCount++;
                            }
                            else
                            {
                                value = row[colVTxt];
                                validationPassFlag = false;
                                // A DBNull cell turns into an empty string through ToString, so it
                                // can only match a selected "" or "@null".
                                var va = value == null ? "" : value.ToString().TrimEnd();
                                foreach (var pvValue in kv.PivotValue.PValue)
                                {
                                    // For a datetime column, both sides are parsed and compared at
                                    // whole-second precision. A selected value that is not a date
                                    // makes Convert.ToDateTime throw.
                                    if (dicColsType[colVTxt.ToLower()] == "datetime")
                                    {
                                        //字段为DateTime类型，无秒格式化后再比较
                                        if (string.IsNullOrEmpty(va))
                                        {
                                            if (pvValue == "" || pvValue == "@null")
                                            {
                                                validationPassFlag = true;
                                                break;
                                            }
                                        }
                                        if ((pvValue != "" && pvValue != "@null" && !string.IsNullOrEmpty(va) && !string.IsNullOrEmpty(pvValue) && Convert.ToDateTime(va).ToString("yyyy-MM-dd HH:mm:ss") == Convert.ToDateTime(pvValue).ToString("yyyy-MM-dd HH:mm:ss")))
                                        {
                                            validationPassFlag = true;
                                            break;
                                        }
                                    }
                                    else if (dicColsType[colVTxt.ToLower()] == "decimal")
                                    {
                                        //字段为decimal类型
                                        if (string.IsNullOrEmpty(va))
                                        {
                                            if (pvValue == "" || pvValue == "@null")
                                            {
                                                validationPassFlag = true;
                                                break;
                                            }
                                        }
                                        // For a decimal column the comparison is numeric, so a
                                        // selection of "1.0" matches a cell holding 1.
                                        if ((pvValue != "" && pvValue != "@null" && !string.IsNullOrEmpty(va) && !string.IsNullOrEmpty(pvValue) && Convert.ToDecimal(va) == Convert.ToDecimal(pvValue)))
                                        {
                                            validationPassFlag = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //字段为其他类型
                                        if (pvValue.Equals(va, StringComparison.OrdinalIgnoreCase))
                                        {
                                            validationPassFlag = true;
                                            break;
                                        }
                                    }
                                }
                                if (validationPassFlag)
                                {
                                    validationPassTrueCount++;
                                }
                            }
                        }
                        // The row passes only when every pivot accepted it. For example, with 3
                        // pivots and one rejecting, the count is 2, not 3, and the value is not
                        // added.
                        if (validationPassTrueCount.Equals(_pivots.Count))
                        {
                            pass = true;
                        }
                        if (pass)
                        {
                            var pinfo = _pivots[index];
                            // Datetime values are normalized to seconds before they become keys,
                            // so cells that differ only in their text form share one entry.
                            pivotvalue = row[pinfo.Pivot.FieldName] is DBNull ? "" : row[pinfo.PivotName].ToString().TrimEnd();
                            if (!string.IsNullOrEmpty(pivotvalue) && dicColsType[pinfo.Pivot.FieldName.ToLower()] == "datetime")
                            {
                                //维度字段是DateTime类型，无秒格式化后再添加至dict
                                pivotvalue = Convert.ToDateTime(pivotvalue).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (!pDictLinkage[index].ContainsKey(pivotvalue.ToLower()))
                            {
                                object[] vals;
                                if (pinfo.Pivot.UseDataSource == 1 || pvtLen[index] == 0)
                                {
                                    vals = new object[1];
                                    vals[0] = pivotvalue;
                                }
                                else
                                {
                                    vals = new object[pvtLen[index] + 1];
                                    for (int pvtindex = 0; pvtindex < pvtLen[index]; pvtindex++)
                                    {
                                        vals[pvtindex] = row[pinfo.Pivot.Sorts[pvtindex].SortField] == DBNull.Value ? "" : row[pinfo.Pivot.Sorts[pvtindex].SortField].ToString().TrimEnd();
                                    }
                                    vals[pvtLen[index]] = pivotvalue;
                                }
                                pDictLinkage[index].Add(pivotvalue.ToLower(), vals);
                            }
                        }
                    }
                }

                //过滤
                var passRow = true;
                // The selection filter works per condition: any one selected value must match
                // (OR), and every condition must be met (AND). The first failing condition stops
                // the loop.
                foreach (var condition in this.PivotValues)
                {
                    var colKey = condition.Pivot.FieldName.ToLower();
                    value = row[colKey];
                    var validation = value == null ? "" : value.ToString().TrimEnd();
                    bool pass = false;
                    // When NotShowALL is 1, an "@all" entry is skipped instead of accepting the
                    // row, so a selection of only "@all" rejects every row.
                    bool passNull = condition.Pivot.NotShowALL == 1;
                    for (var i = 0; i < condition.Count; i++)
                    {
                        pivotvalue = condition.GetValue(i);
                        if (string.Equals(pivotvalue, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            if (passNull) continue;
                            pass = true;
                            break;
                        }
                        switch (dicColsType[colKey])
                        {
                            case "datetime":
                                // For a datetime column, an empty or "@null" selection matches
                                // only DBNull. Otherwise the dates are compared by day, or by the
                                // pivot's Format when one is set; for example, with a year-month
                                // format, two timestamps in the same month match.
                                if (string.IsNullOrEmpty(pivotvalue) || pivotvalue == "@null")
                                    if (value is DBNull)
                                    {
                                        pass = true;
                                        // This break only leaves the switch; the pass check after
                                        // the switch then leaves the loop over the selected
                                        // values.
                                        break;
                                    }
                                if (string.IsNullOrEmpty(pivotvalue) || pivotvalue == "@null" || value is DBNull)
                                {
                                    pass = false;
                                    break;
                                }
                                if (string.IsNullOrEmpty(condition.Pivot.Format))
                                {
                                    pass = Convert.ToDateTime(pivotvalue).ToString("yyyy-MM-dd") == Convert.ToDateTime(value).ToString("yyyy-MM-dd");
                                }
                                else
                                {
                                    pass = Convert.ToDateTime(pivotvalue).ToString(condition.Pivot.Format) == Convert.ToDateTime(value).ToString(condition.Pivot.Format);
                                }
                                break;
                            case "decimal":
                                // For a decimal column, an empty selection is treated as "@null",
                                // which matches only a DBNull cell.
                                if (string.IsNullOrEmpty(pivotvalue))
                                {
                                    pivotvalue = "@null";
                                }
                                if (pivotvalue.ToLower() == "@null")
                                {
                                    pass = value is DBNull;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(pivotvalue))
                                    {
                                        decimal sNegativeDecimal = new decimal(-1, -1, -1, true, 0);
                                        pivotvalue = sNegativeDecimal.ToString();
                                    }
                                    // A DBNull cell is replaced by a fixed negative decimal built
                                    // from constructor parts, so that Convert.ToDecimal does not
                                    // receive DBNull. The cell can then only equal a selection of
                                    // that same value.
                                    if (value is DBNull)
                                    {
                                        decimal sNegativeDecimal = new decimal(-1, -1, -1, true, 0);
                                        value = sNegativeDecimal.ToString();
                                    }
                                    pass = Convert.ToDecimal(value) == Convert.ToDecimal(pivotvalue);
                                }
                                break;
                            default:
                                if (pivotvalue.Equals(validation, StringComparison.OrdinalIgnoreCase))
                                {
                                    pass = true;
                                }
                                break;
                        }
                        if (pass)
                            break;
                    }

                    passRow = passRow & pass;
                    if (!passRow)
                        break;
                }

                if (passRow)
                {
                    // The custom filter is checked only for rows that already passed the pivot
                    // conditions. A null filter accepts every row.
                    passRow = this.FCustomerFilter == null || DataCompareHelper.IsValid(row, this.FCustomerFilter);
                }

                //结果
                var isLast = this.ResultData.Rows.IndexOf(row) == (this.ResultData.Rows.Count - 1);
                // A rejected row is skipped, except for the last row: it must still reach the
                // final aggregation call below. When ResultData is empty the loop never runs, so
                // the aggregation is never called and every slot stays at integer 0.
                if (!passRow && !isLast)
                    continue;
                if (passRow)
                {
                    countForY++;
                    #region  增加数值

                    //增加数值              
                    for (var i = 0; i < colsInExpress.Count; i++)
                    {
                        // DBNull adds 0 to the sum but is counted under "" for COUNTBYYVALUE. For
                        // example, cells 5, null and 5 give a sum of 10 and tmpDict {5: 2, "": 1}.
                        value = row[this.colsInExpress[i]];
                        var countByYValueCountY = value == DBNull.Value ? "" : value;
                        value = value == DBNull.Value ? 0 : value;
                        colSumValue[i] = Convert.ToDecimal(colSumValue[i]) + Convert.ToDecimal(value);
                        //按计算谓语更新Dict
                        if (calcuy.Y.CalcYType == FI.FIC.Contracts.DataObjects.BaseObject.CalcYTypeOption.COUNTBYYVALUE && i == 0)
                        {
                            if (tmpDict.ContainsKey(countByYValueCountY))
                                tmpDict[countByYValueCountY] += 1;
                            else
                                tmpDict.Add(countByYValueCountY, 1);
                        }
                    }
                    #endregion
                }

                if (isLast)
                {
                    // CalcYHelper receives the sums, their count, the number of passed rows, the Y
                    // definition and the value counts. The result table below reads colSumValue,
                    // so it uses whatever that call leaves in those slots.
                    CalcYHelper.CalcAllYValueWtihCalcYTypeOptionForGauge(colSumValue, colSumValue.Length, countForY, calcuy, tmpDict);
                }
            }

            #endregion

            #region 更新result
            // result.Data always ends up as a single row with one column named "result".
            var tb = new DataTable();
            if (calcuy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.AGGREGATION)
            {
                // An aggregation Y stores slot 0 directly.
                tb.Columns.Add("result", typeof(decimal));
                tb.LoadDataRow(new object[] { colSumValue[0] }, true);
            }
            else
            {
                // A computed Y loads each summed column, then adds a DataTable expression column
                // built from FICUtility.AnalyzeExpression(calcuy.Express). For example, an
                // expression a/b with sums a=10 and b=4 evaluates to 2.5.
                foreach (var c in colsInExpress)
                {
                    tb.Columns.Add(c, typeof(decimal));
                }

                tb.LoadDataRow(colSumValue, true);
                tb.Columns.Add(calcuy.FieldName, typeof(decimal)).Expression = FICUtility.AnalyzeExpression(calcuy.Express);
                // The expression value is copied into a plain column, because DataTable will not
                // remove columns that an expression still references. Adding the field name's hash
                // code keeps the new column name from clashing with existing ones.
                var col = "result" + calcuy.FieldName.GetHashCode();
                tb.Columns.Add(col, typeof(decimal));
                tb.Rows[0][col] = tb.Rows[0][calcuy.FieldName];
                // Columns are removed from the second-to-last down to index 0. The expression
                // column is removed before the columns it refers to, and each removal leaves the
                // lower indices valid, so only the copied value remains.
                for (var i = tb.Columns.Count - 2; i >= 0; i--)
                {
                    tb.Columns.RemoveAt(i);
                }
                tb.Columns[0].ColumnName = "result";
            }

            // result.PivotValues is rebuilt from scratch here, and DoCalculate matches its filters
            // against these entries. pivotIndex is the position in _pivots, pDict and pvtLen for
            // the current _Pivots entry. It advances only for pivots whose table is filled here,
            // or for non-field pivots under linkage.
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            var pivotIndex = 0;
            for (var index = 0; index < this._Pivots.Count; index++)
            {
                var pinfo = this._Pivots[index];
                var cpv = pinfo.PivotValue;
                var pvalue = pinfo.PivotResult;
                pvalue.AllData = true;	//gauge直接取的源头查询结果，所以AllData设为true

                var orderedPDict = new List<KeyValuePair<string, object[]>>();
                // Only pivots without a data source and without field mode get their distinct
                // values sorted and written to their table here. Pivots that use a data source are
                // sorted later by SortPivotResult.
                if (pinfo.Pivot.UseDataSource == 0 && pinfo.Pivot.IsFieldPivot == 0)
                {
                    //根据值集、ORDER BY以及Format进行排序,并向DataTable中填充值
                    var isAsc = new bool[_pivots[pivotIndex].Pivot.Sorts.Count + 1];
                    var arrFieldType = new string[_pivots[pivotIndex].Pivot.Sorts.Count + 1];
                    for (int pvtindex = 0; pvtindex <= pvtLen[pivotIndex]; pvtindex++)
                    {
                        string tmpDicName;
                        if (pvtindex < pvtLen[pivotIndex])
                        {
                            isAsc[pvtindex] = !_pivots[pivotIndex].Pivot.Sorts[pvtindex].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                            tmpDicName = _pivots[pivotIndex].Pivot.Sorts[pvtindex].SortField;
                        }
                        else
                        {
                            isAsc[pvtindex] = true;
                            tmpDicName = _pivots[pivotIndex].Pivot.FieldName;
                        }
                        // The same type mapping as dicColsType, applied here to each sort column
                        // and to the pivot column.
                        var aTypeStr = this.ResultData.Columns[tmpDicName].DataType.Name.ToLower();//只出现过int64\int32\datetime\decimal\double，默认string

                        switch (aTypeStr)
                        {
                            case "double":
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                            case "single":
                            case "decimal":
                                arrFieldType[pvtindex] = "decimal";
                                break;
                            case "datetime":
                                arrFieldType[pvtindex] = "datetime";
                                break;
                            default:
                                arrFieldType[pvtindex] = "string";
                                break;
                        }
                    }
                    var aT =
                        pvalue.Table;
                    orderedPDict = pDict[pivotIndex].ToList();
                    // With no sort fields, entries are compared by the display value, always
                    // ascending. Otherwise the sort fields are compared in order, "desc" fields
                    // are inverted, and the first difference decides; the display value is not
                    // used as a tiebreaker. Empty decimals count as 0, so "", "3" and "-1" sort as
                    // -1, "", 3. Dates compare as second-precision strings, and text compares
                    // ignoring case.
                    orderedPDict.Sort((A, B) =>
                    {
                        int res = 0;
                        object value;
                        if (pvtLen[pivotIndex] == 0)
                        {
                            if (arrFieldType[0] == "decimal")
                            {
                                string aV1 = A.Value[0] == null || A.Value[0] is DBNull ? "0" : A.Value[0].ToString();
                                if (aV1 == "")
                                {
                                    aV1 = "0";
                                }
                                value = Convert.ToDecimal(aV1);
                                var aV2 = B.Value[0] == null || B.Value[0] is DBNull ? "0" : B.Value[0].ToString();
                                if (aV2 == "")
                                {
                                    aV2 = "0";
                                }
                                var aValue = Convert.ToDecimal(aV2);
                                if ((decimal)value == aValue)
                                {
                                    res = 0;
                                }
                                else if ((decimal)value < aValue)
                                {
                                    res = -1;
                                }
                                else
                                {
                                    res = 1;
                                }
                            }
                            else if (arrFieldType[0] == "datetime")
                            {
                                value = A.Value[0] == null || A.Value[0] is DBNull || A.Value[0].ToString() == "" ? "" : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                var aValue = B.Value[0] == null || B.Value[0] is DBNull || B.Value[0].ToString() == "" ? "" : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                res = string.Compare(value.ToString(), aValue.ToString(), true);

                            }
                            else
                            {
                                value = A.Value[0] == null || A.Value[0] is DBNull ? "" : A.Value[0].ToString();
                                var aValue = B.Value[0] == null || B.Value[0] is DBNull ? "" : B.Value[0].ToString();
                                res = string.Compare((string)value, aValue, true);
                            }
                        }
                        else
                        {
                            for (int pvtindex = 0; pvtindex < pvtLen[pivotIndex]; pvtindex++)
                            {

                                if (arrFieldType[pvtindex] == "decimal")
                                {
                                    string aV1 = A.Value[pvtindex] == null || A.Value[pvtindex] is DBNull ? "0" : A.Value[pvtindex].ToString();
                                    if (aV1 == "")
                                    {
                                        aV1 = "0";
                                    }
                                    value = Convert.ToDecimal(aV1);
                                    var aV2 = B.Value[pvtindex] == null || B.Value[pvtindex] is DBNull ? "0" : B.Value[pvtindex].ToString();
                                    if (aV2 == "")
                                    {
                                        aV2 = "0";
                                    }
                                    var aValue = Convert.ToDecimal(aV2);
                                    if ((decimal)value == aValue)
                                    {
                                        res = 0;
                                    }
                                    else if ((decimal)value < aValue)
                                    {
                                        res = -1;
                                    }
                                    else
                                    {
                                        res = 1;
                                    }
                                }
                                else if (arrFieldType[pvtindex] == "datetime")
                                {
                                    value = A.Value[pvtindex] == null || A.Value[pvtindex] is DBNull || A.Value[pvtindex].ToString() == "" ? "" : Convert.ToDateTime(A.Value[pvtindex]).ToString("yyyy-MM-dd HH:mm:ss");
                                    var aValue = B.Value[pvtindex] == null || B.Value[pvtindex] is DBNull || B.Value[pvtindex].ToString() == "" ? "" : Convert.ToDateTime(B.Value[pvtindex]).ToString("yyyy-MM-dd HH:mm:ss");
                                    res = string.Compare(value.ToString(), aValue.ToString(), true);

                                }
                                else
                                {
                                    value = A.Value[pvtindex] == null || A.Value[pvtindex] is DBNull ? "" : A.Value[pvtindex].ToString();
                                    var aValue = B.Value[pvtindex] == null || B.Value[pvtindex] is DBNull ? "" : B.Value[pvtindex].ToString();
                                    res = string.Compare((string)value, aValue, true);
                                }

                                if (!isAsc[pvtindex])
                                    res *= -1;
                                if (res != 0)
                                    break;
                            }
                        }
                        return res;
                    });

                    //向DataTable中填充值
                    for (var pvtindex = 0; pvtindex < orderedPDict.Count; pvtindex++)
                    {
                        // Each distinct display value fills the first two columns, and the next
                        // two are left null, so the pivot table is expected to have exactly four
                        // columns. An empty value of a non-string field becomes "@null", the same
                        // token the row filters above accept for null cells.
                        var row1 = aT.LoadDataRow(new object[] { orderedPDict[pvtindex].Value[pvtLen[pivotIndex]], orderedPDict[pvtindex].Value[pvtLen[pivotIndex]], null, null }, true);
                        if (dicColsType[pinfo.Pivot.FieldName.ToLower()] != "string")
                        {
                            if (row1[0] is DBNull || row1[0].ToString() == "")
                            {
                                row1[0] = "@null";
                                row1[1] = "@null";
                                row1.AcceptChanges();
                            }
                        }
                    }

                    aT.AcceptChanges();
                    pivotIndex++;
                }
                else if (pinfo.Pivot.IsFieldPivot == 0 && pLinkage)
                {
                    pivotIndex++;
                }
                result.PivotValues.Add(cpv.PivotValue, pvalue);
            }
            // A non-zero Unit divides the result; for example, a Unit of 1000 turns 2500 into 2.5.
            // A null result becomes 0.
            if (calcuy.Unit != 0)
            {
                foreach (DataRow row1 in tb.Rows)
                {
                    if (row1[0] is DBNull || row1[0] == null)
                        row1[0] = 0;
                    else
                        row1[0] = Convert.ToDecimal(row1[0]) / calcuy.Unit;

                }
            }
            result.Data = tb;
            #endregion

            #region 将结果格式化到pivotvalue
            // Pivots that use a data source are sorted by SortPivotResult and then refilled in
            // place. The same table object already stored in result.PivotValues therefore sees the
            // new order.
            for (var index = 0; index < this._Pivots.Count; index++)
            {
                var pinfo = this._Pivots[index];
                if (pinfo.Pivot.UseDataSource == 1)
                {
                    var T = SortPivotResult(pinfo.PivotResult.Table, pinfo.Pivot.Sorts, pinfo.PivotCaption);
                    pinfo.PivotResult.Table.Clear();
                    foreach (System.Data.DataRow row1 in T.Rows)
                    {
                        pinfo.PivotResult.Table.ImportRow(row1);
                    }
                }
            }
            #endregion

            if (pLinkage)
            {
                ProcessPivotLinkage(_pivots, pDictLinkage);
            }



        }


        #endregion

        /// <summary>
        /// The cell value in the target table that stands for any value of a pivot. It is matched
        /// by FindDefaultScaleRow and substituted into the filters when exact matches fail.
        /// </summary>
        private const string _myWildcard = "@*";
        /// <summary>
        /// Output list of GetAll. GetRowFilter replaces it on every call, and it holds one
        /// column-to-value dictionary per combination of selected pivot values.
        /// </summary>
        private List<Dictionary<string, string>> lstFilter;

        /// <summary>
        /// Computes the gauge scale from the target table. It filters the table down to the
        /// matching rows, accumulates each scale column (ScaleMinValue, the SegmentSign columns and
        /// ScaleMaxValue) according to the value type, and returns the bounds, segment thresholds
        /// and colors. It returns null when no row matches.
        /// </summary>
        internal GaugeResult Get(DataTable table, IDictionary<string, PivotFieldFilterCreator> pivots,
            GaugeValueSetting GaugeValueSetting)
        {
            GaugeResult result;
            // The default scale row is the first row. For the Last type it is the row whose pivot
            // columns all hold the wildcard, if there is one.
            DataRow defaultScaleRow = null;
            if (table.Rows.Count > 0)
            {
                defaultScaleRow = table.Rows[0];
            }
            if (GaugeValueSetting.GuageValueType == GuageScaleValueType.Last && table.Rows.Count > 0)
            {
                defaultScaleRow = FindDefaultScaleRow(table);
            }
            var filterTable = GetRowFilterWrapper(table, pivots);
            // With the Totally compute type, a row that is not the "@all" row for a pivot whose
            // selection is "@all" has its values multiplied by the number of distinct values of
            // that field. For example, two such pivots with 3 and 4 distinct values give a factor
            // of 12. row[col] works because DoCalculate renamed the columns to the captions.
            var factor = 1;
            if (filterTable.Rows.Count > 0)
            {
                result = new GaugeResult();
                var fields = CreateDynamicFields(GaugeValueSetting);
                var segmentIndex = new List<decimal>();
                var tmpScale = new Dictionary<string, decimal>();
                foreach (DataRow row in filterTable.Rows)
                {
                    factor = 1;
                    if (GaugeValueSetting.ComputeType == GaugeScaleComputeType.Totally)
                    {
                        foreach (var col in pivots.Keys)
                        {
                            if (pivots[col].CurrentValue !=
                                null && pivots[col].CurrentValue.Count > 0 &&
                                pivots[col].CurrentValue[0].Equals("@all",
                                StringComparison.CurrentCultureIgnoreCase) &&
                                !row[col].ToString().Equals("@all", StringComparison.CurrentCultureIgnoreCase))
                            {
                                factor *= GetRowCount(pivots[col].FieldName);
                            }
                        }
                    }
                    var tmpValue = decimal.Zero;
                    foreach (var item in fields)
                    {
                        // A DBNull cell contributes zero, and the factor is applied before
                        // accumulating.
                        tmpValue = row[item] is DBNull ? decimal.Zero : Convert.ToDecimal(row[item]) * factor;
                        switch (GaugeValueSetting.GuageValueType)
                        {
                            // Default and Average add the values up. Average divides later by the
                            // number of matched rows.
                            case GuageScaleValueType.Default:
                            case GuageScaleValueType.Average:
                                if (!tmpScale.ContainsKey(item))
                                {
                                    tmpScale.Add(item, 0);
                                }
                                tmpScale[item] = Convert.ToDecimal(tmpScale[item]) + tmpValue;
                                break;
                            case GuageScaleValueType.Max:
                                if (!tmpScale.ContainsKey(item))
                                {
                                    tmpScale.Add(item, tmpValue);
                                }
                                if (tmpValue > tmpScale[item])
                                {
                                    tmpScale[item] = tmpValue;
                                }
                                break;
                            case GuageScaleValueType.Min:
                                if (!tmpScale.ContainsKey(item))
                                {
                                    tmpScale.Add(item, tmpValue);
                                }
                                if (tmpValue < tmpScale[item])
                                {
                                    tmpScale[item] = tmpValue;
                                }
                                break;
                            // Last ignores the filtered row and takes the default scale row's
                            // value. The loop then stops after the first filtered row.
                            case GuageScaleValueType.Last:
                                if (table.Rows.Count > 0 && defaultScaleRow != null)
                                {
                                    tmpScale[item] = Convert.ToDecimal(defaultScaleRow[item]);
                                }
                                break;
                            default:
                                tmpScale[item] = Convert.ToDecimal(tmpScale[item]) + tmpValue;
                                break;
                        }
                    }
                    if (GaugeValueSetting.GuageValueType == GuageScaleValueType.Last)
                    {
                        break;
                    }
                }
                // Segment thresholds follow the order of the fields, which is SegmentSign_1,
                // SegmentSign_2 and so on. For example, two rows with SegmentSign_1 values 40 and
                // 60 give 50 under Average and 100 under Default.
                foreach (var kv in tmpScale)
                {
                    if (!string.Equals(kv.Key, "ScaleMaxValue", StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(kv.Key, "ScaleMinValue", StringComparison.OrdinalIgnoreCase))
                    {
                        if (GaugeValueSetting.GuageValueType == GuageScaleValueType.Average)
                        {
                            segmentIndex.Add(kv.Value / filterTable.Rows.Count);
                        }
                        else
                        {
                            segmentIndex.Add(kv.Value);
                        }
                    }
                }
                if (GaugeValueSetting.GuageValueType == GuageScaleValueType.Average)
                {
                    // Both bound keys are present, because CreateDynamicFields always includes
                    // them and at least one row was processed.
                    result.MaxValue = Convert.ToDecimal(tmpScale["ScaleMaxValue"]) / filterTable.Rows.Count;
                    result.MinValue = Convert.ToDecimal(tmpScale["ScaleMinValue"]) / filterTable.Rows.Count;
                }
                else
                {
                    result.MaxValue = Convert.ToDecimal(tmpScale["ScaleMaxValue"]);
                    result.MinValue = Convert.ToDecimal(tmpScale["ScaleMinValue"]);
                }
                result.SegmentValue = segmentIndex.ToArray();
                result.Colors = GaugeValueSetting.Colors.ToArray();
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Expects the pivot columns to come before ScaleMinValue, and returns the first row whose
        /// leading columns all hold "@*". A single row, a ScaleMinValue at index 0, a missing
        /// ScaleMinValue (IndexOf gives -1, so no row qualifies) or no wildcard row all lead to the
        /// first row.
        /// </summary>
        private DataRow FindDefaultScaleRow(DataTable dt)
        {
            if (dt.Rows.Count == 1)
                return dt.Rows[0];

            int startIndex = dt.Columns.IndexOf("ScaleMinValue");
            if (startIndex == 0)
            {
                return dt.Rows[0];
            }
            foreach (DataRow dr in dt.Rows)
            {
                var isDefault = false;
                for (int i = 0; i < startIndex; i++)
                {
                    isDefault = dr[i].ToString() == _myWildcard;
                    if (!isDefault)
                        break;
                }
                if (isDefault)
                    return dr;
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// Counts the distinct values of a column of ResultData after mapping DBNull to "" and
        /// trimming trailing spaces, so "A" and "A " count once. An empty table gives 1, so the
        /// factor in Get never becomes 0.
        /// </summary>
        private int GetRowCount(string fieldName)
        {
            var result = 1;
            var distinctTable = this.ResultData.DefaultView.ToTable(true, new[] { fieldName });
            string aTxt;
            var values = new List<string>();
            foreach (DataRow row in distinctTable.Rows)
            {
                aTxt = row[0] == DBNull.Value ? "" : Convert.ToString(row[0]).TrimEnd();
                if (!values.Contains(aTxt))
                {
                    values.Add(aTxt);
                }
            }
            if (values.Count > 0)
            {
                result = values.Count;
            }
            return result;
        }

        /// <summary>
        /// Lists the scale column names: ScaleMinValue, one SegmentSign per color boundary, then
        /// ScaleMaxValue. For example, 3 colors give ScaleMinValue, SegmentSign_1, SegmentSign_2,
        /// ScaleMaxValue. A null setting, or one with at most one color, gives only the two bounds.
        /// </summary>
        public List<string> CreateDynamicFields(GaugeValueSetting GaugeValueSetting)
        {
            var result = new List<string>();
            var index = 0;
            result.Add("ScaleMinValue");
            if (GaugeValueSetting != null)
            {
                index = 1;
                for (int i = 0; i < GaugeValueSetting.Colors.Count - 1; i++)
                {
                    result.Add("SegmentSign_" + index.ToString());
                    index++;
                }
            }

            result.Add("ScaleMaxValue");
            return result;
        }

        /// <summary>
        /// Returns at most one row per combination of selected values. It tries the exact match
        /// first, then relaxes columns to the wildcard, starting with one column and going up to
        /// all but one, and finally tries all columns as wildcards. With no combinations it returns
        /// a full copy of the table, so no filtering happens. The RowFilter of table.DefaultView
        /// stays set to the last filter tried.
        /// </summary>
        private DataTable GetRowFilterWrapper(DataTable table, IDictionary<string, PivotFieldFilterCreator> pivots)
        {
            var result = table.Clone();
            result.Rows.Clear();

            var listRowFilter = GetRowFilter(pivots);
            if (listRowFilter.Count <= 0)
                return table.Copy();

            var filter = "";
            var found = false;
            foreach (var dicFilter in listRowFilter)
            {
                filter = "";
                found = false;

                filter = GetRowFilter(dicFilter, 0, null);
                table.DefaultView.RowFilter = filter;
                if (table.DefaultView.Count > 0)
                {
                    result.Rows.Add(table.DefaultView[0].Row.ItemArray);
                }
                else
                {
                    var dicFilterCount = dicFilter.Count;
                    var arrFilterOrigin = new int[dicFilterCount];
                    for (var i = 0; i < arrFilterOrigin.Length; i++)
                    {
                        arrFilterOrigin[i] = i;
                    }
                    // matchCount is the number of columns replaced by the wildcard. For example,
                    // with three columns, each single column is relaxed in turn ([1,0,0], [0,1,0],
                    // [0,0,1]), then each pair; the first filter that finds a row wins.
                    for (var matchCount = 1; matchCount < dicFilterCount; matchCount++)
                    {
                        var comb = new CombClass(arrFilterOrigin);
                        var result1 = comb.caculate(matchCount);
                        foreach (var arrFilter in result1)
                        {
                            filter = GetRowFilter(dicFilter, 1, arrFilter);
                            table.DefaultView.RowFilter = filter;
                            if (table.DefaultView.Count > 0)
                            {
                                result.Rows.Add(table.DefaultView[0].Row.ItemArray);
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                    if (!found)
                    {
                        filter = GetRowFilter(dicFilter, 2, null);
                        table.DefaultView.RowFilter = filter;
                        if (table.DefaultView.Count > 0)
                        {
                            result.Rows.Add(table.DefaultView[0].Row.ItemArray);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a DataView filter such as "[a]='x' and [b]='@*'". filterType 0 uses every value,
        /// 1 uses the wildcard where arrFilter has a 1, and 2 uses the wildcard everywhere. The
        /// arrFilter positions follow the dictionary's enumeration order, and keys and values are
        /// used as GetAll prepared them.
        /// </summary>
        private string GetRowFilter(Dictionary<string, string> dicFilter, int filterType, int[] arrFilter)
        {
            var ls = new List<string>();
            var tmp = "";
            var i = 0;
            foreach (var kv in dicFilter)
            {
                switch (filterType)
                {
                    case 1:
                        tmp = arrFilter[i] == 1 ? _myWildcard : kv.Value;
                        break;
                    case 2:
                        tmp = _myWildcard;
                        break;
                    default:
                        tmp = kv.Value;
                        break;
                }
                ls.Add(string.Format("{0}='{1}'", kv.Key, tmp));
                i++;
            }
            return string.Join(" and ", ls.ToArray());
        }

        /// <summary>
        /// Lists every 0/1 flag array with as many positions as its input, where exactly n
        /// positions are set to 1. Only the input's length is used, not its contents.
        /// </summary>
        public class CombClass
        {
            public CombClass(int[] input)
            {
                flag = new int[input.Length];
                for (var i = 0; i < input.Length; i++)
                {
                    flag[i] = 0;
                }
            }

            /// <summary>
            /// Starts with the first n flags set and steps through the combinations until none is
            /// left. For example, n=1 over three positions gives [1,0,0], [0,1,0], [0,0,1]. The
            /// flags are not cleared between calls, which is why GetRowFilterWrapper makes a new
            /// instance for each n.
            /// </summary>
            public List<int[]> caculate(int n)
            {
                for (var i = 0; i < n; i++)
                {
                    flag[i] = 1;
                }
                var result = new List<int[]>();
                for (; ; )
                {
                    result.Add(print());
                    var i = test();
                    if (i == -1)
                        break;
                    adjust(i);
                }
                return result;
            }

            /// <summary>
            /// Moves the 1 at position i one step right, then packs the 1s that were left of i to
            /// the front. For example, [0,1,1,0] with i=2 becomes [0,1,0,1] and then [1,0,0,1], so
            /// each placement of the 1s is visited exactly once.
            /// </summary>
            private void adjust(int i)
            {
                var j = 0;
                var k = i;
                flag[i] = 0;
                flag[i + 1] = 1;
                var v = flag[j];
                while (j < k)
                {
                    while (flag[k] != 1 && j < k)
                        k -= 1;
                    if (j < k)
                    {
                        flag[j] = 1; 
                        j += 1;
                    }
                    while (flag[j] != 0 && j < k)
                        j += 1;
                    if (j < k)
                    {
                        flag[k] = 0;
                        k -= 1;
                    }
                }
                flag[j] = v;
            }

            /// <summary>
            /// Returns a copy, so that later calls to adjust do not change arrays already added to
            /// the result list.
            /// </summary>
            private int[] print()
            {
                var output = new int[flag.Length];
                flag.CopyTo(output, 0);
                return output;
            }

            /// <summary>
            /// Finds the leftmost 1 followed by a 0. It returns -1 when all the 1s are packed at
            /// the right end, which is the last combination.
            /// </summary>
            private int test()
            {
                for (var i = 0; i < flag.Length - 1; i++)
                {
                    if (flag[i] == 1 && flag[i + 1] == 0)
                        return i;
                }
                return -1;
            }

            private readonly int[] flag;
        }

        /// <summary>
        /// Builds the cartesian product of the selected values of all pivots, depth-first. Each
        /// level writes its column into d and recurses, and at the last level each value adds a
        /// copy of d plus that column to lstFilter. For example, Region {A, B} and Year {X} give
        /// {Region: A, Year: X} and {Region: B, Year: X}. Keys are wrapped column names, and values
        /// go through PivotProcess.GetPivotValue and InvaildCharReplaceInSQL.
        /// </summary>
        private void GetAll(IDictionary<string, PivotFieldFilterCreator> dic, int index, int count,
            Dictionary<string, string> d)
        {
            if (d == null)
            {
                d = new Dictionary<string, string>();
            }
            if (index != count - 1)
            {
                foreach (var i in dic.Values.ElementAt(index).CurrentValue)
                {
                    var key = StringProcessor.DataColumnNameInWrapper(dic.Keys.ElementAt(index));
                    var value =
                        DatabaseProcessor.InvaildCharReplaceInSQL(PivotProcess.GetPivotValue(i,
                        dic.Values.ElementAt(index).AllValues));
                    if (!d.ContainsKey(key))
                    {
                        // d is shared by every branch; a level overwrites its own key before it
                        // recurses, so the deeper branches always see the current value.
                        d.Add(key, value);
                    }
                    else
                    {
                        d[key] = value;
                    }
                    if (index != count - 1)
                    {
                        GetAll(dic, index + 1, count, d);
                    }
                }
            }
            // With a single pivot, only this block runs. A pivot with no selected values stops its
            // branch, so no filter is produced along that path.
            if (index == count - 1)
            {
                foreach (var i in dic.Values.ElementAt(index).CurrentValue)
                {
                    var key = StringProcessor.DataColumnNameInWrapper(dic.Keys.ElementAt(index));
                    var value =
                        DatabaseProcessor.InvaildCharReplaceInSQL(PivotProcess.GetPivotValue(i,
                        dic.Values.ElementAt(index).AllValues));
                    var dich = new Dictionary<string, string>();
                    foreach (var kv in d)
                    {
                        dich.Add(kv.Key, kv.Value);
                    }
                    dich.Add(key, value);
                    lstFilter.Add(dich);
                }
            }
        }

        /// <summary>
        /// Resets lstFilter and fills it through GetAll. A null or empty pivot map returns an empty
        /// list, which makes GetRowFilterWrapper return an unfiltered copy.
        /// </summary>
        private List<Dictionary<string, string>> GetRowFilter(IDictionary<string, PivotFieldFilterCreator> pivots)
        {
            lstFilter = new List<Dictionary<string, string>>();
            if (pivots == null || pivots.Count == 0)
                return lstFilter;
            GetAll(pivots, 0, pivots.Count, null);
            return lstFilter;
        }
    }
}
