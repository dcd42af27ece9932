using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Web;
using WeltaVex.Services.Database;
using Xunit;
using Zenlanix.Fleet.Services.Customer;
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
    // what each view's Page_Load does. FilterQ's two methods read and write the machine tasks database
    // (the appSetting JRE_WeltaVexDb): one made by 018's script on the SQL Server stand-in for each test.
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

        // A new machine tasks database made by 018's script, as the appSetting JRE_WeltaVexDb, with the
        // maintenance system's tasks (id, job site, organization, estimated ship date, priority "Low");
        // organizations 1 and 3 are this site's (CONTRACTORSITEID = the company), 2 another site's.
        static string TasksDbString;
        static SqlConnection TasksDb(params (string id, string job, int org, string ship)[] tasks)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory, db = Tests.SqlServer.NewDatabase("jre");
            while (!File.Exists(Path.Combine(root, "start-site.sh"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var conn = new SqlConnection(db);
            conn.Open();
            foreach (var sql in DatabaseObjectsCreator.SplitSQLBlock(File.ReadAllText(Path.Combine(root, "018_WeltaVexContractor/src/FilterQ/machinetasks.sql"))))
                new SqlCommand(sql, conn).ExecuteNonQuery();
            var org = new SqlCommand("insert into ORGANIZATION(ORGID,CONTRACTORSITEID) values(1,@c) insert into ORGANIZATION(ORGID,CONTRACTORSITEID) values(3,@c) insert into ORGANIZATION(ORGID,CONTRACTORSITEID) values(2,'C9')", conn);
            org.Parameters.AddWithValue("@c", Company);
            org.ExecuteNonQuery();
            foreach (var t in tasks)
            {
                var cmd = new SqlCommand(@"insert into MAINTENANCETASKS(TASKID,MACHINETASKTYPEID,CURRENT_JOB,ORGID,ORGANIZATIONNAME,PRIORITY,TASKCOMPLETE,ESTSERVICENEEDEDBY,ESTSHIPDATE)
                    values(@id,1,@job,@org,@name,'Low',0,@ship,@ship)", conn);
                cmd.Parameters.AddWithValue("@id", Guid.Parse(t.id));
                cmd.Parameters.AddWithValue("@job", t.job);
                cmd.Parameters.AddWithValue("@org", t.org);
                cmd.Parameters.AddWithValue("@name", "Org" + t.org);
                cmd.Parameters.AddWithValue("@ship", DateTime.Parse(t.ship));
                cmd.ExecuteNonQuery();
            }
            TasksDbString = db;
            return conn;
        }

        // FilterQ.aspx's method; the setting is put where the request reads it (System.Web's configuration).
        static string FilterQ(string sid, string method, string clientData) => Run<FilterQPage>(p => { Tests.SqlServer.SetAppSetting("JRE_WeltaVexDb", TasksDbString); p.Load(); }, sid, "method=" + method, "ClientData", clientData).body;

        static object Scalar(SqlConnection conn, string sql, string taskId)
        {
            var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@id", Guid.Parse(taskId));
            return cmd.ExecuteScalar();
        }

        const string T1 = "00000000-0000-0000-0000-0000000000a1", T2 = "00000000-0000-0000-0000-0000000000a2", T3 = "00000000-0000-0000-0000-0000000000a3", T4 = "00000000-0000-0000-0000-0000000000a4";

        // The maintenance system's new tasks are copied into MACHINETASKS (all of them, once); the site's
        // company, not a dealer, sees those of its own organizations: one ship-date block listing every
        // date, grouped by job site and then organization in the order of the sort asked for.
        [Fact]
        public void FilterQListsTheSitesTasksGroupedByJobSiteAndOrganization()
        {
            using (var conn = TasksDb((T1, "North", 1, "2026-03-03"), (T2, "East", 1, "2026-03-02"), (T3, "North", 3, "2026-03-01"), (T4, "North", 2, "2026-03-04")))
            {
                string sid = SignIn("fq-admin", Fleet.UserTypes.Admin), query = "{\"ColumnSort\":\"ESTIMATED SHIP DATE\",\"IsAsc\":false,\"TaskComplete\":-1}";
                FilterQ(sid, "GetFilterQGroups", query);
                var block = JArray.Parse(FilterQ(sid, "GetFilterQGroups", query)).Single();
                Assert.Equal(new[] { "3/1/2026", "3/2/2026", "3/3/2026" }, block["ShipDates"].Select(d => (string)d));
                Assert.Equal(new[] { "North Org1 " + T1, "North Org3 " + T3, "East Org1 " + T2 },
                    block["Groups"].Select(g => g["JobSite"] + " " + g["OrganizationName"] + " " + string.Join(",", g["Children"].Select(c => (string)c["TaskID"]))));
                Assert.Equal(4, new SqlCommand("select count(*) from MACHINETASKS where DATALOADEDFROMVIEW=1 and MACHINETASKTYPEID=1", conn).ExecuteScalar());
            }
        }

        // A task changed on the page (priority, PO, ship notes, approval) is saved under the signed-in user
        // after its row before the change goes into MACHINETASKS_HISTORY; the listing reads the change back.
        // (The listing gives the estimated dates as text only; the post carries them as dates.)
        [Fact]
        public void FilterQSavesAChangedTaskWithItsHistoryRow()
        {
            using (var conn = TasksDb((T1, "North", 1, "2026-03-03")))
            {
                string sid = SignIn("fq-admin", Fleet.UserTypes.Admin), query = "{\"TaskComplete\":-1}";
                var task = JArray.Parse(FilterQ(sid, "GetFilterQGroups", query))[0]["Groups"][0]["Children"][0];
                task["Priority"] = "High"; task["CustomerPO"] = "PO-7"; task["ShipNotes"] = "dock & gate"; task["Approved"] = true;
                task["ESTServiceNeededBy"] = task["ESTShopDate"] = new DateTime(2026, 3, 3);
                Assert.Equal("true", FilterQ(sid, "SaveFilterQ", HttpUtility.HtmlEncode(new JArray(task).ToString())));
                Assert.Equal("Low", Scalar(conn, "select PRIORITY from MACHINETASKS_HISTORY where TASKID=@id", T1));
                var back = JArray.Parse(FilterQ(sid, "GetFilterQGroups", query))[0]["Groups"].Single()["Children"].Single();
                Assert.Equal("High|PO-7|dock & gate|True", back["Priority"] + "|" + back["CustomerPO"] + "|" + back["ShipNotes"] + "|" + back["Approved"]);
            }
        }

        // A contractor site saves only its own organizations' tasks: another site's task in the same post is
        // skipped, unchanged and without a history row.
        [Fact]
        public void FilterQContractorSavesOnlyItsOwnSitesTasks()
        {
            var detail = Store.Find<CustomerDetail>(c => c.ID == Company).Single();
            var field = typeof(SystemParams).GetField("_Customer", BindingFlags.NonPublic | BindingFlags.Static);
            using (var conn = TasksDb((T1, "North", 1, "2026-03-03"), (T4, "North", 2, "2026-03-04")))
            try
            {
                detail.IsContractor = true; Store.Put(detail); field.SetValue(null, null);
                string sid = SignIn("fq-admin", Fleet.UserTypes.Admin);
                FilterQ(sid, "GetFilterQGroups", "{}");
                Assert.Equal("true", FilterQ(sid, "SaveFilterQ", "[{\"TaskID\":\"" + T1 + "\",\"Priority\":\"High\"},{\"TaskID\":\"" + T4 + "\",\"Priority\":\"High\"}]"));
                Assert.Equal("High", Scalar(conn, "select PRIORITY from MACHINETASKS where TASKID=@id", T1));
                Assert.Equal("Low", Scalar(conn, "select PRIORITY from MACHINETASKS where TASKID=@id", T4));
                Assert.Equal(0, Scalar(conn, "select count(*) from MACHINETASKS_HISTORY where TASKID=@id", T4));
            }
            finally { detail.IsContractor = false; Store.Put(detail); field.SetValue(null, null); }
        }
    }
}
