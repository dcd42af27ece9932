/*
 * Tests ReportCalculator's static number formatting and its ordering of date ranges, along with
 * the per-cell store of ReportCalculationResult. Number formatting depends on the thread culture,
 * so each FormatNumber call runs inside InInvariantCulture. That helper sets the invariant culture
 * and restores the previous one even when the call throws.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>
    /// The value formatting and result store of the report calculator (the ledger reads need the
    /// FRS SQL Server database).
    /// </summary>
    public class ReportCalculatorTests
    {
        /// <summary>
        /// This is appended to values that are not shown in brackets. Being hidden, it still takes
        /// space, so their width matches that of a bracketed negative.
        /// </summary>
        private const string Pad = "<span style='visibility:hidden;'>)</span>";

        private static T InInvariantCulture<T>(Func<T> f)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try { return f(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        /// <summary>
        /// The value is divided by the unit, then rounded to the digit count: 1234567 in thousands
        /// at 2 digits is 1,234.57. A negative FormatTwo value is bracketed without the pad. The
        /// Integer case still shows two decimals from the digits argument and keeps the pad even
        /// though it is bracketed.
        /// </summary>
        [Theory]
        [InlineData(1234567.0, RPTDigitalFormat.FormatTwo, RPTCellValueUnit.Thousand, 2, "1,234.57" + Pad)]
        [InlineData(-1234567.0, RPTDigitalFormat.FormatTwo, RPTCellValueUnit.Thousand, 2, "(1,234.57)")]
        [InlineData(98765.4321, RPTDigitalFormat.FormatTwo, RPTCellValueUnit.One, 0, "98,765" + Pad)]
        [InlineData(2500000.0, RPTDigitalFormat.FormatTwo, RPTCellValueUnit.Million, 1, "2.5" + Pad)]
        [InlineData(-12.5, RPTDigitalFormat.Integer, RPTCellValueUnit.One, 2, "(12.50)" + Pad)]
        public void FormatNumber_ScalesRoundsAndBracketsNegatives(double value, RPTDigitalFormat format, RPTCellValueUnit unit, int digits, string expected)
        {
            Assert.Equal(expected, InInvariantCulture(() => ReportCalculator.FormatNumber((decimal)value, format, unit, digits, false)));
        }

        [Fact]
        public void FormatNumber_StandardFormatAndMoneySymbol_PutTheDollarBesideTheAmount()
        {
            // FormatStand wraps the amount in an HTML table with the dollar sign in its own cell.
            // FormatTwo with the extra true argument gives the same dollar cell but no pad after
            // the amount.
            string money = InInvariantCulture(() => ReportCalculator.FormatNumber(10m, RPTDigitalFormat.FormatStand, RPTCellValueUnit.One, 2, false));
            Assert.StartsWith("<table", money);
            Assert.Contains("$</td> <td align='right'>10.00" + Pad + "</td>", money);
            string plain = InInvariantCulture(() => ReportCalculator.FormatNumber(10m, RPTDigitalFormat.FormatTwo, RPTCellValueUnit.One, 2, false, true));
            Assert.Contains("$</td> <td align='right'>10.00</td>", plain);
        }

        [Fact]
        public void ArrangDateParam_PutsTheEarlierMonthFirst()
        {
            int fy = 2024, fm = 3, ty = 2023, tm = 11;
            // The range from 2024-3 to 2023-11 is reversed, so the two pairs are swapped; a second
            // call on the ordered range leaves it unchanged.
            ReportCalculator.ArrangDateParam(ref fy, ref fm, ref ty, ref tm);
            Assert.Equal(new[] { 2023, 11, 2024, 3 }, new[] { fy, fm, ty, tm });
            ReportCalculator.ArrangDateParam(ref fy, ref fm, ref ty, ref tm);
            Assert.Equal(new[] { 2023, 11, 2024, 3 }, new[] { fy, fm, ty, tm });
        }

        [Fact]
        public void CalculationResult_KeepsOneValuePerCell_AndSavesAsTable()
        {
            string calcid = Guid.NewGuid().ToString(), rptid = Guid.NewGuid().ToString();
            // Setting the same cell twice keeps only the last value along with its department and
            // location lists. The table has one row per cell, so the three calls here produce two
            // rows.
            var result = new ReportCalculationResult(rptid, calcid);
            Assert.False(result.Any);
            result.SetCellData(2, 3, 10m, "10.00", "D1", null);
            result.SetCellData(2, 3, 12m, "12.00", "D1,D2", "L1");
            result.SetCellData(4, 1, -5m, "(5.00)", "", "");

            Assert.True(result.Exists(2, 3));
            Assert.False(result.Exists(3, 2));
            Assert.Equal(12m, result.GetCellValue(2, 3, out string depts, out string locs));
            Assert.Equal("D1,D2|L1", depts + "|" + locs);
            Assert.Equal("(5.00)", result.GetCellFormatedValue(4, 1));
            // A cell that was never set reads as 0 instead of throwing.
            Assert.Equal(0m, result.GetCellValue(9, 9));

            DataTable table = result.ToTable();
            Assert.Equal(2, table.Rows.Count);
            DataRow saved = table.Select("ROWID=2 and COLID=3")[0];
            // CALCID is stored as a Guid parsed from the calculation id string.
            Assert.Equal(new Guid(calcid), saved["CALCID"]);
            Assert.Equal(12m, saved["VALUE"]);
            Assert.Equal("L1", saved["LOCS"]);
        }
    }
}
