using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Whether a chart item takes its values from a data source (stored as UseDataSource: 0 no, 1 yes).
    /// </summary>
    [Serializable]
    public enum EUseDataSourceType
    {
        NO = 0,
        YES = 1
    }
}
