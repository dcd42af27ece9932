/*
 * Turns chart results into export output: HTML print or export scripts with the chart embedded as
 * JSON, PDF bytes through ExportToPdfHandle, XPS bytes through ExportToXPS, and an xlsx workbook
 * through ExcelXlsx. The XPS and Excel grid paths first pick and reorder visible columns by the
 * configured order names. They store the chosen columns and their source value positions in two
 * parallel instance lists, which the row builders then read, so a row builder must run after the
 * matching column selection. These paths also rewrite captions, IIDs and display values on the
 * chart passed in. PDF and XPS calls clear IsCommit, store the bytes in RetByte and then set
 * IsCommit.
 */
using DocumentFormat.OpenXml;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Export.Handle;
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Alignment = DocumentFormat.OpenXml.Spreadsheet.Alignment;
using HorizontalAlignmentValues = DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues;

namespace FI.FIC.Export
{
    /// <summary>
    /// Instances keep per-export state in the column lists and result fields, so one instance
    /// should not run two grid exports at the same time.
    /// </summary>
    public class WeltaRelor : IWeltaRelor
    {
        /// <summary>
        /// Read only when the Excel name row is built; the PDF and XPS calls take showRefreshTime
        /// as a parameter instead.
        /// </summary>
        public bool ShowRefreshTime { get; set; }

        /// <summary>
        /// Looked up by the keys Pin, Create Time, Message Content and Level; as a Dictionary
        /// indexer, a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> Languages;
        /// <summary>
        /// Marker in the print and export script templates that ConvertChartToHtml replaces with
        /// the chart JSON.
        /// </summary>
        const string splchar = "ξ";

        /// <summary>
        /// Holds the bytes of the last PDF or XPS export; the Excel path returns its bytes without
        /// setting it.
        /// </summary>
        public byte[] RetByte;

        /// <summary>
        /// When set, replaces the image list of each new PDF handle and the default scorecard
        /// images used for XPS.
        /// </summary>
        public string[] ImageNames = null;
        /// <summary>
        /// Set false when a PDF or XPS export starts and true only after the bytes come back.
        /// </summary>
        public bool IsCommit = false;

        public string ErrorMessage = "";
        private string[] OrderColumnNames;
        private string[] CustomColumnNames;
        /// <summary>
        /// OrderColumn and ColumnValueIndexs are parallel lists: entry i of one is a selected
        /// column and entry i of the other is that column's index into each row's Values. Each grid
        /// export rebuilds both.
        /// </summary>
        private List<object> OrderColumn;
        private List<int> ColumnValueIndexs;

        /// <summary>
        /// languages supplies the localized captions looked up by key; orderColumnNames decides
        /// which grid columns are exported and in what order; customColumnNames, matched by
        /// position, gives their header text, and a missing entry falls back to the order name.
        /// </summary>
        public WeltaRelor(Dictionary<string, string> languages, string[] orderColumnNames,
            string[] customColumnNames)
        {
            Languages = languages;
            OrderColumnNames = orderColumnNames;
            CustomColumnNames = customColumnNames;
        }

        /// <summary>
        /// Leaves Languages and both name arrays null, so the grid exports, which read
        /// OrderColumnNames.Length, and any caption lookup need the three-argument constructor.
        /// </summary>
        public WeltaRelor()
        { 
        }

        /// <summary>
        /// Picks a script template by type and puts the chart JSON in place of every ξ marker; a
        /// type other than the three listed returns an empty string.
        /// </summary>
        public virtual string ConvertChartToHtml(ChartResultBase chart, string type)
        {
            var html = string.Empty;

            switch (type)
            {
                case "print":
                    html = PrintHelper._printScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
                case "exportToXps":
                    html = PrintHelper._exportXpsScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
                case "exportToPdf":
                    html = PrintHelper._exportPdfScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
            }

            return html;
        }

        /// <summary>
        /// Hands the chart, the base64 image and the column settings to a new ExportToPdfHandle,
        /// first replacing its image list when ImageNames is set. If creation throws, IsCommit
        /// stays false and RetByte keeps its earlier value.
        /// </summary>
        public virtual byte[] ConvertChartToPdf(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo = null)
        {
            byte[] pdf = null;
            IsCommit = false;

            var pdfHandle = new ExportToPdfHandle();
            if (ImageNames != null)
                pdfHandle.ResetImageNames(ImageNames);

            pdfHandle.ShowRefreshTime = showRefreshTime;
            pdf = pdfHandle.CreatePdfDocument(chart, img64Data, Languages, OrderColumnNames, CustomColumnNames, memo);
            RetByte = pdf;
            IsCommit = true;

            return pdf;
        }


        /// <summary>
        /// Same flow as ConvertChartToPdf for a report display; type is passed to the handle
        /// unchanged and no refresh time or column settings are used.
        /// </summary>
        public virtual byte[] ConvertReportToPdf(EReportDisplayData data, int type)
        {
            byte[] pdf = null;
            IsCommit = false;

            var pdfHandle = new ExportToPdfHandle();
            if (ImageNames != null)
                pdfHandle.ResetImageNames(ImageNames);

            pdf = pdfHandle.CreateFrptPdfDocument(data, type);
            RetByte = pdf;
            IsCommit = true;

            return pdf;
        }

