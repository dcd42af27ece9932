/*
 * Builds an XPS document in memory from an export description object and returns its bytes. It
 * handles four kinds of object: tables (IsGrid), reports made of display rows, free-chart cell
 * layouts, and, for anything else, a single image. CreateXpsDocument first fixes margins and
 * width, estimates the pivot panel heights and sizes the data area, and keeps these in fields that
 * page splitting and CreateFixedPage read later. For the paged kinds it splits rows into per-page
 * counts; for each page CreateFixedPage builds the caption, title, pivot panels and an empty data
 * grid, and the matching Draw method fills that grid with the page's slice. The formatting helpers
 * at the end turn free-chart cell data into display text.
 */
using FI.FIC.Contracts.DataObjects.Chart;
using FreeChartCellType = FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCellType;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Serialization;
using Image = System.Windows.Controls.Image;

namespace FI.FIC.Export
{
    /// <summary>
    /// Layout state lives in fields that each CreateXpsDocument call recomputes before any page is
    /// drawn.
    /// </summary>
    public class ExportToXPS
    {
        /// <summary>
        /// Width and height of the data body, computed by GetDataGridSize for the current export.
        /// Page splitting subtracts 40 from its height, and the pivot panels take its width.
        /// </summary>
        Size _dataSize;
        /// <summary>
        /// Heights that GetWrapPanelHeight estimates for the pivot strips above and below the body.
        /// They are added into the page height sum and subtracted again when the data height is
        /// derived.
        /// </summary>
        double _topPivotHeight;
        double _bottomPivotHeight;
        string _Language = string.Empty;
        /// <summary>
        /// Returns the bytes of a complete XPS package. memo reaches only the single-page image
        /// branch, where CreateFixedPage places it under the data body.
        /// </summary>
        public byte[] CreateXpsDocument(XpsObject xpsObj, string memo = null)
        {
            FixedPage[] fPages = null;
            FixedPage fPage = null;
            Grid dataGrid = null;
            MemoryStream ms = null;
            // AdjustSize must run first: it fills in default margins and widens PageSize.Width,
            // which both the pivot height estimate and GetDataGridSize read.
            AdjustSize(xpsObj);
            _topPivotHeight = GetWrapPanelHeight(xpsObj, true, xpsObj.PageSize.Width);
            _bottomPivotHeight = GetWrapPanelHeight(xpsObj, false, xpsObj.PageSize.Width);
            // GetDataGridSize reads the two pivot heights stored just above. For paged kinds it
            // also writes xpsObj.PageSize.Height, which CreateFixedPage uses as the page height.
            // Its result sets the height budget for page splitting.
            _dataSize = GetDataGridSize(xpsObj);
            // Stays 1 for the image branch. The page assembly loop below indexes both pcs and
            // fPages up to this count, so it must equal fPages.Length.
            int pageCount = 1;
            if (xpsObj.IsGrid)
            {
                // Each entry is the number of data rows on that page, e.g. [20, 20, 5] for 45 rows
                // at 20 per page.
                int[] pages = GetPageCount(xpsObj);
                pageCount = pages.Length;
                fPages = new FixedPage[pageCount];

                int startPos = 0;
                int endPos = 0;
                for (int k = 0; k < pages.Length; k++)
                {
                    // Each page gets its own FixedPage and its own empty data grid;
                    // CreateFixedPage has already drawn the caption, title and pivot panels on it.
                    fPage = CreateFixedPage(xpsObj, out dataGrid);
                    // startPos is the sum of the earlier page sizes and endPos is exclusive, so
                    // with [20, 20, 5] page 2 covers rows 40 to 44.
                    startPos = GetPageRecordCount(k, pages);
                    endPos = startPos + pages[k];
                    // IsGrid objects are handled as XpsTableObject here, the same way GetPageCount
                    // handles them.
                    DrawDataGrid(dataGrid, startPos, endPos, xpsObj as XpsTableObject);
                    fPages[k] = fPage;
                }
            }
            else if (xpsObj is XpsFRPTObject)
            {
                XpsFRPTObject frptObj = xpsObj as XpsFRPTObject;
                EReportDisplayData reportData = frptObj.Data;
                // Column widths carried on the export object replace the report's own widths only
                // when they are supplied.
                if (frptObj.ColWidths != null)
                {
                    reportData.ColWidths = frptObj.ColWidths;
                }

                // The report title is overwritten with DataTitle before drawing, so InitFRPTGrid
                // shows DataTitle when ShowTitleType is 1.
                reportData.Title = frptObj.DataTitle;
                // A null DisplayRows counts as zero rows for page splitting; DrawFRPTDataGrid
                // later replaces it with an empty list.
                int[] pages = GetFRPTPageCount(xpsObj, reportData.DisplayRows == null ? 0 : reportData.DisplayRows.Count);
                pageCount = pages.Length;
                fPages = new FixedPage[pageCount];

                int startPos = 0;
                int endPos = 0;

                for (int k = 0; k < pages.Length; k++)
                {
                    fPage = CreateFixedPage(xpsObj, out dataGrid);
                    startPos = GetPageRecordCount(k, pages);
                    endPos = startPos + pages[k];
                    DrawFRPTDataGrid(dataGrid, startPos, endPos, frptObj.ShowTitleType, frptObj.ShowAllZeroData, frptObj, reportData);
                    fPages[k] = fPage;
                }
            }
            else if (xpsObj is XpsFreeChartObject)
            {
                XpsFreeChartObject chartObj = xpsObj as XpsFreeChartObject;
                // Free-chart pages are split by accumulated row heights, not by a fixed number of
                // rows per page.
                int[] pages = GetPageCount(chartObj.RowHeights);
                pageCount = pages.Length;
                fPages = new FixedPage[pageCount];

                int startPos = 0;
                int endPos = 0;
                for (int k = 0; k < pages.Length; k++)
                {
                    fPage = CreateFixedPage(xpsObj, out dataGrid);
                    startPos = GetPageRecordCount(k, pages);
                    endPos = startPos + pages[k];
                    DrawFreeChartDataGrid(dataGrid, startPos, endPos, chartObj);
                    fPages[k] = fPage;
                }
            }
            else
            {
                // Any other object is drawn as an image and always yields exactly one page.
                fPages = new FixedPage[1];
                fPage = CreateFixedPage(xpsObj, out dataGrid, memo);
                // ms receives the stream that the bitmap is decoded from; this method does not
                // close it before serialization.
                DrawDataGrid(dataGrid, xpsObj as XpsImageObject, out ms, _dataSize);
                fPages[0] = fPage;
            }

            FixedDocument doc = new FixedDocument();
            PageContent[] pcs = new PageContent[pageCount];
            for (int k = 0; k < pageCount; k++)
            {
                // Each FixedPage is given to a PageContent through IAddChild, and the PageContent
                // is then added to the document in page order.
                pcs[k] = new PageContent();
                ((IAddChild)pcs[k]).AddChild(fPages[k]);
                doc.Pages.Add(pcs[k]);
            }

            // The serializer writes the whole package into this stream, and ToArray copies the
            // written bytes out as the result.
            MemoryStream s = new MemoryStream();
            XpsSerializerFactory xpsWriterFactory = new XpsSerializerFactory();
            SerializerWriter xpsManager = xpsWriterFactory.CreateSerializerWriter(s);

            xpsManager.Write(doc);

            return s.ToArray();
        }

        /// <summary>
        /// Decodes the image bytes into a BitmapImage and adds it to the data grid. The _dataSize
        /// parameter hides the field, but the caller passes the field's value. Uniform stretch
        /// keeps the aspect ratio. The width is capped only when the bitmap's width in
        /// device-independent units exceeds the data width: an image 900 wide against a data width
        /// of 545 is drawn 545 wide, with its height scaled to match.
        /// </summary>
        void DrawDataGrid(Grid dataGrid, XpsImageObject xpsObj, out MemoryStream ms, Size _dataSize)
        {
            ms = new MemoryStream();
            ms.Write(xpsObj.Data, 0, xpsObj.Data.Length);
            // Rewind before decoding, because writing left the position at the end of the stream.
            ms.Position = 0;
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.StreamSource = ms;
            bmi.EndInit();
            Image img = new Image();
            img.Source = bmi;
            img.Stretch = System.Windows.Media.Stretch.Uniform;
            img.HorizontalAlignment = HorizontalAlignment.Center;
            img.VerticalAlignment = VerticalAlignment.Top;
            if (bmi.Width > _dataSize.Width)
            {
                img.Width = _dataSize.Width;
            }
            dataGrid.Children.Add(img);
        }

        /// <summary>
        /// Returns the index of the first row on page k as the sum of the sizes of pages 0 to k-1,
        /// and 0 when k is 0. Example: pages [20, 20, 5] with k = 2 give 40.
        /// </summary>
        int GetPageRecordCount(int k, int[] pageCounts)
        {
            int record = 0;
            for (int i = 0; i < k; i++)
            {
                record += pageCounts[i];
            }
            return record;
        }

