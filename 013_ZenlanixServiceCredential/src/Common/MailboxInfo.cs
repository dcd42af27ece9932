/*
 * Describes one mail account returned by GetAlertMailBoxes, with its server, port, SSL and
 * delete-after-retrieval settings. It maps these to and from XML child nodes for
 * CommonCredentialProvider's mailbox calls.
 */
using System.Xml;
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.Common
{
    public class MailboxInfo : XmlDTO
    {
        public string ID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServerName { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Defaults to true, so FromXml input without a ConnectViaSsl node keeps SSL on.
        /// </summary>
        public bool ConnectViaSsl { get; set; } = true;
        public bool DeleteAfterRetrived { get; set; }

        public override void FromXml(XmlNode parentnode)
        {
            // Names are compared with string.Compare with ignoreCase set to true, so "port" and
            // "Port" both set Port. Unknown children are ignored.
            foreach(XmlNode subnode in parentnode)
            {
                if (string.Compare(subnode.Name, "UserName", true) == 0)UserName = subnode.InnerText;
                else if (string.Compare(subnode.Name, "ID", true) == 0)ID = subnode.InnerText;
                else if (string.Compare(subnode.Name, "Password", true) == 0)Password = subnode.InnerText;
                else if (string.Compare(subnode.Name, "ServerName", true) == 0)ServerName = subnode.InnerText;
                else if (string.Compare(subnode.Name, "ConnectViaSsl", true) == 0) ConnectViaSsl = TextableDTO.IsTrue(subnode.InnerText);
                else if (string.Compare(subnode.Name, "Port", true) == 0)Port = TextableDTO.ParseInt32(subnode.InnerText);
                else if (string.Compare(subnode.Name, "DeleteAfterRetrived", true) == 0)DeleteAfterRetrived = TextableDTO.IsTrue(subnode.InnerText);
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            AppendChildNode(parentnode, "ID", ID);
            AppendChildNode(parentnode, "UserName", UserName);
            AppendChildNode(parentnode, "Password", Password);
            AppendChildNode(parentnode, "ServerName", ServerName);
            AppendChild(parentnode, "Port", Port);
            AppendChild(parentnode, "ConnectViaSsl", ConnectViaSsl);
            AppendChild(parentnode, "DeleteAfterRetrived", DeleteAfterRetrived);
        }

    }
}
