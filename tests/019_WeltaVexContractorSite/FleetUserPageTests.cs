using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // What the user, group and map view pages keep of a user at the Fleet stand-in, run in-process as PageTests
    // runs its pages; the stand-in does the Fleet's part for the site's contractor database (its ContractorDb,
    // as start-site.sh gives it), where the group memberships are.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetUserPageTests : IDisposable
    {
        readonly FleetStub.FleetServerHost Host;
        public FleetUserPageTests(ContractorFleetFixture fx)
        {
            Host = fx.Host;
            Host.ContractorDb = new FleetStub.ContractorDb(Host.Store, SystemParams.DataDbConnectionString);
        }
        public void Dispose() => Host.ContractorDb = null;

        public class MapViewPage : System.Web.UI.Page { public void Load() => new WeltaVex.Contractor.Site.MapView.MapViewServiceHandler().ProcessRequest(Context); }

        static string IID(string login) => FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID(login).UID;
        static string User(string sid, string method, string data) => Run<SecurityPageTests.UserManagePage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;

        // EditUser saves the user's locations and departments; the user page reads them back.
        [Fact]
        public void UsersLocationsAndDepartmentsReadBack()
        {
            string admin = SignIn("fu-admin", Fleet.UserTypes.Admin);
            SignIn("fu-located", Fleet.UserTypes.Normal);
            var user = JObject.Parse(User(admin, "GetUserInfo", IID("fu-located")));
            user["LocationIds"] = new JArray(3, 5);
            user["DepartmentIds"] = new JArray(7);
            Assert.Equal("Saved successfully.", (string)JArray.Parse(User(admin, "EditUser", new JObject { ["UserInfo"] = user }.ToString()))[1]);
            var back = JObject.Parse(User(admin, "GetUserInfo", IID("fu-located")));
            Assert.Equal(new[] { 3, 5, 7 }, back["LocationIds"].Concat(back["DepartmentIds"]).Select(i => (int)i));
        }

        // A member added on the group page and one given the group on the user page: both pages show both, and
        // both hold the feature granted to the group (its module on the main page).
        [Fact]
        public void GroupMembersAreTheSameOnBothPagesAndHoldTheGroupsFeatures()
        {
            string admin = SignIn("fu-admin", Fleet.UserTypes.Admin), a = SignIn("fu-member-a", Fleet.UserTypes.Normal), b = SignIn("fu-member-b", Fleet.UserTypes.Normal);
            Func<string, string, string> group = (method, data) => Run<SecurityPageTests.UserGroupPage>(p => p.Load(), admin, "MethodName=" + method, "ClientData", data).body;
            var members = new[] { new { IID = IID("fu-member-a") } };
            group("SaveGroup", JsonConvert.SerializeObject(new { GroupInfo = new { Name = "Fu Haulers", Users = members } }));
            string gid = (string)JArray.Parse(group("GetGroups", "")).Single(g => (string)g["Name"] == "Fu Haulers")["ID"];
            group("SaveGroup", JsonConvert.SerializeObject(new { GroupInfo = new { ID = gid, Name = "Fu Haulers", Users = members }, Features = new[] { new { Key = 600, Value = new[] { 100 } } } }));
            var info = JObject.Parse(User(admin, "GetUserInfo", IID("fu-member-b")));
            info["GroupIDs"] = new JArray(gid);
            User(admin, "EditUser", new JObject { ["UserInfo"] = info }.ToString());

            Assert.Equal(new[] { "fu-member-a", "fu-member-b" }, JObject.Parse(group("GetGroupInfo", gid))["GroupInfo"]["Users"].Select(u => (string)u["ID"]).OrderBy(u => u));
            foreach (var (login, sid) in new[] { ("fu-member-a", a), ("fu-member-b", b) })
            {
                Assert.Equal(new[] { "Fu Haulers" }, JArray.Parse(User(admin, "GetGroupsByUser", IID(login))).Select(g => (string)g["Name"]));
                Assert.Equal(new[] { "600" }, JArray.Parse(Run<MaintenancePageTests.MainPage>(p => p.Load(), sid, "MethodName=GetAppModules", "ClientData", "").body).Select(m => (string)m["ID"]));
            }
        }

        // Map view searches saved one by one are all read back with the user's map settings, the default first.
        [Fact]
        public void MapViewSearchesReadBack()
        {
            string sid = SignIn("fu-map", Fleet.UserTypes.Normal);
            Func<string, string, string> map = (method, data) => Run<MapViewPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
            map("SaveMapViewSearch", "{\"Name\":\"Yard\",\"AssetDefaultSearch\":\"dozer\"}");
            map("SaveMapViewSearch", "{\"Name\":\"North\",\"IsDefault\":true}");
            var searches = JObject.Parse(map("GetUserParams", ""))["MapViewSearches"].Select(s => s["Name"] + "|" + s["IsDefault"] + "|" + s["AssetDefaultSearch"]);
            Assert.Equal(new[] { "North|True|", "Yard|False|dozer" }, searches);
        }
    }
}
