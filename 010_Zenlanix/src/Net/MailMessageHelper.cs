/*
 * Converts a System.Net.Mail.MailMessage to and from an XML element layout, and builds new
 * messages from plain parameters. ToXml writes subject, body, HTML flag, numeric priority, one
 * attributed element per address, and the bytes of attachments and linked resources under a parent
 * node. FromXml reads back the same element names, so the two must stay in step whenever a name
 * changes. The byte-array CreateMailMessage wraps each entry in a read-only MemoryStream and
 * forwards to the object overload, which puts all linked resources into one HTML alternate view
 * built from the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Net.Mail;

namespace Zenlanix.Net
{
    public static class MailMessageHelper
    {
        /// <summary>
        /// Fields are appended straight under parentnode without a wrapping element, so the caller
        /// chooses the container. Priority is stored as the enum's integer so FromXml can cast it
        /// back. Each address becomes an element with empty text that carries Email and DisplayName
        /// attributes.
        /// </summary>
        public static void ToXml( XmlNode parentnode, MailMessage mail)
        {
            XmlHelper.AppendChildNode(parentnode, "Subject", mail.Subject);
            XmlHelper.AppendChildNode(parentnode, "Body", mail.Body);
            XmlHelper.AppendChildNode(parentnode, "IsBodyHtml", mail.IsBodyHtml);
            XmlHelper.AppendChildNode(parentnode, "Priority", ((int)mail.Priority).ToString() );

            if (mail.From != null)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "From", string.Empty), mail.From);
            }

            if (mail.Sender != null)
            {
                SetAddressAttribute( XmlHelper.AppendChildNode( parentnode, "Sender", string.Empty), mail.Sender );
            }

            // Every recipient gets its own element with the same repeated name; FromXml gathers
            // them again with SelectNodes.
            foreach (var item in mail.To)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "To", string.Empty), item);
            }

            foreach (var item in mail.Bcc)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "Bcc", string.Empty), item);
            }
            foreach (var item in mail.CC)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "CC", string.Empty), item);
            }

            foreach (var item in mail.Attachments)
            {
                var AttNode = XmlHelper.AppendChildNode(parentnode, "Attachment", string.Empty);
                XmlHelper.AppendChildNode(AttNode, "FileName", item.Name);
                XmlHelper.AppendChildNode(AttNode, "MediaType", item.ContentType.MediaType);
                XmlHelper.AppendChildNode(AttNode, "Content", FIUtility.ReadBytesFromStream(item.ContentStream));
            }
            // Only the linked resources of each view are written, not the view's own content or
            // media type, so FromXml rebuilds every view from mail.Body as text/html.
            foreach (var item in mail.AlternateViews)
            {
                var AltViewNode = XmlHelper.AppendChildNode(parentnode, "AlternateView", string.Empty);
                foreach (var item1 in item.LinkedResources)
                {
                    var linkNode = XmlHelper.AppendChildNode(AltViewNode, "LinkedResource", string.Empty);
                    XmlHelper.AppendChildNode(linkNode, "ContentId", item1.ContentId);
                    XmlHelper.AppendChildNode(linkNode, "MediaType", item1.ContentType.MediaType);
                    XmlHelper.AppendChildNode(linkNode, "Content", FIUtility.ReadBytesFromStream(item1.ContentStream));
                }
            }
        }

        /// <summary>
        /// Fields go under DocumentElement, so the document returned by XmlHelper.CreateXmlDocument
        /// must already have a root element.
        /// </summary>
        public static XmlDocument ToXml( MailMessage mail )
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            ToXml(doc.DocumentElement, mail);
            return doc;
        }

        /// <summary>
        /// The decoded Content bytes are wrapped in a new MemoryStream that the Attachment reads,
        /// with FileName and MediaType restored from their sub-elements.
        /// </summary>
        static Attachment ToAttachment(XmlNode node)
        {
            string filename = XmlHelper.GetSubNodeInnerText(node, "FileName");
            string mediatype = XmlHelper.GetSubNodeInnerText(node, "MediaType");
            return new System.Net.Mail.Attachment(new MemoryStream( XmlHelper.GetSubNodeBuffer( node, "Content")), filename, mediatype );
        }

        static LinkedResource ToLinkedResource(XmlNode node)
        {
            var ms = new MemoryStream( XmlHelper.GetSubNodeBuffer( node, "Content") );
            ms.Position = 0;

            string mt = XmlHelper.GetSubNodeInnerText(node, "MediaType");
            // ContentId is restored so that cid: references in the HTML body still point to this
            // resource.
            return new System.Net.Mail.LinkedResource(ms, mt ){ ContentId = XmlHelper.GetSubNodeInnerText( node, "ContentId") };
        }

        /// <summary>
        /// Plain element names in SelectSingleNode and SelectNodes match only direct children of
        /// node. From and Sender are optional and skipped when absent. Priority is cast from its
        /// integer, so "2" becomes MailPriority.High, since Normal is 0 and Low is 1.
        /// </summary>
        public static MailMessage FromXml( XmlNode node )
        {
            MailMessage mail = new MailMessage();
            mail.Subject = XmlHelper.GetSubNodeInnerText(node, "Subject");
            mail.Body = XmlHelper.GetSubNodeInnerText(node, "Body");
            mail.IsBodyHtml = XmlHelper.GetSubNodeBoolean(node, "IsBodyHtml");
            mail.Priority = (MailPriority)XmlHelper.GetSubNodeInteger(node, "Priority");

            var Tnode = node.SelectSingleNode("From");
            if (Tnode != null)
                mail.From = ToMailAddress(Tnode);

            Tnode = node.SelectSingleNode("Sender");
            if (Tnode != null)
                mail.Sender = ToMailAddress(Tnode);

            foreach (XmlNode item in node.SelectNodes("To"))
            {
                mail.To.Add(ToMailAddress(item));
            }

            foreach (XmlNode item in node.SelectNodes("Bcc"))
            {
                mail.Bcc.Add(ToMailAddress(item));
            }

            foreach (XmlNode item in node.SelectNodes("CC"))
            {
                mail.CC.Add(ToMailAddress(item));
            }

            foreach (XmlNode item in node.SelectNodes("Attachment"))
            {
                mail.Attachments.Add(ToAttachment(item));
            }

            foreach (XmlNode item_AltV in node.SelectNodes("AlternateView"))
            {
                // Body must already be read, as it is above, because every alternate view is
                // rebuilt from it as UTF-8 text/html.
                AlternateView altView = AlternateView.CreateAlternateViewFromString( mail.Body, System.Text.Encoding.UTF8, "text/html");
                foreach (XmlNode item_LinkResNode in item_AltV.SelectNodes("LinkedResource"))
                {
                    altView.LinkedResources.Add(ToLinkedResource(item_LinkResNode));
                }
                mail.AlternateViews.Add(altView);
            }
            return mail;
        }

        public static MailMessage FromXml(XmlDocument doc)
        {
            // Reads fields from the root element, matching the layout written by
            // ToXml(MailMessage).
            return FromXml(doc.DocumentElement);
        }

        static void SetAddressAttribute(XmlNode node, MailAddress address)
        {
            var attr = node.OwnerDocument.CreateAttribute("Email");
            attr.Value = address.Address;
            node.Attributes.Append(attr);

            var attr1 = node.OwnerDocument.CreateAttribute("DisplayName");
            // DisplayName is written even when it is empty, so ToMailAddress always finds both
            // attributes.
            attr1.Value = address.DisplayName;
            node.Attributes.Append(attr1);
        }

        static MailAddress ToMailAddress(XmlNode node)
        {
            // Both attributes are required: a missing one makes the indexer return null and .Value
            // throws; the MailAddress constructor throws FormatException on a malformed address.
            string email = node.Attributes["Email"].Value;
            string display = node.Attributes["DisplayName"].Value;
            return new MailAddress( email, display );
        }

        /// <summary>
        /// From is set only for a non-blank address. toaddress is enumerated without a null check,
        /// so it must not be null, and blank entries in it are skipped. attachments and
        /// linkedresources may be null. Each To string goes to MailAddressCollection.Add(string),
        /// which accepts a comma-separated list.
        /// </summary>
        public static MailMessage CreateMailMessage(
            string subject,
            string body,
            bool isbodyhtml,
            string fromaddress,
            IEnumerable<string> toaddress,
            IEnumerable<Attachment> attachments,
            IEnumerable<LinkedResource> linkedresources)
        {
            MailMessage obj = new MailMessage();
            obj.Subject = subject;
            obj.BodyEncoding = System.Text.Encoding.UTF8;
            obj.Body = body;
            obj.IsBodyHtml = isbodyhtml;

            if (!string.IsNullOrWhiteSpace(fromaddress))
            {
                obj.From = new MailAddress(fromaddress);
            }

            foreach (var item in toaddress)
            {
                if (string.IsNullOrWhiteSpace(item)) continue;
                obj.To.Add(item);
            }

            if (attachments != null)
            {
                foreach (var item in attachments)
                {
                    obj.Attachments.Add(item);
                }
            }

            // Linked resources go into a single text/html view built from the body as it stands
            // here, whatever isbodyhtml says.
            if (linkedresources != null && linkedresources.Count() > 0)
            {
                AlternateView av1 = AlternateView.CreateAlternateViewFromString(
                    obj.Body, System.Text.Encoding.UTF8, "text/html");
                obj.AlternateViews.Add(av1);

                foreach (var item in linkedresources)
                {
                    av1.LinkedResources.Add(item);
                }
            }
            return obj;
        }

        /// <summary>
        /// Each attachment key becomes the attachment name. Each linked-resource key becomes the
        /// ContentId with a fixed "Image/jpeg" media type. Streams are non-writable and start at
        /// position 0. Empty lists rather than nulls are passed on, so no alternate view is added
        /// when there are no linked resources.
        /// </summary>
        public static MailMessage CreateMailMessage(
            string subject,
            string body,
            bool isbodyhtml,
            string fromaddress,
            IEnumerable<string> toaddress,
            IEnumerable<KeyValuePair<string, byte[]>> attachments,
            IEnumerable<KeyValuePair<string, byte[]>> linkedresources)
        {
            List<Attachment> atts = new List<Attachment>();
            if (attachments != null)
            {
                foreach (var item in attachments)
                {
                    Attachment att = new Attachment(new MemoryStream( item.Value, false ){ Position = 0 }, item.Key);
                    atts.Add(att);
                }
            }

            List<LinkedResource> linkatts = new List<LinkedResource>();
            if (linkedresources != null)
            {
                foreach (var item in linkedresources)
                {
                    LinkedResource obj = new LinkedResource( new MemoryStream( item.Value, false ) { Position = 0 }, "Image/jpeg");
                    obj.ContentId = item.Key;
                    linkatts.Add(obj);
                }
            }

            return CreateMailMessage(
                subject,
                body,
                isbodyhtml,
                fromaddress,
                toaddress,
                atts,
                linkatts);
        }

    }
}
