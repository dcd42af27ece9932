/*
 * Mail message data objects that serialize through the DataTransferObject2 hooks, both to a binary
 * layout and to XML. Attachment and MailAddress each write a version byte and then their fields in
 * a fixed order. MailData writes its own fields and then nests the sender, each recipient and each
 * attachment as a separate buffer, made by that object's ToArray and read back with
 * FillFromBuffer. Reading must follow exactly the order of writing, and the XML forms match child
 * elements by name. Reading appends to the existing lists rather than clearing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Zenlanix.ServiceModel;
using System.Xml.Linq;

namespace Zenlanix.Net.Mail
{
    /// <summary>
    /// 邮件附件
    /// </summary>
    public sealed class Attachment : DataTransferObject2
    {
        #region constants
        /// <summary>
        /// Written as the first byte after the base data; the readers skip it without checking it.
        /// </summary>
        private const byte VER = 0;
        #endregion

        #region Properties
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName = String.Empty;

        /// <summary>
        /// 文件ID(在邮件HTML中用到的)
        /// </summary>
        public string ContentID = String.Empty;

        /// <summary>
        /// 标识是否为附件。
        /// </summary>
        public bool IsAttach = true;

        /// <summary>
        /// Default media type: binary reading always replaces it, while XML reading keeps it when
        /// no MediaType element is present.
        /// </summary>
        public string MediaType = "Image/jpeg";

        /// <summary>
        /// File data.
        /// </summary>
        public byte[] Data;
        #endregion

        #region serialization
        /// <summary>
        /// 反序列化。
        /// </summary>
        /// <param name="br"></param>
        protected override void OnDeserialize(BinaryReader br)
        {
            // The base class data comes first in the stream, so the base call must come before the
            // reads below, mirroring OnSerialize.
            base.OnDeserialize(br);

            br.ReadByte(); //version
            FileName = br.ReadString();
            ContentID = br.ReadString();
            MediaType = br.ReadString();
            IsAttach = br.ReadBoolean();
            // Data comes last and is read with the base class ReadBytes helper, which pairs with
            // WriteBytes in OnSerialize.
            this.Data = ReadBytes(br);
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="bw"></param>
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);

            bw.Write(VER); //version

            // Null strings are written as empty strings, so after a round trip these fields are
            // empty rather than null.
            bw.Write(FileName == null ? string.Empty : FileName);
            bw.Write(ContentID == null ? string.Empty : ContentID);
            bw.Write(MediaType == null ? string.Empty : MediaType);
            bw.Write(IsAttach);
            WriteBytes(bw, this.Data);
        }
        #endregion

        #region xml serialization
        const string FILENAME = "FileName";
        const string CONTENTID = "ContentID";
        const string MEDIATYPE = "MediaType";
        const string ISATTACHMENT = "IsAttach";
        /// <summary>
        /// BUFFER resolves to "Data", so the XML element carries the field's name.
        /// </summary>
        const string BUFFER = nameof(Data);

        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            IEnumerable<XElement> children = node.Elements();
            foreach (XElement c in children)
            {
                // Names are compared through IsEqual. Unknown elements, including the VER element
                // written by OnXmlSerialize, fall through every branch and are ignored.
                string name = c.Name.ToString();
                if (IsEqual(name, FILENAME))
                {
                    FileName = c.Value;
                }
                else if (IsEqual(name, CONTENTID))
                {
                    ContentID = c.Value;
                }
                else if (IsEqual(name, MEDIATYPE))
                {
                    MediaType = c.Value;
                }
                else if (IsEqual(name, ISATTACHMENT))
                {
                    // IsAttach is written to XML as "Yes" or "False" and read back through IsTrue.
                    IsAttach = IsTrue(c.Value);
                }
                else if (IsEqual(name, BUFFER))
                {
                    Data = ReadBytes(c);
                }
            }
        }

        /// <summary>
        /// Writes the version and then each field as a child element named by the constants above,
        /// so OnXmlDeserialize can find them by name.
        /// </summary>
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);

            WriteString(node, "VER", VER.ToString());
            WriteString(node, FILENAME, FileName);
            WriteString(node, CONTENTID, ContentID);
            WriteString(node, MEDIATYPE, MediaType);
            WriteString(node, ISATTACHMENT, IsAttach ? "Yes" : "False");
            WriteBytes(node, BUFFER, Data);
        }
        #endregion
    }

    /// <summary>
    /// Mail Address.
    /// </summary>
    public sealed class MailAddress : DataTransferObject2
    {
        #region===ConsTants===
        private const byte VER = 0;
        /// <summary>
        /// Element names shared by OnXmlSerialize and OnXmlDeserialize; changing one breaks reading
        /// of XML written with the other.
        /// </summary>
        private const string ADDRESS = "Address";
        private const string DISPLAYNAME = "DisplayName";
        #endregion

        #region Properties
        /// <summary>
        /// 地址
        /// </summary>
        public string Address = String.Empty;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName = String.Empty;
        #endregion

        #region Binary Serialize
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);
            // A null Address or DisplayName is written as empty, so ReadString on the other side
            // always has a string to read.
            bw.Write(Address == null ? string.Empty : Address);
            bw.Write(DisplayName == null ? string.Empty : DisplayName);
        }
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            // Skips the version byte, matching the VER byte written after the base data.
            br.ReadByte(); //version
            Address = br.ReadString();
            DisplayName = br.ReadString();
        }
        #endregion

        #region xml serialization
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            // Only direct child elements named Address or DisplayName are read; others are
            // ignored, and a missing element leaves the field's current value.
            IEnumerable<XElement> childs = node.Elements();
            foreach (XElement c in childs)
            {
                string name = c.Name.ToString();
                if (IsEqual(name, ADDRESS))
                {
                    Address = c.Value;
                }
                else if (IsEqual(name, DISPLAYNAME))
                {
                    DisplayName = c.Value;
                }
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            WriteString(node, "VER", VER.ToString());
            WriteString(node, ADDRESS, Address);
            WriteString(node, DISPLAYNAME, DisplayName);
        }
        #endregion
    }

    /// <summary>
    /// Mail.
    /// </summary>
    public class MailData : DataTransferObject2
    {
        #region Properties
        private const byte VER = 0;
        /// <summary>
        /// The five lists are created once and exposed only through getters, so callers fill them
        /// in place, and deserialization appends to them.
        /// </summary>
        private List<MailAddress> _To = new List<MailAddress>();
        private List<MailAddress> _CC = new List<MailAddress>();
        private List<MailAddress> _Bcc = new List<MailAddress>();
        private List<Attachment> _Attachments = new List<Attachment>();
        private List<Attachment> _LinkedResources = new List<Attachment>();

        /// <summary>
        /// 邮件主题
        /// </summary>
        public string Subject = String.Empty;

        /// <summary>
        /// 邮件内容
        /// </summary>
        public string Body = String.Empty;

        /// <summary>
        /// 邮件内容是否为HTML
        /// </summary>
        public bool IsBodyHtml = false;

        /// <summary>
        /// 寄件人。
        /// </summary>
        public MailAddress From;

        /// <summary>
        /// 收件人
        /// </summary>
        public List<MailAddress> To { get { return _To; } }

        /// <summary>
        /// 抄送人。
        /// </summary>
        public List<MailAddress> CC { get { return _CC; } }

        /// <summary>
        /// 暗送人。
        /// </summary>
        public List<MailAddress> Bcc { get { return _Bcc; } }

        /// <summary>
        /// 附件
        /// </summary>
        public List<Attachment> Attachments { get { return _Attachments; } }

        /// <summary>
        /// 内嵌的资源
        /// </summary>
        public List<Attachment> LinkedResources { get { return _LinkedResources; } }
        #endregion

        #region Serialization
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);

            // Binary layout after the base data: version byte, Subject, Body, IsBodyHtml and the
            // From buffer. The To, CC and Bcc lists follow, then the attachment and
            // linked-resource lists, each as a count followed by one buffer per entry.
            WriteString(bw, Subject);
            WriteString(bw, Body);
            bw.Write(IsBodyHtml);

            // A missing sender is written through WriteBytes with null, and OnDeserialize treats a
            // null buffer from ReadBytes as no sender.
            if (From == null)
            {
                WriteBytes(bw, null);
            }
            else
            {
                // From.ToArray gives the binary form of the MailAddress, which OnDeserialize
                // unpacks with FillFromBuffer.
                WriteBytes(bw, From.ToArray());
            }
            WriteAddresses(bw, _To);
            WriteAddresses(bw, _CC);
            WriteAddresses(bw, _Bcc);
            WriteAttachments(bw, _Attachments);
            WriteAttachments(bw, _LinkedResources);
        }
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);

            br.ReadByte(); //version

            Subject = br.ReadString();
            Body = br.ReadString();
            IsBodyHtml = br.ReadBoolean();

            // From is stored as its own nested buffer, so it is rebuilt through
            // MailAddress.FillFromBuffer rather than read field by field.
            byte[] bufToFrom = ReadBytes(br);
            if (bufToFrom == null)
            {
                From = null;
            }
            else
            {
                From = new MailAddress();
                From.FillFromBuffer(bufToFrom);
            }

            // The lists must be read in the same order they were written: To, CC, Bcc,
            // Attachments, LinkedResources.
            ReadAddress(br, _To);
            ReadAddress(br, _CC);
            ReadAddress(br, _Bcc);
            ReadAttachments(br, _Attachments);
            ReadAttachments(br, _LinkedResources);
        }
        private void WriteAddresses(BinaryWriter bw, List<MailAddress> ls)
        {
            // Example: a list holding one address and one null writes the count 2, then the
            // address's ToArray buffer, then the null buffer.
            int count = ls.Count;
            bw.Write(count);
            foreach (MailAddress addr in ls)
            {
                if (addr == null)
                {
                    WriteBytes(bw, null);
                }
                else
                {
                    WriteBytes(bw, addr.ToArray());
                }
            }
        }
        private void ReadAddress(BinaryReader br, List<MailAddress> ls)
        {
            // The Int32 count written by WriteAddresses sets how many buffers follow. Each null
            // buffer becomes a null list entry, so the list keeps its length and positions.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                byte[] buffer = ReadBytes(br);
                if (buffer == null)
                {
                    ls.Add(null);
                }
                else
                {
                    MailAddress addr = new MailAddress();
                    addr.FillFromBuffer(buffer);
                    ls.Add(addr);
                }
            }
        }
        private void WriteAttachments(BinaryWriter bw, List<Attachment> ls)
        {
            int count = ls.Count;
            bw.Write(count);
            foreach (Attachment att in ls)
            {
                if (att == null)
                {
                    WriteBytes(bw, null);
                }
                else
                {
                    WriteBytes(bw, att.ToArray());
                }
            }
        }
        private void ReadAttachments(BinaryReader br, List<Attachment> ls)
        {
            // Mirrors ReadAddress: the count says how many nested buffers follow, and each
            // non-null one becomes a new Attachment filled from it.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                byte[] buffer = ReadBytes(br);
                if (buffer == null)
                {
                    ls.Add(null);
                }
                else
                {
                    Attachment att = new Attachment();
                    att.FillFromBuffer(buffer);
                    ls.Add(att);
                }
            }
        }
        #endregion

        #region xml serialization
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);

            // Body is written under the element name MsgBody, not Body, and OnXmlDeserialize looks
            // for the same name.
            WriteString(node, "VER", VER.ToString());
            WriteString(node, "Subject", Subject);
            WriteString(node, "IsBodyHtml", IsBodyHtml ? "true" : "false");
            WriteString(node, "MsgBody", Body);

            // The From element is added whether or not From is set; SerializeDTO writes the object
            // inside it.
            var from = new XElement("From");
            node.Add(from);
            SerializeDTO(from, From);

            // Empty lists produce no element at all, so reading such XML leaves the matching list
            // unchanged.
            if (_To.Count > 0)
            {
                var addrs = new XElement("To");
                node.Add(addrs);
                SerializeDTOArray(addrs, _To.ToArray());
            }

            if (_CC.Count > 0)
            {
                var addrs = new XElement("CC");
                node.Add(addrs);
                SerializeDTOArray(addrs, _CC.ToArray());
            }

            if (_Bcc.Count > 0)
            {
                // Bcc is written as BCC and linked resources as LinkedResource, and the reader
                // matches these names through IsEqual.
                var addrs = new XElement("BCC");
                node.Add(addrs);
                SerializeDTOArray(addrs, _Bcc.ToArray());
            }

            if (_Attachments.Count > 0)
            {
                var atts = new XElement("Attachments");
                node.Add(atts);
                SerializeDTOArray(atts, _Attachments.ToArray());
            }

            if (_LinkedResources.Count > 0)
            {
                var atts = new XElement("LinkedResource");
                node.Add(atts);
                SerializeDTOArray(atts, _LinkedResources.ToArray());
            }
        }
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            IEnumerable<XElement> children = node.Elements();
            foreach (XElement c in children)
            {
                string name = c.Name.ToString();
                // The version element is skipped explicitly; any other unrecognised element is
                // ignored by falling through every branch.
                if (IsEqual(name, "VER"))
                {
                    continue;
                }
                else if (IsEqual(name, "Subject"))
                {
                    Subject = c.Value;
                }
                else if (IsEqual(name, "MsgBody"))
                {
                    Body = c.Value;
                }
                else if (IsEqual(name, "IsBodyHtml"))
                {
                    IsBodyHtml = IsTrue(c.Value);
                }
                else if (IsEqual(name, "From"))
                {
                    SupportedTypes t;
                    // The type reported through t is not used, and the as cast leaves From null
                    // when the element does not hold a MailAddress.
                    From = DeserializeObject(c, out t) as MailAddress;
                }
                else if (IsEqual(name, "To"))
                {
                    MailAddress[] buffers = (MailAddress[])DeserializeDTOArray(c);
                    // AddRange appends to the existing list, so deserializing into an object that
                    // already has recipients keeps them.
                    _To.AddRange(buffers);
                }
                else if (IsEqual(name, "CC"))
                {
                    MailAddress[] buffers = (MailAddress[])DeserializeDTOArray(c);
                    _CC.AddRange(buffers);
                }
                else if (IsEqual(name, "BCC"))
                {
                    MailAddress[] buffers = (MailAddress[])DeserializeDTOArray(c);
                    _Bcc.AddRange(buffers);
                }
                else if (IsEqual(name, "Attachments"))
                {
                    // The cast expects DeserializeDTOArray to return an Attachment array for this
                    // element; any other array type throws InvalidCastException.
                    Attachment[] buffers = (Attachment[])DeserializeDTOArray(c);
                    _Attachments.AddRange(buffers);
                }
                else if (IsEqual(name, "LinkedResource"))
                {
                    Attachment[] buffers = (Attachment[])DeserializeDTOArray(c);
                    _LinkedResources.AddRange(buffers);
                }
            }
        }
        #endregion
    }
}
