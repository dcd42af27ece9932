/*
 * Builds the fixed inputs that the export tests share: a three-column grid of asset costs and a
 * small income-statement report. It also reads back the strings drawn on each page of an exported
 * PDF. Grid and Report build new objects on every call, so a test can change its own copy without
 * affecting other tests. PdfPageTexts opens the PDF bytes, and Collect walks each page's content
 * tree recursively, appending every string it meets followed by '|'. Tests can then assert on
 * ordered runs such as "Date|Asset Name|".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace Tests.FIExport
{
    /// <summary>A small grid and a small financial report to export, and a reader of the text a PDF draws.</summary>
    internal static class ExportTestData
    {
        /// <summary>
        /// Fields lists the grid's column FieldNames in column order, and HelperTests compares the
        /// read-back columns against it.
        /// </summary>
        internal static readonly string[] Fields = { "Asset", "Cost", "Serviced" };
        internal static readonly string[] Headers = { "Asset Name", "Total Cost", "Service Date" };

        internal static GridResult Grid()
        {
            // Cost has a thousands format and Serviced has a date format and the Date DB type, so
            // format-driven and type-driven output can be told apart. The third asset name holds a
            // line break, which the PDF grid test expects to be drawn as a space.
            return new GridResult
            {
                ClassIID = "1F1E8A24-0000-0000-0000-000000000001",
                ClassName = "Grid",
                Name = "Fleet Costs",
                Columns = new[]
                {
                    new ChartGridColumn { FieldName = "Asset", Caption = "Asset", Visible = true, Width = 120, Alignment = ColumnHorizontalAlignment.Left },
                    new ChartGridColumn { FieldName = "Cost", Caption = "Cost", Visible = true, Width = 100, Alignment = ColumnHorizontalAlignment.Right, Format = "{0:#,##0.00}" },
                    new ChartGridColumn { FieldName = "Serviced", Caption = "Serviced", Visible = true, Width = 100, Alignment = ColumnHorizontalAlignment.Center, Format = "{0:yyyy-MM-dd}", DBDataType = DBDataType.Date },
                },
                Rows = new[]
                {
                    Row("Excavator 12", 1234.5m, "2024-03-01"),
                    Row("Loader 7", 99m, "2024-02-15"),
                    Row("Crane\n3", 20500.25m, "2023-12-31"),
                },
            };
        }

        /// <summary>
        /// Values follow column order: asset, cost, date.
        /// </summary>
        private static ChartGridRow Row(string asset, decimal cost, string date)
        {
            return new ChartGridRow
            {
                Values = new[]
                {
                    new DisplayData { Value = asset, DisplayValue = asset },
                    new DisplayData { Value = cost, DisplayValue = cost.ToString("#,##0.00") },
                    new DisplayData { Value = date, DisplayValue = date },
                },
            };
        }

        /// <summary>
        /// The rows are a header, two numeric rows, a cell-less PageBreaker row and a percent row.
        /// An exporter that honours the break puts Margin alone on a second page.
        /// </summary>
        internal static EReportDisplayData Report()
        {
            return new EReportDisplayData
            {
                Title = "Income Statement", Name = "ACME Contracting", DateText = "January 2024", UnitText = "In USD",
                ColWidths = new[] { 200, 100, 100 },
                DisplayRows = new List<ERowDisplayData>
                {
                    ReportRow(false, Text("Account"), Text("Actual"), Text("Budget")),
                    ReportRow(false, Text("Revenue"), Number(1234.5), Number(1000)),
                    ReportRow(false, Text("Costs"), Number(-200), Number(-150)),
                    new ERowDisplayData { PageBreaker = true },
                    ReportRow(false, Text("Margin"), new ECellDisplayData { DisplayType = ECellDisplayType.Percent, Value = 0.25, Digits = 1, FontColor = "#000000" }, Number(850)),
                },
            };
        }

        private static ERowDisplayData ReportRow(bool combination, params ECellDisplayData[] cells)
        {
            // The params array is wrapped in a new List, so a test can insert or replace cells
            // later.
            return new ERowDisplayData { Combination = combination, DisplayCells = new List<ECellDisplayData>(cells) };
        }

        private static ECellDisplayData Text(string value)
        {
            return new ECellDisplayData { DisplayType = ECellDisplayType.Text, Value = value, FontColor = "#000000" };
        }

        private static ECellDisplayData Number(double value)
        {
            // Thousands on with two digits: 1234.5 should print as "1,234.50" and -200 as
            // "(200.00)" in the PDF test.
            return new ECellDisplayData { DisplayType = ECellDisplayType.Number, Value = value, Thousands = true, Digits = 2, FontColor = "#000000" };
        }

        /// <summary>The strings drawn on each page, read back through PDFsharp's content reader.</summary>
        internal static List<string> PdfPageTexts(byte[] pdf)
        {
            var pages = new List<string>();
            // The document is opened from the given bytes in Import mode, and the using block
            // disposes it once every page has been read.
            using (var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
            {
                foreach (var page in document.Pages)
                {
                    var text = new StringBuilder();
                    // ReadContent parses the page's content stream into a sequence of operators
                    // and operands, and Collect keeps only the strings.
                    Collect(ContentReader.ReadContent(page), text);
                    // There is one entry per page, in page order, so pages[0] is the first page.
                    pages.Add(text.ToString());
                }
            }
            return pages;
        }

        /// <summary>
        /// Strings are the leaves. Operators pass on their operands, for example the string of a
        /// text-showing operator. Sequences, including arrays of text pieces, are walked item by
        /// item. Numbers, names and other objects add nothing.
        /// </summary>
        private static void Collect(CObject content, StringBuilder text)
        {
            if (content is CString s)
            {
                // The '|' after each string lets a test match whole drawn strings such as "25.0%|"
                // rather than fragments. Text split across several operands shows up as separate
                // pieces.
                text.Append(s.Value).Append('|');
            }
            else if (content is COperator op)
            {
                foreach (CObject operand in op.Operands)
                {
                    Collect(operand, text);
                }
            }
            else if (content is CSequence seq)
            {
                foreach (CObject item in seq)
                {
                    Collect(item, text);
                }
            }
        }
    }
}
