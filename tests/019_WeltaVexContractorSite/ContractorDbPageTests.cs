using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Pages whose own SQL joins the contractor database's USERS and MACHINES, which the Fleet stand-in
    // writes (its ContractorDb: here the site's database, as start-site.sh gives it) for the users and assets
    // saved at it; run in-process as PageTests runs its pages.
    [Collection("WeltaVexContractor Fleet")]
    public class ContractorDbPageTests : IDisposable
    {
        const string Company = ContractorFleetFixture.Company;
        readonly FleetStub.FleetServerHost Host;
        public ContractorDbPageTests(ContractorFleetFixture fx)
        {
            Host = fx.Host;
            Host.ContractorDb = new FleetStub.ContractorDb(Host.Store, SystemParams.DataDbConnectionString);
        }
        public void Dispose() => Host.ContractorDb = null;

        static JToken First(string body) => JToken.ReadFrom(new JsonTextReader(new StringReader(body)));   // the page's answer; "null" may follow it

        // A maintenance record of an asset saved at the Fleet lists with the asset's name, changes and is deleted.
        [Fact]
        public void MaintenanceRecordReadsBackChangesAndDeletes()
        {
            string sid = SignIn("cdb-admin", Fleet.UserTypes.Admin);
            long asset = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>(Company, sid)
                .UpdateAssetInfo(Company, new AssetDetailInfo2 { Name = "Cdb Dozer", VIN = "CDB-1" }, new string[0], new string[0], null);
            Func<string, string> save = json => (string)JArray.Parse(Run<MaintenancePageTests.RecordsPage>(p => p.Load(), sid, "MethodName=AddMaintenance", "ClientData",
                "{\"MachineID\":" + asset + ",\"MaintenanceDate\":\"2026-03-02\",\"MaintenanceHours\":120,\"LogType\":\"Hours\"," + json + "}").body)[0];
            Func<JArray> records = () => (JArray)First(Run<MaintenancePageTests.RecordsPage>(p => p.Load(), sid, "MethodName=GetRecords&assetid=" + asset).body);

            string id = save("\"Notes\":\"Oil change\"");
            var r = records().Single();
            Assert.Equal((id, "Cdb Dozer", "Oil change"), ((string)r["MaintenanceID"], (string)r["MachineName"], (string)r["Notes"]));
            Assert.Equal(id, save("\"MaintenanceID\":\"" + id + "\",\"Notes\":\"Oil and filter\""));
            Assert.Equal("Oil and filter", (string)records().Single()["Notes"]);
            var del = Run<MaintenancePageTests.RecordsPage>(p => p.Load(), sid, "MethodName=DeleteMaintenance&maintenanceid=" + id).body;
            Assert.Equal("Deleted Successfully.", (string)First(del));
            Assert.Empty(records());
        }

        // A group saved with users of the Fleet lists them (login and name); while it has them it is not deleted.
        [Fact]
        public void UserGroupListsItsMembersAndIsNotDeletedWhileItHasSome()
        {
            string sid = SignIn("cdb-admin", Fleet.UserTypes.Admin);
            var users = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>(Company, null);
            var members = new[] { "cdb-member-a", "cdb-member-b" }.Select(login =>
                users.AddNewUser(new Fleet.UserInfo { ID = login, Name = login.ToUpper(), CompanyID = Company, UserType = Fleet.UserTypes.Normal, Active = true, IsUser = true }, "pw", null).UID).ToArray();
            Func<string, string, string> group = (method, data) => Run<SecurityPageTests.UserGroupPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;

            Assert.Equal("\"\"", group("SaveGroup", JsonConvert.SerializeObject(new { GroupInfo = new { Name = "Cdb Crew", Users = members.Select(m => new { IID = m }) } })));
            string gid = (string)JArray.Parse(group("GetGroups", "")).Single(g => (string)g["Name"] == "Cdb Crew")["ID"];
            var listed = JObject.Parse(group("GetGroupInfo", gid))["GroupInfo"]["Users"].Select(u => (string)u["ID"] + "|" + (string)u["DisplayName"]).OrderBy(u => u);
            Assert.Equal(new[] { "cdb-member-a|CDB-MEMBER-A", "cdb-member-b|CDB-MEMBER-B" }, listed);
            Assert.Equal("There are one or more users in this user group,so it cannot be deleted.", (string)JToken.Parse(group("DeleteGroup", gid)));
        }
    }
}
