/*
 * Renders regular report cells as HTML and prepares them for drill-down. For account and summary
 * rows in value-type columns, SetCellLink writes identifying attributes onto the cell:
 * calculation, report, row, column, period, value and ledger. When a link is wanted, it also marks
 * the cell clickable and picks a client-side handler by row and column type.
 * CreateSummaryValueDetailReport builds a detail table for one summary cell. That table holds the
 * first header row and the rows named in the cell's formula, with every value column except the
 * chosen one hidden. DoCellInnerIDInfo follows row formulas recursively to find the account cells
 * a cell is built from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    internal class RegularRender : ReportRender
    {
        public RegularRender(Report rpt, FICUserInfo user, bool extend)
            : base(rpt, user, extend)
        {
        }

        /// <summary>
        /// Passes empty department and location filters, so ADLDEPT and ADLLOC are written as empty
        /// strings.
        /// </summary>
        protected override void SetCellLink(HtmlTableCell cell, ReportRow row, ReportColumn col, bool haslink)
        {
            SetCellLink(cell, row, col, string.Empty, string.Empty, haslink);
        }

        /// <summary>
        /// Only AccountRow and ActArow rows in carton, value, second value or Kvp columns get
        /// attributes. Hidden cells return without touching the cell, and so do zero-looking cells
        /// when the license does not allow drilling to zero.
        /// </summary>
        private void SetCellLink(HtmlTableCell cell, ReportRow row, ReportColumn col, string adldepts, string adllocs, bool haslink)
        {
            // 汇总的报表行
            if (row.RowType != RPTRowType.AccountRow && row.RowType != RPTRowType.ActArow) return;

            // 不是计算列
            if (col.ColumnType != RPTColumnType.CartonColumn
                && col.ColumnType != RPTColumnType.ValueColumn
                && col.ColumnType != RPTColumnType.ValueColumn_B2
                && col.ColumnType != RPTColumnType.KvpColumn
                )
                return;

            decimal dvalue = GetCellValue(row.OrderIndex, col.OrderIndex);

            if (!col.Visible || !row.Visible)
                return;

            bool haszero;
            // The formatted text is passed along with the decimal so ValueHasZero can judge zero
            // from both the stored and the displayed value.
            string strValue = GetCellFormatedValue(row.OrderIndex, col.OrderIndex);
            haszero = ValueHasZero(dvalue, strValue);
            if (haszero && !FRSLicense.ReportDrillDownToZero)
                return;
            {
                string txtfrom, txtto;
                txtfrom = string.Empty;
                txtto = string.Empty;

                GetColDate(col, out txtfrom, out txtto);

                // SumRows carries the row numbers from the row's formula; together with the ids
                // below, the attributes let the clicked element identify its cell, period and
                // ledger.
                cell.Attributes.Add("SumRows", row.FormulaRowsString());
                cell.Attributes.Add("CalcID", CalcID.ToString());
                cell.Attributes.Add("RptID", Report.InnerID.ToString());
                cell.Attributes.Add("RowID", row.OrderIndex.ToString());
                cell.Attributes.Add("ColID", col.OrderIndex.ToString());

                cell.Attributes.Add("CellFromYM", txtfrom);
                cell.Attributes.Add("CellToYM", txtto);
                cell.Attributes.Add("CellValue", dvalue.ToString());
                cell.Attributes.Add("LedgerID", col.LedgerID.ToString());

                // ValueType holds the numeric value of the column type enum, not its name.
                cell.Attributes.Add("ValueType", ((int)col.ColumnType).ToString());

                cell.Attributes.Add("ADLDEPT", adldepts);
                cell.Attributes.Add("ADLLOC", adllocs);

                // Attributes are written even when haslink is false; only the pointer cursor, the
                // drill_cell class and onclick depend on it.
                if (haslink)
                {
                    cell.Style["cursor"] = "pointer";
                    // With a money symbol the value sits in the cell's inner markup, so the class
                    // is injected by replacing an empty class='' there; if no such text exists the
                    // replace changes nothing. Otherwise the class is appended to the cell itself.
                    if (row.ShowMoneySymbol)
                        cell.InnerHtml = cell.InnerHtml.Replace("class=''", "class='drill_cell'");
                    else
                        cell.Attributes["class"] += " drill_cell";
                    // Summary rows get DrillSumValueDetail. On account rows, Kvp columns get
                    // DrillColSumValueDetail and the other value columns get DrillValueDetail.
                    if (row.RowType == RPTRowType.ActArow)
                        //合计行
                        cell.Attributes.Add("onclick", "DrillSumValueDetail(this);");
                    else
                    {
                        if (col.ColumnType == RPTColumnType.KvpColumn)
                        {
                            //横向合计列
                            cell.Attributes.Add("onclick", "DrillColSumValueDetail(this);");
                        }
                        else {
                            cell.Attributes.Add("onclick", "DrillValueDetail(this);");
                        }
                        //非合计行
                        
                    }
                }
            }
        }
        /// <summary>
        /// Only comment and month-description columns on account, summary or filter rows reach
        /// SetDescription; every other combination leaves the cell unchanged.
        /// </summary>
        protected override void SetSpecialDescCell(HtmlTableCell cell, ReportRow row, ReportColumn col)
        {
            // 注释
            if (row.RowType != RPTRowType.AccountRow
                && row.RowType != RPTRowType.ActArow
                && row.RowType != RPTRowType.FilterRow)
                return;
            if (col.ColumnType != RPTColumnType.CommentColumn
                && col.ColumnType != RPTColumnType.MonthDescColumn)
                return;

            SetDescription(cell, row, col);
        }


        /// <summary>
        /// Builds the table for drilling into one summary cell; rowid and colid are the order
        /// indexes of that cell.
        /// </summary>
        public override void CreateSummaryValueDetailReport(ref HtmlTable rptTable, int rowid, int colid, string adldept, string adlloc)
        {
            // The break stops after the first header row, so at most one header is rendered.
            foreach (var rw in Report.Rows)
            {
                if (rw.RowType == RPTRowType.HeaderRow)
                {
                    CreateReportHeaderRow(ref rptTable, rw, false, false);
                    break;
                }
            }

            // The rows referenced by the clicked row's formula become the body rows; the row
            // returned by GetRow(rowid) is used without a null check.
            IEnumerable<int> sumrows = Report.GetRow(rowid).FormulaRows();

            List<string> deptnames = new List<string>();
            List<DataTable> deptscb = new List<DataTable>();
            List<DataTable> locscb = new List<DataTable>();


            // Department names and trees are gathered in the order of Departments, and location
            // trees in the order of Locations, then handed to every CreateTableRow call.
            foreach (var mgr in Departments)
            {
                deptnames.Add(
                    FRPTService.GetDepartmentName(
                    FRPTService.GetDeptTypeIDByDept(mgr)
                    )
                    );
                deptscb.Add(FRPTService.GetDepartmentsTreeData(mgr));
            }

            foreach (var mgr in Locations)
            {
                locscb.Add(FRPTService.GetLocationsTreeData(mgr));
            }

            // One flag per report column, shared by reference across all CreateTableRow calls for
            // this table.
            bool[] filterStatus = new bool[Report.Columns.Count];

            // Formula row ids that resolve to no row are skipped.
            foreach (int rwid in sumrows)
            {
                ReportRow rw = Report.GetRow(rwid);
                if (rw != null)
                {
                    CreateTableRow(ref rptTable, rw, true, true, deptnames, deptscb, locscb, false, ref filterStatus);
                }
            }

            int rowid4selected = 0;
            DealUnderlingAndBlank(rptTable, 0, ref rowid4selected, false, new List<HideRow>(), new Dictionary<int, int>());


            // The Guid text is stored without hyphens and in upper case.
            var jid = CalcID.ToString().Replace("-", "");
            rptTable.Attributes.Add("CalcRptID", jid.ToUpper());

            // Each rendered cell at position ci is matched to the ci-th visible report column.
            // Every value-like column other than the one at colid is hidden with both display:none
            // and visibility:hidden, so only non-value columns and the drilled column stay shown.
            foreach (HtmlTableRow rw in rptTable.Rows)
            {
                for (int ci = 0; ci < rw.Cells.Count; ci++)
                {
                    ReportColumn col = Report.VisibleColumns()[ci];
                    if (col.ColumnType == RPTColumnType.ValueColumn
                        || col.ColumnType == RPTColumnType.KvpColumn
                        || col.ColumnType == RPTColumnType.CartonColumn
                        || col.ColumnType == RPTColumnType.HasPreColumn
                        || col.ColumnType == RPTColumnType.ValueColumn_B2
                        || col.ColumnType == RPTColumnType.ValueColumn_LastYear)
                    {
                        if (Report.GetColumn(colid) != col)
                        {
                            rw.Cells[ci].Style.Add("display", "none");
                            rw.Cells[ci].Style.Add("visibility", "hidden");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An unknown row or column gives an empty array, and an account cell returns itself. A
        /// formula cell splits its row formula and reads each operand as a row order index,
        /// skipping its own row and unknown rows. It adds account cells directly and recurses into
        /// formula cells in the same column; any other cell gives an empty array.
        /// </summary>
        protected override CellInnerIDInfo[] DoCellInnerIDInfo(Guid rowinnerid, Guid colinnerid, List<int> callstack)
        {
            ReportRow row = Report.GetRowByRowInnerID( rowinnerid.ToString() );
            if (row == null)
                return new CellInnerIDInfo[] { };

            ReportColumn col = Report.GetColByColInnerID(colinnerid.ToString());
            if (col == null)
                return new CellInnerIDInfo[] { };

            // callstack is shared through the whole recursion and gains one entry per call, so it
            // counts total calls, not depth. After 5000 calls every further call returns empty,
            // which ends cycles between formula rows but can leave the result partial.
            callstack.Add(1); 
            if (callstack.Count > 5000)
            {
                return new CellInnerIDInfo[] { };
            }

            if (Report.IsAccountCell(row.OrderIndex, col.OrderIndex))
            {
                CellInnerIDInfo idf = new CellInnerIDInfo();
                idf.RptInnerID = Report.InnerID;
                idf.ColInnerID = col.InnerID;
                idf.RowInnerID = row.InnerID;
                return new CellInnerIDInfo[] { idf };
            }
            else if (Report.IsFormulaCell(row.OrderIndex, col.OrderIndex))
            {
                string formula = row.Formula.Trim();
                if (string.IsNullOrEmpty(formula)) return new CellInnerIDInfo[] { };
                List<CellInnerIDInfo> elements = new List<CellInnerIDInfo>();
                string[] fs = FormulaParser.SplitFormula(formula);
                for (int fi = 0; fi < fs.Length; fi++)
                {
                    if (!FormulaParser.IsOperaterSign(fs[fi]))
                    {
                        int formulaRowIdx = FormulaParser.ConvertRowFomulaRowIdxToInt(fs[fi]);
                        ReportRow frw = Report.GetRowByRowOrderIdx(formulaRowIdx);
                        // Comparing OrderIndex stops a row from expanding a reference to itself.
                        if ((frw != null) && (frw.OrderIndex != row.OrderIndex))
                        {
                            if (Report.IsAccountCell(frw.OrderIndex, col.OrderIndex))
                            {
                                elements.Add(new CellInnerIDInfo(Report.InnerID, frw.InnerID, col.InnerID));
                            }
                            else if (Report.IsFormulaCell(frw.OrderIndex, col.OrderIndex))
                            {
                                foreach (var cidf in DoCellInnerIDInfo(frw.InnerID, col.InnerID, callstack))
                                {
                                    elements.Add(cidf);
                                }
                            }
                        }
                    }
                }
                return elements.ToArray();
            }
            return new CellInnerIDInfo[]{};
        }


        /// <summary>
        /// Empty override: this renderer applies no extra cell properties.
        /// </summary>
        protected override void SetCellProperties(HtmlTableCell cell, ReportRow row, ReportColumn col)
        {
        }
    }
}
