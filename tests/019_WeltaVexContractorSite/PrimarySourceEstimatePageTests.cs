/*
 * Checks which source becomes primary after a data-source change, and that estimates with no
 * response phone are still listed. Each test makes its own asset or work order (Id -1), reads the
 * new id from the answer and uses it in later calls.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // A primary data source chosen by its type, and a work order's estimates with no response yet, through the pages
    // (run in-process as PageTests runs them) on the Fleet stand-in.
    [Collection("WeltaVexContractor Fleet")]
    public class PrimarySourceEstimatePageTests
    {
        public PrimarySourceEstimatePageTests(ContractorFleetFixture fx) { }

        /// <summary>
        /// One session for the whole class, signed in as SuperAdmin through the statically imported
        /// SignIn the first time the type is used.
        /// </summary>
        static readonly string Sid = SignIn("pe-admin", Fleet.UserTypes.SuperAdmin);

        /// <summary>
        /// Strings go to ClientData as they are and any other value as JSON; only the response body
        /// is kept.
        /// </summary>
        static string Machine(string method, object data) => Run<OtherPageTests.MachineDevicePage>(p => p.Load(), Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;

        // Type 1 chooses the engine hours' primary source and type 2 the location's, not the odometer's.
        [Fact]
        public void PrimaryDataSourceChangesTheSourceOfItsType()
        {
            long a = (long)JObject.Parse(Run<AssetsPage>(p => p.Load(), Sid, "MethodName=SaveMachine", "ClientData", JsonConvert.SerializeObject(new { ID = -1, Name = "pe asset", VIN = "PE-VIN-1", MakeYear = 2019, AquisitionType = "Rental" })).body)["array"][0];
            DateTime day = DateTime.UtcNow.Date.AddDays(-3);
            // A Calamp reading of 50 hours, then a manual one of 60 a day later, gives the asset
            // two engine-hour sources.
            Machine("SAVEADJUSTENGINEHOURS", new { AssetID = a, DataSource = "Calamp", EngineHours = 50, EngineHoursDate = day, OffsetMinute = 0 });
            Machine("ADDMANUALLYINPUTENGINEHOURS", new { AssetID = a, EngineHours = 60, EngineHoursDate = day.AddDays(1), OffsetMinute = 0 });
            Func<string> hours = () => (string)JArray.Parse(Machine("GETASSETCURRENTENGINEHOURS", "\u00aa" + a)).Single(o => (bool)o["IsPrimary"])["DataSource"];
            Func<string> calampLocation = () => Run<OtherPageTests.SingleAssetPage>(p => p.Load(), Sid, "MethodName=ISCALAMPPRIMARYLOCATION", "ClientData", "\u00aa" + a).body;
            // Before any change the manual reading is primary and the location answer is the JSON
            // string "0".
            Assert.Equal("Manual|\"0\"", hours() + "|" + calampLocation());
            Machine("CHANGEPRIMARYDATASOURCE", new { Type = 1, AssetID = a, DataSource = "Calamp" });
            Machine("CHANGEPRIMARYDATASOURCE", new { Type = 2, AssetID = a, DataSource = "Calamp" });
            Assert.Equal("Calamp|\"1\"", hours() + "|" + calampLocation());
        }

        // An estimate saved with no response phone (none given yet) is listed with its work order's others.
        [Fact]
        public void EstimatesAreListedBeforeTheCustomerResponds()
        {
            // ClientData is the work order JSON and an empty list joined by ª; the new id is the
            // first element of the answer.
            string wo = (string)JArray.Parse(Run<WorkOrderPage>(p => p.Load(), Sid, "MethodName=SaveWorkOrder", "ClientData", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"pe-estimate\"}\u00aa[]").body)[0];
            Func<string, string> save = e => Run<WorkOrderPage>(p => p.Load(), Sid, "MethodName=SAVEWORKORDERESTIMATE", "ClientData", e).body;
            // One estimate leaves ResponsePhone out and one sends it as null.
            save("{\"Id\":-1,\"WorkOrderId\":" + wo + "}");
            save("{\"Id\":-1,\"WorkOrderId\":" + wo + ",\"ResponsePhone\":null}");
            var estimates = JObject.Parse(Run<WorkOrderPage>(p => p.Load(), Sid, "MethodName=GETWORKORDERESTIMATES", "ClientData", wo).body)["Estimates"];
            // The fresh work order holds only these two, so exactly two empty strings are
            // expected.
            Assert.Equal(new[] { "", "" }, estimates.Select(e => (string)e["ResponsePhoneStr"]));
        }
    }
}
