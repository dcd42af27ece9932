namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// One mapping of a transformation (unpivot) table: the source field whose value goes into the
    /// target column, and the value written into the primary column for the row it makes.
    /// </summary>
    public class TransformationRow : FICDataTransferObject
    {
        public string OriginalFieldName { get; set; }
        public string ColumnName { get; set; }
        public string RowValue { get; set; }
    }
}
