using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How a gauge takes its scale value from the data rows.
    /// </summary>
    [Serializable]
    public enum GuageScaleValueType
    {
        Default,
        Average,
        Max,
        Min,
        Last
    }
}
