/*
 * Turns report rows into display data, one row per call, and is meant to run on several threads at
 * once. Each worker call takes a parameter bundle and builds the row's display rows without
 * holding a lock. It returns its slot to _pool, then publishes the result into _lstdisplayrows
 * under _lock, keyed by the row's position. Header rows expand into up to three header lines, and
 * a page break becomes a single marker row. Other rows first pass the department and location view
 * filters, then produce one cell per visible column whose type, value, digits, alignment and
 * styling depend on the row type and column type. Business-line reports read formatting from their
 * per-cell settings, while other reports use row and column settings; _lock also guards
 * _threadcount and the shared _colhasnonzero flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {

        /// <summary>
        /// 多线程创建行显示数据
        /// </summary>
        /// <param name="param"></param>
        private void CreateOneRowDisplayData(object param)
        {
            // Every failure in building a row is swallowed here. The pool slot is still returned
            // and the thread count is still decremented.
            try
            {
                // If param is not a CreateDisplayRowParam, p is null and the first member access
                // throws inside the inner try, so the pool slot is still released and the outer
                // catch still decrements the count.
                CreateDisplayRowParam p = param as CreateDisplayRowParam;
                List<ERowDisplayData> rowDisplayData;
                try
                {
                    // The expensive row build runs outside _lock so rows compute in parallel; only
                    // publishing the result is serialized.
                    rowDisplayData = DoCreateOneRowDisplayData(p.rptrow, p.showInvisibleRow, p.depttypeList,
                                      p.deptchildren, p.locchildren, p.selectedDept, p.selectedLoc, p.fromFIC, _isExcelExport);
                }
                finally
                {
                    // Being in a finally, the release happens whether the build returned or threw,
                    // so every acquired slot is given back exactly once per call.
                    _pool.Release();
                }
                lock (_lock)
                {
                    // Results are keyed by the row's position, so rows finished out of order can
                    // still be put back in report order. A duplicate index makes Add throw, and
                    // the catch below swallows that, so the row is lost.
                    _lstdisplayrows.Add(p.index, rowDisplayData);
                    Dictionary<Guid, List<ERowDisplayData>> lstrendered = new Dictionary<Guid, List<ERowDisplayData>>();
                    lstrendered.Add(p.rowIID, rowDisplayData);
                    // The counter is decremented under the same lock as the insert. If an
                    // exception skips this line, the catch below decrements it instead.
                    _threadcount--;
                }
            }
            catch
            {
                // The decrement in the failure path takes the same lock as the success path, so
                // concurrent decrements from other workers cannot interleave with it.
                lock (_lock)
                {
                    _threadcount--;
                }
            }
        }

        /// <summary>
        /// 计算列标题单元格的对齐
        /// </summary>
        /// <param name="headeridx">标题行索引</param>
        /// <param name="def">默认对齐方式</param>
        private void SetHeaderAlignment(ECellDisplayData cell, Models.FRPT.ReportColumn column, int headeridx, ECellAlignment def)
        {
            // Starting at -1 means a headeridx outside 0..2 matches no case, is not 0, and so
            // falls through to Center.
            int headeralign = -1;
            switch (headeridx)
            {
                case 0:
                    headeralign = column.Header1Alignment; break;
                case 1:
                    headeralign = column.Header2Alignment; break;
                case 2:
                    headeralign = column.Header3Alignment; break;
            }
            // A header alignment of 0 means fall back to the column's own alignment. For example,
            // headeridx 1 with Header2Alignment 0 and column Alignment 2 gives Right.
            if (headeralign == 0)
            {
                headeralign = column.Alignment;
            }
            // Code mapping: 0 uses the caller's default, 1 is Left, 2 is Right, and any other
            // value, including -1, is Center.
            if (headeralign == 0)
            {
                cell.Alignment = def;
            }
            else if (headeralign == 1)
            {
                cell.Alignment = ECellAlignment.Left;
            }
            else if (headeralign == 2)
            {
                cell.Alignment = ECellAlignment.Right;
            }
            else
            {
                cell.Alignment = ECellAlignment.Center;
            }
        }

        /// <summary>
        /// 计算列单元格的对齐
        /// </summary>
        /// <param name="columnAlignment">列对齐方式</param>
        /// <param name="def">默认对齐方式</param>
        private void SetColumnAlignment(ECellDisplayData cell, int columnAlignment, ECellAlignment def)
        {
            // This uses the same code mapping as the header version but without a header-level
            // fallback: 0 gives def, 1 Left, 2 Right, anything else Center.
            if (columnAlignment == 0)
            {
                cell.Alignment = def;
            }
            else if (columnAlignment == 1)
            {
                cell.Alignment = ECellAlignment.Left;
            }
            else if (columnAlignment == 2)
            {
                cell.Alignment = ECellAlignment.Right;
            }
            else
            {
                cell.Alignment = ECellAlignment.Center;
            }
        }

        /// <summary>
        /// 设置单元格属性
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="cell">单元格</param>
        /// <param name="col">列</param>
        private void SetCellProperties(ECellDisplayData cell, Models.FRPT.ReportRow row, ReportColumn col)
        {
            // Business-line reports take underline and bold from the individual report cell, found
            // through the row's and column's OrderIndex.
            if (_Report is BusinessLineReportInfo)
            {
                ReportCell rptcell = ((BusinessLineReportInfo)Report).GetCell_(row.OrderIndex, col.OrderIndex);
                // On header rows only the underline is copied here; bold is left for the header
                // code to decide.
                if (row.RowType == RPTRowType.W_Header)
                {                    
                    if (rptcell.UnderLine(Report) == RPTUnderlineType.OneUnderline)
                        cell.UnderLine = ECellUnderLine.OneUnderline;
                    else if (rptcell.UnderLine(Report) == RPTUnderlineType.DoubleUnderline)
                        cell.UnderLine = ECellUnderLine.DoubleUnderline;
                }
                else
                {

                    if (rptcell.UnderLine(Report) == RPTUnderlineType.OneUnderline)
                        cell.UnderLine = ECellUnderLine.OneUnderline;
                    else if (rptcell.UnderLine(Report) == RPTUnderlineType.DoubleUnderline)
                        cell.UnderLine = ECellUnderLine.DoubleUnderline;
                    // Non-header business-line cells get bold from the cell setting, while the
                    // column's own bold is not consulted.
                    cell.Bold = rptcell.Bold(Report);
                }
            }
            else
            {
                // Other reports style every cell of a row the same way, from the row's bold and
                // underline; an underline type other than one or double leaves the cell's
                // underline untouched.
                cell.Bold = row.Bold;
                if (row.Underling == RPTUnderlineType.OneUnderline)
                    cell.UnderLine = ECellUnderLine.OneUnderline;
                else if (row.Underling == RPTUnderlineType.DoubleUnderline)
                    cell.UnderLine = ECellUnderLine.DoubleUnderline;
            }
        }

        /// <summary>
        /// 创建对象行显示数据
        /// </summary>
        /// <param name="rptrow">对象行</param>
        /// <param name="showInvisibleRow">出于设置界面，显示不可见的行</param>
        /// <returns>显示数据</returns>
        private List<ERowDisplayData> DoCreateOneRowDisplayData(ReportRow rptrow, bool showInvisibleRow, List<string> depttypeList,
            List<DataTable> deptchildren, List<DataTable> locchildren, string selectedDept, string selectedLoc, bool fromFIC, bool exportExcel)
        {
            // Header rows skip the view filters and the column loop completely and can return zero
            // to three rows.
            if (rptrow.RowType == RPTRowType.W_Header)
            {
                return CreateHeaderRowDisplayData(rptrow, selectedDept, selectedLoc, fromFIC,_Report.HeaderBold1, _Report.HeaderBold2, _Report.HeaderBold3);
            }


            // An empty returned list means the row is not displayed at all.
            List<ERowDisplayData> retdatas = new List<ERowDisplayData>();

            // A page break yields exactly one row with PageBreaker set and no cells.
            if (rptrow.RowType == RPTRowType.PageBreak)
            {
                ERowDisplayData rddata = new ERowDisplayData();
                rddata.PageBreaker = true;
                retdatas.Add(rddata);
                return retdatas;
            }
            bool deptfilter;
            bool locfilter;
            // Despite the names, deptfilter and locfilter being true means no filter is active.
            // From FIC, a null, empty or whitespace selection disables the filter; otherwise an
            // empty Departments or Locations collection does.
            if (fromFIC)
            {
                deptfilter = string.IsNullOrEmpty(selectedDept) || selectedDept.Trim() == "";
                locfilter = string.IsNullOrEmpty(selectedLoc) || selectedLoc.Trim() == "";
            }
            else
            {
                deptfilter = Departments.Count <= 0;
                locfilter = Locations.Count <= 0;
            }

            // With a department filter active, the row must pass all three department checks; with
            // a location filter active, it must pass both location checks. Any failure returns the
            // empty list and drops the row.
            if ((!deptfilter && (!GetVisibleFromViewFilterDept(rptrow, deptchildren)
                || !GetVisibleFromViewFilterDeptName(rptrow, deptchildren) 
                                || !GetVisibleFromViewFilterDeptType(rptrow, depttypeList)))
                || (!locfilter && (!GetVisibleFromViewFilterLoc(rptrow, locchildren) || !GetVisibleFromViewFilterLocName(rptrow, locchildren))))
            {
                return retdatas;
            }

            // hasValue records whether any cell holds something worth showing; at the end it
            // decides whether HideZeroLineItems removes the row.
            ERowDisplayData rowdata = new ERowDisplayData();
            bool hasValue = false;
            // lineitemdesp makes a code column with no resolved ID show the row description only
            // if no earlier column in this row has already placed it there. The Description column
            // itself always shows it.
            string lineitemdesp = "";
            int valuecolumncount = 0;
            rowdata.DisplayCells = new List<ECellDisplayData>();
            // i indexes Report.Columns, not just visible columns, and is also the index used into
            // _colhasnonzero.
            for (int i = 0; i < Report.Columns.Count; i++)
            {
                // Invisible columns produce no cell, so DisplayCells holds only visible columns,
                // in report column order.
                if (!Report.Columns[i].Visible) continue;
                valuecolumncount++;

                ECellDisplayData celldata = new ECellDisplayData();
                // Each cell carries both the column's and the row's view-filter settings, so later
                // stages can check the cell against either.
                celldata.COL_ADL_Department = Report.Columns[i].ViewFilter_Department;
                celldata.COL_ADL_DepartmentName = Report.Columns[i].ViewFilter_DepartmentName;
                celldata.COL_ADL_DepartmentType = Report.Columns[i].ViewFilter_DepartmentType;
                celldata.COL_ADL_Location = Report.Columns[i].ViewFilter_Location;
                celldata.COL_ADL_LocationName = Report.Columns[i].ViewFilter_LocationName;

                celldata.ROW_ADL_Department = rptrow.ViewFilter_Department;
                celldata.ROW_ADL_DepartmentName = rptrow.ViewFilter_DepartmentName;
                celldata.ROW_ADL_DepartmentType = rptrow.ViewFilter_DepartmentType;
                celldata.ROW_ADL_Location = rptrow.ViewFilter_Location;
                celldata.ROW_ADL_LocationName = rptrow.ViewFilter_LocationName;
                celldata.FontColor = Report.Columns[i].FontColor;
                // Bold and underline are fixed here before any content branch; the branches below
                // change alignment, type and value but not these.
                SetCellProperties(celldata, rptrow, Report.Columns[i]);
                rowdata.DisplayCells.Add(celldata);
                // Every visible column of a blank row gets the fixed marker text, and hasValue is
                // set, so blank rows are never removed by HideZeroLineItems.
                if (rptrow.RowType == RPTRowType.Blank)
                {
                    celldata.DisplayType = ECellDisplayType.Text;
                    SetColumnAlignment(celldata, Report.Columns[i].Alignment, ECellAlignment.Left);
                    celldata.Value = "%^&* blank row %^&*";
                    hasValue = true;
                    continue;
                }
                // Identifier-like columns are text and always mark their column as having content,
                // whatever the row type. The lock is needed because other rows write the same
                // shared array concurrently.
                if (Report.Columns[i].ColumnType == RPTColumnType.Description || Report.Columns[i].ColumnType == RPTColumnType.DepartmentCode
                    || Report.Columns[i].ColumnType == RPTColumnType.LocationCode 
                    || Report.Columns[i].ColumnType == RPTColumnType.DepartmentIDFromSegmentCode
                    || Report.Columns[i].ColumnType == RPTColumnType.LocationIDFromSegmentCode
                    || Report.Columns[i].ColumnType == RPTColumnType.DepartmentDescriptionFromSegmentCode
                    || Report.Columns[i].ColumnType == RPTColumnType.DepartmentIDFromSegmentCodeNew)
                {
                    lock (_lock)
                    {
                        _colhasnonzero[i] = true;
                    }
                    celldata.DisplayType = ECellDisplayType.Text;
                    SetColumnAlignment(celldata, Report.Columns[i].Alignment, ECellAlignment.Left);

                   

                    if (Report.Columns[i].ColumnType == RPTColumnType.Description)
                    {
                        celldata.Value = rptrow.Description;
                        if (lineitemdesp == "")
                            lineitemdesp = rptrow.Description;
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.DepartmentCode)
                    {
                        // The department ID is resolved from the row and column order indexes; if
                        // one is found, its name is shown, otherwise the description fallback
                        // applies.
                        string deptid = Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                            celldata.Value = FRPTService.GetDepartmentName(deptid);
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.DepartmentIDFromSegmentCode)
                    {
                        string deptid = Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        // 根据行号、列号以及源代码获取部门ID。
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            // The leaf-node lookup result is used when non-empty; an empty string
                            // falls back to the raw department ID.
                            celldata.Value = GetLeafNodeDepartmentID(new List<string>() { deptid });
                            if (celldata.Value.ToString() == "")
                            {
                                celldata.Value = deptid;
                            }
                        }
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.LocationCode)
                    {
                        // This mirrors the department-code case, with the location ID looked up
                        // and shown by name.
                        string locid = Report.GetLocationColumnLocationID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                            celldata.Value = FRPTService.GetLocationName(locid);
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.LocationIDFromSegmentCode)
                    {
                        string locid = Report.GetLocationColumnLocationID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (!string.IsNullOrEmpty(locid))
                        {
                            // Same fallback as the department segment case: an empty leaf-node
                            // result shows the raw location ID instead.
                            celldata.Value = GetLeafNodeLocationID(new List<string>() { locid });
                            if (celldata.Value.ToString() == "")
                            {
                                celldata.Value = locid;
                            }
                        }
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.DepartmentDescriptionFromSegmentCode)
                    {
                        string deptid = Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            // This walks the department's parent chain and takes the Description
                            // of the single row whose PID is empty. If zero or several rows match,
                            // Value is not assigned in this branch; if the table is null or empty,
                            // the department name is used.
                            var treeformat = FRPTService.GetAllParentDepartment(deptid);
                            if (treeformat != null && treeformat.Rows.Count > 0 && treeformat.Columns.Count > 0)
                            {
                                var select = treeformat.Select("PID=''");
                                if (select != null && select.Length == 1)
                                {
                                    celldata.Value = select[0]["Description"] == null ? "" : select[0]["Description"].ToString();
                                }
                            }
                            else
                            {
                                celldata.Value = FRPTService.GetDepartmentName(deptid);
                            }
                        }
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }
                    else if (Report.Columns[i].ColumnType == RPTColumnType.DepartmentIDFromSegmentCodeNew)
                    {
                        // This works like the description variant but takes the root row's ID; a
                        // null or empty table falls back to the raw department ID.
                        string deptid = Report.GetDepartmentColumnDepartmentID(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (!string.IsNullOrEmpty(deptid))
                        {
                            var treeformat = FRPTService.GetAllParentDepartment(deptid);
                            if (treeformat != null && treeformat.Rows.Count > 0 && treeformat.Columns.Count > 0)
                            {
                                var select = treeformat.Select("PID=''");
                                if (select != null && select.Length == 1)
                                {
                                    celldata.Value = select[0]["ID"] == null ? "" : select[0]["ID"].ToString();
                                }
                            }
                            else
                            {
                                celldata.Value = deptid;
                            }
                        }
                        else if (lineitemdesp == "")
                        {
                            lineitemdesp = rptrow.Description;
                            celldata.Value = rptrow.Description;
                        }
                        else celldata.Value = "";
                    }

                    // Identifier columns set hasValue only on Normal rows, so on Account, Formula
                    // or Constant rows they alone do not keep a row from HideZeroLineItems.
                    celldata.Indent = rptrow.Indent;
                    if (rptrow.RowType == RPTRowType.Normal)
                        hasValue = true;
                    continue;
                }

                // On Normal rows the remaining columns are left-aligned text. A value is set only
                // for business-line description cells, but hasValue is always true, so Normal rows
                // are always kept.
                if (rptrow.RowType == RPTRowType.Normal)
                {
                    celldata.DisplayType = ECellDisplayType.Text;
                    SetColumnAlignment(celldata, Report.Columns[i].Alignment, ECellAlignment.Left);
                    hasValue = true;

                    if (Report is BusinessLineReportInfo)
                    {
                        ReportCell cell = ((BusinessLineReportInfo)Report).GetCell(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                        if (cell.SelfIsDescriptionCell)
                        {
                            // Indent is the count of leading whitespace. For example, "   Sales "
                            // trims to "Sales", IndexOf returns 3, and the three-space prefix
                            // gives Indent 3; an all-whitespace description trims to "", and
                            // IndexOf("") is 0, so Indent is 0.
                            string indenttext = cell.Description.Trim();
                            indenttext = cell.Description.Substring(0, cell.Description.IndexOf(indenttext));
                            celldata.DisplayType = ECellDisplayType.Text;
                            celldata.Value = cell.Description.Trim();
                            celldata.Indent = indenttext.Length;
                        }
                    }
                    continue;
                }

                // Only Account, Formula and Constant rows get numeric cells; cells of any other
                // row type keep just the styling set above.
                if (rptrow.RowType != RPTRowType.Account && rptrow.RowType != RPTRowType.Formula && rptrow.RowType != RPTRowType.Constant)
                    continue;

                // The column decides the initial percent or value type; a business-line cell can
                // still switch it to Percent below.
                if (Report.Columns[i].ColumnType == RPTColumnType.PercentOfColumn || Report.Columns[i].ColumnType == RPTColumnType.PercentOfRow
                    || Report.Columns[i].DisplayFormat == RPTDigitalFormat.FormatPercent)
                    celldata.DisplayType = ECellDisplayType.Percent;
                else
                    celldata.DisplayType = ECellDisplayType.Value;
                bool asred = false;
                bool valueisspecialdefined = false;
                // In business-line reports, only cells that fetch data take red, percent,
                // leave-blank and digits settings from the cell; every other cell shows its
                // description as text and skips numeric handling.
                if (Report is BusinessLineReportInfo)
                {
                    ReportCell rptcell = ((BusinessLineReportInfo)Report).GetCell(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                    if (rptcell.IsAccountCell || rptcell.IsFormulaCell || rptcell.IsConstCell || rptcell.IsDelOrLocDescriptionCell)
                    {
                        asred = rptcell.DisplayAsRed(_Report);
                        if (rptcell.Percentages(_Report))
                            celldata.DisplayType = ECellDisplayType.Percent;
                        valueisspecialdefined = GetRptCellLeaveZeroCellBland(rptcell);

                        // For an Excel export of a money-formatted column, the column's digit
                        // count is used instead of the cell's own setting.
                        if (exportExcel && Report.Columns[i].DisplayFormat == RPTDigitalFormat.FormatMoney)
                        {
                            if (Report.Columns[i].Digits(Report) != 0)
                                celldata.Digits = Report.Columns[i].Digits(Report);
                            else
                                celldata.Digits = 0;
                        }
                        else
                            celldata.Digits = rptcell.Digits(Report);
                    }
                    else
                    {
                        //非取数单元格，显示单元格描述
                        string indenttext = "";
                        // Only LineItemDescription columns get left alignment and a
                        // leading-whitespace indent; other description cells keep Indent 0 from
                        // the empty indenttext.
                        if (Report.Columns[i].ColumnType == RPTColumnType.LineItemDescription)
                        {
                            SetColumnAlignment(celldata, Report.Columns[i].Alignment, ECellAlignment.Left);
                            indenttext = rptcell.Description.Trim();
                            indenttext = rptcell.Description.Substring(0, rptcell.Description.IndexOf(indenttext));
                        }
                        celldata.DisplayType = ECellDisplayType.Text;
                        celldata.Value = rptcell.Description.Trim();
                        celldata.Indent = indenttext.Length;
                        // A description cell counts as content only when its text is non-blank and
                        // both the row and the column are visible.
                        if (rptcell.Description.Trim() != "" && rptrow.Visible && Report.Columns[i].Visible)
                        {
                            hasValue = true;
                            lock (_lock)
                            {
                                _colhasnonzero[i] = true;
                            }
                        }
                        continue;
                    }
                }
                else
                {
                    // Non-business-line reports take digits from the column, except that a
                    // money-formatted column in an Excel export gets 0 digits.
                    if (exportExcel && Report.Columns[i].DisplayFormat == RPTDigitalFormat.FormatMoney)
                        celldata.Digits = 0;
                    else
                        celldata.Digits = Report.Columns[i].Digits(Report);
                }

                // Red display survives only for negative values; zero and positive values are
                // reset to not red.
                celldata.DisplayAsRed = asred;

                decimal cellvalue = GetCellValue(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                if (cellvalue >= 0 && celldata.DisplayAsRed)
                    celldata.DisplayAsRed = false;
                bool cellvalueIsBeneathZero = false;
                // Hidden rows or columns are treated as zero-like, so they can be blanked and
                // never set hasValue; for visible ones, ValueHasZero decides from both the raw
                // value and its formatted text.
                if (Report.Columns[i].Visible && rptrow.Visible)
                {
                    string celltext = GetCellFormatedValue(rptrow.OrderIndex, Report.Columns[i].OrderIndex);
                    cellvalueIsBeneathZero = ValueHasZero(cellvalue, celltext);
                }
                else
                    cellvalueIsBeneathZero = true;

                // Cells are blanked either by the report-level setting on regular reports or by
                // the cell-level setting on business-line reports. Other report kinds never blank
                // here.
                if (((_Report is RegularReportInfo && _Report.LeaveZeroCellBlank) || valueisspecialdefined) && cellvalueIsBeneathZero)
                {
                        celldata.DisplayType = ECellDisplayType.Text;
                        celldata.Value = "";
                }
                else
                {
                    celldata.Value = cellvalue;
                    if (!cellvalueIsBeneathZero)
                    {
                        hasValue = true;
                        lock (_lock)
                        {
                            _colhasnonzero[i] = true;
                        }
                    }
                    // Digits outside 0..4 are forced to 2; for example, 6 becomes 2, and -1
                    // becomes 2.
                    if (celldata.Digits < 0 || celldata.Digits > 4)
                        celldata.Digits = 2;
                    // Thousands separators are on for every cell except money-formatted cells that
                    // are not percent.
                    if (Report.Columns[i].DisplayFormat != RPTDigitalFormat.FormatMoney || celldata.DisplayType == ECellDisplayType.Percent)
                        celldata.Thousands = true;
                    else
                        celldata.Thousands = false;
                    // 针对特殊列的真实取数
                    if (Report.Columns[i].ColumnType == RPTColumnType.AccountCode || Report.Columns[i].ColumnType == RPTColumnType.AccountDescription)
                    {
                        // Account code and description columns are rendered through a throwaway
                        // HTML cell, and its InnerText replaces the numeric value with text.
                        HtmlTableCell tempCell = new HtmlTableCell();
                        SetSpecialDescCell(tempCell, rptrow, Report.Columns[i]);
                        celldata.DisplayType = ECellDisplayType.Text;
                        celldata.Value = tempCell.InnerText;
                    }
                    else if (celldata.DisplayType != ECellDisplayType.Percent)
                    {
                        //----报表小数处理----------------
                        int unitDivisor = System.Math.Abs((int)_Report.ValueUnit);
                        // Non-percent values are divided by the absolute integer value of
                        // ValueUnit. For example, if that integer is 1000, then 1234567 becomes
                        // 1234.567; percent cells are not scaled.
                        celldata.Value = (decimal)celldata.Value / unitDivisor;
                        // The currency marker is added for currency-formatted columns or for rows
                        // that ask for a money symbol.
                        if (Report.Columns[i].DisplayFormat == RPTDigitalFormat.FormatCurrency || rptrow.ShowMoneySymbol)
                            celldata.Currency = " $";
                    }

                    // Numeric cells default to centered when the column alignment code is 0.
                    SetColumnAlignment(celldata, Report.Columns[i].Alignment, ECellAlignment.Center);
                }
                continue;
            }

            // The row is returned if any cell had content, or if zero line items are not being
            // hidden; otherwise the list stays empty.
            if (hasValue || !Report.HideZeroLineItems)
                retdatas.Add(rowdata);
            return retdatas;
        }


        /// <summary>
        /// 是否显示0
        /// </summary>
        private bool GetRptCellLeaveZeroCellBland(ReportCell rptcell)
        {
            //根据cell自定义逻辑判断是否leavezerocellbland
            if (rptcell.LeaveZeroBlank < 0)
                //报表的定义
                return Report.LeaveZeroCellBlank;
            else
                return rptcell.LeaveZeroBlank > 0;
        }


        /// <summary>
        /// 创建表头行显示数据
        /// </summary>
        /// <returns></returns>
        private List<ERowDisplayData> CreateHeaderRowDisplayData(ReportRow rptrow, string selectedDept, string selectedLoc,
                                                                bool fromFIC, bool headerBold1, bool headerBold2, bool headerBold3)
        {
            // Each header level 0..2 whose column header is not empty produces one display row, so
            // the list holds zero to three rows.
            List<ERowDisplayData> dddatas = new List<ERowDisplayData>();
            for (int i = 0; i < 3; i++)
            {
                if (!Report.ColumnHeaderIsEmpty(i))
                {
                    ERowDisplayData rddata = new ERowDisplayData();
                    // Combination is set on every header line built here.
                    rddata.Combination = true;
                    rddata.DisplayCells = new List<ECellDisplayData>();
                    // j indexes the visible-column list, not Report.Columns, so the cells line up
                    // with the visible cells of body rows.
                    var vcs = Report.VisibleColumns();
                    for (int j = 0; j < vcs.Count; j++)
                    {
                        if (!vcs[j].Visible) continue;
                        ECellDisplayData cell = new ECellDisplayData();
                        cell.DisplayType = ECellDisplayType.Text;
                        string cellcaption = GetColumnTitle(vcs[j], i, selectedDept, selectedLoc, fromFIC);
                        // Only when the first visible column is a Description column does a
                        // non-blank header-row description replace its title, and this happens at
                        // every header level.
                        if (j == 0 && vcs[j].ColumnType == RPTColumnType.Description
                            && rptrow.Description.Trim() != "")
                            cellcaption = rptrow.Description;
                        // The caption before RemoveColumnTitlePreChar processes it is kept in
                        // _originVals, keyed by the cell object.
                        _originVals[cell] = cellcaption;
                        cell.Value = RemoveColumnTitlePreChar(cellcaption);
                        // SetHeaderBold combines the report-level header flags, the column's
                        // per-level settings and the row's bold.
                        cell.Bold = SetHeaderBold(i, headerBold1, headerBold2, headerBold3, rptrow.Bold,
                                        vcs[j].Header1Bold, vcs[j].Header2Bold, vcs[j].Header3Bold);

                        // Text-like columns default to left alignment and the rest default to
                        // center, applied only when the header and column alignment codes are both
                        // 0.
                        if (vcs[j].ColumnType == RPTColumnType.Description || vcs[j].ColumnType == RPTColumnType.DepartmentCode
                            || vcs[j].ColumnType == RPTColumnType.LocationCode
                            || vcs[j].ColumnType == RPTColumnType.DepartmentIDFromSegmentCode
                            || vcs[j].ColumnType == RPTColumnType.LocationIDFromSegmentCode
                            || vcs[j].ColumnType == RPTColumnType.DepartmentDescriptionFromSegmentCode
                            || vcs[j].ColumnType == RPTColumnType.DepartmentIDFromSegmentCodeNew
                            || vcs[j].ColumnType == RPTColumnType.LineItemDescription)
                        {
                            SetHeaderAlignment(cell,vcs[j], i, ECellAlignment.Left);
                        }
                        else
                        {
                            SetHeaderAlignment(cell,vcs[j], i, ECellAlignment.Center);
                        }

                        // The row's underline is applied first; SetHeaderProperties can overwrite
                        // it with per-cell header settings on business-line reports.
                        if (rptrow.Underling == RPTUnderlineType.OneUnderline)
                            cell.UnderLine = ECellUnderLine.OneUnderline;
                        else if (rptrow.Underling == RPTUnderlineType.DoubleUnderline)
                            cell.UnderLine = ECellUnderLine.DoubleUnderline;

                        SetHeaderProperties(cell, rptrow, vcs[j], i);

                        rddata.DisplayCells.Add(cell);
                    }
                    dddatas.Add(rddata);
                }
            }
            return dddatas;
        }

        /// <summary>
        /// 设置表头
        /// </summary>
        private void SetHeaderProperties(ECellDisplayData cell, Models.FRPT.ReportRow row, Models.FRPT.ReportColumn col, int headeridx)
        {
            // Business-line header rows take underline and font color from the cell's settings for
            // this header level. Business-line rows that are not headers get nothing from this
            // method.
            if (_Report is BusinessLineReportInfo)
            {
                ReportCell rptcell = ((BusinessLineReportInfo)Report).GetCell_(row.OrderIndex, col.OrderIndex);
                if (row.RowType == RPTRowType.W_Header)
                {
                    if (rptcell.HeaderUnderLine(Report, headeridx) == RPTUnderlineType.OneUnderline)
                        cell.UnderLine = ECellUnderLine.OneUnderline;
                    else if (rptcell.HeaderUnderLine(Report, headeridx) == RPTUnderlineType.DoubleUnderline)
                        cell.UnderLine = ECellUnderLine.DoubleUnderline;
                    string fontcolor = rptcell.HeaderFontColor(Report, headeridx);
                    // The font color is assigned whatever HeaderFontColor returns, replacing any
                    // earlier value on the cell.
                    cell.FontColor = fontcolor;
                } 
            }
            else
            {
                // Other reports reapply the row's underline, so the result matches what the caller
                // already set.
                if (row.Underling == RPTUnderlineType.OneUnderline)
                    cell.UnderLine = ECellUnderLine.OneUnderline;
                else if (row.Underling == RPTUnderlineType.DoubleUnderline)
                    cell.UnderLine = ECellUnderLine.DoubleUnderline;
            }
        }

        /// <summary>
        /// 设置表头加粗
        /// </summary>
        private bool SetHeaderBold(int idx, bool headerBold1, bool headerBold2, bool headerBold3, bool rowBold, int hp1, int hp2, int hp3)
        {
            // For the given level, a column setting of -1 inherits the report-level flag and 1
            // forces bold. Any other value, such as 0, does not make the header bold at this step.
            bool asBold = false;
            switch (idx)
            {
                case 0:
                    if (hp1 == -1 && headerBold1)
                        asBold = true;
                    else if (hp1 == 1)
                    {
                        asBold = true;
                        headerBold1 = true;
                    }
                    break;
                case 1:
                    if (hp2 == -1 && headerBold2)
                        asBold = true;
                    else if (hp2 == 1)
                    {
                        asBold = true;
                        headerBold2 = true;
                    }
                    break;
                case 2:
                    if (hp3 == -1 && headerBold3)
                        asBold = true;
                    else if (hp3 == 1)
                    {
                        asBold = true;
                        headerBold3 = true;
                    }
                    break;
            }
            // Row bold applies only when none of the three report-level header flags is set. For
            // example, with all flags false, hp1 0 and rowBold true, level 0 is bold; with
            // headerBold1 true, idx 1, hp2 -1 and headerBold2 false, the result is not bold even
            // though rowBold is true.
            if (!headerBold1 && !headerBold2 && !headerBold3 && rowBold)
                asBold = true;
            return asBold;
        }
    }
}
