using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Horizontal alignment of a report column or cell (stored as an int); Inherit takes the alignment of the level above.
    /// </summary>
    [Serializable]
    public enum RPTAlignment
    {
        Inherit = 0,
        Left = 1,
        Center = 2,
        Right = 3
    }
}
