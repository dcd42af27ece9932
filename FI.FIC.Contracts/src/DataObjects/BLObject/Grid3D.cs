/*
 * Adds nothing to D3Chart; it differs only by type.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Grid3D : D3Chart
    {
    }
}
