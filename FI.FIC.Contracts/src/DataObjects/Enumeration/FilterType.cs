using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a global or table filter (stored as an int).
    /// </summary>
    [Serializable]
    public enum FilterType
    {
        Continuous,
        Discrete
    }
}
