/*
 * Adds nothing to D2Chart; only its type sets it apart.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Column2D : D2Chart
    {
    }
}
