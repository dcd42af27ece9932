/*
 * Defines five line kinds, numbered 0 to 4, each of which can be reached through several alias
 * names.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Line drawn with a displayed report cell.
    /// </summary>
    [Serializable]
    public enum ECellUnderLine
    {
        None = 0,
        OneUnderline = 1,
        /// <summary>
        /// These aliases share the value 1, so ToString on such a value may return any of these
        /// names.
        /// </summary>
        single = OneUnderline,
        Underline = OneUnderline,
        CellUnderLine = OneUnderline,
        DoubleUnderline = 2,
        doublu = DoubleUnderline,
        DoubleLine = DoubleUnderline,
        UpLine = 3,
        TotalUnderLine = 4
    }
}
