using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Horizontal alignment of a displayed report cell.
    /// </summary>
    [Serializable]
    public enum ECellAlignment
    {
        Left = 0,
        Center = 1,
        Middle = Center,
        Right = 2
    }
}
