/*
 * Carries one JDAPI token record, including the token string itself, and converts it to and from
 * XML child nodes. JDAPIProvider.GetTokenData returns it.
 */
using System.Xml;
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.JDAPI
{
    public class AuthTokenData : XmlDTO
    {
        public string TokenId { get; set; }
        public string AccountName { get; set; }
        public string ClientId { get; set; }
        public string ApiType { get; set; }
        public string AppStatus { get; set; }
        public string TokenString { get; set; }

        public override void FromXml(XmlNode parentnode)
        {
            foreach (XmlNode subnode in parentnode.ChildNodes)
            {
                string nodename = subnode.Name;
                if (nodename.IsEqual("TokenId")) TokenId = subnode.InnerText;
                else if (nodename.IsEqual("AccountName")) AccountName = subnode.InnerText;
                else if (nodename.IsEqual("ClientId")) ClientId = subnode.InnerText;
                else if (nodename.IsEqual("ApiType")) ApiType = subnode.InnerText;
                else if (nodename.IsEqual("AppStatus")) AppStatus = subnode.InnerText;
                else if (nodename.IsEqual("TokenString")) TokenString = TextableDTO.FromBase64String(subnode.InnerText);
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            AppendChildNode(parentnode, "TokenId", TokenId);
            AppendChildNode(parentnode, "AccountName", AccountName);
            AppendChildNode(parentnode, "ClientId", ClientId);
            AppendChildNode(parentnode, "ApiType", ApiType);
            AppendChildNode(parentnode, "AppStatus", AppStatus);
            // The other fields are written as plain text; only TokenString goes through the
            // encoding step that FromXml reverses.
            AppendChildNode(parentnode, "TokenString", TokenString.ToBase64String());
        }
    }
}
