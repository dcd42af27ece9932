/*
 * Renders the cells of a business-line financial report as HTML and adds drill-down links to them.
 * The SetCellLink override picks which cells qualify and builds department and branch filter
 * strings, then hands them to a private overload that writes the data attributes and the onclick
 * handler. CreateSummaryValueDetailReport rebuilds a table that lists each operand of a formula
 * cell. Its linked rows go back through the same private overload, so operands can be drilled into
 * again. DoCellInnerIDInfo follows formula references recursively down to account cells, sharing
 * one call-count list across the whole walk. SetCellProperties sets underline and bold styling,
 * which differs for total rows.
 */
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;

namespace FI.FIC.FrsCalculator
{
    internal class BusinessLineRender : ReportRender
    {
        public BusinessLineRender(FI.FIC.Models.FRPT.Report rpt, FICUserInfo user, bool extend) : base(rpt, user, extend)
        {
        }

        /// <summary>
        /// Casts the base report, so this renderer only works when it was built with a
        /// BusinessLineReportInfo; any other report type throws InvalidCastException the first time
        /// this property is read.
        /// </summary>
        protected FI.FIC.Models.FRPT.BusinessLineReportInfo Report
        {
            get
            {
                return (FI.FIC.Models.FRPT.BusinessLineReportInfo)this._Report;
            }
        }

        /// <summary>
        /// A cell gets a link only when its row is normal or special, its column is a ledger,
        /// ledger-delta, analysis or summary column that is displayed, and the cell is an account
        /// or formula cell. Every other cell returns here unchanged.
        /// </summary>
        protected override void SetCellLink(HtmlTableCell cell, ReportRow row, ReportColumn col, bool haslink)
        {
            if (row.RowType != RPTRowType.Normal && row.RowType != RPTRowType.Special)
            { return; }
            if (col.ColumnType != RPTColumnType.Ledger && col.ColumnType != RPTColumnType.LedgerDelta && col.ColumnType != RPTColumnType.Analysis && col.ColumnType != RPTColumnType.Summary) return;
            if (col.DisplayFormat == RPTDigitalFormat.NoDisplay) return;
            ReportCell rCell = this.Report.GetCell(row, col);
            if (!rCell.IsFormulaCell && !rCell.IsAccountCell)
                return;
            if (rCell.IsAccountCell)
            {
                // Account cells pass only the column's own filters; the overload below adds the
                // column filter again.
                SetCellLink(cell, row, col, col.DepartmentFilter, col.BranchFilter, haslink);
                return;
            }

            // Formula cells join their own filter, a separator built from character code 200, and
            // the column filter; the overload later turns each separator into an underscore.
            char sp = Convert.ToChar(200);
            SetCellLink(cell, row, col, string.Concat(rCell.DepartmentFilter, sp.ToString(), col.DepartmentFilter), string.Concat(rCell.BranchFilter, sp.ToString(), col.BranchFilter), haslink);
        }

