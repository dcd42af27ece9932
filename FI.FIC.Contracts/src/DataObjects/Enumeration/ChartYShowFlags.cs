using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How a Y item taken from a data source is captioned: by its ID and name, and/or by its key caption.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ChartYShowFlags
    {
        None = 0,
        ShowIDName = 1,
        ShowKeyCaption = 2
    }
}
