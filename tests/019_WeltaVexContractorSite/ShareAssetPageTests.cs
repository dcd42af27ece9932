using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Site.Asset;
using WeltaVex.Contractor.Web;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Standard;
using Fleet = Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The share asset page run in-process as PageTests runs its pages (same request set-up, copied here;
    // ShareAsset.aspx's Page_Load: CheckLoginSession, then ProcessRequest with the MethodName), on data
    // saved through the Fleet stand-in.
    // Its arguments come as JSON in ClientData; an empty customer id stands for the site's company.
    [Collection("WeltaVexContractor Fleet")]
    public class ShareAssetPageTests
    {
        readonly FleetStub.FleetServerHost Host;
        public ShareAssetPageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        public class ShareAssetPage : ShareAssetBasePage
        {
            public void Load()
            {
                // A failed session check stops here with no method run.
                if (!CheckLoginSession()) return;
                string methodName = Request.Params["MethodName"];
                if (methodName != null) ProcessRequest(methodName);
            }
        }

        static string SignIn(string login, Fleet.UserTypes type)
        {
            var q = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(ContractorFleetFixture.Company, null);
            try { q.AddNewUser(new Fleet.UserInfo { ID = login, Name = login, CompanyID = ContractorFleetFixture.Company, UserType = type, Active = true, IsUser = true, AllowLoginIntoPC = true }, "pw", null); }
            catch (BusinessException) { }   // added by an earlier test
            // A new session on every call; only the first AddNewUser succeeds, and later ones
            // throw BusinessException, which is ignored.
            return q.GetNewLoginSession(login + ":pw", WeltaVexBasePage.APPNAME).SessionID;
        }

        static string Run<T>(Action<T> load, string session, string query, params string[] form) where T : System.Web.UI.Page, new()
        {
            // The current app paths are saved so the finally block can restore them; meanwhile
            // they point at a temp folder so ASP.NET path lookups work without a web server.
            object vpath = AppDomain.CurrentDomain.GetData(".appVPath"), path = AppDomain.CurrentDomain.GetData(".appPath");
            string root = Path.Combine(Path.GetTempPath(), "weltavex-pagetests");
            Directory.CreateDirectory(root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", root + "/");
            var output = new StringWriter();
            var request = new HttpRequest("", "http://127.0.0.1/" + typeof(T).Name + ".aspx", query);
            try
            {
                // CheckLoginSession reads the session from this encrypted cookie.
                request.Cookies.Add(new HttpCookie(WeltaVexBasePage.LOGINSESSION_COOKIENAME, WeltaVexBasePage.EncryptString(session)));
                var fields = request.Form;
                // The request's Form collection is read-only, so reflection clears the flag before
                // fields are added; form holds name and value pairs, and an odd count throws at
                // form[i + 1].
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fields, false);
                for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
                var context = new HttpContext(request, new HttpResponse(output));
                var page = new T();
                // Set before load so code that reads HttpContext.Current sees this request.
                HttpContext.Current = context;
                // Without the ASP.NET pipeline, the page is bound to its context through the
                // non-public SetContext.
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { context });
                load(page);
                // A redirect, such as the one a refused login gives, fails the test instead of
                // passing with an empty body.
                Assert.Null(context.Response.RedirectLocation);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", vpath); AppDomain.CurrentDomain.SetData(".appPath", path);
            }
            return output.ToString();
        }

        static string Call(string method, object clientData) =>
            Run<ShareAssetPage>(p => p.Load(), SignIn("sa-admin", Fleet.UserTypes.Admin), "MethodName=" + method, "ClientData", JsonConvert.SerializeObject(clientData));

        // The customers the company may share with, as set (added and taken away) on the page, by name.
        [Fact]
        public void ShareWithCustomersAreListedByName()
        {
            // The array is customer id (empty for the site's company), the ids to add and the ids
            // to remove: C2 and C1 are added, then C1 is removed.
            Call("SetShareWithCustomers", new[] { "", "[\"C2\",\"C1\"]", "[]" });
            Call("SetShareWithCustomers", new[] { "", "[]", "[\"C1\"]" });
            var list = JArray.Parse(Call("getsharewithcustomers", new[] { "", "false" }));
            Assert.Equal(new[] { "C2|Company Two" }, list.Select(c => c["CustomerId"] + "|" + c["CustomerName"]));
        }

        // Each asset id of SharedIds is shared with SharedWith until EndDate (a date, else none); the
        // shares of an asset read back with their dates as text.
        [Fact]
        public void SharedAssetsReadBackWithTheirShare()
        {
            // The answer has one entry per shared id, and null marks no error.
            var saved = JArray.Parse(Call("SaveShareAsset", new { CustomerId = "", SharedIds = new[] { 7701L, 7702L }, SharedWith = "SA-C2", EndDate = "2026-03-01", HideAsset = true }));
            Assert.Equal(new string[] { null, null }, saved.Select(r => (string)r));   // no error for either
            // "soon" is no date, so this share has no end date, and HideAsset, left out, is false.
            Call("SaveShareAsset", new { CustomerId = "", SharedIds = new[] { 7703L }, SharedWith = "SA-C3", EndDate = "soon" });
            // Expected dates are formatted with the same culture the page uses, so the test
            // doesn't depend on the machine's date format.
            foreach (var (id, child, until) in new[] { (7701, "SA-C2", new DateTime(2026, 3, 1).ToShortDateString()), (7702, "SA-C2", new DateTime(2026, 3, 1).ToShortDateString()), (7703, "SA-C3", "") })
            {
                var share = JArray.Parse(Call("GetAssetShareInfos", new[] { "", id.ToString() })).Single();
                Assert.Equal(new object[] { (long)id, child, until, id != 7703 }, new object[] { (long)share["AssetId"], (string)share["ChildId"], (string)share["ExpectedRetrievalDateStr"], (bool)share["HideAssetOnThisSite"] });
            }
            // Only 7701 is unshared; 7702's share must remain.
            Call("UnShareAsset", new { CustomerId = "", SharedIds = new[] { 7701L } });
            Assert.Empty(JArray.Parse(Call("GetAssetShareInfos", new[] { "", "7701" })));
            Assert.Single(JArray.Parse(Call("GetAssetShareInfos", new[] { "", "7702" })));
        }

        // The share list by VIN (the Filter passed on), each asset with its current share laid flat.
        [Fact]
        public void ShareAssetListIsByVinWithTheShareLaidFlat()
        {
            // 7712 is seeded first but has the later VIN, so the list's order comes from the VIN
            // and not from insertion.
            Host.Store.Put(new ShareAssetItem { Id = 7712, Name = "zzshare loader", VIN = "SA-VIN-B", EngineHours = 12.5, ShareInfo = new AssetShareInfo { AssetId = 7712, ChildId = "SA-C3", ChildName = "Zz Alpha", StartDate = new DateTime(2026, 1, 2) } });
            Host.Store.Put(new ShareAssetItem { Id = 7711, Name = "zzshare dozer", VIN = "SA-VIN-A" });
            var list = JArray.Parse(Call("GetShareAssetList", new { CustomerId = "", Shared = 0, OnRoad = 0, IncludeHidden = true, Filter = "zzshare" }));
            Assert.Equal(new[] { 7711L, 7712L }, list.Select(a => (long)a["Id"]));
            // An asset with no share gives a null ChildId and an empty StartDateStr, and unset
            // engine hours read as 0.
            Assert.Equal(new object[] { null, "", 0.0 }, new object[] { (string)list[0]["ChildId"], (string)list[0]["StartDateStr"], (double)list[0]["EngineHoursValue"] });
            Assert.Equal(new object[] { "SA-C3", "Zz Alpha", new DateTime(2026, 1, 2).ToShortDateString(), 12.5 },
                new object[] { (string)list[1]["ChildId"], (string)list[1]["ChildName"], (string)list[1]["StartDateStr"], (double)list[1]["EngineHoursValue"] });
        }
    }
}
