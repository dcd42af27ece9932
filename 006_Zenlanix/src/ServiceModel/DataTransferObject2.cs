/*
 * Gives subclasses a common way to turn themselves into bytes or XML and back, by overriding the
 * virtual OnSerialize/OnDeserialize and OnXmlSerialize/OnXmlDeserialize hooks that the public
 * entry methods call. ToArray and FillFromBuffer frame the subclass payload with one leading
 * version byte, while ToXml and FillFromXml pass an element straight to the XML hooks. The static
 * helpers encode single values, length-prefixed arrays and dictionaries, and
 * SerializeObject/DeserializeObject add a SupportedTypes tag so a value of any listed type can be
 * written and later read without the reader knowing its type in advance. Nested objects of this
 * class are stored with their type's full name and rebuilt through reflection, falling back to a
 * static registry of types filled by RegisterKnownTypes.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;  

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// This is a portable object that can be used for serializing/deserializing
    /// through wire( tcp, http ), or through disk. Both binary and Xml are supported.
    /// To create your data type:
    /// 1. Inherite this class
    /// 2. Implement methods OnSerialize/OnDeserialize for serializing/deserializing
    ///    with bytes.
    /// 3. Implement methods OnXmlSerialize/OnXmlDeserialize for serializing/deserializing
    ///    with xml
    /// 
    /// note:
    /// why don't I just implement abstract methods on the base class? 
    /// = Answer: I don't wanna make the standard really restrict.
    /// </summary>
    [DataContract]
    public class DataTransferObject2 : IDisposable
    {
        /// <summary>
        /// Written as the first byte of every ToArray buffer; FillFromBuffer reads that byte and
        /// discards it without comparing it, so changing this constant alone does not change how
        /// buffers are read.
        /// </summary>
        const byte VER = 0;

        // -----------------------------------------
        //  class level functions
        // -----------------------------------------
        protected static bool IsTrue(string s)
        {
            // Accepts "true", "yes" or "1" in any letter case, and everything else, including
            // null, "0" and "", gives false. It reads every isNull attribute and boolean text, so
            // both the "1" written by these helpers and the "True" produced by bool.ToString come
            // back as true.
            if (string.Compare(s, "true", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(s, "yes", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(s, "1", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ordinal, case-insensitive equality, used to match child element names so that "Name" and
        /// "name" select the same node.
        /// </summary>
        protected static bool IsEqual(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }

        // We need to keep an enumerable dictionary for all the known
        // types that are supported by this Props class, since we 
        // are utimately able to serialize all these types
        static Dictionary<string, Type> _KnownTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Returns a new array copied from the registry at the time of the call; types registered
        /// afterwards do not appear in an array already returned.
        /// </summary>
        public static Type[] KnownTypes
        {
            get
            {
                return _KnownTypes.Values.ToArray();
            }
        }

        /// <summary>
        /// The registry is keyed by Type.FullName, so registering a second type with the same full
        /// name replaces the first. GetDTOType consults it only when Type.GetType cannot resolve a
        /// name read from a stream or document.
        /// </summary>
        public static void RegisterKnownTypes( Type tp )
        {
            _KnownTypes[tp.FullName] = tp;
        }

        /// <summary>
        /// A null sequence is ignored; otherwise each type is stored under its full name with the
        /// same replace-on-duplicate rule as the single-type overload.
        /// </summary>
        public static void RegisterKnownTypes(IEnumerable<Type> types)
        {
            if (types == null)
                return;
            foreach (Type tp in types)
                _KnownTypes[tp.FullName] = tp;
        }

        // -----------------------------------------
        //  to be overwritten by real type, for binary or xml
        // -----------------------------------------

        /// <summary>
        /// The overrided class should read value since we can't 
        /// write generic ?( which does not exist right now! )
        /// </summary>
        /// <param name="bw"></param>
        protected virtual void OnSerialize(BinaryWriter bw) { }

        /// <summary>
        /// The overrided class should write value since we can't 
        /// read a generic ?( which does not exist right now! )
        /// </summary>
        /// <param name="br"></param>
        protected virtual void OnDeserialize(BinaryReader br) { }

        /// <summary>
        /// All four hooks are empty by default, so a subclass that overrides none of them produces
        /// just the version byte from ToArray and an empty root element from ToXml.
        /// </summary>
        protected virtual void OnXmlSerialize(XElement node) { }

        /// <summary>
        /// Receives the same element that OnXmlSerialize filled, so a subclass reads back the child
        /// nodes it wrote, by the names it chose.
        /// </summary>
        protected virtual void OnXmlDeserialize(XElement node) { }
        
        // -----------------------------------------
        //  entrance functions
        // -----------------------------------------
        public XDocument ToXml()
        {
            // The subclass content becomes the children of a single element named "root";
            // FillFromXml(XDocument) hands doc.Root back to the hook, so a document produced here
            // reads back with the same structure.
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("root")
                );

            // serialize this object
            this.ToXml(doc.Root);

            return doc;
        }

        /// <summary>
        /// Writes into the caller's element without creating a wrapper, which is how SerializeDTO
        /// places a nested object's children inside an element that already carries its objtype,
        /// isNull and class attributes.
        /// </summary>
        public void ToXml(XElement node)
        {
            OnXmlSerialize(node);
        }

        /// <summary>
        /// Overridden to return the object's XML text on one line, so string formatting or logging
        /// of an instance shows its serialized form.
        /// </summary>
        public override string ToString()
        {
            XDocument doc = ToXml();
            // The document is saved through a UTF-8 writer into memory and read back as a string,
            // so the result includes the XML declaration that ToXml adds.
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    // DisableFormatting writes the XML without indentation or line breaks.
                    doc.Save(sw, SaveOptions.DisableFormatting);
                    // The writer buffers text, so it is flushed before the stream is rewound;
                    // without Flush the stream would be short, and without resetting Position the
                    // reader would start at the end and return an empty string.
                    sw.Flush();
                    ms.Position = 0;
                    // Encoding.UTF8 makes the writer emit a byte order mark; the reader detects
                    // that mark and leaves it out of the returned text.
                    using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Parses the whole string first, so malformed XML throws from XDocument.Parse before any
        /// hook runs; it is virtual so a subclass can replace the parse step.
        /// </summary>
        public virtual void FromXmlString(string xmlstr)
        {
            XDocument doc = XDocument.Parse(xmlstr);
            FillFromXml(doc);
        }

        /// <summary>
        /// Buffer layout: one VER byte followed by whatever OnSerialize writes; strings written by
        /// BinaryWriter here are UTF-8 with a length prefix.
        /// </summary>
        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8))
                {
                    bw.Write(VER);
                    OnSerialize(bw);
                    // Flushing before ToArray makes sure every byte the hook wrote is in the
                    // memory stream when the array is copied out.
                    bw.Flush();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Hands the element straight to OnXmlDeserialize; the element is expected to be the one
        /// ToXml(XElement) filled, not its parent.
        /// </summary>
        public void FillFromXml(XElement node)
        {
            OnXmlDeserialize(node);
        }

        /// <summary>
        /// Uses the document root, which matches the "root" element ToXml() creates around the
        /// subclass content.
        /// </summary>
        public void FillFromXml(XDocument doc)
        {
            FillFromXml(doc.Root);
        }

        /// <summary>
        /// The stream is opened read-only over the caller's buffer; an empty buffer makes ReadByte
        /// throw EndOfStreamException before the hook runs.
        /// </summary>
        public void FillFromBuffer(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                using (BinaryReader br = new BinaryReader(ms, Encoding.UTF8))
                {
                    // skip the version byte
                    br.ReadByte();
                    // The binary stream carries no field names, so OnDeserialize must read values
                    // in exactly the order and with exactly the types OnSerialize wrote them.
                    OnDeserialize(br);
                }
            }
        }

        #region Read/Write helpers
        // -----------------------------------------
        //  Helper functions for reading/writing single values
        // -----------------------------------------
        public static void WriteString(BinaryWriter bw, string val)
        {
            // A null string is written as an empty one, so BinaryReader.ReadString returns ""
            // where the original was null.
            bw.Write(val == null ? string.Empty : val);
        }

        /// <summary>
        /// Returns the new child so callers can add attributes to it; a null value gives an empty
        /// element, whose Value also reads back as "".
        /// </summary>
        public static XElement WriteString(XElement parentnode, string nodename, string val)
        {
            XElement node = null;
            if (val == null)
                node = new XElement(nodename);
            else
                node = new XElement(nodename, val);
            parentnode.Add(node);
            return node;
        }

        /// <summary>
        /// Returns the text of the first direct child whose name matches case-insensitively, or the
        /// default when no child matches. XName.ToString includes a namespace in braces, so names
        /// in a namespace must be passed in that form to match.
        /// </summary>
        public static string ReadSubnode(XElement node, string subnodename, string defaultalue)
        {
            foreach (XElement n in node.Elements())
            {
                if (IsEqual(n.Name.ToString(), subnodename))
                    return n.Value;
            }
            return defaultalue;
        }

        /// <summary>
        /// XElement.Value concatenates all text inside the element, including text of nested
        /// elements.
        /// </summary>
        public static string ReadString(XElement node)
        {
            return node.Value;
        }

        /// <summary>
        /// Int32 length prefix, with -1 for null and 0 for empty, and no payload bytes in either
        /// case. For example {7, 8} becomes the four bytes of 2 in little-endian order followed by
        /// 7 and 8, six bytes in all.
        /// </summary>
        public static void WriteBytes(BinaryWriter bw, byte[] buffer)
        {
            int len = buffer == null ? -1 : buffer.Length;
            bw.Write(len);
            if (len > 0)
                bw.Write(buffer, 0, len);
        }

        /// <summary>
        /// Stores null-ness in the isNull attribute, "1" or "0", and the content as Base64 text, so
        /// null and empty arrays stay distinct even though both have empty text.
        /// </summary>
        public static XElement WriteBytes(XElement parentnode, string nodename, byte[] buffer)
        {
            XElement node = new XElement(nodename);
            node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, buffer == null ? "1" : "0"));
            if (buffer != null && buffer.Length != 0)
                node.Value = Convert.ToBase64String(buffer);
            else
                node.Value = string.Empty;
            parentnode.Add(node);
            return node;
        }

        /// <summary>
        /// Reverses WriteBytes(BinaryWriter): -1 or any other negative length gives null, 0 gives a
        /// new empty array, and otherwise that many bytes are read.
        /// </summary>
        public static byte[] ReadBytes(BinaryReader br)
        {
            int len = br.ReadInt32();
            if (len < 0)
                return null;
            if (len == 0)
                return new byte[0];
            // Refuses a length larger than the bytes left in a seekable stream before reading
            // them.
            EnsureAvailable(br, len);
            return br.ReadBytes(len);
        }

        /// <summary>
        /// A missing isNull attribute is treated as null, as is any value IsTrue accepts; otherwise
        /// empty or whitespace text gives an empty array and anything else must be valid Base64 or
        /// Convert throws FormatException.
        /// </summary>
        public static byte[] ReadBytes(XElement node)
        {
            XAttribute attr = node.Attribute(NODE_ATTRIBUTE_ISNULL);
            if (attr == null)
                return null;
            if (IsTrue(attr.Value))
                return null;

            string s = node.Value;
            if (string.IsNullOrWhiteSpace(s))
                return new byte[0];
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Uses ToString() with the current thread culture, and ReadDouble parses with the current
        /// culture too, so both ends read the decimal separator the same way only when they run
        /// under the same culture; the array helpers below use the invariant culture instead.
        /// </summary>
        public static XElement WriteFloat(XElement parentnode, string nodename, double value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        /// <summary>
        /// Same culture rule as the double overload, read back by ReadDecimal(XElement).
        /// </summary>
        public static XElement WriteFloat(XElement parentnode, string nodename, decimal value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        /// <summary>
        /// Empty or non-numeric text throws FormatException from double.Parse.
        /// </summary>
        public static double ReadDouble(XElement node)
        {
            return double.Parse(node.Value);
        }

        /// <summary>
        /// Parses with the current culture, matching WriteFloat(decimal).
        /// </summary>
        public static decimal ReadDecimal(XElement node)
        {
            return decimal.Parse(node.Value);
        }

        /// <summary>
        /// Each integer overload writes the value's decimal text as element content; the matching
        /// Read method parses it with the same type, and text outside that type's range makes Parse
        /// throw OverflowException.
        /// </summary>
        public static XElement WriteInteger(XElement parentnode, string nodename, Int16 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        public static XElement WriteInteger(XElement parentnode, string nodename, Int32 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        public static XElement WriteInteger(XElement parentnode, string nodename, Int64 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        public static XElement WriteInteger(XElement parentnode, string nodename, UInt16 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        public static XElement WriteInteger(XElement parentnode, string nodename, UInt32 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        public static XElement WriteInteger(XElement parentnode, string nodename, UInt64 value)
        {
            XElement node = new XElement(nodename, value.ToString());
            parentnode.Add(node);
            return node;
        }

        /// <summary>
        /// The Read methods parse node.Value directly, so an empty element throws FormatException
        /// rather than giving zero.
        /// </summary>
        public static Int16 ReadInt16(XElement node)
        {
            return Int16.Parse(node.Value);
        }

        public static Int32 ReadInt32(XElement node)
        {
            return Int32.Parse(node.Value);
        }

        public static Int64 ReadInt64(XElement node)
        {
            return Int64.Parse(node.Value);
        }

        public static UInt16 ReadUInt16(XElement node)
        {
            return UInt16.Parse(node.Value);
        }

        public static UInt32 ReadUInt32(XElement node)
        {
            return UInt32.Parse(node.Value);
        }

        public static UInt64 ReadUInt64(XElement node)
        {
            return UInt64.Parse(node.Value);
        }

        /// <summary>
        /// decimal.GetBits returns four ints, so this writes a count of 4 and then the four ints: 4
        /// + 16 = 20 bytes per decimal.
        /// </summary>
        public static void WriteDecimal(BinaryWriter bw, decimal v)
        {
            int[] bits = decimal.GetBits(v);
            int cnt = bits.Length;
            bw.Write(cnt);
            for (int i = 0; i < cnt; i++)
            {
                bw.Write(bits[i]);
            }
        }

        public static decimal ReadDecimal(BinaryReader br)
        {
            // The count read here is passed to the decimal(int[]) constructor, which accepts only
            // an array of four ints and throws ArgumentException otherwise.
            int cnt = br.ReadInt32();
            // Rejects a count larger than the remaining bytes of a seekable stream before
            // allocating the array.
            EnsureAvailable(br, cnt);
            int[] bits = new int[cnt];
            for (int i = 0; i < cnt; i++)
            {
                bits[i] = br.ReadInt32();
            }
            return new decimal(bits);
        }

        /// <summary>
        /// Only Ticks is stored, as 8 bytes, so DateTimeKind is not kept and ReadDateTime returns a
        /// value of kind Unspecified.
        /// </summary>
        public static void WriteDateTime(BinaryWriter bw, DateTime date)
        {
            long ticks = date.Ticks;
            bw.Write(ticks);
        }

        /// <summary>
        /// The format keeps milliseconds, so any ticks finer than one millisecond are dropped; e.g.
        /// 12:00:00.1234567 is written as "… 12:00:00.123".
        /// </summary>
        public static XElement WriteDateTime(XElement parentnode, string nodename, DateTime value)
        {
            return DataTransferObject2.WriteString(parentnode, nodename, value.ToString(DATE_TIME_FMT));
        }

        public static DateTime ReadDateTime(BinaryReader br)
        {
            // new DateTime(long) throws ArgumentOutOfRangeException when the ticks fall outside
            // the DateTime range.
            return new DateTime(br.ReadInt64());
        }

        /// <summary>
        /// Convert.ToDateTime parses with the current culture; the fixed year-month-day format
        /// written above is one it reads back.
        /// </summary>
        public static DateTime ReadDateTime(XElement node)
        {
            return Convert.ToDateTime(node.Value);
        }
        #endregion


        #region New Protected Class Functions
        /// <summary>
        /// We serialize a supported object to 
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="obj">supported type</param>
        protected static void SerializeObject(BinaryWriter bw, object obj)
        {
            // Every value starts with one SupportedTypes tag byte followed by a payload that
            // depends on the tag; DeserializeObject switches on the same tags, so a new type has
            // to be added in both places with matching payloads. A null object writes only the
            // tag.
            SupportedTypes spt = SupportedTypes.Null;
            if( obj == null )
            {
                bw.Write((byte)spt);
                return; 
            }

            // The runtime type is used below to recognise integer arrays by their type name.
            Type tp = obj.GetType(); 

            if (obj is string)
            {
                spt = SupportedTypes.String;
                bw.Write((byte)spt);
                // BinaryWriter writes the string as UTF-8 after a 7-bit encoded length prefix.
                bw.Write(obj.ToString());
            }
            else if (obj is byte) // byte is a value type
            {
                spt = SupportedTypes.Byte;
                bw.Write((byte)spt);
                bw.Write((byte)obj);
            }
            else if (obj is Int16)
            {
                spt = SupportedTypes.Int16;
                bw.Write((byte)spt);
                bw.Write((Int16)obj);
            }
            else if (obj is Int32)
            {
                spt = SupportedTypes.Int32;
                bw.Write((byte)spt);
                bw.Write((Int32)obj);
            }
            else if (obj is Int64)
            {
                spt = SupportedTypes.Int64;
                bw.Write((byte)spt);
                bw.Write((Int64)obj);
            }
            else if (obj is UInt16)
            {
                spt = SupportedTypes.UInt16;
                bw.Write((byte)spt);
                bw.Write((UInt16)obj);
            }
            else if (obj is UInt32)
            {
                spt = SupportedTypes.UInt32;
                bw.Write((byte)spt);
                bw.Write((UInt32)obj);
            }
            else if (obj is UInt64)
            {
                spt = SupportedTypes.UInt64;
                bw.Write((byte)spt);
                bw.Write((UInt64)obj);
            }
            else if (obj is double)
            {
                spt = SupportedTypes.Double;
                bw.Write((byte)spt);
                bw.Write((double)obj);
            }
            else if (obj is decimal)
            {
                spt = SupportedTypes.Decimal;
                bw.Write((byte)spt);
                // The payload is the 20-byte form from WriteDecimal, so this value takes 21 bytes
                // with its tag.
                DataTransferObject2.WriteDecimal(bw, (decimal)obj);
            }
            else if (obj is DateTime)
            {
                spt = SupportedTypes.DateTime;
                bw.Write((byte)spt);
                DataTransferObject2.WriteDateTime(bw, (DateTime)obj);
            }
            else if (obj is byte[] )
            {
                spt = SupportedTypes.ByteArray;
                bw.Write((byte)spt);
                // obj is not null here, so the length is never -1 and an empty array writes 0 with
                // no payload.
                byte[] bz = (byte[])obj;
                int len = bz.Length; 
                bw.Write(len);
                if (len > 0)
                    bw.Write(bz, 0, len);
            }
            else if (obj is DataTransferObject2)
            {
                spt = SupportedTypes.DataTransObject;
                bw.Write((byte)spt);
                DataTransferObject2 dto = (DataTransferObject2)obj;
                // The full type name lets the reader recreate the exact subclass through
                // GetDTOType; the nested bytes that follow are the object's own ToArray output,
                // including its version byte.
                bw.Write(dto.GetType().FullName); // store type name first                 
                byte[] bz = dto.ToArray();
                int len = bz.Length; 
                bw.Write(len); 
                bw.Write(bz, 0, len);
            }
            else if (obj is string[])
            {
                spt = SupportedTypes.StringArray;
                bw.Write((byte)spt);
                SerializeStringArray(bw, (string[])obj);
            }
            else if (string.Compare(tp.Name, TP_Int16ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.Int16Array;
                bw.Write((byte)spt);
                SerializeInt16Array(bw, (Int16[])obj);
            }
            else if (string.Compare(tp.Name, TP_Int32ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.Int32Array;
                bw.Write((byte)spt);
                SerializeInt32Array(bw, (Int32[])obj);
            }
            else if (string.Compare(tp.Name, TP_Int64ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.Int64Array;
                bw.Write((byte)spt);
                SerializeInt64Array(bw, (Int64[])obj);
            }
            else if (string.Compare(tp.Name, TP_UInt16ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.UInt16Array;
                bw.Write((byte)spt);
                SerializeUInt16Array(bw, (UInt16[])obj);
            }
            else if (string.Compare(tp.Name, TP_UInt32ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.UInt32Array;
                bw.Write((byte)spt);
                SerializeUInt32Array(bw, (uint[])obj);
            }
            else if (string.Compare(tp.Name, TP_UInt64ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                spt = SupportedTypes.UInt64Array;
                bw.Write((byte)spt);
                SerializeUInt64Array(bw, (ulong[])obj);
            }
            else if (obj is double[])
            {
                spt = SupportedTypes.DoubleArray;
                bw.Write((byte)spt);
                SerializeDoubleArray(bw, (double[])obj);
            }
            else if (obj is decimal[])
            {
                spt = SupportedTypes.DecimalArray;
                bw.Write((byte)spt);
                SerializeDecimalArray(bw, (decimal[])obj);
            }
            else if (obj is DateTime[])
            {
                spt = SupportedTypes.DateTimeArray;
                bw.Write((byte)spt);
                SerializeDateTimeArray(bw, (DateTime[])obj);
            }
            else if (obj is DataTransferObject2[])
            {
                spt = SupportedTypes.DataTransObjectArray;
                bw.Write((byte)spt);
                SerializeDTOArray(bw, (DataTransferObject2[])obj);
            }
            else if (obj is bool)
            {
                // A bool payload is a single byte.
                spt = SupportedTypes.Boolean; 
                bw.Write((byte)spt);
                bw.Write((bool)obj);
            }
            else if (obj is bool[])
            {
                spt = SupportedTypes.BooleanArray;
                bw.Write((byte)spt);
                SerializeBooleanArray(bw, (bool[])obj); 
                
            }
            else
            {
                // There are some types that are unknown to me
                spt = SupportedTypes.Unknown;
                bw.Write((byte)spt);
            }
        }

        /// <summary>
        /// Array layout used by every binary array helper: an Int32 count, -1 for null, then the
        /// elements in index order. Two DateTimes therefore take 4 + 2 × 8 = 20 bytes.
        /// </summary>
        public static void SerializeDateTimeArray(BinaryWriter bw, DateTime[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                DataTransferObject2.WriteDateTime(bw, values[i]);

            }
        }

        /// <summary>
        /// A negative count gives null, matching the -1 written for a null array.
        /// </summary>
        public static DateTime[] DeserializeDateTimeArray(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;
            
            // Each element takes at least one byte, so a count larger than the remaining bytes of
            // a seekable stream cannot be valid and fails here instead of allocating a very large
            // array.
            EnsureAvailable(br, cnt);
            DateTime[] values = new DateTime[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = ReadDateTime(br);
            }
            return values;
        }

        public static void SerializeStringArray(BinaryWriter bw, string[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // BinaryWriter.Write(string) throws on null, so a null element is written as the
                // NULL_STRING marker instead.
                bw.Write(values[i] == null ? NULL_STRING : values[i]);
            }
        }

        public static string[] DeserializeStringArray(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;


            EnsureAvailable(br, cnt);
            string[] values = new string[cnt];
            for (int i = 0; i < cnt; i++)
            {
                string v0 = br.ReadString();
                // An ordinal comparison with the marker turns those elements back into null.
                if (String.Compare(v0, NULL_STRING, StringComparison.Ordinal) == 0)
                {
                    values[i] = null;
                }
                else
                {
                    values[i] = v0;
                }
            }
            return values;
        }

        public static void SerializeInt16Array(BinaryWriter bw, Int16[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Each Int16 takes 2 bytes, so three elements give 4 + 6 = 10 bytes.
                bw.Write(values[i]);
            }
        }

        public static Int16[] DeserializeInt16Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            Int16[] values = new Int16[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadInt16();
            }
            return values;
        }

        public static void SerializeInt32Array(BinaryWriter bw, int[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Each Int32 takes 4 bytes after the count.
                bw.Write(values[i]);
            }
        }

        public static int[] DeserializeInt32Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            int[] values = new int[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadInt32();
            }
            return values;
        }

        public static void SerializeInt64Array(BinaryWriter bw, Int64[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Each Int64 takes 8 bytes after the count.
                bw.Write(values[i]);
            }
        }

        public static Int64[] DeserializeInt64Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            Int64[] values = new Int64[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadInt64();
            }
            return values;
        }

        public static void SerializeUInt16Array(BinaryWriter bw, UInt16[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                bw.Write(values[i]);
            }
        }

        public static UInt16[] DeserializeUInt16Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            UInt16[] values = new UInt16[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadUInt16();
            }
            return values;
        }

        public static void SerializeUInt32Array(BinaryWriter bw, UInt32[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                bw.Write(values[i]);
            }
        }

        public static UInt32[] DeserializeUInt32Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            UInt32[] values = new UInt32[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadUInt32();
            }
            return values;
        }

        public static void SerializeUInt64Array(BinaryWriter bw, UInt64[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                bw.Write(values[i]);
            }
        }

        public static UInt64[] DeserializeUInt64Array(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            UInt64[] values = new UInt64[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadUInt64();
            }
            return values;
        }

        public static void SerializeDoubleArray(BinaryWriter bw, double[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Doubles are written as their 8-byte IEEE form, so values such as NaN and
                // infinities round-trip exactly, unlike the text forms.
                bw.Write(values[i]);
            }
        }

        public static double[] DeserializeDoubleArray(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            double[] values = new double[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadDouble();
            }
            return values;
        }

        public static void SerializeDecimalArray(BinaryWriter bw, decimal[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Each decimal takes the 20-byte WriteDecimal form, so two decimals give 4 + 40 =
                // 44 bytes.
                DataTransferObject2.WriteDecimal(bw, values[i]);
            }
        }

        public static decimal[] DeserializeDecimalArray(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            decimal[] values = new decimal[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = ReadDecimal(br);
            }
            return values;
        }

        public static void SerializeBooleanArray(BinaryWriter bw, bool[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            bw.Write(cnt);

            for (int i = 0; i < cnt; i++)
            {
                // Each bool is one byte after the count.
                bw.Write(values[i]);
            }
        }

        public static bool[] DeserializeBooleanArray(BinaryReader br)
        {
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            EnsureAvailable(br, cnt);
            bool[] values = new bool[cnt];
            for (int i = 0; i < cnt; i++)
            {
                values[i] = br.ReadBoolean();
            }
            return values;
        }

        public static void SerializeDTOArray(BinaryWriter bw, DataTransferObject2[] values)
        {
            // First store how many items we have...
            int cnt = values == null ? -1 : values.Length;
            // The count is written first even for null, as -1, and nothing follows it in that
            // case.
            bw.Write(cnt);
            if (values == null)
                return;

            // Next, we put the Data Transfer Object class name.. so
            // we could create the dest object later.. 
            Type tp = values.GetType();
            // The array's own type name, such as "Namespace.Foo[]", is stored so the reader can
            // allocate the same array type and not just an array of this base class.
            bw.Write(tp.FullName);

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    // Elements may be instances of subclasses of the array element type, so each
                    // non-null element also carries its own type name, then an Int32 length and
                    // its ToArray bytes.
                    tp = values[i].GetType();


                    bw.Write(tp.FullName);
                    byte[] b = values[i].ToArray();
                    int cb = b.Length;
                    bw.Write(cb);
                    bw.Write(b, 0, cb);
                }
                else
                {
                    // clear the type name 
                    bw.Write(string.Empty);
                }
            }
        }

        /// <summary>
        /// values must be non-null, since isNull is always written as "0" and values.GetType is
        /// called. Each element goes into its own "item" child with an index attribute and the
        /// attributes SerializeDTO adds.
        /// </summary>
        public static void SerializeDTOArray(XElement node, DataTransferObject2[] values)
        {
            int objtype = (int)SupportedTypes.DataTransObjectArray;
            node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, objtype));
            node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, "0"));
            node.Add(new XAttribute(NODE_ATTRIBUTE_OBJCLASS, values.GetType().FullName));
            node.Add(new XAttribute(NODE_ATTRIBUTE_COUNT, values.Length));

            for (int i = 0; i < values.Length; i++)
            {
                XElement itemnode = new XElement( NODE_ITEM_NODENAME  );
                itemnode.Add(new XAttribute(NODE_ATTRIBUTE_INDEX, i));
                node.Add(itemnode);

                SerializeDTO(itemnode, values[i]);
            }
        }

        /// <summary>
        /// Adds objtype and isNull to the given element and, for a non-null object, the class
        /// attribute followed by the object's own XML content in that same element.
        /// </summary>
        public static void SerializeDTO(XElement node, DataTransferObject2 dto)
        {
            int objtype = (int)SupportedTypes.DataTransObject;
            node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, objtype));
            node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, dto == null ? "1" : "0"));
            
            if (dto != null)
            {
                node.Add(new XAttribute(NODE_ATTRIBUTE_OBJCLASS, dto.GetType().FullName));
                dto.ToXml(node);
            }
        }


        /// <summary>
        /// Reads the layout written by SerializeDTOArray(BinaryWriter): count, array type name,
        /// then per element a type name, which is empty for null, followed by length and bytes.
        /// </summary>
        public static DataTransferObject2[] DeserializeDTOArray(BinaryReader br)
        {
            // Read how many items we have
            int cnt = br.ReadInt32();
            if (cnt < 0)
                return null;

            // Next, we will find the Data Transfer Object class name 
            string fulltypename = br.ReadString();

            // Create a array of target type and return it to caller
            EnsureAvailable(br, cnt);
            // Passing the length to Activator.CreateInstance on an array type creates an array of
            // that length, whose elements all start as null.
            Array ary = (Array)(Activator.CreateInstance(GetDTOType(fulltypename), cnt));

            DataTransferObject2[] values = (DataTransferObject2[])ary;
            for (int i = 0; i < cnt; i++)
            {
                // Read out the each item type name
                string tpname = br.ReadString();
                // An empty type name is the null-element marker, and no length or bytes follow it.
                if (string.IsNullOrEmpty(tpname))
                {
                    values[i] = null;
                }
                else
                {
                    // Since this is shared binary data, 
                    // we need to read it out regardlessly. 
                    int cb = br.ReadInt32();
                    EnsureAvailable(br, cb);
                    byte[] b = br.ReadBytes(cb);

                    // Each element is rebuilt from its own type name, so subclass instances keep
                    // their runtime type.
                    values[i] = DataTransferObject2.DeserializeDTO(tpname, b);
                }
            }

            return values;
        }

        /// <summary>
        /// Requires the isNull attribute, and for a non-null array the class and count attributes;
        /// a missing attribute throws NullReferenceException when its Value is read.
        /// </summary>
        public static DataTransferObject2[] DeserializeDTOArray(XElement node)
        {
            bool isnull = IsTrue(node.Attribute(NODE_ATTRIBUTE_ISNULL).Value); 
            if (isnull)
                    return null;

            string fulltypename = node.Attribute(NODE_ATTRIBUTE_OBJCLASS).Value;
            int count = Convert.ToInt32(node.Attribute(NODE_ATTRIBUTE_COUNT).Value);

            // Use a temporary object to solve problem for different platforms
            if (count > node.Elements(NODE_ITEM_NODENAME).Count())
                throw new FormatException("Invalid item count: " + count);
            // The check above only rejects a count larger than the number of item elements; e.g.
            // count 3 with two items throws FormatException, while extra items are allowed.
            Array ary = (Array)(Activator.CreateInstance(GetDTOType(fulltypename), count));
            DataTransferObject2[] values = (DataTransferObject2[])ary;

            var someitems = from c in node.Elements(NODE_ITEM_NODENAME) select c;

            // Each item's index attribute chooses its slot, so document order does not matter, a
            // repeated index overwrites an earlier item, slots without an item stay null, and an
            // index outside 0..count-1 throws IndexOutOfRangeException.
            foreach (XElement itemnode in someitems)
            {
                int index = Convert.ToInt32(itemnode.Attribute(NODE_ATTRIBUTE_INDEX).Value); 
                values[index] = DataTransferObject2.DeserializeDTO( itemnode );
            }
            return values;
        }

        /// <summary>
        /// Get the very type which haven't be casted as the top level type yet
        /// </summary>
        /// <param name="tpname"></param>
        /// <returns></returns>
        private static Type GetDTOType( string tpname )
        {
            // Type.GetType with throwOnError false returns null instead of throwing; for a name
            // without an assembly it searches only the calling assembly and the core library,
            // which is why registered types are tried next.
            Type tp = Type.GetType(tpname, false);
            if (tp == null)
                DataTransferObject2._KnownTypes.TryGetValue(tpname, out tp); 

            // Any name that cannot be resolved, or that names a type neither derived from this
            // class nor an array of such a type, throws before any instance is created.
            if (tp == null || !IsDTOType(tp))
                throw new Exception("Invalid type name: " + tpname);

            return tp;
        }

        /// <summary>
        /// For array types the element type is checked, so "Foo[]" passes when Foo derives from
        /// DataTransferObject2.
        /// </summary>
        private static bool IsDTOType(Type tp)
        {
            Type basetype = typeof(DataTransferObject2);
            if (tp.IsArray)
                return basetype.IsAssignableFrom(tp.GetElementType());
            return basetype.IsAssignableFrom(tp);
        }

        private static void EnsureAvailable(BinaryReader br, int count)
        {
            Stream s = br.BaseStream;
            // The count is compared directly with the bytes left, since every counted element
            // takes at least one byte. For example, 10 bytes left and a count of 1000 throws
            // EndOfStreamException; non-seekable streams skip the check.
            if (count > 0 && s.CanSeek && count > s.Length - s.Position)
                throw new EndOfStreamException();
        }

        /// <summary>
        /// Deserialize using a discovered typename 
        /// </summary>
        /// <param name="typename">full name of the dto type</param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private static DataTransferObject2 DeserializeDTO(string typename, byte[] buffer)
        {
            // The type has to be creatable through Activator.CreateInstance with no arguments, so
            // it needs a public parameterless constructor.
            Type tp = GetDTOType(typename);

            DataTransferObject2 dto = (DataTransferObject2)(Activator.CreateInstance(tp));

            // Fill in the value by reading from member buffer
            dto.FillFromBuffer(buffer);

            return dto;
        }

        private static DataTransferObject2 DeserializeDTO(XElement node )
        {
            // isNull is checked first: SerializeDTO writes no class attribute for a null DTO.
            bool isnull = IsTrue(node.Attribute(NODE_ATTRIBUTE_ISNULL).Value);
            if (isnull)
                return null;
            // The class attribute is required here and goes through the same type check as the
            // binary path.
            string fulltypename = node.Attribute(NODE_ATTRIBUTE_OBJCLASS).Value;

            Type tp = GetDTOType(fulltypename);
            DataTransferObject2 dto = (DataTransferObject2)(Activator.CreateInstance(tp));
            
            // The new instance reads from the same element that SerializeDTO filled, so the
            // subclass sees its own children next to the objtype, isNull and class attributes.
            dto.FillFromXml(node);
            return dto;
        }


        /// <summary>
        /// Returns the decoded value boxed and reports the tag through objtype, so a caller can
        /// tell a stored null (tag Null) from an unrecognised tag, since both return null.
        /// </summary>
        protected static object DeserializeObject(BinaryReader br, out SupportedTypes objtype)
        {
            var spt = (SupportedTypes)br.ReadByte();
            objtype = spt; 

            switch (spt)
            {
                case SupportedTypes.String :
                    return br.ReadString();
                case SupportedTypes.Byte :
                    return br.ReadByte();
                case SupportedTypes.Int16 :
                    return br.ReadInt16();
                case SupportedTypes.Int32:
                    return br.ReadInt32();
                case SupportedTypes.Int64:
                    return br.ReadInt64();
                case SupportedTypes.UInt16:
                    return br.ReadUInt16();
                case SupportedTypes.UInt32:
                    return br.ReadUInt32();
                case SupportedTypes.UInt64:
                    return br.ReadUInt64();
                case SupportedTypes.Double :
                    return br.ReadDouble();
                case SupportedTypes.Decimal :
                    return DataTransferObject2.ReadDecimal(br);
                case SupportedTypes.DateTime:
                    return DataTransferObject2.ReadDateTime(br);
                case SupportedTypes.ByteArray :
                    int cb = br.ReadInt32(); 
                    EnsureAvailable(br, cb);
                    // A zero or negative length gives an empty array, unlike
                    // ReadBytes(BinaryReader), which gives null for -1.
                    return cb <= 0 ? new byte[0] : br.ReadBytes(cb);
                case SupportedTypes.DataTransObject :
                    // Reads the type name, Int32 length and nested buffer in the order
                    // SerializeObject wrote them.
                    string fulltypename = br.ReadString();
                    int len = br.ReadInt32(); 
                    EnsureAvailable(br, len);
                    byte[] b = br.ReadBytes(len);
                    return DataTransferObject2.DeserializeDTO(fulltypename, b);
                case SupportedTypes.StringArray:
                    return DataTransferObject2.DeserializeStringArray(br);
                case SupportedTypes.Int16Array:
                    return DataTransferObject2.DeserializeInt16Array(br);
                case SupportedTypes.Int32Array:
                    return DataTransferObject2.DeserializeInt32Array(br);
                case SupportedTypes.Int64Array:
                    return DataTransferObject2.DeserializeInt64Array(br);
                case SupportedTypes.UInt16Array:
                    return DataTransferObject2.DeserializeUInt16Array(br);
                case SupportedTypes.UInt32Array:
                    return DataTransferObject2.DeserializeUInt32Array(br);
                case SupportedTypes.UInt64Array:
                    return DataTransferObject2.DeserializeUInt64Array(br);
                case SupportedTypes.DateTimeArray:
                    return DataTransferObject2.DeserializeDateTimeArray(br);
                case SupportedTypes.DoubleArray:
                    return DataTransferObject2.DeserializeDoubleArray(br);
                case SupportedTypes.DecimalArray:
                    return DataTransferObject2.DeserializeDecimalArray(br);
                case SupportedTypes.DataTransObjectArray:
                    return DataTransferObject2.DeserializeDTOArray(br);
                case SupportedTypes.Boolean :
                    return br.ReadBoolean();
                case SupportedTypes.BooleanArray:
                    return DataTransferObject2.DeserializeBooleanArray(br); 
                default :
                    // Tags without a case, including Null and Unknown, read no payload and return
                    // null.
                    return null;
            }
        }

        /// <summary>
        /// Writes an Int32 count and then each key and value in the dictionary's enumeration order;
        /// null values are written as empty strings.
        /// </summary>
        public static void SerializeDictionary(BinaryWriter bw, Dictionary<string, string> dic )
        {
            int cnt = dic.Count; 
            bw.Write(cnt);
            foreach (KeyValuePair<string, string> kv in dic)
            {
                string key = kv.Key;
                string val = kv.Value;
                bw.Write(key);
                DataTransferObject2.WriteString(bw, val); 
            }
        }


        /// <summary>
        /// Adds to the caller's dictionary without clearing it, so existing entries stay and a key
        /// already present takes the value read here; values that were null come back as "".
        /// </summary>
        public static void DeserializeDictionary(BinaryReader br, Dictionary<string, string> dic)
        {
            int cnt = br.ReadInt32(); 
            for (int i = 0; i < cnt; i++)
            {
                string key = br.ReadString();
                string val = br.ReadString(); 

                dic[key] = val;
            }
        }

        /// <summary>
        /// Same layout as the string-keyed overload, with each key as a 4-byte Int32.
        /// </summary>
        public static void SerializeDictionary(BinaryWriter bw, Dictionary<int, string> dic)
        {
            int cnt = dic.Count;
            bw.Write(cnt);
            foreach (KeyValuePair<int, string> kv in dic)
            {
                int key = kv.Key;
                string val = kv.Value;
                bw.Write(key);
                DataTransferObject2.WriteString(bw, val);
            }
        }

        /// <summary>
        /// Reads keys as Int32 in the order written; as with the string-keyed overload, the
        /// caller's dictionary is added to, not replaced.
        /// </summary>
        public static void DeserializeDictionary(BinaryReader br, Dictionary<int, string> dic)
        {
            int cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                int key = br.ReadInt32();
                string val = br.ReadString();

                dic[key] = val;
            }
        }


        #endregion

        #region New Protected Class Functions, XML based
        // -----------------------------------------
        //  Helper functions for serialize to/from xml
        // -----------------------------------------
        private static void SerializeSingleObject(XElement node, SupportedTypes supporttype, bool isnull, string value)
        {
            // Writes the type tag as a number and null-ness as "1" or "0", then the value as
            // element text, with null text stored as empty.
            int objtype = (int)supporttype;
            node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, objtype));
            node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, isnull ? "1" : "0"));
            node.Value = value == null ? string.Empty : value.ToString(); 
        }

        private static void SerializeStringArray(XElement node, string[] items)
        {
            int objtype = (int)SupportedTypes.StringArray;
            // Only objtype, isNull and count attributes are added here; there is no class
            // attribute, unlike the DTO array.
            node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, objtype));
            node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, "0"));
            node.Add(new XAttribute(NODE_ATTRIBUTE_COUNT, items.Length));

            for (int i = 0; i < items.Length; i++)
            {
                XElement itemnode = new XElement(NODE_ITEM_NODENAME);
                itemnode.Add(new XAttribute(NODE_ATTRIBUTE_INDEX, i)); 
                // A null element is stored as empty text, the same as an empty string.
                itemnode.Value = items[i] == null ? string.Empty : items[i];
                node.Add(itemnode);
            }
        }

        private static string[] DeserializeStringArray(XElement node)
        {
            // Only the count attribute is read here; DeserializeObject has already returned null
            // for nodes whose isNull is set.
            int count = Convert.ToInt32(node.Attribute(NODE_ATTRIBUTE_COUNT).Value);

            // Fewer item elements than the count throws FormatException; each item is placed by
            // its index attribute, and slots with no item stay null.
            if (count > node.Elements(NODE_ITEM_NODENAME).Count())
                throw new FormatException("Invalid item count: " + count);
            string[] values = new string[count];
            var someitems = from c in node.Elements(NODE_ITEM_NODENAME) select c;
            
            foreach (XElement itemnode in someitems)
            {
                int index = Convert.ToInt32(itemnode.Attribute(NODE_ATTRIBUTE_INDEX).Value); 
                values[index] = itemnode.Value; 
            }
            return values;
        }

        protected static XElement SerializeObject( XElement parentnode, string nodename, object obj)
        {
            // The child element is added to the parent before its content is chosen, so a node
            // exists for every call, including a null value.
            XElement cnode = new XElement( nodename ); 
            parentnode.Add(cnode);

            if (obj == null)
            {
                SerializeSingleObject(cnode, SupportedTypes.Null, true, null);
                return cnode; 
            }

            // The runtime type is used below to recognise integer arrays by their type name.
            Type tp = obj.GetType(); 

            if (obj is string)
            {
                SerializeSingleObject(cnode, SupportedTypes.String, false, obj.ToString()); 
            }
            else if (obj is byte) // byte is a value type
            {
                SerializeSingleObject(cnode, SupportedTypes.Byte, false, obj.ToString()); 
            }
            else if (obj is Int16)
            {
                SerializeSingleObject(cnode, SupportedTypes.Int16, false, obj.ToString()); 
            }
            else if (obj is Int32)
            {
                SerializeSingleObject(cnode, SupportedTypes.Int32, false, obj.ToString()); 
            }
            else if (obj is Int64)
            {
                SerializeSingleObject(cnode, SupportedTypes.Int64, false, obj.ToString()); 
            }
            else if (obj is UInt16)
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt16, false, obj.ToString()); 
            }
            else if (obj is UInt32)
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt32, false, obj.ToString()); 
            }
            else if (obj is UInt64)
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt64, false, obj.ToString()); 
            }
            else if (obj is double)
            {
                SerializeSingleObject(cnode, SupportedTypes.Double, false, obj.ToString()); 
            }
            else if (obj is decimal)
            {
                SerializeSingleObject(cnode, SupportedTypes.Decimal, false, obj.ToString()); 
            }
            else if (obj is DateTime)
            {
                DateTime dt = (DateTime)obj;
                // DateTime text uses the fixed millisecond format, which DeserializeObject reads
                // back with Convert.ToDateTime.
                SerializeSingleObject(cnode, SupportedTypes.DateTime, false, dt.ToString(DATE_TIME_FMT));
            }
            else if (obj is byte[])
            {
                // An empty array gives empty text, which ReadBytes(XElement) turns back into an
                // empty array because isNull is "0".
                SerializeSingleObject(cnode, SupportedTypes.ByteArray, false, Convert.ToBase64String(obj as byte[]));
            }
            else if (obj is DataTransferObject2)
            {
                DataTransferObject2 dto = (DataTransferObject2)obj;
                SerializeDTO(cnode, dto); 
            }
            else if (obj is DataTransferObject2[])
            {
                DataTransferObject2[] ary = (DataTransferObject2[])obj;
                SerializeDTOArray(cnode, ary);
            }
            else if (obj is string[])
            {
                SerializeStringArray(cnode, obj as string[]);
            }
            else if (string.Compare(tp.Name, TP_Int16ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                // Integer arrays are stored as comma-separated text in a single element, not as
                // item children.
                SerializeSingleObject(cnode, SupportedTypes.Int16Array, false, ConvertToString(obj as Int16[])); 
            }
            else if (string.Compare(tp.Name, TP_Int32ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                SerializeSingleObject(cnode, SupportedTypes.Int32Array, false, ConvertToString(obj as Int32[])); 
            }
            else if (string.Compare(tp.Name, TP_Int64ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                SerializeSingleObject(cnode, SupportedTypes.Int64Array, false, ConvertToString(obj as Int64[])); 
            }
            else if (string.Compare(tp.Name, TP_UInt16ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt16Array, false, ConvertToString(obj as UInt16[])); 
            }
            else if (string.Compare(tp.Name, TP_UInt32ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt32Array, false, ConvertToString(obj as UInt32[])); 
            }
            else if (string.Compare(tp.Name, TP_UInt64ArrayName, StringComparison.OrdinalIgnoreCase) == 0 )
            {
                SerializeSingleObject(cnode, SupportedTypes.UInt64Array, false, ConvertToString(obj as UInt64[])); 
            }
            else if (obj is double[])
            {
                SerializeSingleObject(cnode, SupportedTypes.DoubleArray, false, ConvertToString( obj as double[] )); 
            }
            else if (obj is decimal[])
            {
                SerializeSingleObject(cnode, SupportedTypes.DecimalArray, false, ConvertToString( obj as decimal[] )); 
            }
            else if (obj is DateTime[])
            {
                SerializeSingleObject(cnode, SupportedTypes.DateTimeArray, false, ConvertToString(obj as DateTime[] )); 
            }
            else if (obj is bool)
            {
                // bool.ToString writes "True" or "False"; IsTrue reads "True" as true and anything
                // else as false.
                SerializeSingleObject(cnode, SupportedTypes.Boolean, false, obj.ToString()); 
            }
            else if (obj is bool[])
            {
                SerializeSingleObject(cnode, SupportedTypes.BooleanArray, false, ConvertToString(obj as bool[])); 
            }
            else
            {
                // Types not listed are stored with the String tag and empty text, so they read
                // back as "" rather than as null.
                SerializeSingleObject(cnode, SupportedTypes.String, false, string.Empty); 
            }

            return cnode; 
        }


        protected static object DeserializeObject(XElement xe, out SupportedTypes objtype)
        {
            // Both the objtype and isNull attributes are required; a node lacking either throws
            // NullReferenceException when its Value is read.
            objtype = (SupportedTypes)Convert.ToInt32(xe.Attribute(NODE_ATTRIBUTE_OBJTYPE).Value);
            bool isnull = IsTrue( xe.Attribute( NODE_ATTRIBUTE_ISNULL).Value ); 

            // Null-ness is checked before the tag, so any node marked null returns null whatever
            // objtype says.
            if (isnull)
                return null;

            switch (objtype)
            {
                case SupportedTypes.String :
                    return ReadString( xe );
                case SupportedTypes.Byte:
                    // Byte text is parsed as Int16 and narrowed, so "200" becomes the short 200
                    // and then the byte 200.
                    return (byte)ReadInt16(xe);
                case SupportedTypes.Int16 :
                    return ReadInt16( xe );
                case SupportedTypes.Int32:
                    return ReadInt32( xe );
                case SupportedTypes.Int64:
                    return ReadInt64( xe );
                case SupportedTypes.UInt16:
                    return ReadUInt16( xe ); 
                case SupportedTypes.UInt32:
                    return ReadUInt32( xe ); 
                case SupportedTypes.UInt64:
                    return ReadUInt64( xe ); 
                case SupportedTypes.Double :
                    return ReadDouble( xe );
                case SupportedTypes.Decimal :
                    return ReadDecimal( xe );
                case SupportedTypes.DateTime:
                    return ReadDateTime( xe );
                case SupportedTypes.ByteArray :
                    return ReadBytes( xe ); 
                case SupportedTypes.DataTransObject :
                    return DeserializeDTO( xe );// deserialize dto itself and return it 
                case SupportedTypes.DataTransObjectArray:
                    return DataTransferObject2.DeserializeDTOArray( xe );
                case SupportedTypes.StringArray:
                    return DeserializeStringArray( xe );
                case SupportedTypes.Int16Array:
                    // The array cases parse the element's comma-separated text through the
                    // matching ConvertTo helper.
                    return ConvertToInt16Array( xe.Value );
                case SupportedTypes.Int32Array:
                    return ConvertToInt32Array( xe.Value );
                case SupportedTypes.Int64Array:
                    return ConvertToInt64Array( xe.Value );
                case SupportedTypes.UInt16Array:
                    return ConvertToUInt16Array( xe.Value );
                case SupportedTypes.UInt32Array:
                    return ConvertToUInt32Array( xe.Value );
                case SupportedTypes.UInt64Array:
                    return ConvertToUInt64Array( xe.Value );
                case SupportedTypes.DateTimeArray:
                    return ConvertToDateTimeArray( xe.Value );
                case SupportedTypes.DoubleArray:
                    return ConvertToDoubleArray( xe.Value );
                case SupportedTypes.DecimalArray:
                    return ConvertToDecimalArray( xe.Value );
                case SupportedTypes.Boolean:
                    return IsTrue( xe.Value );
                case SupportedTypes.BooleanArray:
                    return ConvertToBoolArray( xe.Value );
                default:
                    return null;
            }
        }

        /// <summary>
        /// Joins the values with commas, e.g. {3, -1, 7} gives "3,-1,7" and an empty array gives
        /// "". The IsNullOrEmpty test is true only before the first value, since the text of a
        /// number is never empty.
        /// </summary>
        private static string ConvertToString(IEnumerable<Int16> items)
        {
            string s = string.Empty; 
            foreach( Int16 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString(); 
                else
                    s = s +  "," + v.ToString(); 
            }
            return s;
        }

        private static string ConvertToString(IEnumerable<Int32> items)
        {
            string s = string.Empty;
            foreach (Int32 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString();
                else
                    s = s + "," + v.ToString();
            }
            return s;
        }

        private static string ConvertToString(IEnumerable<Int64> items)
        {
            string s = string.Empty;
            foreach (Int64 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString();
                else
                    s = s + "," + v.ToString();
            }
            return s;
        }

        private static string ConvertToString(IEnumerable<UInt16> items)
        {
            string s = string.Empty;
            foreach (UInt16 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString();
                else
                    s = s + "," + v.ToString();
            }
            return s;
        }

        private static string ConvertToString(IEnumerable<UInt32> items)
        {
            string s = string.Empty;
            foreach (UInt32 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString();
                else
                    s = s + "," + v.ToString();
            }
            return s;
        }

        private static string ConvertToString(IEnumerable<UInt64> items)
        {
            string s = string.Empty;
            foreach (UInt64 v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString();
                else
                    s = s + "," + v.ToString();
            }
            return s;
        }

        /// <summary>
        /// The invariant culture always uses '.' as the decimal separator and adds no grouping, so
        /// a value's text never contains a comma that the reading Split would cut; e.g. 1.5 and 2
        /// give "1.5,2".
        /// </summary>
        private static string ConvertToString(IEnumerable<double> items)
        {
            string s = string.Empty;
            foreach (double v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString(CultureInfo.InvariantCulture);
                else
                    s = s + "," + v.ToString(CultureInfo.InvariantCulture);
            }
            return s;
        }

        /// <summary>
        /// Decimals use the invariant culture for the same reason as doubles, and
        /// ConvertToDecimalArray parses them back the same way.
        /// </summary>
        private static string ConvertToString(IEnumerable<decimal> items)
        {
            string s = string.Empty;
            foreach (decimal v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString(CultureInfo.InvariantCulture);
                else
                    s = s + "," + v.ToString(CultureInfo.InvariantCulture);
            }
            return s;
        }

        /// <summary>
        /// The date format contains no commas, so splitting on ',' recovers each date whole.
        /// </summary>
        private static string ConvertToString(IEnumerable<DateTime> items)
        {
            string s = string.Empty;
            foreach (DateTime v in items)
            {
                if (string.IsNullOrEmpty(s))
                    s = v.ToString(DATE_TIME_FMT);
                else
                    s = s + "," + v.ToString(DATE_TIME_FMT);
            }
            return s;
        }

        /// <summary>
        /// Booleans are written as "1" or "0", e.g. {true, false} gives "1,0", which IsTrue reads
        /// back.
        /// </summary>
        private static string ConvertToString(IEnumerable<bool> items)
        {
            string s = string.Empty;
            foreach (bool v0 in items)
            {
                string v = v0 ? "1" : "0"; 
                if (string.IsNullOrEmpty(s))
                    s = v;
                else
                    s = s + "," + v;
            }
            return s;
        }

        private static Int16[] ConvertToInt16Array( string s )
        {
            // An empty array produces an empty string, which Split turns into no items, so it
            // reads back as an empty array.
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); 
            // Each piece must parse as an Int16; text out of range throws OverflowException and
            // non-numeric text throws FormatException.
            List<Int16> items = new List<short>(); 
            foreach (string v in ss)
            {
                items.Add(Int16.Parse(v)); 
            }
            return items.ToArray(); 
        }

        private static Int32[] ConvertToInt32Array(string s)
        {
            // RemoveEmptyEntries drops empty pieces, so "4,,5" gives {4, 5} and a trailing comma
            // adds nothing.
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<Int32> items = new List<int>();
            foreach (string v in ss)
            {
                items.Add(Int32.Parse(v));
            }
            return items.ToArray();
        }

        private static Int64[] ConvertToInt64Array(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<Int64> items = new List<Int64>();
            foreach (string v in ss)
            {
                items.Add(Int64.Parse(v));
            }
            return items.ToArray();
        }

        private static UInt16[] ConvertToUInt16Array(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<UInt16> items = new List<UInt16>();
            foreach (string v in ss)
            {
                items.Add(UInt16.Parse(v));
            }
            return items.ToArray();
        }

        private static UInt32[] ConvertToUInt32Array(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<UInt32> items = new List<UInt32>();
            foreach (string v in ss)
            {
                items.Add(UInt32.Parse(v));
            }
            return items.ToArray();
        }

        private static UInt64[] ConvertToUInt64Array(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<UInt64> items = new List<UInt64>();
            foreach (string v in ss)
            {
                items.Add(UInt64.Parse(v));
            }
            return items.ToArray();
        }

        private static double[] ConvertToDoubleArray(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<double> items = new List<double>();
            foreach (string v in ss)
            {
                // Parsed with the invariant culture to match ConvertToString(IEnumerable<double>).
                items.Add(double.Parse(v, CultureInfo.InvariantCulture));
            }
            return items.ToArray();
        }

        private static decimal[] ConvertToDecimalArray(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<decimal> items = new List<decimal>();
            foreach (string v in ss)
            {
                items.Add(decimal.Parse(v, CultureInfo.InvariantCulture));
            }
            return items.ToArray();
        }

        private static bool[] ConvertToBoolArray(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<bool> items = new List<bool>();
            foreach (string v in ss)
            {
                // Each piece goes through IsTrue, so pieces other than "1", "true" or "yes" become
                // false rather than throwing.
                items.Add(IsTrue(v));
            }
            return items.ToArray();
        }

        private static DateTime[] ConvertToDateTimeArray(string s)
        {
            string[] ss = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<DateTime> items = new List<DateTime>();
            foreach (string v in ss)
            {
                // Convert.ToDateTime uses the current culture; each piece is in the fixed format
                // written by ConvertToString(IEnumerable<DateTime>).
                items.Add(Convert.ToDateTime(v));
            }
            return items.ToArray();
        }
        #endregion

        #region Common helpers
        // -----------------------------------------
        //  common helpers
        // -----------------------------------------
        protected const string NODE_ATTRIBUTE_ISNULL = "isNull";
        /// <summary>
        /// These attribute and element names are shared by the XML writers and readers in this
        /// class, so XML written earlier reads back only while the names stay the same.
        /// </summary>
        protected const string NODE_ATTRIBUTE_OBJTYPE = "objtype";
        protected const string NODE_ATTRIBUTE_OBJCLASS = "class";
        protected const string NODE_ATTRIBUTE_COUNT = "count";
        protected const string NODE_ATTRIBUTE_INDEX = "index";
        protected const string NODE_ITEM_NODENAME = "item";

        /// <summary>
        /// Type.Name of an array type is the element name followed by "[]", e.g. "Int16[]";
        /// SerializeObject compares runtime type names against these to pick the integer-array
        /// tags.
        /// </summary>
        private static string TP_Int16ArrayName = typeof(Int16[]).Name;
        private static string TP_Int32ArrayName = typeof(Int32[]).Name;
        private static string TP_Int64ArrayName = typeof(Int64[]).Name;
        private static string TP_UInt16ArrayName = typeof(UInt16[]).Name;
        private static string TP_UInt32ArrayName = typeof(UInt32[]).Name;
        private static string TP_UInt64ArrayName = typeof(UInt64[]).Name;

        /// <summary>
        /// To present null in a string array, we use a special value like this
        /// </summary>
        private const string NULL_STRING = "<*FI NULL STRING*/>";
        /// <summary>
        /// Data time format string combined with String.format
        /// </summary>
        private const string DATE_TIME_FMT = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// A null value gives an empty element, which ReadNullableDatetime turns back into null.
        /// </summary>
        public static XElement WriteDateTime(XElement parentnode, string nodename, DateTime? value)
        {
            if (value == null)
            {
                return DataTransferObject2.WriteString(parentnode, nodename, string.Empty); 
            }
            else
                return DataTransferObject2.WriteString(parentnode, nodename, value.Value.ToString(DATE_TIME_FMT));            
        }

        /// <summary>
        /// Count() runs through all children and First() runs through them again; the first match
        /// is converted, and an empty match throws FormatException from Convert.ToInt32.
        /// </summary>
        public static int ReadSubnode(XElement node, string subnodename, int defaultvalue)
        {
            var q = from n in node.Elements()
                    where IsEqual(n.Name.ToString(), subnodename)
                    select n;
            if (q.Count() > 0)
                return Convert.ToInt32(q.First().Value);
            else
                return defaultvalue;
        }

        /// <summary>
        /// Parses with the current culture, the same as ReadDouble(XElement) and
        /// WriteFloat(double).
        /// </summary>
        public static double ReadSubnode(XElement node, string subnodename, double defaultvalue)
        {
            var q = from n in node.Elements()
                    where IsEqual(n.Name.ToString(), subnodename)
                    select n;
            if (q.Count() > 0)
                return double.Parse(q.First().Value);
            else
                return defaultvalue;
        }

        /// <summary>
        /// A missing child gives the default; a child that is present must hold a parseable date.
        /// </summary>
        public static DateTime ReadSubnode(XElement node, string subnodename, DateTime defaultvalue)
        {
            var q = from n in node.Elements()
                    where IsEqual(n.Name.ToString(), subnodename)
                    select n;
            if (q.Count() > 0)
                return Convert.ToDateTime(q.First().Value);
            else
                return defaultvalue;
        }

        /// <summary>
        /// Returns null when the child is missing or its text is empty or whitespace, which is what
        /// WriteDateTime(DateTime?) writes for null.
        /// </summary>
        public static DateTime? ReadNullableDatetime(XElement node, string subnodename)
        {
            var q = from n in node.Elements()
                    where IsEqual(n.Name.ToString(), subnodename)
                    select n;
            if (q.Count() > 0 &&
                !string.IsNullOrWhiteSpace(q.First().Value))
            {
                return Convert.ToDateTime(q.First().Value);
            }

            return null;
        }

        /// <summary>
        /// Override point for subclasses that hold resources; the base version does nothing.
        /// </summary>
        protected virtual void Dispose(bool dispose) { }

        /// <summary>
        /// Set after the first Dispose so repeated Dispose calls on the same instance run
        /// Dispose(true) only once.
        /// </summary>
        private bool disposed = false;
        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                disposed = true;
            }
        }

        #endregion

    }


}
