using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// What a mapped table cell holds; values above EDataValue carry data.
    /// </summary>
    [Serializable]
    public enum ETableCellMap
    {
        EText,
        EDataValue
    }
}
