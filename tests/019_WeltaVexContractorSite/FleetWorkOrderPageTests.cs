/*
 * Tests drive the work order, requirements, job sites, customer record, contact and map pages
 * in-process and check what those pages store and return. Each test signs a user in, sometimes
 * seeds the Fleet server host's Store or calls a service client directly, then calls page methods
 * and parses the response body. Wo, Req and J build the method calls, and Admin together with
 * NewWorkOrder gives a session that can write work orders and a fresh work order id. The class
 * shares its host with the other tests in the collection. Any test that sets the host's
 * ContractorDb must clear it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using FleetStub;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Work orders, dispatches, job sites, customers and the map through the pages (run in-process as
    // PageTests runs its pages), as the Fleet stand-in keeps and reads back what they send.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetWorkOrderPageTests
    {
        /// <summary>
        /// The collection fixture's host, which tests use to put assets and rows straight into its
        /// Store or to set its ContractorDb.
        /// </summary>
        readonly FleetStub.FleetServerHost Host;
        public FleetWorkOrderPageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        /// <summary>
        /// The method name goes in as "MethodName=" and the payload as ClientData. Only the
        /// response body is returned, so every result is parsed from text.
        /// </summary>
        static string Wo(string sid, string method, string data) => Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
        static string Req(string sid, string method, string data) => Run<RequirementsPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
        /// <summary>
        /// Produces a JSON array of strings. A string is passed through as it is and anything else
        /// is serialized first, so J(wo, "0", "[...]") keeps the list as JSON text inside one
        /// element.
        /// </summary>
        static string J(params object[] v) => JsonConvert.SerializeObject(v.Select(x => x as string ?? JsonConvert.SerializeObject(x)));

        /// <summary>
        /// Saving a work order needs feature 210 with write permission; without it SaveWorkOrder
        /// answers "-1". Admin grants that permission before returning the session.
        /// </summary>
        static string Admin()
        {
            string sid = SignIn("wo-admin", Fleet.UserTypes.Admin);
            Grant("wo-admin", 210, Fleet.Permissions.Write);
            return sid;
        }

        /// <summary>
        /// An Id of -1 asks for a new work order, and an empty list follows the separator. The
        /// first element of the returned array is the new id, kept as a string.
        /// </summary>
        static string NewWorkOrder(string sid, string description) =>
            (string)JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"" + description + "\"}\u00aa[]"))[0];

        // A payment marked on an invoice is read back, the invoice stays on its work order, a cancelled payment goes;
        // a kept attachment's data is read for the size check.
        [Fact]
        public void InvoicePaymentIsKeptAndCancelled()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wo-paid");
            // The invoice id comes back as a JSON string, so the quotes are trimmed before it is
            // used as a plain id.
            string invoice = Wo(sid, "SAVEWORKORDERINVOICE", "{\"Id\":-1,\"WorkOrderId\":" + wo + "}").Trim('"');
            // The payload array holds the invoice id, then the payment type, then the check
            // number.
            Assert.Equal("OK", Wo(sid, "MARKASPAID", J(invoice, "Check", "1234")).Trim('"'));
            var payment = JObject.Parse(Wo(sid, "GETWORKORDERINVOICEPAYMENT", invoice));
            Assert.Equal("Check", (string)payment["PaymentType"]);
            Assert.NotNull((DateTime?)payment["CreatedLocal"]);
            var invoices = JObject.Parse(Wo(sid, "GETWORKORDERINVOICES", wo))["invoices"];
            Assert.Equal(new[] { "1234" }, invoices.Select(i => (string)i["CheckNumber"]));
            Assert.Equal("Check", (string)invoices[0]["PaymentItem"]["PaymentType"]);
            Wo(sid, "CANCELPAYMENT", invoice);
            // Once the payment is cancelled, the page serializes a missing payment as the literal
            // "null".
            Assert.Equal("null", Wo(sid, "GETWORKORDERINVOICEPAYMENT", invoice));

            // The attachment is added through the work order provider rather than the page. The
            // provider returns the id that the size check then reads.
            long att = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>()
                .AddWorkOrderAttachment(ContractorFleetFixture.Company, long.Parse(wo), "wo.txt", "wo-note", new byte[] { 1, 2, 3 });
            // Three bytes of data fall under the size limit, so the check answers "false".
            Assert.Equal("false", Wo(sid, "ISATTACHMENTEXCEEDSLIMIT", att.ToString()));
        }

        // Surveys sent to two contacts are listed for their work order, and each reads back.
        [Fact]
        public void SurveysToContactsAreListedAndReadBack()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wo-survey");
            Wo(sid, "CREATEWORKORDERSURVEYSBYCONTACTS", J(wo, "3", "[{\"Name\":\"wo-Ann\",\"MobilePhone\":\"5550101\"},{\"Name\":\"wo-Bob\",\"Email\":\"bob@example.com\"}]"));
            // The search takes nine positional values, and the work order id comes first. The
            // blank strings and empty lists leave the other filters unset.
            var surveys = JArray.Parse(Wo(sid, "GETWORKORDERSURVEYS", J(wo, "", "", "", "[]", "[]", "0", "", "")));
            // Each survey reports as its contact number whichever of phone or email was given, in
            // the order the contacts were sent.
            Assert.Equal(new[] { "5550101", "bob@example.com" }, surveys.Select(s => (string)s["ContactNumber"]));
            // With no work order (0) the search lists every work order's surveys.
            Assert.Subset(new HashSet<string>(JArray.Parse(Wo(sid, "GETWORKORDERSURVEYS", J("0", "", "", "", "[]", "[]", "0", "", ""))).Select(s => (string)s["Id"])), new HashSet<string>(surveys.Select(s => (string)s["Id"])));
            // Each survey's result is read by its id, and the contact number must come back inside
            // the stored survey data.
            foreach (var s in surveys)
                Assert.Equal((string)s["ContactNumber"], (string)JObject.Parse(Wo(sid, "GETWORKORDERSURVEYRESULT", (string)s["Id"]))["SurveyData"]["Question"]["ContactNumber"]);
        }

        // A deleted work order is restored, and its history tells so; a status's flags change.
        [Fact]
        public void DeletedWorkOrderIsRestoredAndStatusFlagsChange()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wo-restore");
            Wo(sid, "DELETEWORKORDER", wo);
            // The list is searched with empty text, so the deleted work order's description must
            // be missing from the whole body.
            Assert.DoesNotContain("wo-restore", Wo(sid, "GetWorkOrders", "{\"SearchText\":\"\"}"));
            Wo(sid, "RESTOREDELETEWORKORDER", wo);
            Assert.Contains("wo-restore", Wo(sid, "GetWorkOrders", "{\"SearchText\":\"\"}"));
            // History is asked for a window from one hour before now to one hour after, in
            // sortable "s" format, so the restore falls inside it and is the last entry.
            var history = JArray.Parse(Wo(sid, "GetWorkOrderHistorys", "[\"" + wo + "\",\"" + DateTime.UtcNow.AddHours(-1).ToString("s") + "\",\"" + DateTime.UtcNow.AddHours(1).ToString("s") + "\"]"));
            Assert.Equal("Restored", (string)history.Last()["Detail"]);

            Wo(sid, "SAVEWORKORDERSTATUS", "{\"Id\":-1,\"Name\":\"wo-waiting\"}");
            // Last takes the final entry in case the same status name has been saved more than
            // once in the shared store.
            string status = (string)JArray.Parse(Wo(sid, "GETWORKORDERSTATUSES", "")).Last(s => (string)s["Name"] == "wo-waiting")["Id"];
            // Both flag updates send a Key/Value pair where the status id is the key and the new
            // value is a string.
            Wo(sid, "UPDATEWOSTATUSTECHNICIANSAVAILABLE", "{\"Key\":\"" + status + "\",\"Value\":\"1\"}");
            Wo(sid, "UPDATEWOSTATUSTYPE", "{\"Key\":\"" + status + "\",\"Value\":\"2\"}");
            var changed = JArray.Parse(Wo(sid, "GETWORKORDERSTATUSES", "")).Single(s => (string)s["Id"] == status);
            Assert.True((bool)changed["TechniciansAvailable"]);
            Assert.Equal(2, (int)changed["StatusType"]);
        }

        // A contact left out of a save goes, followers carry their work order, the numbers list the work orders, each user keeps his widgets.
        [Fact]
        public void WorkOrderContactsFollowersNumbersAndWidgets()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wo-parts");
            // A save sends the whole contact set. After the second save, wo-Cy is left out and is
            // gone, while wo-Di stays.
            Wo(sid, "SAVEWORKORDERCONTACT", J(wo, "0", "[{\"Name\":\"wo-Cy\"},{\"Name\":\"wo-Di\"}]"));
            Wo(sid, "SAVEWORKORDERCONTACT", J(wo, "0", "[{\"Name\":\"wo-Di\"}]"));
            Assert.Equal(new[] { "wo-Di" }, JArray.Parse(Wo(sid, "GETWORKORDERCONTACTS", wo)).Select(c => (string)c["Name"]));
            // The follower is given by a user IID and a name only; the check is that the follower
            // is stored against this work order.
            Wo(sid, "SAVEWORKORDERFOLLOWER", J(wo, "[{\"UserIID\":\"u-1\",\"UserName\":\"wo-Ed\"}]"));
            Assert.Equal(new[] { long.Parse(wo) }, JArray.Parse(Wo(sid, "GETWORKORDERFOLLOWERS", wo)).Select(f => (long)f["WorkOrderId"]));
            Assert.Contains(wo, JArray.Parse(Wo(sid, "GETWORKORDERNUMBERS", "")).Select(n => (string)n));

            string other = SignIn("wo-other", Fleet.UserTypes.Admin);
            // Two users save the same widget. Each of them reads exactly one Notes widget, so
            // layouts are kept per user and one user's save does not add to the other's.
            Wo(sid, "SAVEWORKORDERWIDGETLAYOUT", "{\"WidgetId\":\"Notes\"}");
            Wo(other, "SAVEWORKORDERWIDGETLAYOUT", "{\"WidgetId\":\"Notes\"}");
            Assert.Single(JArray.Parse(Wo(sid, "GETWORKORDERWIDGETS", "")).Where(w => (string)w["WidgetId"] == "Notes"));
            Assert.Single(JArray.Parse(Wo(other, "GETWORKORDERWIDGETS", "")).Where(w => (string)w["WidgetId"] == "Notes"));
        }

        // A requirement made with an asset answers its dispatch, which belongs to it; an assignment sets its asset, a completion
        // has its time, the asset's dispatch history lists it, and the asset is available only outside its dispatch.
        [Fact]
        public void RequirementDispatchesAreAssignedCompletedAndScheduled()
        {
            string sid = Admin();
            // Two assets of type 93 are seeded directly. The requirement is made with the first
            // asset, and its dispatch is later moved to the second.
            Host.Store.Put(new AssetDetailInfo2 { ID = 9301, Name = "wo-grader", TypeID = 93 });
            Host.Store.Put(new AssetDetailInfo2 { ID = 9302, Name = "wo-roller", TypeID = 93 });
            string from = "2026-05-01", to = "2026-05-10";
            // The response is an array whose first element is the new dispatch's id. A value of
            // "-1" would mean nothing was created.
            var made = JArray.Parse(Req(sid, "CreateNewRequirment", "{\"JobSiteName\":\"wo-north\",\"BeginDate\":\"" + from + "\",\"EndDate\":\"" + to + "\",\"Assets\":[{\"AssetId\":9301}]}"));
            string dispatch = (string)made[0];
            Assert.NotEqual("-1", dispatch);
            // The dispatch is reassigned from asset 9301 to 9302, and the history below must show
            // 9302 and its name.
            Req(sid, "AssignDispatch", "{\"Type\":1,\"ObjectIDs\":[" + dispatch + "],\"AssetID\":9302}");
            // A Value of "1" marks the dispatch completed, which sets the CompletedTime checked
            // below.
            Req(sid, "UpdateDispatchCompleted", "{\"Key\":\"" + dispatch + "\",\"Value\":\"1\"}");
            var history = JArray.Parse(Req(sid, "GetAssetDispatchHistory", J("1", dispatch)));
            var d = history.Single();
            Assert.Equal(9302, (long)d["AssetId"]);
            Assert.Equal("wo-roller", (string)d["AssetName"]);
            Assert.NotNull((DateTime?)d["CompletedTime"]);
            // Available assets of the type, by the days their dispatches take of the range; by requirement, its own marked.
            Func<string, string, string[]> available = (b, e) => JObject.Parse(Req(sid, "GetAvailableAssets", "{\"AssetType\":93,\"BeginDate\":\"" + b + "\",\"EndDate\":\"" + e + "\"}"))["Assets"].Select(a => a["AssetName"] + ":" + a["ConflictDays"]).ToArray();
            // The requirement covers the ten days from `from` to `to` inclusive, and its dispatch
            // now sits on the roller. Over the same range the roller therefore conflicts on all 10
            // days and the grader on 0. A range with no dispatch gives 0 for both.
            Assert.Equal(new[] { "wo-grader:0", "wo-roller:10" }, available(from, to));
            Assert.Equal(new[] { "wo-grader:0", "wo-roller:0" }, available("2026-06-01", "2026-06-10"));
            // Creating the requirement returned the dispatch id, so the requirement's own id is
            // found by its job site name.
            string requirement = (string)JArray.Parse(Req(sid, "GetRequirements", "{\"LatestStartDate\":\"\",\"JobSites\":[],\"Regions\":[],\"UnScheduledOnly\":false}")).Single(r => (string)r["JobSiteName"] == "wo-north")["Id"];
            Assert.Equal(new[] { "wo-roller" }, JObject.Parse(Req(sid, "GetAvailableAssetsByRequirement", requirement))["Assets"].Where(a => (bool)a["Selected"]).Select(a => (string)a["AssetName"]));
            // The scheduler takes eight positional strings. The first is a JSON list of asset ids,
            // and `from` and `to` bound the period.
            var scheduler = JObject.Parse(Req(sid, "GetAssetSchedulers", JsonConvert.SerializeObject(new[] { "[9302]", "[]", "[]", "[]", "", from, to, "0" })));
            Assert.Equal(new[] { "wo-north" }, scheduler["Assets"].Single()["Schedules"].Select(x => (string)x["JobSiteName"]));
        }

        // A job site's users are those given it; its auto-create items read back as saved; a second site of a name is refused.
        [Fact]
        public void JobSiteUsersAutoCreateItemsAndNames()
        {
            // The user signs in as SuperAdmin, and no feature is granted before the job sites page
            // is used.
            string sid = SignIn("wo-js", Fleet.UserTypes.SuperAdmin);
            Func<string, string, string> js = (m, d) => Run<JobSitesPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            string site = (string)JArray.Parse(js("SaveJobSite", "{\"ID\":-1,\"Name\":\"wo-yard\",\"Types\":[]}"))[0];
            // A second new site under a name already taken is refused with a message containing
            // "in use", and no id is returned.
            Assert.Contains("in use", js("SaveJobSite", "{\"ID\":-1,\"Name\":\"wo-yard\",\"Types\":[]}"));
            var jobsites = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>();
            // The site is given to both users through the job site provider, so the page's user
            // list is checked against data the page did not write.
            foreach (var u in new[] { "wo-js", "wo-admin" })
                jobsites.SaveUserJobsites(ContractorFleetFixture.Company, FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID(u).UID, new[] { site });
            Assert.Equal(new[] { "wo-admin", "wo-js" }, JArray.Parse(js("GetJobSiteUsers", site)).Select(u => (string)u["ID"]).OrderBy(i => i));
            Host.Store.Put(new AssetDetailInfo2 { ID = 9311, Name = "wo-pump" });
            js("SaveJobsiteAutoCreateItems", J("30", "[9311]"));
            Assert.Equal(new[] { "wo-pump" }, JArray.Parse(js("GetJobsiteAutoCreateItems", "")).Select(i => (string)i["Name"]));
        }
        /// <summary>
        /// The map handler is built from the page's Context and then runs the request itself.
        /// </summary>
        public class MapPage : System.Web.UI.Page { public void Load() => new WeltaVex.Contractor.Site.MapView.MapViewHandler(Context).ProcessRequest(); }

        // A customer's assigned machines and salesperson's name read back; the map lists the assets matching the search
        // and finds none for an id that is no number.
        [Fact]
        public void CustomerMachinesSalespersonAndMapAssets()
        {
            string sid = SignIn("wo-cust", Fleet.UserTypes.SuperAdmin);
            Func<string, string, string> cust = (m, d) => Run<CustomerPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            // The rows are put in the Store under the fixture's company, so the customer and map
            // pages can both find these assets.
            Host.Store.Put(new ContractorDb.Row { ID = 9321, Name = "wo-mapcrane", VIN = "WO-MC", CompanyID = ContractorFleetFixture.Company });
            Host.Store.Put(new ContractorDb.Row { ID = 9322, Name = "wo-mapdrill", VIN = "WO-MD", CompanyID = ContractorFleetFixture.Company });
            var partners = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Partner.BusinessPartnerProvider>();
            // The customer is created through the partner provider, and its int id is passed to
            // the page as a string.
            int partner = partners.AddNewPartner(ContractorFleetFixture.Company, new Zenlanix.Fleet.Services.Partner.BusinessPartnerInfo { Name = "wo-Acme" });
            cust("AssignMachines", J(partner.ToString(), "[9321,9322]"));
            Assert.Equal(new[] { "wo-mapcrane", "wo-mapdrill" }, JArray.Parse(cust("GetAssignedMachines", partner.ToString())).Select(x => (string)x["Name"]).OrderBy(n => n));
            string salesperson = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID("wo-admin").UID;
            // The salesperson code saved here is the user's UID, and the record's SalespersonName
            // reads back the login.
            cust("SaveCustomerRecord", "{\"Id\":" + partner + ",\"Name\":\"wo-Acme\",\"SalespersonCode\":\"" + salesperson + "\"}");
            Assert.Equal("wo-admin", (string)JObject.Parse(cust("GetCustomerRecordInfo", partner.ToString()))["SalespersonName"]);

            Func<string, string, string> map = (m, d) => Run<MapPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            // The search matches by part of the name: "wo-mapcr" finds only the crane, while
            // "wo-map" finds both assets.
            Assert.Single(JArray.Parse(map("GetAssets", "{\"SearchText\":\"wo-mapcr\",\"ContractorID\":\"\"}")));
            Assert.Equal(2, JArray.Parse(map("GetAssets", "{\"SearchText\":\"wo-map\",\"ContractorID\":\"\"}")).Count);
            // A non-numeric id must not bring back either asset; only the absence of their names
            // is checked.
            Assert.DoesNotContain("wo-map", map("GetAssetByID", "[\"abc\",\"\"]"));
        }
        // With the contractor database (as start-site.sh gives it): a job site's selected assets are those 018 saved, with their
        // names; a contact's job sites (018's SQL joins JOBSITES) read back.
        [Fact]
        public void JobSiteAssetsAndContactJobSitesFromTheContractorDatabase()
        {
            // The contractor database is set only for this test. The finally block clears it so
            // other tests in the collection run without it.
            Host.ContractorDb = new ContractorDb(Host.Store, SystemParams.DataDbConnectionString);
            try
            {
                string sid = SignIn("wo-js", Fleet.UserTypes.SuperAdmin);
                Func<string, string, string> js = (m, d) => Run<JobSitesPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
                Host.Store.Put(new ContractorDb.Row { ID = 9331, Name = "wo-paver", VIN = "WO-P", CompanyID = ContractorFleetFixture.Company });
                string site = (string)JArray.Parse(js("SaveJobSite", "{\"ID\":-1,\"Name\":\"wo-dock\",\"Types\":[]}"))[0];
                js("SaveJobSiteMachines", "{\"ID\":" + site + ",\"Name\":\"wo-dock\",\"Machines\":[{\"AssetId\":9331,\"VIN\":\"WO-P\",\"OnSite\":true}]}");
                // The parameter starts with the separator followed by the site id, leaving the
                // first part empty.
                var selected = JArray.Parse(js("GetSelectedAssets", "\u00aa" + site)).Single();
                Assert.Equal("wo-paver", (string)selected["AssetName"]);
                Assert.True((bool)selected["OnSite"]);
                Func<string, string, string> contact = (m, d) => Run<OtherPageTests.ContactPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
                // The contact's id comes first, then the separator, then a JSON list of site ids.
                contact("SaveContactJobsites", "wo-c1\u00aa[\"" + site + "\"]");
                Assert.Equal(new[] { "wo-dock" }, JArray.Parse(contact("GetSelectedJobsites", "wo-c1")).Select(j => (string)j["Name"]));
            }
            finally { Host.ContractorDb = null; }
        }

        // The salesperson code the customer page offers is a FOB: a record saved with it reads the salesperson's name.
        [Fact]
        public void CustomerSavedWithASalespersonsFobReadsTheName()
        {
            string sid = SignIn("wo-fob", Fleet.UserTypes.SuperAdmin);
            Func<string, string, string> cust = (m, d) => Run<CustomerPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            // The salesperson is added through the user client with a FOB. The page's list then
            // offers that FOB as the code to save.
            FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().AddNewUser(new Fleet.UserInfo { ID = "wo-sales", Name = "wo-sales", FOB = "WO-F1", CompanyID = ContractorFleetFixture.Company, Active = true, IsUser = true }, "pw", null);
            string fob = (string)JArray.Parse(cust("GetSalespersons", "")).Single(u => (string)u["ID"] == "wo-sales")["FOB"];
            // SaveCustomerRecord with Id -1 returns the new record's id as the raw body.
            string partner = cust("SaveCustomerRecord", "{\"Id\":-1,\"Name\":\"wo-Fob\",\"SalespersonCode\":\"" + fob + "\"}");
            Assert.Equal("wo-sales", (string)JObject.Parse(cust("GetCustomerRecordInfo", partner))["SalespersonName"]);
        }

        // A deleted requirement keeps its history: read by its id, with its delete date.
        [Fact]
        public void DeletedRequirementsHistoryReadsWithItsDeleteDate()
        {
            string sid = Admin();
            // One requirement is created, and the returned array holds its id; trimming the
            // brackets leaves that single id.
            string id = Req(sid, "CreateNewRequirments", "[{\"Id\":-1,\"Quantity\":1,\"Notes\":\"wo-gone\"}]").Trim('[', ']');
            Req(sid, "DeleteRequirment", "{\"Key\":\"" + id + "\",\"Value\":\"\"}");
            // The third element is a JSON list of requirement ids, and the first two are left
            // empty.
            var history = JArray.Parse(Req(sid, "GetRequirementHistory", J("", "", "[" + id + "]"))).Single();
            Assert.Equal("wo-gone", (string)history["Notes"]);
            // The delete date is compared to today's UTC date in M/d/yyyy form.
            Assert.Equal(DateTime.UtcNow.ToString("M/d/yyyy"), (string)history["DeletedOnStr"]);
        }
    }
}
