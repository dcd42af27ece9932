/*
 * Computes a three-dimensional chart result. Each row of ResultData is checked against the pivot
 * selections, a Z tree and an optional custom filter. It is then grouped by its X values plus its
 * Z value, and the Y field, the fields of a custom Y expression and a row count are summed per
 * group. DoCalculate drives the flow: CreateTempResultDataTable turns the groups into a long table
 * whose columns follow the group arrays slot for slot, CalculateXZLevelsData can roll that table
 * up to a selected tree level, and CreateResultTable with TransformToResultDataTable spreads it
 * into a wide table with one decimal column per Z value. Along the way the distinct values of each
 * pivot in use are collected and sorted into the pivot result tables; in linkage mode each pivot's
 * values are narrowed by the other pivots' selections. The sortFieldNames list and the _Y,
 * colsInExpress and leafNodes fields are shared between these methods, so DoCalculate must set
 * them before the helpers read them.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static FI.FIC.DataProviders.ChartItems.CustomizableChartItem;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// 3D图表算法
    /// </summary>
    internal class D3ChartItem : DimChartItem
    {
        #region 常量

        /// <summary>
        /// 列名：3D统计数
        /// </summary>
        private const string VALRITRA3DCOUNT = "VALRITRA3DCOUNT";

        #endregion

        #region 字段
        /// <summary>
        /// The calcuY chosen for this calculation, set in DoCalculate from Args.YIID or YS[0].
        /// CreateTempResultDataTable, TransformToResultDataTable and CalculateXZLevelsData all read
        /// it, so it must be set before any of them is called.
        /// </summary>
        private calcuY _Y;
        /// <summary>
        /// Map from Z value to tree node, filled in DoCalculate only when Z uses a data source and
        /// is a tree; its keys become the list of Z values a row must match to pass the tree
        /// filter.
        /// </summary>
        private Dictionary<string, TreeNode> leafNodes;
        /// <summary>
        /// Field names referenced by a custom Y expression. Their per-group sums sit in the result
        /// arrays right after the Y slot and get their own decimal columns in
        /// CreateTempResultDataTable, in this same order. The list is only appended to, skipping
        /// names already present.
        /// </summary>
        private readonly List<string> colsInExpress = new List<string>();
        #endregion

        #region 构造方法

        public D3ChartItem(BaseChartStructure ItemData) : base(ItemData)
        {
        }

        #endregion

        #region 方法
        /// <summary>
        /// 计算图表的值
        /// </summary>
        /// <param name="result">计算后的XYZ结果</param>
        protected override void DoCalculate(ChartResultData result)
        {
            #region 准备变量
            // Lowercased column name mapped to one of three kinds, "datetime", "decimal" or
            // "string", filled from ResultData's column types before the row loop; every lookup
            // lowercases the field name first.
            Dictionary<string, string> FieldTypes = new Dictionary<string, string>();
            string rowXKey = "", acValz;
            decimal dTmp;
            object value, value2;
            int i, j;

            object[] oriObjs, rstObjs, arrPvtSortFieldRows, rowObj;
            PivotInfo pvtInfo;
            calcuY calcuInfoY;
            DimChartItem.calcuX calcuInfoX;

            int xFieldCount, sortCount, zSortCount, xCount, pvCount;
            bool b_AllDate, b_setPvtFieldName, b_isPivotIn, b_rowMatch, b_HaveZ;
            string fieldName, strYKey = "", strReutlYKey;
            string sortInfo;
            List<string> acZList = new List<string>();
            Dictionary<string, object[]> zValues = new Dictionary<string, object[]>();

            FI.FIC.Contracts.DataObjects.BLObject.ChartZ z = this.Data.Z;
            #endregion
            // With no Z selection the whole Z tree is used: "@all" with ChildrenLeave -1, the same
            // defaults CalculateXZLevelsData uses when SelectedZ is null.
            if (Args.SelectedZ == null)
            {
                Args.SelectedZ = new HierarchyParameter() { SelectedValue = "@all", ChildrenLeave = -1 };
            }
            if (z.UseDataSource == 1 && z.IsTree)
            {
                // A null value, "@all" and "@ALL" all reach GetZValuesMap as the empty string, so
                // they produce the same leaf map.
                string zValue = Args.SelectedZ.SelectedValue ?? "";
                if (zValue.Equals("@all", StringComparison.OrdinalIgnoreCase))
                {
                    zValue = "";
                }
                leafNodes = GetZValuesMap(zValue, -1);
                // Only rows whose trimmed Z value equals one of these keys, ignoring case, survive
                // the tree filter inside the row loop.
                acZList = leafNodes.Keys.ToList();
            }
            // b_AllDate is set true here and is not changed afterwards, so every result array gets
            // the Z slot at index xCount and the Y sum sits one slot after it.
            b_AllDate = true;
            // Sorted here as CreateTempResultDataTable sorts it, so the sort slots follow the
            // temp table's sort columns.
            if (this.Data.ChartSortType == ChartSortType.Z)
            {
                this.Data.Sorts.Sort(new Comparison<ChartSort>(CustomizableChartItem.ChartSortComparison));
            }
            // Sort fields that are neither an X field nor the Z field, and that are columns of
            // ResultData, are added to sortFieldNames with their direction.
            // CreateTempResultDataTable later clears and rebuilds this list with the same filters,
            // so the sort slots filled here match its sort columns.
            foreach (var sortInfoTmp in this.Data.Sorts)
            {
                bool find = false;
                foreach (var xitem in this.Data.XS)
                {
                    // Matching is case-insensitive, so a sort on "region" counts as the X field
                    // "Region" and gets no extra slot.
                    if (sortInfoTmp.SortField.Equals(xitem.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        find = true;
                        break;
                    }
                }
                if (!find && !sortInfoTmp.SortField.Equals(z.FieldName, StringComparison.OrdinalIgnoreCase))
                {
                    if (ResultData.Columns.Contains(sortInfoTmp.SortField))
                    {
                        //图表也能按非z/x维度的字段排序了
                        this.sortFieldNames.Add(new KeyValuePair<string, string>(sortInfoTmp.SortField, sortInfoTmp.SortDirection));
                    }
                }
            }

            #region Y处理

            // Both expression preparations run before the Y lookup, and _Y is reset so a value
            // left from an earlier call is not reused.
            PrepareXExpress();
            PrepareYExpress();
            _Y = null;
            //默认选中Y取数据源或：
            if (Args.YIID.Equals(Guid.Empty))
            {
                // An empty YIID falls back to Data.DefaultY, which must be a Guid string or the
                // Guid constructor throws.
                Args.YIID = new Guid(Data.DefaultY);
            }
            // Linear search of YS by IID compared as strings; if nothing matches, YS[0] is taken,
            // so YS must hold at least one entry.
            for (i = 0; i < YS.Count; i++)
            {
                calcuInfoY = YS[i];
                if (calcuInfoY.IID.Equals(Args.YIID.ToString()))
                {
                    _Y = calcuInfoY; break;
                }
            }
            if (_Y == null)
            {
                _Y = YS[0];
            }
            result.YFieldName = _Y.IID.ToString();
            // For a custom Y its referenced fields are merged into colsInExpress without
            // duplicates; these are the columns whose sums the expression reads later.
            if (_Y.YType == ChartYType.Custom)
            {
                foreach (string s in _Y.RefFields)
                {
                    if (!this.colsInExpress.Contains(s))
                    {
                        this.colsInExpress.Add(s);
                    }
                }

            }
            #region 处理Y字段关联字段
            // ylsts starts with _Y and gets, for each expression field, the first YS entry whose
            // FieldName matches it ignoring case; a field with no YS entry adds nothing. This list
            // is what CalcYHelper receives after the last row.
            List<calcuY> ylsts = new List<calcuY>() { _Y };
            foreach (string s in colsInExpress)
            {
                for (i = 0; i < YS.Count; i++)
                {
                    calcuInfoY = YS[i];
                    if (calcuInfoY.FieldName.Equals(s, StringComparison.OrdinalIgnoreCase))
                    {
                        ylsts.Add(calcuInfoY); break;
                    }
                }
            }
            #endregion
            //初始化临时数据集
            xFieldCount = Data.XS.Count;
            // xCount is the number of leading key slots in each result array: the X values, then
            // the extra sort-field values. Example: two X fields and one extra sort field give
            // xCount 3.
            sortCount = this.sortFieldNames.Count;
            // zSortCount sizes the per-Z arrays built in the row loop; a null Z sort list counts
            // as zero.
            zSortCount = z.Sorts == null ? 0 : z.Sorts.Count;
            xCount = xFieldCount + sortCount;
            // Linkage mode needs PivotLinkage on and more than one pivot; only then are pivots
            // taken from _Pivots and the grid results kept.
            b_setPvtFieldName = this.Data.PivotLinkage && this.Data.Pivots != null && this.Data.Pivots.Count > 1;
            List<PivotInfo> _pivots;
            // In linkage mode only pivots with IsFieldPivot 0 are used; otherwise the list is
            // _pivotsFromDataTable. An index into _pivots is also the index into pvtLen,
            // _pvtResults and _pvtGridResults.
            if (b_setPvtFieldName)
            {
                _pivots = new List<PivotInfo>();
                foreach (var pi in this._Pivots)
                {
                    if (pi.Pivot.IsFieldPivot == 0)
                    {
                        _pivots.Add(pi);
                    }
                }
            }
            else
            {
                _pivots = _pivotsFromDataTable;
            }
            pvCount = _pivots.Count;
            int[] pvtLen = new int[pvCount];
            Dictionary<string, object[]> dtResult = new Dictionary<string, object[]>();
            Dictionary<string, object[]>[] _pvtResults = new Dictionary<string, object[]>[pvCount];
            for (i = 0; i < pvCount; i++)
            {
                _pvtResults[i] = new Dictionary<string, object[]>();
                // pvtLen[i] is the number of sort fields of pivot i. Each collected value array
                // holds that many sort values followed by the value itself, or only the value when
                // the pivot uses a data source or has no sorts.
                pvtLen[i] = _pivots[i].Pivot.Sorts.Count;
            }
            Dictionary<string, object[]>[] _pvtGridResults = null;
            if (b_setPvtFieldName)
            {
                _pvtGridResults = new Dictionary<string, object[]>[pvCount];
                for (i = 0; i < pvCount; i++)
                {
                    _pvtGridResults[i] = new Dictionary<string, object[]>();
                }
            }
            // Keyed by group key plus Y slot index, each entry counts how often each raw Y value
            // occurs. It is filled only for MostFrequent and handed to CalcYHelper after the last
            // row.
            Dictionary<string, Dictionary<object, int>> minMaxValueDictionary = new Dictionary<string, Dictionary<object, int>>();

            #endregion


            // Each ResultData column is classified once so the per-row code can compare dates,
            // numbers and text differently. Example: an Int32 column maps to "decimal", a Boolean
            // column to "string".
            for (i = 0; i < this.ResultData.Columns.Count; i++)
            {
                switch (this.ResultData.Columns[i].DataType.Name.ToLower())
                {
                    case "datetime":
                        FieldTypes.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "datetime");
                        break;
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        FieldTypes.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "decimal");
                        break;
                    default:
                        FieldTypes.Add(this.ResultData.Columns[i].ColumnName.ToLower(), "string");
                        break;
                }
            }

            // Reused buffer for the current row's X values; it is overwritten on each row and
            // copied into a new result array only when a group is first created.
            oriObjs = new object[Data.XS.Count];
            foreach (DataRow row in this.ResultData.Rows)
            {
                #region 透视表处理

                // For each pivot in _pivots, each distinct value of its column across all rows is
                // recorded once, keyed by the lowercased value, whether or not the row passes the
                // filters later. Dates are rewritten in one fixed format so different source forms
                // of the same instant share a key.
                for (i = 0; i < pvCount; i++)
                {
                    pvtInfo = _pivots[i];
                    strYKey = row[pvtInfo.PivotName] == DBNull.Value ? "" : row[pvtInfo.PivotName].ToString().TrimEnd();
                    //时间类型按之前样式重新组合字符串
                    if (!string.IsNullOrEmpty(strYKey) && FieldTypes[pvtInfo.Pivot.FieldName.ToLower()] == "datetime")
                    {
                        // Convert.ToDateTime must be able to parse the trimmed text; any non-empty
                        // value in a datetime column is read this way.
                        DateTime d = Convert.ToDateTime(strYKey);
                        strYKey = d.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    if (!_pvtResults[i].ContainsKey(strYKey.ToLower()))
                    {
                        //当用预览数据源时，直接取该字段的值
                        if (pvtInfo.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                        {
                            // Single-element array holding the value alone, used when the pivot
                            // uses a data source or has no sort fields.
                            arrPvtSortFieldRows = new object[1];
                            arrPvtSortFieldRows[0] = strYKey;
                        }
                        else
                        {
                            // Sort values come first and the pivot value last, so the comparator
                            // further down reads index j for sort field j and the load step reads
                            // index pvtLen[i] for the value.
                            arrPvtSortFieldRows = new object[pvtLen[i] + 1];
                            for (j = 0; j < pvtLen[i]; j++)
                            {
                                arrPvtSortFieldRows[j] = row[pvtInfo.Pivot.Sorts[j].SortField] == DBNull.Value ? "" : row[pvtInfo.Pivot.Sorts[j].SortField].ToString().TrimEnd();
                            }
                            arrPvtSortFieldRows[pvtLen[i]] = strYKey;
                        }
                        _pvtResults[i].Add(strYKey.ToLower(), arrPvtSortFieldRows);
                    }
                }
                // In linkage mode a value of pivot i is collected only when the row satisfies
                // every other pivot's current selection, so each pivot's grid lists only the
                // values still reachable under the others.
                if (b_setPvtFieldName)
                {
                    b_isPivotIn = false;
                    for (i = 0; i < pvCount; i++)
                    {
                        b_isPivotIn = false;
                        int matchNum = 0;
                        bool isMatch = false;
                        string pivotFieldName = string.Empty;
                        // matchNum counts the pivots the row satisfies. A pivot with the same
                        // field name as pivot i, an empty field name, or "@all" as first selected
                        // value counts without looking at the row; otherwise one of its selected
                        // values must match the row.
                        foreach (var llp in _pivots)
                        {
                            pivotFieldName = llp.Pivot.FieldName;
                            if (pivotFieldName == _pivots[i].Pivot.FieldName)
                            {
                                matchNum++;//计数+1
                                continue;
                            }
                            if (pivotFieldName == "" || string.Equals(llp.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                            {
                                matchNum++;//计数+1
                                continue;
                            }
                            // The row value is trimmed text; DBNull becomes the text of DBNull,
                            // which for dates and numbers is empty and so goes down the
                            // empty-value paths below.
                            var sValue = row[pivotFieldName];
                            isMatch = false;
                            string sValue1 = sValue == null ? "" : sValue.ToString().TrimEnd();
                            foreach (string p1 in llp.PivotValue.PValue)
                            {
                                //因为Excel有类型转换问题
                                if (FieldTypes[pivotFieldName.ToLower()] == "datetime")
                                {
                                    // Dates: an empty row value matches only an empty or "@null"
                                    // selection. A concrete selection is compared with the row
                                    // value at second precision through the fixed format.
                                    if (string.IsNullOrEmpty(sValue1))
                                    {
                                        if (p1 == "" || p1 == "@null")
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    if (p1 == "" || p1 == "@null" || string.IsNullOrEmpty(sValue1) || string.IsNullOrEmpty(p1))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // Both sides are parsed, so the same instant written in
                                        // two textual forms still matches.
                                        DateTime d1 = Convert.ToDateTime(sValue1);
                                        DateTime d2 = Convert.ToDateTime(p1);
                                        if (d1.ToString("yyyy-MM-dd HH:mm:ss") == d2.ToString("yyyy-MM-dd HH:mm:ss"))
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                    }
                                    continue;
                                }
                                else if (FieldTypes[pivotFieldName.ToLower()] == "decimal")
                                {
                                    // Numbers follow the same empty and "@null" rule and then
                                    // compare as decimals, so "5" and "5.00" match.
                                    if (string.IsNullOrEmpty(sValue1))
                                    {
                                        if (p1 == "" || p1 == "@null")
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    if (p1 == "" || p1 == "@null" || string.IsNullOrEmpty(sValue1) || string.IsNullOrEmpty(p1))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        if (Convert.ToDecimal(sValue1) == Convert.ToDecimal(p1))
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    // Any other type compares as text ignoring case.
                                    if (p1.Equals(sValue1, StringComparison.OrdinalIgnoreCase))
                                    {
                                        isMatch = true;
                                        break;
                                    }

                                    continue;
                                }
                            }
                            if (isMatch)
                            {
                                matchNum++;//计数+1
                            }
                        }
                        if (matchNum.Equals(_pivots.Count)) //注意不能用if-else
                        {
                            b_isPivotIn = true;
                        }
                        if (b_isPivotIn)
                        {
                            pvtInfo = _pivots[i];
                            // The value is normalized as in the first pass, so keys in
                            // _pvtGridResults line up with those in _pvtResults for the same
                            // pivot.
                            strYKey = row[pvtInfo.Pivot.FieldName] == DBNull.Value ? "" : row[pvtInfo.PivotName].ToString().TrimEnd();
                            //时间类型按之前样式重新组合字符串
                            if (!string.IsNullOrEmpty(strYKey) && FieldTypes[pvtInfo.Pivot.FieldName.ToLower()] == "datetime")
                            {
                                DateTime d = Convert.ToDateTime(strYKey);
                                strYKey = d.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (!_pvtGridResults[i].ContainsKey(strYKey.ToLower()))
                            {
                                //当用预览数据源时，直接取该字段的值
                                if (pvtInfo.Pivot.UseDataSource == 1 || pvtLen[i] == 0)
                                {
                                    arrPvtSortFieldRows = new object[1];
                                    arrPvtSortFieldRows[0] = strYKey;
                                }
                                else
                                {
                                    arrPvtSortFieldRows = new object[pvtLen[i] + 1];
                                    for (j = 0; j < pvtLen[i]; j++)
                                    {
                                        arrPvtSortFieldRows[j] = row[pvtInfo.Pivot.Sorts[j].SortField] == DBNull.Value ? "" : row[pvtInfo.Pivot.Sorts[j].SortField].ToString().TrimEnd();
                                    }
                                    arrPvtSortFieldRows[pvtLen[i]] = strYKey;
                                }
                                _pvtGridResults[i].Add(strYKey.ToLower(), arrPvtSortFieldRows);
                            }
                        }
                    }
                }
                #endregion
                //行过滤
                b_rowMatch = true;
                // Row filter: for each entry of PivotValues the row must match at least one
                // selected value. The row passes only if every entry matches, and the loop stops
                // at the first entry that does not.
                foreach (CalculationPivotValue pv in PivotValues)
                {
                    fieldName = pv.Pivot.FieldName.ToLower();
                    //row[fieldName] 行值一定有
                    value = row[fieldName];
                    strYKey = value == null ? "" : value.ToString().TrimEnd();
                    b_HaveZ = false;
                    //允许不显示全部 colse控制手风琴展开折叠功能
                    bool colse = pv.Pivot.NotShowALL == 1;
                    for (i = 0; i < pv.Count; i++)
                    {
                        sortInfo = pv.GetValue(i);
                        if (string.Equals(sortInfo, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            if (colse)
                            {
                                continue;
                            }

                            b_HaveZ = true;
                            break;
                        }

                        switch (FieldTypes[fieldName])
                        {
                            case "datetime":
                                // Dates: an empty or "@null" selection matches a DBNull value.
                                // Against a non-null value, or a concrete date against DBNull,
                                // that selection fails.
                                if (string.IsNullOrEmpty(sortInfo) || sortInfo == "@null")
                                {
                                    if (value is DBNull)
                                    {
                                        b_HaveZ = true;
                                        break;
                                    }
                                }
                                if (string.IsNullOrEmpty(sortInfo) || sortInfo == "@null" || value is DBNull)
                                {
                                    b_HaveZ = false;
                                    break;
                                }
                                else
                                {
                                    // Day mode compares only the date part. Otherwise the
                                    // configured Format decides equality, or the fixed
                                    // second-precision format when Format is empty. Example: with
                                    // Format "yyyy-MM", two days of the same month match.
                                    if (pv.Pivot.ValueMode == ChartPivotValueMode.Day)
                                    {
                                        DateTime d1 = Convert.ToDateTime(sortInfo);
                                        DateTime d2 = Convert.ToDateTime(value);
                                        b_HaveZ = d1.ToString("yyyy-MM-dd") == d2.ToString("yyyy-MM-dd");
                                        break;
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(pv.Pivot.Format))
                                        {
                                            DateTime d1 = Convert.ToDateTime(sortInfo);
                                            DateTime d2 = Convert.ToDateTime(value);
                                            b_HaveZ = d1.ToString("yyyy-MM-dd HH:mm:ss") == d2.ToString("yyyy-MM-dd HH:mm:ss");
                                            break;
                                        }
                                        else
                                        {
                                            DateTime d1 = Convert.ToDateTime(sortInfo);
                                            DateTime d2 = Convert.ToDateTime(value);
                                            b_HaveZ = d1.ToString(pv.Pivot.Format) == d2.ToString(pv.Pivot.Format);
                                            break;
                                        }
                                    }
                                }
                            case "decimal":
                                // Numbers: an empty selection is treated as "@null", which matches
                                // only DBNull values.
                                if (string.IsNullOrEmpty(sortInfo))
                                {
                                    sortInfo = "@null";
                                }
                                if (sortInfo.ToLower() == "@null")
                                {
                                    //这里将数据库为null的数进行替换
                                    b_HaveZ = value is DBNull;
                                    break;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sortInfo))
                                    {
                                        sortInfo = decimal.MinValue.ToString();
                                    }
                                    // A DBNull row value is replaced by decimal.MinValue text so
                                    // it can still be converted; it then equals no ordinary
                                    // selection.
                                    if (value is DBNull)
                                    {
                                        value = decimal.MinValue.ToString();
                                    }
                                    b_HaveZ = Convert.ToDecimal(value) == Convert.ToDecimal(sortInfo);
                                    break;
                                }
                            default:
                                // Other types compare case-insensitively with the trimmed row
                                // text.
                                if (sortInfo.Equals(strYKey, StringComparison.OrdinalIgnoreCase))
                                {
                                    b_HaveZ = true;
                                }
                                break;
                        }
                        if (b_HaveZ)
                        {
                            break;
                        }
                    }
                    b_rowMatch &= b_HaveZ;
                    if (!b_rowMatch)
                    {
                        break;
                    }
                }
                // For a tree Z, a row that passed the pivots must also have a Z value among
                // acZList, compared trimmed and ignoring case; an empty list rejects every row.
                if (b_rowMatch && z.IsTree)
                {
                    b_HaveZ = false;
                    foreach (string s in acZList)
                    {
                        var zValue = row[z.FieldName];
                        string zValue1 = zValue == null ? "" : zValue.ToString().TrimEnd();
                        if (zValue1.Equals(s.TrimEnd(), StringComparison.OrdinalIgnoreCase))
                        {
                            b_HaveZ = true;
                            break;
                        }
                    }
                    b_rowMatch = b_HaveZ;
                }

                // The custom filter is checked last, and only for rows that still pass.
                if (b_rowMatch && this.FCustomerFilter != null)
                {
                    b_rowMatch = DataCompareHelper.IsValid(row, this.FCustomerFilter);
                }
                fieldName = "";
                //计算X的组成
                for (i = 0; i < XS.Count; i++)
                {
                    // X values become text: dates in the fixed second format, DBNull as the empty
                    // string, anything else trimmed. The same text goes into the result array and
                    // into the group key.
                    calcuInfoX = XS[i];
                    if (FieldTypes[calcuInfoX.FieldName.ToLower()] == "datetime")
                    {
                        oriObjs[i] = (row[calcuInfoX.FieldName] == DBNull.Value) ? "" : Convert.ToDateTime(row[calcuInfoX.FieldName]).ToString("yyyy-MM-dd HH:mm:ss").TrimEnd();
                    }
                    else
                    {
                        oriObjs[i] = row[calcuInfoX.FieldName] == DBNull.Value ? "" : row[calcuInfoX.FieldName].ToString().TrimEnd();
                    }
                    // Each X part is followed by a separator, so ("ab","c") and ("a","bc") get
                    // different buckets.
                    fieldName += (oriObjs[i] == null ? "" : oriObjs[i].ToString()) + "\u0001";
                }
                // The key ends with the lowercased Z text, so groups are case-insensitive on both
                // X and Z. Example: X values North and Q1 with Z Tea give north, separator, q1,
                // separator, tea.
                rowXKey = fieldName.ToLower();
                if (FieldTypes[z.FieldName.ToLower()] == "datetime")
                {
                    // Z is normalized like the X values, so a date Z is grouped at second
                    // precision.
                    strReutlYKey = row[z.FieldName] == DBNull.Value ? "" : Convert.ToDateTime(row[z.FieldName]).ToString("yyyy-MM-dd HH:mm:ss").TrimEnd();
                }
                else
                {
                    strReutlYKey = row[z.FieldName] == DBNull.Value ? "" : row[z.FieldName].ToString().TrimEnd();
                }
                rowXKey += strReutlYKey.ToLower();

                // zValues keeps one array per distinct lowercased Z: the Z sort-field values, then
                // the raw Z value, then its trimmed text. CompareZ reads the first zSortCount
                // entries and CreateResultTable reads the last one.
                if (!zValues.ContainsKey(strReutlYKey.ToLower()))
                {
                    rowObj = new object[zSortCount + 2];
                    for (i = 0; i < zSortCount; i++)
                    {
                        rowObj[i] = row[z.Sorts[i].SortField];
                    }
                    rowObj[zSortCount] = row[z.FieldName];
                    rowObj[zSortCount + 1] = strReutlYKey;
                    zValues.Add(strReutlYKey.ToLower(), rowObj);
                }
                rstObjs = null;
                //行没通过过滤则不用计量y了
                if (b_rowMatch || Data.CreateXByPivot == 0)
                {
                    if (!dtResult.TryGetValue(rowXKey, out rstObjs))
                    {
                        // Array length is xCount plus colsInExpress.Count plus 3: keys, Z text, Y
                        // sum, one sum per expression field, then the row count. Example: xCount 3
                        // and one expression field give 7 slots, with Y at 4, the field at 5 and
                        // the count at 6. This order must match CreateTempResultDataTable's
                        // columns plus the count column.
                        j = xCount + colsInExpress.Count + 2;

                        if (b_AllDate)
                        {
                            j += 1;
                        }
                        rstObjs = new object[j];
                        dtResult.Add(rowXKey, rstObjs);
                        for (i = 0; i < xFieldCount; i++)
                        {
                            rstObjs[i] = oriObjs[i];
                        }

                        for (i = 0; i < sortCount; i++)
                        {
                            // Sort-field values are taken from the first row of the group; later
                            // rows in the same group do not change them.
                            rstObjs[i + xFieldCount] = row[this.sortFieldNames[i].Key];
                        }


                        if (b_AllDate)
                        {
                            if (FieldTypes[z.FieldName.ToLower()] == "datetime")
                            {
                                rstObjs[xCount] = row[z.FieldName] is DBNull ? "" : Convert.ToDateTime(row[z.FieldName]).ToString("yyyy-MM-dd HH:mm:ss").TrimEnd();
                            }
                            else
                            {
                                rstObjs[xCount] = row[z.FieldName] is DBNull ? "" : row[z.FieldName].ToString().TrimEnd();
                            }
                        }
                    }
                }

                #region 处理当前行数据
                // isLastRow lets the final row reach the CalcYHelper call even when that row fails
                // the filter.
                bool isLastRow = this.ResultData.Rows.IndexOf(row) == this.ResultData.Rows.Count - 1;
                if (b_rowMatch || isLastRow)
                {
                    // b_rowMatch means the group array was looked up or created above, so rstObjs
                    // is set here.
                    if (b_rowMatch)
                    {
                        // j becomes 1 because of the Z slot, so the Y sum is at xCount plus 1 and
                        // expression sums start at xCount plus 2. The count slot starts as null,
                        // which Convert.ToInt32 reads as 0, so the first matched row stores 1.
                        j = 0;
                        //处理YValue列
                        if (b_AllDate)
                        {
                            j += 1;
                        }
                        // The last slot counts the matched rows per key. It becomes the
                        // VALRITRA3DCOUNT column.
                        rstObjs[rstObjs.Length - 1] = Convert.ToInt32(rstObjs[rstObjs.Length - 1]) + 1;
                        //计算统计值
                        if (_Y.YType == ChartYType.Normal)
                        {
                            // A Normal Y sums the row's Y field into the Y slot, with DBNull or an
                            // unset slot taken as 0. Example: Y values 4, DBNull and 6 in one
                            // group leave 10.
                            object yValue = row[_Y.FieldName];
                            int yValueIndex = xCount + j;
                            value2 = rstObjs[yValueIndex];
                            value = yValue == DBNull.Value ? 0 : yValue;
                            value2 = value2 == DBNull.Value ? 0 : value2;
                            dTmp = Convert.ToDecimal(value) + Convert.ToDecimal(value2);
                            rstObjs[yValueIndex] = dTmp;
                            string countKey = rowXKey + yValueIndex.ToString();
                            // For MostFrequent the raw Y value, DBNull included, is also tallied
                            // per group. Example: Y values 5, 5 and 7 give the counts 5 to 2 and 7
                            // to 1 under the group key plus the Y index.
                            if (_Y.Y.CalcYType == CalcYTypeOption.MostFrequent)
                            {
                                if (!minMaxValueDictionary.ContainsKey(countKey))
                                {
                                    Dictionary<object, int> counts = new Dictionary<object, int>();
                                    counts.Add(yValue, 1);
                                    minMaxValueDictionary.Add(countKey, counts);
                                }
                                else if (minMaxValueDictionary[countKey].ContainsKey(yValue))
                                {
                                    minMaxValueDictionary[countKey][yValue] = minMaxValueDictionary[countKey][yValue] + 1;
                                }
                                else
                                {
                                    minMaxValueDictionary[countKey].Add(yValue, 1);
                                }
                            }
                        }
                        #region ColsInExpress 非常麻烦 有function 有nvl....
                        for (i = 0; i < colsInExpress.Count; i++)
                        {
                            // Each expression field is summed as a decimal in its own slot after
                            // the Y slot, with DBNull counting as 0; the custom Y expression reads
                            // these sums later.
                            value = row[colsInExpress[i]] == DBNull.Value ? 0 : Convert.ToDecimal(row[colsInExpress[i]]);
                            value2 = rstObjs[xCount + j + 1 + i];
                            value2 = value2 == DBNull.Value ? 0 : Convert.ToDecimal(value2);
                            dTmp = Convert.ToDecimal(value) + Convert.ToDecimal(value2);
                            rstObjs[xCount + j + 1 + i] = dTmp;
                        }
                        #endregion
                    }
                    if (isLastRow)
                    {
                        // Runs once, while the last row is handled, when every group is complete.
                        // It receives the key width, the Z slot offset of 1, the groups, ylsts and
                        // the MostFrequent tallies.
                        HelpClass.CalcYHelper.CalcAllYValueWtihCalcYTypeOptionFor3D(xCount, b_AllDate ? 1 : 0, dtResult, ylsts, minMaxValueDictionary, false);
                    }
                }
                #endregion
            }
            //初始化tmpRst
            DataTable tmpRst = CreateTempResultDataTable();
            //增加3D独有的统计数
            j = tmpRst.Columns.Count + 1;
            // The count column comes after the temp table's own columns, matching the last array
            // slot; j, taken before this Add, equals the final column count.
            tmpRst.Columns.Add(VALRITRA3DCOUNT, typeof(int));
            tmpRst.BeginLoadData();
            foreach (var pair in dtResult)
            {
                var newRow = tmpRst.NewRow();
                for (i = 0; i < j; i++)
                {
                    try
                    {
                        // Each group becomes one row by position. A null slot becomes DBNull, and
                        // a value the column does not accept leaves that cell at its default.
                        newRow[i] = pair.Value[i] ?? DBNull.Value;
                    }
                    catch { }
                }
                tmpRst.Rows.Add(newRow);
            }
            tmpRst.EndLoadData();
            //计算PivotValue处理结果
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            #region 先提前处理明细汇总表的内容：如果数据非常多则情况下，取最大值会有町内存溢出的风险
            // i indexes _pivots, pvtLen and _pvtResults while the loop walks _Pivots, and it
            // advances only in the two branches below.
            i = 0;
            foreach (var pvtInfoTmp in this._Pivots)
            {
                var pv = pvtInfoTmp.PivotValue;
                var rs = pvtInfoTmp.PivotResult;
                rs.AllData = true; //原有计算会计算全数据, 新计算不会；为了兼容此处强制为全部数据
                //如果是明细表过滤转明细表的数据源
                if (pvtInfoTmp.Pivot.UseDataSource == 0 && pvtInfoTmp.Pivot.IsFieldPivot == 0)
                {
                    // One direction and one kind per sort field, plus a final ascending entry for
                    // the pivot field itself. Example: the sorts Region desc give isAsc false then
                    // true.
                    bool[] isAsc = new bool[_pivots[i].Pivot.Sorts.Count + 1];
                    string[] arrFieldType = new string[_pivots[i].Pivot.Sorts.Count + 1];
                    for (j = 0; j <= pvtLen[i]; j++)
                    {
                        if (j < pvtLen[i])
                        {
                            isAsc[j] = !_pivots[i].Pivot.Sorts[j].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                            fieldName = _pivots[i].Pivot.Sorts[j].SortField;
                        }
                        else
                        {
                            isAsc[j] = true;
                            fieldName = _pivots[i].Pivot.FieldName;
                        }
                        switch (this.ResultData.Columns[fieldName].DataType.Name.ToLower())
                        {
                            case "datetime":
                                arrFieldType[j] = "datetime";
                                break;
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                            case "decimal":
                            case "single":
                            case "double":
                                arrFieldType[j] = "decimal";
                                break;
                            default:
                                arrFieldType[j] = "string";
                                break;
                        }
                    }
                    DataTable dt = rs.Table;
                    var dict = _pvtResults[i].ToList<KeyValuePair<string, object[]>>();
                    // Orders the collected values. With sort fields it compares field by field
                    // until one differs, reversing for desc; with none it compares the value
                    // itself, ascending. Empty numbers count as 0, and dates compare as
                    // fixed-format text, which orders the same as time.
                    dict.Sort(delegate (KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
                    {
                        int sortResult = 0;
                        if (pvtLen[i] == 0)
                        {
                            if (arrFieldType[0] == "decimal")
                            {
                                acValz = A.Value[0] == null || A.Value[0] is DBNull ? "0" : A.Value[0].ToString();
                                if (acValz == "")
                                {
                                    acValz = "0";
                                }
                                value = Convert.ToDecimal(acValz);
                                acValz = B.Value[0] == null || B.Value[0] is DBNull ? "0" : B.Value[0].ToString();
                                if (acValz == "")
                                {
                                    acValz = "0";
                                }
                                value2 = Convert.ToDecimal(acValz);
                                if ((decimal)value == (decimal)value2)
                                {
                                    sortResult = 0;
                                }
                                else if ((decimal)value < (decimal)value2)
                                {
                                    sortResult = -1;
                                }
                                else
                                {
                                    sortResult = 1;
                                }
                            }
                            else if (arrFieldType[0] == "datetime")
                            {
                                value = A.Value[0] == null || A.Value[0] is DBNull || A.Value[0].ToString() == ""
                                       ? ""
                                       : Convert.ToDateTime(A.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                value2 = B.Value[0] == null || B.Value[0] is DBNull || B.Value[0].ToString() == ""
                                       ? ""
                                       : Convert.ToDateTime(B.Value[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                sortResult = string.Compare(value.ToString(), value2.ToString(), true);
                            }
                            else
                            {
                                value = A.Value[0] == null || A.Value[0] is DBNull ? "" : A.Value[0].ToString();
                                value2 = B.Value[0] == null || B.Value[0] is DBNull ? "" : B.Value[0].ToString();
                                sortResult = string.Compare((string)value, (string)value2, true);
                            }
                        }
                        else
                        {
                            // The pivot value itself at index pvtLen[i] is not compared here, so
                            // values with equal sort fields compare as equal.
                            for (j = 0; j < pvtLen[i]; j++)
                            {
                                if (arrFieldType[j] == "decimal")
                                {
                                    acValz = A.Value[j] == null || A.Value[j] is DBNull ? "0" : A.Value[j].ToString();
                                    if (acValz == "")
                                    {
                                        acValz = "0";
                                    }
                                    value = Convert.ToDecimal(acValz);
                                    acValz = B.Value[j] == null || B.Value[j] is DBNull ? "0" : B.Value[j].ToString();
                                    if (acValz == "")
                                    {
                                        acValz = "0";
                                    }
                                    value2 = Convert.ToDecimal(acValz);
                                    if ((decimal)value == (decimal)value2)
                                    {
                                        sortResult = 0;
                                    }
                                    else if ((decimal)value < (decimal)value2)
                                    {
                                        sortResult = -1;
                                    }
                                    else
                                    {
                                        sortResult = 1;
                                    }
                                }
                                else if (arrFieldType[j] == "datetime")
                                {
                                    value = A.Value[j] == null || A.Value[j] is DBNull || A.Value[j].ToString() == "" ? "" : Convert.ToDateTime(A.Value[j]).ToString("yyyy-MM-dd HH:mm:ss");
                                    value2 = B.Value[j] == null || B.Value[j] is DBNull || B.Value[j].ToString() == "" ? "" : Convert.ToDateTime(B.Value[j]).ToString("yyyy-MM-dd HH:mm:ss");
                                    sortResult = string.Compare(value.ToString(), value2.ToString(), true);
                                }
                                else
                                {
                                    value = A.Value[j] == null || A.Value[j] is DBNull ? "" : A.Value[j].ToString();
                                    value2 = B.Value[j] == null || B.Value[j] is DBNull ? "" : B.Value[j].ToString();
                                    sortResult = string.Compare((string)value, (string)value2, true);
                                }
                                if (!isAsc[j])
                                {
                                    sortResult *= -1;
                                }
                                if (sortResult != 0)
                                {
                                    break;
                                }
                            }
                        }
                        return sortResult;
                    });
                    for (j = 0; j < dict.Count; j++)
                    {
                        // Each sorted value fills the first two columns and leaves the other two
                        // null; the true argument accepts the row at once.
                        DataRow row = dt.LoadDataRow(new object[] { (dict[j].Value)[pvtLen[i]], (dict[j].Value)[pvtLen[i]], null, null }, true);
                        // For date and number pivots an empty value is shown as "@null", the same
                        // token the row filter treats as matching DBNull.
                        if (FieldTypes[pvtInfoTmp.Pivot.FieldName.ToLower()] != "string")
                        {
                            if (row[0] is DBNull || row[0].ToString() == "")
                            {
                                row[0] = "@null";
                                row[1] = "@null";
                                row.AcceptChanges();
                            }
                        }
                    }
                    i++;
                }
                else if (pvtInfoTmp.Pivot.IsFieldPivot == 0 & b_setPvtFieldName)
                {
                    // Linkage-mode pivots that skipped the branch above still hold a slot in
                    // _pivots, so i advances to stay aligned.
                    i++;
                }
                // Every pivot's result is published, whether or not it was filled here.
                result.PivotValues.Add(pv.PivotValue, rs);
            }
            #endregion
            #region 按目标Y生成表
            DataTable calDataTable = tmpRst;
            bool yIsRelationT = false;
            ChartDYPStructure targetY = null;
            // With a TargetY setting, target columns are added only when a proportion maps the
            // chosen Y's caption to a non-empty target caption; without a TargetY, preview mode
            // alone decides.
            if (Data.TargetY != null)
            {
                targetY = Data.TargetY.TargetYProportions.Find(dys => dys.SourceYCaption.Equals(_Y.Caption));
                if (targetY != null && !string.IsNullOrEmpty(targetY.TargetYCaption))
                {
                    yIsRelationT = true;
                }
            }
            else
            {
                yIsRelationT = Args.IsPreview;
            }
            if (yIsRelationT)
            {
                // Only Target-type entries of YS get a decimal column, and when a proportion was
                // found only the one whose caption it names. calDataTable is tmpRst itself, so the
                // columns land in the temp table.
                foreach (calcuY yinfo in YS)
                {
                    if (yinfo.YType != ChartYType.Target)
                    {
                        continue;
                    }
                    if (targetY != null && !targetY.TargetYCaption.Equals(yinfo.Caption))
                    {
                        continue;
                    }
                    calDataTable.Columns.Add(yinfo.FieldName, typeof(decimal)).Caption = yinfo.Caption;
                }

                CalculateTargetData(calDataTable, true);
            }
            #endregion
            #region 生成最终结果表，并格式化
            DataTable sortDataTable = calDataTable;
            // When XS[0] or Z is a tree, groups are first rolled up to the selected tree level;
            // either way the rows are then ordered by the chart's sort fields.
            if (XS[0].IsTree || z.IsTree)
            {
                sortDataTable = CalculateXZLevelsData(tmpRst);

                sortDataTable = SortResultTable(sortDataTable, this.Data.Sorts);
            }
            else
            {
                sortDataTable = SortResultTable(sortDataTable, this.Data.Sorts);
            }
            // The row count is only needed for the roll-up and is dropped before the wide table is
            // built.
            sortDataTable.Columns.Remove(VALRITRA3DCOUNT);
            // The wide table has the X columns followed by one decimal column per Z value, ordered
            // and captioned by CreateResultTable.
            DataTable rstResultDataTable = CreateResultTable(sortDataTable, zValues);
            if (yIsRelationT)
            {

                foreach (calcuY yinfo in YS)
                {
                    if (yinfo.YType != ChartYType.Target)
                    {
                        continue;
                    }
                    if (targetY != null && !targetY.TargetYCaption.Equals(yinfo.Caption))
                    {
                        continue;
                    }
                    rstResultDataTable.Columns.Add(yinfo.FieldName, typeof(decimal)).Caption = yinfo.Caption;
                }
            }
            TransformToResultDataTable(sortDataTable, rstResultDataTable, yIsRelationT);
            //重算目标值
            if (yIsRelationT)
            {
                // Target values are computed again on the wide table, now that Y sits in one
                // column per Z value.
                CalculateTargetData(rstResultDataTable, true);
            }
            //处理结果集,填充Result对应姓名值
            var zDT = rstResultDataTable;
            if (XS[0].IsTree)
            {
                // A tree X gets option data built from its source table, with "@all" as default
                // when nothing is selected.
                result.X = new OptionInfo() { DefVal = Args.SelectedX == null || string.IsNullOrEmpty(Args.SelectedX.SelectedValue) ? "@all" : Args.SelectedX.SelectedValue };
                DataTable tmpDt1 = GetSourceDataTable(DataSourceType.X, XS[0].FieldName);
                tmpDt1 = FormatXResultTable(tmpDt1, XS[0].IsTree);
                result.X.SetData(tmpDt1);
            }
            #region 填充x的替代值
            foreach (var calcuInfoX1 in XS)
            {
                // Each data-source X has its name column processed and its values filled when
                // DisplayValueColumn is set. One that is not a tree clears result.X, even if a
                // tree X set it above.
                if (calcuInfoX1.UseDataSource)
                {
                    ProcessXNameColumn(calcuInfoX1, zDT);
                    if (calcuInfoX1.DisplayValueColumn)
                    {
                        FillXNameValues(rstResultDataTable, calcuInfoX1);
                    }

                    if (!calcuInfoX1.IsTree)
                    {
                        result.X = null;
                    }
                }
            }
            #endregion
            if (z.UseDataSource == 1 && z.IsTree)
            {
                // A tree Z gets option data, with "@all" as default for an empty selection.
                result.Z = new OptionInfo() { DefVal = string.IsNullOrEmpty(Args.SelectedZ.SelectedValue) ? "@all" : Args.SelectedZ.SelectedValue };
                DataTable tmpDt1 = GetSourceDataTable(DataSourceType.Z, z.FieldName);
                tmpDt1 = FormatXResultTable(tmpDt1, z.IsTree);
                result.Z.SetData(tmpDt1);
            }
            // A data-source Z shown without its ID also gets a flat option list, taken from the Z
            // source table.
            if (z.UseDataSource == 1 && !z.ShowID)
            {
                result.ZNotLevel = new OptionInfo();
                DataTable tmpDt1 = GetSourceDataTable(DataSourceType.Z, z.FieldName);
                result.ZNotLevel.SetData(tmpDt1);
            }
            // The wide table is sorted again through the other SortResultTable overload before it
            // is copied.
            rstResultDataTable = SortResultTable(zDT, true, null);

            // Clone keeps column expressions, so a computed Y column would stay read-only.
            // Clearing the expression turns it into a plain stored column before the rows are
            // copied through ItemArray.
            DataTable nullDt = rstResultDataTable.Clone();
            DataColumn column;
            column = nullDt.Columns[_Y.FieldName];
            if (column != null && !string.IsNullOrEmpty(column.Expression))
            {
                column.Expression = "";
                column.ReadOnly = false;
            }
            nullDt.BeginLoadData();
            foreach (DataRow row in rstResultDataTable.Rows)
            {
                nullDt.LoadDataRow(row.ItemArray, true);
            }
            nullDt.EndLoadData();

            //除以单位
            if (_Y.Unit != 0)
            {
                foreach (DataRow row in nullDt.Rows)
                {
                    for (j = XS.Count; j < nullDt.Columns.Count; j++)
                    {
                        if (nullDt.Columns[j].ExtendedProperties["ZValue"] == null)
                        {
                            continue;
                        }
                        if (row[nullDt.Columns[j].ColumnName] is DBNull)
                        {
                            continue;
                        }
                        if (row[nullDt.Columns[j].ColumnName] == null)
                        {
                            continue;
                        }
                        row[nullDt.Columns[j].ColumnName] = Convert.ToDecimal(row[nullDt.Columns[j].ColumnName]) / _Y.Unit;
                    }
                }
            }

            ProcessLastRecords(nullDt, result);

            result.Data = nullDt;
            #endregion

            #region 转换透视表数据 数据由数据库对应值  变更为翻译后的值
            foreach (PivotInfo item in this._Pivots)
            {
                if (item.Pivot.UseDataSource == 1)
                {
                    // Pivots that use a data source have their value tables re-sorted by
                    // SortPivotResult and refilled in place, so the PivotResult keeps the same
                    // Table object.
                    DataTable dt = SortPivotResult(item.PivotResult.Table, item.Pivot.Sorts, item.PivotCaption);
                    item.PivotResult.Table.Clear();
                    foreach (DataRow itemRow in dt.Rows)
                    {
                        item.PivotResult.Table.ImportRow(itemRow);
                    }
                }
            }
            #endregion
            #region 处理透视表联动

            #region 处理透视表联动函数
            // Same condition as linkage mode earlier, so _pvtGridResults is non-null exactly when
            // ProcessPivotLinkage is called.
            bool b_PivotLinkage = this.Data.PivotLinkage && this.Data.Pivots != null && this.Data.Pivots.Count > 1;

            if (b_PivotLinkage)
            {
                ProcessPivotLinkage(_pivots, _pvtGridResults);
            }

            #endregion
            #endregion

            #region 透视表数据集处理
            foreach (PivotInfo item in this._Pivots)
            {
                var pv = item.PivotValue;
                var rs = item.PivotResult;
                //处理过滤值
                if (rs.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    rs.AllValueTable = rs.Table.Copy();
                    DistinctPivotDataTable(rs.AllValueTable, item.Pivot, pv.PValue, false, b_PivotLinkage);
                }
                DistinctPivotDataTable(rs.Table, item.Pivot, pv.PValue, true, b_PivotLinkage);
            }
            #endregion
        }
        #endregion

        #region 过程处理

        /// <summary>
        /// 按排序字段排序结果集
        /// </summary>
        /// <param name="oriDT">结果集</param>
        /// <param name="sortFieldList">排序字段</param>
        /// <returns>排序后的结果集</returns>
        private DataTable SortResultTable(DataTable oriDT, List<ChartSort> sortFieldList)
        {
            // Returns oriDT itself when no sort field is a column of it. Otherwise
            // DefaultView.ToTable returns a new table in sorted order, and oriDT's DefaultView
            // keeps the sort clause.
            DataTable sortDataTable = oriDT;
            string s = "";
            foreach (var item in sortFieldList)
            {
                // A sort field that is not a column of the table is skipped.
                if (!oriDT.Columns.Contains(item.SortField))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(s))
                {
                    // Builds a DataView sort clause such as "Amount desc,Region asc" from the fields
                    // that are columns of oriDT.
                    s = string.Format("{0} {1}", item.SortField, item.SortDirection);
                }
                else
                {
                    s += string.Format(",{0} {1}", item.SortField, item.SortDirection);
                }
            }
            if (!string.IsNullOrEmpty(s))
            {
                sortDataTable.DefaultView.Sort = s;
                sortDataTable = sortDataTable.DefaultView.ToTable();
            }
            return sortDataTable;

        }

        /// <summary>
        /// 用结果集构造数据结果集
        /// </summary>
        /// <param name="tmpResultData">结果集数据源</param>
        /// <param name="zValues">z值与标题列表</param>
        /// <returns>结果集</returns>
        private DataTable CreateResultTable(DataTable tmpResultData, Dictionary<string, object[]> zValues)
        {
            #region 声明和初始化变量
            // Builds only the schema. X columns get their ResultData types, then one decimal
            // column per Z value named Z plus the hash code of the Z text, captioned and tagged
            // with ZValue and ZValueType. TransformToResultDataTable fills rows later by matching
            // ZValue.
            DataTable resultDataTable = new DataTable();
            DataColumn[] arrDataColumn = new DataColumn[this.Data.XS.Count];
            DataColumn c;
            string zHashKey;
            int i;
            int XDimensionCount = XS.Count;
            resultDataTable.TableName = "resultTable";
            #endregion
            #region 组装结果集
            for (i = 0; i < XDimensionCount; i++)
            {

                calcuX xDimension = this.XS[i];
                var type = this.ResultData.Columns[xDimension.FieldName].DataType;
                c = new DataColumn(xDimension.FieldName, type) { Caption = xDimension.KeyColumnCaption };
                resultDataTable.Columns.Add(c);
                arrDataColumn[i] = c;
            }
            #region 组装Z

            var zSortItem = this.Data.Z.Sorts;

            List<string> acZList = new List<string>();
            // Without Z sorts the columns follow the enumeration order of zValues; with them,
            // CompareZ orders the entries first. Either way the column value is the trimmed Z text
            // stored last in each array.
            if (zSortItem == null || zSortItem.Count == 0)
            {
                foreach (KeyValuePair<string, object[]> pair in zValues)
                {
                    acZList.Add((string)pair.Value[pair.Value.Length - 1]);
                }
            }
            else
            {
                //根据Sort中的z排序
                List<KeyValuePair<string, object[]>> sortedList = zValues.ToList<KeyValuePair<string, object[]>>();
                sortedList.Sort(new Comparison<KeyValuePair<string, object[]>>(CompareZ));
                foreach (KeyValuePair<string, object[]> pair in sortedList)
                {
                    acZList.Add((string)pair.Value[pair.Value.Length - 1]);
                }

            }
            // The Z column's DBDataType is stored on each Z column; String is used when
            // GetColumnDataType returns null.
            var dataType = GetColumnDataType(Data.Z.FieldName);
            var valType = DBDataType.String;
            if (dataType != null)
            {
                valType = (DBDataType)dataType;
            }
            // Z without a data source: the caption is the Z text itself.
            if (this.Data.Z.UseDataSource == 0)
            {
                for (i = 0; i < acZList.Count; i++)
                {
                    zHashKey = "Z" + acZList[i].GetHashCode();
                    c = new DataColumn(zHashKey, typeof(decimal)) { Caption = acZList[i] };
                    resultDataTable.Columns.Add(c);
                    c.ExtendedProperties.Add("ZValue", acZList[i]);
                    c.ExtendedProperties.Add("ZValueType", valType);
                }
            }
            else
            {
                // The node table is keyed by its ID column. If that fails the key is emptied,
                // Rows.Find then throws and is caught, and the caption falls back to the raw Z
                // text.
                DataTable zNodesDt = GetSourceDataTable(DataSourceType.Z, "");
                try
                {
                    zNodesDt.PrimaryKey = new[] { zNodesDt.Columns["ID"] };
                }
                catch
                {
                    zNodesDt.PrimaryKey = new DataColumn[0];
                }
                if (!this.Data.Z.IsTree)
                {
                    for (i = 0; i < acZList.Count; i++)
                    {
                        DataRow row = null;
                        zHashKey = "Z" + acZList[i].GetHashCode();
                        c = new DataColumn(zHashKey, typeof(decimal));
                        // ShowID captions with the raw value; otherwise the caption is the Name of
                        // the node with that ID, or the raw value when none is found.
                        if (this.Data.Z.ShowID)
                        {
                            c.Caption = acZList[i];
                        }
                        else
                        {
                            try
                            {
                                row = null;

                                row = zNodesDt.Rows.Find(acZList[i]);

                            }
                            catch { }
                            c.Caption = row == null ? acZList[i] : row["Name"].ToString();
                        }
                        resultDataTable.Columns.Add(c);
                        c.ExtendedProperties.Add("ZValue", acZList[i]);
                        c.ExtendedProperties.Add("ZValueType", valType);
                    }
                }
                else
                {

                    //Z分层极严谨，IsTree过后会将父和子全组出来，和我们的场景不一样，得先重组一下。
                    DataTable tmpDt = tmpResultData.DefaultView.ToTable(true, new string[] { this.Data.Z.FieldName });
                    // The Z list is rebuilt from the distinct Z values present in tmpResultData,
                    // so only nodes that have data get a column.
                    acZList.Clear();
                    foreach (DataRow row in tmpDt.Rows)
                    {
                        acZList.Add(row[0] as string);
                    }
                    Dictionary<string, TreeNode> childrenMap = new Dictionary<string, TreeNode>();
                    string zValue = Args.SelectedZ.SelectedValue ?? "";
                    // i is reused as the depth passed to GetChildren. "@all" or an empty selection
                    // starts from the root ZTreeNode, which must exist or an exception is thrown.
                    i = Args.SelectedZ.ChildrenLeave;
                    if (zValue.ToLower() == "@all")
                    {
                        zValue = "";
                    }
                    var tmpNode = this.ZTreeNode;
                    if (tmpNode == null)
                    {
                        throw FIError.Exception(0x6502F002u, "VALRITRA_Exception_E0X6502F002");
                    }
                    if (zValue != "")
                    {
                        tmpNode = ZTreeNode.FindChild(zValue);
                    }
                    // Children of the start node down to that depth are kept only if they have
                    // data, each ID once.
                    if (tmpNode != null)
                    {
                        foreach (TreeNode item in tmpNode.GetChildren(i))
                        {
                            if (!childrenMap.ContainsKey(item.ID) && acZList.Contains(item.ID))
                            {
                                childrenMap.Add(item.ID, item);
                            }
                        }
                        Dictionary<string, TreeNode> childrenMap1 = null;
                        // When a Z sort is on the Z field itself, the kept IDs are reordered with
                        // the string CompareZ and the map is rebuilt in that order.
                        if (this.Data.Z.Sorts != null)
                        {
                            foreach (var item in this.Data.Z.Sorts)
                            {
                                if (item.SortField.Equals(this.Data.Z.FieldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    childrenMap1 = new Dictionary<string, TreeNode>();
                                    var lst = childrenMap.Keys.ToList();
                                    lst.Sort(new Comparison<string>(CompareZ));
                                    foreach (string s in lst)
                                    {
                                        childrenMap1.Add(s, childrenMap[s]);
                                    }
                                    childrenMap = childrenMap1;
                                }
                            }
                        }
                        foreach (KeyValuePair<string, TreeNode> pair in childrenMap)
                        {
                            zHashKey = "Z" + pair.Key.GetHashCode();
                            c = new DataColumn(zHashKey, typeof(decimal));
                            // The caption is the ID when ShowID is set, else the node name.
                            c.Caption = this.Data.Z.ShowID ? pair.Key : pair.Value.Name;
                            resultDataTable.Columns.Add(c);
                            c.ExtendedProperties.Add("ZValue", pair.Key);
                            c.ExtendedProperties.Add("ZValueType", valType);
                        }
                    }
                }
            }
            #endregion
            #endregion
            return resultDataTable;
        }

        /// <summary>
        /// Orders two Z values for the tree branch of CreateResultTable. Only sorts on the Z field
        /// count, and each one replaces compareResult, so the last such sort decides. Once a
        /// descending sort is seen the sign stays flipped. Dates compare by day, numbers by
        /// difference, other text ignoring case.
        /// </summary>
        private int CompareZ(string A, string B)
        {
            int sortCount = Data.Z.Sorts.Count;
            int desc = 1;
            decimal compareResult = 0;
            string sortField;
            object value;
            object value2;
            for (int i = 0; i < sortCount; i++)
            {
                sortField = Data.Z.Sorts[i].SortField;
                if (!sortField.Equals(Data.Z.FieldName, StringComparison.OrdinalIgnoreCase))//根据zvalue排
                {
                    continue;
                }
                if (Data.Z.Sorts[i].SortDirection.ToLower().Trim() == "desc")
                {
                    desc = -1;
                }
                // The column type comes from ResultData, so Z.FieldName must be a column there.
                switch (this.ResultData.Columns[sortField].DataType.Name.ToLower())
                {
                    case "datetime":
                        {
                            if (A == null && B == null)
                            {
                                compareResult = 0;
                                break;
                            }
                            else if (A == null)
                            {
                                compareResult = -1;
                                break;
                            }
                            else if (B == null)
                            {
                                compareResult = 1;
                                break;
                            }
                            else
                            {
                                // Dates compare as yyyy-MM-dd text, so two times on the same day
                                // compare as equal.
                                compareResult = (decimal)(string.CompareOrdinal(Convert.ToDateTime(A).ToString("yyyy-MM-dd"), Convert.ToDateTime(B).ToString("yyyy-MM-dd")));
                                break;
                            }
                        }
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        value = A;
                        value2 = B;
                        if (value is DBNull || value == null)
                        {
                            value = 0;
                        }
                        if (value2 is DBNull || value2 == null)
                        {
                            value2 = 0;
                        }
                        // The decimal difference is reduced to its sign at the end, so 3 against
                        // 10 gives -1.
                        compareResult = Convert.ToDecimal(value) - Convert.ToDecimal(value2);
                        break;
                    default:
                        {
                            compareResult = (decimal)(string.Compare(A, B, StringComparison.OrdinalIgnoreCase));
                            break;
                        }
                }
                compareResult *= desc;
            }
            if (compareResult < 0)
            {
                return -1;
            }
            else if (compareResult > 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Orders zValues entries by the Z sort fields, reading sort field i from index i of each
        /// array as stored in the row loop. Every sort field is used, each replacing the previous
        /// result, so the last field decides; once set, the descending flag applies to every later
        /// field.
        /// </summary>
        private int CompareZ(KeyValuePair<string, object[]> A, KeyValuePair<string, object[]> B)
        {
            int sortCount = Data.Z.Sorts.Count;
            int desc = 1;
            decimal compareResult = 0;
            string sortField;
            object value;
            object value2;
            for (int i = 0; i < sortCount; i++)
            {
                if (Data.Z.Sorts[i].SortDirection.ToLower().Trim() == "desc")
                {
                    desc = -1;
                }
                sortField = Data.Z.Sorts[i].SortField;
                switch (this.ResultData.Columns[sortField].DataType.Name.ToLower())
                {
                    case "datetime":
                        {
                            // Dates: DBNull or null sorts before any date and two empties are
                            // equal; otherwise the values compare by day as text.
                            if ((A.Value[i] is DBNull || A.Value[i] == null) && (B.Value[i] is DBNull || B.Value[i] == null))
                            {
                                compareResult = 0;
                                break;
                            }
                            else if ((A.Value[i] is DBNull || A.Value[i] == null) && !(B.Value[i] is DBNull) && B.Value[i] != null)
                            {
                                compareResult = -1;
                                break;
                            }
                            else if (!(A.Value[i] is DBNull) && A.Value[i] != null && (B.Value[i] is DBNull || B.Value[i] == null))
                            {
                                compareResult = 1;
                                break;
                            }
                            else
                            {
                                compareResult = (decimal)(string.CompareOrdinal(Convert.ToDateTime(A.Value[i]).ToString("yyyy-MM-dd"), Convert.ToDateTime(B.Value[i]).ToString("yyyy-MM-dd")));
                                break;
                            }
                        }
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        value = A.Value[i];
                        value2 = B.Value[i];
                        if (value is DBNull || value == null)
                        {
                            value = 0;
                        }
                        if (value2 is DBNull || value2 == null)
                        {
                            value2 = 0;
                        }
                        // Numbers with DBNull or null count as 0 before the difference is taken.
                        compareResult = Convert.ToDecimal(value) - Convert.ToDecimal(value2);
                        break;
                    default:
                        {
                            compareResult = (decimal)(string.Compare(A.Value[i].ToString(), B.Value[i].ToString(), true));
                            break;
                        }
                }
                compareResult *= desc;
            }
            if (compareResult < 0)
            {
                return -1;
            }
            else if (compareResult > 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Rolls temp rows up to the selected tree level. Each row is remapped to the node its X
        /// value (for a tree XS[0]) or its Z value (for a data-source Z in Leaves mode) maps to,
        /// and rows sharing the same X keys and Z are merged. Rows whose value has no entry in the
        /// map are dropped. The result keeps the temp table's schema.
        /// </summary>
        private DataTable CalculateXZLevelsData(DataTable srcDT)
        {
            TreeNode trackTn1, trackTn2;
            string track, strXL, strZ, fieldName;
            DataRow toRow;
            int i;
            bool b_isFieldX, b_colIn, b_zColIn;
            Dictionary<string, TreeNode> allSelectedXWithAll = null;
            Dictionary<string, TreeNode> allSelectedZWithAll = null;
            b_isFieldX = this.XS[0].IsTree;
            b_zColIn = ((Data.Z.UseDataSource == 1) && (Data.Z.OptionMode == Contracts.DataObjects.BaseObject.EOptionMode.Leaves));
            fieldName = Data.Z.FieldName;
            // The selected X, or "@all" with depth -1 when none, is turned into a value-to-node
            // map; "@all" becomes the empty string first.
            if (b_isFieldX)
            {
                if (Args.SelectedX == null)
                {
                    track = "@all";
                    i = -1;
                }
                else
                {
                    track = Args.SelectedX.SelectedValue;
                    i = Args.SelectedX.ChildrenLeave;
                }
                track = track ?? "";
                if (track.ToLower() == "@all")
                {
                    track = "";
                }

                allSelectedXWithAll = GetXValuesMap(track, i);
            }
            // The same selection handling for Z, used only in Leaves mode with a data source.
            if (b_zColIn)
            {
                if (Args.SelectedZ == null)
                {
                    track = "@all";
                    i = -1;
                }
                else
                {
                    track = Args.SelectedZ.SelectedValue;
                    i = Args.SelectedZ.ChildrenLeave;
                }
                track = track ?? "";
                if (track.ToLower() == "@all")
                {
                    track = "";
                }

                allSelectedZWithAll = GetZValuesMap(track, i);
            }
            object[] keys;
            // The copy is keyed on the X fields plus the Z field, so Rows.Find can locate the
            // merged row for each key.
            DataTable processDt = srcDT.Clone();
            DataColumn[] primaryKey = new DataColumn[this.XS.Count + 1];
            for (i = 0; i < this.XS.Count; i++)
            {
                primaryKey[i] = processDt.Columns[this.XS[i].FieldName];
            }
            primaryKey[this.XS.Count] = processDt.Columns[fieldName];
            processDt.PrimaryKey = primaryKey;
            //强制允许为空
            for (i = 0; i < primaryKey.Count(); i++)
            {
                processDt.Columns[i].AllowDBNull = true;
            }
            keys = new object[primaryKey.Length];
            //当Null列是Y而且是普通y和xy类型时
            bool b_is3DCount = (_Y.YType == ChartYType.Normal && (_Y.Y.CalcYType == CalcYTypeOption.RunSum));
            foreach (DataRow fromRow in srcDT.Rows)
            {
                if (b_isFieldX)
                {
                    // With a tree X the first key is the node ID for the row's trimmed X value; a
                    // row with no node is skipped.
                    strXL = (fromRow[XS[0].FieldName] == DBNull.Value) ? "" : fromRow[XS[0].FieldName].ToString().TrimEnd();
                    if (!allSelectedXWithAll.TryGetValue(strXL, out trackTn1))
                    {
                        continue;
                    }
                    keys[0] = trackTn1.ID;
                }
                else
                {
                    for (i = 0; i < this.XS.Count; i++)
                    {
                        keys[i] = fromRow[XS[i].FieldName];
                    }
                }

                if (b_zColIn)
                {
                    strZ = (fromRow[fieldName] == DBNull.Value) ? "" : fromRow[fieldName].ToString().TrimEnd();
                    if (!allSelectedZWithAll.TryGetValue(strZ, out trackTn2))
                    {
                        continue;
                    }
                    keys[XS.Count] = trackTn2.ID;
                }
                else
                {
                    keys[XS.Count] = fromRow[fieldName];
                }

                // An unseen key gets a new row holding the key values and a count of 0.
                toRow = processDt.Rows.Find(keys);
                if (toRow == null)
                {
                    toRow = processDt.NewRow();
                    for (i = 0; i < XS.Count; i++)
                    {
                        toRow[XS[i].FieldName] = keys[i];
                    }
                    toRow[fieldName] = keys[keys.Length - 1];
                    toRow[VALRITRA3DCOUNT] = 0;
                }
                if (toRow.RowState == DataRowState.Detached)
                {
                    processDt.Rows.Add(toRow);
                }
                //补当前行数据
                foreach (DataColumn fromC in srcDT.Columns)
                {
                    track = fromC.ColumnName;

                    // Key columns, sort columns and the count column are not merged; every other
                    // column is merged into the target row.
                    if (!track.Equals(VALRITRA3DCOUNT))
                    {
                        b_colIn = false;
                        foreach (calcuX xDimension in XS)
                        {
                            if (xDimension.ValueColumnName.Equals(track, StringComparison.OrdinalIgnoreCase) || xDimension.FieldName.Equals(track, StringComparison.OrdinalIgnoreCase))
                            {
                                b_colIn = true;
                                break;
                            }
                        }
                        if (!b_colIn)
                        {
                            foreach (var sortInfo in sortFieldNames)
                            {
                                if (sortInfo.Key.Equals(track, StringComparison.OrdinalIgnoreCase))
                                {
                                    b_colIn = true;
                                    break;
                                }
                            }
                            if (b_colIn || fieldName.Equals(track, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // Weighted merge: the value times the source row's count is added, and
                            // the Y column's count grows by that count. Example: child rows with Y
                            // 10 and count 2 and Y 4 and count 1 give 24 with count 3, later
                            // divided to 8.
                            if ((((b_isFieldX && Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1) || (b_zColIn && Args.SelectedZ != null && Args.SelectedZ.ChildrenLeave != -1))) && b_is3DCount)
                            {

                                //为3D，且非叶子所有行都必须求一下平均数
                                object curVal = fromRow[track];
                                object maxVal = toRow[track];
                                object num = fromRow[VALRITRA3DCOUNT];
                                //如果原值为null
                                curVal = curVal == DBNull.Value ? 0 : curVal;
                                maxVal = maxVal == DBNull.Value ? 0 : maxVal;
                                num = num == DBNull.Value ? 0 : num;
                                decimal d = Convert.ToDecimal(curVal) * Convert.ToDecimal(num) + Convert.ToDecimal(maxVal);
                                var trueNum = Convert.ToInt32(toRow[VALRITRA3DCOUNT] == null ? 0 : toRow[VALRITRA3DCOUNT]) + Convert.ToInt32(num);
                                if (_Y.FieldName.Equals(track))
                                {
                                    toRow[VALRITRA3DCOUNT] = trueNum;
                                }
                                // When both sides are DBNull the result stays DBNull, so a column
                                // with no data anywhere is not turned into 0.
                                if (fromRow[track] == DBNull.Value && toRow[track] == DBNull.Value)
                                {
                                    toRow[track] = DBNull.Value;
                                }
                                else
                                {
                                    toRow[track] = d;
                                }
                            }
                            else
                            {
                                // Plain merge: values are summed with DBNull counting as 0.
                                object curVal = fromRow[track];
                                object maxVal = toRow[track];
                                //如果原值为null
                                curVal = curVal == DBNull.Value ? 0 : curVal;
                                maxVal = maxVal == DBNull.Value ? 0 : maxVal;
                                decimal d = Convert.ToDecimal(curVal) + Convert.ToDecimal(maxVal);
                                if (fromRow[track] == DBNull.Value && toRow[track] == DBNull.Value)
                                {
                                    toRow[track] = DBNull.Value;
                                }
                                else
                                {
                                    toRow[track] = d;
                                }
                            }
                        }
                    }
                }
                toRow.AcceptChanges();
            }

            //当出现3Z且Z是非叶子节点情况时，当Y列为普通，xy列该默认计算平均数
            if ((((b_isFieldX && Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1) || (b_zColIn && Args.SelectedZ != null && Args.SelectedZ.ChildrenLeave != -1))) && b_is3DCount)
            {
                // After merging, each Y value is divided by its accumulated count; a count of 0
                // gives 0.
                for (i = 0; i < processDt.Rows.Count; i++)
                {
                    DataRow row = processDt.Rows[i];
                    decimal num = Convert.ToDecimal(row[VALRITRA3DCOUNT].ToString());
                    foreach (DataColumn column in srcDT.Columns)
                    {
                        track = column.ColumnName;
                        if (_Y.FieldName.Equals(track))
                        {
                            if (num == 0)
                            {
                                row[track] = 0;
                            }
                            else
                            {
                                row[track] = (Convert.ToDecimal(row[track] ?? 0)) / num;
                            }
                        }
                    }
                }
            }


            return processDt;
        }

        /// <summary>
        /// 用结果集构造数据结果集
        /// </summary>
        /// <returns></returns>
        private DataTable CreateTempResultDataTable()
        {
            // Columns are laid out in the same order as the result arrays: X columns with source
            // types, extra sort columns, Z as text, Y as decimal, then one decimal column per
            // expression field. DoCalculate adds the count column after these.
            DataTable tempResultDataSet = new DataTable();
            DataColumn[] arrDataColumn = new DataColumn[this.Data.XS.Count];

            tempResultDataSet.TableName = "tempResultTable";

            DataColumn c;
            Type type;
            string track;
            for (int i = 0; i < this.Data.XS.Count; i++)
            {
                calcuX xDimension = this.XS[i];
                type = this.ResultData.Columns[xDimension.FieldName].DataType;
                c = new DataColumn(xDimension.FieldName, type) { Caption = xDimension.KeyColumnCaption };
                tempResultDataSet.Columns.Add(c);
                arrDataColumn[i] = c;
            }
            //将sortFieldList中的字段追加到结果集中
            sortFieldNames.Clear();
            if (this.Data.Sorts.Count > 0)
            {
                //确保按Sort中z字段进行排序
                if (this.Data.ChartSortType == ChartSortType.Z)
                {
                    this.Data.Sorts.Sort(new Comparison<ChartSort>(CustomizableChartItem.ChartSortComparison));
                }
                for (int i = 0; i < this.Data.Sorts.Count; i++)
                {
                    ChartSort sortInfo = this.Data.Sorts[i];
                    track = sortInfo.SortField;
                    bool isX = false;
                    foreach (ChartX xitem in Data.XS)
                    {
                        if (track.Equals(xitem.FieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            isX = true;
                            break;
                        }
                    }
                    if (!(isX || track.Equals(this.Data.Z.FieldName, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (ResultData.Columns.Contains(track))
                        {
                            type = this.ResultData.Columns[track].DataType;
                            //图表也能按非z/x维度的字段排序了
                            this.sortFieldNames.Add(new KeyValuePair<string, string>(track, sortInfo.SortDirection));
                            c = tempResultDataSet.Columns.Add(track, type);
                            c.Caption = track;
                        }
                    }
                }
            }
            // The Z column is added only when ResultData has it, and it is typed as text, matching
            // the trimmed Z strings in the arrays.
            track = Data.Z.FieldName;
            if (ResultData.Columns.Contains(track))
            {
                tempResultDataSet.Columns.Add(track, typeof(string));
            }
            track = _Y.FieldName;
            type = typeof(decimal);
            c = tempResultDataSet.Columns.Add(track, type);
            //增加其他列数据
            for (int j = 0; j < colsInExpress.Count; j++)
            {
                tempResultDataSet.Columns.Add(colsInExpress[j], typeof(decimal));
            }
            return tempResultDataSet;
        }


        /// <summary>
        /// 初始化结果集
        /// </summary>
        /// <param name="tempResult">临时结果集</param>
        /// <param name="rstDT">初始化的结果集</param>
        private void TransformToResultDataTable(DataTable tempResult, DataTable rstDT, bool yIsRelationT)
        {
            string track = "", fieldName = "";
            string track1;
            int i, j;
            DataRow targetRow = null;

            // listPivotIn is reset on every call and gets one flag per result row only when
            // yIsRelationT is true.
            listPivotIn = new List<bool>();
            // For a custom Y the temp table's Y column becomes a computed column from the analyzed
            // expression, which reads the summed expression columns.
            if (_Y.YType == ChartYType.Custom)
            {
                string exp = FICUtility.AnalyzeExpression(this._Y.Express);
                tempResult.Columns[_Y.FieldName].Expression = exp;
            }

            for (i = 0; i < XS.Count; i++)
            {
                if (track != "")
                {
                    track += ",";
                }
                track += this.XS[i].FieldName;

            }
            // Temp rows are grouped by their lowercased X values joined with commas, and each
            // group becomes one result row. X values are copied by position because both tables
            // start with the X columns.
            DataRow[] arrRows = tempResult.Select();
            Dictionary<string, DataRow> _dictionaryRows = new Dictionary<string, DataRow>();
            for (i = 0; i < arrRows.Length; i++)
            {
                track1 = "";
                for (j = 0; j < XS.Count; j++)
                {
                    if (track1 != "")
                    {
                        track1 += ",";
                    }
                    track1 += arrRows[i][XS[j].FieldName].ToString().ToLower();
                }
                if (!_dictionaryRows.TryGetValue(track1, out targetRow))
                {
                    fieldName = track1;
                    targetRow = rstDT.NewRow();
                    for (j = 0; j < XS.Count; j++)
                    {
                        targetRow[j] = arrRows[i][j];
                    }
                    _dictionaryRows.Add(fieldName, targetRow);
                }
                // The row's Y goes into the Z column whose ZValue equals the row's Z text ignoring
                // case. A Z value with no column is dropped, and a later row for the same column
                // overwrites the cell.
                track1 = arrRows[i][this.Data.Z.FieldName].ToString();
                for (j = XS.Count; j < rstDT.Columns.Count; j++)
                {
                    if (rstDT.Columns[j].ExtendedProperties["ZValue"] != null && rstDT.Columns[j].ExtendedProperties["ZValue"].ToString().Equals(track1, StringComparison.OrdinalIgnoreCase))
                    {
                        targetRow[j] = arrRows[i][_Y.FieldName];
                        break;
                    }
                }
                // A row is added to rstDT when first filled, so result rows follow the first
                // appearance of each X group in tempResult.
                if (targetRow.RowState == DataRowState.Detached)
                {
                    rstDT.Rows.Add(targetRow);
                }
            }
            //处理列生成条件
            if (yIsRelationT)
            {
                // One flag per result row, in row order.
                bool b = false;
                foreach (DataRow row in rstDT.Rows)
                {
                    b = false;
                    for (j = XS.Count; j < rstDT.Columns.Count; j++)
                    {
                        if (row[j] != DBNull.Value || !string.IsNullOrEmpty(row[j].ToString()))
                        {
                            b = true;
                            break;
                        }
                    }

                    listPivotIn.Add(b);
                }
            }
        }

        /// <summary>
        /// Lists the X field names, the fixed name VALRITRATargetY and each pivot's field, using
        /// TargetFieldName for field pivots; each is added through
        /// StringProcessor.AddInListWhetherNotIn.
        /// </summary>
        protected override string[] CreateMacthFields()
        {
            List<string> AllMatchField = new List<string>();
            if (Data.XS != null)
            {
                foreach (var x in Data.XS)
                {
                    StringProcessor.AddInListWhetherNotIn(AllMatchField, x.FieldName, false);
                }
            }
            StringProcessor.AddInListWhetherNotIn(AllMatchField, "VALRITRATargetY", false);
            if (Data.Pivots != null)
            {
                foreach (var pvt in Data.Pivots)
                {
                    StringProcessor.AddInListWhetherNotIn(AllMatchField, pvt.IsFieldPivot == 0 ? pvt.FieldName : pvt.TargetFieldName, false);
                }
            }
            return AllMatchField.ToArray();
        }
        #endregion
    }
}
