/*
 * Adds nothing to D3Chart; its type alone distinguishes it.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Column3D : D3Chart
    {
    }
}
