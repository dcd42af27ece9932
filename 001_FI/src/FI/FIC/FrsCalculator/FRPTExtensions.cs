/*
 * Extension helpers for report models. Extend expands a business-line report into its final rows
 * and columns. Other helpers find rows and columns, clone rows, columns and cells, and pick each
 * cell's formatting by falling back from cell to row or column to report. Another group pulls out
 * the formulas and the referenced row or column indexes that the calculation uses. Extend changes
 * the report in place and marks its ExtendParameter complete, so later calls, including the one
 * inside FormulaNotFilter, return at once. Cell settings held as integers treat a negative value
 * as "not set" and defer to the row, column or report, and a few small helpers set alignment and
 * classes on HTML table cells and rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.ServiceModel;
using System.Web.UI.WebControls;
using System;

using FI.FIC.Models.FRPT;

using FI.FIC.Contracts.DataObjects.FRS;


namespace FI.FIC.FrsCalculator
{
    static class FRPTExtensions
    {
        /// <summary>
        /// Only a BusinessLineReportInfo is expanded; any other report comes back unchanged. A
        /// fresh ExtendParameter replaces whatever Extends held, so nothing from an earlier
        /// unfinished attempt carries over. If InitExt returns false, Rows and Columns stay as they
        /// were and Completed stays false, so the next call tries again.
        /// </summary>
        public static Report Extend(this Report report)
        {
            if (!(report is BusinessLineReportInfo)) return report;
            BusinessLineReportInfo br = report as BusinessLineReportInfo;
            if (br.Extends != null && br.Extends.Completed) return report;
            // The same object is kept in br.Extends and in extpar, so the FRPTExtend steps and the
            // code below share its Columns, SrcColumns, Rows and SrcRows lists.
            ExtendParameter extpar = br.Extends = new ExtendParameter();
            FRPTExtend fe = new FRPTExtend { Report = br };
            if (fe.InitExt())
            {
                // The steps run in a fixed order: BeforeExtend, then ExtendColumns, then
                // ExtendRows, then AfterExtend, which receives the extended and source lists of
                // the shared parameter.
                fe.BeforeExtend();
                fe.ExtendColumns();
                fe.ExtendRows();
                fe.AfterExtend(extpar.Columns, extpar.SrcColumns, extpar.Rows, extpar.SrcRows);

                // The existing Columns and Rows collections are cleared and refilled rather than
                // replaced, so any holder of those collection objects sees the extended content.
                br.Columns.Clear();
                br.Columns.AddRange(extpar.Columns);
                br.Rows.Clear();
                br.Rows.AddRange(extpar.Rows);
                // Completed is set only after both lists are swapped in, so a report marked
                // complete always carries its extended layout.
                extpar.Completed = true;
            }
            return br;
        }

        /// <summary>
        /// Linear scan that returns the first row whose OrderIndex equals idx, or null if none
        /// matches.
        /// </summary>
        public static ReportRow GetRowByRowOrderIdx(this Report report, int idx)
        {
            foreach (ReportRow row in report.Rows)
            {
                if (row.OrderIndex == idx) return row;
            }
            return null;
        }

        /// <summary>
        /// Compares the text form of InnerID with the argument ignoring case, so the ID matches
        /// whether it is written in upper or lower case; returns null when nothing matches.
        /// </summary>
        public static ReportRow GetRowByRowInnerID(this Report report, string rowinnerid)
        {
            foreach (ReportRow row in report.Rows)
            {
                if (row.InnerID.ToString().Equals(rowinnerid, StringComparison.OrdinalIgnoreCase)) return row;
            }
            return null;
        }
        public static ReportColumn GetColByColInnerID(this Report report, string colinnerid)
        {
            foreach (ReportColumn column in report.Columns)
            {
                if (column.InnerID.ToString().Equals(colinnerid, StringComparison.OrdinalIgnoreCase)) return column;
            }
            return null;
        }

        /// <summary>
        /// Builds a new column with the same Owner and copies each listed setting. InnerID is not
        /// among the copied properties. AccountFilters entries are appended to the new column's own
        /// list, while Resources is assigned directly.
        /// </summary>
        public static ReportColumn CloneNew(this ReportColumn col, object o)
        {
            ReportColumn column = new ReportColumn(col.Owner)
            {
                BaseMonths = col.BaseMonths,
                BranchFilter = col.BranchFilter,
                ColumnType = col.ColumnType,
                DepartmentFilter = col.DepartmentFilter,
                Description = col.Description,
                DisplayFormat = col.DisplayFormat,
                Formula = col.Formula,
                LedgerID = col.LedgerID,
                OrderIndex = col.OrderIndex,
                Title = col.Title,
                Title1 = col.Title1,
                Title2 = col.Title2,
                Title3 = col.Title3,
                Visible = col.Visible,
                Width = col.Width,
                DecimalPoints = col.DecimalPoints,
                ViewFilter_Department = col.ViewFilter_Department,
                ViewFilter_DepartmentName = col.ViewFilter_DepartmentName,
                ViewFilter_DepartmentType = col.ViewFilter_DepartmentType,
                ViewFilter_Location = col.ViewFilter_Location,
                ViewFilter_LocationName = col.ViewFilter_LocationName,
                BaseMonthsTo = col.BaseMonthsTo,
                Bold = col.Bold,
                Alignment = col.Alignment,
                UnderLine = col.UnderLine,
                FontColor = col.FontColor,
                HeaderProperties1 = col.HeaderProperties1,
                HeaderProperties2 = col.HeaderProperties2,
                HeaderProperties3 = col.HeaderProperties3,
            };
            column.AccountFilters.AddRange(col.AccountFilters);
            column.Resources = col.Resources;
            return column;
        }

        /// <summary>
        /// Row counterpart of the column CloneNew: it copies the listed row settings to a new row
        /// with the same Owner, appends the AccountFilters entries and assigns Resources. InnerID
        /// is not copied.
        /// </summary>
        public static ReportRow CloneNew(this ReportRow row, object o)
        {
            ReportRow rr = new ReportRow(row.Owner)
            {
                Bold = row.Bold,
                BranchFilter = row.BranchFilter,
                ConstID = row.ConstID,
                DepartmentFilter = row.DepartmentFilter,
                Description = row.Description,
                DisplayFormat = row.DisplayFormat,
                Formula = row.Formula,
                Indent = row.Indent,
                Negative = row.Negative,
                OrderIndex = row.OrderIndex,
                Ratio = row.Ratio,
                RowType = row.RowType,
                ShowMoneySymbol = row.ShowMoneySymbol,
                Underling = row.Underling,
                ViewFilter_Department = row.ViewFilter_Department,
                ViewFilter_DepartmentName = row.ViewFilter_DepartmentName,
                ViewFilter_DepartmentType = row.ViewFilter_DepartmentType,
                ViewFilter_Location = row.ViewFilter_Location,
                ViewFilter_LocationName = row.ViewFilter_LocationName,
                Level = row.Level,
                Visible = row.Visible,
                HidenParentRow = row.HidenParentRow,
            };
            rr.AccountFilters.AddRange(row.AccountFilters);
            rr.Resources = row.Resources;
            return rr;
        }

        /// <summary>
        /// Makes a new cell with a fresh Guid InnerID attached to the given row and column, copying
        /// the source cell's content and formatting; the filter entries are appended to the new
        /// cell's list.
        /// </summary>
        public static ReportCell CopyToOtherReport(this ReportCell cell, ReportRow row, ReportColumn col)
        {
            ReportCell cell1 = new ReportCell()
            {
                InnerID = Guid.NewGuid(),
                Column = col,
                Row = row,

                DataType = cell.DataType,
                DisplayFormat = cell.DisplayFormat,
                DepartmentFilter = cell.DepartmentFilter,
                BranchFilter = cell.BranchFilter,
                Description = cell.Description,
                Formula = cell.Formula,
                ConstID = cell.ConstID,
                Negative = cell.Negative,
                DecimalPoints = cell.DecimalPoints,
                LeaveZeroBlank = cell.LeaveZeroBlank,
                Percentages = cell.Percentages,
                Bold = cell.Bold,
                UnderLine = cell.UnderLine,
                DisplayAsRed = cell.DisplayAsRed,                
                Resources = cell.Resources,
            };
            cell1.AccountFilters.AddRange(cell.AccountFilters);
            return cell1;
        }

        /// <summary>
        /// Passes start position 1, count -1 and the text compare method to FICUtility.Replace.
        /// </summary>
        public static string ReplaceAnycase(this string Expression, string Find, string Replacement)
        {
            return FICUtility.Replace(
                Expression, Find, Replacement, 1, -1, FICUtility.CompareMethod.Text);
        }

        public static void VerticalAlign(this HtmlTableCell td, string align)
        {
            td.VAlign = align;
        }

        /// <summary>
        /// Unlike VerticalAlign, which sets the VAlign attribute, this writes the CSS text-align
        /// style.
        /// </summary>
        public static void HorizontalAlign(this HtmlTableCell td, string align)
        {
            td.Style[HtmlTextWriterStyle.TextAlign] = align;
        }


        public static void CssClass(this HtmlTableCell td, string @class)
        {
            td.Attributes["class"] = @class;
        }

        /// <summary>
        /// The class text is joined on directly with no separator, so the caller must pass a
        /// leading space to keep it apart from classes already present.
        /// </summary>
        public static void AddCssClass(this HtmlTableCell td, string @class)
        {
            td.Attributes["class"] += @class;
        }

        public static void CssClass(this HtmlTableRow tr, string @class)
        {
            tr.Attributes["class"] = @class;
        }

        /// <summary>
        /// Returns a new list of the visible columns in their existing order; hiding a column later
        /// does not change a list already returned.
        /// </summary>
        public static List<ReportColumn> VisibleColumns(this Report report)
        {
            List<ReportColumn> list = new List<ReportColumn>();
            for (int i = 0; i < report.Columns.Count; i++)
            {
                if (report.Columns[i].Visible) list.Add(report.Columns[i]);
            }
            return list;
        }

        /// <summary>
        /// Strips a trailing lowercase "px" before parsing, so "120px" gives 120. "12.5px", "PX"
        /// suffixes, null, empty or any unparsable text all give 0.
        /// </summary>
        public static int ToInteger(this string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            if (str.EndsWith("px")) str = str.Substring(0, str.Length - 2);
            int iv;
            if (int.TryParse(str, out iv)) return iv;
            return 0;
        }

        /// <summary>
        /// LeaveZeroBlank has three states: negative inherits the report setting, 0 means show
        /// zeros, and any positive value means leave zero cells blank.
        /// </summary>
        public static bool LeaveZeroCellBlank(this ReportCell cell, Report report)
        {
            if (cell.LeaveZeroBlank < 0)
            {
                return report.LeaveZeroCellBlank;
            }
            else
            {
                return cell.LeaveZeroBlank > 0;
            }
        }

        /// <summary>
        /// 获取用于调用后台计算的公式
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string GetFormulaForCalc(this ReportCell cell)
        {
            // Only normal and warning rows are calculated; any other row type gets "". Ratio
            // columns build their formula from the row ratio or use the column formula. RM money
            // and RM FX columns always use the column formula. Formula, data and FX columns return
            // the cell's own formula only when the cell's DataType is CellFormula. Everything else
            // gives "".
            if ((cell.Row.RowType != RPTRowType.NormalRow) &&
                (cell.Row.RowType != RPTRowType.WarningRow))
                return "";

            if (cell.Column.ColumnType == RPTColumnType.RatioColumn)
                return GetRatioFormula(cell);
            else if ((cell.Column.ColumnType == RPTColumnType.RMMoneyColumn)
                || (cell.Column.ColumnType == RPTColumnType.RMFXColumn))
                return cell.Column.Formula;
            else if ((cell.Column.ColumnType == RPTColumnType.FormulaColumn)
                || (cell.Column.ColumnType == RPTColumnType.DataColumn)
                || (cell.Column.ColumnType == RPTColumnType.FXColumn)
                )
            {
                if (cell.DataType == RPTCellType.CellFormula)
                {
                    return cell.Formula;
                }
            }
            return "";
        }

        #region 比率
        /// <summary>
        /// 获取当前比率的表达式.
        /// 当行比率===="":使用列的比率.否则使用行的比率.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private static string GetRatioFormula(ReportCell cell)
        {
            // A non-empty row Ratio takes priority and is rewritten against the column the ratio
            // column refers to; an empty Ratio falls back to the column formula.
            if (cell.Row.Ratio != "")
                return GetRationFormula(cell, cell.Row.Ratio);
            else
                return cell.Column.Formula;
        }

        /// <summary>
        /// 获取比率形式.余额/1000
        /// 转换为*B2/1000,放在列"比率", 而"余额"为B
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        private static string GetRationFormula(ReportCell cell, string ratio)
        {
            // The column formula gives the referenced column index; a parse exception is treated
            // as index 0, and any index of 0 or less yields "". Each split token that is not an
            // operator sign gets the column letter put in front, and operator tokens are kept as
            // they are. For example, tokens 3, +, 7 with letter L give "L3+L7".
            if (ratio == "") return "";
            int idx;
            try
            {
                idx = FormulaParser.GetRatioColIndex(cell.Column.Formula);
            }
            catch (Exception)
            {
                idx = 0;
            }

            //不允许公式是"*20"-->因为这种公式意味着乘以第0列,
            //因为列的OrderIndex <=1
            if (idx <= 0) return "";
            string idxletter = FormulaParser.IndexToLetter(idx);

            string[] sp = FormulaParser.SplitFormula(ratio);
            string s = "";
            for (int i = 0; i < sp.Length; i++)
                if (!FormulaParser.IsOperaterSign(sp[i]))
                    s = s + idxletter + sp[i];
                else
                    s = s + sp[i];
            return s;
        }
        #endregion

        /// <summary>
        /// A null report gives false. A non-null report that is not a business-line report skips
        /// the loop and gives true. For a business-line report, Extend runs first so the cell set
        /// matches the expanded layout; the result is false as soon as any formula cell with a
        /// non-blank formula has a branch or department filter, and true otherwise.
        /// </summary>
        public static bool FormulaNotFilter(this Report report)
        {
            BusinessLineReportInfo br = (report as BusinessLineReportInfo);
            if (report != null)
            {
                Extend(br);
                if (br != null)
                    foreach (ReportCell cell in br.Cells.Values)
                    {
                        if (cell.IsFormulaCell && cell.Formula.Trim() != "") //公式列
                        {
                            if (cell.BranchFilter != "" || cell.DepartmentFilter != "")
                                return false;
                        }
                    }
                return true;
            }
            else return false;
        }

        public static string FormulaRowsString(this ReportRow row)
        {
            return GetFormulaRowsString(row);
        }

        /// <summary>
        /// Splits the row formula and keeps each distinct trimmed token once. Only tokens that
        /// parse as integers remain, joined with "|". For example, split tokens 3, +, 5, +, 3 give
        /// "3|5"; a blank formula gives "".
        /// </summary>
        private static string GetFormulaRowsString(ReportRow row)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (row.Formula.Trim() == "") return "";
            foreach (string f in FormulaParser.SplitFormula(row.Formula))
            {
                if (!d.ContainsKey(f.Trim()))
                    d.Add(f.Trim(), f);
            }
            string retstr = "";
            foreach (var kv in d)
            {
                int idx = 0;
                if (int.TryParse(kv.Key, out idx))
                {
                    if (retstr == "") retstr = kv.Key;
                    else retstr = retstr + "|" + kv.Key;
                }
            }
            return retstr;
        }

        public static IEnumerable<int> FormulaRows(this ReportRow row)
        {
            return GetFormulaRowsInt(row);
        }

        /// <summary>
        /// An empty string from GetFormulaRowsString splits into one empty element; Convert.ToInt32
        /// throws on it, and the catch turns that into an empty array. Values of 0 or less, such as
        /// -2, which int.TryParse accepted, are dropped here.
        /// </summary>
        private static int[] GetFormulaRowsInt(ReportRow row)
        {
            string[] strs = GetFormulaRowsString(row).Split('|');
            List<int> l = new List<int>();

            foreach (string s in strs)
            {
                try
                {
                    int i = Convert.ToInt32(s);
                    if (i > 0) l.Add(i);
                }
                catch (Exception)
                {
                }
            }
            return l.ToArray();
        }

        /// <summary>
        /// Uses the cell's DecimalPoints when it is 0 or more; otherwise the column's, and failing
        /// that the report's Digits.
        /// </summary>
        public static int Digits(this ReportCell cell, Report report)
        {
            if (cell.DecimalPoints >= 0) return cell.DecimalPoints;
            return Digits(cell.Column, report);
        }

        /// <summary>
        /// A cell Bold of 0 or more decides on its own, with positive meaning bold. Otherwise a
        /// bold row wins, and a non-bold row still falls through to the column, where a positive
        /// value means bold.
        /// </summary>
        public static bool Bold(this ReportCell cell, Report report)
        {
            if (cell.Bold >= 0) return cell.Bold > 0;
            if (cell.Row.Bold) return cell.Row.Bold;
            return cell.Column.Bold > 0;
        }

        public static bool Percentages(this ReportCell cell, Report report)
        {
            return cell.Percentages > 0;
        }

        public static string FontColor(this ReportCell cell, Report report)
        {
            return cell.Column.FontColor;
        }

        /// <summary>
        /// Header index 0, 1 and 2 map to the first, second and third header font colours; any
        /// other index gives "".
        /// </summary>
        public static string HeaderFontColor(this ReportCell cell, Report report, int idx)
        {
            string fc = "";
            switch(idx)
            {
                case 0:
                    {
                        fc=  cell.Column.Header1FontColor;
                        break;
                    }
                case 1:
                    {
                        fc=  cell.Column.Header2FontColor;
                        break;
                    }
                case 2:
                    {
                        fc=  cell.Column.Header3FontColor;
                        break;
                    }
            }
            return fc;

        }

        public static bool DisplayAsRed(this ReportCell cell, Report report)
        {
            return cell.DisplayAsRed > 0;
        }

        /// <summary>
        /// A cell UnderLine of 0 or more decides, and 0 converts to no underline through the
        /// default case. Otherwise the row's underline is used unless it is NoUnderline, and then
        /// the column value is converted.
        /// </summary>
        public static RPTUnderlineType UnderLine(this ReportCell cell, Report report)
        {
            if (cell.UnderLine >= 0) return ConvertUnderLineToRowUnderLine(cell.UnderLine);
            if (cell.Row.Underling != RPTUnderlineType.NoUnderline)
                return cell.Row.Underling;
            return ConvertUnderLineToRowUnderLine(cell.Column.UnderLine);
        }

        /// <summary>
        /// The header setting counts only when it is above 0, so 0 and -1 both fall back. The
        /// fallback is the same cell, row, column chain as UnderLine; an index outside 0 to 2 goes
        /// straight to that chain.
        /// </summary>
        public static RPTUnderlineType HeaderUnderLine(this ReportCell cell, Report report, int headeridx)
        {
            int underline = -1;
            switch (headeridx)
            {
                case 0:
                    underline = cell.Column.Header1UnderLine;
                    break;
                case 1:
                    underline = cell.Column.Header2UnderLine;
                    break;
                case 2:
                    underline = cell.Column.Header3UnderLine;
                    break;
            }
            if (underline > 0) return ConvertUnderLineToRowUnderLine(underline);
            if (cell.UnderLine >= 0) return ConvertUnderLineToRowUnderLine(cell.UnderLine);
            if (cell.Row.Underling != RPTUnderlineType.NoUnderline)
                return cell.Row.Underling;
            return ConvertUnderLineToRowUnderLine(cell.Column.UnderLine);
        }
        /// <summary>
        /// Maps stored integers to underline types: 1 is solid, 2 is double, and -1, 0 or any other
        /// value gives no underline.
        /// </summary>
        public static RPTUnderlineType ConvertUnderLineToRowUnderLine(int underline)
        {
            switch (underline)
            {
                case -1:// "则不设定";
                    return RPTUnderlineType.NoUnderline;
                case 1: //"实线";
                    return RPTUnderlineType.SolidLine;
                case 2: //"双线";
                    return RPTUnderlineType.DoubleLine;
                default:
                    return RPTUnderlineType.NoUnderline;
            }
        }



        public static int Digits(this ReportColumn column, Report report)
        {
            if (column.DecimalPoints >= 0) return column.DecimalPoints;
            return report.Digits;
        }


        /// <summary>
        /// Returns the OrderIndex of the first description column in list order, not its position
        /// in Columns; -1 when the report has none.
        /// </summary>
        public static int GetFirstDescriptionColIdx(this Report report)
        {
            for (int i = 0; i < report.Columns.Count; i++)
            {
                if (report.Columns[i].ColumnType == RPTColumnType.DescColumn)
                {
                    return report.Columns[i].OrderIndex;
                }
            }
            return -1;
        }

        public static int[] FormulaCols(this ReportColumn column)
        {
            return GetFormulaCols(column);
        }

        /// <summary>
        /// Each split token passes through ExtractColFormulaParam, and only referenced indexes
        /// above 0 are kept, once each. The SortedDictionary orders them, so tokens referring to 4,
        /// 2 and 4 give [2, 4]. A blank formula gives an empty array.
        /// </summary>
        private static int[] GetFormulaCols(ReportColumn column)
        {
            SortedDictionary<int, int> d = new SortedDictionary<int, int>();
            if (column.Formula.Trim() == "") return new int[0];
            foreach (string f in FormulaParser.SplitFormula(column.Formula))
            {
                int rowIdx, baseMonth;
                decimal ratio;
                FormulaParser.ExtractColFormulaParam(f, out rowIdx, out baseMonth, out ratio);
                if (rowIdx > 0 && !d.ContainsKey(rowIdx))
                    d.Add(rowIdx, rowIdx);
            }
            List<int> l = new List<int>();
            foreach (KeyValuePair<int, int> kv in d)
                l.Add(kv.Key);
            return l.ToArray();
        }
    }
}
