using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using Xunit;

namespace Tests.FIDataProviders
{
    /// <summary>
    /// xUnit runs the classes of one named collection one after another, so a host installed
    /// through the static SetHost here is not replaced by another member of the collection while a
    /// test runs.
    /// </summary>
    [Collection("FICHostEnvironment")]
    public class ChartCalculationTests
    {
        /// <summary>
        /// Reflection finds only private or internal instance members with these flags; the fields
        /// and methods reached here are not public.
        /// </summary>
        const BindingFlags Inst = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>The test host, with its FIC database on the SQL Server stand-in (the chart record cap).</summary>
        private sealed class ChartHost : System.Runtime.Remoting.Proxies.RealProxy
        {
            /// <summary>
            /// Every host call except the connection-string getter is passed on to this fake host.
            /// </summary>
            private readonly Tests.FIFIC.FakeFICHost _host = new Tests.FIFIC.FakeFICHost();
            private readonly string _db;
            public ChartHost(string db) : base(typeof(FI.FIC.IFICHost)) { _db = db; }
            /// <summary>
            /// The transparent proxy routes each IFICHost call here as a message, including
            /// property getters, which arrive with names such as get_FICDbConnectionString.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                // Only the FIC database connection string is overridden; any other method is
                // invoked on the fake host with the caller's arguments.
                object ret = call.MethodName == "get_FICDbConnectionString" ? _db : call.MethodBase.Invoke(_host, call.Args);
                // The reply carries just the return value, with no out arguments, and keeps the
                // caller's call context.
                return new System.Runtime.Remoting.Messaging.ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        // 2D and column/line charts: rows whose X values join to the same text ("ab"+"c",
        // "a"+"bc") stay two groups with their own sums.
        [Theory]
        [InlineData("D2")]
        [InlineData("ColumnLine")]
        public void ChartGroupsKeepXCombinationsApart(string kind)
        {
            string db = Tests.SqlServer.NewDatabase("chartgroups");
            var conn = new Zenlanix.Data.FISqlConnection(db);
            conn.ExecSQL("create table SystemParams(IID nvarchar(50), ParamType int, ParamCode nvarchar(100), ParamName nvarchar(100), ParamValue nvarchar(200), ParamMemo nvarchar(200))");
            // The ChartMaxRecords row gives a cap of 100000 records, far above the two rows this
            // test charts.
            conn.ExecSQL("insert into SystemParams(IID,ParamType,ParamCode,ParamName,ParamValue,ParamMemo) values({0},0,'ChartMaxRecords','ChartMaxRecords','100000','')", Guid.NewGuid().ToString());
            FI.FIC.FICHostEnvironment.SetHost((FI.FIC.IFICHost)new ChartHost(db).GetTransparentProxy());
            var dt = new DataTable();
            dt.Columns.Add("A", typeof(string));
            dt.Columns.Add("B", typeof(string));
            dt.Columns.Add("Qty", typeof(decimal));
            // Joined as text, both rows give "abc": "ab"+"c" and "a"+"bc". A grouping that only
            // concatenated the X values would merge them into one group with a Qty of 3.
            dt.Rows.Add("ab", "c", 1m);
            dt.Rows.Add("a", "bc", 2m);
            var data = new BaseChartStructure
            {
                DataTableIID = Guid.Empty.ToString(),
                XS = new List<ChartX> { new ChartX { FieldName = "A" }, new ChartX { FieldName = "B" } },
                YS = new List<ChartY> { kind == "D2" ? new ChartY { FieldName = "Qty", YType = ChartYType.Regular }
                    : new ChartY { FieldName = "Qty", YType = ChartYType.Normal, Unit = (int)FormatUnitOption.NoFormat } },
                Sorts = new List<ChartSort>(),
                ChartSortType = ChartSortType.Normal
            };
            // The D2 item gets a Regular Y and the column/line item a Normal Y with no format, and
            // the same data table feeds either one.
            CustomizableChartItem item = kind == "D2" ? (CustomizableChartItem)new D2ChartItem(data) : new ColumnLineChartItem(data);
            // The data and the load arguments are set straight into private fields, so DoCalculate
            // runs without loading any data table.
            typeof(CustomizableChartItem).GetField("_Data", Inst).SetValue(item, dt);
            typeof(ChartItemBase).GetField("_Args", Inst).SetValue(item, new LoadChartDataArgument());
            var result = new ChartResultData();
            item.GetType().GetMethod("DoCalculate", Inst).Invoke(item, new object[] { result });
            // The third column is read by position. It is expected to hold each group's Qty sum, 1
            // and 2.
            var rows = ((DataTable)result.Data).Rows.Cast<DataRow>().Select(r => r["A"] + "," + r["B"] + "," + r[2]).ToArray();
            Assert.Equal(new[] { "ab,c,1", "a,bc,2" }, rows);
        }

