/*
 * Tests helpers of the models library one at a time: the grid total expression evaluator reached
 * through reflection, ObjectAssistance.DeepClone on nullables, lists and nested objects, and the
 * save check of UserRightValidate. A second class in the FIC site collection takes its user ID
 * from the shared site fixture and checks OtherManager.DeduplicationPivots on a pivot with no
 * selected or default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Tests.FIC;
using Xunit;

namespace Tests.FIModels
{
    public class GridTotalCloneAndRightTests
    {
        /// <summary>The grid total's expression evaluation (OtherManager.GetExpressValue).</summary>
        private static object ExpressValue(string expression, DataTable table, List<ChartGridColumn> columns, out string format)
        {
            // Parameters in order: field name, number format, columns, expression, table, and a
            // slot for the out parameter, which Invoke fills and is read back from args[5].
            var args = new object[] { "F_Amount", "{0:N2}", columns, expression, table, null };
            object value = typeof(OtherManager).GetMethod("GetExpressValue", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            format = (string)args[5];
            return value;
        }

        private static DataTable AmountTable()
        {
            var table = new DataTable("T");
            table.Columns.Add("F_Amount", typeof(decimal));
            // Three rows with DBNull in the middle, so the tests include a null amount.
            table.Rows.Add(1m);
            table.Rows.Add(DBNull.Value);
            table.Rows.Add(3m);
            return table;
        }

        private static List<ChartGridColumn> AmountColumns()
        {
            // Amount is the caption written inside brackets in expressions; it maps to the field
            // F_Amount.
            return new List<ChartGridColumn> { new ChartGridColumn { Caption = "Amount", ExpressionFieldName = "F_Amount" } };
        }

        [Fact]
        public void GridTotal_EmptyBrackets_DoesNotHang()
        {
            string format;
            // Task.Run with a 5 second Wait turns an endless loop into a failed assertion rather
            // than a stalled test run; the task itself keeps running.
            var run = Task.Run(() => ExpressValue("sum([ ]) + [Amount]", AmountTable(), AmountColumns(), out format));
            Assert.True(run.Wait(5000), "the total expression did not finish");
        }

        [Fact]
        public void GridTotal_CountByCaption_IsTheRowCountAsInteger()
        {
            string format;
            object value = ExpressValue("count([Amount])", AmountTable(), AmountColumns(), out format);
            // count([Amount]) gives 3, counting the DBNull row too, and the format comes back as
            // {0} instead of the {0:N2} passed in.
            Assert.Equal(3, Convert.ToInt32(value));
            Assert.Equal("{0}", format);
        }

        public class CloneEntity
        {
            public int? Count { get; set; }
            public List<string> Names { get; set; }
            public List<int> Numbers { get; set; }
        }

        [Fact]
        public void DeepClone_CopiesNullablesAndListsOfStringsAndValues()
        {
            var source = new CloneEntity { Count = 7, Names = new List<string> { "a", "b" }, Numbers = new List<int> { 4, 5 } };
            var copy = new CloneEntity();
            ObjectAssistance.DeepClone(source, copy);
            Assert.Equal(7, copy.Count);
            Assert.Equal(new[] { "a", "b" }, copy.Names);
            Assert.Equal(new[] { 4, 5 }, copy.Numbers);
            // The list is a new instance holding the same values.
            Assert.NotSame(source.Numbers, copy.Numbers);
        }

        public class CloneOwner
        {
            public string Name { get; set; }
            public CloneEntity Inner { get; set; }
        }

        // A nested object is copied, so editing the copy leaves the source (a cached entity) as it was.
        [Fact]
        public void DeepClone_CopiesNestedObjects()
        {
            var source = new CloneOwner { Name = "o", Inner = new CloneEntity { Count = 3 } };
            var copy = new CloneOwner();
            ObjectAssistance.DeepClone(source, copy);
            // Changing the copy's nested object checks that the source's object was not shared.
            copy.Inner.Count = 9;
            Assert.Equal("o", copy.Name);
            Assert.NotSame(source.Inner, copy.Inner);
            Assert.Equal(3, source.Inner.Count);
        }

        [Fact]
        public void SaveRight_PersonalLevel0ObjectWithoutCreator_IsAllowed()
        {
            var user = new UserParameters { LoginUserIID = Guid.NewGuid().ToString(), CanAccessSave = true };
            // A level 0 object with a null Creater, and a user allowed to save.
            var data = new MenuData { Level = 0, Creater = null };
            object allowed = typeof(UserRightValidate).GetMethod("PermissionValidate", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { true, user, data, JudgePermissionType.Save });
            Assert.True((bool)allowed);
        }
    }

    [Collection("FIC site")]
    public class PivotDeduplicationTests
    {
        private readonly FICSiteFixture Site;
        public PivotDeduplicationTests(FICSiteFixture site) { Site = site; }

        [Fact]
        public void DeduplicationPivots_PivotWithoutSelectionOrDefault_KeepsNoSelection()
        {
            // One item, with nothing selected and no default.
            var pivot = new Pivot { PivotItemList = new[] { new PivotItem { Value = "A", Text = "A" } } };
            Pivot[] result = new OtherManager().DeduplicationPivots(new QueryPivots { Pivots = new[] { pivot } }, Site.UserIID, "en-us");
            Assert.Single(result);
            // The single pivot comes back with SelectedValues holding one null rather than the
            // item's value A.
            Assert.Equal(new string[] { null }, result[0].SelectedValues);
        }
    }
}