        /// <summary>
        /// Splits a table's rows into pages of equal size plus a remainder page. It also normalizes
        /// RowHeight in place: NaN or a non-positive value becomes 23, which DrawDataGrid later
        /// uses as the row height.
        /// </summary>
        int[] GetPageCount(XpsObject xpsObj)
        {
            XpsTableObject tableObj = xpsObj as XpsTableObject;
            if (double.IsNaN(tableObj.RowHeight))
            {
                tableObj.RowHeight = 0;
            }
            if (tableObj.RowHeight <= 0)
            {
                tableObj.RowHeight = 23;
            }

            List<int> pages = new List<int>();
            int rowHeight = (int)tableObj.RowHeight;
            // The cast applies to the height minus the 40-unit header allowance, and integer
            // division then truncates. A data height of 500 and a row height of 23 give 460 / 23 =
            // 20 rows per page.
            int rowsPerPage = (int)(_dataSize.Height - 40) / rowHeight;

            int pageCount = 0;
            // A data area shorter than one row gives rowsPerPage 0. pageCount then stays 0, which
            // puts every row on one page and avoids dividing by zero.
            if (rowsPerPage != 0)
            {
                pageCount = tableObj.Data.Rows.Count / rowsPerPage;
            }

            // Fewer rows than one page also gives pageCount 0: 15 rows at 20 per page yield [15].
            // An empty table yields [0], one page that holds only the header.
            if (pageCount == 0)
            {
                pages.Add(tableObj.Data.Rows.Count);
            }
            else
            {
                // These are the rows left after the full pages. 45 rows at 20 per page give two
                // full pages with 5 left over, so [20, 20, 5]. An exact multiple adds no remainder
                // page.
                int rows = tableObj.Data.Rows.Count - pageCount * rowsPerPage;
                for (int i = 0; i < pageCount; i++)
                {
                    pages.Add(rowsPerPage);
                }
                if (rows != 0)
                    pages.Add(rows);
            }

            return pages.ToArray();
        }
        /// <summary>
        /// Packs rows into pages greedily by summing their heights against the data height minus
        /// 40. A row that would overflow the current page starts the next one. Example with a limit
        /// of 460 and heights 200, 200, 100, 50: the first two fit (400), then 100 overflows and
        /// [2] is recorded, then 100 and 50 fit, giving [2, 2]. A null array gives an empty result,
        /// so no pages are built.
        /// </summary>
        int[] GetPageCount(double[] RowHeights)
        {
            List<int> pages = new List<int>();
            int dataHeight = (int)(_dataSize.Height - 40);
            if (RowHeights != null)
            {
                int rowLength = RowHeights.Length;
                double height = 0;

                int pageCount = 0;
                for (int i = 0; i < RowHeights.Length; i++)
                {
                    if (i < rowLength)
                    {
                        height += RowHeights[i];
                        if (height <= dataHeight)
                        {
                            pageCount++;
                        }
                        else
                        {
                            pages.Add(pageCount);
                            // The running height restarts with the overflowing row, because that
                            // row opens the new page and counts as its first row.
                            height = RowHeights[i];
                            pageCount = 1;
                        }
                    }
                    else
                    {
                        pages.Add(pageCount);
                        pageCount = 0;
                        break;
                    }
                }
                // Adds the last, partly filled page.
                if (pageCount != 0)
                    pages.Add(pageCount);
            }

            return pages.ToArray();
        }
        /// <summary>
        /// Without per-row heights, rows are paged at a fixed 23 units each, as in the table case.
        /// With heights, it uses the same greedy packing as GetPageCount(double[]). The resulting
        /// counts are used as index ranges into DisplayRows.
        /// </summary>
        int[] GetFRPTPageCount(XpsObject xpsObj, int rowCount)
        {
            XpsFRPTObject frptObj = xpsObj as XpsFRPTObject;

            List<int> pages = new List<int>();
            int dataHeight = (int)(_dataSize.Height - 40);
            if (frptObj.RowHeights == null)
            {
                int rowHeight = 23;
                // Example: a data height of 500 gives (500 - 40) / 23 = 20 rows per page.
                int rowsPerPage = dataHeight / rowHeight;

                int pageCount = 0;
                pageCount = rowCount / rowsPerPage;
                if (pageCount == 0)
                {
                    pages.Add(rowCount);
                }
                else
                {
                    int rows = rowCount - pageCount * rowsPerPage;
                    for (int i = 0; i < pageCount; i++)
                    {
                        pages.Add(rowsPerPage);
                    }
                    if (rows != 0)
                        pages.Add(rows);
                }
            }
            else
            {
                double height = 0;
                int pageCount = 0;
                // When there are fewer display rows than heights, the first height is skipped. For
                // example, 10 heights and 9 rows pack heights 1 to 9, so the counts total 9.
                for (int i = rowCount < frptObj.RowHeights.Length ? 1 : 0; i < frptObj.RowHeights.Length; i++)
                {
                    height += frptObj.RowHeights[i];
                    if (height <= dataHeight)
                    {
                        pageCount++;
                    }
                    else
                    {
                        pages.Add(pageCount);
                        height = frptObj.RowHeights[i];
                        pageCount = 1;
                    }
                }
                if (pageCount != 0)
                    pages.Add(pageCount);
            }

            return pages.ToArray();
        }

