using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Spreading of fixed budget amounts over periods.
    /// </summary>
    public static class BudgetDataPush
    {
        /// <summary>
        /// The number of periods a fixed cell's amount is spread over: the count in the cell's
        /// Ratio when it holds a positive whole number, else the twelve months of a year.
        /// </summary>
        public static int CalcFixedCellTypeBaseMultiple(BudgetCell cell)
        {
            int periods;
            if (cell != null && int.TryParse(cell.Ratio, out periods) && periods > 0)
            {
                return periods;
            }
            return 12;
        }
    }
}
