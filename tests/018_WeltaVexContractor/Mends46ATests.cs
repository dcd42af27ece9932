using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Tests.WeltaVexContractor.B;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Shape;
using WeltaVex.Contractor.Users;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace Tests.WeltaVexContractor
{
    // Mends 46 (group A): cases that fail without the mends of WorkOrderManager, UserManagement and ShapeFileParser.
    [Collection("WeltaVexContractor Fleet")]
    public class Mends46AFleetTests
    {
        public Mends46AFleetTests(A.ContractorFleetFixture fx) { Site018.Join(fx); }

        [Fact]
        public void WorkOrderWithoutDescriptionOrNotesPrints()
        {
            Site018.Host.Store.Put(new AssetDetailInfo2 { ID = 4601, Name = "m46-dozer" });
            long wo = Site018.Client<WorkOrderProvider>().AddNewWorkOrder(Site018.Company, new WorkOrderInfo { AssetID = 4601 }, new long[0]);

            string html = WorkOrderManager.GenerateWorkOrderPrintHtml(null, Site018.Company, wo, "en-us");
            Assert.Contains("m46-dozer", html);
            Assert.Contains(">Notes</td><td></td>", html);
        }

        [Fact]
        public void SalespersonSearchSkipsUsersWithoutAFob()
        {
            // The users of Site018 have no FOB; the filter matches neither their ID nor their name.
            Site018.Host.Store.Put(new Zenlanix.Fleet.Services.User.UserInfo { UID = "U-46", ID = "m46-sales", Name = "Sales 46", FOB = "FOB46", CompanyID = Site018.Company, Active = true, IsUser = true });

            Assert.Equal(new[] { "m46-sales" }, UserManagement.GetSalespersons(null, Site018.Company, "fob46").Select(u => u.ID));
        }
    }

    public class Mends46ATests
    {
        [Fact]
        public void KmlCoordinatesOnSeveralLinesAreReadInAnyCulture()
        {
            string kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document>"
                + "<Placemark><LineString><coordinates>\n\t-100.5,40.25,0\n\t-99.5,41.75,0\n</coordinates></LineString></Placemark>"
                + "<Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>-100,40\r\n-99,40\r\n-99,41\r\n-100,40</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>"
                + "</Document></kml>";
            var culture = Thread.CurrentThread.CurrentCulture;
            var shape = new Shape();
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ShapeFileParser.ParseFromKMLFile(Encoding.UTF8.GetBytes(kml), shape);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            Assert.Equal(new[] { -100.5, 40.25, -99.5, 41.75 }, shape.Polylines.Single().Parts.Single().Points.SelectMany(p => new[] { p.Longitude, p.Latitude }));
            Assert.Equal(4, shape.Polygons.Single().Rings.Single().Points.Count);
        }
    }
}
