using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a data object as stored in the Type column of the DataTable table (a composition
    /// data table is type 2, as EMDataTableType.Composite).
    /// </summary>
    [Serializable]
    public enum EDataObjectType
    {
        EDOT_CompositionDataTable = 2
    }
}
