/*
 * Manages virtual data connections: listing them, exporting chosen ones into an encrypted binary
 * package and reading such packages back for preview or import. Export turns the VirtualDC list
 * into a table, lets ExportVirtualDC build a DataSet, writes two length-prefixed compressed blocks
 * (package info XML, then DataSet XML with schema), AES-encrypts them and prefixes a marker,
 * version and lengths. The bytes go into CacheDCPackage under a new package ID, which is all the
 * caller gets back. GetUnpackageDCObject undoes each layer in reverse, checking lengths, and both
 * import and preview then compare the supplied password.
 */
using Zenlanix;
using Zenlanix.Data;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.Manager;
using FI.FIC.Models.Package;
using VALRITRA.FI.UrlGenerator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace FI.FIC.Models
{
    public class VirtualDataConnectionManager: ManagerBase
    {
        /// <summary>
        /// Both values are Base64-decoded on every encrypt and decrypt call, so export and import
        /// must use the same pair for a package to be readable.
        /// </summary>
        private const string AES_Key = "AES_KEY_BASE64_PLACEHOLDER";
        private const string AES_IV = "AES_IV_BASE64_PLACEHOLDER";
        /// <summary>
        /// Format version written into every package; GetUnpackageDCObject rejects any package
        /// whose version is higher.
        /// </summary>
        private const int VER = 0;

        /// <summary>
        /// 获取发布者公司标识。如果系统参数中未设置发布者，返回授权的公司标识
        /// </summary>
        public string GetCustomerPublisher()
        {
            object result = FICDbAccess.GetRC1BySQL("select ParamValue from SystemParams where ParamCode='Publisher'");
            // A null or whitespace Publisher value falls back to the licensed company ID.
            if (result != null && !string.IsNullOrWhiteSpace(result.ToString()))
                return result.ToString();
            return FICLicense.CompanyID;

        }

        /// <summary>
        /// 获取虚拟数据连接
        /// </summary>
        /// <returns></returns>
        public DataTable GetExistsVirtualDataConnections()
        {
            try
            {
                // The inner join leaves out virtual connections whose DataConntionIID has no
                // matching DataConnection row; rows are sorted by virtual name.
                string sql = @"select v.[IID],v.[VirtualDCName],v.[DataConntionIID], c.[Description], c.ConnectionType from VirtualDC v inner join DataConnection c on v.DataConntionIID=c.IID order by v.VirtualDCName";
                DataTable dt = FICDbAccess.GetDataTableBySQL(sql);

                return dt;
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), 1694660630u, ex);
            }
        }
        
        /// <summary>
        /// 导出虚拟数据连接
        /// </summary>
        /// <param name="list">虚拟数据连接列表</param>
        /// <param name="package">包信息</param>
        /// <returns></returns>
        public string ExportVirtualDataConnection(FI.FIC.Contracts.DataObjects.BaseObject.VirtualDC[] list, FI.FIC.Contracts.DataObjects.BaseObject.PackageInfo package)
        {
            try
            {
                using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
                {
                    // Converts the caller's VirtualDC objects into the five-column table that
                    // GetExportData consumes along with the transaction.
                    DataTable source = this.GetDataTable(list);
                    
                    MakePackage internalPackage = new MakePackage();
                    package.IID = Guid.NewGuid().ToString();
                    package.PackageID = package.IID;
                    // Unset times (DateTime.MinValue) default to now; IID and PackageID were both
                    // just set to the same new GUID, which also becomes the cache key.
                    if (package.CreateTime.Equals(DateTime.MinValue))
                    {
                        package.CreateTime = DateTime.Now;
                    }
                    if (package.ImportTime.Equals(DateTime.MinValue))
                    {
                        package.ImportTime = DateTime.Now;
                    }

                    ExportPackageInfo objPackage = new ExportPackageInfo();
                    // Copies the PackageInfo fields onto ExportPackageInfo, whose ToXml produces
                    // the header block written below.
                    ObjectAssistance.ShadowClone(package, objPackage);

                    objPackage.PackageData = ExportVirtualDC.GetExportData(source, tran);

                    // A null logo is replaced by an empty array before serialization.
                    if (objPackage.LogoImage == null) objPackage.LogoImage = new byte[0];
                    objPackage.PackageDirection = EMPackageDirection.Output;
                    objPackage.PackageType = EMPackageType.OutputByVirtualDC;
                    // The password is stored encrypted; ValidateThePackage later decrypts it with
                    // MakePackage.Decrypt and compares plain text.
                    objPackage.PassWord = internalPackage.Encrypt(objPackage.PassWord);
                                        
                    byte[] storageData;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // WriteSchema keeps column types in the XML, so ReadXml with ReadSchema
                        // can rebuild the same tables on import.
                        objPackage.PackageData.WriteXml(ms, XmlWriteMode.WriteSchema);
                        storageData = ms.ToArray();
                    }

                    using (MemoryStream ms = new MemoryStream())
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        byte[] inputBuffer;
                        XDocument xd = objPackage.ToXml();
                        using (MemoryStream buffer = new MemoryStream())
                        {
                            xd.Save(buffer);
                            inputBuffer = buffer.ToArray();
                        }

                        // Each block is stored as original length, compressed length, then
                        // compressed bytes; the reader decompresses and rejects the block if the
                        // result length differs.
                        writer.Write(inputBuffer.Length);
                        
                        byte[] compressed = Zenlanix.Security.SecurityHelper.Compress(inputBuffer);

                        writer.Write(compressed.Length);
                        writer.Write(compressed);

                        // The second block is the DataSet XML; the reader only reads it when data
                        // is requested.
                        writer.Write(storageData.Length);
                        compressed = Zenlanix.Security.SecurityHelper.Compress(storageData);

                        writer.Write(compressed.Length);
                        writer.Write(compressed);
                        writer.Flush();

                        storageData = ms.ToArray();
                    }

                    using (MemoryStream ms = new MemoryStream())
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        // Outer layout: four marker bytes, Int32 version, Int32 plaintext length,
                        // Int32 ciphertext length, then the ciphertext.
                        writer.Write(new byte[] { 67, 80, 75, 71 });        //CPKG
                        writer.Write(VER);                  //we currently only have one version
                        // The plaintext length is written before encryption so the reader can
                        // verify the decrypted size.
                        writer.Write(storageData.Length);
                        storageData = Zenlanix.Security.SecurityHelper.AesEncrypt(storageData, Convert.FromBase64String(AES_Key), Convert.FromBase64String(AES_IV));
                        writer.Write(storageData.Length);
                        writer.Write(storageData);
                        writer.Flush();

                        storageData = ms.ToArray();
                    }

                    PackageManager pm = new PackageManager();
                    pm.SaveExportDCPackageInfo(objPackage);
                    // Dictionary.Add throws if the key already exists; the key here is a freshly
                    // generated GUID.
                    CacheDCPackage.dcPackageData.Add(package.IID, storageData);
                }

                // Callers get only the package ID and must fetch the bytes from
                // CacheDCPackage.dcPackageData under that key.
                return package.IID;
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), 1694660627u, ex);
            }
        }

        /// <summary>
        /// Full import: unpack with data, give the package a new IID and Input direction, check the
        /// password, then hand the DataSet to ExportVirtualDC.Import and return its strings as an
        /// array.
        /// </summary>
        public string[] ImportDCPackage(byte[] fileData, string password, string languageCode)
        {
            try
            {
                ExportPackageInfo ep = this.GetUnpackageDCObject(fileData, true);

                // The ID read from the file is replaced, so the imported package does not carry
                // the exporter's ID.
                ep.IID = Guid.NewGuid().ToString();
                ep.PackageDirection = EMPackageDirection.Input;

                // Runs after unpacking because the encrypted password to compare is stored inside
                // the package header.
                this.ValidateThePackage(ep,password, languageCode);

                return this.ImportVirtualDCPackage(ep.PackageData, ep).ToArray();
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), 1694660632u, ex);
            }
        }

        public List<string> ImportVirtualDCPackage(DataSet dataSet, PackageInfo package)
        {
            return ExportVirtualDC.Import(dataSet, package);
        }
        /// <summary>
        /// Returns true or throws; there is no false result. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private bool ValidateThePackage(PackageInfo package, string password, string languageCode)
        {
            MakePackage internalPackage = new MakePackage();
            
            if (password != internalPackage.Decrypt(package.PassWord))
            {
                throw new FIException(1694660655u, ResManager.GetLanguage(languageCode, "VALRITRA_EXCEPTION_E0X6502782F"), null);
            }

            return true;
        }

        public object GetPackageData(byte[] data, string password, string languageCode)
        {
            try
            {
                // Unpacks with data and checks the password, then returns the two tables a preview
                // needs.
                ExportPackageInfo ep = this.GetUnpackageDCObject(data, true);
                this.ValidateThePackage(ep, password, languageCode);
                DataTable vdcTable = null;
                DataTable dcTable = null;

                // Either table stays null when the package has no table of that name.
                int index = ep.PackageData.Tables.IndexOf("VirtualRelative");
                if (index >= 0)
                    vdcTable = ep.PackageData.Tables[index];
                index = ep.PackageData.Tables.IndexOf("DataConnection");
                if (index >= 0)
                    dcTable = ep.PackageData.Tables[index];

                // The result is an anonymous type, so callers holding it as object must reach
                // VDCTable and DCTable through reflection or dynamic binding.
                return new { VDCTable = vdcTable, DCTable = dcTable };
            }
            catch (Exception ex)
            {
                // The wrong-password error from ValidateThePackage is rethrown as-is so its code
                // and message survive; everything else is wrapped with a generic code.
                if (ex is FIException && ((FIException)ex).ErrorCode == 1694660655u)
                    throw;
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), 1694660616u, ex);
            }
        }
        
        /// <summary>
        /// Reverses ExportVirtualDataConnection: the outer layer checks marker, version and lengths
        /// and decrypts, then the inner layer decompresses the header XML and, only when withData
        /// is true, the DataSet block.
        /// </summary>
        public ExportPackageInfo GetUnpackageDCObject(byte[] packageaStream, bool withData = false)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(packageaStream)))
                {
                    byte[] fileFlag = new byte[4];
                    reader.Read(fileFlag, 0, 4);

                    // The four bytes must match the marker written on export.
                    if (fileFlag[0] != 67 || fileFlag[1] != 80 || fileFlag[2] != 75 || fileFlag[3] != 71)
                    {
                        throw new FormatException("This is not a G5 formatted package.");
                    }

                    // Versions up to VER are accepted; only a higher version is refused.
                    if (reader.ReadInt32() > VER)
                    {
                        throw new ArgumentOutOfRangeException("ver", "The version of the package is too high.");
                    }

                    int len = reader.ReadInt32();
                    int streamLen = reader.ReadInt32();
                    // The declared ciphertext length must fit in the bytes left, so a corrupt
                    // length is rejected before the buffer is allocated. Example: a 100-byte file
                    // has 16 header bytes, so streamLen may be at most 84.
                    if (streamLen < 0 || streamLen > reader.BaseStream.Length - reader.BaseStream.Position)
                    {
                        throw new FormatException("The package is broken.");
                    }
                    byte[] streamBytes = new byte[streamLen];
                    reader.Read(streamBytes, 0, streamLen);
                    // The decrypted bytes replace packageaStream and must match the plaintext
                    // length recorded at export.
                    packageaStream = Zenlanix.Security.SecurityHelper.AesDecrypt(streamBytes, Convert.FromBase64String(AES_Key), Convert.FromBase64String(AES_IV));

                    if (packageaStream.Length != len)
                    {
                        throw new FormatException("The package is broken.");
                    }
                }

                using (BinaryReader reader = new BinaryReader(new MemoryStream(packageaStream)))
                {
                    //read file structure
                    int decompressedLen = reader.ReadInt32();
                    // Inner block: original length, then compressed length, checked against the
                    // remaining bytes the same way.
                    int compressedLen = reader.ReadInt32();
                    if (compressedLen < 0 || compressedLen > reader.BaseStream.Length - reader.BaseStream.Position)
                    {
                        throw new FormatException("The package structure is broken.");
                    }
                    byte[] streamBytes = new byte[compressedLen];
                    reader.Read(streamBytes, 0, compressedLen);

                    byte[] buffer = Zenlanix.Security.SecurityHelper.Decompress(streamBytes);

                    // A size mismatch after decompression marks the header block as corrupt.
                    if (buffer.Length != decompressedLen)
                    {
                        throw new FormatException("The package structure is broken.");
                    }
                    ExportPackageInfo package = new ExportPackageInfo();
                    XDocument xml;
                    using (MemoryStream ms = new MemoryStream(buffer))
                    {
                        xml = XDocument.Load(ms);
                    }
                    package.FillFromXml(xml);

                    // Header-only callers skip the second block, which is then never read or
                    // decompressed.
                    if (withData)
                    {
                        //read package data
                        decompressedLen = reader.ReadInt32();
                        compressedLen = reader.ReadInt32();
                        if (compressedLen < 0 || compressedLen > reader.BaseStream.Length - reader.BaseStream.Position)
                        {
                            throw new FormatException("The package data is broken.");
                        }
                        streamBytes = new byte[compressedLen];
                        reader.Read(streamBytes, 0, compressedLen);

                        buffer = Zenlanix.Security.SecurityHelper.Decompress(streamBytes);

                        if (buffer.Length != decompressedLen)
                        {
                            throw new FormatException("The package data is broken.");
                        }
                        // Checked before ReadXml so a schema naming any other CLR type is refused
                        // before the DataSet is built.
                        CheckPackageDataTypes(buffer);
                        DataSet packageData = new DataSet();
                        packageData.ReadXml(new MemoryStream(buffer), XmlReadMode.ReadSchema);
                        package.PackageData = packageData;
                    }
                    return package;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the FormatExceptions above, is wrapped with the same
                // unpack error code.
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), 1694660616u, ex);
            }
        }

        /// <summary>
        /// Scans all msdata:DataType and msdata:InstanceType attributes in the DataSet XML and
        /// throws if a type is outside the allowed list or comes from another assembly.
        /// </summary>
        private static void CheckPackageDataTypes(byte[] buffer)
        {
            XNamespace msdata = "urn:schemas-microsoft-com:xml-msdata";
            string[] allowedTypes = { "System.Guid", "System.TimeSpan", "System.DateTimeOffset", "System.Char", "System.Byte[]", "System.Object" };
            XDocument doc;
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                doc = XDocument.Load(ms);
            }
            foreach (XAttribute attr in doc.Descendants().Attributes())
            {
                // Other attributes, including plain XSD type declarations, are ignored.
                if (attr.Name != msdata + "DataType" && attr.Name != msdata + "InstanceType") continue;
                string[] parts = attr.Value.Split(',');
                // The assembly is the second comma-separated part; without one, mscorlib is
                // assumed. Example: "System.Guid, mscorlib, Version=..." passes, while
                // "System.Guid, OtherLib" fails on the assembly.
                string assembly = parts.Length > 1 ? parts[1].Trim() : "mscorlib";
                if (!allowedTypes.Contains(parts[0].Trim()) || (assembly != "mscorlib" && assembly != "System.Private.CoreLib"))
                    throw new FormatException("The package data is broken.");
            }
        }

        /// <summary>
        /// Builds one row per VirtualDC; an empty list gives a table with the five columns and no
        /// rows.
        /// </summary>
        private DataTable GetDataTable(FI.FIC.Contracts.DataObjects.BaseObject.VirtualDC[] list)
        {
            DataTable vdcTable = new DataTable();
            vdcTable.Columns.Add("Iid", typeof(System.Guid));
            vdcTable.Columns.Add("VirtualDCName", typeof(string));
            vdcTable.Columns.Add("Description", typeof(string));
            vdcTable.Columns.Add("VirtualDCIID",typeof(Guid));
            vdcTable.Columns.Add("ActualDCIID", typeof(Guid));

            foreach (FI.FIC.Contracts.DataObjects.BaseObject.VirtualDC vdc in list)
            {
                DataRow dr = vdcTable.NewRow();
                dr["Iid"] = vdc.IID;
                dr["VirtualDCName"] = vdc.VirtualDCName;
                dr["Description"] = vdc.Description;
                dr["VirtualDCIID"] = vdc.VirtualDCIID;
                dr["ActualDCIID"] = vdc.ActualDCIID;
                vdcTable.Rows.Add(dr);
            }
            return vdcTable;
        }
    }
}
