using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Data type of a pivot (stored as an int).
    /// </summary>
    [Serializable]
    public enum PivotDataType
    {
        STRING = 1,
        DATE = 4
    }
}
