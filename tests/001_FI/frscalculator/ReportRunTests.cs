/*
 * Runs the regular report calculator and renderer on a report built in code, with three rows:
 * Sales, Rent marked negative, and Total with the row formula "1+2". Each test first calls
 * UseWithAdmin, which swaps the shared host for a proxy: the proxy answers the FRS connection
 * string with an empty string and forwards every other call to a FakeFICHost. LedgerCalculator
 * replaces the ledger read with a dictionary keyed "row,column". The tests then compare formula
 * rows and columns against values worked out by hand. The admin user registered on that host is
 * passed to every calculator and renderer built afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using FI.FIC.Models.FRPT;
using Tests.FIFIC;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>
    /// The report calculator and renderer run on a report built in the test. The host names no FRS
    /// database, so FRSParam gives its defaults; the ledger amounts come through the calculator's
    /// own hook (GetAccountCellValueFromDB), the other cells are formulas and constants.
    /// </summary>
    [Collection("FICHostEnvironment")]
    public class ReportRunTests
    {
        /// <summary>The test host, but with no FRS database configured.</summary>
        private sealed class NoFrsDbHost : RealProxy
        {
            /// <summary>
            /// The wrapped fake host. Every call the proxy does not intercept lands here, and
            /// UseWithAdmin adds its user to this instance's list.
            /// </summary>
            private readonly FakeFICHost _host = new FakeFICHost();
            public NoFrsDbHost() : base(typeof(IFICHost)) { }
            /// <summary>
            /// Every interface call on the transparent proxy arrives here as a message. A property
            /// read reaches Invoke under the name "get_" plus the property name.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Only the connection-string getter is answered here. Any other method is
                // reflected onto _host with the caller's arguments, so an exception from the fake
                // arrives wrapped by MethodBase.Invoke.
                object ret = call.MethodName == "get_FrsDbConnectionString" ? "" : call.MethodBase.Invoke(_host, call.Args);
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
            /// <summary>
            /// Registers an enabled admin under IID "u1" and installs the proxy as the shared host.
            /// It returns the user so the test can hand it to the calculator.
            /// </summary>
            public static FICUserInfo UseWithAdmin()
            {
                var proxy = new NoFrsDbHost();
                var admin = new FICUserInfo { IID = "u1", ID = "admin", UserType = FICUserTypes.Admin, Enabled = true };
                proxy._host.Users.Add(admin.IID, admin);
                // SetHost replaces the host for everything that runs later. The xUnit collection
                // attribute keeps tests that share FICHostEnvironment from running in parallel.
                FICHostEnvironment.SetHost((IFICHost)proxy.GetTransparentProxy());
                return admin;
            }
        }

        /// <summary>Ledger amounts per "row,column", through the calculator's virtual ledger read.</summary>
        private sealed class LedgerCalculator : RegularCalculator
        {
            /// <summary>
            /// Keys are "row order,column order", so "1,2" is Sales in the first amount column. A
            /// read with no matching key throws KeyNotFoundException, so each account cell the
            /// calculator reads needs an entry.
            /// </summary>
            public readonly Dictionary<string, decimal> Ledger = new Dictionary<string, decimal>();
            public LedgerCalculator(Report rpt, FICUserInfo user) : base(rpt, user) { }
            /// <summary>
            /// Gives each row the department "D" plus its order index, so row 1 reports "D1". The
            /// first test expects the Total row to report "D1,D2", joined from rows 1 and 2.
            /// </summary>
            protected override decimal GetAccountCellValueFromDB(ReportRow row, ReportColumn col, string filter, out string depts, out string locs)
            {
                depts = "D" + row.OrderIndex;
                locs = "";
                return Ledger[row.OrderIndex + "," + col.OrderIndex];
            }
        }

        /// <summary>
        /// Columns are added in argument order, so the first tuple becomes column 1 (A) and the
        /// second becomes column 2 (B). Rows are always Sales, Rent and Total, with Total summing
        /// rows 1 and 2 by order index.
        /// </summary>
        private static RegularReportInfo BuildReport(params (RPTColumnType type, string title, string formula)[] cols)
        {
            var rpt = new RegularReportInfo { Name = "P&L", Title = "Result", Digits = 2 };
            foreach (var c in cols)
            {
                ReportColumn col = rpt.AddColumn();
                col.ColumnType = c.type;
                col.Title1 = c.title;
                col.Formula = c.formula;
            }
            AddRow(rpt, RPTRowType.AccountRow, "Sales", "");
            AddRow(rpt, RPTRowType.AccountRow, "Rent", "").Negative = true;
            AddRow(rpt, RPTRowType.FormulaRow, "Total", "1+2");
            return rpt;
        }

        private static ReportRow AddRow(Report rpt, RPTRowType type, string description, string formula)
        {
            ReportRow row = rpt.AddRow();
            row.RowType = type;
            row.Description = description;
            row.Formula = formula;
            return row;
        }

        [Fact]
        public void Calculate_FillsLedgerCells_ThenFormulaRowsAndColumns()
        {
            FICUserInfo admin = NoFrsDbHost.UseWithAdmin();
            RegularReportInfo rpt = BuildReport((RPTColumnType.DescriptionColumn, "Account", ""),
                (RPTColumnType.AccountMoneyColumn, "Actual", ""), (RPTColumnType.AccountMoneyColumn, "Budget", ""),
                (RPTColumnType.FormulaColumn, "Variance", "B-C"), (RPTColumnType.FormulaColumn, "Plan", "C*2+10"));
            // The month range is given backwards (6 to 1 in one year). The assertion below expects
            // the calculator to leave FromMonth 1 and ToMonth 6.
            var calc = new LedgerCalculator(rpt, admin) { FromYear = 2024, FromMonth = 6, ToYear = 2024, ToMonth = 1 };
            // Only columns 2 and 3 are account columns, so these four keys cover every ledger
            // read. Columns 4 and 5 are formulas over them.
            calc.Ledger.Add("1,2", 1000m); calc.Ledger.Add("1,3", 800m);
            calc.Ledger.Add("2,2", 300m); calc.Ledger.Add("2,3", 350m);

            calc.Calculate("en-us");

            Assert.Equal(ReportCalcErrorTypes.None, calc.ErrorType);
            Assert.Equal(new[] { 1, 6 }, new[] { calc.FromMonth, calc.ToMonth });
            Assert.NotEqual(CalculatorHelper.GuidEmpty, calc.CalcID);
            ReportCalculationResult cells = calc.CellResults;
            // Rent is a negative row; the total row adds rows 1 and 2 in every amount column.
            Assert.Equal(new[] { 1000m, 800m, 200m, 1610m }, new[] { cells.GetCellValue(1, 2), cells.GetCellValue(1, 3), cells.GetCellValue(1, 4), cells.GetCellValue(1, 5) });
            Assert.Equal(new[] { -300m, -350m, 50m, -690m }, new[] { cells.GetCellValue(2, 2), cells.GetCellValue(2, 3), cells.GetCellValue(2, 4), cells.GetCellValue(2, 5) });
            // Total is 700 = 1000 - 300 and 450 = 800 - 350. Plan is 910 = 450*2+10, the column
            // formula applied to the Total's own Budget cell, not 1610 + (-690) = 920. So for a
            // cell on both a formula row and a formula column, the column formula's result is the
            // one kept.
            Assert.Equal(new[] { 700m, 450m, 250m, 910m }, new[] { cells.GetCellValue(3, 2), cells.GetCellValue(3, 3), cells.GetCellValue(3, 4), cells.GetCellValue(3, 5) });
            cells.GetCellValue(3, 2, out string depts, out _);
            Assert.Equal("D1,D2", depts);
            // Column 1 is the description column, so no numeric cell is stored for it.
            Assert.False(cells.Exists(1, 1));
            // Rent's stored -300 is expected to display in parentheses.
            Assert.StartsWith("(300", cells.GetCellFormatedValue(2, 2));
        }

        [Fact]
        public void Calculate_FormulaRowNamingItself_IsAFormulaError()
        {
            FICUserInfo admin = NoFrsDbHost.UseWithAdmin();
            RegularReportInfo rpt = BuildReport((RPTColumnType.DescriptionColumn, "Account", ""), (RPTColumnType.AccountMoneyColumn, "Actual", ""));
            // Row 3 now names itself ("1+3"), which the calculator must report rather than
            // evaluate.
            rpt.GetRow(3).Formula = "1+3";
            var calc = new LedgerCalculator(rpt, admin);
            calc.Ledger.Add("1,2", 1m); calc.Ledger.Add("2,2", 2m);

            calc.Calculate("en-us");

            Assert.Equal(ReportCalcErrorTypes.Formula, calc.ErrorType);
            // The message is formatted with column 2, the only amount column, and row 3, the
            // self-referencing row.
            Assert.Equal(string.Format(ReportCalculator.FormulaAtColRowIsIncorrect, 2, 3), calc.LastError);
        }

        [Fact]
        public void Render_ShowsTitlesDescriptionsAndCalculatedValues()
        {
            FICUserInfo admin = NoFrsDbHost.UseWithAdmin();
            // No ledger column: the renderer's own calculator needs no database for these cells.
            RegularReportInfo rpt = BuildReport((RPTColumnType.DescriptionColumn, "Account", ""),
                (RPTColumnType.FormulaColumn, "Plan", "1250"), (RPTColumnType.FormulaColumn, "Triple", "B*3"));
            // With a RegularReportInfo, CreateInstance is expected to give a RegularRender.
            ReportRender render = ReportRender.CreateInstance(rpt, admin, false);
            Assert.IsType<RegularRender>(render);
            render.FromYear = 2024; render.FromMonth = 3; render.ToYear = 2024; render.ToMonth = 3;

            render.CalcReport();
            // The display data the FRS service and the print manager render (the HTML table's
            // footer reads the user's department list from the FRS database).
            EReportDisplayData shown = render.CreateReportDisplayData("", "", true);

            Assert.Equal(0, shown.ErrorCode);
            Assert.Equal("Result|P&L", shown.Title + "|" + shown.Name);
            // Each display row becomes its cell values joined by "|". The invariant culture keeps
            // 1250 free of grouping separators.
            string[] texts = shown.DisplayRows.ConvertAll(r => string.Join("|", r.DisplayCells.ConvertAll(c => Convert.ToString(c.Value, CultureInfo.InvariantCulture)))).ToArray();
            // Every row, Total included, shows the constant 1250 and 3 * 1250 = 3750. Total does
            // not show 2500 from its "1+2" row formula, so here too the column formula's value is
            // the one shown.
            Assert.Equal(new[] { "Sales|1250|3750", "Rent|1250|3750", "Total|1250|3750" }, texts);
        }
    }
}
