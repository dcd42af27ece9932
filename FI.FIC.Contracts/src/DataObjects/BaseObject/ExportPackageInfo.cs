using System;
using System.Data;
using System.Xml.Linq;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A package as written to an export file: the package header (what PackageInfo holds, with
    /// the password encrypted) plus logo and data. The header and logo travel as XML; the data set
    /// is written to the file separately by the caller, so it is not part of the XML.
    /// </summary>
    public class ExportPackageInfo : PackageInfo
    {
        public byte[] LogoImage { get; set; }
        public DataSet PackageData { get; set; }

        protected override void OnXmlSerialize(XElement node)
        {
            // Its own XML form (stored as written here), not the base's; the binary form is the base's.
            WriteString(node, "IID", IID);
            WriteString(node, "PackageID", PackageID);
            WriteString(node, "PackageName", PackageName);
            WriteString(node, "PassWord", PassWord);
            WriteString(node, "Contructor", Contructor);
            WriteString(node, "SystemVersion", SystemVersion);
            WriteDateTime(node, "CreateTime", CreateTime);
            WriteDateTime(node, "ImportTime", ImportTime);
            WriteInteger(node, "PackageDirection", Convert.ToInt32(PackageDirection));
            WriteInteger(node, "PackageType", Convert.ToInt32(PackageType));
            if (LogoImage != null)
                WriteBytes(node, "LogoImage", LogoImage);
        }

        protected override void OnXmlDeserialize(XElement node)
        {
            foreach (XElement e in node.Elements())
            {
                switch (e.Name.ToString())
                {
                    case "IID": IID = e.Value; break;
                    case "PackageID": PackageID = e.Value; break;
                    case "PackageName": PackageName = e.Value; break;
                    case "PassWord": PassWord = e.Value; break;
                    case "Contructor": Contructor = e.Value; break;
                    case "SystemVersion": SystemVersion = e.Value; break;
                    case "CreateTime": CreateTime = ReadDateTime(e); break;
                    case "ImportTime": ImportTime = ReadDateTime(e); break;
                    case "PackageDirection": PackageDirection = (EMPackageDirection)ReadInt32(e); break;
                    case "PackageType": PackageType = (EMPackageType)ReadInt32(e); break;
                    case "LogoImage": LogoImage = ReadBytes(e); break;
                }
            }
        }
    }
}
