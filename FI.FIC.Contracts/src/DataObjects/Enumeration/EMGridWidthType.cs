using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a saved grid column layout (stored by name in GridWidth.ObjectType).
    /// </summary>
    [Serializable]
    public enum EMGridWidthType
    {
        Chart,
        ColumnWidth,
        Management
    }
}
