/*
 * Lists the budget column kinds without explicit values, so each name takes its position counting
 * from 0: Description is 0, EnterValue 1, and so on.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Kind of a budget column.
    /// </summary>
    [Serializable]
    public enum BudgetColumnType
    {
        Description,
        EnterValue,
        Lines,
        Trend,
        LA,
        Budget,
        LAP,
        LP,
        Criteria,
        DataEntry,
        SubAccount,
        LocationID,
        DepartmentID,
        Sum,
        Formula,
        PercentOfPayroll,
        InputText,
        YTD,
        RYTD,
        /// <summary>
        /// Inserting or reordering names shifts the value of every later name, such as 月度 at 19.
        /// </summary>
        月度,
        Adjust,
        Amount,
        Data,
        FixedColumn,
        LevelJournalColumn,
        LocationColumn,
        Text,
        TimeColumn,
        Total,
        UD,
        YTDColumn
    }
}