        // Snapshot to FRS: two source rows of one ledger/year/department/location/account/
        // subaccount in different months fill one yearly record, as GetExpressedDataFromMapping
        // writes each row's month amount into the record the tree returns.
        [Fact]
        public void SnapshotRowsOfOneAccountFillOneYearlyRecord()
        {
            var tree = new FI.FIC.ChartCalc.Snapshot.MyNode();
            var result = new List<FI.FRPT.ExtAppGLDataForYear>();
            Func<FI.FRPT.ExtAppGLDataForYear> row = () => new FI.FRPT.ExtAppGLDataForYear
            { LedgerID = 1, Year = 2024, Department = "D", Location = "L", Account = "4000", SubAccount = "00" };
            // Both calls use equal keys but different objects. Do must return the same record for
            // both, so the second amount lands beside the first and result keeps a single entry.
            tree.Do(row(), result).Amount1 = 10m;
            tree.Do(row(), result).Amount2 = 20m;
            Assert.Single(result);
            Assert.Equal(10m, result[0].Amount1);
            Assert.Equal(20m, result[0].Amount2);
        }

        // Sorted trees: a child row may come before its parent's row; parents are still ordered
        // by their own SortOrder.
        [Fact]
        public void SortedTreeParentsListedAfterTheirChildrenKeepTheirSortOrder()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("PID", typeof(string));
            dt.Columns.Add("SortOrder", typeof(int));
            // Both children are listed before their parents: A1 under P2 and B1 under P1.
            dt.Rows.Add("A1", "a1", "P2", 5);
            dt.Rows.Add("B1", "b1", "P1", 6);
            dt.Rows.Add("P2", "Second", DBNull.Value, 2);
            dt.Rows.Add("P1", "First", DBNull.Value, 1);
            SortedTreeNode root = SortedTreeNode.LoadFromDataTable(dt);
            // The roots come out in SortOrder order, P1 (1) before P2 (2), not in the order their
            // rows appear.
            Assert.Equal(new[] { "P1", "P2" }, root.GetChildren(0).Select(n => n.ID).ToArray());
            // The expected order follows the parents: B1, under P1, comes before A1, under P2,
            // even though B1's own SortOrder of 6 is higher than A1's 5.
            Assert.Equal(new[] { "B1", "A1" }, root.GetChildren(-1).Select(n => n.ID).ToArray());
        }

        // Y expressions may name fields whose names hold regex characters.
        [Theory]
        [InlineData("[Amount (USD)]*2")]
        [InlineData("[Cost+Tax]/[Qty.Total]")]
        [InlineData("[Rate (%]+1")]
        public void YExpressionsWithRegexCharactersInFieldNamesAreValid(string exp)
        {
            string err;
            // Each expression names fields in brackets whose names hold characters such as
            // parentheses, '+', '.' or '%'. The unbalanced "(" in "[Rate (%]" would break a
            // pattern that used the name without escaping it.
            Assert.True(FI.FIC.DataProviders.CommonOperation.ValidateYString(exp, 0, new YData[0], out err, false, "en-us"));
        }

