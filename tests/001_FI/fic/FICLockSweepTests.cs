using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Xunit;

namespace Tests.FIC
{
    /// <summary>
    /// FIC's jobs that write in one transaction, through /fic/FICService.ashx: nothing of them reads
    /// on a second connection what their own transaction wrote, and they change what they name.
    /// </summary>
    [Collection("FIC site")]
    public class FICLockSweepTests
    {
        private readonly FICSiteFixture Site;
        public FICLockSweepTests(FICSiteFixture site) { Site = site; }

        private static readonly Type Mgmt = typeof(IFICManagement), Query = typeof(IFICQuery);

        /// <summary>A grid chart on the dashboard's data table, saved as FICSiteTests.Build saves them.</summary>
        private string Grid(string name)
        {
            string table = new FICSiteTests(Site).Build().DataTableIID;
            var chart = new BaseChartStructure
            {
                IID = Guid.NewGuid().ToString(), ChartName = name, ChartClassIID = "A570F4BD-79A9-488B-8D26-7D3871061718", DataTableIID = table, Level = 1,
                XS = new List<ChartX> { new ChartX { IID = Guid.NewGuid().ToString(), FieldName = "Region", Caption = "Region", Visible = true } },
                YS = new List<ChartY> { new ChartY { IID = Guid.NewGuid().ToString(), FieldName = "Amount", Caption = "Amount", Visible = true, CalcYType = CalcYTypeOption.NoOperation, YType = ChartYType.Regular } }
            };
            ChartManager.SaveChart(chart, null, Site.UserIID, "FIC Admin", "en-us");
            return chart.IID;
        }

        // Purging an imported package's two charts and two workspaces deletes them all, at once (each
        // object in its own transaction, a chart's class read on that transaction).
        [Fact]
        public void PackagePurge_DeletesTwoChartsAndTwoWorkspacesAtOnce()
        {
            string a = Grid("Purged grid a"), b = Grid("Purged grid b"), package = Guid.NewGuid().ToString();
            string[] workspaces = new[] { "Purged workspace a", "Purged workspace b" }.Select(n => WorkspaceManager.SaveWorkspace(null, Site.UserIID,
                new WorkspaceStructure { WSPName = n, Level = 1, Creater = Guid.Empty.ToString(), Boards = new List<WSPBoard>() }, ESaveFlags.Default, "en-us", true).IID).ToArray();
            var db = new Zenlanix.Data.FISqlConnection(Site.FICDb);
            db.ExecSQL("insert into PackageInfo(IID,PackageName,PackageDirection) values({0},'Lock sweep',1)", package);
            foreach (string chart in new[] { a, b })
                db.ExecSQL("insert into PackageList(IID,PackageIID,ObjectIID,ObjectType) values({0},{1},{2},2)", Guid.NewGuid().ToString(), package, chart);
            foreach (string ws in workspaces)
                db.ExecSQL("insert into PackageList(IID,PackageIID,ObjectIID,ObjectType) values({0},{1},{2},{3})", Guid.NewGuid().ToString(), package, ws, (int)BusinessObjectType.WorkSpace);

            var watch = Stopwatch.StartNew();
            object purged = Site.Result(Mgmt, "PurgePackageObjects", package, FICDataTransferObject.ToWire(new[] { new PackageItemModel { Type = BusinessObjectType.Chart, IIDs = new[] { a, b } },
                new PackageItemModel { Type = BusinessObjectType.WorkSpace, IIDs = workspaces } }));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
            Assert.Equal(4, purged);
            Assert.Equal(0, db.GetRC1BySQL("select count(*) from Chart where IID in ({0},{1})", a, b));
            Assert.Equal(0, db.GetRC1BySQL("select count(*) from WorkSpace where IID in ({0},{1})", workspaces[0], workspaces[1]));
            Assert.Equal(0, db.GetRC1BySQL("select count(*) from PackageInfo where IID={0}", package));
        }

        // A chart saved as a new name is a new chart; the source keeps its name.
        [Fact]
        public void ChartSaveAs_MakesANewChart()
        {
            string source = Grid("Save-as source");
            var copy = (BaseChartStructure)Site.Result(Mgmt, "SaveChartAs", source, "", "Save-as copy", Guid.Empty.ToString(), "", 1L, "en-us");
            Assert.NotEqual(source, copy.IID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new[] { "Save-as source", "Save-as copy" }, new[] { ChartManager.GetChartName(source), ChartManager.GetChartName(copy.IID) });
        }

        // Boards saved to a workspace join the boards it holds: GetWorkspace reads the stored
        // links (WSPBoard's BoardID), so the board already there stays.
        [Fact]
        public void WorkspaceBoards_JoinTheBoardsItHolds()
        {
            BoardStructure Board(string name) => new BoardStructure { BoardName = name, Level = 1, ChartList = new List<ChartContainer>() };
            var ws = new WorkspaceStructure { WSPName = "Joined boards workspace", Level = 1, Creater = Guid.Empty.ToString(),
                Boards = new List<WSPBoard> { new WSPBoard { IID = Guid.Empty.ToString(), Board = Board("Kept board"), Selected = true } } };
            WorkspaceStructure saved = WorkspaceManager.SaveWorkspace(null, Site.UserIID, ws, ESaveFlags.Default, "en-us", true);
            BoardStructure added = null;
            BoardManager.SaveBoard(null, Site.UserIID, Board("Added board"), ESaveFlags.Default, "en-us", Guid.Empty, ref added);

            Site.Result(Mgmt, "SaveWorkspaceBoards", saved.IID, (long)ESaveFlags.Default, new[] { new WSPBoard { BoardIID = added.IID, BoardIndex = 1 } });
            Assert.Equal(new[] { "Added board", "Kept board" }, ((Board[])Site.Result(Query, "GetBoards", saved.IID)).Select(b => b.BoardName).OrderBy(n => n));
        }

        // A message subscription reads back with the e-mail address it was saved with (the
        // subscription row's UserEmailID).
        [Fact]
        public void MessageSubscription_ReadsBackItsEmail()
        {
            var message = new MessageStructure { MessageTypeName = "Subscribed message", IsActive = true, IsPublic = 1 };
            new MessageTypeManager().SaveMessageType(message, Site.UserIID);
            Site.Result(Mgmt, "SaveSubscribeMessageByEmail", new SubscribeMessageByEmail { UserEmail = "alerts@example.com", NeedSendMessages = new List<string> { message.IID } }, "[]");
            var back = (SubscribeMessageByEmail)Site.Result(Mgmt, "GetSubscribeMessageByEmail");
            Assert.Equal("alerts@example.com " + message.IID, back.UserEmail + " " + Assert.Single(back.NeedSendMessages));
        }
    }
}
