/*
 * Turns the rows of ResultData into a grouped chart table plus sorted pivot value lists.
 * DoCalculate first works out which extra columns it needs, then makes one pass over the rows. In
 * that pass it records each pivot's distinct values, tests the row against the selected pivot
 * values and an optional filter, and adds passing rows into per-group slot arrays in xDic,
 * finishing the aggregates on the last row. It then copies those arrays into the table from
 * CreateResultTable, whose column order must match the slot layout, evaluates Scale expressions,
 * rescales by Unit and sorts. CreateMacthFields separately lists the field names of XS and the
 * pivots.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.HelpClass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders.ChartItems
{
    class D2ChartItem : DimChartItem
    {
        /// <summary>
        /// Passes the chart definition straight to the base; all the calculation work happens in
        /// DoCalculate.
        /// </summary>
        public D2ChartItem(BaseChartStructure ItemData) : base(ItemData)
        {

        }

        /// <summary>
        /// Holds the fields that Scale Y expressions refer to but that are not Regular Y fields
        /// themselves. DoCalculate fills it before CreateResultTable reads it. Each name becomes a
        /// hidden decimal column summed per group so the expressions can read it, and the column is
        /// dropped once they are evaluated. A name is only added when missing, so repeated
        /// calculations do not duplicate it.
        /// </summary>
        readonly List<string> colsInExpress = new List<string>();

        /// <summary>
        /// Parallel to colsInExpress: each entry is added together with the name at the same
        /// position. It holds the YS index where the Regular search stopped, which is the last
        /// index when no match was found.
        /// </summary>
        readonly List<int> colsInExpressIndex = new List<int>();

        /// <summary>
        /// Runs in a fixed order: collect extra columns, build the typed column map, make one pass
        /// over the ResultData rows, fill the result table, build the pivot value tables, then
        /// post-process the table. Each group's slot array holds the X values, then the extra sort
        /// field values, then the Y sums, then the expression column sums, then a row count in the
        /// last slot. For example, 2 XS, 1 sort field, 3 YS and 1 expression column give length 8,
        /// with the Y sums at 3 to 5, the expression sum at 6 and the count at 7.
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {

            string key;
            decimal value1;
            decimal value2;
            object obj1;
            object obj2;
            Dictionary<string, string> typeColumn = new Dictionary<string, string>();
            object[] val;
            string pFieldName;
            string str;
            string str2;
            string str3;
            calcuY ey;
            DateTime time;

            PrepareXExpress();
            PrepareYExpress();
            foreach (calcuY yy in YS)
            {
                // For every field a Scale Y refers to, the inner loop looks for a Regular Y with
                // the same name, ignoring case. Only fields without such a match are collected,
                // because Regular Y values already have their own sum slots. Example: YS holding
                // Regular Sales and Scale Rate, with Rate referring to Sales and Cost, adds only
                // Cost, with refIndex 1 because the search ran to the end.
                if (yy.YType == ChartYType.Scale)
                {
                    foreach (string s in yy.RefFields)
                    {
                        int refIndex = 0;
                        bool b = false;
                        for (int i = 0; i < YS.Count; i++)
                        {
                            b = YS[i].YType == ChartYType.Regular && YS[i].FieldName.Equals(s, StringComparison.OrdinalIgnoreCase);
                            refIndex = i;
                            if (b) break;
                        }
                        // This Contains check is case-sensitive, while the Regular search above
                        // ignores case.
                        if (!b && !colsInExpress.Contains(s))
                        {
                            colsInExpress.Add(s);
                            colsInExpressIndex.Add(refIndex);
                        }
                    }
                }
            }

            // With a custom sort, every sort field that is not one of the XS field names and that
            // exists in ResultData is queued in sortFieldNames. Its value from the group's first
            // row is stored after the X values so the table can later be sorted on it.
            // CreateResultTable repeats the same filter, which keeps its extra columns in the same
            // order as these slots.
            if (Data.ChartSortType == ChartSortType.Custom)
            {
                // Sorting in place here, and again in CreateResultTable with the same comparison,
                // gives both passes the same sort field order.
                Data.Sorts.Sort(new Comparison<ChartSort>(ChartSortComparison));
                foreach (ChartSort sort in Data.Sorts)
                {
                    bool bIsX = false;
                    foreach (ChartX xx in Data.XS)
                    {
                        if (sort.SortField.Equals(xx.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            bIsX = true;
                            break;
                        }
                    }
                    if (!bIsX)
                    {
                        if (ResultData.Columns.Contains(sort.SortField))
                        {
                            sortFieldNames.Add(new KeyValuePair<string, string>(sort.SortField, sort.SortDirection));

                        }
                    }

                }
            }

            int xFieldCount = Data.XS.Count;
            int yFieldCount = Data.YS.Count;

            // Counts the sort fields queued above; their slots directly follow the X values.
            int xNameCount = sortFieldNames.Count;

            int exCount = colsInExpress.Count;

            int length = xFieldCount + xNameCount + yFieldCount + exCount + 1;// 供计算的单行新行的长度

            //记录XS和XName字段在dataRow下的起始下标
            int startIndex = xFieldCount + xNameCount;

            // Linkage mode needs more than one pivot. Only then are the non-field pivots of
            // _Pivots used, and only then are the extra showAllpDic lists built.
            var showAll = Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1;//显示全部数据字段

            List<PivotInfo> pivots;
            int pivotCount;
            if (showAll)
            {
                pivots = new List<PivotInfo>();
                foreach (PivotInfo pivot1 in _Pivots)
                {
                    if (pivot1.Pivot.IsFieldPivot == FieldPivot.False)
                    {
                        pivots.Add(pivot1);
                    }
                }
            }
            else
            {
                pivots = _pivotsFromDataTable;
            }
            pivotCount = pivots.Count;

            // For each pivot index p, pDic[p] maps a lowercased pivot value to its stored array.
            // pivotDataSourceSortFieldCount[p] holds how many sort fields that pivot has, which
            // sets the array's length.
            int[] pivotDataSourceSortFieldCount = new int[pivotCount];
            Dictionary<string, object[]> xDic = new Dictionary<string, object[]>();
            Dictionary<string, object[]>[] pDic = new Dictionary<string, object[]>[pivotCount];
            Dictionary<string, object[]>[] showAllpDic = null;
            for (int i = 0; i < pivotCount; i++)
            {
                pDic[i] = new Dictionary<string, object[]>();
                pivotDataSourceSortFieldCount[i] = pivots[i].Pivot.Sorts.Count;
            }
            if (showAll)
            {
                showAllpDic = new Dictionary<string, object[]>[pivotCount];
                for (int i = 0; i < pivotCount; i++)
                    showAllpDic[i] = new Dictionary<string, object[]>();
            }


            // Maps each lowercased column name to one of three kinds, decimal, datetime or string,
            // by the lowercased CLR type name. Every later comparison branches on this map. Any
            // type not listed, such as Boolean, is treated as string.
            for (int i = 0; i < ResultData.Columns.Count; i++) //为每列生成数据类型
            {
                switch (ResultData.Columns[i].DataType.Name.ToLower())
                {
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "single":
                    case "double":
                    case "decimal":
                        typeColumn.Add(ResultData.Columns[i].ColumnName.ToLower(), "decimal");

                        break;
                    case "datetime":
                        typeColumn.Add(ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    default:
                        typeColumn.Add(ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }

            //第一次循环 将数据源中y XSName 轴以及pivot轴生成对应的字典
            //依次是
            //xDic Key:XsNames的值拼成的小写字符串  Value:Y在本次分析中未经处理的值，字典中最后一个元素是计入了多少次
            //pDic 大小为 pivotDataSourceSortFieldCount+ pivot个数
            //pDic[x][Key:对应Pivot在数据源中的字段的值] Value：xs,xName,y，不数据源,Pivot分别该行的[XS.Count+X.Name.Count+Y.Count]
            //加入了数据源的Pivot数目
            //pivotValue 常规的主数据 小写的字符串+Pivot大小写不变的值  value0 到最后一个次，1.

            object[] xValues = new object[Data.XS.Count];
            // Keyed by the group key plus the slot index of a Count-type Y, for example a row's
            // group key followed by 3. Each value counts how often each raw cell value occurred in
            // that group, and the whole map is handed to CalcYHelper together with xDic on the
            // last row.
            Dictionary<string, Dictionary<object, int>> calcXMethodCountDic = new Dictionary<string, Dictionary<object, int>>();

            foreach (DataRow row in ResultData.Rows)
            {
                string text;
                object item;

                // Records every distinct value of each pivot, whether or not the row passes the
                // filters below. The cell is read by PivotName and trimmed, and a DB null becomes
                // empty. A datetime value, judged by the kind of Pivot.FieldName, is rewritten as
                // yyyy-MM-dd HH:mm:ss, so different source formats of one instant collapse into
                // one key.
                for (int p = 0; p < pivotCount; p++)// pivot个数
                {
                    PivotInfo currentPivotInfo = pivots[p];
                    key = row[currentPivotInfo.PivotName] == DBNull.Value ? "" : row[currentPivotInfo.PivotName].ToString().TrimEnd();
                    //时间类型format
                    if (!string.IsNullOrEmpty(key) && typeColumn[currentPivotInfo.Pivot.FieldName.ToLower()] == "datetime")
                    {
                        DateTime dt = Convert.ToDateTime(key);

                        key = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    // Keys are compared lowercased, so values differing only in case share one
                    // entry, which keeps the casing of the first row seen. The array holds just
                    // the value, or, when the pivot has sort fields and UseDataSource is not YES,
                    // the row's sort field values followed by the value. With two sort fields it
                    // is [s0, s1, value]; the later sort reads the leading slots and displays the
                    // last one.
                    if (!pDic[p].ContainsKey(key.ToLower()))
                    {
                        if (currentPivotInfo.Pivot.UseDataSource == DataSourceFieldPivot.YES || pivotDataSourceSortFieldCount[p] == 0)
                        {
                            val = new object[1];
                            val[0] = key;
                        }
                        else
                        {
                            val = new object[pivotDataSourceSortFieldCount[p] + 1];
                            for (int i = 0; i < pivotDataSourceSortFieldCount[p]; i++)
                            {
                                val[i] = row[currentPivotInfo.Pivot.Sorts[i].SortField] == DBNull.Value ? "" : row[currentPivotInfo.Pivot.Sorts[i].SortField].ToString().TrimEnd();
                            }
                            val[pivotDataSourceSortFieldCount[p]] = key;
                        }

                        pDic[p].Add(key.ToLower(), val);
                    }

                }
                //此循环中 pivot.value输出的范围全为字符串表示的数据
                #region showAll

                if (showAll)
                {
                    PivotInfo currentPivot;
                    bool isMatch = false;
                    // For each pivot p, counts how many of all pivots the row satisfies. Any pivot
                    // with the same field name as p counts, as does any pivot with an empty field
                    // name or whose first selected value is @all. Every other pivot counts when
                    // any of its selected values equals the row's value for that field. When every
                    // pivot counts, the row's value for p goes into showAllpDic[p], so each list
                    // holds only the values still reachable under the other pivots' selections.
                    for (int p = 0; p < pivotCount; p++)
                    {
                        isMatch = false;
                        int num14 = 0;
                        bool flag11 = false;
                        pFieldName = string.Empty;
                        foreach (PivotInfo pivotItem in pivots)
                        {
                            pFieldName = pivotItem.Pivot.FieldName;
                            if (pFieldName == pivots[p].Pivot.FieldName)
                            {
                                num14++;
                            }
                            else if (pFieldName == "" || string.Equals(pivotItem.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                            {
                                num14++;
                            }
                            else
                            {
                                item = row[pFieldName];
                                flag11 = false;
                                // DataRow cells hold DBNull rather than null, and DBNull converts
                                // to an empty string, so text is empty for a missing value.
                                text = (item == null) ? "" : item.ToString().TrimEnd();

                                string[] strArray4 = pivotItem.PivotValue.PValue?.ToArray();
                                int num15 = 0;
                                while (true)
                                {
                                    if (num15 >= strArray4.Length)
                                    {
                                        break;
                                    }
                                    string str6 = strArray4[num15];
                                    // Datetime cells match when both sides are empty or @null, or
                                    // when both parse to the same instant at second precision.
                                    // Decimal cells are compared numerically, so 5 and 5.00 match.
                                    // All other kinds use a case-insensitive text comparison
                                    // against the trimmed cell.
                                    if (typeColumn[pFieldName.ToLower()] == "datetime")// 值一定是可以或者不可以转成datetime
                                    {
                                        if (string.IsNullOrEmpty(text))
                                        {
                                            if ((str6 == "") || (str6 == "@null"))
                                            {
                                                flag11 = true;
                                                break;
                                            }
                                        }
                                        if ((!(str6 == "") && !(str6 == "@null")) && (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(str6)))
                                        {
                                            time = Convert.ToDateTime(text);
                                            if (time.ToString("yyyy-MM-dd HH:mm:ss") == Convert.ToDateTime(str6).ToString("yyyy-MM-dd HH:mm:ss"))
                                            {
                                                flag11 = true;
                                                break;
                                            }
                                        }
                                    }
                                    else if (typeColumn[pFieldName.ToLower()] == "decimal") // 值一定是可以或者不可以转成decimal
                                    {
                                        if (string.IsNullOrEmpty(text))
                                        {
                                            if ((str6 == "") || (str6 == "@null"))
                                            {
                                                flag11 = true;
                                                break;
                                            }
                                        }
                                        if ((!(str6 == "") && !(str6 == "@null")) && (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(str6)))
                                        {
                                            if (Convert.ToDecimal(text) == Convert.ToDecimal(str6))
                                            {
                                                flag11 = true;
                                                break;
                                            }
                                        }
                                    }
                                    else if (str6.Equals(text, StringComparison.OrdinalIgnoreCase))
                                    {
                                        flag11 = true;
                                        break;
                                    }
                                    num15++;
                                }
                                if (flag11)
                                {
                                    num14++;
                                }
                            }
                        }
                        if (num14.Equals(pivots.Count))
                        {
                            isMatch = true;
                        }
                        if (isMatch)
                        {
                            currentPivot = pivots[p];
                            // Applies the same date formatting, lowercased key and array layout as
                            // the pDic pass above, so both kinds of list store comparable keys.
                            key = row[currentPivot.Pivot.FieldName] == DBNull.Value ? "" : row[currentPivot.PivotName].ToString().TrimEnd();

                            if (!string.IsNullOrEmpty(key) && typeColumn[currentPivot.Pivot.FieldName.ToLower()] == "datetime")
                            {
                                DateTime dt = Convert.ToDateTime(key);
                                key = dt.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (!showAllpDic[p].ContainsKey(key.ToLower()))
                            {
                                if (currentPivot.Pivot.UseDataSource == DataSourceFieldPivot.YES || pivotDataSourceSortFieldCount[p] == 0)
                                {
                                    val = new object[1];
                                    val[0] = key;
                                }
                                else
                                {
                                    val = new object[pivotDataSourceSortFieldCount[p] + 1];
                                    for (int i = 0; i < pivotDataSourceSortFieldCount[p]; i++)
                                    {
                                        val[i] = row[currentPivot.Pivot.Sorts[i].SortField] == DBNull.Value ? "" : row[currentPivot.Pivot.Sorts[i].SortField].ToString().TrimEnd();
                                    }
                                    val[pivotDataSourceSortFieldCount[p]] = key;
                                }

                                showAllpDic[p].Add(key.ToLower(), val);
                            }
                        }
                    }
                }

                #endregion showAll

                //此循环计算匹配闭合的条件，并将最终此条数据是否匹配的条件放入 isMatch中
                bool flag = true;
                // Within one CalculationPivotValue the selected values are alternatives, so the
                // first match ends the inner loop. Across pivots the results are ANDed, and the
                // first failure stops the outer loop. For example, a region selection of East or
                // West combined with a category selection of A passes a West row in category A but
                // not a North row.
                foreach (CalculationPivotValue calcPivotValue in PivotValues)
                {
                    pFieldName = calcPivotValue.Pivot.FieldName.ToLower();
                    item = row[pFieldName];
                    text = (item == null) ? "" : item.ToString().TrimEnd();
                    bool isMatch = false;
                    bool notShowAll = calcPivotValue.Pivot.NotShowALL == 1;

                    for (int j = 0; j < calcPivotValue.Count; j++)
                    {
                        str2 = calcPivotValue.GetValue(j);
                        // @all matches every row unless NotShowALL is 1. In that case @all is
                        // skipped and the remaining values decide, so a pivot whose only value is
                        // @all then matches nothing.
                        if (string.Equals(str2, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!notShowAll)
                            {
                                isMatch = true;
                                break;
                            }
                            continue;
                        }

                        switch (typeColumn[pFieldName])
                        {
                            case "datetime":
                                {
                                    // An empty or @null selection matches only a DB null cell, and
                                    // any other pairing with one empty side fails. Otherwise both
                                    // sides are parsed as dates and compared as text. Month mode
                                    // compares the date part, an empty Format compares down to
                                    // seconds, and a Format compares whatever that format keeps,
                                    // so a year-only format matches any date in that year.
                                    if (string.IsNullOrEmpty(str2) || str2 == "@null")
                                    {
                                        if (item is DBNull)
                                        {
                                            isMatch = true;

                                            break;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(str2) || str2 == "@null" || item is DBNull)
                                    {
                                        isMatch = false;

                                        break;
                                    }

                                    if (calcPivotValue.Pivot.ValueMode == ChartPivotValueMode.Month)
                                    {
                                        str3 = Convert.ToDateTime(str2).ToString("yyyy-MM-dd");
                                        isMatch = str3 == Convert.ToDateTime(item).ToString("yyyy-MM-dd");

                                        break;
                                    }
                                    if (string.IsNullOrEmpty(calcPivotValue.Pivot.Format))
                                    {
                                        str3 = Convert.ToDateTime(str2).ToString("yyyy-MM-dd HH:mm:ss");
                                        isMatch = str3 == Convert.ToDateTime(item).ToString("yyyy-MM-dd HH:mm:ss");

                                        break;
                                    }
                                    str3 = Convert.ToDateTime(str2).ToString(calcPivotValue.Pivot.Format);
                                    isMatch = str3 == Convert.ToDateTime(item).ToString(calcPivotValue.Pivot.Format);

                                    break;
                                }
                            case "decimal":
                                {
                                    // An empty selection is turned into @null, which matches only
                                    // a DB null cell. Otherwise a DB null cell is replaced by -1
                                    // before the numeric comparison, so a selected value of -1
                                    // also matches missing cells.
                                    if (string.IsNullOrEmpty(str2))
                                    {
                                        str2 = "@null";
                                    }
                                    if (str2.ToLower() == "@null")
                                    {
                                        isMatch = item is DBNull;

                                        break;
                                    }
                                    if (string.IsNullOrEmpty(str2))
                                    {
                                        str2 = Convert.ToDecimal(-1).ToString();
                                    }
                                    if (item is DBNull)
                                    {
                                        item = Convert.ToDecimal(-1).ToString();
                                    }

                                    isMatch = Convert.ToDecimal(item) == Convert.ToDecimal(str2);

                                    break;
                                }
                            default:
                                {
                                    if (str2.Equals(text, StringComparison.OrdinalIgnoreCase))
                                    {
                                        isMatch = true;
                                    }

                                    break;
                                }
                        }

                        if (isMatch)
                        {
                            break;
                        }
                    }
                    flag &= isMatch;

                    if (!flag)
                    {
                        break;
                    }
                }
                //如果用户在分析时写了格式化表达式，在linkage中进行格式化表达式的过滤
                if (flag && FCustomerFilter != null)
                {
                    flag = DataTableProvider.DataCompareHelper.IsValid(row, FCustomerFilter);
                }
                //取得xname value
                str = "";
                // Builds the group key from the XS fields. Datetime values are normalized to
                // yyyy-MM-dd HH:mm:ss so that equal instants group together. DB nulls become empty
                // strings and so group with each other.
                for (int i = 0; i < Data.XS.Count; i++)
                {
                    calcuX xx = XS[i];
                    if (typeColumn[xx.FieldName.ToLower()] == "datetime")
                    {
                        xValues[i] = (row[xx.FieldName] != DBNull.Value) ? Convert.ToDateTime(row[xx.FieldName]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                    }
                    else
                    {
                        xValues[i] = row[xx.FieldName] == DBNull.Value ? "" : row[xx.FieldName].ToString().TrimEnd();

                    }
                    str += ((xValues[i] == null) ? "" : xValues[i].ToString()) + "\u0001";
                }
                // The group key is the X values, each followed by a separator character, and
                // lowercased. For example, "ab"+"c" and "a"+"bc" end up in different groups.
                text = str.ToLower();

                val = null;// 提示报错，但是if结构本身确保了不会出现报错信息 所以此处的null可以先赋为null，再进行布尔判断

                //如果行满足条件或 闭合数据源类型为表达式
                //用Xy和Xname进行分组
                if (flag || Data.CreateXByPivot == 0)
                {
                    if (!xDic.TryGetValue(text, out val))
                    {
                        val = new object[length]; //length 表示 val.length           
                        xDic.Add(text, val);
                        for (int i = 0; i < xFieldCount; i++)
                        {
                            val[i] = xValues[i];
                        }
                        for (int i = 0; i < xNameCount; i++)
                        {
                            // 起始下标为所有xs的个数
                            val[i + xFieldCount] = row[sortFieldNames[i].Key];
                        }
                    }

                }

                //当满足条件或是当前是最后一条，计算YShow的数据
                if (flag || ResultData.Rows.IndexOf(row) == ResultData.Rows.Count - 1)
                {
                    // The enclosing check also admits the last row even when it fails the filters,
                    // because that row triggers the CalcYHelper pass. That pass finishes the Y
                    // values for all groups only after every row has been added. With no rows in
                    // ResultData it never runs, and xDic stays empty.
                    if (flag) // 满足闭合条件时为y添加对应数据源中Y Express的数据
                    {
                        // val is non-null here: flag being true means the branch above ran and
                        // found or created the group. Fresh slots hold null, which Convert.ToInt32
                        // and Convert.ToDecimal turn into zero. So the first passing row sets the
                        // count to 1 and each Y slot to that row's value.
                        val[val.Length - 1] = Convert.ToInt32(val[val.Length - 1]) + 1;
                        for (int i = 0; i < yFieldCount; i++)
                        {
                            // Only Regular Y values are summed here, and DB null cells add zero.
                            // The Y at position i uses slot startIndex + i, so the slot layout
                            // follows the YS order. For a Count-type Y, the raw value is also
                            // tallied in calcXMethodCountDic, keeping each value's frequency per
                            // group for CalcYHelper.
                            ey = YS[i];
                            if (ey.YType == ChartYType.Regular)
                            {
                                int exSheiftDataRowValueForStatis = startIndex + i;
                                object currentData = row[ey.FieldName];
                                value1 = (currentData == DBNull.Value) ? decimal.Zero : Convert.ToDecimal(currentData);
                                value2 = (val[exSheiftDataRowValueForStatis] == DBNull.Value) ? decimal.Zero : Convert.ToDecimal(val[exSheiftDataRowValueForStatis]);
                                decimal value3 = value1 + value2;
                                val[exSheiftDataRowValueForStatis] = value3;
                                key = text + (exSheiftDataRowValueForStatis).ToString();
                                if (ey.Y.CalcYType == CalcYTypeOption.Count)
                                {
                                    //把分析中y.CalcYType.Count的结果再存一份
                                    if (!calcXMethodCountDic.ContainsKey(key))
                                    {
                                        Dictionary<object, int> vv = new Dictionary<object, int> { { currentData, 1 } };

                                        calcXMethodCountDic.Add(key, vv);

                                    }
                                    else if (calcXMethodCountDic[key].ContainsKey(currentData))
                                    {
                                        calcXMethodCountDic[key][currentData]++;
                                    }
                                    else
                                    {
                                        calcXMethodCountDic[key].Add(currentData, 1);
                                    }
                                }

                            }

                        }
                        // Referenced non-Y columns are summed the same way into the slots after
                        // the Y sums, so Scale expressions later work on group totals. For
                        // example, Cost values 4 and 6 in one group give 10.
                        for (int i = 0; i < exCount; i++)
                        {
                            value1 = (row[colsInExpress[i]] == DBNull.Value) ? decimal.Zero : Convert.ToDecimal(row[colsInExpress[i]]);
                            value2 = (val[startIndex + yFieldCount + i] == DBNull.Value) ? decimal.Zero : Convert.ToDecimal(val[startIndex + yFieldCount + i]);
                            val[startIndex + yFieldCount + i] = value1 + value2;
                        }



                    }
                    // 时判断条件中封闭，在本次数据源最后一次循环中计算 yShow相应的y值yArvg的y值

                    if (ResultData.Rows.IndexOf(row) == ResultData.Rows.Count - 1)
                    {
                        // 按计算方式计算Y值
                        CalcYHelper.CalcAllYValueWtihCalcYTypeOptionFor2D(yFieldCount, startIndex, xDic, this.YS, calcXMethodCountDic);
                    }
                }

            }
            // Builds the empty table whose columns mirror the slot layout. It must run after
            // colsInExpress is filled, and it resets targetIndexs, which the copy loop below
            // reads.
            DataTable rst = CreateResultTable();

            rst.BeginLoadData();
            // Taken before the count column is added, so the +1 makes the copy loop also cover
            // that column and the last slot, the per-group row count.
            int xAndExFieldCount = rst.Columns.Count + 1;

            rst.Columns.Add(VALRITRA2DCOUNT, typeof(int));
            listPivotIn = new List<bool>();
            // Copies each group into one row, turning empty or null slots into DB null. Datetime
            // slots are parsed back from their normalized text, and the cell stays DB null if
            // parsing fails. pValueMatch goes false on an empty cell outside targetIndexs and back
            // to true on any filled cell. It is recorded per row only when target data is
            // computed, keeping listPivotIn aligned with the table rows.
            foreach (var v in xDic)
            {
                DataRow newRow = rst.NewRow();
                bool pValueMatch = true;


                for (int i = 0; i < xAndExFieldCount; i++)
                {
                    //time 为空设置为DBNull
                    if (rst.Columns[i].DataType.Name.ToLower() == "datetime")
                    {
                        if (v.Value[i] == null || v.Value[i].ToString().Trim() == "")
                        {
                            if (!targetIndexs.Contains(i)) pValueMatch = false;
                            newRow[i] = DBNull.Value;
                        }
                        else
                        {
                            pValueMatch = true;
                            DateTime outDateTime = DateTime.Now;
                            if (DateTime.TryParse(Convert.ToString(v.Value[i].ToString()), out outDateTime))
                            {
                                newRow[i] = outDateTime;
                            }
                        }
                    }
                    else if (v.Value[i] == null || String.IsNullOrEmpty(v.Value[i].ToString().Trim()))
                    {
                        if (!targetIndexs.Contains(i)) pValueMatch = false;
                        newRow[i] = DBNull.Value;
                    }
                    else
                    {
                        pValueMatch = true;
                        newRow[i] = v.Value[i];
                    }


                }
                if (Data.TargetY != null || Args.IsPreview)
                    listPivotIn.Add(pValueMatch);
                rst.Rows.Add(newRow);
            }
            rst.AcceptChanges();
            rst.EndLoadData();
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            int pivotIndex = 0;
            // For each non-field pivot that does not use a data source, builds its value list from
            // its pDic entry, sorted by the pivot's sort fields. pDic and
            // pivotDataSourceSortFieldCount are read at pivotIndex, which advances only for those
            // pivots and, in linkage mode, for the other non-field pivots. Every pivot's result is
            // registered in result.PivotValues.
            foreach (PivotInfo info1 in _Pivots)
            {
                CalculationPivotValue pivotValue = info1.PivotValue;
                PivotValueResult pivotResult = info1.PivotResult;
                pivotResult.AllData = true;
                if ((info1.Pivot.UseDataSource == DataSourceFieldPivot.NO) && (info1.Pivot.IsFieldPivot == FieldPivot.False))
                {
                    int p = pivotIndex;
                    // flagArray marks ascending fields, meaning any direction other than desc.
                    // strArray records the comparison kind of each sort field, plus the kind of
                    // the pivot's own field in the last position.
                    bool[] flagArray = new bool[pivots[p].Pivot.Sorts.Count + 1];
                    string[] strArray = new string[pivots[p].Pivot.Sorts.Count + 1];
                    for (int num13 = 0; num13 <= pivotDataSourceSortFieldCount[p]; num13++)
                    {
                        if (num13 < pivotDataSourceSortFieldCount[p])
                        {
                            flagArray[num13] = !pivots[p].Pivot.Sorts[num13].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                            pFieldName = pivots[p].Pivot.Sorts[num13].SortField;
                        }
                        else
                        {
                            flagArray[num13] = true;
                            pFieldName = pivots[p].Pivot.FieldName;
                        }
                        switch (ResultData.Columns[pFieldName].DataType.Name.ToLower())
                        {
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                            case "single":
                            case "double":
                            case "decimal":
                                strArray[num13] = "decimal";
                                break;
                            case "datetime":
                                strArray[num13] = "datetime";
                                break;
                            default:
                                strArray[num13] = "string";
                                break;
                        }
                    }
                    DataTable table3 = pivotResult.Table;
                    List<KeyValuePair<string, object[]>> list = pDic[p].ToList<KeyValuePair<string, object[]>>();
                    // Without sort fields, the stored value alone is compared ascending by kind.
                    // With sort fields, they are compared in order, each reversed when descending,
                    // and the first difference wins; the pivot's own value is then not used as a
                    // tie-breaker. Decimals treat empty as 0, so 10, 9 and empty sort as empty, 9,
                    // 10 rather than the text order 10, 9. Datetimes compare as fixed-width text,
                    // which follows time order, with empty first.
                    list.Sort(delegate (KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
                    {
                        int num10 = 0;
                        if (pivotDataSourceSortFieldCount[p] == 0)
                        {
                            if (strArray[0] == "decimal")
                            {
                                string aText = (A.Value[0] == null || A.Value[0] is DBNull) ? "0" : A.Value[0].ToString();
                                if (aText == "")
                                {
                                    aText = "0";
                                }
                                value1 = Convert.ToDecimal(aText);
                                string bText = (B.Value[0] == null || B.Value[0] is DBNull) ? "0" : B.Value[0].ToString();
                                if (bText == "")
                                {
                                    bText = "0";
                                }
                                value2 = Convert.ToDecimal(bText);
                                if (value1 == value2)
                                {
                                    return 0;
                                }
                                num10 = (value1 < value2) ? -1 : 1;
                                return num10;
                            }
                            if (strArray[0] == "datetime")
                            {
                                obj1 = ((A.Value[0] == null) || (A.Value[0] is DBNull) || (A.Value[0].ToString() == "")) ? "" : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                obj2 = ((B.Value[0] == null) || (B.Value[0] is DBNull) || (B.Value[0].ToString() == "")) ? "" : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                return string.Compare((string)obj1, (string)obj2, true);
                            }
                            obj1 = ((A.Value[0] == null) || (A.Value[0] is DBNull)) ? "" : A.Value[0].ToString();
                            obj2 = ((B.Value[0] == null) || (B.Value[0] is DBNull)) ? "" : B.Value[0].ToString();
                            return string.Compare((string)obj1, (string)obj2, true);
                        }
                        for (int num13 = 0; num13 < pivotDataSourceSortFieldCount[p]; num13++)
                        {
                            if (strArray[num13] == "decimal")
                            {
                                string aText = (A.Value[num13] == null || A.Value[num13] is DBNull) ? "0" : A.Value[num13].ToString();
                                if (aText == "")
                                {
                                    aText = "0";
                                }
                                value1 = Convert.ToDecimal(aText);
                                string bText = (B.Value[num13] == null || B.Value[num13] is DBNull) ? "0" : B.Value[num13].ToString();
                                if (bText == "")
                                {
                                    bText = "0";
                                }
                                value2 = Convert.ToDecimal(bText);
                                if (value1 == value2)
                                {
                                    num10 = 0;
                                }
                                else
                                {
                                    num10 = (value1 < value2) ? -1 : 1;
                                }
                            }
                            else if (strArray[num13] == "datetime")
                            {
                                obj1 = ((A.Value[num13] == null) || (A.Value[num13] is DBNull) || (A.Value[num13].ToString() == "")) ? "" : Convert.ToDateTime(A.Value[num13]).ToString("yyyy-MM-dd HH:mm:ss");
                                obj2 = ((B.Value[num13] == null) || (B.Value[num13] is DBNull) || (B.Value[num13].ToString() == "")) ? "" : Convert.ToDateTime(B.Value[num13]).ToString("yyyy-MM-dd HH:mm:ss");
                                num10 = string.Compare((string)obj1, (string)obj2, true);
                            }
                            else
                            {
                                obj1 = ((A.Value[num13] == null) || (A.Value[num13] is DBNull)) ? "" : A.Value[num13].ToString();
                                obj2 = ((B.Value[num13] == null) || (B.Value[num13] is DBNull)) ? "" : B.Value[num13].ToString();
                                num10 = string.Compare((string)obj1, (string)obj2, true);
                            }
                            if (!flagArray[num13])
                            {
                                num10 *= -1;
                            }
                            if (num10 != 0)
                            {
                                break;
                            }
                        }
                        return num10;
                    });
                    // Each sorted value is loaded as a row with the value in the first two columns
                    // and null in the next two. For non-string pivots an empty value is stored as
                    // @null, the token the row matching above treats as a missing value.
                    for (int num13 = 0; num13 < list.Count; num13++)
                    {
                        DataTable table4 = table3;
                        object[] values2 = new object[] { list[num13].Value[pivotDataSourceSortFieldCount[p]], list[num13].Value[pivotDataSourceSortFieldCount[p]], null, null };
                        DataRow row3 = table4.LoadDataRow(values2, true);
                        if ((typeColumn[info1.Pivot.FieldName.ToLower()] != "string") && ((row3[0] is DBNull) || (row3[0].ToString() == "")))
                        {
                            row3[0] = "@null";
                            row3[1] = "@null";
                            row3.AcceptChanges();
                        }
                    }
                    table3.AcceptChanges();
                    pivotIndex++;
                }
                else if ((info1.Pivot.IsFieldPivot == FieldPivot.False) && showAll)
                {
                    pivotIndex++;
                }
                result.PivotValues.Add(pivotValue.PivotValue, pivotResult);
            }
            DataTable dataTable;

            // Target data is computed on rst only when a TargetY exists or in preview, the same
            // condition under which listPivotIn was filled.
            if (Data.TargetY != null || Args.IsPreview)
            {
                CalculateTargetData(rst, true);
            }
            var newRst = rst;
            // Needs XS to have at least one entry. In tree mode, result.X is filled from the
            // source data of the first XS field and defaults to @all when nothing is selected.
            // newRst still refers to rst here, so the second target pass works on the same table.
            if (XS[0].IsTree)
            {
                result.X = new OptionInfo();
                result.X.DefVal = Args.SelectedX == null || string.IsNullOrEmpty(Args.SelectedX.SelectedValue) ? "@all" : Args.SelectedX.SelectedValue;
                dataTable = GetSourceDataTable(CustomizableChartItem.DataSourceType.X, XS[0].FieldName);
                dataTable = FormatXResultTable(dataTable, XS[0].IsTree);
                result.X.SetData(dataTable);

                if (Data.TargetY != null || Args.IsPreview)
                    CalculateTargetData(newRst, true);
            }
            // For XS fields with UseDataSource, the name column is processed and, when
            // DisplayValueColumn is set, filled. A non-tree field of this kind sets result.X back
            // to null, including after the tree branch above has set it.
            foreach (DimChartItem.calcuX calcuX in XS)
            {
                if (calcuX.UseDataSource == true)
                {
                    ProcessXNameColumn(calcuX, newRst);
                    if (calcuX.DisplayValueColumn == true)
                    {

                        FillXNameValues(rst, calcuX);
                    }
                    if (calcuX.IsTree == false)
                    {
                        result.X = null;
                    }
                }
            }
            // In tree mode the table is replaced by the result of CalculateXLevelsData. After that
            // the count column is removed, since only the copy loop and target pass above used it.
            if (XS[0].IsTree)
            {

                newRst = CalculateXLevelsData(rst);
            }
            rst = newRst;
            rst.Columns.Remove(VALRITRA2DCOUNT);
            Dictionary<string, string> sss = new Dictionary<string, string>();
            string strExpress = "";


            //在末尾创建计算表达式EH的列
            for (int i = 0; i < YS.Count; i++)
            {
                // Each Scale Y gets a temporary decimal expression column, named from its field
                // name plus that name's hash code. The DataTable evaluates the expression from
                // FICUtility.AnalyzeExpression against each row's group totals, including the
                // hidden expression columns. sss.Add throws if two Scale Y share a field name.
                if (YS[i].YType == ChartYType.Scale)
                {
                    key = YS[i].FieldName + YS[i].FieldName.GetHashCode();
                    sss.Add(key, YS[i].FieldName);
                    strExpress = FICUtility.AnalyzeExpression(YS[i].Express);
                    rst.Columns.Add(key, typeof(decimal), strExpress);


                }
            }


            //移动每行EH列的值给当前Y列
            if (sss.Count > 0)
            {
                // Copies each computed value into the Y column of the same name, because the
                // expression columns are removed right after this.
                foreach (DataRow row in rst.Rows)
                {
                    foreach (KeyValuePair<string, string> item in sss)
                    {
                        row[item.Value] = row[item.Key];
                    }
                }
            }
            //移除创建计算表达式EH的列
            foreach (KeyValuePair<string, string> item in sss)
            {
                // The expression columns go first, because a DataTable will not drop a column that
                // an expression still reads, and the hidden columns removed next are read by these
                // expressions.
                rst.Columns.Remove(item.Key);
            }
            //移除生成的为显示数据的列
            for (int i = 0; i < exCount; i++)
            {
                if (rst.Columns.Contains(colsInExpress[i]))
                {
                    rst.Columns.Remove(colsInExpress[i]);
                }
            }


            //计算数据比
            foreach (calcuY calcuY in YS)
            {
                // Divides non-null values by Unit only after the expressions ran, so Scale results
                // are computed from unscaled totals. For example, Unit 1000 turns 25000 into 25.
                if (calcuY.Unit != 0)
                {
                    foreach (DataRow row in rst.Rows)
                    {
                        if (!(row[calcuY.FieldName] is DBNull))
                        {
                            row[calcuY.FieldName] = (Convert.ToDecimal(row[calcuY.FieldName])) / (decimal)calcuY.Unit;
                        }
                    }
                }
            }



            // Sorting and ProcessLastRecords run on the final rescaled values, and result.Data
            // receives the table they leave.
            rst = SortResultTable(rst, false);
            ProcessLastRecords(rst, result);

            result.Data = rst;
            // Data-source pivots are sorted by SortPivotResult and written back into the same
            // Table object by clearing and importing rows. result.PivotValues already holds that
            // object, so it sees the new order.
            foreach (PivotInfo pivot in _Pivots)
            {
                if (pivot.Pivot.UseDataSource == DataSourceFieldPivot.YES)
                {
                    DataTable pivotResultTable = SortPivotResult(pivot.PivotResult.Table, pivot.Pivot.Sorts, pivot.PivotCaption);
                    pivot.PivotResult.Table.Clear();
                    foreach (DataRow row in pivotResultTable.Rows)
                    {
                        pivot.PivotResult.Table.ImportRow(row);
                    }
                }
            }


            if (showAll)
            {
                // The linkage lists built during the row pass are handed over only now, after the
                // pivot tables above are complete.
                ProcessPivotLinkage(pivots, showAllpDic);
            }
            //pivot基础数据的去重
            foreach (PivotInfo pivot in _Pivots)
            {
                var pivotValue = pivot.PivotValue;
                var pivotResult = pivot.PivotResult;
                // When a pivot has more values than FICParams.PivotValueMaxCount, a full copy is
                // kept in AllValueTable and reduced with the false flag. The main Table is always
                // reduced, with the true flag.
                if (pivotResult.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    pivotResult.AllValueTable = pivotResult.Table.Copy();
                    DistinctPivotDataTable(pivotResult.AllValueTable, pivot.Pivot, pivotValue.PValue, false, showAll);
                }
                DistinctPivotDataTable(pivotResult.Table, pivot.Pivot, pivotValue.PValue, true, showAll);
            }
        }

        /// <summary>
        /// Holds the result table positions of Special and Scale Y columns and of hidden expression
        /// columns; an empty cell at these positions does not clear pValueMatch when groups are
        /// copied. CreateResultTable rebuilds it on each calculation.
        /// </summary>
        private List<int> targetIndexs = new List<int>();

        /// <summary>
        /// Column order must match DoCalculate's slot layout: XS columns with their source types,
        /// then custom sort columns not in XS, then one decimal column per Y, then the hidden
        /// expression columns.
        /// </summary>
        private DataTable CreateResultTable()
        {
            //每次分析前情况上次的targetIndexs列表
            targetIndexs = new List<int>();


            DataTable tbl = new DataTable();
            DataColumn[] targetColumns = new DataColumn[Data.XS.Count];

            tbl.TableName = "resultTable";

            DataColumn xcol;
            for (int i = 0; i < Data.XS.Count; i++)
            {
                DimChartItem.calcuX info = XS[i];

                Type colType = ResultData.Columns[info.FieldName].DataType;
                xcol = new DataColumn(info.FieldName, colType);
                xcol.Caption = info.KeyColumnCaption;
                tbl.Columns.Add(xcol);
                targetColumns[i] = xcol;
            }


            // Repeats DoCalculate's filter for sort fields, so these extra columns line up with
            // the sort value slots.
            if (Data.ChartSortType == ChartSortType.Custom && Data.Sorts.Count > 0)
            {
                Data.Sorts.Sort(new Comparison<ChartSort>(ChartSortComparison));
                for (int i = 0; i < Data.Sorts.Count; i++)
                {
                    string name = Data.Sorts[i].SortField;
                    bool bIsX = false;
                    foreach (ChartX xx in Data.XS)
                    {
                        if (name.Equals(xx.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            bIsX = true;
                            break;
                        }
                    }
                    if (!bIsX)
                    {
                        if (ResultData.Columns.Contains(name))
                        {
                            Type colType = ResultData.Columns[name].DataType;
                            xcol = tbl.Columns.Add(name, colType);
                            xcol.Caption = name;
                        }
                    }


                }
            }

            DataColumn ycol;
            //指标
            for (int i = 0; i < YS.Count; i++)
            {
                Type colType = typeof(decimal);
                calcuY yy = YS[i];
                ycol = null;
                int pos = -1;



                // Every Y becomes a decimal column. Special and Scale ones record their position
                // first, which equals the index the column gets when it is added just below. A Y
                // type outside the three listed adds no column.
                switch (yy.YType)
                {
                    case ChartYType.Regular:
                        string name0 = yy.FieldName;
                        colType = typeof(decimal);
                        ycol = new DataColumn(name0, colType);
                        ycol.Caption = yy.Caption;
                        break;
                    case ChartYType.Special:
                        pos = tbl.Columns.Count;
                        string name2 = yy.FieldName;
                        colType = typeof(decimal);
                        ycol = new DataColumn(name2, colType);
                        ycol.Caption = yy.Caption;
                        break;
                    case ChartYType.Scale:
                        pos = tbl.Columns.Count;
                        string name1 = yy.FieldName;
                        colType = typeof(decimal);
                        ycol = new DataColumn(name1, colType);
                        ycol.Caption = yy.Caption;
                        break;
                    default:
                        break;
                }
                if (pos > -1)
                {
                    targetIndexs.Add(pos);
                }
                if (ycol != null)
                    tbl.Columns.Add(ycol);
            }

            // Each hidden expression column's index is recorded just before it is added, so the
            // recorded value is its own index.
            for (int i = 0; i < colsInExpress.Count; i++)
            {
                targetIndexs.Add(tbl.Columns.Count);
                tbl.Columns.Add(colsInExpress[i], typeof(decimal));
            }
            return tbl;
        }

        /// <summary>
        /// Collects the XS field names followed by the pivot field names, using TargetFieldName for
        /// field pivots, each passed through StringProcessor.AddInListWhetherNotIn. A null XS or
        /// Pivots list is skipped, so the result can be empty.
        /// </summary>
        protected override string[] CreateMacthFields()
        {
            List<string> flds = new List<string>();
            if (Data.XS != null)
            {
                foreach (ChartX part in Data.XS)
                {
                    StringProcessor.AddInListWhetherNotIn(flds, part.FieldName, false);
                }
            }

            if (Data.Pivots != null)
            {
                foreach (ChartPivotStructure part in Data.Pivots)
                {
                    StringProcessor.AddInListWhetherNotIn(flds, part.IsFieldPivot == FieldPivot.False ? part.FieldName : part.TargetFieldName, false);
                }
            }
            return flds.ToArray();
        }



    }
}
