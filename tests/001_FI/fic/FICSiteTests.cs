using System;
using System.Data.SqlClient;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.FIC
{
    /// <summary>
    /// FIC's jobs through /fic/FICService.ashx as the site joins them: a user signed in through the
    /// site's host, answered from the FIC database on the SQL Server stand-in.
    /// </summary>
    [Collection("FIC site")]
    public class FICSiteTests
    {
        private readonly FICSiteFixture Site;
        public FICSiteTests(FICSiteFixture site) { Site = site; }

        private static readonly Type Mgmt = typeof(IFICManagement), Query = typeof(IFICQuery);

        /// <summary>A database on the stand-in with a Sales table; the data connection to it.</summary>
        internal static DataConnectionStructure SalesConnection(string name)
        {
            string cs = SqlServer.NewDatabase("sales");
            using (var conn = new SqlConnection(cs))
            {
                conn.Open();
                new SqlCommand("create table Sales(Region nvarchar(50), City nvarchar(50), Month int, Amount decimal(18,2));"
                    + "insert into Sales values('East','NY',1,10),('East','NY',2,20),('East','NJ',1,5),('West','LA',1,7),('West','LA',2,8)", conn).ExecuteNonQuery();
            }
            var b = new SqlConnectionStringBuilder(cs);
            return new DataConnectionStructure
            {
                ConnectionName = name, ConnectionType = DataConnectionType.MSSQL,
                DetailProperties = new DataConnectionProperty { ServerName = b.DataSource, DBName = b.InitialCatalog, UserName = b.UserID, PassWord = b.Password }
            };
        }

        // Add a data connection to a database on the stand-in: tested, saved, read back; a
        // connection to a database that is not there fails its test.
        [Fact]
        public void DataConnection_IsTestedSavedAndReadBack()
        {
            DataConnectionStructure dc = SalesConnection("Sales DC");
            Site.Result(Mgmt, "TestDataConnection", dc);
            Site.Result(Mgmt, "SaveDataConnection", dc);

            var list = (FDataConnectionDefines[])Site.Result(Mgmt, "GetDataConnections");
            FDataConnectionDefines saved = Assert.Single(list, c => c.ConnectionName == "Sales DC");
            var back = (DataConnectionStructure)Site.Result(Mgmt, "GetDataConnectionStruct", saved.IID);
            Assert.Equal(dc.DetailProperties.DBName, back.DetailProperties.DBName);
            Assert.Equal(DataConnectionType.MSSQL, back.ConnectionType);

            dc.DetailProperties.DBName = "no_such_db";
            Assert.NotEqual(0u, Site.Call(Mgmt, "TestDataConnection", dc).ErrorCode);
        }

        // The FIC licence (refused by the Fleet stand-in: no data tables, no charts) refuses a new
        // data table and a new chart.
        [Fact]
        public void Licence_RefusesANewDataTableAndANewChart()
        {
            Assert.Equal("VALRITRA_FIC_Client_Modules_DataTableWizard_A126", Site.Result(Mgmt, "IsOverstep", 0L, 1L));
            Assert.Equal(true, Site.Result(Mgmt, "OverstepChatMaxQuantity", 1L));
            Assert.Equal(true, Site.Result(Mgmt, "OverstepDatatableMaxQuantity", 1L));
        }

        // The user's own settings are saved and read back; a request with a session the Fleet
        // server does not know is nobody's and leaves them as they are.
        [Fact]
        public void UserSettings_AreSavedAndReadBack()
        {
            var options = new UserParameters { AutoRotateBoards = true, AutoRotateBoardsInterval = "45", DefaultShowRefreshTime = true, DefaultSkin = "Dark" };
            Site.Result(Mgmt, "SaveUserOptions", options, "me@example.com");
            var read = (UserParameters)Site.Result(Query, "GetUserParameters");
            Assert.True(read.AutoRotateBoards);
            Assert.Equal("45", read.AutoRotateBoardsInterval);
            Assert.True(read.DefaultShowRefreshTime);

            Site.CallAs("no-such-session", Mgmt, "SaveUserOptions", new UserParameters { AutoRotateBoardsInterval = "99" }, "");
            Assert.Equal("45", ((UserParameters)Site.Result(Query, "GetUserParameters")).AutoRotateBoardsInterval);
        }

        /// <summary>The data table's definition: SQL on the connection with a parameter, months from 2 by default.</summary>
        private static DataTableStructure SalesTable(string dcIID)
        {
            return new DataTableStructure
            {
                IID = Guid.NewGuid().ToString(), DTTypeIID = Guid.Empty.ToString(), DataTableName = "Sales from month", ConnectionIID = dcIID, Type = EMDataTableType.SQL, IsActive = true,
                DataTableSQL = "select Region, City, Month, Amount from Sales where Month >= @FromMonth",
                TableParams = new List<TableParams> { new TableParams { IID = Guid.NewGuid().ToString(), Name = "@FromMonth", Caption = "From month", DataType = DBDataType.Integer, ParaDefValue = "2",
                    ParentDTIID = Guid.Empty.ToString(), ParentParamIID = Guid.Empty.ToString(), ParamRelation = Guid.Empty.ToString() } }
            };
        }

        // The data table's preview runs its SQL on the data connection with the parameter's default
        // value, and reports the database's error for SQL that does not run.
        [Fact]
        public void DataTablePreview_RunsTheSqlWithItsParameter()
        {
            Dashboard d = Build();
            DataTableStructure dts = SalesTable(d.ConnectionIID);
            var preview = (DTPreviewResult)Site.Result(Mgmt, "GetDTPreviewResult", dts);
            Assert.Null(preview.ErrorMessage);
            Assert.Equal(new[] { "Region", "City", "Month", "Amount" }, preview.Fields.Select(f => f.FieldName));
            Assert.Equal(2, preview.Data.Rows.Count);

            dts.DataTableSQL = "select Nothing from Sales";
            Assert.Contains("Nothing", ((DTPreviewResult)Site.Result(Mgmt, "GetDTPreviewResult", dts)).ErrorMessage);
        }

        /// <summary>What the managers' own saving code put into the FIC database behind the checks.</summary>
        internal sealed class Dashboard
        {
            public string ConnectionIID, DataTableIID, GridIID, ColumnIID, BoardIID, WorkspaceIID, RegionPivotIID, ColumnXIID;
        }

        private static Dashboard _Dashboard;
        private static FICSiteFixture _DashboardSite;

        /// <summary>
        /// A data table defined by SQL (with a parameter) on a data connection to the stand-in, previewed
        /// through the handler; a grid and a column chart on it (the column chart drills down to the grid
        /// by its X value into the grid's Region pivot); both on a board in a workspace.
        /// </summary>
        internal Dashboard Build()
        {
            if (_DashboardSite == Site) return _Dashboard;
            DataConnectionStructure dc = SalesConnection("Dashboard DC");
            Site.Result(Mgmt, "SaveDataConnection", dc);
            string dcIID = ((FDataConnectionDefines[])Site.Result(Mgmt, "GetDataConnections")).Single(c => c.ConnectionName == "Dashboard DC").IID;

            DataTableStructure dts = SalesTable(dcIID);
            var preview = (DTPreviewResult)Site.Result(Mgmt, "GetDTPreviewResult", dts);
            Assert.True(preview.ErrorMessage == null, preview.ErrorMessage);
            dts.Fields = preview.Fields.ToList();
            new DataTableManager().SaveDataTable(dts, Site.UserIID, "en-us");

            var d = new Dashboard { ConnectionIID = dcIID, DataTableIID = dts.IID, GridIID = Guid.NewGuid().ToString(), ColumnIID = Guid.NewGuid().ToString(), RegionPivotIID = Guid.NewGuid().ToString() };
            ChartX X(string f) => new ChartX { IID = Guid.NewGuid().ToString(), FieldName = f, Caption = f, Visible = true };
            ChartY Y(string f) => new ChartY { IID = Guid.NewGuid().ToString(), FieldName = f, Caption = f, Visible = true, CalcYType = CalcYTypeOption.NoOperation, YType = ChartYType.Regular };
            var grid = new BaseChartStructure
            {
                IID = d.GridIID, ChartName = "Sales grid", ChartClassIID = "A570F4BD-79A9-488B-8D26-7D3871061718", DataTableIID = dts.IID, Level = 1,
                XS = new List<ChartX> { X("Region"), X("City") }, YS = new List<ChartY> { Y("Amount") },
                Pivots = new List<ChartPivotStructure> { new ChartPivotStructure { IID = d.RegionPivotIID, FieldName = "Region", Caption = "Region", ValueMode = ChartPivotValueMode.DataTable, MultiSelect = true, DefaultValue = "@all" } }
            };
            ChartX columnX = X("Region");
            d.ColumnXIID = columnX.IID;
            var column = new BaseChartStructure
            {
                IID = d.ColumnIID, ChartName = "Sales by region", ChartClassIID = "2F9F6C14-FA70-4F31-8BAB-01A32933EFCE", DataTableIID = dts.IID, Level = 1,
                XS = new List<ChartX> { columnX }, YS = new List<ChartY> { Y("Amount") },
                DrillDowns = new List<ChartDrillDown> { new ChartDrillDown { IID = Guid.NewGuid().ToString(), DestChartIID = d.GridIID, Type = EMDrilldownType.Chart,
                    DrilldownPivots = new List<DrillDownPivot> { new DrillDownPivot { IID = Guid.NewGuid().ToString(), Src = EDrilldownSrc.X, DrilldownValue = columnX.IID, Des = EDrilldownDes.Pivot, PivotIID = d.RegionPivotIID } } } }
            };
            ChartManager.SaveChart(grid, null, Site.UserIID, "FIC Admin", "en-us");
            ChartManager.SaveChart(column, null, Site.UserIID, "FIC Admin", "en-us");

            var board = new BoardStructure
            {
                BoardName = "Sales board", Level = 1,
                ChartList = new List<ChartContainer> { new ChartContainer { IID = Guid.NewGuid().ToString(), ChartIID = d.ColumnIID, ContainerWidth = 400, ContainerHeight = 300 },
                    new ChartContainer { IID = Guid.NewGuid().ToString(), ChartIID = d.GridIID, ContainerWidth = 400, ContainerHeight = 300, ContainerTop = 300 } }
            };
            var ws = new WorkspaceStructure { WSPName = "Sales workspace", Level = 1, Creater = Guid.Empty.ToString(),
                Boards = new List<WSPBoard> { new WSPBoard { IID = Guid.Empty.ToString(), Board = board, BoardIndex = 0, Selected = true } } };
            WorkspaceStructure saved = WorkspaceManager.SaveWorkspace(null, Site.UserIID, ws, ESaveFlags.Default, "en-us", true);
            d.WorkspaceIID = saved.IID;
            d.BoardIID = saved.BoardList.Single().IID;
            _DashboardSite = Site;
            return _Dashboard = d;
        }

        // The workspace, its board and the board's charts are read back through IFICQuery and
        // IFICMobileQuery.
        [Fact]
        public void Dashboard_IsReadThroughQueryAndMobileQuery()
        {
            Dashboard d = Build();
            var workspaces = (WorkSpace[])Site.Result(Query, "GetWorkspaces");
            Assert.Contains(workspaces, w => w.IID == d.WorkspaceIID);
            var boards = (Board[])Site.Result(Query, "GetBoards", d.WorkspaceIID);
            Assert.Equal(d.BoardIID, Assert.Single(boards).IID, StringComparer.OrdinalIgnoreCase);
            var charts = (ChartListItemInfo[])Site.Result(Query, "GetCharts", d.BoardIID, false);
            Assert.Equal(new[] { d.GridIID, d.ColumnIID }.OrderBy(i => i), charts.Select(c => c.ID.ToLower()).OrderBy(i => i));

            Type mobile = typeof(FI.FIC.Contracts.Interface.FICMobile.IFICMobileQuery);
            var mworkspaces = (FI.FIC.Contracts.DataObjects.Mobile.WorkspaceInfo[])Site.Result(mobile, "GetWorkspaces");
            Assert.Contains(mworkspaces, w => w.IID == d.WorkspaceIID);
            var mboards = (FI.FIC.Contracts.DataObjects.Mobile.BoardInfo[])Site.Result(mobile, "GetBoards", d.WorkspaceIID);
            Assert.Single(mboards);
            var mcharts = (FI.FIC.Contracts.DataObjects.Mobile.ChartInfo[])Site.Result(mobile, "GetCharts", d.BoardIID);
            Assert.Equal(2, mcharts.Length);
        }

        /// <summary>The grid's data (months from 2, the data table's parameter default) as the client reads it.</summary>
        private GridResult GridData(Dashboard d, params ChartQueryPivot[] pivots)
        {
            var r = (ChartQueryResult)Site.Result(Query, "GetChartData", new ChartQueryParam { ChartIID = d.GridIID, ForceRefresh = true, Pivots = pivots });
            Assert.True(r.ErrorCode == 0, r.ErrorMessage);
            return Assert.IsType<GridResult>(r.Data);
        }

        /// <summary>Each grid row as region, city and amount.</summary>
        private static string[] Rows(GridResult grid) =>
            grid.Rows.Select(r => string.Join("|", r.Values.Select(v => Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture)))).OrderBy(v => v).ToArray();

        // The charts' data come from the data table's SQL with its parameter's default (months from
        // 2); the grid's amounts follow its Region pivot (CreateXByPivot 0: a row outside it stays, blank).
        [Fact]
        public void ChartData_FollowsTheDataTableAndThePivot()
        {
            Dashboard d = Build();
            GridResult grid = GridData(d);
            Assert.Equal(new[] { "Region", "City", "Amount" }, grid.Columns.Select(c => c.FieldName));
            Assert.Equal(new[] { "East|NY|20.00", "West|LA|8.00" }, Rows(grid));
            Assert.Equal(new[] { "East|NY|", "West|LA|8.00" }, Rows(GridData(d, new ChartQueryPivot { IID = d.RegionPivotIID, Values = new[] { "West" } })));

            var column = (ChartQueryResult)Site.Result(Query, "GetChartData", new ChartQueryParam { ChartIID = d.ColumnIID, ForceRefresh = true, Pivots = new ChartQueryPivot[0] });
            var result = Assert.IsType<ChartResult>(column.Data);
            Assert.Equal(new[] { "East", "West" }, Assert.Single(result.XValues).Values.Select(v => v.Value));
            Assert.Equal(new object[] { 20m, 8m }, Assert.Single(result.Series).Values.Select(v => v.Value));
        }

        // A click on the column chart's East column drills down into the grid's Region pivot, as above.
        [Fact]
        public void ChartDrillDown_OpensTheGridOnTheColumnClicked()
        {
            Dashboard d = Build();
            var r = (ChartQueryResult)Site.Result(Query, "GetDrilldownChartData", d.ColumnIID, new ChartQueryParam
            {
                ChartIID = d.GridIID, ForceRefresh = true, Pivots = new ChartQueryPivot[0],
                DrilldownParameter = new DrilldownParameter { SelectedXValue = "East", XValues = new[] { new DrilldownParameterValue { IID = d.ColumnXIID, Value = "East" } } }
            });
            Assert.True(r.ErrorCode == 0, r.ErrorMessage);
            Assert.Equal(new[] { "East|NY|20.00", "West|LA|" }, Rows(Assert.IsType<GridResult>(r.Data)));
        }

        // The grid as the client shows it is exported to an Excel file, made in the background.
        [Fact]
        public void GridExport_MakesAnExcelFile()
        {
            GridResult grid = GridData(Build());
            string json;
            using (var ms = new System.IO.MemoryStream())
            {
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(GridResult)).WriteObject(ms, grid);
                json = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            var tid = (string)Site.Result(Mgmt, "ExportChart2Excel", json, "[]", "Grid", new string[0], new string[0], false);
            string done = "false";
            for (int i = 0; i < 100 && done == "false"; i++)
            {
                System.Threading.Thread.Sleep(200);
                done = (string)Site.Result(Mgmt, "IsExportToFileComplete", tid);
            }
            Assert.Equal("true", done);
        }

        // The board saved at level 1 reads back at that level (Board.IsPublic): found among the
        // level-1 boards, not among the private ones.
        [Fact]
        public void BoardLevel_IsReadBack()
        {
            Dashboard d = Build();
            BoardInfo board = Assert.Single((BoardInfo[])Site.Result(Query, "GetBoardsByFilter", "", 1L, "", "Sales board"));
            Assert.Equal(d.BoardIID, board.IID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("1", board.Level);
            Assert.False(board.IsPrivate);
            Assert.Empty((BoardInfo[])Site.Result(Query, "GetBoardsByFilter", "", 0L, "", "Sales board"));
        }

        // The level list holds each grade name of Levels once (the first of names that differ only
        // in case or spaces), in name order.
        [Fact]
        public void LevelList_ListsEachGradeOnceByName()
        {
            var db = new Zenlanix.Data.FISqlConnection(Site.FICDb);
            db.ExecSQL("delete from Levels");
            foreach (var l in new[] { new object[] { 0, "Private" }, new object[] { 1, "Public" }, new object[] { 5, "Managers" }, new object[] { 6, "public " } })
                db.ExecSQL("insert into Levels(ID,GradeName) values({0},{1})", l);
            var levels = (LevelInfo[])Site.Result(Query, "GetLevelList");
            Assert.Equal(new[] { "Managers 5", "Private 0", "Public 1" }, levels.Select(l => l.GradeName + " " + l.ID));
        }

        // A board and a chart marked as the user's favourites (once, however often) are listed as
        // such; taken off, the chart is no longer listed.
        [Fact]
        public void Favourites_AreSavedAndListed()
        {
            Dashboard d = Build();
            Type mobile = typeof(FI.FIC.Contracts.Interface.FICMobile.IFICMobileQuery);
            Site.Result(Mgmt, "SaveFavoriteBoard", d.BoardIID, true);
            Site.Result(mobile, "SaveFavoriteCharts", new[] { d.GridIID }, true);
            Site.Result(mobile, "SaveFavoriteCharts", new[] { d.GridIID }, true);
            var chart = Assert.Single((FI.FIC.Contracts.DataObjects.Mobile.ChartInfo[])Site.Result(mobile, "GetFavoriteCharts"));
            Assert.Equal(new[] { d.GridIID, "1" }, new[] { chart.IID.ToLower(), chart.Level });

            object table = ((object[])ClientResult(Mgmt, "GetFavoriteListByFilter", "", 0L))[0];
            var list = (System.Data.DataTable)FI.FIC.Contracts.FICDataTransferObject.FromWire(table, typeof(System.Data.DataTable));
            Assert.Equal(new[] { "2 " + d.BoardIID, "3 " + d.GridIID }, list.Rows.Cast<System.Data.DataRow>().Select(r => r["Type"] + " " + r["IID"].ToString().ToLower()).OrderBy(v => v));

            Site.Result(mobile, "SaveFavoriteCharts", new[] { d.GridIID }, false);
            Assert.Empty((FI.FIC.Contracts.DataObjects.Mobile.ChartInfo[])Site.Result(mobile, "GetFavoriteCharts"));
        }

        // The pivots of the charts on a board (the grid's Region pivot) are read with every column
        // the board's pivot bar shows; the DataTable crosses the handler as 006's FIDataTable.
        [Fact]
        public void BoardChartPivots_AreRead()
        {
            Dashboard d = Build();
            System.Data.DataRow pivot = Assert.Single(((System.Data.DataTable)ClientResult(Mgmt, "GetChartPivotsFromBoard", d.BoardIID)).Rows.Cast<System.Data.DataRow>());
            Assert.Equal(new object[] { d.RegionPivotIID, d.GridIID, "Region", "Region" }, new[] { pivot["IID"].ToString().ToLower(), pivot["ChartIID"].ToString().ToLower(), pivot["FieldName"], pivot["Caption"] });
        }

        // A data connection's table lists its columns with their SQL Server types, lengths in
        // bytes, precision and scale.
        [Fact]
        public void DataConnectionTableFields_AreListedWithTheirTypes()
        {
            Dashboard d = Build();
            var fields = ((DBTableField[])Site.Result(Mgmt, "GetTableFields", d.ConnectionIID, new[] { "Sales" })).OrderBy(f => f.FieldName).ToArray();
            Assert.Equal(new[] { "Amount decimal 17 18,2", "City nvarchar 100 50,0", "Month int 4 10,0", "Region nvarchar 100 50,0" },
                fields.Select(f => f.FieldName + " " + f.FieldTypeName + " " + f.Length + " " + f.Precision + "," + f.Scale));
            Assert.Equal(new[] { DBDataType.REAL, DBDataType.String, DBDataType.Integer, DBDataType.String }, fields.Select(f => f.FieldType).ToArray());
        }

        // A subscription whose sending failed today, and has not succeeded since, is listed for
        // resending with its last error; one that succeeded after failing is not.
        [Fact]
        public void FailedEmailSchedule_IsListedForResending()
        {
            var db = new Zenlanix.Data.FISqlConnection(Site.FICDb);
            foreach (var iid in new[] { "rs-failed", "rs-resent" })
                db.ExecSQL("insert into EmailSchedule(IID,UserIID,Subject,Active,ScheduleXMLData,OrderIndex) values({0},{1},{2},1,'<s/>',1)", iid, Site.UserIID, "Subject " + iid);
            foreach (var log in new[] { new object[] { "rs-failed", 0, "smtp down" }, new object[] { "rs-resent", 0, "smtp down" }, new object[] { "rs-resent", 1, null } })
                db.ExecSQL("insert into EmailScheduleLog(ScheduleID,Succeed,ErrorMsg,ExecuteTime) values({0},{1},{2},{3})", log[0], log[1], log[2], DateTime.Now);
            var list = (List<ReSendEmailSchedule>)ClientResult(Mgmt, "GetReSendEmailSchedules", "");
            ReSendEmailSchedule failed = Assert.Single(list, r => r.IID.StartsWith("rs-"));
            Assert.Equal("rs-failed|Subject rs-failed|smtp down", failed.IID + "|" + failed.Subject + "|" + failed.ErrorMessage);
        }

        /// <summary>A result as the client reads it back: the wire form as the interface method's result type.</summary>
        private object ClientResult(Type service, string method, params object[] args) =>
            FI.FIC.Contracts.FICDataTransferObject.FromWire(Site.Result(service, method, args), service.GetMethod(method).ReturnType);

        // A dictionary result (a data connection's tables by kind) crosses the handler as an array of
        // entries and is read back as the dictionary.
        [Fact]
        public void DictionaryResult_IsReadBackByTheClient()
        {
            var tables = (Dictionary<DBTableType, List<DBTableInfo>>)ClientResult(Mgmt, "GetDBTableInfo", Build().ConnectionIID);
            Assert.Contains(tables.SelectMany(t => t.Value), t => t.TableName == "Sales");
        }

        // FIC's version through IFICSystem is the build's (read from FICBLC.dll).
        [Fact]
        public void ServerInformation_ShowsTheBuildsVersion()
        {
            var info = (FI.FIC.Contracts.FICServerInfo)Site.Result(typeof(IFICSystem), "GetServerInformation");
            string version = typeof(FICServiceHandler).Assembly.GetName().Version.ToString();
            Assert.Equal(new[] { version, version }, new[] { "BLCAssemblyVersion", "BLCFileVersion" }.Select(k => info.AdditionalParams.Single(p => p.Key == k).Value));
        }
    }
}
