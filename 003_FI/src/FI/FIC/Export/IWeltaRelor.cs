/*
 * Declares conversions of chart results into PDF, HTML, Excel and XPS output.
 */
using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.Export
{
    public interface IWeltaRelor
    {
        byte[] ConvertChartToPdf(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo);
        string ConvertChartToHtml(ChartResultBase chart, string type);

        /// <summary>
        /// Unlike the other methods, which take a ChartResultBase, the Excel conversion takes a
        /// GridResult.
        /// </summary>
        byte[] ConvertToExcel(GridResult chart);
        byte[] ConvertToXps(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo);
    }
}
