using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlanix.Security.License;
using Zenlanix.ServiceModel;

namespace Tests.ZenlanixCore
{
    /// <summary>Parsing and refusal rules only; no usable licence is ever built here.</summary>
    public class LicenseParsingTests
    {
        [Fact]
        public void LicenseData_XmlRoundTrip_AndExpiryRules()
        {
            var d = new LicenseData { StartDate = new DateTime(2000, 1, 1), ExpireDate = new DateTime(2000, 6, 30), GracePeriod = 10, MaxUserNumber = 3 };
            d.Items.Add(new LicenseItem { Key = "Module", Name = "n", Value = "v", Description = null });

            var r = new LicenseData();
            r.FromXmlString(d.ToString());
            Assert.Equal(new object[] { new DateTime(2000, 1, 1), new DateTime(2000, 6, 30), 10, 3 }, new object[] { r.StartDate, r.ExpireDate, r.GracePeriod, r.MaxUserNumber });
            Assert.Equal("v", r["MODULE"].Value);        // lookup ignores case
            Assert.Equal("", r["module"].Description);   // null text comes back empty
            Assert.Null(r["other"]);
            Assert.True(r.Expired);
            Assert.True(r.ExpiredWithGracePeriod);
            Assert.Equal(new DateTime(2000, 7, 10), r.ExpireDateWithGracePeriod);

            // expired yesterday: refused without grace, still inside a grace period of 1 day
            var y = new LicenseData { ExpireDate = DateTime.Today.AddDays(-1), GracePeriod = 1 };
            Assert.True(y.Expired);
            Assert.False(y.ExpiredWithGracePeriod);
            y.GracePeriod = 0;   // no grace falls back to the plain expiry
            Assert.True(y.ExpiredWithGracePeriod);
            Assert.Equal(y.ExpireDate, y.ExpireDateWithGracePeriod);
            Assert.False(new LicenseData { ExpireDate = DateTime.Today }.Expired);   // valid through its last day
        }

        [Fact]
        public void LicenseFiles_GarbageIsRefused_BadEntriesDropped()
        {
            Assert.Null(CompanyLic.FromBuffer(null));
            Assert.Null(CompanyLic.FromBuffer(new byte[] { 1, 2, 3 }));
            Assert.Null(LicenseInfo.FromBuffer(new byte[] { 0, 0, 0, 0, 5, (byte)'x' }));
            Assert.Null(LicenseInfo.FromBuffer(new byte[0]));

            // a company file whose only licence entry cannot be parsed keeps the company, drops the entry
            var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write("C1"); bw.Write("Company");
                bw.Write(1);
                bw.Write(4); bw.Write(new byte[] { 9, 9, 9, 9 });
            }
            var lic = CompanyLic.FromBuffer(ms.ToArray());
            Assert.Equal("C1", lic.CompanyID);
            Assert.Empty(lic.Licenses);
            Assert.False(lic.Exists(Guid.Empty));
            Assert.Null(lic.GetLicense(Guid.Empty));
        }
    }
}
