/*
 * Tests MathExt rounding of decimals and doubles, a CompressionHelper round trip and its failure
 * on bad bytes, and DataTableHelper's Distinct and GetRepeatRows on small tables made by Table.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using FI.FIC.Models.FRPT;
using FI.FIC.Models.FRPT.Budget;
using Xunit;

namespace Tests.FIModels
{
    public class ReportHelperTests
    {
        [Theory]
        [InlineData("1.235", 2, "1.24")]
        [InlineData("1.234", 2, "1.23")]
        [InlineData("-2.5", 0, "-3")]
        [InlineData("2.5", 0, "3")]
        [InlineData("7", 2, "7")]
        public void MathExt_RoundsDecimalHalvesAwayFromZero(string value, int digits, string expected)
        {
            // The thread culture is switched for the call and restored in finally, so later tests
            // on this thread keep their own culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Halves go away from zero: 2.5 → 3 and -2.5 → -3, where banker's rounding would
                // give 2 and -2.
                Assert.Equal(decimal.Parse(expected, CultureInfo.InvariantCulture), MathExt.Round(decimal.Parse(value, CultureInfo.InvariantCulture), digits));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Theory]
        [InlineData(1.24, 1, 1.2)]
        [InlineData(1.25, 1, 1.3)]
        [InlineData(-1.26, 1, -1.3)]
        [InlineData(0.0, 2, 0.0)]
        public void MathExt_RoundsDoubles(double value, int digits, double expected)
        {
            // Doubles are compared to 10 decimal places, so tiny binary representation differences
            // do not fail the test.
            Assert.Equal(expected, MathExt.Round(value, digits), 10);
        }

        [Fact]
        public void CompressionHelper_RoundTrips_AndRejectsGarbage()
        {
            // 200 copies of a short text give data that compresses below its original length.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("budget row;", 200)));
            byte[] packed = CompressionHelper.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressionHelper.Decompress(packed));
            // Assert.Throws needs exactly the Exception type, and its message is expected to start
            // with "Decompress Error:".
            Assert.StartsWith("Decompress Error:", Assert.Throws<Exception>(() => CompressionHelper.Decompress(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })).Message);
        }

        /// <summary>
        /// Builds a table with a Code column holding the given values and an N column holding each
        /// row's position.
        /// </summary>
        private static DataTable Table(params object[] values)
        {
            var table = new DataTable("T");
            table.Columns.Add("Code", typeof(string));
            table.Columns.Add("N", typeof(int));
            for (int i = 0; i < values.Length; i++)
            {
                table.Rows.Add(values[i], i);
            }
            return table;
        }

        [Fact]
        public void DataTableHelper_Distinct_SortsAndDropsRepeatsIgnoringCaseAndSpaces()
        {
            // "A" and " a" count as one code, and so do "b" and "B", so case and spaces are
            // ignored. DBNull sorts first, and the result table takes the name passed in.
            DataTable result = DataTableHelper.Distinct("D", Table("b", "A", " a", "B", DBNull.Value), "Code");
            Assert.Equal("D", result.TableName);
            Assert.Equal(new object[] { DBNull.Value, " a", "b" }, result.Rows.Cast<DataRow>().Select(r => r["Code"]).ToArray());
            Assert.Equal(2, DataTableHelper.Distinct(Table("x", "y", "x"), "Code").Rows.Count);
        }

        [Fact]
        public void DataTableHelper_GetRepeatRows_GivesOnlyTheRepeats()
        {
            // "A", "a" and "A" share one code ignoring case, and two of those three rows come
            // back. A table with no repeats gives an empty result.
            DataTable result = DataTableHelper.GetRepeatRows(Table("A", "B", "a", "A", "C"), "Code");
            Assert.Equal(2, result.Rows.Count);
            Assert.All(result.Rows.Cast<DataRow>(), r => Assert.Equal("a", r["Code"].ToString().ToLowerInvariant()));
            Assert.Empty(DataTableHelper.GetRepeatRows(Table("A"), "Code").Rows.Cast<DataRow>());
        }
    }
}
