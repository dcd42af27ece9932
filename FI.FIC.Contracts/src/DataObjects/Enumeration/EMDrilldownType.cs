using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Target of a drill-down: another chart, a chart type or a URL.
    /// </summary>
    [Serializable]
    public enum EMDrilldownType
    {
        Chart,
        ChartType,
        Url
    }
}
