/*
 * Holds two groups of tests. One uses the shared Fleet fixture to print a work order that has no
 * description or notes and to search salespersons by FOB. The other needs no fixture and parses
 * KML coordinates while the thread uses a culture with a comma decimal separator.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Tests.WeltaVexContractor.Management;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Shape;
using WeltaVex.Contractor.Users;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace Tests.WeltaVexContractor
{
    // WorkOrderManager's print of a work order and UserManagement's salesperson search, on the Fleet server stand-in.
    [Collection("WeltaVexContractor Fleet")]
    public class WorkOrderPrintAndSalespersonTests
    {
        public WorkOrderPrintAndSalespersonTests(Fixture.ContractorFleetFixture fx) { SiteUsers.Join(fx); }

        [Fact]
        public void WorkOrderWithoutDescriptionOrNotesPrints()
        {
            // The asset is put first, so that its name can appear in the print.
            SiteUsers.Host.Store.Put(new AssetDetailInfo2 { ID = 4601, Name = "notes-dozer" });
            // The work order carries only an asset ID, with no description or notes set.
            long wo = SiteUsers.Client<WorkOrderProvider>().AddNewWorkOrder(SiteUsers.Company, new WorkOrderInfo { AssetID = 4601 }, new long[0]);

            string html = WorkOrderManager.GenerateWorkOrderPrintHtml(null, SiteUsers.Company, wo, "en-us");
            Assert.Contains("notes-dozer", html);
            // The Notes row is still printed, with an empty cell.
            Assert.Contains(">Notes</td><td></td>", html);
        }

        [Fact]
        public void SalespersonSearchSkipsUsersWithoutAFob()
        {
            // The users SiteUsers puts in have no FOB; the filter matches neither their ID nor their name.
            SiteUsers.Host.Store.Put(new Zenlanix.Fleet.Services.User.UserInfo { UID = "U-FOB", ID = "fob-sales", Name = "Fob Sales", FOB = "FOBSALES", CompanyID = SiteUsers.Company, Active = true, IsUser = true });

            // The lower-case filter fobsales matches the FOB FOBSALES, so the match ignores case.
            Assert.Equal(new[] { "fob-sales" }, UserManagement.GetSalespersons(null, SiteUsers.Company, "fobsales").Select(u => u.ID));
        }
    }

    // ShapeFileParser reading KML coordinates.
    public class KmlCoordinatesTests
    {
        [Fact]
        public void KmlCoordinatesOnSeveralLinesAreReadInAnyCulture()
        {
            string kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document>"
                + "<Placemark><LineString><coordinates>\n\t-100.5,40.25,0\n\t-99.5,41.75,0\n</coordinates></LineString></Placemark>"
                + "<Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>-100,40\r\n-99,40\r\n-99,41\r\n-100,40</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>"
                + "</Document></kml>";
            // The culture is saved and restored in finally, so the German setting does not carry
            // over to later code on this thread.
            var culture = Thread.CurrentThread.CurrentCulture;
            var shape = new Shape();
            try
            {
                // de-DE writes a comma as its decimal separator, so the expected values below hold
                // only if parsing -100.5 does not depend on the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ShapeFileParser.ParseFromKMLFile(Encoding.UTF8.GetBytes(kml), shape);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // Each line-separated tuple is read as longitude then latitude, whether the lines end
            // in \n with tabs or in \r\n.
            Assert.Equal(new[] { -100.5, 40.25, -99.5, 41.75 }, shape.Polylines.Single().Parts.Single().Points.SelectMany(p => new[] { p.Longitude, p.Latitude }));
            // The polygon's ring keeps all four points, the closing one included.
            Assert.Equal(4, shape.Polygons.Single().Rings.Single().Points.Count);
        }
    }
}
