namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's layout of one grid column (part of the chart's personal settings, kept as JSON):
    /// the column key (its IID, or caption), width, sort, position and whether it is shown
    /// (1 shown, 0 hidden).
    /// </summary>
    public class ChartGridWidth : FICDataTransferObject
    {
        public string ColumnKey { get; set; }
        public decimal Width { get; set; }
        public int Sort { get; set; }
        public int OrderIndex { get; set; }
        public int Visible { get; set; }
    }
}
