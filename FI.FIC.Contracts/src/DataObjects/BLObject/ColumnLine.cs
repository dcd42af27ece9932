/*
 * Adds no members to D2Chart; only the type differs.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ColumnLine : D2Chart
    {
    }
}
