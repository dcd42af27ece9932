/*
 * Every field except IsPrivate is a string, whereas ChartItem keeps Level as an int and ChartInfo
 * keeps the creation time as a DateTime.
 */
namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A chart as listed on a board.
    /// </summary>
    public class ChartListItemInfo : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ChartType { get; set; }
        public string Level { get; set; }
        public bool IsPrivate { get; set; }
        public string Creater { get; set; }
        public string CreateTime { get; set; }
    }
}
