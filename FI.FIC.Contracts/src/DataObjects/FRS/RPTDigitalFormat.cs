using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Number format of a financial report column (stored as an int; 1 is the standard money format).
    /// </summary>
    [Serializable]
    public enum RPTDigitalFormat
    {
        Normal = 0,
        FormatStand = 1,
        FormatMoney = FormatStand,
        FormatOne = 2,
        FormatTwo = 3,
        Integer = 4,
        Percent = 5,
        FormatPercent = Percent,
        Currency = 6,
        FormatCurrency = Currency,
        Float = 7,
        NoDisplay = 8,
        Negative_In_Brackets = 9,
        Positive_In_Brackets = 10,
        Zero_In_Brackets = 11
    }
}
