/*
 * Checks preventive-maintenance schedules, the due points worked out from their intervals, and the
 * grouping and costing of work-order alerts. Also covers work-order access and the field layout of
 * the alert summary text, all through the shared Fleet fixture. SaveSchedule turns a short
 * interval string into a saved schedule and returns its ID, and the schedule and due-point tests
 * both start from it. Alerts are written into the fixture store as WorkOrderAlert items carrying a
 * work-order ID, so that WorkOrderManager can read them back by work order.
 */
using System;
using System.Linq;
using WeltaVex.Contractor.Maintenance;
using Xunit;
using Zenlanix.Fleet.Services.AssetHealth;

namespace Tests.WeltaVexContractor.Management
{
    [Collection("WeltaVexContractor Fleet")]
    public class MaintenanceTests
    {
        public MaintenanceTests(Tests.WeltaVexContractor.Fixture.ContractorFleetFixture fx) { SiteUsers.Join(fx); }

        // An alert as the Fleet service files it under a work order.
        public class WorkOrderAlert : AssetAlertItem { public long WorkOrderID { get; set; } }

        /// <summary>
        /// Fresh GUIDs for the schedule and each interval keep every call's schedule distinct in
        /// the shared store, whatever the type and intervals.
        /// </summary>
        static string SaveSchedule(string type, string intervals)
        {
            // "500" recurring every 500, "250n" once at 250; the priority is the position.
            var items = intervals.Split(',').Select((s, i) => new PmIntervalItem { ServiceName = "S" + s, Interval = int.Parse(s.TrimEnd('n')), Recurring = !s.EndsWith("n"), Priority = i + 1, PmIntervalID = Guid.NewGuid().ToString() });
            // The unit is always Hour, whatever the type.
            var si = new PmScheduleInfo { PmScheduleID = Guid.NewGuid().ToString(), PmScheduleName = type + " " + intervals, PmScheduleType = type, PmScheduleUom = "Hour", Intervals = items.ToArray() };
            // The schedule is saved under the ID chosen here, and that ID is returned for the
            // reads that follow.
            MaintenanceManagement.UpdatePmSchedule(null, si, SiteUsers.Admin);
            return si.PmScheduleID;
        }

        [Fact]
        public void PmSchedulesAreSavedListedAndAssignedToAssets()
        {
            string id = SaveSchedule("HM", "500,1000,250n");
            var pm = MaintenanceManagement.GetPMScheduleByID(null, id);
            // All three intervals come back, the one-off 250n included, and the name is the type
            // plus the raw interval string.
            Assert.Equal(new object[] { "HM 500,1000,250n", "Hour", 3 }, new object[] { pm.PmScheduleName, pm.PmScheduleUom, pm.Intervals.Length });
            Assert.Equal(new[] { "S500", "S1000", "S250n" }, pm.Intervals.Select(i => i.ServiceName));
            // Reading a schedule back stamps each interval with the ID of its schedule.
            Assert.Equal(id, pm.Intervals[0].ScheduleId);
            // Listing by type HM and this schedule's ID returns just this schedule.
            Assert.Equal(new[] { id }, MaintenanceManagement.GetPmSchedule(null, "HM", id, null).Select(p => p.PmScheduleID));

            // An asset's assignment is read from a PM alert item that names the schedule, its
            // second interval and a start of 120 hours.
            SiteUsers.Host.Store.Put(new PMAssetAlertItem { AssetId = 77, PMScheduleId = id, PMIntervalId = pm.Intervals[1].PmIntervalID, StartHours = 120 });
            var byAsset = MaintenanceManagement.GetPmScheduleByAsset(null, 77, true);
            var mine = byAsset.Single(p => p.PmScheduleID == id);
            // The asset's entry for this schedule is marked selected and carries the interval and
            // start hours from that item, with the asset ID as a long and the hours as a double.
            Assert.Equal(new object[] { true, 77L, pm.Intervals[1].PmIntervalID, 120.0 }, new object[] { mine.Selected, mine.AssetId, mine.PmIntervalId, mine.StartHours });
            Assert.DoesNotContain(byAsset, p => p.Selected && p.PmScheduleID != id);
            // With the flag false, no schedule comes back selected or with any intervals.
            Assert.Empty(MaintenanceManagement.GetPmScheduleByAsset(null, 77, false).Where(p => p.Selected || p.Intervals.Length > 0));
        }

        // Due points: every multiple of each recurring interval up to their least common multiple; only
        // for hour, distance and time schedules; none when nothing recurs.
        [Theory]
        [InlineData("HM", "500,1000", "500,1000")]
        [InlineData("RDM", "300,500", "300,500,600,900,1000,1200,1500")]
        [InlineData("TBM", "7,100n", "7")]
        [InlineData("HM", "250n", null)]
        [InlineData("PM", "500", null)]
        public void DuePointsOfASchedule(string type, string intervals, string expected)
        {
            // Trace for RDM 300,500: the LCM is 1500, and the multiples of 300 and of 500 up to it
            // merge to 300,500,600,900,1000,1200,1500. For TBM 7,100n only 7 recurs, so only 7 is
            // a due point.
            var all = MaintenanceManagement.GetPMScheduleByID(null, SaveSchedule(type, intervals)).AllIntervals;
            // A null AllIntervals stays null for the comparison; otherwise the points are joined
            // with commas in ascending order.
            Assert.Equal(expected, all == null ? null : string.Join(",", all));
        }

