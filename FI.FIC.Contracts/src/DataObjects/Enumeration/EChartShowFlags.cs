using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Which columns a dimension chart shows for an X item: its key, its name, or both.
    /// </summary>
    [Serializable]
    [Flags]
    public enum EChartShowFlags
    {
        None = 0,
        ShowKeyColumn = 1,
        ShowNameColumn = 2
    }
}
