namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Pie charts keep only what every customizable chart keeps (Y series, pivots, filters,
    /// drill-downs, parameter values); the doughnut switch is a chart property.
    /// </summary>
    public class PieOP : CustomizableChartOP
    {
    }
}
