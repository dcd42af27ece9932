using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Vertical alignment of a free chart cell or row.
    /// </summary>
    [Serializable]
    public enum VAlignment
    {
        Default = 0,
        Top = 1,
        TopAlign = Top,
        Middle = 2,
        Bottom = 3,
        BottomAlign = Bottom,
        BaseLine = 4
    }
}
