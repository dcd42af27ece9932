using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Values of a budget grid by row (cell OrderIndex) and column (column OrderIndex). A column
    /// with a formula computes from other columns ("A-B", "B7": letters name columns, digits a
    /// row, a bare letter the same row); otherwise a cell with a formula computes from other rows
    /// of the same column ("1+3-5": bare numbers are rows, "[12.5]" a constant); any other cell
    /// sums its data entries. References nest at most depth levels deep.
    /// </summary>
    public static class BudgetFormula
    {
        /// <summary>
        /// One key for a cell and column pair.
        /// </summary>
        public static long GetHashKey(Guid cellIID, Guid columnIID)
        {
            return ((long)cellIID.GetHashCode() << 32) | (uint)columnIID.GetHashCode();
        }

        public static decimal CalcFormula(BudgetInfo budget, int row, int col, BudgetCache cache)
        {
            return CalcFormula(budget, row, col, 100, cache, null);
        }

        public static decimal CalcFormula(BudgetInfo budget, int row, int col, int depth, BudgetCache cache)
        {
            return CalcFormula(budget, row, col, depth, cache, null);
        }

        /// <summary>
        /// The value at (row, col). selector gives the value of one data entry (its BudgetData
        /// when null). An unknown row or column, or running out of depth, gives 0.
        /// </summary>
        public static decimal CalcFormula(BudgetInfo budget, int row, int col, int depth, BudgetCache cache, Func<BudgetDataEntry, decimal> selector)
        {
            if (budget == null || depth <= 0)
            {
                return 0;
            }
            BudgetCell cell = (budget.Cells ?? new List<BudgetCell>()).FirstOrDefault(m => m.OrderIndex == row);
            BudgetColumn column = (budget.Columns ?? new List<BudgetColumn>()).FirstOrDefault(m => m.OrderIndex == col);
            if (cell == null || column == null)
            {
                return 0;
            }
            if (!string.IsNullOrWhiteSpace(column.Formula))
            {
                return Evaluate(FormulaParser.SplitFormula(column.Formula), term =>
                {
                    string colItem, rowItem;
                    FormulaParser.ExtractFormulaItemColAndRowItem(term, out colItem, out rowItem);
                    if (colItem == "")
                    {
                        return Number(term);
                    }
                    int refRow = string.IsNullOrEmpty(rowItem) ? row : FormulaParser.ConvertRowFomulaRowIdxToInt(rowItem);
                    return CalcFormula(budget, refRow, FormulaParser.LetterToIndex(colItem.ToUpperInvariant()), depth - 1, cache, selector);
                });
            }
            if ((cell.CellType == BudgetCellType.Formula || cell.CellType == BudgetCellType.GroupFormula) && !string.IsNullOrWhiteSpace(cell.Formula))
            {
                return Evaluate(FormulaParser.SplitFormulaForBudget(cell.Formula), term =>
                {
                    if (term.StartsWith("[") && term.EndsWith("]"))
                    {
                        return Number(term.Substring(1, term.Length - 2));
                    }
                    return CalcFormula(budget, FormulaParser.ConvertRowFomulaRowIdxToInt(term), col, depth - 1, cache, selector);
                });
            }
            Func<BudgetDataEntry, decimal> value = selector ?? (m => m.BudgetData);
            return (budget.DataEntries ?? new List<BudgetDataEntry>())
                .Where(m => m != null && m.BudgetCellIID == cell.IID && m.BudgetColumnIID == column.IID)
                .Sum(value);
        }

        /// <summary>
        /// Puts each term's value in place (in parentheses, so signs stay right) and computes the
        /// arithmetic; a formula that cannot be computed gives 0.
        /// </summary>
        private static decimal Evaluate(string[] items, Func<string, decimal> termValue)
        {
            var sb = new StringBuilder();
            foreach (string item in items)
            {
                string term = item.Trim();
                if (term == "")
                {
                    continue;
                }
                if (FormulaParser.IsOperaterSign(term))
                {
                    sb.Append(term);
                }
                else
                {
                    sb.Append('(').Append(termValue(term).ToString(CultureInfo.InvariantCulture)).Append(')');
                }
            }
            return FormulaParser.GetFormulaValue(new[] { sb.ToString() });
        }

        private static decimal Number(string text)
        {
            decimal result;
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}
