/*
 * Adds no members, so it holds exactly what D2Chart holds.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Bar2D : D2Chart
    {
    }
}
