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
    // The security pages (user groups, users, user to contractor, the security menu) run in-process as in
    // PageTests (same request set-up, copied here), each with its .aspx Page_Load: CheckLoginSession, then
    // ProcessRequest(MethodName) when one is given. What they keep in SQL Server (groups, contractor grants,
    // user parameters, the menu nodes) isn't here; what they ask of the Fleet is the stand-in's.
    [Collection("WeltaVexContractor Fleet")]
    public class SecurityPageTests
    {
        const string Company = ContractorFleetFixture.Company;
        public SecurityPageTests(ContractorFleetFixture fx) { }

        static void Load(System.Web.UI.Page p, Action<string> process)
        {
            string methodName = p.Request.Params["MethodName"];
            if (methodName != null) process(methodName);
        }

        public class UserGroupPage : S.Security.UserGroupBasePage { public void Load() { if (CheckLoginSession()) SecurityPageTests.Load(this, ProcessRequest); } }
        public class UserManagePage : S.UserManageBasePage { public void Load() { if (CheckLoginSession()) SecurityPageTests.Load(this, ProcessRequest); } }
        public class UserToContractorPage : S.Security.UserToContractorPage { public void Load() { if (CheckLoginSession()) SecurityPageTests.Load(this, ProcessRequest); } }
        public class SecurityPage : S.Security.SecurityBasePage { public void Load() { if (CheckLoginSession()) SecurityPageTests.Load(this, ProcessRequest); } }

        static Fleet.UserQueryClient Users => FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);

        // A user (or contact) of the stand-in with the password "pw"; its IID.
        static string AddUser(string login, Fleet.UserTypes type, string company = Company, bool isUser = true)
        {
            try { Users.AddNewUser(new Fleet.UserInfo { ID = login, Name = login, CompanyID = company, UserType = type, Active = true, IsUser = isUser, AllowLoginIntoPC = true }, "pw", null); }
            catch (BusinessException) { }   // added by an earlier test
            return Users.GetUserByUserID(login).UID;
        }

        static string SignIn(string login, Fleet.UserTypes type, string company = Company)
        {
            AddUser(login, type, company);
            return Users.GetNewLoginSession(login + ":pw", WeltaVexBasePage.APPNAME).SessionID;
        }

        static (string body, string location) Run<T>(Action<T> load, string session, string query, params string[] form) where T : System.Web.UI.Page, new()
        {
            object vpath = AppDomain.CurrentDomain.GetData(".appVPath"), path = AppDomain.CurrentDomain.GetData(".appPath");
            string root = Path.Combine(Path.GetTempPath(), "weltavex-pagetests");
            Directory.CreateDirectory(root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", root + "/");
            var output = new StringWriter();
            var request = new HttpRequest("", "http://127.0.0.1/" + typeof(T).Name + ".aspx", query);
            try
            {
                request.Cookies.Add(new HttpCookie(WeltaVexBasePage.LOGINSESSION_COOKIENAME, WeltaVexBasePage.EncryptString(session)));
                var fields = request.Form;
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fields, false);
                for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
                var context = new HttpContext(request, new HttpResponse(output));
                var page = new T();
                HttpContext.Current = context;
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { context });
                load(page);
                return (output.ToString(), context.Response.RedirectLocation);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", vpath); AppDomain.CurrentDomain.SetData(".appPath", path);
            }
        }

        static string Page(string page, string session, string query, params string[] form)
        {
            switch (page)
            {
                case "UserGroup": return Run<UserGroupPage>(p => p.Load(), session, query, form).body;
                case "UserManage": return Run<UserManagePage>(p => p.Load(), session, query, form).body;
                case "UserToContractor": return Run<UserToContractorPage>(p => p.Load(), session, query, form).body;
                default: return Run<SecurityPage>(p => p.Load(), session, query, form).body;
            }
        }

        // The users that may be given contractors: the company's users (no contacts) below Admin, by name.
        [Fact]
        public void UserToContractorPageListsTheUsersBelowAdminByName()
        {
            AddUser("uc-b-common", Fleet.UserTypes.Normal);
            AddUser("uc-a-advanced", Fleet.UserTypes.Advanced);
            AddUser("uc-admin", Fleet.UserTypes.Admin);
            AddUser("uc-contact", Fleet.UserTypes.Normal, isUser: false);
            AddUser("uc-other", Fleet.UserTypes.Normal, "C9");
            var body = Page("UserToContractor", SignIn("sp-admin", Fleet.UserTypes.Admin), "MethodName=getusers");
            var ids = JArray.Parse(body).Select(u => (string)u["ID"]).Where(i => i.StartsWith("uc-"));
            Assert.Equal(new[] { "uc-a-advanced", "uc-b-common" }, ids);
        }

        // A copy of a user: the answer is the new IID, under which the Fleet keeps the copy with the
        // login, name and password given and the source's user type.
        [Fact]
        public void UserManagePageCopiesAUserThroughTheFleet()
        {
            string from = AddUser("sp-copy-from", Fleet.UserTypes.Advanced);
            try { Users.DeleteUser(Users.GetUserByUserID("sp-copy-to").UID, null, null); } catch (BusinessException) { }
            var body = Page("UserManage", SignIn("sp-admin", Fleet.UserTypes.Admin), "MethodName=CopyUserByIID",
                "CopyUserIID", from, "UserID", "sp-copy-to", "UserName", "Copy &amp; Co", "PWD", "secret", "Mobile", "", "FOB", "");
            string iid = JToken.Parse(body).ToString();
            var copy = Users.GetUserByIID(iid);
            Assert.Equal(("sp-copy-to", "Copy & Co", Fleet.UserTypes.Advanced), (copy.ID, copy.Name, copy.UserType));
            Assert.NotNull(Users.GetNewLoginSession("sp-copy-to:secret", WeltaVexBasePage.APPNAME).SessionID);
        }

        // Every success path of the group page reads or writes SQL Server; what it checks first is its
        // arguments, and a refusal is the answer (a JSON string). Unknown methods answer null.
        [Theory]
        [InlineData("GetGroupInfo", "not-a-guid", "Group ID is not valid.")]
        [InlineData("DELETEGROUP", "", "Group ID is not valid.")]
        [InlineData("savegroup", "{\"GroupInfo\":{\"Name\":\"  \"}}", "Group Name cannot be empty.")]
        [InlineData("SaveGroup", "{&quot;GroupInfo&quot;:{&quot;Name&quot;:&quot;&quot;}}", "Group Name cannot be empty.")]
        [InlineData("NoSuchMethod", "", null)]
        public void UserGroupPageChecksItsArgumentsFirst(string method, string data, string answer)
        {
            var body = Page("UserGroup", SignIn("sp-admin", Fleet.UserTypes.Admin), "MethodName=" + method, "ClientData", data);
            Assert.Equal(answer, JToken.Parse(body).ToObject<string>());
        }

        // The user page's arguments: a user IID must be a Guid (else the request fails), a new user needs
        // a login ID and a name (else that is the answer); the password reset takes "IIDªpassword".
        [Theory]
        [InlineData("DeleteUser", "sp-admin", true, "User IID is not valid.")]
        [InlineData("ResetPassword", "not-a-guid\u00aapw", true, "User IID is not valid.")]
        [InlineData("AddUser", "{\"UserInfo\":{\"ID\":\" \",\"DisplayName\":\"X\"}}", false, "User ID cannot be empty.")]
        [InlineData("AddUser", "{\"UserInfo\":{\"ID\":\"sp-new\",\"DisplayName\":\"\"}}", false, "User name cannot be empty.")]
        public void UserManagePageChecksUserArguments(string method, string data, bool fails, string message)
        {
            string sid = SignIn("sp-admin", Fleet.UserTypes.Admin);
            if (fails)
                Assert.Equal(message, Assert.ThrowsAny<Exception>(() => Page("UserManage", sid, "MethodName=" + method, "ClientData", data)).Message);
            else
                Assert.Equal(message, JToken.Parse(Page("UserManage", sid, "MethodName=" + method, "ClientData", data)).ToString());
        }

        [Fact]
        public void UserManagePageResetsThePasswordOfTheUserNamed()
        {
            string iid = AddUser("sp-reset", Fleet.UserTypes.Normal);
            var body = Page("UserManage", SignIn("sp-admin", Fleet.UserTypes.Admin), "MethodName=ResetPassword", "ClientData", iid + "\u00aanew&amp;pw");
            Assert.Equal("\"OK\"", body);
            Assert.NotNull(Users.GetNewLoginSession("sp-reset:new&pw", WeltaVexBasePage.APPNAME).SessionID);
        }

        // The job sites a user sees: an Admin (or above) all of them, a user below Admin those given him,
        // unless his "access all assets" attribute says all.
        [Fact]
        public void UserAssignedJobsitesFollowTheUserTypeAndAccessAll()
        {
            string sid = SignIn("sp-admin", Fleet.UserTypes.Admin);
            var jobsites = FleetServiceClientHelper.CreateClient<JobSiteProvider>(Company, sid);
            long mine = jobsites.SaveJobSite(Company, new JobSiteItem { Name = "sp Mine", Code = "SPM" }, "sp-admin");
            long other = jobsites.SaveJobSite(Company, new JobSiteItem { Name = "sp Other", Code = "SPO" }, "sp-admin");
            string some = AddUser("sp-js-some", Fleet.UserTypes.Normal), all = AddUser("sp-js-all", Fleet.UserTypes.Advanced), admin = AddUser("sp-js-admin", Fleet.UserTypes.Admin);
            foreach (var u in new[] { some, all })
                jobsites.SaveUserJobsites(Company, u, new[] { mine.ToString() });
            FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, sid).UpdateUserAdditionalAttribute(all, new Fleet.UserAdditionalAttribute { UserIID = all, AccessAllAssets = true });
            Func<string, long[]> seen = u => JArray.Parse(Page("UserManage", sid, "MethodName=GetUserAssignedJobsites", "ClientData", u))
                .Select(j => (long)j["ID"]).Where(i => i == mine || i == other).OrderBy(i => i).ToArray();
            Assert.Equal(new[] { mine }, seen(some));
            Assert.Equal(new[] { mine, other }, seen(all));
            Assert.Equal(new[] { mine, other }, seen(admin));
        }

        // The security menu's nodes are rows of SQL Server, none for a user below Admin; with no licence
        // (the Fleet's answer) none is taken away.
        [Fact]
        public void SecurityMenuIsItsNodesWithNoLicence()
        {
            Assert.Equal("[]", Page("Security", SignIn("sp-common", Fleet.UserTypes.Normal), "MethodName=getnavs"));
            var ids = JArray.Parse(Page("Security", SignIn("sp-admin", Fleet.UserTypes.Admin), "MethodName=getnavs")).Select(n => (string)n["ID"]);
            Assert.Equal(new[] { "nav_users", "nav_user_group", "nav_dts", "nav_filters", "nav_curfew", "nav_curfewmt" }, ids.Take(6));
        }

        // EditUser saves all it is given: the user at the Fleet, his landing page, the features granted (read
        // back on the page). An empty IID is no user: the page's blank form.
        [Fact]
        public void EditUserSavesTheUserWithItsFeatures()
        {
            string admin = SignIn("sp-admin", Fleet.UserTypes.Admin), iid = AddUser("sp-edit", Fleet.UserTypes.Normal);
            Assert.Equal(JValue.CreateNull(), JObject.Parse(Page("UserManage", admin, "MethodName=GetUserInfo", "ClientData", ""))["IID"]);
            var user = JObject.Parse(Page("UserManage", admin, "MethodName=GetUserInfo", "ClientData", iid));
            user["Mobile"] = "555-0100";
            user["LandingPage"] = "Maintenance/Maintenance.aspx";
            var edit = new JObject { ["UserInfo"] = user, ["Features"] = JArray.Parse("[{'Key':600,'Value':[100]},{'Key':210,'Value':[1]}]") };
            Assert.Equal("Saved successfully.", (string)JArray.Parse(Page("UserManage", admin, "MethodName=EditUser", "ClientData", edit.ToString()))[1]);
            var back = JObject.Parse(Page("UserManage", admin, "MethodName=GetUserInfo", "ClientData", iid));
            Assert.Equal(new[] { "555-0100", "Maintenance/Maintenance.aspx" }, new[] { (string)back["Mobile"], (string)back["LandingPage"] });
            var features = JArray.Parse(Page("UserManage", admin, "MethodName=GetFeaturesDefinedOnUser", "ClientData", iid)).SelectMany(m => m["Features"]);
            Assert.Equal(new[] { "1100:", "210:1", "600:100" }, features.Select(f => f["Item1"]["Id"] + ":" + string.Join(",", f["Item2"])).OrderBy(f => f));
        }

        // A user of another company, or one below administrator, may not enter: the group and user pages
        // fail the request (ThrowIfNotAllowed), the user-to-contractor page sends the browser to the error page.
        [Theory]
        [InlineData("UserGroup", "C9", Fleet.UserTypes.Admin)]
        [InlineData("UserManage", "C9", Fleet.UserTypes.Admin)]
        [InlineData("UserToContractor", "C9", Fleet.UserTypes.Admin)]
        [InlineData("UserGroup", Company, Fleet.UserTypes.Normal)]
        [InlineData("UserManage", Company, Fleet.UserTypes.Normal)]
        [InlineData("UserToContractor", Company, Fleet.UserTypes.Normal)]
        public void UserNotAllowedMayNotEnter(string page, string company, Fleet.UserTypes type)
        {
            string sid = SignIn("sp-in-" + company + type, type, company);
            if (page == "UserToContractor")
            {
                var r = Run<UserToContractorPage>(p => p.Load(), sid, "MethodName=GetUsers");
                Assert.EndsWith("/ErrorPage.aspx?code=403", r.location);
                Assert.DoesNotContain("[", r.body);
            }
            else
                Assert.Equal("The user was not allowed to enter this page.", Assert.Throws<Exception>(() => Page(page, sid, "MethodName=GetGroups")).Message);
        }

        // The contractor list needs its Flag, an integer: without one (or with another value) the request fails before anything is read.
        [Theory]
        [InlineData("MethodName=GetContractors&uiid=x")]
        [InlineData("MethodName=GetContractors&uiid=x&Flag=one")]
        public void ContractorListNeedsAnIntegerFlag(string query)
        {
            var e = Assert.ThrowsAny<Exception>(() => Page("UserToContractor", SignIn("sp-admin", Fleet.UserTypes.Admin), query));
            Assert.True(e is ArgumentNullException || e is FormatException, e.ToString());
        }
    }
}
