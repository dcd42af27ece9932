/*
 * Reads values leniently from strings and System.Text.Json elements, returning null or a
 * caller-supplied default instead of throwing when a value is missing or has the wrong form. The
 * string parsers sit at the bottom. The element converters accept either a JSON number or a
 * numeric string and fall back to those parsers. The property overloads first look the name up
 * with TryGetProperty, exact match and then a case-insensitive scan, and then convert the value.
 * The default-value overloads only unwrap the nullable results.
 */
using System;
using System.Text.Json;
namespace Zenlanix.Standard
{
    public static class JsonHelper
    {
        /// <summary>
        /// Any parsed date earlier than this is treated as missing and returned as null.
        /// </summary>
        static readonly DateTime MIN_DATE = new DateTime(1900, 1, 1);
        public static double? TryParseDouble(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;
            double result;
            // TryParse without a format provider uses the current culture, so the accepted decimal
            // separator depends on the thread culture.
            if (Double.TryParse(s, out result))
                return result;
            return null;
        }

        public static decimal? TryParseDecimal(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;
            decimal result;
            if (decimal.TryParse(s, out result))
                return result;
            return null;
        }

        public static int? TryParseInteger(string s)
        {
            if (String.IsNullOrWhiteSpace(s))
                return null;
            int result;
            if (int.TryParse(s, out result))
                return result;
            return null;
        }
        public static long? TryParseInt64(string s)
        {
            if (String.IsNullOrWhiteSpace(s))
                return null;
            long result;
            if (long.TryParse(s, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Returns 0 for blank as well as invalid input, so a real zero cannot be told apart from a
        /// parse failure.
        /// </summary>
        public static double ParseDouble(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return 0;
            double result = 0;
            if (Double.TryParse(s, out result))
                return result;
            return 0;
        }

        public static decimal ParseDecimal(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return 0;
            decimal result = 0;
            if (decimal.TryParse(s, out result))
                return result;
            return 0;
        }

        public static int ParseInteger(string s)
        {
            if (String.IsNullOrWhiteSpace(s))
                return 0;
            int result = 0;
            if (int.TryParse(s, out result))
                return result;
            return 0;
        }
        public static long ParseInt64(string s)
        {
            if (String.IsNullOrWhiteSpace(s))
                return 0;
            long result = 0;
            if (long.TryParse(s, out result))
                return result;
            return 0;
        }
        public static DateTime? TryParseDate(string s)
        {
            // Only null or empty is checked here; whitespace-only strings reach GetDateTime, which
            // also returns null for them.
            if (String.IsNullOrEmpty(s))
                return null;
            return GetDateTime(s);
        }
       
        public static DateTime? GetDateTime(string datetimestring)
        {
            if (String.IsNullOrWhiteSpace(datetimestring))
                return null;
            DateTime result;
            // Text carrying a zone, such as a trailing Z or an offset, is parsed into Local kind
            // and converted back to UTC below. Text without zone information keeps Unspecified
            // kind and its wall-clock value.
            if (DateTime.TryParse(datetimestring, out result))
            {
                if (result < MIN_DATE)
                    return null;
                return result.Kind == DateTimeKind.Local ? result.ToUniversalTime() : result;
            }

            return null;
        }
        /// <summary>
        /// UTC format 
        ///      yyyy-MM-ddTHH:mm:ss
        ///      yyyy-MM-ddTHH:mm:ssZ
        ///      
        /// 
        /// </summary>
        /// <param name="datetimestring"></param>
        /// <returns></returns>
        public static DateTime? GetUTCDateTime(string datetimestring)
        {
            // Does no format check of its own; it applies the same parsing and Local-to-UTC
            // conversion as GetDateTime.
            return GetDateTime(datetimestring);
        }

        public static bool IsTrue(string s)
        {
            // "Yes" and "True" match in any case, while "1", "Y" and "T" must match exactly, so
            // "y" is false. null is false as well.
            if (String.Compare(s, "Yes", true) == 0 || String.Compare(s, "True", true) == 0 || String.Compare(s, "1") == 0 || String.Compare(s, "Y") == 0 || String.Compare(s, "T") == 0)
                return true;
            return false;
        }
        public static bool IsEqual(string a, string b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsNull(JsonElement? je)
        {
            // Treats an absent element and a JSON null value alike.
            if (je == null)
                return true;
            return je.Value.ValueKind == JsonValueKind.Null;
        }
        public static JsonElement? TryGetProperty(JsonElement je, string propertyName, bool ignorecase)
        {
            // JsonElement.TryGetProperty throws InvalidOperationException when je is not an
            // object. The exact match is tried first, and the case-insensitive scan returns the
            // first matching name in document order.
            if (je.TryGetProperty(propertyName, out JsonElement je1))
                return je1;
            if (ignorecase)
            {
                foreach (var property in je.EnumerateObject())
                {
                    if (String.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                        return property.Value;
                }
            }
            return null;
        }
       public static JsonElement? TryGetProperty(JsonElement je, string[] propertynames, bool ignorecase)
        {
            // Walks one name per level, so ["a","b"] applied to {"a":{"b":1}} yields 1. It returns
            // null at the first missing name, and an empty array returns je itself. A non-object
            // at an intermediate level throws.
            JsonElement? je1 = je;
            foreach (var p in propertynames)
            {
               var je2=  JsonHelper.TryGetProperty(je1.Value, p, ignorecase);
                if (je2 == null)
                    return null;
                je1 = je2;
            }
            return je1;
        }
        public static JsonElement? TryGetProperty(JsonElement je, string propertyName)
        {
            return TryGetProperty(je, propertyName, true);

        }
        /// <summary>
        /// A number outside the target type's range or form (for example, 1.5 for Int32 in
        /// TryGetInt32) fails the typed read and falls through to null. A quoted numeric string
        /// goes through the matching string parser instead.
        /// </summary>
        public static double? TryGetDouble(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.Number)
            {
                if (je.TryGetDouble(out double val))
                    return val;
            }
            if (je.ValueKind == JsonValueKind.String)
            {
                return TryParseDouble(je.GetString());
            }
            return null;
        }
        public static decimal? TryGetDecimal(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.Number)
            {
                if (je.TryGetDecimal(out decimal val))
                    return val;
            }
            if (je.ValueKind == JsonValueKind.String)
            {
                return TryParseDecimal(je.GetString());
            }
            return null;
        }
        public static int? TryGetInt32(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.Number)
            {
                if (je.TryGetInt32(out int val))
                    return val;
            }
            if (je.ValueKind == JsonValueKind.String)
            {
                return TryParseInteger(je.GetString());
            }
            return null;
        }
        public static long? TryGetInt64(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.Number)
            {
                if (je.TryGetInt64(out long val))
                    return val;
            }
            if (je.ValueKind == JsonValueKind.String)
            {
                return TryParseInt64(je.GetString());
            }
            return null;
        }
        public static DateTime? TryGetDateTime(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.String)
            {
                // JsonElement.TryGetDateTime accepts only ISO 8601 text; other string forms fall
                // back to GetDateTime's culture-based parsing. Both paths apply the same
                // minimum-date and Local-to-UTC rules.
                if (je.TryGetDateTime(out DateTime val))
                {
                    if (val < MIN_DATE)
                        return null;
                    return val.Kind == DateTimeKind.Local ? val.ToUniversalTime() : val;
                }
                return GetDateTime(je.GetString());
            }
            return null;
        }
        public static string TryGetString(JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.String)
            {
                return je.GetString();
            }
            if (je.ValueKind == JsonValueKind.Number)
            {
                // Returns the number's text exactly as written in the JSON.
                return je.GetRawText();
            }
            if (je.ValueKind == JsonValueKind.True || je.ValueKind == JsonValueKind.False)
            {
                // bool.ToString gives "True" or "False". Null, object and array values fall
                // through to null.
                return je.GetBoolean().ToString();
            }
            return null;
        }
        public static double? TryGetDouble(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            return TryGetDouble(je.Value);
        }
        public static decimal? TryGetDecimal(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            return TryGetDecimal(je.Value);
        }
        public static int? TryGetInt32(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            return TryGetInt32(je.Value);
        }
        public static long? TryGetInt64(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            return TryGetInt64(je.Value);
        }