        /// <summary>
        /// Fills one page of a table: a bold gray header row built from the column captions, then
        /// rows startPos to endPos-1 placed at grid rows 1 onward. rowCount includes the header
        /// row, because SetBorderBrush needs it to find the last row on the page.
        /// </summary>
        void DrawDataGrid(Grid dataGrid, int startPos, int endPos, XpsTableObject xpsObj)
        {
            ColumnDefinition cd = null;

            double colWidth = 0;
            int colCount = xpsObj.Data.Columns.Count;
            // The data rows on this page plus one header row, e.g. 20 + 1 = 21.
            int rowCount = endPos - startPos + 1;
            Border bd = null;

            foreach (var rc in xpsObj.Data.Columns)
            {
                try
                {
                    // A missing or unconvertible Width attribute falls back to 100, and the next
                    // lines also replace a zero or negative width with 100.
                    colWidth = Convert.ToDouble(rc.Attributes["Width"]);
                }
                catch
                {
                    colWidth = 100;
                }
                cd = new ColumnDefinition();
                cd.Width = new GridLength(colWidth > 0 ? colWidth : 100);
                dataGrid.ColumnDefinitions.Add(cd);
            }

            RowDefinition rd = new RowDefinition();
            // The header row grows with wrapped captions but is never less than 30 units high.
            rd.MinHeight = 30;
            dataGrid.RowDefinitions.Add(rd);

            TextBlock txt = null;
            for (int i = 0; i < colCount; i++)
            {
                txt = new TextBlock();
                txt.Text = xpsObj.Data.Columns[i].Caption;
                string alignString = "";
                if (xpsObj.Data.Columns[i].Attributes != null
                    && xpsObj.Data.Columns[i].Attributes.ContainsKey("Alignment"))
                {
                    alignString = xpsObj.Data.Columns[i].Attributes["Alignment"];
                }
                txt.HorizontalAlignment = GetHoriAlignment(alignString);

                txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                txt.TextWrapping = TextWrapping.Wrap;
                txt.FontWeight = FontWeights.Bold;
                bd = new Border();
                bd.Child = txt;
                bd.Background = System.Windows.Media.Brushes.LightGray;
                SetBorderBrush(bd, 0, i, rowCount, colCount);
                if (xpsObj.TotalColumnIndexs.Contains(i))
                {
                    bd.Background = System.Windows.Media.Brushes.LightGray;
                }
                Grid.SetRow(bd, 0);
                Grid.SetColumn(bd, i);
                dataGrid.Children.Add(bd);
            }

            // Data rows of this page. Row k lands at grid row k + 1 - startPos, so the first row
            // on every page sits directly under the header.
            for (int k = startPos; k < endPos; k++)
            {
                rd = new RowDefinition();
                // When the table has a total row, it is the last row of Data. Its RowDefinition
                // gets no explicit height here, while every other row uses the normalized
                // RowHeight.
                if (xpsObj.HasTotalRow && k == xpsObj.Data.Rows.Count - 1)
                {
                    if (xpsObj.TotalRowHeight == 0)
                    {
                        xpsObj.TotalRowHeight = 23;
                    }
                }
                else
                {
                    rd.Height = new GridLength(xpsObj.RowHeight);
                }
                dataGrid.RowDefinitions.Add(rd);

                string value = "";
                string alignString = "";
                for (int p = 0; p < colCount; p++)
                {
                    RDataColumn dc = xpsObj.Data.Columns[p];
                    txt = new TextBlock();
                    // Null values print as empty text. Each cell's text colour comes from the
                    // row's Colors array at the same column index.
                    value = xpsObj.Data.Rows[k].Values[p] == null ? "" : xpsObj.Data.Rows[k].Values[p].ToString();
                    txt.Text = value;
                    txt.Foreground = new SolidColorBrush(xpsObj.Data.Rows[k].Colors[p]);

                    alignString = "";
                    if (dc.Attributes != null
                        && dc.Attributes.ContainsKey("Alignment"))
                    {
                        alignString = dc.Attributes["Alignment"];
                    }
                    txt.HorizontalAlignment = GetHoriAlignment(alignString);

                    txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    // The same Alignment attribute sets both where the block sits in its cell and
                    // how its wrapped lines align.
                    txt.TextAlignment = GetTextAlignment(alignString);

                    txt.Margin = new Thickness(1, 0, 1, 0);
                    bd = new Border();
                    bd.Child = txt;
                    SetBorderBrush(bd, k + 1 - startPos, p, rowCount, colCount);
                    // Background order: a total column is gray; otherwise a non-default
                    // ColumnBackColor is used. The total-row check below then overrides both with
                    // gray.
                    if (xpsObj.TotalColumnIndexs.Contains(p))
                    {
                        bd.Background = System.Windows.Media.Brushes.LightGray;
                    }
                    else if (dc.ColumnBackColor != default(System.Windows.Media.Color))
                    {
                        bd.Background = new SolidColorBrush(dc.ColumnBackColor);
                    }
                    if (xpsObj.HasTotalRow && k == xpsObj.Data.Rows.Count - 1)
                    {
                        bd.Background = System.Windows.Media.Brushes.LightGray;
                    }
                    Grid.SetRow(bd, k + 1 - startPos);
                    Grid.SetColumn(bd, p);
                    dataGrid.Children.Add(bd);
                }
            }
        }
        /// <summary>
        /// Builds letter labels from a zero-based index. The remainder modulo 26 gives the last
        /// letter (65 is 'A'), and a positive quotient is converted recursively and put in front.
        /// Examples: 0 gives A, 25 gives Z, and 28 gives remainder 2 (C) with quotient 1 (B), so
        /// BC.
        /// </summary>
        string AutoGenerateHeaderName(int columnIndex)
        {
            StringBuilder sb = new StringBuilder();
            int frist = columnIndex % 26;
            sb.Append(Convert.ToChar(frist + 65));
            int second = columnIndex / 26;
            if (second > 0)
            {
                sb.Insert(0, AutoGenerateHeaderName(second));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds a zero-height row of lettered column headers with splitters, plus one extra column
        /// that is 1 unit wide, and sets the grid's Tag to show that this row exists. The headers
        /// and splitters are placed in columns 0 to columnCount-1 and stay in the default row 0.
        /// The report rows drawn afterwards therefore start at row 1.
        /// </summary>
        void CreateAdjustRow(int columnCount, Grid GridReportBody)
        {
            var rowAdjust = new RowDefinition();
            rowAdjust.Height = new GridLength(0);
            GridReportBody.Tag = "HasAdjustRow";
            GridReportBody.RowDefinitions.Add(rowAdjust);

            ColumnDefinition ccd = new ColumnDefinition() { Width = new GridLength(1), MaxWidth = 1 };
            GridReportBody.ColumnDefinitions.Add(ccd);

            double thick = 1;
            SolidColorBrush brush = new SolidColorBrush { Color = Color.FromArgb(255, 204, 204, 204) };
            Border borderTemp = null;
            GridSplitter gsTemp = null;
            for (int i = 0; i < columnCount; i++)
            {
                borderTemp = new Border();
                // Only the first header cell draws a left edge. Each header cell draws top and
                // bottom lines, and the splitter in each column draws the line on its right.
                if (i == 0)
                {
                    borderTemp.BorderThickness = new Thickness(thick, thick, 0, thick);
                }
                else
                {
                    borderTemp.BorderThickness = new Thickness(0, thick, 0, thick);
                }
                borderTemp.BorderBrush = brush;
                borderTemp.Child = new TextBlock() { Text = AutoGenerateHeaderName(i), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                Grid.SetColumn(borderTemp, i);
                GridReportBody.Children.Add(borderTemp);

                gsTemp = new GridSplitter()
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Width = thick,
                    Background = brush,
                    ShowsPreview = false
                };
                Grid.SetColumn(gsTemp, i);

                GridReportBody.Children.Add(gsTemp);
            }
        }

        /// <summary>
        /// Builds the element for one report cell. Text cells use the cell's alignment; every other
        /// display type is formatted as a number, with negatives shown in parentheses. Extra parts
        /// are wrapped around the text: a currency label on its left in a two-column Grid, and an
        /// underline border below it in a vertical StackPanel.
        /// </summary>
        public FrameworkElement GetCell(ECellDisplayData CellData)
        {
            TextBlock ctrlTemp = new TextBlock();
            ctrlTemp.TextWrapping = TextWrapping.Wrap;
            ctrlTemp.VerticalAlignment = VerticalAlignment.Bottom;
            ctrlTemp.HorizontalAlignment = HorizontalAlignment.Right;
            TextBlock currency = null;
            Border ubl = null;

            string format = "";
            if (CellData.DisplayType == ECellDisplayType.Text)
            {
                // Middle centres the text, Right right-aligns it with a 4-unit right margin, and
                // any other alignment is left.
                if (CellData.Alignment == ECellAlignment.Middle)
                {
                    ctrlTemp.HorizontalAlignment = HorizontalAlignment.Center;
                }
                else if (CellData.Alignment == ECellAlignment.Right)
                {
                    ctrlTemp.HorizontalAlignment = HorizontalAlignment.Right;
                    ctrlTemp.Margin = new Thickness(0, 0, 4, 0);
                }
                else
                {
                    ctrlTemp.HorizontalAlignment = HorizontalAlignment.Left;
                }
                // When Value is null the call throws and the text stays empty; the empty-text
                // check further down then shows a single space.
                try { ctrlTemp.Text = CellData.Value.ToString(); }
                catch { }
            }
            else
            {
                // The number format is assembled from parts: Thousands gives "#,##0", otherwise
                // "0", then one zero per digit after a point. Example: Thousands with Digits 2
                // gives "#,##0.00"; Digits 0 adds no point.
                if (CellData.Thousands)
                {
                    format = "#,##0";
                }
                if (format == "")
                    format = "0";
                if (CellData.Digits > 0)
                {
                    format += ".";
                    for (int i = 0; i < CellData.Digits; i++)
                    {
                        format += "0";
                    }
                }

                // A value that cannot be converted to double leaves the text empty.
                try
                {
                    double value = Convert.ToDouble(CellData.Value);
                    // Percent values are scaled before formatting, so 0.125 with one digit shows
                    // as 12.5%.
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        value = value * 100;
                    }
                    string result = value.ToString(format);
                    // Negatives are formatted again from their absolute value so that parentheses
                    // can replace the sign: -1234.5 with "#,##0.00" becomes (1,234.50), and a
                    // negative percent becomes (12.5%).
                    if (value < 0)
                        result = (0 - value).ToString(format);
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        result += "%";
                    }
                    if (value < 0)
                    {
                        result = "(" + result + ")";
                        ctrlTemp.Text = result;
                    }
                    else
                    {
                        TextBlock tb = new TextBlock() { Text = ")" };
                        double paddingRight = tb.ActualWidth;
                        ctrlTemp.Text = result;
                        ctrlTemp.Padding = new Thickness(0, 0, paddingRight, 0);
                    }
                }
                catch
                {
                }
            }
            // Empty text, and every failed conversion above, ends up as a single space.
            if (string.IsNullOrEmpty(ctrlTemp.Text))
                ctrlTemp.Text = " ";
            if (!string.IsNullOrEmpty(CellData.Currency))
            {
                currency = new TextBlock();
                currency.Margin = new Thickness(4, 0, 0, 0);
                currency.VerticalAlignment = VerticalAlignment.Top;
                currency.HorizontalAlignment = HorizontalAlignment.Left;
                currency.TextWrapping = TextWrapping.Wrap;
                currency.Text = CellData.Currency;
            }

            if (CellData.Bold)
            {
                ctrlTemp.FontWeight = FontWeights.Bold;
            }

            // Each indent level adds 4 units of left margin, so Indent 3 gives 12. This replaces
            // the left margin set earlier and keeps the other three sides.
            int indent = CellData.Indent * 4;
            ctrlTemp.Margin = new Thickness(indent, ctrlTemp.Margin.Top, ctrlTemp.Margin.Right, ctrlTemp.Margin.Bottom);

            // The underline is a separate border 3 units high under the text: one 0.5 bottom line
            // for Underline, and 0.5 lines at top and bottom for DoubleUnderline.
            if (CellData.UnderLine == ECellUnderLine.Underline)
            {
                ubl = new Border();
                ubl.Height = 3;
                ubl.VerticalAlignment = VerticalAlignment.Bottom;
                ubl.BorderBrush = new SolidColorBrush(Colors.Black);
                ubl.BorderThickness = new Thickness(0, 0, 0, 0.5);
            }
            else if (CellData.UnderLine == ECellUnderLine.DoubleUnderline)
            {
                ubl = new Border();
                ubl.Height = 3;
                ubl.VerticalAlignment = VerticalAlignment.Bottom;
                ubl.BorderBrush = new SolidColorBrush(Colors.Black);
                ubl.BorderThickness = new Thickness(0, 0.5, 0, 0.5);
            }
            Grid gd = null;
            // The currency column is sized to its text, and the value takes the remaining width.
            if (currency != null)
            {
                gd = new Grid();
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = GridLength.Auto;
                gd.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                gd.ColumnDefinitions.Add(cd);

                currency.SetValue(Grid.ColumnProperty, 0);
                gd.Children.Add(currency);
                ctrlTemp.SetValue(Grid.ColumnProperty, 1);
                gd.Children.Add(ctrlTemp);
            }

            StackPanel sp = null;
            if (ubl != null)
            {
                sp = new StackPanel();
                sp.Orientation = System.Windows.Controls.Orientation.Vertical;
                if (gd != null)
                {
                    sp.Children.Add(gd);
                }
                else
                {
                    sp.Children.Add(ctrlTemp);
                }
                sp.Children.Add(ubl);
            }

            // Returns the outermost wrapper: the StackPanel when underlined, otherwise the
            // currency Grid, otherwise the TextBlock itself. Inside a wrapper the TextBlock keeps
            // its own indent margin. In the bare case the top and bottom margins are set to 3 and
            // 2, and left and right are kept.
            FrameworkElement retCtrl = null;
            if (sp != null)
            {
                retCtrl = sp;
                retCtrl.Margin = new Thickness(0, 0, 0, 2);
            }
            else if (gd != null)
            {
                retCtrl = gd;
                retCtrl.Margin = new Thickness(0, 3, 0, 2);
            }
            else
            {

                retCtrl = ctrlTemp;
                retCtrl.Margin = new Thickness(retCtrl.Margin.Left, 3, retCtrl.Margin.Right, 2);
            }
            retCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            return retCtrl;
        }

