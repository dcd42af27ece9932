using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Pages that list an asset's corrections and the shared assets from the Fleet stand-in, run in-process as PageTests
    // runs them (its Run and SignIn), by a system administrator (who holds every right).
    [Collection("WeltaVexContractor Fleet")]
    public class FleetCorrectionPageTests
    {
        public FleetCorrectionPageTests(ContractorFleetFixture fx) { }

        static readonly string Sid = PageTests.SignIn("fc-admin", Fleet.UserTypes.SuperAdmin);

        static string Call<T>(string method, object data) where T : System.Web.UI.Page, new()
        {
            var load = typeof(T).GetMethod("Load");
            return PageTests.Run<T>(p => load.Invoke(p, null), Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;
        }

        static long NewAsset(string vin, bool hidden = false) => (long)JObject.Parse(Call<PageTests.AssetsPage>("SaveMachine", new { ID = -1, Name = "fc " + vin, VIN = vin, Hidden = hidden }))["array"][0];

        // The engine hours and odometer corrections of an asset are listed with their values and notes, those whose
        // as-of time is within the range asked.
        [Fact]
        public void CorrectionsAreListedWithinTheRangeWithTheirValuesAndNotes()
        {
            long a = NewAsset("FC-VIN-1");
            foreach (int d in new[] { 3, 27 })
            {
                Call<OtherPageTests.MachineDevicePage>("SAVEADJUSTENGINEHOURS", new { AssetID = a, DataSource = "Calamp", EngineHours = 100 + d, EngineHoursDate = new DateTime(2026, 12, d, 12, 0, 0), OffsetMinute = 0, Notes = "hours " + d });
                Call<OtherPageTests.MachineDevicePage>("SAVEADJUSTODOMETER", new { AssetID = a, DataSource = "Calamp", Odometer = 500 + d, UOM = "Mile", OdometerDate = new DateTime(2026, 12, d, 12, 0, 0), OffsetMinute = 0, Notes = "odometer " + d });
            }
            Func<string, string, string, string[]> list = (kind, value, to) => JArray.Parse(Call<PageTests.AssetsPage>("GET" + kind + "ADJUSTMENTHISTORY", "\u00aa" + a + "\u00aa2026-12-01\u00aa" + to))
                .Select(x => x[value] + ":" + x["Notes"]).ToArray();
            Assert.Equal(new[] { "103:hours 3" }, list("ENGINEHOURS", "EngineHours", "2026-12-10"));
            Assert.Equal(new[] { "503:odometer 3" }, list("ODOMETER", "Odometer", "2026-12-10"));
            Assert.Equal(new[] { "103:hours 3", "127:hours 27" }, list("ENGINEHOURS", "EngineHours", "2026-12-31"));
            Assert.Equal(new[] { "503:odometer 3", "527:odometer 27" }, list("ODOMETER", "Odometer", "2026-12-31"));
        }

        // An asset saved hidden on the asset form is a shared asset listed only when IncludeHidden is asked.
        [Fact]
        public void SharedAssetsListAHiddenAssetOnlyWithIncludeHidden()
        {
            long shown = NewAsset("FCSHARE-1"), hidden = NewAsset("FCSHARE-2", true);
            Func<bool, long[]> list = include => JArray.Parse(Call<ShareAssetPageTests.ShareAssetPage>("GetShareAssetList", new { CustomerId = "", IncludeHidden = include, Filter = "FCSHARE" })).Select(x => (long)x["Id"]).ToArray();
            Assert.Equal(new[] { shown }, list(false));
            Assert.Equal(new[] { shown, hidden }, list(true));
        }
    }
}
