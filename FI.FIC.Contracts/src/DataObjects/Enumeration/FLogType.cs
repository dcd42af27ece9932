using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Level of a log entry.
    /// </summary>
    [Serializable]
    public enum FLogType
    {
        INFO,
        WARNING,
        ERROR
    }
}
