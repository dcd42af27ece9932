/*
 * Builds the HTML header rows that sit above a report's body, one row for each of up to three
 * header levels, and skips a level whose column header is empty. For each level it walks the
 * columns from left to right. When combining is on, it merges neighbouring columns whose titles
 * compare equal into one cell whose width is the sum of theirs. It closes a cell each time the
 * title changes, and once more at the last column. Each cell gets alignment, an encoded title,
 * width, visibility, bold, underline and colour from the column and row settings. The first
 * CreateReportHeaderRow overload stores its rows in the shared _lstrows under _lock, keyed by
 * index plus level. The other overloads append rows directly to the table they are given, and an
 * exception while building a level leaves that level's row out.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        /// <summary>
        /// 设置表头列对齐方式
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="column"></param>
        /// <param name="headeridx"></param>
        /// <param name="def">默认对齐方式</param>
        private void SetHeaderColumnAlignment(HtmlTableCell cell, ReportColumn column, int headeridx, string def)
        {
            // align starts at -1, so a headeridx outside 0–2 reads none of the per-level settings
            // and goes straight to the comparisons below.
            int align = -1;
            switch (headeridx)
            {
                case 0:
                    align = column.Header1Alignment;
                    break;
                case 1:
                    align = column.Header2Alignment;
                    break;
                case 2:
                    align = column.Header3Alignment;
                    break;
            }
            // A per-level Inherit falls back to the column's own Alignment. For example,
            // Header2Alignment = Inherit with Alignment = Center gives a centred cell for level 1.
            if (align == (int)RPTAlignment.Inherit)//从上级继承
                align = column.Alignment;

            // Inherit at both levels uses the caller's default. Left and Center map directly, and
            // any other value, including -1 when it matches no listed member, ends up
            // right-aligned.
            if (align == (int)RPTAlignment.Inherit)
                cell.HorizontalAlign(def);
            else if (align == (int)RPTAlignment.Left)
                cell.HorizontalAlign(ALIGN_LEFT);
            else if (align == (int)RPTAlignment.Center)
                cell.HorizontalAlign(ALIGN_CENTER);
            else
                cell.HorizontalAlign(ALIGN_RIGHT);
        }
        /// <summary>
        /// Maps a single alignment value to the cell in the same way as SetHeaderColumnAlignment,
        /// but without the per-level lookup and the fallback to the column's Alignment.
        /// </summary>
        private void SetColumnAlignment(HtmlTableCell cell, int columnAlignment, string def)
        {
            if (columnAlignment == (int)RPTAlignment.Inherit)
                cell.HorizontalAlign(def);
            else if (columnAlignment == (int)RPTAlignment.Left)
                cell.HorizontalAlign(ALIGN_LEFT);
            else if (columnAlignment == (int)RPTAlignment.Center)
                cell.HorizontalAlign(ALIGN_CENTER);
            else
                cell.HorizontalAlign(ALIGN_RIGHT);
        }

        /// <summary>
        /// 设置表头列属性
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="headeridx"></param>
        private void SetHeaderColumnProperties(HtmlGenericControl cell, ReportRow row, ReportColumn col, int headeridx)
        {
            // Finds the report cell at this row's and this column's OrderIndex. The cast requires
            // the report to be a BusinessLineReportInfo, and the caller in CreateReportHeaderRow
            // only calls this after checking that.
            ReportCell rptcell = ((BusinessLineReportInfo)Report).GetCell_(row.OrderIndex, col.OrderIndex);

            // Only header-type rows get a border. The double line is 3px because a CSS double
            // border needs at least that width to draw two separate lines.
            if (row.RowType == RPTRowType.HeadRow)
            {
                if (rptcell.HeaderUnderLine(Report, headeridx) == RPTUnderlineType.Underline)
                    cell.Style.Add("border-bottom", "black 1px solid");
                else if (rptcell.HeaderUnderLine(Report, headeridx) == RPTUnderlineType.Doubleline)
                    cell.Style.Add("border-bottom", "black 3px double");
            }
        }

        /// <summary>
        /// index is the base key in _lstrows, and level i is stored at index + i. For example,
        /// index 10 gives keys 10, 11 and 12, and a skipped level leaves its key unused. The three
        /// headerbold flags are the report-wide bold settings for levels 0–2 and go to
        /// SetHeaderBold.
        /// </summary>
        protected void CreateReportHeaderRow(int index, ReportRow rptrow, bool isCombination, bool showTree, bool headerbold1, bool headerbold2, bool headerbold3)
        {
            // cols[0] is read below without a check, so an empty list throws inside the try and no
            // row is produced for that level.
            List<ReportColumn> cols = _Report.VisibleColumns();
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    //Header 空，则跳过
                    if (_Report.ColumnHeaderIsEmpty(i)) continue;

                    HtmlTableRow headerRow = new HtmlTableRow();
                    // Each header row gets a new GUID in its urid attribute, so rows from separate
                    // calls or levels never share a value.
                    headerRow.Attributes["urid"] = Guid.NewGuid().ToString();

                    HtmlTableCell cell;
                    int colspan = 1;
                    // preCellTitle is the title of the run of columns that is currently open, and
                    // the run starts at column 0.
                    string preCellTitle = GetColumnTitle(cols[0], i);

                    // A nonblank row description replaces the first column's title when that
                    // column is a description column. Trim() is called on Description, so a null
                    // description throws and that level is dropped by the catch.
                    if (cols[0].ColumnType == RPTColumnType.Description && rptrow.Description.Trim() != "")
                    {
                        preCellTitle = rptrow.Description;
                    }

                    // colwidth accumulates the pixel width of the open run, and a hidden column
                    // adds 0.
                    int colwidth = cols[0].Width;

                    if (!cols[0].Visible)
                        colwidth = 0;

                    // At each j, the loop either extends the open run with column j or closes the
                    // run covering columns j-colspan through j-1 and starts a new run at j. For
                    // example, titles A, A, B with widths 100, 80, 60 give colspan 2 and width 180
                    // at j=1. At j=2 that emits an A cell with colspan 2 and width 180, then the
                    // last-column block emits B with width 60.
                    for (int j = 1; j < cols.Count; j++)
                    {
                        // When isCombination is false, every column gets its own cell, even if its
                        // title matches its neighbour's.
                        if (isCombination && ColumnTitleIsEqual(preCellTitle, GetColumnTitle(cols[j], i)))
                        {
                            colspan++;
                            if (cols[j].Visible)
                            {
                                colwidth += cols[j].Width;
                            }
                        }
                        else
                        {
                            cell = new HtmlTableCell();
                            // j - colspan is the first column of the run being closed, and its
                            // per-level bold settings decide the bold for the whole merged cell.
                            SetHeaderBold(i, cell, headerbold1, headerbold2, headerbold3, rptrow.Bold, cols[j - colspan].Header1Bold, cols[j - colspan].Header2Bold, cols[j - colspan].Header3Bold);
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;

                            // The alignment default comes from the last column of the run.
                            // Text-like column types default to left and the rest default to
                            // right. A merged cell is always centred and ignores the column's
                            // alignment settings.
                            if (cols[j - 1].ColumnType == RPTColumnType.Description ||
                                cols[j - 1].ColumnType == RPTColumnType.Subject ||
                                cols[j - 1].ColumnType == RPTColumnType.SubjectVirtual ||
                                cols[j - 1].ColumnType == RPTColumnType.ImportedField ||
                                cols[j - 1].ColumnType == RPTColumnType.ImportedFormula ||
                                cols[j - 1].ColumnType == RPTColumnType.CustomizedPrintField ||
                                cols[j - 1].ColumnType == RPTColumnType.DateFormat ||
                                cols[j - 1].ColumnType == RPTColumnType.BusinessField)
                            {
                                if (cell.ColSpan == 1)
                                    SetHeaderColumnAlignment(cell, cols[j - 1], i, ALIGN_LEFT);
                                else
                                {
                                    cell.HorizontalAlign(ALIGN_CENTER);
                                }
                            }
                            else
                            {
                                if (cell.ColSpan == 1)
                                    SetHeaderColumnAlignment(cell, cols[j - 1], i, ALIGN_RIGHT);
                                else
                                {
                                    cell.HorizontalAlign(ALIGN_CENTER);
                                }
                            }
                            // The choice of whether to add the hidden padding character also
                            // depends on the last column of the run.
                            RPTColumnType ctype = cols[j - 1].ColumnType;

                            HtmlGenericControl divControl = new HtmlGenericControl("div");
                            // The single | evaluates every comparison, which has no effect here
                            // because they are plain equality checks. Agio columns get the padding
                            // only when they are not shown as integers.
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && cols[j - 1].DisplayFormat != RPTDigitalFormat.Integer))
                            {
                                string columnTitle = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                                // An invisible ")" keeps its width in the layout, so these titles
                                // are pushed left by the width of that character. An empty title
                                // gets &nbsp; so the div keeps its height.
                                divControl.InnerHtml = string.IsNullOrEmpty(columnTitle) ? "&nbsp;" : columnTitle + "<span style='visibility:hidden;'>)</span>";
                                cell.Controls.Add(divControl);
                            }
                            else
                            {
                                // The title is HTML-encoded after any prefix is removed, so text
                                // from report settings cannot add markup to the cell.
                                string columnTitle = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                                divControl.InnerHtml = string.IsNullOrEmpty(columnTitle) ? "&nbsp;" : columnTitle;
                                cell.Controls.Add(divControl);
                            }
                            // Width is written as a bare number string, which is the summed width
                            // of every visible column in the run.
                            cell.Width = colwidth.ToString();

                            // Only a single hidden column is fully hidden. A merged cell stays
                            // displayed even if some of the columns it spans are hidden.
                            if (!cols[j - 1].Visible && cell.ColSpan == 1)
                            {
                                cell.Style["visibility"] = "hidden";
                                cell.Style["display"] = "none";
                            }
                            // For business-line reports, the underline and font colour come from
                            // the report cell at this row and the run's first column. A colour of
                            // #000000 leaves the style unset, so inherited colour applies.
                            var businessLineReport = _Report as BusinessLineReportInfo;
                            if (businessLineReport != null)
                            {
                                SetHeaderColumnProperties(divControl, rptrow, cols[j - colspan], i);
                                string fontColor = businessLineReport.GetCell_(rptrow.OrderIndex, cols[j - colspan].OrderIndex).HeaderFontColor(_Report, i);
                                if (fontColor != "#000000")
                                {
                                    cell.Style["color"] = fontColor;
                                }
                            }
                            else
                            {
                                // Other reports use the row's underline setting instead, expressed
                                // as a CSS class rather than an inline border.
                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.CssClass("single");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.CssClass("double");
                                }
                            }

                            headerRow.Cells.Add(cell);

                            // Column j opens the next run with colspan 1 and its own width, or 0
                            // if it is hidden.
                            preCellTitle = GetColumnTitle(cols[j], i);
                            colspan = 1;
                            if (cols[j].Visible)
                            {
                                colwidth = cols[j].Width;
                            }
                            else
                            {
                                colwidth = 0;
                            }
                        }

                        // The last column always closes the run that is still open. That run now
                        // ends at j and starts at j - colspan + 1. This also runs right after the
                        // else branch above, in which case it emits column j alone.
                        if (j == cols.Count - 1)
                        {
                            cell = new HtmlTableCell();
                            SetHeaderBold(i, cell, headerbold1, headerbold2, headerbold3, rptrow.Bold, cols[j - colspan + 1].Header1Bold, cols[j - colspan + 1].Header2Bold, cols[j - colspan + 1].Header3Bold);
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;
                            // Unlike the cells above, the final cell defaults to right alignment
                            // whatever its column type.
                            if (cell.ColSpan == 1)
                                SetHeaderColumnAlignment(cell, cols[j - colspan + 1], i, ALIGN_RIGHT);
                            else
                            {
                                cell.HorizontalAlign(ALIGN_CENTER);
                            }

                            HtmlGenericControl divControl = new HtmlGenericControl("div");
                            // The padding check uses the last column, cols[j], because that is
                            // where this run ends.
                            RPTColumnType ctype = cols[j].ColumnType;
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && cols[j].DisplayFormat != RPTDigitalFormat.Integer))
                            {
                                // A null or empty encoded title is replaced with &nbsp; so that
                                // the div keeps its height.
                                string columnTitle = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                                divControl.InnerHtml = String.IsNullOrEmpty(columnTitle) ? "&nbsp;" : columnTitle + "<span style='visibility:hidden;'>)</span>";
                                cell.Controls.Add(divControl);
                            }
                            else
                            {
                                string columnTitle = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                                divControl.InnerHtml = String.IsNullOrEmpty(columnTitle) ? "&nbsp;" : columnTitle;
                                cell.Controls.Add(divControl);
                            }
                            cell.Width = colwidth.ToString();

                            // The same rule as above applies: only a single hidden column is fully
                            // hidden.
                            if (!cols[j].Visible && cell.ColSpan == 1)
                            {
                                cell.Style["visibility"] = "hidden";
                                cell.Style["display"] = "none";
                            }
                            var businessLineReport = _Report as BusinessLineReportInfo;
                            if (businessLineReport != null)
                            {
                                // The underline and colour come from the report cell under the
                                // run's first column, cols[j - colspan + 1].
                                SetHeaderColumnProperties(divControl, rptrow, cols[j - colspan + 1], i);
                                string fontColor = businessLineReport.GetCell_(rptrow.OrderIndex, cols[j - colspan + 1].OrderIndex).HeaderFontColor(_Report, i);
                                if (fontColor != "#000000")
                                {
                                    cell.Style["color"] = fontColor;
                                }
                            }
                            else
                            {
                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.CssClass("single");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.CssClass("double");
                                }
                            }

                            headerRow.Cells.Add(cell);
                        }
                    }

                    // The tree expand cell is inserted in front only after all title cells are
                    // built, so it takes no part in merging or width sums. Both UseTreeView and
                    // showTree must be true.
                    if (_Report.UseTreeView & showTree)
                    {
                        headerRow.Cells.Insert(0, GetTreeExpandCell(rptrow));
                    }

                    // _lstrows is shared by the renderer, so the lock keeps concurrent calls from
                    // corrupting it while a row is added.
                    lock (_lock)
                    {
                        _lstrows.Add(index + i, headerRow);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Takes its columns from colidxs, looked up with Report.GetColumn, instead of the
        /// visible-column list. It always combines equal titles and ignores column visibility, so
        /// hidden columns still add their width. It appends each level's row directly to rtpTable.
        /// </summary>
        protected void CreateReportHeaderRow(ref HtmlTable rtpTable, ReportRow rptrow, int[] colidxs)
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    //Header 空，则跳过
                    if (Report.ColumnHeaderIsEmpty(i)) continue;

                    HtmlTableRow headerRow = new HtmlTableRow();
                    HtmlTableCell cell;
                    int colspan = 1;
                    // colidxs[0] is read without a check, so an empty array throws and that level
                    // is dropped by the catch.
                    string preCellTitle = GetColumnTitle(Report.GetColumn(colidxs[0]), i);

                    if (Report.GetColumn(colidxs[0]).ColumnType == RPTColumnType.Description && rptrow.Description.Trim() != "")
                    {
                        preCellTitle = rptrow.Description;
                    }

                    int colwidth = Report.GetColumn(colidxs[0]).Width;
                    // Uses the same run-building scheme as the first overload: each title change
                    // closes the run covering colidxs[j - colspan] through colidxs[j - 1].
                    for (int j = 1; j < colidxs.Length; j++)
                    {
                        // Equal titles always merge here, because this overload has no
                        // isCombination switch.
                        if (ColumnTitleIsEqual(preCellTitle, GetColumnTitle(Report.GetColumn(colidxs[j]), i)))
                        {
                            colspan++;
                            colwidth += Report.GetColumn(colidxs[j]).Width;
                        }
                        else
                        {
                            cell = new HtmlTableCell();
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;

                            // This overload's text-like set has no CustomizedPrintField or
                            // DateFormat. Text-like runs are left-aligned even when merged, and
                            // other merged runs are centred.
                            if (Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.Description ||
                                Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.Subject ||
                                Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.SubjectVirtual ||
                                Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.ImportedField ||
                                Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.ImportedFormula ||
                                Report.GetColumn(colidxs[j - 1]).ColumnType == RPTColumnType.BusinessField)
                            {
                                cell.HorizontalAlign(ALIGN_LEFT);
                            }
                            else
                            {
                                if (cell.ColSpan == 1)
                                    cell.HorizontalAlign(ALIGN_RIGHT);
                                else
                                {
                                    cell.HorizontalAlign(ALIGN_CENTER);
                                }
                            }
                            RPTColumnType ctype = Report.GetColumn(colidxs[j - 1]).ColumnType;
                            // Adds the hidden ")" for the same column types as the first overload.
                            // There is no &nbsp; fallback, so an empty title leaves the cell
                            // empty.
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && Report.GetColumn(colidxs[j - 1]).DisplayFormat != RPTDigitalFormat.Integer))
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle)) + "<span style='visibility:hidden;'>)</span>";
                            else
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                            cell.Width = colwidth.ToString();

                            // Business-line reports pass styling to SetCellProperties. Otherwise
                            // the row's Bold flag and underline are written as inline styles.
                            if (_Report is BusinessLineReportInfo)
                            {
                                SetCellProperties(cell, rptrow, Report.GetColumn(colidxs[j]));
                            }
                            else
                            {
                                if (rptrow.Bold)
                                    cell.Style["font-weight"] = "bold";

                                // The underline is an inline bottom border rather than a CSS
                                // class. The 3px width lets a double border show two lines.
                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.Style.Add("border-bottom", "black 1px solid");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.Style.Add("border-bottom", "black 3px double");
                                }
                            }

                            headerRow.Cells.Add(cell);

                            preCellTitle = GetColumnTitle(Report.GetColumn(colidxs[j]), i);
                            colspan = 1;
                            // The width of a new run starts at the next column's full width,
                            // because this overload does not check visibility.
                            colwidth = Report.GetColumn(colidxs[j]).Width;
                        }

                        // Closes the final open run, which ends at colidxs[j]. It is right-aligned
                        // when it spans one column and centred when it spans more, whatever the
                        // column type.
                        if (j == colidxs.Length - 1)
                        {
                            cell = new HtmlTableCell();
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;
                            if (cell.ColSpan == 1)
                                cell.HorizontalAlign(ALIGN_RIGHT);
                            else
                            {
                                cell.HorizontalAlign(ALIGN_CENTER);
                            }
                            RPTColumnType ctype = Report.GetColumn(colidxs[j]).ColumnType;
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && Report.GetColumn(colidxs[j]).DisplayFormat != RPTDigitalFormat.Integer))
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle)) + "<span style='visibility:hidden;'>)</span>";
                            else
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                            cell.Width = colwidth.ToString();

                            // Uses the same styling split as above, applied to the final cell.
                            if (_Report is BusinessLineReportInfo)
                            {
                                SetCellProperties(cell, rptrow, Report.GetColumn(colidxs[j]));
                            }
                            else
                            {
                                if (rptrow.Bold)
                                    cell.Style["font-weight"] = "bold";

                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.Style.Add("border-bottom", "black 1px solid");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.Style.Add("border-bottom", "black 3px double");
                                }
                            }

                            headerRow.Cells.Add(cell);
                        }
                    }
                    // The row is added to the table only after all its cells succeed, so a failure
                    // partway through leaves no partial row.
                    rtpTable.Rows.Add(headerRow);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Calls the table-writing overload with combining turned on.
        /// </summary>
        protected void CreateReportHeaderRow(ref HtmlTable rtpTable, ReportRow rptrow, bool showTree)
        {
            CreateReportHeaderRow(ref rtpTable, rptrow, true, showTree);
        }

        /// <summary>
        /// Builds the same rows as the first overload, but appends them to rtpTable instead of
        /// _lstrows. Bold comes only from the row, borders are inline styles, and no urid attribute
        /// is set.
        /// </summary>
        protected void CreateReportHeaderRow(ref HtmlTable rtpTable, ReportRow rptrow, bool isCombination, bool showTree)
        {
            List<ReportColumn> cols = _Report.VisibleColumns();
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    //Header 空，则跳过
                    if (_Report.ColumnHeaderIsEmpty(i)) continue;

                    HtmlTableRow headerRow = new HtmlTableRow();

                    HtmlTableCell cell;
                    int colspan = 1;
                    // The first column opens the first run, and its title may be replaced by the
                    // row description below.
                    string preCellTitle = GetColumnTitle(cols[0], i);

                    if (cols[0].ColumnType == RPTColumnType.Description && rptrow.Description.Trim() != "")
                    {
                        preCellTitle = rptrow.Description;
                    }

                    // The width of the open run, where a hidden first column contributes 0.
                    int colwidth = cols[0].Width;

                    if (!cols[0].Visible)
                        colwidth = 0;

                    for (int j = 1; j < cols.Count; j++)
                    {
                        // When isCombination is false, each column is emitted as its own cell.
                        if (isCombination && ColumnTitleIsEqual(preCellTitle, GetColumnTitle(cols[j], i)))
                        {
                            colspan++;
                            if (cols[j].Visible)
                            {
                                colwidth += cols[j].Width;
                            }
                        }
                        else
                        {
                            cell = new HtmlTableCell();
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;
                            // This overload's text-like set matches the first overload's, but
                            // text-like runs stay left-aligned even when merged.
                            if (cols[j - 1].ColumnType == RPTColumnType.Description ||
                                cols[j - 1].ColumnType == RPTColumnType.Subject ||
                                cols[j - 1].ColumnType == RPTColumnType.SubjectVirtual ||
                                cols[j - 1].ColumnType == RPTColumnType.ImportedField ||
                                cols[j - 1].ColumnType == RPTColumnType.ImportedFormula ||
                                cols[j - 1].ColumnType == RPTColumnType.CustomizedPrintField ||
                                cols[j - 1].ColumnType == RPTColumnType.DateFormat ||
                                cols[j - 1].ColumnType == RPTColumnType.BusinessField
                                )
                            {
                                cell.HorizontalAlign(ALIGN_LEFT);
                            }
                            else
                            {
                                if (cell.ColSpan == 1)
                                    cell.HorizontalAlign(ALIGN_RIGHT);
                                else
                                {
                                    cell.HorizontalAlign(ALIGN_CENTER);
                                }
                            }
                            // The type used for the padding check is that of the run's last
                            // column.
                            RPTColumnType ctype = cols[j - 1].ColumnType;
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && cols[j - 1].DisplayFormat != RPTDigitalFormat.Integer))
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle)) + "<span style='visibility:hidden;'>)</span>";
                            else
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                            cell.Width = colwidth.ToString();

                            // Only a single hidden column is hidden. A merged cell stays visible.
                            if (!cols[j - 1].Visible && cell.ColSpan == 1)
                            {
                                cell.Style["visibility"] = "hidden";
                                cell.Style["display"] = "none";
                            }

                            // Business-line reports are styled through SetCellProperties with the
                            // run's last column. Other reports get inline bold and borders taken
                            // from the row.
                            if (_Report is BusinessLineReportInfo)
                            {
                                SetCellProperties(cell, rptrow, cols[j - 1]);
                            }
                            else
                            {
                                if (rptrow.Bold)
                                    cell.Style["font-weight"] = "bold";

                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.Style.Add("border-bottom", "black 1px solid");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.Style.Add("border-bottom", "black 3px double");
                                }
                            }

                            headerRow.Cells.Add(cell);

                            // Column j starts the next run, with width 0 when it is hidden.
                            preCellTitle = GetColumnTitle(cols[j], i);
                            colspan = 1;
                            if (cols[j].Visible)
                            {
                                colwidth = cols[j].Width;
                            }
                            else
                            {
                                colwidth = 0;
                            }
                        }

                        // The last column closes the open run, which starts at j - colspan + 1.
                        if (j == cols.Count - 1)
                        {
                            cell = new HtmlTableCell();
                            cell.RowSpan = 1;
                            cell.ColSpan = colspan;
                            // The final cell is right-aligned when it spans one column and centred
                            // when it spans more, without the text-type check.
                            if (cell.ColSpan == 1)
                                cell.HorizontalAlign(ALIGN_RIGHT);
                            else
                            {
                                cell.HorizontalAlign(ALIGN_CENTER);
                            }
                            // The padding check uses the run's last column, cols[j].
                            RPTColumnType ctype = cols[j].ColumnType;
                            if (ctype == RPTColumnType.Index | ctype == RPTColumnType.OP | ctype == RPTColumnType.DebitCreditAggregation |
                                (ctype == RPTColumnType.Agio && cols[j].DisplayFormat != RPTDigitalFormat.Integer))
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle)) + "<span style='visibility:hidden;'>)</span>";
                            else
                                cell.InnerHtml = HttpUtility.HtmlEncode(RemoveColumnTitlePreChar(preCellTitle));
                            cell.Width = colwidth.ToString();

                            // Hides the final cell only when it covers a single hidden column.
                            if (!cols[j].Visible && cell.ColSpan == 1)
                            {
                                cell.Style["visibility"] = "hidden";
                                cell.Style["display"] = "none";
                            }

                            // Applies the same styling split as above to the final cell.
                            if (_Report is BusinessLineReportInfo)
                            {
                                SetCellProperties(cell, rptrow, cols[j - 1]);
                            }
                            else
                            {
                                if (rptrow.Bold)
                                    cell.Style["font-weight"] = "bold";

                                if (rptrow.Underling == RPTUnderlineType.Underline)
                                {
                                    cell.Style.Add("border-bottom", "black 1px solid");
                                }
                                else if (rptrow.Underling == RPTUnderlineType.Doubleline)
                                {
                                    cell.Style.Add("border-bottom", "black 3px double");
                                }
                            }

                            headerRow.Cells.Add(cell);
                        }
                    }//End for
                    // The tree cell goes first and is added after the title cells, so it is not
                    // part of the merged spans.
                    if (_Report.UseTreeView & showTree)
                    {
                        headerRow.Cells.Insert(0, GetTreeExpandCell(rptrow));
                    }

                    // The row is appended only after every cell is built, and a failure at any
                    // step drops the whole level.
                    rtpTable.Rows.Add(headerRow);
                }
                catch
                {
                }
            }
        }
    }
}
