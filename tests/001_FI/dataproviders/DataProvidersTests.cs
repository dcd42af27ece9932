/*
 * xUnit cases for the FI data-provider helpers. They cover pivot source filtering over an ID/PID
 * tree, grouped chart Y calculations, tree expansion of filters, parsing of chart filters,
 * expressions and formulas into trees, named resource locks and value formatting. Tree() builds a
 * new five-row table on every call, so no assertion sees a table another call has used or changed.
 * Where results are sorted with OrderBy before comparing, only which values come back is asserted;
 * elsewhere the helper's own order is asserted too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.DataProviders.ResolveConditionHelper;
using Xunit;

namespace Tests.FIDataProviders
{
    public class DataProvidersTests
    {
        /// <summary>A tree of ID/PID rows: 1 (2 (4, 5), 3).</summary>
        static DataTable Tree()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("PID", typeof(string));
            // The root row's PID is an empty string, not DBNull.
            dt.Rows.Add("1", "All", "");
            dt.Rows.Add("2", "East", "1");
            dt.Rows.Add("3", "West", "1");
            dt.Rows.Add("4", "NY", "2");
            dt.Rows.Add("5", "NJ", "2");
            return dt;
        }

        // Pivoting: the options of a data-source pivot left by the user's table (key 0) and
        // global (key 1) filters: each given node with all nodes under it, both sides intersected.
        [Theory]
        [InlineData(new[] { "2" }, null, "2,4,5")]
        [InlineData(null, new[] { "1" }, "1,2,3,4,5")]
        [InlineData(new[] { "2" }, new[] { "4", "3" }, "4")]
        [InlineData(new string[0], new[] { "1" }, "")]
        public void PivotOptionsFollowTheUsersTableAndGlobalFilters(string[] table, string[] global, string expected)
        {
            // Both keys are always present: a null list leaves that side unfiltered, while an
            // empty list matches nothing. Worked: table {2} gives 2,4,5, and global {4,3} gives 4
            // and 3, neither of which has children, so only 4 is in both. Table {} gives nothing,
            // so global {1} adds no rows.
            var filters = new Dictionary<int, List<string>> { { 0, table == null ? null : table.ToList() }, { 1, global == null ? null : global.ToList() } };
            DataTable result = new PivotDataSourceHelper().GetSourceData(Tree(), filters);
            // IDs are sorted before joining, so only the set of returned rows is checked.
            Assert.Equal(expected, string.Join(",", result.Rows.Cast<DataRow>().Select(r => (string)r["ID"]).OrderBy(s => s)));
            DataTable all = Tree();
            // With no filter dictionary at all, the very table passed in comes back, not a copy.
            Assert.Same(all, new PivotDataSourceHelper().GetSourceData(all, null));
        }

        // Chart results: the grouped Y slots are turned into averages, counts and distinct counts
        // by each Y's calculation type; the group's row count is the last slot.
        [Fact]
        public void GroupedYValuesAreAveragedAndCountedByTheirCalculationType()
        {
            var ys = new List<calcuY>
            {
                new calcuY(new ChartY { YType = ChartYType.None, CalcYType = CalcYTypeOption.CalcAvgWtihoutRepeat }),
                new calcuY(new ChartY { YType = ChartYType.None, CalcYType = CalcYTypeOption.Count }),
                new calcuY(new ChartY { YType = ChartYType.None, CalcYType = CalcYTypeOption.CountWithoutRepeat }),
                new calcuY(new ChartY { YType = ChartYType.None, CalcYType = CalcYTypeOption.NoOperation })
            };
            var groups = new Dictionary<string, object[]>
            {
                { "East", new object[] { 30m, 30m, 30m, 30m, 4 } },
                { "West", new object[] { 5m, null, 5m, 5m, 0 } }
            };
            // Each distinct set is keyed by the group name followed by 2, the index of the
            // CountWithoutRepeat Y, and counts as its number of keys.
            var distinct = new Dictionary<string, Dictionary<object, int>>
            {
                { "East2", new Dictionary<object, int> { { "a", 1 }, { "b", 3 } } },
                { "West2", new Dictionary<object, int> { { "c", 1 } } }
            };
            CalcYHelper.CalcAllYValueWtihCalcYTypeOptionFor2D(4, 0, groups, ys, distinct);
            // East: 30 over its 4 rows is 7.5, Count takes the row count 4, the two distinct keys
            // give 2, and NoOperation keeps 30m.
            Assert.Equal(new object[] { 7.5m, 4, 2, 30m, 4 }, groups["East"]);
            // West has 0 rows, so its average is the int 0 instead of a division by zero, its null
            // Count stays null and its one distinct key gives 1. Assert.Equal on object arrays
            // also checks that this 0 is an int, not 0m.
            Assert.Equal(new object[] { 0, null, 1, 5m, 0 }, groups["West"]);
        }

        // Tree of a pivot's ID/PID rows, and the nodes under a node (all, leaves, parents).
        [Fact]
        public void TreeValuesExpandToTheNodesUnderThem()
        {
            TreeNode root = TreeNode.LoadFromDataTable(Tree());
            // FindChild finds the grandchild 4 from the root, so the search goes below the direct
            // children.
            Assert.NotNull(root.FindChild("4"));
            var helper = new FiltersHelper();
            // Node 2 with All yields itself and then both of its children, in that order.
            Assert.Equal(new object[] { "2", "4", "5" }, helper.GetNodeAllChildren("ID", "PID", "2", Tree(), true, EChildNodeType.All, DBDataType.String));
            // The leaves under 1 are 3, 4 and 5; node 2 is left out because it has children.
            Assert.Equal(new object[] { "3", "4", "5" }, helper.GetNodeAllChildren("ID", "PID", "1", Tree(), false, EChildNodeType.Leaves, DBDataType.String).OrderBy(o => o).ToArray());
            // The non-leaves of 1 are 1 and 2, the only nodes that have children.
            Assert.Equal(new object[] { "1", "2" }, helper.GetNodeAllChildren("ID", "PID", "1", Tree(), true, EChildNodeType.NonLeaves, DBDataType.String));

            var filter = new ChartFilter { ColumnName = "Department", OperationString = "=", FilterValue = "2" };
            // An "=" on a node becomes an "in" over that node and every node under it, written
            // back into the same filter object.
            helper.ChangeChartFilter(filter, helper.ChangeFilterAndPivotValues(filter.OperationString, filter.FilterValue, "ID", "PID", Tree(), DBDataType.String));
            Assert.Equal("in", filter.OperationString);
            Assert.Equal("2,4,5", filter.FilterValue);
            // A "<>" over 2,4,5 gives the remaining IDs 1 and 3.
            Assert.Equal(new object[] { "1", "3" }, helper.ChangeFilterAndPivotValues("<>", "2,4,5", "ID", "PID", Tree(), DBDataType.String).OrderBy(o => o).ToArray());
            // An empty value gives null, not an empty list.
            Assert.Null(helper.ChangeFilterAndPivotValues("=", "", "ID", "PID", Tree(), DBDataType.String));
        }

        // "@first"/"@last" pivot defaults pick an index among the options, kept in range.
        [Theory]
        [InlineData("@first", 9, 0)]
        [InlineData("@last", 9, 9)]
        [InlineData("@LAST-2", 9, 7)]
        [InlineData("@first+20", 9, 9)]
        [InlineData("@first-1", 9, 0)]
        [InlineData("@last", -1, 0)]
        public void FirstAndLastExpressionsPickAnIndexInRange(string expression, int maxIndex, int expected)
        {
            // Worked: "@LAST-2" with 9 gives 7, showing that case is ignored. "@first+20" is held
            // to 9, "@first-1" is held to 0, and a maxIndex of -1 (no options) gives 0.
            Assert.Equal(expected, FiltersHelper.GetFirstOrLastExpressResult(expression, maxIndex));
        }

        // Condition helpers: a chart's filters joined by JoinChar ("and" binds closer than "or")
        // and their brackets become one provider filter tree.
        [Fact]
        public void ChartFiltersBecomeOneConditionTree()
        {
            var filters = new List<ChartFilter>
            {
                new ChartFilter { ColumnName = "Region", OperationString = "=", FilterValue = "'East'", JoinChar = "or" },
                new ChartFilter { ColumnName = "Qty", OperationString = ">", FilterValue = "40", JoinChar = "and", LeftChar = "(" },
                new ChartFilter { ColumnName = "Grade", OperationString = "in", FilterValue = "('A','B')", RightChar = ")" }
            };
            // The tree reads Region = 'East' or (Qty > 40 and Grade in ('A','B')): the top node is
            // the or, and its second item is the bracketed and.
            FDataTableProviderFilter tree = new FiltersHelper().ConvertFixedFilterToDTFDPF(filters);
            Assert.False(tree.IsAndLogical);
            Assert.Equal("Region", tree.Items[0].FieldName);
            // The quotes around 'East' are gone from the stored value.
            Assert.Equal("East", tree.Items[0].Value);
            FDataTableProviderFilter and = tree.Items[1];
            Assert.True(and.IsAndLogical);
            Assert.Equal(FilterOperator.GreaterThan, and.Items[0].Operator);
            Assert.Equal(FilterOperator.In, and.Items[1].Operator);
            // The in-list text is split into its items with their quotes removed.
            Assert.Equal(new object[] { "A", "B" }, and.Items[1].Values);
            Assert.True(tree.IsValid);
            // An empty filter list gives null rather than an empty tree.
            Assert.Null(new FiltersHelper().ConvertFixedFilterToDTFDPF(new List<ChartFilter>()));

            var postOrder = new List<char>();
            // In A+(B*C) the bracket makes * go before +. This gives the postfix ABC*+ and a tree
            // whose root + has the * node as its right operand.
            ParseExpession.ParseToPostOrder("A+(B*C)", postOrder);
            Assert.Equal("ABC*+", new string(postOrder.ToArray()));
            Node root = ParseExpession.ConvertPostOrderToTree(postOrder);
            Assert.Equal("+", root.Operator);
            Assert.Equal("*", root.ROperand.Operator);
            // Compare gives 1 when the first operator binds closer than the second. A bracket
            // can't be compared and throws a plain Exception, the exact type Assert.Throws
            // requires.
            Assert.Equal(1, OperatorString.Compare('*', '+'));
            Assert.Throws<Exception>(() => OperatorString.Compare('(', '+'));
        }

        // Values are typed by their column type; text that does not convert gives the type's default.
        [Theory]
        [InlineData(DBDataType.Integer, "3.0", 3)]
        [InlineData(DBDataType.Integer, "x", 0)]
        [InlineData(DBDataType.Boolean, "Yes", true)]
        [InlineData(DBDataType.String, "abc", "abc")]
        public void FilterValuesAreTypedByTheColumn(DBDataType type, string text, object expected)
        {
            // Worked: "3.0" for Integer becomes the int 3, "x" falls back to 0 and "Yes" for
            // Boolean gives true. The boxed type of the result must match the expected value's
            // type as well.
            Assert.Equal(expected, new FiltersHelper().ValidateValue(type, text, "=", true));
        }

        // Formula check of calculated Y columns: the operator and bracket structure must hold.
        [Theory]
        [InlineData("A1+B2*(C3-1)", true)]
        [InlineData("A1+*B2", false)]
        [InlineData("(A1+B2", false)]
        [InlineData("", true)]
        public void FormulasAreCheckedByTheirStructure(string formula, bool valid)
        {
            // Two operators in a row or an unclosed bracket fail the check, while an empty formula
            // counts as valid.
            Assert.Equal(valid, new FormulaParser().FormulaIsValid(formula));
        }

        // Named locks of snapshots, jobs and plug-ins: one holder at a time, no waiting.
        [Fact]
        public void AResourceIsHeldByOneHolderUntilReleased()
        {
            string res = Guid.NewGuid().ToString();
            Assert.True(FI.FIC.DataProviders.ResourceMutex.GetLock(res, "run1", 60));
            // A second request by run1, written in other case, also succeeds: holder names ignore
            // case, and the holder may ask again.
            Assert.True(FI.FIC.DataProviders.ResourceMutex.GetLock(res, "RUN1", 60));
            Assert.False(FI.FIC.DataProviders.ResourceMutex.GetLock(res, "run2", 60));
            // A release by a name that does not hold the lock changes nothing.
            FI.FIC.DataProviders.ResourceMutex.ReleaseLock(res, "run2");
            Assert.False(FI.FIC.DataProviders.ResourceMutex.GetLock(res, "run2", 60));
            FI.FIC.DataProviders.ResourceMutex.ReleaseLock(res, "run1");
            // Once run1 releases the lock, run2 can take it.
            Assert.True(FI.FIC.DataProviders.ResourceMutex.GetLock(res, "run2", 60));
        }

        [Fact]
        public void ArithmeticExpressionsEvaluateWithPrecedence()
        {
            // Worked: (1+2) is 3, times the unary -3 gives -9, and over 4 gives the decimal -2.25.
            Assert.Equal(-2.25m, new ArithmeticClass("(1+2)*-3/4").ExpValue());
            // Division by zero surfaces as DivideByZeroException rather than as an infinity or a
            // parse error.
            Assert.Throws<DivideByZeroException>(() => new ArithmeticClass("1/0").ExpValue());
        }

        // The value formatters: the date, number, integer and text formats of the format lists.
        [Theory]
        [InlineData("FI.FIC.FormatDate", "MMMdyyyy", "Jun 5,2024")]
        [InlineData("FI.FIC.FormatDate", "MMddyyyyHHmm", "06/05/2024 13:07")]
        [InlineData("FI.FIC.FormatNumberic", "Float2FwithNegative", "(12,345.68)")]
        [InlineData("FI.FIC.FormatNumberic", "Float2FwithDollar", "($12,345.68)")]
        [InlineData("FI.FIC.FormatInteger", "IntegerWithSeparator", "-12,345")]
        [InlineData("FI.FIC.FormatString", "Days", "customize text -12345.6789")]
        public void ValueFormattersFormatValues(string formatClass, string name, string expected)
        {
            // Each format string is read by reflection from a static field of the named class in
            // DataFormat's assembly, so the test uses whatever that field currently holds.
            string format = (string)typeof(DataFormat).Assembly.GetType(formatClass).GetField(name).GetValue(null);
            // Date formats get 5 June 2024 13:07, integer formats get the long -12345, and the
            // rest get the decimal -12345.6789.
            object value = formatClass == "FI.FIC.FormatDate" ? (object)new DateTime(2024, 6, 5, 13, 7, 0)
                : formatClass == "FI.FIC.FormatInteger" ? (object)-12345L : -12345.6789m;
            // The en-us culture gives the month name Jun and comma thousands separators. The two
            // number formats round .6789 to .68 and show the negative value in parentheses.
            Assert.Equal(expected, DataFormat.FormatSingleValue(format, value, "en-us"));
        }
    }
}
