namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// One condition of a scatter plot style: field, operator and value, with the brackets before
    /// and after it and the logical word (and/or) that joins it to the next condition.
    /// </summary>
    public class ScatterPlotFilter : FICDataTransferObject
    {
        public string FieldName { get; set; }
        public string OperatorString { get; set; }
        public string FilterValue { get; set; }
        public string LeftMark { get; set; }
        public string RightMark { get; set; }
        public string LogicMark { get; set; }
    }
}
