/*
 * Lists the value kinds a cell can hold; default(CellDataType) is String.
 */
namespace FI.FIC.Export
{
    public enum CellDataType
    {
        String,
        Bool,
        Date,
        Guid,
        Float,
        Integer
    }
}
