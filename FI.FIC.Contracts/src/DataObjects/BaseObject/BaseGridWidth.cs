namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// The width, sort and place of one grid column that a user has set.
    /// </summary>
    public class BaseGridWidth : FICDataTransferObject
    {
        public string ColumnKey { get; set; }
        public decimal Width { get; set; }
        public int Sort { get; set; }
        public int OrderIndex { get; set; }
    }
}