        // Free charts: cells on one table whose filters differ only in AND/OR, or a Sum cell and a
        // Count cell with the same filters, each count their own rows.
        [Fact]
        public void FreeChartCellsOnOneTableUseTheirOwnFilters()
        {
            Guid dtIID = Guid.NewGuid();
            var dt = new DataTable();
            dt.Columns.Add("Region", typeof(string));
            dt.Columns.Add("Qty", typeof(int));
            dt.Rows.Add("East", 5);
            dt.Rows.Add("West", 50);
            dt.Rows.Add("North", 1);
            dt.Rows.Add("South", DBNull.Value);
            var item = new FreeChartItem(new BaseChartStructure { DataTableIID = Guid.Empty.ToString() });
            item.DTFieldNameData = new Dictionary<Guid, DataTable> { { dtIID, dt } };
            MethodInfo load = typeof(FreeChartItem).GetMethod("GetDataTableByFilter", Inst, null, new[] { typeof(FreeChartCell), typeof(string[]), typeof(Guid) }, null);
            MethodInfo calc = typeof(FreeChartItem).GetMethod("GetDataByFilterCalc", Inst);
            // A null join gives a cell with no filters. Otherwise the cell gets two filters, Qty >
            // 40 and Region = East, joined by the given word.
            Func<FreeChartCellCalcType, string, FreeChartCell> cell = (type, join) => new FreeChartCell
            {
                CellType = FreeChartCellType.DataItem, CellValue = dtIID + ".Qty", CellCalcType = type,
                DataFilters = join == null ? null : new List<ChartFilter>
                {
                    new ChartFilter { FilterType = EMFilterType.NomalFilter, OrderIndex = 0, ColumnName = "Qty", OperationString = ">", FilterValue = "40", JoinChar = join },
                    new ChartFilter { FilterType = EMFilterType.NomalFilter, OrderIndex = 1, ColumnName = "Region", OperationString = "=", FilterValue = "East" }
                }
            };
            Func<FreeChartCell, string> value = c =>
            {
                // The same argument array goes to the load and then to the calculation, so the
                // calculation works on the rows the cell's own filters selected.
                var args = new object[] { c, new[] { dtIID.ToString(), "Qty" }, dtIID };
                load.Invoke(item, args);
                return (string)calc.Invoke(item, args);
            };
            // With "or": East (region) and West (50 > 40) pass, so the count is 2.
            Assert.Equal("2", value(cell(FreeChartCellCalcType.Count, "or")));
            // With "and": only East matches the region, and its 5 is not above 40, so the count is
            // 0.
            Assert.Equal("0", value(cell(FreeChartCellCalcType.Count, "and")));
            // With no filters: 5 + 50 + 1 = 56, and the null Qty of South adds nothing.
            Assert.Equal("56", value(cell(FreeChartCellCalcType.Sum, null)));
            // The count without filters is 4, so South's row is counted even though its Qty is
            // null.
            Assert.Equal("4", value(cell(FreeChartCellCalcType.Count, null)));
        }

        // FIFRS pivots: "@first"/"@last" on a department or location table left empty by the
        // filters gives no value instead of failing the chart.
        [Theory]
        [InlineData("@first", true)]
        [InlineData("@last", false)]
        public void FirstOrLastOfAnEmptyFifrsPivotTableIsEmpty(string value, bool isTree)
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("PID", typeof(string));
            var item = new FIFRSChartItem(new BaseChartStructure { DataTableIID = Guid.Empty.ToString() });
            MethodInfo m = typeof(FIFRSChartItem).GetMethod("GetFirstOrLastValue", Inst);
            // The table has the ID, Name and PID columns but no rows. Both "@first" as a tree and
            // "@last" as a flat table are expected to give an empty string.
            Assert.Equal("", m.Invoke(item, new object[] { dt, value, isTree, true, "asc" }));
        }

