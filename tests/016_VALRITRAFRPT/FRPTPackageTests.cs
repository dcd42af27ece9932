/*
 * Writes an FRPTPackage holding one report to a stream with BinaryFormatter and reads it back. It
 * checks that the password, publisher, creation date, the report's fields and both Reserved lists
 * come through unchanged.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VALRITRA.FRPT;
using Xunit;

namespace Tests.VALRITRAFRPT
{
    public class FRPTPackageTests
    {
        /// <summary>A package is stored and read back by the BinaryFormatter (as the budget import reads it).</summary>
        [Fact]
        public void Package_SurvivesTheBinaryFormat()
        {
            var id = Guid.NewGuid();
            var package = new FRPTPackage { Version = "5.2", Password = "pw" };
            package.Reserved.Add("r0");
            var report = new FRPTReportPackageValue { InnerID = id, ReportName = "Budget 2024", ReportType = 2, DataString = "<budget/>", GroupName = "G" };
            report.Reserved.Add("x");
            package.Reports.Add(report);

            FRPTPackage got;
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, package);
                ms.Position = 0;
                got = (FRPTPackage)new BinaryFormatter().Deserialize(ms);
            }

            Assert.Equal("pw", got.Password);
            // Publisher is never set here, so VALRITRA is the value the package supplies itself,
            // and it survives the round trip.
            Assert.Equal("VALRITRA", got.Publisher);
            // CreateDate is not set either; matching the sent package shows the stored value is
            // kept rather than recomputed on read.
            Assert.Equal(package.CreateDate, got.CreateDate);
            Assert.Equal(new[] { "r0" }, got.Reserved);
            var r = Assert.Single(got.Reports);
            Assert.Equal(id, r.InnerID);
            Assert.Equal("<budget/>", r.DataString);
            Assert.Equal(new[] { "x" }, r.Reserved);
        }
    }
}
