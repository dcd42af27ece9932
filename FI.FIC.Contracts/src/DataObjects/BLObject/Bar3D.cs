/*
 * Adds no members, so it holds exactly what D3Chart holds.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Bar3D : D3Chart
    {
    }
}
