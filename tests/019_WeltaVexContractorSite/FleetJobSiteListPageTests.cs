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
    // The job site pages' lists asked with a date, a range or a flag (run in-process as PageTests runs its pages), as the Fleet
    // stand-in answers them: two items each, a value that keeps one of them and one that keeps both; a customer's salesperson.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetJobSiteListPageTests
    {
        public FleetJobSiteListPageTests(ContractorFleetFixture fx) { }

        static readonly string Sid = SignIn("jl-admin", Fleet.UserTypes.SuperAdmin);

        static string Req(string method, string data) => Run<RequirementsPage>(p => p.Load(), Sid, "MethodName=" + method, "ClientData", data).body;
        static string Query(string date, bool unscheduled) => JsonConvert.SerializeObject(new { LatestStartDate = date, JobSites = new long[0], Regions = new string[0], UnScheduledOnly = unscheduled });

        // Requirements begin on or after the latest start date; unscheduled only: fewer dispatched assets than their quantity.
        [Fact]
        public void RequirementsAreListedByTheirStartAndSchedule()
        {
            Req("CreateNewRequirment", "{\"Quantity\":1,\"BeginDate\":\"2031-03-01\",\"EndDate\":\"2031-03-05\",\"Notes\":\"jl early\",\"Assets\":[{\"AssetId\":9401}]}");
            Req("CreateNewRequirments", "[{\"Quantity\":1,\"BeginDate\":\"2031-03-10\",\"EndDate\":\"2031-03-12\",\"Notes\":\"jl late\"}]");
            Func<string, bool, string[]> listed = (d, u) => JArray.Parse(Req("GetRequirements", Query(d, u))).Select(r => (string)r["Notes"]).Where(n => n?.StartsWith("jl ") == true).ToArray();
            Assert.Equal(new[] { "jl late" }, listed("2031-03-10", false));
            Assert.Equal(new[] { "jl early", "jl late" }, listed("2031-03-01", false));
            Assert.Equal(new[] { "jl late" }, listed("2031-03-01", true));
        }

        // Dispatch requests begin on or after the latest start date; unscheduled only: those with no asset given.
        [Fact]
        public void DispatchRequestsAreListedByTheirStartAndAsset()
        {
            Req("AddDispatch", "0\u00aa[{\"BeginDate\":\"2032-04-01\",\"Notes\":\"jl given\",\"AssetId\":9402},{\"BeginDate\":\"2032-04-10\",\"Notes\":\"jl open\"}]\u00aa[]");
            Func<string, bool, string[]> listed = (d, u) => JArray.Parse(Req("GetAssetDispatchItems", Query(d, u))).Select(r => (string)r["Notes"]).Where(n => n?.StartsWith("jl ") == true).ToArray();
            Assert.Equal(new[] { "jl open" }, listed("2032-04-10", false));
            Assert.Equal(new[] { "jl given", "jl open" }, listed("2032-04-01", false));
            Assert.Equal(new[] { "jl open" }, listed("2032-04-01", true));
        }

        // A requirement's history holds those whose days meet the range, both ends counted.
        [Fact]
        public void RequirementHistoryHoldsThoseWhoseDaysMeetTheRange()
        {
            var ids = new[] { "2033-05-01", "2033-05-20" }.Select(b => JArray.Parse(Req("CreateNewRequirments", "[{\"Quantity\":1,\"BeginDate\":\"" + b + "\",\"EndDate\":\"2033-05-20\",\"Notes\":\"jl " + b + "\"}]"))[0]).ToArray();
            Func<string, string, string[]> history = (b, e) => JArray.Parse(Req("GetRequirementHistory", JsonConvert.SerializeObject(new[] { b, e, JsonConvert.SerializeObject(ids) }))).Select(r => (string)r["Notes"]).ToArray();
            Assert.Equal(new[] { "jl 2033-05-01" }, history("2033-04-01", "2033-05-01"));
            Assert.Equal(new[] { "jl 2033-05-01", "jl 2033-05-20" }, history("2033-05-10", "2033-05-20"));
        }

        // Active job sites leave out a site whose end date has passed, on the requirements page and on the job site page.
        [Fact]
        public void ActiveJobSitesLeaveOutThoseThatHaveEnded()
        {
            Func<string, string, string> js = (m, d) => Run<JobSitesPage>(p => p.Load(), Sid, "MethodName=" + m, "ClientData", d).body;
            foreach (var site in new[] { new { Name = "jl ended", End = DateTime.Today.AddDays(-1) }, new { Name = "jl open", End = DateTime.Today } })
                js("SaveJobSite", JsonConvert.SerializeObject(new { ID = -1, site.Name, Types = new string[0], EndDate = site.End }));
            Func<string, string[]> requirements = flag => JObject.Parse(Req("GetJobsitesAndRegions", flag))["Jobsites"].Select(x => (string)x["Value"]).Where(n => n.StartsWith("jl ")).ToArray();
            Func<string, string[]> sites = flag => JArray.Parse(js("GetJobSites", "[]\u00aa\u00aa" + flag)).Select(x => (string)x["Name"]).Where(n => n.StartsWith("jl ")).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "jl open" }, requirements("1"));
            Assert.Equal(new[] { "jl open" }, sites("true"));
            Assert.Equal(new[] { "jl ended", "jl open" }, requirements("0"));
            Assert.Equal(new[] { "jl ended", "jl open" }, sites("false"));
        }

        // A customer's salesperson name follows its code alone: a code that names no user reads no name, whatever name was sent.
        [Fact]
        public void CustomerSalespersonCodeThatNamesNoUserReadsNoName()
        {
            Func<string, string, string> cust = (m, d) => Run<CustomerPage>(p => p.Load(), Sid, "MethodName=" + m, "ClientData", d).body;
            string partner = cust("SaveCustomerRecord", "{\"Id\":-1,\"Name\":\"jl Acme\",\"SalespersonCode\":\"jl-admin\",\"SalespersonName\":\"jl sent\"}");
            Assert.Equal("jl-admin", (string)JObject.Parse(cust("GetCustomerRecordInfo", partner))["SalespersonName"]);
            cust("SaveCustomerRecord", "{\"Id\":" + partner + ",\"Name\":\"jl Acme\",\"SalespersonCode\":\"jl-nobody\",\"SalespersonName\":\"jl-admin\"}");
            Assert.Null((string)JObject.Parse(cust("GetCustomerRecordInfo", partner))["SalespersonName"]);
        }
    }
}
