using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Which figures are copied into a budget from a data source: actual figures or committed (forecast) figures.
    /// </summary>
    [Serializable]
    public enum BudgetEntryType
    {
        Actual,
        Commit
    }
}
