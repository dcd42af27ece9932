/*
 * Reads .xlsx bytes into DataTables with the Open XML SDK, either for the named or first sheet or
 * for every sheet. In each sheet the first row found becomes the column headers and every later
 * row a data row. Cells are placed by the column letters in their reference, so cells left out of
 * the file leave gaps instead of shifting values. GetCellValue resolves shared strings,
 * GetColumnIndex turns references into zero-based indexes, and GetCellDataType picks each column's
 * type from its header cell. Failures are swallowed: the single-sheet load returns null and the
 * all-sheets load returns an empty array.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace FI.FIC
{
    public class ImportFromExcel
    {
        /// <summary>
        /// 读取第一个表格
        /// </summary>
        /// <param name="excelBytes"></param>
        /// <returns></returns>
        public DataTable LoadExcelData(byte[] excelBytes)
        {
            // An empty sheet name makes the overload below read the first sheet.
            return LoadExcelData(excelBytes, "");
        }

        /// <summary>
        /// 获取文本中所有sheet对应的数据表
        /// </summary>
        /// <param name="excelBytes">Excel文件</param>
        /// <returns></returns>
        public DataTable[] LoadAllExcelData(byte[] excelBytes)
        {
            // Returns one table per sheet, in workbook order. Any failure is swallowed: a bad
            // file or a bad sheet returns an empty array, never only the tables read so far.
            MemoryStream excelMemoryStream = null;
            List<DataTable> dts = new List<DataTable>();
            try
            {
                excelMemoryStream = new MemoryStream(excelBytes);
                using (var spreadSheetDocument = SpreadsheetDocument.Open(excelMemoryStream, false))
                {
                    // Null when the workbook has no shared-string part. GetCellValue only
                    // dereferences it for shared-string cells.
                    var shareStringTable = spreadSheetDocument.WorkbookPart.SharedStringTablePart;
                    foreach (var sheet in spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>())
                    {
                        if (sheet != null)
                        {
                            var worksheetPart = (spreadSheetDocument.WorkbookPart.GetPartById(sheet.Id) as WorksheetPart);
                            var sheetWorksheet = worksheetPart.Worksheet;
                            var rows = sheetWorksheet.Descendants<Row>();
                            // A sheet with no rows yields an empty table.
                            var headerRow = rows.FirstOrDefault();
                            var sheetTable = new DataTable(sheet.Name);
                            if (headerRow == null)
                            {
                                dts.Add(sheetTable);
                                continue;
                            }
                            //列
                            string cellValue = "";
                            foreach (Cell cell in headerRow)
                            {
                                // A blank header cell omitted from the file still takes its column.
                                while (sheetTable.Columns.Count < GetColumnIndex(cell, sheetTable.Columns.Count))
                                    sheetTable.Columns.Add();
                                // When the first header cell is C1, GetColumnIndex returns 2, so
                                // the loop above first adds two unnamed columns for A and B.
                                cellValue = GetCellValue(cell, shareStringTable);
                                // The column type comes from the header cell alone, so a header
                                // typed as a number makes a Decimal column for all the data below
                                // it. Two headers with the same text make Add throw
                                // DuplicateNameException, which fails the whole load.
                                sheetTable.Columns.Add(cellValue, GetCellDataType(cell));
                            }

                            //数据行
                            foreach (var itemRow in rows)
                            {
                                // Skips the row taken as the header, whatever its row number.
                                if (itemRow != headerRow)
                                {
                                    var row = sheetTable.NewRow();
                                    int i = 0;
                                    // Cells are placed by cell reference when present, else by
                                    // position; cells past the header columns are dropped.
                                    foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in itemRow)
                                    {
                                        // i carries over, so a cell without a reference takes the
                                        // position after the previous cell; after B2 (index 1), an
                                        // unreferenced cell goes to index 2.
                                        i = GetColumnIndex(cell, i);
                                        if (i < sheetTable.Columns.Count)
                                            row[i] = GetCellValue(cell, shareStringTable);
                                        i++;
                                    }
                                    sheetTable.Rows.Add(row);
                                }
                            }
                            dts.Add(sheetTable);
                        }
                    }
                }
            }
            catch
            {
                dts.Clear();
            }
            finally
            {
                // The document is already disposed by the using block; this closes the byte stream
                // under it.
                if (excelMemoryStream != null)
                    excelMemoryStream.Close();
            }
            return dts.ToArray();
        }
        /// <summary>
        /// 将excel文件读取到datatable中
        /// </summary>
        /// <param name="excelBytes">excel文件</param>
        /// <param name="sheetName">sheet名字，如果为空直接读取第一个</param>
        /// <returns></returns>
        public DataTable LoadExcelData(byte[] excelBytes, string sheetName)
        {
            MemoryStream excelMemoryStream = null;
            try
            {
                excelMemoryStream = new MemoryStream(excelBytes);
                using (var spreadSheetDocument = SpreadsheetDocument.Open(excelMemoryStream, false))
                {
                    Sheet currentSheet = null;
                    if (string.IsNullOrEmpty(sheetName))
                    {
                        //取第一个sheet
                        currentSheet = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault();
                    }
                    else
                    {
                        // First throws when no sheet has that exact, case-sensitive name, and the
                        // catch then makes the method return null.
                        currentSheet = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => (string)s.Name == sheetName).First();
                    }

                    if (currentSheet != null)
                    {
                        var worksheetPart = (spreadSheetDocument.WorkbookPart.GetPartById(currentSheet.Id) as WorksheetPart);
                        var sheetWorksheet = worksheetPart.Worksheet;
                        var shareStringTable = spreadSheetDocument.WorkbookPart.SharedStringTablePart;
                        var rows = sheetWorksheet.Descendants<Row>();
                        // First throws on a sheet with no rows, so an empty sheet returns null
                        // here, while LoadAllExcelData gives an empty table for it.
                        var headerRow = rows.First();
                        var sheetTable = new DataTable(currentSheet.Name);

                        //列
                        string cellValue = "";
                        foreach (Cell cell in headerRow)
                        {
                            while (sheetTable.Columns.Count < GetColumnIndex(cell, sheetTable.Columns.Count))
                                sheetTable.Columns.Add();
                            cellValue = GetCellValue(cell, shareStringTable);
                            sheetTable.Columns.Add(cellValue, GetCellDataType(cell));
                        }

                        //数据行
                        foreach (var itemRow in rows)
                        {
                            // Skips the row taken as the header, whatever its row number.
                            if (itemRow != headerRow)
                            {
                                var row = sheetTable.NewRow();
                                int i = 0;
                                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in itemRow)
                                {
                                    i = GetColumnIndex(cell, i);
                                    if (i < sheetTable.Columns.Count)
                                        row[i] = GetCellValue(cell, shareStringTable);
                                    i++;
                                }
                                sheetTable.Rows.Add(row);
                            }
                        }
                        return sheetTable;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (excelMemoryStream != null)
                    excelMemoryStream.Close();
            }
            // Reached after any exception or when the workbook has no sheets.
            return null;
        }


        /// <summary>
        /// A cell without child elements is empty and gives "". Otherwise the stored text is
        /// returned, except for shared-string cells, whose text is an index: "3" is replaced by the
        /// InnerText of the fourth shared-string item.
        /// </summary>
        private string GetCellValue(Cell cell, SharedStringTablePart stringTablePart)
        {
            if (cell.ChildElements.Count == 0)
                return "";

            string value = cell.CellValue.InnerText;
            if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                value = stringTablePart.SharedStringTable.ChildElements[int.Parse(value)].InnerText;
            return value;
        }
        /// <summary>
        /// Reads the leading letters of the reference as a base-26 number with A=1. "C5" gives 3
        /// and "AA10" gives 1*26+1 = 27, returned as 2 and 26. A missing reference, or one with no
        /// leading letters, returns fallback.
        /// </summary>
        private int GetColumnIndex(Cell cell, int fallback)
        {
            if (cell.CellReference == null || string.IsNullOrEmpty(cell.CellReference.Value))
                return fallback;
            int index = 0;
            foreach (char c in cell.CellReference.Value)
            {
                if (!char.IsLetter(c))
                    break;
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            return index > 0 ? index - 1 : fallback;
        }
        /// <summary>
        /// Only an explicit Date or Number type maps to DateTime or Decimal. Cells with no type
        /// attribute, which the spreadsheet format allows for numbers, give String.
        /// </summary>
        private Type GetCellDataType(Cell cell)
        {
            if (cell.DataType == null)
                return typeof(String);
            else if (cell.DataType == CellValues.Date)
                return typeof(DateTime);
            else if (cell.DataType == CellValues.Number)
                return typeof(Decimal);
            return typeof(String);
        }
    }
}
