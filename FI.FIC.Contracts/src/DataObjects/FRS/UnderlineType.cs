using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Underline of a budget cell.
    /// </summary>
    [Serializable]
    public enum UnderlineType
    {
        None = 0,
        Single = 1,
        SingleLine = Single,
        Double = 2,
        DoubleLine = Double
    }
}
