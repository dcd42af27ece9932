namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Gauges keep only what every customizable chart keeps; the value setting, color and format
    /// are chart properties.
    /// </summary>
    public class GaugeOP : CustomizableChartOP
    {
    }
}
