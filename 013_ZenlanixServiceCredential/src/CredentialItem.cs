/*
 * Defines a credential metadata record and a subclass that carries the raw credential bytes, both
 * as XML DTOs exchanged by CredentialProviderBase's remote calls. GetCredentialItems returns
 * CredentialItem arrays, and GetCredentialData returns a CredentialData.
 */
using System;
using System.Xml;

using Zenlanix.Standard;

namespace Zenlanix.Service.Credential
{
    public class CredentialItem : XmlDTO        
    {
        public string Id { get; set; }
        public string CustomerId {get;set;}
        public string CredentialType { get; set; }
        public string AppName { get; set; }
        public DateTime AddedOnUtc { get; set; }
        public DateTime LastRefreshTimeUtc { get; set; }

        public override void FromXml(XmlNode parentnode)
        {
            foreach(XmlNode subnode in parentnode.ChildNodes)
            {
                if(subnode.Name.IsEqual("Id")) Id=subnode.InnerText;
                else if (subnode.Name.IsEqual("CustomerId")) CustomerId = subnode.InnerText;                
                else if(subnode.Name.IsEqual("CredentialType")) CredentialType=subnode.InnerText;
                else if (subnode.Name.IsEqual("AppName")) AppName = subnode.InnerText;
                else if(subnode.Name.IsEqual("AddedOnUtc"))AddedOnUtc=TextableDTO.ParseDateTime(subnode.InnerText).Value;
                else if (subnode.Name.IsEqual("LastRefreshTimeUtc")) LastRefreshTimeUtc = TextableDTO.ParseDateTime(subnode.InnerText).Value;        
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            AppendChildNode(parentnode, "Id", Id);
            AppendChildNode(parentnode, "CustomerId", CustomerId);            
            AppendChildNode(parentnode, "CredentialType", CredentialType);
            AppendChildNode(parentnode, "AppName", AppName);
            AppendChild(parentnode, "AddedOnUtc", AddedOnUtc);
            AppendChild(parentnode, "LastRefreshTimeUtc", LastRefreshTimeUtc);            
        }
    }

    /// <summary>
    /// Adds the credential payload, which FromXml decodes from Base64 text in a Data child node.
    /// </summary>
    public class CredentialData : CredentialItem
    {
        public byte[] Data { get; set; }

        public override void FromXml(XmlNode parentnode)
        {
            XmlNode node = FindChildNode(parentnode, "Data");
            // A missing or whitespace-only Data node leaves Data as it was (null on a new object)
            // rather than producing an empty array. Malformed Base64 makes
            // Convert.FromBase64String throw FormatException.
            if(node!=null && !string.IsNullOrWhiteSpace(node.InnerText))
            {
                Data = Convert.FromBase64String(node.InnerText);
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            // A null Data writes no node at all, and FromXml then reads that back as null.
            if (Data != null)
            {
                AppendChild(parentnode, "Data", Data);
            }
        }

    }
}
