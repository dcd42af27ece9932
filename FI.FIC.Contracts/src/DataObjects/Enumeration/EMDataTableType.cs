using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a FIC data table (stored in DataTable.Type).
    /// </summary>
    [Serializable]
    public enum EMDataTableType
    {
        Common = 0,
        Normal = Common,
        SQL = Common,
        SQLDataTable = Common,
        Advanced = 1,
        CustomCommand = Advanced,
        Composite = 2,
        Transformation = 3,
        TRANSFORM = Transformation,
        Extended = 4,
        Inner = 5,
        EmbedDataTable = 6
    }
}
