/*
 * Gives subclasses a tagged binary format for values. Each value is written through a BinaryWriter
 * as a one-byte type tag followed by its payload, and is read back by switching on that tag.
 * Scalars, primitive arrays and enums are written directly. Text-based objects go as text and DTOs
 * as XML, each preceded by the type's full name. On reading, that name is resolved with
 * Type.GetType or a static registry of known types, then checked against the expected base type.
 * The byte-array Serialize and Deserialize route through the abstract stream overloads by way of a
 * MemoryStream.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Zenlanix.Standard
{
	/// <summary>
	/// Subclasses implement the stream pair and use these protected static helpers to write and
	/// read the individual values.
	/// </summary>
	public abstract class NetObject
	{
		#region Serialize
		/// <summary>
		/// These tags are what goes on the wire, so changing one breaks data already written. Each
		/// array tag is its scalar tag plus 0x14; for example, INT32 0x03 becomes INT32_ARRAY 0x17.
		/// </summary>
		protected const byte TP_STRING = 0x00;
		protected const byte TP_BYTE = 0x01;
		protected const byte TP_INT16 = 0x02;
		protected const byte TP_INT32 = 0x03;
		protected const byte TP_INT64 = 0x04;
		protected const byte TP_UINT16 = 0x05;
		protected const byte TP_UINT32 = 0x06;
		protected const byte TP_UINT64 = 0x07;
		protected const byte TP_DOUBLE = 0x08;
		protected const byte TP_DECIMAL = 0x09;
		protected const byte TP_DATETIME = 0x0A;
		protected const byte TP_BOOL = 0x0B;

		protected const byte TP_STRING_ARRAY = 0x14;
		protected const byte TP_BYTE_ARRAY = 0x15;
		protected const byte TP_INT16_ARRAY = 0x16;
		protected const byte TP_INT32_ARRAY = 0x17;
		protected const byte TP_INT64_ARRAY = 0x18;
		protected const byte TP_UINT16_ARRAY = 0x19;
		protected const byte TP_UINT32_ARRAY = 0x1A;
		protected const byte TP_UINT64_ARRAY = 0x1B;
		protected const byte TP_DOUBLE_ARRAY = 0x1C;
		protected const byte TP_DECIMAL_ARRAY = 0x1D;
		protected const byte TP_DATETIME_ARRAY = 0x1E;
		protected const byte TP_BOOL_ARRAY = 0x1F;

		protected const byte TP_ENUM = 0x20;

		protected const byte TP_DTO = 0x64;
		protected const byte TP_DTO_ARRAY = 0x65;
		protected const byte TP_FORMATEABLE = 0x66;	// 형식문자열
		protected const byte TP_FORMATABLEARRAY = 0x67;	// 형식문자열배열
		protected const byte TP_TEXTABLE = 0x68; // 문자열 기반의 순수 DTO 객체. 대표적으로 Request.Parameters.
		protected const byte TP_TEXTABLEARRAY = 0x69; // 문자열 기반의 순수 DTO 배열. 대표적으로 Request.Parameters.

		protected const byte TP_VOID = 0xFE;
		/// <summary>
		/// SerializeObject writes this tag with no payload for null. DeserializeObject returns null
		/// for it and for any tag it does not know.
		/// </summary>
		protected const byte TP_NULL = 0xFF;

		/// <summary>
		/// BinaryWriter.Write(string) cannot take null, so a null element of a string array is
		/// written as this marker and turned back into null on reading.
		/// </summary>
		protected const string NULL_STRING = "n^L";

		/// <summary>
		/// Keyed by Type.FullName. It is shared by all instances and threads, which is why a
		/// concurrent dictionary is used.
		/// </summary>
		private static ConcurrentDictionary<string, Type> _KnownTypes = new ConcurrentDictionary<string, Type>();
		
		/// <summary>
		/// Cached Name strings such as "Int32[]". SerializeObject compares the runtime type's Name
		/// with these to pick the exact array kind before casting.
		/// </summary>
		protected static string TP_Int16ArrayName = typeof(Int16[]).Name;
		protected static string TP_Int32ArrayName = typeof(Int32[]).Name;
		protected static string TP_Int64ArrayName = typeof(Int64[]).Name;
		protected static string TP_UInt16ArrayName = typeof(UInt16[]).Name;
		protected static string TP_UInt32ArrayName = typeof(UInt32[]).Name;
		protected static string TP_UInt64ArrayName = typeof(UInt64[]).Name;

		/// <summary>
		/// Expects the tag to be consumed already. Layout: an Int32 count, then that many
		/// length-prefixed strings. A negative count makes the List constructor throw.
		/// </summary>
		protected static string[] DeserializeStringArray(BinaryReader br)
		{
			List<string> res;
			int count;

			count = br.ReadInt32();
			res = new List<string>(count);
			for (int i = 0; i < count; i++)
			{
				string s = br.ReadString();
				if (string.Equals(s, NULL_STRING)) { s = null; }
				res.Add(s);
			}
			return res.ToArray();
		}

		/// <summary>
		/// Same layout as the other numeric readers: an Int32 count, then fixed-width elements. For
		/// example, [1, 2] is the count 2 followed by two 2-byte values.
		/// </summary>
		protected static Int16[] DeserializeInt16Array(BinaryReader br)
		{
			List<Int16> res;
			int count;

			count = br.ReadInt32();
			res = new List<Int16>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadInt16());
			}
			return res.ToArray();
		}

		protected static Int32[] DeserializeInt32Array(BinaryReader br)
		{
			List<Int32> res;
			int count;

			count = br.ReadInt32();
			res = new List<Int32>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadInt32());
			}
			return res.ToArray();
		}

		protected static Int64[] DeserializeInt64Array(BinaryReader br)
		{
			List<Int64> res;
			int count;

			count = br.ReadInt32();
			res = new List<Int64>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadInt64());
			}
			return res.ToArray();
		}

		protected static UInt16[] DeserializeUInt16Array(BinaryReader br)
		{
			List<UInt16> res;
			int count;

			count = br.ReadInt32();
			res = new List<UInt16>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadUInt16());
			}
			return res.ToArray();
		}

		protected static UInt32[] DeserializeUInt32Array(BinaryReader br)
		{
			List<UInt32> res;
			int count;

			count = br.ReadInt32();
			res = new List<UInt32>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadUInt32());
			}
			return res.ToArray();
		}

		protected static UInt64[] DeserializeUInt64Array(BinaryReader br)
		{
			List<UInt64> res;
			int count;

			count = br.ReadInt32();
			res = new List<UInt64>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadUInt64());
			}
			return res.ToArray();
		}

		/// <summary>
		/// Only Ticks are stored, so every value read back has DateTimeKind.Unspecified whatever
		/// its kind was when written.
		/// </summary>
		protected static DateTime[] DeserializeDateTimeArray(BinaryReader br)
		{
			List<DateTime> res;
			int count;

			count = br.ReadInt32();
			res = new List<DateTime>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(new DateTime(br.ReadInt64()));
			}
			return res.ToArray();
		}

		protected static double[] DeserializeDoubleArray(BinaryReader br)
		{
			List<double> res;
			int count;

			count = br.ReadInt32();
			res = new List<double>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadDouble());
			}
			return res.ToArray();
		}

		protected static decimal[] DeserializeDecimalArray(BinaryReader br)
		{
			List<decimal> res;
			int count;

			count = br.ReadInt32();
			res = new List<decimal>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadDecimal());
			}
			return res.ToArray();
		}

		protected static bool[] DeserializeBooleanArray(BinaryReader br)
		{
			List<bool> res;
			int count;

			count = br.ReadInt32();
			res = new List<bool>(count);
			for (int i = 0; i < count; i++)
			{
				res.Add(br.ReadBoolean());
			}
			return res.ToArray();
		}

		/// <summary>
		/// Tests the value against each known kind in order and the first match wins. It then
		/// writes the tag and payload that DeserializeObject reads back.
		/// </summary>
		protected static void SerializeObject(BinaryWriter bw, object obj)
		{
			Type objtype;

			if (obj == null)
			{
				bw.Write(TP_NULL);
				return;
			}

			objtype = obj.GetType();
			if (obj is string)
			{
				bw.Write(TP_STRING);
				// BinaryWriter writes a 7-bit encoded length prefix before the encoded text, which
				// ReadString on the reading side expects.
				bw.Write((string)obj);
				return;
			}
			if (obj is Int32)
			{
				bw.Write(TP_INT32);
				bw.Write((Int32)obj);
				return;
			}
			if (obj is Int64)
			{
				bw.Write(TP_INT64);
				bw.Write((Int64)obj);
				return;
			}
			if (obj is Byte)
			{
				bw.Write(TP_BYTE);
				bw.Write((Byte)obj);
				return;
			}
			if (obj is double)
			{
				bw.Write(TP_DOUBLE);
				bw.Write((Double)obj);
				return;
			}
			if (obj is decimal)
			{
				bw.Write(TP_DECIMAL);
				bw.Write((Decimal)obj);
				return;
			}
			if (obj is DateTime)
			{
				var value = (DateTime)obj;
				bw.Write(TP_DATETIME);
				// The Kind is dropped; only the tick count survives.
				bw.Write(value.Ticks);
				return;
			}
			if (obj is byte[])
			{
				byte[] src;

				src = obj as byte[];
				bw.Write(TP_BYTE_ARRAY);
				bw.Write(src.Length);
				// An empty array is just the length 0 with no bytes after it, and the reader
				// returns a new empty array for it.
				if (src.Length != 0)
				{
					bw.Write(src);
				}
				return;
			}
			if (obj is string[])
			{
				string[] src = (string[])obj;
				string s;

				bw.Write(TP_STRING_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					s = src[i];
					if (s == null) { s = NULL_STRING; }
					bw.Write(s);
				}
				return;
			}
			if (obj is double[])
			{
				double[] src = (double[])obj;

				bw.Write(TP_DOUBLE_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i<src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (obj is decimal[])
			{
				decimal[] src = (decimal[])obj;

				bw.Write(TP_DECIMAL_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (obj is DateTime[])
			{
				DateTime[] src = (DateTime[])obj;

				bw.Write(TP_DATETIME_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i].Ticks);
				}
				return;
			}
			if (obj is Boolean)
			{
				bw.Write(TP_BOOL);
				Boolean value = (Boolean)obj;
				bw.Write(value);
				return;
			}
			if (obj is Boolean[])
			{
				Boolean[] src = (Boolean[])obj;

				bw.Write(TP_BOOL_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			// Matching by Name instead of an is test means only an array whose type is named
			// Int32[] takes this branch, so the cast below matches what was tested.
			if (string.Equals(objtype.Name, TP_Int32ArrayName))
			{
				Int32[] src = (Int32[])obj;

				bw.Write(TP_INT32_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (string.Equals(objtype.Name, TP_Int64ArrayName))
			{
				Int64[] src = (Int64[])obj;

				bw.Write(TP_INT64_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (obj is Int16)
			{
				bw.Write(TP_INT16);
				bw.Write((Int16)obj);
				return;
			}
			// This test comes before the DTO test, so an object that is both goes as textable.
			if (obj is ITextableObject)
			{
				SerializeTextable(bw, (ITextableObject)obj);
				return;
			}
			if (obj is ITextableObject[])
			{
				SerializeTextableArray(bw, (ITextableObject[])obj);
				return;
			}
			if (obj is DTO)
			{
				SerializeDTO(bw, (DTO)obj);
				return;
			}
			if (obj is DTO[])
			{
				SerializeDTOArray(bw, (DTO[])obj);
				return;
			}
			if (obj is UInt16)
			{
				bw.Write(TP_UINT16);
				bw.Write((UInt16)obj);
				return;
			}
			if (obj is UInt32)
			{
				bw.Write(TP_UINT32);
				bw.Write((UInt32)obj);
				return;
			}
			if (obj is UInt64)
			{
				bw.Write(TP_UINT64);
				bw.Write((UInt64)obj);
				return;
			}
			if (string.Equals(objtype.Name, TP_Int16ArrayName))
			{
				Int16[] src = (Int16[])obj;

				bw.Write(TP_INT16_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (string.Equals(objtype.Name, TP_UInt16ArrayName))
			{
				UInt16[] src = (UInt16[])obj;

				bw.Write(TP_UINT16_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (string.Equals(objtype.Name, TP_UInt32ArrayName))
			{
				UInt32[] src = (UInt32[])obj;

				bw.Write(TP_UINT32_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			if (string.Equals(objtype.Name, TP_UInt64ArrayName))
			{
				UInt64[] src = (UInt64[])obj;

				bw.Write(TP_UINT64_ARRAY);
				bw.Write(src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bw.Write(src[i]);
				}
				return;
			}
			// The enum goes as its full type name and an Int32 value. Convert.ToInt32 throws
			// OverflowException if the underlying value does not fit in Int32.
			if (objtype.IsEnum)
			{
				var ev = Convert.ToInt32(obj);
				bw.Write(TP_ENUM);
				bw.Write(objtype.FullName);
				bw.Write(ev);
				return;
			}
			// Any other type goes as its invariant text, so the reader still finds a type tag.
			bw.Write(TP_STRING);
			// It reads back as a string, not as the original type. For example, a float 1.5f is
			// written as "1.5" and returns as the string "1.5".
			bw.Write(Convert.ToString(obj, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads one tag byte and then the payload for that tag, returning the value boxed. For
		/// TP_NULL or an unknown tag it reads nothing more, so an unknown tag leaves its payload in
		/// the stream for the next read.
		/// </summary>
		protected static object DeserializeObject(BinaryReader br)
		{
			byte tpvalue;

			tpvalue = br.ReadByte();
			switch (tpvalue)
			{
				case TP_STRING:
					return br.ReadString();
				case TP_BYTE:
					return br.ReadByte();
				case TP_INT16:
					return br.ReadInt16();
				case TP_INT32:
					return br.ReadInt32();
				case TP_INT64:
					return br.ReadInt64();
				case TP_DOUBLE:
					return br.ReadDouble();
				case TP_DECIMAL:
					return br.ReadDecimal();
				case TP_BOOL:
					return br.ReadBoolean();
				case TP_DATETIME:
					{
						return new DateTime(br.ReadInt64());
					}
				case TP_STRING_ARRAY:
					return DeserializeStringArray(br);
				case TP_BYTE_ARRAY:
					{
						// A count of zero or less gives an empty array. ReadBytes can return fewer
						// bytes than asked for if the stream ends early.
						var cnt = br.ReadInt32();
						if(cnt <= 0) return new byte[0];
						return br.ReadBytes(cnt);
					}
				case TP_UINT16:
					return br.ReadUInt16();
				case TP_UINT32:
					return br.ReadUInt32();
				case TP_UINT64:
					return br.ReadUInt64();
				case TP_INT16_ARRAY:
					return DeserializeInt16Array(br);
				case TP_INT32_ARRAY:
					return DeserializeInt32Array(br);
				case TP_INT64_ARRAY:
					return DeserializeInt64Array(br);
				case TP_DOUBLE_ARRAY:
					return DeserializeDoubleArray(br);
				case TP_DECIMAL_ARRAY:
					return DeserializeDecimalArray(br);
				case TP_UINT16_ARRAY:
					return DeserializeUInt16Array(br);
				case TP_UINT32_ARRAY:
					return DeserializeUInt32Array(br);
				case TP_UINT64_ARRAY:
					return DeserializeUInt64Array(br);
				case TP_BOOL_ARRAY:
					return DeserializeBooleanArray(br);
				case TP_DATETIME_ARRAY:
					return DeserializeDateTimeArray(br);
				case TP_TEXTABLE:
					return DeserializeTextable(br);
				case TP_TEXTABLEARRAY:
					return DeserializeTextableArray(br);
				case TP_DTO:
					return DeserializeDTO(br);
				case TP_DTO_ARRAY:
					return DeserializeDTOArray(br);
				case TP_ENUM:
					{
						string tpname = br.ReadString();
						int value = br.ReadInt32();
						// The name must resolve to an enum type. Enum.ToObject accepts any Int32,
						// including values with no named member.
						return Enum.ToObject(GetDTOType(tpname, typeof(Enum)), value);
					}
				case TP_NULL:
				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Layout: tag, full type name, then the text built by ToString(StringBuilder).
		/// DeserializeTextable rebuilds the object with Activator.CreateInstance and LoadText, so
		/// the type needs a public parameterless constructor.
		/// </summary>
		protected static void SerializeTextable(BinaryWriter bw, ITextableObject obj)
		{
			StringBuilder sb = new StringBuilder();
			bw.Write(TP_TEXTABLE);
			bw.Write(obj.GetType().FullName);
			obj.ToString(sb);
			bw.Write(sb.ToString());
		}

		/// <summary>
		/// Layout: tag, array type name, the first non-null element's type name (empty if all are
		/// null), the count, then one text per element with an empty string for null. For example,
		/// [a, null] of type Foo writes "…Foo[]", "…Foo", 2, a's text and "".
		/// </summary>
		protected static void SerializeTextableArray(BinaryWriter bw, ITextableObject[] items)
		{
			bw.Write(TP_TEXTABLEARRAY);
			bw.Write(items.GetType().FullName);
			string tpname = null;
			foreach (var item in items) if (item != null) { tpname = item.GetType().FullName; break; }
			bw.Write(tpname == null ? string.Empty : tpname);
			bw.Write(items.Length);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] != null)
				{
					// The builder is reused, so it is cleared before each element.
					sb.Length = 0;
					items[i].ToString(sb);
					bw.Write(sb.ToString());
				}
				else
				{
					bw.Write(string.Empty);
				}
			}
		}

		protected static ITextableObject DeserializeTextable(BinaryReader br)
		{
			string tpname = br.ReadString();
			string value = br.ReadString();
			ITextableObject res = (ITextableObject)Activator.CreateInstance(GetDTOType(tpname, typeof(ITextableObject)));
			res.LoadText(value);
			return res;
		}

		protected static ITextableObject[] DeserializeTextableArray(BinaryReader br)
		{
			// The outer name must resolve to a type assignable to ITextableObject[]. An array of
			// that exact type and length is created.
			Type tp = GetDTOType(br.ReadString(), typeof(ITextableObject[]));
			string tpname = br.ReadString();
			int count = br.ReadInt32();
			ITextableObject[] res = (ITextableObject[])Activator.CreateInstance(tp, count);
			// An empty array returns before the element type is looked up, since its name may be
			// blank.
			if (count == 0) return res;

			// Every element is created as the single type named by the first non-null element. The
			// type is null only when every element was null, and then the loop below never creates
			// anything.
			Type itmtype = string.IsNullOrWhiteSpace(tpname) ? null : GetDTOType(tpname, tp.GetElementType());

			for (int i = 0; i < count; i++)
			{
				string value = br.ReadString();
				// A blank or whitespace text leaves the slot null, so an item whose own text is
				// blank also comes back as null.
				if (string.IsNullOrWhiteSpace(value)) continue;

				ITextableObject item = (ITextableObject)Activator.CreateInstance(itmtype);
				item.LoadText(value);
				res[i] = item;
			}

			return res;
		}

		/// <summary>
		/// The single DTO is written with ToString(). DeserializeDTO feeds that text to
		/// FromXmlString, so the two have to agree.
		/// </summary>
		protected static void SerializeDTO(BinaryWriter bw, DTO obj)
		{
			bw.Write(TP_DTO);
			bw.Write(obj.GetType().FullName);
			bw.Write(obj.ToString());
		}

		protected static DTO DeserializeDTO(BinaryReader br)
		{
			string dtoname = br.ReadString();
			string xml = br.ReadString();
			DTO res;
			Type dtotype;

			dtotype = GetDTOType(dtoname, typeof(DTO));
			res = (DTO)Activator.CreateInstance(dtotype);
			res.FromXmlString(xml);
			return res;
		}

		protected static void SerializeDTOArray(BinaryWriter bw, DTO[] items)
		{
			bw.Write(TP_DTO_ARRAY);
			bw.Write(items.GetType().FullName);
			string tpname = null;
			foreach (DTO item in items) if (item != null) { tpname = item.GetType().FullName; break; }
			bw.Write(tpname == null ? string.Empty : tpname);
			bw.Write(items.Length);

			XElement xe;
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] != null)
				{
					// Array elements are written as their unformatted ToXml root element rather
					// than through ToString().
					xe = items[i].ToXml().Root;
					bw.Write(xe.ToString(SaveOptions.DisableFormatting));
				}
				else
				{
					bw.Write(string.Empty);
				}
			}
		}

		protected static DTO[] DeserializeDTOArray(BinaryReader br)
		{
			// Same layout and rules as DeserializeTextableArray, but rebuilt through FromXmlString
			// and checked against DTO[].
			Type restype = GetDTOType(br.ReadString(), typeof(DTO[]));
			string tpname = br.ReadString();
			int itmCount = br.ReadInt32();

			DTO[] res = (DTO[])Activator.CreateInstance(restype, itmCount);
			if (itmCount == 0) return res;

			Type itmtype = string.IsNullOrWhiteSpace(tpname) ? null : GetDTOType(tpname, restype.GetElementType());

			for (int i = 0; i < itmCount; i++)
			{
				string itmxml = br.ReadString();
				if (string.IsNullOrWhiteSpace(itmxml)) continue;

				DTO item = (DTO)Activator.CreateInstance(itmtype);
				item.FromXmlString(itmxml);
				res[i] = item;
			}

			return res;
		}
		#endregion
		#region KnownDTO
		/// <summary>
		/// Returns a snapshot array, so later registrations do not change a copy already taken.
		/// </summary>
		public static Type[] KnownTypes { get { return _KnownTypes.Values.ToArray(); } }

		public static Type GetKnownType(string typename)
		{
			Type tp;
			// Returns null for an unregistered name. A null name makes the dictionary throw
			// ArgumentNullException.
			if (_KnownTypes.TryGetValue(typename, out tp)) return tp;
			return null;
		}

		public static void RegisterKnownType(Type tp)
		{
			// A type whose FullName is already present is left as it was registered.
			if (!_KnownTypes.ContainsKey(tp.FullName)) _KnownTypes[tp.FullName] = tp;
		}

		public static void RegisterKnownTypes(IEnumerable<Type> types)
		{
			// A null sequence is ignored, but a null element throws when its FullName is read.
			if (types == null) return;
			foreach (Type tp in types)
			{
				if (!_KnownTypes.ContainsKey(tp.FullName)) _KnownTypes[tp.FullName] = tp;
			}
		}

		/// <summary>
		/// Type.GetType with a bare full name finds types only in the calling assembly and the core
		/// library, so the registry is the fallback for other assemblies. If neither finds the
		/// name, a plain Exception is thrown.
		/// </summary>
		private static Type GetDTOType(string tpname)
		{
			Type res;
			res = Type.GetType(tpname, false);
			if(res == null)
			{
				res = GetKnownType(tpname);
			}
			if (res == null)
			{
				throw new Exception("Invalid data type: " + tpname);
			}
			return res;
		}

		/// <summary>
		/// Keeps a name from producing an unrelated type. For example, a DTO tag naming
		/// System.String throws, because DTO is not assignable from string.
		/// </summary>
		private static Type GetDTOType(string tpname, Type basetype)
		{
			Type res = GetDTOType(tpname);
			if (!basetype.IsAssignableFrom(res))
			{
				throw new Exception("Invalid data type: " + tpname);
			}
			return res;
		}
		#endregion

		/// <summary>
		/// Writes through the stream overload into memory and returns a copy of the bytes written.
		/// </summary>
		public byte[] Serialize()
		{
			using (MemoryStream m = new MemoryStream())
			{
				Serialize(m);
				return m.ToArray();
			}
		}

		/// <summary>
		/// Wraps the buffer in a read-only MemoryStream and reads it through the stream overload. A
		/// null buffer makes the MemoryStream constructor throw.
		/// </summary>
		public void Deserialize(byte[] buffer)
		{
			using (MemoryStream m = new MemoryStream(buffer, false))
			{
				Deserialize(m);
			}
		}

		/// <summary>
		/// Each subclass sets its own stream layout, which the byte-array wrappers above depend on.
		/// </summary>
		public abstract void Serialize(Stream stream);
		public abstract void Deserialize(Stream stream);
	}
}
