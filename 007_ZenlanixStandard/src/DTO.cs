/*
 * Converts objects to and from a generic XML form. Subclasses override OnXmlSerialize and
 * OnXmlDeserialize, and ToXml, ToString, SaveToStream and FromXmlString wrap those hooks in a
 * document whose root element is named root. The static Write and Read helpers store one value per
 * child element. SerializeObject and DeserializeObject tag a node with objtype and isNull
 * attributes, plus class, count and index where needed, so a value can be rebuilt without knowing
 * its type in advance. Nested DTOs and DTO arrays are recreated by class name through
 * GetKnownType, and any name it cannot resolve raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Zenlanix.ServiceModel;

namespace Zenlanix.Standard
{
	//
	// Generic Data Transfer Object.
	//
	public class DTO : IDisposable
	{
		/// <summary>
		/// The zero constants and comma values are public for callers. The ConvertTo...Array
		/// parsers split on the private COMMA_ARRAY instead.
		/// </summary>
		public const decimal DECIMAL_ZERO = 0m;
		public const int INTEGER_ZERO = 0;
		public const long INTEGER64_ZERO = 0;
		public const double DOUBLE_ZERO = 0.0f;
		public const char COMMA = ',';
		public const string COMMASTRING = ",";
		/// <summary>
		/// Attribute and element names shared by the writing and reading halves. Each must stay
		/// identical on both sides, or DeserializeObject cannot find what SerializeObject wrote.
		/// </summary>
		protected const string NODE_ATTRIBUTE_ISNULL = "isNull";
		protected const string NODE_ATTRIBUTE_OBJTYPE = "objtype";
		protected const string NODE_ATTRIBUTE_OBJCLASS = "class";
		protected const string NODE_ATTRIBUTE_COUNT = "count";
		protected const string NODE_ATTRIBUTE_INDEX = "index";
		protected const string NODE_ITEM_NODENAME = "item";
		private const string NULL_STRING = "<*FI NULL STRING*/>";
		/// <summary>
		/// Dates are written with millisecond precision, so any finer part of a DateTime is lost on
		/// a round trip. Reading uses Convert.ToDateTime rather than an exact parse of this
		/// pattern.
		/// </summary>
		private const string DATE_TIME_FMT = "yyyy-MM-dd HH:mm:ss.fff";
		private static readonly char[] COMMA_ARRAY = new char[] { ',' };
		/// <summary>
		/// Type names of the integer array types, such as "Int32[]". SerializeObject compares
		/// obj.GetType().Name against them, ignoring case, instead of using an is test.
		/// </summary>
		private static string TP_Int16ArrayName = typeof(Int16[]).Name;
		private static string TP_Int32ArrayName = typeof(Int32[]).Name;
		private static string TP_Int64ArrayName = typeof(Int64[]).Name;
		private static string TP_UInt16ArrayName = typeof(UInt16[]).Name;
		private static string TP_UInt32ArrayName = typeof(UInt32[]).Name;
		private static string TP_UInt64ArrayName = typeof(UInt64[]).Name;
		/// <summary>
		/// Set after the first Dispose call so that Dispose(bool) runs at most once per instance.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Encodes the UTF-8 bytes of s as Base64. Null, empty or all-whitespace input is returned
		/// unchanged, so "  " comes back as "  ".
		/// </summary>
		public static string ToBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			byte[] bytes = System.Text.UTF8Encoding.UTF8.GetBytes(s);
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Reverses ToBase64String, with the same pass-through for null or whitespace. Any other
		/// text that is not valid Base64 makes Convert.FromBase64String throw FormatException.
		/// </summary>
		public static string FromBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			byte[] bytes = Convert.FromBase64String(s);
			return System.Text.UTF8Encoding.UTF8.GetString(bytes);
		}
		/// <summary>
		/// Formatting and parsing helpers fixed to the invariant culture, so 1.5 is always "1.5"
		/// and never "1,5" whatever the thread's culture. The double and decimal array paths of
		/// SerializeObject and DeserializeObject go through these.
		/// </summary>
		public static string StringFormat(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static string ToString(double v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}
		public static string ToString(decimal v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}
		public static double ParseDouble(string s)
		{
			return double.Parse(s, CultureInfo.InvariantCulture);
		}
		public static decimal ParseDecimal(string s)
		{
			return decimal.Parse(s, CultureInfo.InvariantCulture);
		}
		public static int ParseInt32(string s)
		{
			return Int32.Parse(s, CultureInfo.InvariantCulture);
		}
		public static Int64 ParseInt64(string s)
		{
			return Int64.Parse(s, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Accepts "true", "yes" or "1" in any letter case. Any other text, including null or an
		/// empty string, counts as false. This is how isNull attributes and Boolean values are
		/// read.
		/// </summary>
		protected static bool IsTrue(string s)
		{
			if(string.Compare(s, "true", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(s, "yes", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(s,"1", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			return false;
		}
		/// <summary>
		/// Case-insensitive ordinal match used by the ReadSubnode lookups, so a node named "Price"
		/// matches "price".
		/// </summary>
		protected static bool IsEqual(string a, string b)
		{
			return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static Type GetKnownType(string typename)
		{
			return NetObject.GetKnownType(typename);
		}

		/// <summary>
		/// A null list is ignored rather than passed on to NetObject.
		/// </summary>
		public static void RegisterKnownTypes(IEnumerable<Type> types)
		{
			if (types == null)
				return;
			NetObject.RegisterKnownTypes(types);
		}

		//
		// Create Xml document from this DTO's data.
		//
		public XDocument ToXml()
		{
			// Wraps the subclass output in a new element named root, under an XML 1.0 UTF-8
			// declaration. FillFromXml(XDocument) reads from that same root.
			XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("root"));
			ToXml(xmlDoc.Root);
			return xmlDoc;
		}

		//
		// Create node/sub-node structure from this DTO's data.
		//
		public void ToXml(XElement node)
		{
			OnXmlSerialize(node);
		}

		//
		// Create xml string from this DTO's data.
		//
		public override string ToString()
		{
			XDocument xmlDoc = ToXml();
			using (MemoryStream stream = new MemoryStream())
			{
				using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
				{
					// DisableFormatting keeps the output free of added indentation and line
					// breaks.
					xmlDoc.Save(writer, SaveOptions.DisableFormatting);
					writer.Flush();
					// Rewinds so the reader starts at the first byte the writer produced. Without
					// this, ReadToEnd would start at the end and return an empty string.
					stream.Position = 0;
					using (StreamReader reader= new StreamReader(stream, Encoding.UTF8))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}

		//
		// Writes current object as xml into a stream.
		//
		public void SaveToStream(Stream stream)
		{
			XDocument doc = ToXml();
			// Writes the declaration and unindented XML straight into the caller's stream,
			// starting at its current position.
			doc.Save(stream, SaveOptions.DisableFormatting);
		}

		public void ToString(StringBuilder sb)
		{
			// Appends the document to sb without the XML declaration and without indentation. Text
			// already in sb is kept.
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			settings.Indent = false;
			XDocument xmlDoc = ToXml();
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				xmlDoc.Save(writer);
			}
		}

		//
		// Fill this DTO object from xml string.
		//
		public virtual void FromXmlString(string xmlstr)
		{
			// Parse throws XmlException on malformed text before any OnXmlDeserialize code runs,
			// so this object is not touched in that case.
			XDocument doc = XDocument.Parse(xmlstr);
			FillFromXml(doc);
		}

		//
		// Override this function in your sub-class to generate your own xml content.
		//
		protected virtual void OnXmlSerialize(XElement node)
		{

		}

		//
		// Override this function in your sub-class to read data from xml document.
		//
		protected virtual void OnXmlDeserialize(XElement node)
		{

		}

		public void FillFromXml(XElement node)
		{
			// Hands the node straight to the subclass hook. The base hooks do nothing, so a DTO
			// that overrides neither writes an empty element and reads nothing.
			OnXmlDeserialize(node);
		}

		public void FillFromXml(XDocument doc)
		{
			// Reads from the document root, which matches the root element that ToXml creates.
			FillFromXml(doc.Root);
		}

		// Write a string value to current node.
		public static XElement WriteString(XElement parentnode, string nodename, string val)
		{
			XElement valuenode = null;
			// A null value gives an empty element with no text, and a string gives an element
			// carrying it. Both read back through ReadString or ReadSubnode as an empty string, so
			// null does not survive the round trip.
			if (val == null)
			{
				valuenode = new XElement(nodename);
			}
			else
			{
				valuenode = new XElement(nodename, val == null ? string.Empty : val);
			}
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write a string value to current node.
		public static XElement WriteStringWithoutNull(XElement parentnode, string nodename, string val)
		{
			// Unlike WriteString, a null value adds no element at all and returns null, so a later
			// ReadSubnode falls back to its default.
			if (val == null)
				return null;
			XElement valuenode = null;
			valuenode = new XElement(nodename, val);
			parentnode.Add(valuenode);
			return valuenode;
		}

		public static string ReadSubnode(XElement node, string subnodename, string defaultalue)
		{
			// Returns the text of the first child whose name equals subnodename, ignoring case, or
			// the default when none matches. A child in a namespace has a name of the form
			// {namespace}local, which will not match a plain local name.
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					return nd.Value;
				}
			}
			return defaultalue;
		}

		// Read a string value from current node.
		public static string ReadString(XElement node)
		{
			return node.Value;
		}

		// Write a byte array to current node.
		public static XElement WriteBytes(XElement parentnode, string nodename, byte[] buffer)
		{
			XElement valuenode = new XElement(nodename);
			// isNull is "1" only for a null buffer. An empty buffer gets "0" and empty text, which
			// lets ReadBytes tell null apart from zero length.
			valuenode.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, (buffer == null) ? "1" : "0"));
			if (buffer != null && buffer.Length > 0)
				valuenode.Value = Convert.ToBase64String(buffer);
			else
				valuenode.Value = string.Empty;
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Read a byte array from current node.
		public static byte[] ReadBytes(XElement node)
		{
			// A node without the isNull attribute reads as null, as does one marked true. A
			// non-null node with blank text gives a zero-length array; otherwise the text is
			// Base64-decoded.
			XAttribute nullatt = node.Attribute(NODE_ATTRIBUTE_ISNULL);
			if (nullatt == null)
				return null;
			if (IsTrue(nullatt.Value))
				return null;
			string sb64 = node.Value;
			if (string.IsNullOrWhiteSpace(sb64))
			{
				return new byte[0];
			}
			return Convert.FromBase64String(sb64);
		}

		// Write a floating point value to current node.
		public static XElement WriteFloat(XElement parentnode, string nodename, double value)
		{
			// Written with value.ToString() in the current culture. ReadDouble and ReadDecimal
			// also parse in the current culture, unlike the invariant helpers above.
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}
		public static XElement WriteFloat(XElement parentnode, string nodename, decimal value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Read a double value from current node.
		public static double ReadDouble(XElement node)
		{
			// Parse throws FormatException on empty or non-numeric text and OverflowException when
			// the value is out of range.
			return double.Parse(node.Value);
		}

		// Read a decimal value from current node.
		public static decimal ReadDecimal(XElement node)
		{
			return decimal.Parse(node.Value);
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, Int16 value)
		{
			// The integer writers all use ToString(). The matching ReadInt16 to ReadUInt64 use
			// Parse, which throws on empty text or on a value outside the target range, such as
			// "70000" in ReadInt16.
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, Int32 value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, Int64 value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, UInt16 value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, UInt32 value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		// Write an integer value to current node.
		public static XElement WriteInteger(XElement parentnode, string nodename, UInt64 value)
		{
			XElement valuenode = new XElement(nodename, value.ToString());
			parentnode.Add(valuenode);
			return valuenode;
		}

		//
		// Read int16 value from a xml node.
		//
		public static Int16 ReadInt16(XElement node)
		{
			return Int16.Parse(node.Value);
		}

		//
		// Read int32 value from a xml node.
		//
		public static Int32 ReadInt32(XElement node)
		{
			return Int32.Parse(node.Value);
		}

		//
		// Read int64 value from a xml node.
		//
		public static Int64 ReadInt64(XElement node)
		{
			return Int64.Parse(node.Value);
		}

		//
		// Read uint16 value from a xml node.
		//
		public static UInt16 ReadUInt16(XElement node)
		{
			return UInt16.Parse(node.Value);
		}

		//
		// Read uint32 value from a xml node.
		//
		public static UInt32 ReadUInt32(XElement node)
		{
			return UInt32.Parse(node.Value);
		}

		//
		// Read uint64 value from a xml node.
		//
		public static UInt64 ReadUInt64(XElement node)
		{
			return UInt64.Parse(node.Value);
		}

		//
		// Write DateTime value in a xml node.
		//
		public static XElement WriteDateTime(XElement parentnode, string nodename, DateTime value)
		{
			// Goes through WriteString with DATE_TIME_FMT, so fractions below a millisecond are
			// dropped.
			return WriteString(parentnode, nodename, value.ToString(DATE_TIME_FMT));
		}

		//
		// Read DateTime value from a xml node.
		//
		public static DateTime ReadDateTime(XElement node)
		{
			// Convert.ToDateTime throws FormatException on empty text. Use ReadNullableDatetime
			// where the node may be blank.
			return Convert.ToDateTime(node.Value);
		}
		// Serialize an array of DTO objects.
		public static void SerializeDTOArray(XElement node, DTO[] values)
		{
			// Write type and null information
			int tp = (int)SupportedTypes.DataTransObjectArray;
			// Sets objtype, isNull "0", the concrete array's full type name and the element count.
			// SerializeObject sends null to its Null branch first, so values is non-null on that
			// path.
			node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, tp.ToString()));
			node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, "0"));
			// Through array covariance, an array of a DTO subclass passes the DTO[] test.
			// Recording GetType().FullName lets DeserializeDTOArray recreate that exact array
			// type.
			node.Add(new XAttribute(NODE_ATTRIBUTE_OBJCLASS, values.GetType().FullName));
			node.Add(new XAttribute(NODE_ATTRIBUTE_COUNT, values.Length));
			for (int i = 0; i < values.Length; i++)
			{
				// Each element goes into its own item child, with its position stored in index. A
				// null element is written by SerializeDTO with isNull "1".
				XElement itemnode = new XElement(NODE_ITEM_NODENAME);
				itemnode.Add(new XAttribute(NODE_ATTRIBUTE_INDEX, i));
				node.Add(itemnode);
				SerializeDTO(itemnode, values[i]);
			}
		}

		// Serialize another DTO object.
		public static void SerializeDTO(XElement node, DTO dto)
		{
			// Write type and null information
			int tp = (int)SupportedTypes.DataTransObject;
			// objtype and isNull are always written. class and the subclass content are written
			// only for a non-null dto, and that content lands in this same node beside these
			// attributes.
			node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, tp));
			node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, (dto == null) ? "1" : "0"));
			if (dto != null)
			{
				node.Add(new XAttribute(NODE_ATTRIBUTE_OBJCLASS, dto.GetType().FullName));
				dto.ToXml(node);
			}
		}

		// Read an array of DTO objects.
		public static DTO[] DeserializeDTOArray(XElement node)
		{
			// Check if null.
			bool isnull = IsTrue(node.Attribute(NODE_ATTRIBUTE_ISNULL).Value);
			if (isnull)
				return null;

			// Get object class name.
			string fullname = node.Attribute(NODE_ATTRIBUTE_OBJCLASS).Value;
			// count sizes the array before any items are read. Activator.CreateInstance with one
			// int argument builds an array of the resolved type with that length, so count 3 gives
			// three null slots.
			int count = Convert.ToInt32(node.Attribute(NODE_ATTRIBUTE_COUNT).Value);
			DTO[] dto = (DTO[])Activator.CreateInstance(GetDTOType(fullname), new object[] { count });
			foreach (XElement itemnode in node.Elements(NODE_ITEM_NODENAME))
			{
				// Items are placed by their index attribute, not by document order, and slots with
				// no item stay null. An index outside 0..count-1 throws IndexOutOfRangeException.
				int idx = Convert.ToInt32(itemnode.Attribute(NODE_ATTRIBUTE_INDEX).Value);
				dto[idx] = DeserializeDTO(itemnode);
			}
			return dto;
		}
		private static Type GetDTOType(string tpname)
		{
			// Names that GetKnownType cannot resolve raise a plain Exception with the name in the
			// message.
			var dtotype = GetKnownType(tpname);
			if (dtotype == null)
				throw new Exception("Invalid type name: " + tpname);
			return dtotype;
		}
		// Deserialize another DTO object.
		private static DTO DeserializeDTO(XElement node)
		{
			bool isnull = IsTrue(node.Attribute(NODE_ATTRIBUTE_ISNULL).Value);
			if (isnull)
				return null;
			// Get object class name. SerializeDTO writes none for a null DTO, so it is read after the null check.
			string fullname = node.Attribute(NODE_ATTRIBUTE_OBJCLASS).Value;

			// The named type needs a public parameterless constructor. The new instance then fills
			// itself through its OnXmlDeserialize override, from the same node that holds these
			// attributes.
			DTO dto = (DTO)Activator.CreateInstance(GetDTOType(fullname));
			dto.FillFromXml(node);
			return dto;
		}

		// Serialize a single object.
		private static void SerializeSingleObject(XElement node, SupportedTypes supporttype, bool isnull, string value)
		{
			// Each scalar node carries objtype as the integer value of SupportedTypes, plus
			// isNull. A null value becomes empty text.
			int tp = (int)supporttype;
			node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, tp));
			node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, (isnull) ? "1" : "0"));
			node.Value = (value == null) ? string.Empty : value.ToString();
		}

		// Serialize a string array
		private static void SerializeStringArray(XElement node, string[] items)
		{
			// Each element becomes an item child with its index. A null element is stored as empty
			// text, so it reads back as "" rather than null.
			int tp = (int)SupportedTypes.StringArray;
			node.Add(new XAttribute(NODE_ATTRIBUTE_OBJTYPE, tp));
			node.Add(new XAttribute(NODE_ATTRIBUTE_ISNULL, "0"));
			node.Add(new XAttribute(NODE_ATTRIBUTE_COUNT, items.Length));
			for (int i = 0; i < items.Length; i++)
			{
				XElement itemnode = new XElement(NODE_ITEM_NODENAME);
				itemnode.Add(new XAttribute(NODE_ATTRIBUTE_INDEX, i));
				itemnode.Value = (items[i] == null) ? string.Empty : items[i];
				node.Add(itemnode);
			}
		}

		// Deserializing a string array
		private static string[] DeserializeStringArray(XElement node)
		{
			// Sized by the count attribute and filled by index, as in DeserializeDTOArray. The
			// isNull check has already happened in DeserializeObject.
			int count = Convert.ToInt32(node.Attribute(NODE_ATTRIBUTE_COUNT).Value);
			string[] items = new string[count];
			foreach (XElement itemnode in node.Elements(NODE_ITEM_NODENAME))
			{
				int idx = Convert.ToInt32(itemnode.Attribute(NODE_ATTRIBUTE_INDEX).Value);
				string val = itemnode.Value;
				items[idx] = val;
			}
			return items;
		}

		// Serialize an object into a new sub-node of the parent node.
		protected static XElement SerializeObject(XElement parentnode, string nodename, object obj)
		{
			// Create a node and attach it to the parent node.
			XElement node = new XElement(nodename);
			// The node is attached before its content is written, so the parent holds it even if a
			// later step throws.
			parentnode.Add(node);

			if (obj == null)
			{
				// Null gives objtype Null, isNull "1" and empty text.
				SerializeSingleObject(node, SupportedTypes.Null, true, null);
				return node;
			}

			var objtype = obj.GetType();
			// The order of these tests matters. byte[] and DTO match before the array branches,
			// and DTO[] catches arrays of any DTO subclass. A type that matches none of them, such
			// as float or a List, is written as an empty String, so its value is not kept.
			if (obj is String)
			{
				SerializeSingleObject(node, SupportedTypes.String, false, obj.ToString());
			}
			else if (obj is Byte)
			{
				SerializeSingleObject(node, SupportedTypes.Byte, false, obj.ToString());
			}
			else if (obj is Int16)
			{
				SerializeSingleObject(node, SupportedTypes.Int16, false, obj.ToString());
			}
			else if (obj is Int32)
			{
				SerializeSingleObject(node, SupportedTypes.Int32, false, obj.ToString());
			}
			else if (obj is Int64)
			{
				SerializeSingleObject(node, SupportedTypes.Int64, false, obj.ToString());
			}
			else if (obj is UInt16)
			{
				SerializeSingleObject(node, SupportedTypes.UInt16, false, obj.ToString());
			}
			else if (obj is UInt32)
			{
				SerializeSingleObject(node, SupportedTypes.UInt32, false, obj.ToString());
			}
			else if (obj is UInt64)
			{
				SerializeSingleObject(node, SupportedTypes.UInt64, false, obj.ToString());
			}
			else if (obj is Double)
			{
				// Single Double and Decimal values use ToString() in the current culture, while
				// the array branches below use the invariant ToString helpers.
				SerializeSingleObject(node, SupportedTypes.Double, false, obj.ToString());
			}
			else if (obj is Decimal)
			{
				SerializeSingleObject(node, SupportedTypes.Decimal, false, obj.ToString());
			}
			else if (obj is DateTime)
			{
				DateTime dt = (DateTime)obj;
				SerializeSingleObject(node, SupportedTypes.DateTime, false, dt.ToString(DATE_TIME_FMT));
			}
			else if (obj is byte[])
			{
				SerializeSingleObject(node, SupportedTypes.ByteArray, false, Convert.ToBase64String(obj as byte[]));
			}
			else if (obj is DTO)
			{
				DTO dto = (DTO)obj;
				SerializeDTO(node, dto);
			}
			else if (obj is DTO[])
			{
				DTO[] dtoarray = (DTO[])obj;
				SerializeDTOArray(node, dtoarray);
			}
			else if (obj is String[])
			{
				SerializeStringArray(node, obj as string[]);
			}
			else if (string.Compare(objtype.Name, TP_Int16ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.Int16Array, false, string.Join(",", obj as Int16[]));
			}
			else if (string.Compare(objtype.Name, TP_Int32ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.Int32Array, false, string.Join(",", obj as Int32[]));
			}
			else if (string.Compare(objtype.Name, TP_Int64ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.Int64Array, false, string.Join(",", obj as Int64[]));
			}
			else if (string.Compare(objtype.Name, TP_UInt16ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.UInt16Array, false, string.Join(",", obj as UInt16[]));
			}
			else if (string.Compare(objtype.Name, TP_UInt32ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.UInt32Array, false, string.Join(",", obj as UInt32[]));
			}
			else if (string.Compare(objtype.Name, TP_UInt64ArrayName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				SerializeSingleObject(node, SupportedTypes.UInt64Array, false, string.Join(",", obj as UInt64[]));
			}
			else if (obj is Double[])
			{
				// With the method group ToString, Array.ConvertAll binds to the static
				// ToString(double) and ToString(decimal) overloads. These use the invariant
				// culture, matching ParseDouble and ParseDecimal on the way back.
				SerializeSingleObject(node, SupportedTypes.DoubleArray, false, string.Join(",", Array.ConvertAll(obj as Double[], ToString)));
			}
			else if (obj is Decimal[])
			{
				SerializeSingleObject(node, SupportedTypes.DecimalArray, false, string.Join(",", Array.ConvertAll(obj as Decimal[], ToString)));
			}
			else if (obj is DateTime[])
			{
				SerializeSingleObject(node, SupportedTypes.DateTimeArray, false, ConvertToString(obj as DateTime[]));
			}
			else if (obj is Boolean)
			{
				// Boolean.ToString() writes "True" or "False". IsTrue reads "True" back because
				// its comparison ignores case.
				SerializeSingleObject(node, SupportedTypes.Boolean, false, obj.ToString());
			}
			else if (obj is bool[])
			{
				SerializeSingleObject(node, SupportedTypes.BooleanArray, false, ConvertToString(obj as bool[]));
			}
			else
			{
				SerializeSingleObject(node, SupportedTypes.String, false, string.Empty);
			}
			return node;
		}

		protected static object DeserializeObject(XElement xe, out SupportedTypes objtype)
		{
			// objtype is set before the null check, so the caller learns the declared type even
			// for a null value. A missing objtype or isNull attribute throws
			// NullReferenceException, and a non-numeric objtype throws FormatException.
			SupportedTypes tp = (SupportedTypes)Convert.ToInt32(xe.Attribute(NODE_ATTRIBUTE_OBJTYPE).Value);
			objtype = tp;

			bool isnull = IsTrue(xe.Attribute(NODE_ATTRIBUTE_ISNULL).Value);
			if (isnull)
				return null;
			switch (tp)
			{
				case SupportedTypes.String:
					return ReadString(xe);
				case SupportedTypes.Byte:
					// Parsed as Int16 and then cast to Byte.
					return (Byte)ReadInt16(xe);
				case SupportedTypes.Int16:
					return ReadInt16(xe);
				case SupportedTypes.Int32:
					return ReadInt32(xe);
				case SupportedTypes.Int64:
					return ReadInt64(xe);
				case SupportedTypes.UInt16:
					return ReadUInt16(xe);
				case SupportedTypes.UInt32:
					return ReadUInt32(xe);
				case SupportedTypes.UInt64:
					return ReadUInt64(xe);
				case SupportedTypes.Double:
					return ReadDouble(xe);
				case SupportedTypes.Decimal:
					return ReadDecimal(xe);
				case SupportedTypes.DateTime:
					return ReadDateTime(xe);
				case SupportedTypes.ByteArray:
					return ReadBytes(xe);
				case SupportedTypes.DataTransObject:
					return DeserializeDTO(xe);
				case SupportedTypes.DataTransObjectArray:
					return DeserializeDTOArray(xe);
				case SupportedTypes.StringArray:
					return DeserializeStringArray(xe);
				case SupportedTypes.Int16Array:
					return ConvertToInt16Array(xe.Value);
				case SupportedTypes.Int32Array:
					return ConvertToInt32Array(xe.Value);
				case SupportedTypes.Int64Array:
					return ConvertToInt64Array(xe.Value);
				case SupportedTypes.UInt16Array:
					return ConvertToUInt16Array(xe.Value);
				case SupportedTypes.UInt32Array:
					return ConvertToUInt32Array(xe.Value);
				case SupportedTypes.UInt64Array:
					return ConvertToUInt64Array(xe.Value);
				case SupportedTypes.DateTimeArray:
					return ConvertToDateTimeArray(xe.Value);
				case SupportedTypes.DoubleArray:
					return ConvertToDoubleArray(xe.Value);
				case SupportedTypes.DecimalArray:
					return ConvertToDecimalArray(xe.Value);
				case SupportedTypes.Boolean:
					return IsTrue(xe.Value);
				case SupportedTypes.BooleanArray:
					return ConvertToBoolArray(xe.Value);
			}
			// A type code with no case here returns null, the same result as an isNull node.
			return null;
		}

		// Convert a date time array to a string with DATE_TIME_FMT format.
		private static string ConvertToString(IEnumerable<DateTime> items)
		{
			string ret = string.Empty;
			foreach(DateTime dt in items)
			{
				// An empty result marks the first item. Formatted dates are never empty, so every
				// later item gets a comma prefix.
				if (string.IsNullOrEmpty(ret))
				{
					ret = dt.ToString(DATE_TIME_FMT);
				}
				else
				{
					ret = ret + "," + dt.ToString(DATE_TIME_FMT);
				}
			}
			return ret;
		}
		// Convert a boolean array to a comma separated string of "1" and "0".
		private static string ConvertToString(IEnumerable<bool> items)
		{
			string ret = string.Empty;
			foreach (bool v in items)
			{
				// Writes "1" or "0" per value, so {true, false, true} gives "1,0,1".
				// ConvertToBoolArray reads this back through IsTrue.
				string s = (v==true) ? "1":"0";
				if (string.IsNullOrEmpty(ret))
				{
					ret = s;
				}
				else
				{
					ret = ret + "," + s;
				}
			}
			return ret;
		}

		private static Int16[] ConvertToInt16Array(string s)
		{
			// Blank text gives an empty array, so an empty input array comes back empty rather
			// than null. Every other comma-separated piece must parse, so "1,,2" throws
			// FormatException on the empty piece. The list capacity of 100 only presets storage.
			if (string.IsNullOrWhiteSpace(s))
				return new Int16[0];
			var array = s.Split(COMMA_ARRAY);
			List<Int16> values = new List<Int16>(100);
			foreach (string val in array)
			{
				values.Add(Int16.Parse(val));
			}
			return values.ToArray();
		}

		private static Int32[] ConvertToInt32Array(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new Int32[0];
			var array = s.Split(COMMA_ARRAY);
			List<Int32> values = new List<Int32>(100);
			foreach (string val in array)
			{
				values.Add(Int32.Parse(val));
			}
			return values.ToArray();
		}

		private static Int64[] ConvertToInt64Array(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new Int64[0];
			var array = s.Split(COMMA_ARRAY);
			List<Int64> values = new List<Int64>(100);
			foreach (string val in array)
			{
				values.Add(Int64.Parse(val));
			}
			return values.ToArray();
		}

		private static UInt16[] ConvertToUInt16Array(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new UInt16[0];
			var array = s.Split(COMMA_ARRAY);
			List<UInt16> values = new List<UInt16>(100);
			foreach (string val in array)
			{
				values.Add(UInt16.Parse(val));
			}
			return values.ToArray();
		}

		private static UInt32[] ConvertToUInt32Array(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new UInt32[0];
			var array = s.Split(COMMA_ARRAY);
			List<UInt32> values = new List<UInt32>(100);
			foreach (string val in array)
			{
				values.Add(UInt32.Parse(val));
			}
			return values.ToArray();
		}

		private static UInt64[] ConvertToUInt64Array(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new UInt64[0];
			var array = s.Split(COMMA_ARRAY);
			List<UInt64> values = new List<UInt64>(100);
			foreach (string val in array)
			{
				values.Add(UInt64.Parse(val));
			}
			return values.ToArray();
		}

		private static double[] ConvertToDoubleArray(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new double[0];
			var array = s.Split(COMMA_ARRAY);
			List<double> values = new List<double>(100);
			foreach (string val in array)
			{
				// Parsed with the invariant culture to match the writer. Blank input and bad
				// pieces behave as in ConvertToInt16Array.
				values.Add(ParseDouble(val));
			}
			return values.ToArray();
		}

		private static decimal[] ConvertToDecimalArray(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new decimal[0];
			var array = s.Split(COMMA_ARRAY);
			List<decimal> values = new List<decimal>(100);
			foreach (string val in array)
			{
				values.Add(ParseDecimal(val));
			}
			return values.ToArray();
		}

		private static bool[] ConvertToBoolArray(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new bool[0];
			var array = s.Split(COMMA_ARRAY);
			List<bool> values = new List<bool>(100);
			foreach (string val in array)
			{
				// Each piece goes through IsTrue, so anything other than "1", "true" or "yes"
				// becomes false instead of throwing.
				values.Add(IsTrue(val));
			}
			return values.ToArray();
		}

		private static DateTime[] ConvertToDateTimeArray(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return new DateTime[0];
			// DATE_TIME_FMT contains no comma, so splitting on commas separates the dates.
			// Convert.ToDateTime then parses each piece.
			var array = s.Split(COMMA_ARRAY);
			List<DateTime> values = new List<DateTime>(100);
			foreach (string val in array)
			{
				values.Add(Convert.ToDateTime(val));
			}
			return values.ToArray();
		}

		public static XElement WriteDateTime(XElement parentnode, string nodename, DateTime? value)
		{
			// A null value is written as an empty element. ReadNullableDatetime turns that back
			// into null, while ReadDateTime would throw on it.
			if (value.HasValue)
				return WriteString(parentnode, nodename, value.Value.ToString(DATE_TIME_FMT));
			else
				return WriteString(parentnode, nodename, string.Empty);
		}

		public static int ReadSubnode(XElement node, string subnodename, int defaultvalue)
		{
			// Uses the same first-match, case-insensitive lookup as the string ReadSubnode. The
			// default applies only when no child has the name; a child that is present but empty
			// or malformed throws FormatException.
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					return Convert.ToInt32(nd.Value);
				}
			}
			return defaultvalue;
		}

		public static double ReadSubnode(XElement node, string subnodename, double defaultvalue)
		{
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					return double.Parse(nd.Value);
				}
			}
			return defaultvalue;
		}

		public static decimal ReadSubnode(XElement node, string subnodename, decimal defaultvalue)
		{
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					return decimal.Parse(nd.Value);
				}
			}
			return defaultvalue;
		}

		public static DateTime ReadSubnode(XElement node, string subnodename, DateTime defaultvalue)
		{
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					return Convert.ToDateTime(nd.Value);
				}
			}
			return defaultvalue;
		}

		public static DateTime? ReadNullableDatetime(XElement node, string subnodename)
		{
			foreach (XElement nd in node.Elements())
			{
				if (IsEqual(nd.Name.ToString(), subnodename))
				{
					// A matching child with blank text is skipped and the search continues, so a
					// later child of the same name can still supply the value. Null is returned
					// when no non-blank match exists.
					if (!string.IsNullOrWhiteSpace(nd.Value))
						return Convert.ToDateTime(nd.Value);
				}
			}
			return null;
		}

		public static DateTime? ConvertToDateTime(long ticks)
		{
			// Only a positive tick count gives a DateTime. Zero, which is DateTime.MinValue, and
			// negative counts give null.
			if (ticks > 0)
				return new DateTime(ticks);
			else
				return null;
		}

		/// <summary>
		/// Subclass hook for releasing resources; the base version does nothing.
		/// </summary>
		protected virtual void Dispose(bool dispose)
		{

		}

		public void Dispose()
		{
			// Calls Dispose(true) once. Later calls do nothing because of the disposed flag.
			if (!disposed)
			{
				Dispose(true);
				disposed = true;
			}
		}
	}
}
