using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Export;
using Xunit;

namespace Tests.FIExport
{
    /// <summary>WeltaRelor's PDF exports, drawn through the PdfFileWriter stand-in, read back with PDFsharp.</summary>
    public class PdfExportTests
    {
        [Fact]
        public void ReportExportsToPdfWithFormattedFiguresAndPageBreak()
        {
            byte[] pdf = new WeltaRelor().ConvertReportToPdf(ExportTestData.Report(), 1);

            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            List<string> pages = ExportTestData.PdfPageTexts(pdf);
            // the page-breaker row sends the rows after it to a new page, which repeats the report's titles
            Assert.Equal(2, pages.Count);
            foreach (string title in new[] { "Income Statement", "January 2024", "ACME Contracting", "In USD" })
            {
                Assert.All(pages, page => Assert.Contains(title + "|", page));
            }
            // numbers: thousands separators and the cell's digits, negatives in brackets, percents times 100
            foreach (string cell in new[] { "Account", "Actual", "Revenue", "1,234.50", "1,000.00", "Costs", "(200.00)", "(150.00)" })
            {
                Assert.Contains(cell + "|", pages[0]);
            }
            Assert.Contains("Margin|", pages[1]);
            Assert.Contains("25.0%|", pages[1]);
            Assert.DoesNotContain("Margin|", pages[0]);
        }

        [Fact]
        public void ReportCombinedRowWithAnEmptyCellExportsToPdf()
        {
            var data = ExportTestData.Report();
            var empty = new ECellDisplayData { DisplayType = ECellDisplayType.Text, FontColor = "#000000" };
            data.DisplayRows.Insert(0, new ERowDisplayData { Combination = true, DisplayCells = new List<ECellDisplayData> { empty, empty, new ECellDisplayData { DisplayType = ECellDisplayType.Text, Value = "2024", FontColor = "#000000" } } });

            Assert.Contains("2024|", ExportTestData.PdfPageTexts(new WeltaRelor().ConvertReportToPdf(data, 1))[0]);
        }

        [Fact]
        public void GridExportsToPdfTableInOrderedColumns()
        {
            var export = new WeltaRelor(new Dictionary<string, string>(), new[] { "Serviced", "Asset" }, new[] { "Date", "Asset Name" });
            byte[] pdf = export.ConvertChartToPdf(ExportTestData.Grid(), null, false);

            string text = ExportTestData.PdfPageTexts(pdf).Single();
            Assert.StartsWith("Fleet Costs|", text);
            // only the asked columns, under their custom captions, in the asked order; a line break in a cell drawn as a space
            Assert.Contains("Date|Asset Name|2024-03-01|Excavator 12|2024-02-15|Loader 7|2023-12-31|Crane 3|", text);
            Assert.DoesNotContain("1,234.50", text);
        }
    }
}
