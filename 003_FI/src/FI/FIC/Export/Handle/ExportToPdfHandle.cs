/*
 * Turns chart results into PDF documents built in memory and returns their bytes, using the
 * PdfFileWriter library. CreatePdfDocument picks a layout by the chart's runtime type. Grids,
 * scorecards and FRS report charts become paged tables, and any other chart becomes a title, pivot
 * lines and a base64 image on one page. CreateFrptPdfDocument lays out a report on letter paper.
 * Each table layout first computes column widths, which also fix the page and table edges, then
 * creates the document and fonts and draws row by row. Table start and end events redraw headings
 * per page through the shared PosY cursor, and cells collected during DrawRow are painted right
 * after it.
 */
using FI.FIC.Contracts.DataObjects.Chart;
using FreeChartCellType = FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCellType;
using FI.FIC.Contracts.DataObjects.Enumeration;
using PdfFileWriter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Media;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.Export.Handle
{
    /// <summary>
    /// All layout state lives in fields that the Create methods overwrite, so one call's widths,
    /// fonts and cursor feed its helper methods. Page and table edges that a call does not set keep
    /// the values left by the previous call on the same instance.
    /// </summary>
    public class ExportToPdfHandle
    {
        #region properties
        /// <summary>
        /// Default page size in points, just under US letter (612 by 792). The width methods
        /// replace PageWidth with the table width plus 10, but never below 611.9, and the document
        /// is then created with that width.
        /// </summary>
        private double PageWidth = 611.9;
        private double PageHight = 791.9;
        /// <summary>
        /// Letter size in points read by CreateFrptPdfDocument. A landscape call swaps these two
        /// fields in place, so each later landscape call on the same instance swaps them again.
        /// </summary>
        private double LetterHeight = 792;
        private double LetterWidth = 612;

        /// <summary>
        /// Starting values for the report layout. CreateFrptPdfDocument sets all four before
        /// anything reads them, and CalcFrptChartWidth then replaces the page width and the right
        /// table edge.
        /// </summary>
        private double FrptPageWidth = 1240;
        private double FrptPageHight = 1754;
        private double FrptTableWidth1 = 10;
        private double FrptTableWidth2 = 1230;

        /// <summary>
        /// Left and right x of the table area. On a new instance they run from 10 to 601.9. The
        /// width methods move both edges to center a narrow table, and they set only the right edge
        /// when the table is wider than the default page.
        /// </summary>
        private double TableWidth1 = 10;
        private double TableWidth2 = 601.9;
        /// <summary>
        /// The chart being exported. The title, pivot and FRS event handlers read it, so
        /// CreatePdfDocument assigns it before any drawing starts.
        /// </summary>
        private ChartResultBase Chart;
        private string fullpath = "";

        /// <summary>
        /// Point sizes: 9 for titles and headers, 10 for body text. CalcFrptChartWidth replaces
        /// FrptNormalFontSize with a value from 6 to 10, depending on how far the report columns
        /// had to shrink.
        /// </summary>
        private double TitleFontSize = 9;
        private double NormalFontSize = 10;
        private double FrptNormalFontSize = 7;
        private double HeaderFontSize = 9;

        /// <summary>
        /// The report passed to CreateFrptPdfDocument. The report title area reads it each time the
        /// table starts a page.
        /// </summary>
        private EReportDisplayData frptData;

        /// <summary>
        /// Caption lookup keyed by English text. The code reads the keys "Level", "Pin", "Create
        /// Time" and "Message Content". A missing key throws KeyNotFoundException when that caption
        /// is needed.
        /// </summary>
        private Dictionary<string, string> Languages;
        /// <summary>
        /// When true, CreateTitleArea appends "   As Of " and the chart's TempValue to the chart
        /// name. Charts with the fixed class id never get the suffix.
        /// </summary>
        public bool ShowRefreshTime { get; set; }

        /// <summary>
        /// Image names, indexed by the level value of the cell
        /// also see the method "ResetImageNames"
        /// </summary>
        private string[] ImageNames = { "image\\scorecard\\Critical.png", "image\\scorecard\\Dangerous.png", "image\\scorecard\\Warning.png", "image\\scorecard\\Standard.png", "image\\scorecard\\AboveStandard.png", "image\\scorecard\\DangerousAbove.png" };
        /// <summary>
        /// Reset the image names , the length of this param must not be less than 6
        /// </summary>
        /// <param name="files"></param>
        public void ResetImageNames(string[] files)
        {
            // A null array or one with fewer than six names is ignored and the current names stay.
            // This keeps level values 0 to 5 mapped to a path.
            if (files != null && files.Length >= 6)
            {
                ImageNames = files;
            }
        }
        /// <summary>
        /// Per-call PDF objects. DefinResource or DefinFrptResource creates the document over ms,
        /// one starting page and its contents. PdfTable adds further pages as rows overflow.
        /// </summary>
        private PdfDocument Document;
        private PdfPage Page;
        private PdfContents Contents;

        /// <summary>
        /// Receives the whole PDF when Document.CreateFile runs. It is recreated on every call, and
        /// its bytes are the return value of both Create methods.
        /// </summary>
        private MemoryStream ms;
        /// <summary>
        /// Current top y in points, measured up from the bottom of the page. DrawText calls take it
        /// by ref and move it down past the text they draw. Table events reset it to the table's
        /// top or bottom edge.
        /// </summary>
        private double PosY;

        /// <summary>
        /// Six fonts created per document. Title, header and bold share one style and differ only
        /// in the size they are drawn at.
        /// </summary>
        private PdfFont TitleFont;
        private PdfFont HeaderFont;
        private PdfFont NormalFont;
        private PdfFont BoldFont;
        private PdfFont ItalicFont;
        private PdfFont BoldItalicFont;

        /// <summary>
        /// SpecifyFieldName is the data-item field name that marks a level-image cell. The regex
        /// matches Unicode control characters, which SafeReplace turns into spaces.
        /// </summary>
        private const string SpecifyFieldName = "FI_DT_LEVEL_DOT_FIELD"; System.Text.RegularExpressions.Regex safetyRegex = new System.Text.RegularExpressions.Regex(@"\p{Cc}");

        /// <summary>
        /// Y of the top border line for the FRS box and the report. The table start handlers set it
        /// on each page, 5 points above where the report titles begin.
        /// </summary>
        private double TopBorderPoint;
        private double FrptTopBorderPoint;
        /// <summary>
        /// Cell data collected while filling one FRS or report row. It is paired by index with
        /// RTableCells after DrawRow and cleared when the row is done.
        /// </summary>
        private List<ECellDisplayData> TmpFRSCellProps;
        private List<ECellDisplayData> TmpFrptCellProps;

        #endregion
        /// <summary>
        /// Stores the chart and captions, builds one of four layouts, writes the document into ms
        /// and returns its bytes. Every width calculation must run before DefinResource, because
        /// the document is created with the PageWidth those calculations set. The image layout
        /// keeps whatever PageWidth the field already holds.
        /// </summary>
        public byte[] CreatePdfDocument(ChartResultBase chart, string img64Data, Dictionary<string, string> languages, string[] orderColumnNames, string[] customColumnNames, string memo = null)
        {
            this.Chart = chart;
            Languages = languages;
            try
            {
                // For grids, RenderAlert and RenderOrderColumn run first. They relabel columns and
                // build OrderColumn, which CalcTableWidth and the table code then read.
                if (chart is GridResult)
                {
                    // Charts with this fixed class id get the lock, create-time and content
                    // columns relabelled and their lock values rewritten before the columns are
                    // matched by name.
                    if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53")
                    {
                        RenderAlert(chart as GridResult);
                    }
                    // orderColumnNames must not be null, since RenderOrderColumn reads its Length.
                    // customColumnNames may be null or shorter than orderColumnNames.
                    RenderOrderColumn(orderColumnNames, customColumnNames, chart as GridResult);
                    double[] colWidths = CalcTableWidth();
                    DefinResource();
                    CreateTableContentArea(chart as GridResult, colWidths);
                }
                else if (chart is ScorecardResult)//scorecard对象做PDF输出
                {
                    // Scorecard columns come from the chart itself rather than from requested
                    // names. CalcScorecardWidth still has to set PageWidth before the document
                    // exists.
                    double[] colWidths = CalcScorecardWidth(chart as ScorecardResult);
                    DefinResource();
                    CreateScorecardContentArea(chart as ScorecardResult, colWidths);
                }
                else if (chart is FrptChartDataResult)//frpt对象做PDF输出
                {
                    double[] colWidths = CalcFRSChartWidth(chart as FrptChartDataResult);
                    DefinResource();
                    CreateFRSChartContentArea(chart as FrptChartDataResult, colWidths);
                }
                else
                {
                    // Other charts get a single page at the current PageWidth. The order is title,
                    // top pivots, image, then bottom pivots preceded by the bold memo.
                    DefinResource();
                    CreateTitleArea(Contents);
                    CreatePivotArea(1, Contents);
                    CreateIMGContentArea(img64Data);
                    CreatePivotArea(0, Contents, memo);
                }
                // CreateFile writes the finished document into ms. The finally block disposes the
                // document whether or not creation succeeded.
                Document.CreateFile();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Document.Dispose();
            }
            // MemoryStream.ToArray returns the buffered bytes even when the stream has already
            // been closed.
            return ms.ToArray();
        }

        #region init and define param
        /// <summary>
        /// Creates a fresh stream, a document of PageWidth by PageHight points, the first page and
        /// its contents, and puts the cursor 5 points below the top edge.
        /// </summary>
        private void DefinResource()
        {
            ms = new MemoryStream(2048);
            Document = new PdfDocument(PageWidth, PageHight, UnitOfMeasure.Point, ms);
            Page = new PdfPage(Document);
            Contents = new PdfContents(Page);

            PosY = PageHight - 5;

            // All six fonts use one font family name and differ only in style. Embedding is off
            // (the last argument is false).
            TitleFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Bold, false);
            NormalFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Regular, false);
            HeaderFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Bold, false);
            BoldFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Bold, false);
            ItalicFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Italic, false);
            BoldItalicFont = PdfFont.CreatePdfFont(Document, "微软雅黑", FontStyle.Bold | FontStyle.Italic, false);
        }

        /// <summary>
        /// Report variant of DefinResource: letter paper, landscape when type is 2, and a different
        /// font family. PosY starts from FrptPageHight, which CreateFrptPdfDocument has already set
        /// to the possibly swapped letter height.
        /// </summary>
        private void DefinFrptResource(int type)
        {
            ms = new MemoryStream(2048);
            // The bool argument requests landscape, so only type 2 turns the letter page sideways.
            Document = new PdfDocument(PaperType.Letter, type == 2, UnitOfMeasure.Point, ms);
            Page = new PdfPage(Document);
            Contents = new PdfContents(Page);

            PosY = FrptPageHight - 5;

            TitleFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Bold, false);
            NormalFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Regular, false);
            HeaderFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Bold, false);
            BoldFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Bold, false);
            ItalicFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Italic, false);
            BoldItalicFont = PdfFont.CreatePdfFont(Document, "Verdana", FontStyle.Bold | FontStyle.Italic, false);
        }
        #endregion

        #region content area
        /// <summary>
        /// Draws the chart name at x 10 from the cursor and moves the cursor below it. Taking the
        /// contents as an argument lets table events draw on whatever page the table has reached.
        /// </summary>
        private void CreateTitleArea(PdfContents _Contents)
        {
            string tempTitle = "";
            // Charts with the fixed class id, or calls with ShowRefreshTime off, show the bare
            // name.
            if (!ShowRefreshTime || Chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53")
            {
                tempTitle = Chart.Name;
            }
            else
            {
                tempTitle = Chart.Name + "   As Of " + Chart.TempValue;
            }
            // The text box spans the whole page width, so a long title wraps only at the page
            // edge.
            TextBox TBox = new TextBox(PageWidth, 0, 0.5);
            TBox.AddText(TitleFont, TitleFontSize, tempTitle);
            _Contents.DrawText(10, ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox, null);
        }

        /// <summary>
        /// Draws the chart Title centered across the page, 10 points below the cursor. When the
        /// Title is null or empty nothing is drawn and the cursor does not move.
        /// </summary>
        private void CreateTitle2Area(PdfContents _Contents)
        {
            if (!string.IsNullOrEmpty(Chart.Title))
            {
                TextBox TBox = new TextBox(PageWidth, 0, 0.5);
                TBox.AddText(TitleFont, TitleFontSize, Chart.Title);
                PosY -= 10;
                _Contents.DrawText(0, ref PosY, 0, 0, 0, 0, TextBoxJustify.Center, TBox, null);
            }
        }

        /// <summary>
        /// Writes one line of pivot selections for the pivots whose Position equals flag (1 above
        /// the table, 0 below), optionally preceded by the memo in bold. Each pivot adds "Caption:
        /// values" and four spaces; caption Region with display values A and B gives "Region: A,B
        /// ". When Pivots is not null, the line is drawn 10 points down even if no pivot matches.
        /// </summary>
        private void CreatePivotArea(int flag, PdfContents _Contents, string memo = null)
        {
            if (!string.IsNullOrEmpty(memo))
            {
                TextBox txtBox = new TextBox(PageWidth, 0, 0.5);
                txtBox.AddText(BoldFont, NormalFontSize, memo);
                PosY -= 10;
                _Contents.DrawText(10, ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, txtBox, null);
            }
            if (Chart.Pivots != null)
            {
                string pValue = "";
                string pCaption = "";
                string tmpStr = "";
                foreach (Pivot pivot in Chart.Pivots)
                {
                    pCaption = "";
                    tmpStr = "";
                    if (pivot.Position == flag)
                    {
                        pCaption = pivot.Caption;
                        // Selected display values win. Raw selected values are used only when the
                        // display values produced no text, and the pivot's DefaultValue only when
                        // both are empty.
                        if (pivot.SelectedDisplayValues != null)
                        {
                            foreach (string val in pivot.SelectedDisplayValues)
                            {
                                tmpStr += val + ",";
                            }
                            if (!string.IsNullOrEmpty(tmpStr))
                            {
                                // Drops the trailing comma, so "A,B," becomes "A,B".
                                tmpStr = tmpStr.Substring(0, tmpStr.Length - 1);
                            }

                        }
                        if (string.IsNullOrEmpty(tmpStr) && pivot.SelectedValues != null)
                        {
                            foreach (string val in pivot.SelectedValues)
                            {
                                tmpStr += val + ",";
                            }
                            if (!string.IsNullOrEmpty(tmpStr))
                            {
                                tmpStr = tmpStr.Substring(0, tmpStr.Length - 1);
                            }

                        }
                        // Lookup pivots ignore the gathered values and print the fixed caption "Y"
                        // with their SelectCaption.
                        if (pivot.Type == PivotType.Lookup)
                        {
                            pCaption = "Y";
                            tmpStr = pivot.SelectCaption;
                        }
                        tmpStr = string.IsNullOrEmpty(tmpStr) ? pivot.DefaultValue : tmpStr;
                        // The "@all" token is printed as "( All )".
                        if (tmpStr == "@all")
                        {
                            tmpStr = "( All )";
                        }
                        // Top lookup pivots are put at the front of the line instead of the end.
                        // For FRS charts they are left out when the lookup has a non-null item
                        // list with at most one item.
                        if (pivot.Position == 1 && pivot.Type == PivotType.Lookup)
                        {
                            if (!(Chart is FrptChartDataResult) || pivot.PivotItemList == null || pivot.PivotItemList.Length > 1)
                            {
                                pValue = pCaption + ": " + tmpStr + "    " + pValue;
                            }
                        }
                        else
                        {
                            // An empty caption prints the values alone, without the ": "
                            // separator.
                            pValue += pCaption + (string.IsNullOrEmpty(pCaption) ? "" : ": ") + tmpStr + "    ";
                        }
                        // Pivots that have levels add a second "Level: selection" entry, using the
                        // translated caption.
                        if (pivot.Level != null && pivot.Level.Length > 0)
                        {
                            pCaption = Languages["Level"];
                            tmpStr = pivot.SelectedLevel;
                            pValue += pCaption + ": " + tmpStr + "    ";
                        }
                    }
                }
                TextBox tBox = new TextBox(PageWidth, 0, 0.5);
                tBox.AddText(NormalFont, NormalFontSize, pValue);
                PosY -= 10;
                _Contents.DrawText(10, ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, tBox, null);
            }
        }

        /// <summary>
        /// Decodes the base64 image and paints it over white, so transparent areas come out white.
        /// It is fitted into 90 percent of the page width and the image's own pixel height, keeping
        /// its proportions. Invalid base64 throws FormatException from Convert.FromBase64String.
        /// </summary>
        private void CreateIMGContentArea(string img64Data)
        {
            byte[] imageBytes = Convert.FromBase64String(img64Data);
            MemoryStream imgms = new MemoryStream();
            imgms.Write(imageBytes, 0, imageBytes.Length);
            imgms.Position = 0;

            PdfImageControl imgControl = new PdfImageControl();
            imgControl.Resolution = 100;
            imgControl.ImageQuality = 100;

            System.Drawing.Image chartImage = System.Drawing.Image.FromStream(imgms);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(chartImage.Width, chartImage.Height);
            using (System.Drawing.Graphics gra = System.Drawing.Graphics.FromImage(bitmap))
            {
                gra.Clear(System.Drawing.Color.White);
                gra.DrawImage(chartImage, System.Drawing.Point.Empty);
            }
            PdfImage imgPdf = new PdfImage(Document, bitmap, imgControl);
            // ImageSizePosition returns the rectangle that fits the image into the given width and
            // height without distortion.
            PdfRectangle imgRec = imgPdf.ImageSizePosition(PageWidth * 0.9, bitmap.Height, ContentAlignment.MiddleCenter);
            // DrawImage takes the bottom-left corner, so the cursor first drops by the fitted
            // height plus 10, and the image is drawn from there at x 30.
            PosY = PosY - imgRec.Height - 10;
            Contents.DrawImage(imgPdf, 30, PosY, imgRec.Width, imgRec.Height);
        }

        #endregion

        #region Handle for griduser
        /// <summary>
        /// Gives the lock, CreateTime and Content columns (matched ignoring case) translated
        /// captions and centers the lock column. Each row's lock value then prints as "True" when
        /// its Value reads "1" and "False" otherwise.
        /// </summary>
        private void RenderAlert(GridResult chart)
        {
            int lockIndex = 0;
            for (int i = 0; i < chart.Columns.Length; i++)
            {
                if (chart.Columns[i].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                {
                    chart.Columns[i].Caption = Languages["Pin"];
                    chart.Columns[i].Alignment = ColumnHorizontalAlignment.Center;
                    lockIndex = i;
                }
                else if (chart.Columns[i].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                {
                    chart.Columns[i].Caption = Languages["Create Time"];
                }
                else if (chart.Columns[i].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                {
                    chart.Columns[i].Caption = Languages["Message Content"];
                }
            }
            foreach (ChartGridRow row in chart.Rows)
            {
                // The value at lockIndex is read from Value, so a null Value there throws
                // NullReferenceException.
                row.Values[lockIndex].DisplayValue = (row.Values[lockIndex].Value.ToString() == "1").ToString();
            }
        }

        /// <summary>
        /// OrderColumn lists the columns to print, in output order. ColumnValueIndexs holds, at the
        /// same index, that column's position in chart.Columns, which is also its position in each
        /// row's Values.
        /// </summary>
        List<object> OrderColumn;
        List<int> ColumnValueIndexs;
        /// <summary>
        /// For each requested name, finds the first visible column whose Caption equals it, or, for
        /// the fixed class id, whose FieldName equals it. The matched column's IID is overwritten
        /// with the header text and later becomes the header caption. Names with no match are
        /// dropped, so OrderColumn can be shorter than orderColumnNames.
        /// </summary>
        private void RenderOrderColumn(string[] orderColumnNames, string[] customColumnNames, GridResult chart)
        {
            OrderColumn = new List<object>();
            ColumnValueIndexs = new List<int>();
            for (int i = 0; i < orderColumnNames.Length; i++)
            {
                string tempFieldName = orderColumnNames[i];
                string tempHeaderName;
                // The header text is the custom name at the same index when one exists, and the
                // requested name otherwise.
                if (customColumnNames != null && i < customColumnNames.Length)
                {
                    tempHeaderName = customColumnNames[i];
                }
                else
                {
                    tempHeaderName = tempFieldName;
                }
                // Counting starts at zero for every requested name, because the search always
                // restarts at the first column.
                int displayFieldIndex = 0;
                foreach (ChartGridColumn column in chart.Columns)
                {
                    if (column.Visible)
                    {
                        // && binds tighter than ||, so a Caption match counts for every chart,
                        // while a FieldName match counts only for the fixed class id.
                        if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53" && column.FieldName == tempFieldName || column.Caption == tempFieldName)
                        {
                            column.IID = tempHeaderName;
                            OrderColumn.Add(column);
                            ColumnValueIndexs.Add(displayFieldIndex);
                            break;
                        }
                    }
                    // Hidden columns are counted too, so the stored index addresses the row's
                    // Values array rather than the visible columns.
                    displayFieldIndex++;
                }
            }
        }

        /// <summary>
        /// Gives each ordered column its width, or 100 when the width is not positive, multiplied
        /// by 0.78, and sets the page to the total plus 10. Example: widths 100, 0 and 200 give 78,
        /// 78 and 156, a total of 312. The page stays at 611.9 and the table is centered from
        /// 149.95 to 461.95.
        /// </summary>
        private double[] CalcTableWidth()
        {
            List<double> arrTableColWidth = new List<double>();
            PageWidth = 0;
            double defaultWitdh = 0;
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                object obj = OrderColumn[i];
                if (obj is ChartGridColumn)
                {
                    defaultWitdh = ((ChartGridColumn)obj).Width > 0 ? Convert.ToDouble(((ChartGridColumn)obj).Width) : 100;
                    defaultWitdh *= 0.78;//农正则不然会超出一点
                }
                else if (obj is ExtensionColumn)
                {
                    // Extension columns add no width entry and no page width.
                    continue;
                }
                arrTableColWidth.Add(defaultWitdh);
                PageWidth += defaultWitdh;
            }
            // TableWidth2 first holds the raw total. It stays the right edge when the table is at
            // least as wide as the minimum page, and TableWidth1 then keeps its current value.
            TableWidth2 = PageWidth;
            PageWidth += 10;
            // Centering: each edge is half the page width plus or minus half the table width.
            if (PageWidth < 611.9)
            {
                PageWidth = 611.9;
                TableWidth1 = (PageWidth / 2) - (TableWidth2 / 2);
                TableWidth2 = (PageWidth / 2) + (TableWidth2 / 2);
            }
            return arrTableColWidth.ToArray();
        }

        /// <summary>
        /// Builds the grid between y 100 and 90 points below the cursor, which leaves room for the
        /// headings TableStart draws on every page. Header and cell styles are set per column, then
        /// every row is cleaned, filled and drawn, followed by the total row.
        /// </summary>
        private void CreateTableContentArea(GridResult chart, double[] colWidths)
        {
            PdfTable pdfTable = new PdfTable(Page, Contents, NormalFont, NormalFontSize);
            // The rectangle is left, bottom, right, top in points. Rows that reach the bottom at
            // 100 continue on a new page.
            pdfTable.TableArea = new PdfRectangle(TableWidth1, 100, TableWidth2, PosY - 90);
            pdfTable.SetColumnWidth(colWidths);
            pdfTable.Borders.SetAllBorders(0.1, System.Drawing.Color.DimGray);

            // PdfTable raises these as the table begins and ends on each page, so titles and the
            // top and bottom pivot lines repeat on every page.
            pdfTable.TableStartEvent += TableStart;
            pdfTable.TableEndEvent += TableEnd;

            // Repeats the header row at the top of every page.
            pdfTable.HeaderOnEachPage = true;

            pdfTable.DefaultHeaderStyle.Font = HeaderFont;
            pdfTable.DefaultHeaderStyle.FontSize = HeaderFontSize;
            pdfTable.DefaultHeaderStyle.MinHeight = 30;
            pdfTable.DefaultHeaderStyle.Alignment = ContentAlignment.MiddleLeft;
            pdfTable.DefaultHeaderStyle.MultiLineText = true;
            pdfTable.DefaultHeaderStyle.TextBoxTextJustify = TextBoxJustify.Left;

            for (int i = 0; i < OrderColumn.Count; i++)
            {
                object obj = OrderColumn[i];
                if (obj is ChartGridColumn)
                {
                    ChartGridColumn columnProp = obj as ChartGridColumn;
                    // The header shows the IID that RenderOrderColumn set, not the column's
                    // original caption.
                    pdfTable.Header[i].Value = columnProp.IID; //Table Header Caption...
                    pdfTable.Header[i].Style = pdfTable.HeaderStyle; //Table Header Style...
                    pdfTable.Header[i].Style.TextBoxTextJustify = GetTextBoxAlignment(columnProp.Alignment);
                    pdfTable.Header[i].Style.BackgroundColor = System.Drawing.Color.LightGray;

                    // Data cells are styled from the table's HeaderStyle, then given a white
                    // background and the normal font and size.
                    pdfTable.Cell[i].Style = pdfTable.HeaderStyle; //Table Cell Style...
                    pdfTable.Cell[i].Style.BackgroundColor = System.Drawing.Color.White;
                    pdfTable.Cell[i].Style.TextBoxTextJustify = GetTextBoxAlignment(columnProp.Alignment);
                    pdfTable.Cell[i].Style.Font = NormalFont;
                    pdfTable.Cell[i].Style.FontSize = NormalFontSize;

                    // Total columns always get gray cells. Otherwise ColumnBackColor is read with
                    // ColorTranslator.FromHtml, which accepts "#RRGGBB" or a known colour name and
                    // throws on other text.
                    if (columnProp.TotalColumn)
                    {
                        pdfTable.Cell[i].Style.BackgroundColor = System.Drawing.Color.LightGray;
                    }
                    else if (!string.IsNullOrWhiteSpace(columnProp.ColumnBackColor))
                    {
                        pdfTable.Cell[i].Style.BackgroundColor = ColorTranslator.FromHtml(columnProp.ColumnBackColor);
                    }
                }
                else if (obj is ExtensionColumn)
                {

                    pdfTable.Header[i].Value = ((ExtensionColumn)obj).ColumnHeader; //Table Header Caption...
                    pdfTable.Header[i].Style = pdfTable.HeaderStyle; //Table Header Style...
                    pdfTable.Header[i].Style.BackgroundColor = System.Drawing.Color.LightGray;

                    pdfTable.Cell[i].Style = pdfTable.HeaderStyle; //Table Cell Style...
                    pdfTable.Cell[i].Style.BackgroundColor = System.Drawing.Color.White;
                    pdfTable.Cell[i].Style.Font = NormalFont;
                    pdfTable.Cell[i].Style.FontSize = NormalFontSize;
                }
            }
            // Rows are drawn in the order of chart.Rows. Each DrawRow prints the values currently
            // in the Cell slots.
            foreach (ChartGridRow cgr in chart.Rows)
            {
                //根据浏览器的安全策略,有的字符串明明是文本时却送到前端变成错误格式,最后生成的PDF如果使用默认的样式就会出现无法显示
                foreach (DisplayData data in cgr.Values)
                {
                    // Only values whose Value is a string are cleaned. Both Value and DisplayValue
                    // receive the cleaned DisplayValue, and a null DisplayValue becomes empty.
                    if (data.Value != null && data.Value is string)
                    {
                        data.Value = data.DisplayValue = SafeReplace(data.DisplayValue);
                    }
                }
                TableFillRowData(pdfTable, cgr, false);
                pdfTable.DrawRow();
            }
            // The total row comes after all data rows, with gray cells and its line breaks
            // restored.
            if (chart.TotalRow != null)
            {
                TableFillRowData(pdfTable, chart.TotalRow, true);
                pdfTable.DrawRow();
            }
            // An empty grid with no total row still calls DrawRow once.
            if (chart.Rows.Length == 0 && chart.TotalRow == null)
            {
                pdfTable.DrawRow();
            }
            pdfTable.Close();
        }


        /// <summary>
        /// Returns an empty string for null. Otherwise each control character (tab, carriage
        /// return, line feed and the like) becomes a space, so "a\tb" becomes "a b".
        /// </summary>
        private String SafeReplace(string o)
        {
            if (o == null)
            {
                return string.Empty;
            }
            return safetyRegex.Replace(o, " ");
        }



        /// <summary>
        /// Copies one row into the table's Cell slots in OrderColumn order, reading each value at
        /// its ColumnValueIndexs position. The slots and their styles stay on the table between
        /// rows, so whatever is set here is what the next DrawRow prints.
        /// </summary>
        private void TableFillRowData(PdfTable table, ChartGridRow cgr, bool isTotalRow)
        {
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                if (OrderColumn[i] is ChartGridColumn)
                {
                    ChartGridColumn tempColum = (ChartGridColumn)OrderColumn[i];
                    // A null entry in Values prints as empty text.
                    string displayValue = cgr.Values[ColumnValueIndexs[i]] != null ? cgr.Values[ColumnValueIndexs[i]].DisplayValue : "";
                    // In data rows, a URL column with non-empty text prints the column's
                    // HyperlinkDisplayText instead of the link.
                    if (!isTotalRow && tempColum.IsURL == 1 && !string.IsNullOrEmpty(displayValue))
                    {
                        displayValue = tempColum.HyperlinkDisplayText;
                    }
                    // In the total row, "<br/>" becomes a real line break, and the cell turns gray
                    // with black text.
                    if (isTotalRow)
                    {
                        displayValue = displayValue.Replace("<br/>", "\r\n");
                        table.Cell[i].Style.BackgroundColor = System.Drawing.Color.LightGray;
                        table.Cell[i].Style.ForegroundColor = String2Color("Black");
                    }
                    else if (cgr.Values[ColumnValueIndexs[i]] != null && !string.IsNullOrEmpty(cgr.Values[ColumnValueIndexs[i]].Color))
                    {
                        // A value Color string sets the text colour through
                        // ColorTranslator.FromHtml.
                        table.Cell[i].Style.ForegroundColor = String2Color(cgr.Values[ColumnValueIndexs[i]].Color);
                    }
                    table.Cell[i].Value = displayValue;
                }
                else if (OrderColumn[i] is ExtensionColumn)
                {
                    // Extension columns print their ColumnTitle in data rows and nothing in the
                    // total row.
                    ExtensionColumn tempColum = (ExtensionColumn)OrderColumn[i];
                    table.Cell[i].Value = isTotalRow ? "" : tempColum.ColumnTitle;
                    if (isTotalRow)
                    {
                        table.Cell[i].Style.BackgroundColor = System.Drawing.Color.LightGray;
                    }
                }
            }
        }

        /// <summary>
        /// Parses an HTML colour string such as "#FF0000" or a colour name such as "Black".
        /// </summary>
        System.Drawing.Color String2Color(string f)
        {
            return ColorTranslator.FromHtml(f);
        }

        /// <summary>
        /// The table reports the y of its top edge. Adding 90 returns the cursor to the start of
        /// the 90-point space reserved in TableArea, and the title, subtitle and top pivots are
        /// drawn there.
        /// </summary>
        private void TableStart(PdfTable Table, double TableStartPos)
        {
            PosY = TableStartPos + 90;
            CreateTitleArea(Table.Contents);
            CreateTitle2Area(Table.Contents);
            CreatePivotArea(1, Table.Contents);
        }

        /// <summary>
        /// Starts the bottom pivot line just below where the table ended on this page.
        /// </summary>
        private void TableEnd(PdfTable Table, double TableEndPos)
        {
            PosY = TableEndPos;
            CreatePivotArea(0, Table.Contents);
        }

        /// <summary>
        /// Center and Left map directly. Any other column alignment is right-justified.
        /// </summary>
        private TextBoxJustify GetTextBoxAlignment(ColumnHorizontalAlignment alignment)
        {
            if (alignment == ColumnHorizontalAlignment.Center)
            {
                return TextBoxJustify.Center;
            }
            else if (alignment == ColumnHorizontalAlignment.Left)
            {
                return TextBoxJustify.Left;
            }
            else
            {
                return TextBoxJustify.Right;
            }
        }
        #endregion

        #region Handle for scorecard

        /// <summary>
        /// Default is treated as left. Anything other than Center, Left or Default is
        /// right-justified.
        /// </summary>
        private TextBoxJustify GetTextBoxAlignment(HAlignment HAlign)
        {
            if (HAlign == HAlignment.Center)
            {
                return TextBoxJustify.Center;
            }
            else if (HAlign == HAlignment.Left || HAlign == HAlignment.Default)
            {
                return TextBoxJustify.Left;
            }
            else
            {
                return TextBoxJustify.Right;
            }
        }

        /// <summary>
        /// Visible columns (Visible == 1) get ColumnWidth multiplied by 0.78. Hidden columns still
        /// get a zero entry, so table column i stays aligned with cell i of each row. Example:
        /// visible widths 200 and 300 give 156 and 234, a total of 390, centered from 110.95 to
        /// 500.95 on a 611.9-point page.
        /// </summary>
        private double[] CalcScorecardWidth(ScorecardResult chart)
        {
            List<double> arrTableColWidth = new List<double>();
            PageWidth = 0;
            double defaultWitdh = 0;
            foreach (FreeChartColumn column in chart.Columns)
            {
                defaultWitdh = 0;
                if (column.Visible == 1)
                {
                    defaultWitdh = column.ColumnWidth * 0.78;
                }
                arrTableColWidth.Add(defaultWitdh);
                PageWidth += defaultWitdh;
            }
            TableWidth2 = PageWidth;
            PageWidth += 10;
            if (PageWidth < 611.9)
            {
                PageWidth = 611.9;
                TableWidth1 = (PageWidth / 2) - (TableWidth2 / 2);
                TableWidth2 = (PageWidth / 2) + (TableWidth2 / 2);
            }
            return arrTableColWidth.ToArray();
        }

        /// <summary>
        /// Draws a borderless table whose cells carry only background colours. Text, level images,
        /// borders and underlines are painted after each DrawRow by DrawCustomCellContent. Only
        /// rows with Visible == 1 are drawn.
        /// </summary>
        private void CreateScorecardContentArea(ScorecardResult chart, double[] colWidths)
        {
            PdfTable table = new PdfTable(Page, Contents, NormalFont, NormalFontSize);
            table.TableArea = new PdfRectangle(TableWidth1, 100, TableWidth2, PosY - 90);
            table.SetColumnWidth(colWidths);
            // Table borders are cleared because each cell's own border widths and colours are
            // drawn by hand.
            table.Borders.ClearAllBorders();

            table.TableStartEvent += TableStart;
            table.TableEndEvent += TableEnd;
            // The handler only records cells. All custom painting happens in DrawCustomCellContent
            // after DrawRow returns.
            table.CustomDrawCellEvent += ScorecardCustomDrawCell;
            table.HeaderOnEachPage = true;

            table.DefaultCellStyle.Font = NormalFont;
            table.DefaultCellStyle.FontSize = NormalFontSize;
            table.DefaultCellStyle.MinHeight = 30;
            table.DefaultCellStyle.Alignment = ContentAlignment.MiddleLeft;
            table.DefaultCellStyle.TextBoxTextJustify = TextBoxJustify.Left;

            // Fresh lists for this table. DrawCustomCellContent empties them after each row, so
            // entry i always belongs to the current row.
            TmpCellProps = new List<FreeChartCell>();
            RTableCells = new List<PdfTableCell>();

            foreach (FreeChartRow tempRow in chart.Rows)
            {
                if (tempRow.Visible == 1)
                {
                    // The row's height multiplied by 0.75 becomes the minimum height for the whole
                    // row.
                    table.MinRowHeight = tempRow.RowHeight * 0.75;
                    ScorecardFillRowData(table, tempRow, chart);
                    table.DrawRow();
                    DrawCustomCellContent(table);
                }
            }
            // An empty scorecard still calls DrawRow once.
            if (chart.Rows.Length == 0)
            {
                table.DrawRow();
            }
            table.Close();
        }

        /// <summary>
        /// Scorecard cell data and the PdfTableCell objects the table reports for the same row,
        /// kept in step: entry i of one list belongs with entry i of the other. The FRS and report
        /// layouts reuse RTableCells.
        /// </summary>
        List<FreeChartCell> TmpCellProps;
        List<PdfTableCell> RTableCells;

        /// <summary>
        /// Flags each cell that has Data for custom drawing, records its data, and sets its minimum
        /// height and background. Cells without Data are not flagged, but fieldindex still
        /// advances, so later cells stay in their own columns.
        /// </summary>
        private void ScorecardFillRowData(PdfTable table, FreeChartRow frow, ScorecardResult chart)
        {
            int fieldindex = 0;
            foreach (FreeChartCell cellProp in frow.FCells)
            {
                if (cellProp.Data != null && cellProp != null)
                {
                    table.Cell[fieldindex].Style = table.CellStyle;
                    // The value is cleared so the table prints no text of its own. The content is
                    // drawn later at computed positions.
                    table.Cell[fieldindex].Value = null;
                    table.Cell[fieldindex].Style.MinHeight = frow.RowHeight * 0.75;
                    // BackColor is converted with white as the fallback colour, then copied
                    // channel by channel into a System.Drawing colour.
                    System.Windows.Media.Color ctmp = RUserGridCommon.ConvertToColor(cellProp.BackColor, Colors.White);
                    table.Cell[fieldindex].Style.BackgroundColor = System.Drawing.Color.FromArgb(ctmp.A, ctmp.R, ctmp.G, ctmp.B);
                    TmpCellProps.Add(cellProp);
                    table.Cell[fieldindex].Style.RaiseCustomDrawCellEvent = true;
                }
                fieldindex++;
            }
        }

        /// <summary>
        /// Called by the table for each flagged cell while a row is drawn. It only records the
        /// cell, whose position on the page is known at that point, for DrawCustomCellContent.
        /// </summary>
        public bool ScorecardCustomDrawCell(PdfTable Table, PdfTableCell Cell)
        {
            RTableCells.Add(Cell);
            return false;
        }

        /// <summary>
        /// For each recorded pair, reads the border widths, draws the content, then the underline
        /// and the four borders. The pairing relies on the table raising one event per flagged cell
        /// in column order, matching TmpCellProps. Both lists are cleared at the end so the next
        /// row starts at index 0.
        /// </summary>
        private void DrawCustomCellContent(PdfTable table)
        {
            // Drawing the border of cell 
            for (int i = 0; i < TmpCellProps.Count; i++)
            {
                FreeChartCell cellProp = TmpCellProps[i];
                PdfTableCell tempCell = RTableCells[i];
                double leftSize = 0;
                double topSize = 0;
                double rightSize = 0;
                double bottomSize = 0;
                // Border widths default to 0 when the Border string is null or empty.
                SplitBorderSize(cellProp.Border, ref leftSize, ref topSize, ref rightSize, ref bottomSize);
                FillContentToFRChart(table.Contents, tempCell, cellProp, cellProp.Data, leftSize, topSize, rightSize, bottomSize);
                if (cellProp.UnderLine > 0)
                {
                    double ul = cellProp.UnderLine == 2 ? 2.2 : 0.5;
                    System.Windows.Media.Color mc = RUserGridCommon.ConvertToColor(cellProp.BackColor, Colors.White);
                    table.Contents.DrawLine(tempCell.FrameLeft + leftSize, tempCell.ClientBottom + bottomSize - 1 + ul / 2, tempCell.FrameLeft + tempCell.FrameWidth - rightSize, tempCell.ClientBottom + bottomSize - 1 + ul / 2, new PdfTableBorderStyle(ul * 1.5 + 1, System.Drawing.Color.FromArgb(mc.A, mc.R, mc.G, mc.B)));
                    table.Contents.DrawLine(tempCell.FrameLeft + leftSize, tempCell.ClientBottom + bottomSize + 0.5, tempCell.FrameLeft + tempCell.FrameWidth - rightSize, tempCell.ClientBottom + bottomSize + 0.5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    if (cellProp.UnderLine == 2)
                    {
                        table.Contents.DrawLine(tempCell.FrameLeft + leftSize, tempCell.ClientBottom + bottomSize + 2.2, tempCell.FrameLeft + tempCell.FrameWidth - rightSize, tempCell.ClientBottom + bottomSize + 2.2, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    }
                }
                // Borders use BorderColor, with black as the fallback. Each line is as thick as
                // its border and centered half a width inside the frame edge, so a left width of
                // 1.5 is drawn at FrameLeft + 0.75 and covers FrameLeft to FrameLeft + 1.5. Zero
                // widths draw nothing.
                System.Windows.Media.Color c = RUserGridCommon.ConvertToColor(cellProp.BorderColor, Colors.Black);
                if (topSize != 0)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientTop + 1 - topSize / 2, tempCell.FrameLeft + tempCell.FrameWidth, tempCell.ClientTop + 1 - topSize / 2, new PdfTableBorderStyle(topSize, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)));
                }
                if (leftSize != 0)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft + leftSize / 2, tempCell.ClientTop + 1, tempCell.FrameLeft + leftSize / 2, tempCell.ClientBottom - 1, new PdfTableBorderStyle(leftSize, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)));
                }
                if (rightSize != 0)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft + tempCell.FrameWidth - rightSize / 2, tempCell.ClientTop + 1, tempCell.FrameLeft + tempCell.FrameWidth - rightSize / 2, tempCell.ClientBottom - 1, new PdfTableBorderStyle(rightSize, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)));
                }
                if (bottomSize != 0)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientBottom - 1 + bottomSize / 2, tempCell.FrameLeft + tempCell.FrameWidth, tempCell.ClientBottom - 1 + bottomSize / 2, new PdfTableBorderStyle(bottomSize, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)));
                }
            }
            TmpCellProps.Clear();
            RTableCells.Clear();
        }

        /// <summary>
        /// Draws one scorecard cell's content. A data-item cell whose field part equals
        /// SpecifyFieldName shows a level image. Every other cell shows formatted text in a font
        /// chosen by Bold and Italic, sized FontSize multiplied by 0.75, in FontColor (black as the
        /// fallback).
        /// </summary>
        private void FillContentToFRChart(PdfContents _Content, PdfTableCell pdfCell, FreeChartCell properties, FreeChartDisplayData displayData, double leftSize, double topSize, double rightSize, double bottomSize)
        {
            if (properties != null)
            {
                FreeChartCell cellProp = properties;
                double xPoint = 0;
                double yPoint = 0;
                double boxWidth = 0;
                string cellValue = string.Empty;
                string formattedValue = string.Empty;
                if (cellProp.CellType == FreeChartCellType.DataItem)
                {
                    // The field part is the text after the first dot, so "T.FI_DT_LEVEL_DOT_FIELD"
                    // gives the marker. With no dot, IndexOf returns -1 and the whole CellValue is
                    // used. Other cell types keep an empty field part and never reach the image
                    // branch.
                    cellValue = cellProp.CellValue.Substring(cellProp.CellValue.IndexOf('.') + 1);
                }
                if (SpecifyFieldName.Equals(cellValue))
                {
                    int index = -1;
                    // The data must parse as an integer inside ImageNames. A value that does not
                    // parse or is out of range draws nothing at all.
                    if (int.TryParse(displayData.Data.ToString(), out index) && index >= 0 && index < ImageNames.Length)
                    {
                        // Paths are resolved against the application's base directory. A missing
                        // file throws instead of leaving the cell empty.
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ImageNames[index]);
                        if (!File.Exists(path))
                        {
                            throw new Exception("file is not found: " + path);
                        }
                        Image chartImage = new System.Drawing.Bitmap(path);
                        // The image is copied onto a 32-bit ARGB bitmap cleared to the cell's
                        // background colour, so its transparent parts match the cell.
                        Bitmap bitmap = new Bitmap(chartImage.Width, chartImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        System.Drawing.Graphics gra = Graphics.FromImage(bitmap);
                        System.Windows.Media.Color mc = RUserGridCommon.ConvertToColor(cellProp.BackColor, Colors.White);
                        gra.Clear(System.Drawing.Color.FromArgb(mc.A, mc.R, mc.G, mc.B));
                        gra.DrawImage(chartImage, new Point(0, 0)); gra.Dispose();
                        PdfImageControl imgControl = new PdfImageControl();
                        imgControl.Resolution = 100;
                        imgControl.ImageQuality = 100;
                        PdfImage imgPdf = new PdfImage(Document, bitmap, imgControl);
                        // The image is fitted into a 26.25-point square.
                        PdfRectangle imgRec = imgPdf.ImageSizePosition(26.25, 26.25, ContentAlignment.MiddleCenter);

                        // Default alignments become middle and center. This is written back into
                        // the cell data object itself.
                        if (cellProp.VAlign == VAlignment.Default)
                        {
                            cellProp.VAlign = VAlignment.Middle;
                        }
                        if (cellProp.HAlign == HAlignment.Default)
                        {
                            cellProp.HAlign = HAlignment.Center;
                        }
                        // Passing the fixed height makes CalcCellContentPoint add the indent width
                        // to x and return the image's bottom-left corner.
                        CalcCellContentPoint(pdfCell, cellProp, leftSize, topSize, rightSize, bottomSize, 26.25, 26.25, ref xPoint, ref yPoint, ref boxWidth);
                        _Content.DrawImage(imgPdf, xPoint, yPoint, imgRec.Width, imgRec.Height);
                        return;
                    }
                }
                else
                {
                    string strValue = "";
                    // Data.ToString() is read without a null check in the branches where Format is
                    // set.
                    if (cellProp.Format != null && cellProp.Format != string.Empty)
                    {
                        // Only the part of Format before the first "|" is used as the .NET format
                        // string.
                        string[] pars = cellProp.Format.Split('|');
                        if (pars.Length >= 1 && pars[0].Trim() != string.Empty)
                        {
                            DBDataType dbDataType = GetDBDataType(cellProp.ValueType);

                            // Formula cells, and data items with any format other than "{0}", are
                            // formatted as numbers whatever their ValueType. For example, "{0:N2}"
                            // on "3.14159" gives 3.14, with the current culture's decimal mark. If
                            // formatting throws, the raw text is shown.
                            if (cellProp.CellType == FreeChartCellType.Formula || (cellProp.CellType == FreeChartCellType.DataItem && !string.IsNullOrEmpty(pars[0]) && pars[0] != "{0}"))
                            {
                                dbDataType = DBDataType.Double;
                            }
                            try
                            {
                                formattedValue = FormatValue(dbDataType, pars[0], displayData.Data.ToString());
                            }
                            catch (Exception)
                            {
                                formattedValue = displayData.Data.ToString();
                            }
                            strValue = formattedValue;
                        }
                        else
                        {
                            strValue = displayData.Data.ToString();
                        }
                    }
                    else if (displayData.Data != null)
                    {
                        strValue = displayData.Data.ToString();
                    }
                    // The indent is rendered as that many leading spaces, so it is measured as
                    // part of the text width.
                    strValue = InsertIndent(cellProp.Indent) + strValue;
                    PdfFont pdfFont = NormalFont;
                    if (cellProp.Bold == 1 && cellProp.Italic == 1)
                    {
                        pdfFont = BoldItalicFont;
                    }
                    else if (cellProp.Bold == 1)
                    {
                        pdfFont = BoldFont;
                    }
                    else if (cellProp.Italic == 1)
                    {
                        pdfFont = ItalicFont;
                    }
                    // Text is measured at FontSize multiplied by 0.75 and passed with height 0, so
                    // y comes back as the client bottom, midpoint or top for Bottom, Middle or Top
                    // alignment.
                    CalcCellContentPoint(pdfCell, cellProp, leftSize, topSize, rightSize, bottomSize, pdfFont.TextWidth(cellProp.FontSize * 0.75, strValue), 0, ref xPoint, ref yPoint, ref boxWidth);
                    // Text is skipped when the space from x to the right border is 2 points or
                    // less.
                    if (boxWidth > 2.0)
                    {
                        TextBox pdfTBox = new TextBox(boxWidth, 0, 0.5);
                        System.Windows.Media.Color mc = RUserGridCommon.ConvertToColor(cellProp.FontColor, Colors.Black);
                        pdfTBox.AddText(pdfFont, cellProp.FontSize * 0.75, DrawStyle.Normal, System.Drawing.Color.FromArgb(mc.A, mc.R, mc.G, mc.B), strValue);
                        // DrawText takes the top of the text. Bottom therefore raises y by one
                        // line spacing plus 2, and Middle by half a line so the line straddles the
                        // midpoint; Top is already at the top.
                        if (cellProp.VAlign == VAlignment.Bottom)
                        {
                            yPoint += (pdfFont.LineSpacing(cellProp.FontSize * 0.75) + 2);
                        }
                        else if (cellProp.VAlign == VAlignment.Middle)
                        {
                            yPoint += pdfFont.LineSpacing(cellProp.FontSize * 0.75) / 2;
                        }
                        _Content.DrawText(xPoint, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, pdfTBox, null);
                    }
                }
            }
        }

        /// <summary>
        /// Computes where cell content starts inside the client area less the border widths.
        /// Example: client 100 to 200, no borders, width 40 gives x 100 for Left, 130 for Center
        /// and 160 for Right. Middle puts y at the midpoint less half the height; Top and Default
        /// put the content just under the top border. boxWidth is the room from x to the right
        /// border plus 2.
        /// </summary>
        private void CalcCellContentPoint(PdfTableCell pdfCell, FreeChartCell cellProp, double leftSize, double topSize, double rightSize, double bottomSize, double realWidth, double realHight, ref double xPoint, ref double yPoint, ref double boxWidth)
        {
            double indentWidth = 0;
            if (realHight != 0)
            {
                // The indent width is measured only when a height is given, that is for images,
                // because text already carries its indent as spaces.
                indentWidth = NormalFont.TextWidth(NormalFontSize, InsertIndent(cellProp.Indent));
            }
            xPoint = pdfCell.ClientLeft + leftSize + indentWidth;
            yPoint = pdfCell.ClientBottom + bottomSize;
            if (cellProp.HAlign == HAlignment.Center)
            {
                xPoint = xPoint + ((pdfCell.ClientRight - rightSize - xPoint) / 2) - (realWidth / 2) + indentWidth;
            }
            else if (cellProp.HAlign == HAlignment.Right)
            {
                xPoint = pdfCell.ClientRight - rightSize - realWidth;
            }
            if (cellProp.VAlign == VAlignment.Middle)
            {
                yPoint = yPoint + ((pdfCell.ClientTop - topSize - yPoint) / 2) - (realHight / 2);
            }
            else if (cellProp.VAlign == VAlignment.Top || cellProp.VAlign == VAlignment.Default)
            {
                yPoint = pdfCell.ClientTop - topSize - realHight;
            }
            // x is pulled back inside the cell when the content would run past the right edge or
            // start before the left edge.
            if (xPoint + realWidth > pdfCell.ClientRight)
            {
                xPoint = pdfCell.ClientRight - rightSize - realWidth;
            }
            if (xPoint < pdfCell.ClientLeft)
            {
                xPoint = pdfCell.ClientLeft + leftSize + indentWidth;
            }
            // Vertical clamping is skipped for level-image cells, so a 26.25-point image may
            // overhang a shorter row.
            if (yPoint + realHight > pdfCell.ClientTop)
            {
                if (cellProp.CellValue == null || !cellProp.CellValue.EndsWith(SpecifyFieldName))
                {
                    yPoint = pdfCell.ClientTop - topSize - realHight;
                }
            }
            if (yPoint < pdfCell.ClientBottom)
            {
                if (cellProp.CellValue == null || !cellProp.CellValue.EndsWith(SpecifyFieldName))
                {
                    yPoint = pdfCell.ClientBottom + bottomSize;
                }
            }
            boxWidth = pdfCell.ClientRight - rightSize - xPoint + 2;//大表格铺小表格的原因,宽带能要多1px，不然会被吃掉导致显示不全
        }

        /// <summary>
        /// Reads one value for all sides, "horizontal,vertical", or "left,top,right,bottom" from a
        /// comma list, then clamps negatives to 0 and multiplies by 0.75. Example: "2,4" gives left
        /// and right 1.5, top and bottom 3. Unparsable parts become 0. A three-part list keeps the
        /// values the caller passed in before scaling. Null or empty leaves all four untouched.
        /// </summary>
        private void SplitBorderSize(string borderSize, ref double left, ref double top, ref double right, ref double bottom)
        {
            if (!string.IsNullOrEmpty(borderSize))
            {
                string[] temp = borderSize.Split(',');
                if (temp.Length == 1)
                {
                    double.TryParse(temp[0], out left);
                    top = right = bottom = left;
                }
                else if (temp.Length == 2)
                {
                    double.TryParse(temp[0], out left);
                    right = left;
                    double.TryParse(temp[1], out top);
                    bottom = top;
                }
                else if (temp.Length == 4)
                {
                    double.TryParse(temp[0], out left);
                    double.TryParse(temp[1], out top);
                    double.TryParse(temp[2], out right);
                    double.TryParse(temp[3], out bottom);
                }
                left = left < 0 ? 0 : (left * 0.75);
                top = top < 0 ? 0 : (top * 0.75);
                right = right < 0 ? 0 : (right * 0.75);
                bottom = bottom < 0 ? 0 : (bottom * 0.75);
            }
        }

        private ContentAlignment GetPDFTableAlignment(HAlignment HAlign, VAlignment VAlign)
        {
            switch (HAlign)
            {
                case HAlignment.Left:
                    switch (VAlign)
                    {
                        case VAlignment.Top:
                            return ContentAlignment.TopLeft;
                        case VAlignment.Default:
                        case VAlignment.Middle:
                            return ContentAlignment.MiddleLeft;
                        case VAlignment.Bottom:
                            return ContentAlignment.BottomLeft;
                    }
                    break;
                case HAlignment.Default:
                case HAlignment.Center:
                    switch (VAlign)
                    {
                        case VAlignment.Top:
                            return ContentAlignment.TopCenter;
                        case VAlignment.Default:
                        case VAlignment.Middle:
                            return ContentAlignment.MiddleCenter;
                        case VAlignment.Bottom:
                            return ContentAlignment.BottomCenter;
                    }
                    break;
                case HAlignment.Right:
                    switch (VAlign)
                    {
                        case VAlignment.Top:
                            return ContentAlignment.TopRight;
                        case VAlignment.Default:
                        case VAlignment.Middle:
                            return ContentAlignment.MiddleRight;
                        case VAlignment.Bottom:
                            return ContentAlignment.BottomRight;
                    }
                    break;
            }
            return ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Returns indent spaces. Zero or a negative count gives an empty string.
        /// </summary>
        private String InsertIndent(int indent)
        {
            string indentStr = "";
            for (int i = 0; i < indent; i++)
            {
                indentStr += " ";
            }
            return indentStr;
        }
        /// <summary>
        /// Maps ValueType names to DBDataType. "dtString", any unknown name and null all give
        /// String.
        /// </summary>
        private DBDataType GetDBDataType(string typeStr)
        {
            DBDataType realDBType = DBDataType.String;
            switch (typeStr)
            {
                case "dtInteger":
                    realDBType = DBDataType.Int;
                    break;
                case "dtFloat":
                    realDBType = DBDataType.Double;
                    break;
                case "dtDate":
                    realDBType = DBDataType.Date;
                    break;
                case "dtBoolean":
                    realDBType = DBDataType.Boolean;
                    break;
                case "dtGuid":
                    realDBType = DBDataType.Guid;
                    break;
                case "dtString":
                default:
                    break;
            }
            return realDBType;
        }
        /// <summary>
        /// Formats the text value by type. Int and Double parse the text and apply the format with
        /// string.Format, so "{0:#,##0}" on "1234" gives 1,234 in cultures that group with commas.
        /// Int with a period format returns the text unchanged. Parse errors propagate to the
        /// caller, which then shows the raw text.
        /// </summary>
        private string FormatValue(DBDataType dataType, string format, string value)
        {
            string strValue = string.Empty;
            if (dataType == DBDataType.Int)
            {
                if (IsPeriodFormat(format))
                {
                    strValue = value;
                }
                else
                {
                    int iValue = System.Convert.ToInt32(value);
                    strValue = string.Format(format, iValue);
                }
            }
            else if (dataType == DBDataType.String || dataType == DBDataType.Guid)
            {
                // For strings with a period format such as "{0:yyyy-MM}", the inner pattern is
                // read back out. The value is parsed as a year-month or year-month-day by
                // FormatDTStr and reformatted with the invariant culture. Values that do not match
                // stay as they are.
                if (IsPeriodFormat(format))
                {
                    DateTime dt = DateTime.Now;
                    // Splitting on "{0:" and "}" with empty entries removed leaves the inner
                    // pattern as the first piece.
                    string[] formats = format.Split(new string[] { "{0:", "}" }, StringSplitOptions.RemoveEmptyEntries);
                    if (formats.Length < 1)
                    {
                        strValue = value;
                    }
                    else
                    {
                        try
                        {
                            bool isSucceed = false;
                            dt = FormatDTStr(value, formats[0], out isSucceed);
                            if (isSucceed)
                            {
                                strValue = dt.ToString(formats[0], DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                strValue = value;
                            }
                        }
                        catch (Exception)
                        {
                            strValue = value;
                        }
                    }
                }
                else
                {
                    strValue = string.Format(format, value);
                }
            }
            else if (dataType == DBDataType.Boolean)
            {
                // A boolean format holds "true text;false text": "Yes;No" gives Yes for "True" and
                // No for "False". Boolean.Parse throws on any other value. Without a semicolon,
                // the value is returned as given.
                int separatedIndex = format.IndexOf(";");
                if (separatedIndex >= 0)
                {
                    strValue = Boolean.Parse(value) ? format.Remove(separatedIndex) : format.Remove(0, separatedIndex + 1);
                }
                else
                {
                    strValue = value.ToString();
                }
            }
            else if (dataType == DBDataType.Date)
            {
                // Dates are parsed with the invariant culture. An empty or plain "{0}" format
                // becomes "{0:MM/dd/yyyy}" before FormatSingleValue applies it.
                DateTime dt = DateTime.Parse(value, DateTimeFormatInfo.InvariantInfo);
                if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()) || format.Trim() == "{0}")
                {
                    format = "{0:MM/dd/yyyy}";
                }
                if (!string.IsNullOrEmpty(format.Trim()))
                {
                    return FormatSingleValue(format, dt);
                }
                else
                {
                    return dt.ToString();
                }
            }
            else if (dataType == DBDataType.Double)
            {
                double dec = System.Convert.ToDouble(value);
                strValue = string.Format(format, dec);
            }
            return strValue;
        }

        /// <summary>
        /// 格式化单个值，
        /// 需要考虑处理在日期格式下设置Period之时，如果不是这种格式则默认不进行格式化
        /// </summary>
        /// <param name="format"></param>
        /// <param name="objVal"></param>
        /// <returns></returns>
        private string FormatSingleValue(string format, object objVal)
        {
            return FormatSingleValue(format, objVal, false);
        }

        /// <summary>
        /// 格式化单个值，
        /// 需要考虑处理在日期格式下设置Period之时，如果不是这种格式则默认不进行格式化
        /// </summary>
        /// <param name="format"></param>
        /// <param name="objVal"></param>
        /// <param name="isPivot"></param>
        /// <returns></returns>
        private string FormatSingleValue(string format, object objVal, bool isPivot)
        {
            // A null value gives "", and a blank format becomes "{0}". Booleans use the
            // "true;false" split. A value that is not a DateTime but has a period format is
            // converted to a DateTime when it matches the year-month pattern, and otherwise falls
            // back to "{0}", so the raw value prints.
            object oVal = objVal;
            if (oVal == null)
            {
                return ("");
            }

            if (!isPivot)
                if (objVal.GetType() == typeof(DateTime))
                {
                    if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()) || (format.Trim() == "{0}"))
                    {
                        format = "{0}";
                    }
                }
            if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()))
                format = "{0}";

            string tmpStr = "";
            // The boolean check tests the runtime type, so a string such as "True" goes through
            // the normal formatting path instead.
            if (oVal.GetType() == typeof(bool))
            {
                int separatedIndex = format.IndexOf(";");
                if (separatedIndex >= 0)
                {
                    tmpStr = ((bool)oVal) ? format.Remove(separatedIndex) : format.Remove(0, separatedIndex + 1);
                }
                else
                {
                    tmpStr = oVal.ToString();
                }
            }
            else
            {
                if (oVal.GetType() != typeof(DateTime) && IsPeriodFormat(format))
                {
                    string v = oVal.ToString();
                    // The pattern is a four-digit year, an optional separator (dash, comma,
                    // backslash or slash), a two-digit month starting with 0 or 1, then the same
                    // separator again with an optional two-digit day. When a separator is used it
                    // must also follow the month, so "yyyy-MM-dd" and "yyyy-MM-" match but
                    // "yyyy-MM" does not.
                    string pattern = @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$";

                    Match match = Regex.Match(v, pattern);
                    if (match.Success)
                    {
                        try
                        {
                            int year = Convert.ToInt32(match.Groups[1].Value);
                            int month = Convert.ToInt32(match.Groups[3].Value);
                            int day = 1;

                            // The day defaults to 1. A month or day out of range makes the
                            // DateTime constructor throw, and the catch falls back to "{0}".
                            if (match.Groups.Count > 5 && (!string.IsNullOrEmpty(match.Groups[5].Value)))
                            {
                                day = Convert.ToInt32(match.Groups[5].Value);
                            }
                            oVal = new DateTime(year, month, day);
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
                // Hands the value, converted or not, to the params overload of FormatValue.
                tmpStr = FormatValue(format, oVal);
            }
            return (tmpStr);
        }

        /// <summary>
        /// 统一值格式化公式
        /// 
        /// 注意：对于{0:yyyy-MM}此类时间格式，必须保证传入的值为DateTime类型，否则即使值符合标准的日期格式
        /// 格式后也可能与要的结果不一样
        /// </summary>
        private string FormatValue(string format, params object[] objVal)
        {
            // A single value that prints as empty text returns empty at once. Otherwise the format
            // is applied to the values, so "{0:0.0}" with 2.5 gives 2.5 (with the current
            // culture's decimal mark).
            string value = string.Empty;
            if (objVal.Length == 1 && objVal[0].ToString() == "")
            {
                return (string.Empty);
            }

            try
            {
                if (objVal != null && objVal.Length > 0)
                {
                    if (objVal[0] != null || objVal.Length > 1)
                    {
                        String realFormat = "";

                        if (ResolveSpecialStringFormat(format, ref realFormat))
                            value = ResolveSpecialStringFormat(format, objVal[0]);
                        else
                            value = string.Format(format, objVal);
                    }
                }
            }
            catch
            {
                // If formatting throws, a single value falls back to its own text, and several
                // values give an empty string.
                if (objVal.Length == 1)
                {
                    value = (objVal[0] == null) ? "" : (objVal[0].ToString());
                }
            }
            return (value);
        }

        private bool ResolveSpecialStringFormat(String format, ref String realFormat)
        {
            if (format == null)
                format = "";
            realFormat = format;
            MatchCollection mc = null;
            bool isMatch = false;
            List<string> regexp = new List<string>();
            if (regexp != null && !string.IsNullOrEmpty(format.Trim()))
            {
                for (int i = 0; i < regexp.Count; i++)
                {
                    var reg = new Regex(regexp[i], RegexOptions.IgnoreCase);
                    mc = reg.Matches(format);
                    if (mc.Count > 0)
                    {
                        realFormat = mc[0].Value;
                        isMatch = true;
                        break;
                    }
                }
            }

            return (isMatch);
        }

        private String ResolveSpecialStringFormat(String format, Object val)
        {
            String testStr = "";

            if (format == null)
                format = "";
            if (val == null) testStr = ""; else testStr = val.ToString();
            String formatTempStr = "";
            Regex reg = null;
            List<string> regexp = new List<string>();
            int index = -1;

            if (regexp != null && !string.IsNullOrEmpty(format.Trim()) && !string.IsNullOrEmpty(testStr.Trim()))
            {
                for (int i = 0; i < regexp.Count; i++)
                {
                    reg = new Regex(regexp[i], RegexOptions.IgnoreCase);
                    if (reg.Matches(format).Count > 0)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index >= 0 && index < regexp.Count)
            {
                switch (index)
                {
                    case 0:
                        formatTempStr = "";
                        for (int i = 0; i < 5 - testStr.Length; i++)
                        {
                            formatTempStr += "0";
                        }
                        testStr = formatTempStr + testStr;
                        testStr = reg.Replace(format, testStr);
                        break;
                    case 1:
                        formatTempStr = "";
                        for (int i = 0; i < 9 - testStr.Length; i++)
                        {
                            formatTempStr += "0";
                        }
                        testStr = formatTempStr + testStr;
                        testStr = testStr.Substring(0, testStr.Length - 4) + @"-" + testStr.Substring(testStr.Length - 4);
                        testStr = reg.Replace(format, testStr);
                        break;
                    case 2:
                        if (testStr.Length < 5)
                        {
                            testStr = @"-" + testStr;
                        }
                        else if (testStr.Length < 8)
                        {
                            testStr = testStr.Substring(0, testStr.Length - 4) + @"-" + testStr.Substring(testStr.Length - 4);
                        }
                        else
                        {
                            testStr = "(" + testStr.Substring(0, testStr.Length - 7) + ") " + testStr.Substring(testStr.Length - 7, 3) + @"-" + testStr.Substring(testStr.Length - 4);
                        }
                        testStr = reg.Replace(format, testStr);
                        break;
                    case 3:
                        formatTempStr = "";
                        for (int i = 0; i < 9 - testStr.Length; i++)
                        {
                            formatTempStr += "0";
                        }
                        testStr = formatTempStr + testStr;
                        testStr = testStr.Substring(0, testStr.Length - 6) + @"-" + testStr.Substring(testStr.Length - 6, 2) + @"-" + testStr.Substring(testStr.Length - 4);
                        testStr = reg.Replace(format, testStr);
                        break;
                    default:
                        break;
                }
            }

            return testStr;
        }

        /// <summary>
        /// make sure it should be period format
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private bool IsPeriodFormat(string format)
        {
            // True when the format has a "{n:spec}" placeholder and no placeholder's spec lacks
            // both M and y. "{0:yyyy-MM}" and "{0:MM/dd/yyyy}" count as period formats; "{0:N2}"
            // and "{0:dd}" do not.
            return Regex.IsMatch(format, @"\{\d+:.+\}", RegexOptions.IgnoreCase) && !Regex.IsMatch(format, @"\{\d+:[^My\{\}]+\}");
        }

        /// <summary>
        /// Parses the value with the same pattern FormatSingleValue uses and reports success
        /// through isSucceed. When isSucceed is false, the returned date is the current time, which
        /// callers ignore.
        /// </summary>
        private DateTime FormatDTStr(string sourceStr, string format, out bool isSucceed)
        {
            DateTime newDate = DateTime.Now;
            string pattern = @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$";

            Match match = Regex.Match(sourceStr, pattern);
            if (match.Success)
            {
                try
                {
                    int year = Convert.ToInt32(match.Groups[1].Value);
                    int month = Convert.ToInt32(match.Groups[3].Value);
                    int day = 1;

                    // An empty day group means the value had no day part, and the day stays 1.
                    if (match.Groups.Count > 5 && (!string.IsNullOrEmpty(match.Groups[5].Value)))
                    {
                        day = Convert.ToInt32(match.Groups[5].Value);
                    }
                    newDate = new DateTime(year, month, day);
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

            return newDate;
        }
        #endregion

        #region Handle for FRptChart

        /// <summary>
        /// Uses the report's column widths, raising any below 20 to 20 in the data itself,
        /// multiplied by 0.78. Example: widths 10, 100 and 300 become 15.6, 78 and 234, a total of
        /// 327.6, centered from 142.15 to 469.75. A null DisplayRows list is replaced with an empty
        /// one, so the row loop later runs zero times.
        /// </summary>
        private double[] CalcFRSChartWidth(FrptChartDataResult chart)
        {
            List<double> arrTableColWidth = new List<double>();
            PageWidth = 0;
            // The cast throws InvalidCastException when FIFRSData holds another type.
            var data = (EReportDisplayData)chart.FrptData.FIFRSData;
            if (data.DisplayRows == null)
            {
                data.DisplayRows = new List<ERowDisplayData>();
            }
            for (int i = 0; i < data.ColWidths.Length; i++)
            {
                if (data.ColWidths[i] < 20)
                {
                    data.ColWidths[i] = 20;
                }
                double defaultWitdh = 0;
                defaultWitdh += data.ColWidths[i];
                defaultWitdh *= 0.78;//农正则不然会超出一点
                arrTableColWidth.Add(defaultWitdh);
                PageWidth += defaultWitdh;
            }
            TableWidth2 = PageWidth;
            PageWidth += 10;
            // Same page rule as the grid: a minimum 611.9-point page, with narrower tables
            // centered on it.
            if (PageWidth < 611.9)
            {
                PageWidth = 611.9;
                TableWidth1 = (PageWidth / 2) - (TableWidth2 / 2);
                TableWidth2 = (PageWidth / 2) + (TableWidth2 / 2);
            }
            return arrTableColWidth.ToArray();
        }

        /// <summary>
        /// Draws up to four lines, each centered on the table midpoint by starting it at the
        /// midpoint less half its measured width. The lines are the report Title when ShowTitleType
        /// is 1, DateText when present, Name when ShowTitleType is 0, and UnitText when present.
        /// Each DrawText moves PosY down a line.
        /// </summary>
        private void CreateFRSTitleArea(PdfContents _Contents)
        {
            FrptChartDataResult chart = (FrptChartDataResult)Chart;
            if (chart.FrptData.FIFRSData is EReportDisplayData)
            {
                string tempTitle = "";
                // Example: a table from 142.15 to 469.75 has its midpoint at 305.95, so a
                // 100-point title starts at 255.95.
                double bigPosX = TableWidth1 + ((TableWidth2 - TableWidth1) / 2);
                if (chart.ShowTitleType == 1)
                {
                    tempTitle = ((EReportDisplayData)chart.FrptData.FIFRSData).Title;
                    TextBox TBox1 = new TextBox(PageWidth, 0, 0.5);
                    TBox1.AddText(NormalFont, NormalFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (NormalFont.TextWidth(NormalFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox1, null);
                }

                if (!string.IsNullOrEmpty(((EReportDisplayData)chart.FrptData.FIFRSData).DateText))
                {
                    tempTitle = ((EReportDisplayData)chart.FrptData.FIFRSData).DateText;
                    TextBox TBox2 = new TextBox(PageWidth, 0, 0.5);
                    TBox2.AddText(NormalFont, NormalFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (NormalFont.TextWidth(NormalFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox2, null);
                }

                if (chart.ShowTitleType == 0)
                {
                    tempTitle = ((EReportDisplayData)chart.FrptData.FIFRSData).Name;
                    TextBox TBox3 = new TextBox(PageWidth, 0, 0.5);
                    TBox3.AddText(NormalFont, NormalFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (NormalFont.TextWidth(NormalFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox3, null);
                }

                if (!string.IsNullOrEmpty(((EReportDisplayData)chart.FrptData.FIFRSData).UnitText))
                {
                    tempTitle = ((EReportDisplayData)chart.FrptData.FIFRSData).UnitText;
                    TextBox TBox4 = new TextBox(PageWidth, 0, 0.5);
                    TBox4.AddText(NormalFont, NormalFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (NormalFont.TextWidth(NormalFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox4, null);
                }
            }
        }

        /// <summary>
        /// Draws a 0.3-point black box between the table edges, from TopBorderPoint down to 5
        /// points below the cursor. It frames the titles and rows on the current page.
        /// </summary>
        private void DrawFRSTableBorder(PdfContents _Contents)
        {
            _Contents.DrawLine(TableWidth1, TopBorderPoint, TableWidth2, TopBorderPoint, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(TableWidth1, PosY - 5, TableWidth2, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(TableWidth1, TopBorderPoint, TableWidth1, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(TableWidth2, TopBorderPoint, TableWidth2, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
        }

        /// <summary>
        /// The table area's top is 100 below the starting cursor, so adding 100 returns to the
        /// reserved space for the chart title, subtitle and top pivots.
        /// </summary>
        private void FRSTableStart(PdfTable Table, double TableStartPos)
        {
            PosY = TableStartPos + 100;
            CreateTitleArea(Table.Contents);
            CreateTitle2Area(Table.Contents);
            CreatePivotArea(1, Table.Contents);
            // After a 20-point gap, the box top is set 5 above the cursor, and the report titles
            // are drawn inside the box.
            PosY -= 20;
            TopBorderPoint = PosY + 5;
            CreateFRSTitleArea(Table.Contents);
        }

        /// <summary>
        /// Below the rows on each page, adds BottomText 3 points right of the table's left edge,
        /// closes the box beneath it, then writes the bottom pivot line.
        /// </summary>
        private void FRSTableEnd(PdfTable Table, double TableEndPos)
        {
            PosY = TableEndPos;
            FrptChartDataResult chart = (FrptChartDataResult)Chart;
            if ((chart.FrptData.FIFRSData) is EReportDisplayData && !string.IsNullOrEmpty(((EReportDisplayData)chart.FrptData.FIFRSData).BottomText))
            {
                PosY -= 5;
                string tempTitle = ((EReportDisplayData)chart.FrptData.FIFRSData).BottomText;
                TextBox TBox = new TextBox(PageWidth, 0, 0.5);
                TBox.AddText(NormalFont, NormalFontSize, tempTitle);
                Table.Contents.DrawText(TableWidth1 + 3, ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox, null);
            }
            DrawFRSTableBorder(Table.Contents);
            CreatePivotArea(0, Table.Contents);
        }

        /// <summary>
        /// Draws a borderless table whose cells are painted after each DrawRow by
        /// DrawFRSChartCustomCellContent. Rows that FRSChartRowIsVisibe rejects are neither filled
        /// nor drawn.
        /// </summary>
        private void CreateFRSChartContentArea(FrptChartDataResult chart, double[] colWidths)
        {
            PdfTable table = new PdfTable(Page, Contents, NormalFont, NormalFontSize);
            // 100 points are reserved both below the table and above it, for the headings
            // FRSTableStart draws.
            table.TableArea = new PdfRectangle(TableWidth1, 100, TableWidth2, PosY - 100);
            table.SetColumnWidth(colWidths);
            table.Borders.ClearAllBorders();

            table.TableStartEvent += FRSTableStart;
            table.TableEndEvent += FRSTableEnd;
            table.CustomDrawCellEvent += FRSChartCustomDrawCell;
            table.HeaderOnEachPage = true;

            table.DefaultCellStyle.Font = NormalFont;
            table.DefaultCellStyle.FontSize = NormalFontSize;
            table.DefaultCellStyle.MinHeight = 20;
            table.DefaultCellStyle.Alignment = ContentAlignment.MiddleLeft;
            table.DefaultCellStyle.TextBoxTextJustify = TextBoxJustify.Left;

            TmpFRSCellProps = new List<ECellDisplayData>();
            RTableCells = new List<PdfTableCell>();
            int rowscount = 0;

            // A null DisplayCells list is replaced with an empty one, so the fill and visibility
            // checks can loop over it.
            foreach (ERowDisplayData tempRow in ((EReportDisplayData)chart.FrptData.FIFRSData).DisplayRows)
            {
                if (tempRow.DisplayCells == null)
                {
                    tempRow.DisplayCells = new List<ECellDisplayData>();
                }
                if (FRSChartRowIsVisibe(tempRow, chart.ShowAllZeroData))
                {
                    FRSChartFillRowData(table, tempRow);
                    table.DrawRow();
                    // Combination rows pass true, so neighbouring cells with equal values are
                    // drawn as one.
                    DrawFRSChartCustomCellContent(table, tempRow.Combination);
                    rowscount++;
                }
            }
            // When no row was visible, DrawRow is still called once.
            if (rowscount == 0)
            {
                table.DrawRow();
            }
            table.Close();
        }

        /// <summary>
        /// Pairs each recorded cell with its table cell, formats the value, picks the bold or
        /// normal font and places the text. In a combination row, a run of neighbouring cells with
        /// equal values is drawn once. Example: values A, A, B in 50-point cells draw A centered
        /// over 100 points, and the loop continues at B.
        /// </summary>
        private void DrawFRSChartCustomCellContent(PdfTable table, bool combination)
        {
            for (int i = 0; i < TmpFRSCellProps.Count; i++)
            {
                ECellDisplayData cellAtts = TmpFRSCellProps[i];
                PdfTableCell tempCell = RTableCells[i];
                double xPoint = 0;
                double yPoint = 0;
                double boxWidth = 0;

                string strValue = CalcFRSChartCellValue(cellAtts);
                PdfFont pdfFont = NormalFont;
                if (cellAtts.Bold)
                {
                    pdfFont = BoldFont;
                }
                // The width is measured at the body size with the chosen font, so right and center
                // alignment match what is drawn.
                CalcFRSChartCellContentPoint(tempCell, cellAtts, pdfFont.TextWidth(NormalFontSize, strValue), ref xPoint, ref yPoint, ref boxWidth);
                double rightPoint = tempCell.FrameLeft + tempCell.FrameWidth;
                // rightPoint starts at the cell's right frame edge and grows with each merged
                // neighbour, so underlines cover the whole run.
                if (combination)
                {
                    int fields = i;
                    double width = tempCell.FrameWidth;

                    for (int k = i + 1; k < TmpFRSCellProps.Count; k++)
                    {
                        ECellDisplayData nxtCell = TmpFRSCellProps[k];

                        // object.Equals also treats two nulls as equal, so empty neighbours merge
                        // too.
                        if (!object.Equals(cellAtts.Value, nxtCell.Value))
                        {
                            break;
                        }
                        fields = k;
                        width += RTableCells[k].FrameWidth;
                        rightPoint += RTableCells[k].FrameWidth;
                    }
                    // The text is centered over the run only when at least two cells were merged.
                    if ((fields + 1 - i) > 1)
                    {
                        xPoint = tempCell.ClientLeft + width / 2 - pdfFont.TextWidth(NormalFontSize, strValue) / 2;
                    }
                    // Jumping i to the run's last cell, followed by the loop's increment, skips
                    // the merged cells.
                    i = fields;
                }
                if (cellAtts.UnderLine == ECellUnderLine.single || cellAtts.UnderLine == ECellUnderLine.doublu)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientBottom + 0.5, rightPoint, tempCell.ClientBottom + 0.5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    if (cellAtts.UnderLine == ECellUnderLine.doublu)
                    {
                        table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientBottom + 2.2, rightPoint, tempCell.ClientBottom + 2.2, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    }
                }

                if (boxWidth > 2.0)
                {
                    TextBox pdfTBox = new TextBox(boxWidth, 0, 0.5);
                    pdfTBox.AddText(pdfFont, NormalFontSize, strValue);
                    // DrawText takes the top of the text, so y is raised one line spacing plus 2
                    // above the client bottom.
                    yPoint += (pdfFont.LineSpacing(NormalFontSize) + 2);
                    table.Contents.DrawText(xPoint, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, pdfTBox, null);

                    // DrawText has moved y down a line. Adding one line spacing back puts the
                    // currency text on the same line at the cell's left edge, while a number sits
                    // at the right.
                    if (!string.IsNullOrEmpty(cellAtts.Currency))
                    {
                        xPoint = tempCell.ClientLeft;
                        yPoint += pdfFont.LineSpacing(NormalFontSize);
                        TextBox uTBox = new TextBox(pdfFont.TextWidth(NormalFontSize, cellAtts.Currency) + 2, 0, 0.5);
                        uTBox.AddText(pdfFont, NormalFontSize, cellAtts.Currency);
                        table.Contents.DrawText(xPoint, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, uTBox, null);
                    }
                }
            }
            TmpFRSCellProps.Clear();
            RTableCells.Clear();
        }

        /// <summary>
        /// Text cells show Value as text, and a null Value leaves it empty. Number and Percent
        /// cells use "0" or "#,##0" plus Digits decimals; Percent multiplies by 100 and appends
        /// "%". Negatives show their absolute value in parentheses: Percent, Digits 1, Value
        /// -0.1234 gives "(12.3%)". Conversion failures leave the text empty, and empty text
        /// becomes one space before the indent is added.
        /// </summary>
        public string CalcFRSChartCellValue(ECellDisplayData CellData)
        {
            string strValue = "";
            string fmt = "";
            if (CellData.DisplayType == ECellDisplayType.Text)
            {
                try
                {
                    strValue = CellData.Value.ToString();
                }
                catch
                {
                }
            }
            else
            {
                // Thousands turns on group separators; otherwise the format starts as "0".
                if (CellData.Thousands)
                {
                    fmt = "#,##0";
                }
                if (fmt == "")
                {
                    fmt = "0";
                }
                if (CellData.Digits > 0)
                {
                    fmt = fmt + ".";
                    for (int j = 0; j < CellData.Digits; j++)
                    {
                        fmt = fmt + "0";
                    }
                }
                try
                {
                    double Val = Convert.ToDouble(CellData.Value);
                    // Percent values are scaled by 100 before the sign check, so the parentheses
                    // wrap the percent text.
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        Val *= 100;
                    }
                    strValue = Val.ToString(fmt);
                    // Negatives are reformatted from their absolute value, so the minus sign is
                    // replaced by the parentheses added below.
                    if (Val < 0.0)
                    {
                        strValue = (0.0 - Val).ToString(fmt);
                    }
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        strValue = strValue + "%";
                    }
                    if (Val < 0.0)
                    {
                        strValue = "(" + strValue + ")";
                    }
                }
                catch
                {
                }
            }
            // A single space keeps the measured width above zero for empty cells.
            if (string.IsNullOrEmpty(strValue))
            {
                strValue = " ";
            }
            int indent = CellData.Indent;
            strValue = InsertIndent(indent) + strValue;
            return strValue;
        }

        /// <summary>
        /// Numbers and percents always sit flush right. Text is left, centered, or right with a
        /// 4-point gap. Example: client 100 to 200 and width 40 give 130 for centered text, 156 for
        /// right-aligned text and 160 for numbers. y is always the client bottom.
        /// </summary>
        private void CalcFRSChartCellContentPoint(PdfTableCell pdfCell, ECellDisplayData CellData, double realWidth, ref double xPoint, ref double yPoint, ref double boxWidth)
        {
            xPoint = pdfCell.ClientLeft;
            yPoint = pdfCell.ClientBottom;
            if (CellData.DisplayType == ECellDisplayType.Text)
            {
                if (CellData.Alignment == ECellAlignment.Center)
                {
                    xPoint = xPoint + ((pdfCell.ClientRight - xPoint) / 2) - (realWidth / 2);
                }
                else if (CellData.Alignment == ECellAlignment.Right)
                {
                    xPoint = pdfCell.ClientRight - realWidth - 4;
                }
            }
            else
            {
                xPoint = pdfCell.ClientRight - realWidth;
            }
            if (xPoint + realWidth > pdfCell.ClientRight)
            {
                xPoint = pdfCell.ClientRight - realWidth;
            }
            if (xPoint < pdfCell.ClientLeft)
            {
                xPoint = pdfCell.ClientLeft;
            }
            // boxWidth is the room from x to the right client edge plus 2.
            boxWidth = pdfCell.ClientRight - xPoint + 2;
        }

        /// <summary>
        /// Flags every cell of the row for custom drawing and records its data in column order.
        /// Each cell's style is reset from the table's CellStyle.
        /// </summary>
        private void FRSChartFillRowData(PdfTable table, ERowDisplayData row)
        {
            int fieldindex = 0;
            foreach (ECellDisplayData cellProp in row.DisplayCells)
            {
                table.Cell[fieldindex].Style = table.CellStyle;
                TmpFRSCellProps.Add(cellProp);
                table.Cell[fieldindex].Style.RaiseCustomDrawCellEvent = true;
                fieldindex++;
            }
        }

        /// <summary>
        /// Combination rows, and every row when showAllZeroData is set, are shown. Otherwise the
        /// row is hidden when it has at least one Number cell after the first column and all of
        /// them equal 0. Example: label, 0, text, 0 is hidden; label, 0, 5 is shown; label and text
        /// only is shown.
        /// </summary>
        private bool FRSChartRowIsVisibe(ERowDisplayData row, bool showAllZeroData)
        {
            bool flag = true;
            if (!row.Combination && !showAllZeroData)
            {
                bool isZeroRow = false;
                // Column 0 is skipped, so its value never hides or shows the row.
                for (int k = 1; k < row.DisplayCells.Count; k++)
                {
                    ECellDisplayData cellDisplayData = row.DisplayCells[k];
                    if (cellDisplayData.DisplayType == ECellDisplayType.Number)
                    {
                        decimal tempNum = -1;
                        try
                        {
                            // Convert.ToDecimal turns null into 0, so a null number counts as
                            // zero. Text that fails to convert keeps -1 and counts as non-zero.
                            tempNum = Convert.ToDecimal(cellDisplayData.Value);
                        }
                        catch
                        {
                        }
                        // The first non-zero number ends the scan with the row visible.
                        if (tempNum.Equals(0))
                        {
                            isZeroRow = true;
                        }
                        else
                        {
                            isZeroRow = false;
                            break;
                        }
                    }
                }
                if (isZeroRow)
                {
                    flag = false;
                }
            }
            return (flag);
        }

        /// <summary>
        /// Records each flagged FRS cell as the table draws it, in the order
        /// DrawFRSChartCustomCellContent pairs them with TmpFRSCellProps.
        /// </summary>
        private bool FRSChartCustomDrawCell(PdfTable Table, PdfTableCell Cell)
        {
            RTableCells.Add(Cell);
            return false;
        }

        /// <summary>
        /// Lays out a report on letter paper and returns its bytes. Type 2 is landscape: on a new
        /// instance the page becomes 792 wide and 612 high. Widths are computed before
        /// DefinFrptResource, then the table is drawn and the file written into ms.
        /// </summary>
        public byte[] CreateFrptPdfDocument(EReportDisplayData data, int type)
        {
            frptData = data;
            // Both branches set the right table edge to the page width less 10, but
            // CalcFrptChartWidth replaces it with the scaled column total.
            if (type == 2)//landscape = true
            {
                double forChange = LetterHeight;
                LetterHeight = LetterWidth;
                LetterWidth = forChange;
                FrptPageWidth = LetterWidth;
                FrptPageHight = LetterHeight;
                FrptTableWidth1 = 10;
                FrptTableWidth2 = FrptPageWidth - 10;
            }
            else
            {
                FrptPageWidth = LetterWidth;
                FrptPageHight = LetterHeight;
                FrptTableWidth1 = 10;
                FrptTableWidth2 = FrptPageWidth - 10;
            }
            try
            {
                // The width pass sets FrptNormalFontSize, which the table and its default cell
                // style use.
                double[] colWidths = CalcFrptChartWidth(data, type);
                DefinFrptResource(type);
                CreateFrptChartContentArea(data, colWidths);
                Document.CreateFile();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Document.Dispose();
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Raises widths below 20 to 20, then picks one scale for all columns. If the total at 0.75
        /// would reach the letter width, the scale becomes the ratio rounded to two places minus
        /// 0.02, and the font shrinks with it. Otherwise the scale stays 0.75 and the font is 10.
        /// The right table edge becomes the scaled total, and the page width becomes that plus 10.
        /// </summary>
        private double[] CalcFrptChartWidth(EReportDisplayData chart, int type)
        {
            List<double> arrTableColWidth = new List<double>();
            FrptPageWidth = 0;
            double tempWidth = 0;
            double difValue = 0.75;
            if (chart.DisplayRows == null)
            {
                chart.DisplayRows = new List<ERowDisplayData>();
            }
            for (int i = 0; i < chart.ColWidths.Length; i++)
            {
                if (chart.ColWidths[i] < 20)
                {
                    chart.ColWidths[i] = 20;
                }
                tempWidth += chart.ColWidths[i];
            }
            // Example: portrait with a total of 1000 gives 750, which is at least 612. The scale
            // is 0.61 minus 0.02, that is 0.59, the font 7, and the table 590 wide.
            if (tempWidth * difValue >= LetterWidth)
            {
                // Font by scale: 9 at 0.9 or more, 8 down to 0.75, 7 down to 0.5, and 6 below
                // that.
                difValue = Math.Round(LetterWidth / tempWidth, 2) - 0.02;
                if (difValue >= 0.9)
                {
                    FrptNormalFontSize = 9;
                }
                else if (difValue < 0.9 && difValue >= 0.75)
                {
                    FrptNormalFontSize = 8;
                }
                else if (difValue < 0.75 && difValue >= 0.5)
                {
                    FrptNormalFontSize = 7;
                }
                else
                {
                    FrptNormalFontSize = 6;
                }
            }
            else
            {
                FrptNormalFontSize = 10;
            }
            // The second pass repeats the minimum-20 check and applies the chosen scale to every
            // column.
            for (int i = 0; i < chart.ColWidths.Length; i++)
            {
                if (chart.ColWidths[i] < 20)
                {
                    chart.ColWidths[i] = 20;
                }
                double defaultWitdh = 0;
                defaultWitdh += chart.ColWidths[i];
                defaultWitdh *= difValue;//农正则不然会超出一点
                arrTableColWidth.Add(defaultWitdh);
                FrptPageWidth += defaultWitdh;
            }
            FrptTableWidth2 = FrptPageWidth;
            FrptPageWidth += 10;
            return arrTableColWidth.ToArray();
        }

        /// <summary>
        /// Draws the title in the bold font at the report body size, then DateText when present,
        /// Name, and UnitText when present at the header size. Each line starts at the table
        /// midpoint less half its measured width, and each DrawText moves the cursor down.
        /// </summary>
        private void CreateFrptTitleArea(PdfContents _Contents)
        {
            if (frptData != null)
            {
                string tempTitle = "";
                // The midpoint is halfway between the report table edges; with edges 10 and 590 it
                // is 300.
                double bigPosX = FrptTableWidth1 + ((FrptTableWidth2 - FrptTableWidth1) / 2);
                tempTitle = frptData.Title;
                TextBox TBox1 = new TextBox(FrptPageWidth, 0, 0.9);
                TBox1.AddText(TitleFont, FrptNormalFontSize, tempTitle);
                _Contents.DrawText(bigPosX - (TitleFont.TextWidth(FrptNormalFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox1, null);

                if (!string.IsNullOrEmpty(frptData.DateText))
                {
                    tempTitle = frptData.DateText;
                    TextBox TBox2 = new TextBox(FrptPageWidth, 0, 0.9);
                    TBox2.AddText(TitleFont, HeaderFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (TitleFont.TextWidth(HeaderFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox2, null);
                }
                tempTitle = frptData.Name;
                TextBox TBox3 = new TextBox(FrptPageWidth, 0, 0.9);
                TBox3.AddText(TitleFont, HeaderFontSize, tempTitle);
                _Contents.DrawText(bigPosX - (TitleFont.TextWidth(HeaderFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox3, null);
                if (!string.IsNullOrEmpty(frptData.UnitText))
                {
                    tempTitle = frptData.UnitText;
                    TextBox TBox4 = new TextBox(FrptPageWidth, 0, 0.9);
                    TBox4.AddText(TitleFont, HeaderFontSize, tempTitle);
                    _Contents.DrawText(bigPosX - (TitleFont.TextWidth(HeaderFontSize, tempTitle) / 2), ref PosY, 0, 0, 0, 0, TextBoxJustify.Left, TBox4, null);
                }
            }
        }

        private void DrawFrptTableBorder(PdfContents _Contents)
        {
            _Contents.DrawLine(FrptTableWidth1, FrptTopBorderPoint, FrptTableWidth2, FrptTopBorderPoint, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(FrptTableWidth1, PosY - 5, FrptTableWidth2, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(FrptTableWidth1, FrptTopBorderPoint, FrptTableWidth1, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
            _Contents.DrawLine(FrptTableWidth2, FrptTopBorderPoint, FrptTableWidth2, PosY - 5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
        }

        /// <summary>
        /// The table top is 40 below the starting cursor. Adding 60 and removing 20 puts the cursor
        /// 40 above the table top, where the report titles are drawn each time the table starts a
        /// page.
        /// </summary>
        private void FrptTableStart(PdfTable Table, double TableStartPos)
        {
            PosY = TableStartPos + 60;
            PosY -= 20;
            FrptTopBorderPoint = PosY + 5;
            CreateFrptTitleArea(Table.Contents);
        }

        /// <summary>
        /// Only records where the table ended. The footer is drawn after the last row by
        /// DrawFrptChartCustomCellContent.
        /// </summary>
        private void FrptTableEnd(PdfTable Table, double TableEndPos)
        {
            PosY = TableEndPos;
        }

        /// <summary>
        /// Draws the report rows into a borderless table, with every cell painted after its
        /// DrawRow. No row is filtered out here.
        /// </summary>
        private void CreateFrptChartContentArea(EReportDisplayData data, double[] colWidths)
        {
            PdfTable table = new PdfTable(Page, Contents, NormalFont, FrptNormalFontSize);
            // The table runs from y 40 up to 40 below the cursor, leaving 40 points above it for
            // the report titles.
            table.TableArea = new PdfRectangle(FrptTableWidth1, 40, FrptTableWidth2, PosY - 40);
            table.SetColumnWidth(colWidths);

            table.Borders.ClearAllBorders();

            table.TableStartEvent += FrptTableStart;
            table.TableEndEvent += FrptTableEnd;
            table.CustomDrawCellEvent += FrptChartCustomDrawCell;
            // The header is not repeated; each page gets only the title block from FrptTableStart.
            table.HeaderOnEachPage = false;

            table.DefaultCellStyle.Font = NormalFont;
            table.DefaultCellStyle.FontSize = FrptNormalFontSize;
            table.DefaultCellStyle.MinHeight = 10;
            table.DefaultCellStyle.Alignment = ContentAlignment.MiddleLeft;
            table.DefaultCellStyle.TextBoxTextJustify = TextBoxJustify.Left;

            TmpFrptCellProps = new List<ECellDisplayData>();
            RTableCells = new List<PdfTableCell>();
            int rowscount = 0;

            var reportData = data;
            var drawPageBreaker = false;
            // rowscount counts every list entry, including page-breaker rows, so the footer is
            // drawn only when the final entry is a drawn row.
            var rowsAmount = reportData.DisplayRows.Count;
            foreach (ERowDisplayData tempRow in reportData.DisplayRows)
            {
                rowscount++;
                // Page-breaker rows are markers: they are never drawn and only flag the next drawn
                // row.
                if (tempRow.PageBreaker)
                {
                    drawPageBreaker = true;
                    continue;
                }
                if (tempRow.DisplayCells == null)
                {
                    tempRow.DisplayCells = new List<ECellDisplayData>();
                }
                FrptChartFillRowData(table, tempRow);
                // DrawRow(true) asks the table to start the flagged row on a new page.
                if (drawPageBreaker)
                {
                    table.DrawRow(true);
                    drawPageBreaker = false;
                }
                else
                {
                    table.DrawRow(false);
                }
                // The last row also passes the report, so its footer lines can be drawn just below
                // it.
                DrawFrptChartCustomCellContent(table, tempRow.Combination, data, rowscount == rowsAmount);
            }
            if (rowscount == 0)
            {
                table.DrawRow();
            }
            table.Close();
        }

        /// <summary>
        /// Pairs recorded cells with table cells and merges equal neighbours in combination rows,
        /// as in the FRS layout. Bold text is drawn 0.5 points smaller. After the last row, the
        /// footer text is added beneath it.
        /// </summary>
        private void DrawFrptChartCustomCellContent(PdfTable table, bool combination, EReportDisplayData data, bool lastRow)
        {
            for (int i = 0; i < TmpFrptCellProps.Count; i++)
            {
                ECellDisplayData cellAtts = TmpFrptCellProps[i];
                PdfTableCell tempCell = RTableCells[i];
                double xPoint = 0;
                double yPoint = 0;
                double boxWidth = 0;
                string strValue = CalcFrptChartCellValue(cellAtts);
                PdfFont pdfFont = NormalFont;
                double fontSize = FrptNormalFontSize;
                // The smaller bold size is also the size used for measuring, so alignment follows
                // the text as drawn.
                if (cellAtts.Bold)
                {
                    pdfFont = BoldFont;
                    fontSize -= 0.5;
                }
                CalcFrptChartCellContentPoint(tempCell, cellAtts, pdfFont.TextWidth(fontSize, strValue), ref xPoint, ref yPoint, ref boxWidth);
                double rightPoint = tempCell.FrameLeft + tempCell.FrameWidth;
                // Combination runs are found by object.Equals on the values. The run's combined
                // width centers the text, and i then skips the merged cells.
                if (combination)
                {
                    int fields = i;
                    double width = tempCell.FrameWidth;

                    for (int k = i + 1; k < TmpFrptCellProps.Count; k++)
                    {
                        ECellDisplayData nxtCell = TmpFrptCellProps[k];

                        if (!object.Equals(cellAtts.Value, nxtCell.Value))
                        {
                            break;
                        }
                        fields = k;
                        width += RTableCells[k].FrameWidth;
                        rightPoint += RTableCells[k].FrameWidth;
                    }
                    if ((fields + 1 - i) > 1)
                    {
                        xPoint = tempCell.ClientLeft + width / 2 - pdfFont.TextWidth(fontSize, strValue) / 2;
                    }
                    i = fields;
                }
                if (cellAtts.UnderLine == ECellUnderLine.single || cellAtts.UnderLine == ECellUnderLine.doublu)
                {
                    table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientBottom + 0.5, rightPoint, tempCell.ClientBottom + 0.5, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    if (cellAtts.UnderLine == ECellUnderLine.doublu)
                    {
                        table.Contents.DrawLine(tempCell.FrameLeft, tempCell.ClientBottom + 2.2, rightPoint, tempCell.ClientBottom + 2.2, new PdfTableBorderStyle(0.3, System.Drawing.Color.Black));
                    }
                }

                if (boxWidth > 2.0)
                {
                    // The text box is exactly as wide as the measured text, unlike the FRS layout,
                    // which uses the remaining cell space.
                    TextBox pdfTBox = new TextBox(pdfFont.TextWidth(fontSize, strValue), 0, 0.9);
                    // DisplayAsRed wins. Otherwise any FontColor other than "#000000" is parsed
                    // with ColorTranslator.FromHtml, and the default text colour is used for
                    // "#000000".
                    if (cellAtts.DisplayAsRed)
                    {
                        pdfTBox.AddText(pdfFont, fontSize, System.Drawing.Color.Red, strValue);
                    }
                    else if (cellAtts.FontColor != "#000000")
                    {
                        pdfTBox.AddText(pdfFont, fontSize, String2Color(cellAtts.FontColor), strValue);
                    }
                    else
                    {
                        pdfTBox.AddText(pdfFont, fontSize, strValue);
                    }
                    yPoint += (pdfFont.LineSpacing(fontSize) + 2);
                    table.Contents.DrawText(xPoint, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, pdfTBox, null);

                    if (!string.IsNullOrEmpty(cellAtts.Currency))
                    {
                        xPoint = tempCell.ClientLeft;
                        yPoint += pdfFont.LineSpacing(fontSize);
                        TextBox uTBox = new TextBox(pdfFont.TextWidth(fontSize, cellAtts.Currency) + 2, 0, 0.5);
                        uTBox.AddText(pdfFont, fontSize, cellAtts.Currency);
                        table.Contents.DrawText(xPoint, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, uTBox, null);
                    }
                }
            }

            if (lastRow)
            {
                // y starts at the last recorded cell's client bottom plus one line spacing minus
                // 10. BottomText is written there at the table's left edge plus 1.
                double yPoint = RTableCells[RTableCells.Count - 1].ClientBottom + NormalFont.LineSpacing(FrptNormalFontSize) - 10;
                if (!string.IsNullOrEmpty(data.BottomText))
                {
                    TextBox uTBox = new TextBox(FrptPageWidth, 0, 0.5);
                    uTBox.AddText(NormalFont, FrptNormalFontSize, data.BottomText);
                    table.Contents.DrawText(FrptTableWidth1 + 1, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, uTBox, null);
                }
                // When UserPermissionDept is present, it and UserPermissionLoc each follow 10
                // points lower, after the downward move of the previous DrawText.
                if (!string.IsNullOrEmpty(data.UserPermissionDept))
                {
                    yPoint -= 10;
                    TextBox uTBox = new TextBox(FrptPageWidth, 0, 0.5);
                    uTBox.AddText(NormalFont, FrptNormalFontSize, data.UserPermissionDept);
                    table.Contents.DrawText(FrptTableWidth1 + 1, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, uTBox, null);
                    yPoint -= 10;
                    uTBox = new TextBox(FrptPageWidth, 0, 0.5);
                    uTBox.AddText(NormalFont, FrptNormalFontSize, data.UserPermissionLoc);
                    table.Contents.DrawText(FrptTableWidth1 + 1, ref yPoint, 0, 0, 0, 0, TextBoxJustify.Left, uTBox, null);
                }
            }
            TmpFrptCellProps.Clear();
            RTableCells.Clear();
        }
        /// <summary>
        /// Same number rules as CalcFRSChartCellValue. Number, Thousands, Digits 2 with Value
        /// 1234.5 gives 1,234.50 with comma grouping, and -5 with Digits 0 gives "(5)".
        /// </summary>
        public string CalcFrptChartCellValue(ECellDisplayData CellData)
        {
            string strValue = "";
            string fmt = "";
            if (CellData.DisplayType == ECellDisplayType.Text)
            {
                try
                {
                    strValue = CellData.Value.ToString();
                }
                catch
                {
                }
            }
            else
            {
                if (CellData.Thousands)
                {
                    fmt = "#,##0";
                }
                if (fmt == "")
                {
                    fmt = "0";
                }
                if (CellData.Digits > 0)
                {
                    fmt = fmt + ".";
                    for (int j = 0; j < CellData.Digits; j++)
                    {
                        fmt = fmt + "0";
                    }
                }
                try
                {
                    double Val = Convert.ToDouble(CellData.Value);
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        Val *= 100;
                    }
                    strValue = Val.ToString(fmt);
                    if (Val < 0.0)
                    {
                        strValue = (0.0 - Val).ToString(fmt);
                    }
                    if (CellData.DisplayType == ECellDisplayType.Percent)
                    {
                        strValue = strValue + "%";
                    }
                    if (Val < 0.0)
                    {
                        strValue = "(" + strValue + ")";
                    }
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(strValue))
            {
                strValue = " ";
            }
            int indent = CellData.Indent;
            strValue = InsertIndent(indent) + strValue;
            return strValue;
        }

        /// <summary>
        /// Numbers sit flush right. Text is left, centered, or right with a 4-point gap, x is
        /// clamped into the cell, y is the client bottom, and boxWidth is the room to the right
        /// edge plus 2.
        /// </summary>
        private void CalcFrptChartCellContentPoint(PdfTableCell pdfCell, ECellDisplayData CellData, double realWidth, ref double xPoint, ref double yPoint, ref double boxWidth)
        {
            xPoint = pdfCell.ClientLeft;
            yPoint = pdfCell.ClientBottom;
            if (CellData.DisplayType == ECellDisplayType.Text)
            {
                if (CellData.Alignment == ECellAlignment.Center)
                {
                    xPoint = xPoint + ((pdfCell.ClientRight - xPoint) / 2) - (realWidth / 2);
                }
                else if (CellData.Alignment == ECellAlignment.Right)
                {
                    xPoint = pdfCell.ClientRight - realWidth - 4;
                }
            }
            else
            {
                xPoint = pdfCell.ClientRight - realWidth;
            }
            if (xPoint + realWidth > pdfCell.ClientRight)
            {
                xPoint = pdfCell.ClientRight - realWidth;
            }
            if (xPoint < pdfCell.ClientLeft)
            {
                xPoint = pdfCell.ClientLeft;
            }
            boxWidth = pdfCell.ClientRight - xPoint + 2;
        }

        /// <summary>
        /// Flags each report cell for custom drawing and records its data in column order for the
        /// pairing after DrawRow.
        /// </summary>
        private void FrptChartFillRowData(PdfTable table, ERowDisplayData row)
        {
            int fieldindex = 0;
            foreach (ECellDisplayData cellProp in row.DisplayCells)
            {
                table.Cell[fieldindex].Style = table.CellStyle;
                TmpFrptCellProps.Add(cellProp);
                table.Cell[fieldindex].Style.RaiseCustomDrawCellEvent = true;
                fieldindex++;
            }
        }

        private bool FrptChartRowIsVisibe(ERowDisplayData row, bool showAllZeroData)
        {
            bool flag = true;
            if (!row.Combination && !showAllZeroData)
            {
                bool isZeroRow = false;
                for (int k = 1; k < row.DisplayCells.Count; k++)
                {
                    ECellDisplayData cellDisplayData = row.DisplayCells[k];
                    if (cellDisplayData.DisplayType == ECellDisplayType.Number)
                    {
                        decimal tempNum = -1;
                        try
                        {
                            tempNum = Convert.ToDecimal(cellDisplayData.Value);
                        }
                        catch
                        {
                        }
                        if (tempNum.Equals(0))
                        {
                            isZeroRow = true;
                        }
                        else
                        {
                            isZeroRow = false;
                            break;
                        }
                    }
                }
                if (isZeroRow)
                {
                    flag = false;
                }
            }
            return (flag);
        }

        /// <summary>
        /// Records each flagged report cell as the table draws it, matching TmpFrptCellProps by
        /// index.
        /// </summary>
        private bool FrptChartCustomDrawCell(PdfTable Table, PdfTableCell Cell)
        {
            RTableCells.Add(Cell);
            return false;
        }
        #endregion
    }
}
