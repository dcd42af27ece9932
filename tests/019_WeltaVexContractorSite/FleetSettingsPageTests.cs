using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // A user's settings on the user and settings pages and what they let him see, run in-process as PageTests runs its
    // pages; the Fleet stand-in does the Fleet's part for the site's contractor database (its ContractorDb, as
    // start-site.sh gives it), where 018 reads system parameters and a user's asset groups, types and assets.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetSettingsPageTests : IDisposable
    {
        readonly FleetStub.FleetServerHost Host;
        public FleetSettingsPageTests(ContractorFleetFixture fx)
        {
            Host = fx.Host;
            Host.ContractorDb = new FleetStub.ContractorDb(Host.Store, SystemParams.DataDbConnectionString);
        }
        public void Dispose() => Host.ContractorDb = null;

        static readonly string Admin = SignIn("fs-admin", Fleet.UserTypes.SuperAdmin);
        static string IID(string login) => FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID(login).UID;
        static string User(string method, string data, string sid = null) => Run<SecurityPageTests.UserManagePage>(p => p.Load(), sid ?? Admin, "MethodName=" + method, "ClientData", data).body;
        static string Settings(string method, string data, string sid = null) => Run<OtherPageTests.SettingsPage>(p => p.Load(), sid ?? Admin, "MethodName=" + method, "ClientData", data).body;
        static string Machine(string method, string data, string sid) => Run<OtherPageTests.MachineDevicePage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
        static long NewAsset(string name, int type = 0) =>
            (long)JObject.Parse(Run<PageTests.AssetsPage>(p => p.Load(), Admin, "MethodName=SaveMachine", "ClientData", JsonConvert.SerializeObject(new { ID = -1, Name = name, VIN = name, TypeID = type })).body)["array"][0];
        // The assets of this test that the user sees on the asset page.
        static long[] Seen(string sid) => JArray.Parse(Machine("GetAssetList", "\u00aa\u00aa0\u00aa0\u00aa-1\u00aa-1\u00aa-1", sid))
            .Select(m => (long)m["Id"]).Where(id => Mine.Contains(id)).OrderBy(id => id).ToArray();
        static long[] Mine = new long[0];

        // A setting saved through SetStringParam is read from the contractor database once the site's cache is gone (a restart).
        [Fact]
        public void SystemParameterReadsBackAfterARestart()
        {
            Run<MaintenancePageTests.AlertsPage>(p => p.Load(), Admin, "MethodName=SetAlertMappingDefaultCategory", "ClientData", "fs-category");
            ((ConcurrentDictionary<string, string>)typeof(SystemParams).GetField("_Params", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Assert.Equal("fs-category", SystemParams.GetStringParam("AlertMappingDefaultCategory"));
        }

        // A user's asset group and asset type saved on the user page read back there; signed in, he sees the group's
        // assets and those of his type only, and only his group on the work order page.
        [Fact]
        public void AssetGroupsAndTypesReadBackAndLimitWhatTheUserSees()
        {
            Host.Store.Put(new Zenlanix.Fleet.Services.Asset.AssetType { ID = 7801, Name = "fs Grader" });
            string sid = SignIn("fs-grouped", Fleet.UserTypes.Normal), iid = IID("fs-grouped");
            Mine = new[] { NewAsset("fs-g1"), NewAsset("fs-g2"), NewAsset("fs-g3", 7801) };
            foreach (var (name, asset) in new[] { ("fs in", Mine[0]), ("fs out", Mine[1]) })
                Machine("SaveMachineGroup", JsonConvert.SerializeObject(new { GroupName = name, MachineIDs = new[] { asset } }), Admin);
            var groups = WeltaVex.Contractor.Machines.MachineManagement.GetMachineGroups("");
            string gin = groups.Single(g => g.GroupName == "fs in").GroupID;
            User("SaveUserMachineGroup", JsonConvert.SerializeObject(new { UserIID = iid, GroupIDs = new[] { gin } }));
            User("SaveUserAssetTypes", iid + "\u00aa[\"7801\"]");

            Assert.Contains(JArray.Parse(User("GetAssetTypes", "")), t => (string)t["Name"] == "fs Grader");
            Assert.Equal(new[] { "fs in" }, JArray.Parse(User("GetSelectedAssetGroups", iid)).Select(g => (string)g["GroupName"]));
            Assert.Equal(new[] { "fs Grader" }, JArray.Parse(User("GetSelectedAssetTypes", iid)).Select(t => (string)t["Name"]));
            Assert.Equal(new[] { Mine[0], Mine[2] }, Seen(sid));
            var filters = JObject.Parse(Run<MaintenancePageTests.WorkOrderPage>(p => p.Load(), sid, "MethodName=GetFilterDataSource", "ClientData", "").body);
            Assert.Equal(new[] { "fs in" }, filters["AssetGroups"].Select(g => (string)g["Value"]).Where(n => n.StartsWith("fs ")));
        }

        // A user's assigned assets are those last saved, none before; he sees them signed in, and all where his
        // additional attribute gives all assets.
        [Fact]
        public void AssignedAssetsAreTheLastSavedAndWhatTheUserSees()
        {
            string sid = SignIn("fs-assigned", Fleet.UserTypes.Normal), iid = IID("fs-assigned");
            Mine = new[] { NewAsset("fs-a1"), NewAsset("fs-a2") };
            Func<long[]> assigned = () => JArray.Parse(Machine("GetUserAssignedAssets", "\u00aa\u00aa\u00aa\u00aa-1\u00aa-1\u00aa-1\u00aa" + iid, Admin))
                .Select(m => (long)m["Id"]).Where(id => Mine.Contains(id)).OrderBy(id => id).ToArray();
            Assert.Empty(assigned());
            Assert.Empty(Seen(sid));
            User("AssignAssetsToUser", "\u00aa" + iid + "\u00aa" + JsonConvert.SerializeObject(Mine));
            User("RemoveAssignedAssetsFromUser", "\u00aa" + iid + "\u00aa[" + Mine[0] + "]");
            Assert.Equal(new[] { Mine[1] }, assigned());
            Assert.Equal(new[] { Mine[1] }, Seen(sid));
            User("UpdateUserAdditionalAttribute", JsonConvert.SerializeObject(new[] { iid, "{\"AccessAllAssets\":true}" }));
            Assert.Equal(Mine, Seen(sid));
        }

        // A copy of a user signs in with its own login and password and holds the source's features, groups, asset
        // groups, assigned assets and additional attributes.
        [Fact]
        public void CopiedUserHoldsTheSourcesSettings()
        {
            SignIn("fs-source", Fleet.UserTypes.Normal);
            string src = IID("fs-source");
            long asset = NewAsset("fs-c1");
            Run<SecurityPageTests.UserGroupPage>(p => p.Load(), Admin, "MethodName=SaveGroup", "ClientData", "{\"GroupInfo\":{\"Name\":\"fs crew\",\"Users\":[{\"IID\":\"" + src + "\"}]}}");
            var edit = new JObject { ["UserInfo"] = JObject.Parse(User("GetUserInfo", src)), ["Features"] = JArray.Parse("[{'Key':210,'Value':[1]}]") };
            User("EditUser", edit.ToString());
            Machine("SaveMachineGroup", "{\"GroupName\":\"fs copied\"}", Admin);
            string ag = WeltaVex.Contractor.Machines.MachineManagement.GetMachineGroups("").Single(g => g.GroupName == "fs copied").GroupID;
            User("SaveUserMachineGroup", JsonConvert.SerializeObject(new { UserIID = src, GroupIDs = new[] { ag } }));
            User("AssignAssetsToUser", "\u00aa" + src + "\u00aa[" + asset + "]");
            User("UpdateUserAdditionalAttribute", JsonConvert.SerializeObject(new[] { src, "{\"ExcelExports\":true}" }));

            string copy = JsonConvert.DeserializeObject<string>(Run<SecurityPageTests.UserManagePage>(p => p.Load(), Admin,
                "MethodName=CopyUserByIID", "CopyUserIID", src, "UserID", "fs-copy", "UserName", "fs copy", "PWD", "copy-pw").body);
            Assert.Equal(copy, FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetNewLoginSession("fs-copy:copy-pw", WeltaVex.Contractor.Web.WeltaVexBasePage.APPNAME).User.UID);
            Assert.Contains(JArray.Parse(User("GetFeaturesDefinedOnUser", copy)).SelectMany(m => m["Features"]), f => (int)f["Item1"]["Id"] == 210 && f["Item2"].Any());
            Assert.Equal(new[] { "fs crew" }, JArray.Parse(User("GetGroupsByUser", copy)).Select(g => (string)g["Name"]));
            Assert.Equal(new[] { "fs copied" }, JArray.Parse(User("GetSelectedAssetGroups", copy)).Select(g => (string)g["GroupName"]));
            Assert.Equal(new[] { asset }, JArray.Parse(User("GetSelectedAssets", "\u00aa" + copy)).Select(m => (long)m["Id"]));
            Assert.True((bool)JObject.Parse(User("GetUserAdditionalAttribute", copy))["ExcelExports"]);
        }

        // Company UI styles are listed after a save and gone after a delete.
        [Fact]
        public void CompanyUIStylesAreListedAndDeleted()
        {
            Func<JToken[]> styles = () => JArray.Parse(Settings("GetCompanyUIStyles", "")).Where(s => ((string)s["UIStyleName"]).StartsWith("fs ")).ToArray();
            Settings("SetCompanyUIStyle", "{\"UIStyleID\":-1,\"UIStyleName\":\"fs blue\",\"TitleBarColor\":\"#00f\"}");
            Settings("SetCompanyUIStyle", "{\"UIStyleID\":-1,\"UIStyleName\":\"fs red\",\"TitleBarColor\":\"#f00\"}");
            Assert.Equal(new[] { "fs blue|#00f", "fs red|#f00" }, styles().Select(s => s["UIStyleName"] + "|" + s["TitleBarColor"]).OrderBy(s => s));
            Settings("DeleteCompanyUIStyle", (string)styles().Single(s => (string)s["UIStyleName"] == "fs blue")["UIStyleID"]);
            Assert.Equal(new[] { "fs red" }, styles().Select(s => (string)s["UIStyleName"]));
        }

        // A filter template's assets, asset groups and job sites read back on the settings page.
        [Fact]
        public void FilterTemplateReadsBack()
        {
            long asset = NewAsset("fs-f1");
            Machine("SaveMachineGroup", "{\"GroupName\":\"fs filtered\"}", Admin);
            string group = WeltaVex.Contractor.Machines.MachineManagement.GetMachineGroups("").Single(g => g.GroupName == "fs filtered").GroupID;
            long site = (long)JArray.Parse(Run<PageTests.JobSitesPage>(p => p.Load(), Admin, "MethodName=SaveJobSite", "ClientData", "{\"ID\":-1,\"Types\":[],\"Name\":\"fs site\"}").body)[0];
            var template = new { Id = -1, Name = "fs template", Assets = new[] { new { Id = asset } }, AssetGroups = new[] { new { GroupID = group } }, Jobsites = new[] { new { ID = site } } };
            Settings("SaveAssetAlertFilter", JsonConvert.SerializeObject(new { FilterTemplates = new[] { template } }));
            int id = (int)JArray.Parse(Settings("GetFilterTemplates", "")).Single(t => (string)t["Value"] == "fs template")["Key"];
            var item = JObject.Parse(Settings("GetFilterTemplateItem", id.ToString()));
            Assert.Equal("fs-f1|fs filtered|fs site", item["Assets"].Single()["Name"] + "|" + item["AssetGroups"].Single()["GroupName"] + "|" + item["Jobsites"].Single()["Name"]);
        }

        // A user's message types saved as a list read back whole; an empty or unknown user id reads no additional
        // attributes and saves none.
        [Fact]
        public void MessageTypesAreKeptWholeAndNoUserReadsNothing()
        {
            SignIn("fs-messages", Fleet.UserTypes.Normal);
            string iid = IID("fs-messages");
            var types = JArray.Parse("[{'MessageType':10,'RestrictType':0},{'MessageType':20,'RestrictType':99999}]");
            User("EditUser", new JObject { ["UserInfo"] = JObject.Parse(User("GetUserInfo", iid)), ["MessageTypes"] = types }.ToString());
            types = JArray.Parse(User("GetMessageTypes", iid));
            Assert.Equal(new[] { 0, 99999, 1 }, new[] { 10, 20, 30 }.Select(t => (int)types.Single(x => (int)x["Id"] == t)["RestrictType"]));

            User("UpdateUserAdditionalAttribute", JsonConvert.SerializeObject(new[] { "fs-nobody", "{\"AccessAllAssets\":true}" }));
            Assert.Equal("null", User("GetUserAdditionalAttribute", "fs-nobody"));
            Assert.Equal("null", User("GetUserAdditionalAttribute", ""));
        }
    }
}
