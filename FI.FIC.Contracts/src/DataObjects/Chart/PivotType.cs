using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Kind of a chart pivot (stored as an int in the chart XML).
    /// </summary>
    [Serializable]
    public enum PivotType
    {
        Pivot = 0,
        PIVOT = Pivot,
        SelectX = 1,
        SelectY = 2,
        SelectZ = 3,
        Y = 4,
        Y_Pivot = Y,
        Lookup = 5,
        Grid = 6,
        Fifrs_Level = 7,
        All = 8
    }
}
