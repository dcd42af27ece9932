using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Unit a report amount is shown in. The value is the divisor: the FRS calculator and renderer
    /// divide amounts by (int)unit (e.g. ReportCalculator.FormatNumber, RegularCalculator).
    /// </summary>
    [Serializable]
    public enum RPTCellValueUnit
    {
        One = 1,
        Unit = One,
        Thousand = 1000,
        Thousands = Thousand,
        Million = 1000000,
        Millions = Million
    }
}
