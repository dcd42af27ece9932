/*
 * Defines three underline kinds, numbered 0 to 2, each spelled several ways; every alias parses to
 * the same numeric value.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Underline drawn under a report row or cell.
    /// </summary>
    [Serializable]
    public enum RPTUnderlineType
    {
        None = 0,
        NoUnderline = None,
        Single = 1,
        SingleLine = Single,
        OneUnderline = Single,
        Underline = Single,
        Under = Single,
        SolidLine = Single,
        Double = 2,
        DoubleLine = Double,
        DoubleUnder = Double,
        DoubleUnderline = Double,
        /// <summary>
        /// Doubleline differs from DoubleLine only in case, so a case-sensitive Enum.Parse tells
        /// them apart, yet both give 2.
        /// </summary>
        Doubleline = Double
    }
}
