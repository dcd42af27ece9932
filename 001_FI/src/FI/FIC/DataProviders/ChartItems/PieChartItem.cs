/*
 * Computes the data for a pie chart: it picks one indicator (Y) and folds the rows of ResultData
 * into one group per combination of X values, summing the indicator and any fields its formula
 * uses and counting rows. A row must pass every pivot (legend) value selection and an optional
 * custom filter. Under pivot linkage it also records, per pivot, which values occur in rows that
 * satisfy the other pivots. DoCalculate sets the shared y and colsInExpress fields, folds the
 * rows, then calls CreateResultTable, whose columns must line up with each group's slot array. The
 * grouped table is then sorted, trimmed and scaled, and the pivot value tables are filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Pie variant of the dimension chart: DoCalculate fills a ChartResultData with one row per X
    /// group plus the legend value tables for every pivot.
    /// </summary>
    internal class PieChartItem : DimChartItem
    {
        /// <summary>
        /// Selected indicator. DoCalculate assigns it before anything else, and CreateResultTable
        /// reads it to add the indicator column, so CreateResultTable may only run after that
        /// selection.
        /// </summary>
        private calcuY y;
        /// <summary>
        /// Names of the fields referenced by an expression indicator. Each name gets its own summed
        /// slot per group and its own decimal column, and those columns are removed again once the
        /// expression has been evaluated.
        /// </summary>
        private readonly List<string> colsInExpress = new List<string>(); //无公式字段列表


        public PieChartItem(BaseChartStructure chartStructure) : base(chartStructure)
        {
        }

        /// <summary>
        /// Works in four stages: choose the indicator, scan every row once to filter it and
        /// accumulate it into its X group, turn the groups into a sorted and trimmed table, then
        /// build the pivot legend tables. Each group is an object array whose layout is fixed by
        /// colLen and sortIndex below.
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {
            string vColVal;
            string vValue;
            string sKey;
            string key;

            int i;
            int j;
            int dimCount;

            int k;
            int totalSortLen;
            int colLen;
            int xPivotCount;
            int MaxPivotIndex = 0;
            bool bPivotValueTrue = false;
            string PivotValueFieldName = string.Empty;



            bool isInPivot;
            bool bOk;
            bool isNew;
            bool colorInSortFields;
            bool needCreateVByPivot;

            object colData;
            object[] pivotKeyData;
            object[] xColVals;
            object[] row;


            DataTable resultTable;
            DataTable pivotTable;
            DataRow drNew;
            DataRow drSort;
            PivotInfo pivot;

            var valType = new Dictionary<string, string>();//pivotValue的类型
            decimal value1;
            decimal value2;
            decimal rValue;

            object val1;
            object val2;




            DimChartItem.calcuX x;
            Dictionary<string, string> dbColNames;
            Dictionary<string, object[]> xStringKeyQuery;
            Dictionary<string, object[]>[] PivotKeyQuery;
            Dictionary<string, object[]>[] PivotKeyQueryInPivot = null;

            DataTable resTable;

            List<PivotInfo> _PivotsTmp;
            List<calcuY> YsInExpress;//有公式字段列表

            // Both prepare steps run before the indicator lookup because the lookup and the
            // grouping read the prepared YS and XS lists.
            PrepareXExpress();

            PrepareYExpress();
            y = null;




            // An empty requested id is replaced with the default indicator id, and that
            // replacement stays in Args for the caller; new Guid throws if DefaultY is not a valid
            // GUID string.
            if (Args.YIID.Equals(Guid.Empty))
            {
                Args.YIID = new Guid(Data.DefaultY);
            }
            // After a successful break, i still holds the index of the match, and YS[i] further
            // down depends on that.
            for (i = 0; i < YS.Count; i++)
            {
                if (YS[i].IID.Equals(Args.YIID.ToString()))
                {
                    y = YS[i];
                    break;
                }
            }
            // A requested id that matches nothing falls back to the default id, and if that also
            // fails, to the first indicator; YS must then hold at least one entry, and i is reset
            // so YS[i] stays equal to y.
            if (y == null)
            {
                Args.YIID = new Guid(Data.DefaultY);
                for (i = 0; i < YS.Count; i++)
                {
                    if (YS[i].IID.Equals(Args.YIID.ToString()))
                    {
                        y = YS[i];
                        break;
                    }
                }
                if (y == null)
                {
                    y = YS[0];
                    i = 0;
                }
            }
            result.YFieldName = y.IID.ToString();
            // For a formula indicator, every field name in its reference list ends up in
            // colsInExpress exactly once. The nested loop adds the first name that matches some
            // indicator's field and removes it from the list, and the foreach then adds whatever
            // is left.
            if (y.YType == ChartYType.IndicatorExpess) //YType == 2时
            {
                var list = YS[i].RefFields;
                var flag = false;

                for (i = 0; i < YS.Count; i++)
                {
                    for (j = 0; j < list.Count; j++)
                    {
                        vValue = list[j];
                        if (vValue.Equals(YS[i].FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            flag = true;
                            if (!colsInExpress.Contains(vValue))
                            {
                                colsInExpress.Add(vValue);
                            }
                            list.Remove(vValue);
                            break;
                        }
                    }
                    if (flag)
                    {
                        break;
                    }
                }
                foreach (var str in list)
                {
                    if (!colsInExpress.Contains(str))
                    {
                        colsInExpress.Add(str);
                    }
                }
            }
            // Collects the indicators whose field is referenced by the formula, matching names
            // case-insensitively; the helper run after the last row uses them.
            YsInExpress = new List<calcuY>(); // YsInExpress:保存指标表达式
            if (colsInExpress.Count > 0)
            {
                for (i = 0; i < YS.Count; i++)
                {
                    if (colsInExpress.Exists(t => t.Equals(YS[i].FieldName, StringComparison.OrdinalIgnoreCase)))
                    {
                        YsInExpress.Add(YS[i]);
                    }
                }
            }





            #region 处理xys排序

            // Advanced sorting keeps only sort fields that are not X dimensions and that exist in
            // ResultData; each one gets a slot in the group array after the dimensions.
            if (Data.ChartSortType == ChartSortType.Advanced) //选择了高级排序
            {
                Data.Sorts.Sort(ChartSortComparison);
                foreach (var each in Data.Sorts)
                {
                    isInPivot = false;
                    foreach (var chartX in Data.XS)
                    {
                        if (each.SortField.Equals(chartX.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            isInPivot = true;
                            break;
                        }
                    }
                    if (!isInPivot && ResultData.Columns.Contains(each.SortField))
                    {
                        sortFieldNames.Add(new KeyValuePair<string, string>(each.SortField, each.SortDirection));
                    }
                }
            }
            dimCount = Data.XS.Count;
            totalSortLen = sortFieldNames.Count;
            int sortIndex;
            // Group slot layout: dimensions, sort fields, the indicator sum, one sum per formula
            // field, and a row count in the last slot. Example: 2 dimensions, 1 sort field and 2
            // formula fields give 2+1+1+2+1 = 7 slots, with the indicator at 3, formula sums at 4
            // and 5, and the count at 6.
            colLen = dimCount + totalSortLen + 1 + colsInExpress.Count + 1;

            string colorName = Data.ColorScheme != null && ResultData.Columns.Contains(Data.ColorScheme)
                ? Data.ColorScheme
                : null;
            colorInSortFields = false;
            // colorInSortFields becomes true when the color column is not already a sort field;
            // one more slot is then inserted just before the count. In the example above colLen
            // grows to 8 and the color sits at 6.
            if (colorName != null && !sortFieldNames.Any(kf => kf.Key == colorName))
            {
                colLen = colLen + 1;
                colorInSortFields = true;
            }


            // sortIndex is the position of the indicator sum; formula sums start at sortIndex + 1.
            sortIndex = dimCount + totalSortLen;

            // Linkage needs at least two pivots, and in that mode only pivots with IsFieldPivot 0
            // take part, kept in the order they have in _Pivots.
            needCreateVByPivot = Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1;
            if (needCreateVByPivot)
            {
                _PivotsTmp = new List<PivotInfo>();
                foreach (var pivotInfo in _Pivots)
                {
                    if (pivotInfo.Pivot.IsFieldPivot == 0)
                    {
                        _PivotsTmp.Add(pivotInfo);
                    }
                }
            }
            else
            {
                _PivotsTmp = _pivotsFromDataTable;
            }
            xPivotCount = _PivotsTmp.Count;
            // For each pivot, pvtLen holds the number of its sort fields and PivotKeyQuery maps
            // each distinct lower-cased value to its key array. The key array holds the sort field
            // values followed by the value itself, or just the value.
            int[] pvtLen = new int[xPivotCount];
            xStringKeyQuery = new Dictionary<string, object[]>();
            PivotKeyQuery = new Dictionary<string, object[]>[xPivotCount];
            for (i = 0; i < xPivotCount; i++)
            {
                PivotKeyQuery[i] = new Dictionary<string, object[]>();
                pvtLen[i] = _PivotsTmp[i].Pivot.Sorts.Count;
            }
            if (needCreateVByPivot)
            {
                PivotKeyQueryInPivot = new Dictionary<string, object[]>[xPivotCount];
                for (i = 0; i < xPivotCount; i++)
                {
                    PivotKeyQueryInPivot[i] = new Dictionary<string, object[]>();
                }
            }
            // Reduces each column type to "decimal", "datetime" or "string", keyed by the
            // lower-cased column name; every later value comparison picks its rule from this map,
            // so each pivot field and filter field must be a ResultData column.
            for (i = 0; i < ResultData.Columns.Count; i++)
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
                        valType.Add(ResultData.Columns[i].ColumnName.ToLower(), "decimal");
                        break;
                    case "datetime":
                        valType.Add(ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    default:
                        valType.Add(ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }
            // Reused buffer for the current row's X values; it is overwritten on every row before
            // it is read.
            row = new object[Data.XS.Count];
            // Counts how often each raw indicator value occurs, used when the indicator's
            // calculation option is the repeat mode; the only key used is sortIndex as text, so
            // counts are pooled over all groups.
            var resList = new Dictionary<string, Dictionary<object, int>>();
            #endregion

            #region 结果数据集的处理

            foreach (DataRow dataRow in ResultData.Rows)
            {
                // Records every distinct value of each pivot, whether or not the row passes the
                // filters. The key is lower-cased, so "A" and "a" share one entry that keeps the
                // spelling and sort values of the first row that has it.
                for (i = 0; i < xPivotCount; i++)
                {
                    pivot = _PivotsTmp[i];
                    vColVal = dataRow[pivot.PivotName] == DBNull.Value
                        ? ""
                        : dataRow[pivot.PivotName].ToString().TrimEnd();
                    if (!PivotKeyQuery[i].ContainsKey(vColVal.ToLower()))
                    {
                        // A data-source pivot or one without sort fields needs only the value;
                        // otherwise the sort values come first and the value goes last, at index
                        // pvtLen[i].
                        if (pivot.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                        {
                            pivotKeyData = new object[1];
                            pivotKeyData[0] = vColVal;
                        }
                        else
                        {
                            pivotKeyData = new object[pvtLen[i] + 1];
                            for (j = 0; j < pvtLen[i]; j++)
                            {
                                pivotKeyData[j] = dataRow[pivot.Pivot.Sorts[j].SortField] is DBNull
                                    ? ""
                                    : dataRow[pivot.Pivot.Sorts[j].SortField].ToString().TrimEnd();
                            }
                            pivotKeyData[pvtLen[i]] = vColVal;
                        }
                        PivotKeyQuery[i].Add(vColVal.ToLower(), pivotKeyData);
                    }
                }

                // For pivot i, MaxPivotIndex counts how many pivots the row agrees with. Pivot i
                // itself always counts, and so does any pivot with an empty field or whose first
                // selected value is "@all". Any other pivot counts when the row's value equals one
                // of its selected values. Example: with three pivots, pivot 0's value is recorded
                // only when the row matches the selections of pivots 1 and 2.
                if (needCreateVByPivot)
                {

                    bOk = false;
                    for (i = 0; i < xPivotCount; i++)
                    {
                        bOk = false;
                        MaxPivotIndex = 0;
                        bPivotValueTrue = false;
                        PivotValueFieldName = string.Empty;
                        foreach (PivotInfo thisPivotInfo in _PivotsTmp)
                        {
                            PivotValueFieldName = thisPivotInfo.Pivot.FieldName;
                            if (PivotValueFieldName == _PivotsTmp[i].Pivot.FieldName)//如果两个值相同，计数加一
                            {
                                MaxPivotIndex++;
                            }
                            else if (PivotValueFieldName == "" || string.Equals(thisPivotInfo.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))//如果是@all也继续往下面计算
                            {
                                MaxPivotIndex++;
                            }
                            else
                            {
                                colData = dataRow[PivotValueFieldName];
                                bPivotValueTrue = false;
                                vColVal = colData == null ? "" : colData.ToString().TrimEnd();
                                foreach (var pValue in thisPivotInfo.PivotValue.PValue)
                                {
                                    // Date values match when both are equal to the second; an
                                    // empty cell matches only an empty or "@null" selection, and
                                    // an empty selection never matches a filled cell.
                                    if (valType[PivotValueFieldName.ToLower()] == "datetime")
                                    {
                                        if (string.IsNullOrEmpty(vColVal))
                                        {
                                            if (pValue == "" || pValue == "@null")
                                            {
                                                bPivotValueTrue = true;
                                                break;
                                            }
                                        }

                                        if (pValue == "" || pValue == "@null" || string.IsNullOrEmpty(vColVal) ||
                                            string.IsNullOrEmpty(pValue))
                                        {
                                            continue;
                                        }

                                        if (Convert.ToDateTime(vColVal).ToString("yyyy-MM-dd HH:mm:ss") !=
                                            Convert.ToDateTime(pValue).ToString("yyyy-MM-dd HH:mm:ss"))
                                        {
                                            continue;
                                        }

                                        bPivotValueTrue = true;
                                        break;
                                    }
                                    // Numeric values are compared as decimals, with the same empty
                                    // and "@null" rules as dates.
                                    if (valType[PivotValueFieldName.ToLower()] == "decimal")
                                    {
                                        if (string.IsNullOrEmpty(vColVal))
                                        {
                                            if (pValue == "" || pValue == "@null")
                                            {
                                                bPivotValueTrue = true;
                                                break;
                                            }
                                        }

                                        if (pValue == "" || pValue == "@null" || string.IsNullOrEmpty(vColVal) ||
                                            string.IsNullOrEmpty(pValue) ||
                                            Convert.ToDecimal(vColVal) != Convert.ToDecimal(pValue))
                                        {
                                            continue;
                                        }

                                        bPivotValueTrue = true;
                                        break;
                                    }
                                    {
                                        // Only text columns get this far, since the date and
                                        // number branches above always either break or continue;
                                        // text matches ignore case.
                                        if (pValue.Equals(vColVal, StringComparison.OrdinalIgnoreCase))
                                        {
                                            bPivotValueTrue = true;
                                            break;
                                        }
                                    }
                                }
                                if (bPivotValueTrue)
                                {
                                    MaxPivotIndex++;
                                }
                            }
                        }
                        // All pivots agreeing means the row belongs to the linked view, so pivot
                        // i's value is recorded for the linkage step.
                        if (MaxPivotIndex.Equals(_PivotsTmp.Count))
                        {
                            bOk = true;
                        }
                        if (bOk)
                        {
                            pivot = _PivotsTmp[i];
                            vColVal = dataRow[pivot.Pivot.FieldName] == DBNull.Value
                                ? ""
                                : dataRow[pivot.PivotName].ToString().TrimEnd();
                            // Date values are normalised to one text form so the same moment
                            // written differently still maps to one key.
                            if (!string.IsNullOrEmpty(vColVal) && valType[pivot.Pivot.FieldName.ToLower()] == "datetime")
                            {
                                vColVal = Convert.ToDateTime(vColVal).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (!PivotKeyQueryInPivot[i].ContainsKey(vColVal.ToLower()))
                            {
                                if (pivot.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                                {
                                    pivotKeyData = new object[1];
                                    pivotKeyData[0] = vColVal;
                                }
                                else
                                {
                                    pivotKeyData = new object[pvtLen[i] + 1];
                                    for (j = 0; j < pvtLen[i]; j++)
                                    {
                                        pivotKeyData[j] = dataRow[pivot.Pivot.Sorts[j].SortField] == DBNull.Value
                                            ? ""
                                            : dataRow[pivot.Pivot.Sorts[j].SortField].ToString().TrimEnd();
                                    }
                                    pivotKeyData[pvtLen[i]] = vColVal;
                                }
                                PivotKeyQueryInPivot[i].Add(vColVal.ToLower(), pivotKeyData);
                            }
                        }
                    }



                }

                //第一步：特殊维度值的过滤，检查单元格值是否适合该值集 
                isInPivot = true;
                // A row passes only if, for every pivot, its cell matches at least one selected
                // value; the loop stops at the first pivot that fails.
                foreach (var pivotValue in PivotValues)
                {
                    vColVal = pivotValue.Pivot.FieldName.ToLower();
                    colData = dataRow[vColVal];
                    vValue = colData == null ? "" : colData.ToString().TrimEnd();
                    bOk = false;
                    // With NotShowALL set to 1, an "@all" selection is skipped rather than
                    // accepting every row, so only the pivot's other selected values can match.
                    var bNotShowAll =
                        pivotValue.Pivot.NotShowALL == 1; //权威机构基本情况统计表需要设置为true，这样在设置@all时不显示全部的行数
                    for (i = 0; i < pivotValue.Count; i++)
                    {
                        sKey = pivotValue.GetValue(i);
                        if (string.Equals(sKey, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            if (bNotShowAll)
                            {
                                continue;
                            }
                            bOk = true;
                            break;
                        }
                        // The switch's break statements leave only the switch; the bOk check after
                        // it ends the scan of selected values once one matches.
                        switch (valType[vColVal])
                        {
                            case "datetime":
                                // For dates, an empty or "@null" selection matches only a DBNull
                                // cell. DayMode compares calendar days, a pivot Format compares
                                // the formatted text, and otherwise values are compared to the
                                // second. Example: 2020-01-05 08:00 and 2020-01-05 17:30 match in
                                // DayMode but not otherwise.
                                if (string.IsNullOrEmpty(sKey) || sKey == "@null")
                                {
                                    if (colData is DBNull)
                                    {
                                        bOk = true;
                                        break;
                                    }
                                }

                                if (string.IsNullOrEmpty(sKey) || sKey == "@null" || colData is DBNull)
                                {
                                    bOk = false;
                                    break;
                                }
                                if (pivotValue.Pivot.ValueMode == ChartPivotValueMode.DayMode)
                                {
                                    bOk = Convert.ToDateTime(sKey).ToString("yyyy-MM-dd") ==
                                          Convert.ToDateTime(colData).ToString("yyyy-MM-dd");
                                    break;
                                }
                                if (string.IsNullOrEmpty(pivotValue.Pivot.Format))
                                {
                                    bOk = Convert.ToDateTime(sKey).ToString("yyyy-MM-dd HH:mm:ss") ==
                                          Convert.ToDateTime(colData).ToString("yyyy-MM-dd HH:mm:ss");
                                    break;
                                }

                                bOk = Convert.ToDateTime(sKey).ToString(pivotValue.Pivot.Format) ==
                                      Convert.ToDateTime(colData).ToString(pivotValue.Pivot.Format);

                                break;
                            case "decimal":
                                // For numbers, an empty selection is treated as "@null" and
                                // matches only a DBNull cell; otherwise the cell and the selection
                                // are compared as decimals.
                                if (string.IsNullOrEmpty(sKey))
                                {
                                    sKey = "@null";
                                }

                                if (sKey.ToLower() == "@null")
                                {
                                    bOk = colData is DBNull;
                                    break;
                                }

                                if (string.IsNullOrEmpty(sKey))
                                {
                                    rValue = decimal.MinValue;
                                    sKey = rValue.ToString();
                                }
                                if (colData is DBNull)
                                {
                                    rValue = decimal.MinValue;
                                }
                                else
                                {
                                    rValue = Convert.ToDecimal(colData);
                                }

                                bOk = rValue == Convert.ToDecimal(sKey);
                                break;
                            default:
                                if (sKey.Equals(vValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    bOk = true;
                                }
                                break;
                        }
                        if (bOk)
                        {
                            break;
                        }
                    }
                    isInPivot &= bOk;
                    if (!isInPivot)
                    {
                        break;
                    }
                }
                // The custom filter is consulted only for rows that already passed the pivot
                // selections.
                if (isInPivot && FCustomerFilter != null)
                {
                    isInPivot = DataCompareHelper.IsValid(dataRow, FCustomerFilter);
                }


                sKey = "";
                for (i = 0; i < Data.XS.Count; i++)
                {
                    x = XS[i];
                    // A DBNull X value becomes an empty string, so null and empty cells fall into
                    // the same group.
                    row[i] = dataRow[x.FieldName] == DBNull.Value ? "" : dataRow[x.FieldName];
                    // Each value is followed by a separator, so a pair such as "ab"+"c" and
                    // "a"+"bc" produces different keys and stays in two groups.
                    sKey += row[i] + "\u0001";
                }
                // Lower-casing makes grouping case-insensitive, so "North" and "north" form one
                // group that keeps the values of the first row seen.
                key = sKey.ToLower();



                xColVals = null;
                // With CreateXByPivot set to 0, a group is created even for rows the filters
                // reject, so every X value appears in the result even if nothing is summed into
                // it. Dimension and sort values are copied only when the group is created, so they
                // come from its first row.
                if (isInPivot || Data.CreateXByPivot == 0)
                {
                    //针对相同的key，只做一次sums[]数组的初始化
                    if (!xStringKeyQuery.TryGetValue(key, out xColVals))
                    {
                        xColVals = new object[colLen];
                        xStringKeyQuery.Add(key, xColVals);

                        //Sums[]()第1位开始赋值为每行的行头维字典值，初始化X轴的维度数组
                        for (i = 0; i < dimCount; i++)
                        {
                            xColVals[i] = row[i];
                        }
                        //Sums[]()维度之后开始赋值为每行的排序字段值
                        for (i = 0; i < totalSortLen; i++)
                        {
                            xColVals[i + dimCount] = dataRow[sortFieldNames[i].Key];
                        }
                    }
                }

                // Marks the last row of ResultData; the final calculation step must run only once,
                // after every row has been folded in.
                isNew = ResultData.Rows.IndexOf(dataRow) == ResultData.Rows.Count - 1;
                //计算相同xkey下的yFieldName的sum值
                if (isInPivot || isNew)
                {
                    // Only rows that passed the filters change the sums. A new slot holds null,
                    // and Convert treats null as zero, so the first increment gives 1.
                    if (isInPivot)
                    {
                        //最后一位放计数，所以这里+1
                        xColVals[xColVals.Length - 1] =
                            Convert.ToInt32(xColVals[xColVals.Length - 1]) + 1;
                        // Adds this row's indicator value to the group sum, with DBNull counted as
                        // zero. Example: rows with 5 and 3 in the same group leave 8 in slot
                        // sortIndex.
                        if (y.YType == ChartYType.Default)
                        {
                            string thekey = sortIndex.ToString();
                            object thevalue = dataRow[y.FieldName];

                            value1 = dataRow[y.FieldName] == DBNull.Value
                                ? decimal.Zero
                                : Convert.ToDecimal(dataRow[y.FieldName]);

                            value2 = (xColVals[sortIndex] == DBNull.Value
                                ? decimal.Zero
                                : Convert.ToDecimal(xColVals[sortIndex]));


                            rValue = (value1 + value2);

                            xColVals[sortIndex] = rValue;

                            // Counts occurrences of each raw indicator value for the repeat
                            // option.
                            if (y.Y.CalcYType == CalcYTypeOption.CalcYTypeOption_Repeat)
                            {

                                if (!resList.ContainsKey(thekey))
                                {
                                    Dictionary<object, int> thedict = new Dictionary<object, int>();
                                    thedict.Add(thevalue, 1);
                                    resList.Add(thekey, thedict);
                                }
                                else if (resList[thekey].ContainsKey(thevalue))
                                {
                                    resList[thekey][thevalue] = resList[thekey][thevalue] + 1;
                                }
                                else
                                {
                                    resList[thekey].Add(thevalue, 1);
                                }
                            }



                        }

                        // Each formula field is summed into its own slot after the indicator, with
                        // DBNull counted as zero, so the expression can later be evaluated from
                        // group totals.
                        for (i = 0; i < colsInExpress.Count; i++)
                        {
                            value1 = dataRow[colsInExpress[i]] == DBNull.Value
                                ? decimal.Zero
                                : Convert.ToDecimal(dataRow[colsInExpress[i]]);

                            value2 = xColVals[sortIndex + 1 + i] == DBNull.Value
                                ? decimal.Zero
                                : Convert.ToDecimal(xColVals[sortIndex + 1 + i]);

                            rValue = (value1 + value2);

                            xColVals[sortIndex + 1 + i] = rValue;
                        }

                    }


                    // Runs after the last row's sums are added, handing all groups, the indicator,
                    // the formula indicators and the repeat counts to the helper. If ResultData
                    // has no rows, the loop body never runs and this step is skipped.
                    if (isNew)
                    {
                        CalcYHelper.CalcAllYValueWtihCalcYTypeOptionForPie(sortIndex, xStringKeyQuery, y, YsInExpress, resList);
                    }



                    // The color slot is overwritten by each later row that reaches here, so a
                    // group keeps the color value of its last contributing row; xColVals is null
                    // when the last row was rejected and no group was opened.
                    if (colorInSortFields && xColVals != null)
                    {
                        xColVals[colLen - 2] = dataRow[colorName];
                    }
                }
            }



            #region 过滤、分组

            // The table's columns are created in the same order as the group slots (dimensions,
            // sort fields, indicator, formula fields), then the color column and the count column
            // are appended, so values can be copied by position.
            resultTable = CreateResultTable();
            if (colorName != null && !resultTable.Columns.Contains(colorName))
            {
                resultTable.Columns.Add(colorName, typeof(string));
            }

            resultTable.BeginLoadData();
            resultTable.Columns.Add(VALRITRA2DCOUNT, typeof(int));
            // colLen now refers to the table's column count rather than the slot count.
            colLen = resultTable.Columns.Count; //列数
            foreach (var list in xStringKeyQuery)
            {
                drNew = resultTable.NewRow();
                for (i = 0; i < colLen; i++)
                {
                    // A value the column cannot take is skipped and that cell keeps its default
                    // instead of aborting the whole row.
                    try
                    {
                        drNew[i] = list.Value[i];
                    }
                    catch
                    {
                    }
                }

                resultTable.Rows.Add(drNew);
            }
            resultTable.AcceptChanges();
            resultTable.EndLoadData();


            resTable = resultTable;
            #endregion
            // For a tree dimension, the X option defaults to "@all" when nothing is selected and
            // is filled from the dimension's source table.
            if (XS[0].IsTree)
            {
                result.X = new OptionInfo
                {
                    DefVal = Args.SelectedX == null || Args.SelectedX != null && string.IsNullOrEmpty(Args.SelectedX.SelectedValue)
                        ? "@all"
                        : Args.SelectedX.SelectedValue
                };
                DataTable dt = GetSourceDataTable(DataSourceType.X, XS[0].FieldName);
                dt = FormatXResultTable(dt, XS[0].IsTree);
                result.X.SetData(dt);
            }

            // For a data-source dimension, the display names are resolved into the table; the X
            // option survives only for a tree dimension.
            if (XS[0].UseDataSource)
            {
                ProcessXNameColumn(XS[0], resTable);
                if (XS[0].DisplayValueColumn)
                {
                    FillXNameValues(resultTable);
                }
                if (!XS[0].IsTree)
                {
                    result.X = null;
                }
            }

            resTable = resultTable;
            if (XS[0].IsTree)
            {
                // A tree dimension replaces the flat table with the output of
                // CalculateXLevelsData.
                resTable = CalculateXLevelsData(resultTable);
            }

            // The count column is needed only up to this point, so it is dropped from a copy.
            resultTable = resTable.Copy();
            resultTable.Columns.Remove(VALRITRA2DCOUNT);
            #region 上升下降视图的特殊处理
            dbColNames = new Dictionary<string, string>();
            // For a formula indicator, a computed column evaluates the translated formula over the
            // summed formula fields of each row. Its name is the field name plus its hash text, so
            // it differs from the indicator column into which the values are copied.
            if (y.YType == ChartYType.IndicatorExpess)
            {
                vColVal = y.FieldName;
                key = y.FieldName.GetHashCode().ToString();
                vValue = vColVal + key;
                dbColNames.Add(vValue, y.FieldName);

                resultTable.Columns.Add(vValue, typeof(decimal), FICUtility.AnalyzeExpression(y.Express));
            }

            if (dbColNames.Count > 0)
            {
                foreach (DataRow dr in resultTable.Rows)
                {
                    foreach (var item in dbColNames)
                    {
                        dr[item.Value] = dr[item.Key];
                    }
                }
            }
            // The computed column is removed before the formula field columns below, because a
            // DataTable refuses to remove a column that an expression column still references.
            foreach (KeyValuePair<string, string> column in dbColNames)
            {
                resultTable.Columns.Remove(column.Key);
            }
            #endregion

            for (i = 0; i < colsInExpress.Count; i++)
            {
                if (resultTable.Columns.Contains(colsInExpress[i]))
                {
                    resultTable.Columns.Remove(colsInExpress[i]);
                }
            }

            // Sorting by Y uses the direction of the sort entry whose field equals the indicator
            // caption, defaulting to ascending, and rebuilds the rows in that order in a cloned
            // table.
            if (Data.ChartSortType == ChartSortType.ByYSort)
            {
                var ySort = Data.Sorts.FirstOrDefault(srt => srt.SortField == y.Caption);
                string direction = ySort != null ? ySort.SortDirection : "ASC";

                var resultTable1 = resultTable.Clone();
                foreach (DataRow t in resultTable.Select("", y.FieldName + " " + direction))
                {
                    drSort = resultTable1.NewRow();
                    drSort.ItemArray = t.ItemArray;
                    resultTable1.Rows.Add(drSort);

                    drSort.AcceptChanges();
                }

                resultTable = resultTable1;
            }
            else
            {
                //排序
                resultTable = SortResultTable(resultTable, false, colorName);
            }


            //筛选前N条
            if (Data.MaxRecCount > 0 && resultTable.Rows.Count > Data.MaxRecCount)
            {
                for (i = resultTable.Rows.Count - 1; i >= Data.MaxRecCount; i--)
                {
                    resultTable.Rows.RemoveAt(i);
                }
            }

            #region 处理维度（图例）记录集数据
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            i = 0;
            // Under linkage, i advances for each pivot with IsFieldPivot 0 in _Pivots order,
            // matching how _PivotsTmp was filled, so i indexes _PivotsTmp, pvtLen and
            // PivotKeyQuery.
            foreach (PivotInfo info in _Pivots)
            {
                CalculationPivotValue calcPivotValue = info.PivotValue;
                PivotValueResult pivotResult = info.PivotResult;
                pivotResult.AllData = true;
                // For pivots that are neither data-source nor field pivots, the legend table is
                // built from the values collected during the scan. isAsc and arrFieldType hold one
                // entry per sort field, plus a last entry for the pivot field itself, which always
                // sorts ascending.
                if (info.Pivot.UseDataSource == 0 && info.Pivot.IsFieldPivot == 0)
                {
                    var isAsc = new bool[_PivotsTmp[i].Pivot.Sorts.Count + 1];
                    var arrFieldType = new string[_PivotsTmp[i].Pivot.Sorts.Count + 1];
                    for (k = 0; k <= pvtLen[i]; k++)
                    {
                        if (k < pvtLen[i])
                        {
                            isAsc[k] = !_PivotsTmp[i].Pivot.Sorts[k].SortDirection.Equals("desc",
                                StringComparison.OrdinalIgnoreCase);
                            PivotValueFieldName = _PivotsTmp[i].Pivot.Sorts[k].SortField;
                        }
                        else
                        {
                            isAsc[k] = true;
                            PivotValueFieldName = _PivotsTmp[i].Pivot.FieldName;
                        }

                        switch (ResultData.Columns[PivotValueFieldName].DataType.Name.ToLower())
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
                    pivotTable = pivotResult.Table;

                    #region 排序
                    var ListPair = PivotKeyQuery[i].ToList();
                    // The comparer reuses k, sKey, value1, value2, val1 and val2 from the method,
                    // so no code around the sort may rely on them. Without sort fields the pivot
                    // value itself is compared; otherwise sort fields are compared in order until
                    // one differs. Empty numbers count as 0, and dates compare as "yyyy-MM-dd
                    // HH:mm:ss" text, which orders them chronologically.
                    ListPair.Sort(delegate (KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
                    {
                        var num = 0;
                        if (pvtLen[i] == 0)
                        {
                            if (arrFieldType[0] == "decimal")
                            {
                                sKey = A.Value[0] == null || A.Value[0] is DBNull ? "0" : A.Value[0].ToString();
                                if (sKey == "")
                                {
                                    sKey = "0";
                                }

                                value1 = Convert.ToDecimal(sKey);


                                sKey = B.Value[0] == null || B.Value[0] is DBNull ? "0" : B.Value[0].ToString();
                                if (sKey == "")
                                {
                                    sKey = "0";
                                }

                                value2 = Convert.ToDecimal(sKey);

                                if (value1 == value2)
                                {
                                    num = 0;
                                }
                                else if (value1 < value2)
                                {
                                    num = -1;
                                }
                                else
                                {
                                    num = 1;
                                }
                            }
                            else if (arrFieldType[0] == "datetime")
                            {
                                val1 = A.Value[0] == null || A.Value[0] is DBNull || A.Value[0].ToString() == ""
                                    ? ""
                                    : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                val2 = B.Value[0] == null || B.Value[0] is DBNull || B.Value[0].ToString() == ""
                                    ? ""
                                    : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");

                                num = string.Compare((string)val1, (string)val2, true);
                            }
                            else
                            {
                                val1 = A.Value[0] == null || A.Value[0] is DBNull ? "" : A.Value[0].ToString();
                                val2 = B.Value[0] == null || B.Value[0] is DBNull ? "" : B.Value[0].ToString();
                                num = string.Compare((string)val1, (string)val2, true);
                            }
                        }
                        else
                        {
                            // Keys whose sort fields are all equal compare as 0 and List.Sort does
                            // not keep their original order.
                            for (k = 0; k < pvtLen[i]; k++)
                            {
                                if (arrFieldType[k] == "decimal")
                                {
                                    sKey = A.Value[k] == null || A.Value[k] is DBNull ? "0" : A.Value[k].ToString();
                                    if (sKey == "")
                                    {
                                        sKey = "0";
                                    }

                                    value1 = Convert.ToDecimal(sKey);


                                    sKey = B.Value[k] == null || B.Value[k] is DBNull ? "0" : B.Value[k].ToString();
                                    if (sKey == "")
                                    {
                                        sKey = "0";
                                    }

                                    value2 = Convert.ToDecimal(sKey);

                                    if (value1 == value2)
                                    {
                                        num = 0;
                                    }
                                    else if (value1 < value2)
                                    {
                                        num = -1;
                                    }
                                    else
                                    {
                                        num = 1;
                                    }
                                }
                                else if (arrFieldType[k] == "datetime")
                                {
                                    val1 = A.Value[k] == null || A.Value[k] is DBNull || A.Value[k].ToString() == ""
                                        ? ""
                                        : Convert.ToDateTime(A.Value[k]).ToString("yyyy-MM-dd HH:mm:ss");
                                    val2 = B.Value[k] == null || B.Value[k] is DBNull || B.Value[k].ToString() == ""
                                        ? ""
                                        : Convert.ToDateTime(B.Value[k]).ToString("yyyy-MM-dd HH:mm:ss");

                                    num = string.Compare((string)val1, (string)val2, true);
                                }
                                else
                                {
                                    val1 = A.Value[k] == null || A.Value[k] is DBNull ? "" : A.Value[k].ToString();
                                    val2 = B.Value[k] == null || B.Value[k] is DBNull ? "" : B.Value[k].ToString();
                                    num = string.Compare((string)val1, (string)val2, true);
                                }
                                if (!isAsc[k])
                                {
                                    num *= -1;
                                }
                                if (num != 0)
                                {
                                    break;
                                }
                            }
                        }
                        return num;
                    });
                    #endregion


                    // Each sorted value goes into the first two columns of the legend table, read
                    // from index pvtLen[i], where the pivot value sits in the key array.
                    for (k = 0; k < ListPair.Count; k++)
                    {
                        drNew = pivotTable.LoadDataRow(new object[]
                        {
                            ListPair[k].Value[pvtLen[i]], ListPair[k].Value[pvtLen[i]], null, null
                        }, true);
                        // For number and date pivots, an empty value is shown as "@null", the same
                        // token the filters use to select empty cells.
                        if (valType[info.Pivot.FieldName.ToLower()] != "string")
                        {
                            if (drNew[0] is DBNull || drNew[0].ToString() == "")
                            {
                                drNew[0] = "@null";
                                drNew[1] = "@null";
                                drNew.AcceptChanges();
                            }
                        }
                    }
                    pivotTable.AcceptChanges();
                    i++;
                }
                else if (info.Pivot.IsFieldPivot == 0 & needCreateVByPivot)
                {
                    i++;
                }
                result.PivotValues.Add(calcPivotValue.PivotValue, pivotResult);
            }
            #endregion

            //指标显示投影单位
            if (y.Unit != 0)
            {
                foreach (DataRow dr in resultTable.Rows)
                {
                    if (dr[y.FieldName] is DBNull || dr[y.FieldName] == null)
                    {
                        dr[y.FieldName] = 0;
                    }
                    else
                    {
                        dr[y.FieldName] = Convert.ToDecimal(dr[y.FieldName]) / y.Unit;
                    }
                }
            }

            ProcessLastRecords(resultTable, result);

            result.Data = resultTable;



            // Data-source pivot tables are re-sorted and refilled in place rather than replaced,
            // so result.PivotValues, which holds the same result objects, sees the new order.
            foreach (PivotInfo info in _Pivots)
            {
                if (info.Pivot.UseDataSource == 1)
                {
                    DataTable table2 = SortPivotResult(info.PivotResult.Table, info.Pivot.Sorts,
                        info.PivotCaption);
                    info.PivotResult.Table.Clear();
                    foreach (DataRow importRow in table2.Rows)
                    {
                        info.PivotResult.Table.ImportRow(importRow);
                    }
                }
            }

            // Passes the values recorded for rows matching all other pivots to the linkage step.
            if (needCreateVByPivot)
            {
                ProcessPivotLinkage(_PivotsTmp, PivotKeyQueryInPivot);
            }

            foreach (PivotInfo info in _Pivots)
            {
                CalculationPivotValue value = info.PivotValue;
                var table = info.PivotResult.Table;
                // When a legend has more rows than the configured maximum, a full copy is kept in
                // AllValueTable and deduplicated with the flag false; the displayed table is
                // deduplicated with the flag true in every case.
                if (table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    info.PivotResult.AllValueTable = table.Copy();
                    DistinctPivotDataTable(info.PivotResult.AllValueTable, info.Pivot, value.PValue, false,
                        needCreateVByPivot);
                }
                {
                    DistinctPivotDataTable(table, info.Pivot, value.PValue, true, needCreateVByPivot);
                }
            }
            #endregion

        }

        /// <summary>
        /// 根据请求选项创建结果数据集的列
        /// </summary>
        /// <returns>新的数据结果集</returns>
        private DataTable CreateResultTable()
        {

            // Builds only the column set, with no rows; the order must match DoCalculate's slot
            // layout for the positional copy.
            var resultTable = new DataTable();
            var xColumns = new DataColumn[Data.XS.Count];
            resultTable.TableName = "resultTable";
            //循环所有x轴的值，向结果集中添加对应的列
            for (int i = 0; i < Data.XS.Count; i++)
            {
                DimChartItem.calcuX thisX = XS[i];
                var ftyp = this.ResultData.Columns[thisX.FieldName].DataType;
                var dc = new DataColumn(thisX.FieldName, ftyp)
                {
                    Caption = thisX.KeyColumnCaption
                };
                resultTable.Columns.Add(dc);
                xColumns[i] = dc;
            }
            // sortFieldNames was already filled earlier in DoCalculate; clearing it first means
            // rebuilding from the same sorts does not duplicate entries.
            sortFieldNames.Clear();
            //高级排序
            if (Data.ChartSortType == ChartSortType.Advanced && Data.Sorts.Count > 0)
            {
                Data.Sorts.Sort(ChartSortComparison);
                for (int i = 0; i < Data.Sorts.Count; i++)
                {
                    var cs = Data.Sorts[i];
                    var sortField = cs.SortField;
                    var isInDims = false;
                    foreach (var x in Data.XS)
                    {
                        if (sortField.Equals(x.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            isInDims = true;
                            break;
                        }
                    }
                    if (!isInDims)
                    {
                        if (this.ResultData.Columns.Contains(sortField))
                        {
                            var type = this.ResultData.Columns[sortField].DataType;
                            sortFieldNames.Add(new KeyValuePair<string, string>(sortField, cs.SortDirection));
                            var dc = resultTable.Columns.Add(sortField, type);
                            dc.Caption = sortField;
                        }
                    }
                }
            }

            //Pie图增加指标列
            switch (y.YType)
            {
                case ChartYType.Default:
                    {
                        string fn = y.FieldName;
                        var ftyp = typeof(decimal);
                        var dc = new DataColumn(fn, ftyp)
                        {
                            Caption = y.Caption
                        };
                        resultTable.Columns.Add(dc);
                        break;
                    }
                case ChartYType.MaxValue:
                case ChartYType.IndicatorExpess:
                    {
                        string fn = y.FieldName;
                        var ftyp = typeof(decimal);
                        var dc = new DataColumn(fn, ftyp)
                        {
                            Caption = y.Caption
                        };
                        resultTable.Columns.Add(dc);
                        break;
                    }
            }
            //处理公式扩展指标
            for (int j = 0; j < colsInExpress.Count; j++)
            {
                resultTable.Columns.Add(colsInExpress[j], typeof(Decimal));
            }

            return resultTable;

        }



    }
}
