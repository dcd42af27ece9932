using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using FleetStub;
using Tests.WeltaVexContractor.Management;
using WeltaVex.Contractor;
using WeltaVex.Contractor.OTRConfig;
using Xunit;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Inspection.Package;

namespace Tests.WeltaVexContractor.Managers
{
    // 018's managers that call the Fleet server (its stand-in, shared through ContractorFleetFixture).
    // Contacts (src/Contact), security limits (src/Security) and the ATTACHES rows of AttachmentsManagement
    // are SQL Server only and have no test here; the harsh-driving list and MapViewer.GetContractors (a site
    // that is no dealer) are in Management.AssetsAndSitesTests.
    [Collection("WeltaVexContractor Fleet")]
    public class ManagersTests
    {
        public ManagersTests(Fixture.ContractorFleetFixture fx) { SiteUsers.Join(fx); }

        // A package as the Fleet service keeps it: its list item and its file.
        public class PackageFile : InspectPackageItem { public byte[] Content { get; set; } }

        [Fact]
        public void InspectionPackagesAreDownloadedUnderTheirNames()
        {
            foreach (var n in new[] { "Daily", "Weekly" })
            {
                var file = new InspectPackage { PackageId = "PKG-" + n, PackageName = n + " walkaround", Notes = n }.ToString();
                SiteUsers.Host.Store.Put(new PackageFile { PackageId = "PKG-" + n, PackageName = n + " walkaround", Content = Encoding.UTF8.GetBytes(file) });
            }
            string name;
            var buf = InspectionManager.GetInspectionPackage(null, SiteUsers.Company, "PKG-Weekly", out name);
            Assert.Equal("Weekly walkaround.ins", name);
            Assert.Equal("Weekly", InspectPackage.FromBuffer(buf).Notes);
            InspectionManager.GetInspectionPackage(null, SiteUsers.Company, "PKG-Daily", out name);
            Assert.Equal("Daily walkaround.ins", name);
        }

        // An attachment as the Fleet service keeps it: its item and the file it hands out (_GetAttachmentData),
        // a packed record of the file name and the bytes.
        public class StoredAttachment : AttachmentItem { public byte[] Data { get; set; } }

        static long PutAttachment(long id, string file, byte[] bytes)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.UTF8)) { w.Write(file); w.Write(bytes.Length); w.Write(bytes); }
            SiteUsers.Host.Store.Put(new StoredAttachment { ID = id, FileName = file, Source = AttachmentType.WorkOrder, SourceID = "WO-1", Data = ms.ToArray() });
            return id;
        }

        [Fact]
        public void AttachmentsAreDownloadedUntilDeleted()
        {
            long a1 = PutAttachment(8101, "oil.jpg", new byte[] { 1, 2, 3 }), a2 = PutAttachment(8102, "filter.pdf", new byte[] { 9, 8 });
            var t = AttachmentsManagement.GetAttachment(null, null, a1);   // no company: the site's own
            Assert.Equal(new object[] { "oil.jpg", new byte[] { 1, 2, 3 } }, new object[] { t.Item1, t.Item2 });
            Assert.Equal("filter.pdf", AttachmentsManagement.GetAttachment(null, SiteUsers.Company, a2).Item1);

            SiteUsers.Client<AttachmentProvider>().DeleteAttachment(SiteUsers.Company, a1);
            Assert.Null(AttachmentsManagement.GetAttachment(null, null, a1));
            Assert.NotNull(AttachmentsManagement.GetAttachment(null, null, a2));
        }

        // The page sends an event's current state: one not excluded is excluded, an excluded one included again.
        // The stand-in keeps such a call as a value that its event list would then show, and does not set the
        // events' Excluded flag; so the calls go to a Fleet server of their own and are checked as made.
        [Fact]
        public void HarshDrivingEventsAreExcludedOrIncludedByTheirCurrentState()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var settings = new FleetSettings();
            settings.Urls.Add("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/fleet/");
            probe.Stop();
            var addresses = typeof(FleetServiceClientHelper).GetField("FleetAssetServiceAddresses", BindingFlags.NonPublic | BindingFlags.Static);
            var shared = addresses.GetValue(null);
            var calls = new List<string>();
            using (var own = new FleetServerHost(settings) { Log = l => { lock (calls) calls.Add(l.Substring(l.LastIndexOf('.') + 1)); } })
            {
                own.Start();
                addresses.SetValue(null, own.Urls);
                try
                {
                    HarshDrivingManagement.ExcludedHarshDrivingEvents(null, new HarshDrivintClient { LogID = 7101, AssetID = 41, Excluded = false, Notes = "sensor fault" }, SiteUsers.Sys);
                    HarshDrivingManagement.ExcludedHarshDrivingEvents(null, new HarshDrivintClient { LogID = 7101, AssetID = 41, Excluded = true }, SiteUsers.Sys);
                }
                finally { addresses.SetValue(null, shared); }
            }
            Assert.Equal(new[] { "ExcludedHarshDrivingEvents: ok", "IncludedHarshDrivingEvents: ok" }, calls);
        }
    }
}