        /// <summary>
        /// Repeats the row, column and cell checks because it is also called directly for operand
        /// rows of the formula detail table, where the cell has not been through the public
        /// override.
        /// </summary>
        private void SetCellLink(HtmlTableCell cell, ReportRow row, ReportColumn col, string adldepts, string adllocs, bool haslink)
        {
            if (row.RowType != RPTRowType.Normal && row.RowType != RPTRowType.Special)
            { return; }
            if (col.ColumnType != RPTColumnType.Ledger && col.ColumnType != RPTColumnType.LedgerDelta && col.ColumnType != RPTColumnType.Analysis && col.ColumnType != RPTColumnType.Summary) return;
            if (col.DisplayFormat == RPTDigitalFormat.NoDisplay) return;
            ReportCell rCell = this.Report.GetCell(row, col);
            if (!rCell.IsFormulaCell && !rCell.IsAccountCell)
                return;
            // The value is read before the visibility check, but a hidden row or column still gets
            // no attributes or link.
            decimal cValue = GetCellValue(row.OrderIndex, col.OrderIndex);

            if (!col.Visible || !row.Visible)
                return;
            bool bHasZero;
            string cellText = this.GetCellFormatedValue(row.OrderIndex, col.OrderIndex);
            bHasZero = this.ValueHasZero(cValue, cellText);
            // A cell that ValueHasZero judges as zero is linked only when the license allows
            // drilling down to zero values.
            if (bHasZero && !FRSLicense.ReportDrillDownToZero)
                return;
            string cellFromYM = RptDateConvert.ConvertYMString(this.FromYear, this.FromMonth);
            string cellToYM = RptDateConvert.ConvertYMString(this.ToYear, this.ToMonth);
            string colfromym, coltoym;
            colfromym = "";
            coltoym = "";
            // The column's own period, not the report-wide From/To period, is what goes into
            // CellFromYM and CellToYM.
            this.GetColDate(col, out colfromym, out coltoym);

            // The onclick handlers receive the cell element itself, so these attributes carry the
            // row, column, period, value, ledger and column type for the drill request.
            cell.Attributes.Add("SumRows", row.FormulaRowsString());
            cell.Attributes.Add("CalcID", this.CalcID.ToString());
            cell.Attributes.Add("RptID", this.Report.InnerID.ToString());
            cell.Attributes.Add("RowID", row.OrderIndex.ToString());
            cell.Attributes.Add("ColID", col.OrderIndex.ToString());
            cell.Attributes.Add("CellFromYM", colfromym);
            cell.Attributes.Add("CellToYM", coltoym);
            cell.Attributes.Add("CellValue", cValue.ToString());
            cell.Attributes.Add("LedgerID", col.LedgerID.ToString());
            cell.Attributes.Add("ValueType", ((int)col.ColumnType).ToString());
            // Example: with adldepts "R" + separator + "D1" and column filter "D1", this gives "R"
            // + separator + "D1_D1", and the replace below turns it into "R_D1_D1".
            string adldept = adldepts + "_" + col.DepartmentFilter;
            string adlloc = adllocs + "_" + col.BranchFilter;
            adldept = adldept.Replace(Convert.ToChar(200), '_');
            adlloc = adlloc.Replace(Convert.ToChar(200), '_');
            if (rCell.IsAccountCell)
            {
                cell.Attributes.Add("ADLDEPT", adldept);
                cell.Attributes.Add("ADLLOC", adlloc);
            }
            else
            {
                if (col.ColumnType == RPTColumnType.Summary)
                {
                    cell.Attributes.Add("ADLDEPT", adldept);
                    cell.Attributes.Add("ADLLOC", adlloc);
                }
                else
                {
                    cell.Attributes.Add("ADLDEPT", adldept);
                    cell.Attributes.Add("ADLLOC", adlloc);
                }

            }
            // Without haslink, the attributes are still written but the cell gets no pointer
            // cursor, no drill_cell class and no onclick.
            if (haslink)
            {
                cell.Style["cursor"] = "pointer";
                // When a money symbol is shown, the cell's inner HTML holds an element with an
                // empty class, and that element is given the drill class (plus bold when the row
                // is bold). Otherwise the class goes on the table cell itself.
                if (row.ShowMoneySymbol)
                {
                    if (row.Bold)
                    {
                        cell.InnerHtml = cell.InnerHtml.Replace("class=''", "class='drill_cell' style ='font-weight: bold;'");
                    }
                    else
                    {
                        cell.InnerHtml = cell.InnerHtml.Replace("class=''", "class='drill_cell'");
                    }

                }
                else
                {
                    cell.Attributes["class"] += " drill_cell";
                }
                //如果是会计科目单元格，则弹出科目明细；否则弹出汇总值明细
                if (rCell.IsAccountCell)
                {
                    cell.Attributes.Add("onclick", "DrillValueDetail(this);");
                }
                else
                {
                    if (col.ColumnType == RPTColumnType.Summary)
                    {
                        cell.Attributes.Add("onclick", "DrillSumValueDetail(this);");
                    }
                    else
                    {
                        cell.Attributes.Add("onclick", "DrillSumValueDetail(this);");
                    }
                }
            }
        }
        /// <summary>
        /// Only description or left-description columns of normal or special rows are passed to
        /// SetDescription, and only when the cell is flagged as a department or location
        /// description cell.
        /// </summary>
        protected override void SetSpecialDescCell(HtmlTableCell cell, ReportRow row, ReportColumn col)
        {
            if (row.RowType != RPTRowType.Normal && row.RowType != RPTRowType.Special)
            { return; }
            if (col.ColumnType != RPTColumnType.Description && col.ColumnType != RPTColumnType.LeftDescription) return;

            ReportCell rcell = this.Report.GetCell(row, col);
            if (!rcell.IsDelOrLocDescriptionCell) return;
            this.SetDescription(cell, row, col);
        }

