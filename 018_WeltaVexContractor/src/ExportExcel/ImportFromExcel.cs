/*
 * Turns the bytes of an .xlsx workbook into DataTables with the Open XML SDK, reading from an
 * in-memory stream opened read-only. One header row supplies the column names, and each column's
 * Caption holds that header cell's column letter, so later cells can be matched to columns by
 * letter rather than by position. GetCellValue resolves shared-string indexes and, when a style
 * part is passed, rewrites numbers in date formats as dates; GetCellDataType picks each column's
 * type from its header cell. The Open XML readers catch every failure and return null or an empty
 * array instead of throwing.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WeltaVex.Contractor.ExportExcel
{
    public class ImportFromExcel
    {

        /// <summary>
        /// Takes the bytes of an Excel file and parses the first sheet into a DataTable
        /// </summary>
        /// <param name="excelBytes">Excel File Bytes</param>
        [Obsolete]
        public DataTable LoadExcelData(byte[] excelBytes, int headerrowindex = 1)
        {
            // Passes an empty sheet name, which makes the three-argument overload read the first
            // sheet; headerrowindex 1 means the first stored row is the header.
            return LoadExcelData(excelBytes, "", headerrowindex);
        }


        /// <summary>
        /// Returns one DataTable per sheet, in workbook order, each named after its sheet; the first
        /// stored row is always taken as the header.
        /// </summary>
        public DataTable[] LoadAllExcelData(byte[] excelBytes)
        {

            MemoryStream memoryStream = null;
            // Tables are collected here and handed back as an array only after every sheet has
            // been read.
            List<DataTable> returnTable = new List<DataTable>();
            // Any failure in any sheet ends the whole read, and no table is returned.
            try
            {
                memoryStream = new MemoryStream(excelBytes);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(memoryStream, false))
                {
                    var sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();
                    foreach (var sheet in sheets)
                    {
                        if (sheet != null)
                        {
                            // A sheet entry in the workbook holds only a relationship id; the
                            // worksheet content lives in the part that id points to.
                            WorksheetPart wsp = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);

                            Worksheet workSheet = wsp.Worksheet;
                            SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
                            IEnumerable<Row> rows = workSheet.Descendants<Row>();

                            // Create the header row in our datatable; a sheet with no rows yields an empty table.
                            Row headerRow = rows.FirstOrDefault();
                            // Columns.Add throws on a duplicate header text, which drops every
                            // sheet.
                            DataTable dataTable = new DataTable(sheet.Name);
                            if (headerRow == null)
                            {
                                returnTable.Add(dataTable);
                                continue;
                            }
                            string cellValue = "";
                            foreach (Cell cell in headerRow)
                            {
                                cellValue = GetCellValue(cell, stringTablePart);
                                // An empty header text gets an automatic column name from
                                // DataTable, such as Column1, Column2 and so on.
                                dataTable.Columns.Add(cellValue, GetCellDataType(cell));
                                if (cell.CellReference != null)
                                {
                                    // Strips the row digits from the reference, so header cell
                                    // "AB1" stores "AB"; data cells are later matched against this
                                    // letter.
                                    dataTable.Columns[dataTable.Columns.Count - 1].Caption = Regex.Replace(cell.CellReference.Value, @"\d", "");
                                }
                            }
                            // Computed once per sheet: if any header cell carries a reference,
                            // every data cell that has one is placed by its letter.
                            bool headerHasRefs = headerRow.Elements<Cell>().Any(c => c.CellReference != null);

                            foreach (Row row in rows)
                            {
                                // Skips the row taken as the header, whatever its row number.
                                if (row == headerRow)
                                {
                                    continue;
                                }
                                DataRow dataRow = dataTable.NewRow();
                                int i = 0;
                                // Cells are placed by column letter when the header has cell
                                // references, otherwise by position; cells with no column are dropped.
                                foreach (Cell cell in row)
                                {
                                    int target = i;
                                    if (headerHasRefs && cell.CellReference != null)
                                    {
                                        string colStr = Regex.Replace(cell.CellReference.Value, @"\d", "");
                                        target = -1;
                                        for (int c = 0; c < dataTable.Columns.Count; c++)
                                        {
                                            if (dataTable.Columns[c].Caption == colStr) { target = c; break; }
                                        }
                                    }
                                    // target stays -1 when the letter matches no header column,
                                    // and a positional index past the last column is also skipped,
                                    // so such cells are lost instead of throwing. Example: header
                                    // cells A1 and C1 give captions A and C; cell C7 lands in
                                    // column 1 and D7 is dropped.
                                    if (target >= 0 && target < dataTable.Columns.Count)
                                    {
                                        dataRow[target] = GetCellValue(cell, stringTablePart);
                                    }
                                    // i counts every cell, matched by letter or not, so a cell
                                    // without a reference falls into the column at its position in
                                    // the row.
                                    i++;
                                }
                                dataTable.Rows.Add(dataRow);
                            }
                            returnTable.Add(dataTable);
                        }
                    }
                }
            }
            catch
            {
                returnTable.Clear();
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }

            // An unreadable file or sheet gives an empty array, not null.
            return returnTable.ToArray();

        }

        public DataTable LoadExcelDataByClient(byte[] excelBytes)
        {
            // Delegates to the external client's GetTables and keeps only its first table; when no
            // table comes back the result is null.
            var dataTables = Zenlanix.ExcelClient.GetTables(excelBytes, true, true);
            if (dataTables != null && dataTables.Length > 0) {
                return dataTables[0];
            }
            return null;


        }
        /// <summary>
        /// Takes the bytes of an Excel file and parses the named sheet (or the first sheet) into a DataTable
        /// </summary>
        /// <param name="excelBytes">Excel File Bytes</param>
        /// <param name="sheetName">Excel Sheet Name to parse</param>
        public DataTable LoadExcelData(byte[] excelBytes, string sheetName, int headerrowindex)
        {
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream(excelBytes);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(memoryStream, false))
                {
                    Sheet sheet = null;
                    if (string.IsNullOrEmpty(sheetName))
                        sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault();
                    else
                        sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetName).First();

                    if (sheet != null)
                    {
                        WorksheetPart wsp = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);

                        //load workbook styles
                        WorkbookStylesPart stylepart = document.WorkbookPart.GetPartsOfType<WorkbookStylesPart>().FirstOrDefault();

                        Worksheet workSheet = wsp.Worksheet;
                        SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
                        IEnumerable<Row> rows = workSheet.Descendants<Row>();

                        // Create the header row in our datatable
                        Row HRow = rows.ElementAt(headerrowindex - 1);

                        DataTable dataTable = new DataTable(sheet.Name);
                        string cellValue = "";
                        foreach (Cell cell in HRow)
                        {
                            cellValue = GetCellValue(cell, stringTablePart);
                            dataTable.Columns.Add(cellValue, GetCellDataType(cell));

                            if (cell.CellReference != null)
                            {
                                string colStr = Regex.Replace(cell.CellReference.Value, @"\d", "");
                                dataTable.Columns[dataTable.Columns.Count - 1].Caption = colStr;
                            }
                        }

                        foreach (Row row in rows)
                        {
                            // Rows are skipped by their spreadsheet row number, not their
                            // position: with headerrowindex 2, rows 1 and 2 are skipped and row 3
                            // becomes the first data row.
                            if (row.RowIndex <= headerrowindex)
                            {
                                continue;
                            }
                            DataRow dataRow = dataTable.NewRow();
                            int i = 0;
                            foreach (Cell cell in row)
                            {
                                if (cell.CellReference != null)
                                {
                                    string colStr = Regex.Replace(cell.CellReference.Value, @"\d", "");

                                    // Searches all header columns, so a row with gaps still
                                    // lands each cell under its own column letter; a letter with
                                    // no header column is dropped.
                                    int nextindex = 0;
                                    while (nextindex < dataTable.Columns.Count && dataTable.Columns[nextindex].Caption != colStr)
                                    {
                                        nextindex++;
                                    }
                                    if (nextindex < dataTable.Columns.Count && dataTable.Columns[nextindex].Caption == colStr)
                                    {
                                        dataRow[nextindex] = GetCellValue(cell, stringTablePart, stylepart);
                                    }
                                }
                                else
                                {
                                    // A cell without a reference goes to the column at its
                                    // position; a row with more such cells than header columns
                                    // throws, and the method then returns null.
                                    dataRow[i] = GetCellValue(cell, stringTablePart, stylepart);
                                }
                                i++;
                            }
                            dataTable.Rows.Add(dataRow);
                        }
                        return dataTable;
                    }

                }

            }
            catch (Exception ex2)
            {

            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }
            // Reached when the workbook has no sheet or when any step above threw.
            return null;


        }

        // For shared strings  
        private string GetCellValue(Cell cell, SharedStringTablePart stringTablePart, WorkbookStylesPart stylepart = null)
        {

            // A cell with no child elements holds no value, so an empty cell yields an empty
            // string.
            if (cell.ChildElements.Count == 0)
                return "";

            //get cell value
            string value = cell.CellValue.InnerText;

            //Look up real value from shared string table
            if (cell.DataType != null && cell.DataType == CellValues.SharedString)
            {
                // For a shared string the stored text is an index into the workbook's shared
                // string table, so index 3 returns the text of its fourth entry; such values are
                // returned without any number or date formatting.
                value = stringTablePart.SharedStringTable.ChildElements[Int32.Parse(value)].InnerText;

                return value;
            }

            // Only styled cells are reformatted, since style 0 is the default, and only when a
            // style part was passed in.
            if (cell.StyleIndex!=null && cell.StyleIndex>0 && stylepart != null)
            {
                // Any failure in the style lookup, such as a StyleIndex past the end of the cell
                // formats, leaves the number as re-rendered below.
                try
                {

                    double vdate = 0;
                    // Parses with the invariant culture because the file stores numbers with a
                    // dot, but writes back with the current culture: "2.50" becomes "2.5", or
                    // "2,5" under a culture whose decimal separator is a comma.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out vdate))
                    {
                        value = vdate.ToString();
                        var fmt = stylepart.Stylesheet.CellFormats.ElementAt((int)cell.StyleIndex.Value) as CellFormat;
                        // Number format ids 14 to 22 are Excel's built-in date and time formats;
                        // their serial number is turned into a date written as month/day/year, and
                        // any time of day is dropped.
                        if (fmt.NumberFormatId >= 14 && fmt.NumberFormatId <= 22)
                        {
                            value = DateTime.FromOADate(vdate).ToString("M/d/yyyy");
                        }
                    }
                }
                catch
                {

                }
            }
            
            return value;
        }

        /// <summary>
        /// Derive the Cell DataType base on Cell type defined in Excel sheet
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private Type GetCellDataType(Cell cell)
        {
            Type DataType = null;

            // A cell with no type attribute gives a string column, so header cells stored as plain
            // numbers still give string columns.
            if (cell.DataType == null)
            {
                DataType = typeof(String);
                return DataType;
            }

            // Only the explicit Date and Number types get non-string columns; shared strings,
            // booleans and all other types fall through to string.
            if (cell.DataType == CellValues.Date)
            {
                DataType = typeof(DateTime);
            }
            else if (cell.DataType == CellValues.Number)
            {
                DataType = typeof(decimal);
            }
            else
            {
                DataType = typeof(String);
            }

            return DataType;
        }
        /// <summary>
        /// Reads the header texts of the first sheet; headerrowindex 1 is the first stored row.
        /// </summary>
        public string[] LoadExcelColumnHead(byte[] excelBytes, int headerrowindex = 1)
        {
            return LoadExcelColumnHead(excelBytes, "", headerrowindex);
        }

        /// <summary>
        /// Takes the bytes of an Excel file and reads the header row of the named sheet (or the first sheet)
        /// </summary>
        /// <param name="excelBytes">Excel File Bytes</param>
        /// <param name="sheetName">Excel Sheet Name to parse</param>
        public string[] LoadExcelColumnHead(byte[] excelBytes, string sheetName, int headerrowindex)
        {
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream(excelBytes);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(memoryStream, false))
                {
                    Sheet sheet = null;
                    if (string.IsNullOrEmpty(sheetName))
                        sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault();
                    else
                        sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetName).First();

                    if (sheet != null)
                    {
                        WorksheetPart wsp = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                        Worksheet workSheet = wsp.Worksheet;
                        SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
                        IEnumerable<Row> rows = workSheet.Descendants<Row>();

                        // Create the header row in our datatable
                        Row HRow = rows.ElementAt(headerrowindex - 1);
                        List<string> columnx = new List<string>();
                        string cellValue = "";
                        foreach (Cell cell in HRow)
                        {
                            cellValue = "";
                            cellValue = GetCellValue(cell, stringTablePart);
                            // Empty header cells are kept as empty strings, so the array lines up,
                            // position by position, with the header row's stored cells.
                            columnx.Add(cellValue);

                        }
                        return columnx.ToArray();

                    }

                }

            }
            catch (Exception ex2)
            {

            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }
            // Reached when the workbook has no sheet or when any step above threw, including a
            // sheet name that matches no sheet.
            return null;
        }
    }
}
