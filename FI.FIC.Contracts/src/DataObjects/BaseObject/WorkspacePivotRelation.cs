using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A stored link of a workspace pivot to a chart pivot or a board pivot (the
    /// WorkspacePivotRelation table). A personal link belongs to one user (UserIID); a shared one
    /// has no user. A link to a board pivot has the empty GUID as ChartIID.
    /// </summary>
    public class WorkspacePivotRelation : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("WorkspacePivotIID")]
        public string WorkspacePivotIID { get; set; }
        [FIDatatableColumnMapping("BoardIID")]
        public string BoardIID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("FieldName")]
        public string FieldName { get; set; }
        [FIDatatableColumnMapping("UserIID")]
        public string UserIID { get; set; }
        [FIDatatableColumnMapping("BoardPivotIID")]
        public string BoardPivotIID { get; set; }
        [FIDatatableColumnMapping("ChartPivotIID")]
        public string ChartPivotIID { get; set; }
        /// <summary>
        /// Not a column: a relation read back is personal when it has a user.
        /// </summary>
        [FIDatatableColumnMapping("Personal")]
        public bool Personal { get; set; }
    }
}
