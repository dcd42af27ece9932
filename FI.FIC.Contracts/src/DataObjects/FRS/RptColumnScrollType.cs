using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// How a report column repeats: not at all, for each department or for each location (the designer offers 0, 1, 2).
    /// </summary>
    [Serializable]
    public enum RptColumnScrollType
    {
        None = 0,
        Department = 1,
        Location = 2
    }
}
