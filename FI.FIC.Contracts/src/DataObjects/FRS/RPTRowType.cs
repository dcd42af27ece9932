/*
 * Lists the kinds of financial report row, with several spellings for most kinds; Enum.Parse
 * accepts any spelling, while ToString of a shared value may return any of its names.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Kind of a financial report row (stored as an int in the report definition). Spellings of one kind share a value.
    /// </summary>
    [Serializable]
    public enum RPTRowType
    {
        /// <summary>
        /// Aliases are equal constants, so a switch may name only one spelling per value; case
        /// labels for both Normal and NormalRow would not compile.
        /// </summary>
        Normal = 0,
        NormalRow = Normal,
        Account = 1,
        AccountRow = Account,
        ActArow = Account,
        Formula = 2,
        FormulaRow = Formula,
        Const = 3,
        ConstRow = Const,
        Constant = Const,
        ConstantValue = Const,
        Blank = 4,
        BlankRow = Blank,
        /// <summary>
        /// Empty is 33, numbered after WarningRow (32) rather than between Blank and Header.
        /// </summary>
        Empty = 33,
        EmptyRow = Empty,
        Header = 5,
        HeaderRow = Header,
        HeadRow = Header,
        Line = 6,
        LineRow = Line,
        PageBreak = 7,
        SeparatePageRow = PageBreak,
        Note = 8,
        Subject = 9,
        AccountAttrRow = 10,
        AccountClass = 11,
        AccountLink = 12,
        AccountSetRow = 13,
        Case = 14,
        CustomColumn = 15,
        Data = 16,
        DiffRow = 17,
        Factor = 18,
        FilterRow = 19,
        Financial = 20,
        Label = 21,
        ReportHeader = 22,
        Segment = 23,
        SetUp = 24,
        Special = 25,
        TestExpression = 26,
        TestText = 27,
        TextData = 28,
        Total = 29,
        TotalSP = 30,
        W_Header = 31,
        WarningRow = 32
    }
}
