using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where a drill-down filter takes its value from (the FilterType column of DrillDownFilter):
    /// 0, the column default, is the plain filter value; Expresion takes it from the filter's
    /// expression.
    /// </summary>
    [Serializable]
    public enum EDrilldownUrlParamSrc
    {
        Expresion = 1
    }
}
