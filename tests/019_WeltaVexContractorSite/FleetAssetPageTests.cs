using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using S = WeltaVex.Contractor.Site;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Pages that keep assets, their rentals and devices, curfews, locations and fuel records in the Fleet stand-in,
    // run in-process as PageTests runs them (its Run and SignIn), by a system administrator (who holds every right).
    [Collection("WeltaVexContractor Fleet")]
    public class FleetAssetPageTests
    {
        public FleetAssetPageTests(ContractorFleetFixture fx) { }

        public class FuelPage : S.Maintenance.FuelRecordBasePage { public void Load() { if (CheckLoginSession()) ProcessRequest(Request.Params["MethodName"]); } }

        static readonly string Sid = PageTests.SignIn("fa-admin", Fleet.UserTypes.SuperAdmin);

        static string Call<T>(Action<T> load, string method, string data) where T : System.Web.UI.Page, new() =>
            PageTests.Run(load, Sid, "MethodName=" + method, "ClientData", data).body;

        static string Machine(string method, object data) => Call<OtherPageTests.MachineDevicePage>(p => p.Load(), method, data as string ?? JsonConvert.SerializeObject(data));

        static long NewAsset(string vin) => (long)JObject.Parse(Call<PageTests.AssetsPage>(p => p.Load(), "SaveMachine", JsonConvert.SerializeObject(new { ID = -1, Name = "fa " + vin, VIN = vin })))["array"][0];

        // The curfew's job sites are the selection saved last: fewer, or none, take the others off.
        [Fact]
        public void CurfewJobSitesAreTheSelectionSavedLast()
        {
            string curfew = (string)JArray.Parse(Call<OtherPageTests.CurfewPage>(p => p.Load(), "SaveCurfew", "\u00aa{\"Title\":\"fa night\"}"))[0];
            var sites = new[] { "fa north", "fa south" }.Select(n => (long)JArray.Parse(Call<PageTests.JobSitesPage>(p => p.Load(), "SaveJobSite", "{\"ID\":-1,\"Types\":[],\"Name\":\"" + n + "\"}"))[0]).ToArray();
            Func<string, JArray> save = list =>
            {
                Call<OtherPageTests.CurfewPage>(p => p.Load(), "SaveCurfewJobsites", "\u00aa" + curfew + "\u00aa" + list);
                return JArray.Parse(Call<OtherPageTests.CurfewPage>(p => p.Load(), "GetSelectedJobsites", "\u00aa" + curfew));
            };
            save("[" + sites[0] + "," + sites[1] + "]");
            Assert.Equal(new[] { sites[1] }, save("[" + sites[1] + "]").Select(j => (long)j["ID"]));
            Assert.Empty(save("[]"));
        }

        // A location id the page can't read is sent as 0, which deletes no location.
        [Fact]
        public void DeletingALocationByAnUnreadableIdDeletesNone()
        {
            foreach (var n in new[] { "fa yard", "fa depot" })
                Call<OtherPageTests.CustomerPage>(p => p.Load(), "SaveCustomerLocation", "{\"ID\":-1,\"Name\":\"" + n + "\"}");
            Call<OtherPageTests.CustomerPage>(p => p.Load(), "DeleteCustomerLocation", "yard");
            var names = JArray.Parse(Call<OtherPageTests.CustomerPage>(p => p.Load(), "GetCustomerLocations", "")).Select(l => (string)l["Name"]);
            Assert.Equal(new[] { "fa depot", "fa yard" }, names.Where(n => n.StartsWith("fa ")));
        }

        // A fuel record saved with no id (0) changes none and makes none.
        [Fact]
        public void FuelRecordSavedWithoutAnIdMakesNone()
        {
            Func<int> count = () => JArray.Parse(Call<FuelPage>(p => p.Load(), "GetFuelRecords", "-1\u00aa\u00aa\u00aa\u00aa")).Count;
            int before = count();
            Assert.Equal("0", Call<FuelPage>(p => p.Load(), "SaveFuelRecord", "{}"));
            Assert.Equal(before, count());
        }

        // A new asset with a VIN already in use is answered with the assets that have it (State 0), and saved when told to ignore them.
        [Fact]
        public void NewAssetWithAVinInUseIsAnsweredWithItsAssets()
        {
            long id = NewAsset("FA-VIN-1");
            var dup = JObject.Parse(Call<PageTests.AssetsPage>(p => p.Load(), "SaveMachine", "{\"ID\":-1,\"Name\":\"fa again\",\"VIN\":\"fa-vin-1\"}"));
            Assert.Equal(new[] { 0L, id }, new[] { (long)dup["State"], (long)dup["array"].Single() });
            var saved = JObject.Parse(Call<PageTests.AssetsPage>(p => p.Load(), "SaveMachine", "{\"ID\":-1,\"Name\":\"fa again\",\"VIN\":\"FA-VIN-1\",\"IgnoreDuplicate\":true}"));
            Assert.Equal(1L, (long)saved["State"]);
            Assert.NotEqual(id, (long)saved["array"][0]);
        }

        // An asset's rentals are listed with the one running today selected, which its single view shows as its current rental.
        [Fact]
        public void AssetsRentalsAndItsCurrentRental()
        {
            long asset = NewAsset("FA-VIN-2");
            Func<DateTime, DateTime, long> rent = (from, until) => (long)JToken.Parse(Machine("SaveRental",
                "\u00aa" + JsonConvert.SerializeObject(new { RentalID = -1, MachineID = asset, AssetID = "FA-7", RentalDate = from, ProjectReturnDate = until, RentalRate = 12.5 })));
            long past = rent(DateTime.Today.AddDays(-40), DateTime.Today.AddDays(-10)), now = rent(DateTime.Today.AddDays(-2), DateTime.Today.AddDays(5));
            var list = JArray.Parse(Machine("SearchRentalsByAsset", new[] { "", asset.ToString() }));
            Assert.Equal(new[] { past + ":False", now + ":True" }, list.Select(r => r["RentalID"] + ":" + r["Selected"]));
            var current = JObject.Parse(Call<OtherPageTests.SingleAssetPage>(p => p.Load(), "GetAssetRental", "\u00aa" + asset));
            Assert.Equal(new object[] { now, 12.5m, DateTime.Today.AddDays(5) }, new object[] { (long)current["RentalID"], (decimal)current["RentalRate"], (DateTime)current["ProjectReturnDate"] });
        }

        // A device saved with an asset shows it as its paired asset; saved without one, it shows none, and no blank asset is left.
        [Fact]
        public void DeviceShowsItsPairedAssetUntilUnpaired()
        {
            long asset = NewAsset("FA-VIN-3");
            var saved = JArray.Parse(Machine("SaveGPSDevice", new { Id = -1, SerialNumber = "FA-SN-1", Source = "Calamp", PairedAsset = new { Id = asset } }));
            Assert.Equal(asset.ToString(), (string)saved[1]);
            Func<JToken> paired = () => JArray.Parse(Machine("GetGPSDevices", new[] { "", "FA-SN-1" })).Single()["PairedAsset"];
            Assert.Equal(asset + "|FA-VIN-3|fa FA-VIN-3", paired()["Id"] + "|" + paired()["VIN"] + "|" + paired()["Name"]);
            Machine("SaveGPSDevice", new { Id = (long)saved[0], SerialNumber = "FA-SN-1", Source = "Calamp" });
            Assert.Equal(JTokenType.Null, paired().Type);
            var shared = JArray.Parse(Call<ShareAssetPageTests.ShareAssetPage>(p => p.Load(), "GetShareAssetList", "{\"CustomerId\":\"\",\"IncludeHidden\":true}"));
            Assert.DoesNotContain(shared, a => a["Name"].Type == JTokenType.Null && a["VIN"].Type == JTokenType.Null);
        }
    }
}