        /// <summary>
        /// Draws one page of a report. InitFRPTGrid builds the page's title, date, name, unit, body
        /// and description rows and returns the body grid, and ColWidths define the body's columns.
        /// Rows startPos to endPos-1 of DisplayRows then become grid rows starting at row 1.
        /// Combination rows merge runs of equal values. When ShowAllZeroData is false, rows whose
        /// number cells are all zero get no cells.
        /// </summary>
        public void DrawFRPTDataGrid(Grid dataGrid, int startPos, int endPos, int ShowTitleType, bool ShowAllZeroData, XpsFRPTObject xpsObj, EReportDisplayData _ReportData)
        {
            Grid GridReportBody = null;
            InitFRPTGrid(dataGrid, xpsObj, ShowTitleType, ShowAllZeroData, _ReportData, out GridReportBody);
            int rowMinHeight = 18;

            if (_ReportData.ColWidths != null)
            {
                foreach (var obj in _ReportData.ColWidths)
                {
                    ColumnDefinition ccdWith = new ColumnDefinition();
                    // A non-positive width leaves the default star width, and every column is at
                    // least 20 units wide.
                    if (obj > 0)
                    {
                        ccdWith.Width = new GridLength(obj);
                    }
                    ccdWith.MinWidth = 20;
                    GridReportBody.ColumnDefinitions.Add(ccdWith);
                }
            }

            // Removes any existing children before drawing; the column definitions added above are
            // kept.
            GridReportBody.Children.Clear();
            #region 增加了行

            // A null list is replaced on the shared report data itself, so later pages also see an
            // empty list.
            if (_ReportData.DisplayRows == null)
            {
                _ReportData.DisplayRows = new List<ERowDisplayData>();
            }
            // With no rows and an error message, the body shows only the message in red. Its row
            // and column definitions are cleared so the text is centred across the whole body.
            if (_ReportData.DisplayRows.Count == 0 && !string.IsNullOrEmpty(_ReportData.ErrorMessage))
            {
                TextBlock txt = new TextBlock();
                txt.HorizontalAlignment = HorizontalAlignment.Center;
                txt.VerticalAlignment = VerticalAlignment.Center;
                txt.Text = _ReportData.ErrorMessage;
                txt.Foreground = new SolidColorBrush(Colors.Red);

                GridReportBody.ColumnDefinitions.Clear();
                GridReportBody.RowDefinitions.Clear();
                GridReportBody.Children.Add(txt);
                return;
            }

            // The adjust row takes grid row 0, which is why each report row goes to k + 1 -
            // startPos.
            if (_ReportData.ColWidths != null)
                CreateAdjustRow(_ReportData.ColWidths.Length, GridReportBody);
            for (int k = startPos; k < endPos; k++)
            {
                var row = _ReportData.DisplayRows[k];
                RowDefinition rrd = new RowDefinition();
                GridReportBody.RowDefinitions.Add(rrd);

                // A null cell list is replaced on the row data itself, so the cell loops below can
                // run.
                if (row.DisplayCells == null)
                {
                    row.DisplayCells = new List<ECellDisplayData>();
                }

                // A row without cells still takes 18 units, so empty rows in the report leave a
                // gap.
                if (row.DisplayCells.Count == 0)
                {
                    rrd.Height = new GridLength(rowMinHeight);
                }
                // In a Combination row, each cell takes in the cells that follow it while their
                // Value equals its own, and the loop then jumps past them. Example values A, A, B:
                // cell 0 spans columns 0 and 1, then cell 2 is drawn alone in column 2.
                if (row.Combination)
                {
                    for (int p = 0; p < row.DisplayCells.Count; p++)
                    {
                        ECellDisplayData ctrl = row.DisplayCells[p];
                        int curCol = p;
                        for (int q = p + 1; q < row.DisplayCells.Count; q++)
                        {
                            ECellDisplayData ctrl2 = row.DisplayCells[q];
                            // object.Equals treats two nulls as equal, so adjacent empty cells are
                            // merged as well.
                            if (object.Equals(ctrl.Value, ctrl2.Value))
                            {
                                curCol = q;
                            }
                            else
                            {
                                break;
                            }
                        }
                        int colSpan = curCol + 1 - p;
                        if (colSpan > 1)
                        {
                            // A merged cell is centred; this writes the alignment back onto the
                            // cell data.
                            ctrl.Alignment = ECellAlignment.Middle;
                        }
                        FrameworkElement ctrlTemp = GetCell(ctrl);
                        Grid.SetColumn(ctrlTemp, p);
                        Grid.SetRow(ctrlTemp, k + 1 - startPos);
                        if (colSpan > 1)
                        {
                            Grid.SetColumnSpan(ctrlTemp, colSpan);
                        }
                        GridReportBody.Children.Add(ctrlTemp);
                        // Skips the cells just merged; the loop's p++ then moves to the first cell
                        // with a different value.
                        p = curCol;
                    }
                }
                else
                {
                    // Cell 0 is not examined. isAllZero ends true only when at least one Number
                    // cell exists and every Number cell converts to zero. A value that fails
                    // conversion keeps -1 and counts as non-zero, and a row with no Number cells
                    // is drawn.
                    if (!ShowAllZeroData)
                    {
                        bool hasValue = true;
                        bool isAllZero = false;
                        for (int i = 1; i < row.DisplayCells.Count; i++)
                        {
                            ECellDisplayData ctrl = row.DisplayCells[i];
                            if (ctrl.DisplayType == ECellDisplayType.Number)
                            {
                                decimal num = decimal.MinusOne;
                                try
                                {
                                    num = Convert.ToDecimal(ctrl.Value);
                                }
                                catch { }
                                if (num.Equals(decimal.Zero))
                                {
                                    isAllZero = true;
                                }
                                else
                                {
                                    isAllZero = false;
                                    break;
                                }
                            }
                        }
                        if (isAllZero)
                        {
                            hasValue = false;
                        }

                        // A row left out here still has the RowDefinition that was added before
                        // the check.
                        if (hasValue)
                        {
                            for (int p = 0; p < row.DisplayCells.Count; p++)
                            {
                                ECellDisplayData ctrl = row.DisplayCells[p];

                                FrameworkElement ctrlTemp = GetCell(ctrl);
                                Grid.SetColumn(ctrlTemp, p);
                                Grid.SetRow(ctrlTemp, k + 1 - startPos);
                                GridReportBody.Children.Add(ctrlTemp);
                            }
                        }
                    }
                    else
                    {
                        for (int p = 0; p < row.DisplayCells.Count; p++)
                        {
                            ECellDisplayData ctrl = row.DisplayCells[p];

                            FrameworkElement ctrlTemp = GetCell(ctrl);
                            Grid.SetColumn(ctrlTemp, p);
                            Grid.SetRow(ctrlTemp, k + 1 - startPos);
                            GridReportBody.Children.Add(ctrlTemp);
                        }
                    }
                }
            }


            #endregion
        }

        /// <summary>
        /// Lays out a report page inside the page's data grid as six auto-height rows: title, date,
        /// name, unit, the report body grid, and a bottom description at least 50 units high. The
        /// body grid is returned through dtGrid, and DrawFRPTDataGrid adds the report's columns and
        /// rows to it.
        /// </summary>
        private void InitFRPTGrid(Grid frptDataGrid, XpsObject xpsObj, int ShowTitleType, bool ShowAllZeroData, EReportDisplayData reportData, out Grid dtGrid)
        {
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            frptDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            frptDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            frptDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            frptDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            frptDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            rd.MinHeight = 50;
            frptDataGrid.RowDefinitions.Add(rd);

            TextBlock txtTitle = new TextBlock();
            txtTitle.HorizontalAlignment = HorizontalAlignment.Center;
            txtTitle.VerticalAlignment = VerticalAlignment.Center;
            txtTitle.TextWrapping = TextWrapping.Wrap;
            txtTitle.FontWeight = FontWeights.Bold;
            txtTitle.FontSize = 14;
            txtTitle.Margin = new Thickness(0, 4, 0, 3);
            frptDataGrid.Children.Add(txtTitle);
            Grid.SetRow(txtTitle, 0);
            Grid.SetColumn(txtTitle, 0);

            TextBlock txtDate = new TextBlock();
            txtDate.HorizontalAlignment = HorizontalAlignment.Center;
            txtDate.TextWrapping = TextWrapping.Wrap;
            frptDataGrid.Children.Add(txtDate);
            Grid.SetRow(txtDate, 1);
            Grid.SetColumn(txtDate, 0);

            TextBlock txtName = new TextBlock();
            txtName.HorizontalAlignment = HorizontalAlignment.Center;
            txtName.VerticalAlignment = VerticalAlignment.Center;
            txtName.TextWrapping = TextWrapping.Wrap;
            frptDataGrid.Children.Add(txtName);
            Grid.SetRow(txtName, 2);
            Grid.SetColumn(txtName, 0);

            TextBlock txtUnit = new TextBlock();
            txtUnit.HorizontalAlignment = HorizontalAlignment.Center;
            txtUnit.TextWrapping = TextWrapping.Wrap;
            txtTitle.Margin = new Thickness(0, 0, 0, 3);
            frptDataGrid.Children.Add(txtUnit);
            Grid.SetRow(txtUnit, 3);
            Grid.SetColumn(txtUnit, 0);

            Grid gridFRS = new Grid();
            gridFRS.Name = "GridReportBody";
            frptDataGrid.Children.Add(gridFRS);
            Grid.SetRow(gridFRS, 4);
            Grid.SetColumn(gridFRS, 0);

            dtGrid = gridFRS;

            TextBlock txtDesc = new TextBlock();
            txtDesc.HorizontalAlignment = HorizontalAlignment.Left;
            txtDesc.TextWrapping = TextWrapping.Wrap;
            txtDesc.Margin = new Thickness(0, 0, 0, 3);
            frptDataGrid.Children.Add(txtDesc);
            Grid.SetRow(txtDesc, 5);
            Grid.SetColumn(txtDesc, 0);

            // ShowTitleType picks one heading: 0 fills the name row, 1 fills the title row (the
            // caller has set it from DataTitle), and any other value leaves both empty. The date
            // and bottom text are always assigned.
            if (ShowTitleType == 0)
            {
                txtName.Text = reportData.Name;
            }
            else if (ShowTitleType == 1)
            {
                txtTitle.Text = reportData.Title;
            }
            else
            { }
            txtDate.Text = reportData.DateText;

            if (!string.IsNullOrEmpty(reportData.UnitText))
            {
                txtUnit.Text = reportData.UnitText;
            }

            txtDesc.Text = reportData.BottomText;
        }

