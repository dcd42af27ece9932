/*
 * Tests the in-memory model RegularReportInfo without a database. BuildReport makes a report of
 * four columns and four rows through AddColumn and AddRow, and each test asks the model about it.
 * The tests cover which kind a cell resolves to, visible columns and header titles, row insertion,
 * department and location filters, account ranges, saving and loading a cell's display flags,
 * copying a cell to another report, and switching the language of texts. Rows and columns are
 * addressed by order starting at 1, and an order past the end gives false or an empty string
 * rather than an exception.
 */
using System;
using System.Data;
using System.Reflection;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>
    /// A small regular report built in the test: which cells the calculator reads from the ledger,
    /// from a constant or from a formula, and what the renderer shows of rows and columns.
    /// </summary>
    public class ReportDefinitionTests
    {
        //     A (description)  B (account amounts)  C (formula B*2)  D (hidden)
        // 1   Sales, accounts 4000-4099
        // 2   Rent, constant RENT
        // 3   Total = 1+2
        // 4   header row
        private static RegularReportInfo BuildReport()
        {
            var rpt = new RegularReportInfo { Name = "P&L", Digits = 2 };
            AddColumn(rpt, RPTColumnType.DescriptionColumn, "Account", "");
            AddColumn(rpt, RPTColumnType.AccountMoneyColumn, "Actual", "");
            // Entered in lower case; the first test expects it back as "B*2".
            AddColumn(rpt, RPTColumnType.FormulaColumn, "Double", "").Formula = "b*2";
            // Only the second title level is set, and the column is hidden, so it is left out of
            // ActualDisplayColumnCount and its LowestLevelTitleIndex is 1.
            AddColumn(rpt, RPTColumnType.AccountMoneyColumn, "", "Hidden").Visible = false;

            ReportRow sales = AddRow(rpt, RPTRowType.AccountRow, "Sales");
            // Bounds given without sub-accounts; AccountFilters shows them widened to 400000000
            // and 409999999.
            sales.AddAccountFilter("4000", "", "4099", "");
            // ConstID makes Rent's account-column cell a constant cell although the row type is
            // AccountRow.
            AddRow(rpt, RPTRowType.AccountRow, "Rent").ConstID = "RENT";
            AddRow(rpt, RPTRowType.FormulaRow, "Total").Formula = "1+2";
            // A header row, whose cells are of none of the three kinds.
            AddRow(rpt, RPTRowType.HeaderRow, "");
            return rpt;
        }

        /// <summary>
        /// Typed on Report so the helper works on any report built from it.
        /// </summary>
        private static ReportColumn AddColumn(Report rpt, RPTColumnType type, string title1, string title2)
        {
            ReportColumn col = rpt.AddColumn();
            col.ColumnType = type;
            col.Title1 = title1;
            col.Title2 = title2;
            return col;
        }

        private static ReportRow AddRow(Report rpt, RPTRowType type, string description)
        {
            ReportRow row = rpt.AddRow();
            row.RowType = type;
            row.Description = description;
            return row;
        }

        [Fact]
        public void CellKinds_DecideWhatTheCalculatorReads()
        {
            RegularReportInfo rpt = BuildReport();
            // Row 1 is an account row and column 2 an account money column, so (1,2) reads from
            // the ledger. The same row in formula column 3 does not, and Rent at (2,2) is a
            // constant cell instead.
            Assert.True(rpt.IsAccountCell(1, 2));
            Assert.False(rpt.IsAccountCell(1, 3));
            Assert.False(rpt.IsAccountCell(2, 2));
            Assert.True(rpt.IsConstCell(2, 2));
            // The same answer when the cell is addressed by the row and column InnerIDs.
            Assert.True(rpt.IsConstCell(rpt.GetRow(2).InnerID, rpt.GetColumn(2).InnerID));
            Assert.True(rpt.IsFormulaCell(3, 2));
            // A formula column makes the cell a formula cell even in an account row, while the
            // description column (1,1) is not.
            Assert.True(rpt.IsFormulaCell(1, 3));
            Assert.False(rpt.IsFormulaCell(1, 1));
            Assert.False(rpt.IsAccountCell(4, 2) || rpt.IsConstCell(4, 2) || rpt.IsFormulaCell(4, 2));
            Assert.False(rpt.IsDelOrLocDescriptionCell(1, 1));
            // Row 9 does not exist, and the answer is false, not an exception.
            Assert.False(rpt.IsAccountCell(9, 2));
            Assert.Equal("B*2", rpt.GetColumn(3).Formula);
        }

        [Fact]
        public void VisibleColumnsAndHeaderLevels_DecideTheRenderedHeader()
        {
            RegularReportInfo rpt = BuildReport();
            // Four columns with one hidden leave 3 shown.
            Assert.Equal(3, rpt.ActualDisplayColumnCount);
            // Level 0 holds Account, Actual and Double. Levels 1 and 2 are empty in every visible
            // column; the hidden column's "Hidden" does not count.
            Assert.False(rpt.ColumnHeaderIsEmpty(0));
            Assert.True(rpt.ColumnHeaderIsEmpty(1));
            Assert.True(rpt.ColumnHeaderIsEmpty(2));

            ReportColumn hidden = rpt.GetColumn(4);
            Assert.Equal(new[] { "", "Hidden", "" }, hidden.Titles);
            Assert.Equal(1, hidden.LowestLevelTitleIndex);
            hidden.BaseMonths = -2;
            // BaseMonths -2 gives the period string "-2~0".
            Assert.Equal("-2~0", hidden.BasePeriodString);
        }

        [Fact]
        public void InsertRow_RenumbersTheRowsBelow()
        {
            RegularReportInfo rpt = BuildReport();
            ReportRow rent = rpt.GetRow(2);
            // InsertRow(2) puts the new row at order 2 and moves Rent and every row below it down
            // by one, so orders run 1 to 5 without gaps.
            ReportRow inserted = rpt.InsertRow(2);
            Assert.Equal(2, inserted.OrderIndex);
            Assert.Equal(3, rent.OrderIndex);
            // Lookup by InnerID still returns the same object after the move.
            Assert.Same(rent, rpt.GetRowByRowInnerID(rent.InnerID));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, rpt.Rows.ConvertAll(r => r.OrderIndex));
        }

        [Fact]
        public void RowFilters_GiveTheDepartmentAndLocationOfACell()
        {
            RegularReportInfo rpt = BuildReport();
            rpt.GetRow(1).DepartmentFilter = "D100";
            // The SpecialNodeID filter yields an empty location ID.
            rpt.GetRow(2).BranchFilter = Report.SpecialNodeID;
            Assert.Equal("D100", rpt.GetDepartmentColumnDepartmentID(1, 2));
            Assert.Equal("", rpt.GetLocationColumnLocationID(2, 2));
            Assert.Equal("", rpt.GetDepartmentColumnDepartmentID(9, 2));
        }

        [Fact]
        public void AccountFilters_AreRangesOfFullAccounts_WithoutDuplicates()
        {
            ReportRow sales = BuildReport().GetRow(1);
            AccountFilter range = sales.AccountFilters[0];
            Assert.Equal("400000000", range.From);
            Assert.Equal("409999999", range.To);

            // The same bounds again return the stored filter, not a second one, so Count stays at
            // 2 after the next, different range.
            AccountFilter again = sales.AddAccountFilter("4000", "", "4099", "");
            Assert.Same(range, again);
            AccountFilter sub = sales.AddAccountFilter("5000", "7", "5000", "12");
            // The sub-accounts fill the last digits: 5000 with sub-account 7 gives 500000007.
            Assert.Equal("500000007|500000012", sub.From + "|" + sub.To);
            Assert.Equal(2, sales.AccountFilters.Count);
            Assert.True(new AccountFilter().IsEmpty);
        }

        // A saved cell's display flags come back when the cell is loaded again.
        [Fact]
        public void CellDisplayFlags_AreReadBackAsSaved()
        {
            RegularReportInfo rpt = BuildReport();
            var cell = new ReportCell(rpt) { Row = rpt.GetRow(1), Column = rpt.GetColumn(2), Percentages = 1, Bold = 1, UnderLine = 2, DisplayAsRed = 1 };
            // CreateCellDatatable gives the table layout into which FillSaveTable writes one row
            // per cell.
            DataTable saved = ReportCell.CreateCellDatatable();
            cell.FillSaveTable(saved);
            var loaded = new ReportCell(rpt);

            // InitObjData is private; invoking it with the saved DataRow reads the values back as
            // a load would.
            typeof(ReportCell).GetMethod("InitObjData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loaded, new object[] { saved.Rows[0] });

            // UnderLine is 2 while the other flags are 1, so the check shows each flag is read
            // from its own column.
            Assert.Equal(new[] { 1, 1, 2, 1 }, new[] { loaded.Percentages, loaded.Bold, loaded.UnderLine, loaded.DisplayAsRed });
        }

        // A text saved on a cell copied to another report leaves the source cell's text as it was.
        [Fact]
        public void CopyToOtherReport_TextSavedOnTheCopy_LeavesTheSourceText()
        {
            RegularReportInfo rpt = BuildReport(), other = BuildReport();
            var cell = new ReportCell(rpt) { Row = rpt.GetRow(1), Column = rpt.GetColumn(2) };
            cell.Resources.Add("fr-fr", new ReportCellRes { LGID = "fr-fr", Description = "Ventes" });
            ReportCell copy = cell.CopyToOtherReport(other, other.GetRow(1), other.GetColumn(2));
            copy.Description = "Chiffre";
            // BeforeSave writes the copy's Description into its own fr-fr resource, and the source
            // cell's resource still reads Ventes.
            copy.BeforeSave("fr-fr");
            Assert.Equal("Ventes|Chiffre", cell.Resources["fr-fr"].Description + "|" + copy.Resources["fr-fr"].Description);
        }

        [Fact]
        public void SetLGID_ShowsTheTextsOfTheLanguage()
        {
            RegularReportInfo rpt = BuildReport();
            rpt.Resources.Add("fr-fr", new ReportRes { LGID = "fr-fr", TableName = "Résultat", Title = "T" });
            rpt.GetRow(1).Resources.Add("fr-fr", new ReportRowRes { LGID = "fr-fr", Description = "Ventes" });
            rpt.GetColumn(2).Resources.Add("fr-fr", new ReportColumnRes { LGID = "fr-fr", Title1 = "Réel" });
            // fr-fr replaces the report name and title, the row description and the column title
            // with the resource texts.
            rpt.SetLGID("fr-fr");
            Assert.Equal("Résultat|T|Ventes|Réel", rpt.Name + "|" + rpt.Title + "|" + rpt.GetRow(1).Description + "|" + rpt.GetColumn(2).Title1);
            // A language with no resources keeps the texts last shown, so the row still reads
            // Ventes.
            rpt.SetLGID("de-de");
            Assert.Equal("Ventes", rpt.GetRow(1).Description);
        }
    }
}
