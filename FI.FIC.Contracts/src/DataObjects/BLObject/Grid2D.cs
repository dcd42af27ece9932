/*
 * Adds nothing to D2Chart; it differs only by type.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Grid2D : D2Chart
    {
    }
}
