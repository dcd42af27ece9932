using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A target column of a transformation (unpivot) table, with its data type.
    /// </summary>
    public class TransformationColumn : FICDataTransferObject
    {
        public string ColumnName { get; set; }
        public DBDataType DataType { get; set; }
    }
}
