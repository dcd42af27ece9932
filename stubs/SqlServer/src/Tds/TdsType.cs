// SQL Server stand-in: TDS data types as the client sends them (RPC parameters, bulk-load columns):
// reading a TYPE_INFO and a value into a CLR value and a SqlTypeCode.
using System;
using System.Text;

namespace SqlServerStub.Tds
{
    sealed class TdsType
    {
        public const byte Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, DateTim4 = 0x3A, Flt4 = 0x3B,
            Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Null = 0x1F,
            Guid = 0x24, IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F,
            Decimal = 0x37, Numeric = 0x3F, DecimalN = 0x6A, NumericN = 0x6C,
            DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
            BigVarBinary = 0xA5, BigBinary = 0xAD, BigVarChar = 0xA7, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
            Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1,
            VarBinary = 0x25, Binary = 0x2D, VarChar = 0x27, Char = 0x2F;

        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public byte Type;
        public int MaxLen;
        public byte Precision, Scale;
        public byte[] Collation;

        bool UShortLen => Type == BigVarBinary || Type == BigBinary || Type == BigVarChar || Type == BigChar || Type == NVarChar || Type == NChar;
        bool LongLen => Type == Text || Type == NText || Type == Image;
        public bool Plp => UShortLen && MaxLen == 0xFFFF || Type == Xml;

        /// <summary>Reads a TYPE_INFO; in COLMETADATA the text types carry a table name too.</summary>
        public static TdsType Read(TdsReader r, bool colMetadata)
        {
            var t = new TdsType { Type = r.Byte() };
            switch (t.Type)
            {
                case Int1: case Bit: t.MaxLen = 1; break;
                case Int2: t.MaxLen = 2; break;
                case Int4: case DateTim4: case Flt4: case Money4: t.MaxLen = 4; break;
                case Int8: case Money: case DateTime: case Flt8: t.MaxLen = 8; break;
                case Null: break;
                case Guid: case IntN: case BitN: case FltN: case MoneyN: case DateTimN:
                case VarBinary: case Binary: case VarChar: case Char:
                    t.MaxLen = r.Byte(); break;
                case Decimal: case Numeric: case DecimalN: case NumericN:
                    t.MaxLen = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case DateN: break;
                case TimeN: case DateTime2N: case DateTimeOffsetN:
                    t.Scale = r.Byte(); break;
                case BigVarBinary: case BigBinary:
                    t.MaxLen = r.UShort(); break;
                case BigVarChar: case BigChar: case NVarChar: case NChar:
                    t.MaxLen = r.UShort(); t.Collation = r.Bytes(5); break;
                case Text: case NText: case Image:
                    t.MaxLen = r.Int();
                    if (t.Type != Image) t.Collation = r.Bytes(5);
                    if (colMetadata)
                    {
                        int parts = r.Byte();
                        for (int i = 0; i < parts; i++) r.USVarChar();
                    }
                    break;
                case Xml:
                    if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.USVarChar(); }
                    break;
                default:
                    // The sql_variant, CLR UDT and table-valued parameter types also land here and
                    // throw in this stub, whereas SQL Server accepts them.
                    throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2") + " is not supported by the stand-in");
            }
            return t;
        }

        /// <summary>The column description of this type.</summary>
        public void Describe(ColumnInfo c)
        {
            c.Length = -1;
            switch (Type)
            {
                case Int1: c.Type = SqlTypeCode.TinyInt; break;
                case Int2: c.Type = SqlTypeCode.SmallInt; break;
                case Int4: c.Type = SqlTypeCode.Int; break;
                case Int8: c.Type = SqlTypeCode.BigInt; break;
                case IntN: c.Type = MaxLen == 1 ? SqlTypeCode.TinyInt : MaxLen == 2 ? SqlTypeCode.SmallInt : MaxLen == 4 ? SqlTypeCode.Int : SqlTypeCode.BigInt; break;
                case Bit: case BitN: c.Type = SqlTypeCode.Bit; break;
                case Flt4: c.Type = SqlTypeCode.Real; break;
                case Flt8: c.Type = SqlTypeCode.Float; break;
                case FltN: c.Type = MaxLen == 4 ? SqlTypeCode.Real : SqlTypeCode.Float; break;
                // Money4 (smallmoney) is described as money here, while SQL Server keeps
                // smallmoney as a type of its own.
                case Money: case Money4: case MoneyN: c.Type = SqlTypeCode.Money; break;
                // DateTim4 (smalldatetime) is described as datetime here, while SQL Server keeps
                // smalldatetime as a type of its own.
                case DateTim4: case DateTime: case DateTimN: c.Type = SqlTypeCode.DateTime; break;
                case Decimal: case Numeric: case DecimalN: case NumericN:
                    c.Type = SqlTypeCode.Decimal; c.Precision = Precision; c.Scale = Scale; break;
                case DateN: c.Type = SqlTypeCode.Date; break;
                case TimeN: c.Type = SqlTypeCode.Time; c.Scale = Scale; break;
                // DateTimeOffsetN is described as datetime2 with its scale, so the column loses
                // its offset, while SQL Server describes it as datetimeoffset.
                case DateTime2N: case DateTimeOffsetN: c.Type = SqlTypeCode.DateTime2; c.Scale = Scale; break;
                case Guid: c.Type = SqlTypeCode.UniqueIdentifier; break;
                case NVarChar: c.Type = SqlTypeCode.NVarChar; c.Length = Plp ? -1 : MaxLen / 2; break;
                case NChar: c.Type = SqlTypeCode.NChar; c.Length = MaxLen / 2; break;
                case BigVarChar: case VarChar: c.Type = SqlTypeCode.VarChar; c.Length = Plp ? -1 : MaxLen; break;
                case BigChar: case Char: c.Type = SqlTypeCode.Char; c.Length = MaxLen; break;
                case NText: c.Type = SqlTypeCode.NText; break;
                case Text: c.Type = SqlTypeCode.Text; break;
                // Xml is described as nvarchar in this stub, while SQL Server reports the xml
                // type.
                case Xml: c.Type = SqlTypeCode.NVarChar; break;
                case BigVarBinary: case VarBinary: c.Type = SqlTypeCode.VarBinary; c.Length = Plp ? -1 : MaxLen; break;
                case BigBinary: case Binary: c.Type = SqlTypeCode.Binary; c.Length = MaxLen; break;
                case Image: c.Type = SqlTypeCode.Image; break;
                default: c.Type = SqlTypeCode.NVarChar; break;
            }
        }

