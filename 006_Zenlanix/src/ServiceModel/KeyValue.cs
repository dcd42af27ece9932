/*
 * Three sealed transfer objects pair a key with a string Value and four string tags, differing
 * only in the key's type: string, 32-bit integer or 64-bit integer. Each overrides the binary and
 * XML hooks of DataTransferObject2, calling the base hook first and then handling its own members.
 * The binary form is a version byte followed by the members in a fixed order, and the read side
 * must consume them in exactly the order the write side emits them. The XML form uses one child
 * element per member, and readers skip element names they do not recognise.
 */
using System.Xml.Linq;
using System.IO;
using System.Runtime.Serialization;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// Key-value record whose key is a string; in the binary stream the key is written and read as
    /// a length-prefixed string, like the other five members.
    /// </summary>
    [DataContract]
    public sealed class StringKeyValue : DataTransferObject2
    {
        /// <summary>
        /// Format version written as the first byte after the base data in the binary stream and as
        /// the VER element in XML.
        /// </summary>
        private const byte VER = 0;

        #region Methods...
        /// <summary>
        /// Reads the base data, then the version byte, then the six strings in the same order
        /// OnSerialize writes them; any change to one order must be made to the other.
        /// </summary>
        protected override void OnDeserialize(System.IO.BinaryReader br)
        {
            base.OnDeserialize(br);
            byte ver = br.ReadByte();

            Key = br.ReadString();
            Value = br.ReadString();
            Tag1 = br.ReadString();
            Tag2 = br.ReadString();
            Tag3 = br.ReadString();
            Tag4 = br.ReadString();
        }
        protected override void OnSerialize(System.IO.BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);
            WriteString(bw, Key);
            WriteString(bw, Value);
            WriteString(bw, Tag1);
            WriteString(bw, Tag2);
            WriteString(bw, Tag3);
            WriteString(bw, Tag4);
        }
        /// <summary>
        /// Scans every child element and assigns by name; a member whose element is absent keeps
        /// its current value, and unrecognised names fall through every branch and are ignored.
        /// </summary>
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                // The version element carries no data for this object, so it is skipped instead of
                // being assigned.
                if (IsEqual(name, "VER")) continue;
                else if (IsEqual(name, "KEY")) Key = e.Value;
                else if (IsEqual(name, "Value")) Value = e.Value;
                else if (IsEqual(name, "Tag1")) Tag1 = e.Value;
                else if (IsEqual(name, "Tag2")) Tag2 = e.Value;
                else if (IsEqual(name, "Tag3")) Tag3 = e.Value;
                else if (IsEqual(name, "Tag4")) Tag4 = e.Value;
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            // The version is written as decimal text, so version 0 becomes the element value "0".
            WriteString(node, "VER", VER.ToString());
            WriteString(node, "Key", Key);
            WriteString(node, "Value", Value);
            WriteString(node, "Tag1", Tag1);
            WriteString(node, "Tag2", Tag2);
            WriteString(node, "Tag3", Tag3);
            WriteString(node, "Tag4", Tag4);
        }
        #endregion

        #region Properties...
        [DataMemberAttribute]
        public string Key { get; set; }

        [DataMemberAttribute]
        public string Value { get; set; }

        [DataMemberAttribute]
        public string Tag1 { get; set; }

        [DataMemberAttribute]
        public string Tag2 { get; set; }

        [DataMemberAttribute]
        public string Tag3 { get; set; }

        [DataMemberAttribute]
        public string Tag4 { get; set; }
        #endregion
    }

    /// <summary>
    /// Key-value record whose key is a 32-bit integer; in the binary stream the key takes 4 bytes,
    /// where a string key would be length-prefixed.
    /// </summary>
    [DataContract]
    public sealed class IntKeyValue : DataTransferObject2
    {
        private const byte VER = 0;


        #region Methods...
        protected override void OnDeserialize(System.IO.BinaryReader br)
        {
            base.OnDeserialize(br);
            byte ver = br.ReadByte();

            // ReadInt32 consumes the 4 bytes written by bw.Write(int) in OnSerialize, keeping the
            // following string reads aligned.
            Key = br.ReadInt32();
            Value = br.ReadString();
            Tag1 = br.ReadString();
            Tag2 = br.ReadString();
            Tag3 = br.ReadString();
            Tag4 = br.ReadString();
        }
        protected override void OnSerialize(System.IO.BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);
            bw.Write(Key);
            WriteString(bw, Value);
            WriteString(bw, Tag1);
            WriteString(bw, Tag2);
            WriteString(bw, Tag3);
            WriteString(bw, Tag4);
        }
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                // The key element is parsed with int.Parse, which throws if its text is not a
                // 32-bit integer, for example "abc" or "3000000000".
                if (IsEqual(name, "VER")) continue;
                else if (IsEqual(name, "KEY")) Key = int.Parse(e.Value);
                else if (IsEqual(name, "Value")) Value = e.Value;
                else if (IsEqual(name, "Tag1")) Tag1 = e.Value;
                else if (IsEqual(name, "Tag2")) Tag2 = e.Value;
                else if (IsEqual(name, "Tag3")) Tag3 = e.Value;
                else if (IsEqual(name, "Tag4")) Tag4 = e.Value;
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            WriteString(node, "VER", VER.ToString());
            // The integer key is stored as its decimal text, for example 42 becomes "42", which
            // the reader turns back into a number with int.Parse.
            WriteString(node, "Key", Key.ToString());
            WriteString(node, "Value", Value);
            WriteString(node, "Tag1", Tag1);
            WriteString(node, "Tag2", Tag2);
            WriteString(node, "Tag3", Tag3);
            WriteString(node, "Tag4", Tag4);
        }
        #endregion

        #region Properties...
        [DataMemberAttribute]
        public int Key { get; set; }

        [DataMemberAttribute]
        public string Value { get; set; }

        [DataMemberAttribute]
        public string Tag1 { get; set; }

        [DataMemberAttribute]
        public string Tag2 { get; set; }

        [DataMemberAttribute]
        public string Tag3 { get; set; }

        [DataMemberAttribute]
        public string Tag4 { get; set; }
        #endregion
    }

    /// <summary>
    /// Key-value record whose key is a 64-bit integer; in the binary stream the key takes 8 bytes,
    /// written by bw.Write(long) and read back by ReadInt64.
    /// </summary>
    [DataContract]
    public sealed class Int64KeyValue : DataTransferObject2
    {
        private const byte VER = 0;


        #region Methods...
        protected override void OnDeserialize(System.IO.BinaryReader br)
        {
            base.OnDeserialize(br);
            byte ver = br.ReadByte();

            // ReadInt64 must match the 8-byte write of the key, or every string read after it
            // would start at the wrong offset.
            Key = br.ReadInt64();
            Value = br.ReadString();
            Tag1 = br.ReadString();
            Tag2 = br.ReadString();
            Tag3 = br.ReadString();
            Tag4 = br.ReadString();
        }
        protected override void OnSerialize(System.IO.BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);
            bw.Write(Key);
            WriteString(bw, Value);
            WriteString(bw, Tag1);
            WriteString(bw, Tag2);
            WriteString(bw, Tag3);
            WriteString(bw, Tag4);
        }
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                // The key is parsed with long.Parse, so values above the 32-bit range such as
                // "5000000000" are accepted, while non-numeric text throws.
                if (IsEqual(name, "VER")) continue;
                else if (IsEqual(name, "KEY")) Key = long.Parse(e.Value);
                else if (IsEqual(name, "Value")) Value = e.Value;
                else if (IsEqual(name, "Tag1")) Tag1 = e.Value;
                else if (IsEqual(name, "Tag2")) Tag2 = e.Value;
                else if (IsEqual(name, "Tag3")) Tag3 = e.Value;
                else if (IsEqual(name, "Tag4")) Tag4 = e.Value;
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            WriteString(node, "VER", VER.ToString());
            // The 64-bit key is stored as decimal text and parsed back with long.Parse on read.
            WriteString(node, "Key", Key.ToString());
            WriteString(node, "Value", Value);
            WriteString(node, "Tag1", Tag1);
            WriteString(node, "Tag2", Tag2);
            WriteString(node, "Tag3", Tag3);
            WriteString(node, "Tag4", Tag4);
        }
        #endregion
               
        #region Properties...
        [DataMemberAttribute]
        public long Key { get; set; }

        [DataMemberAttribute]
        public string Value { get; set; }

        [DataMemberAttribute]
        public string Tag1 { get; set; }

        [DataMemberAttribute]
        public string Tag2 { get; set; }

        [DataMemberAttribute]
        public string Tag3 { get; set; }

        [DataMemberAttribute]
        public string Tag4 { get; set; }
        #endregion
    }
}
