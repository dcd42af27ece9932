using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.A;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Site.Customer;
using WeltaVex.Contractor.Site.JobSite;
using WeltaVex.Contractor.Site.Maintenance;
using WeltaVex.Contractor.solrotor;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.MapView;
using Zenlanix.Standard;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The maintenance, customer record and job site requirement pages, each on one method, run
    // in-process as PageTests runs its pages (Page_Load: CheckLoginSession, then ProcessRequest).
    [Collection("WeltaVexContractor Fleet")]
    public class MaintenancePageTests
    {
        const string Company = ContractorFleetFixture.Company;
        readonly FleetStub.FleetServerHost Host;
        public MaintenancePageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        static string M(System.Web.UI.Page p) => p.Request.Params["MethodName"];
        public class WorkOrderPage : WorkOrderBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class AlertsPage : AlertsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class PMPage : PreventativeMaintenanceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class RecordsPage : MaintanceRecordsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class FuelPage : FuelRecordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class NavPage : MaintenanceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class CustomerPage : CustomerRecordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }
        public class RequirementsPage : JobSiteRequirementsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }

        static string Admin() => SignIn("m-admin", Fleet.UserTypes.Admin);

        [Fact]
        public void WorkOrderPageListsTheStatusesSavedThroughTheFleetServer()
        {
            string sid = Admin();
            FleetServiceClientHelper.CreateClient<WorkOrderProvider>(Company, sid).AddWorkOrderStatus(Company, new WorkOrderStatus { Name = "Awaiting Parts", StatusType = 1 });
            var r = Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=GetWorkOrderStatuses", "ClientData", "");
            Assert.Contains(JArray.Parse(r.body), j => (string)j["Name"] == "Awaiting Parts" && (int)j["StatusType"] == 1);
        }

        // Alert categories are the alert mapping sources of type 2, as key (id) / value, by value.
        [Fact]
        public void AlertsPageListsTheAlertCategoriesByName()
        {
            string sid = Admin();
            var alerts = FleetServiceClientHelper.CreateClient<AlertProvider>(Company, sid);
            alerts.AddAlertMappingSource(Company, new AlertMappingSourceInfo { Type = 2, Value = "Hydraulics" });
            alerts.AddAlertMappingSource(Company, new AlertMappingSourceInfo { Type = 2, Value = "Engine" });
            var r = Run<AlertsPage>(p => p.Load(), sid, "MethodName=GETALERTCATEGORY", "ClientData", "");
            var values = JArray.Parse(r.body).Select(j => (string)j["Value"]).Where(v => v == "Engine" || v == "Hydraulics");
            Assert.Equal(new[] { "Engine", "Hydraulics" }, values);
        }

        // Both pages read the asset types of the Fleet server: ID and name, ordered by name.
        [Fact]
        public void ScheduleAndRecordPagesListTheAssetTypesByName()
        {
            string sid = Admin();
            Host.Store.Put(new AssetType { ID = 8912, Name = "Zz Scraper" });
            Host.Store.Put(new AssetType { ID = 8911, Name = "Zz Loader" });
            var pm = Run<PMPage>(p => p.Load(), sid, "MethodName=GetMachineTypes", "ClientData", "");
            Assert.Matches("8911.*Zz Loader.*8912.*Zz Scraper", pm.body);
            // GetTypesData writes its list and ends the response; outside IIS Response.End does not stop the
            // thread, so ProcessRequest's own "null" follows: the answer is the first JSON value.
            var body = Run<RecordsPage>(p => p.Load(), sid, "MethodName=GetTypesData", "ClientData", "").body;
            var rec = (JArray)JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(body)));
            Assert.Equal(new[] { 8911, 8912 }, rec.Where(j => (int)j["Key"] > 8900).Select(j => (int)j["Key"]));
            Assert.Contains(rec, j => (string)j["Value"] == "Zz Loader");
        }

        [Fact]
        public void FuelRecordPageListsTheFuelTypesWithTheCommonOnesFirst()
        {
            var r = Run<FuelPage>(p => p.Load(), Admin(), "MethodName=GetFuelTypes", "ClientData", "");
            Assert.Equal(new[] { "Unleaded Regular", "Unleaded Plus", "Diesel #1" }, JArray.Parse(r.body).Select(j => (string)j["Value"]).Take(3));
        }

        // The menu is filtered by the company's licence first; the stand-in issues none (its licence
        // call refuses) and GetNavs has no catch, so the request fails rather than showing a menu.
        [Fact]
        public void MaintenanceNavigationFailsWhenTheLicenceIsRefused()
        {
            var ex = Assert.Throws<BusinessException>(() => Run<NavPage>(p => p.Load(), Admin(), "MethodName=GetNavs", "ClientData", ""));
            Assert.Contains("licence", ex.Message);
        }

        // Salespersons are the company's active users that have a FOB, ordered by it.
        [Fact]
        public void CustomerRecordPageListsTheSalespersonsByFob()
        {
            string sid = Admin();
            var users = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            foreach (var (id, fob) in new[] { ("m-sales2", "S-B"), ("m-sales1", "S-A") })
                try { users.AddNewUser(new Fleet.UserInfo { ID = id, Name = id, FOB = fob, CompanyID = Company, UserType = Fleet.UserTypes.Normal, Active = true, IsUser = true }, "pw", null); }
                catch (BusinessException) { }
            var r = Run<CustomerPage>(p => p.Load(), sid, "MethodName=GetSalespersons", "ClientData", "");
            var list = JArray.Parse(r.body);
            Assert.Equal(new[] { "m-sales1", "m-sales2" }, list.Select(j => (string)j["ID"]).Where(i => i.StartsWith("m-sales")));
            Assert.DoesNotContain(list, j => (string)j["ID"] == "m-admin");
        }

        [Fact]
        public void JobSiteRequirementsPageListsTheAvailableJobSites()
        {
            string sid = Admin();
            Host.Store.Put(new MapViewJobSiteItem { ID = 8921, Name = "Zz Ridge", StartDate = new DateTime(2026, 3, 1) });
            var r = Run<RequirementsPage>(p => p.Load(), sid, "MethodName=GetJobsites", "ClientData", "");
            var site = JArray.Parse(r.body).Single(j => (string)j["Key"] == "8921");
            Assert.Equal("Zz Ridge", (string)site["Value"]);
            Assert.Equal(new DateTime(2026, 3, 1).ToShortDateString(), (string)site["Tag1"]);
            Assert.Equal("", (string)site["Tag2"]);
        }
    }
}
