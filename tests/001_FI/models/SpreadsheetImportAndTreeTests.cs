/*
 * Tests importing spreadsheets into DataTables, plus a few tree, chart and report helpers.
 * Workbook builds an .xlsx in memory with the Open XML SDK, writing each cell as a string with an
 * explicit reference, so a test can leave cells or rows out of the file the way spreadsheet
 * programs do. ImportFromExcel then reads the workbook, taking the header row as column names.
 * Other tests parse an XML Spreadsheet document, call ChartOperation's drill-down URL building
 * through a subclass, load a DLTreeNode tree from a table, and ask a BusinessLineReportInfo about
 * cells that do not exist.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models.Chart;
using FI.FIC.Models.FRPT;
using FI.FIC.Models.FRPT.Budget;
using Xunit;

namespace Tests.FIModels
{
    public class SpreadsheetImportAndTreeTests
    {
        // An .xlsx whose sheets are given as rows of (cell reference, text); a sheet with no rows is empty.
        static byte[] Workbook(params (string name, (string r, string v)[][] rows)[] sheets) => Workbook(1, sheets);

        // The same, with each sheet's first row at the row number given (rows above it left out of the file, as blank rows are).
        static byte[] Workbook(uint firstRow, params (string name, (string r, string v)[][] rows)[] sheets)
        {
            // The stream is read only after the using block, because disposing the document is
            // what writes the package into it.
            var ms = new MemoryStream();
            using (var doc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets());
                // SheetId counts up from 1 in the order the sheets are given.
                uint id = 1;
                foreach (var sheet in sheets)
                {
                    var part = wb.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    // Rows get consecutive indexes from firstRow; with firstRow 2 the header sits
                    // in row 2 and row 1 is absent from the file.
                    uint rowIndex = firstRow;
                    foreach (var cells in sheet.rows)
                    {
                        var row = new Row { RowIndex = rowIndex++ };
                        foreach (var c in cells)
                            row.Append(new Cell { CellReference = c.r, DataType = CellValues.String, CellValue = new CellValue(c.v) });
                        data.Append(row);
                    }
                    part.Worksheet = new Worksheet(data);
                    // Sheets are appended in argument order, which is the order LoadAllExcelData
                    // is expected to return them.
                    wb.Workbook.Sheets.Append(new Sheet { Id = wb.GetIdOfPart(part), SheetId = id++, Name = sheet.name });
                }
            }
            return ms.ToArray();
        }

        /// <summary>
        /// A header row and one data row with no B2 cell.
        /// </summary>
        static readonly (string, string)[][] LookupRows =
        {
            new[] { ("A1", "ID"), ("B1", "Description"), ("C1", "ParentID") },
            new[] { ("A2", "7"), ("C2", "P1") },   // blank Description cell is left out of the file
        };

        [Fact]
        public void ExcelRowWithOmittedBlankCellKeepsLaterValuesInTheirColumns()
        {
            // P1 is the second cell in its row; it must still land under ParentID because of its
            // reference C2, leaving Description null.
            DataTable dt = new ImportFromExcel().LoadExcelData(Workbook(("Lookup", LookupRows)));
            Assert.Equal("7", dt.Rows[0]["ID"]);
            Assert.Equal("P1", dt.Rows[0]["ParentID"]);
            Assert.True(dt.Rows[0].IsNull("Description"));
        }

        [Fact]
        public void ExcelSheetStartingBelowRowOneReadsItsHeaderOnlyAsColumns()
        {
            // Starting at row 2, the header still gives the column names and exactly one data row
            // follows.
            DataTable dt = new ImportFromExcel().LoadExcelData(Workbook(2, ("Lookup", LookupRows)));
            Assert.Equal("7", Assert.Single(dt.Rows.Cast<DataRow>())["ID"]);
        }

        [Fact]
        public void ExcelEmptySheetDoesNotDropTheFollowingSheets()
        {
            // The empty first sheet still comes back as a table named Sheet1, and the Lookup sheet
            // after it is read in full.
            DataTable[] tables = new ImportFromExcel().LoadAllExcelData(Workbook(("Sheet1", new (string, string)[0][]), ("Lookup", LookupRows)));
            Assert.Equal(new[] { "Sheet1", "Lookup" }, tables.Select(t => t.TableName).ToArray());
            Assert.Equal("P1", tables[1].Rows[0]["ParentID"]);
        }

        [Fact]
        public void ExcelSheetThatFailsToLoadGivesNoPartialSheetList()
        {
            var dup = new[] { new[] { ("A1", "ID"), ("B1", "ID") } };   // duplicate header text
            // One sheet that fails makes the whole call return no tables, not even the Lookup
            // table before it.
            Assert.Empty(new ImportFromExcel().LoadAllExcelData(Workbook(("Lookup", LookupRows), ("Bad", dup))));
        }

        [Fact]
        public void XmlSpreadsheetCellIndexGapPlacesValueInItsColumn()
        {
            var doc = XDocument.Parse(@"<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet"" xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet"">
<Worksheet ss:Name=""Lookup""><Table>
<Row><Cell><Data ss:Type=""String"">ID</Data></Cell><Cell><Data ss:Type=""String"">Description</Data></Cell><Cell><Data ss:Type=""String"">ParentID</Data></Cell></Row>
<Row><Cell><Data ss:Type=""String"">7</Data></Cell><Cell ss:Index=""3""><Data ss:Type=""String"">P1</Data></Cell></Row>
</Table></Worksheet></Workbook>");
            // ss:Index 3 skips column 2, so P1 goes under ParentID, Description stays null and
            // there are still 3 columns.
            DataTable dt = ImportFromXml.LoadFromXml(doc)[0];
            Assert.Equal(3, dt.Columns.Count);
            Assert.Equal("P1", dt.Rows[0]["ParentID"]);
            Assert.True(dt.Rows[0].IsNull("Description"));
        }

        /// <summary>
        /// The subclass exposes the protected GetRelationStringForUrlDrilldown to the test.
        /// </summary>
        class DrillDownProbe : ChartOperation
        {
            public string Build(ChartDataInputDrillDown args, string expression)
            {
                var empty = new Dictionary<string, string>();
                // Empty maps and null for the other inputs; the result has one key holding one
                // string, which is returned.
                return GetRelationStringForUrlDrilldown(args, new DrilldownUrlParamValues { ParamName = "p", ParamExpression = expression }, empty, empty, empty, null).Keys.Single().Single();
            }
        }

        [Fact]
        public void DrillDownUrlParamReplacesEveryVariableKindAndToleratesNoExpression()
        {
            var args = new ChartDataInputDrillDown
            {
                OriginalChartData = new DrillDownParameter
                {
                    XValues = new Dictionary<string, string> { { "Region", "North" } },
                    YSValues = new Dictionary<string, string> { { "Sales", "42" } },
                }
            };
            // [Region-X] is replaced from XValues and [Sales-Y] from YSValues.
            Assert.Equal("North:42", new DrillDownProbe().Build(args, "[Region-X]:[Sales-Y]"));
            // A null expression gives an empty string, not an exception.
            Assert.Equal("", new DrillDownProbe().Build(args, null));
        }

        [Fact]
        public void DLTreeNodeAllSelectionAndRepeatedRowsLeaveTheTreeIntact()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID"); dt.Columns.Add("Description"); dt.Columns.Add("IsLinkedID"); dt.Columns.Add("PID");
            dt.Rows.Add("L1", "Linked", "1", "");
            dt.Rows.Add("G", "Group", "0", "");
            dt.Rows.Add("L2", "Under group", "1", "G");
            dt.Rows.Add("L2", "Under group", "1", "G");   // same row twice
            DLTreeNode root = DLTreeNode.LoadFromDataTable(dt);

            // The repeated L2 row gives G one child, not two.
            Assert.Single(root.FindChild("G").Children);

            var picked = new List<string>();
            // With ALL and G selected, picked holds L2 twice, while ListLinked holds each linked
            // ID once.
            root.FindChildLinkedNodes(new List<string> { "ALL", "G" }, ref picked);
            Assert.Equal(new[] { "L1", "L2", "L2" }, picked.ToArray());
            Assert.Equal(new[] { "L1", "L2" }, root.ListLinked.ToArray());
        }

        [Fact]
        public void BusinessLineReportCellQuestionsOnAMissingRowAnswerFalse()
        {
            var rpt = new BusinessLineReportInfo();
            // One row and one column, so row 5 and column 9 are past the end.
            rpt.AddRow();
            rpt.AddColumn();
            // A missing cell is null, and every cell question about it answers false rather than
            // throwing.
            Assert.Null(rpt.GetCell(5, 1));
            Assert.False(rpt.IsAccountCell(5, 1));
            Assert.False(rpt.IsFormulaCell(1, 9));
            Assert.False(rpt.IsConstCell(5, 1));
        }
    }
}
