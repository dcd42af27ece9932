/*
 * Adds nothing to D1Chart; only its type sets it apart.
 */
namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class List : D1Chart
    {
    }
}
