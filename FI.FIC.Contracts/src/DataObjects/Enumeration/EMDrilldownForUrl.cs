using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of URL a drill-down opens.
    /// </summary>
    [Serializable]
    public enum EMDrilldownForUrl
    {
        Default,
        Custom
    }
}
