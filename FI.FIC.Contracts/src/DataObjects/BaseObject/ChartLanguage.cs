using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A chart's name in one language (the ChartLanguage table).
    /// </summary>
    public class ChartLanguage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("LanguageCode")]
        public string LanguageCode { get; set; }
        [FIDatatableColumnMapping("ChartName")]
        public string ChartName { get; set; }
    }
}
