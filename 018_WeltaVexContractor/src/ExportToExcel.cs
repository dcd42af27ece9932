/*
 * Turns a DataTable into an .xlsx workbook held in memory. CreateExcel first has
 * ConvertToOpenXmlObject build a COpenXmlExcelSheet, which is a matrix of per-cell value and style
 * objects plus column widths and a row-height map keyed by sheet row number. It then hands that
 * sheet to ExcelXlsx to write the package and copies the stream into a byte array. Rows are laid
 * out in a fixed order: an optional caption followed by a blank merged row, an optional merged
 * group-title row, a bold gray header row, and then one row per data row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Text.RegularExpressions;
using Color = System.Drawing.Color;

namespace WeltaVex.Contractor
{
    /// <summary>
    /// Holder for one cell's value and style as read by the sheet writer; each instance starts with
    /// FormatType set to CSharp, and the format strings it receives here are .NET composite strings
    /// such as those checked in ProcessSpecialFormat.
    /// </summary>
    internal class ChartFormatedData : IOpenXmlExcelStyleAndData
    {
        public ChartFormatedData()
        {
            FormatType = CellFormatType.CSharp;
        }
        #region IExcelStyleAndData member
        public CellAlignment CAlignment { get; set; }
        public CellBorder CBorder { get; set; }
        public CellFill CFill { get; set; }
        public CellFont CFont { get; set; }
        public CellDataType DataType { get; set; }
        public string FormatCode { get; set; }
        public CellFormatType FormatType { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// A range such as "A1:E1", set only on the first cell of a merge and left null on every
        /// other cell.
        /// </summary>
        public string MergedCellsPosition { get; set; }
        #endregion
    }

    public class ExportToExcel
    {
        /// <summary>
        /// columnWidths may be null and is then treated as empty; MergeTitles is read as pairs of a
        /// title and a 1-based column range. Returns null if writing the package throws, but
        /// exceptions from building the sheet object are raised before the try, so they reach the
        /// caller.
        /// </summary>
        public byte[] CreateExcel(DataTable data, string caption, double[] columnWidths, string[] MergeTitles = null)
        {
            COpenXmlExcelSheet excelSheetObj = ConvertToOpenXmlObject(data, caption, columnWidths, MergeTitles);
            MemoryStream memStream = null;
            try
            {
                memStream = new MemoryStream();
                ExcelXlsx xlsx = new ExcelXlsx();
                xlsx.CreatePackage(memStream, excelSheetObj);

                // The writer leaves the position at the end, so the stream is rewound; the loop
                // keeps reading because a single Read may return fewer bytes than requested.
                memStream.Position = 0;
                byte[] buffer = new byte[memStream.Length];
                int readed = 0;
                while (readed < buffer.Length)
                {
                    readed += memStream.Read(buffer, readed, (buffer.Length - readed));
                }
                return buffer;
            }
            catch (Exception e) { }
            finally
            {
                if (memStream != null)
                    memStream.Close();
            }
            return null;
        }

        /// <summary>
        /// Only string values go through the regex replacement; null comes back as null, and other
        /// types come back unchanged so they keep their numeric, date or boolean cell type.
        /// </summary>
        object ConvertIvalidChars(object s)
        {
            if (s == null)
                return null;

            if (s.GetType() != typeof(string))
                return s;

            s = System.Text.RegularExpressions.Regex.Replace(s.ToString(), "", "");
            return s;
        }


        /// <summary>
        /// rowHeightIndex holds the 1-based sheet row number of the last row added before the data
        /// rows, so RowHeightList keys and merge references stay in step with the rows added to
        /// dataMatrix.
        /// </summary>
        COpenXmlExcelSheet ConvertToOpenXmlObject(DataTable data, string caption, double[] columnWidths, string[] MergeTitles)
        {
            try
            {
                COpenXmlExcelSheet excelSheetObj = new COpenXmlExcelSheet();
                List<List<IOpenXmlExcelStyleAndData>> dataMatrix = new List<List<IOpenXmlExcelStyleAndData>>();
                excelSheetObj.DataMatrix = dataMatrix;


                List<IOpenXmlExcelStyleAndData> row = null;
                ChartFormatedData colStyleAndData = null;
                DataRow dr = null;
                DataColumn col = null;

                foreach (double colWidth in columnWidths ?? new double[0])
                {
                    excelSheetObj.WidthList.Add(colWidth);                  
                    
                }
                int rowHeightIndex = 0;
                //add report caption       
                if (!string.IsNullOrEmpty(caption))
                {
                    row = new List<IOpenXmlExcelStyleAndData>();
                    colStyleAndData = new ChartFormatedData();
                    colStyleAndData.CAlignment = new CellAlignment();
                    colStyleAndData.CAlignment.Align = GetAlignment("center");
                    colStyleAndData.DataType = CellDataType.String;
                    colStyleAndData.FormatCode = "";
                    colStyleAndData.CFont = new CellFont();
                    colStyleAndData.CFont.FontSize = 14;

                    colStyleAndData.Value = caption;
                    // The caption spans from column A to the last data column; with 5 columns the
                    // range is "A1:E1". The reference assumes the caption is row 1, so this block
                    // must come before every other row.
                    colStyleAndData.MergedCellsPosition = "A1:" + ConvertColNumber(data.Columns.Count) + "1";                    
                    row.Add(colStyleAndData);
                    rowHeightIndex++;

                    dataMatrix.Add(row);
                    // The caption row gets height 23; the spacer row added next gets no height
                    // entry.
                    excelSheetObj.RowHeightList.Add(rowHeightIndex, 23);
                    row = new List<IOpenXmlExcelStyleAndData>();
                    colStyleAndData = new ChartFormatedData();
                    // An empty, unstyled spacer cell merged across row 2 separates the caption
                    // from the rows below.
                    colStyleAndData.MergedCellsPosition = "A2:" + ConvertColNumber(data.Columns.Count) + "2";                   
                    row.Add(colStyleAndData);
                    rowHeightIndex++;
                    dataMatrix.Add(row);
                }

                // Even indexes hold titles and the following odd index holds a "start-end" range
                // of 1-based columns, as in {"Cost", "2-4"}; an array with an odd length skips the
                // whole title row.
                if (MergeTitles != null && MergeTitles.Length % 2 == 0)
                {
                    row = new List<IOpenXmlExcelStyleAndData>();
                    // Every column gets a centered 14pt string cell first, so the range loop below
                    // can index into the row by column number.
                    for (int c = 0; c < data.Columns.Count; c++)
                    {
                        colStyleAndData = new ChartFormatedData();
                        colStyleAndData.CAlignment = new CellAlignment();
                        colStyleAndData.CAlignment.Align = GetAlignment("center");
                        colStyleAndData.DataType = CellDataType.String;
                        colStyleAndData.FormatCode = "";
                        colStyleAndData.CFont = new CellFont();
                        colStyleAndData.CFont.FontSize = 14;
                        row.Add(colStyleAndData);
                    }

                    for (int i = 0; i < MergeTitles.Length; i += 2)
                    {
                        string[] rg = MergeTitles[i + 1].Split('-');
                        // A range with no "-", such as "3", is skipped, and that column's cell
                        // stays blank.
                        if (rg.Length == 1)
                        {
                            continue;
                        }

                        // Traced without a caption, rowHeightIndex is 0, so {"Cost", "2-4"} puts
                        // "Cost" in row[1] merged over "B1:D1"; with a caption the same pair gives
                        // "B3:D3". The start must lie between 1 and the column count for the index
                        // to be valid.
                        colStyleAndData = (ChartFormatedData)row[(Convert.ToInt32(rg[0]) - 1)];
                        colStyleAndData.Value = MergeTitles[i];
                        colStyleAndData.MergedCellsPosition = ConvertColNumber(Convert.ToInt32(rg[0])) + (rowHeightIndex + 1) + ":" + ConvertColNumber(Convert.ToInt32(rg[1])) + (rowHeightIndex + 1);
                    }
                    
                    rowHeightIndex++;
                    dataMatrix.Add(row);
                    // The group-title row gets height 15.
                    excelSheetObj.RowHeightList.Add(rowHeightIndex, 15);
                }

                row = new List<IOpenXmlExcelStyleAndData>();

                //add header sheet
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    col = data.Columns[i];
                    colStyleAndData = new ChartFormatedData();
                    // align stays empty, so GetAlignment yields left-aligned, wrapped header
                    // cells.
                    string align = "";
                    if (col != null)
                    {
                        colStyleAndData.CAlignment = new CellAlignment();
                        colStyleAndData.CAlignment.Align = GetAlignment(align);
                        colStyleAndData.CFont = new CellFont();
                        colStyleAndData.CFont.IsBold = true;
                        colStyleAndData.CFill = new CellFill();
                        colStyleAndData.CFill.FillColor = Color.Gray;
                        colStyleAndData.DataType = CellDataType.String;
                        colStyleAndData.FormatCode = "";
                    }
                    // DataColumn.Caption falls back to ColumnName when no caption was set.
                    colStyleAndData.Value = col.Caption;

                    row.Add(colStyleAndData);
                }
                rowHeightIndex++;
                // The header row gets height 18; data rows get no height entry.
                excelSheetObj.RowHeightList.Add(rowHeightIndex, 18);
                dataMatrix.Add(row);

                for (int r = 0; r <= data.Rows.Count - 1; r++)
                {
                    dr = data.Rows[r];
                    row = new List<IOpenXmlExcelStyleAndData>();

                    for (int c = 0; c < data.Columns.Count; c++)
                    {
                        col = data.Columns[c];
                        //convert data format
                        string format = "";
                        if (col != null)
                        {
                            // The column's "DataFormat" extended property supplies the format, and
                            // a null value there counts as no format.
                            if (col.ExtendedProperties != null && col.ExtendedProperties.ContainsKey("DataFormat"))
                            {
                                format = col.ExtendedProperties["DataFormat"] == null ? "" : col.ExtendedProperties["DataFormat"].ToString();
                            }
                        }

                        colStyleAndData = new ChartFormatedData();
                        CExcelCellValue ecv = null;
                        if (dr != null)
                        {
                            bool isProcessedSpecial = false;
                            // A cell may hold a CExcelCellValue wrapper; it is unwrapped so the
                            // inner value is formatted and typed, while ecv is kept for its
                            // background color.
                            object temp = dr[c];
                            if (temp is CExcelCellValue)
                            {
                                ecv = temp as CExcelCellValue;
                                temp = ecv.Value;
                            }
                            // When the special month format has already turned the value into
                            // formatted text, the column format is cleared so it is not applied
                            // again to a string.
                            colStyleAndData.Value = ConvertIvalidChars(ProcessSpecialFormat(temp, format, out isProcessedSpecial));
                            if (isProcessedSpecial)
                                format = "";
                        }
                        colStyleAndData.FormatCode = ProcessFormat(format);
                        // The cell type comes from the final value, so a converted month becomes a
                        // String cell; DBNull has its own TypeCode and also maps to String.
                        colStyleAndData.DataType = GetDataType(colStyleAndData.Value == null ? typeof(string) : colStyleAndData.Value.GetType());
                        string align = "";
                        if (col != null)
                        {
                            colStyleAndData.CAlignment = new CellAlignment();
                            colStyleAndData.CAlignment.Align = GetAlignment(align);
                        }
                        //good, bad color
                        if (ecv != null)
                        {
                            // A fill is added only when the wrapper carries a color, so cells
                            // without one keep the default background.
                            if (ecv.BackgroundColor != null)
                            {
                                colStyleAndData.CFill = new CellFill();
                                colStyleAndData.CFill.FillColor = ecv.BackgroundColor.Value;
                            }
                        }
                        row.Add(colStyleAndData);

                    }
                    dataMatrix.Add(row);

                }
                return excelSheetObj;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string ProcessFormat(string format, CellDataType cellDataType, object value)
        {
            string fRet = format;
            if (string.IsNullOrEmpty(fRet))
                return fRet;

            if (format.IndexOf("*") >= 0)
            {
                fRet = fRet.Replace("*", "\"*\"");
            }
            if (format.IndexOf("@") >= 0)
            {
                fRet = fRet.Replace("@", "\"@\"");
            }
            if (cellDataType == CellDataType.Integer)
            {
                if (Regex.IsMatch(fRet, "[.][#]+"))
                {
                    fRet = Regex.Replace(fRet, "[.][#]+", "");
                }
            }
            else if (cellDataType == CellDataType.Float)
            {
                try
                {
                    string f = string.Format(fRet, value);
                    if (f.IndexOf('.') < 0)
                    {
                        fRet = Regex.Replace(fRet, "[.][0#]*(.*)[}]", "$1}");
                    }
                }
                catch { }
            }
            return fRet;
        }


        /// <summary>
        /// Builds column letters by repeating one step per column, starting from an empty string.
        /// Traced: steps 1 to 26 give A to Z by incrementing the last letter; at step 27 the string
        /// "Z", with nothing before its Z run, becomes "AA"; step 52 gives "AZ", and at step 53 the
        /// letter before the Z run is incremented and the run reset, giving "BA". A count of zero
        /// or less returns an empty string.
        /// </summary>
        private string ConvertColNumber(int colnum)        
        {
            string pattern = "Z+";
            Regex r = new Regex(pattern);
            string r2 = "";
            MatchCollection mathcs = null;

            for (int i = 0; i < colnum; i++)
            {
                mathcs = r.Matches(r2);

                if (mathcs.Count > 0)
                {
                    string temp = r2.Substring(0, mathcs[0].Index);
                    if (string.IsNullOrEmpty(temp))
                    {
                        r2 = r2.Replace("Z", "A") + 'A';
                    }
                    else
                    {
                        char head = temp[temp.Length - 1];
                        head = Convert.ToChar(head + 1);
                        r2 = head + r2.Substring(mathcs[0].Index).Replace("Z", "A");
                    }
                    continue;
                }
                if (string.IsNullOrEmpty(r2))
                {
                    r2 = "A";
                }
                else
                {
                    char head = r2[r2.Length - 1];
                    head = Convert.ToChar(head + 1);
                    r2 = r2.Substring(0, r2.Length - 1) + head;
                }


            }



            return r2;
        }


        /// <summary>
        /// "center" or "right" match case-insensitively; anything else, including empty or null,
        /// gives left alignment. Every result wraps text.
        /// </summary>
        Alignment GetAlignment(string align)
        {
            Alignment alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Left, WrapText = true };
            if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
            }
            else if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Right, WrapText = true };
            }
            return alignment;
        }


        /// <summary>
        /// Signed and unsigned 16-, 32- and 64-bit integers map to Integer; float, double and
        /// decimal map to Float; DateTime maps to Date and bool maps to Bool. Every other TypeCode,
        /// including Byte, Char, DBNull and Object, stays String.
        /// </summary>
        CellDataType GetDataType(Type typ)
        {
            CellDataType t = CellDataType.String;
            TypeCode tc = Type.GetTypeCode(typ);
            switch (tc)
            {
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    t = CellDataType.Integer;
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    t = CellDataType.Float;
                    break;
                case TypeCode.DateTime:
                    t = CellDataType.Date;
                    break;
                case TypeCode.Boolean:
                    t = CellDataType.Bool;
                    break;
            }
            return t;
        }


        //special "{0:MMM-yyyy}" old type month, this change this month to date. then re-format to the right month
        //200906
        object ProcessSpecialFormat(object val, string format, out bool isProcessed)
        {
            // Only a string exactly six characters long, under a format equal to "{0:MMM-yyyy}"
            // once spaces are removed, is converted. The first four characters are the year and
            // the last two the month, so the string becomes the first day of that month, which is
            // then formatted as month and year under the current culture; isProcessed reports the
            // conversion to the caller.
            object fRet = val;
            isProcessed = false;
            if (val == null || string.IsNullOrEmpty(format.Trim()))
                return fRet;

            CellDataType dataType = GetDataType(fRet.GetType());
            if (dataType == CellDataType.String)
            {
                //process special
                if (string.Equals(format.Replace(" ", ""), "{0:MMM-yyyy}"))
                {
                    string s = fRet.ToString();
                    if (s.Length == 6)
                    {
                        try
                        {
                            // A month or year out of range, such as a month of "13", throws inside
                            // the try, which leaves the original string and isProcessed false.
                            fRet = new DateTime(Convert.ToInt32(s.Substring(0, 4)), Convert.ToInt32(s.Substring(4)), 1);
                            // The original format, spaces included, is used for the output text.
                            fRet = string.Format(format, fRet);
                            isProcessed = true;
                        }
                        catch { }
                    }
                }
            }
            return fRet;
        }

        /// <summary>
        /// Quotes literal "*" and "@" so Excel reads them as text rather than as its repeat-fill
        /// and text placeholders; for example "0.00*" becomes "0.00\"*\"". A null or empty format
        /// is returned unchanged.
        /// </summary>
        private string ProcessFormat(string format)
        {
            string fRet = format;
            if (string.IsNullOrEmpty(fRet))
                return fRet;

            if (format.IndexOf("*") >= 0)
            {
                fRet = fRet.Replace("*", "\"*\"");
            }
            if (format.IndexOf("@") >= 0)
            {
                fRet = fRet.Replace("@", "\"@\"");
            }
            if (format.IndexOf("\n") >= 0)
            {
                fRet = fRet.Replace("@", "\"@\"");
            }

            return fRet;
        }
    }

    /// <summary>
    /// ConvertToOpenXmlObject never sets CBorder, so the cells it builds carry no border style.
    /// </summary>
    public class CellBorder
    {
        public LeftBorder LeftBorder { get; set; }
        public RightBorder RightBorder { get; set; }
        public TopBorder TopBorder { get; set; }
        public BottomBorder BottomBorder { get; set; }
        public DiagonalBorder DialogalBorder { get; set; }
    }
    public class CellAlignment
    {
        public Alignment Align { get; set; }
    }

    public class CellFill
    {
        public System.Drawing.Color FillColor { get; set; }
    }

    public class CellFont
    {
        public string FontName { get; set; }
        /// <summary>
        /// The caption and title rows set FontSize to 14, and the header row sets IsBold.
        /// </summary>
        public DoubleValue FontSize { get; set; }
        public BooleanValue IsBold { get; set; }
        public Color ForeColor { get; set; }
    }


    /// <summary>
    /// WidthList is positional, one entry per column in order; RowHeightList is keyed by 1-based
    /// sheet row, and rows without a key get no explicit height here.
    /// </summary>
    public class COpenXmlExcelSheet
    {
        public List<List<IOpenXmlExcelStyleAndData>> DataMatrix { get; set; }

        private List<double> _WidthList = new List<double>();
        public List<double> WidthList
        {
            get
            {
                return _WidthList;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key; rowHeightIndex only increases before each Add,
        /// so each row number is added once.
        /// </summary>
        Dictionary<int, double> _RowHeightList = new Dictionary<int, double>();
        public Dictionary<int, double> RowHeightList
        {
            get
            {
                return _RowHeightList;
            }
        }
    }


    class CExcelCellData
    {
        public object Value { get; set; }
        public EnumValue<CellValues> DataType { get; set; }
        public CellFont CFont { get; set; }
        public UInt32Value NumberFormatId { get; set; }
        public BooleanValue ApplyNumberFormat { get; set; }
        public StringValue FormatCode { get; set; }
        public CellBorder CBorder { get; set; }
        public CellAlignment CAlignment { get; set; }
        public CellFill CFill { get; set; }

    }
    /// <summary>
    /// Each list is created with the instance and exposed by reference with no setter, so callers
    /// fill it in place.
    /// </summary>
    class CExcelSheet
    {
        private List<List<CExcelCellData>> _DataMatrix = new List<List<CExcelCellData>>();
        public List<List<CExcelCellData>> DataMatrix
        {
            get
            {
                return _DataMatrix;
            }
        }


        private List<string> _SharedStrings = new List<string>();
        public List<string> SharedStrings
        {
            get
            {
                return _SharedStrings;
            }
        }


        private List<string> _MergeCellReferenceList = new List<string>();
        public List<string> MergeCellReferenceList
        {
            get
            {
                return _MergeCellReferenceList;
            }
        }


        private List<DoubleValue> _WidthList = new List<DoubleValue>();
        public List<DoubleValue> WidthList
        {
            get
            {
                return _WidthList;
            }
        }

        Dictionary<int, DoubleValue> _RowHeightList = new Dictionary<int, DoubleValue>();
        public Dictionary<int, DoubleValue> RowHeightList
        {
            get
            {
                return _RowHeightList;
            }
        }
    }
    /// <summary>
    /// Placed in a DataTable cell in place of the raw value to color that cell; the export unwraps
    /// Value for formatting and typing, and uses BackgroundColor as the fill only when it has a
    /// value.
    /// </summary>
    public class CExcelCellValue
    {
        public object Value { get; set; }
        public Nullable<Color> BackgroundColor { get; set; }
    }
}