        // A connector data load with a DateTime parameter left unset and without a default sends it as null.
        [Fact]
        public void ConnectorLoad_UnsetDateTimeParameterWithoutDefault_IsSentAsNull()
        {
            Type type = typeof(FI.FIC.DataProviders.DataTableProvider.ConnectorDataTableProvider);
            // The object is created without running any constructor, so only the Parameters list
            // set next is filled. The DateTime parameter "From" has no value and no default.
            object provider = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            type.BaseType.GetProperty("Parameters").SetValue(provider, new List<FI.FIC.DataProviders.DataTableProvider.FParameter> { new FI.FIC.DataProviders.DataTableProvider.FParameter { Name = "From", DataType = DBDataType.DateTime } });
            var cmd = new Zenlanix.Data.Connector.DataObjects.QueryCommand();
            // The method adds one query parameter for "From", and that parameter's text value must
            // be null.
            type.GetMethod("AssignParameterValue", Inst).Invoke(provider, new object[] { cmd, false });
            Assert.Null(Assert.Single(cmd.Parameters).Value);
        }

        // A two-phase connector table read from the data service's copy, with a chart filter
        // set: only the rows the filter lets through come back. (Preview keeps the copy set here;
        // the connector and the data service themselves are not on this machine.)
        [Fact]
        public void TwoPhaseConnectorTableFromTheServiceCopyIsFiltered()
        {
            string fic = Tests.SqlServer.NewDatabase("connfilter"), store = Tests.SqlServer.NewDatabase("conncopy");
            var conn = new Zenlanix.Data.FISqlConnection(fic);
            conn.ExecSQL("create table SystemParams(IID nvarchar(50), ParamType int, ParamCode nvarchar(100), ParamName nvarchar(100), ParamValue nvarchar(400), ParamMemo nvarchar(200))");
            // FICDataServiceDestDbString points at the copy database, so the service manager reads
            // DTCopy from there rather than running the table's SQL against Sales.
            conn.ExecSQL("insert into SystemParams(IID,ParamType,ParamCode,ParamName,ParamValue,ParamMemo) values({0},0,'FICDataServiceDestDbString','FICDataServiceDestDbString',{1},'')", Guid.NewGuid().ToString(), store);
            var copy = new Zenlanix.Data.FISqlConnection(store);
            copy.ExecSQL("create table DTCopy(Region nvarchar(20), Qty int)");
            copy.ExecSQL("insert into DTCopy(Region,Qty) values('East',5)");
            copy.ExecSQL("insert into DTCopy(Region,Qty) values('West',50)");
            FI.FIC.FICHostEnvironment.SetHost((FI.FIC.IFICHost)new ChartHost(fic).GetTransparentProxy());
            var structure = new DataTableStructure
            {
                IID = Guid.NewGuid().ToString(), Type = EMDataTableType.Common, TwoPhasesExecute = true, DataTableSQL = "select Region, Qty from Sales",
                DataConnection = new FDataConnection { ConnectionType = DataConnectionType.CONNECTOR, ConnectionString = "A1@D1@T1@1" },
                TableParams = new List<TableParams>()
            };
            var provider = new FI.FIC.DataProviders.DataTableProvider.ConnectorDataTableProvider(structure, Guid.Empty);
            // The manager is created with the table's IID and reads from the copy table DTCopy,
            // which holds East (5) and West (50).
            var service = new FI.FIC.DataProviders.DataTableProvider.FICDataServiceManager(false, structure.IID) { CopyTableName = "DTCopy" };
            // The provider's private manager field is replaced, so the load reads the prepared
            // copy.
            typeof(FI.FIC.DataProviders.DataTableProvider.ConnectorDataTableProvider).GetField("dsm", Inst).SetValue(provider, service);
            // The filter value keeps its own quotes, 'East', as written in a fixed chart filter.
            provider.ChartFilter = new FI.FIC.DataProviders.DataTableProvider.FiltersHelper().ConvertFixedFilterToDTFDPF(new List<ChartFilter>
            {
                new ChartFilter { ColumnName = "Region", OperationString = "=", FilterValue = "'East'" }
            });

            // Both arguments are passed positionally to the private LoadDataTable, and the result
            // is the loaded table.
            var rows = (DataTable)provider.GetType().GetMethod("LoadDataTable", Inst).Invoke(provider, new object[] { false, true });

            // West is dropped by the chart filter, so only East comes back from the two copied
            // rows.
            Assert.Equal(new[] { "East" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Region"]).ToArray());
        }
    }
}
