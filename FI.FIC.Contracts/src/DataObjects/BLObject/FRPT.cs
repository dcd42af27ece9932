/*
 * Adds nothing to CustomizableChart; only its type sets it apart.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class FRPT : CustomizableChart
    {
    }
}
