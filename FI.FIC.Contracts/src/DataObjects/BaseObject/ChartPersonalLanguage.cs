namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's own texts of a chart in the client language (part of the chart's personal
    /// settings, kept as JSON): caption, title and the captions of grid columns.
    /// </summary>
    public class ChartPersonalLanguage : FICDataTransferObject
    {
        public string ChartCaption { get; set; }
        public string ChartTitle { get; set; }
        public ChartGridColumnLanguage[] ColumnLanguage { get; set; }
    }
}
