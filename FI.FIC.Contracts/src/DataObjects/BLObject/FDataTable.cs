namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class FDataTable : DataTableStructure
    {
    }
}
