using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Which axis a chart item belongs to.
    /// </summary>
    [Serializable]
    public enum ChartXYZFlag
    {
        X,
        Y,
        Z
    }
}
