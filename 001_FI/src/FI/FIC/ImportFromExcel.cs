using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace FI.FIC
{
    /// <summary>
    /// Reads .xlsx bytes through OpenXml. The first row of a sheet supplies the column names and
    /// later rows become data rows.
    /// </summary>
    public class ImportFromExcel
    {
        /// <summary>
        /// 读取第一个表格
        /// </summary>
        /// <param name="excelBytes"></param>
        /// <returns></returns>
        public DataTable LoadExcelData(byte[] excelBytes)
        {
            return LoadExcelData(excelBytes, "");
        }

        /// <summary>
        /// 获取文本中所有sheet对应的数据表
        /// </summary>
        /// <param name="excelBytes">Excel文件</param>
        /// <returns></returns>
        public DataTable[] LoadAllExcelData(byte[] excelBytes)
        {
            // Returns one table per sheet, in workbook order. Any failure is swallowed, so a bad
            // file or a bad sheet ends the loop and returns only the tables read so far, possibly
            // an empty array.
            MemoryStream excelMemoryStream = null;
            List<DataTable> dts = new List<DataTable>();
            try
            {
                excelMemoryStream = new MemoryStream(excelBytes);
                using (var spreadSheetDocument = SpreadsheetDocument.Open(excelMemoryStream, false))
                {
                    var shareStringTable = spreadSheetDocument.WorkbookPart.SharedStringTablePart;
                    foreach (var sheet in spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>())
                    {
                        if (sheet != null)
                        {
                            var worksheetPart = (spreadSheetDocument.WorkbookPart.GetPartById(sheet.Id) as WorksheetPart);
                            var sheetWorksheet = worksheetPart.Worksheet;
                            var rows = sheetWorksheet.Descendants<Row>();
                            // First() throws on a sheet with no rows. The catch then stops
                            // processing of all remaining sheets.
                            var headerRow = rows.First();
                            var sheetTable = new DataTable(sheet.Name);
                            //列
                            string cellValue = "";
                            foreach (Cell cell in headerRow)
                            {
                                cellValue = GetCellValue(cell, shareStringTable);
                                // Column type comes from the header cell's DataType, but every
                                // value written below is a string, so DataTable must convert it.
                                // Duplicate header texts make Columns.Add throw.
                                sheetTable.Columns.Add(cellValue, GetCellDataType(cell));
                            }

                            //数据行
                            foreach (var itemRow in rows)
                            {
                                // Skips the row whose RowIndex is 1, which assumes the header sits
                                // on sheet row 1. A header on another row would also be read as
                                // data.
                                if (itemRow.RowIndex != 1)
                                {
                                    var row = sheetTable.NewRow();
                                    int i = 0;
                                    // Cells are placed by position, not by cell reference. A
                                    // sparse row with an empty cell omitted shifts later values
                                    // left. A row with more cells than header columns throws and
                                    // aborts the load.
                                    foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in itemRow)
                                    {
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
            }
            finally
            {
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
                        // First() throws when no sheet has this name. The catch turns that into a
                        // null result. Name matching is case-sensitive.
                        currentSheet = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => (string)s.Name == sheetName).First();
                    }

                    if (currentSheet != null)
                    {
                        var worksheetPart = (spreadSheetDocument.WorkbookPart.GetPartById(currentSheet.Id) as WorksheetPart);
                        var sheetWorksheet = worksheetPart.Worksheet;
                        var shareStringTable = spreadSheetDocument.WorkbookPart.SharedStringTablePart;
                        var rows = sheetWorksheet.Descendants<Row>();
                        var headerRow = rows.First();
                        var sheetTable = new DataTable(currentSheet.Name);

                        //列
                        string cellValue = "";
                        foreach (Cell cell in headerRow)
                        {
                            cellValue = GetCellValue(cell, shareStringTable);
                            sheetTable.Columns.Add(cellValue, GetCellDataType(cell));
                        }

                        //数据行
                        foreach (var itemRow in rows)
                        {
                            if (itemRow.RowIndex != 1)
                            {
                                var row = sheetTable.NewRow();
                                int i = 0;
                                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in itemRow)
                                {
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
            return null;
        }


        /// <summary>
        /// A cell with no child elements reads as an empty string. For shared strings, the stored
        /// number is an index into the shared string table. For example, "3" returns the text of
        /// the fourth entry.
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
        /// Only Date and Number map to non-string types. Cells without a DataType, which Excel uses
        /// for plain numbers, become string columns.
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
