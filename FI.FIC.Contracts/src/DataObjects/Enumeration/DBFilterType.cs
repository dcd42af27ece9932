using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a stored filter (GlobalFilter/TableFilter.FilterType).
    /// </summary>
    [Serializable]
    public enum DBFilterType
    {
        Continuous,
        Discrete
    }
}
