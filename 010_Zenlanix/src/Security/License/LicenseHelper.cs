/*
 * Loads a company license either from a binary license file or from a signed XML document. The
 * binary form holds a length-prefixed company ID and name, then a count of license blocks. Each
 * block holds a length-prefixed signature and payload, verified with RSA over SHA-512, and each
 * must carry the same company ID and name as the outer header. The XML form must carry exactly one
 * XML signature that checks against the same key before CompanyID, CompanyName and Module elements
 * are read. LicenseManager reuses ExtractLicenseInfo and DecryptLicenseInfo when importing and
 * reloading stored licenses.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Zenlanix.Security.License
{
    public class LicenseHelper
    {
        public const string INVALIDLICENSE = "Invalid License";
        public const string DIFFERENTCOMPANYIDORNAME = "There are different company ID or Name";
        /// <summary>
        /// RSA public key in the XML form read by FromXmlString; both the per-block data check and
        /// the XML signature check use it.
        /// </summary>
        const string RSA_KEY = "<RSAKeyValue><Modulus>4ANSAqPWjKjIR7CXSoY6qaPqq+y6c6vPU8ZNAL8lHrDr8deeqANd2/xPUPjFDOz02rWyakS4pL5vw5i7EtwZpzLFhV4gAtMKM1ji1+YuaF8N79VJShRmtdlHGMmXmoQJyCH5rNaz9GjFq+XBYjTDfLkU3op1cxdsCNHADxDd9E8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public uint INVALIDLICENSEFILE = 8u;

        #region LoadLicense from Filename, Xml Document, Stream and byte array

        public static CompanyLic LoadLicense(string filename)
        {
            // The file is opened read-only and closed once LoadLicense(Stream) returns; open
            // errors propagate unchanged.
            using (FileStream sr = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return LoadLicense(sr);
            }
        }

        public static CompanyLic LoadLicense(XmlDocument doc)
        {
            // VerifyXml throws CryptographicException when there are zero or several Signature
            // elements; a plain mismatch returns false and becomes FILicenseException here.
            if (VerifyXml(doc) == false)
            {
                throw new FILicenseException("Invalid license document", null);
            }

            return XmlToLicense(doc);
        }

        public static CompanyLic LoadLicense(System.IO.Stream stream)
        {
            //the stream is not expected very large, so, read all bytes directly into a byte array.
            byte[] buffer = new byte[stream.Length];
            // Reads stream.Length bytes from the current position, so the stream must support
            // Length.
            stream.Read(buffer, 0, (int)stream.Length);
            return LoadLicense(buffer);
        }

        /// <summary>
        /// A failure while parsing the outer layout, such as truncated data, is wrapped in
        /// FIException with code 8. One block that fails to verify, or that names a different
        /// company (compared case-sensitively), rejects the whole buffer, so there is never a
        /// partial result.
        /// </summary>
        public static CompanyLic LoadLicense(byte[] buffer)
        {
            byte[] companyid, companyname;
            byte[][] licData;

            try
            {
                ExtractLicenseInfo(buffer, out companyid, out companyname, out licData);
            }
            catch (Exception e)
            {
                throw new FIException(8u, INVALIDLICENSE, e);
            }

            CompanyLic Lic = new CompanyLic();
            Lic.CompanyID = System.Text.Encoding.UTF8.GetString(companyid);
            Lic.CompanyName = System.Text.Encoding.UTF8.GetString(companyname);

            for (int i = 0; i < licData.Length; i++)
            {
                var item = DecryptLicenseInfo( licData[i] );
                if (item == null)
                {
                    throw new FIException(8u, INVALIDLICENSE, null);
                }
                if (string.Compare(Lic.CompanyID, item.CompanyID) != 0 || string.Compare(Lic.CompanyName, item.CompanyName) != 0)
                {
                    throw new FIException(8u, DIFFERENTCOMPANYIDORNAME, null);
                }
                Lic.Licenses.Add(item);
            }
            return Lic;
        }

        #endregion

        /// <summary>
        /// Lengths are little-endian Int32 values read by BinaryReader, each followed by that many
        /// bytes; company ID "AB" would be 02 00 00 00 41 42. ReadInt32 throws EndOfStreamException
        /// at the end of data, while ReadBytes returns fewer bytes than asked. A negative count
        /// throws.
        /// </summary>
        internal static void ExtractLicenseInfo( byte[] data, out byte[] companyid, out byte[] companyname, out byte[][] licdata )
        {
            using (MemoryStream ms = new MemoryStream(data, false))
            {
                using (System.IO.BinaryReader r = new BinaryReader(ms))
                {
                    //read CompanyID
                    int len = r.ReadInt32();
                    companyid = r.ReadBytes(len);
                    //read CompanyName;
                    len = r.ReadInt32();
                    companyname = r.ReadBytes(len);
                    //read License;
                    len = r.ReadInt32();
                    licdata = new byte[len][];
                    for (int i = 0; i < len; i++)
                    {
                        int len1 = r.ReadInt32();
                        licdata[i] = r.ReadBytes(len1);
                    }
                }
            }
        }

        /// <summary>
        /// One block is a length-prefixed signature followed by a length-prefixed license payload.
        /// </summary>
        private static void ExtractSingleLicense( byte[] data, out byte[] signdata, out byte[] licdata)
        {
            using (MemoryStream ms = new MemoryStream(data, false))
            {
                BinaryReader r = new BinaryReader( ms );
                int alllen = r.ReadInt32();
                signdata = r.ReadBytes(alllen);

                alllen = r.ReadInt32();
                licdata = r.ReadBytes(alllen);
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any failure: bad layout, FromBuffer returning null
        /// or throwing, or a signature that does not match. The payload is parsed first, but the
        /// parsed object is handed out only after VerifyData confirms the signature over those
        /// exact payload bytes with SHA-512.
        /// </summary>
        internal static LicenseInfo DecryptLicenseInfo(byte[] buffer)
        {
            try
            {
                byte[] signdata, licdata;
                ExtractSingleLicense(buffer, out signdata, out  licdata);

                var item = LicenseInfo.FromBuffer(licdata);
                if (item == null) return null;

                
                using (var RSA = new RSACryptoServiceProvider())
                {
                    RSA.FromXmlString(RSA_KEY);
                if (RSA.VerifyData(licdata, new SHA512Managed(), signdata))
                    return item;
                else
                    return null;
                }

            }
            catch
            {
                //not a correct license
                return null;
            }
        }

        public static bool VerifyXml(XmlDocument Doc)
        {
            // GetElementsByTagName searches the whole document for elements named Signature, so
            // exactly one must be present anywhere. The result is CheckSignature against RSA_KEY.
            using (var RSA = new RSACryptoServiceProvider())
            {
                RSA.FromXmlString(RSA_KEY);

                // Create a new SignedXml object and pass it
                // the XML document class.
                SignedXml signedXml = new SignedXml(Doc);

                // Find the "Signature" node and create a new
                // XmlNodeList object.
                XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

                // Throw an exception if no signature was found.
                if (nodeList.Count <= 0)
                {
                    throw new CryptographicException("Verification failed: No Signature was found in the document.");
                }

                // Only one signature for the entire XML document
                // is supported.  Throw an exception 
                // if more than one signature was found.
                if (nodeList.Count >= 2)
                {
                    throw new CryptographicException("Verification failed: More that one signature was found for the document.");
                }

                // Load the first <signature> node.  
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                return signedXml.CheckSignature(RSA);
            }
        }

        /// <summary>
        /// CompanyID and CompanyName must be direct children of the root element. Modules are found
        /// with the absolute path root/Modules/Module, so the root must be named root, or Licenses
        /// stays empty. Child names match case-insensitively, unknown children are ignored, and a
        /// repeated child overwrites the earlier value. A malformed ID or ModuleID makes the Guid
        /// constructor throw FormatException. Dates are parsed by Convert.ToDateTime in the current
        /// culture.
        /// </summary>
        private static CompanyLic XmlToLicense( XmlDocument doc )
        {
            CompanyLic cl = new CompanyLic();

            XmlNode node = doc.DocumentElement.SelectSingleNode("CompanyID");
            if (node == null)
            {
                throw new FILicenseException("Invalid license document, there is not a CompanyID", null);
            }
            cl.CompanyID = node.InnerText;

            node = doc.DocumentElement.SelectSingleNode("CompanyName");
            if (node == null)
            {
                throw new FILicenseException("Invalid license document, there is not a CompanyName", null);
            }
            cl.CompanyName = node.InnerText;

            foreach (XmlNode item in doc.SelectNodes("root/Modules/Module"))
            {
                LicenseInfo lic = new LicenseInfo();
                foreach (XmlNode kv in item)
                {
                    if (string.Compare(kv.Name, "ID", true) == 0)
                    {
                        lic.ID = new Guid(kv.InnerText);
                    }
                    else if (string.Compare(kv.Name, "ModuleID", true) == 0)
                    {
                        lic.ModuleID = new Guid(kv.InnerText);
                    }
                    else if (string.Compare(kv.Name, "ModuleName", true) == 0)
                    {
                        lic.ModuleName = kv.InnerText;
                    }
                    else if (string.Compare(kv.Name, "Version", true) == 0)
                    {
                        lic.Version = kv.InnerText;
                    }
                    else if (string.Compare(kv.Name, "StartDate", true) == 0)
                    {
                        lic.StartDate = Convert.ToDateTime(kv.InnerText);
                    }
                    else if (string.Compare(kv.Name, "Expiration", true) == 0)
                    {
                        lic.Expiration = Convert.ToDateTime(kv.InnerText);
                    }
                    else if (string.Compare(kv.Name, "Items", true) == 0)
                    {
                        ParseLicenseItems(kv, lic);
                    }
                }
                cl.Licenses.Add(lic);
            }
            return cl;
        }

        private static void ParseLicenseItems( XmlNode node, LicenseInfo lic )
        {
            // Each Item under Items becomes one property object. Key, Description and Value match
            // case-insensitively, and any that are missing stay at their defaults.
            foreach (XmlNode item in node.SelectNodes("Item"))
            {
                LicenseAddtionalPropertyObj ao = new LicenseAddtionalPropertyObj();
                foreach (XmlNode kv in item.ChildNodes)
                {
                    if (string.Compare(kv.Name, "Key", true) == 0)
                    {
                        ao.Key = kv.InnerText;
                    }
                    else if (string.Compare(kv.Name, "Description", true) == 0)
                    {
                        ao.Description = kv.InnerText;
                    }
                    else if (string.Compare(kv.Name, "Value", true) == 0)
                    {
                        ao.Value = kv.InnerText;
                    }
                }
                lic.AddtionalPropertes.Add(ao);
            }
        }
    }
}
