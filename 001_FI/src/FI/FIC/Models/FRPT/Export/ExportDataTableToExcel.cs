/*
 * Builds an in-memory .xlsx workbook with a single worksheet using the OpenXML SDK.
 * ExportToExcelWithOpenXML creates the workbook parts and then appends rows in a fixed order. Each
 * row comes from CreateRow, which turns every value into a cell through CreateCell. Total rows add
 * up their data columns through ToDecimal. Rows get no RowIndex and cells no reference or style,
 * so the layout follows the append order. The returned stream stays open after the document is
 * disposed and belongs to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Models.FRPT.Export
{
    /// <summary>
    /// Writes a data table to an Excel workbook (OpenXml) with one sheet: the title lines, the
    /// subtitle lines, the property lines (each string array one row of cells), a header row of
    /// the column names, the data rows, and one total row per TotalRowInfo.
    /// </summary>
    public static class ExportDataTableToExcel
    {
        private const string SHEET_NAME = "Sheet1";

        /// <summary>
        /// The workbook, rewound for reading. Numbers and dates keep their type; other values are
        /// written as text. A total row shows its text in the TotalField column and the sums of
        /// its ValueFields columns.
        /// </summary>
        public static MemoryStream ExportToExcelWithOpenXML(DataTable dt, List<string> titles, List<string> subTitles, List<string[]> properties = null, bool landscapePrint = false, List<TotalRowInfo> totals = null)
        {
            MemoryStream stream = new MemoryStream();
            // Disposing the document at the end of the using block writes the package into the
            // stream, so the stream is rewound only after it.
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                Worksheet worksheet = new Worksheet(sheetData);
                if (landscapePrint)
                {
                    worksheet.Append(new PageSetup() { Orientation = OrientationValues.Landscape });
                }
                worksheetPart.Worksheet = worksheet;
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                // The sheet is tied to its worksheet part through the relationship id of that
                // part.
                sheets.Append(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = SHEET_NAME });

                // A null list counts as empty. Each title takes one row with a single text cell in
                // the first column.
                foreach (string title in titles ?? new List<string>())
                {
                    sheetData.Append(CreateRow(new object[] { title }));
                }
                foreach (string subTitle in subTitles ?? new List<string>())
                {
                    sheetData.Append(CreateRow(new object[] { subTitle }));
                }
                foreach (string[] property in properties ?? new List<string[]>())
                {
                    // Each array becomes one row with one text cell per string.
                    sheetData.Append(CreateRow(property.Cast<object>()));
                }

                // Without a table no header, data or total rows are written, even when totals are
                // given.
                if (dt != null)
                {
                    sheetData.Append(CreateRow(dt.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName)));
                    foreach (DataRow row in dt.Rows)
                    {
                        sheetData.Append(CreateRow(row.ItemArray));
                    }
                    foreach (TotalRowInfo total in totals ?? new List<TotalRowInfo>())
                    {
                        // The array has one slot per column. Slots left null become empty cells,
                        // so the total row lines up under the header.
                        object[] values = new object[dt.Columns.Count];
                        // A missing or unknown TotalField gives a row with no label.
                        // TotalDisplayText wins over TotalText when it is set.
                        int textIndex = string.IsNullOrEmpty(total.TotalField) ? -1 : dt.Columns.IndexOf(total.TotalField);
                        if (textIndex >= 0)
                        {
                            values[textIndex] = string.IsNullOrEmpty(total.TotalDisplayText) ? total.TotalText : total.TotalDisplayText;
                        }
                        foreach (string field in total.ValueFields ?? new List<string>())
                        {
                            // Unknown value fields are skipped. A value field equal to TotalField
                            // overwrites the label, because the sums are written after it.
                            int index = dt.Columns.IndexOf(field);
                            if (index >= 0)
                            {
                                // Every data row is summed. For example, the values 10, DBNull and
                                // "abc" give 10, because null and unparsable values count as 0.
                                // The decimal result is written as a number cell.
                                values[index] = dt.Rows.Cast<DataRow>().Sum(r => ToDecimal(r[index]));
                            }
                        }
                        sheetData.Append(CreateRow(values));
                    }
                }
                workbookPart.Workbook.Save();
            }
            stream.Position = 0;
            return stream;
        }

        private static Row CreateRow(IEnumerable<object> values)
        {
            Row row = new Row();
            foreach (object value in values)
            {
                row.Append(CreateCell(value));
            }
            return row;
        }

        private static Cell CreateCell(object value)
        {
            // An empty cell still takes its place, so the later values stay in their columns.
            if (value == null || Convert.IsDBNull(value))
            {
                return new Cell();
            }
            if (value is DateTime)
            {
                // The date is stored as its OLE Automation serial number. No date format is
                // applied, so Excel shows it as a plain number.
                return new Cell() { CellValue = new CellValue(((DateTime)value).ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture)), DataType = CellValues.Number };
            }
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong
                || value is float || value is double || value is decimal)
            {
                // The invariant culture keeps "." as the decimal separator whatever the server
                // culture is. For example, 1234.5m is written as "1234.5".
                return new Cell() { CellValue = new CellValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)), DataType = CellValues.Number };
            }
            // Everything else, including bools, goes in as an inline string through ToString, so
            // no shared string table is needed.
            return new Cell() { InlineString = new InlineString(new Text(value.ToString())), DataType = CellValues.InlineString };
        }

        private static decimal ToDecimal(object value)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                return 0m;
            }
            decimal d;
            // NumberStyles.Any accepts separators, parentheses and exponents, so "1,234.50" gives
            // 1234.50 and "(5)" gives -5. A double such as 1E+30 is outside decimal range, so the
            // parse fails and the value counts as 0.
            return decimal.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0m;
        }
    }
}
