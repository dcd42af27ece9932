/*
 * The tests run maintenance, customer record, job site requirement and main pages in-process, each
 * through a small subclass whose Load checks the login session and then processes the request.
 * Most tests sign in the m-admin user, seed data through a service client or the host's Store,
 * call one page method by name, and check the parsed body. Grant gives one feature permission to a
 * user by login, and other test classes use it to set up rights. Where the shared store may hold
 * other tests' data, the checks filter to this test's values before comparing order or contents.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Site.Customer;
using WeltaVex.Contractor.Site.JobSite;
using WeltaVex.Contractor.Site.Maintenance;
using WeltaVex.Contractor.Web;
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
        /// <summary>
        /// The fixture's company, passed to every provider call that is scoped to a company.
        /// </summary>
        const string Company = ContractorFleetFixture.Company;
        readonly FleetStub.FleetServerHost Host;
        public MaintenancePageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        /// <summary>
        /// Reads MethodName from Request.Params, which merges query string and form values, so the
        /// name passed to Run is found either way.
        /// </summary>
        static string M(System.Web.UI.Page p) => p.Request.Params["MethodName"];
        /// <summary>
        /// When CheckLoginSession fails, nothing is processed, as in Page_Load. The work order and
        /// maintenance pages take the method name as an argument.
        /// </summary>
        public class WorkOrderPage : WorkOrderBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class AlertsPage : AlertsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class PMPage : PreventativeMaintenanceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class RecordsPage : MaintanceRecordsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class FuelPage : FuelRecordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class NavPage : MaintenanceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        /// <summary>
        /// The customer and requirements pages read the method name themselves, so ProcessRequest
        /// takes no argument.
        /// </summary>
        public class CustomerPage : CustomerRecordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }
        public class RequirementsPage : JobSiteRequirementsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }

        static string Admin() => SignIn("m-admin", Fleet.UserTypes.Admin);

        [Fact]
        public void WorkOrderPageListsTheStatusesSavedThroughTheFleetServer()
        {
            string sid = Admin();
            // The status is added through the provider with this session rather than the page, so
            // the test shows the page reads what the server holds.
            FleetServiceClientHelper.CreateClient<WorkOrderProvider>(Company, sid).AddWorkOrderStatus(Company, new WorkOrderStatus { Name = "Awaiting Parts", StatusType = 1 });
            var r = Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=GetWorkOrderStatuses", "ClientData", "");
            // Contains is used because other statuses may already exist in the shared store.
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
            // Only this test's two values are kept. They were added Hydraulics first, so reading
            // Engine first shows the list is sorted by value.
            var values = JArray.Parse(r.body).Select(j => (string)j["Value"]).Where(v => v == "Engine" || v == "Hydraulics");
            Assert.Equal(new[] { "Engine", "Hydraulics" }, values);
        }

        // Both pages read the asset types of the Fleet server: ID and name, ordered by name.
        [Fact]
        public void ScheduleAndRecordPagesListTheAssetTypesByName()
        {
            string sid = Admin();
            // The IDs are put in reverse name order: 8912 is Scraper and 8911 is Loader. Ordering
            // by name therefore lists 8911 before 8912.
            Host.Store.Put(new AssetType { ID = 8912, Name = "Zz Scraper" });
            Host.Store.Put(new AssetType { ID = 8911, Name = "Zz Loader" });
            var pm = Run<PMPage>(p => p.Load(), sid, "MethodName=GetMachineTypes", "ClientData", "");
            // The pattern is matched against the raw body, which checks both the pairing of id
            // with name and their order.
            Assert.Matches("8911.*Zz Loader.*8912.*Zz Scraper", pm.body);
            // GetTypesData writes its list and ends the response; outside IIS Response.End does not stop the
            // thread, so ProcessRequest's own "null" follows: the answer is the first JSON value.
            var body = Run<RecordsPage>(p => p.Load(), sid, "MethodName=GetTypesData", "ClientData", "").body;
            // ReadFrom stops after the first JSON value, so the trailing "null" is never parsed.
            var rec = (JArray)JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(body)));
            // Keys above 8900 keep only the two seeded types, which are ordered by name.
            Assert.Equal(new[] { 8911, 8912 }, rec.Where(j => (int)j["Key"] > 8900).Select(j => (int)j["Key"]));
            Assert.Contains(rec, j => (string)j["Value"] == "Zz Loader");
        }

        [Fact]
        public void FuelRecordPageListsTheFuelTypesWithTheCommonOnesFirst()
        {
            var r = Run<FuelPage>(p => p.Load(), Admin(), "MethodName=GetFuelTypes", "ClientData", "");
            // Only the first three entries are compared, which checks that the common fuel types
            // lead the list.
            Assert.Equal(new[] { "Unleaded Regular", "Unleaded Plus", "Diesel #1" }, JArray.Parse(r.body).Select(j => (string)j["Value"]).Take(3));
        }

        // With no licence the menu is not cut by it; a company user's menu then keeps only the entries of
        // the features he holds (work order: 210), an Admin's all but the Foresight users' alert mappings.
        [Fact]
        public void MaintenanceMenuFollowsTheUsersRights()
        {
            string user = SignIn("m-menu", Fleet.UserTypes.Normal);
            Grant("m-menu", 210, Fleet.Permissions.ReadOnly);
            // Each call returns the menu entry IDs in the order the page gives them.
            Func<string, string[]> menu = sid => JArray.Parse(Run<NavPage>(p => p.Load(), sid, "MethodName=GetNavs", "ClientData", "").body).Select(n => (string)n["ID"]).ToArray();
            Assert.Equal(new[] { "nav_workorder" }, menu(user));
            // For the Admin, only the first five entries are compared.
            Assert.Equal(new[] { "nav_workorder", "nav_workorderhis", "nav_alertsmanagement", "nav_maintenanceschedule", "nav_record" }, menu(Admin()).Take(5));
        }

        public class MainPage : WeltaVex.Contractor.Site.MainBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }

        // The main page lists the modules of the user's rights: none without any, the maintenance module with the work order right.
        [Fact]
        public void MainPageListsTheModulesOfTheUsersRights()
        {
            string user = SignIn("m-main", Fleet.UserTypes.Normal);
            Func<string[]> modules = () => JArray.Parse(Run<MainPage>(p => p.Load(), user, "MethodName=GetAppModules", "ClientData", "").body).Select(m => (string)m["ID"]).ToArray();
            // With no feature granted the module list is empty. Granting work order 210 read-only
            // then brings in module "200" only.
            Assert.Empty(modules());
            Grant("m-main", 210, Fleet.Permissions.ReadOnly);
            Assert.Equal(new[] { "200" }, modules());
        }

        // Features given to a user, as the user page gives them.
        internal static void Grant(string login, int feature, Fleet.Permissions permission) =>
            FleetServiceClientHelper.CreateClient<Fleet.PermissionProvider>().UpdateFeaturesForUser(Company, FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID(login).UID,
                new[] { new System.Collections.Generic.KeyValuePair<int, Fleet.Permissions[]>(feature, new[] { permission }) }, null);

        // A new work order (id -1) needs the work order right (210) to write: refused (-1) without it.
        [Fact]
        public void WorkOrderIsSavedWithTheRightAndReadBack()
        {
            string sid = SignIn("m-wo", Fleet.UserTypes.Normal);
            // Asset 7 is the one the new work order refers to.
            Host.Store.Put(new AssetDetailInfo2 { ID = 7, Name = "m-dozer" });
            const string wo = "{\"Id\":-1,\"AssetID\":7,\"Description\":\"Replace track\"}\u00aa[]";
            // The same payload is sent twice: first refused with a bare "-1", then, after Grant,
            // answered with an array whose first element is the new id.
            Assert.Equal("-1", Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=SaveWorkOrder", "ClientData", wo).body);
            Grant("m-wo", 210, Fleet.Permissions.Write);
            string id = (string)JArray.Parse(Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=SaveWorkOrder", "ClientData", wo).body)[0];
            Assert.Equal("Replace track", (string)JObject.Parse(Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=GetWorkOrderInfo", "ClientData", id).body)["Description"]);
        }

        // A schedule's intervals, saved with it or on their own, are listed with it and by its id; a deleted one goes.
        [Fact]
        public void ScheduleListsItsIntervals()
        {
            string sid = Admin();
            Func<string, string, string> pm = (m, data) => Run<PMPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", data).body;
            // The new schedule's id comes back as a JSON string, and JToken.Parse unwraps it.
            string id = (string)JToken.Parse(pm("SavePmSchedule", "{\"Name\":\"m-engine\",\"Type\":\"HM\",\"Intervals\":[{\"ServiceName\":\"250h\",\"Interval\":250,\"Recurring\":true}]}"));
            pm("AddPmInterval", "{\"PmScheduleID\":\"" + id + "\",\"Intervals\":[{\"ServiceName\":\"500h\",\"Interval\":500,\"Recurring\":true}]}");
            var listed = JArray.Parse(pm("GetPmIntervalByScheduleID", id));
            // The two intervals are sorted before comparing, so they are checked regardless of the
            // order the page lists them.
            Assert.Equal(new[] { "250h", "500h" }, listed.Select(i => (string)i["ServiceName"]).OrderBy(n => n));
            // The schedule list is filtered by type "HM", and AllIntervals must hold 250 then 500.
            Assert.Equal(new[] { 250, 500 }, JArray.Parse(pm("GetPmSchedule", "HM")).Single(s => (string)s["PmScheduleID"] == id)["AllIntervals"].Values<int>());
            // The interval to delete is chosen by service name, and its PmIntervalID is sent.
            pm("DeletePmInterval", (string)listed.Single(i => (string)i["ServiceName"] == "250h")["PmIntervalID"]);
            Assert.Equal(new[] { "500h" }, JArray.Parse(pm("GetPmIntervalByScheduleID", id)).Select(i => (string)i["ServiceName"]));
        }

        // A customer's comment keeps the time the Fleet took it.
        [Fact]
        public void CustomerCommentsKeepTheirTime()
        {
            string sid = Admin();
            // The body is the new record's id, which is used as is in the next two calls.
            string id = Run<CustomerPage>(p => p.Load(), sid, "MethodName=SaveCustomerRecord", "ClientData", "{\"Id\":-1,\"Code\":\"m-c\",\"Name\":\"M Customer\"}").body;
            // The array holds the record id, a "false" flag, and the comment text.
            Run<CustomerPage>(p => p.Load(), sid, "MethodName=SubmitComment", "ClientData", "[\"" + id + "\",\"false\",\"Called\"]");
            var c = JArray.Parse(Run<CustomerPage>(p => p.Load(), sid, "MethodName=GetCustomerComments", "ClientData", id).body).Single();
            Assert.Equal("Called", (string)c["Comment"]);
            // The window runs from five minutes before the check to one minute after, which allows
            // for the run time and a small clock gap.
            Assert.InRange((DateTime)c["SubmitLocalDate"], DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
        }

        // Salespersons are the company's active users that have a FOB, ordered by it.
        [Fact]
        public void CustomerRecordPageListsTheSalespersonsByFob()
        {
            string sid = Admin();
            var users = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            // The users are added with FOBs in reverse order: m-sales2 has S-B and m-sales1 has
            // S-A.
            foreach (var (id, fob) in new[] { ("m-sales2", "S-B"), ("m-sales1", "S-A") })
                try { users.AddNewUser(new Fleet.UserInfo { ID = id, Name = id, FOB = fob, CompanyID = Company, UserType = Fleet.UserTypes.Normal, Active = true, IsUser = true }, "pw", null); }
                catch (BusinessException) { }
            var r = Run<CustomerPage>(p => p.Load(), sid, "MethodName=GetSalespersons", "ClientData", "");
            var list = JArray.Parse(r.body);
            // Sorted by FOB, S-A comes before S-B, so m-sales1 precedes m-sales2.
            Assert.Equal(new[] { "m-sales1", "m-sales2" }, list.Select(j => (string)j["ID"]).Where(i => i.StartsWith("m-sales")));
            // m-admin is created without a FOB, so it must not appear among the salespersons.
            Assert.DoesNotContain(list, j => (string)j["ID"] == "m-admin");
        }

        [Fact]
        public void JobSiteRequirementsPageListsTheAvailableJobSites()
        {
            string sid = Admin();
            // The job site is seeded with a start date and no end date.
            Host.Store.Put(new MapViewJobSiteItem { ID = 8921, Name = "Zz Ridge", StartDate = new DateTime(2026, 3, 1) });
            var r = Run<RequirementsPage>(p => p.Load(), sid, "MethodName=GetJobsites", "ClientData", "");
            var site = JArray.Parse(r.body).Single(j => (string)j["Key"] == "8921");
            Assert.Equal("Zz Ridge", (string)site["Value"]);
            // Tag1 holds the start date as a short date string in the current culture, and Tag2 is
            // empty because no end date was set.
            Assert.Equal(new DateTime(2026, 3, 1).ToShortDateString(), (string)site["Tag1"]);
            Assert.Equal("", (string)site["Tag2"]);
        }
    }
}
