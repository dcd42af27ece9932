/*
 * Adds nothing to D3Chart; only its type sets it apart.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Line3D : D3Chart
    {
    }
}
