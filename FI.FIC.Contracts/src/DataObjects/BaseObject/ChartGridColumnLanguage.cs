namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's caption for one grid column, by the column key (its IID, or caption).
    /// </summary>
    public class ChartGridColumnLanguage : FICDataTransferObject
    {
        public string ColumnKey { get; set; }
        public string Caption { get; set; }
    }
}