        /// <summary>
        /// Gives each cell a left and a top line, adding a right line only in the last column and a
        /// bottom line only in the last row, so neighbouring cells never draw the same edge twice.
        /// r and c are zero-based positions on the page; rowNumber and colNumber are the totals,
        /// including the header row. Example with 2 columns and 3 rows: the cell at r 2, c 1 gets
        /// all four sides, and r 2, c 0 gets left, top and bottom.
        /// </summary>
        private void SetBorderBrush(Border bd, int r, int c, int rowNumber, int colNumber)
        {
            bd.BorderBrush = System.Windows.Media.Brushes.LightGray;
            if (r == rowNumber - 1 && c == colNumber - 1)
            {
                bd.BorderThickness = new Thickness(1);
            }
            else
            {
                if (r == rowNumber - 1)
                {
                    bd.BorderThickness = new Thickness(1, 1, 0, 1);
                }
                else if (c == colNumber - 1)
                {
                    bd.BorderThickness = new Thickness(1, 1, 1, 0);
                }
                else
                {
                    bd.BorderThickness = new Thickness(1, 1, 0, 0);
                }
            }
        }

        /// <summary>
        /// Maps the Alignment attribute to a horizontal alignment, ignoring case. Null, empty or
        /// unknown text gives Left.
        /// </summary>
        private HorizontalAlignment GetHoriAlignment(string align)
        {
            HorizontalAlignment horizontalAlign = HorizontalAlignment.Left;
            if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = HorizontalAlignment.Center;
            }
            else if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = HorizontalAlignment.Right;
            }
            else if (string.Equals(align, "stretch", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = HorizontalAlignment.Stretch;
            }
            return horizontalAlign;
        }


