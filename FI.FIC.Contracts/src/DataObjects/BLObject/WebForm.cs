/*
 * Adds nothing to CustomizableChart, but it remains a distinct chart type.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class WebForm : CustomizableChart
    {
    }
}
