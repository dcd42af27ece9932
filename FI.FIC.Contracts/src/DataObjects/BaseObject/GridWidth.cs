using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's stored layout of one column of a management grid (the GridWidth table): the grid
    /// it belongs to (ObjectID), column key, width, sort and position.
    /// </summary>
    public class GridWidth : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ObjectID")]
        public string ObjectID { get; set; }
        [FIDatatableColumnMapping("ColumnKey")]
        public string ColumnKey { get; set; }
        [FIDatatableColumnMapping("Width")]
        public decimal Width { get; set; }
        [FIDatatableColumnMapping("Sort")]
        public int Sort { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
    }
}
