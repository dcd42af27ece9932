using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where a drill-down takes the value it passes on from.
    /// </summary>
    [Serializable]
    public enum EDrilldownSrc
    {
        X,
        XAsix = X,
        Y,
        YAsix = Y,
        ZAsix,
        ZValue,
        ZLevel,
        XLevel,
        Pivot,
        PivotValue,
        ChartPivot,
        ChartValue,
        ChartX,
        ChartY,
        DataTableField,
        DataTableFilter,
        DataTableLevelFilter,
        Expression,
        EDS_Expression = Expression,
        EDS_TOP,
        SXS,
        ScatterYValue
    }
}
