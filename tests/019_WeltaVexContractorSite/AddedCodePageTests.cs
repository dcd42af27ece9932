using System.Linq;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.JobSite;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // What the pages hand to the Fleet service clients added since the first commit, read back through
    // the Fleet stand-in (run in-process as PageTests runs its pages): a work order's segments, phone
    // numbers checked for texts, a shape's file, a requirement's job site.
    [Collection("WeltaVexContractor Fleet")]
    public class AddedCodePageTests
    {
        public AddedCodePageTests(ContractorFleetFixture fx) { }

        static string Wo(string sid, string method, string data) => Run<WorkOrderPage>(p => p.Load(), sid, "MethodName=" + method, "ClientData", data).body;

        // A segment saved on a work order is listed for that work order only, and its edit reads back.
        [Fact]
        public void SegmentsAreListedForTheirWorkOrder()
        {
            string sid = SignIn("ac-wo", Fleet.UserTypes.Admin);
            Grant("ac-wo", 210, Fleet.Permissions.Write);
            string[] wo = new[] { "ac-pump", "ac-hose" }.Select(d => (string)JArray.Parse(Wo(sid, "SaveWorkOrder", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"" + d + "\"}\u00aa[]"))[0]).ToArray();
            string seg = Wo(sid, "SaveSegment", "{\"SegmentID\":-1,\"WorkOrderID\":" + wo[0] + ",\"JobsiteID\":31,\"Description\":\"ac-seal\"}");
            Wo(sid, "SaveSegment", "{\"SegmentID\":" + seg + ",\"WorkOrderID\":" + wo[0] + ",\"JobsiteID\":31,\"Description\":\"ac-seal and gasket\"}");
            var listed = JObject.Parse(Wo(sid, "GetSegments", wo[0]))["Segments"].Single();
            Assert.Equal(new[] { seg, wo[0], "31", "ac-seal and gasket" }, new[] { "SegmentID", "WorkOrderID", "JobsiteID", "Description" }.Select(k => (string)listed[k]));
            Assert.Empty(JObject.Parse(Wo(sid, "GetSegments", wo[1]))["Segments"]);
        }

        // VALIDATEPHONES sends the numbers as one list: the stand-in answers (none it refuses), not a call of one argument per number.
        [Fact]
        public void PhonesAreValidatedAsOneList()
        {
            Assert.Equal("[]", Wo(SignIn("ac-wo", Fleet.UserTypes.Admin), "VALIDATEPHONES", "[\"555-0100\",\"555-0101\"]"));
        }

        // A KML shape imported (as the map's ImportShape hands it to the Fleet, with its file's name) is listed
        // with that name, and picked from the list by it, draws its outline.
        [Fact]
        public void KmlShapePickedFromTheListDrawsItsOutline()
        {
            string sid = SignIn("ac-map", Fleet.UserTypes.Admin);
            const string kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>-80.1,25.7,0 -80.2,25.7,0 -80.2,25.8,0 -80.1,25.7,0</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></kml>";
            FleetServiceClientHelper.CreateClient<ShapeFileProvider>(ContractorFleetFixture.Company, sid).ImportShape(ContractorFleetFixture.Company, "ac-pit", "", "ac-map", "ac-pit.kml", System.Text.Encoding.UTF8.GetBytes(kml));
            var shape = JArray.Parse(Run<FleetUserPageTests.MapViewPage>(p => p.Load(), sid, "MethodName=GetShapeFileInfos", "ClientData", "{\"Key\":\"\",\"Value\":\"ac-pit\"}").body).Single();
            Assert.Equal("ac-pit.kml", (string)shape["FileName"]);
            var drawn = JObject.Parse(Run<FleetUserPageTests.MapViewPage>(p => p.Load(), sid, "MethodName=GetShapeData", "ClientData", new JObject { ["Value"] = shape["ID"], ["Tag1"] = shape["FileName"] }.ToString()).body);
            Assert.Equal(new[] { -80.1, -80.2, -80.2, -80.1 }, drawn["Polygons"].Single()["Points"].Select(p => (double)p["Longitude"]));
        }

        // Requirements made for two job sites are each listed when filtering by its site.
        [Fact]
        public void RequirementsAreFilteredByTheirJobSite()
        {
            string sid = SignIn("ac-req", Fleet.UserTypes.Admin);
            System.Func<string, string, string> req = (m, d) => Run<RequirementsPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", d).body;
            var ids = JArray.Parse(req("CreateNewRequirments", "[{\"JobSiteID\":3101,\"AssetTypeName\":\"ac-loader\",\"Quantity\":1},{\"JobSiteID\":3102,\"AssetTypeName\":\"ac-grader\",\"Quantity\":1}]"));
            foreach (var site in new[] { 3101, 3102 })
            {
                var listed = JArray.Parse(req("GetRequirements", "{\"JobSites\":[" + site + "]}")).Single();
                Assert.Equal(new[] { (long)ids[site - 3101], site }, new[] { (long)listed["Id"], (long)listed["JobSiteID"] });
            }
        }
    }
}
