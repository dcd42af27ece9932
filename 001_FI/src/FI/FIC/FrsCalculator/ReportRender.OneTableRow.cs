/*
 * Builds one HTML table row of a financial report from a ReportRow. Each visible report column
 * gets one cell, holding a name (account, department, location), a business-line description, or a
 * formatted numeric value. The row is then hidden if view filters, row visibility or
 * HideZeroLineItems call for it. DoCreateOneTableRow is written to run alongside other calls: it
 * shares _lstrows, _colhasnonzero and _threadcount with them under _lock, and it returns a slot to
 * _pool on every exit, including failure. The file also holds small parameter and result types and
 * two equality comparers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        #region special CaseComparer

        /// <summary>
        /// Compares strings ignoring case by lowering both with the current culture, so "ABC" and
        /// "abc" are equal. GetHashCode lowers the same way, so they also hash alike in
        /// dictionaries and sets built with this comparer.
        /// </summary>
        public class CaseComparer : IEqualityComparer<string>
        {
            public bool Equals(string a, string b)
            {
                return a.ToLower().Equals(b.ToLower());
            }

            public int GetHashCode(string a)
            {
                return a.ToLower().GetHashCode();
            }
        }

        #endregion

        #region multithread

            /// <summary>
            /// Its fields mirror the parameters of DoCreateOneTableRow one for one, so a single
            /// object can carry a whole row request.
            /// </summary>
            private class CreateRowParam
            {
            public string rowIID;
            public int index;
            public ReportRow rptrow;
            public bool showInvisibleRow;
            public bool addCellLink;
            public List<string> depttypeList;
            public List<DataTable> deptchildren;
            public List<DataTable> locchildren;
            public bool showTree;
            public bool HeaderBold1;
            public bool HeaderBold2;
            public bool HeaderBold3;
        }

        /// <summary>
        /// Renders the row at index and stores it in _lstrows under that index. Every exit path
        /// releases one _pool slot and decrements _threadcount once, so anything waiting on either
        /// sees this call finish even when it throws. Stages run in a fixed order: separate-page
        /// shortcut, base row and tree cell, visibility and view filters, page-break shortcut,
        /// per-column cells, then the HideZeroLineItems check. A later stage may hide a row an
        /// earlier one left visible, but nothing shows it again.
        /// </summary>
        private void DoCreateOneTableRow(int index, ReportRow rptrow, bool showInvisibleRow, bool addCellLink, List<string> depttypeList, List<DataTable> deptchildren, List<DataTable> locchildren, bool showTree, string rowIID,    bool headerbold1, bool headerbold2, bool headerbold3)
        {
            try
            {
            // A separate-page row is handed entirely to CreateReportHeaderRow and is not added to
            // _lstrows here. This path still releases the pool slot and decrements the counter
            // before leaving.
            if (rptrow.RowType == RPTRowType.SeparatePageRow)
            {
                CreateReportHeaderRow(index, rptrow, true, showTree, headerbold1,  headerbold2,  headerbold3);
                    
                _pool.Release();
                    lock (_lock)
                {
                    
                    _threadcount--;
                }
                return;
            }
            HtmlTableRow htmlrow = new HtmlTableRow();
            // A fresh GUID per render gives each row a unique urid attribute, separate from the
            // report row IID set at the end.
            htmlrow.Attributes["urid"] = Guid.NewGuid().ToString();
            htmlrow.Height = "20";
            htmlrow.Style.Add("height", "20px");
            // Business-line reports skip row-level bold here; their cell styling comes from
            // SetCellProperties instead.
            if (!(_Report is BusinessLineReportInfo) && rptrow.Bold)
            {
                htmlrow.Style["font-weight"] = "bold";
            }
            // The tree expand cell becomes Cells[0], which is why every hide step below marks
            // Cells[0] with HD when tree view is shown.
            if (_Report.UseTreeView && showTree)
            {
                htmlrow.Cells.Add(GetTreeExpandCell(rptrow));
            }

            //是否创建不可见的行
            if (!rptrow.Visible && !showInvisibleRow)
            {
                // Both styles are set so the row takes no space and is not drawn; HD="1" marks the
                // tree cell as hidden too.
                htmlrow.Style["visibility"] = "hidden";
                htmlrow.Style["display"] = "none";

                if (_Report.UseTreeView && showTree)
                {
                    //hide
                    htmlrow.Cells[0].Attributes["HD"] = "1";
                }
            }

            // The department and location filters below apply only when the report has any
            // departments or locations; with none, every row passes them.
            bool deptempty = Departments.Count <= 0;
            bool locempty = Locations.Count <= 0;

            //按部门账户报表有查询条件的情况下，要隐藏非查询部门下的行

            if (!deptempty)
            {
                // The row stays visible only if it passes all three department checks. Each check
                // returns true when its filter property is empty, so an unset filter never hides
                // the row.
                if (!GetVisibleFromViewFilterDept(rptrow, deptchildren) || !GetVisibleFromViewFilterDeptName(rptrow, deptchildren) || !GetVisibleFromViewFilterDeptType(rptrow, depttypeList))
                {
                    htmlrow.Style["visibility"] = "hidden";
                    htmlrow.Style["display"] = "none";

                    if (_Report.UseTreeView && showTree)
                    {
                        //hide
                        htmlrow.Cells[0].Attributes["HD"] = "1";
                    }
                }
            }

            if (!locempty)
            {
                // Same rule for locations: the row must pass both the ID filter and the name
                // filter.
                if (!GetVisibleFromViewFilterLoc(rptrow, locchildren) || !GetVisibleFromViewFilterLocName(rptrow, locchildren))
                {
                    htmlrow.Style["visibility"] = "hidden";
                    htmlrow.Style["display"] = "none";

                    if (_Report.UseTreeView && showTree)
                    {
                        //hide
                        htmlrow.Cells[0].Attributes["HD"] = "1";
                    }
                }
            }

            //分页特殊行
            if (rptrow.RowType == RPTRowType.PageBreak)
            {
                // A page-break row gets one cell spanning the displayed column count at full
                // report width, and is stored at once without any data cells. Any hidden styling
                // the filters applied above stays on it.
                HtmlTableCell pagebreakcell = new HtmlTableCell();
                pagebreakcell.Width = ReportWidth.ToString();
                pagebreakcell.ColSpan = _Report.ActualDisplayColumnCount;
                htmlrow.Cells.Add(pagebreakcell);

                // The PageBreak attribute tags the row so it can be told apart from data rows in
                // the output.
                htmlrow.Attributes.Add("PageBreak", "1");

                HtmlGenericControl divpagebreak = new HtmlGenericControl("div");
                HtmlGenericControl divtag = new HtmlGenericControl("div");

                divpagebreak.Attributes.Add("class", "pagebreak");
                pagebreakcell.Controls.Add(divpagebreak);
                pagebreakcell.Controls.Add(divtag);
                lock (_lock)
                {
                    _lstrows.Add(index, htmlrow);
                    _threadcount--;
                }
                _pool.Release();
                return;
            }

            // Per-row state carried across columns: cellcontent is the current cell text, and
            // dataflag turns true once any cell counts as data. descflag remembers the row
            // description the first time a name column shows it.
            string cellcontent = "";
            bool dataflag = false;
            string descflag = "";

            // Counts visible columns only, so it is 1 at the first visible column.
            int HtmlCellIIndex = 0;
            for (int i = 0; i < _Report.Columns.Count; i++)
            {
                if (_Report.Columns[i].Visible)
                {
                    HtmlCellIIndex += 1;

                    
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Width = _Report.Columns[i].Width.ToString();
                    // Separator rows get no content, only an underline class or business-line cell
                    // properties. They always count as data, so HideZeroLineItems never hides
                    // them.
                    if (rptrow.RowType == RPTRowType.LineRow)
                    {
                        if (HtmlCellIIndex > 0)
                        {
                            if (_Report as BusinessLineReportInfo != null)
                            {
                                SetCellProperties(cell, rptrow, _Report.Columns[i]);
                            }
                            else
                            {
                                if (rptrow.Underling == RPTUnderlineType.SingleLine)
                                {
                                    cell.CssClass("single");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.DoubleLine)
                                {
                                    cell.CssClass("double");
                                }
                            }
                        }
                        dataflag = true;
                    }
                    else if (_Report.Columns[i].ColumnType == RPTColumnType.AccountSet || _Report.Columns[i].ColumnType == RPTColumnType.DepartmentStructureLevelName || _Report.Columns[i].ColumnType == RPTColumnType.LocationStructureLevelName || _Report.Columns[i].ColumnType == RPTColumnType.LeafDepartmentName || _Report.Columns[i].ColumnType == RPTColumnType.LeafLocationName || _Report.Columns[i].ColumnType == RPTColumnType.ParentDepartmentName || _Report.Columns[i].ColumnType == RPTColumnType.RootDepartment)
                    {
                        #region name columns onto

                        // Name columns always mark column i as having content. The lock is needed
                        // because _colhasnonzero is shared by rows built concurrently. Cell text
                        // starts as the row description and defaults to left alignment.
                        lock (_lock)
                        {
                            _colhasnonzero[i] = true;
                        }
                        SetColumnAlignment(cell, _Report.Columns[i].Alignment, ALIGN_LEFT);
                        cellcontent = rptrow.Description;
                        #region check special column type
                        // For level, leaf, parent and root columns, a resolved ID replaces the
                        // description. When no ID resolves, only the first such column in the row
                        // keeps the description and later ones are blanked. Example: row "Revenue"
                        // with an AccountSet column and a department level column with no ID shows
                        // "Revenue" once, in the AccountSet column, and leaves the department cell
                        // empty.
                        if (_Report.Columns[i].ColumnType == RPTColumnType.AccountSet)
                        {
                            cellcontent = rptrow.Description;
                            if (descflag == "")
                            {
                                descflag = cellcontent;
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.DepartmentStructureLevelName)
                        {
                            // The ID is looked up by the row and column order index, not by the
                            // loop index i.
                            string id = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                cellcontent = FRPTService.GetDepartmentName(id);
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.LeafDepartmentName)
                        {
                            string id = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                // Passes the single department ID; if no leaf is returned, the ID
                                // itself is shown.
                                cellcontent = GetLeafNodeDepartmentID(new List<string> { id });
                                if (string.IsNullOrEmpty(cellcontent))
                                {
                                    cellcontent = id;
                                }
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.LocationStructureLevelName)
                        {
                            string id = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                cellcontent = FRPTService.GetLocationName(id);
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.LeafLocationName)
                        {
                            string id = _Report.GetLocationColumnLocationID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                cellcontent = GetLeafNodeLocationID(new List<string> { id });
                                if (string.IsNullOrEmpty(cellcontent))
                                {
                                    cellcontent = id;
                                }
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.ParentDepartmentName)
                        {
                            string id = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                cellcontent = "";
                                // Looks up the department's ancestors and shows the Description of
                                // the row whose PID is empty. If that row is not found exactly
                                // once, the cell stays empty. If the lookup returns no rows or no
                                // columns, the department's own name is shown instead.
                                DataTable dt = FRPTService.GetAllParentDepartment(id);
                                if (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0)
                                {
                                    DataRow[] drs = dt.Select("PID=''");
                                    if (drs != null && drs.Length == 1)
                                    {
                                        cellcontent = (drs[0]["Description"] == null ? "" : drs[0]["Description"].ToString());
                                    }
                                }
                                else
                                {
                                    cellcontent = FRPTService.GetDepartmentName(id);
                                }
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        }
                        else if (_Report.Columns[i].ColumnType == RPTColumnType.RootDepartment)
                        {
                            string id = _Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                            if (!string.IsNullOrEmpty(id))
                            {
                                cellcontent = "";
                                // Same ancestor lookup as the parent column, but shows the root's
                                // ID. It falls back to the department ID itself when the lookup
                                // returns nothing usable.
                                DataTable dt = FRPTService.GetAllParentDepartment(id);
                                if (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0)
                                {
                                    DataRow[] drs = dt.Select("PID=''");
                                    if (drs != null && drs.Length == 1)
                                    {
                                        cellcontent = (drs[0]["ID"] == null ? "" : drs[0]["ID"].ToString());
                                    }
                                }
                                else
                                {
                                    cellcontent = id;
                                }
                            }
                            else
                            {
                                if (descflag == "")
                                {
                                    descflag = cellcontent;
                                }
                                else
                                {
                                    cellcontent = "";
                                }
                            }
                        } 
                        #endregion

                        #region set content
                        // An account attribute row counts as data through any name column.
                        if (rptrow.RowType == RPTRowType.AccountAttrRow)
                        {
                            dataflag = true;
                        }


                        // The text is HTML-encoded first and then prefixed with CreateSpace output
                        // for the row indent, so the indent markup is added outside the encoding.
                        cellcontent = RPTPubFun.CreateSpace(rptrow.Indent) + HttpUtility.HtmlEncode(cellcontent);
                        cell.InnerHtml = cellcontent; 
                        #endregion

                        #region set cell style
                        if (_Report as BusinessLineReportInfo != null)
                        {
                            SetCellProperties(cell, rptrow, _Report.Columns[i]);

                            // A business-line cell color is written only when it differs from
                            // #000000, so black cells keep the inherited color.
                            string color = ((BusinessLineReportInfo)Report).GetCell_(rptrow.OrderIndex,_Report.Columns[i].OrderIndex).FontColor(Report);
                            if (color != "#000000")
                            {
                                cell.Style["color"] = color;
                            }
                        }
                        else
                        {
                            if (rptrow.Underling == RPTUnderlineType.SingleLine)
                            {
                                cell.Style.Add("border-bottom", "black 1px solid");
                            }
                            else if (rptrow.Underling == RPTUnderlineType.DoubleLine)
                            {
                                cell.Style.Add("border-bottom", "black 3px double");
                            }
                        }

                        // keep-all stops name text from breaking inside words.
                        cell.Style["wordBreak"] = "keep-all";

                        #endregion
                        #endregion
                    }
                    else
                    {
                        // For all other columns the content depends on row type. Row types not
                        // listed here get no content, only the style applied after the switch.
                        switch (rptrow.RowType)
                        {
                            case RPTRowType.AccountAttrRow:
                                SetColumnAlignment(cell, _Report.Columns[i].Alignment, ALIGN_LEFT);
                                // Account attribute rows count as data in every column, whether or
                                // not a description is shown.
                                dataflag = true;
                                #region extend title
                                if (_Report as BusinessLineReportInfo != null)
                                {


                                    // Only business-line cells flagged as description cells get
                                    // text here. Leading spaces become &nbsp; and the rest is
                                    // encoded, as the comment below explains.
                                    ReportCell cell1 = ((BusinessLineReportInfo)_Report).GetCell(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                                    if (cell1.SelfIsDescriptionCell)
                                    {
                                        string extendRet = cell1.Description.Trim();
                                        // This keeps only the leading whitespace of Description,
                                        // e.g. "   Sales" gives "   ", which becomes three &nbsp;
                                        // so the indent survives HTML whitespace collapsing.
                                        // IndexOf finds the first occurrence of the trimmed text,
                                        // which is the position after the leading whitespace. If
                                        // Description is all whitespace, the trimmed text is ""
                                        // and IndexOf returns 0, so the prefix is empty.
                                        extendRet = cell1.Description.Substring(0, cell1.Description.IndexOf(extendRet));
                                        cell.InnerHtml = extendRet.Replace(" ", "&nbsp;") +
                                                   HttpUtility.HtmlEncode(cell1.Description.Trim());
                                                                                                               
                                        string color = cell1.FontColor(Report);
                                        if (color != "#000000")
                                        {
                                            cell.Style["color"] = color;
                                        }  
                                    }
                                }  
                                #endregion

                                break;
                            case RPTRowType.AccountSetRow:
                            case RPTRowType.FormulaRow:
                            case RPTRowType.ConstRow:
                                // leaveZeroCellBlank, displayAsRed and fontcolor come only from
                                // business-line cell data. Other reports keep the defaults here
                                // and rely on report-level settings below.
                                bool leaveZeroCellBlank = false;
                                bool displayAsRed = false;
                                string fontcolor = "";

                                if (_Report as BusinessLineReportInfo != null)
                                {

                                    ReportCell cellData = ((BusinessLineReportInfo)_Report).GetCell(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);

                                    fontcolor = cellData.FontColor(Report);

                                    // A business-line cell that is not an account, formula,
                                    // constant or department/location description cell is shown as
                                    // plain description text. Only a RowName column keeps the
                                    // description's leading-space indent, using the same
                                    // extraction as the attribute-row branch; other columns get
                                    // the trimmed text alone. The break below leaves only the
                                    // switch, so the style block after it still runs.
                                    if (!cellData.IsAccountCell && !cellData.IsFormulaCell
                                        && !cellData.IsConstCell && !cellData.IsDelOrLocDescriptionCell)
                                    {
                                        string extendRet = "";

                                        if (_Report.Columns[i].ColumnType == RPTColumnType.RowName)
                                        {
                                            SetColumnAlignment(cell, _Report.Columns[i].Alignment, ALIGN_LEFT);
                                            extendRet = cellData.Description.Trim();
                                            extendRet = cellData.Description.Substring(0,cellData.Description.IndexOf(extendRet));
                                        }

                                        cell.InnerHtml = extendRet.Replace(" ", "&nbsp;") + HttpUtility.HtmlEncode(cellData.Description.Trim());

                                        if (fontcolor != "#000000")
                                        {
                                            cell.Style["color"] = fontcolor;
                                        }
                                        
                                        // Such a text cell counts as data, and marks its column,
                                        // only when its trimmed description is not empty and the
                                        // row is visible.
                                        if (cellData.Description.Trim() != ""
                                            && rptrow.Visible && _Report.Columns[i].Visible)
                                        {
                                            dataflag = true;

                                            lock (_lock)
                                            {
                                                _colhasnonzero[i] = true;
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // For account, formula and constant cells, the
                                        // red-negative and blank-zero choices come from the cell
                                        // and the report.
                                        displayAsRed = cellData.DisplayAsRed(Report);
                                        leaveZeroCellBlank = cellData.LeaveZeroCellBlank(_Report);

                                    }
                                }



                                #region name set onto

                                // The display text and the numeric value are read separately for
                                // the same row and column order index. IID and Set from the value
                                // call decide below whether a link is allowed.
                                cellcontent = GetCellFormatedValue(rptrow.OrderIndex, _Report.Columns[i].OrderIndex);
                                string IID, Set;
                                decimal value = GetCellValue(rptrow.OrderIndex, _Report.Columns[i].OrderIndex, out IID, out Set);
                                
                                // With red display on, a negative value turns red and any other
                                // value uses the cell color. #000000 counts as no color and leaves
                                // the style unset.
                                if (displayAsRed)
                                {
                                    if (value < 0)
                                    {
                                        //红色
                                        cell.Style["color"] = "red";
                                    }
                                    else if (fontcolor != "#000000")
                                    {
                                        cell.Style["color"] = fontcolor;
                                    } 
                                }
                                else
                                {
                                    if (fontcolor != "#000000")
                                    {
                                        cell.Style["color"] = fontcolor;
                                    }
                                }

                                #region set cell content: cellcontent, link
                                // Cells in an invisible row are treated as zero, so they never
                                // mark the row or column as having data. Visible cells ask
                                // ValueHasZero, passing both the value and the formatted text.
                                bool valueIsZero = false;
                                if (!_Report.Columns[i].Visible || !rptrow.Visible)
                                {
                                    valueIsZero = true;
                                }
                                else
                                {
                                    valueIsZero = ValueHasZero(value, cellcontent);
                                }
                                // A zero cell is left completely empty, with no link or alignment,
                                // when the report is a RegularReportInfo with LeaveZeroCellBlank
                                // set or the business-line cell asks for it. Example: value 0 in a
                                // regular report with the option on gives a blank cell. With the
                                // option off, the formatted text is shown but dataflag is still
                                // not set.
                                if ((_Report as RegularReportInfo != null && _Report.LeaveZeroCellBlank || leaveZeroCellBlank)&& valueIsZero)
                                {
                                    //空白
                                }
                                else
                                {
                                    // Only non-zero values mark the row as data and column i as
                                    // non-zero, the latter under _lock.
                                    if (!valueIsZero)
                                    {
                                        dataflag = true;

                                       
                                        lock (_lock)
                                        {
                                            _colhasnonzero[i] = true;
                                        }
                                    }
                                    cell.InnerHtml = cellcontent;
                                    // A link is added only when the caller asks for cell links,
                                    // and CanLink decides from IID and Set whether it is usable.
                                    if (addCellLink)
                                    {
                                        SetCellLink(cell, rptrow, _Report.Columns[i], CanLink(IID, Set));
                                    }

                                    SetSpecialDescCell(cell, rptrow, _Report.Columns[i]);

                                    // Numbers default to right alignment unless the column sets
                                    // its own.
                                    SetColumnAlignment(cell, _Report.Columns[i].Alignment, ALIGN_RIGHT);
                                }
                                #endregion

                                #endregion
                                break;
                        }

                        #region set cell style
                        // Style is applied to every non-name cell, including cells left blank
                        // above.
                        if (_Report as BusinessLineReportInfo != null)
                        {
                            SetCellProperties(cell, rptrow, _Report.Columns[i]);
                        }
                        else
                        {
                            if (rptrow.Underling == RPTUnderlineType.SingleLine)
                            {
                                cell.Style.Add("border-bottom", "black 1px solid");
                            }
                            else if (rptrow.Underling == RPTUnderlineType.DoubleLine)
                            {
                                cell.Style.Add("border-bottom", "black 3px double");
                            }
                        }

                        #endregion end set style
                    }
                    // These row attributes are written once per visible column, always with the
                    // same value. A report with no visible column leaves them unset.
                    if (rptrow.Underling == RPTUnderlineType.SingleLine || rptrow.Underling == RPTUnderlineType.DoubleLine)
                    {
                        htmlrow.Attributes["IsUnderling"] = "1";
                    }
                    else
                    {
                        htmlrow.Attributes["IsUnderling"] = "0";
                    }

                    if (rptrow.RowType == RPTRowType.LineRow)
                    {
                        htmlrow.Attributes["IsBlankRow"] = "1";
                    }
                    else
                    {
                        htmlrow.Attributes["IsBlankRow"] = "0";
                    }

                    htmlrow.Cells.Add(cell);
                }
            }

            // A row with no data cell is hidden only when the report hides zero line items. It is
            // still stored in _lstrows like any other row.
            if (!dataflag)
            {
                if (_Report.HideZeroLineItems)
                {
                    htmlrow.Style["visibility"] = "hidden";
                    htmlrow.Style["display"] = "none";

                    if (_Report.UseTreeView && showTree)
                    {
                        //hide
                        htmlrow.Cells[0].Attributes["HD"] = "1";
                    }
                }
            }
            

            // Tags the row with the caller's rowIID.
            htmlrow.Attributes.Add("IID", rowIID);


            // The row is stored and the counter decremented under one lock, so the count never
            // drops before the row is in _lstrows. The pool slot is released afterwards.
            lock (_lock)
            {
                _lstrows.Add(index, htmlrow);
                _threadcount--;
            }
            _pool.Release();
            }
            catch
            {
                // Repeats the success path's cleanup without storing a row, then rethrows with the
                // original stack trace.
                _pool.Release();
                lock (_lock)
                {
                    _threadcount--;
                }
                throw;
            }
        }

        #region ViewFilter

        /// <summary>
        /// 行属性中的ViewFilter_Department
        /// </summary>
        /// <param name="rptrow"></param>
        /// <returns></returns>
        private bool GetVisibleFromViewFilterDept(ReportRow rptrow, List<DataTable> dtchildren)
        {
            // The filter methods share one shape: an empty filter passes, otherwise the
            // comma-separated entries are trimmed and tried one by one.
            if (string.IsNullOrEmpty(rptrow.ViewFilter_Department))
            {
                return true;
            }

            // Entries equal to "all" in any case are skipped rather than matched, so the method
            // returns true only when some other entry is found.
            string[] arrstr = rptrow.ViewFilter_Department.Split(',');
            foreach (string s in arrstr)
            {
                if (s.Trim().ToLower() == "all")
                {
                    continue;
                }

                foreach (DataTable dtchildren_ in dtchildren)
                {
                    // Single quotes are doubled for the DataTable.Select expression, so the ID
                    // O'Neil is queried as ID='O''Neil'. The row passes if any child table has a
                    // matching ID.
                    if (dtchildren_.Select("ID='" + s.Trim().Replace("'", "''") + "'").Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 行属性中的ViewFilter_DepartmentName
        /// </summary>
        /// <param name="rptrow"></param>
        /// <returns></returns>
        private bool GetVisibleFromViewFilterDeptName(ReportRow rptrow, List<DataTable> dtchildren)
        {
            if (string.IsNullOrEmpty(rptrow.ViewFilter_DepartmentName))
            {
                return true;
            }

            string[] arrstr = rptrow.ViewFilter_DepartmentName.Split(',');
            foreach (string s in arrstr)
            {
                if (s.Trim().ToLower() == "all")
                {
                    continue;
                }

                foreach (DataTable dtchildren_ in dtchildren)
                {
                    // Same as the department ID filter, but matches against the Description column
                    // of the child tables.
                    if (dtchildren_.Select("Description='" + s.Trim().Replace("'", "''") + "'").Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 行属性中的ViewFilter_DepartmentType
        /// </summary>
        /// <param name="rptrow"></param>
        /// <returns></returns>
        private bool GetVisibleFromViewFilterDeptType(ReportRow rptrow, List<string> typeList)
        {
            if (string.IsNullOrEmpty(rptrow.ViewFilter_DepartmentType))
            {
                return true;
            }

            // Unlike the ID and name filters, an "all" entry here makes the row visible at once.
            // Other entries are matched against the supplied type list, ignoring case, without
            // consulting the child tables.
            string[] arrstr = rptrow.ViewFilter_DepartmentType.Split(',');
            //部门类型查询时，不应该逐级包含下一级部门
            foreach (string s in arrstr)
            {
                if (s.Trim().ToLower() == "all")
                {
                    return true;
                }

                if (typeList.Exists(t => t.Equals(s.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 行属性中的ViewFilter_Location
        /// </summary>
        /// <param name="rptrow"></param>
        /// <returns></returns>
        private bool GetVisibleFromViewFilterLoc(ReportRow rptrow, List<DataTable> dtchildren)
        {
            if (string.IsNullOrEmpty(rptrow.ViewFilter_Location))
            {
                return true;
            }

            string[] arrstr = rptrow.ViewFilter_Location.Split(',');
            foreach (string s in arrstr)
            {
                if (s.Trim().ToLower() == "all")
                {
                    continue;
                }

                foreach (DataTable dtchildren_ in dtchildren)
                {
                    // Matches location IDs in the location child tables, with the same quote
                    // escaping and "all" skipping as the department filter.
                    if (dtchildren_.Select("ID='" + s.Trim().Replace("'", "''") + "'").Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 行属性中的ViewFilter_LocationName
        /// </summary>
        /// <param name="rptrow"></param>
        /// <returns></returns>
        private bool GetVisibleFromViewFilterLocName(ReportRow rptrow, List<DataTable> dtchildren)
        {
            if (string.IsNullOrEmpty(rptrow.ViewFilter_LocationName))
            {
                return true;
            }

            string[] arrstr = rptrow.ViewFilter_LocationName.Split(',');
            foreach (string s in arrstr)
            {
                if (s.Trim().ToLower() == "all")
                {
                    continue;
                }

                foreach (DataTable dtchildren_ in dtchildren)
                {
                    // Location counterpart of the department name filter, matching on Description.
                    if (dtchildren_.Select("Description='" + s.Trim().Replace("'", "''") + "'").Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #endregion

        #region report self config service

        /// <summary>
        /// Reads FRSParam on every access; nothing is cached here.
        /// </summary>
        private static int FiscalPeriodOffset         
        {
            get { return FRSParam.FrsPeriodOffset; }
        }

        #endregion

        /// <summary>
        /// Reads the company display name from FRSParam each call.
        /// </summary>
        private string GetCompanyString()
        {
            return FRSParam.FrsCompanyDisplayName;
        }
        
    }

    #region create display rows param
    /// <summary>
    /// Holds one display-row request. selectedDept and selectedLoc carry a drill-down department
    /// and location, and rowIID is a Guid here, unlike the string in CreateRowParam.
    /// </summary>
    internal class CreateDisplayRowParam
    {
        public Guid rowIID;
        public int index;
        public ReportRow rptrow;
        public bool showInvisibleRow;
        public List<string> depttypeList;
        public List<DataTable> deptchildren;
        public List<DataTable> locchildren;
        public string selectedDept;
        public string selectedLoc;
        public bool fromFIC;
    }
    #endregion

    #region filter row param
    /// <summary>
    /// ToString shows RowIndex, RowParent, Type and Visible only; Index and Level are left out.
    /// </summary>
    public class HideRow
    {
        public int Index;
        public string RowParent;
        public int RowIndex;
        public bool Visible;
        public RPTRowType Type;
        public int Level;
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}", RowIndex, RowParent, Type, Visible);
        }
    }
    #endregion

    #region get report
    /// <summary>
    /// The query period runs from FromYear/FromMonth to ToYear/ToMonth; CurYear and CurMonth are
    /// separate fields.
    /// </summary>
    public class ReportQueryParam
    {
        /// <summary>
        /// from period
        /// </summary>
        public int FromYear;
        /// <summary>
        /// from period
        /// </summary>
        public int FromMonth;
        /// <summary>
        /// to period
        /// </summary>
        public int ToYear;
        /// <summary>
        /// to period
        /// </summary>
        public int ToMonth;
        public string Department;
        public string Location;
        public string UserID;
        public int CurYear;
        public int CurMonth;
        public Guid key;
    }
    public class ReportDisplayParam
    {
        public string departmentID;
        public int fromMonth;
        public int fromYear;
        public string languageID;
        public string locationID;
        public Guid rptInnerID;
        public int timeZoneOffset;
        public int toMonth;
        public int toYear;
        public string userID;
        //前台传过来的用于二级下钻的部门和账套
        public string selectedDept;
        public string selectedLoc;
    }

    /// <summary>
    /// FRTPData is typed as object, so callers must cast it; FRPTTime holds a time alongside it.
    /// </summary>
    public class FRPTReportData
    {
        public object FRTPData;
        public DateTime FRPTTime;
    }

    /// <summary>
    /// Carries cell data together with an error code and message in one object.
    /// </summary>
    public class FRPTReportCellData
    {
        public DataTable CellData;
        public int ErrorCode;
        public string ErrorMessage;
    }

    #endregion

    #region Comparer
    /// <summary>
    /// 自定义相等比较。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Compare<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// The delegate alone decides equality. With a null delegate, Equals returns false for
        /// every pair, even the same object.
        /// </summary>
        private readonly EqualsComparer<T> _equalsComparer;
        /// <summary>
        /// 构造函数，自定义比较的条件。
        /// </summary>
        /// <param name="equalsComparer"></param>
        public Compare(EqualsComparer<T> equalsComparer)
        {
            _equalsComparer = equalsComparer;
        }
        public bool Equals(T x, T y)
        {
            return _equalsComparer != null && _equalsComparer(x, y);
        }
        /// <summary>
        /// Hash codes come from ToString. In hash-based use such as Distinct or a dictionary, items
        /// the delegate calls equal must also give equal ToString text, or they land in different
        /// buckets and are never compared.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    #endregion
}
