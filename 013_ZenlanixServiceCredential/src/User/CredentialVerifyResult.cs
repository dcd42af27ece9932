/*
 * Reports the outcome of a user password check or change, with an optional expiry time and a
 * message, as XML. UserCredentialProvider's Verify and Change return it.
 */
using System;
using System.Xml;
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.User
{
    public class CredentialVerifyResult : XmlDTO
    {
        public VerifyResults Result { get; set; }
        public DateTime? ExpirationTime { get; set; }
        public string Message { get; set; } = string.Empty;

        public override void FromXml(XmlNode parentnode)
        {
            foreach (XmlNode subnode in parentnode.ChildNodes)
            {
                // Result travels as its integer value. A number outside 0 to 4 still casts, giving
                // an unnamed VerifyResults value.
                if (subnode.Name.IsEqual("Result")) Result = (VerifyResults)TextableDTO.ParseInt32(subnode.InnerText);
                else if (subnode.Name.IsEqual("ExpirationTime")) ExpirationTime = TextableDTO.ParseDateTime(subnode.InnerText).Value;
                else if (subnode.Name.IsEqual("Message")) Message = subnode.InnerText;
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            AppendChild(parentnode, "Result", (int)Result);
            // ExpirationTime is omitted when it is null, and FromXml then leaves it null.
            if (ExpirationTime.HasValue) AppendChild(parentnode, "ExpirationTime", ExpirationTime.Value);
            AppendChildNode(parentnode, "Message", Message);
        }
    }
}
