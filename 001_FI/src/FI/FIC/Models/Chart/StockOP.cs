namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Stock charts: the stock code is a chart property (ChartPropertyValue), so nothing else is stored.
    /// </summary>
    public class StockOP : CustomizedChartOP
    {
    }
}
