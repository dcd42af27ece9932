/*
 * Lists budget cell kinds with explicit values, several of which are aliases sharing one number.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Kind of a budget cell.
    /// </summary>
    [Serializable]
    public enum BudgetCellType
    {
        Blank = 0,
        /// <summary>
        /// BlankRow and EmptyRow are aliases of Blank, so all three are 0 and compare equal;
        /// ToString on 0 may return any of these names.
        /// </summary>
        BlankRow = Blank,
        EmptyRow = Blank,
        Header = 1,
        Comment = 2,
        Value = 3,
        Column = 4,
        Criteria = 5,
        Others = 6,
        Trend = 7,
        Account = 8,
        AccountSum = 9,
        Accounts = 10,
        FixedAccounts = 11,
        BudgetText = 12,
        Calc = 13,
        Data = 14,
        /// <summary>
        /// 数据列 and 函数值 share the values of Data (14) and Formula (20), so they are not separate
        /// kinds.
        /// </summary>
        数据列 = Data,
        DataEntryCell = 15,
        Description = 16,
        FactorCell = 17,
        FinancialData = 18,
        FixedFomula = 19,
        Formula = 20,
        函数值 = Formula,
        FormulaMask = 21,
        GroupFormula = 22,
        MergeArea = 23,
        Number = 24,
        RateCell = 25,
        TextData = 26
    }
}
