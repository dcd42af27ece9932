using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
            private readonly FakeFICHost _host = new FakeFICHost();
            public NoFrsDbHost() : base(typeof(IFICHost)) { }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Only the FRS connection string is replaced with an empty one; every other member
                // goes to the fake host.
                object ret = call.MethodName == "get_FrsDbConnectionString" ? "" : call.MethodBase.Invoke(_host, call.Args);
                // The return message carries no out arguments, so proxied members must not rely on
                // them.
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
            public static FICUserInfo UseWithAdmin()
            {
                var proxy = new NoFrsDbHost();
                var admin = new FICUserInfo { IID = "u1", ID = "admin", UserType = FICUserTypes.Admin, Enabled = true };
                // The admin is registered with the host so the render can run as this user.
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
            // 1-4 = -3 and |-3| = 3, so 3*3 = 9, 2-9 = -7, and |-7| = 7.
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
            FDataTableProviderFilter tree = new FiltersHelper().ConvertFixedFilterToDTFDPF(filters);
            // (Region and Qty and Grade) or Name
            Assert.False(tree.IsAndLogical);
            Assert.Equal("Name", tree.Items[1].FieldName);
            Assert.True(tree.Items[0].IsAndLogical);
        }

        [Fact]
        public void FrptFilter_OnTheYearColumn_GivesAYearCondition()
        {
            var year = new ExtendFilter { ColumnName = "Year", OperatorString = "=", FilterValue = "2024" };
            Dictionary<string, string> sql = new FRPTExtendedCommon().GetFilterSQL(new[] { year }, null, null, null, null);
            // A year filter is returned under its own "year" key, in double brackets.
            Assert.Equal("((Year = 2024))", sql["year"]);
        }

        [Fact]
        public void FrptFilter_WithAnEmptyValue_AddsNoEmptyCondition()
        {
            var empty = new ExtendFilter { ColumnName = "Account", OperatorString = "=", FilterValue = "" };
            Dictionary<string, string> sql = new FRPTExtendedCommon().GetFilterSQL(new[] { empty }, null, null, null, null);
            // An empty value leaves the "Filter" entry as empty text.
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
            plan.Formula = "5";
            // Row 1 hangs on row 2; rows 2 and 3 name each other as parent.
            foreach (var (name, parent) in new[] { ("Sales", "2"), ("Rent", "3"), ("Other", "2") })
            {
                ReportRow row = rpt.AddRow();
                row.RowType = RPTRowType.AccountRow;
                row.Description = name;
                // The hiding parent is named by its row number as text.
                row.HidenParentRow = parent;
            }
            ReportRender render = ReportRender.CreateInstance(rpt, admin, false);
            // The report covers one month, March 2024.
            render.FromYear = 2024; render.FromMonth = 3; render.ToYear = 2024; render.ToMonth = 3;

            render.CalcReport();
            EReportDisplayData shown = render.CreateReportDisplayData("", "", true);

            Assert.Equal(0, shown.ErrorCode);
            string[] texts = shown.DisplayRows.ConvertAll(r => string.Join("|", r.DisplayCells.ConvertAll(c => Convert.ToString(c.Value, CultureInfo.InvariantCulture)))).ToArray();
            // Rows caught in a parent cycle are shown, each with the formula value 5.
            Assert.Equal(new[] { "Sales|5", "Rent|5", "Other|5" }, texts);
        }
    }
}
