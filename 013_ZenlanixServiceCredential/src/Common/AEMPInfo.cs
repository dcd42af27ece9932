/*
 * Holds one AEMPInfo record (ids, login name and password, URL key, organization, an enabled flag
 * and notes) and converts it to and from XML child nodes. CommonCredentialProvider sends and
 * receives it through Invoke_, as arrays from GetAEMPItems and singly in UpdateAEMPItem.
 */
using System.Xml;
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.Common
{
    public class AEMPInfo : XmlDTO
    {
        public string ID { get; set; }
        public string ManufactureID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UrlKey { get; set; }
        public string OrgnizationID { get; set; }
        public bool Enabled { get; set; }
        public string Notes { get; set; }

        public override void FromXml(XmlNode parentnode)
        {
            // Each child is matched by its name, so element order does not matter. Unknown
            // children are skipped, and absent ones leave the property at its current value.
            foreach(XmlNode subnode in parentnode)
            {
                if(subnode.Name.IsEqual("UserName")) UserName=subnode.InnerText;
                else if (subnode.Name.IsEqual("ID")) ID = subnode.InnerText;
                else if (subnode.Name.IsEqual("Password")) Password = subnode.InnerText;
                else if (subnode.Name.IsEqual("UrlKey")) UrlKey = subnode.InnerText;
                else if (subnode.Name.IsEqual("OrgnizationID")) OrgnizationID = subnode.InnerText;
                else if (subnode.Name.IsEqual("ManufactureID")) ManufactureID = subnode.InnerText;
                else if (subnode.Name.IsEqual("Enabled")) Enabled = subnode.InnerText.IsTrue();
                else if (subnode.Name.IsEqual("Notes")) Notes = subnode.InnerText;
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            AppendChildNode(parentnode, "ID", ID);
            AppendChildNode(parentnode, "UserName", UserName);
            AppendChildNode(parentnode, "Password", Password);
            AppendChildNode(parentnode, "UrlKey", UrlKey);
            AppendChildNode(parentnode, "OrgnizationID", OrgnizationID);
            AppendChildNode(parentnode, "ManufactureID", ManufactureID);
            AppendChildNode(parentnode, "Notes", Notes);
            // Enabled is written last here but read by name, so its position does not affect
            // FromXml.
            AppendChild(parentnode, "Enabled", Enabled);
        }
    }
}
