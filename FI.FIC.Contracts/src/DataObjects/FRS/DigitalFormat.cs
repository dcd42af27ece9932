using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Number format of a budget column.
    /// </summary>
    [Serializable]
    public enum DigitalFormat
    {
        Auto,
        Currency,
        DollarAndPenny,
        Float,
        General,
        Integer,
        NoDigit,
        Number,
        Percent,
        Percentage,
        Simple,
        Whole
    }
}
