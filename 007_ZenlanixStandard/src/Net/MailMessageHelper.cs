/*
 * Converts MailMessage objects to and from an XML form and builds new messages from plain
 * parameters. ToXml writes the subject, body, HTML flag and numeric priority as child elements.
 * Each address becomes an element with Email and DisplayName attributes, and attachments and
 * linked resources become elements holding their bytes. FromXml reads the same element names back,
 * so the two must stay in step. The CreateMailMessage overload that takes byte arrays wraps each
 * array in a stream and passes the resulting objects to the other overload, which fills the
 * message and adds an HTML alternate view when linked resources are present.
 */
using System.Net.Mail;
using System.Xml;
using Zenlanix.Standard;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zenlanix;

namespace Zenlanix.Standard.Net
{
    public static class MailMessageHelper
    {
        /// <summary>
        /// Writes into an existing node instead of a new document, so a message can sit inside a
        /// larger XML tree. Repeated recipients become repeated sibling elements; two To addresses
        /// produce two To nodes.
        /// </summary>
        public static void ToXml(XmlNode parentnode, MailMessage mail)
        {
            XmlHelper.AppendChildNode(parentnode, "Subject", mail.Subject);
            XmlHelper.AppendChildNode(parentnode, "Body", mail.Body);
            XmlHelper.AppendChildNode(parentnode, "IsBodyHtml", mail.IsBodyHtml);
            // Priority is stored as its integer enum value so FromXml can cast it back to
            // MailPriority.
            XmlHelper.AppendChildNode(parentnode, "Priority", ((int)(mail.Priority)).ToString());

            if (mail.From != null)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "From", string.Empty), mail.From);
            }
            if (mail.Sender != null)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "Sender", string.Empty), mail.Sender);
            }

            foreach (var addr in mail.To)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "To", string.Empty) , addr);
            }
            foreach (var addr in mail.Bcc)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "Bcc", string.Empty), addr);
            }
            foreach (var addr in mail.CC)
            {
                SetAddressAttribute(XmlHelper.AppendChildNode(parentnode, "CC", string.Empty), addr);
            }
            foreach (var att in mail.Attachments)
            {
                var a = XmlHelper.AppendChildNode(parentnode, "Attachment", string.Empty);
                XmlHelper.AppendChildNode(a, "FileName", att.Name);
                XmlHelper.AppendChildNode(a, "MediaType", att.ContentType.MediaType);
                // Each attachment keeps only its name, media type and bytes; no other ContentType
                // parameters are written.
                XmlHelper.AppendChildNode(a, "Content", FIUtility.ReadBytesFromStream(att.ContentStream));
            }
            // For each alternate view, only its linked resources are written, not the view's own
            // content or media type; FromXml rebuilds the view from the message body.
            foreach (var view in mail.AlternateViews)
            {
                var a = XmlHelper.AppendChildNode(parentnode, "AlternateView", string.Empty);

                foreach (var lr in view.LinkedResources)
                {
                    var l = XmlHelper.AppendChildNode(a, "LinkedResource", string.Empty);
                    XmlHelper.AppendChildNode(l, "ContentId", lr.ContentId);
                    XmlHelper.AppendChildNode(l, "MediaType", lr.ContentType.MediaType);
                    XmlHelper.AppendChildNode(l, "Content", FIUtility.ReadBytesFromStream(lr.ContentStream));
                }
            }
        }
        /// <summary>
        /// Uses the document element created by XmlHelper as the parent, which matches
        /// FromXml(XmlDocument), since that overload reads from DocumentElement.
        /// </summary>
        public static XmlDocument ToXml(MailMessage mail)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            ToXml(doc.DocumentElement, mail);
            return doc;
        }

        private static Attachment ToAttachment(XmlNode node)
        {
            string filename = node.GetSubNodeInnerText("FileName");
            string mediatype = node.GetSubNodeInnerText("MediaType");
            return new Attachment(new MemoryStream(node.GetSubNodeBuffer("Content")) , filename, mediatype);
        }
        /// <summary>
        /// The MemoryStream wraps the decoded bytes and stays in use by the returned
        /// LinkedResource.
        /// </summary>
        private static LinkedResource ToLinkedResource(XmlNode node)
        {
            var stream = new MemoryStream(node.GetSubNodeBuffer("Content"));
            stream.Position = 0;
            var mediatype = node.GetSubNodeInnerText("MediaType");
			return new LinkedResource(stream, mediatype)
			{
                ContentId = node.GetSubNodeInnerText("ContentId"),
            };
        }
        /// <summary>
        /// Element names are looked up as direct children of node. A missing From or Sender leaves
        /// that property unset, and missing recipient, attachment or view elements leave those
        /// collections empty.
        /// </summary>
        public static MailMessage FromXml(XmlNode node)
        {
            MailMessage mail = new MailMessage();
            mail.Subject = node.GetSubNodeInnerText("Subject");
            mail.Body = node.GetSubNodeInnerText("Body");
            mail.IsBodyHtml = node.GetSubNodeBoolean("IsBodyHtml");
            mail.Priority = (MailPriority)node.GetSubNodeInteger("Priority");
            var n = node.SelectSingleNode("From");
            if (n != null)
            {
                mail.From = ToMailAddress(n);
            }
            var s = node.SelectSingleNode("Sender");
            if (s != null)
            {
                mail.Sender = ToMailAddress(s);
            }

            var to = node.SelectNodes("To");
            foreach(XmlNode n1 in to)
            {
                mail.To.Add(ToMailAddress(n1));
            }
            var bcc = node.SelectNodes("Bcc");
            foreach (XmlNode n1 in bcc)
            {
                mail.Bcc.Add(ToMailAddress(n1));
            }
            var cc = node.SelectNodes("CC");
            foreach (XmlNode n1 in cc)
            {
                mail.CC.Add(ToMailAddress(n1));
            }
            var att = node.SelectNodes("Attachment");
            foreach (XmlNode n1 in att)
            {
                mail.Attachments.Add(ToAttachment(n1));
            }
            var views = node.SelectNodes("AlternateView");
            foreach (XmlNode n1 in views)
            {
				// Each AlternateView element becomes an HTML view built from the restored Body in
				// UTF-8. Its linked resources are added back with their ContentId so cid
				// references in the body can find them.
				AlternateView v = AlternateView.CreateAlternateViewFromString(mail.Body, System.Text.Encoding.UTF8, "text/html");
                var resources = n1.SelectNodes("LinkedResource");
                foreach (XmlNode n2 in resources)
                {
                    LinkedResource r = ToLinkedResource(n2);
                    v.LinkedResources.Add(r);
                }
                mail.AlternateViews.Add(v);
            }
            return mail;
        }
        public static MailMessage FromXml(XmlDocument doc)
        {
            return FromXml(doc.DocumentElement);
        }

        /// <summary>
        /// Always writes both attributes; ToMailAddress depends on finding both.
        /// </summary>
        private static void SetAddressAttribute(XmlNode node , MailAddress address)
        {
            var ea = node.OwnerDocument.CreateAttribute("Email");
            ea.Value = address.Address;
            node.Attributes.Append(ea);
            var da = node.OwnerDocument.CreateAttribute("DisplayName");
            da.Value = address.DisplayName;
            node.Attributes.Append(da);
        }
        /// <summary>
        /// Both the Email and DisplayName attributes must exist, as SetAddressAttribute writes
        /// them. The MailAddress constructor throws FormatException when Email is not a valid
        /// address.
        /// </summary>
        private static MailAddress ToMailAddress(XmlNode node)
        {
            string address = node.Attributes["Email"].Value;
            string dsp = node.Attributes["DisplayName"].Value;
            return new MailAddress(address, dsp);
        }

        public static MailMessage CreateMailMessage(string subject, string body, bool isbodyhtml, string fromaddress, IEnumerable<string> toaddress, IEnumerable<Attachment> attachments, IEnumerable<LinkedResource> linkedresources)
        {
            MailMessage msg = new MailMessage();
            msg.Subject = subject;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.Body = body;
            msg.IsBodyHtml = isbodyhtml;
            if (!string.IsNullOrWhiteSpace(fromaddress))
            {
                msg.From = new MailAddress(fromaddress);
            }
            foreach (string to in toaddress)
            {
                if (string.IsNullOrWhiteSpace(to))
                {
                    continue;
                }
                msg.To.Add(to);
            }
            if (attachments != null)
            {
                foreach (var at in attachments)
                {
                    msg.Attachments.Add(at);
                }
            }
            // An HTML alternate view is created only when at least one linked resource is
            // supplied. The view repeats the body so the resources can be referenced by content
            // id.
            if (linkedresources != null && linkedresources.Count() > 0)
            {
				AlternateView v = AlternateView.CreateAlternateViewFromString(msg.Body, System.Text.Encoding.UTF8, "text/html");
                msg.AlternateViews.Add(v);
                foreach (var lr in linkedresources)
                {
                    v.LinkedResources.Add(lr);
                }
            }
            return msg;
        }
        /// <summary>
        /// Each key is the attachment file name or the linked resource content id, and each value
        /// is its bytes wrapped in a read-only MemoryStream. Every linked resource is labelled
        /// "Image/jpeg", whatever its bytes hold.
        /// </summary>
        public static MailMessage CreateMailMessage(string subject, string body, bool isbodyhtml, string fromaddress, IEnumerable<string> toaddress, IEnumerable<KeyValuePair<string , byte[]>> attachments, IEnumerable<KeyValuePair<string, byte[]>> linkedresources)
        {
            List<Attachment> atts = new List<Attachment>();
            if (attachments != null)
            {
                foreach (var p in attachments)
                {
                    Attachment a = new Attachment(new MemoryStream(p.Value, false) { Position = 0 }, p.Key);
                    atts.Add(a);
                }
            }
            List<LinkedResource> lres = new List<LinkedResource>();
            if (linkedresources != null)
            {
                foreach (var p in linkedresources)
                {
                    LinkedResource r = new LinkedResource(new MemoryStream(p.Value, false) { Position = 0 }, "Image/jpeg");
                    r.ContentId = p.Key;
                    lres.Add(r);
                }
            }
            return CreateMailMessage(subject, body, isbodyhtml, fromaddress, toaddress, atts, lres);
            
        }
        
    }
}
