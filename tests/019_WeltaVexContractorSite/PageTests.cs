using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Site.JobSite;
using WeltaVex.Contractor.Web;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Standard;
using Fleet = Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractorSite.Pages
{
    // 019's base pages run in-process on an HttpContext built here, with the page's .aspx Page_Load
    // (CheckLoginSession, then ProcessRequest) done by small subclasses; the Fleet server is 018's
    // shared stand-in, the login session one it gave through its sign-in.
    [Collection("WeltaVexContractor Fleet")]
    public class PageTests
    {
        const string Company = ContractorFleetFixture.Company;

        public class JobSitesPage : JobSitesBasePage
        {
            public void Load() { if (CheckLoginSession() && Request.Params["MethodName"] != null) ProcessRequest(); }
        }

        public PageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        // A user of the stand-in, added with a password and signed in by its access token "<login>:<password>".
        internal static string SignIn(string login, Fleet.UserTypes type, string company = Company, bool allowPC = true)
        {
            var q = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            try { q.AddNewUser(new Fleet.UserInfo { ID = login, Name = login, CompanyID = company, UserType = type, Active = true, IsUser = true, AllowLoginIntoPC = allowPC }, "pw", null); }
            catch (BusinessException) { }   // added by an earlier test
            return q.GetNewLoginSession(login + ":pw", WeltaVexBasePage.APPNAME).SessionID;
        }

        // Runs the page on a request to http://127.0.0.1/<page>?<query> with the form fields given
        // (name, value, ...) and the login session cookie; returns what the page wrote and where it sent the browser.
        internal static (string body, string location) Run<T>(Action<T> load, string session, string query, params string[] form) where T : System.Web.UI.Page, new()
        {
            // An application root (an empty folder) for System.Web's configuration, which HttpCookie reads
            // when made; left as it was after the request.
            object vpath = AppDomain.CurrentDomain.GetData(".appVPath"), path = AppDomain.CurrentDomain.GetData(".appPath");
            string root = Path.Combine(Path.GetTempPath(), "weltavex-pagetests");
            Directory.CreateDirectory(root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", root + "/");
            try { return RunIn(load, session, query, form); }
            finally { AppDomain.CurrentDomain.SetData(".appVPath", vpath); AppDomain.CurrentDomain.SetData(".appPath", path); }
        }

        static (string body, string location) RunIn<T>(Action<T> load, string session, string query, string[] form) where T : System.Web.UI.Page, new()
        {
            var output = new StringWriter();
            var request = new HttpRequest("", "http://127.0.0.1/" + typeof(T).Name + ".aspx", query);
            if (session != null)
                request.Cookies.Add(new HttpCookie(WeltaVexBasePage.LOGINSESSION_COOKIENAME, WeltaVexBasePage.EncryptString(session)));
            var fields = request.Form;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fields, false);
            for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
            var context = new HttpContext(request, new HttpResponse(output));
            var page = new T();
            HttpContext.Current = context;
            try
            {
                // what Page.ProcessRequest does first (Mono's Page.SetContext), without the rest of the lifecycle
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { context });
                load(page);
            }
            finally { HttpContext.Current = null; }
            return (output.ToString(), context.Response.RedirectLocation);
        }

        static FleetStub.FleetServerHost Host;
        // what Response.Redirect writes; no method's answer follows it
        const string Moved = @"(?s)^<html><head><title>Object moved</title>.*</body></?html>\s*$";   // (Mono writes a second <html> where </html> is meant)

        // Refused without a session (none, or one signed out): the page sends the browser to the
        // portal's sign-in page that the Fleet names before any method runs; a page reachable directly adds its own URL.
        [Fact]
        public void RequestWithoutALoginSessionGoesToSignInAndRunsNoMethod()
        {
            string sid = SignIn("p-out", Fleet.UserTypes.Admin);
            FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().LogoutWithSessionID(sid);
            foreach (var session in new[] { null, sid })
            {
                var r = Run<JobSitesPage>(p => p.Load(), session, "MethodName=GetJobSiteDataSource");
                Assert.Matches(Moved, r.body);
                Assert.Equal(ContractorFleetFixture.PortalLoginUrl, r.location);
            }
            var d = Run<DirectPage>(p => p.Load(), null, "MethodName=GetJobSiteDataSource");
            Assert.Matches(Moved, d.body);
            Assert.Equal(ContractorFleetFixture.PortalLoginUrl + "?f=" + HttpUtility.UrlEncode("http://127.0.0.1/DirectPage.aspx"), d.location);
        }

        public class DirectPage : JobSitesPage { protected override bool CanDirectAccess => true; }

        // A user of another company (the Fleet's CanEnterSite says no) or one not allowed into the PC
        // site may not enter: the error page, 403.
        [Theory]
        [InlineData("p-c9", "C9", true)]
        [InlineData("p-nopc", Company, false)]
        public void UserNotAllowedInIsSentToTheErrorPage(string login, string company, bool allowPC)
        {
            var r = Run<JobSitesPage>(p => p.Load(), SignIn(login, Fleet.UserTypes.Admin, company, allowPC), "MethodName=GetJobSiteDataSource");
            Assert.Matches(Moved, r.body);
            Assert.EndsWith("/ErrorPage.aspx?code=403", r.location);
        }

        // MethodName is read from Request.Params (query or form); JobSitesBasePage matches it exactly,
        // AssetBasePage in upper case; an unknown method answers JSON null. Its arguments come in ClientData.
        [Theory]
        [InlineData("JobSites", "MethodName=GetJobSiteDataSource", null, "{\"JobSites\":")]
        [InlineData("JobSites", "", "GetJobSiteDataSource", "{\"JobSites\":")]
        [InlineData("JobSites", "MethodName=getjobsitedatasource", null, "null")]
        [InlineData("Assets", "MethodName=getassets", null, "[")]
        [InlineData("Assets", "MethodName=NoSuchMethod", null, "null")]
        public void MethodNameIsReadFromQueryOrForm(string page, string query, string formMethod, string answer)
        {
            string sid = SignIn("p-admin", Fleet.UserTypes.Admin);
            var form = formMethod == null ? new[] { "ClientData", "" } : new[] { "ClientData", "", "MethodName", formMethod };
            var r = page == "JobSites" ? Run<JobSitesPage>(p => p.Load(), sid, query, form) : Run<AssetsPage>(p => p.Load(), sid, query, form);
            Assert.Null(r.location);
            Assert.StartsWith(answer, r.body);
        }

        public class AssetsPage : WeltaVex.Contractor.Site.Asset.AssetBasePage
        {
            public void Load() { if (CheckLoginSession() && Request.Params["MethodName"] != null) ProcessRequest(Request.Params["MethodName"]); }
        }

        // A new job site has the id -1; each one saved is a job site of its own.
        [Fact]
        public void JobSitesSavedAsNewAreEachListed()
        {
            string sid = SignIn("p-admin", Fleet.UserTypes.Admin);
            var ids = new[] { "North Quarry\",\"Code\":\"NQ", "East Yard\",\"Code\":\"EY" }.Select(j =>
                (long)JArray.Parse(Run<JobSitesPage>(p => p.Load(), sid, "MethodName=SaveJobSite", "ClientData", "{\"ID\":-1,\"Types\":[],\"Name\":\"" + j + "\"}").body)[0]).ToList();
            var o = JObject.Parse(Run<JobSitesPage>(p => p.Load(), sid, "MethodName=GetJobSiteDataSource", "ClientData", Company).body);
            Assert.Contains(o["JobSites"], j => (long)j["ID"] == ids[0] && (string)j["Name"] == "North Quarry" && (string)j["Code"] == "NQ");
            Assert.Contains(o["JobSites"], j => (long)j["ID"] == ids[1] && (string)j["Name"] == "East Yard");
        }

        [Fact]
        public void MachinesPageListsTheAssetsOfTheCompanyByDisplayName()
        {
            string sid = SignIn("p-admin", Fleet.UserTypes.Admin);
            Host.Store.Put(new AssetListItemInfo { Id = 8801, Name = "Dozer 1", Name2 = "D-1", VIN = "VIN8801" });
            Host.Store.Put(new AssetListItemInfo { Id = 8802, VIN = "VIN8802" });
            var r = Run<AssetsPage>(p => p.Load(), sid, "MethodName=GETASSETS", "ClientData", "");
            var items = JArray.Parse(r.body).Where(j => (long)j["Id"] >= 8801 && (long)j["Id"] <= 8802).Select(j => (string)j["Name"]);
            Assert.Equal(new[] { "D-1", "VIN8802" }, items);
        }

        // Saving a machine needs the right "edit asset information" (600): an Admin without it given is
        // refused (empty answer) before anything is read.
        [Fact]
        public void SavingAMachineWithoutTheRightIsRefused()
        {
            var r = Run<AssetsPage>(p => p.Load(), SignIn("p-admin", Fleet.UserTypes.Admin), "MethodName=SaveMachine", "ClientData", "{}");
            Assert.Equal("\"\"", r.body);
        }

        // Feature 600 given to a user group on its page, and the user put in the group on the user page: the
        // user saves an asset (read back on its single asset view) and an asset group, refused before.
        [Fact]
        public void RightsOfTheUsersGroupLetHimSaveAssetsAndAssetGroups()
        {
            string admin = SignIn("p-admin", Fleet.UserTypes.Admin), user = SignIn("p-mover", Fleet.UserTypes.Normal);
            const string group = "{\"GroupName\":\"p-movers group\",\"Code\":\"PM\"}";
            Assert.Equal("\"\"", Run<OtherPageTests.MachineDevicePage>(p => p.Load(), user, "MethodName=SaveMachineGroup", "ClientData", group).body);
            Run<SecurityPageTests.UserGroupPage>(p => p.Load(), admin, "MethodName=SaveGroup", "ClientData", "{\"GroupInfo\":{\"Name\":\"p-movers\",\"Users\":[]}}");
            string gid = WeltaVex.Contractor.Users.UserManagement.GetGroups().Single(g => g.Name == "p-movers").ID;
            Run<SecurityPageTests.UserGroupPage>(p => p.Load(), admin, "MethodName=SaveGroup", "ClientData", "{\"GroupInfo\":{\"ID\":\"" + gid + "\",\"Name\":\"p-movers\",\"Users\":[]},\"Features\":[{\"Key\":600,\"Value\":[100]}]}");
            string iid = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID("p-mover").UID;
            var info = JObject.Parse(Run<SecurityPageTests.UserManagePage>(p => p.Load(), admin, "MethodName=GetUserInfo", "ClientData", iid).body);
            info["GroupIDs"] = new JArray(gid);
            Run<SecurityPageTests.UserManagePage>(p => p.Load(), admin, "MethodName=EditUser", "ClientData", new JObject { ["UserInfo"] = info }.ToString());

            long id = (long)JObject.Parse(Run<AssetsPage>(p => p.Load(), user, "MethodName=SaveMachine", "ClientData", "{\"ID\":-1,\"Name\":\"Grader 3\",\"VIN\":\"P-VIN-3\"}").body)["array"][0];
            Assert.Equal("Grader 3", (string)JObject.Parse(Run<OtherPageTests.SingleAssetPage>(p => p.Load(), user, "MethodName=GetAssetDetailInfo", "ClientData", "\u00aa" + id).body)["Name"]);
            Assert.Equal("\"OK\"", Run<OtherPageTests.MachineDevicePage>(p => p.Load(), user, "MethodName=SaveMachineGroup", "ClientData", group).body);
            Assert.Contains(JArray.Parse(Run<OtherPageTests.MachineDevicePage>(p => p.Load(), user, "MethodName=GetMachineGroups", "ClientData", "\u00aa").body), g => (string)g["Code"] == "PM");
        }
    }
}
