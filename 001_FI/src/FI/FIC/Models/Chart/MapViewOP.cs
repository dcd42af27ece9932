/*
 * Declares an internal chart type that adds nothing to CustomizableChartOP.
 */
namespace FI.FIC.Models.Chart
{
    internal class MapViewOP : CustomizableChartOP
    {
    }
}
