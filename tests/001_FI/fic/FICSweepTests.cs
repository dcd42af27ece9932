using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using FI.FIC.Models.Schedule;
using Xunit;

namespace Tests.FIC
{
    /// <summary>
    /// FIC's management jobs through /fic/FICService.ashx as the site joins them: the host's data
    /// connection, a workspace's level, management grid layouts, cache schedules, resending e-mail.
    /// </summary>
    [Collection("FIC site")]
    public class FICSweepTests
    {
        private readonly FICSiteFixture Site;
        public FICSweepTests(FICSiteFixture site) { Site = site; }

        private static readonly Type Mgmt = typeof(IFICManagement), Query = typeof(IFICQuery);

        // The data-table manager's list holds the host's connection (FleetView, its string masked,
        // not decrypted) beside the saved ones.
        [Fact]
        public void DataConnectionsInDTM_ListTheHostsConnection()
        {
            string saved = new FICSiteTests(Site).Build().ConnectionIID;
            var list = (FDataConnection[])Site.Result(Mgmt, "GetDataConnectionsInDTM");
            FDataConnection host = Assert.Single(list, c => c.IID == "10000000-0000-0000-0000-100000000000");
            Assert.Equal("FleetView ******", host.ConnectionName + " " + host.ConnectionString);
            Assert.True(host.IsSpecialDC);
            Assert.False(Assert.Single(list, c => c.IID == saved).IsSpecialDC);
        }

        // A public workspace stays public when its boards are saved: found at level 1, not at 0.
        [Fact]
        public void PublicWorkspace_StaysPublicWhenItsBoardsAreSaved()
        {
            var ws = new WorkspaceStructure { WSPName = "Sweep workspace", Level = 1, Creater = Guid.Empty.ToString(),
                Boards = new List<WSPBoard> { new WSPBoard { IID = Guid.Empty.ToString(), Board = new BoardStructure { BoardName = "Sweep board", Level = 1, ChartList = new List<ChartContainer>() }, Selected = true } } };
            WorkspaceStructure saved = WorkspaceManager.SaveWorkspace(null, Site.UserIID, ws, ESaveFlags.Default, "en-us", true);
            Site.Result(Mgmt, "SaveWorkspaceBoards", saved.IID, (long)ESaveFlags.Default, new[] { new WSPBoard { BoardIID = saved.BoardList.Single().IID, BoardIndex = 0, Selected = true } });

            WorkSpaceInfo found = Assert.Single((WorkSpaceInfo[])Site.Result(Query, "GetWorkspaceByFilter", "", 1L, "", "Sweep workspace"));
            Assert.Equal(saved.IID + " 1", found.IID + " " + found.Level);
            Assert.Empty((WorkSpaceInfo[])Site.Result(Query, "GetWorkspaceByFilter", "", 0L, "", "Sweep workspace"));
        }

        // A management grid's layout saved through IFICQuery reads back through both of
        // IFICManagement's readers, and DeleteManagementGridWidth deletes it.
        [Fact]
        public void ManagementGridLayout_IsReadBackAndDeleted()
        {
            var columns = new[] { new BaseGridWidth { ColumnKey = "Name", Width = 120, Sort = 1, OrderIndex = 0 }, new BaseGridWidth { ColumnKey = "Notes", Width = 80, OrderIndex = 1 } };
            Site.Result(Query, "SaveManagementGridLayout", columns, "SweepGrid");
            Assert.Equal(new[] { "Name 120 1", "Notes 80 0" }, ((GridWidth[])Site.Result(Mgmt, "GetManagementChartGridLayout", "SweepGrid")).Select(g => g.ColumnKey + " " + g.Width.ToString("0") + " " + g.Sort));
            Assert.Equal(new[] { "SweepGrid Name", "SweepGrid Notes" }, ((GridWidth[])Site.Result(Mgmt, "GetManagementGridLayouts", new object[] { new[] { "SweepGrid", "Other" } })).Select(g => g.ObjectID + " " + g.ColumnKey));

            Site.Result(Query, "DeleteManagementGridWidth", "SweepGrid");
            Assert.Empty((GridWidth[])Site.Result(Mgmt, "GetManagementChartGridLayout", "SweepGrid"));
        }