        public static DateTime? TryGetDateTime(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            return TryGetDateTime(je.Value);
        }
        public static string TryGetString(JsonElement parentelement, string propertyName, bool ignorecase)
        {
            var je = TryGetProperty(parentelement, propertyName, ignorecase);
            if (je == null)
                return null;
            // Uses JsonElement.ToString rather than TryGetString, so object and array values come
            // back as their raw JSON text instead of null.
            return je.ToString();
        }

        /// <summary>
        /// The default is returned both when the property is missing and when its value cannot be
        /// converted.
        /// </summary>
        public static double TryGetDouble(JsonElement parentelement, string propertyName, bool ignorecase, double defaultvalue)
        {
            var v = TryGetDouble(parentelement, propertyName, ignorecase);
            if (v != null)
                return v.Value;
            return defaultvalue;
        }
        public static decimal TryGetDecimal(JsonElement parentelement, string propertyName, bool ignorecase, decimal defaultvalue)
        {
            var v = TryGetDecimal(parentelement, propertyName, ignorecase);
            if (v != null)
                return v.Value;
            return defaultvalue;
        }
        public static int TryGetInt32(JsonElement parentelement, string propertyName, bool ignorecase, int defaultvalue)
        {
            var v = TryGetInt32(parentelement, propertyName, ignorecase);
            if (v != null)
                return v.Value;
            return defaultvalue;
        }
        public static long TryGetInt64(JsonElement parentelement, string propertyName, bool ignorecase, long defaultvalue)
        {
            var v = TryGetInt64(parentelement, propertyName, ignorecase);
            if (v != null)
                return v.Value;
            return defaultvalue;
        }
        public static DateTime TryGetDateTime(JsonElement parentelement, string propertyName, bool ignorecase, DateTime defaultvalue)
        {
            var v = TryGetDateTime(parentelement, propertyName, ignorecase);
            if (v != null)
                return v.Value;
            return defaultvalue;
        }
        public static bool TryGetBoolean(JsonElement parentelement, string propertyName, bool ignorecase, bool defaultvalue)
        {
            var v = TryGetProperty(parentelement, propertyName, ignorecase);
            if (v == null)
                return defaultvalue;
            string s = String.Empty;
            // JSON true and false are returned directly. A number is read with GetInt32, which
            // throws for non-integers. IsTrue then maps only "1" to true, so 2 gives false.
            // Strings go through IsTrue, while JSON null, objects, arrays and empty strings leave
            // s empty and return defaultvalue.
            if (v.Value.ValueKind == JsonValueKind.True || v.Value.ValueKind == JsonValueKind.False)
            {
                return v.Value.GetBoolean();
            }
            else if (v.Value.ValueKind == JsonValueKind.Number)
                s = v.Value.GetInt32().ToString();
            else if (v.Value.ValueKind == JsonValueKind.String)
                s = v.Value.GetString();
            if (string.IsNullOrEmpty(s))
                return defaultvalue;
            return JsonHelper.IsTrue(s);
        }
    }
}
