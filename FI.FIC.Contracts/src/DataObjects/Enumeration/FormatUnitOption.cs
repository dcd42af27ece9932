using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Unit a chart Y value is scaled to before it is formatted. The value is the divisor (values are divided by (decimal)unit, e.g. 1000 for thousands), so NoFormat is 1.
    /// </summary>
    [Serializable]
    public enum FormatUnitOption
    {
        NoFormat = 1
    }
}
