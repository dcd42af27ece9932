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
    // The work order list's restore offer, new contacts of a work order and survey templates in use, through the work order
    // page (run in-process as PageTests runs its pages), as the Fleet stand-in keeps and reads back what it sends.
    [Collection("WeltaVexContractor Fleet")]
    public class FleetWorkOrderListPageTests
    {
        public FleetWorkOrderListPageTests(ContractorFleetFixture fx) { }

        static string Wo(string sid, string method, string data) => Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;
        static string J(params string[] v) => JsonConvert.SerializeObject(v);

        static string Admin()
        {
            string sid = SignIn("wl-admin", Fleet.UserTypes.Admin);
            Grant("wl-admin", 210, Fleet.Permissions.Write);
            return sid;
        }

        static string NewWorkOrder(string sid, string description) =>
            (string)JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"" + description + "\"}\u00aa[]"))[0];

        // Two new contacts (the page's -1) of a work order read back with ids of their own.
        [Fact]
        public void NewWorkOrderContactsGetIdsOfTheirOwn()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wl-contacts");
            Wo(sid, "SAVEWORKORDERCONTACT", J(wo, "0", "[{\"Id\":-1,\"Name\":\"wl-Ann\"},{\"Id\":-1,\"Name\":\"wl-Bob\"}]"));
            var ids = JArray.Parse(Wo(sid, "GETWORKORDERCONTACTS", wo)).Select(c => (int)c["Id"]).ToList();
            Assert.Equal(2, ids.Distinct().Count());
            Assert.All(ids, id => Assert.True(id > 0));
        }

        // The list offers a deleted work order for restore when the search names its number, and nothing when none matches.
        [Fact]
        public void DeletedWorkOrderIsOfferedForRestoreWhenSearched()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wl-deleted");
            Wo(sid, "DELETEWORKORDER", wo);
            string Offer(string text) => ((string)JToken.Parse(Wo(sid, "GetWorkOrders", "{\"SearchText\":\"" + text + "\"}"))).Split('\u00b5').Last();
            Assert.Equal(wo + "\u00af" + wo, Offer(wo));
            Assert.Equal("", Offer("wl-none"));
        }

        // A template that surveys were made from reads in use, another one not.
        [Fact]
        public void SurveyTemplateWithSurveysIsInUse()
        {
            string sid = Admin(), wo = NewWorkOrder(sid, "wl-survey");
            string used = Wo(sid, "SAVESURVEYTEMPLATE", "{\"Id\":-1,\"Name\":\"wl-used\"}"), unused = Wo(sid, "SAVESURVEYTEMPLATE", "{\"Id\":-1,\"Name\":\"wl-unused\"}");
            Wo(sid, "CREATEWORKORDERSURVEYSBYCONTACTS", J(wo, used, "[{\"Name\":\"wl-Cy\",\"MobilePhone\":\"5550102\"}]"));
            var templates = JArray.Parse(Wo(sid, "GETSURVEYTEMPLATEITEMS", ""));
            Assert.True((bool)templates.Single(t => (string)t["Id"] == used)["InUse"]);
            Assert.False((bool)templates.Single(t => (string)t["Id"] == unused)["InUse"]);
        }
    }
}
