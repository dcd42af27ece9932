/*
 * Tests BudgetFormula.CalcFormula on a small budget: two data rows, two formula rows, two data
 * columns and a formula column C = A-B. The cases check how summed entries, row formulas and
 * column formulas combine, how a depth argument cuts evaluation short and how a value selector
 * changes what is summed. Each call gets a freshly built budget and a new BudgetCache, so no
 * cached value carries from one call to the next.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT.Budget;
using Xunit;

namespace Tests.FIModels
{
    public class BudgetFormulaTests
    {
        /// <summary>
        /// These identifiers are new on each run. The tests depend only on entries pointing at the
        /// same IIDs as the rows and columns.
        /// </summary>
        private static readonly Guid ColA = Guid.NewGuid(), ColB = Guid.NewGuid(), ColC = Guid.NewGuid();
        private static readonly Guid Row1 = Guid.NewGuid(), Row2 = Guid.NewGuid(), Row3 = Guid.NewGuid(), Row4 = Guid.NewGuid();

        /// <summary>
        /// Row1/ColA has two entries (100 and 5), and the expected 105 shows that entries for one
        /// cell are summed. Row4 "[10]-1" mixes a bracketed constant with a reference to row 1.
        /// </summary>
        private static BudgetInfo Budget()
        {
            var budget = new BudgetInfo
            {
                Columns = new List<BudgetColumn>
                {
                    new BudgetColumn { IID = ColA, OrderIndex = 1 },
                    new BudgetColumn { IID = ColB, OrderIndex = 2 },
                    new BudgetColumn { IID = ColC, OrderIndex = 3, Formula = "A-B" },
                },
                Cells = new List<BudgetCell>
                {
                    new BudgetCell { IID = Row1, OrderIndex = 1, CellType = BudgetCellType.Data },
                    new BudgetCell { IID = Row2, OrderIndex = 2, CellType = BudgetCellType.Data },
                    new BudgetCell { IID = Row3, OrderIndex = 3, CellType = BudgetCellType.Formula, Formula = "1 + 2" },
                    new BudgetCell { IID = Row4, OrderIndex = 4, CellType = BudgetCellType.Formula, Formula = "[10]-1" },
                },
                DataEntries = new List<BudgetDataEntry>
                {
                    new BudgetDataEntry { BudgetCellIID = Row1, BudgetColumnIID = ColA, BudgetData = 100 },
                    new BudgetDataEntry { BudgetCellIID = Row1, BudgetColumnIID = ColA, BudgetData = 5 },
                    new BudgetDataEntry { BudgetCellIID = Row2, BudgetColumnIID = ColA, BudgetData = 40 },
                    new BudgetDataEntry { BudgetCellIID = Row1, BudgetColumnIID = ColB, BudgetData = 30 },
                    new BudgetDataEntry { BudgetCellIID = Row2, BudgetColumnIID = ColB, BudgetData = 10 },
                },
            };
            return budget;
        }

        /// <summary>
        /// Worked cases: (3,1) = 105 + 40 = 145; (1,3) = A - B = 105 - 30 = 75; (3,3) = 145 - (30 +
        /// 10) = 105; (4,1) = 10 - 105 = -95. A row 9 or column 9 that does not exist gives 0.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 105)]
        [InlineData(3, 1, 145)]
        [InlineData(1, 3, 75)]
        [InlineData(3, 3, 105)]
        [InlineData(4, 1, -95)]
        [InlineData(9, 1, 0)]
        [InlineData(1, 9, 0)]
        public void CalcFormula_SumsEntriesAndFollowsRowAndColumnFormulas(int row, int col, int expected)
        {
            Assert.Equal((decimal)expected, BudgetFormula.CalcFormula(Budget(), row, col, new BudgetCache()));
        }

        [Fact]
        public void CalcFormula_UsesTheSelector_AndStopsAtTheDepth()
        {
            // The selector doubles each entry, so Row1/ColA is 2*100 + 2*5 = 210.
            Assert.Equal(210m, BudgetFormula.CalcFormula(Budget(), 1, 1, 100, new BudgetCache(), e => e.BudgetData * 2));
            // At depth 1 the formula row 3 cannot reach its data rows and yields 0. Depth 2 is
            // enough to give 145.
            Assert.Equal(0m, BudgetFormula.CalcFormula(Budget(), 3, 1, 1, new BudgetCache()));
            Assert.Equal(145m, BudgetFormula.CalcFormula(Budget(), 3, 1, 2, new BudgetCache()));
            // A null budget gives 0 rather than an exception.
            Assert.Equal(0m, BudgetFormula.CalcFormula(null, 1, 1, new BudgetCache()));
        }

        [Fact]
        public void GetHashKey_TellsCellAndColumnApart()
        {
            Assert.Equal(BudgetFormula.GetHashKey(Row1, ColA), BudgetFormula.GetHashKey(Row1, ColA));
            // The key depends on argument order, so swapping cell and column gives a different
            // key.
            Assert.NotEqual(BudgetFormula.GetHashKey(Row1, ColA), BudgetFormula.GetHashKey(ColA, Row1));
        }
    }
}
