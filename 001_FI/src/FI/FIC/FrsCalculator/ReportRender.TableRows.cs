/*
 * Builds the HTML table rows of a rendered financial report from the report model (`_Report`) and
 * the computed cell results (`_Calc.CellResults`). The first `CreateTableRow` overload walks every
 * visible report column and emits one cell per column. It applies department and location view
 * filters, tree-view markers, underlines and zero-row hiding, and records in `colhasnonzero` which
 * columns carry content. The second overload renders only a chosen list of column indexes and
 * drops zero rows instead of hiding them. Helpers fetch cell values, recognise formatted zeros,
 * check drilldown permission against an ACL, compare column titles, and wrap row creation in an
 * untyped callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        #region CreateTable Functions

        /// <summary>
        /// Appends one row for `rptrow` to `rptTable`. Report header rows are delegated, and page
        /// breaks become a single spanning cell. Every other row gets one cell per visible column.
        /// `colhasnonzero` is indexed by report column position, including invisible columns, so it
        /// needs at least `_Report.Columns.Count` entries; an entry is set to true when a visible
        /// row puts content in that column. The row is always added, even when it is filtered or
        /// zero; those rows are only hidden with CSS.
        /// </summary>
        protected void CreateTableRow(ref HtmlTable rptTable, ReportRow rptrow, bool showInvisibleRow, bool addCellLink,
            List<string> depttypeList, List<DataTable> deptchildren, List<DataTable> locchildren, bool showTree, ref bool[] colhasnonzero)
        {
            // Report header
            if (rptrow.RowType == RPTRowType.ReportHeader)
            {
                // Header rows skip all the styling, filtering and cell building below, and they
                // get no tree cell.
                CreateReportHeaderRow(ref rptTable, rptrow, showTree);
                return;
            };

            // The height is set both as the HTML attribute and as inline CSS, so either one sizes
            // the row.
            HtmlTableRow newrow = new HtmlTableRow();
            newrow.Height = "20";
            newrow.Style.Add("height", "20px");

            if (rptrow.Bold)
            {
                newrow.Style["font-weight"] = "bold";
                newrow.Attributes["class"] = "rowBold";
            }

            if (_Report.UseTreeView && showTree)
            {
                // When the tree cell is added it becomes `Cells[0]`, ahead of every data cell. The
                // later `HD` writes depend on that position.
                newrow.Cells.Add(GetTreeExpandCell(rptrow));
            }

            // `showInvisibleRow` overrides the row's own `Visible` flag. The row is still emitted
            // with `visibility:hidden` and `display:none`, so it keeps its place in the table.
            if (rptrow.Visible == false && showInvisibleRow == false)
            {
                newrow.Style["visibility"] = "hidden";
                newrow.Style["display"] = "none";
                if (_Report.UseTreeView && showTree)
                {
                    // This write is guarded by the same tree condition that added the tree cell;
                    // without a tree cell the row has no cells yet, and `Cells[0]` would throw.
                    newrow.Cells[0].Attributes["HD"] = "1";
                }
            }

            // The view filters run only for the dimension the report actually has. With no
            // departments, none of the department filters is called. If any single filter returns
            // false, the row is hidden.
            bool bdept = Departments.Count > 0;
            bool bloc = Locations.Count > 0;
            if ((bdept && (GetVisibleFromViewFilterDept(rptrow, deptchildren) == false
                || GetVisibleFromViewFilterDeptName(rptrow, deptchildren) == false
                || GetVisibleFromViewFilterDeptType(rptrow, depttypeList) == false))
                || (bloc && (GetVisibleFromViewFilterLoc(rptrow, locchildren) == false
                || GetVisibleFromViewFilterLocName(rptrow, locchildren) == false)))
            {
                newrow.Style["visibility"] = "hidden";
                newrow.Style["display"] = "none";
                if (_Report.UseTreeView && showTree)
                {
                    newrow.Cells[0].Attributes["HD"] = "1";
                }
            }

            // The spanning cell uses `ActualDisplayColumnCount`, not the total column count, so it
            // spans just the displayed columns. The early return means page-break rows never get
            // the `IsUnderling` or `IsBlankRow` attributes.
            if (rptrow.RowType == RPTRowType.PageBreak)
            {
                HtmlTableCell cell_break = new HtmlTableCell();
                cell_break.Width = ReportWidth.ToString();
                cell_break.ColSpan = _Report.ActualDisplayColumnCount;
                newrow.Cells.Add(cell_break);
                newrow.Attributes.Add("PageBreak", "1");

                // The first `div` carries the `pagebreak` class and the second is left empty. Both
                // are placed inside the single spanning cell.
                HtmlGenericControl lastDiv = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                HtmlGenericControl thisDiv = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                lastDiv.Attributes.Add("class", "pagebreak");
                cell_break.Controls.Add(lastDiv);
                cell_break.Controls.Add(thisDiv);
                rptTable.Rows.Add(newrow);
                return;
            };

            // `celltxt` and `depts` live across column iterations. `depts` holds the first text
            // taken for the row, which decides whether later dimension columns with no ID repeat
            // the description or stay blank.
            string celltxt = "";
            bool addrow = false;
            string depts = "";
            int displaycols = 0;
            // `colidx` is the position in `_Report.Columns` and indexes `colhasnonzero`. Cell
            // lookups use the column's `OrderIndex` instead.
            for (int colidx = 0; colidx < _Report.Columns.Count; colidx++)
            {
                if (_Report.Columns[colidx].Visible == false)
                {
                    continue;
                }

                displaycols++;

                HtmlTableCell newcell = new HtmlTableCell();
                newcell.Width = _Report.Columns[colidx].Width.ToString();

                // Blank rows produce empty cells that carry only the underline or business-line
                // styling, and they always count as rows to keep.
                if (rptrow.RowType == RPTRowType.BlankRow)
                {
                    if (displaycols > 0)
                    {
                        if (_Report is BusinessLineReportInfo)
                        {
                            SetCellProperties(newcell, rptrow, _Report.Columns[colidx]);
                        }
                        else
                        {
                            if (rptrow.Underling == RPTUnderlineType.Under)
                                newcell.Style.Add("border-bottom", "black 1px solid");
                            else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                                newcell.Style.Add("border-bottom", "black 3px double");
                        }
                    }
                    addrow = true;
                }
                else if (_Report.Columns[colidx].ColumnType == RPTColumnType.Description
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.Department
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.Location
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.LeafDepartment
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.LeafLocation
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.ParentDepartment
                    || _Report.Columns[colidx].ColumnType == RPTColumnType.ParentLocation)
                {
                    // Text columns mark their column as having content whenever the row is
                    // visible, even if the text is empty.
                    if (rptrow.Visible)
                    {
                        colhasnonzero[colidx] = true;
                    }

                    SetColumnAlignment(newcell, _Report.Columns[colidx].Alignment, ALIGN_LEFT);
                    // This resets the text to the row description for each column, so a dimension
                    // column with no ID falls back to the description.
                    celltxt = rptrow.Description;

                    if (_Report.Columns[colidx].ColumnType == RPTColumnType.Description)
                    {
                        celltxt = rptrow.Description;
                        if (depts == "")
                        {
                            depts = celltxt;
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.Department)
                    {
                        // Department column: if the row and column map to a department ID, its
                        // name is shown. With no ID, the first such column of the row shows the
                        // row description and later ones show nothing. For example, with
                        // Description, Department (no ID) as the columns, `depts` is already set
                        // by Description, so the Department cell is blank.
                        string deptid = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            celltxt = FRPTService.GetDepartmentName(deptid);
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.Location)
                    {
                        // Location column, same rule as the department column, but it shows the
                        // location name.
                        string locid = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                        {
                            celltxt = FRPTService.GetLocationName(locid);
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.LeafDepartment)
                    {
                        // Leaf-department column: it shows the leaf node returned for the
                        // department ID, or the ID itself when no leaf comes back.
                        string deptid = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            celltxt = GetLeafNodeDepartmentID(new List<string>() { deptid });
                            if (string.IsNullOrEmpty(celltxt))
                            {
                                celltxt = deptid;
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.LeafLocation)
                    {
                        // Leaf-location column: it shows the leaf node for the location ID, or the
                        // ID itself when no leaf comes back.
                        string locid = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                        {
                            celltxt = GetLeafNodeLocationID(new List<string>() { locid });
                            if (string.IsNullOrEmpty(celltxt))
                            {
                                celltxt = locid;
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.ParentDepartment)
                    {
                        // Parent-department column: it loads the department's parent chain and
                        // shows the `Description` of the row whose `PID` is empty. If that row is
                        // missing or appears more than once, the cell stays empty. If the chain
                        // table is empty or null, it falls back to the department's own name.
                        string deptid = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (string.IsNullOrEmpty(deptid) == false)
                        {
                            celltxt = "";
                            DataTable dtdept = FRPTService.GetAllParentDepartment(deptid);
                            if (dtdept != null && dtdept.Rows.Count > 0 && dtdept.Columns.Count > 0)
                            {
                                DataRow[] comlst = dtdept.Select("PID=''");
                                if (comlst != null && comlst.Length == 1)
                                {
                                    celltxt = comlst[0]["Description"] == null ? "" : comlst[0]["Description"].ToString();
                                }
                            }
                            else
                            {
                                celltxt = FRPTService.GetDepartmentName(deptid);
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.Columns[colidx].ColumnType == RPTColumnType.ParentLocation)
                    {
                        // Parent-location column: it queries the parent chain through
                        // `GetAllParentLocation` and shows the `ID` (not the description) of the
                        // single row with an empty `PID`. If the query returns nothing, it falls
                        // back to the location ID itself.
                        string locid = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                        if (string.IsNullOrEmpty(locid) == false)
                        {
                            celltxt = "";
                            DataTable dtdept = FRPTService.GetDatatable("select * from dbo.GetAllParentLocation({0})", locid);
                            if (dtdept != null && dtdept.Rows.Count > 0 && dtdept.Columns.Count > 0)
                            {
                                DataRow[] comlst = dtdept.Select("PID=''");
                                if (comlst != null && comlst.Length == 1)
                                {
                                    celltxt = comlst[0]["ID"] == null ? "" : comlst[0]["ID"].ToString();
                                }
                            }
                            else
                            {
                                celltxt = locid;
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    // Only Normal rows are kept because of description text alone; Account,
                    // Formula and Const rows need a nonzero value or text elsewhere.
                    if (rptrow.RowType == RPTRowType.Normal)
                    {
                        addrow = true;
                    }

                    // The text is HTML-encoded before the indent prefix is added, so characters
                    // such as `<` in names render as text, while the generated spacing stays
                    // markup.
                    celltxt = RPTPubFun.CreateSpace(rptrow.Indent) + System.Web.HttpUtility.HtmlEncode(celltxt);
                    newcell.InnerHtml = celltxt;

                    // Business-line reports style each cell through `SetCellProperties`; other
                    // reports only get a bottom border from the row's underline type, 1px solid
                    // for `Under` or 3px double for `DoubleUnder`.
                    if (_Report is BusinessLineReportInfo)
                    {
                        SetCellProperties(newcell, rptrow, _Report.Columns[colidx]);
                    }
                    else
                    {
                        if (rptrow.Underling == RPTUnderlineType.Under)
                            newcell.Style.Add("border-bottom", "black 1px solid");
                        else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                            newcell.Style.Add("border-bottom", "black 3px double");
                    }

                    // `keep-all` stops the browser from breaking words inside the description
                    // text.
                    newcell.Style["wordBreak"] = "keep-all";
                }
                else
                {
                    RPTRowType rowtype = rptrow.RowType;
                    if (rowtype == RPTRowType.Normal)
                    {
                        // Normal (heading) rows leave value columns empty, except business-line
                        // cells that are themselves descriptions.
                        SetColumnAlignment(newcell, _Report.Columns[colidx].Alignment, ALIGN_LEFT);
                        addrow = true;
                        if (_Report is BusinessLineReportInfo)
                        {
                            var _XReport = (BusinessLineReportInfo)this._Report;
                            ReportCell dcell = _XReport.GetCell(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                            if (dcell.SelfIsDescriptionCell)
                            {
                                // This extracts the leading whitespace of the description so the
                                // indent survives in HTML. For "   Cash", the trimmed text is
                                // "Cash", IndexOf gives 3, and the output is
                                // "&nbsp;&nbsp;&nbsp;Cash". For an all-blank description,
                                // IndexOf("") is 0, so no prefix is added.
                                string space = dcell.Description.Trim();
                                space = dcell.Description.Substring(0, dcell.Description.IndexOf(space));
                                newcell.InnerHtml = space.Replace(" ", "&nbsp;") + System.Web.HttpUtility.HtmlEncode(dcell.Description.Trim());
                            }
                        }
                    }
                    else if (rowtype == RPTRowType.Account || rowtype == RPTRowType.Formula || rowtype == RPTRowType.Const)
                    {
                        // `descriptioncell` marks a business-line cell that shows text instead of
                        // a number. `leaveblank` is that cell's own leave-zero-blank setting.
                        bool leaveblank = false;
                        bool descriptioncell = false;
                        if (_Report is BusinessLineReportInfo)
                        {
                            var _XReport = (BusinessLineReportInfo)this._Report;
                            ReportCell dcell = _XReport.GetCell(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                            // A business-line cell that is none of account, formula, constant, or
                            // department/location description is treated as free text, and it
                            // never fetches a value.
                            if (dcell.IsAccountCell == false && dcell.IsFormulaCell == false && dcell.IsConstCell == false
                                && dcell.IsDelOrLocDescriptionCell == false)
                            {
                                string space = "";
                                // Only Header-type columns keep the leading spaces as `&nbsp;` and
                                // get left alignment. In other columns `space` stays empty, so the
                                // trimmed text is shown without indent.
                                if (_Report.Columns[colidx].ColumnType == RPTColumnType.Header)
                                {
                                    SetColumnAlignment(newcell, _Report.Columns[colidx].Alignment, ALIGN_LEFT);
                                    space = dcell.Description.Trim();
                                    space = dcell.Description.Substring(0, dcell.Description.IndexOf(space));
                                }

                                newcell.InnerHtml = space.Replace(" ", "&nbsp;") + System.Web.HttpUtility.HtmlEncode(dcell.Description.Trim());

                                // Text made only of spaces does not count as content for `addrow`
                                // or `colhasnonzero`.
                                if (dcell.Description.Trim() != "")
                                {
                                    addrow = true;
                                    if (rptrow.Visible)
                                    {
                                        colhasnonzero[colidx] = true;
                                    }
                                }
                                descriptioncell = true;
                            }
                            else
                            {
                                leaveblank = dcell.LeaveZeroCellBlank(_Report);
                            }
                        }

                        if (descriptioncell == false)
                        {
                            // The formatted string and the numeric value are fetched separately.
                            // `depts2` and `locs2` receive the department and location lists
                            // behind the value, which decide whether the cell may link.
                            string fvalue = GetCellFormatedValue(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex);
                            string depts2, locs2;
                            decimal value = GetCellValue(rptrow.OrderIndex, _Report.Columns[colidx].OrderIndex, out depts2, out locs2);
                            // Zero cells are left blank when a regular report has the report-level
                            // flag set, or when the business-line cell's own flag is set.
                            if ((_Report is RegularReportInfo && _Report.LeaveZeroCellBlank) || leaveblank)
                            {
                                // In the blank mode, a cell is filled only when the value is
                                // nonzero and the formatted text is not one of the listed zero
                                // renderings. Those include forms carrying a hidden `)` span.
                                // Otherwise the cell stays empty, with no link and no alignment.
                                if (value != decimal.Zero && fvalue != "0.00" && fvalue != "0.00<span style='visibility:hidden;'>)</span>"
                                    && fvalue != "0.00%<span style='visibility:hidden;'>)</span>" && fvalue != "")
                                {
                                    if (value != decimal.Zero)
                                    {
                                        addrow = true;
                                        if (rptrow.Visible)
                                        {
                                            colhasnonzero[colidx] = true;
                                        }
                                    }
                                    newcell.InnerHtml = fvalue;
                                    if (addCellLink)
                                    {
                                        SetCellLink(newcell, rptrow, _Report.Columns[colidx], CanLink(depts2, locs2));
                                    }
                                    SetSpecialDescCell(newcell, rptrow, _Report.Columns[colidx]);
                                    SetColumnAlignment(newcell, _Report.Columns[colidx].Alignment, ALIGN_RIGHT);
                                }
                            }
                            else
                            {
                                // Without the blank mode, the formatted value is always shown, but
                                // only a nonzero value keeps the row and marks the column.
                                newcell.InnerHtml = fvalue;
                                if (value != decimal.Zero)
                                {
                                    addrow = true;
                                    if (rptrow.Visible)
                                    {
                                        colhasnonzero[colidx] = true;
                                    }
                                }
                                if (addCellLink)
                                {
                                    SetCellLink(newcell, rptrow, _Report.Columns[colidx], CanLink(depts2, locs2));
                                }
                                SetSpecialDescCell(newcell, rptrow, _Report.Columns[colidx]);
                                SetColumnAlignment(newcell, _Report.Columns[colidx].Alignment, ALIGN_RIGHT);
                            }
                        }
                    }

                    // Every non-text column, including Normal-row value cells, gets the same
                    // underline or business-line styling as the text columns.
                    if (_Report is BusinessLineReportInfo)
                    {
                        SetCellProperties(newcell, rptrow, _Report.Columns[colidx]);
                    }
                    else
                    {
                        if (rptrow.Underling == RPTUnderlineType.Under)
                            newcell.Style.Add("border-bottom", "black 1px solid");
                        else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                            newcell.Style.Add("border-bottom", "black 3px double");
                    }
                }
                // These row attributes are rewritten for every column with the same value, derived
                // only from the row. They end up as `IsUnderling` 1 or 0 and `IsBlankRow` 1 or 0.
                if (rptrow.Underling == RPTUnderlineType.Under || rptrow.Underling == RPTUnderlineType.DoubleUnder)
                {
                    newrow.Attributes["IsUnderling"] = "1";
                }
                else
                {
                    newrow.Attributes["IsUnderling"] = "0";
                }

                if (rptrow.RowType == RPTRowType.BlankRow)
                {
                    newrow.Attributes["IsBlankRow"] = "1";
                }
                else
                {
                    newrow.Attributes["IsBlankRow"] = "0";
                }

                newrow.Cells.Add(newcell);
            }

            // If no cell earned the row a place and the report hides zero line items, the row is
            // hidden with CSS but still appended. The tree cell is flagged with `HD` as in the
            // other hide paths.
            if (!addrow && _Report.HideZeroLineItems)
            {
                newrow.Style["visibility"] = "hidden";
                newrow.Style["display"] = "none";

                if (_Report.UseTreeView && showTree)
                {
                    newrow.Cells[0].Attributes["HD"] = "1";
                }
            }

            rptTable.Rows.Add(newrow);
        }

        /// <summary>
        /// Simplified overload that renders only the columns whose indexes are listed in `colidxs`,
        /// in that order. It applies no view filters, no tree cell, no business-line cell styling,
        /// and no `colhasnonzero` tracking. Cell values are looked up with the `colidxs` entry
        /// itself instead of a column `OrderIndex`.
        /// </summary>
        protected void CreateTableRow(ref HtmlTable rptTable, ReportRow rptrow, bool addCellLink, int[] colidxs)
        {
            HtmlTableRow newrow = new HtmlTableRow();
            newrow.Height = "20";
            newrow.Style.Add("height", "20px");

            if (rptrow.Bold)
            {
                newrow.Style["font-weight"] = "bold";
            }

            if (rptrow.RowType == RPTRowType.PageBreak)
            {
                HtmlTableCell cell_break = new HtmlTableCell();
                cell_break.Width = ReportWidth.ToString();
                // Here the break cell spans `_Report.Columns.Count`, every report column, not just
                // the requested ones.
                cell_break.ColSpan = _Report.Columns.Count;
                newrow.Cells.Add(cell_break);
                newrow.Attributes.Add("PageBreak", "1");

                HtmlGenericControl lastDiv = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                HtmlGenericControl thisDiv = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                lastDiv.Attributes.Add("class", "pagebreak");
                cell_break.Controls.Add(lastDiv);
                cell_break.Controls.Add(thisDiv);
                rptTable.Rows.Add(newrow);
                return;
            };

            string celltxt = "";
            bool addrow = false;
            string depts = "";
            for (int colidx = 0; colidx < colidxs.Length; colidx++)
            {
                HtmlTableCell newcell = new HtmlTableCell();
                newcell.Width = _Report.GetColumn(colidxs[colidx]).Width.ToString();

                if (rptrow.RowType == RPTRowType.BlankRow)
                {
                    if (rptrow.Underling == RPTUnderlineType.Under)
                        newcell.Style.Add("border-bottom", "black 1px solid");
                    else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                        newcell.Style.Add("border-bottom", "black 3px double");

                    addrow = true;
                }
                else if (_Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Description
                    || _Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Department
                    || _Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Location
                    || _Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.LeafDepartment
                    || _Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.LeafLocation)
                {
                    // Alignment is fixed left here rather than taken from the column's alignment
                    // setting.
                    FRPTExtensions.HorizontalAlign(newcell, ALIGN_LEFT);
                    celltxt = rptrow.Description;

                    if (_Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Description)
                    {
                        celltxt = rptrow.Description;
                        if (depts == "")
                        {
                            depts = celltxt;
                        }
                    }
                    else if (_Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Department)
                    {
                        string deptid = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.GetColumn(colidxs[colidx]).OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            celltxt = FRPTService.GetDepartmentName(deptid);
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.Location)
                    {
                        string locid = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.GetColumn(colidxs[colidx]).OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                        {
                            celltxt = FRPTService.GetLocationName(locid);
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else if (_Report.GetColumn(colidxs[colidx]).ColumnType == RPTColumnType.LeafDepartment)
                    {
                        string deptid = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.GetColumn(colidxs[colidx]).OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            celltxt = GetLeafNodeDepartmentID(new List<string>() { deptid });
                            if (string.IsNullOrEmpty(celltxt))
                            {
                                celltxt = deptid;
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    else
                    {
                        // A leaf-location column shows the leaf node, or the location ID when no
                        // leaf comes back. With no ID, the same first-column rule as the other
                        // dimension columns applies.
                        string locid = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.GetColumn(colidxs[colidx]).OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                        {
                            celltxt = GetLeafNodeLocationID(new List<string>() { locid });
                            if (string.IsNullOrEmpty(celltxt))
                            {
                                celltxt = locid;
                            }
                        }
                        else if (depts == "")
                        {
                            depts = celltxt;
                        }
                        else
                        {
                            celltxt = "";
                        }
                    }
                    if (rptrow.RowType == RPTRowType.Normal)
                    {
                        addrow = true;
                    }

                    celltxt = RPTPubFun.CreateSpace(rptrow.Indent) + System.Web.HttpUtility.HtmlEncode(celltxt);
                    newcell.InnerHtml = celltxt;

                    if (rptrow.Underling == RPTUnderlineType.Under)
                        newcell.Style.Add("border-bottom", "black 1px solid");
                    else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                        newcell.Style.Add("border-bottom", "black 3px double");

                    newcell.Style["wordBreak"] = "keep-all";
                }
                else
                {
                    RPTRowType rowtype = rptrow.RowType;
                    if (rowtype == RPTRowType.Normal)
                    {
                        FRPTExtensions.HorizontalAlign(newcell, ALIGN_LEFT);
                        addrow = true;
                    }
                    else if (rowtype == RPTRowType.Account || rowtype == RPTRowType.Formula || rowtype == RPTRowType.Const)
                    {
                        bool leaveblank = false;
                        if (_Report is BusinessLineReportInfo)
                        {
                            var _XReport = (BusinessLineReportInfo)this._Report;
                            // The leave-blank setting comes from the business-line cell at the raw
                            // column index from `colidxs`.
                            leaveblank = _XReport.GetCell(rptrow.OrderIndex, colidxs[colidx]).LeaveZeroCellBlank(_Report);
                        }

                        string fvalue = GetCellFormatedValue(rptrow.OrderIndex, colidxs[colidx]);
                        string depts2, locs2;
                        decimal value = GetCellValue(rptrow.OrderIndex, colidxs[colidx], out depts2, out locs2);
                        // In the blank mode, this overload checks only the numeric value, not the
                        // formatted text. A nonzero value that formats as "0.00" is therefore
                        // still shown.
                        if ((_Report is RegularReportInfo && _Report.LeaveZeroCellBlank) || leaveblank)
                        {
                            if (value != decimal.Zero)
                            {
                                if (value != decimal.Zero)
                                {
                                    addrow = true;
                                }
                                newcell.InnerHtml = fvalue;
                                if (addCellLink)
                                {
                                    SetCellLink(newcell, rptrow, _Report.GetColumn(colidxs[colidx]), CanLink(depts2, locs2));
                                }
                                SetSpecialDescCell(newcell, rptrow, _Report.GetColumn(colidxs[colidx]));
                                FRPTExtensions.HorizontalAlign(newcell, ALIGN_RIGHT);
                            }
                        }
                        else
                        {
                            if (value != decimal.Zero)
                            {
                                addrow = true;
                            }
                            newcell.InnerHtml = fvalue;
                            if (addCellLink)
                            {
                                SetCellLink(newcell, rptrow, _Report.GetColumn(colidxs[colidx]), CanLink(depts2, locs2));
                            }
                            SetSpecialDescCell(newcell, rptrow, _Report.GetColumn(colidxs[colidx]));
                            FRPTExtensions.HorizontalAlign(newcell, ALIGN_RIGHT);
                        }
                    }

                    if (rptrow.Underling == RPTUnderlineType.Under)
                        newcell.Style.Add("border-bottom", "black 1px solid");
                    else if (rptrow.Underling == RPTUnderlineType.DoubleUnder)
                        newcell.Style.Add("border-bottom", "black 3px double");
                }
                if (rptrow.RowType == RPTRowType.BlankRow)
                {
                    newrow.Attributes["IsBlankRow"] = "1";
                }
                else
                {
                    newrow.Attributes["IsBlankRow"] = "0";
                }

                newrow.Cells.Add(newcell);
            }

            // Unlike the first overload, a zero row under `HideZeroLineItems` is not added at all,
            // so it leaves no hidden row in the table.
            if (addrow == true || _Report.HideZeroLineItems == false)
            {
                rptTable.Rows.Add(newrow);
            }
        }


        #endregion


        /// <summary>
        /// Case-sensitive title comparison in which titles starting with `^` never match, even
        /// themselves. For example, "Net" vs "Net" is true, "^Q1" vs "^Q1" is false, "net" vs "Net"
        /// is false, and two null or empty titles are true. The empty check must come before the
        /// `IndexOf` calls, which would throw on null.
        /// </summary>
        private bool ColumnTitleIsEqual(string t1, string t2)
        {
            if (string.Compare(t1, t2, false) != 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(t1) && string.IsNullOrEmpty(t2))
            {
                return true;
            }
            if (t1.IndexOf("^") == 0 || t2.IndexOf("^") == 0)
            {
                return false;
            }
            return true;
        }

        #region Tree

        /// <summary>
        /// Builds the leading tree cell for a row. `LV` carries the row's `Level`; `HD` and `ST`
        /// start at "0". `CreateTableRow` sets `HD` to "1" when it hides the row.
        /// </summary>
        private HtmlTableCell GetTreeExpandCell(ReportRow rptrow)
        {
            HtmlTableCell cell_tree = new HtmlTableCell();
            cell_tree.Attributes.Add("LV", rptrow.Level.ToString());
            cell_tree.Attributes.Add("HD", "0");
            cell_tree.Attributes.Add("ST", "0");
            return cell_tree;
        }

        #endregion

        #region Helper function

        /// <summary>
        /// Returns the display string computed for a cell, addressed by row and column order index.
        /// </summary>
        protected string GetCellFormatedValue(int rowidx, int colidx)
        {
            return _Calc.CellResults.GetCellFormatedValue(rowidx, colidx);
        }

        /// <summary>
        /// Returns the raw numeric result of a cell.
        /// </summary>
        protected decimal GetCellValue(int rowidx, int colidx)
        {
            return _Calc.CellResults.GetCellValue(rowidx, colidx);
        }

        /// <summary>
        /// Same lookup, but it also returns the comma-separated department and location lists that
        /// `CanLink` checks.
        /// </summary>
        protected decimal GetCellValue(int rowidx, int colidx, out string depts, out string locs)
        {
            return _Calc.CellResults.GetCellValue(rowidx, colidx, out depts, out locs);
        }

        /// <summary>
        /// Treats a cell as zero when its value is zero, or when its formatted text is empty or a
        /// zero with one to four decimals. Each zero appears plain, with a hidden `)` span, or as a
        /// percent with that span. For example, value 0.001 formatted as "0.00" counts as zero
        /// here.
        /// </summary>
        protected bool ValueHasZero(decimal value, string sv)
        {
            return (value == decimal.Zero
                || sv == "" || sv == "0.0" || sv == "0.0<span style='visibility:hidden;'>)</span>"
                || sv == "0.0%<span style='visibility:hidden;'>)</span>" || sv == "0.00" || sv == "0.00<span style='visibility:hidden;'>)</span>"
                || sv == "0.00%<span style='visibility:hidden;'>)</span>"
                || sv == "0.000" || sv == "0.000<span style='visibility:hidden;'>)</span>"
                || sv == "0.000%<span style='visibility:hidden;'>)</span>"
                || sv == "0.0000" || sv == "0.0000<span style='visibility:hidden;'>)</span>" || sv == "0.0000%<span style='visibility:hidden;'>)</span>");
        }

        /// <summary>
        /// Allows a drilldown link only if every listed department and location passes the ACL. It
        /// uses `_XcellatorRenderAcL` when set, otherwise `_Calc.ACL`. The lists are
        /// comma-separated, and empty entries are skipped: "D1,,D2" checks only D1 and D2. The
        /// first refused entry returns false, and null or empty lists return true.
        /// </summary>
        protected bool CanLink(string depts, string locs)
        {
            if (_XcellatorRenderAcL != null)
            {
                if (string.IsNullOrEmpty(depts) == false)
                {
                    foreach (string dept in depts.Split(','))
                    {
                        if (string.IsNullOrEmpty(dept) == false && _XcellatorRenderAcL.CanUseDrilldownDepartment(dept) == false)
                        {
                            return false;
                        }
                    }
                }
                if (string.IsNullOrEmpty(locs) == false)
                {
                    foreach (string loc in locs.Split(','))
                    {
                        if (string.IsNullOrEmpty(loc) == false && _XcellatorRenderAcL.CanUseDrilldownLocation(loc) == false)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(depts) == false)
                {
                    foreach (string dept in depts.Split(','))
                    {
                        if (string.IsNullOrEmpty(dept) == false && _Calc.ACL.CanUseDrilldownDepartment(dept) == false)
                        {
                            return false;
                        }
                    }
                }
                if (string.IsNullOrEmpty(locs) == false)
                {
                    foreach (string loc in locs.Split(','))
                    {
                        if (string.IsNullOrEmpty(loc) == false && _Calc.ACL.CanUseDrilldownLocation(loc) == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unpacks a `CreateRowParam` from an untyped argument and forwards its fields to
        /// `DoCreateOneTableRow`. Any exception is caught and discarded, including the null
        /// reference when `param` is not a `CreateRowParam`, so a failed row is simply not built
        /// and nothing is reported.
        /// </summary>
        protected void CreateOneTableRow(object param)
        {
            try
            {
                ReportRender.CreateRowParam _param = param as CreateRowParam;
                DoCreateOneTableRow(_param.index, _param.rptrow, _param.showInvisibleRow, _param.addCellLink,
                    _param.depttypeList, _param.deptchildren, _param.locchildren, _param.showTree, _param.rowIID, _param.HeaderBold1, _param.HeaderBold2, _param.HeaderBold3);
            }
            catch
            {
            }
        }
        #endregion
    }
}
