using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Kind of a financial report cell (stored as CellType).
    /// </summary>
    [Serializable]
    public enum RPTCellType
    {
        Description,
        Account,
        Formula,
        CellFormula,
        RatioFormula,
        ConstValue
    }
}
