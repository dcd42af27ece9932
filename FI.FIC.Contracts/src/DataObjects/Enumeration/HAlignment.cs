using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Horizontal alignment of a free chart cell, row or column (Default/General: as the value's kind suggests).
    /// </summary>
    [Serializable]
    public enum HAlignment
    {
        Default = 0,
        General = Default,
        Left = 1,
        LeftAlign = Left,
        Center = 2,
        Right = 3,
        RightAlign = Right
    }
}
