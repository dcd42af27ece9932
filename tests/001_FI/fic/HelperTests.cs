/*
 * Checks FICUtility's expression and formula helpers, the format constants against sample values,
 * the lookup of exception codes and the mapping of database errors, snapshot value conversion, and
 * the cloning of report cells. Each test calls a static helper with literal input and compares the
 * result with a literal answer. Only the format-example test touches shared state: it sets the
 * thread culture to invariant and restores it in a finally block, so later tests on the same
 * thread keep their culture.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web.UI.HtmlControls;
using FI.FIC;
using FI.FIC.ChartCalc.Snapshot;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Xunit;

namespace Tests.FIC
{
    /// <summary>
    /// The expression helpers of FICUtility, the value formats with their samples, the error code
    /// rules, the snapshot value conversion and the cloning of fixed report cells.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Each case traces the divisor wrap. A bare field such as [B] becomes
        /// (IIF([B]=0,null,[B])). A bracketed sum keeps its brackets inside the IIF. In a chain of
        /// divisions each divisor is wrapped separately, and an expression with no division comes
        /// back unchanged.
        /// </summary>
        [Theory]
        [InlineData("[A]/[B]", "[A]/(IIF([B]=0,null,[B]))")]
        [InlineData("[A]/([B]+[C])", "[A]/(IIF(([B]+[C])=0,null,([B]+[C])))")]
        [InlineData("[A]/[B]/[C]", "[A]/(IIF([B]=0,null,[B]))/(IIF([C]=0,null,[C]))")]
        [InlineData("[A]*2", "[A]*2")]
        public void AnalyzeExpression_GuardsEveryDivisorAgainstZero(string expression, string expected)
        {
            Assert.Equal(expected, FICUtility.AnalyzeExpression(expression));
        }

        [Fact]
        public void FormulaHelpers_FindFieldsGuidsAndReplaceWithoutCase()
        {
            // Field names come back without brackets, in the order they appear; the constant 2 is
            // not reported.
            Assert.Equal(new[] { "Sales", "Cost" }, FICUtility.GetFormulaList("[Sales]-[Cost]*2").ToArray());
            string iid = Guid.NewGuid().ToString();
            // Only the bracketed GUID is listed; [Sales] is skipped because it is not a GUID.
            Assert.Equal(new[] { iid }, FICUtility.GetGuidList("[" + iid + "]+[Sales]").ToArray());
            // Matching ignores case, so both a and A become x, while Y, which does not match,
            // stays.
            Assert.Equal("x+Y+x", FICUtility.Replace("a+Y+A", "a", "x"));
            // The format splits into the text before, the {0:...} placeholder and the text after.
            // With no placeholder the whole string goes to the middle slot and the outer slots are
            // empty.
            Assert.Equal(new[] { "Total: ", "{0:#,#}", " USD" }, FICUtility.SplitSpecialFormat("Total: {0:#,#} USD"));
            Assert.Equal(new[] { "", "plain", "" }, FICUtility.SplitSpecialFormat("plain"));
            Assert.True(FICUtility.StringIsNullOrGuidEmpty(Guid.Empty.ToString()));
            Assert.True(FICUtility.StringIsNullOrGuidEmpty(null));
            Assert.False(FICUtility.StringIsNullOrGuidEmpty(iid));
            byte[] data = Encoding.UTF8.GetBytes("snapshot data");
            // Round trip: decompressing the compressed bytes must give back exactly the original
            // array.
            Assert.Equal(data, FICUtility.Decompress(FICUtility.Compress(data)));
        }

        [Fact]
        public void ValueFormats_ShowTheirSampleValues()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // The invariant culture fixes the group and decimal separators. The sample
            // FormatCommon.Number prints as 12,345.68 in brackets, so it is negative, and each
            // format shows that sign its own way.
            Assert.Equal("(12,345.68)", string.Format(culture, FormatNumberic.Float2FwithNegative, FormatCommon.Number));
            Assert.Equal("%-12,345.68", string.Format(culture, FormatNumberic.Float2FwithPercentString, FormatCommon.Number));
            Assert.Equal("($12,345)", string.Format(culture, FormatInteger.IntegerWithDollar, FormatCommon.INumber));
            Assert.Equal("-12,345", string.Format(culture, FormatInteger.IntegerWithSeparator, FormatCommon.INumber));
            Assert.Equal("06/27/2000", string.Format(culture, FormatDate.MMddyyyy, new DateTime(2000, 6, 27)));
            Assert.Equal("customize text 7", string.Format(culture, FormatString.Days, 7));

            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                // GetFormatExample reads the thread culture, so it is pinned to invariant here and
                // put back in finally.
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                var format = new DataTypeFormat("en-us");
                // The example joins the format and its sample value with " | ". A bare {0}
                // produces an empty string instead of an example.
                Assert.Equal("{0:#,#0.00;(#,#0.00)} | (12,345.68)", format.GetFormatExample("{0:#,#0.00;(#,#0.00)}", (long)DBDataType.Float, false));
                Assert.Equal("{0:#,#} | -12,345", format.GetFormatExample("{0:#,#}", (long)DBDataType.Integer, false));
                Assert.Equal("", format.GetFormatExample("{0}", (long)DBDataType.Float, false));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ErrorCodes_AreFoundInTheChainAndDatabaseErrorsMapped()
        {
            // GetExceptionCode follows InnerException: the outer plain exception has no code, but
            // the inner FIException's code is returned. A chain with no coded exception gives 0.
            var inner = new Zenlanix.FIException(0x65020001u, "inner", null);
            Assert.Equal(0x65020001u, new Exception("outer", inner).GetExceptionCode());
            Assert.Equal(0u, new Exception("plain").GetExceptionCode());

            // For the database error numbers it maps, DataBaseExceptionAnalyse throws an
            // FIException with the mapped code. The third call shows that it returns without
            // throwing for a number it does not map.
            Assert.Equal(0x6502F000u, Assert.ThrowsAny<Zenlanix.FIException>(() => ObjectCommon.DataBaseExceptionAnalyse(0x10001, null)).ErrorCode);
            Assert.Equal(0x6502F001u, Assert.ThrowsAny<Zenlanix.FIException>(() => ObjectCommon.DataBaseExceptionAnalyse(0x10005, null)).ErrorCode);
            ObjectCommon.DataBaseExceptionAnalyse(0x20001, null);
        }

        [Fact]
        public void SnapshotValues_ConvertWithTheStoredRules()
        {
            // Only 1 converts to true and 2 gives false. An empty string and DBNull become null, a
            // numeric string parses to decimal, and null gives the type's default. A boxed long
            // throws InvalidCastException when read as int, so a value of another numeric type is
            // not converted.
            Assert.True(InformationManager.DataConversion<bool>(1));
            Assert.False(InformationManager.DataConversion<bool>(2));
            Assert.Null(InformationManager.DataConversion<string>(""));
            Assert.Null(InformationManager.DataConversion<DateTime?>(DBNull.Value));
            Assert.Equal(12.5m, InformationManager.DataConversion<decimal>("12.5"));
            Assert.Equal(0, InformationManager.DataConversion<int>(null));
            Assert.Throws<InvalidCastException>(() => InformationManager.DataConversion<int>(5L));
        }

        [Fact]
        public void CloneControl_CopiesCellsWithoutIdsAndNarrowsPageBreaks()
        {
            // The row and the cell carry a class and an ID so the clone can be checked for which
            // attributes survive.
            var row = new HtmlTableRow();
            row.Attributes["class"] = "noScrollCol";
            var cell = new HtmlTableCell { ID = "c1", ColSpan = 4, InnerText = "Sales" };
            cell.Attributes["class"] = "noScrollRow";
            row.Cells.Add(cell);

            // With both flags false the copy is a new row with the same class, cells, text and
            // column span, but the cell ID is dropped.
            var copy = (HtmlTableRow)FRSQueryService.CloneControl(row, false, false);
            Assert.NotSame(row, copy);
            Assert.Equal("noScrollCol", copy.Attributes["class"]);
            Assert.Equal(1, copy.Cells.Count);
            Assert.Equal("Sales", copy.Cells[0].InnerText);
            Assert.Equal(4, copy.Cells[0].ColSpan);
            Assert.Null(copy.Cells[0].ID);

            // With both flags true on a cell, the ID and class are kept and ColSpan becomes -1.
            var pageBreak = (HtmlTableCell)FRSQueryService.CloneControl(cell, true, true);
            Assert.Equal("c1", pageBreak.ID);
            Assert.Equal(-1, pageBreak.ColSpan);
            Assert.Equal("noScrollRow", pageBreak.Attributes["class"]);
        }
    }
}
