/*
 * Checks PrintHelper's JSON round trip for chart results and SerializerHelper's generic XML round
 * trip. The chart comes back as the result class that the kind string names, with pivots read from
 * a separate JSON array.
 */
using System.Linq;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Export;
using Xunit;

namespace Tests.FIExport
{
    /// <summary>PrintHelper and SerializerHelper: the chart JSON the browser posts back for export, and the XML texts of stored settings.</summary>
    public class HelperTests
    {
        // DataContractJsonSerializer reads the chart results by their data members ([DataContract]/[DataMember]).
        [Theory]
        [InlineData("Grid", typeof(GridResult))]
        [InlineData("Line", typeof(ChartResult))]
        public void ChartJsonIsReadAsTheResultTypeOfItsKind(string kind, System.Type expected)
        {
            string json = PrintHelper.SerializeJson(ExportTestData.Grid());
            // The grid's JSON is read back as whatever type kind selects. As "Line" it becomes a
            // ChartResult, so only the GridResult case checks columns and rows.
            ChartResultBase chart = PrintHelper.DeserializeJson(json, kind, "[{\"Caption\":\"Region\",\"Position\":1}]", "");

            Assert.IsType(expected, chart);
            Assert.Equal("Fleet Costs", chart.Name);
            Assert.Equal("Region", chart.Pivots.Single().Caption);
            if (chart is GridResult grid)
            {
                Assert.Equal(ExportTestData.Fields, grid.Columns.Select(c => c.FieldName));
                Assert.Equal("Loader 7", grid.Rows[1].Values[0].DisplayValue);
            }
        }

        [Fact]
        public void XmlRoundTripsAndNilRootGivesDefault()
        {
            // A string array is written to XML and read back, and should equal the original
            // element for element.
            string xml = SerializerHelper.Serialize<string[]>(new[] { "a", "b" });
            Assert.Equal(new[] { "a", "b" }, SerializerHelper.Deserialize<string[]>(xml));
            // An xsi:nil root should deserialize to null, not to an empty array.
            Assert.Null(SerializerHelper.Deserialize<string[]>(
                "<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:nil=\"true\" />"));
        }
    }
}