        // A weekly cache schedule is saved and read back with its week days.
        [Fact]
        public void CacheSchedule_IsReadBackWithItsWeekDays()
        {
            string iid = Guid.NewGuid().ToString();
            Site.Result(Mgmt, "AddCacheSchedule", new CacheSchedule { IID = iid, Name = "Sweep schedule", Enabled = true, OccursType = EnumOccursType.Weekly,
                WeeklyFrequency = new WeeklyFrequencyProperties { OccursOnMonday = true, OccursOnFriday = true }, DataTableCacheList = new string[0] });
            var back = (CacheSchedule)Site.Result(Mgmt, "GetCacheScheduleInfo", iid);
            WeeklyFrequencyProperties w = back.WeeklyFrequency;
            Assert.Equal(new[] { false, true, false, false, false, true, false }, new[] { w.OccursOnSunday, w.OccursOnMonday, w.OccursOnTuesday, w.OccursOnWednesday, w.OccursOnThursday, w.OccursOnFriday, w.OccursOnSaturday });
            Assert.Equal(EnumOccursType.Weekly, back.OccursType);
        }

        // Resending queues today's failed subscription for the sender and waits until the sender
        // has taken the queue (done here as the chart e-mail sender does it).
        [Fact]
        public void ReSendEmailSchedules_QueuesAFailedSchedule()
        {
            var db = new Zenlanix.Data.FISqlConnection(Site.FICDb);
            db.ExecSQL("insert into EmailSchedule(IID,UserIID,Subject,Active,ScheduleXMLData,OrderIndex) values({0},{1},'Sweep',1,{2},1)", "sweep-failed", Site.UserIID, new ScheduleItem().ToString());
            db.ExecSQL("insert into EmailScheduleLog(ScheduleID,Succeed,ErrorMsg,ExecuteTime) values('sweep-failed',0,'smtp down',{0})", DateTime.Now);

            Task<object> resend = Task.Run(() => Site.Result(Mgmt, "ReSendEmailSchedules", ""));
            EmailScheduleItem[] queued = new EmailScheduleItem[0];
            for (int i = 0; i < 100 && !queued.Any(q => q.IID == "sweep-failed"); i++)
            {
                System.Threading.Thread.Sleep(100);
                queued = ScheduleManager.GetAllRealTimeEmailScheduleItems();
            }
            Assert.Contains(queued, q => q.IID == "sweep-failed");
            ScheduleManager.DeleteRealTimeEmailSchedule();
            Assert.True(resend.Wait(20000));
            Assert.Equal(true, resend.Result);
        }

        // A stored chart saved again is changed in place by its operation (its X rows replaced), at
        // once: nothing of the save waits on the rows its own transaction holds.
        [Fact]
        public void Chart_SavedAgainIsChangedAtOnce()
        {
            string table = new FICSiteTests(Site).Build().DataTableIID;
            ChartX X(string f) => new ChartX { IID = Guid.NewGuid().ToString(), FieldName = f, Caption = f, Visible = true };
            var chart = new BaseChartStructure
            {
                IID = Guid.NewGuid().ToString(), ChartName = "Grid saved twice", ChartClassIID = "A570F4BD-79A9-488B-8D26-7D3871061718", DataTableIID = table, Level = 1,
                XS = new List<ChartX> { X("Region"), X("City") },
                YS = new List<ChartY> { new ChartY { IID = Guid.NewGuid().ToString(), FieldName = "Amount", Caption = "Amount", Visible = true, CalcYType = CalcYTypeOption.NoOperation, YType = ChartYType.Regular } }
            };
            ChartManager.SaveChart(chart, null, Site.UserIID, "FIC Admin", "en-us");
            chart.XS = new List<ChartX> { X("City") };
            var watch = System.Diagnostics.Stopwatch.StartNew();
            ChartManager.SaveChart(chart, null, Site.UserIID, "FIC Admin", "en-us");
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
            var item = (D2Chart)ChartManager.GetChartItem(chart.IID, Site.UserIID, "en-us");
            Assert.Equal("City", Assert.Single(item.XS).FieldName);
        }
    }
}