        /// <summary>
        /// The table reference is passed on as a plain argument, because the helper only changes
        /// the table's rows and attributes and never replaces it.
        /// </summary>
        public override void CreateSummaryValueDetailReport(ref HtmlTable rptTable, int rowid, int colid, string adldept, string adlloc)
        {
            this.CreateFormulaDrillDownDetailReport(rptTable, rowid, colid, adldept, adlloc);
        }
        /// <summary>
        /// Clears the table, adds a bold two-cell header row, then adds one row for each parameter
        /// that FormulaParser returns for the cell's calculation formula.
        /// </summary>
        private void CreateFormulaDrillDownDetailReport(HtmlTable rptTable, int rowid, int colid, string adldept, string adlloc)
        {
            rptTable.Rows.Clear();
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            cell.InnerHtml = FRPTLanguage.GetResource(LGId, "DD023");
            cell.HorizontalAlign(ALIGN_RIGHT);
            cell.Style["font-weight"] = "bold";
            row.Cells.Add(cell);
            cell = new HtmlTableCell();
            cell.InnerHtml = FRPTLanguage.GetResource(LGId, "DD007");
            cell.HorizontalAlign(ALIGN_RIGHT);
            cell.Style["font-weight"] = "bold";
            row.Cells.Add(cell);
            rptTable.Rows.Add(row);
            ReportCell rb = this.Report.GetCell(rowid, colid);
            foreach (FormulaParamInfo pi in FormulaParser.ParseFormulaCells(rb.GetFormulaForCalc()))
            {
                // A constant operand is shown as a fixed, unlinked value under a generic
                // description resource.
                if (!pi.IsFormula)
                {
                    string cDesc = FRPTLanguage.GetResource(LGId, "DD024");
                    string cellValue = null;
                    // Example: -1234.5 with Digits 2 gives "(1,234.50)" in a culture that uses
                    // comma grouping. Positive values get a hidden ")" so their digits line up
                    // with the negative ones.
                    if (pi.Value < 0)
                        cellValue = "(" + pi.Value.ToString("n" + Report.Digits) + ")";
                    else
                        cellValue = pi.Value.ToString("n" + Report.Digits) + "<span style='visibility:hidden;'>)</span>";
                    AddFormulaDrillDownDetailReportRow(rptTable, cDesc, rb, adldept, adlloc, false, cellValue);
                }
                else
                {
                    // A row or column index of zero or less means the operand refers to the
                    // current row or column of the drilled cell.
                    int ri = pi.RowIndex;
                    if (ri <= 0)
                        ri = rowid;
                    int ci = pi.ColumnIndex;
                    if (ci <= 0)
                        ci = colid;
                    ReportCell rCell = this.Report.GetCell(ri, ci);
                    // The label is the operand row's description followed by its column's
                    // lowest-level title, with any leading marker character removed.
                    AddFormulaDrillDownDetailReportRow(rptTable, rCell.Row.Description + ": " + this.RemoveColumnTitlePreChar(this.GetColumnTitle(rCell.Column, rCell.Column.LowestLevelTitleIndex)), rCell, adldept, adlloc, true, null);
                }

            }
            // The calculation ID is written with hyphens removed and in upper case so the client
            // can tie the table to the calculation.
            string id = this.CalcID.ToString().Replace("-", "");
            rptTable.Attributes.Add("CalcRptID", id.ToUpper());
        }

        /// <summary>
        /// Adds one two-column row. When fixedValue is set it is shown as is; otherwise the cell's
        /// computed value is shown and, if IsLink is true, the cell is made drillable.
        /// </summary>
        private void AddFormulaDrillDownDetailReportRow(HtmlTable rptTable, string description, ReportCell cell, string adldepts, string adllocs, bool IsLink, string fixedValue)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell2 = new HtmlTableCell();
            cell2.InnerHtml = HttpUtility.HtmlEncode(description);
            cell2.HorizontalAlign(ALIGN_RIGHT);
            cell2.Width = "300";
            row.Cells.Add(cell2);
            cell2 = new HtmlTableCell();
            if (fixedValue != null)
            {
                cell2.InnerHtml = fixedValue;
            }
            else
            {
                string sumRows;
                string cellsubwhere;
                decimal cValue = GetCellValue(cell.Row.OrderIndex, cell.Column.OrderIndex, out sumRows, out cellsubwhere);
                // With LeaveZeroCellBlank set, a zero value leaves the value column empty, but the
                // link step below still runs.
                if (!this.Report.LeaveZeroCellBlank || cValue != 0)
                {
                    cell2.InnerHtml = this.GetCellFormatedValue(cell.Row.OrderIndex, cell.Column.OrderIndex);
                }
                char sp = Convert.ToChar(200);
                if (IsLink)
                {
                    // The operand's own filters are put in front of the ones inherited from the
                    // drilled cell, so filters build up as the user drills deeper. CanLink decides
                    // from the sum rows and sub-condition whether the result is clickable.
                    this.SetCellLink(cell2, cell.Row, cell.Column, string.Concat(cell.DepartmentFilter, sp.ToString(), adldepts), string.Concat(cell.BranchFilter, sp.ToString(), adllocs), this.CanLink(sumRows, cellsubwhere));
                }
            }
            cell2.HorizontalAlign(ALIGN_RIGHT);
            cell2.Width = "200";
            row.Cells.Add(cell2);
            rptTable.Rows.Add(row);
        }

