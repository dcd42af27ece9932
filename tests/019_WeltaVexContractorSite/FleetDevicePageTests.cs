using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Pages that read an asset's readings, devices, histories, job-site and map lists, inspections and requirements from the
    // Fleet stand-in, run in-process as PageTests runs them (its Run and SignIn), by a system administrator (who holds every right).
    [Collection("WeltaVexContractor Fleet")]
    public class FleetDevicePageTests
    {
        public FleetDevicePageTests(ContractorFleetFixture fx) { }

        static readonly string Sid = PageTests.SignIn("fd-admin", Fleet.UserTypes.SuperAdmin);

        static string Call<T>(string method, object data) where T : System.Web.UI.Page, new()
        {
            var load = typeof(T).GetMethod("Load");
            return PageTests.Run<T>(p => load.Invoke(p, null), Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;
        }

        static string Machine(string method, object data) => Call<OtherPageTests.MachineDevicePage>(method, data);
        static string Insp(string method, object data) => Call<OtherPageTests.InspectionPage>(method, data);

        static long NewAsset(string vin) => (long)JObject.Parse(Call<PageTests.AssetsPage>("SaveMachine", new { ID = -1, Name = "fd " + vin, VIN = vin, MakeYear = 2019, AquisitionType = "Rental" }))["array"][0];

        // Hours entered by hand and an odometer adjusted and entered are the asset's readings; the primary odometer chosen
        // is the one read, and the minimum time check answers from its readings.
        [Fact]
        public void ReadingsEnteredAndAdjustedAreTheAssetsCurrentOnes()
        {
            long a = NewAsset("FD-VIN-1");
            DateTime day = DateTime.UtcNow.Date.AddDays(-4);
            Machine("ADDMANUALLYINPUTENGINEHOURS", new { AssetID = a, EngineHours = 120.5, EngineHoursDate = day, OffsetMinute = 0 });
            Machine("SAVEADJUSTODOMETER", new { AssetID = a, DataSource = "Calamp", Odometer = 777, UOM = "Kilometre", OdometerDate = day.AddDays(1), OffsetMinute = 0 });
            Machine("ADDMANUALLYINPUTODOMETER", new { AssetID = a, Odometer = 800, UOM = "Kilometre", OdometerDate = day.AddDays(2), OffsetMinute = 0 });
            Func<string> primary = () => (string)JArray.Parse(Machine("GETASSETCURRENTODOMETER", "\u00aa" + a)).Single(o => (bool)o["IsPrimary"])["DataSource"];
            Assert.Equal("Manual", primary());
            Machine("CHANGEPRIMARYDATASOURCE", new { AssetID = a, DataSource = "Calamp" });
            Assert.Equal("Calamp", primary());
            var info = JObject.Parse(Call<PageTests.AssetsPage>("GETMACHINEINFO", "\u00aa" + a));
            Assert.Equal("120.5|777|Kilometre", info["EngineHours"] + "|" + info["Odometer"] + "|" + info["OdometerUnits"]);
            Func<DateTime, string> check = d => Machine("CHECKODOMETERMINNIMUMTIME", new { AssetID = a, OdometerDate = d, OffsetMinute = 0 });
            Assert.Equal(new[] { "1", "0" }, new[] { check(day), check(day.AddDays(1)) });
        }

        // Hours and odometer saved on the asset form are the map's asset's and the maintenance asset list's, until a reading replaces them.
        [Fact]
        public void HoursAndOdometerSavedOnTheFormReadOnTheMapAndInTheMaintenanceList()
        {
            long a = (long)JObject.Parse(Call<PageTests.AssetsPage>("SaveMachine", new { ID = -1, Name = "fd saved", VIN = "FD-VIN-S", EngineHours = 321.5, Odometer = 654, OdometerUnits = "Mile" }))["array"][0];
            Func<string> map = () => { var o = JObject.Parse(Call<FleetWorkOrderPageTests.MapPage>("GetAssetByID", new[] { a.ToString(), "" })); return o["EngineHours"] + "|" + o["Odometer"] + "|" + o["OdometerUOM"]; };
            var listed = JToken.ReadFrom(new JsonTextReader(new System.IO.StringReader(Call<MaintenancePageTests.RecordsPage>("SEARCHMACHINELIST&searchtxt=FD-VIN-S", "")))).Single();   // "null" follows the list
            Assert.Equal(new[] { "321.5|654|Mile", "321.5|654" }, new[] { map(), listed["EngineHours"] + "|" + listed["Odometer"] });
            Machine("ADDMANUALLYINPUTENGINEHOURS", new { AssetID = a, EngineHours = 400, EngineHoursDate = DateTime.UtcNow.Date, OffsetMinute = 0 });
            Assert.Equal("400|654|Mile", map());
        }

        // Pairing and un-pairing are logged for the asset and the device; while paired, the asset names the device's serial
        // number and the device shows the asset's own fields; un-paired, it names none, though saved while paired. An asset id of 0 reads no log.
        [Fact]
        public void PairingAndUnpairingAreLoggedForTheAssetAndTheDevice()
        {
            long a = NewAsset("FD-VIN-2");
            long d = long.Parse((string)JArray.Parse(Machine("SAVEGPSDEVICE", new { Id = -1, SerialNumber = "FD-SN-1", Source = "Calamp", PairedAsset = new { Id = a } }))[0]);
            Func<JObject> info = () => JObject.Parse(Call<PageTests.AssetsPage>("GETMACHINEINFO", "\u00aa" + a));
            Assert.Equal("FD-SN-1", (string)info()["PairedDeviceSN"]);
            Assert.Equal(2019, (int)JArray.Parse(Machine("GETGPSDEVICES", new[] { "", "FD-SN-1" })).Single()["PairedAsset"]["Year"]);
            Call<PageTests.AssetsPage>("SaveMachine", info().ToString());   // the edit form sends back what it read
            Machine("SAVEGPSDEVICE", new { Id = d, SerialNumber = "FD-SN-1", Source = "Calamp" });
            Assert.Null((string)info()["PairedDeviceSN"]);
            Func<string, object, int> logs = (by, id) => JArray.Parse(Machine("GETDEVICEPAIRINGLOGSBY" + by, new[] { "", id.ToString(), "" })).Count;
            Assert.Equal(new[] { 2, 2, 0 }, new[] { logs("ASSET", a), logs("DEVICE", d), logs("ASSET", 0) });
        }

        // A device changed to another company (by its name) is that company's.
        [Fact]
        public void DeviceChangedToAnotherCompanyIsThatCompanys()
        {
            string d = (string)JArray.Parse(Machine("SAVEGPSDEVICE", new { Id = -1, SerialNumber = "FD-SN-2", Source = "Calamp" }))[0];
            Assert.Equal("\"OK\"", Machine("CHANGEGPSCONTRACTOR", new[] { d, "FD-SN-2", "Company Two" }));
            Assert.Empty(JArray.Parse(Machine("GETGPSDEVICES", new[] { "", "FD-SN-2" })));
            Assert.Equal("C2", (string)JArray.Parse(Machine("GETGPSDEVICES", new[] { "C2", "FD-SN-2" })).Single()["ContractorID"]);
        }

        // Each save of a rental, a fuel record and the auto-acknowledged alert types is an entry of its history, with who saved it.
        [Fact]
        public void SavesOfRentalsFuelRecordsAndAutoAcknowledgedTypesAreTheirHistories()
        {
            long a = NewAsset("FD-VIN-3");
            string rental = Machine("SAVERENTAL", "\u00aa" + JsonConvert.SerializeObject(new { RentalID = -1, MachineID = a, AssetID = "FD-R", RentalDate = DateTime.Today, RentalRate = 10 }));
            Machine("SAVERENTAL", "\u00aa" + JsonConvert.SerializeObject(new { RentalID = long.Parse(rental), MachineID = a, AssetID = "FD-R", RentalDate = DateTime.Today, RentalRate = 15 }));
            var rentals = JArray.Parse(Machine("SEARCHRENTALCHANGEHISTORY", "\u00aa\u00aa\u00aa\u00aa\u00aa" + rental));
            Assert.Equal(new[] { "10:fd-admin", "15:fd-admin" }, rentals.Select(r => (double)r["RentalRate"] + ":" + r["LastUpdateUserName"]));
            string fuel = Call<MaintenancePageTests.FuelPage>("SAVEFUELRECORD", new { FuelID = -1, AssetID = a, Quantity = 10, TransactionDate = DateTime.Today });
            Call<MaintenancePageTests.FuelPage>("SAVEFUELRECORD", new { FuelID = long.Parse(fuel), AssetID = a, Quantity = 12, TransactionDate = DateTime.Today });
            var fuels = JArray.Parse(Call<MaintenancePageTests.FuelPage>("GETFUELRECORDCHANGEHISTORY", fuel));
            Assert.Equal(new[] { "10:fd-admin", "12:fd-admin" }, fuels.Select(r => (double)r["Quantity"] + ":" + r["LasetUpdatedByName"]));
            foreach (var types in new[] { "[\"fd hot\",\"fd fuel\"]", "[\"fd fuel\"]" })
                Call<MaintenancePageTests.AlertsPage>("SAVEAUTOACKNOWLEDGEALERTTYPES", types);
            var acks = JArray.Parse(Call<MaintenancePageTests.AlertsPage>("GETAUTOACKNOWLEDGEALERTTYPESHISTORY", "")).Where(x => ((string)x["AlertType"]).StartsWith("fd "));
            Assert.Equal(new[] { "fd hot:1", "fd fuel:1", "fd hot:0" }, acks.Select(x => x["AlertType"] + ":" + x["AutoAcknowledge"]));
        }

        // A job site's asset list for adding lists the assets not at it; the asset list by job site lists those at it,
        // with their acquisition type.
        [Fact]
        public void JobSiteListsAnswerTheAssetsAsTheirNamesSay()
        {
            long at = NewAsset("FD-VIN-4"), away = NewAsset("FD-VIN-5");
            long site = (long)JArray.Parse(Call<PageTests.JobSitesPage>("SaveJobSite", "{\"ID\":-1,\"Types\":[],\"Name\":\"fd site\"}"))[0];
            Call<PageTests.JobSitesPage>("AddAssetToJobSite", "\u00aa" + site + "\u00aa[" + at + "]");
            var adding = JArray.Parse(Machine("GETJOBSITEASSETLIST", "\u00aafd \u00aa" + site)).Select(x => (long)x["AssetId"]).ToList();
            Assert.Contains(away, adding);
            Assert.DoesNotContain(at, adding);
            var listed = JArray.Parse(Machine("GETASSETLIST", "\u00aa\u00aa0\u00aa0\u00aa-1\u00aa" + site + "\u00aa-1")).Single();
            Assert.Equal(at + "|Rental", listed["Id"] + "|" + listed["AcquisitionType"]);
        }

        // The map's documents of an asset are those marked visible on the map.
        [Fact]
        public void MapDocumentsAreThoseMarkedForTheMap()
        {
            long a = NewAsset("FD-VIN-6");
            foreach (var onMap in new[] { true, false })
                Machine("UPLOADASSETDOCUMENT", new { AssetID = a, Name = "fd " + onMap, FileType = "url", Url = "http://example.invalid/", VisibleOnMap = onMap });
            var docs = JArray.Parse(Call<OtherPageTests.SingleAssetPage>("GETASSETMAPATTACHMENTS", new[] { "", a.ToString() }));
            Assert.Equal(new[] { "fd True" }, docs.Select(x => (string)x["Name"]));
        }

        // A kept inspection opens for view (naming its asset) and edit, and reads the work order it is linked to; a saved layout
        // opens by its id; Team Intelligence's inspections and layouts are apart; the inspection page's asset list lists the company's assets.
        [Fact]
        public void InspectionReportsLayoutsAndWorkOrdersOpenByTheirIds()
        {
            long a = NewAsset("FD-VIN-7");
            Insp("UpdateInspectionReport", new { Id = "fd-insp", AssetId = a, Target = 0, Template = new { Id = 5, Name = "fd daily", Pages = new object[0] } });
            Assert.Equal("fd FD-VIN-7", (string)JObject.Parse(Insp("GetInspectionReport", new[] { "0", "fd-insp" }))["Asset"]["DisplayName"]);
            Assert.Equal("fd-insp", (string)JObject.Parse(Insp("GetInspectionReportForEdit", new[] { "0", "fd-insp" }))["Id"]);
            Insp("UpdateInspectionWorkOrder", new[] { "fd-insp", a.ToString(), "4321" });
            var item = JArray.Parse(Insp("GetInspectItems", new[] { "0", "", "", "" })).Single(x => (string)x["Id"] == "fd-insp");
            Assert.Equal(4321, (long)item["WorkOrderId"]);
            Insp("UpdateInspectionReport", new { Id = "fd-team", Target = 1, Template = new { Id = 6, Name = "fd team", Pages = new object[0] } });
            Func<string, string[]> listed = team => JArray.Parse(Insp("GetInspectItems", new[] { team, "", "", "" })).Select(x => (string)x["Id"]).Where(x => x.StartsWith("fd-")).ToArray();
            Assert.Equal(new[] { "fd-team" }, listed("1"));
            Assert.DoesNotContain("fd-team", listed("0"));
            Func<int, string> layout = target => (string)JArray.Parse(Insp("SaveInspectLayout", new { Id = "", Target = target, PageHeaderLeft = "fd " + target }))[0];
            string asset = layout(0), team = layout(1);
            Assert.Equal("fd 0", (string)JObject.Parse(Insp("GetInspectLayout", new[] { "0", asset }))["PageHeaderLeft"]);
            Assert.Equal("null", Insp("GetInspectLayout", new[] { "0", team }));
            Assert.Contains(JArray.Parse(Insp("GetAssetBasicInfoForEdit", "")), x => (long)x["Id"] == a);
        }

        // A requirement deleted is no longer listed; another one's history reads by its id.
        [Fact]
        public void RequirementDeletesAndItsHistoryReadsByItsId()
        {
            Func<string, string, string> req = (m, d) => Call<MaintenancePageTests.RequirementsPage>(m, d);
            foreach (var n in new[] { "fd gone", "fd kept" })
                req("CreateNewRequirment", JsonConvert.SerializeObject(new { Id = -1, Quantity = 1, BeginDate = DateTime.Today, EndDate = DateTime.Today.AddDays(2), Notes = n }));
            Func<JToken[]> mine = () => JArray.Parse(req("GetRequirements", "{\"LatestStartDate\":\"\",\"JobSites\":[],\"Regions\":[],\"UnScheduledOnly\":false}"))
                .Where(x => ((string)x["Notes"])?.StartsWith("fd ") == true).ToArray();
            var ids = mine().ToDictionary(x => (string)x["Notes"], x => (long)x["Id"]);
            req("DeleteRequirment", "{\"Key\":\"" + ids["fd gone"] + "\",\"Value\":\"\"}");
            Assert.Equal(new[] { "fd kept" }, mine().Select(x => (string)x["Notes"]));
            var history = JArray.Parse(req("GetRequirementHistory", JsonConvert.SerializeObject(new[] { "", "", "[" + ids["fd kept"] + "]" })));
            Assert.Equal(new[] { "fd kept" }, history.Select(x => (string)x["Notes"]));
        }

        // No call leaves a blank item in a list: an alert mapping saved as null, a template published that is not kept, a fuel
        // report sent; an id of 0 reads nothing: no device's comments, no rental, no asset's rentals or documents.
        [Fact]
        public void NoCallLeavesABlankItem()
        {
            Func<int> mappings = () => JArray.Parse(Call<MaintenancePageTests.AlertsPage>("GETALERTMAPPINGS", "")).Count;
            Func<int> templates = () => JArray.Parse(Insp("GetTemplates", new[] { "0", "0", "", "", "", "" })).Count;
            Func<int> reports = () => JArray.Parse(Insp("GetFuelReportItems", new[] { "0", "2000-01-01", "2099-01-01" })).Count;
            int[] before = { mappings(), templates(), reports() };
            Call<MaintenancePageTests.AlertsPage>("SAVEALERTMAPPING", "null");
            Insp("PublishTemplate", new[] { "0", "987654" });
            Insp("SendFuelTruckFuelReport", new[] { "0", "987655", "[]" });
            Assert.Equal(before, new[] { mappings(), templates(), reports() });
            string d = (string)JArray.Parse(Machine("SAVEGPSDEVICE", new { Id = -1, SerialNumber = "FD-SN-3", Source = "Calamp" }))[0];
            Machine("ADDDEVICECOMMENT", new[] { "", d, "fd note" });
            long a = NewAsset("FD-VIN-8");
            Machine("SAVERENTAL", "\u00aa" + JsonConvert.SerializeObject(new { RentalID = -1, MachineID = a, AssetID = "FD-R0", RentalDate = DateTime.Today, RentalRate = 10 }));
            Machine("UPLOADASSETDOCUMENT", new { AssetID = a, Name = "fd doc", FileType = "url", Url = "http://example.invalid/", VisibleOnMap = true });
            Assert.DoesNotContain("RentalID", Machine("GETRENTALINFO", "\u00aa0"));
            Assert.All(new[] { Machine("GETDEVICECOMMENTS", new[] { "", "0" }), Machine("SEARCHRENTALSBYASSET", new[] { "", "0" }), Machine("GETATTACHMENTS", "\u00aa0"),
                Call<OtherPageTests.SingleAssetPage>("GETASSETMAPATTACHMENTS", new[] { "", "0" }) }, x => Assert.Equal("[]", x));
        }
    }
}
