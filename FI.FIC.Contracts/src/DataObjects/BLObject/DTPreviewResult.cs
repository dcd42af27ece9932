using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// The first rows of a data table or query, with its fields, or the error that stopped it.
    /// </summary>
    public class DTPreviewResult : FICDataTransferObject
    {
        public Zenlanix.Data.FIDataTable Data { get; set; }
        public TableField[] Fields { get; set; }
        public string ErrorMessage { get; set; }
    }
}
