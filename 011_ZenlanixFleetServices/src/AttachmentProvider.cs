/*
 * Client-side proxy for a remote attachment service, plus the data objects it exchanges and
 * helpers for preparing uploads. AttachmentProvider forwards each operation by name through the
 * inherited Invoke_ and InvokeAsync_ calls. Its static constructor first registers the attachment,
 * extension and GeoAddress types with the base class. SplitFileBlocks cuts a file into chunks, and
 * UploadBlobByBlocks sends them one per call. GetAttachmentData unpacks the raw payload from
 * _GetAttachmentData into a file name and bytes. AttachmentItem and AttachmentExtensionInfo
 * convert to and from a separator-delimited text form, with an item's extensions nested inside it
 * as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

using System.Threading.Tasks;

using Zenlanix.Standard;


namespace Zenlanix.Fleet.Services
{
    public class AttachmentProvider : Zenlanix.Standard.RemoteClientBase, IAttachmentProvider
    {
        /// <summary>
        /// ServiceTypeClassName reports the interface's full name, not this class's name.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAttachmentProvider).FullName;

        public static Type[] DataTypes = new Type[]
        {
            typeof(AttachmentExtensionInfo),typeof(AttachmentExtensionInfo[]),
            typeof(AttachmentItem),typeof(AttachmentItem[]),
            typeof(GeoAddress), typeof(GeoAddress[])
        };
        /// <summary>
        /// Runs once, before the type is first used, so DataTypes is registered before any instance
        /// makes a call.
        /// </summary>
        static AttachmentProvider()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Appends the pieces of buffer to blocks in order, each blocksize bytes except the last,
        /// which holds the remainder. For a 10-byte buffer and blocksize 4 the loop adds blocks of
        /// 4, 4 and 2. For 8 bytes it adds 4 and 4, because the final branch also takes a block
        /// that ends exactly at the buffer's end.
        /// </summary>
        public static void SplitFileBlocks(byte[] buffer, int blocksize, List<byte[]> blocks)
        {
            // A buffer that fits in one block, including an empty one, is added as is rather than
            // copied, so that block shares memory with the caller's array.
            if (buffer.Length <= blocksize)
            {
                blocks.Add(buffer);
                return;
            }

            int pos = 0;
            for(;;)
            {
                // Last block: copies whatever remains from pos, anywhere from 1 up to blocksize
                // bytes.
                if (pos + blocksize >= buffer.Length)
                {
                    var a = new byte[buffer.Length - pos];
                    Buffer.BlockCopy(buffer, pos, a, 0, a.Length);
                    blocks.Add(a);
                    break;
                }
                else
                {
                    var a = new byte[blocksize];
                    Buffer.BlockCopy(buffer, pos, a, 0, blocksize);
                    pos += blocksize;
                    blocks.Add(a);
                }
            }
        }

        /// <summary>
        /// Returns the text from the last dot, such as ".png" for "photo.png". A null, empty or
        /// whitespace name gives ".jpg". A name with no dot, a dot only at the start, or a dot at
        /// the very end (such as "file.") is returned whole rather than as an extension.
        /// </summary>
        public static string GetFileExtention(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
                return ".jpg";

            int p = filename.LastIndexOf('.');
            if (p > 0 && p < filename.Length-1)
                return filename.Substring(p);

            return filename;
        }

        public AttachmentProvider(string[] servers)
        : base(servers) { }
        public AttachmentProvider(string[] servers, TransferChannelBase channel)
            : base(servers, channel) { }
        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public long AddAttachment(string custid, string source, string sourceid, string filename, string notes, byte[] filedata)
        {
            return Invoke_<long>("AddAttachment", custid, source, sourceid, filename, notes, filedata);
        }

        public void DeleteAttachment(string custid, long attachmentid)
        {
            Invoke_("DeleteAttachment", custid, attachmentid);
        }
        public AttachmentItem[] GetAttachmentItems(string custid, string source, string sourceid)
        {
            return Invoke_<AttachmentItem[]>("GetAttachmentItems", custid, source, sourceid);
        }

        /// <summary>
        /// Returns the packed form that GetAttachmentData unpacks into a file name and file bytes.
        /// </summary>
        public byte[] _GetAttachmentData(string custid, long attachmentid)
        {
            return Invoke_<byte[]>("_GetAttachmentData", custid, attachmentid);
        }

        /// <summary>
        /// return tuple ITEM 1 = filename, ITEM 2 = FILEDATA
        /// </summary>
        public Tuple<string,byte[]> GetAttachmentData(string custid, long attachmentid)
        {
            byte[] _b = _GetAttachmentData(custid, attachmentid);
            // A null or empty payload yields null rather than a tuple.
            if (_b == null || _b.Length == 0)
                return null;

            using(var ms = new MemoryStream(_b, false))
            {
                using(var _br = new BinaryReader(ms, Encoding.UTF8))
                {
                    // Payload layout: a BinaryReader string (the length-prefixed UTF-8 file name),
                    // then a 4-byte length, then that many file bytes; the reads must stay in this
                    // order.
                    string filename = _br.ReadString();
                    int filelength = _br.ReadInt32();
                    // If the payload ends early, ReadBytes returns fewer bytes than filelength
                    // instead of throwing.
                    var filedata = _br.ReadBytes(filelength);

                    return new Tuple<string, byte[]>(filename, filedata);
                }
            }
        }

        /// <summary>
        /// break the file contents into small blocks and then upload one by one
        /// </summary>
        public void UploadBlobByBlocks(string custid, string fileid, string source, string sourceid, int filetotallength, int totalblocks, int blockid, byte[] filedata)
        {
            // Each call sends one block under a shared fileid, together with the whole file's
            // length, the block count and this block's number; SplitFileBlocks can produce the
            // blocks in order.
            Invoke_("UploadBlobByBlocks", custid, fileid, source, sourceid, filetotallength, totalblocks, blockid, filedata);
        }

        public async Task UploadBlobByBlocksAsync(string custid, string fileid, string source, string sourceid, int filetotallength, int totalblocks, int blockid, byte[] filedata)
        {
            // Calls the same remote operation as the synchronous form, awaited through
            // InvokeAsync_.
            await InvokeAsync_("UploadBlobByBlocks", custid, fileid, source, sourceid, filetotallength, totalblocks, blockid, filedata);
        }
    }

    /// <summary>
    /// Attachment record that travels as text: eight fields joined by char 170, with the extension
    /// list written as XML in the last field.
    /// </summary>
    public class AttachmentItem : TextableDTO
    {
        public long ID { get; set; }
        public string FileName { get; set; }

        public string Source { get; set; }
        public string SourceID { get; set; }

        public string AddedByUserName { get; set; }
        public string Notes { get; set; } = string.Empty;
        public DateTime AddedOn { get; set; }

        /// <summary>
        /// Public field rather than a property. LoadText adds to it without clearing, so loading
        /// into a used instance keeps the earlier extensions.
        /// </summary>
        public List<AttachmentExtensionInfo> Extensions = new List<AttachmentExtensionInfo>();

        /// <summary>
        /// Text fields must not contain this character, because LoadText splits on every occurrence
        /// and later fields would shift.
        /// </summary>
        private const char SPLITCHAR = (char)170;
        public override void LoadText(string txt)
        {
            // Needs at least eight parts; a shorter text throws IndexOutOfRangeException at the
            // first missing index.
            var tt = txt.Split(SPLITCHAR);
            ID = ParseInt64(tt[0]);
            FileName = tt[1];

            Source = tt[2];
            SourceID = tt[3];

            AddedByUserName = tt[4];
            Notes = tt[5];

            AddedOn = ParseDateTime(tt[6]).Value;

            // An empty eighth field means no extensions were written.
            if (!string.IsNullOrWhiteSpace(tt[7]))
            {
                AttachmentExtensionInfo.FromXml(tt[7], this.Extensions);
            }
        }

        /// <summary>
        /// Writes the fields in the same order LoadText reads them.
        /// </summary>
        public override void ToString(StringBuilder sb)
        {
            Append(sb, ID);
            Append(sb, SPLITCHAR, FileName);

            Append(sb, SPLITCHAR, Source);
            Append(sb, SPLITCHAR, SourceID);

            Append(sb, SPLITCHAR, AddedByUserName);
            Append(sb, SPLITCHAR, Notes);
            Append(sb, SPLITCHAR, AddedOn);
            // The separator is written even with no extensions, so the text always has the eighth
            // field LoadText indexes. An item with no extensions ends in char 170 and splits into
            // eight parts, the last one empty.
            sb.Append(SPLITCHAR);
            if (this.Extensions.Count > 0)
            {
                var xmldoc = AttachmentExtensionInfo.ToXml(this.Extensions);
                sb.Append(xmldoc.InnerXml);
            }
        }
    }


    /// <summary>
    /// Key/value pair with two encodings: XML, used inside AttachmentItem, and a two-field text
    /// form.
    /// </summary>
    public class AttachmentExtensionInfo : TextableDTO
    {

        private const char SPLITCHAR = (char)170;
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Adds one Extension element per entry under the root from XmlHelper.CreateXmlDocument,
        /// each holding Key and Value child elements.
        /// </summary>
        public static XmlDocument ToXml(IEnumerable<AttachmentExtensionInfo> extensions)
        {
            var doc = XmlHelper.CreateXmlDocument();
            foreach(var it in extensions)
            {
                var node = XmlHelper.AppendChildNode(doc.DocumentElement, "Extension", string.Empty);
                ToXml(node, it);
            }
            return doc;
        }

        /// <summary>
        /// Reverse of the list ToXml: every child of the root element, whatever its name, becomes
        /// one entry appended to ls. Blank input adds nothing; malformed XML makes LoadXml throw
        /// XmlException.
        /// </summary>
        public static void FromXml(string xmlstr, List<AttachmentExtensionInfo> ls)
        {
            if (string.IsNullOrWhiteSpace(xmlstr))
                return;

            XmlDocument doc = new XmlDocument();
            // With no resolver set, external resources referenced by the XML are not fetched
            // during loading.
            doc.XmlResolver = null;
            doc.LoadXml(xmlstr);
            foreach(XmlNode it in doc.DocumentElement.ChildNodes)
            {
                var a = FromXml(it);
                ls.Add(a);
            }
        }

        public static void ToXml(XmlNode node, AttachmentExtensionInfo ei)
        {
            XmlHelper.AppendChildNode(node, "Key", ei.Key);
            XmlHelper.AppendChildNode(node, "Value", ei.Value);
        }

        /// <summary>
        /// Element names match case-insensitively and other children are ignored. A missing Key or
        /// Value stays null, and a repeated one keeps the last text.
        /// </summary>
        public static AttachmentExtensionInfo FromXml(XmlNode node)
        {
            var ei = new AttachmentExtensionInfo();
            foreach(XmlNode it in node.ChildNodes)
            {
                if(string.Compare(it.Name, "Key", true) == 0)
                {
                    ei.Key = it.InnerText;
                }
                else if(string.Compare(it.Name, "Value", true) == 0)
                {
                    ei.Value = it.InnerText;
                }
            }
            return ei;
        }

        /// <summary>
        /// Expects at least two parts split on char 170; fewer throws IndexOutOfRangeException.
        /// </summary>
        public override void LoadText(string txt)
        {
            var ss = txt.Split(SPLITCHAR);
            this.Key = ss[0];
            this.Value = ss[1];
        }

        public override void ToString(StringBuilder sb)
        {
            Append(sb, Key);
            Append(sb, SPLITCHAR, Value);
        }

    }
}
