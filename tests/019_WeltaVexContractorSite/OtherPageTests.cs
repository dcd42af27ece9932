/*
 * Runs more of the site's base pages inside the test process against the shared Fleet fixture and
 * checks the JSON that each method writes. SignIn adds a user, or reuses one already added, and
 * returns a session id. Run puts that session in an encrypted cookie on a hand-built HttpRequest,
 * adds the form fields, and attaches an HttpContext to a new page. It then calls the page's Load
 * and returns what was written. Users and the static Store outlive each test, so tests filter
 * answers down to their own ids or names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Web;
using Xunit;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Standard;
using Fleet = Zenlanix.Fleet.Services.User;
using S = WeltaVex.Contractor.Site;

namespace Tests.WeltaVexContractorSite.Pages
{
    // More of 019's base pages run in-process as in PageTests (same request set-up, copied here):
    // each page's dispatch of one MethodName and the answer its code makes from Fleet stand-in data.
    [Collection("WeltaVexContractor Fleet")]
    public class OtherPageTests
    {
        const string Company = ContractorFleetFixture.Company;
        /// <summary>
        /// xUnit makes a new instance for each test, and each one stores the fixture's store in the
        /// static field that tests use to put records in directly.
        /// </summary>
        public OtherPageTests(ContractorFleetFixture fx) { Store = fx.Host.Store; }
        static FleetStub.FleetStore Store;

        /// <summary>
        /// The type is only applied when the user is new, because a BusinessException from an
        /// existing login is swallowed. The session is then taken from the access token
        /// "&lt;login&gt;:pw".
        /// </summary>
        static string SignIn(string login, Fleet.UserTypes type)
        {
            var q = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            try { q.AddNewUser(new Fleet.UserInfo { ID = login, Name = login, CompanyID = Company, UserType = type, Active = true, IsUser = true, AllowLoginIntoPC = true }, "pw", null); }
            catch (BusinessException) { }
            return q.GetNewLoginSession(login + ":pw", WeltaVexBasePage.APPNAME).SessionID;
        }

        /// <summary>
        /// Load stands in for the page lifecycle. The query is the raw query string, and form holds
        /// name/value pairs, so an odd count throws when form[i + 1] is read.
        /// </summary>
        static string Run<T>(Action<T> load, string session, string query, params string[] form) where T : System.Web.UI.Page, new()
        {
            // Both AppDomain values are kept so the finally block can restore them for other tests
            // in the process.
            object vpath = AppDomain.CurrentDomain.GetData(".appVPath"), path = AppDomain.CurrentDomain.GetData(".appPath");
            string root = Path.Combine(Path.GetTempPath(), "weltavex-pagetests");
            Directory.CreateDirectory(root);
            // An application root (an empty temp folder) has to exist before the HttpCookie below
            // is made.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", root + "/");
            var output = new StringWriter();
            // The URL ends in the page class's name plus .aspx, so Request.Url names the page
            // under test.
            var request = new HttpRequest("", "http://127.0.0.1/" + typeof(T).Name + ".aspx", query);
            try
            {
                // The cookie carries the session encrypted, which is the form CheckLoginSession
                // reads.
                request.Cookies.Add(new HttpCookie(WeltaVexBasePage.LOGINSESSION_COOKIENAME, WeltaVexBasePage.EncryptString(session)));
                var fields = request.Form;
                // Request.Form is read-only. Clearing the non-public IsReadOnly flag of
                // NameObjectCollectionBase lets fields be added, for example "ClientData","x"
                // becomes ClientData=x.
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fields, false);
                for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
                var context = new HttpContext(request, new HttpResponse(output));
                var page = new T();
                HttpContext.Current = context;
                // SetContext gives the page its Request and Response without running the rest of
                // Page.ProcessRequest.
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { context });
                load(page);
                // A redirect means the session or entry was refused, and the body would then be
                // redirect HTML instead of a method's answer.
                Assert.Null(context.Response.RedirectLocation);
            }
            finally
            {
                // This is cleared even when Load throws, so no later test sees this context.
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", vpath); AppDomain.CurrentDomain.SetData(".appPath", path);
            }
            return output.ToString();
        }

        /// <summary>
        /// Request.Params merges the query string and form, so MethodName may come from either; it
        /// is null when absent.
        /// </summary>
        static string M(System.Web.UI.Page p) => p.Request.Params["MethodName"];

        /// <summary>
        /// Each subclass does what the page's Page_Load would. ChangePassword and FITracker call
        /// ProcessRequest with no argument, and the others pass M's value.
        /// </summary>
        public class ChangePasswordPage : S.ChangePasswordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }
        public class WorkspacePage : S.WorkspaceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class CredentialsPage : S.Credentials.CredentialsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // The Fleet changes the password of the signed-in user when the old one is right; else its message is the answer.
        [Fact]
        public void ChangePasswordPageChangesThePasswordThroughTheFleet()
        {
            string sid = SignIn("op-pwd", Fleet.UserTypes.Admin);
            Assert.Equal("\"The old password is wrong.\"", Run<ChangePasswordPage>(p => p.Load(), sid, "MethodName=ChangePassword", "ClientData", "bad\u00aanew"));
            // The lower-case method name still dispatches, and an empty JSON string means the
            // change worked.
            Assert.Equal("\"\"", Run<ChangePasswordPage>(p => p.Load(), sid, "MethodName=changepassword", "ClientData", "pw\u00aanew"));
            var q = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            Assert.NotNull(q.GetNewLoginSession("op-pwd:new", WeltaVexBasePage.APPNAME).SessionID);
            // The password is set back to "pw" so that SignIn("op-pwd") keeps working for later
            // tests.
            q.ChangePassword(q.GetUserByUserID("op-pwd").UID, "new", "pw", q.GetNewLoginSession("op-pwd:new", WeltaVexBasePage.APPNAME).SessionID);
        }

        // The workspace page serves no method: any request ends with an empty answer.
        [Fact]
        public void WorkspacePageAnswersNothing()
        {
            // The answer is an empty body, not JSON null.
            Assert.Equal("", Run<WorkspacePage>(p => p.Load(), SignIn("op-admin", Fleet.UserTypes.Admin), "MethodName=GetAnything"));
        }

        // The credentials menu hides JD notifications unless the company's licence has them; with no licence
        // (the Fleet's answer) nothing is taken away.
        [Fact]
        public void CredentialsMenuHasItsEntriesWithNoLicence()
        {
            // The lower-case "getnavs" is matched, and only the IDs of the returned entries are
            // compared.
            var ids = JArray.Parse(Run<CredentialsPage>(p => p.Load(), SignIn("op-admin", Fleet.UserTypes.Admin), "MethodName=getnavs")).Select(n => (string)n["ID"]);
            // The sequence must equal the full static list in the same order, so no entry may be
            // removed or reordered.
            Assert.Equal(S.Credentials.CredentialsBasePage.GetNavigateItems().Select(n => n.ID), ids);
        }

        public class ContactPage : S.Contact.ContactBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class FITrackerPage : S.FITrackerBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(); } }
        public class CurfewPage : S.Security.CurfewBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class CustomerPage : S.SystemSettings.CustomerProviderBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // The contact, curfew and tracker pages list the company's job sites saved through the Fleet.
        [Fact]
        public void JobSiteListsOfContactCurfewAndTrackerPages()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            long id = FleetServiceClientHelper.CreateClient<JobSiteProvider>(Company, sid).SaveJobSite(Company, new JobSiteItem { Name = "West Pit", Code = "WP", Color = "#FF0000" }, "op-admin");
            foreach (var body in new[] {
                Run<ContactPage>(p => p.Load(), sid, "MethodName=GetJobsiteList", "ClientData", ""),
                Run<CurfewPage>(p => p.Load(), sid, "MethodName=GetJobsiteList", "ClientData", Company + "\u00aa"),
                Run<FITrackerPage>(p => p.Load(), sid, "MethodName=GetJobsites") })
                Assert.Contains(JArray.Parse(body), j => (long)j["ID"] == id && (string)j["Name"] == "West Pit");
        }

        /// <summary>
        /// "Zulu night" is saved first, so Alpha before Zulu only holds if the list is sorted by
        /// title. A missing Alpha gives index -1 and fails, and a missing Zulu gives -1 and fails
        /// the comparison.
        /// </summary>
        [Fact]
        public void CurfewPageListsTheCurfewsByTitle()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(Company, sid);
            client.SaveCurfew(Company, new Zenlanix.Fleet.Services.AssetHealth.CurfewInfo { Title = "Zulu night" });
            client.SaveCurfew(Company, new Zenlanix.Fleet.Services.AssetHealth.CurfewInfo { Title = "Alpha night" });
            var titles = JArray.Parse(Run<CurfewPage>(p => p.Load(), sid, "MethodName=GetCurfews", "ClientData", Company + "\u00aa")).Select(c => (string)c["Title"]).ToList();
            Assert.True(titles.IndexOf("Alpha night") >= 0 && titles.IndexOf("Alpha night") < titles.IndexOf("Zulu night"));
        }

        // Departments come back as a tree in order: each top one (by name) followed by its children (by name).
        [Fact]
        public void SystemSettingsCustomerPageListsDepartmentsAsATree()
        {
            // PId 0 marks a top department. Trace: the top ones by name are Admin 902 then Ops
            // 901, and Ops' children by name are Crane 904 then Yard 903.
            foreach (var d in new[] { (901, "Ops", 0), (902, "Admin", 0), (903, "Yard", 901), (904, "Crane", 901) })
                Store.Put(new Zenlanix.Fleet.Services.Customer.DepartmentInfo { Id = d.Item1, Name = d.Item2, PId = d.Item3 });
            // Only ids 901 to 904 are kept, because the store may hold other departments.
            var ids = JArray.Parse(Run<CustomerPage>(p => p.Load(), SignIn("op-admin", Fleet.UserTypes.Admin), "MethodName=getdepartments", "ClientData", ""))
                .Select(j => (int)j["Id"]).Where(i => i > 900 && i < 905);
            Assert.Equal(new[] { 902, 901, 904, 903 }, ids);
        }

        public class SettingsPage : S.SystemSettings.SystemSettingsBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class MachineDevicePage : S.MachineDeviceBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }
        public class InspectionPage : S.InspectionBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // The asset types of the company, by name: as they are on the settings page, as key/value on the machine and inspection pages.
        [Fact]
        public void AssetTypesOfSettingsMachineAndInspectionPages()
        {
            // Scraper 9702 is put before Loader 9701, so an answer ordered by name differs from
            // insertion order.
            Store.Put(new Zenlanix.Fleet.Services.Asset.AssetType { ID = 9702, Name = "zz Scraper" });
            Store.Put(new Zenlanix.Fleet.Services.Asset.AssetType { ID = 9701, Name = "zz Loader" });
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            var settings = JArray.Parse(Run<SettingsPage>(p => p.Load(), sid, "MethodName=GetAssetTypes", "ClientData", ""));
            Assert.Equal(new[] { 9701, 9702 }, settings.Select(t => (int)t["ID"]).Where(i => i > 9700));
            // The machine page dispatches GETMACHINETYPES in upper case. Both pages answer
            // Key/Value pairs, filtered to the keys starting with 970.
            foreach (var body in new[] { Run<MachineDevicePage>(p => p.Load(), sid, "MethodName=GETMACHINETYPES", "ClientData", ""),
                                         Run<InspectionPage>(p => p.Load(), sid, "MethodName=GetAssetTypes", "ClientData", "") })
                Assert.Equal(new[] { "9701:zz Loader", "9702:zz Scraper" }, JArray.Parse(body).Select(t => t["Key"] + ":" + t["Value"]).Where(k => k.StartsWith("970")));
        }

        // An Admin edits inspection templates with the right 1100 at its full level (Manage), else is refused.
        [Fact]
        public void InspectionTemplateIsSavedWithTheRightAndReadBack()
        {
            // A login of its own keeps the right granted below away from the other tests' users.
            string sid = SignIn("op-insp", Fleet.UserTypes.Admin);
            // ClientData is a JSON array of the flag "false" and the template, where Id -1 marks a
            // new one.
            string save = new JArray("false", "{\"Id\":-1,\"Name\":\"op daily\",\"Editable\":true}").ToString();
            // Without right 1100 the page answers an empty JSON string and saves nothing.
            Assert.Equal("\"\"", Run<InspectionPage>(p => p.Load(), sid, "MethodName=SaveTemplate", "ClientData", save));
            MaintenancePageTests.Grant("op-insp", 1100, Fleet.Permissions.Manage);
            // With the right, the answer is an array whose first element is the new template's id
            // as a string.
            string id = (string)JArray.Parse(Run<InspectionPage>(p => p.Load(), sid, "MethodName=SaveTemplate", "ClientData", save))[0];
            Assert.Equal("op daily", (string)JObject.Parse(Run<InspectionPage>(p => p.Load(), sid, "MethodName=GetTemplate", "ClientData", "[\"false\",\"" + id + "\"]"))["Name"]);
        }

        // A model is listed with the name of its make.
        [Fact]
        public void ModelsAreListedWithTheirMakesName()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // The save answer is ignored, and the make is found by name so its ID can be used.
            Run<MachineDevicePage>(p => p.Load(), sid, "MethodName=SAVEMACHINEMAKE", "ClientData", "{\"ID\":-1,\"Name\":\"op Make\"}");
            var make = JArray.Parse(Run<MachineDevicePage>(p => p.Load(), sid, "MethodName=GETASSETMAKES", "ClientData", "")).Single(m => (string)m["Name"] == "op Make")["ID"];
            Run<MachineDevicePage>(p => p.Load(), sid, "MethodName=SAVEMACHINEMODEL", "ClientData", "{\"ID\":-1,\"Name\":\"op 1\",\"MakeID\":" + make + "}");
            // ClientData is the make id and an empty string. Single requires exactly one model
            // under that make.
            var model = JArray.Parse(Run<MachineDevicePage>(p => p.Load(), sid, "MethodName=GETASSETMODELS", "ClientData", "[\"" + make + "\",\"\"]")).Single();
            // Joining name and make name allows both to be checked in one comparison.
            Assert.Equal("op 1|op Make", model["Name"] + "|" + model["MakeName"]);
        }

        // The assets and job sites assigned to a curfew are listed with it until taken away.
        [Fact]
        public void CurfewListsTheAssetsAndJobSitesAssignedToIt()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // Assets are put straight into the store, since the curfew page only assigns ids that
            // exist.
            foreach (var id in new[] { 9801L, 9802L }) Store.Put(new Zenlanix.Fleet.Services.Asset.AssetDetailInfo2 { ID = id, Name = "op asset " + id });
            long site = FleetServiceClientHelper.CreateClient<JobSiteProvider>(Company, sid).SaveJobSite(Company, new JobSiteItem { Name = "op site" }, "op-admin");
            string curfew = (string)JArray.Parse(Run<CurfewPage>(p => p.Load(), sid, "MethodName=SaveCurfew", "ClientData", "\u00aa{\"Title\":\"op night\"}"))[0];
            Func<string, string, string> call = (m, data) => Run<CurfewPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", "\u00aa" + curfew + data);
            call("AssignAssetsToUser", "\u00aa[9801,9802]");
            call("RemoveAssignedAssetsFromUser", "\u00aa[9801]");
            call("SaveCurfewJobsites", "\u00aa[" + site + "]");
            // Trace: 9801 and 9802 are assigned and 9801 removed, leaving 9802. Assets are keyed
            // "k" in the answer.
            Assert.Equal(new[] { 9802L }, JArray.Parse(call("GetSelectedAssets", "")).Select(a => (long)a["k"]));
            Assert.Equal(new[] { site }, JArray.Parse(call("GetSelectedJobsites", "")).Select(j => (long)j["ID"]));
        }

        // A tracker message keeps the time the Fleet took it.
        [Fact]
        public void TrackerMessagesKeepTheirTime()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // ClientData is the device id, the text, and "1".
            Run<FITrackerPage>(p => p.Load(), sid, "MethodName=PostMessage", "ClientData", "[\"op-dev\",\"on my way\",\"1\"]");
            // Single requires exactly one message for op-dev when asked with "-1".
            var msg = JArray.Parse(Run<FITrackerPage>(p => p.Load(), sid, "MethodName=GetMessages", "ClientData", "[\"op-dev\",\"-1\"]")).Single();
            Assert.Equal("on my way", (string)msg["TextMessage"]);
            // The time must fall between five minutes before and one minute after UtcNow when
            // read.
            Assert.InRange((DateTime)msg["Time"], DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
        }

        public class JobsiteLimitPage : S.Security.JobsiteLimitBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // Only the active users of the company may be picked as job site limit contacts.
        [Fact]
        public void JobsiteLimitContactsAreTheActiveUsers()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // op-gone is saved inactive. An existing login throws BusinessException, which is
            // ignored as in SignIn.
            try { FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null).AddNewUser(new Fleet.UserInfo { ID = "op-gone", Name = "op-gone", CompanyID = Company, Active = false, IsUser = true }, "pw", null); }
            catch (BusinessException) { }
            var ids = JArray.Parse(Run<JobsiteLimitPage>(p => p.Load(), sid, "MethodName=GetContactList")).Select(u => (string)u["ID"]).ToList();
            Assert.Contains("op-admin", ids);
            Assert.DoesNotContain("op-gone", ids);
        }

        // A job site limit keeps what the page saves (its trucks, asset types, times and notes) and is listed with it.
        [Fact]
        public void JobsiteLimitIsSavedAndListed()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // Times are sent as "HH:mm" strings and asset types as one string, and ID -1 makes a
            // new limit.
            string limit = "{\"ID\":-1,\"JobSiteID\":77,\"Active\":false,\"StartTime\":\"07:00\",\"EndTime\":\"17:00\",\"MinTrucks\":2,\"MaxTrucks\":5,\"AssetTypes\":\"9701\",\"Notes\":\"op gate\"}";
            string id = (string)JArray.Parse(Run<JobsiteLimitPage>(p => p.Load(), sid, "MethodName=SaveJobsiteLimit", "ClientData", Company + "\u00aa" + limit))[0];
            var saved = JArray.Parse(Run<JobsiteLimitPage>(p => p.Load(), sid, "MethodName=GetJobsiteLimits", "ClientData", Company + "\u00aaop gate")).Single();
            // Each field is read as a string and joined, so the expected line reads as:
            // id|77|07:00|17:00|2|5|9701|op gate.
            Assert.Equal(id + "|77|07:00|17:00|2|5|9701|op gate", string.Join("|", new[] { "ID", "JobSiteID", "StartTime", "EndTime", "MinTrucks", "MaxTrucks", "AssetTypes", "Notes" }.Select(k => (string)saved[k])));
        }

        // A job site limit saved with no asset types (empty or none) is still listed, not an error message.
        [Fact]
        public void JobsiteLimitWithNoAssetTypesIsListed()
        {
            string sid = SignIn("op-admin", Fleet.UserTypes.Admin);
            // One save sends AssetTypes as an empty string, and the other leaves the key out
            // entirely.
            foreach (var types in new[] { "\"AssetTypes\":\"\",", "" })
                Run<JobsiteLimitPage>(p => p.Load(), sid, "MethodName=SaveJobsiteLimit", "ClientData",
                    Company + "\u00aa{\"ID\":-1,\"JobSiteID\":78,\"Active\":false,\"MinTrucks\":1,\"MaxTrucks\":3," + types + "\"Notes\":\"op no types\"}");
            // The answer is parsed as a JToken so that a non-array answer, such as a message
            // string, fails on its type.
            var listed = JToken.Parse(Run<JobsiteLimitPage>(p => p.Load(), sid, "MethodName=GetJobsiteLimits", "ClientData", Company + "\u00aaop no types"));
            Assert.Equal(JTokenType.Array, listed.Type);
            Assert.Equal(2, listed.Count(l => (string)l["Notes"] == "op no types"));
        }

        public class OTRConfigPage : S.OTRConfig.OTRConfigBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // The speeding list reads its time range but applies none: always empty.
        [Fact]
        public void OTRSpeedingEventsAreAlwaysEmpty()
        {
            Assert.Equal("[]", Run<OTRConfigPage>(p => p.Load(), SignIn("op-admin", Fleet.UserTypes.Admin), "MethodName=getspeedingevents", "ClientData", "1/1/2020\u00aa1/2/2020"));
        }

        public class SingleAssetPage : S.SingleAssetViewBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(M(this)); } }

        // "Now" in the signed-in user's time zone (UTC here), as M/d/yyyy h:mm:ss tt.
        [Fact]
        public void SingleAssetViewGivesNowInTheUsersTimeZone()
        {
            // A user with TimeZone "UTC" makes the page's "now" comparable with DateTime.UtcNow.
            try { FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null).AddNewUser(new Fleet.UserInfo { ID = "op-utc", Name = "op-utc", CompanyID = Company, Active = true, IsUser = true, AllowLoginIntoPC = true, UserType = Fleet.UserTypes.Admin, TimeZone = "UTC" }, "pw", null); }
            catch (BusinessException) { }
            // The answer is a JSON string. ToString on the parsed value gives its text without
            // quotes, which is then parsed in the invariant culture.
            var now = DateTime.ParseExact(JToken.Parse(Run<SingleAssetPage>(p => p.Load(), SignIn("op-utc", Fleet.UserTypes.Admin), "MethodName=GetNowFormatDate")).ToString(), "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
            // A one-minute margin either way allows for the time between the page's answer and
            // this check.
            Assert.InRange((DateTime.UtcNow - now).TotalMinutes, -1, 1);
        }
    }
}
