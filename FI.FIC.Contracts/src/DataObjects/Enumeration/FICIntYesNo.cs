using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// An int flag as stored in the FIC tables: 0 no, 1 yes.
    /// </summary>
    [Serializable]
    public enum FICIntYesNo
    {
        No = 0,
        Yes = 1
    }
}
