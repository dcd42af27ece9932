using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// The Y axis a series is drawn against (Series.YAxisType holds it as a number; 0, the default, is the left axis).
    /// </summary>
    [Serializable]
    public enum YAxis
    {
        LeftYAxis = 0,
        RightYAxis = 1
    }
}
