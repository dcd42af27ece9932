using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.A;
using WeltaVex.Contractor;
using WeltaVex.Contractor.solrotor;
using Xunit;
using Zenlanix.Fleet.Services.Credentials;
using Zenlanix.Service.Credential.Common;
using Zenlanix.Service.Credential.JDAPI;
using Zenlanix.Standard;
using Fleet = Zenlanix.Fleet.Services.User;
using S = WeltaVex.Contractor.Site;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The credential entry pages (ManageCredential, ManageJDLink, ManageAPICredential.aspx) and the
    // FilterQ page run in-process as in PageTests (same request set-up, copied here), with Load() doing
    // what each view's Page_Load does. FilterQ's two methods read and write SQL Server, which isn't
    // here: only their dispatch and what fails before the database is reached are tested.
    [Collection("WeltaVexContractor Fleet")]
    public class CredentialFilterQPageTests
    {
        const string Company = ContractorFleetFixture.Company;
        public CredentialFilterQPageTests(ContractorFleetFixture fx) { Store = fx.Host.Store; }
        static FleetStub.FleetStore Store;

        // ManageCredential.aspx, ManageJDLink.aspx, ManageAPICredential.aspx
        public class CredentialEntryPage : S.Credentials.CredentialEntryBasePage
        {
            public void Load() { if (!CheckLoginSession()) return; string methodName = Request.Params["MethodName"]; if (methodName != null) ProcessRequest(methodName); }
        }

        // FilterQ.aspx
        public class FilterQPage : S.FilterQBasePage { public void Load() { if (!CheckLoginSession()) return; ProcessRequest(); } }

        static string SignIn(string login, Fleet.UserTypes type, string timeZone = null)
        {
            var q = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            try { q.AddNewUser(new Fleet.UserInfo { ID = login, Name = login, CompanyID = Company, UserType = type, Active = true, IsUser = true, AllowLoginIntoPC = true, TimeZone = timeZone }, "pw", null); }
            catch (BusinessException) { }
            return q.GetNewLoginSession(login + ":pw", WeltaVexBasePage.APPNAME).SessionID;
        }

        static (string body, string location) Run<T>(Action<T> load, string session, string query, params string[] form) where T : System.Web.UI.Page, new()
        {
            object vpath = AppDomain.CurrentDomain.GetData(".appVPath"), path = AppDomain.CurrentDomain.GetData(".appPath");
            string root = Path.Combine(Path.GetTempPath(), "weltavex-pagetests");
            Directory.CreateDirectory(root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", root + "/");
            var output = new StringWriter();
            var request = new HttpRequest("", "http://127.0.0.1/Credentials/" + typeof(T).Name + ".aspx", query);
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

        static string Credential(string sid, string method, string clientData = "")
        {
            var r = Run<CredentialEntryPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", clientData);
            Assert.Null(r.location);
            return r.body;
        }

        static JToken[] Aemp(string sid, string prefix) => JArray.Parse(Credential(sid, "GetAEMPCredentials")).Where(c => ((string)c["UserName"]).StartsWith(prefix)).ToArray();

        // The company's AEMP logins, by user name.
        [Fact]
        public void ManageCredentialPageListsTheAEMPCredentialsByUserName()
        {
            string sid = SignIn("cf-admin", Fleet.UserTypes.Admin);
            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>(Company, sid);
            client.UpdateAEMPCredential(Company, new AEMPInfo { ID = Guid.NewGuid().ToString(), UserName = "ls-zed", ManufactureID = "CAT", Enabled = true });
            client.UpdateAEMPCredential(Company, new AEMPInfo { ID = Guid.NewGuid().ToString(), UserName = "ls-amy", ManufactureID = "JD" });
            var items = Aemp(sid, "ls-");
            Assert.Equal(new[] { "ls-amy:JD", "ls-zed:CAT" }, items.Select(c => c["UserName"] + ":" + c["ManufactureID"]));
        }

        // The JD Link tokens of the company, their request time shown in the signed-in user's time zone.
        [Fact]
        public void ManageJDLinkPageListsTheTokensInTheUsersTimeZone()
        {
            Store.Put(new AuthTokenItem { TokenId = "tk-jd1", CustomerId = Company, AccountName = "north", ApiType = AuthTokenItem.APITYPE_JDLINK, RequestTimeUtc = new DateTime(2024, 5, 1, 20, 30, 0, DateTimeKind.Utc) });
            var token = JArray.Parse(Credential(SignIn("cf-tokyo", Fleet.UserTypes.Admin, "Asia/Tokyo"), "GetJDLinkTokenItems")).Single(t => (string)t["TokenId"] == "tk-jd1");
            Assert.Equal("north", (string)token["AccountName"]);
            Assert.Equal(new DateTime(2024, 5, 2, 5, 30, 0), (DateTime)token["RequestTime"]);
        }

        // The API credentials saved for the company.
        [Fact]
        public void ManageAPICredentialPageListsTheCompanysAPICredentials()
        {
            string sid = SignIn("cf-admin", Fleet.UserTypes.Admin);
            var def = new APICredentialDef();
            def.Fields["Name"] = "ls-api-1";
            FleetServiceClientHelper.CreateClient<CredentialProvider>(Company, sid).UpdateApiCredentialDefs(Company, def, "cf-admin");
            Assert.Contains(JArray.Parse(Credential(sid, "GetAPICredentialDefs")), d => (string)d["Name"] == "ls-api-1" && (int)d["ID"] > 0);
        }

        // The credential pages are for administrators only: a user of a lower type is sent to the error page, 403.
        [Fact]
        public void CredentialPagesRefuseUsersBelowAdministrator()
        {
            var r = Run<CredentialEntryPage>(p => p.Load(), SignIn("cf-normal", Fleet.UserTypes.Normal), "MethodName=GetAEMPCredentials", "ClientData", "");
            Assert.Equal("/ErrorPage.aspx?code=403", new Uri(r.location).PathAndQuery);
            Assert.DoesNotContain("[", r.body);
        }

        // A posted credential comes HTML-encoded: it is decoded before it is read; one without an ID is
        // added under a new GUID, one with an ID changes that one.
        [Fact]
        public void UpdateAEMPCredentialDecodesTheClientDataAndAddsOneWithoutAnID()
        {
            string sid = SignIn("cf-admin", Fleet.UserTypes.Admin);
            Assert.Equal("\"OK\"", Credential(sid, "UpdateAEMPCredential", HttpUtility.HtmlEncode("{\"UserName\":\"up-a&b\",\"ManufactureID\":\"CAT\"}")));
            var added = Aemp(sid, "up-").Single();
            Assert.Equal("up-a&b", (string)added["UserName"]);
            Assert.True(Guid.TryParse((string)added["ID"], out _));
            Assert.Equal("\"OK\"", Credential(sid, "UpdateAEMPCredential", "{\"ID\":\"" + added["ID"] + "\",\"UserName\":\"up-a&b\",\"ManufactureID\":\"JD\"}"));
            Assert.Equal("JD", (string)Aemp(sid, "up-").Single()["ManufactureID"]);
        }

        // Deleting takes the credential's GUID; any other text is refused before the Fleet is called.
        [Fact]
        public void DeleteAEMPCredentialTakesAGuid()
        {
            string sid = SignIn("cf-admin", Fleet.UserTypes.Admin), id = Guid.NewGuid().ToString();
            FleetServiceClientHelper.CreateClient<CredentialProvider>(Company, sid).UpdateAEMPCredential(Company, new AEMPInfo { ID = id, UserName = "del-1" });
            Assert.Throws<ArgumentException>(() => Credential(sid, "DeleteAEMPCredential", "del-1"));
            Assert.Single(Aemp(sid, "del-"));
            Assert.Equal("\"OK\"", Credential(sid, "DeleteAEMPCredential", id));
            Assert.Empty(Aemp(sid, "del-"));
        }

        // Method names are matched exactly: another case, or an unknown name, runs nothing and writes nothing.
        [Theory]
        [InlineData("getaempcredentials")]
        [InlineData("NoSuchMethod")]
        public void CredentialMethodNamesAreCaseSensitive(string method)
        {
            Assert.Equal("", Credential(SignIn("cf-admin", Fleet.UserTypes.Admin), method));
        }

        // FilterQ picks its method from the query string "method", in any case; the JSON posted as
        // ClientData is read first, and a failure is answered as its message (a JSON string). Without
        // "method" (or with an unknown one) nothing is written.
        [Theory]
        [InlineData("method=getfilterqgroups", true)]
        [InlineData("method=SaveFilterQ", true)]
        [InlineData("MethodName=GetFilterQGroups", false)]
        [InlineData("method=GetFilterQ", false)]
        public void FilterQDispatchesOnTheQueryStringMethod(string query, bool answers)
        {
            var r = Run<FilterQPage>(p => p.Load(), SignIn("cf-admin", Fleet.UserTypes.Admin), query, "ClientData", "{not json");
            Assert.Null(r.location);
            if (answers) Assert.Equal(JTokenType.String, JToken.Parse(r.body).Type);
            else Assert.Equal("", r.body);
        }
    }
}
