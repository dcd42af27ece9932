/*
 * Checks, one case at a time, the Excel number format code that ConvertFormat returns for a .NET
 * composite format string and a cell data type.
 */
using FI.FIC.Export;
using Xunit;

namespace Tests.FIExport
{
    /// <summary>ConvertFormat: the .NET format strings of grid columns become Excel number format codes.</summary>
    public class ConvertFormatTests
    {
        /// <summary>
        /// The cases expect these results. Literal text around the placeholder is quoted, and the
        /// placeholder's own format is kept. A bare {0} becomes 0 for Integer and 0.00 for Float.
        /// fff becomes 000 and tt becomes AM/PM. After a second placeholder nothing is kept. A Bool
        /// pair gets its second section repeated. An unclosed brace or empty input gives an empty
        /// string. A String's plain text is returned as it is.
        /// </summary>
        [Theory]
        [InlineData("$ {0:0.0} k", CellDataType.Float, "\"$ \"0.0\" k\"")]
        [InlineData("{0:0.00;(0.00)}", CellDataType.Float, "\"\"0.00\"\";\"\"(0.00)\"\"")]
        [InlineData("{0}", CellDataType.Integer, "\"\"0\"\"")]
        [InlineData("Total {0}", CellDataType.Float, "\"Total \"0.00\"\"")]
        [InlineData("{0:MM/dd/yyyy hh:mm:ss.fff tt}", CellDataType.Date, "\"\"MM/dd/yyyy hh:mm:ss.000 AM/PM\"\"")]
        [InlineData("{0:N2} and {0:N0}", CellDataType.Float, "\"\"N2\" and \"")]
        [InlineData("Yes;No", CellDataType.Bool, "\"Yes\";\"No\";\"No\"")]
        [InlineData("{0:0} {", CellDataType.Integer, "")]
        [InlineData("", CellDataType.String, "")]
        [InlineData("plain text", CellDataType.String, "plain text")]
        public void CSharpFormatBecomesExcelCode(string csharp, CellDataType type, string excel)
        {
            Assert.Equal(excel, ConvertFormat.ConvertFormatFromCSharpToExcel(csharp, type));
        }
    }
}
