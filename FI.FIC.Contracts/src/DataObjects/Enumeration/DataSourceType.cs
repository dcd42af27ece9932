using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where a chart item or plug-in takes its values from: a data table, a data container, or the alert system.
    /// </summary>
    [Serializable]
    public enum DataSourceType
    {
        Datatable,
        DataContainer,
        AlertSystem
    }
}
