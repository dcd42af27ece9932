using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Direction of a sort.
    /// </summary>
    [Serializable]
    public enum SortDirection
    {
        Asc,
        Desc
    }
}