        /// <summary>Reads a value of this type: DBNull.Value for null. In a ROW token the text types carry a text pointer.</summary>
        public object ReadValue(TdsReader r, bool inRow)
        {
            byte[] b;
            if (Plp)
            {
                b = ReadPlp(r);
                if (b == null) return DBNull.Value;
            }
            else if (UShortLen)
            {
                int len = r.UShort();
                if (len == 0xFFFF) return DBNull.Value;
                b = r.Bytes(len);
            }
            else if (LongLen)
            {
                if (inRow)
                {
                    int ptr = r.Byte();
                    if (ptr == 0) return DBNull.Value;
                    r.Skip(ptr + 8);
                }
                int len = r.Int();
                if (len == -1) return DBNull.Value;
                b = r.Bytes(len);
            }
            else if (Type == Null)
                return DBNull.Value;
            else if (Type == Int1 || Type == Bit || Type == Int2 || Type == Int4 || Type == Int8 || Type == DateTim4
                     || Type == Flt4 || Type == Flt8 || Type == Money || Type == Money4 || Type == DateTime)
                b = r.Bytes(MaxLen);
            else
            {
                int len = r.Byte();
                if (len == 0) return DBNull.Value;
                b = r.Bytes(len);
            }
            return Convert(b);
        }

        static byte[] ReadPlp(TdsReader r)
        {
            long total = r.Long();
            if (total == -1) return null;
            var ms = new System.IO.MemoryStream();
            while (true)
            {
                int chunk = r.Int();
                if (chunk == 0) break;
                ms.Write(r.Data, r.Pos, chunk);
                r.Skip(chunk);
            }
            return ms.ToArray();
        }

        object Convert(byte[] b)
        {
            switch (Type)
            {
                case Int1: case Int2: case Int4: case Int8: case IntN:
                    switch (b.Length)
                    {
                        case 1: return b[0];
                        case 2: return BitConverter.ToInt16(b, 0);
                        case 4: return BitConverter.ToInt32(b, 0);
                        default: return BitConverter.ToInt64(b, 0);
                    }
                case Bit: case BitN: return b[0] != 0;
                case Flt4: case Flt8: case FltN:
                    return b.Length == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case Money: case Money4: case MoneyN:
                    return b.Length == 4 ? BitConverter.ToInt32(b, 0) / 10000m
                        : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m;
                case DateTim4: case DateTime: case DateTimN:
                    if (b.Length == 4)
                        return new System.DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return TdsValues.FromDateTime(BitConverter.ToInt32(b, 0), BitConverter.ToUInt32(b, 4));
                case Decimal: case Numeric: case DecimalN: case NumericN:
                    return TdsValues.ToDecimal(b, 1, b.Length - 1, Scale, b[0] == 0);
                case DateN: return TdsValues.ReadDate(b, 0);
                case TimeN: return new TimeSpan(TdsValues.ReadTime(b, 0, b.Length, Scale));
                case DateTime2N:
                    return TdsValues.ReadDate(b, b.Length - 3).AddTicks(TdsValues.ReadTime(b, 0, b.Length - 3, Scale));
                case DateTimeOffsetN:
                    {
                        var utc = TdsValues.ReadDate(b, b.Length - 5).AddTicks(TdsValues.ReadTime(b, 0, b.Length - 5, Scale));
                        // The result is a plain DateTime, the UTC value shifted by the offset
                        // minutes, so the offset itself is dropped, whereas SQL Server keeps a
                        // datetimeoffset value.
                        return utc.AddMinutes(BitConverter.ToInt16(b, b.Length - 2));
                    }
                case Guid: return new Guid(b);
                case NVarChar: case NChar: case NText: case Xml: return Encoding.Unicode.GetString(b);
                // This decodes every non-Unicode string with one fixed encoding and ignores the
                // Collation read from the TYPE_INFO, whereas SQL Server takes the code page from
                // that collation.
                case BigVarChar: case BigChar: case VarChar: case Char: case Text: return TdsValues.Ansi.GetString(b);
                default: return b;
            }
        }
    }
}
