// SQL Server stand-in: T-SQL built-in functions that SQLite lacks, registered as SQLite functions.
using System;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    public static class SqlFunctions
    {
        static bool _registered;

        public static void Register()
        {
            lock (typeof(SqlFunctions))
            {
                if (_registered) return;
                foreach (var t in typeof(SqlFunctions).GetNestedTypes())
                    if (typeof(SqliteFunction).IsAssignableFrom(t)) SqliteFunction.RegisterFunction(t);
                _registered = true;
            }
        }

        static bool Null(object o) { return o == null || o is DBNull; }
        static string S(object o) { return ValueConverter.ToText(o); }
        static long L(object o) { return Convert.ToInt64(o is string ? decimal.Parse((string)o, CultureInfo.InvariantCulture) : o, CultureInfo.InvariantCulture); }
        static DateTime D(object o) { return o is DateTime ? (DateTime)o : ValueConverter.ParseDate(S(o)); }
        static string Fmt(DateTime d) { return d.ToString(ValueConverter.DateFormat, CultureInfo.InvariantCulture); }

        static string Unit(object o)
        {
            switch (S(o).ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // isowk, iso_week, mcs, microsecond, ns and nanosecond are rejected here with
                // error 155, though SQL Server accepts them.
                default: throw new SqlServerError(155, "'" + S(o) + "' is not a recognized datepart option.");
            }
        }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetDate : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.Now); } }

        [SqliteFunction(Name = "sysdatetime", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class SysDateTime : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.Now); } }

        [SqliteFunction(Name = "getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetUtcDate : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.UtcNow); } }

        [SqliteFunction(Name = "sysutcdatetime", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class SysUtcDateTime : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.UtcNow); } }

        [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class NewId : SqliteFunction { public override object Invoke(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[1]) || Null(a[2])) return DBNull.Value;
                var d = D(a[2]);
                double n = Convert.ToDouble(a[1], CultureInfo.InvariantCulture);
                int k = (int)Math.Truncate(n);
                switch (Unit(a[0]))
                {
                    case "year": d = d.AddYears(k); break;
                    case "quarter": d = d.AddMonths(3 * k); break;
                    case "month": d = d.AddMonths(k); break;
                    case "dayofyear": case "day": case "weekday": d = d.AddDays(k); break;
                    case "week": d = d.AddDays(7 * k); break;
                    case "hour": d = d.AddHours(k); break;
                    case "minute": d = d.AddMinutes(k); break;
                    case "second": d = d.AddSeconds(k); break;
                    default: d = d.AddMilliseconds(k); break;
                }
                return Fmt(d);
            }
        }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[1]) || Null(a[2])) return DBNull.Value;
                DateTime x = D(a[1]), y = D(a[2]);
                switch (Unit(a[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                    case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                    case "week": return (long)Math.Floor((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7);
                    case "dayofyear": case "day": case "weekday": return (long)(y.Date - x.Date).TotalDays;
                    case "hour": return (long)Math.Round((Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)).TotalHours);
                    case "minute": return (long)Math.Round((Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)).TotalMinutes);
                    case "second": return (long)Math.Round((Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)).TotalSeconds);
                    // Results come back as long with no overflow check, while SQL Server's
                    // datediff returns int and raises an overflow error past its range.
                    default: return (long)(y - x).TotalMilliseconds;
                }
            }

            static DateTime Trunc(DateTime d, long ticks) { return new DateTime(d.Ticks - d.Ticks % ticks); }
        }

        static long Part(string unit, DateTime d)
        {
            switch (unit)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                // Weeks and weekdays are fixed to Sunday as the first day, where SQL Server
                // follows SET DATEFIRST.
                case "week": return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class DatePart : SqliteFunction
        {
            public override object Invoke(object[] a) { return Null(a[1]) ? (object)DBNull.Value : Part(Unit(a[0]), D(a[1])); }
        }

        [SqliteFunction(Name = "datename", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class DateName : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[1])) return DBNull.Value;
                var u = Unit(a[0]);
                var d = D(a[1]);
                // Names are always English here, while SQL Server uses the session language.
                if (u == "month") return d.ToString("MMMM", CultureInfo.InvariantCulture);
                if (u == "weekday") return d.DayOfWeek.ToString();
                return Part(u, d).ToString(CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Year : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)D(a[0]).Year; } }

        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Month : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)D(a[0]).Month; } }

        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Day : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)D(a[0]).Day; } }

        [SqliteFunction(Name = "isdate", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class IsDate : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return 0L;
                try { D(a[0]); return 1L; } catch { return 0L; }
            }
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Len : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)S(a[0]).TrimEnd(' ').Length; } }

        [SqliteFunction(Name = "datalength", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class DataLength : SqliteFunction
        {
            /// <summary>
            /// Every string counts two bytes per character, as if nvarchar, where SQL Server gives
            /// one byte per character for varchar.
            /// </summary>
            public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : a[0] is byte[] ? ((byte[])a[0]).Length : (long)S(a[0]).Length * 2; }
        }

        [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                int start = a.Length > 2 && !Null(a[2]) ? Math.Max(1, (int)L(a[2])) : 1;
                string s = S(a[1]);
                if (start > s.Length) return 0L;
                // The search is always case-insensitive here, where SQL Server follows the
                // collation.
                return (long)(s.IndexOf(S(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "patindex", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class PatIndex : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                string p = "^" + System.Text.RegularExpressions.Regex.Escape(S(a[0])).Replace("%", ".*").Replace("_", ".").Replace(@"\[", "[");
                // The pattern's end is never anchored here, so PATINDEX('ab', 'abc') gives 1,
                // where SQL Server needs the whole text to match and gives 0.
                var m = System.Text.RegularExpressions.Regex.Match(S(a[1]), p.StartsWith("^.*") ? p.Substring(3).TrimEnd('*').TrimEnd('.') : p, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return m.Success ? (long)m.Index + 1 : 0L;
            }
        }

        [SqliteFunction(Name = "__left", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Left : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                var s = S(a[0]);
                // A negative length becomes 0 and gives an empty string here, while SQL Server
                // raises an invalid length error.
                int n = (int)Math.Max(0, L(a[1]));
                return n >= s.Length ? s : s.Substring(0, n);
            }
        }

        [SqliteFunction(Name = "__right", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Right : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                var s = S(a[0]);
                // The same clamping applies as in __left.
                int n = (int)Math.Max(0, L(a[1]));
                return n >= s.Length ? s : s.Substring(s.Length - n);
            }
        }

        [SqliteFunction(Name = "replicate", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Replicate : SqliteFunction
        {
            /// <summary>
            /// A negative count gives an empty string here, where SQL Server returns NULL; the same
            /// holds for space.
            /// </summary>
            public override object Invoke(object[] a) { return Null(a[0]) || Null(a[1]) ? (object)DBNull.Value : string.Concat(Enumerable.Repeat(S(a[0]), (int)Math.Max(0, L(a[1])))); }
        }

        [SqliteFunction(Name = "space", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Space : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : new string(' ', (int)Math.Max(0, L(a[0]))); } }

        [SqliteFunction(Name = "reverse", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Reverse : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : new string(S(a[0]).Reverse().ToArray()); } }

        /// <summary>
        /// Any second argument is ignored and brackets are always used, and input over 128
        /// characters is not turned into NULL as SQL Server does.
        /// </summary>
        [SqliteFunction(Name = "quotename", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class QuoteName : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : "[" + S(a[0]).Replace("]", "]]") + "]"; } }

        [SqliteFunction(Name = "stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
        public class Stuff : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1]) || Null(a[2])) return DBNull.Value;
                var s = S(a[0]);
                int start = (int)L(a[1]) - 1, len = (int)L(a[2]);
                if (start < 0 || start > s.Length) return DBNull.Value;
                // A negative length gets no check here, while SQL Server returns NULL for it.
                len = Math.Min(len, s.Length - start);
                return s.Remove(start, len).Insert(start, S(a[3]) ?? "");
            }
        }

        [SqliteFunction(Name = "str", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class Str : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return DBNull.Value;
                int len = a.Length > 1 ? (int)L(a[1]) : 10, dec = a.Length > 2 ? (int)L(a[2]) : 0;
                // A result longer than the given length is not replaced by asterisks as SQL Server
                // does.
                return Math.Round(Convert.ToDouble(a[0], CultureInfo.InvariantCulture), dec).ToString("F" + dec, CultureInfo.InvariantCulture).PadLeft(len);
            }
        }

        [SqliteFunction(Name = "isnumeric", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class IsNumeric : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return 0L;
                if (!(a[0] is string)) return 1L;
                double d;
                return double.TryParse((string)a[0], NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? 1L : 0L;
            }
        }

        /// <summary>
        /// Ceiling, floor and power give a double for every input, and sign a long, where SQL
        /// Server returns a type following the argument.
        /// </summary>
        [SqliteFunction(Name = "__ceiling", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Ceiling : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : Math.Ceiling(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)); } }

        [SqliteFunction(Name = "__floor", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Floor : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : Math.Floor(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)); } }

        [SqliteFunction(Name = "__power", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Power : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) || Null(a[1]) ? (object)DBNull.Value : Math.Pow(Convert.ToDouble(a[0], CultureInfo.InvariantCulture), Convert.ToDouble(a[1], CultureInfo.InvariantCulture)); } }

        /// <summary>
        /// A negative input gives NaN here, while SQL Server raises an invalid floating point
        /// operation error.
        /// </summary>
        [SqliteFunction(Name = "__sqrt", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Sqrt : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : Math.Sqrt(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)); } }

        [SqliteFunction(Name = "square", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Square : SqliteFunction { public override object Invoke(object[] a) { if (Null(a[0])) return DBNull.Value; var d = Convert.ToDouble(a[0], CultureInfo.InvariantCulture); return d * d; } }

        [SqliteFunction(Name = "sign", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Sign : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)Math.Sign(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)); } }

        /// <summary>convert(type, x [, style]) and cast(x as type).</summary>
        [SqliteFunction(Name = "__convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                object v = a[1];
                if (Null(v)) return DBNull.Value;
                var ci = ValueConverter.ParseType(S(a[0]));
                if (ci == null) return v;
                int style = a.Length > 2 && !Null(a[2]) ? (int)L(a[2]) : 0;
                if (ValueConverter.IsText(ci.Type))
                {
                    string s;
                    if (v is double) s = FormatDouble((double)v);
                    else s = S(v);
                    // A style is applied only to text shaped like yyyy-mm-dd; SQL Server also uses
                    // styles when turning float and money values into text.
                    if (style != 0 && v is string && LooksLikeDate((string)v)) s = DateStyle(ValueConverter.ParseDate((string)v), style);
                    if (ci.Length > 0 && s.Length > ci.Length && a.Length > 0) s = s.Substring(0, ci.Length);
                    return s;
                }
                if (ValueConverter.IsDate(ci.Type))
                {
                    var d = v is string ? ValueConverter.ParseDate((string)v) : v is double ? new DateTime(1900, 1, 1).AddDays((double)v) : v is long ? new DateTime(1900, 1, 1).AddDays((long)v) : D(v);
                    if (ci.Type == SqlTypeCode.Date) d = d.Date;
                    return Fmt(d);
                }
                if (ci.Type == SqlTypeCode.UniqueIdentifier) return S(ValueConverter.FromStorage(v, ci));
                if (ValueConverter.IsBinary(ci.Type)) return ValueConverter.FromStorage(v, ci);
                var r = ValueConverter.FromStorage(v is string ? ((string)v).Trim() : v, ci);
                return ValueConverter.ToStorage(r);
            }

            static bool LooksLikeDate(string s) { return s.Length >= 10 && s[4] == '-' && s[7] == '-'; }

            static string FormatDouble(double d)
            {
                return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
            }

            static string DateStyle(DateTime d, int style)
            {
                var inv = CultureInfo.InvariantCulture;
                switch (style)
                {
                    case 1: return d.ToString("MM/dd/yy", inv);
                    case 101: return d.ToString("MM/dd/yyyy", inv);
                    case 3: return d.ToString("dd/MM/yy", inv);
                    case 103: return d.ToString("dd/MM/yyyy", inv);
                    case 102: return d.ToString("yyyy.MM.dd", inv);
                    case 104: return d.ToString("dd.MM.yyyy", inv);
                    case 105: return d.ToString("dd-MM-yyyy", inv);
                    case 108: case 8: return d.ToString("HH:mm:ss", inv);
                    case 111: return d.ToString("yyyy/MM/dd", inv);
                    case 112: return d.ToString("yyyyMMdd", inv);
                    case 12: return d.ToString("yyMMdd", inv);
                    case 23: return d.ToString("yyyy-MM-dd", inv);
                    case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", inv);
                    case 21: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", inv);
                    case 126: case 127: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", inv);
                    // Style 0 and other unlisted styles pad the day with a zero here, where SQL
                    // Server pads a one-digit day with a space.
                    default: return d.ToString("MMM dd yyyy h:mmtt", inv);
                }
            }
        }

        /// <summary>A name given to object_id and the like, without brackets and schema ("dbo.[X]" gives "X").</summary>
        [SqliteFunction(Name = "__objname", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class ObjName : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return DBNull.Value;
                var toks = TSqlLexer.Tokenize(S(a[0])).Where(t => t.IsIdentifier).ToList();
                if (toks.Count == 0) return S(a[0]);
                return toks[toks.Count - 1].Text;
            }
        }

        [SqliteFunction(Name = "__objid", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class ObjId : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : Catalog.ObjectId(S(a[0])); } }

        [SqliteFunction(Name = "__basetype", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class BaseType : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return DBNull.Value;
                var s = S(a[0]).ToLowerInvariant();
                int p = s.IndexOf('(');
                if (p >= 0) s = s.Substring(0, p);
                return s.Trim() == "integer" ? "int" : s.Trim();
            }
        }

        [SqliteFunction(Name = "__typelen", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class TypeLen : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var ci = Null(a[0]) ? null : ValueConverter.ParseType(S(a[0]));
                if (ci == null || !(ValueConverter.IsText(ci.Type) || ValueConverter.IsBinary(ci.Type))) return DBNull.Value;
                return (long)ci.Length;
            }
        }

        /// <summary>The precision of a declared decimal type ("decimal(18,2)" gives 18).</summary>
        [SqliteFunction(Name = "__typeprec", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class TypePrec : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var ci = Null(a[0]) ? null : ValueConverter.ParseType(S(a[0]));
                return ci == null ? (object)DBNull.Value : (long)ci.Precision;
            }
        }

        /// <summary>The scale of a declared decimal type ("decimal(18,2)" gives 2).</summary>
        [SqliteFunction(Name = "__typescale", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class TypeScale : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var ci = Null(a[0]) ? null : ValueConverter.ParseType(S(a[0]));
                return ci == null ? (object)DBNull.Value : (long)ci.Scale;
            }
        }

        /// <summary>A scalar user function: __udf('name', args...).</summary>
        [SqliteFunction(Name = "__udf", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class Udf : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var interp = BatchInterpreter.Current;
                if (interp == null) throw new SqlServerError(50000, "No session for function " + S(a[0]));
                return interp.CallScalarFunction(S(a[0]), a.Skip(1).ToArray());
            }
        }
    }
}
