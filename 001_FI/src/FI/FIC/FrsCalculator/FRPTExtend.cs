/*
 * Expands a report template whose rows or columns carry extension IID lists into a concrete grid:
 * each such row or column is repeated once per location or department returned by a database
 * function, and total rows or columns can be added. InitExt reports whether expansion is needed.
 * BeforeExtend sizes Report.Extends.Formulas, which holds one re-encoded formula per source cell.
 * ExtendColumns and ExtendRows then fill Extends.Columns/Rows with parallel SrcColumns/SrcRows
 * lists, grouping consecutive extended lines into ExtUnit trees and expanding the innermost level
 * first. AfterExtend rewrites formulas for the new positions and replaces Report.Cells with the
 * expanded cells. Formulas pass through an intermediate encoding ([n]/[?n] columns, @n$/@?n$ rows,
 * <x> absolute, !n! deferred rows, char-190 pairs) that ConvertToFormula resolves into letters and
 * numbers.
 */
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Keeps no state of its own besides Report; every method reads the template from Report and
    /// writes its results into Report.Extends, so the call order described for the methods matters.
    /// </summary>
    class FRPTExtend
    {
        /// <summary>
        /// A node of an extension tree. Ext is one extension object. Children holds either nested
        /// ExtUnit nodes (deeper extension levels) or, at the leaf, a List&lt;ReportColumn&gt; or
        /// List&lt;ReportRow&gt; of the source lines the chain applies to.
        /// </summary>
        class ExtUnit
        {
            public CExtensionObj Ext { get; set; }
            public List<object> Children { get; set; }

            /// <summary>
            /// Merges chain u2 into a copy of chain u1 when both start with the same extension IID,
            /// so consecutive lines sharing an outer extension are expanded together. Example: row
            /// A with [E1,E2] and row B with [E1,E2] give E1→E2→[A,B]; a following row C with
            /// [E1,E3] gives E1 with children [E2→[A,B], E3→[C]]. Returns null when either chain is
            /// null or the top IIDs differ; the callers treat null as "cannot merge".
            /// </summary>
            public static ExtUnit Add(ExtUnit u1, ExtUnit u2)
            {
                // Stays null unless the top IIDs match, which signals the caller to flush the
                // pending chain.
                ExtUnit u = null;

                if (u1 == null || u2 == null)
                    return u;

                if (u1.Ext.IID == u2.Ext.IID)
                {
                    u = new ExtUnit();
                    u.Ext = u1.Ext;
                    // The new child list is a copy, but the nested units and leaf lists inside it
                    // are the same objects as in u1, so later changes to them also show through
                    // u1.
                    u.Children = new List<object>(u1.Children);

                    // 由最后一项确定合并方式
                    object o1 = u.Children[u.Children.Count - 1];
                    // Only the boundary pair (u1's last child, u2's first child) is ever joined;
                    // u2.Children must be non-empty here, which the chain builders ensure by
                    // always giving the last unit a leaf list.
                    object o2 = u2.Children[0];

                    if (o1 is ExtUnit && o2 is ExtUnit)
                    {
                        // 递归合并
                        ExtUnit u0 = Add((ExtUnit)o1, (ExtUnit)o2);

                        // If the deeper merge fails, o2 stays in u2 and is appended below as a new
                        // sibling, so a differing inner extension becomes a parallel branch.
                        if (u0 != null)
                        {
                            u.Children[u.Children.Count - 1] = u0;
                            // Removing o2 from u2 keeps it from being appended a second time by
                            // the AddRange at the end; u2 is modified in place.
                            u2.Children.Remove(o2);
                        }
                    }
                    else if (o1 is List<ReportColumn> && o2 is List<ReportColumn>)
                    {
                        // 扩展其它的列
                        var list1 = (List<ReportColumn>)o1;
                        var list2 = (List<ReportColumn>)o2;
                        // list1 is the same list object u1 holds, so the merged columns also
                        // appear in u1's leaf.
                        list1.AddRange(list2);

                        u2.Children.Remove(o2);
                    }
                    else if (o1 is List<ReportRow> && o2 is List<ReportRow>)
                    {
                        // 扩展其它的行
                        var list1 = (List<ReportRow>)o1;
                        var list2 = (List<ReportRow>)o2;
                        list1.AddRange(list2);

                        u2.Children.Remove(o2);
                    }

                    // Whatever is left of u2's children is appended. When the boundary pair was
                    // not mergeable (mixed kinds or different IIDs), that is all of them.
                    u.Children.AddRange(u2.Children);
                }

                return u;
            }
        }

        /// <summary>
        /// Must be set before any method is called; every step reads and writes through it, and
        /// results go to Report.Extends.
        /// </summary>
        public BusinessLineReportInfo Report { get; set; }

        /// <summary>
        /// 初始化扩展，如果返回True则代表需要进行扩展，计算扩展信息
        /// </summary>
        /// <returns>True:需要通过扩展计算报表 False:无需扩展计算</returns>
        public bool InitExt()
        {
            // Expansion is needed as soon as any single column or row has a non-empty extension
            // list; null lists count as "not extended".
            if (Report.Columns.Any(c => c.ColExtensionIIDList != null && c.ColExtensionIIDList.Count > 0)
                || Report.Rows.Any(r => r.RowExtensionIIDList != null && r.RowExtensionIIDList.Count > 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 扩展前的准备工作
        /// </summary>
        public void BeforeExtend()
        {
            // Holds one string per source cell, indexed [row.OrderIndex-1, col.OrderIndex-1], so
            // OrderIndex values are taken to be 1-based and no larger than the row and column
            // counts. ExtendColumns and ExtendRows fill it, and AfterExtend reads it, so this must
            // run first.
            Report.Extends.Formulas = Array.CreateInstance(typeof(string), Report.Rows.Count, Report.Columns.Count);
        }

        /// <summary>
        /// 扩展后一些附加工作处理,如报表计算公式描述中有切换行列的需要在这里进行
        /// </summary>
        /// <param name="extcol">扩展后的动态列</param>
        /// <param name="extsrccol">扩展前的动态列</param>
        /// <param name="extrow">扩展后的动态行</param>
        /// <param name="extsrcrow">扩展前的动态行</param>
        public void AfterExtend(List<ReportColumn> extcol, List<ReportColumn> extsrccol, List<ReportRow> extrow, List<ReportRow> extsrcrow)
        {
            // 对生成的列转换公式
            foreach (var c in extcol)
            {
                // Column formulas are resolved with row index 0, so only column offsets and
                // absolute references are meaningful in them.
                c.Formula = ConvertToFormula(0, c.OrderIndex, c.Formula);
            }

            // 对生成的行转换公式
            foreach (var r in extrow)
            {
                // Row ratio and formula are resolved against the row's final position with column
                // index 0. This also turns a total row's "@?n$" terms into "@<row>" terms, which
                // the cell loop below relies on.
                r.Ratio = ConvertToFormula(r.OrderIndex, 0, r.Ratio);
                r.Formula = ConvertToFormula(r.OrderIndex, 0, r.Formula);

                // Source row numbers in the hide-parent expression become the comma-joined numbers
                // of all their expanded copies.
                r.HidenParentRow = ConvertToHideParentRow(r.OrderIndex, r.HidenParentRow);
            }

            // 切换公式中的行列坐标，对于扩展纬度的公式需要移动(列)坐标或(行)坐标
            Report.Extends.Cells = new List<ReportCell>();
            // Marks column letters that ConvertFromColFormula wrapped because the referenced
            // column shares the current column's extension list; such references have to point at
            // the matching copy, not a fixed column.
            var charGT = Convert.ToChar(190);
            // Maps a source column letter to the new OrderIndex of each of its copies, in output
            // order. Example: source C(3) and D(4) expanded over two items at positions 5–8 give
            // C→[5,7] and D→[6,8]. extsrccol must be parallel to extcol.
            Dictionary<string, List<int>> dicOrder = new Dictionary<string, List<int>>();
            for (int i = 0; i < extsrccol.Count; i++)
            {
                var colText = FormulaParser.IndexToLetter(extsrccol[i].OrderIndex);
                if (dicOrder.ContainsKey(colText))
                {
                    dicOrder[colText].Add(extcol[i].OrderIndex);
                }
                else
                {
                    dicOrder[colText] = new List<int>() { extcol[i].OrderIndex };
                }
            }

            // 新目标列，源列
            Dictionary<int, int> dicIdx = new Dictionary<int, int>();

            // 复制所有需要扩展的单元格，并进行新的目标到计算到计算描述的组合
            for (int i = 0; i < extcol.Count; i++)
            {
                // Counts how many copies of the same source column have been met so far. The first
                // copy gets 0, the next 1, and so on, so ver selects the copy of a referenced
                // column that belongs to the same item block.
                if (!dicIdx.ContainsKey(extsrccol[i].OrderIndex))
                {
                    // 默认为0
                    dicIdx[extsrccol[i].OrderIndex] = 0;
                }
                else
                {
                    dicIdx[extsrccol[i].OrderIndex] = dicIdx[extsrccol[i].OrderIndex] + 1;
                }

                // 将公式中的列标记转换为相对列格式
                var fm1 = extcol[i].Formula;
                // Rebuilt piece by piece: plain text is copied, and each marked letter is replaced
                // by a relative column offset.
                var fm2 = "";
                // Only formulas with marked letters need rework; the rest were already converted
                // above.
                if (fm1.Contains(charGT))
                {
                    while (fm1.Contains(charGT))
                    {
                        // Each round copies the text before the first marker, takes the letter
                        // between the marker pair as cf, and continues with the text after the
                        // closing marker. Markers must come in pairs.
                        fm2 += fm1.Substring(0, fm1.IndexOf(charGT));
                        var rest1 = fm1.Substring(fm1.IndexOf(charGT) + 1);
                        fm1 = rest1.Substring(rest1.IndexOf(charGT) + 1);
                        var cf = rest1.Substring(0, rest1.IndexOf(charGT));

                        // 取得当前位置值
                        var ver = dicIdx[extsrccol[i].OrderIndex];

                        // 源索引
                        var oldColVer = dicOrder[cf][ver];

                        // 当前索引
                        var newColVer = extcol[i].OrderIndex;

                        // The offset is taken from the current copy to the matching copy of the
                        // referenced column. Example: D's second copy at 8 refers to marked C;
                        // dicIdx gives ver 1, dicOrder["C"][1] is 7, and 7 < 8 gives "[?1]", which
                        // ConvertToFormula turns into the letter for column 7.
                        if (oldColVer > newColVer)
                        {
                            fm2 += "[" + (oldColVer - newColVer) + "]";
                        }
                        else
                        {
                            fm2 += "[?" + (newColVer - oldColVer) + "]";
                        }
                    }

                    // Appends the text after the last marked letter.
                    fm2 += fm1;

                    // Runs a second resolution so the newly written [n]/[?n] pieces become
                    // letters; anything resolved by the first pass no longer contains "]", "$" or
                    // ">" and is left alone.
                    extcol[i].Formula = ConvertToFormula(0, extcol[i].OrderIndex, fm2);
                }

                // extrow and extsrcrow must be parallel: the cell at each new position starts as a
                // copy of the source cell at the (source row, source column) pair.
                for (int j = 0; j < extrow.Count; j++)
                {
                    // Reads from Report's source cells, so this loop has to finish before
                    // Report.Cells is cleared below.
                    var ce = Report.GetCell(extsrcrow[j], extsrccol[i]);
                    var newce = ce.CopyToOtherReport(extsrcrow[j], extsrccol[i]);
                    newce.Row = extrow[j];
                    newce.Column = extcol[i];
                    // Cell indexes follow the final OrderIndex values assigned during expansion.
                    newce.RowIndex = newce.Row.OrderIndex;
                    newce.ColumnIndex = newce.Column.OrderIndex;

                    // A cell in a formula total column or a formula total row becomes a formula
                    // cell. When both apply, the row rule is applied last, so its formula wins.
                    if ((extcol[i].IsTotal && extcol[i].ColumnType == RPTColumnType.Formula)
                        || (extrow[j].IsTotal && extrow[j].RowType == RPTRowType.Formula))
                    {
                        if (extcol[i].IsTotal && extcol[i].ColumnType == RPTColumnType.Formula)
                        {
                            // Cells of a total column carry no filters or formula of their own.
                            newce.BranchFilter = "";
                            newce.DepartmentFilter = "";
                            newce.Formula = "";
                        }
                        if (extrow[j].IsTotal && extrow[j].RowType == RPTRowType.Formula)
                        {
                            // By now the row formula reads like "@1+@2+@3" (see the conversion at
                            // the top), so replacing "@" with this column's letter yields e.g.
                            // "C1+C2+C3". A second conversion then resolves anything left.
                            var str = FormulaParser.IndexToLetter(extcol[i].OrderIndex);
                            newce.Formula = ConvertToFormula(extrow[j].OrderIndex, extcol[i].OrderIndex, extrow[j].Formula.Replace("@", str));
                        }

                        // Set for both kinds of total, so the cell is treated as a computed value.
                        newce.DataType = RPTCellType.Formula;
                    }
                    else
                    {
                        // Only the source row's own extensions are checked. The expanded row's
                        // filter is copied for whichever kinds (location for ExtType 0, department
                        // otherwise) the row's extension list contains.
                        if (IsExtRowCol(extsrcrow[j].InnerID, out bool isExtDept, out bool isExtLoc))
                        {
                            // 扩展，复制机构和地区过滤条件
                            if (isExtLoc)
                            {
                                newce.BranchFilter = extrow[j].BranchFilter;
                            }
                            if (isExtDept)
                            {
                                newce.DepartmentFilter = extrow[j].DepartmentFilter;
                            }
                        }

                        // Takes the encoded formula prepared for the source cell during
                        // ExtendColumns/ExtendRows, not the cell's own formula.
                        var fm = (string)Report.Extends.Formulas.GetValue(extsrcrow[j].OrderIndex - 1, extsrccol[i].OrderIndex - 1);
                        var fms = "";
                        // Uses the same marked-letter rewrite as for column formulas above, with
                        // ver and the copy lists shared through dicIdx and dicOrder.
                        if (fm.Contains(charGT))
                        {
                            while (fm.Contains(charGT))
                            {
                                fms += fm.Substring(0, fm.IndexOf(charGT));
                                var rest = fm.Substring(fm.IndexOf(charGT) + 1);
                                fm = rest.Substring(rest.IndexOf(charGT) + 1);
                                var cf = rest.Substring(0, rest.IndexOf(charGT));

                                // 取得当前位置值
                                var ver = dicIdx[extsrccol[i].OrderIndex];

                                // 源索引
                                var oldColVer = dicOrder[cf][ver];

                                // 当前索引
                                var newColVer = extcol[i].OrderIndex;

                                if (oldColVer > newColVer)
                                {
                                    fms += "[" + (oldColVer - newColVer) + "]";
                                }
                                else
                                {
                                    fms += "[?" + (newColVer - oldColVer) + "]";
                                }
                            }
                        }

                        // Unlike the column case, the conversion runs on every cell formula,
                        // marked or not.
                        fms += fm;
                        newce.Formula = ConvertToFormula(extrow[j].OrderIndex, extcol[i].OrderIndex, fms);
                    }

                    // Collected first and swapped into Report only after every cell has been
                    // built.
                    Report.Extends.Cells.Add(newce);
                }
            }

            // The report's cells are replaced by the expanded cells, so the source cells are no
            // longer reachable through Report afterwards.
            Report.Cells.Clear();
            Report.AddCellRange(Report.Extends.Cells);
        }

        /// <summary>
        /// 为格子加入公式
        /// </summary>
        /// <param name="rowIndex">行</param>
        /// <param name="colIndex">列</param>
        /// <param name="formula">公式</param>
        private string ConvertToFormula(int rowIndex, int colIndex, string formula)
        {
            // Splits the formula into operator and operand pieces, rewrites each operand in three
            // passes (relative columns, relative rows, absolute references) and concatenates
            // everything back. Absolute references are mapped through the parallel
            // Extends.SrcColumns/Columns and SrcRows/Rows lists, so both expansion passes must
            // have run.
            var fs = FormulaParser.SplitFormula(formula);
            var f = "";
            for (int i = 0; i < fs.Length; i++)
            {
                // Operators are copied unchanged.
                if (FormulaParser.IsOperaterSign(fs[i]))
                {
                    f += fs[i];
                }
                else
                {
                    var strF = fs[i];

                    // 换算列
                    while (strF.Contains("]"))
                    {
                        // Takes the text before the first "]", splits it at "[" into prefix and
                        // offset, and writes the resulting column letter in their place. Example:
                        // at colIndex 5, "[2]" gives the letter of column 7, and "[?1]" gives the
                        // letter of column 4.
                        var strT = strF.Substring(0, strF.IndexOf("]"));
                        var str1 = strT.Substring(0, strT.IndexOf("["));
                        strT = strT.Substring(strT.IndexOf("[") + 1);

                        if (strT.Contains("?"))
                        {
                            strT = FormulaParser.IndexToLetter(colIndex - Convert.ToInt32(strT.Substring(1)));
                        }
                        else
                        {
                            strT = FormulaParser.IndexToLetter(colIndex + Convert.ToInt32(strT));
                        }

                        strF = str1 + strT + strF.Substring(strF.IndexOf("]") + 1);
                    }

                    // 换算行
                    while (strF.Contains("$"))
                    {
                        // Same idea for rows, between "@" and "$". Example: at rowIndex 10, "@?3$"
                        // becomes "@7" and "@2$" becomes "@12". The "@" is kept in the output and
                        // only the "$" disappears, so a second pass leaves the result alone.
                        var strT = strF.Substring(0, strF.IndexOf("$"));
                        var str1 = strT.Substring(0, strT.IndexOf("@"));
                        strT = strT.Substring(strT.IndexOf("@") + 1);

                        var str2 = "";
                        // Keeps the row marker in front of the computed number.
                        str2 = "@";

                        if (strT.Contains("?"))
                        {
                            strT = str2 + (rowIndex - Convert.ToInt32(strT.Substring(1))).ToString();
                        }
                        else
                        {
                            strT = str2 + (rowIndex + Convert.ToInt32(strT)).ToString();
                        }

                        strF = str1 + strT + strF.Substring(strF.IndexOf("$") + 1);
                    }

                    // 换算行列的绝对地址
                    while (strF.Contains(">"))
                    {
                        // Resolves "<x>": a letter is read as a source column and a number as a
                        // source row, and each is replaced by the new index of its first copy.
                        var strT = strF.Substring(0, strF.IndexOf(">"));
                        var str1 = strT.Substring(0, strT.IndexOf("<"));
                        strT = strT.Substring(strT.IndexOf("<") + 1);

                        // 列
                        if (FormulaParser.IsLetter(strT))
                        {
                            // Uses the first matching source entry; if no source column has that
                            // index, the old letter is written back unchanged.
                            var oldcolindex = FormulaParser.LetterToIndex(strT);

                            // 扩展后列
                            for (int k = 0; k < Report.Extends.SrcColumns.Count; k++)
                            {
                                if (Report.Extends.SrcColumns[k].OrderIndex == oldcolindex)
                                {
                                    strT = FormulaParser.IndexToLetter(Report.Extends.Columns[k].OrderIndex);
                                    break;
                                }
                            }
                        }
                        else // 行
                        {
                            // Likewise, an unmatched row number is written back unchanged.
                            var oldrowindex = Convert.ToInt32(strT);

                            // 扩展后行
                            for (int k = 0; k < Report.Extends.SrcRows.Count; k++)
                            {
                                if (Report.Extends.SrcRows[k].OrderIndex == oldrowindex)
                                {
                                    strT = Report.Extends.Rows[k].OrderIndex.ToString();
                                    break;
                                }
                            }
                        }

                        // Replaces the "<…>" span with the resolved value and continues with the
                        // next one.
                        strF = str1 + strT + strF.Substring(strF.IndexOf(">") + 1);
                    }

                    f += strF;
                }
            }

            return f;
        }

        /// <summary>
        /// 转换父级行隐藏公式
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="formula"></param>
        /// <returns></returns>
        string ConvertToHideParentRow(int rowIndex, string formula)
        {
            // Null or empty input yields an empty expression.
            if (string.IsNullOrEmpty(formula))
                return string.Empty;

            // Tokens other than operators, "," and "~" are each read as a source row number, so
            // Convert.ToInt32 throws if any other text is present.
            var fs = FormulaParser.SplitFormula2(formula);
            var f = "";
            for (int i = 0; i < fs.Length; i++)
            {
                if (FormulaParser.IsOperaterSign(fs[i]))
                {
                    f += fs[i];
                }
                else if (fs[i] == "," || fs[i] == "~")
                {
                    // List and range separators are kept as they are.
                    f += fs[i];
                }
                else
                { 
                    var strF = fs[i];

                    // 换算行
                    var srcRowIndex = Convert.ToInt32(strF);
                    // Collects every expanded copy of the source row. Example: source row 5
                    // expanded into rows 7, 8 and 9 becomes "7,8,9". A row with no copies becomes
                    // an empty string.
                    var strT = String.Empty;
                    for (int k = 0; k < Report.Extends.SrcRows.Count; k++)
                    {
                        if (Report.Extends.SrcRows[k].OrderIndex == srcRowIndex)
                        {
                            if (String.IsNullOrEmpty(strT))
                                strT = Report.Extends.Rows[k].OrderIndex.ToString();
                            else
                                strT = strT + "," + Report.Extends.Rows[k].OrderIndex.ToString();
                        }
                    }
                    // Replaces the source row number with the collected list.
                    strF = strT;

                    f += strF;
                }
            }
            return f;
        }

        /// <summary>
        /// 扩展动态行
        /// </summary>
        public void ExtendRows()
        {
            // Both lists are rebuilt and stay parallel: entry k of SrcRows is the template row
            // that produced entry k of Rows.
            Report.Extends.Rows = new List<ReportRow>();
            Report.Extends.SrcRows = new List<ReportRow>();
            // Next output position (1-based). DoExtend advances it by reference, so expanded and
            // plain rows are numbered in template order.
            var index = 1;
            // Pending chain for a run of consecutive extended rows. It is flushed when a plain row
            // arrives, when a chain cannot be merged, or at the end.
            ExtUnit last = null;

            foreach (var row in Report.Rows)
            {
                // Rows with extension IIDs are not emitted yet; they are collected into the
                // pending chain.
                if (row.RowExtensionIIDList != null && row.RowExtensionIIDList.Count > 0)
                {
                    ExtUnit first = null;
                    ExtUnit ext = null;

                    // 形成链式结果,此链式只有父与子组成
                    foreach (var iid in row.RowExtensionIIDList)
                    {
                        // IIDs with no matching extension object are skipped; the chain is built
                        // from the rest, in list order.
                        var r = Report.ExtObjList.FirstOrDefault(e => e.IID == iid);
                        if (r != null)
                        {
                            // The first found IID becomes the outermost unit, and each later one
                            // is nested as the only child of the previous unit.
                            if (ext == null)
                            {
                                ext = new ExtUnit();
                                ext.Ext = r;
                                first = ext;
                            }
                            else
                            {
                                var u = new ExtUnit();
                                u.Ext = r;
                                ext.Children = new List<object>();
                                ext.Children.Add(u);
                                ext = u;
                            }
                        }
                    }

                    // The innermost unit gets the leaf list holding this template row.
                    if (ext != null)
                    {
                        var rs = new List<ReportRow>();
                        rs.Add(row);
                        // The template row's filters and formula are cleared before the copies are
                        // made, so the expanded rows start from empty values and GetExtRow finds
                        // no earlier item in the filter.
                        row.BranchFilter = "";
                        row.DepartmentFilter = "";
                        row.Formula = "";

                        ext.Children = new List<object>();
                        ext.Children.Add(rs);
                    }

                    // 合并链式结果
                    var newlast = ExtUnit.Add(last, first);

                    // A successful merge absorbs this row into the pending chain.
                    if (newlast != null)
                    {
                        last = newlast;
                    }
                    else
                    {
                        // 为空表示无法合并，先执行last的扩展，first变为最后的链
                        if (last != null)
                        {
                            // The pending chain is expanded first, so its rows come before this
                            // row's copies.
                            DoExtend(last, true, ref index);
                        }

                        // If no IID matched, first is null, so the row is not expanded and nothing
                        // is pending.
                        last = first;
                    }
                }
                else
                {
                    // A plain row ends the run, so the pending extended rows are written before
                    // it.
                    if (last != null)
                    {
                        DoExtend(last, true, ref index);
                        last = null;
                    }

                    // 加入正常行
                    var r = row.CloneNew(this);
                    // Each emitted row gets a fresh InnerID, which keeps it distinct from the
                    // template row.
                    r.InnerID = Guid.NewGuid();
                    r.OrderIndex = index;
                    // Called without a sibling list, so row references become absolute "<n>"
                    // forms; a reference to an extended row throws.
                    r.Ratio = ConvertFromRowFormula(row, null, null, row.Ratio, true);
                    r.Formula = ConvertFromRowFormula(row, null, null, row.Formula, false);
                    // Re-encodes the cells of this template row into the Formulas array.
                    ExtendRowOther(row, null);

                    Report.Extends.Rows.Add(r);
                    Report.Extends.SrcRows.Add(row);
                    index++;
                }
            }

            // Flushes a run of extended rows at the end of the template.
            if (last != null)
            {
                DoExtend(last, true, ref index);
            }
        }

        /// <summary>
        /// Re-encodes every cell of a template row into the Formulas array. It builds on any entry
        /// already there (such as one written by the column pass) and falls back to the cell's own
        /// formula, or "" for non-formula cells. A second run over an entry is mostly a no-op,
        /// because tokens already holding "[", "@" or "&lt;" are passed through unless they carry a
        /// "!" placeholder.
        /// </summary>
        private void ExtendRowOther(ReportRow row, List<ReportRow> rows)
        {
            // 复制行上的单元格
            foreach (var col in Report.Columns)
            {
                // If this entry is empty, the cell's own formula is used; otherwise the column
                // pass's result is refined. includeConst keeps numeric constants unchanged.
                var fm = (string)Report.Extends.Formulas.GetValue(row.OrderIndex - 1, col.OrderIndex - 1);
                if (string.IsNullOrEmpty(fm))
                {
                    var formulaStr = "";
                    var cell = Report.GetCell(row, col);
                    if (cell.IsFormulaCell) formulaStr = cell.Formula;
                    Report.Extends.Formulas.SetValue(ConvertFromRowFormula(row, col, rows, formulaStr, false, true), row.OrderIndex - 1, col.OrderIndex - 1);
                }
                else
                {
                    Report.Extends.Formulas.SetValue(ConvertFromRowFormula(row, col, rows, fm, false, true), row.OrderIndex - 1, col.OrderIndex - 1);
                }
            }
        }

        /// <summary>
        /// 扩展动态列
        /// </summary>
        public void ExtendColumns()
        {
            // Mirrors ExtendRows for columns, keeping Columns and SrcColumns parallel and
            // numbering from 1 in template order.
            Report.Extends.Columns = new List<ReportColumn>();
            Report.Extends.SrcColumns = new List<ReportColumn>();
            var index = 1;
            ExtUnit last = null;

            foreach (var col in Report.Columns)
            {
                if (col.ColExtensionIIDList != null && col.ColExtensionIIDList.Count > 0)
                {
                    ExtUnit first = null;
                    ExtUnit ext = null;

                    // 形成链式结果,此链式只有父与子组成
                    foreach (var iid in col.ColExtensionIIDList)
                    {
                        var r = Report.ExtObjList.FirstOrDefault(e => e.IID == iid);
                        if (r != null)
                        {
                            if (ext == null)
                            {
                                ext = new ExtUnit();
                                ext.Ext = r;
                                first = ext;
                            }
                            else
                            {
                                var u = new ExtUnit();
                                u.Ext = r;
                                ext.Children = new List<object>();
                                ext.Children.Add(u);
                                ext = u;
                            }
                        }
                    }

                    // Unlike rows, the template column keeps its filters and formula, so
                    // GetExtColumn can check items against an earlier item in the filter.
                    if (ext != null)
                    {
                        var cls = new List<ReportColumn>();
                        cls.Add(col);
                        ext.Children = new List<object>();
                        ext.Children.Add(cls);
                    }

                    // 合并链式结果
                    var newlast = ExtUnit.Add(last, first);

                    // Merged chains stay pending; otherwise the old chain is flushed and this
                    // column's chain takes its place.
                    if (newlast != null)
                    {
                        last = newlast;
                    }
                    else
                    {
                        // 为空表示无法合并，先执行last的扩展，first变为最后的链
                        if (last != null)
                        {
                            DoExtend(last, false, ref index);
                        }

                        last = first;
                    }
                }
                else
                {
                    if (last != null)
                    {
                        DoExtend(last, false, ref index);
                        last = null;
                    }

                    // 加入正常列
                    var c = col.CloneNew(this);
                    // A plain column is copied with a fresh InnerID at the next position.
                    c.InnerID = Guid.NewGuid();
                    c.OrderIndex = index;
                    // includeConst lets constant terms and pure row references pass through
                    // unchanged.
                    c.Formula = ConvertFromColFormula(null, col, null, col.Formula, true);
                    // Encodes this column's cells without sibling columns, so column references
                    // become absolute or marked.
                    ExtendColOther(col, null);

                    Report.Extends.Columns.Add(c);
                    Report.Extends.SrcColumns.Add(col);
                    index++;
                }
            }

            if (last != null)
            {
                DoExtend(last, false, ref index);
            }
        }

        /// <summary>
        /// Always rebuilds each entry from the cell's own formula, overwriting whatever is there.
        /// Running it after the row pass would therefore discard that pass's results. Row
        /// references are given as "!n!" placeholders, which ExtendRowOther resolves later.
        /// </summary>
        void ExtendColOther(ReportColumn col, List<ReportColumn> cols)
        {
            // 复制列上的单元格
            foreach (var row in Report.Rows)
            {
                var formulaStr = "";
                var cell = Report.GetCell(row, col);
                if (cell.IsFormulaCell) formulaStr = cell.Formula;
                Report.Extends.Formulas.SetValue(ConvertFromColFormula(row, col, cols, formulaStr, true), row.OrderIndex - 1, col.OrderIndex - 1);
            }
        }

        /// <summary>
        /// Expands one pending chain and appends the results at the running index. Filters are
        /// trimmed to the text after the first comma, so "x,item" becomes "item"; a filter with no
        /// comma is kept whole. A null result (no data table) adds nothing.
        /// </summary>
        void DoExtend(ExtUnit unit, bool isRow, ref int index)
        {
            if (unit == null)
                return;

            if (!isRow)
            {
                // 扩展列，从最里面的进行扩展
                var srcList = new List<ReportColumn>();
                // srcList is filled in parallel with the returned columns and names the template
                // column behind each one.
                var cls = DoExtendColumns(unit, srcList);

                if (cls != null)
                {
                    foreach (var col in cls)
                    {
                        // Final positions are assigned only here, after all levels are expanded;
                        // formulas encoded earlier are relative or absolute-by-source, so they
                        // still resolve.
                        col.OrderIndex = index;
                        col.BranchFilter = col.BranchFilter.Substring(col.BranchFilter.IndexOf(",") + 1);
                        col.DepartmentFilter = col.DepartmentFilter.Substring(col.DepartmentFilter.IndexOf(",") + 1);
                        Report.Extends.Columns.Add(col);
                        index++;
                    }

                    // Appended after the loop but in the same order, so SrcColumns stays parallel
                    // to Columns.
                    Report.Extends.SrcColumns.AddRange(srcList);
                }
            }
            else
            {
                // 扩展行，从最里面的进行扩展
                var srcList = new List<ReportRow>();
                var rs = DoExtendRows(unit, srcList);

                if (rs != null)
                {
                    foreach (var row in rs)
                    {
                        row.OrderIndex = index;
                        row.BranchFilter = row.BranchFilter.Substring(row.BranchFilter.IndexOf(",") + 1);
                        row.DepartmentFilter = row.DepartmentFilter.Substring(row.DepartmentFilter.IndexOf(",") + 1);
                        Report.Extends.Rows.Add(row);
                        index++;
                    }

                    Report.Extends.SrcRows.AddRange(srcList);
                }
            }
        }

        /// <summary>
        /// Collects the columns of every child in child order (leaf lists directly, nested units by
        /// recursion), then repeats the whole set once per item of this unit's own extension. The
        /// innermost extension therefore varies fastest.
        /// </summary>
        List<ReportColumn> DoExtendColumns(ExtUnit unit, List<ReportColumn> srcList)
        {
            var retColumns = new List<ReportColumn>();

            foreach (var ch in unit.Children)
            {
                if (ch is List<ReportColumn>)
                {
                    var cs = (List<ReportColumn>)ch;
                    retColumns.AddRange(cs);
                    // Only cs is added, so the source list stays parallel to retColumns
                    // whatever the position of the list child.
                    srcList.AddRange(cs);
                }
                else
                {
                    // 递归扩展
                    var sList = new List<ReportColumn>();
                    // The nested level expands first; its source list is gathered separately and
                    // appended below.
                    var cs = DoExtendColumns((ExtUnit)ch, sList);

                    if (cs != null)
                    {
                        retColumns.AddRange(cs);
                    }

                    srcList.AddRange(sList);
                }
            }

            // src is replaced inside DoExtendCol, so srcList ends up matching the returned
            // columns.
            retColumns = DoExtendCol(unit.Ext, retColumns, srcList);

            return retColumns;
        }

        /// <summary>
        /// Same scheme as DoExtendColumns for rows.
        /// </summary>
        List<ReportRow> DoExtendRows(ExtUnit unit, List<ReportRow> srcList)
        {
            var retRows = new List<ReportRow>();

            foreach (var ch in unit.Children)
            {
                if (ch is List<ReportRow>)
                {
                    var cs = (List<ReportRow>)ch;
                    retRows.AddRange(cs);
                    srcList.AddRange(cs);
                }
                else
                {
                    // 递归扩展
                    var sList = new List<ReportRow>();
                    var cs = DoExtendRows((ExtUnit)ch, sList);

                    if (cs != null)
                    {
                        retRows.AddRange(cs);
                    }

                    srcList.AddRange(sList);
                }
            }

            // Applies this level's extension to everything collected from the children.
            retRows = DoExtendRow(unit.Ext, retRows, srcList);

            return retRows;
        }

        // 扩展动态列
        List<ReportColumn> DoExtendCol(CExtensionObj ext, List<ReportColumn> cols, List<ReportColumn> src)
        {
            // Chooses the database function by extension kind: ExtType 0 means locations, anything
            // else means departments.
            var sql = "select * from dbo.GetChildDepartmentForLevel({0},{1},{2})";
            if (ext.ExtType == 0)
            {
                sql = "select * from dbo.GetChildLocationForLevel({0},{1},{2})";
            }

            // Passes ExtItem, ExtLevel and ExtSort for the three placeholders. A null table makes
            // the whole level return null.
            var dt = FRPTService.GetDatatable(sql, ext.ExtItem, ext.ExtLevel, ext.ExtSort);
            if (dt == null)
                return null;

            var retColumns = new List<ReportColumn>();
            var srcCols = new List<ReportColumn>();
            var totalNum = 0;
            // DataTable.Select with an empty filter returns all rows ordered by the Sort column,
            // so that column and ID must exist.
            foreach (var row in dt.Select("", "Sort"))
            {
                var item = RPTPubFun.GetFieldStringValue(row["ID"]);
                // Items in Exclude are skipped and do not count toward totalNum.
                if (ext.Exclude == null || !ext.Exclude.Contains(item))
                {
                    for (int i = 0; i < cols.Count; i++)
                    {
                        // A null return means the item does not fit the column's earlier filter
                        // item, so that copy is left out.
                        var col = GetExtColumn(ext, cols[i], item);
                        if (col != null)
                        {
                            col.IsTotal = cols[i].IsTotal;

                            // 公式为原公式,在加入前转换
                            col.Formula = ConvertFromColFormula(null, cols[i], cols, cols[i].Formula);
                            // Rebuilds the Formulas entries for the template column's cells
                            // relative to the sibling columns. The result is the same for every
                            // item.
                            ExtendColOther(cols[i], cols);

                            retColumns.Add(col);
                            // src[i] is the template column behind cols[i], so each output column
                            // keeps its origin.
                            srcCols.Add(src[i]);
                        }
                    }

                    // Counts items, not columns, because the total formula steps back one whole
                    // block of cols.Count columns per item.
                    totalNum += 1;
                }
            }

            // Adds one total column per non-total column of the group, after all item blocks.
            if (ext.ShowTotal)
            {
                for (int i = 0; i < cols.Count; i++)
                {
                    // 合计不重复执行扩展
                    if (!cols[i].IsTotal)
                    {
                        // An empty item returns a plain clone, so the total column keeps its
                        // template filters.
                        ReportColumn col = GetExtColumn(ext, cols[i], "");
                        if (col.ColumnType == RPTColumnType.Data
                            || col.ColumnType == RPTColumnType.Base
                            || col.ColumnType == RPTColumnType.Radio
                            || col.ColumnType == RPTColumnType.Formula)
                        {
                            if (!string.IsNullOrEmpty(ext.Total))
                            {
                                // Both the English and the Chinese header names select which title
                                // line gets the total caption.
                                switch (ext.TotalLoc)
                                {
                                    case "Column Header1":
                                    case "列头1":
                                        col.Title1 = ext.Total;
                                        break;
                                    case "Column Header2":
                                    case "列头2":
                                        col.Title2 = ext.Total;
                                        break;
                                    case "Column Header3":
                                    case "列头3":
                                        col.Title3 = ext.Total;
                                        break;
                                }
                            }
                        }


                        // ExtItem is appended to the view filter ids and names only if not already
                        // present; wrapping both sides in commas stops partial matches such as
                        // "12" inside "123".
                        if (!string.IsNullOrEmpty(ext.ExtItem))
                        {
                            if (ext.ExtType == 0)
                            {
                                if (ext.Additional)
                                {
                                    if (col.ViewFilter_Location == "")
                                    {
                                        col.ViewFilter_Location = ext.ExtItem;
                                    }
                                    else if (!("," + col.ViewFilter_Location + ",").Contains("," + ext.ExtItem + ","))
                                    {
                                        col.ViewFilter_Location += ("," + ext.ExtItem);
                                    }

                                    var tmpName = FRPTService.GetLocationName(ext.ExtItem);

                                    if (col.ViewFilter_LocationName == "")
                                    {
                                        col.ViewFilter_LocationName = tmpName;
                                    }
                                    else if (!("," + col.ViewFilter_LocationName + ",").Contains("," + tmpName + ","))
                                    {
                                        col.ViewFilter_LocationName += ("," + tmpName);
                                    }
                                }
                            }
                            else
                            {
                                if (ext.Additional)
                                {
                                    if (col.ViewFilter_Department == "")
                                    {
                                        col.ViewFilter_Department = ext.ExtItem;
                                    }
                                    else if (!("," + col.ViewFilter_Department + ",").Contains("," + ext.ExtItem + ","))
                                    {
                                        col.ViewFilter_Department += ("," + ext.ExtItem);
                                    }

                                    var tmpName = FRPTService.GetDepartmentName(ext.ExtItem);

                                    if (col.ViewFilter_DepartmentName == "")
                                    {
                                        col.ViewFilter_DepartmentName = tmpName;
                                    }
                                    else if (!("," + col.ViewFilter_DepartmentName + ",").Contains("," + tmpName + ","))
                                    {
                                        col.ViewFilter_DepartmentName += ("," + tmpName);
                                    }
                                }
                            }
                        }

                        // Marking the column as a total makes AfterExtend clear its cells' filters
                        // and formulas and treat them as formula cells.
                        col.IsTotal = true;
                        if (col.ColumnType == RPTColumnType.Data
                            || col.ColumnType == RPTColumnType.Base
                            || col.ColumnType == RPTColumnType.Radio
                            || col.ColumnType == RPTColumnType.Formula)
                        {
                            col.ColumnType = RPTColumnType.Formula;

                            // 生成合计行公式
                            var str = "";
                            // Example: cols.Count 2 and totalNum 3 give "[?6]+[?4]+[?2]", which
                            // sums the same column in each of the three item blocks. The offsets
                            // line up only when every item produced all cols.Count columns.
                            for (int v = totalNum; v >= 1; v--)
                            {
                                if (str != "")
                                {
                                    str = str + "+";
                                }

                                str = str + GetRelativeCol(0, -1 * cols.Count * v).ToString();
                            }

                            col.Formula = str;
                        }
                        else
                        {
                            // 公式
                            col.Formula = ConvertFromColFormula(null, cols[i], cols, cols[i].Formula);
                            ExtendColOther(cols[i], cols);
                        }

                        retColumns.Add(col);
                        srcCols.Add(src[i]);
                    }
                }
            }

            // Replaces the caller's list in place so that it lines up one-to-one with the returned
            // columns.
            src.Clear();
            src.AddRange(srcCols);
            return retColumns;
        }

        // 扩展动态行
        List<ReportRow> DoExtendRow(CExtensionObj ext, List<ReportRow> rows, List<ReportRow> src)
        {
            // Row counterpart of DoExtendCol, with one difference: total rows are cloned with
            // ext.ExtItem rather than an empty item.
            var sql = "select * from dbo.GetChildDepartmentForLevel({0},{1},{2})";
            if (ext.ExtType == 0)
            {
                sql = "select * from dbo.GetChildLocationForLevel({0},{1},{2})";
            }

            var dt = FRPTService.GetDatatable(sql, ext.ExtItem, ext.ExtLevel, ext.ExtSort);
            if (dt == null)
                return null;

            var retRows = new List<ReportRow>();
            var srcRows = new List<ReportRow>();
            var totalNum = 0;
            foreach (var dr in dt.Select("", "Sort"))
            {
                var item = RPTPubFun.GetFieldStringValue(dr["ID"]);
                if (ext.Exclude == null || !ext.Exclude.Contains(item))
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var row = GetExtRow(ext, rows[i], item);
                        if (row != null)
                        {
                            // The ratio is converted relative to the sibling template rows; the
                            // isradio flag makes each ratio term a bare row number.
                            row.Ratio = ConvertFromRowFormula(rows[i], null, rows, rows[i].Ratio, true);

                            // 公式为原公式,在加入前转换
                            row.Formula = ConvertFromRowFormula(rows[i], null, rows, rows[i].Formula, false);
                            row.IsTotal = rows[i].IsTotal;
                            // Re-encodes the template row's cells relative to its siblings,
                            // repeated once per item.
                            ExtendRowOther(rows[i], rows);

                            retRows.Add(row);
                            srcRows.Add(src[i]);
                        }
                    }

                    totalNum += 1;
                }
            }

            // 合计
            if (ext.ShowTotal)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    // 合计不重复执行扩展
                    if (!rows[i].IsTotal)
                    {
                        // Because ExtItem is passed as the item, the total row's filter is set to
                        // ExtItem and the child check can drop it, which is why null is skipped
                        // here.
                        ReportRow row = GetExtRow(ext, rows[i], ext.ExtItem);
                        if (row == null)
                            continue;
                        // The total caption becomes the row's description.
                        row.Description = ext.Total;

                        if (!string.IsNullOrEmpty(ext.ExtItem))
                        {
                            if (ext.ExtType == 0)
                            {
                                if (ext.Additional)
                                {
                                    if (row.ViewFilter_Location == "")
                                    {
                                        row.ViewFilter_Location = ext.ExtItem;
                                    }
                                    else if (!("," + row.ViewFilter_Location + ",").Contains("," + ext.ExtItem + ","))
                                    {
                                        row.ViewFilter_Location += ("," + ext.ExtItem);
                                    }

                                    var tmpName = FRPTService.GetLocationName(ext.ExtItem);

                                    if (row.ViewFilter_LocationName == "")
                                    {
                                        row.ViewFilter_LocationName = tmpName;
                                    }
                                    else if (!("," + row.ViewFilter_LocationName + ",").Contains("," + tmpName + ","))
                                    {
                                        row.ViewFilter_LocationName += ("," + tmpName);
                                    }
                                }
                            }
                            else
                            {
                                if (ext.Additional)
                                {
                                    if (row.ViewFilter_Department == "")
                                    {
                                        row.ViewFilter_Department = ext.ExtItem;
                                    }
                                    else if (!("," + row.ViewFilter_Department + ",").Contains("," + ext.ExtItem + ","))
                                    {
                                        row.ViewFilter_Department += ("," + ext.ExtItem);
                                    }

                                    var tmpName = FRPTService.GetDepartmentName(ext.ExtItem);

                                    if (row.ViewFilter_DepartmentName == "")
                                    {
                                        row.ViewFilter_DepartmentName = tmpName;
                                    }
                                    else if (!("," + row.ViewFilter_DepartmentName + ",").Contains("," + tmpName + ","))
                                    {
                                        row.ViewFilter_DepartmentName += ("," + tmpName);
                                    }
                                }
                            }
                        }

                        // Total rows get the same treatment as total columns in AfterExtend:
                        // formula cells built from the row formula.
                        row.IsTotal = true;
                        row.Ratio = ConvertFromRowFormula(rows[i], null, rows, rows[i].Ratio, true);
                        if (row.RowType == RPTRowType.Data
                            || row.RowType == RPTRowType.Case
                            || row.RowType == RPTRowType.Formula)
                        {
                            row.RowType = RPTRowType.Formula;

                            // 生成合计行公式
                            var str = "";
                            // Example: rows.Count 1 and totalNum 3 give "@?3$+@?2$+@?1$". At
                            // position 4 this becomes "@1+@2+@3", and in AfterExtend it becomes
                            // "C1+C2+C3" for column C.
                            for (int v = totalNum; v >= 1; v--)
                            {
                                if (str != "")
                                {
                                    str = str + "+";
                                }

                                str = str + GetRelativeRow(0, -1 * rows.Count * v).ToString();
                            }

                            row.Formula = str;
                        }
                        else
                        {
                            // 公式
                            row.Formula = ConvertFromRowFormula(rows[i], null, rows, rows[i].Formula, false);
                            ExtendRowOther(rows[i], rows);
                        }

                        // 执行扩展
                        ExtendRowOther(rows[i], rows);

                        retRows.Add(row);
                        srcRows.Add(src[i]);
                    }
                }
            }

            // Keeps src parallel with the returned rows, as in DoExtendCol.
            src.Clear();
            src.AddRange(srcRows);
            return retRows;
        }

        #region 功能函数
        // 转化列公式
        string ConvertFromColFormula(ReportRow row, ReportColumn col, List<ReportColumn> cols, string formula)
        {
            // Without includeConst, a term without a column letter is still processed.
            return ConvertFromColFormula(row, col, cols, formula, false);
        }
        string ConvertFromColFormula(ReportRow row, ReportColumn col, List<ReportColumn> cols, string formula, bool includeConst)
        {
            // Each operand is re-encoded and operators are copied. The output uses the relative,
            // absolute and marked forms that ConvertToFormula and AfterExtend later resolve.
            var fs = FormulaParser.SplitFormula(formula);
            var f = "";
            for (int i = 0; i < fs.Length; i++)
            {
                if (FormulaParser.IsOperaterSign(fs[i]))
                {
                    f += fs[i];
                }
                else
                {
                    // Already-encoded pieces pass through, which makes repeated conversion
                    // harmless. A "!" piece passes only when a row is given.
                    if (fs[i].Contains("[") || fs[i].Contains("@") || fs[i].Contains("<") || (row != null && fs[i].Contains("!")))
                    {
                        f += fs[i];
                        continue;
                    }

                    FormulaParser.ExtractFormulaItemColAndRowItem(fs[i], out string colitem, out string rowitem);

                    // With includeConst, a term with no column letter (a constant or a pure row
                    // reference) is kept as is.
                    if (includeConst && string.IsNullOrEmpty(colitem))
                    {
                        f += fs[i];
                        continue;
                    }

                    // 行
                    if (!string.IsNullOrEmpty(rowitem))
                    {
                        // When a row is given, the row reference is wrapped as "!n!" for
                        // ConvertFromRowFormula to resolve during the row pass.
                        if (row != null)
                        {
                            rowitem = "!" + rowitem + "!";
                        }
                        else
                        {
                            // Otherwise the row must exist and must not be extended; it is then
                            // encoded as absolute "<n>".
                            var r = Report.GetRow(Convert.ToInt32(rowitem));
                            if (r == null)
                                throw new Exception("Formula Error");

                            if (IsExtRowCol(r.InnerID))
                                throw new Exception("Formula Error: " + formula);

                            rowitem = GetAbsoluteRowCol(rowitem);
                        }
                    }

                    // 列
                    if (!string.IsNullOrEmpty(colitem))
                    {
                        var isfind = false;
                        // A reference to a sibling column of the same group becomes an offset from
                        // the current column. Example: in D(4) a reference to C(3) gives "[?1]".
                        if (cols != null)
                        {
                            foreach (var c in cols)
                            {
                                if (FormulaParser.IndexToLetter(c.OrderIndex) == colitem)
                                {
                                    colitem = GetRelativeCol(col.OrderIndex, c.OrderIndex).ToString();
                                    isfind = true;
                                    break;
                                }
                            }
                        }

                        if (!isfind)
                        {
                            // Other columns must exist. A reference to one with an identical
                            // extension list is marked so that AfterExtend can point it at the
                            // matching copy.
                            var realcol = Report.GetColumn(FormulaParser.LetterToIndex(colitem));
                            if (realcol == null)
                                throw new Exception("Formula Error");

                            // 如果列扩展标识一样允许，使用相对坐标
                            if (IsSameExtension(realcol.ColExtensionIIDList, col.ColExtensionIIDList))
                            {
                                // Wraps the letter in a char-190 pair; the marked letter is later
                                // looked up in AfterExtend's copy lists.
                                colitem = Convert.ToChar(190).ToString() + colitem + Convert.ToChar(190).ToString();
                            }
                            else
                            {
                                if (IsExtRowCol(realcol.InnerID))
                                    throw new Exception("Formula Error: " + formula);

                                // A non-extended column is referenced absolutely. An extended
                                // column with a different extension list throws instead.
                                colitem = GetAbsoluteRowCol(colitem);
                            }
                        }
                    }

                    // Writes the column part first and the row part after it.
                    f += colitem + rowitem;
                }
            }

            return f;
        }

        /// <summary>
        /// True only when both lists are non-null and hold the same IIDs in the same order.
        /// </summary>
        bool IsSameExtension(List<Guid> e1, List<Guid> e2)
        {
            if (e1 == null || e2 == null)
                return false;

            if (e1.Count != e2.Count)
                return false;

            for (int i = 0; i < e1.Count; i++)
            {
                if (!e1[i].Equals(e2[i]))
                    return false;
            }

            return true;
        }

        // 转化行公式
        string ConvertFromRowFormula(ReportRow row, ReportColumn col, List<ReportRow> rows, string formula, bool isradio)
        {
            // Without includeConst, numeric constants are not specially detected.
            return ConvertFromRowFormula(row, col, rows, formula, isradio, false);
        }
        string ConvertFromRowFormula(ReportRow row, ReportColumn col, List<ReportRow> rows, string formula, bool isradio, bool includeConst)
        {
            var fs = FormulaParser.SplitFormula(formula);

            var f = "";
            for (int i = 0; i < fs.Length; i++)
            {
                if (FormulaParser.IsOperaterSign(fs[i]))
                {
                    f += fs[i];
                }
                else
                {
                    // Encoded pieces pass through unless a column is given and the piece holds a
                    // "!" placeholder from the column pass, which still needs its row resolved.
                    if ((fs[i].Contains("[") || fs[i].Contains("@") || fs[i].Contains("<")) && !(col != null && fs[i].Contains("!")))
                    {
                        f += fs[i];
                        continue;
                    }

                    string colitem, rowitem;
                    var item = fs[i];
                    if (includeConst)
                    {
                        try
                        {
                            // A piece that parses as a decimal is kept as a constant; the failed
                            // parse is caught and the piece is handled as a reference.
                            Convert.ToDecimal(item);
                            f += item;
                            continue;
                        }
                        catch
                        {

                        }
                    }

                    // Takes the row number between the first pair of "!" and treats the piece as
                    // having no separate column part.
                    if (item.Contains("!"))
                    {
                        item = item.Substring(item.IndexOf("!") + 1);
                        item = item.Substring(0, item.IndexOf("!"));
                        colitem = "";
                        rowitem = item;
                    }
                    else
                    {
                        // For ratios the whole piece is the row item.
                        ExtractFormulaRowItem(item, out colitem, out rowitem, isradio);
                    }

                    // 列
                    if (!string.IsNullOrEmpty(colitem))
                    {
                        // A column reference in a row formula may target an extended column only
                        // when that column has exactly one extension and is either the current
                        // column or shares that single extension; every other case throws. It is
                        // then encoded as absolute "<X>".
                        var realcol = Report.GetColumn(FormulaParser.LetterToIndex(colitem));
                        if (realcol == null)
                            throw new Exception("Formula Error");

                        if (IsExtRowCol(realcol.InnerID))
                        {
                            // 列扩展，行扩展
                            if (realcol.ColExtensionIIDList != null && realcol.ColExtensionIIDList.Count == 1)
                            {
                                // 如果就在当前单元格
                                if (col.InnerID == realcol.InnerID)
                                {

                                }
                                else if (col.ColExtensionIIDList != null && col.ColExtensionIIDList.Count == 1 && realcol.ColExtensionIIDList[0] == col.ColExtensionIIDList[0])
                                {
                                    // 如果扩展标识一样
                                }
                                else
                                    throw new Exception("Formula Error: " + formula);
                            }
                            else
                                throw new Exception("Formula Error: " + formula);
                        }

                        colitem = GetAbsoluteRowCol(colitem);
                    }

                    // 行
                    if (!string.IsNullOrEmpty(rowitem))
                    {
                        var isfind = false;
                        // A row among the siblings becomes an offset from the current template
                        // row; any other row must be a non-extended row and is made absolute.
                        if (rows != null)
                        {
                            foreach (var r in rows)
                            {
                                if (r.OrderIndex.ToString() == rowitem)
                                {
                                    rowitem = GetRelativeRow(row.OrderIndex, r.OrderIndex).ToString();
                                    isfind = true;
                                    break;
                                }
                            }
                        }

                        if (!isfind && !string.IsNullOrEmpty(rowitem))
                        {
                            var realrow = Report.GetRow(Convert.ToInt32(rowitem));
                            if (realrow == null)
                                throw new Exception("Formula Error");

                            if (IsExtRowCol(realrow.InnerID))
                                throw new Exception("Formula Error: " + formula);

                            rowitem = GetAbsoluteRowCol(rowitem);
                        }
                    }


                    // 是否含有行的替换信息
                    if (fs[i].Contains("!"))
                    {
                        // Puts the resolved row back into the original piece, keeping its column
                        // part. Example: marked "C" followed by "!5!" becomes the marked "C"
                        // followed by "@?1$" when row 5 sits one row above.
                        rowitem = fs[i].Replace("!" + item + "!", rowitem);
                    }

                    f += colitem + rowitem;
                }

            }

            return f;
        }

        /// <summary>
        /// For ratios the whole term is treated as a row reference; otherwise FormulaParser splits
        /// it into column and row.
        /// </summary>
        void ExtractFormulaRowItem(string fmItem, out string colitem, out string rowitem, bool isradio)
        {
            colitem = "";
            rowitem = fmItem;

            if (isradio)
            {
                return;
            }

            FormulaParser.ExtractFormulaItemColAndRowItem(fmItem, out colitem, out rowitem);
        }

        // 得到扩展行
        ReportRow GetExtRow(CExtensionObj ext, ReportRow ro, string item)
        {
            string[] fs;
            // Makes a copy of the template row for one item, with a new InnerID. An empty item
            // returns the plain copy, used for totals.
            ReportRow row = ro.CloneNew(this);
            row.InnerID = Guid.NewGuid();
            row.IsExtended = true;

            // item为空代表合计
            if (!string.IsNullOrEmpty(item))
            {
                if (ext.ExtType == 0)
                {
                    fs = ro.BranchFilter.Split(',');
                    // The part after the first comma of the template's filter holds the item from
                    // an earlier level. If IsChildLocation rejects the pair, null is returned and
                    // the copy is skipped.
                    if (fs.Length > 1 && !FRPTService.IsChildLocation(item, fs[1]))
                        return null;
                }
                else
                {
                    fs = ro.DepartmentFilter.Split(',');
                    if (fs.Length > 1 && !FRPTService.IsChildDepartment(item, fs[1]))
                        return null;
                }

                if (ext.ExtType == 0)
                {
                    // Sets the filter to "prefix,item". DoExtend later keeps only the text after
                    // the first comma.
                    row.BranchFilter = fs[0] + "," + item;

                    // 扩展显示条件
                    if (ext.Additional)
                    {
                        // With Additional set, the item id and its looked-up name are appended to
                        // the view filters, without duplicates.
                        if (row.ViewFilter_Location == "")
                        {
                            row.ViewFilter_Location = item;
                        }
                        else if (!("," + row.ViewFilter_Location + ",").Contains("," + item + ","))
                        {
                            row.ViewFilter_Location += ("," + item);
                        }

                        var rowLocationName = FRPTService.GetLocationName(item);

                        if (row.ViewFilter_LocationName == "")
                        {
                            row.ViewFilter_LocationName = rowLocationName;
                        }
                        else if (!("," + row.ViewFilter_LocationName + ",").Contains("," + rowLocationName + ","))
                        {
                            row.ViewFilter_LocationName += ("," + rowLocationName);
                        }
                    }

                }
                else
                {
                    row.DepartmentFilter = fs[0] + "," + item;

                    // 扩展显示条件
                    if (ext.Additional)
                    {
                        if (row.ViewFilter_Department == "")
                        {
                            row.ViewFilter_Department = item;
                        }
                        else if (!("," + row.ViewFilter_Department + ",").Contains("," + item + ","))
                        {
                            row.ViewFilter_Department += ("," + item);
                        }

                        var deptName = FRPTService.GetDepartmentName(item);

                        if (row.ViewFilter_DepartmentName == "")
                        {
                            row.ViewFilter_DepartmentName = deptName;
                        }
                        else if (!("," + row.ViewFilter_DepartmentName + ",").Contains("," + deptName + ","))
                        {
                            row.ViewFilter_DepartmentName += ("," + deptName);
                        }
                    }
                }
            }

            return row;
        }

        ReportColumn GetExtColumn(CExtensionObj ext, ReportColumn cl, string item)
        {
            string[] fs;
            // Same scheme as GetExtRow for columns: a copy with a new InnerID, null when the item
            // does not fit the earlier item, and "prefix,item" filters.
            ReportColumn col = cl.CloneNew(this);
            col.InnerID = Guid.NewGuid();
            col.IsExtended = true;

            // item为空代表合计
            if (!string.IsNullOrEmpty(item))
            {
                if (ext.ExtType == 0)
                {
                    fs = cl.BranchFilter.Split(',');
                    if (fs.Length > 1 && !FRPTService.IsChildLocation(item, fs[1]))
                        return null;
                }
                else
                {
                    fs = cl.DepartmentFilter.Split(',');
                    if (fs.Length > 1 && !FRPTService.IsChildDepartment(item, fs[1]))
                        return null;
                }

                if (ext.ExtType == 0)
                {
                    col.BranchFilter = fs[0] + "," + item;

                    // 扩展显示条件
                    if (ext.Additional)
                    {
                        if (col.ViewFilter_Location == "")
                        {
                            col.ViewFilter_Location = item;
                        }
                        else if (!("," + col.ViewFilter_Location + ",").Contains("," + item + ","))
                        {
                            col.ViewFilter_Location += ("," + item);
                        }

                        var rowLocationName = FRPTService.GetLocationName(item);

                        if (col.ViewFilter_LocationName == "")
                        {
                            col.ViewFilter_LocationName = rowLocationName;
                        }
                        else if (!("," + col.ViewFilter_LocationName + ",").Contains("," + rowLocationName + ","))
                        {
                            col.ViewFilter_LocationName += ("," + rowLocationName);
                        }
                    }
                }
                else
                {
                    col.DepartmentFilter = fs[0] + "," + item;

                    // 扩展显示条件
                    if (ext.Additional)
                    {
                        if (col.ViewFilter_Department == "")
                        {
                            col.ViewFilter_Department = item;
                        }
                        else if (!("," + col.ViewFilter_Department + ",").Contains("," + item + ","))
                        {
                            col.ViewFilter_Department += ("," + item);
                        }

                        var deptName = FRPTService.GetDepartmentName(item);

                        if (col.ViewFilter_DepartmentName == "")
                        {
                            col.ViewFilter_DepartmentName = deptName;
                        }
                        else if (!("," + col.ViewFilter_DepartmentName + ",").Contains("," + deptName + ","))
                        {
                            col.ViewFilter_DepartmentName += ("," + deptName);
                        }
                    }

                }
            }

            return col;
        }

        /// <summary>
        /// Looks the id up among template rows and columns and reports whether the matching one has
        /// a non-empty extension list.
        /// </summary>
        bool IsExtRowCol(Guid innerID)
        {
            // 判断是否扩展行
            if (Report.Rows.Any(r => r.InnerID == innerID && r.RowExtensionIIDList != null && r.RowExtensionIIDList.Count > 0))
            {
                return true;
            }

            // 判断是否扩展列
            if (Report.Columns.Any(c => c.InnerID == innerID && c.ColExtensionIIDList != null && c.ColExtensionIIDList.Count > 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Also reports which kinds of extension (location for ExtType 0, department otherwise)
        /// apply to the template row or column with this id.
        /// </summary>
        bool IsExtRowCol(Guid innerID, out bool isExtDept, out bool isExtLoc)
        {
            isExtDept = false;
            isExtLoc = false;
            if (Report.ExtObjList == null || Report.ExtObjList.Count <= 0)
                return false;

            var col = Report.Columns.FirstOrDefault(c => c.InnerID == innerID);
            var row = Report.Rows.FirstOrDefault(r => r.InnerID == innerID);

            var List = new List<Guid>();
            if (col != null)
            {
                List.AddRange(col.ColExtensionIIDList);
            }
            if (row != null && row.RowExtensionIIDList != null)
            {
                List.AddRange(row.RowExtensionIIDList);
            }

            foreach (var iid in List)
            {
                var ext = Report.ExtObjList.FirstOrDefault(e => e.IID == iid);
                if (ext != null)
                {
                    if (ext.ExtType == 0)
                    {
                        isExtLoc = true;
                    }
                    else
                    {
                        isExtDept = true;
                    }
                }
            }

            // The result depends only on whether the id's IID list is non-empty, even if none of
            // its IIDs matches an extension object.
            return List.Count > 0;
        }

        /// <summary>
        /// 获取绝对(<行或列>)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        string GetAbsoluteRowCol(string str)
        {
            // Example: "C" becomes "<C>" and "12" becomes "<12>"; ConvertToFormula maps these to
            // the new positions.
            return "<" + str + ">";
        }

        /// <summary>
        /// 获取列的相对${baserc,destrc}表达式
        /// </summary>
        /// <param name="baserc"></param>
        /// <param name="destrc"></param>
        /// <returns></returns>
        string GetRelativeCol(int baserc, int destrc)
        {
            // Example: base 5 and destination 3 give "[?2]", while base 3 and destination 5 give
            // "[2]"; equal indexes give "[0]".
            if (destrc - baserc < 0)       // 往前的列
            {
                return "[?" + (baserc - destrc).ToString() + "]";
            }
            else    // 往后的列
            {
                return "[" + (destrc - baserc).ToString() + "]";
            }
        }

        /// <summary>
        /// 获取行的相对${baserc,destrc}表达式
        /// </summary>
        /// <param name="baserc"></param>
        /// <param name="destrc"></param>
        /// <returns></returns>
        string GetRelativeRow(int baserc, int destrc)
        {
            // Same as GetRelativeCol with row markers: base 5 and destination 3 give "@?2$", and
            // base 0 and destination -6 give "@?6$".
            if (destrc - baserc < 0)       // 往前的行
            {
                return "@?" + (baserc - destrc).ToString() + "$";
            }
            else    // 往后的行
            {
                return "@" + (destrc - baserc).ToString() + "$";
            }
        }
        #endregion
    }
}
