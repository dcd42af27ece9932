namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How a total column of a chart's total row is computed: a plain total, a cross total or an expression.
    /// </summary>
    public enum ChartTotalType
    {
        Total,
        CrossTotal,
        Expression,
    }
}