        [Fact]
        public void WorkOrderAlertsAreGroupedCountedAndCosted()
        {
            long wo = 900;
            var t = new DateTime(2024, 5, 1);
            // put fixes the work order, asset 5 and a base time, so a higher hours argument means
            // a newer alert.
            Action<long, AssetAlertCategory, string, int, string, int, bool, double> put = (id, cat, desc, hours, sch, prio, rec, cost) =>
                SiteUsers.Host.Store.Put(new WorkOrderAlert { WorkOrderID = wo, ID = id, AssetID = 5, Category = cat, Description = desc, AlertTime = t.AddHours(hours), ScheduleID = sch, Priority = prio, Recurring = rec, ExpectedCost = cost });
            put(9001, AssetAlertCategory.PM, "Oil change", 1, "S1", 1, true, 120);
            put(9002, AssetAlertCategory.PM, "Filters", 2, "S1", 2, true, 80);
            put(9003, AssetAlertCategory.PM, "Tyres", 3, "S1", 3, false, 50);
            // This second Oil change on S1 repeats 9001's description and so folds into the same
            // entry.
            put(9004, AssetAlertCategory.PM, "Oil change", 4, "S1", 1, true, 120);
            put(9005, AssetAlertCategory.Inspection, "Cracked glass", 5, null, 0, false, 0);
            put(9006, AssetAlertCategory.Service, "Oil sample", 6, null, 0, false, 0);
            put(9007, AssetAlertCategory.PM, "Service B", 7, "S2", 1, true, 30);

            // The expected cost of 200 leaves out Filters (80, recurring but priority 2). It
            // counts the two priority-1 oil changes (120 each) once and adds Tyres (50, one-off)
            // and Service B (30).
            var ai = WorkOrderManager.GetWorkOrderAlerts(wo, null);
            // Newest first; a repeated description within a kind is counted on the newest one.
            Assert.Equal(new[] { "Service B", "Oil change", "Tyres", "Filters" }, ai.PMAlerts.Select(a => a.Description));
            // Index 1 is the oil change, since Service B at hour 7 is newer.
            var oil = ai.PMAlerts[1];
            // The entry keeps the newest ID, 9004, counts two alerts and lists the older 9001 as
            // its one repeat.
            Assert.Equal(new object[] { 9004L, 2, 9001L }, new object[] { oil.AlertID, oil.AlertCount, oil.RepeatedAlerts.Single() });
            Assert.Equal(new[] { "Cracked glass" }, ai.InspectAlerts.Select(a => a.Description));
            // Alerts of the Service category are listed under OilAlerts.
            Assert.Equal(new[] { "Oil sample" }, ai.OilAlerts.Select(a => a.Description));
            // No alert was put with a DTC category, so that group is empty.
            Assert.Empty(ai.DTCAlerts);
            // Per schedule: all one-off costs, and the recurring ones of the first priority only (S1: 50 + 120; S2: 30).
            Assert.Equal(200, ai.AllExpectedCost);
        }

        [Fact]
        public void WorkOrdersAreOpenToAdminsAndToUsersOfTheAsset()
        {
            var wm = new WorkOrderManager("");
            Assert.True(wm.CanAccessWorkOrder(null, "1", "5", SiteUsers.Admin));
            // Admin may open the work order for asset 5, while Other, a normal user of company C2,
            // may not.
            Assert.False(wm.CanAccessWorkOrder(null, "1", "5", SiteUsers.Other));
            // Someone of another company (and no Foresight user) sees no maintenance work orders.
            Assert.Empty(MaintenanceManagement.GetMaintenanceWorkOrders(null, SiteUsers.Company, null, null, null, SiteUsers.Other));
        }

        [Fact]
        public void AlertSummaryTextKeepsItsFieldsInPlace()
        {
            var m = new MachineInfoForAlert { MachineID = 5, VIN = "V5", MachineName = "Dozer", Make = "Cat", Model = "D6", EngineHours = 12.5, DTCAlertCount = 3, PMAlertCount = 2, InspectAlertCount = 0, OpenWorkOrders = 1 };
            // ToString joins the fields with the ¶ character, so splitting on it gives 13 fields.
            var f = m.ToString().Split('¶');
            Assert.Equal(13, f.Length);
            // The first ten fields follow the property order set above, and 12.5 is printed as it
            // stands.
            Assert.Equal(new[] { "5", "V5", "Dozer", "Cat", "D6", "12.5", "3", "2", "0", "1" }, f.Take(10));
            // Field 11 is empty for these values.
            Assert.Equal("", f[11]);
            // Each item is put in single quotes, an embedded quote is doubled (a'b gives 'a''b'),
            // and null gives ''.
            Assert.Equal("'a''b','','c'", MaintenanceManagement.JoinSQLString(new[] { "a'b", null, "c" }));
        }
    }
}
