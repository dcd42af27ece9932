namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where the values of a chart pivot come from and how a date pivot is split.
    /// </summary>
    public enum ChartPivotValueMode
    {
        DataTable,
        SelectableValue,
        InputPivot,
        Column,
        PIVOT,
        COUNT,
        NoAll,
        Day,
        DayMode,
        Month,
        YMD,
        SByDay,
    }
}
