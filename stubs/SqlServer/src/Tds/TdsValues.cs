// SQL Server stand-in: writing result columns (COLMETADATA type info) and their values (ROW data) for
// the engine's ColumnInfo types, converting the engine's CLR values to fit; plus date and decimal helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStub.Tds
{
    /// <summary>
    /// Converts the engine's CLR values for the wire and reads date, time and decimal parts back.
    /// ColumnEncoder uses it in three steps: its constructor picks a column's wire type, then
    /// WriteColumn writes the COLMETADATA entry and WriteValue writes each ROW value through a
    /// TdsWriter. A column's decimal scale and precision, and whether its text or binary values are
    /// written as PLP, are fixed in that constructor from the values it is given.
    /// </summary>
    static class TdsValues
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The code page of the stand-in's collation (1252), for varchar parameters.</summary>
        public static readonly Encoding Ansi = GetAnsi();

        static Encoding GetAnsi()
        {
            try { return Encoding.GetEncoding(1252); }
            catch { return Encoding.GetEncoding(28591); }
        }

        public static DateTime FromDateTime(int days, uint ticks300)
        {
            return Base1900.AddDays(days).AddTicks((long)Math.Round(ticks300 * (TimeSpan.TicksPerSecond / 300.0)));
        }

        public static DateTime ReadDate(byte[] b, int at)
        {
            return DateTime.MinValue.AddDays(b[at] | b[at + 1] << 8 | b[at + 2] << 16);
        }

        /// <summary>A time of day in 100ns ticks from its len bytes in units of 10^-scale seconds.</summary>
        public static long ReadTime(byte[] b, int at, int len, byte scale)
        {
            long v = 0;
            for (int i = len - 1; i >= 0; i--) v = v << 8 | b[at + i];
            for (int s = scale; s < 7; s++) v *= 10;
            return v;
        }

        /// <summary>A decimal from a little-endian magnitude of up to 16 bytes and a scale.</summary>
        public static decimal ToDecimal(byte[] magnitude, int offset, int count, int scale, bool negative)
        {
            var a = new uint[4];
            for (int i = 0; i < count && i < 16; i++) a[i / 4] |= (uint)magnitude[offset + i] << (8 * (i % 4));
            while (a[3] != 0 && scale > 0) // more than 96 bits: drop digits of the fraction
            {
                DivSmall(a, 10);
                scale--;
            }
            if (a[3] != 0) throw new OverflowException("The decimal value is too large.");
            return new decimal((int)a[0], (int)a[1], (int)a[2], negative, (byte)scale);
        }

        /// <summary>The 16-byte little-endian magnitude of d at the given scale (not less than d's own).</summary>
        public static byte[] Magnitude(decimal d, int scale)
        {
            int[] bits = decimal.GetBits(d);
            var a = new uint[] { (uint)bits[0], (uint)bits[1], (uint)bits[2], 0 };
            for (int s = (bits[3] >> 16) & 0xFF; s < scale; s++) MulSmall(a, 10);
            var b = new byte[16];
            for (int i = 0; i < 16; i++) b[i] = (byte)(a[i / 4] >> (8 * (i % 4)));
            return b;
        }

        static void MulSmall(uint[] a, uint m)
        {
            ulong carry = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ulong v = (ulong)a[i] * m + carry;
                a[i] = (uint)v;
                carry = v >> 32;
            }
        }

        static void DivSmall(uint[] a, uint d)
        {
            ulong rem = 0;
            for (int i = a.Length - 1; i >= 0; i--)
            {
                ulong v = rem << 32 | a[i];
                a[i] = (uint)(v / d);
                rem = v % d;
            }
        }

        // ---- conversions of the engine's values ----

        public static bool ToBool(object v)
        {
            if (v is bool b) return b;
            if (v is string s)
            {
                s = s.Trim();
                if (s == "1") return true;
                if (s == "0") return false;
                return bool.Parse(s);
            }
            return Convert.ToInt64(v, Inv) != 0;
        }

        public static decimal ToDecimalValue(object v)
        {
            if (v is string s) return decimal.Parse(s.Trim(), NumberStyles.Float, Inv);
            if (v is double d) return (decimal)d;
            if (v is float f) return (decimal)f;
            return Convert.ToDecimal(v, Inv);
        }

        public static DateTime ToDateTime(object v)
        {
            if (v is DateTime dt) return dt;
            if (v is DateTimeOffset dto) return dto.DateTime;
            if (v is string s) return DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces);
            if (v is TimeSpan ts) return Base1900.Add(ts);
            return Convert.ToDateTime(v, Inv);
        }

        public static TimeSpan ToTime(object v)
        {
            if (v is TimeSpan ts) return ts;
            if (v is DateTime dt) return dt.TimeOfDay;
            if (v is string s)
            {
                if (TimeSpan.TryParse(s, Inv, out ts)) return ts;
                return DateTime.Parse(s, Inv).TimeOfDay;
            }
            return new TimeSpan(Convert.ToInt64(v, Inv));
        }

        public static Guid ToGuid(object v)
        {
            if (v is Guid g) return g;
            if (v is byte[] b) return new Guid(b);
            return new Guid(Convert.ToString(v, Inv).Trim());
        }

        public static string ToText(object v)
        {
            if (v is string s) return s;
            if (v is byte[] b) return Encoding.UTF8.GetString(b);
            if (v is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv);
            if (v is bool bo) return bo ? "1" : "0";
            return Convert.ToString(v, Inv);
        }

        public static byte[] ToBinary(object v)
        {
            if (v is byte[] b) return b;
            if (v is Guid g) return g.ToByteArray();
            if (v is string s) return Encoding.UTF8.GetBytes(s);
            throw new InvalidCastException("Cannot convert " + v.GetType().Name + " to binary");
        }

        public static bool IsNull(object v) { return v == null || v is DBNull; }
    }

    /// <summary>How one result column (or output parameter) goes on the wire.</summary>
    sealed class ColumnEncoder
    {
        readonly ColumnInfo column;
        readonly byte type, length;
        byte precision, scale;
        readonly bool plp;

        /// <summary>Chooses the wire type; values (all of the column's, when known) widen a text or decimal column that needs it.</summary>
        public ColumnEncoder(ColumnInfo c, IEnumerable<object> values)
        {
            column = c;
            switch (c.Type)
            {
                case SqlTypeCode.Bit: type = TdsType.BitN; length = 1; break;
                case SqlTypeCode.TinyInt: type = TdsType.IntN; length = 1; break;
                case SqlTypeCode.SmallInt: type = TdsType.IntN; length = 2; break;
                case SqlTypeCode.Int: type = TdsType.IntN; length = 4; break;
                case SqlTypeCode.BigInt: type = TdsType.IntN; length = 8; break;
                case SqlTypeCode.Money: type = TdsType.MoneyN; length = 8; break;
                case SqlTypeCode.Float: type = TdsType.FltN; length = 8; break;
                case SqlTypeCode.Real: type = TdsType.FltN; length = 4; break;
                case SqlTypeCode.DateTime: type = TdsType.DateTimN; length = 8; break;
                case SqlTypeCode.Date: type = TdsType.DateN; break;
                // Time and datetime2 columns always go with scale 7 in this stub. SQL Server
                // instead reports each column's declared fractional-seconds scale.
                case SqlTypeCode.Time: type = TdsType.TimeN; scale = 7; break;
                case SqlTypeCode.DateTime2: type = TdsType.DateTime2N; scale = 7; break;
                case SqlTypeCode.UniqueIdentifier: type = TdsType.Guid; length = 16; break;
                case SqlTypeCode.Decimal:
                    type = TdsType.DecimalN; length = 17;
                    precision = c.Precision == 0 ? (byte)18 : Math.Min(c.Precision, (byte)38);
                    scale = Math.Min(c.Scale, precision);
                    // Values with more fraction digits or more digits than declared widen the column.
                    foreach (var v in values ?? new object[0])
                    {
                        if (TdsValues.IsNull(v)) continue;
                        decimal d;
                        try { d = TdsValues.ToDecimalValue(v); } catch { continue; }
                        int vs = (decimal.GetBits(d)[3] >> 16) & 0xFF;
                        d = d / 1.000000000000000000000000000000000m; // drop trailing zeros
                        vs = Math.Min(vs, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                        int digits = Math.Abs(Math.Truncate(d)).ToString(CultureInfo.InvariantCulture).Length;
                        // Unlike SQL Server, which reports a decimal column's declared precision
                        // and scale, this stub widens the column for any value that doesn't fit. A
                        // value with more fraction digits, or more digits than the precision
                        // allows, raises the scale and sets the precision to 38. For example,
                        // decimal(5,2) holding 1.2345 goes as decimal(38,4).
                        if (vs > scale || digits + scale > precision)
                        {
                            scale = (byte)Math.Max(scale, vs);
                            precision = 38;
                        }
                    }
                    break;
                // Binary and image columns also go as varbinary here, with image always as PLP.
                // SQL Server sends binary(n) and image with their own wire types.
                case SqlTypeCode.VarBinary: case SqlTypeCode.Binary: case SqlTypeCode.Image:
                    type = TdsType.BigVarBinary;
                    plp = c.Type == SqlTypeCode.Image || c.Length <= 0 || c.Length > 8000 || Longer(values, c.Length, true);
                    break;
                // Every text type, varchar, char and text included, goes as nvarchar (UTF-16) in
                // this stub. SQL Server sends varchar and char columns as their single-byte types
                // with the column's collation.
                default: // all text goes as nvarchar
                    type = TdsType.NVarChar;
                    plp = c.Type == SqlTypeCode.NText || c.Type == SqlTypeCode.Text || c.Length <= 0 || c.Length > 4000 || Longer(values, c.Length, false);
                    break;
            }
        }

        static bool Longer(IEnumerable<object> values, int max, bool binary)
        {
            if (values == null) return true;
            foreach (var v in values)
            {
                if (TdsValues.IsNull(v)) continue;
                try
                {
                    if ((binary ? TdsValues.ToBinary(v).Length : TdsValues.ToText(v).Length) > max) return true;
                }
                catch { }
            }
            return false;
        }

        int MaxLen => plp ? 0xFFFF : type == TdsType.NVarChar ? column.Length * 2 : column.Length;

        /// <summary>TYPE_INFO.</summary>
        public void WriteTypeInfo(TdsWriter w)
        {
            w.Byte(type);
            switch (type)
            {
                case TdsType.DecimalN: w.Byte(length); w.Byte(precision); w.Byte(scale); break;
                case TdsType.DateN: break;
                case TdsType.TimeN: case TdsType.DateTime2N: w.Byte(scale); break;
                case TdsType.NVarChar: w.UShort(MaxLen); w.Bytes(TdsType.DefaultCollation); break;
                case TdsType.BigVarBinary: w.UShort(MaxLen); break;
                default: w.Byte(length); break;
            }
        }

        /// <summary>A COLMETADATA entry: user type, flags (nullable), type info, name.</summary>
        public void WriteColumn(TdsWriter w)
        {
            w.Int(0);
            // Every column gets user type 0 and is flagged nullable and updatable here. SQL Server
            // sets these from the column itself.
            w.UShort(0x0001 | 0x0008); // nullable, updatable
            WriteTypeInfo(w);
            w.BVarChar(column.Name);
        }

        public void WriteValue(TdsWriter w, object v)
        {
            if (TdsValues.IsNull(v))
            {
                if (plp) w.Long(-1);
                else if (type == TdsType.NVarChar || type == TdsType.BigVarBinary) w.UShort(0xFFFF);
                else w.Byte(0);
                return;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case TdsType.BitN: w.Byte(1); w.Byte((byte)(TdsValues.ToBool(v) ? 1 : 0)); break;
                case TdsType.IntN:
                    w.Byte(length);
                    if (v is bool bo) v = bo ? 1 : 0;
                    else if (v is string s) v = decimal.Parse(s.Trim(), NumberStyles.Float, inv);
                    else if (v is double || v is float || v is decimal) v = Math.Round(Convert.ToDecimal(v, inv));
                    switch (length)
                    {
                        case 1: w.Byte(Convert.ToByte(v, inv)); break;
                        case 2: w.UShort(Convert.ToInt16(v, inv)); break;
                        case 4: w.Int(Convert.ToInt32(v, inv)); break;
                        default: w.Long(Convert.ToInt64(v, inv)); break;
                    }
                    break;
                case TdsType.FltN:
                    {
                        double d = v is string s2 ? double.Parse(s2, NumberStyles.Float, inv) : Convert.ToDouble(v, inv);
                        w.Byte(length);
                        w.Bytes(length == 4 ? BitConverter.GetBytes((float)d) : BitConverter.GetBytes(d));
                        break;
                    }
                case TdsType.MoneyN:
                    {
                        long m = (long)Math.Round(TdsValues.ToDecimalValue(v) * 10000m);
                        w.Byte(8); w.Int((int)(m >> 32)); w.Int((int)m);
                        break;
                    }
                case TdsType.DecimalN:
                    {
                        decimal d = Math.Round(TdsValues.ToDecimalValue(v), Math.Min((int)scale, 28), MidpointRounding.AwayFromZero);
                        var outb = TdsValues.Magnitude(d, scale);
                        w.Byte(17); w.Byte((byte)(d < 0 ? 0 : 1)); w.Bytes(outb);
                        break;
                    }
                case TdsType.DateTimN:
                    {
                        var dt = TdsValues.ToDateTime(v);
                        var date = dt.Date;
                        long t = (long)Math.Round((dt - date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        int days = (int)(date - new DateTime(1900, 1, 1)).TotalDays;
                        if (t >= 300L * 86400) { t = 0; days++; }
                        w.Byte(8); w.Int(days); w.Int((int)t);
                        break;
                    }
                case TdsType.DateN:
                    w.Byte(3); WriteDays(w, TdsValues.ToDateTime(v)); break;
                case TdsType.TimeN:
                    w.Byte(5); WriteTicks(w, TdsValues.ToTime(v).Ticks % TimeSpan.TicksPerDay); break;
                case TdsType.DateTime2N:
                    {
                        var dt = TdsValues.ToDateTime(v);
                        w.Byte(8); WriteTicks(w, dt.TimeOfDay.Ticks); WriteDays(w, dt);
                        break;
                    }
                case TdsType.Guid: w.Byte(16); w.Bytes(TdsValues.ToGuid(v).ToByteArray()); break;
                case TdsType.NVarChar: WriteBytes(w, Encoding.Unicode.GetBytes(TdsValues.ToText(v))); break;
                case TdsType.BigVarBinary: WriteBytes(w, TdsValues.ToBinary(v)); break;
            }
        }

        void WriteBytes(TdsWriter w, byte[] b)
        {
            if (!plp) { w.UShort(b.Length); w.Bytes(b); return; }
            w.Long(b.Length);
            if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
            w.Int(0);
        }

        static void WriteDays(TdsWriter w, DateTime d)
        {
            int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay);
            w.Byte((byte)days); w.Byte((byte)(days >> 8)); w.Byte((byte)(days >> 16));
        }

        static void WriteTicks(TdsWriter w, long ticks)
        {
            for (int i = 0; i < 5; i++) { w.Byte((byte)ticks); ticks >>= 8; }
        }
    }
}
