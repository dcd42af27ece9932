using Zenlanix.Data;
using System.Collections.Generic;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// The definition of a transformation (unpivot) data table: the source table, the names of
    /// the order index and primary columns it adds, its target columns and the field mappings
    /// that turn each source row into several rows.
    /// </summary>
    public class TransformationTable : FICDataTransferObject
    {
        [FIDatatableColumnMapping("SelectedDataTableIID")]
        public string SelectedDataTableIID { get; set; }
        [FIDatatableColumnMapping("OrderIndexColumnName")]
        public string OrderIndexColumnName { get; set; }
        [FIDatatableColumnMapping("PrimaryColumnName")]
        public string PrimaryColumnName { get; set; }
        public List<TransformationColumn> TransformationColumns { get; set; }
        public List<TransformationRow> TransformationRows { get; set; }
    }
}
