/*
 * Declares a public chart type with no members beyond CustomizableChartOP's.
 */
namespace FI.FIC.Models.Chart
{
    public class WebFormOP : CustomizableChartOP
    {
        


    }
}