        /// <summary>
        /// Builds the sheet model first, then lets ExcelXlsx write the package into a memory stream
        /// and copies the stream into an array of exactly its length.
        /// </summary>
        public virtual byte[] ConvertToExcel(GridResult chart)
        {
            byte[] ret = null;
            COpenXmlExcelSheet excelDoc = ConvertToOpenXmlObject(chart);
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                ExcelXlsx xlsx = new ExcelXlsx();
                xlsx.CreatePackage(ms, excelDoc);
                // Reading starts at the current position, which writing may have moved, so the
                // stream is rewound first.
                ms.Position = 0;
                ret = new byte[ms.Length];
                int readLen = 0;
                // Stream.Read may return fewer bytes than asked for, so the loop keeps reading
                // from the offset reached until the array is full.
                while (readLen < ret.Length)
                {
                    readLen += ms.Read(ret, readLen, ret.Length - readLen);
                }
            }
            catch
            {
                // Rethrows the exception unchanged; the finally block still closes the stream.
                throw;
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }

            }
            return ret;
        }

        /// <summary>
        /// Chooses the XPS model by the chart's runtime type: grids become tables, scorecards free
        /// charts and FRPT charts report layouts, and any other chart is drawn from the base64
        /// image. Caption, title height, pivot list and refresh time are then set on whichever
        /// model was built.
        /// </summary>
        public virtual byte[] ConvertToXps(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo = null)
        {
            byte[] xps = null;
            IsCommit = false;

            XpsObject xpsObject = null;
            if (chart is GridResult)
            {
                xpsObject = GetChartXpsTableObject((GridResult)chart);
            }
            else if (chart is ScorecardResult)
            {
                xpsObject = GetXpsFreeChartObject((ScorecardResult)chart);
            }
            else if (chart is FrptChartDataResult)
            {
                xpsObject = GetXpsFrptChartObject((FrptChartDataResult)chart);
            }
            else
            {
                xpsObject = GetChartXpsImgObject(img64Data);
            }

            xpsObject.Caption = chart.Name;
            xpsObject.TitleHeight = 30;
            xpsObject.XZPivotList = GetXZPivotList(chart);
            xpsObject.RefreshTime = chart.TempValue;

            // The refresh time is hidden when the caller asks, for Alert charts, or when TempValue
            // equals the text of DateTime's default value in the current culture.
            if (!showRefreshTime || chart.ClassName == "Alert" || xpsObject.RefreshTime == default(DateTime).ToString())
            {
                xpsObject.RefreshTime = null;
            }
            xpsObject.PageMargin = new Margin { Left = 5, Right = 5, Bottom = 5, Top = 5 };
            ExportToXPS send_xps = new ExportToXPS();
            xps = send_xps.CreateXpsDocument(xpsObject, memo);
            RetByte = xps;
            IsCommit = true;

            return xps;
        }

        /// <summary>
        /// Wraps the decoded image on a fixed 816 by 1056 page; Convert.FromBase64String throws on
        /// null or malformed input.
        /// </summary>
        private XpsObject GetChartXpsImgObject(string img64Data)
        {
            XpsImageObject result = new XpsImageObject();
            var width = 816D;
            var height = 1056D;
            result.Data = Convert.FromBase64String(img64Data);
            result.IsGrid = false;
            result.PageSize = new Size { Width = width, Height = height };
            return result;
        }

        /// <summary>
        /// Selects and orders columns into OrderColumn and ColumnValueIndexs, turns them into
        /// RDataColumns, adds one RDataRow per grid row plus the total row, and sizes the page from
        /// the summed widths and the row count.
        /// </summary>
        private XpsObject GetChartXpsTableObject(GridResult chart)
        {
            XpsTableObject xto = new XpsTableObject();
            xto.IsGrid = true;
            xto.TotalColumnIndexs = new List<int>();

            // Only grids with this class IID get localized captions for their lock, CreateTime and
            // Content columns; the IID is upper-cased first, so its case does not matter.
            if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53")
            {
                //处理column的caption
                int isLockFieldIndex = 0;
                for (int ci = 0; ci < chart.Columns.Length; ci++)
                {
                    if (chart.Columns[ci].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Pin"];
                        chart.Columns[ci].Alignment = ColumnHorizontalAlignment.Center;
                        // isLockFieldIndex stays 0 when no column is named lock, and then the
                        // first value of each row is the one rewritten below.
                        isLockFieldIndex = ci;
                    }
                    else if (chart.Columns[ci].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Create Time"];
                    }
                    else if (chart.Columns[ci].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Message Content"];
                    }
                }

                //处理row的lock字段值
                foreach (var gridRow in chart.Rows)
                {
                    // A raw Value whose text is 1 shows as True and anything else as False; Value
                    // must not be null here.
                    gridRow.Values[isLockFieldIndex].DisplayValue = (gridRow.Values[isLockFieldIndex].Value.ToString() == "1").ToString();
                }
            }

            //把column按照orderColumnNames排序,匹配orderColumnNames中的值
            OrderColumn = new List<object>();
            ColumnValueIndexs = new List<int>();
            // For each order name the first visible matching column is taken; a name with no match
            // is skipped, and a name given twice adds the same column twice.
            for (int i = 0; i < OrderColumnNames.Length; i++)
            {
                string name = OrderColumnNames[i];
                string customName;
                // customName falls back to the order name when CustomColumnNames is null or
                // shorter than OrderColumnNames.
                if (CustomColumnNames != null && i < CustomColumnNames.Length)
                    customName = CustomColumnNames[i];
                else
                    customName = name;
                // count is the column's position in chart.Columns, hidden columns included, so it
                // indexes the row's Values directly. Example: columns [A hidden, B, C] with order
                // names [C, B] give OrderColumn [C, B] and ColumnValueIndexs [2, 1].
                int count = 0;
                foreach (var column in chart.Columns)
                {
                    if (column.Visible)
                    {
                        // && binds tighter than ||, so for the special class IID either a
                        // field-name match or a caption match counts, while other grids compare
                        // only the caption.
                        if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53" && column.FieldName == name || column.Caption == name)
                        {
                            // Overwriting IID with the custom name carries the header text to
                            // later steps: it becomes the RDataColumn caption here and the Excel
                            // header cell text.
                            column.IID = customName;
                            OrderColumn.Add(column);
                            ColumnValueIndexs.Add(count);
                            break;
                        }
                    }
                    count++;
                }
            }

            decimal totalWidth = new decimal(0);

            RDataTable rdt = new RDataTable();
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                var column = OrderColumn[i];
                var colObj = new RDataColumn();

                if (column is ChartGridColumn)
                {
                    // Caption takes the custom header text held in IID, while ColumnName keeps the
                    // original caption.
                    colObj.Caption = ((ChartGridColumn)column).IID;
                    colObj.ColumnName = ((ChartGridColumn)column).Caption;
                    string columnColor = ((ChartGridColumn)column).ColumnBackColor;
                    if (!string.IsNullOrWhiteSpace(columnColor))
                        colObj.ColumnBackColor = String2Color(columnColor);

                    colObj.Attributes = new Dictionary<string, string>();
                    // A width of zero or less is written as 100, and the same substitute goes into
                    // totalWidth below, so the page width matches the column widths.
                    colObj.Attributes.Add("Width", ((ChartGridColumn)column).Width > (decimal)0 ? ((ChartGridColumn)column).Width.ToString() : "100");
                    colObj.Attributes.Add("Alignment", ((ChartGridColumn)column).Alignment.ToString());


                    totalWidth += (((ChartGridColumn)column).Width > (decimal)0) ? ((ChartGridColumn)column).Width : 100;

                    if (((ChartGridColumn)column).TotalColumn)
                    {
                        // TotalColumnIndexs records positions within OrderColumn, not within
                        // chart.Columns.
                        xto.TotalColumnIndexs.Add(i);
                    }
                }
                else if (column is ExtensionColumn)
                {
                    // An extension column adds no RDataColumn.
                    continue;
                }
                rdt.Columns.Add(colObj);
            }

            foreach (var item in chart.Rows)
            {
                rdt.Rows.Add(GetRDataRow(item, false));
            }

            if (chart.TotalRow != null)
            {
                // The total row is appended last and HasTotalRow marks it.
                rdt.Rows.Add(GetRDataRow(chart.TotalRow, true));
                xto.HasTotalRow = true;
            }

            xto.Data = rdt;
            xto.Title = chart.Title;
            if (chart.Rows.Length > 0)
            {
                // The table takes the first row's height; an empty grid leaves RowHeight unset.
                xto.RowHeight = Convert.ToDouble(chart.Rows[0].RowHeight);
            }

            xto.PageSize = new Size();
            xto.PageSize.Width = Convert.ToDouble(totalWidth);
            // Height assumes 25 per row, and both sizes are raised to minimums. Example: widths 0,
            // 150 and 200 sum to 100 + 150 + 200 = 450, below 535.5, so the page is 535.5 wide; 10
            // rows give 250, raised to ConstVariable.A4Height when that is larger.
            xto.PageSize.Height = rdt.Rows.Count * 25;
            if (xto.PageSize.Width < 535.5)
                xto.PageSize.Width = 535.5;

            if (xto.PageSize.Height < ConstVariable.A4Height)
                xto.PageSize.Height = ConstVariable.A4Height;

            return xto;
        }

        /// <summary>
        /// Passes the scorecard result unchanged to the free-chart renderer with a fixed cell
        /// content type, language and level field name, and derives the page size from visible
        /// column widths and row heights.
        /// </summary>
        private XpsObject GetXpsFreeChartObject(ScorecardResult chart)
        {
            XpsFreeChartObject xto = new XpsFreeChartObject();

            xto.FreeChartModel = chart;
            xto.DefaultCellContentType = 1;
            xto.Language = "en-US";
            xto.SpecifyFieldName = "FI_DT_LEVEL_DOT_FIELD";

            // Without configured ImageNames the six default scorecard images under image\scorecard
            // are used, in this order.
            if (ImageNames == null)
            {
                xto.ImageNames = new string[]{
                    "image\\scorecard\\Critical.png",
                    "image\\scorecard\\Dangerous.png",
                    "image\\scorecard\\Warning.png",
                    "image\\scorecard\\Standard.png",
                    "image\\scorecard\\AboveStandard.png",
                    "image\\scorecard\\DangerousAbove.png"};
            }
            else
            {
                xto.ImageNames = ImageNames;
            }

            //有隐藏项需要将隐藏项的宽度设置为0否者线会对不上
            double[] widths = new double[chart.Columns.Length];
            // Only columns with Visible == 1 add width, and the page width is their plain sum,
            // with no minimum applied.
            double totalWidth = 0;
            for (var i = 0; i < widths.Length; i++)
            {
                if (chart.Columns[i].Visible == 1)
                    widths[i] = chart.Columns[i].ColumnWidth;
                else
                    widths[i] = 0;
                totalWidth += widths[i];
            }

            double[] heights = new double[chart.Rows.Length];
            double totalHeight = 0;
            for (var i = 0; i < heights.Length; i++)
            {
                if (chart.Rows[i].Visible == 1)
                    heights[i] = chart.Rows[i].RowHeight;
                else
                    heights[i] = 0;
                totalHeight += heights[i];
            }

            xto.ColumnWidths = widths;
            xto.RowHeights = heights;
            xto.Title = chart.Title;
            xto.PageSize = new Size();
            // Page height adds 100 to the summed visible row heights. Example: visible rows of 20,
            // 20 and 30 give 170.
            xto.PageSize.Height = totalHeight + 100;
            xto.PageSize.Width = totalWidth;

            return xto;
        }

        /// <summary>
        /// Reads report data only when FrptData holds an EReportDisplayData; otherwise the model
        /// has no data and the page falls back to the minimum sizes.
        /// </summary>
        private XpsObject GetXpsFrptChartObject(FrptChartDataResult chart)
        {
            XpsFRPTObject xto = new XpsFRPTObject();

            if (chart.FrptData != null && chart.FrptData.FIFRSData is EReportDisplayData)
            {
                xto.Data = (EReportDisplayData)chart.FrptData.FIFRSData;
            }

            xto.Title = chart.Title;
            xto.ShowAllZeroData = chart.ShowAllZeroData;
            xto.ShowTitleType = chart.ShowTitleType;
            var RowHeights = new List<double>();
            double totalWidth = 0;
            double totalHeight = 0;

            if (xto.Data != null)
            {
                // A null DisplayRows is replaced with an empty list on the report data itself, so
                // the loop below and later readers can iterate it.
                xto.Data.DisplayRows = xto.Data.DisplayRows ?? new List<ERowDisplayData>();
                xto.DataTitle = xto.Data.Title;
                xto.ColWidths = xto.Data.ColWidths;
                totalWidth = xto.ColWidths.Sum();
                for (int i = 0; i < xto.Data.DisplayRows.Count; i++)
                {
                    // Each display row counts as 25 units high, whatever its content.
                    RowHeights.Add(25);
                }

                totalHeight = RowHeights.Sum();
            }

            xto.RowHeights = RowHeights.ToArray();
            xto.PageSize = new Size();
            // Example: ColWidths of 100 and 200 give 300 + 50 = 350, raised to 535.5; 40 rows give
            // 1000 + 100 = 1100, raised to A4Height when that is larger.
            xto.PageSize.Width = totalWidth + 50;
            xto.PageSize.Height = totalHeight + 100;

            if (xto.PageSize.Width < 535.5)
                xto.PageSize.Width = 535.5;

            if (xto.PageSize.Height < ConstVariable.A4Height)
                xto.PageSize.Height = ConstVariable.A4Height;

            return xto;
        }

        /// <summary>
        /// Produces one value and one colour per OrderColumn entry, reading grid values through
        /// ColumnValueIndexs, so it must run after the column selection in GetChartXpsTableObject.
        /// A missing value becomes an empty string in black.
        /// </summary>
        private RDataRow GetRDataRow(ChartGridRow cgr, bool isTotalRow)
        {
            RDataRow rdr = new RDataRow();
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                if (OrderColumn[i] is ChartGridColumn)
                {
                    ChartGridColumn column = (ChartGridColumn)OrderColumn[i];
                    string value = (cgr.Values[ColumnValueIndexs[i]] != null) ? cgr.Values[ColumnValueIndexs[i]].DisplayValue : "";
                    // A non-empty URL cell in a normal row shows the column's hyperlink text
                    // instead of the address.
                    if (!isTotalRow && column.IsURL == 1 && !string.IsNullOrEmpty(value))
                    {
                        value = column.HyperlinkDisplayText;
                    }
                    if (isTotalRow)
                    {
                        // Total row text marks line breaks with <br/>, and they become CRLF for
                        // the table.
                        value = value.Replace("<br/>", "\r\n");
                    }
                    rdr.Values.Add(value);
                    string c = (cgr.Values[ColumnValueIndexs[i]] != null) ? cgr.Values[ColumnValueIndexs[i]].Color : null;
                    if (!string.IsNullOrEmpty(c))
                    {
                        System.Windows.Media.Color color = String2Color(c);
                        rdr.Colors.Add(color);
                    }
                    else
                    {
                        rdr.Colors.Add(Colors.Black);
                    }

                }
                else if (OrderColumn[i] is ExtensionColumn)
                {
                    ExtensionColumn column = (ExtensionColumn)OrderColumn[i];
                    if (!isTotalRow)
                        rdr.Values.Add(column.ColumnTitle);
                    else
                        rdr.Values.Add("");
                    rdr.Colors.Add(Colors.Black);
                }
            }
            return rdr;
        }

        /// <summary>
        /// ColorTranslator.FromHtml accepts #RRGGBB hex and named colours; the result is copied
        /// channel by channel, alpha included, into a WPF colour.
        /// </summary>
        private System.Windows.Media.Color String2Color(string f)
        {
            var c = System.Drawing.ColorTranslator.FromHtml(f);
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        #region xps 处理

        /// <summary>
        /// Builds the pivot lines for the XPS header: one entry per pivot, plus a level entry after
        /// any pivot that has levels.
        /// </summary>
        private List<XpsXZPivotObject> GetXZPivotList(ChartResultBase chart)
        {
            var result = new List<XpsXZPivotObject>();
            foreach (var pivot in chart.Pivots)
            {
                var dataItem = new XpsXZPivotObject();
                dataItem.IsInTop = pivot.Position == 1;
                dataItem.Caption = pivot.Caption;

                // Values are joined by appending a comma after each and cutting the last one.
                // Example: [A, B] gives A,B; [""] gives a lone comma that trims to an empty
                // string, so SelectedValues is tried next.
                string pivotValue = "";
                if (pivot.SelectedDisplayValues != null) //引线传的Grid类型图形
                {
                    foreach (var value in pivot.SelectedDisplayValues)
                    {
                        pivotValue += value + ",";
                    }

                    if (!string.IsNullOrEmpty(pivotValue))
                        pivotValue = pivotValue.Substring(0, pivotValue.Length - 1);
                }

                if (string.IsNullOrEmpty(pivotValue) && pivot.SelectedValues != null)//引线传的Grid类型图形
                {
                    foreach (var value in pivot.SelectedValues)
                    {
                        pivotValue += value + ",";
                    }

                    if (!string.IsNullOrEmpty(pivotValue))
                        pivotValue = pivotValue.Substring(0, pivotValue.Length - 1);
                }

                // A top pivot of type PIVOT is shown as Y with its selected caption, replacing the
                // joined values.
                if (dataItem.IsInTop && pivot.Type == PivotType.PIVOT)
                {
                    dataItem.Caption = "Y";
                    pivotValue = pivot.SelectCaption;
                }

                // An empty joined value falls back to DefaultValue, and the marker @all is shown
                // as ( All ).
                dataItem.Value = !string.IsNullOrEmpty(pivotValue) ? pivotValue : pivot.DefaultValue;

                if (dataItem.Value == "@all")
                {
                    dataItem.Value = "( All )";
                }

                if (string.IsNullOrEmpty(dataItem.Caption))
                {
                    dataItem.CaptionVisible = false;
                }
                else
                {
                    dataItem.CaptionVisible = true;
                }

                // PIVOT entries are inserted at the front, so with several of them the last one
                // read comes first. For FRPT charts a PIVOT entry is left out when its
                // PivotItemList is non-null with at most one item.
                if (pivot.Type == PivotType.PIVOT)
                {
                    if (!(chart is FrptChartDataResult) || pivot.PivotItemList == null || pivot.PivotItemList.Length > 1)
                        result.Insert(0, dataItem);
                }
                else
                {
                    result.Add(dataItem);
                }

                // The level entry is appended at the end even when its pivot went to the front,
                // and it is added even when that pivot was left out.
                if (pivot.Level != null && pivot.Level.Length > 0)
                {
                    var levelData = new XpsXZPivotObject();
                    levelData.IsInTop = true;
                    levelData.CaptionVisible = true;
                    levelData.Caption = Languages["Level"];
                    levelData.Value = pivot.SelectedLevel;
                    result.Add(levelData);
                }

            }

            return result;
        }
        #endregion

        #region Excel 处理

        /// <summary>
        /// Lays out the sheet as a list of rows of cells from top to bottom: name row and spacer,
        /// top pivot rows, title, header, data rows, total row and bottom pivots. dataRowCount
        /// holds the 1-based sheet row of the last row added and keys RowHeightList and the merge
        /// ranges, so every matrix.Add needs exactly one increment.
        /// </summary>
        private COpenXmlExcelSheet ConvertToOpenXmlObject(GridResult chart)
        {
            COpenXmlExcelSheet excelDoc = new COpenXmlExcelSheet();
            List<List<IOpenXmlExcelStyleAndData>> matrix = new List<List<IOpenXmlExcelStyleAndData>>();
            excelDoc.DataMatrix = matrix;
            List<IOpenXmlExcelStyleAndData> colData = null;

            ChartFormatedData formatedData = null;

            ChartGridRow cgr = null;

            if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53")
            {
                //处理column的caption
                int isLockFieldIndex = 0;
                for (int ci = 0; ci < chart.Columns.Length; ci++)
                {
                    if (chart.Columns[ci].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Pin"];
                        chart.Columns[ci].Alignment = ColumnHorizontalAlignment.Center;
                        isLockFieldIndex = ci;
                    }
                    else if (chart.Columns[ci].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Create Time"];
                        // Only the Excel path sets this date format on CreateTime.
                        chart.Columns[ci].Format = "{0:MM/dd/yyyy HH:mm:ss}";
                    }
                    else if (chart.Columns[ci].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[ci].Caption = Languages["Message Content"];
                    }
                }
                //处理row的lock字段值
                foreach (var gridRow in chart.Rows)
                {
                    var displayData = gridRow.Values[isLockFieldIndex];
                    var isLock = (gridRow.Values[isLockFieldIndex].Value.ToString() == "1");
                    // DisplayValue becomes True or False; AddRealRowData reads DisplayValue only
                    // for clock-formatted, showdatasourcename, date and total cells, and otherwise
                    // exports the raw Value.
                    displayData.DisplayValue = isLock.ToString();
                }
            }

            //把column按照orderColumnNames排序,匹配orderColumnNames中的值
            OrderColumn = new List<object>();
            ColumnValueIndexs = new List<int>();
            // Same selection as in GetChartXpsTableObject; AddRealRowData reads the lists built
            // here, so both copies must stay in step.
            for (int i = 0; i < OrderColumnNames.Length; i++)
            {
                string name = OrderColumnNames[i];
                string customName;
                if (CustomColumnNames != null && i < CustomColumnNames.Length)
                    customName = CustomColumnNames[i];
                else
                    customName = name;
                int count = 0;
                foreach (var column in chart.Columns)
                {
                    if (column.Visible)
                    {
                        if (chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53" && column.FieldName == name || column.Caption == name)
                        {
                            column.IID = customName;
                            OrderColumn.Add(column);
                            ColumnValueIndexs.Add(count);
                            break;
                        }
                    }
                    count++;
                }

            }


            //处理列宽度
            var clength = OrderColumn.Count;
            foreach (var column in OrderColumn)
            {
                if (column is ChartGridColumn)
                {
                    excelDoc.WidthList.Add(((ChartGridColumn)column).Width > (decimal)0 ? Convert.ToDouble(((ChartGridColumn)column).Width) : 100);
                }
            }

            //处理表头
            int dataRowCount = 0;
            if (!string.IsNullOrEmpty(chart.Name))
            {
                colData = new List<IOpenXmlExcelStyleAndData>();
                formatedData = new ChartFormatedData();
                formatedData.CAlignment = new CellAlignment();
                formatedData.CAlignment.Align = GetAlignment("");
                formatedData.DataType = CellDataType.String;
                formatedData.FormatCode = "";
                formatedData.CFont = new CellFont();
                formatedData.CFont.FontSize = 14;

                // The name row adds the refresh time as three spaces, As Of and TempValue, unless
                // ShowRefreshTime is off or the grid has the special class IID.
                if (!ShowRefreshTime || chart.ClassIID.ToUpper() == "DD84F196-0028-4E38-A36D-27C214F65C53")
                {
                    formatedData.Value = chart.Name;
                }
                else
                {
                    formatedData.Value = chart.Name + "   As Of " + chart.TempValue;
                }

                // The name is always the first sheet row, so row 1 is fixed here. Example: 3
                // columns give A1:C1.
                formatedData.MergedCellsPosition = "A1:" + ConvertColNumber(clength) + "1";
                colData.Add(formatedData);
                dataRowCount++;
                matrix.Add(colData);


                excelDoc.RowHeightList.Add(dataRowCount, 23);

                // A spacer row merged across the same width follows, with no explicit height.
                colData = new List<IOpenXmlExcelStyleAndData>();
                formatedData = new ChartFormatedData();
                formatedData.MergedCellsPosition = "A2:" + ConvertColNumber(clength) + "2";
                colData.Add(formatedData);
                dataRowCount++;
                matrix.Add(colData);
            }

            if (chart.Pivots != null)
            {
                // Each top pivot of type PIVOT becomes a two-cell row; FRPT grids label it
                // Selected Report and others Selected Y.
                foreach (var pivot in chart.Pivots.Where(item => item.Position == 1 && item.Type == PivotType.PIVOT))
                {
                    colData = new List<IOpenXmlExcelStyleAndData>();
                    formatedData = new ChartFormatedData();
                    formatedData.CAlignment = new CellAlignment();
                    formatedData.CAlignment.Align = GetAlignment("");
                    formatedData.DataType = CellDataType.String;
                    formatedData.FormatCode = "";
                    formatedData.Value = "FRPT".Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase) ? "Selected Report" : "Selected Y";
                    colData.Add(formatedData);

                    formatedData = new ChartFormatedData();
                    formatedData.CAlignment = new CellAlignment();
                    formatedData.CAlignment.Align = GetAlignment("");
                    formatedData.DataType = CellDataType.String;
                    formatedData.FormatCode = "";
                    formatedData.Value = pivot.SelectCaption;
                    colData.Add(formatedData);
                    dataRowCount++;
                    excelDoc.RowHeightList.Add(dataRowCount, 18);
                    matrix.Add(colData);
                }

                bool isExistAdd = false;
                {
                    // Top pivots of other types use AddPivotRow, each followed by a Level row when
                    // it has levels; one empty row follows the group only if at least one pivot
                    // was added.
                    foreach (var pivot in chart.Pivots.Where(item => item.Position == 1 && item.Type != PivotType.PIVOT))
                    {
                        isExistAdd = true;
                        colData = AddPivotRow(pivot);
                        dataRowCount++;
                        excelDoc.RowHeightList.Add(dataRowCount, 18);
                        matrix.Add(colData);

                        if (pivot.Level != null && pivot.Level.Length > 0)
                        {
                            colData = new List<IOpenXmlExcelStyleAndData>();
                            formatedData = new ChartFormatedData();
                            formatedData.CAlignment = new CellAlignment();
                            formatedData.CAlignment.Align = GetAlignment("");
                            formatedData.DataType = CellDataType.String;
                            formatedData.FormatCode = "";
                            formatedData.Value = Languages["Level"];
                            colData.Add(formatedData);


                            formatedData = new ChartFormatedData();
                            formatedData.CAlignment = new CellAlignment();
                            formatedData.CAlignment.Align = GetAlignment("");
                            formatedData.DataType = CellDataType.String;
                            formatedData.FormatCode = "";
                            formatedData.Value = pivot.SelectedLevel;
                            colData.Add(formatedData);
                            dataRowCount++;
                            excelDoc.RowHeightList.Add(dataRowCount, 18);
                            matrix.Add(colData);
                        }
                    }
                    //处理Y后是空行
                    if (isExistAdd)
                    {
                        colData = new List<IOpenXmlExcelStyleAndData>();
                        dataRowCount++;
                        matrix.Add(colData);
                    }
                }
            }

            #region  Grid 标题

            // The title row is merged across all selected columns at its own row number; for
            // example, row 5 with 3 columns gives A5:C5.
            if (!string.IsNullOrEmpty(chart.Title))
            {
                colData = new List<IOpenXmlExcelStyleAndData>();
                formatedData = new ChartFormatedData();
                dataRowCount++;
                formatedData.CAlignment = new CellAlignment();
                formatedData.CAlignment.Align = GetAlignment("center");
                formatedData.DataType = CellDataType.String;
                formatedData.FormatCode = "";
                formatedData.CFont = new CellFont();
                formatedData.CFont.FontSize = 14;
                formatedData.Value = chart.Title;
                formatedData.MergedCellsPosition = "A" + dataRowCount.ToString() + ":" + ConvertColNumber(clength) + dataRowCount.ToString();
                colData.Add(formatedData);

                matrix.Add(colData);


                excelDoc.RowHeightList.Add(dataRowCount, 20);
            }
            #endregion  Grid 标题

            #region Grid 头部标签

            // Header cells take the custom text stored in IID and the column's own alignment.
            colData = new List<IOpenXmlExcelStyleAndData>();
            foreach (var column in OrderColumn)
            {
                if (column is ChartGridColumn)
                {
                    formatedData = CreateHeaderCell(((ChartGridColumn)column).IID, ((ChartGridColumn)column).Alignment.ToString());
                }
                else if (column is ExtensionColumn)
                {
                    formatedData = CreateHeaderCell(((ExtensionColumn)column).IID, "");
                }
                colData.Add(formatedData);
            }
            dataRowCount++;
            excelDoc.RowHeightList.Add(dataRowCount, 18);
            matrix.Add(colData);

            #endregion Grid 头部标签

            #region 行内容

            for (int i = 0; i < chart.Rows.Length; i++)
            {
                cgr = chart.Rows[i];

                colData = AddRealRowData(cgr, false);
                dataRowCount++;
                excelDoc.RowHeightList.Add(dataRowCount, 18);
                matrix.Add(colData);
            }

            // The total row keeps its own RowHeight instead of the fixed 18.
            if (chart.TotalRow != null)
            {
                colData = AddRealRowData(chart.TotalRow, true);
                dataRowCount++;
                excelDoc.RowHeightList.Add(dataRowCount, Convert.ToDouble(chart.TotalRow.RowHeight));
                matrix.Add(colData);
            }

            #endregion 行内容

            #region 添加底部的XZ Pivot区

            if (chart.Pivots != null)
            {
                // Bottom pivots, those with Position 0, follow one empty row in the order they
                // appear in Pivots.
                if (chart.Pivots.Where(p => p.Position == 0).Count() > 0)
                {
                    colData = new List<IOpenXmlExcelStyleAndData>();
                    dataRowCount++;
                    matrix.Add(colData);
                    foreach (var pivot in chart.Pivots)
                    {
                        if (pivot.Position == 0)
                        {
                            colData = AddPivotRow(pivot);
                            dataRowCount++;
                            excelDoc.RowHeightList.Add(dataRowCount, 18);
                            matrix.Add(colData);
                        }
                    }
                }
            }


            #endregion 添加底部的XZ Pivot区

            return excelDoc;
        }

        /// <summary>
        /// Header cells are bold with the #C4C4C5 grey fill, the same grey used for total cells.
        /// </summary>
        private ChartFormatedData CreateHeaderCell(string value, string align)
        {
            var cell = new ChartFormatedData();
            cell.CAlignment = new CellAlignment();
            cell.CAlignment.Align = GetAlignment(align);
            cell.CFont = new CellFont();
            cell.CFont.IsBold = true;
            cell.CFill = new CellFill();
            cell.CFill.FillColor = "#C4C4C5";
            cell.DataType = CellDataType.String;
            cell.FormatCode = "";
            cell.Value = value;
            return cell;
        }

        private List<IOpenXmlExcelStyleAndData> AddPivotRow(Pivot pvt)
        {
            List<IOpenXmlExcelStyleAndData> colData = new List<IOpenXmlExcelStyleAndData>();

            ChartFormatedData formatedData = new ChartFormatedData();
            formatedData.CAlignment = new CellAlignment();
            formatedData.CAlignment.Align = GetAlignment("");
            formatedData.DataType = CellDataType.String;
            formatedData.FormatCode = "";
            formatedData.Value = pvt.Caption;
            colData.Add(formatedData);

            string pvtVal = "";
            // Values of date pivots are parsed with Convert.ToDateTime, which uses the current
            // culture and throws on text it cannot parse, and rewritten as M/dd/yyyy, where /
            // stands for the culture's date separator. Example: 2016-10-05 becomes 10/05/2016 with
            // a / separator.
            bool isDate = pvt.PivotType == ChartPivotValueMode.PIVOT && pvt.DataType == (int)DBDataType.Date;
            if (pvt.SelectedDisplayValues != null)//引线传的Grid类型图形
            {
                foreach (var value in pvt.SelectedDisplayValues)
                {
                    if (isDate && !string.IsNullOrEmpty(value))
                    {
                        DateTime t = Convert.ToDateTime(value);
                        var v = t.ToString("M/dd/yyyy");
                        pvtVal += v + ",";
                    }
                    else
                    {
                        pvtVal += value + ",";
                    }
                }

                if (!string.IsNullOrEmpty(pvtVal))
                    pvtVal = pvtVal.Substring(0, pvtVal.Length - 1);
            }


            if (string.IsNullOrEmpty(pvtVal) && pvt.SelectedValues != null)//引线传的Grid类型图形
            {
                foreach (var value in pvt.SelectedValues)
                {
                    if (isDate && !string.IsNullOrEmpty(value))
                    {
                        DateTime t = Convert.ToDateTime(value);
                        var v = t.ToString("M/dd/yyyy");
                        pvtVal += v + ",";
                    }
                    else
                    {
                        pvtVal += value + ",";
                    }
                }

                if (!string.IsNullOrEmpty(pvtVal))
                    pvtVal = pvtVal.Substring(0, pvtVal.Length - 1);
            }


            pvtVal = !string.IsNullOrEmpty(pvtVal) ? pvtVal : pvt.DefaultValue;

            if (pvtVal == "@all")
            {
                pvtVal = "( All )";
            }

            formatedData = new ChartFormatedData();
            formatedData.CAlignment = new CellAlignment();
            formatedData.CAlignment.Align = GetAlignment("");
            formatedData.DataType = CellDataType.String;
            formatedData.FormatCode = "";
            formatedData.Value = pvtVal;
            colData.Add(formatedData);

            return colData;
        }

        /// <summary>
        /// Only strings change: each \n becomes &lt;/br&gt;. Null and non-string values pass
        /// through, so numbers and dates keep their types for GetDataType.
        /// </summary>
        private object ConvertIvalidChars(object s)
        {
            if (s == null)
            {
                return null;
            }
            if (s.GetType() != typeof(string))
            {
                return s;
            }

            s = Regex.Replace((string)s, @"[\n]", @"</br>");

            return s;
        }

        /// <summary>
        /// Adjusts a .NET composite format before it is stored as the cell's FormatCode; a null or
        /// empty format is returned unchanged.
        /// </summary>
        private string ProcessFormat(string format, CellDataType cellDataType, object value)
        {
            string val = format;

            if (string.IsNullOrEmpty(val))
            {
                return val;
            }

            if (format.IndexOf("*") >= 0)
            {
                // Every * and @ is wrapped in double quotes so it stays literal text, since both
                // characters have special meanings in Excel number formats.
                val = val.Replace("*", "\"*\"");
            }
            if (format.IndexOf("@") >= 0)
            {
                val = val.Replace("@", "\"@\"");
            }

            // Integer cells drop a decimal part made only of #. Example: {0:#,##0.##} becomes
            // {0:#,##0}.
            if (cellDataType == CellDataType.Integer &&
                Regex.IsMatch(val, @"[.][#]+"))
            {
                val = Regex.Replace(val, @"[.][#]+", "");
            }
            else if (cellDataType == CellDataType.Float)
            {
                try
                {
                    // For floats whose formatted value shows no decimal point, the point and its 0
                    // or # digits are removed. Example: {0:0.##} with 5.0 formats as 5, so the
                    // format becomes {0:0}. A format that string.Format rejects is kept as it is.
                    if (string.Format(val, value).IndexOf('.') < 0)
                    {
                        val = Regex.Replace(val, @"[.][0#]*(.*)[}]", "$1}");
                    }
                }
                catch { }

            }

            return val;
        }

        /// <summary>
        /// Converts values that need date handling and reports through isProcessed whether the
        /// format was already applied, in which case the caller clears it.
        /// </summary>
        private object ProcessSpecialFormat(object val, string format, out bool isProcessed)
        {
            object ret = val;
            isProcessed = false;

            if (val == null || string.IsNullOrWhiteSpace(format))
            {
                return ret;
            }

            // An integer with the format {0:MMM-yyyy}, spaces ignored, is read as yyyyMM. Example:
            // 201610 becomes 1 October 2016 and then Oct-2016 under an English culture. Text not
            // six characters long, or an invalid month, leaves the value unchanged and isProcessed
            // false.
            if ((int)GetDataType(ret.GetType()) == (int)CellDataType.Integer &&
                string.Equals(format.Replace(" ", ""), @"{0:MMM-yyyy}"))
            {

                string tempval = ret.ToString();
                if (tempval.Length == 6)
                {
                    try
                    {
                        ret = new DateTime(Convert.ToInt32(tempval.Substring(0, 4)), Convert.ToInt32(tempval.Substring(4)), 1);
                        ret = string.Format(format, ret);
                        isProcessed = true;
                    }
                    catch { }

                }
            }
            else
            {
                // Any other value whose text contains a yyyy-MM-ddTHH:mm:ss timestamp is parsed
                // into a DateTime so it exports as a date; a failed parse keeps the original
                // value.
                string val_s = ret.ToString();
                //匹配 2016-10-15T00:00:00
                if (Regex.Match(val_s, @"\d{4}-[01]\d-[0-3]\dT[0-2]\d:[0-5]\d:[0-5]\d").Success)
                {
                    try
                    {
                        ret = DateTime.Parse(val_s);
                    }
                    catch { }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one Excel row with a cell per OrderColumn entry, reading values through
        /// ColumnValueIndexs, so the column selection in ConvertToOpenXmlObject must run first.
        /// </summary>
        private List<IOpenXmlExcelStyleAndData> AddRealRowData(ChartGridRow rdr, bool isTotalRow)
        {
            List<IOpenXmlExcelStyleAndData> colData = new List<IOpenXmlExcelStyleAndData>();
            ChartFormatedData formatedData = null;

            ChartGridColumn cci = null;
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                formatedData = new ChartFormatedData();
                if (OrderColumn[i] is ChartGridColumn)
                {
                    cci = (ChartGridColumn)OrderColumn[i];
                    var dy = rdr.Values[ColumnValueIndexs[i]];
                    var format = cci.Format;

                    // Clock-formatted columns and the showdatasourcename format export the display
                    // text; other columns export the raw value, except date columns, which also
                    // prefer the display text.
                    if (cci.ClockFormat > 0)
                    {
                        formatedData.Value = dy == null ? "" : dy.DisplayValue ?? dy.Value;
                    }
                    else if ("showdatasourcename".Equals(format, StringComparison.OrdinalIgnoreCase))
                    {
                        formatedData.Value = dy == null ? "" : dy.DisplayValue ?? dy.Value;
                    }
                    else
                    {
                        formatedData.Value = dy == null ? "" : dy.Value ?? dy.DisplayValue;

                        if (dy != null && cci.DBDataType == DBDataType.Date)
                        {
                            formatedData.Value = dy.DisplayValue ?? dy.Value;
                        }
                    }


                    if (dy != null && !string.IsNullOrEmpty(dy.Color))
                    {
                        System.Drawing.Color p = System.Drawing.ColorTranslator.FromHtml(dy.Color);
                        // Masking with 0x00ffffff drops alpha, so X6 yields six hex digits.
                        // Example: #FF0000 gives FF0000. Coloured cells are also made bold.
                        int c = p.ToArgb() & 0x00ffffff;
                        formatedData.CFont = new CellFont();
                        formatedData.CFont.ForeColor = c.ToString("X6");
                        formatedData.CFont.IsBold = true;
                    }


                    // Total rows export display text with <br/> turned into CRLF, and non-empty
                    // URL cells show the hyperlink text; only the remaining cells get the date
                    // handling and newline conversion.
                    if (isTotalRow)
                    {
                        formatedData.Value = (dy == null ? "" : dy.DisplayValue ?? dy.Value).ToString().Replace("<br/>", "\r\n");
                    }
                    else if (cci.IsURL == 1 && !string.IsNullOrEmpty(formatedData.Value.ToString()))
                    {
                        formatedData.Value = cci.HyperlinkDisplayText;
                    }
                    else
                    {
                        bool isProcessed;
                        formatedData.Value = ConvertIvalidChars(ProcessSpecialFormat(formatedData.Value, format, out isProcessed));

                        // A value already formatted as a month string must not be formatted again,
                        // so its format is dropped.
                        if (isProcessed)
                        {
                            format = "";
                        }
                    }

                    // The cell type follows the value's runtime type after conversion, and date
                    // columns are forced to Date.
                    formatedData.DataType = GetDataType(formatedData.Value == null ? typeof(string) : formatedData.Value.GetType(), cci.DBDataType);
                    formatedData.FormatCode = ProcessFormat(format, formatedData.DataType, formatedData.Value);

                    if (formatedData.DataType == CellDataType.Integer || formatedData.DataType == CellDataType.Float)
                    {
                        // With the plain {0} format, numeric cells keep as many decimals as their
                        // display text has; decimal.GetBits stores the scale in bits 16 to 23 of
                        // the fourth element. Example: 12.50 has scale 2, giving {0:0.00}. Any
                        // failure, such as display text that is not a decimal, keeps {0}.
                        if (formatedData.FormatCode == "{0}")
                        {
                            try
                            {
                                int nums = decimal.GetBits(decimal.Parse(dy.DisplayValue))[3] >> 16 & 0x7FFF;
                                if (nums > 0)
                                {
                                    formatedData.FormatCode = "{0:0." + new string('0', nums) + "}";
                                }
                            }
                            catch { }
                        }
                    }

                    if (cci != null)
                    {
                        formatedData.CAlignment = new CellAlignment();
                        formatedData.CAlignment.Align = GetAlignment(cci.Alignment.ToString());
                    }

                    // Total columns get the grey fill; other columns use their own back colour
                    // when one is set.
                    if (cci.TotalColumn)
                    {
                        formatedData.CFill = new CellFill();
                        formatedData.CFill.FillColor = "#C4C4C5";
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(cci.ColumnBackColor))
                        {
                            formatedData.CFill = new CellFill { FillColor = cci.ColumnBackColor };
                        }
                    }
                }
                else if (OrderColumn[i] is ExtensionColumn)
                {
                    ExtensionColumn column = (ExtensionColumn)OrderColumn[i];
                    // Extension cells show the column title, left aligned, and are empty in the
                    // total row.
                    formatedData.Value = isTotalRow ? "" : column.ColumnTitle;
                    formatedData.DataType = GetDataType(formatedData.Value == null ? typeof(string) : formatedData.Value.GetType());
                    formatedData.CAlignment = new CellAlignment();
                    formatedData.CAlignment.Align = GetAlignment("");
                }

                // Every cell of the total row is greyed, overriding any column fill set above.
                if (isTotalRow)
                {
                    formatedData.CFill = new CellFill();
                    formatedData.CFill.FillColor = "#C4C4C5";
                }

                colData.Add(formatedData);
            }
            return colData;

        }

        /// <summary>
        /// Matches center and right case-insensitively; anything else, null included, gives left.
        /// Text wraps in every case.
        /// </summary>
        private Alignment GetAlignment(string align)
        {
            Alignment horizontalAlign = new Alignment { Horizontal = HorizontalAlignmentValues.Left, WrapText = true };
            if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = new Alignment { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
            }
            else if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                horizontalAlign = new Alignment { Horizontal = HorizontalAlignmentValues.Right, WrapText = true };
            }
            return horizontalAlign;
        }


        /// <summary>
        /// 数字转字母 1-A  2-B,26-Z,27-AA,28-AB
        /// </summary>
        /// <param name="colnum">列数</param>
        /// <returns>列的名称</returns>
        private string ConvertColNumber(int colnum)
        {
            // Builds the letters by counting up from an empty string colnum times, each step
            // adding one to the last letter and carrying through a run of Z. Example: 51 gives AY,
            // the next step gives AZ, and 53 gives BA by raising the letter before the Z run. Zero
            // or a negative count returns an empty string.
            Regex r = new Regex("Z+");

            string ret = "";

            MatchCollection childMatch = null;

            for (int index = 0; index < colnum; index++)
            {
                childMatch = r.Matches(ret);

                if (childMatch.Count > 0)
                {

                    // previchar is the text before the first Z run; when it is empty the string is
                    // all Z and grows by one letter, so ZZ becomes AAA.
                    string previchar = ret.Substring(0, childMatch[0].Index);

                    if (string.IsNullOrEmpty(previchar))
                    {
                        ret = ret.Replace("Z", "A") + "A";
                    }
                    else
                    {
                        char lastchar = previchar[previchar.Length - 1];
                        lastchar = Convert.ToChar(lastchar + 1);

                        ret = lastchar.ToString() + ret.Substring(childMatch[0].Index).Replace("Z", "A");
                    }
                }
                else if (string.IsNullOrEmpty(ret))
                {
                    ret = "A";
                }
                else
                {
                    char lastchar = ret[ret.Length - 1];
                    lastchar = Convert.ToChar(lastchar + 1);
                    ret = ret.Substring(0, ret.Length - 1) + lastchar.ToString();
                }
            }

            return ret;
        }

        /// <summary>
        /// A Date database type wins over the runtime type. Integer and floating-point type codes
        /// map to Integer and Float, DateTime to Date and Boolean to Bool; everything else,
        /// including byte, char and string, maps to String.
        /// </summary>
        private CellDataType GetDataType(Type typ, DBDataType dbType = DBDataType.String)
        {
            CellDataType ret = CellDataType.String;

            if (dbType == DBDataType.Date)
            {
                return CellDataType.Date;
            }


            switch (Type.GetTypeCode(typ))
            {
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    //整数
                    ret = CellDataType.Integer;
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:

                    //浮点数
                    ret = CellDataType.Float;
                    break;
                case TypeCode.DateTime:
                    ret = CellDataType.Date;
                    break;
                case TypeCode.Boolean:
                    ret = CellDataType.Bool;
                    break;
            }
            return ret;
        }

        #endregion Excel 处理
    }
}
