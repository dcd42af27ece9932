/*
 * Base for data objects that serialize to and from delimited text. Subclasses implement LoadText
 * and ToString(StringBuilder), and the static helpers format values with the invariant culture.
 * The helpers write nulls as empty fields, DateTimes as tick counts and booleans as 0/1, and the
 * Parse methods reverse these formats. The static constructor registers the key-value types with
 * NetObject when the type is first initialized. CustomizeTextableDTO routes both operations
 * through a separator that each subclass chooses. StringKeyValue uses that path to write and read
 * three fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zenlanix.Standard
{
	public abstract class TextableDTO : ITextableObject
	{
		public const int INTEGER_ZERO = 0;
		public const long INTEGER64_ZERO = 0L;
		public const double DOUBLE_ZERO = 0.0;
		public static readonly decimal DECIMAL_ZERO = new decimal(0);
		public const char COMMA = ',';
		public const string COMMASTRING = ",";

		/// <summary>
		/// Ready-made separator array for string.Split calls.
		/// </summary>
		public static readonly char[] COMMA_ARRAY = new char[] { COMMA };

		public abstract void LoadText(string txt);
		public abstract void ToString(StringBuilder sb);

		public static void RegisterKnownTypes(Type tp)
		{
			NetObject.RegisterKnownType(tp);
		}

		public static void RegisterKnownTypes(IEnumerable<Type> types)
		{
			NetObject.RegisterKnownTypes(types);
		}

		/// <summary>
		/// Runs once, before the first static member access or instance creation. It registers both
		/// the element and array types of each key-value class.
		/// </summary>
		static TextableDTO()
		{
			TextableDTO.RegisterKnownTypes(
				new Type[] {
					typeof(StringKeyValue),
					typeof(StringKeyValue[]),
					typeof(IntKeyValue),
					typeof(IntKeyValue[])
				});
		}

		/// <summary>
		/// Builds the text through the abstract overload, so subclasses implement only the
		/// StringBuilder form.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			ToString(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Null, empty or whitespace input is returned unchanged rather than encoded. Otherwise the
		/// text is UTF-8 encoded and then Base64 encoded, so "A" becomes "QQ==".
		/// </summary>
		public static string ToBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
		}

		/// <summary>
		/// Blank input is returned as is. Invalid Base64 makes Convert.FromBase64String throw
		/// FormatException.
		/// </summary>
		public static string FromBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			byte[] b = Convert.FromBase64String(s);
			return System.Text.Encoding.UTF8.GetString(b);
		}

		public static string StringFormat(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// A null value appends nothing, which leaves an empty field between separators.
		/// </summary>
		public static void Append(StringBuilder sb, string v)
		{
			sb.Append(v == null ? string.Empty : v);
		}

		/// <summary>
		/// The invariant culture keeps '.' as the decimal point whatever the thread culture is. For
		/// example, 1.5 is written as "1.5" rather than "1,5", which would collide with a comma
		/// separator.
		/// </summary>
		public static void Append(StringBuilder sb, double v)
		{
			sb.Append(v.ToString(CultureInfo.InvariantCulture));
		}

		public static void Append(StringBuilder sb, decimal v)
		{
			sb.Append(v.ToString(CultureInfo.InvariantCulture));
		}

		public static void Append(StringBuilder sb, int v)
		{
			sb.Append(v.ToString(CultureInfo.InvariantCulture));
		}

		public static void Append(StringBuilder sb, long v)
		{
			sb.Append(v.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// string.Empty adds nothing, so a missing value becomes an empty field. The same holds for
		/// the other nullable overloads.
		/// </summary>
		public static void Append(StringBuilder sb, double? v)
		{
			if (!v.HasValue)
			{
				sb.Append(string.Empty);
				return;
			}
			Append(sb, v.Value);
		}

		public static void Append(StringBuilder sb, decimal? v)
		{
			if (!v.HasValue)
			{
				sb.Append(string.Empty);
				return;
			}
			Append(sb, v.Value);
		}

		public static void Append(StringBuilder sb, int? v)
		{
			if (!v.HasValue)
			{
				sb.Append(string.Empty);
				return;
			}
			Append(sb, v.Value);
		}

		public static void Append(StringBuilder sb, long? v)
		{
			if (!v.HasValue)
			{
				sb.Append(string.Empty);
				return;
			}
			Append(sb, v.Value);
		}

		/// <summary>
		/// Writes only the tick count, so one second past DateTime.MinValue becomes "10000000".
		/// DateTimeKind is not stored.
		/// </summary>
		public static void Append(StringBuilder sb, DateTime? dt)
		{
			if (!dt.HasValue)
			{
				sb.Append(string.Empty);
				return;
			}
			sb.Append(dt.Value.Ticks.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes the separator before the value. A record is therefore its first field followed by
		/// one of these calls for each further field.
		/// </summary>
		public static void Append(StringBuilder sb, char splitchar, int v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, long v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, double v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, decimal v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, int? v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, long? v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, double? v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, decimal? v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, DateTime? v)
		{
			sb.Append(splitchar);
			Append(sb, v);
		}

		public static void Append(StringBuilder sb, char splitchar, string v)
		{
			sb.Append(splitchar);
			sb.Append(v == null ? string.Empty : v);
		}

		/// <summary>
		/// Uses the same tick form as Append, and returns an empty string for null.
		/// </summary>
		public static string ToString(DateTime? dt)
		{
			if (dt.HasValue)
				return ToString(dt.Value.Ticks);
			return string.Empty;
		}

		public static string ToString(int v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToString(long v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToString(double v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToString(decimal v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Throws on null or malformed input. The ParseNullable variants return null instead.
		/// </summary>
		public static double ParseDouble(string s)
		{
			return double.Parse(s, CultureInfo.InvariantCulture);
		}

		public static double? ParseNullableDouble(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return null;
			double d;
			// Float plus AllowThousands accepts "1,234.5" as 1234.5, as well as exponent forms
			// such as "1e3". Unparsable text yields null.
			if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
				return d;
			return null;
		}

		public static decimal ParseDecimal(string s)
		{
			return decimal.Parse(s, CultureInfo.InvariantCulture);
		}

		public static decimal? ParseNullableDecimal(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return null;
			decimal d=0;
			// NumberStyles.Number allows signs, thousands separators and a decimal point, but not
			// exponents.
			if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
				return d;
			return null;
		}

		public static int ParseInt32(string s)
		{
			return int.Parse(s, CultureInfo.InvariantCulture);
		}

		public static int? ParseNullableInt32(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return null;
			int d;
			// No culture is passed here, so parsing uses the current culture's number format.
			if (int.TryParse(s, out d))
				return d;
			return null;
		}

		public static long ParseInt64(string s)
		{
			return Int64.Parse(s, CultureInfo.InvariantCulture);
		}

		public static long? ParseNullableInt64(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return null;
			long d;
			if (Int64.TryParse(s, out d))
				return d;
			return null;
		}

		/// <summary>
		/// Reverses Append for DateTime by reading a tick count. Blank or unparsable text gives
		/// null, and the result has DateTimeKind.Unspecified.
		/// </summary>
		public static DateTime? ParseDateTime(string s)
		{
			long? n = ParseNullableInt64(s);
			if (!n.HasValue)
				return null;
			return new DateTime(n.Value);
		}

		/// <summary>
		/// Writes "0" or "1". IsTrue accepts "1", so the value reads back the same.
		/// </summary>
		public static string ToString(bool b)
		{
			if (!b)
				return "0";
			return "1";
		}

		/// <summary>
		/// Compares case-insensitively against true, yes, 1, y and t. Null or any other text gives
		/// false.
		/// </summary>
		protected static bool IsTrue(string s)
		{
			if (string.Compare(s, "true", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			if (string.Compare(s, "yes", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			if (string.Compare(s, "1", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			if (string.Compare(s, "y", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			if (string.Compare(s, "t", StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			return false;
		}

		protected static bool IsEqual(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Skips null items. The result stays null when the sequence is empty or every item is
		/// null, so [null, 2, 3] sums to 5 while [null] gives null rather than 0.
		/// </summary>
		protected static double? Sum(IEnumerable<double?> items)
		{
			if (items == null)
				return null;
			double? d = null;
			foreach (var item in items)
				if (item.HasValue)
				{
					if (!d.HasValue)
						d = item;
					else
						d = d + item;
				}
			return d;
		}
	}

	public abstract class CustomizeTextableDTO : TextableDTO
	{
		/// <summary>
		/// Separator used when LoadText or ToString is called without one.
		/// </summary>
		protected abstract char DefaultSplitChar { get; }

		public override void LoadText(string txt)
		{
			LoadText(txt, DefaultSplitChar);
		}

		public override void ToString(StringBuilder sb)
		{
			ToString(sb, DefaultSplitChar);
		}

		public abstract void ToString(StringBuilder sb, char splitchar);

		public abstract void LoadText(string s, char splitchar);
	}

	public class StringKeyValue : CustomizeTextableDTO, IComparable<StringKeyValue>
	{
		/// <summary>
		/// Default field separator for this type.
		/// </summary>
		const char SPLITCHAR = '\u00AA';

		public string Key { get; set; }
		public string Value { get; set; }
		public string Tag { get; set; }

		protected override char DefaultSplitChar
		{
			get { return SPLITCHAR; }
		}

		/// <summary>
		/// Orders by Key with culture-sensitive string comparison. This Key must be non-null, while
		/// a null other.Key sorts first.
		/// </summary>
		public int CompareTo(StringKeyValue other)
		{
			return Key.CompareTo(other.Key);
		}

		/// <summary>
		/// Needs at least three fields or the indexing throws IndexOutOfRangeException, and any
		/// extra fields are ignored. Because ToString writes nulls as empty strings, they load back
		/// as "" rather than null.
		/// </summary>
		public override void LoadText(string s, char splitchar)
		{
			string[] ss = s.Split(new char[] { splitchar });
			Key = ss[0];
			Value = ss[1];
			Tag = ss[2];
		}

		/// <summary>
		/// Writes Key, Value and Tag joined by splitchar, the layout LoadText splits. A value
		/// containing splitchar would shift the fields when read back.
		/// </summary>
		public override void ToString(StringBuilder sb, char splitchar)
		{
			sb.Append(Key == null ? string.Empty : Key);
			sb.Append(splitchar);
			sb.Append(Value == null ? string.Empty : Value);
			sb.Append(splitchar);
			sb.Append(Tag == null ? string.Empty : Tag);
		}
	}
}
