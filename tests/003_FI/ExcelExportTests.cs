/*
 * Builds workbooks from grid results with WeltaRelor.ConvertToExcel and opens the returned bytes
 * with the Open XML SDK to check the layout, cell types and styles. The first test walks the
 * shared export test data through the sheet list, rows, merged ranges, shared strings and the
 * stylesheet. The second builds a message grid with a date column and a missing cell. The private
 * helpers at the end resolve a cell's StyleIndex to its CellFormat and from there to a font, a
 * fill or a custom number format code, so every style assertion goes through that index chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Export;
using Xunit;

namespace Tests.FIExport
{
    /// <summary>WeltaRelor.ConvertToExcel: a grid result becomes an .xlsx workbook, read back here with Open XML.</summary>
    public class ExcelExportTests
    {
        [Fact]
        public void GridExportsToWorkbookWithTypedStyledCells()
        {
            // The first argument is an empty languages dictionary; the shared field list and
            // header captions choose and caption the exported columns.
            var export = new WeltaRelor(new Dictionary<string, string>(), ExportTestData.Fields, ExportTestData.Headers);
            byte[] xlsx = export.ConvertToExcel(ExportTestData.Grid());

            // The workbook is opened read-only (false) straight from memory, because the
            // assertions only read it.
            using (var doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                WorkbookPart book = doc.WorkbookPart;
                Assert.Equal("Sheet1", book.Workbook.Descendants<Sheet>().Single().Name.Value);
                Worksheet sheet = book.WorksheetParts.Single().Worksheet;
                Stylesheet styles = book.WorkbookStylesPart.Stylesheet;
                // Text cells hold an index into the shared string table, so the items are
                // flattened to plain text once and then looked up by parsing a cell's CellValue as
                // an int.
                string[] shared = book.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToArray();
                List<Row> rows = sheet.Descendants<Row>().ToList();

                // title row merged over the three columns, then a blank merged row, the header row and the data rows
                Assert.Equal(2 + 1 + 3, rows.Count);
                // Both merged ranges span A to C, one column per exported field, and they are
                // compared in document order.
                Assert.Equal(new[] { "A1:C1", "A2:C2" }, sheet.Descendants<MergeCell>().Select(m => m.Reference.Value));
                Cell title = rows[0].Elements<Cell>().Single();
                // The title is stored once as a shared string, so its cell value is an index
                // rather than the text.
                Assert.Equal("Fleet Costs", shared[int.Parse(title.CellValue.Text)]);
                // The font is reached through the cell's format: StyleIndex, then FontId, then the
                // Fonts list.
                Assert.Equal(14, Font(styles, title).FontSize.Val.Value);
                Assert.Equal(23, rows[0].Height.Value);

                Cell[] header = rows[2].Elements<Cell>().ToArray();
                // The header captions must appear in the same order as ExportTestData.Headers,
                // each read back through the shared string table.
                Assert.Equal(ExportTestData.Headers, header.Select(c => shared[int.Parse(c.CellValue.Text)]));
                Assert.All(header, c => Assert.NotNull(Font(styles, c).Bold));
                // The fill colour is read from the pattern fill's foreground RGB hex value.
                Assert.All(header, c => Assert.Equal("C4C4C5", Fill(styles, c).PatternFill.ForegroundColor.Rgb.Value));
                // Only the second header cell is checked for right alignment, because that column
                // holds the number in the data rows.
                Assert.Equal(HorizontalAlignmentValues.Right, Format(styles, header[1]).Alignment.Horizontal.Value);

                Cell[] first = rows[3].Elements<Cell>().ToArray();
                // text: a shared string shown with the text format (49)
                Assert.Equal(CellValues.SharedString, first[0].DataType.Value);
                Assert.Equal("Excavator 12", shared[int.Parse(first[0].CellValue.Text)]);
                // 49 is a built-in format id, so it has no entry in NumberingFormats, and
                // NumberFormatCode must not be called for this cell.
                Assert.Equal(49u, Format(styles, first[0]).NumberFormatId.Value);
                // number: the value itself with the column's format turned into an Excel code
                Assert.Equal(CellValues.Number, first[1].DataType.Value);
                Assert.Equal("1234.5", first[1].CellValue.Text);
                // The code is compared together with the quote characters it is stored with.
                Assert.Equal("\"\"#,##0.00\"\"", NumberFormatCode(styles, first[1]));
                Assert.Equal(HorizontalAlignmentValues.Right, Format(styles, first[1]).Alignment.Horizontal.Value);
                // date: an OLE serial day number shown with the converted date format
                Assert.Equal(CellValues.Number, first[2].DataType.Value);
                // The serial is a whole number, so no time-of-day fraction was written for this
                // cell.
                Assert.Equal("45352", first[2].CellValue.Text);
                Assert.Equal("\"\"yyyy-MM-dd\"\"", NumberFormatCode(styles, first[2]));
                // The third data row's amount is written as the raw value with a dot and no
                // thousands separator.
                Assert.Equal("20500.25", rows[5].Elements<Cell>().ElementAt(1).CellValue.Text);
                // each custom number format has an id of its own
                uint[] formatIds = styles.NumberingFormats.Elements<NumberingFormat>().Select(f => f.NumberFormatId.Value).ToArray();
                // A duplicate id would make the Single lookup in NumberFormatCode throw, or would
                // point two columns at one code.
                Assert.Equal(formatIds.Length, formatIds.Distinct().Count());

                Column[] columns = sheet.Descendants<Column>().ToArray();
                // The check uses six decimal places: 120 × 0.16933333333333334 ≈ 20.32.
                Assert.Equal(120 * 0.16933333333333334, columns[0].Width.Value, 6);
            }
        }

        [Fact]
        public void MessageGridExportsCreateTimeAsMinutesThenSeconds_AndAnEmptyDateCellAsBlank()
        {
            // Every key maps to itself, so any caption looked up here comes back unchanged.
            var languages = new Dictionary<string, string> { { "Pin", "Pin" }, { "Create Time", "Create Time" }, { "Message Content", "Message Content" } };
            // Only CreateTime and Content are requested in the export below, so the lock column is
            // left out of the sheet.
            var grid = new GridResult
            {
                ClassIID = "DD84F196-0028-4E38-A36D-27C214F65C53",
                Name = "Messages",
                Columns = new[]
                {
                    new ChartGridColumn { FieldName = "lock", Caption = "lock", Visible = true, Width = 50 },
                    new ChartGridColumn { FieldName = "CreateTime", Caption = "CreateTime", Visible = true, Width = 100, DBDataType = DBDataType.Date },
                    new ChartGridColumn { FieldName = "Content", Caption = "Content", Visible = true, Width = 200 },
                },
                Rows = new[]
                {
                    new ChartGridRow { Values = new[] { new DisplayData { Value = "1" }, new DisplayData { Value = "2024-03-01 10:20:30", DisplayValue = "2024-03-01 10:20:30" }, new DisplayData { Value = "Hello" } } },
                    new ChartGridRow { Values = new[] { new DisplayData { Value = "0" }, null, new DisplayData { Value = "No time" } } },
                },
            };
            // The order of the field list sets the column order, so Created lands in column A and
            // Message in column B.
            byte[] xlsx = new WeltaRelor(languages, new[] { "CreateTime", "Content" }, new[] { "Created", "Message" }).ConvertToExcel(grid);

            using (var doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                WorkbookPart book = doc.WorkbookPart;
                Stylesheet styles = book.WorkbookStylesPart.Stylesheet;
                List<Row> rows = book.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
                // Title, blank row and header, followed by the two data rows.
                Assert.Equal(2 + 1 + 2, rows.Count);
                Cell created = rows[3].Elements<Cell>().First();
                // The date keeps its time as the fraction of the OLE serial, and the expected text
                // comes from the same default double formatting.
                Assert.Equal(new DateTime(2024, 3, 1, 10, 20, 30).ToOADate().ToString(), created.CellValue.Text);
                Assert.Equal("\"\"MM/dd/yyyy HH:mm:ss\"\"", NumberFormatCode(styles, created));
                string[] shared = book.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToArray();
                // The date cell of the second row is null, yet the content is the second cell, so
                // the blank date cell is still written and keeps its column position.
                Assert.Equal("No time", shared[int.Parse(rows[4].Elements<Cell>().ElementAt(1).CellValue.Text)]);
            }
        }

        /// <summary>
        /// Cell formats form a positional list and StyleIndex is the zero-based position in it; a
        /// cell without a StyleIndex makes this throw.
        /// </summary>
        private static CellFormat Format(Stylesheet styles, Cell cell)
        {
            return styles.CellFormats.Elements<CellFormat>().ElementAt((int)cell.StyleIndex.Value);
        }

        private static Font Font(Stylesheet styles, Cell cell)
        {
            // The chain runs cell, then StyleIndex, then CellFormat, then FontId, then the font at
            // that position.
            return styles.Fonts.Elements<Font>().ElementAt((int)Format(styles, cell).FontId.Value);
        }

        private static Fill Fill(Stylesheet styles, Cell cell)
        {
            // This is the same chain as Font, but it follows FillId into the Fills list.
            return styles.Fills.Elements<Fill>().ElementAt((int)Format(styles, cell).FillId.Value);
        }

        private static string NumberFormatCode(Stylesheet styles, Cell cell)
        {
            // Only custom formats are listed in NumberingFormats, so a built-in id such as 49
            // finds no match and Single throws.
            uint id = Format(styles, cell).NumberFormatId.Value;
            return styles.NumberingFormats.Elements<NumberingFormat>().Single(f => f.NumberFormatId.Value == id).FormatCode.Value;
        }
    }
}
