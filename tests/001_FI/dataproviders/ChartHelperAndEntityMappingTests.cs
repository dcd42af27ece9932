using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Models.FRPT;
using Xunit;

namespace Tests.FIDataProviders
{
    /// <summary>
    /// Cases for the chart helpers and the FRPT entity mapping.
    /// </summary>
    public class ChartHelperAndEntityMappingTests
    {
        // Chart rows sorted by two ascending fields: the first field decides whenever it differs.
        [Fact]
        public void RowsSortByTheFirstFieldBeforeTheSecond()
        {
            var dt = new DataTable();
            dt.Columns.Add("Region", typeof(string));
            dt.Columns.Add("Amount", typeof(int));
            dt.Rows.Add("East", 30);
            dt.Rows.Add("West", 10);
            dt.Rows.Add("East", 20);
            var sorts = new List<ChartSort>
            {
                new ChartSort { SortField = "Region", SortDirection = "ASC" },
                new ChartSort { SortField = "Amount", SortDirection = "ASC" }
            };
            var comparer = new DataRowCompareHelper(sorts)
            {
                FieldTypesDict = new Dictionary<string, DBDataType> { { "Region", DBDataType.STR }, { "Amount", DBDataType.INT } }
            };

            List<DataRow> rows = dt.Rows.Cast<DataRow>().ToList();
            rows.Sort(comparer);

            Assert.Equal(new[] { "East 20", "East 30", "West 10" }, rows.Select(r => r["Region"] + " " + r["Amount"]).ToArray());
        }

        // A flat table (no parent column) is handled: "@all" gives every row, also where the
        // caller asks for a tree, as the scatter chart's roll-up does.
        [Fact]
        public void LevelHelperOnAFlatTableGivesAllRows()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Rows.Add("A");
            dt.Rows.Add("B");

            var helper = new XPivotLevelHelper(dt, "ID", "PID");

            Assert.Equal(new[] { "A", "B" }, helper.ComputeSpecialLevelChildren("@all", DBDataType.STR, 0, true).Select(r => (string)r["ID"]).ToArray());
        }

        public class Holder
        {
            public string Name { get; set; }
            public string Code { get { return "fixed"; } }
            public double Rate { get; set; }
        }

        // A get-only property whose name matches a filled column is left alone; the others map.
        [Fact]
        public void EntityMappingSkipsGetOnlyProperties()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Code", typeof(string));
            dt.Rows.Add("North", "X1");

            Holder h = dt.Rows[0].ToEntity<Holder>();

            Assert.Equal("North|fixed", h.Name + "|" + h.Code);
        }

        // A database null for a double column sets the property to 0.
        [Fact]
        public void DynamicSetterTurnsDbNullIntoZeroForADouble()
        {
            var h = new Holder { Rate = 2.5 };
            new DynamicHelper<Holder>("set_Rate", "Rate").SetValue(h, DBNull.Value, typeof(double));
            Assert.Equal(0d, h.Rate);
        }
    }
}
