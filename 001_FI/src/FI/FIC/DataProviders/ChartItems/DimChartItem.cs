/*
 * Turns chart source rows into result tables for charts with an X axis and, when a Z axis is set,
 * a third dimension. The X and Z trees are built on first use from source tables. Result rows are
 * rolled up onto the tree nodes of a chosen level, either summed or weight-averaged, and are then
 * sorted and given display names. Target values for SingleCell Y columns are then filled in by
 * matching TargetData rows against filters built from X values and pivot selections.
 * PrepareXExpress and PrepareYExpress must run before the other members, because most of them read
 * XS[0] or YS.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// 三维图
    /// </summary>

    internal abstract class DimChartItem : CustomizableChartItem
    {
        /// <summary>
        /// Column name of the per-row item count. CalculateXLevelsData uses it to keep weighted
        /// sums while averaging, and skips it when copying values.
        /// </summary>
        protected const string VALRITRA2DCOUNT = "VALRITRA2DCOUNT";
        
        /// <summary>
        /// Passes the chart structure to the base class, which exposes it as Data.
        /// </summary>
        protected DimChartItem(BaseChartStructure Data) : base(Data) { }
        /// <summary>
        /// Keys are column names that exist only for sorting or color. SortResultTable removes them
        /// from multi-field results, and CalculateXLevelsData does not aggregate them.
        /// </summary>
        protected internal List<KeyValuePair<string, string>> sortFieldNames = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Wrappers around Data.XS, rebuilt by PrepareXExpress. XS[0] is the X field used by the
        /// tree lookup, the level roll-up and name filling.
        /// </summary>
        protected internal List<calcuX> XS = new List<calcuX>();
        /// <summary>
        /// One flag per result row. CalculateTargetData reads it only when its count equals the
        /// result row count, and then computes only the rows flagged true.
        /// </summary>
        protected internal List<bool> listPivotIn = new List<bool>();
        #region x event
        /// <summary>
        /// Wraps one ChartX and works out its display column names and captions from UseDataSource
        /// and ShowFlags.
        /// </summary>
        protected internal class calcuX
        {
            /// <summary>
            /// The wrapped axis definition. Every property below reads from it.
            /// </summary>
            private readonly ChartX _x;
            /// <summary>
            /// Set only when the constructor's condition holds; null otherwise.
            /// </summary>
            private readonly string kCaption;

            /// <summary>
            /// When the axis comes from a data source, the name column is shown and the key column
            /// is hidden, the key column gets a fresh GUID as its caption, so its caption is unique
            /// per instance.
            /// </summary>
            public calcuX(ChartX x)
            {
                _x = x;
                //使用数据源字段，关键字列未启用，使用名称字段非启用。
                if (UseDataSource && DisplayValueColumn && !DisplayKeyColumn)
                    kCaption = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Exposes the wrapped definition, for example to GetChartXByField.
            /// </summary>
            public ChartX X
            {
                get { return _x; }
            }

            /// <summary>
            /// Any nonzero UseDataSource counts as true.
            /// </summary>
            public bool UseDataSource
            {
                get { return _x.UseDataSource != 0; }
            }

            public bool IsTree
            {
                // True only for the Tree option mode.
                get { return _x.OptionMode == EOptionMode.Tree; }
            }

            public string FieldName
            {
                // Key column name in the source and result tables.
                get { return _x.FieldName; }
            }

            /// <summary>
            /// valueColumn, i.e. name;
            /// </summary>
            public string ValueColumnName
            {
                // Name column in the form "C" plus the field name's hash code, for example
                // "C-1234567" when the hash is negative. The same field name gives the same column
                // name within the process.
                get { return "C" + _x.FieldName.GetHashCode().ToString(); }
            }

            /// <summary>
            /// the name  caption or field caption.
            /// </summary>
            public string ValueColumnCaption
            {
                get
                {
                    // An empty caption is returned when the name column is hidden.
                    if (DisplayValueColumn)
                    {
                        return _x.Caption;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            /// <summary>
            /// some code caption or field caption.
            /// </summary>
            public string KeyColumnCaption
            {
                // Without a data source the axis caption is used. With both columns shown,
                // KeyCaption is used. With only the name shown, the GUID caption is used.
                // Otherwise KeyCaption is used unless it is null or whitespace, in which case the
                // axis caption is used.
                get
                {
                    if (!UseDataSource)
                    {
                        return _x.Caption;
                    }
                    else
                    {
                        if (DisplayValueColumn && DisplayKeyColumn)
                        {
                            return _x.KeyCaption;
                        }
                        else if (DisplayValueColumn)
                            return kCaption;
                        else
                            return string.IsNullOrEmpty(_x.KeyCaption) || string.IsNullOrEmpty(_x.KeyCaption.Trim()) ? _x.Caption : _x.KeyCaption;
                    }
                }
            }

            /// <summary>
            /// whether Show Value Column or not.
            /// </summary>
            public bool DisplayKeyColumn
            {
                // Bit test of the ShowKeyColumn flag in ShowFlags; other bits are ignored.
                get { return ((EChartShowFlags)_x.ShowFlags & EChartShowFlags.ShowKeyColumn) == EChartShowFlags.ShowKeyColumn; }
            }

            /// <summary>
            /// whether Show Name Column or not.
            /// </summary>
            public bool DisplayValueColumn
            {
                // Bit test of the ShowNameColumn flag in ShowFlags.
                get { return ((EChartShowFlags)_x.ShowFlags & EChartShowFlags.ShowNameColumn) == EChartShowFlags.ShowNameColumn; }
            }
        }

        #endregion

        /// <summary>
        /// Built on first access from the X source table for XS[0] and reused afterward, so XS must
        /// already be filled.
        /// </summary>
        protected TreeNode XTreeNode
        {
            get
            {
                if (_xNode == null)
                {
                    var dt = GetSourceDataTable(DataSourceType.X, XS[0].FieldName);
                    _xNode = TreeNode.LoadFromDataTable(dt);
                }
                return _xNode;
            }
        }

        /// <summary>
        /// Built on first access from the Z source table, with an empty field name, and reused
        /// afterward.
        /// </summary>
        protected TreeNode ZTreeNode
        {
            get
            {
                if (_zNode == null)
                {
                    var dt = GetSourceDataTable(DataSourceType.Z, "");
                    _zNode = TreeNode.LoadFromDataTable(dt);
                }
                return _zNode;
            }
        }

        /// <summary>
        /// Backing caches for XTreeNode and ZTreeNode; null until first read.
        /// </summary>
        TreeNode _xNode, _zNode;


        #region member function


        /// <summary>
        /// Maps X values to the nodes at the given level below rootNodeValue in the X tree.
        /// </summary>
        protected internal Dictionary<string, TreeNode> GetXValuesMap(string rootNodeValue, int level)
        {
            return GetZXValuesMap(rootNodeValue, level, XTreeNode);
        }

        /// <summary>
        /// Same as GetXValuesMap, but over the Z tree.
        /// </summary>
        protected internal Dictionary<string, TreeNode> GetZValuesMap(string rootNodeValue, int level)
        {
            return GetZXValuesMap(rootNodeValue, level, ZTreeNode);
        }

        /// <summary>
        /// Starts at root when rootNodeValue is null or empty, otherwise at the matching child, and
        /// returns an empty map when that child is not found. Each item that n.GetChildren(-1)
        /// yields is mapped to n, for each node n returned by GetChildren(level). If an ID appears
        /// under two nodes, the first mapping is kept.
        /// </summary>
        private Dictionary<string, TreeNode> GetZXValuesMap(string rootNodeValue, int level, TreeNode root)
        {
            var vm = new Dictionary<string, TreeNode>();
            if (root != null)
            {
                var rootNode = string.IsNullOrEmpty(rootNodeValue) ? root : root.FindChild(rootNodeValue);
                if (rootNode != null)
                {
                    foreach (var n in rootNode.GetChildren(level))
                    {
                        foreach (TreeNode item in n.GetChildren(-1))
                        {
                            if (!vm.ContainsKey(item.ID))
                                vm.Add(item.ID, n);
                        }
                    }
                }
            }
            return vm;
        }


        protected internal DataTable FormatXResultTable(DataTable xdt, bool isTree)
        {
            // Works on a copy, so the caller's table is left unchanged.
            DataTable dt = xdt.Copy();
            try
            {
                // Setting the key throws when ID is missing or has duplicate or null values. The
                // table then falls back to having no primary key instead of failing.
                dt.PrimaryKey = new DataColumn[] { dt.Columns["ID"] };
            }
            catch
            {
                dt.PrimaryKey = new DataColumn[0];
            }
            if (dt.Columns["IsEnd"] == null)
                dt.Columns.Add("IsEnd", typeof(bool));

            // Collects the distinct non-empty PID values. A row whose ID is not among them has no
            // children and is treated as a leaf.
            DataTable pidDT = dt.DefaultView.ToTable(true, new string[] { "PID" });
            HashSet<string> pid = new HashSet<string>();
            foreach (DataRow row in pidDT.Rows)
            {
                string value = row[0] == DBNull.Value ? "" : row[0].ToString();
                if (!string.IsNullOrEmpty(value))
                    pid.Add(value);
            }
            string id;
            bool childrenNodeNotExist;
            // Iterates backward because deleting an Added row removes it from the collection at
            // once, which would shift the later indexes.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow r = dt.Rows[i];
                id = r["ID"] == DBNull.Value ? "" : r["ID"].ToString();
                childrenNodeNotExist = !pid.Contains(id);
                // Tree mode drops leaf rows. Otherwise every row is kept and IsEnd records whether
                // it is a leaf. Example: rows A(PID ""), B(PID A) give IsEnd false for A and true
                // for B.
                if (isTree && childrenNodeNotExist)
                    r.Delete();
                else
                    r["IsEnd"] = childrenNodeNotExist;
            }
            // Commits the deletes so deleted rows no longer appear in Rows.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Returns a sorted copy for MultiField and Normal sort types. For any other sort type,
        /// sortDT stays null and null is returned.
        /// </summary>
        protected internal DataTable SortResultTable(DataTable dt, bool is3D, string colorName = null)
        {
            DataTable sortDT = null;
            string sortExpression = "";
            DataRow addRow;
            switch (Data.ChartSortType)
            {
                case ChartSortType.MultiField:
                    // For 3D charts in MultiField mode the input table itself is returned,
                    // unsorted and with its sort columns kept.
                    if (is3D)
                        sortDT = dt;
                    else
                    {
                        // Builds an expression such as "A ASC,B DESC" from every sort entry, in
                        // list order.
                        for (int i = 0; i < Data.Sorts.Count; i++)
                        {
                            if (sortExpression != "")
                                sortExpression += ",";

                            sortExpression += string.Format("{0} {1}", Data.Sorts[i].SortField, Data.Sorts[i].SortDirection);
                        }
                        // Clone copies only the schema. Rows are re-added in sorted order and
                        // marked Unchanged.
                        sortDT = dt.Clone();
                        foreach (DataRow row in dt.Select("", sortExpression))
                        {
                            addRow = sortDT.NewRow();
                            addRow.ItemArray = row.ItemArray;
                            sortDT.Rows.Add(addRow);
                            addRow.AcceptChanges();
                        }
                        //移掉颜色列
                        foreach (KeyValuePair<string, string> kvp in sortFieldNames)
                        {
                            // Removes each sort-only column, except the column named colorName,
                            // which stays.
                            if (colorName != kvp.Key)
                                sortDT.Columns.Remove(kvp.Key);
                        }
                    }
                    break;
                case ChartSortType.Normal:
                    if (Data.Sorts.Count > 0)
                    {
                        if (Data.Sorts.Count > 1)//如果存在多个排序字段，根据设置的顺序进行排序
                        {
                            // Reorders Data.Sorts itself with ChartSortComparison, so the order
                            // persists on the chart structure.
                            Data.Sorts.Sort(ChartSortComparison);
                        }
                        for (int i = 0; i < Data.Sorts.Count; i++)
                        {
                            //选择字段名称“VALRITRA100001”但是对应的系列是季节，则应该按照“VALRITRA1001”进行排序
                            string sortField = Data.Sorts[i].SortField;
                            string newSortField = string.Empty;
                            // Matches the sort field to a Y by field name, ignoring case. For a
                            // Normal Y on a column-line chart, OrderIndex + 1 is appended; for
                            // example, OrderIndex 2 appends "3".
                            foreach (calcuY y in YS)
                            {
                                if (sortField.Equals(y.FieldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (y.YType == ChartYType.Normal && FI.FIC.Contracts.DataObjects.ChartClassDefines.IsColumnLine(Data.ChartClassIID))
                                    {
                                        newSortField = sortField + (y.Y.OrderIndex + 1).ToString();
                                        break;
                                    }
                                    else
                                    {
                                        newSortField = sortField;
                                        break;
                                    }
                                }
                            }
                            // If no field name matched, the sort field is tried against the Y
                            // captions, case-sensitively, and mapped to that Y's field name.
                            if (newSortField == "")
                            {
                                foreach (calcuY y in YS)
                                {
                                    if (sortField.Equals(y.Caption))
                                    {
                                        if (y.YType == ChartYType.Normal && FI.FIC.Contracts.DataObjects.ChartClassDefines.IsColumnLine(Data.ChartClassIID))
                                        {
                                            newSortField = y.FieldName + (y.Y.OrderIndex + 1).ToString();
                                            break;
                                        }
                                        else
                                        {
                                            newSortField = y.FieldName;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Sort entries that match no Y are left out of the expression.
                            if (newSortField != "")
                            {
                                if (sortExpression != "")
                                    sortExpression += ",";
                                sortExpression += newSortField;
                                sortExpression += " " + Data.Sorts[i].SortDirection;
                            }
                        }
                    }
                    // With an empty expression, Select returns the rows in their current order.
                    DataRow[] rows = dt.Select("", sortExpression);
                    sortDT = dt.Clone();
                    foreach (DataRow row in rows)
                    {
                        addRow = sortDT.NewRow();
                        addRow.ItemArray = row.ItemArray;
                        sortDT.Rows.Add(addRow);
                        addRow.AcceptChanges();
                    }
                    break;
            }
            return sortDT;
        }

        /// <summary>
        /// Rolls source rows up onto the X tree nodes of the requested level, one result row per
        /// node, keyed by the X field.
        /// </summary>
        protected internal DataTable CalculateXLevelsData(DataTable srcDT)
        {
            TreeNode node;
            string xValue, field, cid;
            int childrenLevel;
            DataRow addRow;

            #region get XCaptionAndKey
            //get XCaptionAndKey
            Dictionary<string, int> count = new Dictionary<string, int>();
            // Only the first X field is rolled up.
            field = XS[0].FieldName;
            // With no selection, the whole tree is used at level -1.
            if (Args.SelectedX == null)
            {
                cid = "@all";
                childrenLevel = -1;
            }
            else
            {
                cid = Args.SelectedX.SelectedValue;
                childrenLevel = Args.SelectedX.ChildrenLeave;
            }
            // A null value or "@all" in any case means the tree root, which GetZXValuesMap uses
            // for an empty value.
            if (cid == null)
                cid = "";
            if (cid.ToLower() == "@all")
                cid = "";
            var nodeMap = GetXValuesMap(cid, childrenLevel);
            #endregion

            DataTable dt = srcDT.Clone();
            // Keying the clone on the X field lets Rows.Find locate the row already created for a
            // node.
            dt.PrimaryKey = new DataColumn[] { dt.Columns[field] };

            // Materialized once so the list of averaged Y fields is not recomputed for every
            // column.
            List<string> needCalcByAvg = GetNeedCalcYByAvg().ToList();

            foreach (DataRow row in srcDT.Rows)
            {
                xValue = row[field] == DBNull.Value ? "" : row[field].ToString();
                // Source rows whose X value is not in the node map are dropped from the result.
                if (nodeMap.TryGetValue(xValue, out node))
                {
                    addRow = dt.Rows.Find(node.ID);
                    // This per-node row tally is only written here; later code reads the counts in
                    // VALRITRA2DCOUNT instead.
                    if (count.ContainsKey(node.ID))
                        count[node.ID] += 1;
                    else
                        count.Add(node.ID, 1);

                    if (addRow == null)
                    {
                        addRow = dt.NewRow();
                                addRow[field] = node.ID;
                        if (XS[0].DisplayValueColumn)
                            addRow[XS[0].ValueColumnName] = node.Name;
                        // Requires srcDT to have a VALRITRA2DCOUNT column. It starts at zero so
                        // the averaging branch can add to it.
                        addRow[VALRITRA2DCOUNT] = 0;
                    }
                    // A new row is attached only once. Later source rows for the same node find
                    // and update it.
                    if (addRow.RowState == DataRowState.Detached)
                        dt.Rows.Add(addRow);
                    foreach (DataColumn col in srcDT.Columns)
                    {
                        cid = col.ColumnName;
                        if (cid.Equals(VALRITRA2DCOUNT))
                            continue;
                        var needCalc = needCalcByAvg.Contains(cid);
                        bool removed = false;
                        // X key and name columns are not aggregated; the first value written into
                        // the new row stays.
                        foreach (calcuX x in XS)
                        {
                            if (x.ValueColumnName.Equals(cid, StringComparison.OrdinalIgnoreCase) ||
                                x.FieldName.Equals(cid, StringComparison.OrdinalIgnoreCase))
                            {
                                removed = true;
                                break;
                            }
                        }
                        if (removed)
                            continue;
                        // Sort-only columns are skipped as well.
                        foreach (KeyValuePair<string, string> kvp in sortFieldNames)
                        {
                            if (kvp.Key.Equals(cid, StringComparison.OrdinalIgnoreCase))
                            {
                                removed = true;
                                break;
                            }
                        }
                        if (removed)
                            continue;

                        //有查询层级 并且数据使用平均法计算单元格表达式
                        if (Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1 && needCalc)
                        {
                            object orginalValue = row[cid];
                            object dtValue = addRow[cid];
                            object count2 = row[VALRITRA2DCOUNT];
                            //(必须是数字类型才能处理)
                            orginalValue = orginalValue == DBNull.Value ? 0 : orginalValue;
                            dtValue = dtValue == DBNull.Value ? 0 : dtValue;
                            count2 = count2 == DBNull.Value ? 0 : count2;

                            // Running weighted sum for averaged columns: each source row holds an
                            // average over VALRITRA2DCOUNT items, so value*count is accumulated and
                            // the total count is kept in VALRITRA2DCOUNT for the division at the
                            // end. For example, rows (avg 10, count 2) and (avg 4, count 1) give
                            // sum 24 and count 3.
                            decimal sum = Convert.ToDecimal(orginalValue) * Convert.ToDecimal(count2) + Convert.ToDecimal(dtValue);

                            // The null-coalescing fallback never applies because a DataRow cell is
                            // never null; the cell was set to 0 when the row was created.
                            int t = Convert.ToInt32(addRow[VALRITRA2DCOUNT] ?? 0) + Convert.ToInt32(count2);
                            addRow[VALRITRA2DCOUNT] = t;
                            addRow[cid] = sum;
                        }
                        else
                        {
                            object orginalValue = row[cid];
                            object dtValue = addRow[cid];

                            //(必须是数字类型才能处理)
                            orginalValue = orginalValue == DBNull.Value ? 0 : orginalValue;
                            dtValue = dtValue == DBNull.Value ? 0 : dtValue;


                            // A plain sum. Non-numeric or unconvertible values make
                            // Convert.ToDecimal throw.
                            decimal sum = Convert.ToDecimal(orginalValue) + Convert.ToDecimal(dtValue);

                            // A node whose contributing cells are all DBNull stays DBNull instead
                            // of becoming 0. Example: null + null stays null, but null + 5 gives
                            // 5.
                            if (row[cid] == DBNull.Value && addRow[cid] == DBNull.Value)
                            {
                                addRow[cid] = DBNull.Value;
                            }
                            else
                            {
                                addRow[cid] = sum;
                            }
                        }
                    }
                    // Marks the aggregated row Unchanged.
                    addRow.AcceptChanges();
                }
            }

            //根据计数来处理
            if (needCalcByAvg.Count > 0)
            {
                //get average value here.
                //the average counter is key value count.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    // VALRITRA2DCOUNT was increased once per averaged column for each source row,
                    // so dividing by the number of averaged columns recovers the item count per
                    // column. For example, a count of 6 with 2 averaged columns gives 3, and a sum
                    // of 24 becomes 8. A zero count yields 0 instead of dividing by zero.
                    decimal c = Convert.ToDecimal(row[VALRITRA2DCOUNT].ToString()) / needCalcByAvg.Count;
                    foreach (DataColumn col in srcDT.Columns)
                    {
                        cid = col.ColumnName;
                        // Averages are finished only under the same condition that built the
                        // weighted sums, so plain sums are never divided.
                        if (Args.SelectedX != null && Args.SelectedX.ChildrenLeave != -1 && needCalcByAvg.Contains(cid))
                        {
                            if (c == 0)
                                row[cid] = 0;
                            else
                                row[cid] = Convert.ToDecimal(row[cid]) / c;
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Yields, lazily and in YS order, the field names of Normal or SingleCell Ys whose
        /// CalcYType is Average.
        /// </summary>
        private IEnumerable<string> GetNeedCalcYByAvg()
        {
            foreach (calcuY y in YS)
            {
                if (y.YType == ChartYType.Normal || y.YType == ChartYType.SingleCell)
                {
                    if (y.Y.CalcYType == CalcYTypeOption.Average)
                        yield return y.FieldName;
                }
            }
        }

        /// <summary>
        /// 处理关键字列及名称列
        /// </summary>
        /// <param name="X"></param>
        /// <param name="dt"></param>
        protected void ProcessXNameColumn(calcuX X, DataTable dt)
        {
            // Does nothing when the name column is hidden. Otherwise it sets the key column's
            // caption and appends an empty string column for names, which FillXNameValues can
            // populate.
            if (X.DisplayValueColumn)
            {
                DataColumn column = dt.Columns[X.FieldName];
                column.Caption = X.KeyColumnCaption;
                column = new DataColumn(X.ValueColumnName, typeof(string));
                column.Caption = X.ValueColumnCaption;
                dt.Columns.Add(column);
            }
        }

        /// <summary>
        /// Requires dt to contain the name column, for example one added by ProcessXNameColumn.
        /// </summary>
        protected internal void FillXNameValues(DataTable dt, calcuX x)
        {
            string xKey = x.FieldName;
            // Looks up names in the X source table, which must have ID and Name columns.
            DataTable dataPreviewDT = GetSourceDataTable(DataSourceType.X, x.FieldName);
            foreach (DataRow row in dt.Rows)
            {
                // The key value is passed through DataTableHelper.Replace before it is put into
                // the Select expressions below.
                var xValue = DataTableHelper.Replace(row[xKey].ToString());
                DataRow[] drs;
                //big decimal stored to key column in database issue:
                if (string.IsNullOrWhiteSpace(xValue) && dataPreviewDT.Columns["ID"].DataType == typeof(int))
                {
                    if (dataPreviewDT.Columns["Name"].DataType == typeof(int))
                    {
                        drs = new DataRow[0];
                    }
                    else
                    {
                        drs = dataPreviewDT.Select(string.Format("Name='{0}'", xValue));
                    }

                }
                else
                {
                    // One expression matches the value against either the ID or the Name.
                    drs = dataPreviewDT.Select(string.Format("ID='{0}' OR Name='{0}'", xValue));
                }
                // The first match's Name is used. Without a match, the raw key text is used as the
                // name, so the name cell is never left empty.
                if (drs.Length > 0)
                {
                    row[x.ValueColumnName] = drs[0]["Name"];
                    row.AcceptChanges();
                }
                else
                {
                    row[x.ValueColumnName] = row[xKey].ToString();
                    row.AcceptChanges();
                }
            }
        }

        protected internal void FillXNameValues(DataTable dt)
        {
            // Fills names for the first X field only.
            FillXNameValues(dt, XS[0]);
        }

        /// <summary>
        /// Rebuilds YS from Data.YS. Call it before sorting, averaging or target calculation, since
        /// all of them read YS.
        /// </summary>
        protected internal void PrepareYExpress()
        {
            YS.Clear();
            foreach (var y in Data.YS)
            {
                YS.Add(new calcuY(y));
            }
        }

        /// <summary>
        /// Rebuilds XS from Data.XS. XTreeNode and the roll-up read XS[0], so this must run first.
        /// </summary>
        protected internal void PrepareXExpress()
        {
            XS.Clear();
            foreach (var x in Data.XS)
            {
                XS.Add(new calcuX(x));
            }
        }

        #region calculate targetData

        /// <summary>
        /// 如果预览 获取数据矩阵所选范围的字段数据集 （坐标轴 + 选择器）
        /// 如果正式发布 用户选择字段 （指标关联时）
        /// </summary>
        /// <returns></returns>
        protected virtual string[] CreateMacthFields()
        {
            // The base version returns no fields, so in preview mode nothing is matched unless a
            // subclass overrides it.
            return new string[0];
        }

        /// <summary>
        /// Returns the first X definition whose field name equals field, ignoring case, or null.
        /// </summary>
        ChartX GetChartXByField(string field)
        {
            ChartX result = null;
            foreach (calcuX x in XS)
            {
                if (string.Equals(x.FieldName, field, StringComparison.OrdinalIgnoreCase))
                {
                    result = x.X;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Normal Ys match on FieldName and Expression Ys on CellExpression, both ignoring case.
        /// SingleCell Ys never match, and null is returned when nothing matches.
        /// </summary>
        ChartY GetChartYByField(string field)
        {
            ChartY result = null;
            foreach (ChartY y in Data.YS)
            {
                if (y.YType == ChartYType.Normal)
                {
                    if (string.Equals(y.FieldName, field, StringComparison.OrdinalIgnoreCase))
                    {
                        result = y;
                        break;
                    }
                }
                else if (y.YType == ChartYType.Expression && string.Equals(y.CellExpression, field, StringComparison.OrdinalIgnoreCase))
                {
                    result = y;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps a Y as an X so D1 charts can match target data on Y fields. For an Expression Y,
        /// the expression text becomes the field name.
        /// </summary>
        ChartX ConvertChartYToChartX(ChartY y)
        {
            if (y.YType == ChartYType.SingleCell)
                return null;
            ChartX x = new ChartX();
            x.Caption = y.Caption;
            x.FieldName = y.YType == ChartYType.Normal ? y.FieldName : y.CellExpression;
            x.FieldType = y.FieldType;
            x.Format = y.Format;
            return x;
        }

        /// <summary>
        /// Returns the first pivot whose FieldName or TargetFieldName equals field, ignoring case.
        /// A matching pivot whose TargetFieldName is already in lstPivotFields is passed over and
        /// the search continues, so each target field is used at most once.
        /// </summary>
        protected PivotInfo GetPivotInfoByField(string field, List<PivotInfo> lstPivotFields)
        {
            PivotInfo result = null;
            foreach (PivotInfo p in _Pivots)
            {
                if (string.Equals(p.Pivot.FieldName, field, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.Pivot.TargetFieldName, field, StringComparison.OrdinalIgnoreCase))
                {
                    bool exists = false;
                    foreach (PivotInfo added in lstPivotFields)
                    {
                        if (string.Equals(p.Pivot.TargetFieldName, added.Pivot.TargetFieldName, StringComparison.OrdinalIgnoreCase))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        result = p;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// how to caculate.
        /// 1 group the target data by chart x
        /// 2 group the result data by chart x
        /// 3 caculate
        /// </summary>
        /// <param name="resultDT"></param>
        internal protected void CalculateTargetData(DataTable resultDT, bool isCalculatePivots)
        {
            // An empty result table is left unchanged.
            if (resultDT.Rows.Count <= 0)
                return;
            if (this.TargetData != null && this.TargetData.Rows.Count > 0)
            {
                string[] matches = new string[0];
                if (this.Args.IsPreview)
                {
                    matches = this.CreateMacthFields();
                }
                else
                {
                    // Outside preview, the match fields come from a '+'-separated list, and empty
                    // parts are dropped. Example: "A++B" gives A and B.
                    matches = Data.TargetY.TargetYMatchFields.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                }

                for (int i = 0; i < matches.Length; i++)
                {
                    // Removes the column-name wrapper, so the names can be compared with the plain
                    // column and field names below.
                    matches[i] = StringProcessor.DataColumnNameRemoveWrapper(matches[i]);
                }
                List<ChartX> lstXFields = new List<ChartX>();
                List<PivotInfo> lstPivotFields = new List<PivotInfo>();
                foreach (var field in matches)
                {
                    // For D1 charts, a field naming a Y becomes a pseudo-X; fields that name no Y
                    // are tried as pivots. For other charts, a field naming a result column and an
                    // X becomes an X, and everything else is tried as a pivot.
                    if (this is D1ChartItem)
                    {
                        ChartY y = GetChartYByField(field);
                        if (y != null)
                        {
                            ChartX x = ConvertChartYToChartX(y);
                            if (x != null)
                                lstXFields.Add(x);
                        }
                        else
                        {
                            PivotInfo pivotInfo = GetPivotInfoByField(field, lstPivotFields);
                            if (pivotInfo != null)
                                lstPivotFields.Add(pivotInfo);
                        }
                    }
                    else
                    {
                        if (resultDT.Columns.Contains(field))
                        {
                            ChartX x = GetChartXByField(field);
                            if (x != null)
                                lstXFields.Add(x);
                            else
                            {
                                PivotInfo pivotInfo = GetPivotInfoByField(field, lstPivotFields);
                                if (pivotInfo != null)
                                    lstPivotFields.Add(pivotInfo);
                            }
                        }
                        else
                        {
                            PivotInfo pivotInfo = GetPivotInfoByField(field, lstPivotFields);
                            if (pivotInfo != null)
                                lstPivotFields.Add(pivotInfo);
                        }
                    }

                }

                // SingleCell Ys without an expression are passed on separately, since they have no
                // field to match.
                List<string> lstYFields = new List<string>();//与字段无关的Y
                foreach (var y in Data.YS)
                {
                    if (y.YType == ChartYType.SingleCell && string.IsNullOrEmpty(y.CellExpression))
                    {
                        lstYFields.Add(y.FieldName);
                    }
                }

                var isThreeDimensional = Is3D();
                var targetData = this.TargetData;
                // For 3D charts, a copy keeps only the target rows whose VALRITRATargetY equals
                // the selected Y, so TargetData itself is not filtered.
                if(isThreeDimensional)
                {
                    targetData = TargetData.Copy();
                    // Uses the non-SingleCell Y whose IID matches Args.YIID, or else YS[0], so YS
                    // must not be empty. Expression Ys are matched by caption and others by field
                    // name.
                    var yItem = YS.Find(y => y.IID ==  Args.YIID.ToString() && y.YType != ChartYType.SingleCell) ?? YS[0];
                    var targetY = "";
                    targetY = yItem.YType == ChartYType.Expression ?
                          DatabaseProcessor.InvaildCharReplaceInSQL(yItem.Caption) :
                          DatabaseProcessor.InvaildCharReplaceInSQL(yItem.FieldName);
                    // Rows are removed from the end so the remaining indexes stay valid.
                    for (int i = targetData.Rows.Count - 1; i >= 0; i--)
                    {
                        if (!targetData.Rows[i]["VALRITRATargetY"].ToString().Equals(targetY, StringComparison.OrdinalIgnoreCase))
                        {
                            targetData.Rows.RemoveAt(i);
                        }
                    }
                }

                // Collects the data types of the matched X and pivot fields for the computer.
                Dictionary<string, DBDataType> fieldTypeDic = new Dictionary<string, DBDataType>();
                GetXFieldTypes(lstXFields, fieldTypeDic);
                GetPivotFieldTypes(lstPivotFields, fieldTypeDic);

                var tdComputer = new TargetDataComputer(targetData, lstXFields, lstPivotFields, lstYFields, fieldTypeDic);

                for (int i = 0; i < resultDT.Rows.Count; i++)
                {
                    // A flag list of any other length is ignored, and every row is computed.
                    if (listPivotIn.Count > 0 && listPivotIn.Count == resultDT.Rows.Count)
                    {
                        if (listPivotIn[i])
                        {
                            DataRow row = resultDT.Rows[i];
                            CalculateTargetData(tdComputer, row, isCalculatePivots);
                        }
                    }
                    else
                    {
                        DataRow row = resultDT.Rows[i];
                        CalculateTargetData(tdComputer, row, isCalculatePivots);
                    }
                }
            }
            else
            {
                //预览方式
                decimal t = 0;
                foreach (DataRow row in resultDT.Rows)
                {
                    foreach (calcuY y in YS)
                    {
                        if (y.YType == ChartYType.SingleCell && !string.IsNullOrEmpty(y.Express) && resultDT.Columns.Contains(y.FieldName))
                        {
                            t = Convert.ToDecimal(y.Express);
                            row[y.FieldName] = t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A chart counts as 3D whenever a Z definition is present.
        /// </summary>
        bool Is3D()
        {
            return this.Data.Z != null;
        }

        List<PivotInfo> GetSelectedALlPivot(DataTable targetData, List<string> lstPivotFields)
        {
            List<PivotInfo> lstResult = new List<PivotInfo>();
            if (targetData == null)
                return lstResult;
            PivotInfo pivot;
            foreach (var field in lstPivotFields)
            {
                // Requires a non-field pivot to exist for each field, since the null check comes
                // only after pivot is dereferenced.
                pivot = GetPivotInfo(field);
                if (pivot.PivotValue.PValue.Count > 0 && string.Equals(pivot.PivotValue.PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                {
                    bool hasValue = false;
                    foreach (var row in targetData.Rows)
                    {
                        // Compares case-insensitively, so "@ALL" in the data also counts as
                        // present.
                        if (string.Equals(((DataRow)row)[field].ToString(), "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            hasValue = true;
                            break;
                        }
                    }
                    if (!hasValue)
                        lstResult.Add(pivot);
                }
            }
            return lstResult;
        }

        /// <summary>
        /// Returns the first non-field pivot (IsFieldPivot 0) whose FieldName equals field,
        /// ignoring case, or null.
        /// </summary>
        PivotInfo GetPivotInfo(string field)
        {
            PivotInfo result = null;
            foreach (PivotInfo p in _Pivots)
            {
                if (p.Pivot.IsFieldPivot == 0 && string.Equals(p.Pivot.FieldName, field, StringComparison.OrdinalIgnoreCase))
                {
                    result = p;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 计算一个结果行的Y值
        /// 预览情况下 把columnName + 值 + 选择器
        /// </summary>
        /// <param name="tdComputer">目标数据计算器</param>
        /// <param name="row">结果数据行</param>
        internal protected void CalculateTargetData(TargetDataComputer tdComputer, DataRow row, bool isCalculatePivots)
        {
            string key;
            decimal sum = 0, s = 0;

            Hashtable table = new Hashtable();
            int counter = 1;
            int rowCount = 0;
            // rowCount comes back by reference. A value of 0 becomes 1 so the average below never
            // divides by zero.
            var trows = tdComputer.ComputeTargetData(row, ref rowCount);
            rowCount = rowCount == 0 ? 1 : rowCount;
            if (trows.Rows.Count > 0)
            {
                foreach (DataRow tr in trows.Rows)
                {
                    counter = 1;
                    s = 0;
                    // Sums each SingleCell Y column across the matched rows, with DBNull counted
                    // as 0. counter stays 1, so s is the cell value.
                    foreach (calcuY y in YS)
                    {
                        key = y.FieldName;
                        if (y.YType == ChartYType.SingleCell && trows.Columns.Contains(key))
                        {
                            if (!table.ContainsKey(key))
                                table.Add(key, 0);
                            s = tr[key] is DBNull ? 0 : Convert.ToDecimal(tr[key]) * counter;
                            table[key] = Convert.ToDecimal(table[key]) + s;
                        }
                    }
                }
            }

            foreach (calcuY y in YS)
            {
                key = y.FieldName;
                // Only SingleCell Ys that have a column in the result row are written.
                if (y.YType == ChartYType.SingleCell && row.Table.Columns.Contains(key))
                {
                    if (table.ContainsKey(key))
                    {
                        // Example: three matched rows with 5, 7 and DBNull and a rowCount of 3
                        // give a sum of 12, so Average writes 4 and any other mode writes 12.
                        sum = Convert.ToDecimal(table[key]);
                        if (y.Y.CalcYType == CalcYTypeOption.Average)
                            row[key] = sum / rowCount;
                        else
                            row[key] = table[key];
                    }
                    else
                    {
                        // With no matched value, the Y expression is used as a constant. With no
                        // expression either, the cell is left unchanged.
                        if (!string.IsNullOrEmpty(y.Express))
                            row[key] = Convert.ToDecimal(y.Express);
                    }
                }
            }
        }

        /// <summary>
        /// A target row matches only when every filter value, after type conversion and formatting,
        /// equals the row's formatted cell, ignoring case. With no filters, every row matches.
        /// </summary>
        DataRow[] GetMatchedRows(Dictionary<string, string> filters, DataTable targetDT, Dictionary<string, string> fieldTypeFormat, Dictionary<string, DBDataType> fieldTypeDic, Dictionary<object, string> keyCaches, Dictionary<string, string> keyFilters)
        {
            var result = new List<DataRow>();
            var tempCol = "";
            bool isMatch = false;
            string orignalFilter = "";

            foreach (DataRow dr in targetDT.Rows)
            {
                isMatch = true;
                foreach (KeyValuePair<string, string> filter in filters)
                {
                    // Formatted cells are cached by raw cell value and formatted filters by
                    // "field_value", and both caches are shared across calls by the caller.
                    // fieldTypeDic and fieldTypeFormat must hold every filter key.
                    if (!keyCaches.TryGetValue(dr[filter.Key], out tempCol))
                    {
                        tempCol = CommonOperation.FormatedVal(ConvertValToSpecialType(dr[filter.Key], fieldTypeDic[filter.Key]), fieldTypeFormat[filter.Key], fieldTypeDic[filter.Key]);
                        keyCaches.Add(dr[filter.Key], tempCol);
                    }

                    if (!keyFilters.TryGetValue(filter.Key + "_" + filter.Value, out orignalFilter))
                    {
                        orignalFilter = CommonOperation.FormatedVal(ConvertValToSpecialType(filter.Value, fieldTypeDic[filter.Key]), fieldTypeFormat[filter.Key], fieldTypeDic[filter.Key]);
                        keyFilters.Add(filter.Key + "_" + filter.Value, orignalFilter);
                    }
                    if (!string.Equals(orignalFilter, tempCol, StringComparison.OrdinalIgnoreCase))
                    {
                        isMatch = false;
                    }
                    // Stops checking this row at the first mismatch.
                    if (!isMatch)
                        break;
                }
                if (isMatch)
                    result.Add(dr);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Formats each listed column of dr with its type and format and joins the results in list
        /// order with no separator.
        /// </summary>
        string GetDataRowKey(DataRow dr, List<string> columns, Dictionary<string, string> fieldTypeFormat, Dictionary<string, DBDataType> fieldTypeDic)
        {
            string keyValue = "";
            object filterValue = null;
            foreach (string col in columns)
            {
                filterValue = ConvertValToSpecialType(dr[col], fieldTypeDic[col]);
                if (string.IsNullOrEmpty(keyValue))
                    keyValue = CommonOperation.FormatedVal(filterValue, fieldTypeFormat[col], fieldTypeDic[col]);
                else
                    keyValue += CommonOperation.FormatedVal(filterValue, fieldTypeFormat[col], fieldTypeDic[col]);
            }
            return keyValue;
        }

        /// <summary>
        /// Adds, for each field, the format of the first X whose name equals it, ignoring case. A
        /// field already in the dictionary is left as is.
        /// </summary>
        void GetXFieldFormats(List<string> fields, Dictionary<string, string> fieldFormatDic)
        {
            foreach (string field in fields)
            {
                foreach (ChartX x in this.Data.XS)
                {
                    if (string.Equals(field, x.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (fieldFormatDic.ContainsKey(x.FieldName))
                            break;
                        fieldFormatDic.Add(field, x.Format);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same as GetXFieldFormats, but takes the format from the chart's pivot structures.
        /// </summary>
        void GetPivotFieldFormats(List<string> fields, Dictionary<string, string> fieldFormatDic)
        {
            foreach (string field in fields)
            {
                foreach (ChartPivotStructure p in this.Data.Pivots)
                {
                    if (string.Equals(field, p.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (fieldFormatDic.ContainsKey(p.FieldName))
                            break;
                        fieldFormatDic.Add(field, p.Format);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up each X field's column type and casts it to DBDataType. The first type found for
        /// a name is kept.
        /// </summary>
        void GetXFieldTypes(List<ChartX> fields, Dictionary<string, DBDataType> fieldTypeDic)
        {
            DBDataType dt = DBDataType.String;
            foreach (ChartX x in fields)
            {
                dt = (DBDataType)GetColumnDataType(x.FieldName);
                if (!fieldTypeDic.ContainsKey(x.FieldName))
                    fieldTypeDic.Add(x.FieldName, dt);
            }
        }

        /// <summary>
        /// Maps both a pivot's FieldName and its TargetFieldName, when they are set, to the pivot's
        /// data type, without overwriting existing entries.
        /// </summary>
        protected void GetPivotFieldTypes(List<PivotInfo> fields, Dictionary<string, DBDataType> fieldTypeDic)
        {
            foreach (var item in fields)
            {
                if (!string.IsNullOrEmpty(item.Pivot.FieldName) && !fieldTypeDic.ContainsKey(item.Pivot.FieldName))
                    fieldTypeDic.Add(item.Pivot.FieldName, (DBDataType)item.Pivot.DataType);
                if (!string.IsNullOrEmpty(item.Pivot.TargetFieldName) && !fieldTypeDic.ContainsKey(item.Pivot.TargetFieldName))
                    fieldTypeDic.Add(item.Pivot.TargetFieldName, (DBDataType)item.Pivot.DataType);
            }
        }

        /// <summary>
        /// Returns a table with TargetData's schema that holds the first matching target row for
        /// each filter combination built from row.
        /// </summary>
        protected internal DataTable FindMatchTargetData(DataRow row, List<string> lstXFields, List<string> lstPivotFields, List<PivotInfo> lstSelectedAllPivot, Dictionary<DataRow, string> keydrsDic, Dictionary<object, string> keyCaches, Dictionary<string, string> keyFilters)
        {
            DataTable resultJoined = this.TargetData.Clone();
            Dictionary<string, string> fieldTypeFormat = new Dictionary<string, string>();
            Dictionary<string, DBDataType> fieldTypeDic = new Dictionary<string, DBDataType>();
            GetXFieldFormats(lstXFields, fieldTypeFormat);
            GetPivotFieldFormats(lstPivotFields, fieldTypeFormat);
            // X field types come from the column data types; pivot types come from the pivots
            // whose field or target field is listed.
            foreach (string f in lstXFields)
            {
                if (!fieldTypeDic.ContainsKey(f))
                    fieldTypeDic.Add(f, (DBDataType)GetColumnDataType(f));
            }
            GetPivotFieldTypes(_Pivots.Where(p => lstPivotFields.Contains(p.Pivot.FieldName) || lstPivotFields.Contains(p.Pivot.TargetFieldName)).ToList(), fieldTypeDic);
            string extendFilter = "";
            DataRow[] tr = null;
            List<Dictionary<string, string>> filterList = MakeTargetFilter(row, lstXFields, lstPivotFields, lstSelectedAllPivot, out extendFilter);
            DataTable tempDT = this.TargetData;
            // An extend filter, set when VALRITRATargetY is a pivot field, narrows TargetData into
            // a new table before matching.
            if (!string.IsNullOrEmpty(extendFilter))
                tempDT = new DataView(this.TargetData, extendFilter, "", DataViewRowState.CurrentRows).ToTable();
            foreach (var filter in filterList)
            {
                tr = GetMatchedRows(filter, tempDT, fieldTypeFormat, fieldTypeDic, keyCaches, keyFilters);
                // Combinations with no match add nothing, so the result can have fewer rows than
                // filterList has entries.
                if (tr == null || tr.Length == 0)
                    continue;
                resultJoined.Rows.Add(tr[0].ItemArray);
            }
            return resultJoined;
        }

        /// <summary>
        /// For each row, builds a 0/1 mask over the first colnumber columns, where 1 marks "@*".
        /// Only masks that mix both values are kept. Example: ["@*","A"] gives [1,0], while an
        /// all-"@*" row is dropped.
        /// </summary>
        List<int[]> GetStarItem(DataTable targetData, int colnumber)
        {
            List<int[]> arr = new List<int[] > ();
            int[] temp;
            bool hasStar = false;
            bool hasAssign = false;
            foreach (DataRow row in targetData.Rows)
            {
                temp = new int[colnumber];
                hasStar = false;
                hasAssign = false;
                for (int i = 0; i < colnumber; i++)
                {
                    if (row[i] !=null && string.Equals(row[i].ToString(), "@*"))
                    {
                        temp[i] = 1;
                        hasStar = true;
                    }
                    else
                    {
                        temp[i] = 0;
                        hasAssign = true;
                    }
                }
                if (hasStar & hasAssign)
                {
                    arr.Add(temp);
                }
            }
            return arr;
        }

        /// <summary>
        /// Replaces with "@*" each filter value that does not appear in its column's formatted
        /// values in targetData. The formatted column values are cached in targetDataValues per
        /// column.
        /// </summary>
        void ChangeTargetFilter(Dictionary<string, string> lstFiltersDC, DataTable targetData, Dictionary<string, string> fieldTypeFormat, Dictionary<string, DBDataType> fieldTypeDic, Dictionary<string, List<string>> targetDataValues)
        {
            List<string> list = new List<string>();
            string colValue = "";
            list = new List<string>();
            List<KeyValuePair<string, string>> lstNewFilter = new List<KeyValuePair<string, string>>();
            foreach (var kvp in lstFiltersDC)
            {
                var tmpCol = kvp.Key;
                if (!targetDataValues.TryGetValue(tmpCol, out list))
                {
                    list = new List<string>();
                    foreach (DataRow tmpRow in targetData.Rows)
                    {
                        colValue = CommonOperation.FormatedVal(ConvertValToSpecialType(tmpRow[tmpCol], fieldTypeDic[tmpCol]), fieldTypeFormat[tmpCol], fieldTypeDic[tmpCol]);
                        list.Add(colValue);
                    }
                    targetDataValues.Add(tmpCol, list);
                }
                if (!IsTheValInSelectedList(kvp.Value, list))
                {
                    lstNewFilter.Add(kvp);
                }
            }
            // The replacements are applied after the loop because changing a dictionary while
            // enumerating it throws.
            foreach (var item in lstNewFilter)
            {
                lstFiltersDC[item.Key] = "@*";
            }
        }

        /// <summary>
        /// Copies dic in enumeration order. Mode 1 puts "@*" where arr has 1 at the same position,
        /// so arr must be at least as long as dic. Mode 2 puts "@*" everywhere, and any other mode
        /// keeps the values.
        /// </summary>
        protected internal Dictionary<string, string> MakeTargetFilter2(Dictionary<string, string> dic, int t, int[] arr, string extendFilter)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string value = "";
            int filterValueLen = 0;

            foreach (var kvp in dic)
            {
                switch (t)
                {
                    case 1:
                        if (arr[filterValueLen] == 1)
                            value = "@*";
                        else
                            value = kvp.Value;
                        break;
                    case 2:
                        value = "@*";
                        break;
                    default:
                        value = kvp.Value;
                        break;
                }
                if (result.ContainsKey(kvp.Key))
                {
                    result[kvp.Key] = value;
                }
                else
                    result.Add(kvp.Key, value);
                filterValueLen++;
            }
            return result;
        }

        /// <summary>
        /// Builds one filter per combination of multi-valued pivot selections. Each filter maps a
        /// column name to a value sanitized by DatabaseProcessor.InvaildCharReplaceInSQL.
        /// </summary>
        protected internal List<Dictionary<string, string>> MakeTargetFilter(DataRow row, List<string> lstXfields, List<string> lstPivotFields, List<PivotInfo> lstSelectedAllPivot, out string extendFilter)
        {
            extendFilter = "";
            List<Dictionary<string, string>> filterList = new List<Dictionary<string, string>>();
            Dictionary<string, string> filter = new Dictionary<string, string>();
            foreach (string xFieldName in lstXfields)
            {
                // Each X field is filtered on the row's own value. A pivot field with the same
                // name would make a later Add throw on the duplicate key.
                filter.Add(xFieldName, DatabaseProcessor.InvaildCharReplaceInSQL(row[xFieldName].ToString()));
            }
            PivotInfo pivot = null;
            List<PivotInfo> lstMultiSelected = new List<PivotInfo>();//
            foreach (string pivotField in lstPivotFields)
            {
                // The target-Y pseudo field becomes a row filter expression rather than a
                // dictionary entry. It uses the IID for Expression Ys and the field name
                // otherwise.
                if (pivotField == "VALRITRATargetY")
                {
                    var yItem = YS.Find(y => y.IID == Args.YIID.ToString() && y.YType != ChartYType.SingleCell) ?? YS[0];
                    extendFilter = string.Format("{0}='{1}'", pivotField,
                        yItem.YType == ChartYType.Expression ?
                        DatabaseProcessor.InvaildCharReplaceInSQL(yItem.IID.ToString()) :
                        DatabaseProcessor.InvaildCharReplaceInSQL(yItem.FieldName));
                    continue;
                }

                // A field pivot contributes its first selected value, keyed by the wrapped target
                // field name.
                pivot = _Pivots.Find(pi => pi.Pivot.TargetFieldName == pivotField && pi.Pivot.IsFieldPivot == 1);
                if (pivot != null)
                {
                    filter.Add(StringProcessor.DataColumnNameInWrapper(pivotField), DatabaseProcessor.InvaildCharReplaceInSQL(pivot.PivotValue.PValue[0]));
                    continue;
                }

                pivot = _Pivots.Find(p => p.Pivot.FieldName == pivotField && p.Pivot.IsFieldPivot == 0);
                if (pivot != null)
                {
                    //指标列菜单中“全部”选中情况
                    if (pivot.PivotValue.MutiSelect && pivot.PivotValue.PValue.Count > 1)
                    {
                        lstMultiSelected.Add(pivot);
                        continue;
                    }
                    //维表列菜单  “全部” 特殊情况
                    else if (pivot.Pivot.DataType == (int)DBDataType.Date)
                    {
                        filter.Add(pivotField, DatabaseProcessor.InvaildCharReplaceInSQL(pivot.PivotValue.PValue[0]));
                    }
                    else
                    {
                        filter.Add(pivotField, DatabaseProcessor.InvaildCharReplaceInSQL(pivot.PivotValue.PValue[0]));
                    }
                }
            }
            Dictionary<PivotInfo, List<string>> pivotTempValues = new Dictionary<PivotInfo, List<string>>();
            GetPivotTempValues(lstMultiSelected, false, pivotTempValues);
            //The getmultiNumber 。
            GetPivotTempValues(lstSelectedAllPivot, true, pivotTempValues);
            // Removes the filter entries of "@all" pivots, whose values are expanded below
            // instead. Iterating backward keeps the remaining key positions valid after each
            // removal.
            for (int i = filter.Count - 1; i >= 0; i--)
            {
                foreach (PivotInfo pi in lstSelectedAllPivot)
                {
                    if (string.Equals(filter.Keys.ElementAt(i), pi.Pivot.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        filter.Remove(filter.Keys.ElementAt(i));
                        break;
                    }
                }
            }
            //the three column  is not have.
            if (pivotTempValues.Count > 0)
            {
                int count = 1;
                foreach (KeyValuePair<PivotInfo, List<string>> kvp in pivotTempValues)
                {
                    // The number of combinations is the product of the value counts. An empty
                    // value list gives 0 and therefore no filters.
                    count = count * kvp.Value.Count;
                }

                string field = "";
                int index = 0;
                Dictionary<string, string> newFilter = null;
                for (int i = 0; i < count; i++)
                {
                    newFilter = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> kvp in filter)
                    {
                        newFilter.Add(kvp.Key, kvp.Value);
                    }
                    for (int j = 0; j < pivotTempValues.Count; j++)
                    {
                        field = pivotTempValues.Keys.ElementAt(j).Pivot.FieldName;
                        index = CalcIndex(pivotTempValues, j);
                        // Enumerates the Cartesian product. Example: with lists of 2 and 3 values,
                        // count is 6. The first list uses (i*2/6)%2 = 0,0,0,1,1,1, and the second
                        // uses (i*6/6)%3 = 0,1,2,0,1,2, so each pair appears once.
                        index = (i * index / count) % pivotTempValues.Values.ElementAt(j).Count;
                        newFilter.Add(field, DatabaseProcessor.InvaildCharReplaceInSQL(pivotTempValues.Values.ElementAt(j)[index]));
                    }
                    filterList.Add(newFilter);
                }
            }
            else
            {
                // Without multi-valued pivots, the single base filter is used.
                filterList.Add(filter);
            }
            return filterList;
        }

        /// <summary>
        /// Adds one value list per pivot, keeping the first entry if a pivot appears twice. Since
        /// multi-selected pivots are added first, their lists win.
        /// </summary>
        void GetPivotTempValues(List<PivotInfo> lstPivots, bool isSelectedALl, Dictionary<PivotInfo, List<string>> result)
        {
            List<string> lstResult;
            DataTable dt;
            string id;
            foreach (PivotInfo p in lstPivots)
            {
                if (isSelectedALl)
                {
                    lstResult = new List<string>();
                    dt = p.PivotResult.Table;
                    // For tree pivots, only IDs that are no row's PID are taken, which are the
                    // leaves, once each. Other pivots take every distinct ID.
                    if (p.Pivot.IsTree)
                    {
                        List<string> PIdLst = dt.AsEnumerable().Select(r => r["PID"] == null || r["PID"] is DBNull ? "" : r["PID"].ToString()).ToList<string>();
                        foreach (DataRow t in dt.Rows)
                        {
                            id = t["ID"] == null || t["ID"] is DBNull ? "" : t["ID"].ToString();
                            if (!IsTheValInSelectedList(id, PIdLst) && !IsTheValInSelectedList(id, lstResult))
                                lstResult.Add(id);
                        }

                    }
                    else
                    {
                        foreach (DataRow t in dt.Rows)
                        {
                            id = t["ID"] == null || t["ID"] is DBNull ? "" : t["ID"].ToString();
                            if (!IsTheValInSelectedList(id, lstResult))
                                lstResult.Add(id);
                        }
                    }
                    if (!result.ContainsKey(p))
                    {
                        result.Add(p, lstResult);
                    }
                }
                else
                {
                    if (!result.ContainsKey(p))
                    {
                        // Stores the pivot's own selection list itself, not a copy.
                        result.Add(p, p.PivotValue.PValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the product of the value counts of lists 0 through currCount. Example: counts 2,
        /// 3 and 4 give 2 for 0, 6 for 1 and 24 for 2.
        /// </summary>
        int CalcIndex(Dictionary<PivotInfo, List<string>> pivotTempValues, int currCount)
        {
            int counter = 1;
            for (int i = 0; i < pivotTempValues.Count; i++)
            {
                if (i > currCount)
                    break;
                counter = counter * pivotTempValues.Values.ElementAt(i).Count;
            }
            return counter;
        }
        #endregion
        
        #endregion


    }
}
