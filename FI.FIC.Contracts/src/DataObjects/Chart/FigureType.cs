using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// How a series is drawn.
    /// </summary>
    [Serializable]
    public enum FigureType
    {
        Column,
        StackedColumn,
        Line,
        StackedLine
    }
}
