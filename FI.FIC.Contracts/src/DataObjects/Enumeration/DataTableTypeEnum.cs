using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a data table as stored in its Type column, for package import.
    /// </summary>
    [Serializable]
    public enum DataTableTypeEnum
    {
        Common = 0,
        Composite = 2,
        Extend = 4
    }
}
