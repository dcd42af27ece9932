/*
 * Covers several areas: FRS formula evaluation, chart filter lists turned into a provider filter
 * tree, FRPT filter SQL, report rendering and validation of additional filters. The render tests
 * swap the global host for a RealProxy over IFICHost. That proxy forwards every call to a
 * FakeFICHost except the FRS connection string getter, which it answers itself. The class is in
 * the FICHostEnvironment collection, so xUnit does not run it in parallel with other classes of
 * that collection while the global host is replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Web.UI.HtmlControls;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.FrsCalculator;
using FI.FIC.Models.FRPT;
using Tests.FIFIC;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>Cases for FRS formulas, chart and FRPT filters and the report render.</summary>
    [Collection("FICHostEnvironment")]
    public class FormulaFilterAndRenderTests
    {
        /// <summary>The test host, with no FRS database configured (as in ReportRunTests).</summary>
        private sealed class NoFrsDbHost : RealProxy
        {
            /// <summary>
            /// Receives every forwarded call and holds the user list that UseWithAdmin fills.
            /// </summary>
            private readonly FakeFICHost _host = new FakeFICHost();
            public NoFrsDbHost() : base(typeof(IFICHost)) { }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Property getters arrive as method calls named get_ plus the property name. So
                // the FRS connection string getter is matched by that name and answered with an
                // empty string; every other call is invoked on the fake with the same arguments.
                object ret = call.MethodName == "get_FrsDbConnectionString" ? "" : call.MethodBase.Invoke(_host, call.Args);
                // Wraps the result for the transparent proxy, reusing the call's context and
                // message.
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
            /// <summary>
            /// Registers an enabled admin with IID u1 in the fake before installing the proxy as
            /// host. The returned user is then passed to report rendering.
            /// </summary>
            public static FICUserInfo UseWithAdmin()
            {
                var proxy = new NoFrsDbHost();
                var admin = new FICUserInfo { IID = "u1", ID = "admin", UserType = FICUserTypes.Admin, Enabled = true };
                proxy._host.Users.Add(admin.IID, admin);
                FICHostEnvironment.SetHost((IFICHost)proxy.GetTransparentProxy());
                return admin;
            }
        }

        /// <summary>The test host, with its FRS database on the SQL Server stand-in.</summary>
        private sealed class FrsDbHost : RealProxy
        {
            private readonly FakeFICHost _host = new FakeFICHost();
            private readonly string _frsDb;
            /// <summary>
            /// Same as NoFrsDbHost except that the connection string getter returns the database
            /// passed in here.
            /// </summary>
            public FrsDbHost(string frsDb) : base(typeof(IFICHost)) { _frsDb = frsDb; }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object ret = call.MethodName == "get_FrsDbConnectionString" ? _frsDb : call.MethodBase.Invoke(_host, call.Args);
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
            public static FICUserInfo UseWithAdmin(string frsDb)
            {
                var proxy = new FrsDbHost(frsDb);
                var admin = new FICUserInfo { IID = "u1", ID = "admin", UserType = FICUserTypes.Admin, Enabled = true };
                proxy._host.Users.Add(admin.IID, admin);
                FICHostEnvironment.SetHost((IFICHost)proxy.GetTransparentProxy());
                return admin;
            }
        }

        [Fact]
        public void Formula_BraceGroupInsideABraceGroup_IsEvaluated()
        {
            // |(|1-3| - 5)| = |2 - 5| = 3
            Assert.Equal(3m, FI.FIC.FrsCalculator.FormulaParser.GetFormulaValue(new[] { "{{1-3}-5}" }));
            // Braces take the absolute value. Here the inner {1-4} becomes 3, times 3 is 9, and
            // 2-9 = -7, so the outer braces give 7.
            Assert.Equal(7m, FI.FIC.FrsCalculator.FormulaParser.GetFormulaValue(new[] { "{2-{1-4}*3}" }));
        }

        [Fact]
        public void ChartFilters_TwoAndsThenAnOr_GroupTheAndsTogether()
        {
            var filters = new List<ChartFilter>
            {
                new ChartFilter { ColumnName = "Region", OperationString = "=", FilterValue = "'East'", JoinChar = "and" },
                new ChartFilter { ColumnName = "Qty", OperationString = ">", FilterValue = "40", JoinChar = "and" },
                new ChartFilter { ColumnName = "Grade", OperationString = "=", FilterValue = "'A'", JoinChar = "or" },
                new ChartFilter { ColumnName = "Name", OperationString = "=", FilterValue = "'x'" }
            };
            // The last filter has no JoinChar, which marks it as the end of the chain.
            FDataTableProviderFilter tree = new FiltersHelper().ConvertFixedFilterToDTFDPF(filters);
            // (Region and Qty and Grade) or Name
            Assert.False(tree.IsAndLogical);
            // The root joins two items: the grouped ANDs first and the Name filter second.
            Assert.Equal("Name", tree.Items[1].FieldName);
            Assert.True(tree.Items[0].IsAndLogical);
        }

        [Fact]
        public void FrptFilter_OnTheYearColumn_GivesAYearCondition()
        {
            var year = new ExtendFilter { ColumnName = "Year", OperatorString = "=", FilterValue = "2024" };
            // Only the filter list is supplied; the other four arguments are null. The result is
            // keyed by SQL part, and a filter on the Year column lands under "year", not under
            // "Filter".
            Dictionary<string, string> sql = new FRPTExtendedCommon().GetFilterSQL(new[] { year }, null, null, null, null);
            Assert.Equal("((Year = 2024))", sql["year"]);
        }

        [Fact]
        public void FrptFilter_WithAnEmptyValue_AddsNoEmptyCondition()
        {
            var empty = new ExtendFilter { ColumnName = "Account", OperatorString = "=", FilterValue = "" };
            Dictionary<string, string> sql = new FRPTExtendedCommon().GetFilterSQL(new[] { empty }, null, null, null, null);
            // An empty FilterValue produces no condition, so the "Filter" entry stays an empty
            // string.
            Assert.Equal("", sql["Filter"]);
        }

        [Fact]
        public void Render_RowsWhoseHidingParentsFormACycle_AreShown()
        {
            FICUserInfo admin = NoFrsDbHost.UseWithAdmin();
            var rpt = new RegularReportInfo { Name = "P&L", Title = "Result", Digits = 2 };
            ReportColumn desc = rpt.AddColumn();
            desc.ColumnType = RPTColumnType.DescriptionColumn;
            ReportColumn plan = rpt.AddColumn();
            plan.ColumnType = RPTColumnType.FormulaColumn;
            // A constant formula gives every row a value of 5 in this column, with no account data
            // needed.
            plan.Formula = "5";
            // Row 1 hangs on row 2; rows 2 and 3 name each other as parent.
            foreach (var (name, parent) in new[] { ("Sales", "2"), ("Rent", "3"), ("Other", "2") })
            {
                ReportRow row = rpt.AddRow();
                row.RowType = RPTRowType.AccountRow;
                row.Description = name;
                // HidenParentRow names a parent by row number as a string.
                row.HidenParentRow = parent;
            }
            ReportRender render = ReportRender.CreateInstance(rpt, admin, false);
            // Sets a one-month period, March 2024.
            render.FromYear = 2024; render.FromMonth = 3; render.ToYear = 2024; render.ToMonth = 3;

            render.CalcReport();
            EReportDisplayData shown = render.CreateReportDisplayData("", "", true);

            Assert.Equal(0, shown.ErrorCode);
            // Each row's cell values are joined with "|" using the invariant culture. The test
            // expects all three rows to appear despite the cycle.
            string[] texts = shown.DisplayRows.ConvertAll(r => string.Join("|", r.DisplayCells.ConvertAll(c => Convert.ToString(c.Value, CultureInfo.InvariantCulture)))).ToArray();
            Assert.Equal(new[] { "Sales|5", "Rent|5", "Other|5" }, texts);
        }

        // A ParentLocation column shows the top location above the row's location (Oslo under
        // North), not the row description.
        [Fact]
        public void RenderTable_ParentLocationColumn_ShowsTheTopLocationOfTheRow()
        {
            // Creates a fresh database and returns its connection string, which becomes the FRS
            // connection string of the host.
            string frs = Tests.SqlServer.NewDatabase("frsparentloc");
            var conn = new Zenlanix.Data.FISqlConnection(frs);
            conn.ExecSQL("create table sysParams(Parameter nvarchar(100), Value nvarchar(400))");
            conn.ExecSQL("create table Location(ID nvarchar(50), PID nvarchar(50), Description nvarchar(100))");
            conn.ExecSQL("insert into Location(ID,PID,Description) values('L1','','North')");
            conn.ExecSQL("insert into Location(ID,PID,Description) values('L2','L1','Oslo')");
            // The function returns the given location and its direct parent: for L2 it returns
            // Oslo (L2) and North (L1).
            conn.ExecSQL("create function dbo.GetAllParentLocation(@id nvarchar(50)) returns table as return "
                + "(select ID, PID, Description from Location where ID = @id or ID in (select PID from Location where ID = @id))");
            FICUserInfo admin = FrsDbHost.UseWithAdmin(frs);
            var rpt = new RegularReportInfo { Name = "P&L", Title = "Result", Digits = 2 };
            rpt.AddColumn().ColumnType = RPTColumnType.ParentLocation;
            ReportRow row = rpt.AddRow();
            row.RowType = RPTRowType.AccountRow;
            row.Description = "Sales";
            // BranchFilter sets the location of the row, which the ParentLocation column resolves
            // upward.
            row.BranchFilter = "L2";
            ReportRender render = ReportRender.CreateInstance(rpt, admin, false);
            // CreateTableRow is non-public, so it is looked up by its exact signature. The
            // HtmlTable and the bool array are by-ref, so both are passed and read back through
            // the args array.
            MethodInfo createRow = typeof(ReportRender).GetMethod("CreateTableRow", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(HtmlTable).MakeByRefType(), typeof(ReportRow), typeof(bool), typeof(bool), typeof(List<string>),
                    typeof(List<DataTable>), typeof(List<DataTable>), typeof(bool), typeof(bool[]).MakeByRefType() }, null);
            object[] args = { new HtmlTable(), row, true, false, new List<string>(), new List<DataTable>(), new List<DataTable>(), false, new bool[1] };

            createRow.Invoke(render, args);

            // The HtmlTable written into args[0] is read back; its first cell is expected to hold
            // the ID of the top location.
            Assert.Equal("L1", ((HtmlTable)args[0]).Rows[0].Cells[0].InnerHtml);
        }

        // The last additional filter may leave its join word empty.
        [Fact]
        public void AdditionalFilters_LastRowWithoutAJoinWord_AreValid()
        {
            var info = new FI.FIC.Contracts.DataObjects.BLObject.ChartUserSelfInfo
            {
                UserChartFilter = new List<ChartFilter>
                {
                    new ChartFilter { ColumnName = "Region", OperationString = "=", FilterValue = "East", JoinChar = "and", ColumnType = (int)DBDataType.String },
                    new ChartFilter { ColumnName = "Grade", OperationString = "=", FilterValue = "A", JoinChar = "", ColumnType = (int)DBDataType.String }
                }
            };
            // An empty result means the filters passed validation.
            Assert.Equal("", FI.FIC.Models.ChartFilterHandle.AdditionalFilterValidate(info, "en-us"));
        }
    }
}
