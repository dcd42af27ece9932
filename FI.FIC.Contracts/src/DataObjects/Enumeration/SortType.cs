namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// What a chart sort entry orders by: the chart's own order, a pivot, a value or a Y field.
    /// </summary>
    public enum SortType
    {
        Chart,
        Pivot,
        Value,
        Y,
    }
}
