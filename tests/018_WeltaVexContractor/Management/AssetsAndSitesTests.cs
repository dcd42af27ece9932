/*
 * Covers the site's asset and job-site helpers: make names, rental status, KML polygon import,
 * harsh-driving search, tracker messages and the map's contractor list. Each test class in the
 * collection calls SiteUsers.Join in its constructor, so the admin, system and other-company users
 * exist before a test runs. The data a test needs is either put straight into the fixture host's
 * store or created through a Fleet client. The site code under test then reads it back.
 */
using System;
using System.Linq;
using System.Text;
using WeltaVex.Contractor.FITracker;
using WeltaVex.Contractor.JobSites;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.OTRConfig;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.OTRConfig;

namespace Tests.WeltaVexContractor.Management
{
    /// <summary>
    /// Every class naming this collection shares the one fixture host, and xUnit runs such classes
    /// one after another, not in parallel.
    /// </summary>
    [Collection("WeltaVexContractor Fleet")]
    public class AssetsAndSitesTests
    {
        /// <summary>
        /// Join returns at once when the host is already set, so a new instance per test does not
        /// add the users again.
        /// </summary>
        public AssetsAndSitesTests(Tests.WeltaVexContractor.Fixture.ContractorFleetFixture fx) { SiteUsers.Join(fx); }

        [Fact]
        public void MakesAreNamedFromTheFleetService()
        {
            var classes = SiteUsers.Client<AssetClassProvider>();
            var make = classes.UpdateOrCreateMake(0, "Komatsu", SiteUsers.Admin);
            // Not cached yet: a miss reloads the names once.
            Assert.Equal("Komatsu", MachineManagement.GetMachineMakeName(make.ID));
            // An unknown make ID yields an empty string, not null or an exception.
            Assert.Equal("", MachineManagement.GetMachineMakeName(-42));
            Assert.Contains(MachineManagement.GetMachineMakes(), m => m.ID == make.ID);
        }

        // Today counts as neither rented out nor returned: ON RENT from the day after renting until the
        // (projected) return, OVERDUE once the projected return has passed unreturned.
        [Theory]
        [InlineData(-10, null, 5, "ON RENT")]
        [InlineData(-10, null, null, "ON RENT")]
        [InlineData(-10, null, -1, "OVERDUE")]
        [InlineData(-10, 0, null, "RETURNED")]
        [InlineData(0, null, 5, "")]
        public void RentalStatus(int rented, int? returned, int? projected, string status)
        {
            DateTime today = DateTime.Now.Date;
            // Offsets are days from today, and a null offset leaves that date unset. For example,
            // (-10, null, -1) rents ten days ago with a projected return yesterday and no return,
            // which gives OVERDUE.
            var r = new MachineRentalInfo { RentalDate = today.AddDays(rented), ReturnDate = returned.HasValue ? today.AddDays(returned.Value) : (DateTime?)null, ProjectReturnDate = projected.HasValue ? today.AddDays(projected.Value) : (DateTime?)null };
            Assert.Equal(status, r.RentalStatus);
        }

        [Fact]
        public void JobsitePolygonsAreImportedFromKml()
        {
            // The ring is closed, since its last point repeats the first, and each tuple is
            // longitude,latitude,altitude in KML's order.
            string kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>-80.1,25.7,0 -80.2,25.7,0 -80.2,25.8,0 -80.1,25.7,0</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></kml>";
            var points = JobSitesManagement.ImportJobsitePolygon("site.KML", Encoding.UTF8.GetBytes(kml));
            Assert.Equal(4, points.Length);
            // The second tuple, -80.2,25.7, comes back as latitude 25.7 and longitude -80.2, so
            // the importer swaps KML's longitude-first order.
            Assert.Equal(new[] { 25.7, -80.2 }, new[] { points[1].Latitude, points[1].Longitude });
            // The same bytes under a .txt name give an empty array, so the file extension picks
            // the parser, and the upper-case .KML above passes that check.
            Assert.Empty(JobSitesManagement.ImportJobsitePolygon("site.txt", Encoding.UTF8.GetBytes(kml)));
        }

        [Fact]
        public void HarshDrivingEventsAreListedAndSearched()
        {
            var t = DateTime.UtcNow.Date;
            // Both events fall on today's UTC date, inside the window of one day either side that
            // is searched below.
            SiteUsers.Host.Store.Put(new HarshDrivingInfo { LogID = 7001, AssetID = 31, Name = "Truck 31", VIN = "1FT31", City = "Tampa", AsofTime = t });
            SiteUsers.Host.Store.Put(new HarshDrivingInfo { LogID = 7002, AssetID = 32, Name = "Truck 32", VIN = "1FT32", City = "Miami", AsofTime = t });
            var all = HarshDrivingManagement.GetHarshDrivingEvents(null, t.AddDays(-1), t.AddDays(1), null, SiteUsers.Sys);
            Assert.Equal(new long[] { 7001, 7002 }, all.Select(e => e.LogID).OrderBy(i => i));
            // The lower-case filter "miami" finds only the event whose city is Miami.
            Assert.Equal(new long[] { 7002 }, HarshDrivingManagement.GetHarshDrivingEvents(null, t.AddDays(-1), t.AddDays(1), "miami", SiteUsers.Sys).Select(e => e.LogID));
        }

        [Fact]
        public void TrackerMessagesArePostedAndRead()
        {
            // PostMessage returns the stored message, whose ID is then looked for among the
            // device's messages.
            var sent = FITrackerManagement.PostMessage(null, "DEV-9", SiteUsers.Admin, "Admin", "Back to the yard", 1);
            Assert.Contains(FITrackerManagement.GetMessages(null, "DEV-9", 0), m => m.ID == sent.ID && m.SenderName == "Admin" && m.MessageType == 1);
        }

        [Fact]
        public void ASiteThatIsNoDealerOffersNoContractorsOnTheMap()
        {
            Assert.Empty(WeltaVex.Contractor.MapView.MapViewer.GetContractors(SiteUsers.Admin));
        }
    }
}
