/*
 * Each test saves records through one site page, run in-process, and reads them back through
 * another: asset and work order histories, the work order list, fuel record comments, alert
 * mappings and their items, PM schedule links, attachments and work order numbers. Each test signs
 * in its own user with SignIn, and some call Grant before any save. Every call goes through Run
 * with a MethodName query value and a ClientData form value, and its response body is parsed as
 * JSON. Wo and Range shorten the work order calls and the date pairs used in history queries.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // What the pages save through the Fleet stand-in, read back on the pages that show it (run in-process
    // as PageTests runs its pages): histories of saves, the work order list, fuel record comments, alert
    // mappings, an asset's PM schedules and work order attachments.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetRecordPageTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit builds and shares the collection's fixture;
        /// nothing here keeps it.
        /// </summary>
        public FleetRecordPageTests(ContractorFleetFixture fx) { }

        /// <summary>
        /// Runs WorkOrderPage's Load with the named method and the data as ClientData, and returns
        /// only the response body.
        /// </summary>
        static string Wo(string sid, string method, string data) => Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
        /// <summary>
        /// Joins two sortable timestamps with a quote, comma, quote, so that inside a quoted JSON
        /// element they become two elements; with an id of 7, "[\"7\",\"" + Range(a, b) + "\"]"
        /// reads ["7","2031-12-01T00:00:00","2031-12-02T00:00:00"].
        /// </summary>
        static string Range(DateTime from, DateTime to) => from.ToString("s") + "\",\"" + to.ToString("s");

        // Each save of an asset is in its history, with its time; a range before them holds none.
        [Fact]
        public void AssetHistoryListsItsSavesInTheRangeAsked()
        {
            string sid = SignIn("r-asset", Fleet.UserTypes.Admin);
            Grant("r-asset", 600, Fleet.Permissions.CanEditAssetInformation);
            Func<string, string> save = a => Run<AssetsPage>(p => p.Load(), sid, "MethodName=SaveMachine", "ClientData", a).body;
            // ID -1 makes SaveMachine create a new asset, whose id is read from the first element
            // of the answer's "array"; the next save reuses that id with a new name, so the
            // history holds two saves.
            long id = (long)JObject.Parse(save("{\"ID\":-1,\"Name\":\"r-loader\",\"VIN\":\"R-VIN-1\"}"))["array"][0];
            save("{\"ID\":" + id + ",\"Name\":\"r-loader 2\",\"VIN\":\"R-VIN-1\"}");
            // GetAssetHistorys takes a three-element array: an empty first element, the asset id,
            // and then the from and to dates built by Range.
            Func<DateTime, DateTime, JArray> history = (from, to) => JArray.Parse(Run<AssetsPage>(p => p.Load(), sid, "MethodName=GetAssetHistorys", "ClientData", "[\"\",\"" + id + "\",\"" + Range(from, to) + "\"]").body);
            var saves = history(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1));
            Assert.Equal(2, saves.Count);
            // History times are compared against UtcNow, from five minutes before to one minute
            // after, so a time stored in another zone would fail here.
            Assert.All(saves, h => Assert.InRange((DateTime)h["DateTime"], DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1)));
            // A range from two days ago to one day ago ends before both saves, so it must come
            // back empty.
            Assert.Empty(history(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(-1)));
        }

        // A work order's history: created, then modified, each with its time, in the range asked.
        [Fact]
        public void WorkOrderHistoryListsItsSavesInTheRangeAsked()
        {
            string sid = SignIn("r-wo", Fleet.UserTypes.Admin);
            Grant("r-wo", 210, Fleet.Permissions.Write);
            // SaveWorkOrder data is the work order JSON, a U+00AA separator and a JSON array; Id
            // -1 creates a new work order, and the first element of the answer is its id.
            string id = (string)JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"r-pump\"}\u00aa[]"))[0];
            Wo(sid, "SaveWorkOrder", "{\"Id\":" + id + ",\"AssetID\":7,\"Description\":\"r-pump and hose\"}\u00aa[]");
            var saves = JArray.Parse(Wo(sid, "GetWorkOrderHistorys", "[\"" + id + "\",\"" + Range(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)) + "\"]"));
            // The first save reads UpdateStatus 0 and the second reads 1, in the order they were
            // saved.
            Assert.Equal(new[] { 0, 1 }, saves.Select(h => (int)h["UpdateStatus"]));
            Assert.All(saves, h => Assert.InRange((DateTime)h["DateTime"], DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1)));
            // A range that starts tomorrow is after both saves, so the history is empty.
            Assert.Empty(JArray.Parse(Wo(sid, "GetWorkOrderHistorys", "[\"" + id + "\",\"" + Range(DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(2)) + "\"]")));
        }

        // Work orders saved with and without contacts are both listed.
        [Fact]
        public void WorkOrderListHoldsWorkOrdersWithAndWithoutContacts()
        {
            string sid = SignIn("r-wo", Fleet.UserTypes.Admin);
            Grant("r-wo", 210, Fleet.Permissions.Write);
            Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"r-no contact\"}\u00aa[]");
            Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"r-with contact\",\"Contacts\":[{\"Name\":\"r-Ann\"}]}\u00aa[]");
            // The list is checked as raw text, so a contact name found anywhere in the answer
            // passes.
            string list = Wo(sid, "GetWorkOrders", "{\"SearchText\":\"\"}");
            Assert.Contains("r-no contact", list);
            Assert.Contains("r-with contact", list);
            Assert.Contains("r-Ann", list);
        }

        /// <summary>
        /// Two comments are added to fuel record 88, and both must read back in the order they were
        /// added.
        /// </summary>
        [Fact]
        public void FuelRecordCommentsKeepTheirText()
        {
            string sid = SignIn("r-fuel", Fleet.UserTypes.Admin);
            foreach (var text in new[] { "r-topped up", "r-cap replaced" })
                Run<FuelPage>(p => p.Load(), sid, "MethodName=AddFuelRecordComment", "ClientData", JsonConvert.SerializeObject(new[] { "88", text }));
            // GetFuelRecordComments takes the record id as plain text, not as JSON.
            var comments = JArray.Parse(Run<FuelPage>(p => p.Load(), sid, "MethodName=GetFuelRecordComments", "ClientData", "88").body);
            Assert.Equal(new[] { "r-topped up", "r-cap replaced" }, comments.Select(c => (string)c["Comment"]));
        }

        // Mappings are listed with their items, which are no mappings of their own.
        [Fact]
        public void AlertMappingsAreListedWithTheirItems()
        {
            string sid = SignIn("r-alerts", Fleet.UserTypes.Admin);
            Func<string, string, string> call = (m, d) => Run<AlertsPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            var items = new[] { "r-91", "r-92" }.Select(spn =>
            {
                // The answer is the new mapping's id, which goes unquoted into MappingId, so it
                // must be numeric text.
                string id = call("SAVEALERTMAPPING", "{\"Id\":-1,\"SPN\":\"" + spn + "\",\"Description\":\"r-mapping\"}");
                return call("SAVEALERTMAPPINGITEM", "{\"Id\":-1,\"MappingId\":" + id + ",\"Make\":-1,\"AlertType\":\"" + spn + " alert\"}");
            }).ToList();
            var listed = JArray.Parse(call("GETALERTMAPPINGS", ""));
            // No item id may appear in the list as a mapping of its own.
            Assert.DoesNotContain(listed, m => items.Contains((string)m["Id"]));
            var mine = listed.Where(m => (string)m["Description"] == "r-mapping");
            // Single requires each r-mapping entry to hold exactly one item, and the items must
            // come back in the order r-91, then r-92.
            Assert.Equal(new[] { "r-91 alert", "r-92 alert" }, mine.Select(m => (string)m["Items"].Single()["AlertType"]));
        }

        // Assets given to two schedules on the schedule page: the asset's page marks both selected and names them.
        [Fact]
        public void SchedulesOfAnAssetAreSeenFromTheAsset()
        {
            string sid = SignIn("r-pm", Fleet.UserTypes.Admin);
            Func<string, string, string> pm = (m, data) => Run<PMPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", data).body;
            // SavePmSchedule answers a JSON string, which is used as the schedule id.
            var ids = new[] { "r-pm A", "r-pm B" }.Select(n => (string)JToken.Parse(pm("SavePmSchedule", "{\"Name\":\"" + n + "\",\"Type\":\"HM\",\"Intervals\":[]}"))).ToList();
            foreach (var id in ids)
                pm("SaveMachines", "{\"IID\":\"" + id + "\",\"Assets\":[{\"AssetId\":8951},{\"AssetId\":8952}]}");
            // Sorting makes the check ignore the order in which the page returns the selected
            // assets.
            Assert.Equal(new[] { 8951L, 8952L }, JArray.Parse(pm("GetSelectedMachines", ids[0])).Select(a => (long)a["AssetId"]).OrderBy(a => a));
            var schedules = JArray.Parse(Run<AssetsPage>(p => p.Load(), sid, "MethodName=GETPMSCHEDULESBYASSET", "ClientData", "8951").body);
            // On the asset page the two schedules must be marked Selected, in the order they were
            // created.
            Assert.Equal(ids, schedules.Where(s => (bool)s["Selected"]).Select(s => (string)s["PmScheduleID"]));
            // GetPMInfo data is the separator followed by the asset id; ScheduleNames joins the
            // schedules' names with a comma and a space.
            var info = JObject.Parse(Run<OtherPageTests.SingleAssetPage>(p => p.Load(), sid, "MethodName=GetPMInfo", "ClientData", "\u00aa8951").body);
            Assert.Equal("r-pm A, r-pm B", (string)info["ScheduleNames"]);
        }

        /// <summary>
        /// Two attachments are added one after the other, and each AddedOnLocal must fall near the
        /// current UTC time.
        /// </summary>
        [Fact]
        public void WorkOrderAttachmentsKeepTheirTimeOfAdding()
        {
            string sid = SignIn("r-wo", Fleet.UserTypes.Admin);
            Grant("r-wo", 210, Fleet.Permissions.Write);
            string id = (string)JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"r-attached\"}\u00aa[]"))[0];
            foreach (var note in new[] { "r-before", "r-after" })
                Wo(sid, "AddAttachment", JsonConvert.SerializeObject(new[] { id, note }));
            var added = JArray.Parse(Wo(sid, "GetWorkOrderAttachments", id));
            Assert.Equal(2, added.Count);
            Assert.All(added, a => Assert.InRange((DateTime)a["AddedOnLocal"], DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1)));
        }

        // An item deleted on the mapping page is gone from its mapping; the other one stays.
        [Fact]
        public void AlertMappingItemDeletedLeavesTheOthers()
        {
            string sid = SignIn("r-alerts", Fleet.UserTypes.Admin);
            Func<string, string, string> call = (m, d) => Run<AlertsPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            string id = call("SAVEALERTMAPPING", "{\"Id\":-1,\"SPN\":\"r-93\",\"Description\":\"r-pruned\"}");
            var items = new[] { "r-kept", "r-gone" }.Select(t => call("SAVEALERTMAPPINGITEM", "{\"Id\":-1,\"MappingId\":" + id + ",\"Make\":-1,\"AlertType\":\"" + t + "\"}")).ToList();
            // The id returned by SAVEALERTMAPPINGITEM is passed as plain data to delete the second
            // item.
            call("DELETEALERTMAPPINGITEM", items[1]);
            // Single fails unless the mapping's id appears exactly once in the list.
            var mapping = JArray.Parse(call("GETALERTMAPPINGS", "")).Single(m => (string)m["Id"] == id);
            Assert.Equal(new[] { "r-kept" }, mapping["Items"].Select(i => (string)i["AlertType"]));
        }

        // The work order page lists an asset's PM schedules: those the schedule page gave it to.
        [Fact]
        public void WorkOrderPageListsTheSchedulesOfItsAsset()
        {
            string sid = SignIn("r-wo", Fleet.UserTypes.Admin);
            Grant("r-wo", 210, Fleet.Permissions.Write);
            Func<string, string, string> pm = (m, data) => Run<PMPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", data).body;
            var ids = new[] { "r-wo pm A", "r-wo pm B" }.Select(n => (string)JToken.Parse(pm("SavePmSchedule", "{\"Name\":\"" + n + "\",\"Type\":\"HM\",\"Intervals\":[]}"))).ToList();
            // Asset 8961 goes only to schedule A, and 8962 goes to both schedules, so the two
            // assets give different answers.
            pm("SaveMachines", "{\"IID\":\"" + ids[0] + "\",\"Assets\":[{\"AssetId\":8961},{\"AssetId\":8962}]}");
            pm("SaveMachines", "{\"IID\":\"" + ids[1] + "\",\"Assets\":[{\"AssetId\":8962}]}");
            // This page returns a schedule's id under "Id", where the asset page uses
            // "PmScheduleID"; sorting makes the check ignore order.
            Func<string, string[]> schedules = asset => JArray.Parse(Wo(sid, "GETPMSCHEDULESBYASSET", asset)).Select(s => (string)s["Id"]).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { ids[0] }, schedules("8961"));
            Assert.Equal(ids.OrderBy(s => s), schedules("8962"));
        }

        // A new work order's number is its id: the page answers it, and again when the work order is saved again.
        [Fact]
        public void WorkOrderKeepsTheNumberItWasGiven()
        {
            string sid = SignIn("r-wo", Fleet.UserTypes.Admin);
            Grant("r-wo", 210, Fleet.Permissions.Write);
            var added = JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"r-numbered\"}\u00aa[]"));
            var again = JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":" + added[0] + ",\"AssetID\":7,\"Description\":\"r-numbered again\"}\u00aa[]"));
            // The number must equal the id on the first save (added[1] == added[0]) and stay the
            // same on the second save (again[1] == added[0]).
            Assert.Equal(new[] { (string)added[0], (string)added[0] }, new[] { (string)added[1], (string)again[1] });
        }
    }
}
