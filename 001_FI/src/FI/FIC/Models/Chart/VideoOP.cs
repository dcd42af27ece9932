namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Video charts: the video address is a chart property (ChartPropertyValue), so nothing else is stored.
    /// </summary>
    public class VideoOP : CustomizedChartOP
    {
    }
}
