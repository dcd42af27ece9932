namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// RSS charts: the feed address and item count are chart properties (ChartPropertyValue), so nothing else is stored.
    /// </summary>
    public class RSSOP : CustomizedChartOP
    {
    }
}
