using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Horizontal alignment of a grid column.
    /// </summary>
    [Serializable]
    public enum ColumnHorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
