using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Lists that the pages ask the Fleet stand-in for between two dates (run in-process as PageTests runs its pages), by a
    // system administrator: of two items, a range that covers one lists it alone, one that covers both lists both.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetRangePageTests
    {
        public FleetRangePageTests(ContractorFleetFixture fx) { }

        static readonly string Sid = SignIn("fr-admin", Fleet.UserTypes.SuperAdmin);

        static string Call<T>(string method, object data) where T : System.Web.UI.Page, new()
        {
            var load = typeof(T).GetMethod("Load");
            return Run<T>(p => load.Invoke(p, null), Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;
        }

        // Inspections of 3 and 27 December, of assets and of Team Intelligence, by their commit time.
        [Fact]
        public void InspectionsAreListedByTheirCommitTimeInTheRangeAsked()
        {
            foreach (var team in new[] { "0", "1" })
            {
                foreach (var day in new[] { 3, 27 })
                    Call<OtherPageTests.InspectionPage>("UpdateInspectionReport", new { Id = "fr-" + team + "-" + day, Target = int.Parse(team), CommitTime = new DateTime(2031, 12, day), Template = new { Id = 5, Name = "fr", Pages = new object[0] } });
                Func<string, string[]> listed = to => JArray.Parse(Call<OtherPageTests.InspectionPage>("GetInspectItems", new[] { team, "2031-12-01", to, "" })).Select(x => (string)x["Id"]).Where(x => x.StartsWith("fr-")).ToArray();
                Assert.Equal(new[] { "fr-" + team + "-3" }, listed("2031-12-10"));
                Assert.Equal(new[] { "fr-" + team + "-3", "fr-" + team + "-27" }, listed("2031-12-31"));
            }
        }

        // Fuel records of 3 and 27 December, by their transaction date.
        [Fact]
        public void FuelRecordsAreListedByTheirTransactionDateInTheRangeAsked()
        {
            foreach (var day in new[] { 3, 27 })
                Call<MaintenancePageTests.FuelPage>("SaveFuelRecord", new { FuelID = -1, TicketNumber = "fr-" + day, TransactionDate = new DateTime(2031, 12, day) });
            Func<string, string[]> listed = to => JArray.Parse(Call<MaintenancePageTests.FuelPage>("GetFuelRecords", "-1\u00aa2031-12-01\u00aa" + to + "\u00aa\u00aa")).Select(x => (string)x["TicketNumber"]).Where(x => x != null && x.StartsWith("fr-")).ToArray();
            Assert.Equal(new[] { "fr-3" }, listed("2031-12-10"));
            Assert.Equal(new[] { "fr-3", "fr-27" }, listed("2031-12-31"));
        }

        // Two surveys made and sent one after the other: by when they were made (from), and when they were sent (to).
        [Fact]
        public void SurveysAreListedByWhenTheyWereMadeAndSentInTheRangeAsked()
        {
            string wo = (string)JArray.Parse(Call<MaintenancePageTests.WorkOrderPage>("SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"fr-survey\"}\u00aa[]"))[0];
            Action<string> survey = name => Call<MaintenancePageTests.WorkOrderPage>("CREATEWORKORDERSURVEYSBYCONTACTS", new[] { wo, "3", "[{\"Name\":\"" + name + "\",\"Email\":\"" + name + "@example.com\"}]" });
            survey("fr-ann");
            Thread.Sleep(50);
            string between = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), before = DateTime.UtcNow.AddHours(-1).ToString("s");
            Thread.Sleep(50);
            survey("fr-bob");
            Func<string, string, string, string[]> listed = (createdfrom, sentfrom, sentto) => JArray.Parse(Call<MaintenancePageTests.WorkOrderPage>("GETWORKORDERSURVEYS", new[] { wo, createdfrom, "", "", "[]", "[]", "0", sentfrom, sentto })).Select(s => (string)s["ContactNumber"]).ToArray();
            Assert.Equal(new[] { "fr-bob@example.com" }, listed(between, "", ""));
            Assert.Equal(new[] { "fr-ann@example.com" }, listed("", before, between));
            Assert.Equal(new[] { "fr-ann@example.com", "fr-bob@example.com" }, listed(before, before, ""));
        }
    }
}
