using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// State of a right on an object (stored as an int).
    /// </summary>
    [Serializable]
    public enum OperationRightValue
    {
        Closed = 0,
        Opened = 1
    }
}
