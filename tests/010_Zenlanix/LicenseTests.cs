/*
 * Checks that LicenseHelper and LicenseManager refuse licence data that carries no valid
 * signature, in both binary and XML form. Blob writes the binary layout the tests feed in: a
 * length-prefixed UTF-8 company ID and name, then an entry count, then each entry with its own
 * length prefix. UnsignedEntry builds one entry as a 128-byte signature field followed by a
 * LicenseInfo serialized with ToArray.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Xunit;
using Zenlanix;
using Zenlanix.Security.License;

namespace Tests.Zenlanix010
{
    // Only refusals: nothing here makes or accepts a key.
    public class LicenseTests
    {
        static byte[] Blob(string id, string name, params byte[][] entries)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (var part in new[] { Encoding.UTF8.GetBytes(id), Encoding.UTF8.GetBytes(name) })
            {
                // BinaryWriter writes an int as four little-endian bytes, so every length prefix
                // is exactly 4 bytes long.
                w.Write(part.Length);
                w.Write(part);
            }
            w.Write(entries.Length);
            foreach (var e in entries)
            {
                w.Write(e.Length);
                w.Write(e);
            }
            return ms.ToArray();
        }

        static byte[] UnsignedEntry(string id, string name)
        {
            var lic = new LicenseInfo { CompanyID = id, CompanyName = name, ModuleName = "FIC", Version = "1" };
            byte[] data = lic.ToArray();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(128);
            w.Write(new byte[128]);
            w.Write(data.Length);
            w.Write(data);
            return ms.ToArray();
        }

        [Fact]
        public void BinaryLicensesWithoutValidSignatureAreRefused()
        {
            // Arbitrary bytes fail with error code 8 and the INVALIDLICENSE message.
            var e = Assert.Throws<FIException>(() => LicenseHelper.LoadLicense(new byte[] { 1, 2, 3 }));
            Assert.Equal(8u, e.ErrorCode);
            Assert.Equal(LicenseHelper.INVALIDLICENSE, e.Message);

            // A well-formed blob whose entry signature does not verify is refused with the same
            // message.
            e = Assert.Throws<FIException>(() => LicenseHelper.LoadLicense(Blob("C1", "Co", UnsignedEntry("C1", "Co"))));
            Assert.Equal(LicenseHelper.INVALIDLICENSE, e.Message);

            // A header alone grants no licence.
            var empty = LicenseHelper.LoadLicense(new MemoryStream(Blob("C1", "Co")));
            // The stream overload still reads the company name from the header.
            Assert.Equal("Co", empty.CompanyName);
            Assert.Empty(empty.Licenses);
        }

        [Fact]
        public void XmlLicensesNeedTheProductSignature()
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<root><CompanyID>C1</CompanyID><CompanyName>Co</CompanyName><Modules/></root>");
            // An XML licence without a Signature element throws a CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => LicenseHelper.LoadLicense(doc));

            // A well-formed signature that the product key does not verify.
            const string ds = "http://www.w3.org/2000/09/xmldsig#";
            var sig = new XmlDocument();
            sig.LoadXml("<Signature xmlns='" + ds + "'><SignedInfo><CanonicalizationMethod Algorithm='http://www.w3.org/TR/2001/REC-xml-c14n-20010315'/>" +
                "<SignatureMethod Algorithm='" + ds + "rsa-sha1'/><Reference URI=''><Transforms><Transform Algorithm='" + ds + "enveloped-signature'/></Transforms>" +
                "<DigestMethod Algorithm='" + ds + "sha1'/><DigestValue>" + Convert.ToBase64String(new byte[20]) + "</DigestValue></Reference></SignedInfo>" +
                "<SignatureValue>" + Convert.ToBase64String(new byte[128]) + "</SignatureValue></Signature>");
            doc.DocumentElement.AppendChild(doc.ImportNode(sig.DocumentElement, true));
            // VerifyXml returns false for this signature instead of throwing, while LoadLicense
            // turns the same failure into FILicenseException.
            Assert.False(LicenseHelper.VerifyXml(doc));
            Assert.Throws<FILicenseException>(() => LicenseHelper.LoadLicense(doc));
        }

        [Fact]
        public void ManagerWithoutDatabaseHoldsNoLicenses()
        {
            // A string that is not a connection string gives an empty licence state instead of an
            // exception. Importing afterwards then fails with code 8.
            var mgr = new LicenseManager("not a connection string");
            Assert.Equal(string.Empty, mgr.LicenseInfo.CompanyID);
            Assert.Empty(mgr.LicenseInfo.Licenses);
            var e = Assert.Throws<FIException>(() => mgr.ImportLicense(new byte[] { 9 }));
            Assert.Equal(8u, e.ErrorCode);
        }
    }
}
