using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a chart filter item.
    /// </summary>
    [Serializable]
    public enum EMFilterType
    {
        Normal = 0,
        NomalFilter = Normal,
        GroupFilter = 1,
        Pivot = 2,
        Custom = 3,
        Fixed = 4
    }
}