        /// <summary>
        /// Resolves a cell to the account cells it depends on. An account cell returns itself, a
        /// formula cell returns the combined result for each referenced cell, and anything else
        /// returns an empty array.
        /// </summary>
        protected override CellInnerIDInfo[] DoCellInnerIDInfo(Guid rowinnerid, Guid colinnerid, List<int> callstack)
        {
            ReportCell cell = this.Report.GetCell_(rowinnerid, colinnerid);
            if (cell == null) return new CellInnerIDInfo[] { };
            // callstack is shared across the whole recursion and grows by one entry per visit, so
            // after more than 5000 visits every further call returns an empty array. This stops
            // endless recursion through reference cycles.
            callstack.Add(1);
            if (callstack.Count > 5000) return new CellInnerIDInfo[] { };
            if (cell.IsAccountCell)
            {
                return new CellInnerIDInfo[] { new CellInnerIDInfo(this.Report.InnerID, rowinnerid, colinnerid) };
            }
            else if (cell.IsFormulaCell)
            {
                string formula = cell.GetFormulaForCalc();

                if (string.IsNullOrEmpty(formula)) return new CellInnerIDInfo[] { };
                List<CellInnerIDInfo> result = new List<CellInnerIDInfo>();
                string[] formulaparams = FormulaParser.SplitFormula(formula);
                for (int i = 0; i < formulaparams.Length; i++)
                {
                    if (!FormulaParser.IsOperaterSign(formulaparams[i]))
                    {
                        int colindex, rowindex;
                        decimal constvalue;
                        FormulaParser.ExtractColFormulaParam(formulaparams[i], out colindex, out rowindex, out constvalue);
                        // Parameters with no column index, such as constants, add no cells and are
                        // skipped.
                        if (colindex <= 0)
                            continue;
                        if (rowindex <= 0)
                            rowindex = cell.Row.OrderIndex;
                        // A reference to the cell itself is skipped so it does not recurse into
                        // itself right away.
                        if (rowindex == cell.Row.OrderIndex && colindex == cell.Column.OrderIndex) continue;
                        ReportCell child = this.Report.GetCell_(rowindex, colindex);
                        if (child == null) continue;
                        if (child.InnerID == cell.InnerID) continue;//公式循环引用时，跳过
                        if (child.IsAccountCell)
                        {
                            result.Add(new CellInnerIDInfo(this.Report.InnerID, child.Row.InnerID, child.Column.InnerID));
                        }
                        else if (child.IsFormulaCell)
                        {
                            // Nested formula cells are expanded recursively, so the result can
                            // contain the same account cell more than once when several paths
                            // reach it.
                            foreach (CellInnerIDInfo cii in this.DoCellInnerIDInfo(child.Row.InnerID, child.Column.InnerID, callstack))
                            {
                                result.Add(cii);
                            }
                        }
                    }
                }
                return result.ToArray();
            }
            return new CellInnerIDInfo[] { };
        }

        /// <summary>
        /// Total and special-total rows get underline CSS classes, and only special-total rows can
        /// be bolded. All other rows get inline bottom borders (1px single or 3px double) and are
        /// bolded whenever the cell reports bold.
        /// </summary>
        protected override void SetCellProperties(HtmlTableCell cell, ReportRow row, ReportColumn col)
        {
            ReportCell rCell = this.Report.GetCell_(row.OrderIndex, col.OrderIndex);
            if (row.RowType == RPTRowType.Total || row.RowType == RPTRowType.TotalSP)
            {
                //总计底纹线
                if (rCell.UnderLine(this.Report) == RPTUnderlineType.SingleLine)
                {
                    cell.CssClass("single");
                }
                else if (rCell.UnderLine(this.Report) == RPTUnderlineType.DoubleLine)
                {
                    cell.CssClass("double");
                }
                //总计行加粗行
                if (row.RowType == RPTRowType.TotalSP && rCell.Bold(this.Report))
                {
                    cell.Style["font-weight"] = "bold";
                }
            }
            else
            {
                //底纹线
                if (rCell.UnderLine(this.Report) == RPTUnderlineType.SingleLine)
                {
                    cell.Style.Add("border-bottom", "black 1px solid");
                }
                else if (rCell.UnderLine(this.Report) == RPTUnderlineType.DoubleLine)
                {
                    cell.Style.Add("border-bottom", "black 3px double");
                }

                if (rCell.Bold(this.Report))
                {
                    cell.Style["font-weight"] = "bold";
                }
            }


        }
    }
}
