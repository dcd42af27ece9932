namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// A data table as listed on the data table management page.
    /// </summary>
    public class MDataTableDefines : FICDataTransferObject
    {
        public string IID { get; set; }
        public string DataTableName { get; set; }
        public string Description { get; set; }
        public string CategoryName { get; set; }
        public int Type { get; set; }
        public string DTTypeIID { get; set; }
        public string Creater { get; set; }
        public string CreateTime { get; set; }
        public bool IsActive { get; set; }
        public bool IsPackage { get; set; }
    }
}
