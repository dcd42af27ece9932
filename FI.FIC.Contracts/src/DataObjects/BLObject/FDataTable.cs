namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// A data table as its provider runs it (the providers read their structure as this type);
    /// DataTableStructure adds the rest of the definition.
    /// </summary>
    public class FDataTable : FICDataTransferObject
    {
        public string IID { get; set; }
        public string DataTableName { get; set; }
        public string DataTableSQL { get; set; }
        public int QueryTimeout { get; set; }
    }
}
