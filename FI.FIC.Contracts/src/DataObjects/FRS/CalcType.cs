using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// How budget data is copied from the ledger: the actual figures of the period (time line) or the average of the same period over three years (moving average).
    /// </summary>
    [Serializable]
    public enum CalcType
    {
        TimeLine = 0,
        实绩 = TimeLine,
        MovingAve = 1,
        平均 = MovingAve
    }
}
