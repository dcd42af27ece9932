namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A numeric field of a data table that a chart may show as a Y value.
    /// </summary>
    public class FieldCanbeY : FICDataTransferObject
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public FI.FIC.Contracts.DataObjects.Enumeration.DBDataType FieldDataType { get; set; }
    }
}
