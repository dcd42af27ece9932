using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC
{
    /// <summary>
    /// Display text of single values. Formats are composite strings such as "{0:#,#0.00}" (see
    /// FormatNumberic, FormatInteger, FormatDate, FormatString); a bare pattern such as
    /// "M/d/yyyy" is used as "{0:M/d/yyyy}". Values are formatted in the culture of the language.
    /// </summary>
    public static class DataFormat
    {
        /// <summary>
        /// The culture of a language code; a blank or unknown code gives en-us.
        /// </summary>
        public static CultureInfo GetCulture(string languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return new CultureInfo("en-us");
            }
            try
            {
                return new CultureInfo(languageCode.Trim());
            }
            catch (ArgumentException)
            {
                return new CultureInfo("en-us");
            }
        }

        /// <summary>
        /// A period format shows a date: its format part holds year, month or day letters, as in
        /// "{0:MMM-yyyy}". Number and text formats do not.
        /// </summary>
        public static bool IsPeriodFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return false;
            }
            Match m = Regex.Match(format, @"\{0:([^}]*)\}");
            string spec = m.Success ? m.Groups[1].Value : (format.Contains("{") ? string.Empty : format);
            spec = Regex.Replace(spec, "\"[^\"]*\"|'[^']*'", string.Empty);
            return spec.IndexOfAny(new[] { 'y', 'M', 'd' }) >= 0;
        }

        public static string FormatSingleValue(string format, object value, string languageCode)
        {
            return FormatSingleValue(format, value, false, languageCode, string.Empty, DBDataType.None, false);
        }

        public static string FormatSingleValue(string format, object value, bool isPivot, string languageCode, string timezone, DBDataType dataType)
        {
            return FormatSingleValue(format, value, isPivot, languageCode, timezone, dataType, false);
        }

        /// <summary>
        /// The text of one value. Null gives "". Text values are read as the data type says when
        /// they come from a pivot, or as numbers when parseNumber is set. A date is moved into the
        /// given time zone; a period value such as "202406" or "2024-06-15" shown with a period
        /// format is read as that date. A boolean format "yes;no" picks its first or second part.
        /// When the format has no place for the value, or cannot format it, the plain value is
        /// shown.
        /// </summary>
        public static string FormatSingleValue(string format, object value, bool isPivot, string languageCode, string timezone, DBDataType dataType, bool parseNumber)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            if (value is bool && format != null && format.IndexOf(';') >= 0 && !format.Contains("{"))
            {
                int split = format.IndexOf(';');
                return (bool)value ? format.Remove(split) : format.Remove(0, split + 1);
            }
            format = NormalizeFormat(format);
            CultureInfo culture = GetCulture(languageCode);
            object val = value;
            string text = value as string;
            if (text != null)
            {
                if (text.Length == 0)
                {
                    return string.Empty;
                }
                decimal number;
                DateTime date;
                if ((parseNumber || (isPivot && IsNumber(dataType))) && decimal.TryParse(text, NumberStyles.Any, culture, out number))
                {
                    val = number;
                }
                else if (isPivot && dataType == DBDataType.DateTime && DateTime.TryParse(text, culture, DateTimeStyles.None, out date))
                {
                    val = date;
                }
            }
            if (val is DateTime)
            {
                if (!string.IsNullOrEmpty(timezone))
                {
                    val = FICUtility.GetUserDisplayDateTime(timezone, (DateTime)val);
                }
            }
            else if (IsPeriodFormat(format))
            {
                Match r = Regex.Match(val.ToString(), @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$");
                int day = 1;
                DateTime period;
                if (r.Success && (string.IsNullOrEmpty(r.Groups[5].Value) || int.TryParse(r.Groups[5].Value, out day))
                    && TryDate(int.Parse(r.Groups[1].Value), int.Parse(r.Groups[3].Value), day, out period))
                {
                    val = period;
                }
                else
                {
                    format = "{0}";
                }
            }
            try
            {
                string result = string.Format(culture, format, val);
                return result == format ? string.Format(culture, "{0}", val) : result;
            }
            catch (FormatException)
            {
                return Convert.ToString(val, culture);
            }
        }

        /// <summary>
        /// A grid cell: formatted as FormatSingleValue does, dates moved into the given time zone.
        /// </summary>
        public static string FormartGridCellObject(string format, object value, string languageCode, string timezone, DBDataType dataType)
        {
            return FormatSingleValue(format, value, false, languageCode, timezone, dataType, false);
        }

        /// <summary>
        /// The data type of the field of that name (case ignored); String when it is not found.
        /// </summary>
        public static DBDataType GetFieldType(TableField[] fields, string fieldName)
        {
            if (fields == null || string.IsNullOrEmpty(fieldName))
            {
                return DBDataType.String;
            }
            TableField field = fields.FirstOrDefault(m => string.Equals(m.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
            return field == null ? DBDataType.String : field.FieldDataType;
        }

        /// <summary>
        /// A Y read from a field has that field's type; any other Y (a value or expression) is a
        /// number.
        /// </summary>
        public static DBDataType GetFieldType(TableField[] fields, ChartY y)
        {
            if (y == null)
            {
                return DBDataType.String;
            }
            if (y.YType == ChartYType.Field)
            {
                return GetFieldType(fields, y.FieldName);
            }
            return DBDataType.Decimal;
        }

        /// <summary>
        /// The item's own format, or the default one of its data type: a date, a grouped number
        /// with two decimals, a grouped whole number, or the plain text.
        /// </summary>
        public static string GetCommonFormatString(ChartXYZ item, DBDataType dataType)
        {
            if (item != null && !string.IsNullOrWhiteSpace(item.Format))
            {
                return item.Format;
            }
            switch (dataType)
            {
                case DBDataType.DateTime:
                    return FormatDate.Mdyyyy;
                case DBDataType.Float:
                case DBDataType.Decimal:
                    return FormatNumberic.Float2FwithSeparator;
                case DBDataType.Integer:
                case DBDataType.BigInt:
                case DBDataType.SmallInt:
                    return FormatInteger.IntegerWithSeparator;
                default:
                    return FormatString.Strs;
            }
        }

        /// <summary>
        /// Grid columns use the same formats as the chart axes.
        /// </summary>
        public static string GetGridFormatString(ChartXYZ item, DBDataType dataType)
        {
            return GetCommonFormatString(item, dataType);
        }

        private static string NormalizeFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return "{0}";
            }
            return format.Contains("{") ? format : "{0:" + format + "}";
        }

        private static bool IsNumber(DBDataType dataType)
        {
            return dataType == DBDataType.Integer || dataType == DBDataType.Float || dataType == DBDataType.Decimal
                || dataType == DBDataType.BigInt || dataType == DBDataType.SmallInt;
        }

        private static bool TryDate(int year, int month, int day, out DateTime date)
        {
            date = DateTime.MinValue;
            if (year < 1 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                return false;
            }
            date = new DateTime(year, month, day);
            return true;
        }
    }
}
