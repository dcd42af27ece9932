/*
 * Holds a typed table of named columns and object-array rows, and converts it to and from a
 * compact binary stream or an XML element, after the base class's own data. Each cell is encoded
 * by its column's type. In binary, most types reserve one in-band value (the NULL_* constants) for
 * null, so a real value equal to that marker reads back as null. XML simply leaves null cells out.
 * Columns are always written and read before rows, because decoding a row looks up each column's
 * type by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Zenlanix.ServiceModel;
using System.Xml.Linq;

namespace Zenlanix.Data
{
    /// <summary>
    /// The column and row lists are DataContract members, and they are also carried by the binary
    /// and XML overrides below.
    /// </summary>
    [DataContract]
    public sealed class FIDataTable : DataTransferObject2
    {
        /// <summary>
        /// Written in place of a null string cell, so a real string equal to this text reads back
        /// as null from binary.
        /// </summary>
        const string NULL_STRING = "<*FI NULL STRING*/>";
        /// <summary>
        /// Signed integers use their minimum value as the null marker, so short.MinValue,
        /// int.MinValue and long.MinValue come back as null from binary. DateTime nulls reuse
        /// NULL_INT64 as their tick count.
        /// </summary>
        const short NULL_INT16 = short.MinValue;
        const int NULL_INT32 = int.MinValue;
        const long NULL_INT64 = long.MinValue;
        /// <summary>
        /// Unsigned types use their largest value as the null marker, so a stored maximum reads
        /// back from binary as null; version 0 used zero, so there a stored zero reads back as null.
        /// </summary>
        const ushort NULL_UINT16 = ushort.MaxValue;
        const uint NULL_UINT32 = uint.MaxValue;
        const ulong NULL_UINT64 = ulong.MaxValue;
        /// <summary>
        /// Fixed sentinels for Double and Decimal cells: a stored value exactly equal to -1.23e-22,
        /// or to NULL_DECIMAL, reads back as null from binary.
        /// </summary>
        const double NULL_DOUBLE = -1.23e-22;
        static readonly decimal NULL_DECIMAL = -0.000000000000000000000123m;
        /// <summary>
        /// Used only for XML output, and it keeps just milliseconds. For example, a time whose
        /// seconds part is 5.1234567 is written as 05.123, and the lower ticks are lost.
        /// </summary>
        const string DATE_TIME_FMT = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Format version written first after the base data, both in binary and in XML; the binary
        /// reader uses it only to pick the unsigned null marker.
        /// </summary>
        const byte VER = 1;

        /// <summary>
        /// Column order fixes cell positions: cell i of every row is encoded with
        /// _Columns[i].DataType in both formats.
        /// </summary>
        List<FIDataTableColumn> _Columns = new List<FIDataTableColumn>();
        [DataMember]
        public List<FIDataTableColumn> Columns
        {
            get { return _Columns; }
        }

        /// <summary>
        /// Appends the column at the end and returns it. Existing rows are not widened; a shorter
        /// row is padded with nulls only at the moment it is written to binary.
        /// </summary>
        public FIDataTableColumn AddColumn(string name, FIDataTableColumnTypes datatype)
        {
            var column = new FIDataTableColumn();
            column.Name = name;
            column.DataType = datatype;
            _Columns.Add(column);
            return column;
        }


        /// <summary>
        /// Each row is an object array indexed like Columns. Numeric, DateTime and Boolean cells
        /// must be boxed as the exact CLR type of their column, for example short for Int16,
        /// because the binary writer unboxes with a direct cast, and an int in an Int16 column
        /// throws InvalidCastException.
        /// </summary>
        List<object[]> _Rows = new List<object[]>();
        [DataMember]
        public List<object[]> Rows
        {
            get { return _Rows; }
        }

        /// <summary>
        /// Empties both lists after the base disposal, so the instance holds no row or column data
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool dispose)
        {
            base.Dispose(dispose);
            _Rows.Clear();
            _Columns.Clear();
        }

        /// <summary>
        /// Runs the binary serialize override, including the base class's part, on a writer the
        /// caller supplies.
        /// </summary>
        public void ToArray(System.IO.BinaryWriter bw)
        {
            this.OnSerialize(bw);
        }

        /// <summary>
        /// Counterpart of ToArray: fills this instance from a reader positioned where ToArray
        /// started writing.
        /// </summary>
        public void FillFromBuffer(System.IO.BinaryReader br)
        {
            this.OnDeserialize(br);
        }

        /// <summary>
        /// Layout after the base data: one VER byte, then an Int16 column count, then for each
        /// column an Int32 length followed by the bytes from that column's ToArray. After that
        /// comes an Int32 row count and each row's cells in column order.
        /// </summary>
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(VER);
            // The count is stored as Int16, so the format has room for at most 32767 columns.
            short count = (short)_Columns.Count;
            bw.Write(count);
            for (int i = 0; i < _Columns.Count; i++)
            {
                var buffer = _Columns[i].ToArray();
                int size = buffer.Length;
                bw.Write(size);
                bw.Write(buffer, 0, buffer.Length);
            }
            int rows = _Rows.Count;
            bw.Write(rows);
            for (int i = 0; i < _Rows.Count; i++)
            {
                ConvertRowToBuffer(bw, _Rows[i]);
            }
        }

        /// <summary>
        /// Array.Resize only replaces this method's local reference, so the row kept in _Rows keeps
        /// its length. Missing trailing cells are written as nulls. Example: with 3 columns and a
        /// 2-element row, the third cell is written as its column's null marker.
        /// </summary>
        private void ConvertRowToBuffer(BinaryWriter bw, object[] row)
        {
            if (row.Length < _Columns.Count)
                Array.Resize(ref row, _Columns.Count);
            for (int i = 0; i < row.Length; i++)
            {
                var datatype = _Columns[i].DataType;
                switch (datatype)
                {
                    case FIDataTableColumnTypes.String:
                        {
                            // Non-string objects in a String column are stored through ToString,
                            // so they come back from binary as strings.
                            string s = row[i] == null ? NULL_STRING : row[i].ToString();
                            bw.Write(s);
                        }
                        break;
                    case FIDataTableColumnTypes.Byte:
                        {
                            // Byte has no null marker: Convert.ToByte turns null into 0 and
                            // accepts any convertible value, so a null byte cell reads back as 0.
                            byte v = Convert.ToByte(row[i]);
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.Int16:
                        {
                            short v = row[i] == null ? NULL_INT16 : (short)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.Int32:
                        {
                            int v = row[i] == null ? NULL_INT32 : (int)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.Int64:
                        {
                            long v = row[i] == null ? NULL_INT64 : (long)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.UInt16:
                        {
                            ushort v = row[i] == null ? NULL_UINT16 : (ushort)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.UInt32:
                        {
                            uint v = row[i] == null ? NULL_UINT32 : (uint)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.UInt64:
                        {
                            ulong v = row[i] == null ? NULL_UINT64 : (ulong)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.Double:
                        {
                            double v = row[i] == null ? NULL_DOUBLE : (double)row[i];
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.Decimal:
                        {
                            decimal v = row[i] == null ? NULL_DECIMAL : (decimal)row[i];
                            WriteDecimal(bw, v);
                        }
                        break;
                    // Boolean has no null marker either: a null cell is written as false and reads
                    // back as false.
                    case FIDataTableColumnTypes.Boolean:
                        if (row[i] == null)
                            bw.Write(false);
                        else
                            bw.Write((bool)row[i]);
                        break;
                    // Only the tick count is stored, so DateTimeKind is not kept; the reader
                    // rebuilds the value with new DateTime(ticks).
                    case FIDataTableColumnTypes.DateTime:
                        {
                            long v = NULL_INT64;
                            if (row[i] != null)
                                v = ((DateTime)row[i]).Ticks;
                            bw.Write(v);
                        }
                        break;
                    case FIDataTableColumnTypes.ByteArray:
                        {
                            // A length of -1 marks null. An empty array is written with length 0
                            // and reads back as an empty array, not null.
                            int v = -1;
                            if (row[i] == null)
                                bw.Write(v);
                            else
                            {
                                byte[] buffer = (byte[])row[i];
                                v = buffer.Length;
                                bw.Write(v); // size
                                bw.Write(buffer, 0, buffer.Length);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the layout that OnSerialize writes. The version byte is passed to every row so the
        /// unsigned readers pick the matching null marker. Columns are appended to the current
        /// list, while the row list is replaced with a fresh one.
        /// </summary>
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            byte ver = br.ReadByte();
            short count = br.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                // ReadSizedBytes checks the declared length against what is left in the stream
                // before it reads.
                int size = br.ReadInt32();
                var buffer = ReadSizedBytes(br, size);
                FIDataTableColumn col = new FIDataTableColumn();
                col.FillFromBuffer(buffer);
                this.Columns.Add(col);
            }
            int rows = br.ReadInt32();
            _Rows = new List<object[]>();
            for (int i = 0; i < rows; i++)
            {
                var row = GetRowFromBuffer(br, ver);
                this.Rows.Add(row);
            }
        }

        /// <summary>
        /// Unlike the binary path, this does not read the VER element, and both columns and rows
        /// are appended to the lists already present.
        /// </summary>
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            DeserializeColumns(node);
            DeserializeRows(node);
        }

        /// <summary>
        /// Writes a VER element, then a columns element, then a rows element. The order matters
        /// because DeserializeRows needs Columns filled before it can decode any cell.
        /// </summary>
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            WriteString(node, "VER", VER.ToString());

            SerializeColumns(node);
            SerializeRows(node);
        }


        /// <summary>
        /// Needs a columns element whose children carry the column name as text and a type
        /// attribute holding the enum's integer value. Each child becomes a new column appended in
        /// document order.
        /// </summary>
        private void DeserializeColumns(XElement node)
        {
            var ecolumns = node.Element("columns");
            foreach (var ecol in ecolumns.Elements())
            {
                int type = Convert.ToInt32(ecol.Attribute("type").Value);
                FIDataTableColumn col = new FIDataTableColumn();
                col.DataType = (FIDataTableColumnTypes)type;
                col.Name = ecol.Value;
                this.Columns.Add(col);
            }
        }

        /// <summary>
        /// Each column becomes a col element: the name is its text and the integer value of
        /// DataType is its type attribute, which DeserializeColumns reads back.
        /// </summary>
        private void SerializeColumns(XElement node)
        {
            var ecolumns = WriteString(node, "columns", string.Empty);
            foreach (var col in this.Columns)
            {
                var ecol = WriteString(ecolumns, "col", col.Name);
                ecol.Add(new XAttribute("type", (int)col.DataType));
            }
        }

        /// <summary>
        /// Only non-null cells get a col element, tagged with their position in idx, so null cells
        /// cost nothing and come back as null. DateTime is written with DATE_TIME_FMT, Boolean as 1
        /// or 0, byte arrays as Base64, and everything else via ToString.
        /// </summary>
        private void SerializeRows(XElement node)
        {
            var erows = WriteString(node, "rows", string.Empty);
            foreach (object[] row in _Rows)
            {
                XElement erow = new XElement("row");
                erows.Add(erow);
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i] != null)
                    {
                        var ecol = new XElement("col");
                        ecol.Add(new XAttribute("idx", i));
                        erow.Add(ecol);
                        string outstr = string.Empty;
                        if (this.Columns[i].DataType == FIDataTableColumnTypes.DateTime)
                            outstr = ((DateTime)row[i]).ToString(DATE_TIME_FMT);
                        else if (this.Columns[i].DataType == FIDataTableColumnTypes.Boolean)
                        {
                            if (row[i] == null)
                                outstr = "0";
                            else
                            {
                                bool b = (bool)row[i];
                                outstr = b ? "1" : "0";
                            }
                        }
                        else if (this.Columns[i].DataType == FIDataTableColumnTypes.ByteArray)
                        {
                            outstr = Convert.ToBase64String((byte[])row[i]);
                        }
                        else
                            outstr = row[i].ToString();
                        // An empty string or empty byte array leaves the element without text. On
                        // reading, its Value is an empty string, which gives back an empty string
                        // or, through FromBase64String, an empty array.
                        if (!string.IsNullOrEmpty(outstr))
                            ecol.Value = outstr;
                    }
                }
            }
        }

        /// <summary>
        /// Each row starts as Columns.Count nulls, and only the cells named by idx are filled.
        /// Example: with columns String and Int32, the row element containing one col with idx 1
        /// and text 42 gives {null, 42}. Numbers are parsed with each type's Parse method, and
        /// dates with Convert.ToDateTime.
        /// </summary>
        private void DeserializeRows(XElement node)
        {
            var erows = node.Element("rows");
            var erowlist = erows.Elements("row");
            foreach (var erow in erowlist)
            {
                object[] row = new object[this.Columns.Count];
                var e = erow.Elements();
                foreach (var ecol in e)
                {
                    int colindex = Convert.ToInt32(ecol.Attribute("idx").Value);
                    switch (this.Columns[colindex].DataType)
                    {
                        case FIDataTableColumnTypes.String:
                            row[colindex] = ecol.Value;
                            break;
                        case FIDataTableColumnTypes.Byte:
                            row[colindex] = Convert.ToByte(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Int16:
                            row[colindex] = Int16.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Int32:
                            row[colindex] = Int32.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Int64:
                            row[colindex] = Int64.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.UInt16:
                            row[colindex] = UInt16.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.UInt32:
                            row[colindex] = UInt32.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.UInt64:
                            row[colindex] = UInt64.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Double:
                            row[colindex] = Double.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Decimal:
                            row[colindex] = Decimal.Parse(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.DateTime:
                            row[colindex] = Convert.ToDateTime(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.ByteArray:
                            row[colindex] = Convert.FromBase64String(ecol.Value);
                            break;
                        case FIDataTableColumnTypes.Boolean:
                            row[colindex] = IsTrue(ecol.Value);
                            break;
                        // A column type outside the listed cases leaves the cell null.
                        default:
                            break;
                    }
                }
                this.Rows.Add(row);
            }
        }

        /// <summary>
        /// Reads one row like GetRowFromBuffer, but it has no version argument. The unsigned
        /// readers therefore use their default of VER and treat the type's maximum value as null.
        /// </summary>
        private object[] GetRowFromBuffer_(BinaryReader br)
        {
            List<object> row = new List<object>(this._Columns.Count);
            for (int i = 0; i < this._Columns.Count; i++)
            {
                switch (this.Columns[i].DataType)
                {
                    case FIDataTableColumnTypes.String:
                        row.Add(ReadString_(br));
                        break;
                    case FIDataTableColumnTypes.Byte:
                        row.Add(ReadByte(br));
                        break;
                    case FIDataTableColumnTypes.Int16:
                        row.Add(ReadInt16(br));
                        break;
                    case FIDataTableColumnTypes.Int32:
                        row.Add(ReadInt32(br));
                        break;
                    case FIDataTableColumnTypes.Int64:
                        row.Add(ReadInt64(br));
                        break;
                    case FIDataTableColumnTypes.UInt16:
                        row.Add(ReadUInt16(br));
                        break;
                    case FIDataTableColumnTypes.UInt32:
                        row.Add(ReadUInt32(br));
                        break;
                    case FIDataTableColumnTypes.UInt64:
                        row.Add(ReadUInt64(br));
                        break;
                    case FIDataTableColumnTypes.Double:
                        row.Add(ReadDouble(br));
                        break;
                    case FIDataTableColumnTypes.Decimal:
                        row.Add(ReadDecimal_(br));
                        break;
                    case FIDataTableColumnTypes.DateTime:
                        row.Add(ReadDateTime_(br));
                        break;
                    case FIDataTableColumnTypes.Boolean:
                        row.Add(br.ReadBoolean());
                        break;
                    case FIDataTableColumnTypes.ByteArray:
                        row.Add(ReadByteArray(br));
                        break;
                }
            }
            return row.ToArray();
        }

        /// <summary>
        /// Reads cells in column order with the same type switch as ConvertRowToBuffer. Every cell
        /// consumes its bytes even when it decodes to null, which keeps the stream aligned for the
        /// next cell.
        /// </summary>
        private object[] GetRowFromBuffer(BinaryReader br, byte ver)
        {
            object[] row = new object[this._Columns.Count];
            for (int i = 0; i < this._Columns.Count; i++)
            {
                switch (this.Columns[i].DataType)
                {
                    case FIDataTableColumnTypes.String:
                        row[i] = ReadString_(br);
                        break;
                    case FIDataTableColumnTypes.Byte:
                        row[i] = ReadByte(br);
                        break;
                    case FIDataTableColumnTypes.Int16:
                        row[i] = ReadInt16(br);
                        break;
                    case FIDataTableColumnTypes.Int32:
                        row[i] = ReadInt32(br);
                        break;
                    case FIDataTableColumnTypes.Int64:
                        row[i] = ReadInt64(br);
                        break;
                    case FIDataTableColumnTypes.UInt16:
                        row[i] = ReadUInt16(br, ver);
                        break;
                    case FIDataTableColumnTypes.UInt32:
                        row[i] = ReadUInt32(br, ver);
                        break;
                    case FIDataTableColumnTypes.UInt64:
                        row[i] = ReadUInt64(br, ver);
                        break;
                    case FIDataTableColumnTypes.Double:
                        row[i] = ReadDouble(br);
                        break;
                    case FIDataTableColumnTypes.Decimal:
                        row[i] = ReadDecimal_(br);
                        break;
                    case FIDataTableColumnTypes.DateTime:
                        row[i] = ReadDateTime_(br);
                        break;
                    case FIDataTableColumnTypes.Boolean:
                        row[i] = br.ReadBoolean();
                        break;
                    case FIDataTableColumnTypes.ByteArray:
                        row[i] = ReadByteArray(br);
                        break;
                }
            }
            return row;
        }

        /// <summary>
        /// Each reader returns object so it can give null when the stored value equals its type's
        /// marker, and a boxed value otherwise.
        /// </summary>
        private static object ReadString_(BinaryReader br)
        {
            string s = br.ReadString();
            if (s == NULL_STRING)
                return null;
            return s;
        }
        private static object ReadByte(BinaryReader br)
        {
            return br.ReadByte();
        }
        private static object ReadInt16(BinaryReader br)
        {
            short v = br.ReadInt16();
            if (v == NULL_INT16)
                return null;
            return v;
        }
        /// <summary>
        /// With ver 0 a stored 0 means null; from version 1 the maximum value does. Example:
        /// reading 65535 gives null with ver 1, but gives 65535 with ver 0.
        /// </summary>
        private static object ReadUInt16(BinaryReader br, byte ver = VER)
        {
            ushort v = br.ReadUInt16();
            if (v == (ver == 0 ? (ushort)0 : NULL_UINT16))
                return null;
            return v;
        }
        private static object ReadInt32(BinaryReader br)
        {
            int v = br.ReadInt32();
            if (v == NULL_INT32)
                return null;
            return v;
        }
        private static object ReadUInt32(BinaryReader br, byte ver = VER)
        {
            uint v = br.ReadUInt32();
            if (v == (ver == 0 ? 0u : NULL_UINT32))
                return null;
            return v;
        }
        private static object ReadInt64(BinaryReader br)
        {
            long v = br.ReadInt64();
            if (v == NULL_INT64)
                return null;
            return v;
        }
        private static object ReadDouble(BinaryReader br)
        {
            double v = br.ReadDouble();
            if (v == NULL_DOUBLE)
                return null;
            return v;
        }
        private static object ReadDecimal_(BinaryReader br)
        {
            decimal v = ReadDecimal(br);
            if (v == NULL_DECIMAL)
                return null;
            return v;
        }
        private static object ReadUInt64(BinaryReader br, byte ver = VER)
        {
            ulong v = br.ReadUInt64();
            if (v == (ver == 0 ? 0UL : NULL_UINT64))
                return null;
            return v;
        }
        private static object ReadDateTime_(BinaryReader br)
        {
            long tick = br.ReadInt64();
            if (tick == NULL_INT64)
                return null;
            return new DateTime(tick);
        }
        /// <summary>
        /// Any negative length is read as null; the writer only produces -1.
        /// </summary>
        private static object ReadByteArray(BinaryReader br)
        {
            int size = br.ReadInt32();
            if (size < 0)
                return null;
            return ReadSizedBytes(br, size);
        }
        /// <summary>
        /// On a seekable stream, a length larger than the bytes left throws EndOfStreamException
        /// before any read; for example Length 100, Position 90 and size 20 throws. On other
        /// streams ReadBytes returns fewer bytes if the stream ends first.
        /// </summary>
        private static byte[] ReadSizedBytes(BinaryReader br, int size)
        {
            var stream = br.BaseStream;
            if (stream.CanSeek && size > stream.Length - stream.Position)
                throw new EndOfStreamException();
            return br.ReadBytes(size);
        }
    }
}
