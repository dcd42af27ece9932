/*
 * Turns the rows of ResultData into a chart table grouped by the X field values. DoCalculate
 * filters each row through the pivot value ranges and an optional custom filter, then sums the Y
 * columns, extra divisor columns and a row count into one object array per X group.
 * CreateResultTable defines columns in the same order as those arrays, so the arrays can be copied
 * slot by slot into rows. Then ExpressType Y values are computed through DataColumn expressions
 * rewritten by FillColumnWithExpress, tree X axes are rolled up by CalculateXLevelsData, units are
 * applied and the table is sorted. The same row pass also gathers each pivot's distinct values,
 * which become sorted pivot value lists and, with linkage, lists narrowed by the other pivots;
 * colsInExpress must be filled before CreateResultTable runs, and that method sets targetIndexs
 * for the row copy.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.HelpClass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.DataTableProvider;

namespace FI.FIC.DataProviders.ChartItems
{
    #region ---- 双y轴柱线混合 ----

    /// <summary>
    /// A DimChartItem whose DoCalculate does the grouping and summing; the two list fields below
    /// carry divisor column names and target column positions from DoCalculate into
    /// CreateResultTable and the row-copy loop.
    /// </summary>
    internal class ColumnLineChartItem : DimChartItem
    {
        /// <summary>
        /// Names from ExpressType Y RefFields that equal no FieldType Y's one-based order number.
        /// Each is read as a ResultData column, summed per group and added as a temporary decimal
        /// column. A name is added only when absent, so repeated DoCalculate calls add no
        /// duplicates.
        /// </summary>
        private readonly List<string> colsInExpress = new List<string>();
        /// <summary>
        /// Grows in step with colsInExpress, one entry per added name, holding the yIndex value the
        /// scan had when that name was added.
        /// </summary>
        private readonly List<int> colsInExpressIndex = new List<int>();
        /// <summary>
        /// Result-table positions of ExpressType and BaseValue Y columns and of the colsInExpress
        /// columns. CreateResultTable rebuilds it, and in the row-copy loop an empty cell at one of
        /// these positions does not clear bpivotIn.
        /// </summary>
        private System.Collections.Generic.List<int> targetIndexs = new List<int>();

        /// <summary>
        /// Passes the chart structure to DimChartItem unchanged; all the work happens in
        /// DoCalculate.
        /// </summary>
        public ColumnLineChartItem(BaseChartStructure ItemData)
            : base(ItemData)
        {
        }

        /// <summary>
        /// 计算数据源
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {
            // Maps each ResultData column name, lowercased, to decimal, datetime or string. Every
            // later type test looks names up here, so a pivot or X field that is not a ResultData
            // column makes the indexer throw KeyNotFoundException.
            Dictionary<string, string> dicTableColumnTypeString = new Dictionary<string, string>();
            decimal value1, value2, decVal;
            object[] keyFieldsValue, fieldLion;
            object cellObj, otherObj;
            // Stays null unless linkage is on with more than one pivot; only then is it allocated
            // and filled.
            Dictionary<string, object[]>[] pivotValuesMapWithXY = null;
            PivotInfo pivotInfo;
            string valueString, temp, field, targetFieldValue, rangeValue;
            int j, i, m, n, k, l, xLen, yLen, sortLen, colLen, arrTotalLen, ii;
            bool flag, matched, isLastRow;

            // Offset of the first Y slot in each group array, after the X slots and the sort
            // slots.
            int colCountIndex = 0;
            string pivotFieldname = string.Empty;

            //准备 x/y 中涉及非直接从数据集中的列
            PrepareXExpress();
            PrepareYExpress();
            //用来接收柱线 每列中<分母列名>的字段 是否在 Y轴数据列中
            for (var i1 = 0; i1 < YS.Count; i1++)
            {
                // For each ExpressType Y, every referenced name is checked against the FieldType Y
                // columns by one-based order number; names that match none become extra divisor
                // columns.
                if (YS[i1].YType == ChartYType.ExpressType)//分母类型的 Y列
                {
                    foreach (string refCol in YS[i1].RefFields)
                    {
                        var yIndex = 0;
                        var refColIsInX = false;
                        for (var i2 = 0; i2 < YS.Count; i2++)
                        {
                            // RefFields entries are order numbers as text: a FieldType Y with
                            // OrderIndex 0 matches "1", one with OrderIndex 2 matches "3".
                            if (YS[i2].YType == ChartYType.FieldType && (YS[i2].Y.OrderIndex + 1).ToString().Equals(refCol, StringComparison.OrdinalIgnoreCase))
                            {
                                refColIsInX = true;
                            }

                            // yIndex is set before the break, so on a match it is the matching Y's
                            // index; when nothing matches the loop runs out and it ends as
                            // YS.Count - 1.
                            yIndex = i2;
                            if (refColIsInX)
                            {
                                break;
                            }
                        }

                        // Only unmatched names become divisor columns, each at most once.
                        if (!refColIsInX && !colsInExpress.Contains(refCol.ToString()))
                        {
                            colsInExpress.Add(refCol.ToString()); //分母列名不在Y轴数据列，加入list
                            colsInExpressIndex.Add(yIndex);//分母列下标
                        }
                    }
                }
            }
            //存在X轴 按数据列排序情况：ChartSortType = FieldSort 指定列 CountSort 计数排序
            if (Data.ChartSortType == ChartSortType.FieldSort)
            {
                // Data.Sorts is sorted in place, so the sort slots follow the result table's sort columns.
                Data.Sorts.Sort(ChartSortComparison);
                // Sort fields already on the X axis are skipped because their values are in the X
                // slots, and fields missing from ResultData are skipped too. CreateResultTable
                // repeats the same ordering and tests, which keeps sort slots and sort columns
                // aligned.
                foreach (ChartSort f in Data.Sorts)
                {
                    bool isInX = false;
                    foreach (ChartX x in Data.XS)
                    {
                        if (f.SortField.Equals(x.FieldName, StringComparison.OrdinalIgnoreCase)) { isInX = true; break; } //排序列在X轴中取到
                    }
                    if (!isInX && ResultData.Columns.Contains(f.SortField)) //排序的遍历列在结果集中存在
                        sortFieldNames.Add(new KeyValuePair<string, string>(f.SortField, f.SortDirection));
                }
            }
            xLen = Data.XS.Count;//X轴列个数
            yLen = Data.YS.Count;//Y轴列个数
            sortLen = sortFieldNames.Count;//排序列个数
            colLen = colsInExpress.Count;//除数列个数
            // Each group array holds X values, sort values, Y sums, divisor sums, then a row count
            // in the last slot. With 2 X, 1 sort field, 3 Y and 1 divisor the length is 2 + 1 + 3
            // + 1 + 1 = 8 and the count sits at index 7.
            arrTotalLen = xLen + sortLen + yLen + colLen + 1;
            colCountIndex = xLen + sortLen;
            var LastRows = new List<PivotInfo>();
            // With linkage on, LastRows takes only the non-field pivots of _Pivots; otherwise it
            // is the pivot list derived from the data table.
            if (Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1)//当开启了联动&&图形过滤字段配置不为空&&图形过滤字段条件数量大于1时
            {
                _Pivots.ForEach(x =>
                {
                    if (x.Pivot.IsFieldPivot == 0)
                        LastRows.Add(x);
                });
            }
            else
            {
                LastRows = _pivotsFromDataTable;
            }
            m = LastRows.Count;//过滤条件个数
            int[] pvtLen = new int[m];//过滤条件排序字段个数数组
            var pivotValueslist = new Dictionary<string, object[]>();//分组列与排序列 分组值 key与数据 value组合 
            // Per pivot, the first row data seen for each lowercased pivot value; for manually
            // entered pivots these dictionaries become the value lists after the row loop.
            var pivotValuess = new Dictionary<string, object[]>[m];//过滤条件 分组值: 值列表
            //数组大小 = 过滤条件个数，分别对应pivot
            for (i = 0; i < m; i++)
            {
                pivotValuess[i] = new Dictionary<string, object[]>();
                pvtLen[i] = LastRows[i].Pivot.Sorts.Count;//过滤条件排序条件个数
            }
            if (Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1)
            {
                // pivotValuesMapWithXY[i] collects only values of pivot i from rows that satisfy
                // every other pivot's selection; it is handed to ProcessPivotLinkage at the end.
                pivotValuesMapWithXY = new Dictionary<string, object[]>[m];
                for (i = 0; i < m; i++)
                {
                    pivotValuesMapWithXY[i] = new Dictionary<string, object[]>();
                }
            }
            for (i = 0; i < ResultData.Columns.Count; i++)
            {
                // Type.Name is lowercased, so Int32 becomes int32 and DateTime becomes datetime;
                // any type not listed falls to string.
                switch (ResultData.Columns[i].DataType.Name.ToLower())
                {
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "single":
                    case "double":
                    case "decimal":
                        dicTableColumnTypeString.Add(ResultData.Columns[i].ColumnName.ToLower(), "decimal");
                        break;
                    case "datetime":
                        dicTableColumnTypeString.Add(ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    default:
                        dicTableColumnTypeString.Add(ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }
            // Reused for every row; each entry is overwritten before use.
            keyFieldsValue = new object[Data.XS.Count];
            //柱线图分母计算
            Dictionary<string, Dictionary<object, int>> columnLineCustom = new Dictionary<string, Dictionary<object, int>>();


            //遍历结果集，
            foreach (DataRow row in ResultData.Rows)
            {
                //关联过滤条件值:过滤条件列名data值
                for (i = 0; i < m; i++)
                {
                    pivotInfo = LastRows[i];
                    // DBNull becomes an empty string, so every null cell shares the "" key.
                    valueString = row[pivotInfo.PivotName] == DBNull.Value ? "" : row[pivotInfo.PivotName].ToString().TrimEnd(); //关联过滤条件列值
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        // Dates are reformatted to a fixed pattern down to the second, so
                        // different text forms of the same moment give one key.
                        if (dicTableColumnTypeString[pivotInfo.Pivot.FieldName.ToLower()] == "datetime")//列类型：过滤条件中的列类型是时间
                        {
                            valueString = Convert.ToDateTime(valueString).ToString("yyyy-MM-dd HH:mm:ss");//格式化过滤条件列值为统一格式
                        }
                    }

                    //分组值范围未包含过滤条件值，记录分组列名: 该行记录选项列
                    if (!pivotValuess[i].ContainsKey(valueString.ToLower()))
                    {
                        //使用数据源或无分组排序字段时，只存储过滤条件值
                        if (pivotInfo.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                        {
                            // Only the first row seen for a value is stored; later rows with the
                            // same value in any letter case keep that first row's sort values.
                            // Data-source pivots and pivots without sorts keep just the value.
                            fieldLion = new object[] { valueString };//过滤条件该行列值关联
                        }
                        else
                        {
                            //分组列名Field: 分组值
                            fieldLion = new object[pvtLen[i] + 1];
                            //分组排序字段值放在了前面
                            for (k = 0; k < pvtLen[i]; k++)
                            {
                                // Sort values come first and the pivot value last, at index
                                // pvtLen[i]; with no sorts that index is 0, so later code reads
                                // the value from pvtLen[i] in both layouts.
                                fieldLion[k] = row[pivotInfo.Pivot.Sorts[k].SortField] == DBNull.Value ? "" : row[pivotInfo.Pivot.Sorts[k].SortField].ToString().TrimEnd();//data.pivots.sorts中的field存储的列名
                            }

                            fieldLion[pvtLen[i]] = valueString;//分组排序字段，过滤条件列存储的数据
                        }

                        //key为过滤条件的列值，不存储重复值
                        pivotValuess[i].Add(valueString.ToLower(), fieldLion);//key：value分组值集合，value：过滤条件该行分组列值集合
                    }
                }

                // Linkage pass: for each pivot i, n counts the pivots in LastRows that accept this
                // row. Pivots on the same field as pivot i count, as do those with an empty field
                // name or a first selected value of @all; the rest count when any selected value
                // matches the cell. With three pivots, a row failing one other selection gives n =
                // 2, and its value for pivot i is not recorded.
                if (Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1)
                {
                    flag = false;
                    for (i = 0; i < m; i++)
                    {
                        flag = false;
                        n = 0;
                        pivotFieldname = string.Empty;
                        foreach (PivotInfo pivotInfo2 in LastRows)
                        {
                            pivotFieldname = pivotInfo2.Pivot.FieldName;
                            if (pivotFieldname == LastRows[i].Pivot.FieldName)
                            {
                                n++;
                            }
                            else if (pivotFieldname == "" || string.Equals(pivotInfo2.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                            {
                                n++;
                            }
                            else
                            {
                                cellObj = row[pivotFieldname];
                                var f = false;
                                // A null cell arrives as DBNull, and DBNull.ToString() returns an
                                // empty string, so null cells compare as "".
                                targetFieldValue = cellObj == null ? "" : cellObj.ToString().TrimEnd();

                                foreach (string pivotValueItem in pivotInfo2.PivotValue.PValue)
                                {
                                    if (dicTableColumnTypeString[pivotFieldname.ToLower()] == "datetime")//过滤条件列类型：时间
                                    {
                                        // For date fields an empty cell matches only an empty or
                                        // @null selection; otherwise both sides are compared after
                                        // formatting to the second, so differing text forms of the
                                        // same time still match.
                                        if (string.IsNullOrEmpty(targetFieldValue) && (pivotValueItem == "" || pivotValueItem == "@null"))
                                        {
                                            f = true;
                                            break;
                                        }
                                        if ((pivotValueItem == "" || pivotValueItem == "@null") || string.IsNullOrEmpty(targetFieldValue) || (string.IsNullOrEmpty(pivotValueItem)) ||
                                            Convert.ToDateTime(targetFieldValue).ToString("yyyy-MM-dd HH:mm:ss") != Convert.ToDateTime(pivotValueItem).ToString("yyyy-MM-dd HH:mm:ss"))
                                        {
                                            continue;
                                        }
                                        f = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Numeric fields compare by decimal value, so "1.50"
                                        // matches "1.5". This branch always breaks or continues,
                                        // so the string test below is reached only for string
                                        // fields.
                                        if (dicTableColumnTypeString[pivotFieldname.ToLower()] == "decimal")
                                        {
                                            if (string.IsNullOrEmpty(targetFieldValue) && (pivotValueItem == "" || pivotValueItem == "@null"))
                                            {
                                                f = true;
                                                break;
                                            }

                                            if ((pivotValueItem == "" || pivotValueItem == "@null") || string.IsNullOrEmpty(targetFieldValue) || (string.IsNullOrEmpty(pivotValueItem) || Convert.ToDecimal(targetFieldValue) != Convert.ToDecimal(pivotValueItem)))
                                            {
                                                continue;
                                            }
                                            f = true;
                                            break;
                                        }
                                        // String fields match case-insensitively on the trimmed
                                        // cell text.
                                        if (pivotValueItem.Equals(targetFieldValue, StringComparison.OrdinalIgnoreCase))
                                        {
                                            f = true;
                                            break;
                                        }
                                    }
                                }

                                if (f)
                                {
                                    n++;
                                }
                            }
                        }
                        // n equals LastRows.Count only when every pivot accepted the row.
                        if (n.Equals(LastRows.Count))
                        {
                            flag = true;
                        }

                        if (flag)
                        {
                            // The same first-seen layout as in pivotValuess is stored, but only
                            // for rows that passed all the pivots.
                            pivotInfo = LastRows[i];
                            //过滤条件列值
                            valueString = row[pivotInfo.Pivot.FieldName] == DBNull.Value ? "" : row[pivotInfo.PivotName].ToString().TrimEnd();//关联过滤条件列值
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                if (dicTableColumnTypeString[pivotInfo.Pivot.FieldName.ToLower()] == "datetime")
                                {
                                    valueString = Convert.ToDateTime(valueString).ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                            //分组范围未包含值,key存储过滤条件行值，value存储过滤值数组[该行值,该行分组列值]
                            if (!pivotValuesMapWithXY[i].ContainsKey(valueString.ToLower()))
                            {
                                //分组排序字段数量等于0，过滤条件值只存储了分组值
                                if (pivotInfo.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                                {
                                    fieldLion = new object[] { valueString };
                                }
                                else
                                {
                                    //分组排序字段数量大于0，过滤条件值存储了分组值和分组排序值
                                    fieldLion = new object[pvtLen[i] + 1];
                                    for (k = 0; k < pvtLen[i]; k++)
                                    {
                                        fieldLion[k] = row[pivotInfo.Pivot.Sorts[k].SortField] == DBNull.Value ? "" : row[pivotInfo.Pivot.Sorts[k].SortField].ToString().TrimEnd();
                                    }

                                    fieldLion[pvtLen[i]] = valueString;
                                }

                                pivotValuesMapWithXY[i].Add(valueString.ToLower(), fieldLion);//key存储过滤列值
                            }
                        }
                    }
                }

                //值范围信息
                flag = true;
                // Range filter: the row must match every pivot in PivotValues, checked in order
                // and stopping at the first failure, and within one pivot at least one of its
                // values.
                foreach (CalculationPivotValue pv in PivotValues)//多条件过滤器
                {
                    field = pv.Pivot.FieldName.ToLower();//过滤条件列
                    cellObj = row[field];//结果集当前行过滤条件列值
                    valueString = cellObj == null ? "" : cellObj.ToString().TrimEnd();
                    matched = false;
                    bool notShowALL = pv.Pivot.NotShowALL == 1;//不在值范围中显示全部值
                    for (i = 0; i < pv.Count; i++)//循环每个值范围
                    {
                        rangeValue = pv.GetValue(i);//过滤值
                        // @all matches any row unless NotShowALL is 1; then the @all entry is
                        // skipped and the other values decide.
                        if (string.Equals(rangeValue, "@all", StringComparison.OrdinalIgnoreCase))//值范围包含@all
                        {
                            if (notShowALL)
                            {
                                continue;
                            }
                            matched = true;
                            break;
                        }
                        switch (dicTableColumnTypeString[field])//过滤条件列的类型
                        {
                            case "datetime":
                                // An empty or @null range value matches only a DBNull cell. A
                                // break here leaves only the switch, and matched then ends the
                                // value loop.
                                if (string.IsNullOrEmpty(rangeValue) || rangeValue == "@null")//过滤值为空或@null
                                {
                                    if (cellObj is DBNull)//当前过滤列该行值DBNull
                                    {
                                        matched = true;
                                        break;
                                    }
                                }
                                // Past this point a null cell or an empty range value cannot
                                // match.
                                if (string.IsNullOrEmpty(rangeValue) || rangeValue == "@null" || cellObj is DBNull)
                                {
                                    matched = false;
                                    break;
                                }
                                // YMD mode compares the date part only; otherwise the pivot's
                                // Format, or seconds precision when Format is empty, sets how
                                // closely the two times must agree. With a format of yyyy-MM, any
                                // two times in the same month match.
                                if (pv.Pivot.ValueMode == ChartPivotValueMode.YMD)
                                {
                                    //当日期归并到了天，只判断日期相等，不考虑时分秒
                                    matched = Convert.ToDateTime(rangeValue).ToString("yyyy-MM-dd") == Convert.ToDateTime(cellObj).ToString("yyyy-MM-dd");
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(pv.Pivot.Format))
                                    {
                                        matched = Convert.ToDateTime(rangeValue).ToString("yyyy-MM-dd HH:mm:ss") == Convert.ToDateTime(cellObj).ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        matched = Convert.ToDateTime(rangeValue).ToString(pv.Pivot.Format) == Convert.ToDateTime(cellObj).ToString(pv.Pivot.Format);
                                    }
                                }

                                break;
                            // An empty numeric range value is treated as @null, which matches only
                            // DBNull cells.
                            case "decimal":
                                if (string.IsNullOrEmpty(rangeValue))//过滤值为空""
                                {
                                    rangeValue = "@null";
                                }
                                if (rangeValue.ToLower() == "@null")
                                {
                                    matched = cellObj is DBNull;//过滤条件该行列为DBNull时设置matched
                                    break;
                                }
                                if (string.IsNullOrEmpty(rangeValue)) { rangeValue = decimal.MinValue.ToString(); }
                                // A DBNull cell is compared as decimal.MinValue, so it matches
                                // only a range value equal to that number.
                                if (cellObj is DBNull) { cellObj = decimal.MinValue.ToString(); }
                                matched = Convert.ToDecimal(cellObj) == Convert.ToDecimal(rangeValue);
                                break;
                            default:
                                // Other types compare the trimmed cell text with the range value,
                                // ignoring case.
                                if (rangeValue.Equals(valueString, StringComparison.OrdinalIgnoreCase))
                                {
                                    matched = true;
                                }
                                break;
                        }
                        if (matched)
                        {
                            break;
                        }
                    }
                    flag &= matched;
                    if (!flag)
                    {
                        break;
                    }
                }
                //应用过滤器
                if (flag && FCustomerFilter != null)
                {
                    // The custom filter is checked only for rows that already passed the range
                    // filter.
                    flag &= DataCompareHelper.IsValid(row, FCustomerFilter);
                }
                temp = "";
                for (i = 0; i < Data.XS.Count; i++)
                {
                    calcuX cx = XS[i];
                    // Dates are formatted to the second and DBNull becomes an empty string, so the
                    // key does not depend on how a value is stored.
                    keyFieldsValue[i] = dicTableColumnTypeString[cx.FieldName.ToLower()] != "datetime" ? (row[cx.FieldName] == DBNull.Value ? "" : row[cx.FieldName].ToString().TrimEnd()) : (row[cx.FieldName] == DBNull.Value ? "" : Convert.ToDateTime(row[cx.FieldName]).ToString("yyyy-MM-dd HH:mm:ss"));
                    // The group key is the X values, each followed by a separator character, and
                    // then lowercased. Keys that differ only in case fall into the same group.
                    temp += (keyFieldsValue[i] == null ? "" : keyFieldsValue[i].ToString()) + "\u0001";
                }
                //分组列名：该行值集合
                field = temp.ToLower();
                fieldLion = null;
                // With CreateXByPivot equal to 0, a filtered-out row still creates its group, so
                // its X value appears as a row whose sums stay empty; otherwise only passing rows
                // create groups.
                if (flag || Data.CreateXByPivot == 0)
                {
                    if (!pivotValueslist.TryGetValue(field, out fieldLion))
                    {
                        fieldLion = new object[arrTotalLen];
                        pivotValueslist.Add(field, fieldLion);
                        for (i = 0; i < xLen; i++)
                        {
                            fieldLion[i] = keyFieldsValue[i];
                        }
                        for (i = 0; i < sortLen; i++)
                        {
                            // Sort values come from the row that creates the group; later rows in
                            // the group do not change them.
                            fieldLion[i + xLen] = row[sortFieldNames[i].Key];
                        }
                    }
                }
                {
                    // The last row is found by position. The final Y pass below runs once, on that
                    // row, whether or not the row passed the filters; an empty ResultData never
                    // triggers it.
                    isLastRow = ResultData.Rows.IndexOf(row) == ResultData.Rows.Count - 1;//当前行是否为结果集最后一行
                    if (flag || isLastRow)
                    {
                        if (flag)
                        {
                            // The count slot starts as null, and Convert.ToInt32 of null is 0, so
                            // the first passing row sets it to 1.
                            fieldLion[fieldLion.Length - 1] = Convert.ToInt32(fieldLion[fieldLion.Length - 1]) + 1;
                            for (i = 0; i < yLen; i++)
                            {
                                calcuY cy = YS[i];
                                if (cy.YType == ChartYType.FieldType)
                                {
                                    j = xLen + sortLen + i;
                                    object keyFieldArrs = row[cy.FieldName];//单个Y值
                                    // DBNull Y values add zero. The slot starts as null, which
                                    // Convert.ToDecimal also turns into zero, so a group's first
                                    // row just stores its own value.
                                    value1 = keyFieldArrs == DBNull.Value ? decimal.Zero : Convert.ToDecimal(keyFieldArrs);
                                    value2 = fieldLion[j] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(fieldLion[j]);
                                    decVal = value1 + value2;
                                    fieldLion[j] = decVal;

                                    // The key is the group key followed by the slot index, so each
                                    // group and Y column keep separate value counts.
                                    string columnkey = field + j.ToString();//存储分母统计的key列名:列下标
                                    // For this option each distinct raw Y value is counted per
                                    // group and slot; rows with Y 100, 100 and 50 in one group
                                    // leave {100: 2, 50: 1}. CalcYHelper receives these counts at
                                    // the end.
                                    if (cy.Y.CalcYType == CalcYTypeOption.SpecialRowTypeOnlyOnce)
                                    {
                                        //column+line 图表绘制包含总计行时的特殊处理；为了实现综合比率 特殊版只统计一次
                                        if (!columnLineCustom.ContainsKey(columnkey))//判断key是否存在，不存在：新增，存在累加
                                        {
                                            Dictionary<object, int> valueCount = new Dictionary<object, int>();
                                            valueCount.Add(keyFieldArrs, 1);
                                            columnLineCustom.Add(columnkey, valueCount);
                                        }
                                        else
                                        {
                                            if (columnLineCustom[columnkey].ContainsKey(keyFieldArrs))
                                            {
                                                columnLineCustom[columnkey][keyFieldArrs] = columnLineCustom[columnkey][keyFieldArrs] + 1;
                                            }
                                            else
                                            {
                                                columnLineCustom[columnkey].Add(keyFieldArrs, 1);
                                            }
                                        }

                                        //存储当前列各值统计到的个数，分母相同只统计一次，保证综合比率只按照一次来统计
                                    }
                                }
                            }
                            for (i = 0; i < colLen; i++)
                            {
                                // Divisor columns are summed the same way, into the slots after
                                // the Y slots.
                                value1 = row[colsInExpress[i]] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(row[colsInExpress[i]]);
                                value2 = fieldLion[xLen + sortLen + yLen + i] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(fieldLion[xLen + sortLen + yLen + i]);
                                decVal = value1 + value2;
                                fieldLion[xLen + sortLen + yLen + i] = decVal;
                            }
                        }

                        //当当前行是最后一行时，根据结果集是否进入柱线计算配置字段的数据
                        if (isLastRow)
                        {
                            // CalcYHelper gets the Y offset xLen + sortLen, the group arrays and
                            // the counts, and reworks the Y slots by each Y's CalcYType; the
                            // last-row test makes it run after every row has been accumulated.
                            CalcYHelper.CalcAllYValueWtihCalcYTypeOptionFor2D(yLen, xLen + sortLen, pivotValueslist, YS, columnLineCustom);
                        }
                    }
                }
            }

            //输出结果集 ResultData表结构加工成目标表结构
            var table = CreateResultTable();
            table.BeginLoadData();
            // ii includes the count column added next, so each row copy reads pair.Value[0]
            // through pair.Value[ii - 1]; the table's columns must line up one for one with the
            // array slots.
            ii = table.Columns.Count + 1;
            table.Columns.Add(VALRITRA2DCOUNT, typeof(int));
            // One flag per group row is added, and only when a target Y exists or in preview.
            listPivotIn = new List<bool>();
            foreach (var pair in pivotValueslist)//数据结构体 xy轴行+y排序列+聚合数据组成
            {
                DataRow newRow = table.NewRow();
                // The count column is read last and is never in targetIndexs, so bpivotIn ends
                // true exactly when the group's count slot is filled, that is when at least one
                // row passed the filters.
                var bpivotIn = true;
                for (i = 0; i < ii; i++)
                {
                    if (table.Columns[i].DataType.Name.ToLower() == "datetime")
                    {
                        if (pair.Value[i] == null || pair.Value[i].ToString().Trim() == "")
                        {
                            // Empty cells become DBNull; an empty non-target column clears
                            // bpivotIn, while an empty target column leaves it as it was.
                            if (!targetIndexs.Contains(i)) { bpivotIn = false; }
                            newRow[i] = DBNull.Value;
                            continue;
                        }
                        else
                        {
                            bpivotIn = true;
                            DateTime d;
                            // A date that fails to parse is not written into the cell.
                            if (DateTime.TryParse(Convert.ToString(pair.Value[i].ToString()), out d))
                            {
                                newRow[i] = d;
                            }
                        }
                    }
                    else
                    {
                        if (pair.Value[i] == null || string.IsNullOrEmpty(pair.Value[i].ToString().Trim()))
                        {
                            if (!targetIndexs.Contains(i)) { bpivotIn = false; }
                            newRow[i] = DBNull.Value;
                            continue;
                        }
                        else
                        {
                            bpivotIn = true;
                            newRow[i] = pair.Value[i];
                        }
                    }
                }

                if (this.Data.TargetY != null || Args.IsPreview) { this.listPivotIn.Add(bpivotIn); }
                table.Rows.Add(newRow);
            }
            table.AcceptChanges();
            table.EndLoadData();
            //返回 过滤信息
            result.PivotValues = new Dictionary<FI.FIC.Contracts.DataObjects.BLObject.PivotValue, PivotValueResult>();  //过滤项与结果集列的标识map

            #region 生成过滤项的值范围
            //生成过滤项的值范围
            i = 0;
            // i advances only for manually entered non-field pivots and, under linkage, for the
            // other non-field pivots, so it indexes LastRows, pvtLen and pivotValuess in step with
            // those entries.
            foreach (PivotInfo pivotItem in _Pivots)
            {
                CalculationPivotValue cpv = pivotItem.PivotValue;//过滤器数据结构体
                PivotValueResult pivotValueResult = pivotItem.PivotResult;
                pivotValueResult.AllData = true;
                if (pivotItem.Pivot.UseDataSource == 0 && pivotItem.Pivot.IsFieldPivot == 0)//手工输入值范围类型
                {
                    // The extra slot is for the pivot field itself, always ascending, matching the
                    // fieldLion layout of sort values followed by the value.
                    bool[] isAsc = new bool[LastRows[i].Pivot.Sorts.Count + 1];
                    string[] arrFieldType = new string[LastRows[i].Pivot.Sorts.Count + 1];
                    for (k = 0; k <= pvtLen[i]; k++)//过滤条件排序字段个数
                    {
                        if (k < pvtLen[i])//>0添加了分组排序条件的情况
                        {
                            isAsc[k] = !LastRows[i].Pivot.Sorts[k].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                            field = LastRows[i].Pivot.Sorts[k].SortField;
                        }
                        else
                        {
                            isAsc[k] = true;
                            field = LastRows[i].Pivot.FieldName;//分组列
                        }

                        // Types are mapped as in dicTableColumnTypeString, but read from
                        // ResultData by the sort field or pivot field name.
                        switch (ResultData.Columns[field].DataType.Name.ToLower())//根据结果集
                        {
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                            case "single":
                            case "double":
                            case "decimal":
                                arrFieldType[k] = "decimal";
                                break;
                            case "datetime":
                                arrFieldType[k] = "datetime";
                                break;
                            default:
                                arrFieldType[k] = "string";
                                break;
                        }
                    }

                    var dataTableGroup = pivotValueResult.Table;
                    //分组数据源排序
                    List<KeyValuePair<string, object[]>> list = new List<KeyValuePair<string, object[]>>(pivotValuess[i]);
                    //过滤器分组值统计以及排序--和二维图绘制时一样的方式
                    list.Sort(delegate (KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
                    {
                        var compareResult = 0;
                        if (pvtLen[i] == 0)
                        {
                            if (arrFieldType[0] == "decimal")//字段类型=数值
                            {
                                // Null, DBNull or empty numbers sort as 0.
                                temp = A.Value[0] == null || A.Value[0] is DBNull ? "0" : A.Value[0].ToString();
                                if (temp == "") { temp = "0"; }
                                value1 = Convert.ToDecimal(temp);
                                temp = B.Value[0] == null || B.Value[0] is DBNull ? "0" : B.Value[0].ToString();
                                if (temp == "") { temp = "0"; }
                                value2 = Convert.ToDecimal(temp);
                                if (value1 == value2) { compareResult = 0; } else if (value1 < value2) { compareResult = -1; } else { compareResult = 1; }
                            }
                            else if (arrFieldType[0] == "datetime")//字段类型=日期时间
                            {
                                // Dates are compared as fixed-width yyyy-MM-dd HH:mm:ss strings,
                                // which order the same way as the dates; empty values sort before
                                // all of them.
                                cellObj = (A.Value[0] == null || A.Value[0] is DBNull || A.Value[0].ToString() == "") ? "" : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                otherObj = (B.Value[0] == null || B.Value[0] is DBNull || B.Value[0].ToString() == "") ? "" : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                compareResult = string.Compare((string)cellObj, (string)otherObj, StringComparison.OrdinalIgnoreCase);
                            }
                            else
                            {
                                cellObj = (A.Value[0] == null || A.Value[0] is DBNull) ? "" : A.Value[0].ToString();
                                otherObj = (B.Value[0] == null || B.Value[0] is DBNull) ? "" : B.Value[0].ToString();
                                compareResult = string.Compare((string)cellObj, (string)otherObj, StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        else//分组排序字段与分组列名 统计列表
                        {
                            for (l = 0; l < pvtLen[i]; l++)
                            {
                                if (arrFieldType[l] == "decimal")
                                {
                                    temp = A.Value[l] == null || A.Value[l] is DBNull ? "0" : A.Value[l].ToString();
                                    if (temp == "") { temp = "0"; }
                                    value1 = Convert.ToDecimal(temp);
                                    temp = B.Value[l] == null || B.Value[l] is DBNull ? "0" : B.Value[l].ToString();
                                    if (temp == "") { temp = "0"; }
                                    value2 = Convert.ToDecimal(temp);
                                    if (value1 == value2) { compareResult = 0; } else if (value1 < value2) { compareResult = -1; } else { compareResult = 1; }
                                }
                                else if (arrFieldType[l] == "datetime")
                                {
                                    cellObj = (A.Value[l] == null || A.Value[l] is DBNull || A.Value[l].ToString() == "") ? "" : Convert.ToDateTime(A.Value[l]).ToString("yyyy-MM-dd HH:mm:ss");
                                    otherObj = (B.Value[l] == null || B.Value[l] is DBNull || B.Value[l].ToString() == "") ? "" : Convert.ToDateTime(B.Value[l]).ToString("yyyy-MM-dd HH:mm:ss");
                                    compareResult = string.Compare((string)cellObj, (string)otherObj, StringComparison.OrdinalIgnoreCase);
                                }
                                else
                                {
                                    cellObj = (A.Value[l] == null || A.Value[l] is DBNull) ? "" : A.Value[l].ToString();
                                    otherObj = (B.Value[l] == null || B.Value[l] is DBNull) ? "" : B.Value[l].ToString();
                                    compareResult = string.Compare((string)cellObj, (string)otherObj, StringComparison.OrdinalIgnoreCase);

                                }
                                // A descending field flips the sign before the tie test.
                                if (!isAsc[l])
                                {
                                    compareResult *= -1;
                                }
                                if (compareResult != 0)
                                {
                                    break;
                                }
                            }

                        }
                        return compareResult;
                    });

                    for (k = 0; k < list.Count; k++)
                    {
                        // Both columns of the value table get the pivot value, read from index
                        // pvtLen[i], the value slot in either layout.
                        DataRow row = dataTableGroup.LoadDataRow(new object[] { list[k].Value[pvtLen[i]], list[k].Value[pvtLen[i]] }, true);
                        if (dicTableColumnTypeString[pivotItem.Pivot.FieldName.ToLower()] != "string")
                        {
                            // For numeric and date pivots an empty value is shown as @null in both
                            // columns.
                            if (row[0] is DBNull || row[0].ToString() == "") { row[0] = "@null"; row[1] = "@null"; row.AcceptChanges(); }
                        }
                    }
                    dataTableGroup.AcceptChanges();
                    i++;
                }
                else if ((pivotItem.Pivot.IsFieldPivot == 0) & (Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1))
                {
                    //联动下的外部pivot
                    i++;
                }
                // Every pivot is registered, manual or not; Dictionary.Add throws if two pivots
                // share a PivotValue key.
                result.PivotValues.Add(cpv.PivotValue, pivotValueResult);
            }
            #endregion
            //计算Y目标基线值
            if (this.Data.TargetY != null || Args.IsPreview) { this.CalculateTargetData(table, true); }
            DataTable calcTable = table;
            // XS[0] is read, so at least one X must be configured.
            if (XS[0].IsTree)
            {
                result.X = new OptionInfo();
                // Falls back to @all when no X value is selected.
                result.X.DefVal = this.Args.SelectedX == null || string.IsNullOrEmpty(this.Args.SelectedX.SelectedValue) ? "@all" : this.Args.SelectedX.SelectedValue;
                DataTable xSourceTable = GetSourceDataTable(CustomizableChartItem.DataSourceType.X, XS[0].FieldName);
                xSourceTable = FormatXResultTable(xSourceTable, XS[0].IsTree);
                result.X.SetData(xSourceTable);
                if (this.Data.TargetY != null || Args.IsPreview) { this.CalculateTargetData(calcTable, true); }

            }
            foreach (calcuX cx in XS)
            {
                if (cx.UseDataSource)
                {
                    this.ProcessXNameColumn(cx, calcTable);
                    if (cx.DisplayValueColumn)
                    {
                        this.FillXNameValues(table, cx);
                    }
                    // Any data-source X that is not a tree sets result.X to null, including a
                    // result.X set above for a tree first X.
                    if (!cx.IsTree) { result.X = null; }

                }
            }
            if (XS[0].IsTree)
            {
                // Tree X rows are rolled up to their tree nodes, with weighted averages where
                // configured.
                calcTable = this.CalculateXLevelsData(table);//树节点数据列求和
            }
            // The copy is taken before the count column is dropped, so calcTable keeps that
            // column.
            table = calcTable.Copy();
            table.Columns.Remove(VALRITRA2DCOUNT);


            //插入柱线混合图分母 
            var colListExpress = new Dictionary<string, string>();
            var yHelp = string.Empty;
            for (i = 0; i < YS.Count; i++)
            {
                if (YS[i].YType == ChartYType.ExpressType)
                {
                    // Each ExpressType Y is first computed into a temporary expression column
                    // named from its field name and hash code, because a DataColumn with an
                    // Expression is read-only; its values are then copied into the real column and
                    // the temporary column removed.
                    string replaceName = YS[i].FieldName + YS[i].FieldName.GetHashCode().ToString();
                    colListExpress.Add(replaceName, YS[i].FieldName);
                    // AnalyzeExpression prepares the formula, and FillColumnWithExpress points its
                    // numeric Y references at result column names.
                    yHelp = FICUtility.AnalyzeExpression(YS[i].Express);
                    yHelp = FillColumnWithExpress(yHelp);
                    table.Columns.Add(replaceName, typeof(decimal), yHelp);
                }
            }



            if (colListExpress.Count > 0)
            {
                foreach (DataRow tableRow in table.Rows)
                {
                    foreach (var item in colListExpress)
                    {
                        tableRow[item.Value] = tableRow[item.Key];
                    }
                }
            }

            // The expression columns must go before the divisor columns below, since
            // DataColumnCollection.Remove throws while an expression still refers to the column.
            foreach (var item in colListExpress)
            {
                table.Columns.Remove(item.Key);
            }



            //移除在Range中 但不在Y轴中的除数据值列
            for (i = 0; i < colLen; i++)
            {
                if (table.Columns.Contains(colsInExpress[i]))
                {
                    table.Columns.Remove(colsInExpress[i]);
                }
            }

            //单位转换处理
            foreach (calcuY cy in YS)
            {
                // Values are divided by Unit, so a Unit of 1000 turns 2500 into 2.5. FieldType Y
                // columns are addressed by their numbered name, other Y by field name; DBNull
                // cells stay null.
                if (cy.Unit != (int)FormatUnitOption.NoFormat)
                {
                    foreach (DataRow tableRow in table.Rows)
                    {
                        if (cy.YType == ChartYType.FieldType)
                        {
                            field = cy.FieldName;
                            temp = field + (cy.Y.OrderIndex + 1).ToString();  //目标数据列名称
                            if (!(tableRow[temp] is DBNull))
                            {
                                tableRow[temp] = Convert.ToDecimal(tableRow[temp]) / (decimal)cy.Unit;
                            }

                        }
                        else
                        {
                            if (!(tableRow[cy.FieldName] is DBNull))
                            {
                                tableRow[cy.FieldName] = Convert.ToDecimal(tableRow[cy.FieldName]) / (decimal)cy.Unit;
                            }
                        }
                    }
                }
            }

            table = SortResultTable(table, false, null);
            ProcessLastRecords(table, result);
            result.Data = table;
            //分类类型
            foreach (PivotInfo sourcePivot in _Pivots)
            {
                if (sourcePivot.Pivot.UseDataSource == 1)
                {
                    // Data-source pivot tables are sorted by their own sort settings and refilled
                    // in place, so every holder of this DataTable sees the sorted rows.
                    DataTable sortedTable = SortPivotResult(sourcePivot.PivotResult.Table, sourcePivot.Pivot.Sorts, sourcePivot.PivotCaption);
                    sourcePivot.PivotResult.Table.Clear();
                    foreach (DataRow sortedRow in sortedTable.Rows)
                    {
                        sourcePivot.PivotResult.Table.ImportRow(sortedRow);
                    }
                }
            }

            //联动 数据集过滤：重算过滤结果数据集
            if (Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1)//联动条件过滤
            {
                // The value lists collected in the linkage pass are applied here.
                ProcessPivotLinkage(LastRows, pivotValuesMapWithXY);
            }

            foreach (PivotInfo pivotInfo2 in _Pivots)
            {
                CalculationPivotValue pivotValue = pivotInfo2.PivotValue;
                PivotValueResult pivotResult = pivotInfo2.PivotResult;
                // When a pivot has more values than FICParams.PivotValueMaxCount, a copy goes to
                // AllValueTable and is processed with the fourth argument false; Table itself is
                // always processed with true.
                if (pivotResult.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    pivotResult.AllValueTable = pivotResult.Table.Copy();
                    DistinctPivotDataTable(pivotResult.AllValueTable, pivotInfo2.Pivot, pivotValue.PValue, false, Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1);
                }
                //pivot多值范围与结果集求交集得唯一列表
                DistinctPivotDataTable(pivotResult.Table, pivotInfo2.Pivot, pivotValue.PValue, true, Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1);
            }
        }



#region 图合并特有代码
        /// <summary>
        /// 柱线图合并时 柱状图的计算公式 特有逻辑
        /// </summary>
        private string FillColumnWithExpress(string str)
        {
            // Tokens are de-duplicated so each reference is replaced once. Numeric tokens are
            // one-based Y order numbers, rewritten from [n] to [Y.FieldName followed by n];
            // [1]/[2] with Sales at OrderIndex 0 and Cost at OrderIndex 1 becomes
            // [Sales1]/[Cost2]. Tokens that are not numbers, or match no Y, stay as written.
            HashSet<string> formulaList = new HashSet<string>(FICUtility.GetFormulaList(str));
            int yindex;
            foreach (var col in formulaList)
            {
                if (int.TryParse(col, out yindex))
                {
                    string columnPre = string.Empty;
                    foreach (var item in YS)
                    {
                        // If several Y share the order number, the last one scanned wins.
                        if (item.Y.OrderIndex + 1 == yindex)
                        {
                            columnPre = string.Format("{0}{1}", item.Y.FieldName, yindex.ToString());
                        }
                    }
                    if (!string.IsNullOrEmpty(columnPre))
                    {
                        str = FICUtility.Replace(str, string.Format("[{0}]", yindex), string.Format("[{0}]", columnPre));
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// 获取需要平均值计算的Y列名 柱线二维合并特有逻辑
        /// </summary>
        private IEnumerable<string> GetNeedCalcYByAvg()
        {
            // Yields the numbered names of FieldType Y columns whose CalcYType is Avg; it runs
            // lazily, so the caller materializes it once with ToList.
            foreach (calcuY y in YS)
            {
                if (y.YType == ChartYType.FieldType && y.Y.CalcYType == FI.FIC.Contracts.DataObjects.BaseObject.CalcYTypeOption.Avg)
                {
                    yield return y.FieldName + (y.Y.OrderIndex + 1).ToString();
                }
            }
        }

        /// <summary>
        /// 重新计算X轴分组级别的数据；与树图结构有关系
        /// </summary>
        protected DataTable CalculateXLevelsData(DataTable srcDT)
        {
            // Rolls rows of srcDT up to tree nodes of the first X: each row whose X value is in
            // the node map is added into its node's row, summing every column except X, value,
            // sort and count columns. Rows whose X value is not in the map are dropped.
            TreeNode node;
            bool flag;
            DataRow row;
            int num;
            string str, rootID, field = XS[0].FieldName;
            // Without a selection the tree starts at @all with num -1; otherwise the selected
            // value and its ChildrenLeave are used, and a null or @all root becomes the empty root
            // id.
            if (Args.SelectedX == null)
            {
                rootID = "@all";
                num = -1;
            }
            else
            {
                rootID = Args.SelectedX.SelectedValue;
                num = Args.SelectedX.ChildrenLeave;
            }
            if (rootID == null) rootID = "";
            if (rootID.ToLower() == "@all") rootID = "";
            Dictionary<string, TreeNode> xValues = this.GetXValuesMap(rootID, num);
            Dictionary<string, int> statics = new Dictionary<string, int>();
            // The clone gets the first X column as primary key so Rows.Find can locate a node's
            // row; new node rows start with a count of 0.
            DataTable table = srcDT.Clone();
            DataColumn[] cs1 = new DataColumn[1];
            cs1[0] = table.Columns[field];
            table.PrimaryKey = cs1;

            //计算需要加权平均的列，小类一行按照小类行记录数求出平均值 柱线二维合并特有逻辑
            List<string> avgCalcFields = GetNeedCalcYByAvg().ToList();

            foreach (DataRow srcRow in srcDT.Rows)
            {
                // A DBNull X value looks up the empty string.
                str = srcRow[field] == DBNull.Value ? "" : srcRow[field].ToString();
                if (xValues.TryGetValue(str, out node))
                {
                    row = table.Rows.Find(node.ID);
                    if (statics.ContainsKey(node.ID))
                    {
                        statics[node.ID] = statics[node.ID] + 1;
                    }
                    else
                    {
                        statics.Add(node.ID, 1);
                    }
                    if (row == null)
                    {
                        row = table.NewRow();
                        row[field] = node.ID;
                        if (XS[0].DisplayValueColumn)
                        {
                            row[XS[0].ValueColumnName] = node.Name;
                        }
                        row[VALRITRA2DCOUNT] = 0;
                    }
                    // A row returned by Find is already attached; only a newly created row is
                    // added.
                    if (row.RowState == DataRowState.Detached)
                    {
                        table.Rows.Add(row);
                    }
                    foreach (DataColumn column in srcDT.Columns)
                    {
                        // rootID is reused from here on to hold the column name; the root id is no
                        // longer needed.
                        rootID = column.ColumnName;//列名
                        if (!rootID.Equals(VALRITRA2DCOUNT))
                        {
                            bool needAvg = avgCalcFields.Contains(rootID);//需要求加权平均的列
                            flag = false;
                            foreach (calcuX cx in XS)
                            {
                                if (cx.ValueColumnName.Equals(rootID, StringComparison.OrdinalIgnoreCase) || cx.FieldName.Equals(rootID, StringComparison.OrdinalIgnoreCase))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                foreach (var item in sortFieldNames)
                                {
                                    if (item.Key.Equals(rootID, StringComparison.OrdinalIgnoreCase))
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                if (!flag)
                                {
                                    object srcValue, targetValue, detailCount;
                                    decimal sumValue;
                                    int countSum;
                                    // In collapsed tree mode, a selection whose ChildrenLeave is
                                    // not -1, Avg columns accumulate value times detail count and
                                    // add that count to the node's count column. The count is
                                    // added once per Avg column, which the later division by
                                    // avgCalcFields.Count undoes.
                                    if (Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1 && needAvg)//此轴为树结构且未展开模式 && 需要加权平均
                                    {
                                        srcValue = srcRow[rootID];
                                        targetValue = row[rootID];
                                        detailCount = srcRow[VALRITRA2DCOUNT];
                                        srcValue = srcValue == DBNull.Value ? 0 : srcValue;
                                        targetValue = targetValue == DBNull.Value ? 0 : targetValue;
                                        detailCount = detailCount == DBNull.Value ? 0 : detailCount;//明细条数
                                        // Two source rows averaging 10 over 3 details and 20 over
                                        // 5 details give 10 * 3 + 20 * 5 = 130.
                                        sumValue = (Convert.ToDecimal(srcValue) * Convert.ToDecimal(detailCount)) + Convert.ToDecimal(targetValue);//单维度汇总的记录数求和，据此求平均（加权平均算法）
                                        countSum = Convert.ToInt32(row[VALRITRA2DCOUNT] ?? 0) + Convert.ToInt32(detailCount);
                                        row[VALRITRA2DCOUNT] = countSum;
                                        row[rootID] = sumValue;
                                    }
                                    else
                                    {
                                        srcValue = srcRow[rootID];
                                        targetValue = row[rootID];
                                        srcValue = srcValue == DBNull.Value ? 0 : srcValue;
                                        targetValue = targetValue == DBNull.Value ? 0 : targetValue;
                                        sumValue = Convert.ToDecimal(srcValue) + Convert.ToDecimal(targetValue);
                                        // A column stays DBNull only while both the source and the
                                        // accumulated value are DBNull; otherwise nulls add as 0.
                                        if (srcRow[rootID] == DBNull.Value && row[rootID] == DBNull.Value)
                                        {
                                            row[rootID] = DBNull.Value;
                                        }
                                        else
                                        {
                                            row[rootID] = sumValue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    row.AcceptChanges();
                }
            }


            if (avgCalcFields.Count > 0)
            {
                for (var j = 0; j < table.Rows.Count; j++)
                {
                    DataRow targetRow = table.Rows[j];
                    // The count column holds each node's detail count times avgCalcFields.Count,
                    // so dividing restores the detail count. With two Avg columns and the rows
                    // above, 16 / 2 = 8, and each Avg sum is divided by it: 130 / 8 = 16.25.
                    var denominator = Convert.ToDecimal(targetRow[VALRITRA2DCOUNT].ToString()) / avgCalcFields.Count;

                    foreach (DataColumn column in srcDT.Columns)
                    {
                        rootID = column.ColumnName;//列名
                        bool needAvg = avgCalcFields.Contains(rootID);
                        // Only columns accumulated as weighted sums are divided, under the same
                        // condition as above; a zero count yields 0.
                        if (Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1 && needAvg)
                        {
                            if (denominator == 0)
                            {
                                targetRow[rootID] = 0;
                            }
                            else
                            {
                                //小计值=明细记录总计/明细个数
                                targetRow[rootID] = Convert.ToDecimal(targetRow[rootID]) / denominator;
                            }

                        }
                    }
                }
            }

            return table;
        }




#endregion

        /// <summary>
        /// 合并二维图 结果集复合表生成：
        /// </summary>
        private DataTable CreateResultTable()
        {
            // Defines columns in the order of the group arrays: X columns with ResultData's types,
            // sort columns, one decimal column per FieldType, ExpressType or BaseValue Y, then the
            // divisor columns. A Y of any other type gets no column. targetIndexs is rebuilt on
            // each call.
            targetIndexs = new List<int>();
            DataTable table = new DataTable();
            DataColumn[] cs1 = new DataColumn[Data.XS.Count];
            table.TableName = "resultTable";
            DataColumn column;
            for (int i = 0; i < Data.XS.Count; i++)//数据结构体拼接xy轴数据
            {
                calcuX cx = XS[i];
                Type t = this.ResultData.Columns[cx.FieldName].DataType;
                column = new DataColumn(cx.FieldName, t) { Caption = cx.KeyColumnCaption };
                table.Columns.Add(column);
                cs1[i] = column;
            }

            // Uses the same ordering and skip rules as the sort-field collection in DoCalculate,
            // so the sort columns fall in the same order as the sort slots.
            if (Data.ChartSortType == ChartSortType.FieldSort && Data.Sorts.Count > 0)//排序设置FieldSort 指定列 CountSort 计数排序
            {
                Data.Sorts.Sort(ChartSortComparison);//排序条件
                for (int i = 0; i < Data.Sorts.Count; i++)
                {
                    string str = Data.Sorts[i].SortField;
                    bool flag = false;
                    foreach (ChartX cx in Data.XS)
                    {
                        if (str.Equals(cx.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        if (ResultData.Columns.Contains(str))
                        {
                            Type type = ResultData.Columns[str].DataType;
                            column = table.Columns.Add(str, type);
                            column.Caption = str;//列名
                        }
                    }
                }
            }
            for (int i = 0; i < YS.Count; i++)
            {
                Type t = typeof(decimal);
                calcuY cy = YS[i];
                column = null;
                int j = -1;
                switch (cy.YType)
                {
                    case ChartYType.FieldType:
                        // FieldType columns are named field name plus one-based order number, so
                        // Sales at OrderIndex 0 becomes Sales1; the expression rewriting,
                        // averaging and unit code address Y columns by this form.
                        string colName = cy.FieldName + (cy.Y.OrderIndex + 1).ToString(); //目标数据列名称
                        t = typeof(decimal);
                        column = new DataColumn(colName, t) { Caption = cy.Caption };
                        break;
                    case ChartYType.ExpressType: //分母类型情况时
                        // j is the position the column is about to take, so targetIndexs points at
                        // it.
                        j = table.Columns.Count;
                        string colName2 = cy.FieldName; //目标数据列名称
                        t = typeof(decimal);
                        column = new DataColumn(colName2, t) { Caption = cy.Caption };

                        break;
                    case ChartYType.BaseValue://Y基线类型，目标列
                        j = table.Columns.Count;
                        string colName3 = cy.FieldName; //目标数据列名称
                        t = typeof(decimal);
                        column = new DataColumn(colName3, t) { Caption = cy.Caption };
                        break;
                }
                if (j > -1)
                {
                    targetIndexs.Add(j);
                }
                if (column != null)
                {
                    table.Columns.Add(column);
                }


            }

            //表格列中+范围外分母列
            for (int i = 0; i < colsInExpress.Count; i++)
            {
                // The index is taken before Add, which makes it the new column's position.
                targetIndexs.Add(table.Columns.Count);
                table.Columns.Add(colsInExpress[i], typeof(decimal));
            }
            return table;
        }

        /// <summary>
        /// Returns the X field names, then each pivot's FieldName for non-field pivots or
        /// TargetFieldName for field pivots, passed through AddInListWhetherNotIn; a null Data.XS
        /// or Data.Pivots is skipped.
        /// </summary>
        protected override string[] CreateMacthFields()
        {
            List<string> list = new List<string>();
            if (Data.XS != null)
            {
                foreach (ChartX cx in Data.XS)
                {
                    StringProcessor.AddInListWhetherNotIn(list, cx.FieldName, false);
                }
            }
            if (Data.Pivots != null)
            {
                foreach (ChartPivotStructure pv in Data.Pivots)
                {
                    StringProcessor.AddInListWhetherNotIn(list, (pv.IsFieldPivot == 0 ? pv.FieldName : pv.TargetFieldName), false);
                }
            }
            return list.ToArray();
        }
    }

    #endregion
}
