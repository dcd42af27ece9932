using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Kind of a right-click menu entry.
    /// </summary>
    [Serializable]
    public enum RMenuType
    {
        UnKnown,
        Board,
        Chart,
        ChartModify,
        EditWorkspace
    }
}
