/*
 * Turns ResultData into a chart result. Rows are sorted, their distinct pivot values are
 * collected, and each row is checked against the selected pivot values and the customer filter
 * before it is loaded into a result table. The Y columns of that table then get unit division,
 * name columns and column pruning. UseLinkage, dicPivot, pvtLen and dicPivotLinkage are parallel
 * arrays indexed by the same pivot position. The distinct values gathered during the row scan
 * later become the sorted rows of each pivot's result table. When pivot linkage is on, a second
 * value set, narrowed by the other pivots' selections, goes to ProcessPivotLinkage.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Chart item that computes its result by pivoting and filtering the rows of ResultData in
    /// DoCalculate; CreateMacthFields supplies the field list the base class matches on.
    /// </summary>
    internal class D1ChartItem : DimChartItem
    {

        public D1ChartItem(BaseChartStructure data) : base(data)
        {
        }
        /// <summary>
        /// 流程说明.
        /// ① ResultData是以数据源为维度构成的数据表，要进行透视子表处理，先对数据排序
        /// </summary>
        protected override void DoCalculate(ChartResultData result)
        {

            // Maps each lower-cased ResultData column name to "datetime", "decimal" or "string";
            // it is filled once below and then picks the comparison rule for every pivot, linkage
            // and sort check.
            Dictionary<string, string> pvtValueType = new Dictionary<string, string>();//维属性的数据类型标识
            string tempstr;
            object tempObj1, tempObj2;
            int i;
            string fieldval, fieldname;
            int k, n, pivotLen;
            int linkageMatchCount;
            bool b, ver1;
            object[] o;
            PivotInfo pivotInfo;
            // One dictionary per linked pivot, created only when linkage is on; otherwise it stays
            // null, and it is then neither filled nor passed to ProcessPivotLinkage.
            Dictionary<string, object[]>[] dicPivotLinkage = null;
            //目的首先用于统计透视唯一值，然后用于透视联动
            //用数组存，最后一个值为透视值，其他为此维度的所有排序字段

            //判断是否透视联动
            List<PivotInfo> UseLinkage;//联动的透视数组
            // Linkage needs the PivotLinkage flag and at least two pivots, since with one pivot
            // there is no other selection to narrow it by.
            bool isLinkage = Data.PivotLinkage && Data.Pivots != null && Data.Pivots.Count > 1;
            if (isLinkage)
            {
                //只使用数据源得到的透视结构
                UseLinkage = new List<PivotInfo>();
                ////找出用数据源得到到的透视
                foreach (PivotInfo PPI in this._Pivots)
                {
                    // Only non-field pivots take part in linkage, so every UseLinkage entry here
                    // draws its values from the data rather than from a field list.
                    if (PPI.Pivot.IsFieldPivot == (int)FICIntYesNo.No)
                    {
                        UseLinkage.Add(PPI);
                    }
                }
            }
            else
            {
                UseLinkage = _pivotsFromDataTable;
            }
            // pivotLen sizes pvtLen, dicPivot and dicPivotLinkage, so position i in each refers to
            // UseLinkage[i].
            pivotLen = UseLinkage.Count; //透视属性的个数 及透视字段个数
            int[] pvtLen = new int[pivotLen];
            // Keys are the trimmed, lower-cased pivot values, so values differing only in case or
            // trailing spaces collapse into the first one seen. Each array holds the pivot's
            // sort-field values followed by the pivot value at index pvtLen[i].
            Dictionary<string, object[]>[] dicPivot = new Dictionary<string, object[]>[pivotLen]; //记录透视行,存放DS的字段与排序字段集合 targetFieldName，sortfield1，sortfield2...
            for (i = 0; i < pivotLen; i++)
            {
                dicPivot[i] = new Dictionary<string, object[]>();
                // pvtLen[i] is both the number of sort fields of the pivot and the index of the
                // pivot value inside each stored array.
                pvtLen[i] = UseLinkage[i].Pivot.Sorts.Count;
            }
            if (isLinkage)
            {
                //记录透视ID,存放DS的透视ID与排序字段集合和透视值
                dicPivotLinkage = new Dictionary<string, object[]>[pivotLen];
                for (i = 0; i < pivotLen; i++)
                {
                    dicPivotLinkage[i] = new Dictionary<string, object[]>();
                }
            }
            //排序处理
            string strSort = "";
            // Builds a DataTable.Select sort string. For example, sorts (Amount, desc) and (Name,
            // asc) give "Amount desc,Name asc"; with no sorts it stays empty and Select keeps
            // table order.
            if (Data.Sorts != null)
            {
                foreach (ChartSort chartSort in Data.Sorts)
                {
                    if (strSort != "")
                    {
                        strSort += ",";
                    }
                    strSort += string.Format("{0} {1}", chartSort.SortField, chartSort.SortDirection);
                }
            }
            // The type name is lower-cased before matching. For example, Int32 maps to "decimal",
            // DateTime maps to "datetime", and String or Boolean fall to "string".
            for (i = 0; i < ResultData.Columns.Count; i++)
            {
                switch (ResultData.Columns[i].DataType.Name.ToLower())
                {
                    case "datetime":
                        pvtValueType.Add(ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        pvtValueType.Add(ResultData.Columns[i].ColumnName.ToLower(), "decimal");
                        break;
                    default:
                        pvtValueType.Add(ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }
            //预处理y表达式
            this.PrepareYExpress();
            //创建结果数据表，用于保存Y值数据
            DataTable resultDT = this.CreateResultTable();
            //创建列
            n = 0;
            // Each EXPRESS Y becomes a computed double column whose Expression comes from
            // FICUtility.AnalyzeExpression, so its value follows the other columns of the row.
            for (i = 0; i < YS.Count; i++)
            {
                if (YS[i].YType == ChartYType.EXPRESS)
                {
                    n += 1;
                    DataColumn dc = resultDT.Columns.Add(YS[i].FieldName, typeof(double));
                    dc.Caption = YS[i].Caption;
                    dc.Expression = FICUtility.AnalyzeExpression(YS[i].Express);
                }
            }
            //得到需要加列数
            n = YS.Count;
            for (i = 0; i < n; i++)
            {
                // DATA Ys only get a caption when a column of that name exists, which means it was
                // copied from ResultData.
                if (YS[i].YType == ChartYType.DATA && resultDT.Columns.Contains(YS[i].FieldName))
                {
                    resultDT.Columns[YS[i].FieldName].Caption = YS[i].Caption;
                }
            }

            // An empty filter returns every row in strSort order. That order decides which row's
            // sort values are recorded first for each pivot value, and the order rows enter
            // resultDT.
            DataRow[] rows = this.ResultData.Select("", strSort);
            // Suspends notifications and index maintenance during the bulk LoadDataRow calls; it
            // is paired with EndLoadData after the loop.
            resultDT.BeginLoadData();
            foreach (DataRow dr in rows)
            {
                //分析透视数据
                for (i = 0; i < pivotLen; i++)
                {
                    pivotInfo = UseLinkage[i];
                    // DBNull becomes "", so null and empty pivot cells share the same "" key.
                    if (dr[pivotInfo.PivotName] == DBNull.Value)
                    {
                        fieldval = "";
                    }
                    else
                    {
                        fieldval = dr[pivotInfo.PivotName].ToString().TrimEnd();
                    }

                    if (!string.IsNullOrEmpty(fieldval)
                        && pvtValueType[pivotInfo.Pivot.FieldName.ToLower()] == "datetime")
                    {
                        // Normalizes dates to "yyyy-MM-dd HH:mm:ss", so different text forms of
                        // the same moment land on one key.
                        DateTime dt = Convert.ToDateTime(fieldval);
                        fieldval = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    // First occurrence wins. Later rows with the same value do not replace the
                    // sort values already stored.
                    if (dicPivot[i].ContainsKey(fieldval.ToLower()))
                    {
                        continue;
                    }

                    // With a data-source pivot or no sort fields, the array holds only the pivot
                    // value, at index 0, which equals pvtLen[i] when there are no sorts.
                    if (pivotInfo.Pivot.UseDataSource == (int)FICIntYesNo.Yes || pvtLen[i] == 0)
                    {
                        o = new object[] { fieldval };
                    }
                    else
                    {
                        // For example, two sort fields give o = [sort1, sort2, pivotValue], with
                        // null sort cells stored as "".
                        o = new object[pvtLen[i] + 1];
                        for (k = 0; k < pvtLen[i]; k++)
                        {
                            if (dr[pivotInfo.Pivot.Sorts[k].SortField] == DBNull.Value)
                            {
                                o[k] = "";
                            }
                            else
                            {
                                o[k] = dr[pivotInfo.Pivot.Sorts[k].SortField].ToString().TrimEnd();
                            }
                        }
                        o[pvtLen[i]] = fieldval;
                    }

                    dicPivot[i].Add(fieldval.ToLower(), o);
                }

                //透视联动的
                if (isLinkage)
                {
                    // For each linked pivot i, the row counts only if every linked pivot matches
                    // it. Pivot i itself matches automatically, as do pivots with an empty field
                    // name or whose first selected value is "@all". For example, with Region
                    // selected as "East", a "West" row adds nothing to Product's linkage values.
                    ver1 = false;
                    for (i = 0; i < pivotLen; i++)//循环每个透视双击点的值
                    {
                        ver1 = false;//透视值不在
                        linkageMatchCount = 0;
                        b = false;//
                        string pivotIlkFieldName = string.Empty;
                        foreach (var item in UseLinkage)
                        {
                            pivotIlkFieldName = item.Pivot.FieldName;
                            // The comparison is by field name, so any other linked pivot on the
                            // same field is counted as matched as well.
                            if (pivotIlkFieldName == UseLinkage[i].Pivot.FieldName)
                            {
                                linkageMatchCount++;//透视值相等      
                                continue;
                            }
                            //记录维字段一样 或更统计所有值就不与之匹配
                            if (pivotIlkFieldName == "" || string.Equals(item.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                            {
                                linkageMatchCount++;//透视值相等      
                                continue;
                            }
                            //透视行值
                            tempObj1 = dr[pivotIlkFieldName];
                            b = false;
                            tempstr = tempObj1 == null ? "" : tempObj1.ToString().TrimEnd();

                            foreach (string pivotValue in item.PivotValue.PValue)
                            {
                                // For dates, a blank cell matches a blank or "@null" selection. A
                                // blank on only one side is skipped, and otherwise both sides are
                                // compared in normalized form.
                                if (pvtValueType[pivotIlkFieldName.ToLower()] == "datetime")
                                {
                                    if (string.IsNullOrWhiteSpace(tempstr) && (pivotValue == "" || pivotValue == "@null"))
                                    {
                                        b = true;
                                        break;
                                    }
                                    else if (pivotValue == "" || pivotValue == "@null" || string.IsNullOrEmpty(tempstr) || string.IsNullOrEmpty(pivotValue))
                                    {
                                        continue;
                                    }
                                    DateTime dt = Convert.ToDateTime(tempstr);
                                    string dt2 = dt.ToString("yyyy-MM-dd HH:mm:ss");
                                    dt = Convert.ToDateTime(pivotValue);
                                    if (dt2 == dt.ToString("yyyy-MM-dd HH:mm:ss"))
                                    {
                                        b = true;
                                        break;
                                    }
                                    continue;
                                }
                                else if (pvtValueType[pivotIlkFieldName.ToLower()] == "decimal")
                                {
                                    // For numbers, equality is numeric, so a cell "1.0" matches a
                                    // selected "1"; the null rules are the same as for dates.
                                    if (string.IsNullOrWhiteSpace(tempstr) && (pivotValue == "" || pivotValue == "@null"))
                                    {
                                        b = true;
                                        break;
                                    }
                                    else if (pivotValue == "" || pivotValue == "@null" || string.IsNullOrEmpty(tempstr) || string.IsNullOrEmpty(pivotValue))
                                    {
                                        continue;
                                    }

                                    if (Convert.ToDecimal(tempstr) == Convert.ToDecimal(pivotValue))
                                    {
                                        b = true;
                                        break;
                                    }
                                    continue;
                                }
                                else if (pivotValue.Equals(tempstr, StringComparison.OrdinalIgnoreCase))
                                {
                                    b = true;
                                    break;
                                }
                            }
                            if (b)
                            {
                                linkageMatchCount++;
                            }

                        }
                        // The row adds to pivot i's linkage values only when the match count
                        // equals the number of linked pivots.
                        if (linkageMatchCount.Equals(UseLinkage.Count))//匹配的透视个数等于联动透视的个数
                        {
                            ver1 = true;
                        }
                        if (!ver1)
                        {
                            continue;
                        }

                        pivotInfo = UseLinkage[i];
                        if (dr[pivotInfo.Pivot.FieldName] == DBNull.Value)
                        {
                            fieldval = "";
                        }
                        else
                        {
                            fieldval = dr[pivotInfo.PivotName].ToString().TrimEnd();
                        }

                        if (!string.IsNullOrEmpty(fieldval)
                            && pvtValueType[pivotInfo.Pivot.FieldName.ToLower()] == "datetime")
                        {
                            DateTime dt = Convert.ToDateTime(fieldval);
                            fieldval = dt.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        // Uses the same first-wins deduplication by lower-cased value as dicPivot.
                        if (dicPivotLinkage[i].ContainsKey(fieldval.ToLower()))
                        {
                            continue;
                        }

                        if (pivotInfo.Pivot.UseDataSource == (int)FICIntYesNo.Yes || pvtLen[i] == 0)
                        {
                            o = new object[] { fieldval };
                        }
                        else
                        {
                            o = new object[pvtLen[i] + 1];
                            for (k = 0; k < pvtLen[i]; k++)
                            {
                                if (dr[pivotInfo.Pivot.Sorts[k].SortField] == DBNull.Value)
                                {
                                    o[k] = "";
                                }
                                else
                                {
                                    o[k] = dr[pivotInfo.Pivot.Sorts[k].SortField].ToString().TrimEnd();
                                }
                            }
                            o[pvtLen[i]] = fieldval;
                        }
                        dicPivotLinkage[i].Add(fieldval.ToLower(), o);
                    }
                }
                // ver1 now accumulates an AND over every PivotValues entry. The row is kept only
                // if each pivot has at least one selected value that matches it.
                ver1 = true;
                //分析透视值对应的脚本对应的数据，符合透视数据的即进行添加数据行
                foreach (var pivotValue in PivotValues)
                {
                    var fname = pivotValue.Pivot.FieldName.ToLower();
                    tempObj1 = dr[fname];
                    tempstr = tempObj1 == null ? "" : tempObj1.ToString().TrimEnd();
                    b = false;
                    // When NotShowALL is 1, an "@all" entry is skipped instead of matching every
                    // row.
                    bool isNotShowAll = pivotValue.Pivot.NotShowALL == 1;
                    for (i = 0; i < pivotValue.Count; i++)
                    {
                        fieldval = pivotValue.GetValue(i);
                        // "@all" means the whole pivot is summed, so any row matches it.
                        if (string.Equals(fieldval, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            if (isNotShowAll)
                            {
                                continue;
                            }
                            //表示该透视全汇总，属于该透视的数据行就符合
                            b = true;
                            break;
                        }
                        switch (pvtValueType[fname])
                        {
                            case "datetime":
                                // An empty or "@null" selection matches only a DBNull cell. The
                                // break here leaves the switch, and the b check after it ends the
                                // value loop.
                                if (string.IsNullOrEmpty(fieldval) || fieldval == "@null")
                                {
                                    //判断空值
                                    if (tempObj1 is DBNull)
                                    {
                                        b = true;
                                        break;
                                    }
                                }
                                // If only one side is null, the row does not match this value, and
                                // the next selected value is tried.
                                if (string.IsNullOrEmpty(fieldval) || fieldval == "@null"
                                    || tempObj1 is DBNull)
                                {
                                    b = false;
                                    break;
                                }

                                //日期改成标准格式精确到日yyyy-MM-dd对比
                                if (pivotValue.Pivot.ValueMode == ChartPivotValueMode.SByDay)
                                {
                                    string dt11 = Convert.ToDateTime(fieldval).ToString("yyyy-MM-dd");
                                    string dt21 = Convert.ToDateTime(tempObj1).ToString("yyyy-MM-dd");
                                    b = dt11 == dt21;
                                    break;
                                }

                                // Without a Format, dates must match to the second. With one, both
                                // sides are formatted first, so a format of "yyyy-MM" matches any
                                // day in the month.
                                if (string.IsNullOrEmpty(pivotValue.Pivot.Format))
                                {
                                    string dt3 = Convert.ToDateTime(fieldval).ToString("yyyy-MM-dd HH:mm:ss");
                                    string dt4 = Convert.ToDateTime(tempObj1).ToString("yyyy-MM-dd HH:mm:ss");
                                    b = dt3 == dt4;
                                }
                                else
                                {
                                    string dt5 = Convert.ToDateTime(fieldval).ToString(pivotValue.Pivot.Format);
                                    string dt6 = Convert.ToDateTime(tempObj1).ToString(pivotValue.Pivot.Format);
                                    b = dt5 == dt6;
                                }
                                break;
                            case "decimal":
                                // An empty selected number is treated as "@null", which matches
                                // only a DBNull cell.
                                if (string.IsNullOrEmpty(fieldval))
                                {
                                    fieldval = "@null";
                                }
                                if (fieldval.ToLower() == "@null")
                                {
                                    b = tempObj1 is DBNull;
                                    break;
                                }

                                if (string.IsNullOrEmpty(fieldval))
                                {
                                    fieldval = decimal.MinValue.ToString();
                                }
                                // A DBNull cell compared with a non-null selection is replaced by
                                // decimal.MinValue, so it matches nothing except that exact value.
                                if (tempObj1 is DBNull)
                                {
                                    tempObj1 = decimal.MinValue.ToString();
                                }
                                b = Convert.ToDecimal(tempObj1) == Convert.ToDecimal(fieldval);
                                break;
                            default:
                                // DBNull.ToString() is "", so an empty selected string matches
                                // null cells here.
                                if (fieldval.Equals(tempstr, StringComparison.OrdinalIgnoreCase))
                                {
                                    b = true;
                                }
                                break;
                        }
                        if (b)
                        {
                            break;
                        }
                    }
                    // The loop stops at the first pivot that fails; the remaining pivots are not
                    // checked.
                    ver1 &= b;
                    if (!ver1)
                    {
                        break;
                    }
                }

                // The customer filter runs only for rows that already passed every pivot.
                if (ver1 && FCustomerFilter != null)
                {
                    ver1 = DataCompareHelper.IsValid(dr, this.FCustomerFilter);
                }

                if (ver1)
                {
                    // Values load by position, so resultDT must keep ResultData's column order.
                    // The EXPRESS columns appended after it compute their own values, and the true
                    // argument leaves the rows unchanged.
                    resultDT.LoadDataRow(dr.ItemArray, true);
                }
            }
            resultDT.EndLoadData();
            //最后处理表达式列
            for (i = 0; i < YS.Count; i++)
            {
                // FORMULA columns are added only after loading, so every loaded row starts with
                // DBNull in them.
                if (YS[i].YType == ChartYType.FORMULA)
                {
                    resultDT.Columns.Add(YS[i].FieldName, typeof(decimal)).Caption = YS[i].Caption;
                }
            }


            // Rebuilt with one entry per pivot in _Pivots, keyed by that pivot's PivotValue.
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            // i advances only when a dicPivot entry is consumed or a linked non-field pivot is
            // passed, so the pivot at this position is paired with UseLinkage[i], dicPivot[i] and
            // pvtLen[i].
            i = 0;
            foreach (PivotInfo pvt in this._Pivots)
            {
                CalculationPivotValue pivotVal = pvt.PivotValue;
                PivotValueResult resultItem = pvt.PivotResult;
                resultItem.AllData = true;
                //对数据源的透视进行排序，所有透视脚本（这个和数据表的不同，数据表的等数据表加载时排列才为准确）
                if (pvt.Pivot.UseDataSource == (int)FICIntYesNo.No
                    && pvt.Pivot.IsFieldPivot == (int)FICIntYesNo.No)//这里的UseDataSource是保存数据，判断数据表还是结果出来的数组
                {
                    //排序前对结果数据进行转型

                    bool[] isAsc = new bool[UseLinkage[i].Pivot.Sorts.Count + 1];
                    // There is one slot per sort field plus a last slot for the pivot field
                    // itself, which is always ascending.
                    string[] arrFieldType = new string[UseLinkage[i].Pivot.Sorts.Count + 1];
                    for (k = 0; k <= pvtLen[i]; k++)
                    {
                        if (k < pvtLen[i])
                        {
                            isAsc[k] = !UseLinkage[i].Pivot.Sorts[k].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                            fieldname = UseLinkage[i].Pivot.Sorts[k].SortField;
                        }
                        else
                        {
                            isAsc[k] = true;
                            fieldname = UseLinkage[i].Pivot.FieldName;
                        }
                        // Each sort field and the pivot field must be columns of ResultData,
                        // because their types are read from it.
                        switch (ResultData.Columns[fieldname].DataType.Name.ToLower())
                        {
                            case "datetime":
                                arrFieldType[k] = "datetime";
                                break;
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                            case "decimal":
                            case "single":
                            case "double":
                                arrFieldType[k] = "decimal";
                                break;
                            default:
                                arrFieldType[k] = "string";
                                break;
                        }
                    }
                    DataTable dtable = resultItem.Table;//dtable 是透视有表由控件相关的得到的重新定义的结果数据
                    var lst1 = dicPivot[i].ToList();
                    lst1.Sort(delegate (KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
                    {
                        int tret = 0;
                        // With no sort fields, only the pivot value is compared, always ascending.
                        // Numbers compare numerically with blanks as 0, so "9" sorts before "10",
                        // whereas a string compare would put "10" first.
                        if (pvtLen[i] == 0)
                        {
                            if (arrFieldType[0] == "decimal")
                            {
                                fieldval = A.Value[0] == null || A.Value[0] is DBNull ? "0" : A.Value[0].ToString();
                                if (fieldval == "")
                                {
                                    fieldval = "0";
                                }
                                tempObj1 = Convert.ToDecimal(fieldval);

                                fieldval = B.Value[0] == null || B.Value[0] is DBNull ? "0" : B.Value[0].ToString();
                                if (fieldval == "")
                                {
                                    fieldval = "0";
                                }
                                tempObj2 = Convert.ToDecimal(fieldval);
                                if ((decimal)tempObj1 == (decimal)tempObj2)
                                {
                                    tret = 0;
                                }
                                else if ((decimal)tempObj1 < (decimal)tempObj2)
                                {
                                    tret = -1;
                                }
                                else
                                {
                                    tret = 1;
                                }
                            }
                            else if (arrFieldType[0] == "datetime")
                            {
                                // Dates compare as fixed-width "yyyy-MM-dd HH:mm:ss" strings, so
                                // string order equals time order, and blanks ("") sort first.
                                tempObj1 = A.Value[0] == null || A.Value[0] is DBNull
                                    || A.Value[0].ToString() == "" ? "" : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                tempObj2 = B.Value[0] == null || B.Value[0] is DBNull
                                    || B.Value[0].ToString() == "" ? "" : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                tret = string.Compare((string)tempObj1, (string)tempObj2, true);
                            }
                            else
                            {
                                // string.Compare with ignoreCase true compares by the current
                                // culture without regard to case.
                                tempObj1 = A.Value[0] == null || A.Value[0] is DBNull ? "" : A.Value[0].ToString();
                                tempObj2 = B.Value[0] == null || B.Value[0] is DBNull ? "" : B.Value[0].ToString();
                                tret = string.Compare((string)tempObj1, (string)tempObj2, true);
                            }
                        }
                        else
                        {
                            //多维属性时，每个属性分别判断大小,第n个属性的值与第n个相同时才判断第n个+1属性的大小
                            for (k = 0; k < pvtLen[i]; k++)
                            {
                                // Sort fields are compared in order, and the first nonzero result
                                // decides, flipped for desc. For example, with Grade asc and Score
                                // desc, [1, 80, "X"] against [1, 90, "Y"] ties on Grade; Score
                                // gives -1, flipped to 1, so "Y" comes first.
                                if (arrFieldType[k] == "decimal")
                                {
                                    fieldval = A.Value[k] == null || A.Value[k] is DBNull ? "0" : A.Value[k].ToString();
                                    if (fieldval == "")
                                    {
                                        fieldval = "0";
                                    }
                                    tempObj1 = Convert.ToDecimal(fieldval);
                                    fieldval = B.Value[k] == null || B.Value[k] is DBNull ? "0" : B.Value[k].ToString();
                                    if (fieldval == "")
                                    {
                                        fieldval = "0";
                                    }
                                    tempObj2 = Convert.ToDecimal(fieldval);
                                    if ((decimal)tempObj1 == (decimal)tempObj2)
                                    {
                                        tret = 0;
                                    }
                                    else if ((decimal)tempObj1 < (decimal)tempObj2)
                                    {
                                        tret = -1;
                                    }
                                    else
                                    {
                                        tret = 1;
                                    }
                                }
                                else if (arrFieldType[k] == "datetime")
                                {
                                    tempObj1 = A.Value[k] == null || A.Value[k] is DBNull
                                        || A.Value[k].ToString() == "" ? "" : Convert.ToDateTime(A.Value[k]).ToString("yyyy-MM-dd HH:mm:ss");
                                    tempObj2 = B.Value[k] == null || B.Value[k] is DBNull
                                        || B.Value[k].ToString() == "" ? "" : Convert.ToDateTime(B.Value[k]).ToString("yyyy-MM-dd HH:mm:ss");
                                    tret = string.Compare((string)tempObj1, (string)tempObj2, true);
                                }
                                else
                                {
                                    tempObj1 = A.Value[k] == null || A.Value[k] is DBNull ? "" : A.Value[k].ToString();
                                    tempObj2 = B.Value[k] == null || B.Value[k] is DBNull ? "" : B.Value[k].ToString();
                                    tret = string.Compare((string)tempObj1, (string)tempObj2, true);
                                }
                                if (!isAsc[k])
                                {
                                    tret *= -1;
                                }
                                if (tret != 0)
                                {
                                    break;
                                }
                            }
                        }
                        // When sort fields exist, the pivot value at index pvtLen[i] is never
                        // compared, so fully tied entries keep no defined order.
                        return tret;

                    });
                    for (k = 0; k < lst1.Count; k++)
                    {
                        // Each sorted value fills the first two columns, and the next two are set
                        // to null, so dtable needs at least four columns.
                        DataRow drItem = dtable.LoadDataRow(new object[] { lst1[k].Value[pvtLen[i]], lst1[k].Value[pvtLen[i]], null, null }, true);
                        // For date or number pivots, a blank value is shown as "@null", the same
                        // token the row filter above treats as null. AcceptChanges keeps the
                        // edited row unchanged.
                        if (pvtValueType[pvt.Pivot.FieldName.ToLower()] != "string") //如果透视类型是日期或数值，空值显示为@null
                        {
                            if (drItem[0] is DBNull || drItem[0].ToString() == "")
                            {
                                drItem[0] = "@null";
                                drItem[1] = "@null";
                                drItem.AcceptChanges();
                            }
                        }
                    }
                    dtable.AcceptChanges();
                    i++;
                }
                //only when the pivot is not a field pivot and pivot linkage is on, so i++
                else if (pvt.Pivot.IsFieldPivot == (int)FICIntYesNo.No
                    && isLinkage)
                {
                    i++;
                }
                result.PivotValues.Add(pivotVal.PivotValue, resultItem);
            }

            this.ProcessLastRecords(resultDT, result);

            //计算目标线数据
            if (this.Data.TargetY != null)
            {
                // Target data is calculated only when a TargetY is configured.
                this.CalculateTargetData(resultDT, false);
            }
            //处理类似avg的计算项。
            DataTable tmpDT = resultDT.Clone();
            var hasFormula = false;
            foreach (DataColumn col in tmpDT.Columns)
            {
                if (!string.IsNullOrEmpty(col.Expression))
                {
                    col.Expression = "";
                    col.ReadOnly = false;
                    hasFormula = true;
                }
            }

            if (hasFormula)
            {
                tmpDT.BeginLoadData();
                foreach (DataRow row in resultDT.Rows)
                {
                    tmpDT.LoadDataRow(row.ItemArray, true);
                }
                tmpDT.EndLoadData();
            }
            else
            {
                // With no expression columns the original table is used directly, with no copy.
                tmpDT = resultDT;
            }

            // 对所有Y值进行单位转换
            foreach (calcuY Yvalue in YS)
            {
                // Unit 0 means no conversion, which also keeps the division from dividing by zero.
                if (Yvalue.Unit == 0)
                {
                    continue;
                }
                switch (tmpDT.Columns[Yvalue.FieldName].DataType.Name.ToLower())
                {
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        // Only numeric columns are divided. For example, Unit 1000 turns 2500 into
                        // 2.5, and CreateResultTable has already widened integer DATA columns with
                        // Unit above 1 to decimal so the fraction is kept.
                        foreach (DataRow row in tmpDT.Rows)
                        {
                            if (!(row[Yvalue.FieldName] is DBNull) && row[Yvalue.FieldName] != null)
                            {
                                row[Yvalue.FieldName] = Convert.ToDecimal(row[Yvalue.FieldName]) / (decimal)Yvalue.Unit;
                            }
                        }
                        break;
                }
            }


            // Maps each ChartY that shows ID names to the Guid-named column holding its names.
            Dictionary<ChartY, string> chartYIDAndColname = new Dictionary<ChartY, string>();
            AddNameColumnInResultTable(tmpDT, this.Data.YS, chartYIDAndColname);
            string fieldResult = "";
            foreach (var pair in chartYIDAndColname)
            {

                // Keys are source IDs formatted by FormatedVal with the Y's format and type, and
                // cells go through the same call, so equal values meet as equal strings.
                // ToDictionary throws if two IDs format alike.
                var dictTmp = GetSourceDataTable(
                        CustomizableChartItem.DataSourceType.Y, pair.Key.FieldName).AsEnumerable().ToDictionary(keySelector: m => CommonOperation.FormatedVal(m["ID"], pair.Key.Format, (DBDataType)pair.Key.FieldType), elementSelector: r => r["Name"] == null ? "" : r["Name"].ToString());
                fieldResult = "";
                foreach (DataRow resultDRow in tmpDT.Rows)
                {
                    fieldResult = CommonOperation.FormatedVal(resultDRow[pair.Key.FieldName], pair.Key.Format, (DBDataType)pair.Key.FieldType);

                    // A value with no matching ID shows its formatted value instead, and "@null"
                    // becomes blank.
                    if (dictTmp.ContainsKey(fieldResult))
                    {
                        resultDRow[pair.Value] = dictTmp[fieldResult];
                    }
                    else
                    {
                        if (fieldResult.Equals("@null", StringComparison.OrdinalIgnoreCase))
                        {
                            fieldResult = "";
                        }
                        resultDRow[pair.Value] = fieldResult;
                    }
                }

            }

            // A column is kept when its name matches a Y field ignoring case, or parses as a
            // non-empty Guid like the name columns added above.
            for (int num = 0; num < tmpDT.Columns.Count; num++)
            {

                var isNeedColumn = false;

                for (i = 0; i < YS.Count; i++)
                {
                    if (YS[i].FieldName.Equals(tmpDT.Columns[num].ColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        isNeedColumn = true;
                        break;
                    }

                    if (Guid.TryParse(tmpDT.Columns[num].ColumnName, out var tmpGuid) && tmpGuid != Guid.Empty)
                    {
                        isNeedColumn = true;
                        break;
                    }
                }

                if (!isNeedColumn)
                {
                    // After RemoveAt the next column shifts into this index, so num is stepped
                    // back to examine it.
                    tmpDT.Columns.RemoveAt(num);
                    num--;
                }
            }


            // result.Data is final here; the steps below change only the pivot result tables.
            result.Data = tmpDT;

            //对使用数据源的透视结果排序
            foreach (PivotInfo PpIItem in this._Pivots)
            {
                if (PpIItem.Pivot.UseDataSource == (int)FICIntYesNo.Yes)
                {
                    // Sorted rows are reloaded with Clear and ImportRow, so the same Table object
                    // stays in PivotResult.
                    DataTable ptable = SortPivotResult(PpIItem.PivotResult.Table, PpIItem.Pivot.Sorts, PpIItem.PivotCaption);
                    PpIItem.PivotResult.Table.Clear();
                    foreach (DataRow ptr in ptable.Rows)
                    {
                        PpIItem.PivotResult.Table.ImportRow(ptr);
                    }
                }
            }
            //如果是透视联动
            if (isLinkage)
            {
                // Linkage runs after the data-source pivots are sorted, using the linked pivots
                // and their per-row values.
                ProcessPivotLinkage(UseLinkage, dicPivotLinkage);
            }

            //对透视数据去重
            foreach (PivotInfo PpIItem in this._Pivots)
            {
                CalculationPivotValue pivotVal = PpIItem.PivotValue;
                PivotValueResult resultItem = PpIItem.PivotResult;

                // Above FICParams.PivotValueMaxCount rows, a full copy is stored in AllValueTable
                // and deduplicated with false before Table is deduplicated with true. Otherwise
                // AllValueTable is left as is.
                if (resultItem.Table.Rows.Count > FICParams.PivotValueMaxCount) // 如果行数超过上限则做一次拷贝
                {
                    resultItem.AllValueTable = resultItem.Table.Copy();
                    DistinctPivotDataTable(resultItem.AllValueTable, PpIItem.Pivot, pivotVal.PValue, false, isLinkage);
                }
                DistinctPivotDataTable(resultItem.Table, PpIItem.Pivot, pivotVal.PValue, true,//前台链接
                    isLinkage);
            }
        }

        #region 添加名称到ResultDataTable

        /// <summary>
        /// For each Y that uses a data source and has the ShowIDName flag, this finds its ID
        /// column, relabels it, and appends a nullable string column named by a new Guid and
        /// captioned with the Y's caption. The Guid name cannot clash with a field and survives the
        /// column pruning in DoCalculate.
        /// </summary>
        private void AddNameColumnInResultTable(DataTable resultDT, List<ChartY> ys, Dictionary<ChartY, string> yIDAndNameDict)
        {
            // A null table or an empty Y list adds nothing, leaving the map empty, so no names are
            // filled.
            if (resultDT == null || ys.Count <= 0)
                return;

            DataColumn col = null;

            foreach (var Yitem in ys)
            {
                if (Yitem.UseDataSource == (int)FICIntYesNo.Yes && (((int)Yitem.ShowFlags & (int)ChartYShowFlags.ShowIDName) == (int)ChartYShowFlags.ShowIDName))
                {
                    col = GetDataColumnFromResultDataTable(resultDT, Yitem.FieldName);
                    if (col != null)
                    {
                        // The ID column's caption becomes KeyCaption when ShowKeyCaption is set,
                        // and a random Guid string otherwise.
                        col.Caption = (((int)Yitem.ShowFlags & (int)ChartYShowFlags.ShowKeyCaption) == (int)ChartYShowFlags.ShowKeyCaption) ? Yitem.KeyCaption : Guid.NewGuid().ToString();
                        col = new DataColumn()
                        {
                            Caption = Yitem.Caption,
                            ColumnName = Guid.NewGuid().ToString(),
                            DataType = typeof(System.String),
                            AllowDBNull = true
                        };
                        resultDT.Columns.Add(col);
                        // Only the first name column per ChartY is recorded, so a repeated Y still
                        // gets a column but no name fill.
                        if (!yIDAndNameDict.ContainsKey(Yitem))
                            yIDAndNameDict.Add(Yitem, col.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Finds a column by name ignoring case. It returns null for a null table, an empty name or
        /// no match.
        /// </summary>
        private DataColumn GetDataColumnFromResultDataTable(DataTable resultDT, string columnname)
        {
            DataColumn retColumn = null;
            if (resultDT == null || string.IsNullOrEmpty(columnname))
            {
                return null;
            }
            foreach (DataColumn column in resultDT.Columns)
            {
                if (string.Equals(column.ColumnName, columnname, StringComparison.OrdinalIgnoreCase))
                {
                    retColumn = column;
                    break;
                }
            }
            return retColumn;
        }

        #endregion 添加名称到ResultDataTable



        /// <summary>
        /// 创建结果数据表
        /// </summary>
        /// <returns></returns>
        private DataTable CreateResultTable()
        {
            // Makes one column per ResultData column with the same name and order. An integer
            // column used by a DATA Y whose Unit exceeds 1 is widened to decimal, so Amount 2500
            // with Unit 1000 can hold 2.5.
            bool isnumber, decreasePrecision;
            var resultDT = new DataTable();
            DataColumn dc;
            foreach (DataColumn col in this.ResultData.Columns)
            {
                // Add(name) creates a string column; its DataType is replaced below, which is
                // allowed because the table has no rows yet.
                dc = resultDT.Columns.Add(col.ColumnName);
              
                string typeName = col.DataType.Name.ToString().ToLower();
                if ("int16" == typeName ||   "int32" == typeName || "int64" == typeName)
                {
                    isnumber = true;
                }
                else
                {
                    isnumber = false;
                }
                decreasePrecision = false;
                if ((isnumber))
                    foreach (ChartY Yitem in this.Data.YS)
                    {
                        if (Yitem.YType == ChartYType.DATA && Yitem.FieldName
                            .Equals(col.ColumnName, StringComparison.OrdinalIgnoreCase)
                            && Yitem.Unit > 1)
                        {//重新改写了整数当要显示小数时
                            decreasePrecision = true;
                            break;
                        }
                    }
                dc.DataType = decreasePrecision ? typeof(decimal) : col.DataType;
            }
            return resultDT;
        }

        /// <summary>
        /// Returns DynamicYMatchField first when it is set, then each pivot's FieldName for a
        /// non-field pivot or its TargetFieldName for a field pivot. A name is added only when it
        /// is not already in the list.
        /// </summary>
        protected override string[] CreateMacthFields()
        {
            List<string> macthFields = new List<string>();
            if (!string.IsNullOrEmpty(Data.DynamicYMatchField))
            {
                macthFields.Add(Data.DynamicYMatchField);
            }
            if (Data.Pivots != null)
            {
                foreach (var Pitem in Data.Pivots)
                {
                    StringProcessor.AddInListWhetherNotIn(macthFields, Pitem.IsFieldPivot == (int)FICIntYesNo.No ? Pitem.FieldName : Pitem.TargetFieldName, false);
                }
            }
            return macthFields.ToArray();
        }
    }
}
