// SQL Server stand-in: maps declared SQL Server types to type codes and converts values between CLR and SQLite forms.
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStub.Engine
{
    public static class ValueConverter
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fff",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss", "yyyy-MM"
        };

        /// <summary>A declared type ("nvarchar(50)", "decimal(18,2)", "int") as a column description; null when unknown.</summary>
        public static ColumnInfo ParseType(string declared)
        {
            if (string.IsNullOrWhiteSpace(declared)) return null;
            string d = declared.Trim().ToLowerInvariant();
            string baseName = d, args = null;
            int p = d.IndexOf('(');
            if (p >= 0)
            {
                baseName = d.Substring(0, p).Trim();
                int q = d.IndexOf(')', p);
                args = q > p ? d.Substring(p + 1, q - p - 1) : d.Substring(p + 1);
            }
            var ci = new ColumnInfo();
            switch (baseName)
            {
                case "bit": ci.Type = SqlTypeCode.Bit; break;
                case "tinyint": ci.Type = SqlTypeCode.TinyInt; break;
                case "smallint": ci.Type = SqlTypeCode.SmallInt; break;
                case "int": case "integer": ci.Type = SqlTypeCode.Int; break;
                case "bigint": ci.Type = SqlTypeCode.BigInt; break;
                case "decimal": case "numeric": case "num": ci.Type = SqlTypeCode.Decimal; ci.Precision = 18; ci.Scale = 0; break;
                // smallmoney gets the same precision 19 as money here, while SQL Server gives
                // smallmoney a precision of 10.
                case "money": case "smallmoney": ci.Type = SqlTypeCode.Money; ci.Precision = 19; ci.Scale = 4; break;
                case "float": case "double": ci.Type = SqlTypeCode.Float; break;
                case "real": ci.Type = SqlTypeCode.Real; break;
                case "datetime": case "smalldatetime": ci.Type = SqlTypeCode.DateTime; break;
                case "date": ci.Type = SqlTypeCode.Date; break;
                case "time": ci.Type = SqlTypeCode.Time; break;
                // datetimeoffset becomes datetime2 here, and ToStorage keeps only its DateTime
                // part, so the offset is lost; SQL Server keeps it.
                case "datetime2": case "datetimeoffset": ci.Type = SqlTypeCode.DateTime2; break;
                case "nvarchar": case "sysname": ci.Type = SqlTypeCode.NVarChar; ci.Length = baseName == "sysname" ? 128 : 1; break;
                case "varchar": ci.Type = SqlTypeCode.VarChar; ci.Length = 1; break;
                case "nchar": ci.Type = SqlTypeCode.NChar; ci.Length = 1; break;
                case "char": ci.Type = SqlTypeCode.Char; ci.Length = 1; break;
                case "ntext": ci.Type = SqlTypeCode.NText; ci.Length = -1; break;
                // xml becomes plain text here, while SQL Server keeps xml as its own type and
                // checks that the value is well-formed.
                case "text": case "xml": ci.Type = SqlTypeCode.Text; ci.Length = -1; break;
                case "varbinary": ci.Type = SqlTypeCode.VarBinary; ci.Length = 1; break;
                // A binary column with no length gets 8 bytes here, while SQL Server gives it 1.
                case "binary": case "timestamp": case "rowversion": ci.Type = SqlTypeCode.Binary; ci.Length = 8; break;
                case "image": case "blob": ci.Type = SqlTypeCode.Image; ci.Length = -1; break;
                case "uniqueidentifier": ci.Type = SqlTypeCode.UniqueIdentifier; break;
                default: return null;
            }
            if (args != null)
            {
                var parts = args.Split(',');
                int a;
                if (parts[0].Trim() == "max") ci.Length = -1;
                else if (int.TryParse(parts[0].Trim(), out a))
                {
                    // A precision outside 1 to 38 is clamped here, and a length of zero or less
                    // becomes max, while SQL Server rejects both declarations.
                    if (ci.Type == SqlTypeCode.Decimal) ci.Precision = (byte)Math.Min(38, Math.Max(1, a));
                    else if (IsText(ci.Type) || IsBinary(ci.Type)) ci.Length = a <= 0 ? -1 : a;
                }
                if (parts.Length > 1 && int.TryParse(parts[1].Trim(), out a) && ci.Type == SqlTypeCode.Decimal) ci.Scale = (byte)a;
            }
            return ci;
        }

        public static bool IsText(SqlTypeCode t)
        {
            return t == SqlTypeCode.NVarChar || t == SqlTypeCode.VarChar || t == SqlTypeCode.NChar || t == SqlTypeCode.Char
                || t == SqlTypeCode.NText || t == SqlTypeCode.Text;
        }

        public static bool IsBinary(SqlTypeCode t)
        {
            return t == SqlTypeCode.VarBinary || t == SqlTypeCode.Binary || t == SqlTypeCode.Image;
        }

        public static bool IsDate(SqlTypeCode t)
        {
            return t == SqlTypeCode.DateTime || t == SqlTypeCode.Date || t == SqlTypeCode.DateTime2;
        }

        /// <summary>The SQL Server type that fits a CLR value, for values without a declared type.</summary>
        public static SqlTypeCode TypeOfValue(object v)
        {
            if (v is int) return SqlTypeCode.Int;
            if (v is long) return (long)v >= int.MinValue && (long)v <= int.MaxValue ? SqlTypeCode.Int : SqlTypeCode.BigInt;
            if (v is short) return SqlTypeCode.SmallInt;
            if (v is byte) return SqlTypeCode.TinyInt;
            if (v is bool) return SqlTypeCode.Bit;
            if (v is decimal) return SqlTypeCode.Decimal;
            if (v is double) return SqlTypeCode.Float;
            if (v is float) return SqlTypeCode.Real;
            if (v is DateTime) return SqlTypeCode.DateTime;
            if (v is Guid) return SqlTypeCode.UniqueIdentifier;
            if (v is byte[]) return SqlTypeCode.VarBinary;
            return SqlTypeCode.NVarChar;
        }

        /// <summary>A CLR value as SQLite stores it: dates as text, guids as upper-case text, bools as 1/0.</summary>
        public static object ToStorage(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is DateTimeOffset) return ((DateTimeOffset)v).DateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is TimeSpan) return ((TimeSpan)v).ToString("c", CultureInfo.InvariantCulture);
            if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
            if (v is bool) return (bool)v ? 1L : 0L;
            // decimal and money go to SQLite as double, so digits beyond double's precision are
            // lost, unlike SQL Server's exact decimal storage.
            if (v is decimal) return (double)(decimal)v;
            if (v is float) return (double)(float)v;
            if (v is int || v is short || v is byte || v is sbyte || v is ushort || v is uint) return Convert.ToInt64(v);
            if (v is char) return v.ToString();
            if (v is Enum) return Convert.ToInt64(v);
            return v;
        }

        /// <summary>A value read from SQLite (or computed) as the CLR value of the SQL Server type.</summary>
        public static object FromStorage(object v, ColumnInfo col)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (col.Type)
                {
                    case SqlTypeCode.Bit:
                        if (v is bool) return v;
                        // Only "1" and "true" give true, so text such as "2" gives false here,
                        // while SQL Server turns nonzero numeric text into 1 and fails on text
                        // that is not a number, TRUE or FALSE.
                        if (v is string) { var s = ((string)v).Trim(); return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase); }
                        return Convert.ToDouble(v, inv) != 0;
                    case SqlTypeCode.TinyInt: return Convert.ToByte(Num(v), inv);
                    case SqlTypeCode.SmallInt: return Convert.ToInt16(Num(v), inv);
                    case SqlTypeCode.Int: return Convert.ToInt32(Num(v), inv);
                    case SqlTypeCode.BigInt: return Convert.ToInt64(Num(v), inv);
                    case SqlTypeCode.Decimal:
                    case SqlTypeCode.Money:
                        {
                            decimal d = v is string ? decimal.Parse((string)v, NumberStyles.Float, inv) : Convert.ToDecimal(v is bool ? ((bool)v ? 1 : 0) : v, inv);
                            return col.Scale < 28 ? Math.Round(d, col.Scale, MidpointRounding.AwayFromZero) : d;
                        }
                    case SqlTypeCode.Float: return v is string ? double.Parse((string)v, NumberStyles.Float, inv) : Convert.ToDouble(v, inv);
                    case SqlTypeCode.Real: return v is string ? float.Parse((string)v, NumberStyles.Float, inv) : Convert.ToSingle(v, inv);
                    case SqlTypeCode.DateTime:
                    case SqlTypeCode.DateTime2:
                    case SqlTypeCode.Date:
                        {
                            DateTime dt = v is DateTime ? (DateTime)v : ParseDate(Convert.ToString(v, inv));
                            return col.Type == SqlTypeCode.Date ? dt.Date : dt;
                        }
                    case SqlTypeCode.Time:
                        if (v is TimeSpan) return v;
                        if (v is DateTime) return ((DateTime)v).TimeOfDay;
                        return TimeSpan.Parse(Convert.ToString(v, inv), inv);
                    case SqlTypeCode.UniqueIdentifier:
                        if (v is Guid) return v;
                        if (v is byte[] && ((byte[])v).Length == 16) return new Guid((byte[])v);
                        return new Guid(Convert.ToString(v, inv).Trim());
                    case SqlTypeCode.VarBinary:
                    case SqlTypeCode.Binary:
                    case SqlTypeCode.Image:
                        if (v is byte[]) return v;
                        if (v is Guid) return ((Guid)v).ToByteArray();
                        return Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                    default:
                        return ToText(v);
                }
            }
            catch (Exception e) when (!(e is SqlServerError))
            {
                // Every failure here, overflow included, becomes error 245, while SQL Server
                // reports overflow as an arithmetic overflow error and names the source type in
                // its 245 message.
                throw new SqlServerError(245, "Conversion failed when converting the value '" + ToText(v) + "' to data type " + col.Type.ToString().ToLowerInvariant() + ".");
            }
        }

        static object Num(object v)
        {
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is double) return Math.Truncate((double)v);
            if (v is decimal) return Math.Truncate((decimal)v);
            if (v is string)
            {
                var s = ((string)v).Trim();
                long l;
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                // Text with a fraction, such as "1.5", is truncated to 1 for the integer types,
                // while SQL Server fails to convert it.
                return Math.Truncate(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return v;
        }

        public static string ToText(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDate(string s)
        {
            s = s.Trim();
            DateTime d;
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            return DateTime.Parse(s, CultureInfo.CurrentCulture);
        }

        /// <summary>Fills in the result column's type from its values when nothing declared it.</summary>
        public static ColumnInfo InferFromValues(string name, System.Collections.Generic.List<object[]> rows, int index)
        {
            bool anyLong = false, anyBig = false, anyDouble = false, anyText = false, anyBlob = false;
            object other = null;
            int maxLen = 0;
            foreach (var r in rows)
            {
                var v = r[index];
                if (v == null || v is DBNull) continue;
                if (v is long) { anyLong = true; if ((long)v > int.MaxValue || (long)v < int.MinValue) anyBig = true; }
                else if (v is int || v is short || v is byte) anyLong = true;
                else if (v is double || v is float) anyDouble = true;
                else if (v is string) { anyText = true; maxLen = Math.Max(maxLen, ((string)v).Length); }
                else if (v is byte[]) anyBlob = true;
                else other = other ?? v;
            }
            var ci = new ColumnInfo { Name = name };
            if (anyText) { ci.Type = SqlTypeCode.NVarChar; ci.Length = maxLen > 4000 ? -1 : 4000; }
            else if (anyBlob) { ci.Type = SqlTypeCode.VarBinary; ci.Length = -1; }
            else if (anyDouble) ci.Type = SqlTypeCode.Float;
            else if (anyLong) ci.Type = anyBig ? SqlTypeCode.BigInt : SqlTypeCode.Int;
            else if (other != null) { ci.Type = TypeOfValue(other); if (ci.Type == SqlTypeCode.Decimal) { ci.Precision = 38; ci.Scale = 10; } }
            else ci.Type = SqlTypeCode.Int;
            return ci;
        }
    }
}