        /// <summary>
        /// Maps the same attribute to a text alignment. "justify" is recognized here, while
        /// "stretch" and unknown text give Left.
        /// </summary>
        private TextAlignment GetTextAlignment(string align)
        {
            TextAlignment horizontalAlign = TextAlignment.Left;
            if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = TextAlignment.Center;
            }
            else if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = TextAlignment.Right;
            }
            else if (string.Equals(align, "justify", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = TextAlignment.Justify;
            }
            return horizontalAlign;
        }

        /// <summary>
        /// Changes the export object in place. Any margin at or below zero gets a default (25 for
        /// left, right and bottom, 20 for top). The content width is then widened so that content
        /// plus the side margins reaches at least the A4 width for tables, or 408 for other kinds.
        /// Example: width 300 with margins 25 and 25 totals 350, below 408, so the width becomes
        /// 358. Wider content is never narrowed.
        /// </summary>
        private void AdjustSize(XpsObject xpsObj)
        {
            if (xpsObj.PageMargin.Left <= 0)
            {
                xpsObj.PageMargin.Left = 25;
            }
            if (xpsObj.PageMargin.Right <= 0)
            {
                xpsObj.PageMargin.Right = 25;
            }
            if (xpsObj.PageMargin.Top <= 0)
            {
                xpsObj.PageMargin.Top = 20;
            }
            if (xpsObj.PageMargin.Bottom <= 0)
            {
                xpsObj.PageMargin.Bottom = 25;
            }
            if (xpsObj.IsGrid)
            {
                if (xpsObj.PageSize.Width + xpsObj.PageMargin.Left + xpsObj.PageMargin.Right < ConstVariable.A4Width)
                {
                    xpsObj.PageSize.Width = ConstVariable.A4Width - xpsObj.PageMargin.Left - xpsObj.PageMargin.Right;
                }
            }
            else
            {
                if (xpsObj.PageSize.Width + xpsObj.PageMargin.Left + xpsObj.PageMargin.Right < 408)
                {
                    xpsObj.PageSize.Width = 408 - xpsObj.PageMargin.Left - xpsObj.PageMargin.Right;
                }
            }
        }

        /// <summary>
        /// Returns the width and height available for the data body. For paged kinds, the page
        /// height is the content height plus both margins, two title heights, both pivot panels,
        /// the pivot margins and 40, capped at the A4 height; it is stored as PageSize.Height. The
        /// data height is that page height minus everything except the 40. So an uncapped document
        /// leaves exactly the content height once page splitting subtracts 40, and it fits on one
        /// page. Images subtract 20 from their own height.
        /// </summary>
        private Size GetDataGridSize(XpsObject xpsObj)
        {
            Size size = new Size();
            size.Width = xpsObj.PageSize.Width;
            if (xpsObj.IsGrid || xpsObj is XpsFRPTObject || xpsObj is XpsFreeChartObject)
            {
                double totalHeight = 0;
                totalHeight = this.GetTotalHeight(xpsObj);
                totalHeight += xpsObj.PageMargin.Top + xpsObj.PageMargin.Bottom + (xpsObj.TitleHeight * 2) + _topPivotHeight + _bottomPivotHeight + GetWrapPanelMargin() + 40;
                // Example: margins 20 and 25, TitleHeight 20, pivot heights 40 and 0, and 1150
                // units of rows give 1150 + 45 + 40 + 40 + 72 + 40 = 1387. If that exceeds the A4
                // height, the data height becomes the A4 height minus 197.
                if (totalHeight > ConstVariable.A4Height)
                {
                    totalHeight = ConstVariable.A4Height;
                }
                size.Height = totalHeight - xpsObj.PageMargin.Top - xpsObj.PageMargin.Bottom - (xpsObj.TitleHeight * 2) - _topPivotHeight - _bottomPivotHeight - GetWrapPanelMargin();
                xpsObj.PageSize.Height = totalHeight;
            }
            else
            {
                size.Height = xpsObj.PageSize.Height - 20;
            }
            return size;
        }

        /// <summary>
        /// Gives the content height used for page sizing: for tables, the row count times RowHeight
        /// (normalized to 23 when unset, as in GetPageCount); for reports, the sum of the row
        /// heights plus 100; for free charts, the sum of the row heights. Only paged kinds reach
        /// this method.
        /// </summary>
        private double GetTotalHeight(XpsObject xpsObj)
        {
            double height = 0;
            if (xpsObj.IsGrid)
            {
                XpsTableObject tableObj = xpsObj as XpsTableObject;
                if (double.IsNaN(tableObj.RowHeight))
                {
                    tableObj.RowHeight = 0;
                }
                if (tableObj.RowHeight <= 0)
                {
                    tableObj.RowHeight = 23;
                }

                height = tableObj.Data.Rows.Count * tableObj.RowHeight;
            }
            else if (xpsObj is XpsFRPTObject)
            {
                XpsFRPTObject rptObj = xpsObj as XpsFRPTObject;
                height = (rptObj.RowHeights == null ? 0 : rptObj.RowHeights.Sum()) + 100;
            }
            else if (xpsObj is XpsFreeChartObject)
            {
                XpsFreeChartObject chartObj = xpsObj as XpsFreeChartObject;
                height = chartObj.RowHeights.Sum();
            }

            return height;
        }

        /// <summary>
        /// Builds one page: a grid inset by the page margins, with six auto rows for the caption,
        /// the title, the top pivots, the bordered data body, an optional memo and the bottom
        /// pivots. The empty data grid is returned through tgrid for the caller to fill. Paged
        /// kinds use the PageSize.Height already computed by GetDataGridSize. Images add margins,
        /// titles, pivot panels and pivot margins to their own height.
        /// </summary>
        FixedPage CreateFixedPage(XpsObject xpsObj, out Grid tgrid, string memo = null)
        {
            FixedPage fPage = new FixedPage();
            Grid datagrid = null;
            fPage.Width = xpsObj.PageSize.Width + xpsObj.PageMargin.Left + xpsObj.PageMargin.Right;
            if (xpsObj.IsGrid || xpsObj is XpsFRPTObject || xpsObj is XpsFreeChartObject)
            {
                fPage.Height = xpsObj.PageSize.Height;
            }
            else
            {
                fPage.Height = xpsObj.PageSize.Height + xpsObj.PageMargin.Top + xpsObj.PageMargin.Bottom + xpsObj.TitleHeight * 2 + _bottomPivotHeight + _topPivotHeight + GetWrapPanelMargin();
            }
            Grid grid = new Grid();
            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            grid.Margin = new Thickness(xpsObj.PageMargin.Left,
                xpsObj.PageMargin.Top,
                xpsObj.PageMargin.Right,
                xpsObj.PageMargin.Bottom);
            fPage.Children.Add(grid);
            //define rows
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            grid.RowDefinitions.Add(rd);

            //define columns
            ColumnDefinition cd = new ColumnDefinition();
            cd.Width = new GridLength(fPage.Width, GridUnitType.Star);
            grid.ColumnDefinitions.Add(cd);

            TextBlock txtCaption = CreateCaptionBlock(xpsObj);
            grid.Children.Add(txtCaption);
            Grid.SetRow(txtCaption, 0);
            Grid.SetColumn(txtCaption, 0);

            TextBlock txtTitle = CreateTitleBlock(xpsObj);
            grid.Children.Add(txtTitle);

            WrapPanel wpTop = CreatePivotWrapPanel(xpsObj, true, _dataSize.Width, _topPivotHeight);
            grid.Children.Add(wpTop);

            // For reports and free charts the top pivot panel sits above the title (pivots in row
            // 1, title in row 2); other kinds put the title first.
            if (xpsObj is XpsFRPTObject || xpsObj is XpsFreeChartObject)
            {
                Grid.SetRow(txtTitle, 2);
                Grid.SetColumn(txtTitle, 0);
                Grid.SetRow(wpTop, 1);
                Grid.SetColumn(wpTop, 0);
            }
            else
            {
                Grid.SetRow(txtTitle, 1);
                Grid.SetColumn(txtTitle, 0);
                Grid.SetRow(wpTop, 2);
                Grid.SetColumn(wpTop, 0);
            }

            tgrid = datagrid = CreateDataGrid(xpsObj);
            datagrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            datagrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            Border bodyBorder = new Border();
            bodyBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            bodyBorder.Child = datagrid;
            // Only reports get the rounded gray frame and the extra margin around the body.
            if (xpsObj is XpsFRPTObject)
            {
                bodyBorder.CornerRadius = new CornerRadius(2);
                bodyBorder.BorderThickness = new Thickness(1);
                bodyBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0x99, 0x99, 0x99));
                bodyBorder.Margin = new Thickness(2, 4, 0, 10);
            }
            grid.Children.Add(bodyBorder);
            Grid.SetRow(bodyBorder, 3);
            Grid.SetColumn(bodyBorder, 0);

            // The memo gets its own fixed 20-unit line between the body and the bottom pivots, and
            // only when it has text.
            if (!string.IsNullOrEmpty(memo))
            {
                TextBlock txtMemo = new TextBlock();
                txtMemo.HorizontalAlignment = HorizontalAlignment.Left;
                txtMemo.VerticalAlignment = VerticalAlignment.Center;
                txtMemo.Margin = new Thickness(0, 0, 0, 5);
                txtMemo.FontWeight = FontWeights.Bold;
                txtMemo.Text = memo;
                txtMemo.Height = 20;
                grid.Children.Add(txtMemo);
                Grid.SetRow(txtMemo, 4);
                Grid.SetColumn(txtMemo, 0);
            }

            WrapPanel wpBottom = CreatePivotWrapPanel(xpsObj, false, _dataSize.Width, _bottomPivotHeight);
            grid.Children.Add(wpBottom);
            Grid.SetRow(wpBottom, 5);
            Grid.SetColumn(wpBottom, 0);

            return fPage;
        }

        #region create controls
        /// <summary>
        /// The caption text gets "   As Of" plus the refresh time only when RefreshTime contains
        /// non-blank text. The caption wraps within the content width and, when TitleHeight is
        /// positive, is at least that tall.
        /// </summary>
        TextBlock CreateCaptionBlock(XpsObject xpsObj)
        {
            TextBlock txt = new TextBlock();
            txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txt.TextWrapping = TextWrapping.Wrap;
            txt.FontWeight = FontWeights.Bold;
            txt.Margin = new Thickness(3, 5, 0, 5);
            txt.MaxWidth = xpsObj.PageSize.Width;
            txt.Text = xpsObj.Caption + (string.IsNullOrEmpty(xpsObj.RefreshTime)
            || string.IsNullOrEmpty(xpsObj.RefreshTime.Trim()) ? "" : "   As Of " + xpsObj.RefreshTime);
            if (xpsObj.TitleHeight > 0)
            {
                txt.MinHeight = xpsObj.TitleHeight;
            }
            return txt;
        }
        /// <summary>
        /// When TitleHeight is positive it fixes the title's height; this is the same height that
        /// page sizing counts twice.
        /// </summary>
        TextBlock CreateTitleBlock(XpsObject xpsObj)
        {
            TextBlock txt = new TextBlock();
            txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txt.TextWrapping = TextWrapping.Wrap;
            txt.FontWeight = FontWeights.Bold;
            txt.Text = xpsObj.Title;
            if (xpsObj.TitleHeight > 0)
            {
                txt.Height = xpsObj.TitleHeight;
            }
            return txt;
        }

        Grid CreateDataGrid(XpsObject xpsObj)
        {
            Grid ctrl = new Grid();
            ctrl.Name = "gridData";
            return ctrl;
        }


        /// <summary>
        /// Builds the top or bottom strip of pivot items. Each item is a caption and value pair,
        /// with the caption empty when CaptionVisible is false and 50 units of space after the
        /// pair. The WrapPanel moves items to a new line when the given width runs out.
        /// </summary>
        WrapPanel CreatePivotWrapPanel(XpsObject xpsObj, bool isTop, double width, double height)
        {
            WrapPanel wp = new WrapPanel();
            wp.VerticalAlignment = VerticalAlignment.Center;
            wp.HorizontalAlignment = HorizontalAlignment.Left;
            wp.Orientation = Orientation.Horizontal;
            wp.Width = width;
            // 18 units above and below the panel. For the two panels together this makes 36 + 36 =
            // 72, the value returned by GetWrapPanelMargin.
            wp.Margin = new Thickness(3, 18, 0, 18);

            TextBlock txt = null;
            foreach (XpsXZPivotObject item in xpsObj.XZPivotList)
            {
                if (isTop ? item.IsInTop : !item.IsInTop)
                {
                    StackPanel sp = new StackPanel();
                    sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    sp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    sp.Margin = new Thickness(0, 0, 50, 0);
                    txt = new TextBlock();
                    if (item.CaptionVisible)
                    {
                        txt.Text = item.Caption + ": ";
                    }
                    else
                    {
                        txt.Text = "";
                    }
                    txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    txt.Margin = new Thickness(0, 0, 6, 0);
                    sp.Children.Add(txt);

                    txt = new TextBlock();
                    txt.Text = item.Value;
                    txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    txt.Margin = new Thickness(0, 0, 6, 0);
                    sp.Children.Add(txt);

                    wp.Children.Add(sp);
                }
            }

            return wp;
        }

        double GetWrapPanelHeight(XpsObject xpsObj, bool isTop, double width)
        {
            double height = 999999;
            int rownum = 0;
            foreach (XpsXZPivotObject item in xpsObj.XZPivotList)
            {
                if (isTop ? item.IsInTop : !item.IsInTop)
                {
                    if (height == 999999)
                    {
                        rownum = 1;
                        height = width;
                    }
                    height = height - item.Width - 12;
                    if (height < 0)
                    {
                        rownum = rownum + 1;
                        height = width - item.Width - 12;
                    }
                }
            }
            height = rownum * 40;
            return height;
        }

        /// <summary>
        /// Builds a vertical panel holding one 20-unit-high "As Of" line with the refresh time.
        /// </summary>
        StackPanel CreateStackPanel(XpsObject xpsObj)
        {
            StackPanel ctrl = new StackPanel();
            ctrl.Name = "stackOther";
            ctrl.Orientation = System.Windows.Controls.Orientation.Vertical;
            TextBlock txt = new TextBlock();
            txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txt.Margin = new Thickness(0, 0, 0, 5);
            txt.Text = "As Of " + xpsObj.RefreshTime.ToString();
            txt.Height = 20;
            ctrl.Children.Add(txt);

            return ctrl;
        }

        double GetRefreshTimeHeight()
        {
            return 30;
        }

        /// <summary>
        /// The combined vertical margin of the two pivot panels, used in both the page height and
        /// the data height sums.
        /// </summary>
        double GetWrapPanelMargin()
        {
            return 72;
        }

        #endregion

        /// <summary>
        /// Stores the chart's Language in _Language, then nests the grids. The page's data grid
        /// gets two auto rows and two auto columns; a 2x2 grid goes in row 1, column 1; and in that
        /// grid's first cell sits the content grid, returned through dtGrid to hold the chart
        /// cells.
        /// </summary>
        private void InitFreeChartGrid(Grid freechartDataGrid, XpsFreeChartObject xpsObj, out Grid dtGrid)
        {
            _Language = xpsObj.Language;
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            freechartDataGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Auto);
            freechartDataGrid.RowDefinitions.Add(rd);


            ColumnDefinition cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            freechartDataGrid.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            cd.Width = new GridLength(1, GridUnitType.Auto);
            freechartDataGrid.ColumnDefinitions.Add(cd);


            Grid gridFreeChart = new Grid();

            rd = new RowDefinition();
            gridFreeChart.RowDefinitions.Add(rd);

            rd = new RowDefinition() { Height = System.Windows.GridLength.Auto };
            gridFreeChart.RowDefinitions.Add(rd);

            cd = new ColumnDefinition();
            gridFreeChart.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition() { Width = System.Windows.GridLength.Auto };
            gridFreeChart.ColumnDefinitions.Add(cd);

            freechartDataGrid.Children.Add(gridFreeChart);
            Grid.SetRow(gridFreeChart, 1);
            Grid.SetColumn(gridFreeChart, 1);

            Grid gridContent = new Grid();
            gridContent.Name = "gridContent";
            gridFreeChart.Children.Add(gridContent);
            Grid.SetRow(gridContent, 0);
            Grid.SetColumn(gridContent, 0);

            dtGrid = gridContent;
        }

        /// <summary>
        /// Draws one page of a free chart into the content grid. It adds a column for each
        /// ColumnWidths entry and a row for each height from startPos to endPos-1, then draws each
        /// model row whose OrderIndex falls in that range. The local named gridFreeChart is the
        /// content grid that InitFreeChartGrid returns.
        /// </summary>
        private void DrawFreeChartDataGrid(Grid dataGrid, int startPos, int endPos, XpsFreeChartObject xpsObj)
        {
            Grid gridFreeChart = null;
            InitFreeChartGrid(dataGrid, xpsObj, out gridFreeChart);

            foreach (var colWidth in xpsObj.ColumnWidths)
            {
                ColumnDefinition cd = new ColumnDefinition() { Width = new GridLength(colWidth) };
                gridFreeChart.ColumnDefinitions.Add(cd);
            }

            for (int i = startPos; i < endPos; i++)
            {
                RowDefinition rd = new RowDefinition() { Height = new GridLength(xpsObj.RowHeights[i]) };
                gridFreeChart.RowDefinitions.Add(rd);
            }

            foreach (var row in xpsObj.FreeChartModel.Rows.Where(fr => fr.OrderIndex >= startPos && fr.OrderIndex < endPos))
            {
                foreach (var cell in row.FCells)
                {
                    // Cell rows are shifted so every page starts at grid row 0: with startPos 12,
                    // a cell at RowIndex 14 goes to page row 2. The row filter uses OrderIndex,
                    // while the position uses each cell's RowIndex.
                    int rowIndex = cell.RowIndex - startPos;

                    int colIndex = cell.ColumnIndex;
                    if (cell.Data == null)//数据为空的话，就不用显示
                        continue;

                    var ruserGridCell = new RUserGridCell();
                    ruserGridCell.RowIndex = rowIndex;
                    ruserGridCell.ColumnIndex = colIndex;

                    // Each cell starts with the default content control, which
                    // FillContentToFRChart may swap for an image control.
                    ruserGridCell.Content = GetDefaultCellContent(xpsObj.DefaultCellContentType);

                    FillContentToFRChart(xpsObj, gridFreeChart, ruserGridCell, cell, cell.Data);
                }
            }
        }

        /// <summary>
        /// The int is cast to CellContentType. RTextBox gives a text box control; every other
        /// value, including unknown ones, gives a text block control.
        /// </summary>
        FrameworkElement GetDefaultCellContent(int DefaultCellContentType)
        {
            switch ((CellContentType)DefaultCellContentType)
            {
                case CellContentType.RTextBox: return new RTextBoxCellCtrl();
                case CellContentType.RTextBlock: return new RTextBlockCellCtrl();
                default: return new RTextBlockCellCtrl();
            }
        }

        /// <summary>
        /// Sets one cell's text or image and its style from the FreeChartCell settings, then adds
        /// the content control to the grid; it does nothing when properties is null. The value
        /// comes from one of three paths: an image picked by index for the field named by
        /// SpecifyFieldName, a formatted value when Format is set, or the plain data text.
        /// </summary>
        void FillContentToFRChart(XpsFreeChartObject xpsObj, Grid gridContent, RUserGridCell cell, FreeChartCell properties, FreeChartDisplayData displayData)
        {
            if (properties != null)
            {
                FI.FIC.Contracts.DataObjects.Chart.FreeChartCell cellProperty = properties;
                string specifyFieldName = string.Empty;
                string valueColumn = string.Empty;
                if (cellProperty.CellType == FreeChartCellType.DataItem)
                {
                    // For DataItem cells the field name is the text after the first dot, so
                    // "T.Amount" gives "Amount". With no dot, IndexOf returns -1 and the whole
                    // value is kept.
                    specifyFieldName = cellProperty.CellValue.Substring(cellProperty.CellValue.IndexOf('.') + 1);
                }

                if (!string.IsNullOrEmpty(xpsObj.SpecifyFieldName) && xpsObj.SpecifyFieldName.Equals(specifyFieldName))
                {
                    int index = -1;
                    // The data must parse as an integer within the bounds of ImageNames, and the
                    // chosen name is appended to the application base directory. Otherwise the
                    // cell keeps its default content and no value is set.
                    if (int.TryParse(displayData.Data.ToString(), out index) && index >= 0 && index < xpsObj.ImageNames.Length)
                    {
                        var iCell = new RImageCellCtrl();
                        var image = iCell.ContentCtrl as Image;
                        var imaUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + xpsObj.ImageNames[index], UriKind.RelativeOrAbsolute);
                        image.Source = new BitmapImage(imaUri);
                        image.Stretch = Stretch.None;

                        var ctrlTemp = cell.Content;
                        // If the default control already sits in a Grid, it is replaced there. The
                        // image control then becomes cell.Content, which is what gets added to the
                        // grid below.
                        var panel = ctrlTemp.Parent as Grid;
                        if (panel != null)
                        {
                            panel.Children.Remove(ctrlTemp);
                            panel.Children.Add(iCell);
                        }
                        cell.Content = iCell;
                    }
                }
                else if (cellProperty.Format != null && cellProperty.Format != string.Empty)
                {
                    // Only the part before the first '|' is used as the format, e.g. "{0:N2}|x"
                    // uses "{0:N2}". Any exception from typed formatting falls back to the plain
                    // data text.
                    string[] format = cellProperty.Format.Split('|');

                    if (format != null && format.Length > 0 && format[0].Trim() != string.Empty)
                    {
                        DBDataType valueType = GetDBDataType(cellProperty.ValueType);
                        try
                        {
                            valueColumn = FormatValue(valueType, format[0], displayData.Data.ToString());
                        }
                        catch (Exception)
                        {
                            valueColumn = displayData.Data == null ? "" : displayData.Data.ToString();
                        }

                        cell.Value = valueColumn;
                    }
                    else
                    {
                        cell.Value = displayData.Data == null ? "" : displayData.Data.ToString();
                    }
                }
                else if (displayData.Data != null)
                {
                    cell.Value = displayData.Data.ToString();
                }
                else
                {
                    cell.Value = "";
                }
                // Colour strings are converted with white as the default background and black as
                // the default text colour.
                cell.BackgroundColor = RUserGridCommon.ConvertToColor(cellProperty.BackColor, Colors.White);
                cell.ForeColor = RUserGridCommon.ConvertToColor(cellProperty.FontColor, Colors.Black);
                cell.Bold = cellProperty.Bold;
                cell.Italic = cellProperty.Italic;
                cell.Indent = cellProperty.Indent;
                cell.UnderLine = cellProperty.UnderLine;
                cell.FontSize = cellProperty.FontSize;
                cell.HAlign = (int)cellProperty.HAlign;
                cell.VAlign = (int)cellProperty.VAlign;
                cell.BorderSize = cellProperty.Border;
                cell.BorderColor = cellProperty.BorderColor;
                gridContent.Children.Add(cell.Content);
            }
        }

        /// <summary>
        /// True when the format has a "{n:spec}" placeholder and none of its placeholders has a
        /// spec made only of characters other than M, y and braces, that is, each spec contains a
        /// month or year letter. "{0:yyyy-MM}" counts as a period format; "{0:N2}" and "{0:dd}" do
        /// not.
        /// </summary>
        bool IsPeriodFormat(string format)
        {
            return Regex.IsMatch(format, @"\{\d+:.+\}", RegexOptions.IgnoreCase) && !Regex.IsMatch(format, @"\{\d+:[^My\{\}]+\}");
        }

        /// <summary>
        /// Formats in non-pivot mode, where DateTime values get the date-specific check for a blank
        /// format.
        /// </summary>
        string FormatSingleValue(string format, object objVal) { return FormatSingleValue(format, objVal, false); }
        /// <summary>
        /// Formats one value, treating a blank format as "{0}"; a null value gives an empty string.
        /// Booleans with a "true;false" format pick one side, so "Yes;No" gives Yes for true. A
        /// non-date value under a period format is read from year-month(-day) text into a DateTime
        /// so the date pattern applies. Text that does not parse falls back to "{0}".
        /// </summary>
        string FormatSingleValue(string format, object objVal, bool isPivot)
        {
            object value = objVal;
            if (value == null)
            {
                return "";
            }
            if (!isPivot && objVal.GetType() == typeof(DateTime))
            {
                if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()) || format.Trim() == "{0}")
                {
                    format = "{0}";
                }
            }
            else if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()))
            {
                format = "{0}";
            }
            string result = "";
            if (value.GetType() == typeof(bool))
            {
                // Without a ';' the plain True or False text is used.
                int pos = format.IndexOf(";");
                if (pos >= 0)
                {
                    if ((bool)value)
                        result = format.Remove(pos);
                    else
                        result = format.Remove(0, pos + 1);
                }
                else
                {
                    result = value.ToString();
                }
            }
            else
            {
                if (value.GetType() != typeof(DateTime) && this.IsPeriodFormat(format))
                {
                    string dtString = value.ToString();
                    // The pattern takes a four-digit year, an optional separator (-, comma,
                    // backslash or slash), a month whose first digit is 0 or 1, then the same
                    // separator again and an optional two-digit day. Six digits give year and
                    // month, with the day set to 1. When a separator is used, it must appear a
                    // second time.
                    string reg = @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$";

                    Match m = Regex.Match(dtString, reg);
                    if (m.Success)
                    {
                        try
                        {
                            int year = Convert.ToInt32(m.Groups[1].Value);
                            int month = Convert.ToInt32(m.Groups[3].Value);
                            int day = 1;
                            if (m.Groups.Count > 5 && !string.IsNullOrEmpty(m.Groups[5].Value))
                            {
                                day = Convert.ToInt32(m.Groups[5].Value);
                            }
                            // An out-of-range month or day makes the constructor throw, and the
                            // format falls back to plain "{0}".
                            value = new DateTime(year, month, day);
                        }
                        catch
                        {
                            format = "{0}";
                        }
                    }
                    else
                    {
                        format = "{0}";
                    }
                }
                result = this.FormatValue(format, value);
            }
            return result;
        }

        /// <summary>
        /// Applies a composite format to the values. A single value whose text is empty gives an
        /// empty string. When ResolveSpecialStringFormat reports a special format, the first value
        /// goes through the string overload; otherwise string.Format is used. If formatting throws,
        /// a single value returns its plain text and several values return an empty string.
        /// </summary>
        string FormatValue(string format, params object[] objVal)
        {
            string result = string.Empty;

            if (objVal.Length == 1 && objVal[0].ToString() == "")
            {
                return string.Empty;
            }
            try
            {
                if (objVal != null && objVal.Length > 0)
                {
                    if (objVal[0] != null || objVal.Length > 1)
                    {
                        string t = "";
                        if (ResolveSpecialStringFormat(format, ref t))
                            result = ResolveSpecialStringFormat(format, objVal[0]);
                        else
                            result = string.Format(format, objVal);
                    }
                }
            }
            catch
            {
                if (objVal.Length == 1)
                {
                    result = objVal[0] == null ? "" : objVal[0].ToString();
                }
            }

            return result;
        }

        string ResolveSpecialStringFormat(string format, object val)
        {
            string ret = "";
            if (format == null) format = "";
            if (val == null) ret = ""; else ret = val.ToString();
            string dashString = "";
            Regex regex = null;
            List<string> formats = new List<string>();
            int type = -1;
            if (!string.IsNullOrEmpty(format.Trim()) &&
               !string.IsNullOrEmpty(ret.Trim()))
            {
                for (int i = 0; i < formats.Count; i++)
                {
                    regex = new Regex(formats[i], RegexOptions.IgnoreCase);
                    if (regex.Matches(format).Count > 0)
                    {
                        type = i;
                        break;
                    }
                }
            }
            if (type >= 0 && type < formats.Count)
            {
                switch (type)
                {
                    case 0:
                        for (int i = 0; i < 5 - ret.Length; i++)
                        {
                            dashString += "0";
                        }
                        ret = dashString + ret;
                        ret = regex.Replace(format, ret);
                        break;
                    case 1:
                        for (int i = 0; i < 9 - ret.Length; i++)
                        {
                            dashString += "0";
                        }
                        ret = dashString + ret;
                        ret = ret.Substring(0, ret.Length - 4) + "-" + ret.Substring(ret.Length - 4);
                        ret = regex.Replace(format, ret);
                        break;
                    case 2:
                        if (ret.Length < 5)
                        {
                            ret = "-" + ret;
                        }
                        else if (ret.Length < 8)
                        {
                            ret = ret.Substring(0, ret.Length - 4) + "-" + ret.Substring(ret.Length - 4);
                        }
                        else
                        {
                            ret = "(" + ret.Substring(0, ret.Length - 7) + ") " + ret.Substring(ret.Length - 7, 3)
                            + "-" + ret.Substring(ret.Length - 4);
                        }
                        ret = regex.Replace(format, ret);
                        break;
                    case 3:
                        for (int i = 0; i < 9 - ret.Length; i++)
                        {
                            dashString += "0";
                        }
                        ret = dashString + ret;
                        ret = ret.Substring(0, ret.Length - 6) + "-" + ret.Substring(ret.Length - 6, 2)
                        + "-" + ret.Substring(ret.Length - 4);
                        ret = regex.Replace(format, ret);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        bool ResolveSpecialStringFormat(string format, ref string realFormat)
        {
            if (format == null) format = "";
            realFormat = format;
            MatchCollection ms = null;
            List<string> formats = new List<string>();
            bool isFound = false;
            if (!string.IsNullOrEmpty(format.Trim()))
            {
                for (int i = 0; i < formats.Count; i++)
                {
                    Regex regex = new Regex(formats[i], RegexOptions.IgnoreCase);
                    ms = regex.Matches(format);
                    if (ms.Count > 0)
                    {
                        realFormat = ms[0].Value;
                        isFound = true;
                        break;
                    }
                }
            }

            return isFound;
        }


        /// <summary>
        /// Maps the cell's type names to DBDataType. dtString, null and any unknown name become
        /// String.
        /// </summary>
        private DBDataType GetDBDataType(string typeStr)
        {
            DBDataType type = DBDataType.String;
            switch (typeStr)
            {
                case "dtInteger":
                    type = DBDataType.Int;
                    break;
                case "dtFloat":
                    type = DBDataType.Double;
                    break;
                case "dtDate":
                    type = DBDataType.Date;
                    break;
                case "dtBoolean":
                    type = DBDataType.Boolean;
                    break;
                case "dtGuid":
                    type = DBDataType.Guid;
                    break;
                case "dtString":
                default:
                    type = DBDataType.String;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Formats a value's text according to its data type. Integers and doubles are converted
        /// and passed to string.Format, except integers under a period format, which are returned
        /// unchanged. Strings and Guids under a period format are read as year-month(-day) text and
        /// formatted with the invariant culture. Booleans pick one side of a "true;false" format,
        /// and dates are parsed with the invariant culture and default to "{0:MM/dd/yyyy}".
        /// Conversion errors reach FillContentToFRChart, which falls back to the plain text.
        /// </summary>
        private string FormatValue(DBDataType dataType, string format, string value)
        {
            string valueFormat = string.Empty;
            if (dataType == DBDataType.Int)
            {
                if (IsPeriodFormat(format))
                {
                    valueFormat = value;
                }
                else
                {
                    int intValue = Convert.ToInt32(value);
                    valueFormat = string.Format(format, intValue);
                }
            }
            else if (dataType == DBDataType.String || dataType == DBDataType.Guid)
            {
                if (IsPeriodFormat(format))
                {
                    DateTime t = DateTime.Now;
                    // Splitting on "{0:" and "}" leaves the inner pattern, so "{0:yyyy-MM}" gives
                    // "yyyy-MM".
                    string[] f = format.Split(new string[] { "{0:", "}" }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 1)
                    {
                        valueFormat = value;
                    }
                    else
                    {
                        try
                        {
                            bool isSucceed = false;
                            t = FormatDTStr(value, f[0], out isSucceed);
                            if (isSucceed)
                            {
                                valueFormat = t.ToString(f[0], System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                valueFormat = value;
                            }
                        }
                        catch (Exception)
                        {
                            valueFormat = value;
                        }
                    }
                }
                else
                {
                    valueFormat = string.Format(format, value);
                }
            }
            else if (dataType == DBDataType.Boolean)
            {
                int pos = format.IndexOf(";");
                if (pos >= 0)
                {
                    // bool.Parse accepts only True or False text, in any case; any other text
                    // throws to the caller.
                    valueFormat = bool.Parse(value) ? format.Remove(pos) : format.Remove(0, pos + 1);
                }
                else
                {
                    valueFormat = value.ToString();
                }
            }
            else if (dataType == DBDataType.Date)
            {
                // Text that does not parse as a date throws to the caller; the blank-format
                // default is applied only after a successful parse.
                DateTime d = DateTime.Parse(value, System.Globalization.DateTimeFormatInfo.InvariantInfo);
                if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()) || format.Trim() == "{0}")
                {
                    format = "{0:MM/dd/yyyy}";
                }
                if (!string.IsNullOrEmpty(format.Trim()))
                {
                    return this.FormatSingleValue(format, d);
                }
                else
                {
                    return d.ToString();
                }
            }
            else if (dataType == DBDataType.Double)
            {
                double doubleValue = Convert.ToDouble(value);
                valueFormat = string.Format(format, doubleValue);
            }
            return valueFormat;
        }

        /// <summary>
        /// Parses year-month(-day) text with the same pattern as FormatSingleValue and reports
        /// success through isSucceed. On failure it returns the current time, which the caller uses
        /// only when isSucceed is true.
        /// </summary>
        private DateTime FormatDTStr(string sourceStr, string format, out bool isSucceed)
        {
            DateTime t = DateTime.Now;
            string reg = @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$";

            Match m = Regex.Match(sourceStr, reg);
            if (m.Success)
            {
                try
                {
                    int year = Convert.ToInt32(m.Groups[1].Value);
                    int month = Convert.ToInt32(m.Groups[3].Value);
                    int day = 1;
                    if (m.Groups.Count > 5 && !string.IsNullOrEmpty(m.Groups[5].Value))
                    {
                        day = Convert.ToInt32(m.Groups[5].Value);
                    }
                    t = new DateTime(year, month, day);
                    isSucceed = true;
                }
                catch
                {
                    format = "{0}";
                    isSucceed = false;
                }
            }
            else
            {
                isSucceed = false;
                format = "{0}";
            }

            return t;
        }
    }
}
