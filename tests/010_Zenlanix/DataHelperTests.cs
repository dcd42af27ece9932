/*
 * Exercises the Zenlanix.Data helpers against in-memory DataTables and readers, so no database is
 * needed. Sample builds a three-row table whose later rows carry DBNull, an empty string and zero
 * or negative flags, and most tests take a fresh copy of it as input. MappedRow and ConvertorRow
 * are the two ways rows become objects: attribute mapping through DataHelper, or a type that fills
 * itself through SafeDataReaderHelper. TableDbAccess lets the FIDbAccess query methods and the
 * DataHelper retry wrappers run over that table, and it keeps a call counter that the retry test
 * resets between asserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlanix.Data;

namespace Tests.Zenlanix010
{
    /// <summary>
    /// Mixes fields and properties with mapping attributes, so both kinds of member get filled.
    /// NOT_IN_TABLE names no Sample column, so Missing keeps its initializer 7. Unmapped has no
    /// attribute and keeps "keep" under attribute mapping, but FillObject with explicit
    /// ColumnMappings can still set it.
    /// </summary>
    public class MappedRow
    {
        [FIDatatableColumnMapping("ID")] public int Id;
        [FIDatatableColumnMapping("NAME")] public string Name { get; set; }
        /// <summary>
        /// ACTIVE is an int column in Sample; mapping turns 1 into true and both 0 and -1 into
        /// false.
        /// </summary>
        [FIDatatableColumnMapping("ACTIVE")] public bool Active;
        [FIDatatableColumnMapping("WHEN")] public DateTime When { get; set; }
        [FIDatatableColumnMapping("DATA")] public byte[] Data;
        [FIDatatableColumnMapping("NOT_IN_TABLE")] public long Missing = 7;
        public string Unmapped = "keep";
    }

    /// <summary>
    /// Reads itself from a reader through SafeDataReaderHelper, so a NULL NAME stays null instead
    /// of becoming "" as it does in MappedRow. The DataRow overload throws, so only reader-based
    /// loaders can fill it.
    /// </summary>
    public class ConvertorRow : IDataRowConvertor
    {
        public int Id;
        public string Name;
        public void FillFromDataRow(IDataReader reader)
        {
            Id = SafeDataReaderHelper.GetInt32(reader, "ID");
            Name = SafeDataReaderHelper.GetString(reader, "NAME");
        }
        public void FillFromDataRow(DataRow row) { throw new NotSupportedException(); }
    }

    // A database-free FIDbAccess: every query reads the given table; the first Failures calls to
    // GetRC1BySQL throw.
    class TableDbAccess : FIDbAccess
    {
        readonly DataTable _Table;
        /// <summary>
        /// Calls counts every GetRC1BySQL call, failed ones included. A call throws while the count
        /// before it is below Failures, so Failures = 1 fails only the first call. The class never
        /// resets Calls itself.
        /// </summary>
        public int Failures, Calls;
        public TableDbAccess(DataTable table) : base("in-memory") { _Table = table; }
        public override void TestConnection() { }
        /// <summary>
        /// Returns a copy so a caller that edits the result cannot change the shared _Table that
        /// later queries read.
        /// </summary>
        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values) { return _Table.Copy(); }
        /// <summary>
        /// Throws with the SQL text as its message, giving the retry test a failure that never
        /// clears.
        /// </summary>
        public override void ExecSQL(string sql, params object[] values) { throw new InvalidOperationException(sql); }
        public override object GetRC1BySQL(string sql, params object[] values)
        {
            if (Calls++ < Failures) throw new InvalidOperationException("down");
            // With values, echoes the first one, so "select {0}", 5 yields 5. Without values,
            // returns the first cell of the table, which is ID 1.
            return values.Length > 0 ? values[0] : _Table.Rows[0][0];
        }
        /// <summary>
        /// Each call opens a new reader over the table, positioned before the first row.
        /// </summary>
        protected override IDataReader GetReaderBySQL(string sql, params object[] values) { return _Table.CreateDataReader(); }
        public override void BulkCopy(IDataReader reader, string desttablename) { }
        public override void BulkCopy(DataTable srctable, string desttablename) { }
    }

    public class DataHelperTests
    {
        /// <summary>
        /// Includes milliseconds, so the XML and reader round trips are checked below whole
        /// seconds.
        /// </summary>
        static readonly DateTime When = new DateTime(2020, 1, 2, 3, 4, 5, 678);

        /// <summary>
        /// Row 1 fills every column, including a 2500-byte array. Row 2 has an empty NAME, ACTIVE
        /// 0, and DBNull in WHEN, DATA and AMOUNT. Row 3 has a DBNull NAME, ACTIVE -1, a one-byte
        /// array and an AMOUNT of zero. Tests refer to these rows by index and to the columns by
        /// name, so any layout change affects all of them.
        /// </summary>
        internal static DataTable Sample()
        {
            var t = new DataTable("SAMPLE");
            t.Columns.Add("ID", typeof(int));
            t.Columns.Add("NAME", typeof(string));
            t.Columns.Add("ACTIVE", typeof(int));
            t.Columns.Add("WHEN", typeof(DateTime));
            t.Columns.Add("DATA", typeof(byte[]));
            t.Columns.Add("AMOUNT", typeof(decimal));
            // (byte)i wraps after 255, so the array repeats the pattern 0..255.
            t.Rows.Add(1, "one", 1, When, Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray(), 12.5m);
            t.Rows.Add(2, "", 0, DBNull.Value, DBNull.Value, DBNull.Value);
            t.Rows.Add(3, DBNull.Value, -1, When, new byte[] { 9 }, 0m);
            return t;
        }

        [Fact]
        public void DataTableXmlRoundTripKeepsTypesValuesAndNulls()
        {
            var src = Sample();
            var doc = DataHelper.ConvertDataTableToXml(src);
            // Tests the round trip for the table name, the column types, a millisecond DateTime,
            // the byte array and the decimal, and checks that "" and DBNull stay distinct.
            var back = DataHelper.LoadDataTableFromXml(doc);

            Assert.Equal("SAMPLE", back.TableName);
            Assert.Equal(src.Columns.Cast<DataColumn>().Select(c => c.DataType), back.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(3, back.Rows.Count);
            Assert.Equal(When, back.Rows[0]["WHEN"]);
            Assert.Equal(src.Rows[0]["DATA"], back.Rows[0]["DATA"]);
            Assert.Equal(12.5m, back.Rows[0]["AMOUNT"]);
            Assert.Equal("", back.Rows[1]["NAME"]);
            Assert.Equal(DBNull.Value, back.Rows[1]["WHEN"]);
            Assert.Equal(DBNull.Value, back.Rows[2]["NAME"]);
            // Loaded rows must be Unchanged rather than Added, so GetChanges on the loaded table
            // reports nothing.
            Assert.True(back.Rows.Cast<DataRow>().All(r => r.RowState == DataRowState.Unchanged));

            var other = new System.Xml.XmlDocument();
            other.LoadXml("<root><table/></root>");
            // XML that holds no serialized table yields null rather than an exception.
            Assert.Null(DataHelper.LoadDataTableFromXml(other));
        }

        [Fact]
        public void RowsAndReadersMapOntoAttributedMembers()
        {
            var t = Sample();
            var one = DataHelper.ConvertToObject<MappedRow>(t.Rows[0]);
            Assert.Equal(1, one.Id);
            Assert.Equal("one", one.Name);
            Assert.True(one.Active);
            Assert.Equal(When, one.When);
            Assert.Equal(2500, one.Data.Length);
            Assert.Equal(7, one.Missing);
            Assert.Equal("keep", one.Unmapped);

            var list = new List<MappedRow>();
            using (var reader = t.CreateDataReader())
                DataHelper.LoadObjects(reader, list);
            // Both the reader pass and the DataTable pass append to the same list, so the ids run
            // 1, 2, 3 twice; LoadObjects adds to the list and does not clear it first.
            DataHelper.LoadObjects(t, list);
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, list.Select(o => o.Id));
            // Nulls become defaults; only values above zero are true.
            Assert.Equal(DateTime.MinValue, list[1].When);
            Assert.Null(list[1].Data);
            // list[2] is the third row: its DBNull NAME becomes "", not null, and its ACTIVE of -1
            // becomes false.
            Assert.Equal("", list[2].Name);
            Assert.False(list[2].Active);

            using (var reader = t.CreateDataReader())
            {
                // The reader has to be advanced first, because ConvertToObject maps only the
                // current record.
                reader.Read();
                Assert.Equal("one", DataHelper.ConvertToObject<MappedRow>(reader).Name);
            }
        }

        [Fact]
        public void GetTypedValueRules()
        {
            // DBNull becomes the target type's default value, which is 0 for int.
            Assert.Equal(0, DataHelper.GetTypedValue(typeof(int), DBNull.Value));
            Assert.Equal(5L, DataHelper.GetTypedValue(typeof(long), "5"));
            // Booleans follow the sign of the number: -3 gives false and 2 gives true, so nonzero
            // alone is not enough.
            Assert.Equal(false, DataHelper.GetTypedValue(typeof(bool), -3));
            Assert.Equal(true, DataHelper.GetTypedValue(typeof(bool), 2));
            // A number converts to char by its character code: 65 gives 'A'.
            Assert.Equal('A', DataHelper.GetTypedValue(typeof(char), 65));
            Assert.Equal("", DataHelper.GetTypedValue(typeof(string), null));
            Assert.Equal("42", DataHelper.GetTypedValue(typeof(int?), 42));
            // Conversions that are out of range or impossible throw instead of returning a
            // default: -1 into uint overflows, and text into byte[] is an invalid cast.
            Assert.Throws<OverflowException>(() => DataHelper.GetTypedValue(typeof(uint), -1));
            Assert.Throws<InvalidCastException>(() => DataHelper.GetTypedValue(typeof(byte[]), "text"));
        }

        [Fact]
        public void SplitSQLBlockOnGoLines()
        {
            string nl = Environment.NewLine;
            // GO matches in any case and with surrounding spaces. Each batch keeps its trailing
            // newline, the empty batch between the first two GO lines comes back as "", and the
            // whitespace after the last GO adds no batch.
            string sql = "create table a(x int)" + nl + "GO" + nl + " go " + nl + "select 1" + nl + "select 2" + nl + "Go" + nl + "  " + nl;
            var expected = new[] { "create table a(x int)" + nl, "", "select 1" + nl + "select 2" + nl };
            Assert.Equal(expected, DataHelper.SplitSQLBlock(sql));
            // The stream overload has to split UTF-8 bytes exactly as the string overload does.
            Assert.Equal(expected, DataHelper.SplitSQLBlock(new MemoryStream(Encoding.UTF8.GetBytes(sql))));
            // Text with no GO line forms one batch, and a newline is appended to it.
            Assert.Equal(new[] { "tail" + nl }, DataHelper.SplitSQLBlock("tail"));
        }

        [Fact]
        public void SafeReaderGivesDefaultsForNulls()
        {
            using (var r = Sample().CreateDataReader())
            {
                r.Read();
                Assert.Equal("one", SafeDataReaderHelper.GetString(r, "NAME"));
                // Columns can be addressed by ordinal as well as by name; ordinal 0 is ID.
                Assert.Equal(1, SafeDataReaderHelper.GetInt32(r, 0));
                Assert.Equal(When, SafeDataReaderHelper.GetDateTime(r, "WHEN"));
                Assert.Equal(12.5m, SafeDataReaderHelper.GetDecimal(r, "AMOUNT"));
                // 2500 bytes are read in 1024-byte steps.
                Assert.Equal((byte[])Sample().Rows[0]["DATA"], SafeDataReaderHelper.GetBytes(r, "DATA"));
                Assert.ThrowsAny<Exception>(() => SafeDataReaderHelper.GetString(r, "NO_SUCH"));
                // No widening happens: reading the int ID column as Int64 throws
                // InvalidCastException.
                Assert.Throws<InvalidCastException>(() => SafeDataReaderHelper.GetInt64(r, "ID"));

                r.Read();
                // On row 2, a DBNull WHEN gives null, or the fallback when one is passed. A DBNull
                // DATA gives null, while a DBNull AMOUNT gives 0.
                Assert.Null(SafeDataReaderHelper.GetDateTime(r, "WHEN"));
                Assert.Equal(When, SafeDataReaderHelper.GetDateTime(r, "WHEN", When));
                Assert.Null(SafeDataReaderHelper.GetBytes(r, "DATA"));
                Assert.Equal(0m, SafeDataReaderHelper.GetDecimal(r, "AMOUNT"));

                r.Read();
                // On row 3, NAME is DBNull and GetString returns null, unlike the "" that
                // attribute mapping produces.
                Assert.Null(SafeDataReaderHelper.GetString(r, 1));
            }
        }

        [Fact]
        public void FillObjectByColumnMappings()
        {
            var row = Sample().Rows[0];
            var o = new MappedRow();
            // Property and field names match ignoring case.
            FIDbAccess.FillObject(row, o, new[] { new ColumnMapping("NAME", "unmapped"), new ColumnMapping("ID", "name"), new ColumnMapping("ACTIVE", "ID") });
            // Each mapping copies a column into the named member. NAME goes into the Unmapped
            // field, ID goes into the Name property as the string "1", and ACTIVE goes into the
            // int field Id as 1.
            Assert.Equal("one", o.Unmapped);
            Assert.Equal("1", o.Name);
            Assert.Equal(1, o.Id);

            // A null mapping list is accepted without error.
            FIDbAccess.FillObject(row, o, null);
            // Mapping to a member the object does not have ends in NullReferenceException.
            Assert.Throws<NullReferenceException>(() => FIDbAccess.FillObject(row, o, new[] { new ColumnMapping("ID", "nothing") }));
        }

        [Fact]
        public void DataTableToFIDataTableAndBack()
        {
            var src = Sample();
            // DATA is removed so that the table overload sees the char, Guid and uint columns; the
            // reader overload below covers the byte array column.
            src.Columns.Remove("DATA");
            src.Columns.Add("CH", typeof(char));
            src.Columns.Add("G", typeof(Guid));
            src.Columns.Add("U", typeof(uint));

            var fi = FIDbAccess.ConvertDataTable(src, -1);
            // Column types map as follows: the int ACTIVE stays Int32, char becomes UInt16, Guid
            // becomes String, and uint stays UInt32.
            Assert.Equal(new[] { FIDataTableColumnTypes.Int32, FIDataTableColumnTypes.String, FIDataTableColumnTypes.Int32, FIDataTableColumnTypes.DateTime,
                FIDataTableColumnTypes.Decimal, FIDataTableColumnTypes.UInt16, FIDataTableColumnTypes.String, FIDataTableColumnTypes.UInt32 },
                fi.Columns.Select(c => c.DataType).ToArray());
            Assert.Equal(3, fi.Rows.Count);
            // A DBNull in the source becomes null in the FI table, and the source row itself keeps
            // its DBNull.
            Assert.Null(fi.Rows[1][3]);
            Assert.Equal(DBNull.Value, src.Rows[1][3]);
            // A maxrows of 0 takes no rows and 1 takes one row; the -1 used above takes all three.
            Assert.Empty(FIDbAccess.ConvertDataTable(src, 0).Rows);
            Assert.Single(FIDbAccess.ConvertDataTable(src, 1).Rows);

            using (var reader = Sample().CreateDataReader())
            {
                // The reader overload also caps rows, here at 2, and maps byte[] to ByteArray with
                // DBNull as null.
                var fr = FIDbAccess.ConvertDataTable(reader, 2);
                Assert.Equal(FIDataTableColumnTypes.ByteArray, fr.Columns[4].DataType);
                Assert.Equal(2, fr.Rows.Count);
                Assert.Null(fr.Rows[1][4]);
            }

            // Converting to the FI form and back restores the .NET column types, DBNull values and
            // Unchanged row state.
            var back = FIDbAccess.ConvertDataTable(FIDbAccess.ConvertDataTable(Sample(), -1));
            Assert.Equal(typeof(byte[]), back.Columns["DATA"].DataType);
            Assert.Equal(When, back.Rows[0]["WHEN"]);
            Assert.Equal(DBNull.Value, back.Rows[1]["AMOUNT"]);
            Assert.Equal(DataRowState.Unchanged, back.Rows[2].RowState);
        }

        [Fact]
        public void DbAccessQueriesConvertReaderRows()
        {
            var db = new TableDbAccess(Sample());
            // A maxrows of 2 yields 2 of the 3 rows.
            Assert.Equal(2, db.GetFIDataTableBySQL(2, "select").Rows.Count);
            Assert.Equal(new[] { "one", "", "" }, db.GetObjectsBySQL<MappedRow>("select").Select(o => o.Name));
            // Attribute mapping gives "" for row 3's DBNull NAME, while ConvertorRow's reader call
            // gives null.
            Assert.Equal(new[] { "one", "", null }, db.GetDataObjectsBySQL<ConvertorRow>("select").Select(o => o.Name));
            // In GetTopX, 0 reads all three rows and 1 reads only the first.
            Assert.Equal(3, db.GetTopXDataObjectsBySQL<ConvertorRow>(0, "select").Length);
            Assert.Equal(new[] { 1 }, db.GetTopXDataObjectsBySQL<ConvertorRow>(1, "select").Select(o => o.Id));
            int seen = 0;
            // The callback receives the reader and reads all three records itself; the 1 passed
            // here does not cap the rows.
            DataHelper.GetDataObjectsBySQL(r => { while (r.Read()) seen++; }, db, 1, "select");
            Assert.Equal(3, seen);
        }

        [Fact]
        public void RetryHelpersRetryThenRethrow()
        {
            var db = new TableDbAccess(Sample()) { Failures = 1 };
            // With 1 allowed attempt, the single failure is rethrown to the caller.
            Assert.Throws<InvalidOperationException>(() => DataHelper.GetRC1(db, 1, "select {0}", 5));
            // Calls is reset so the next run again fails once before it succeeds.
            db.Calls = 0;
            Assert.Equal(5, DataHelper.GetRC1(db, 2, "select {0}", 5));
            // There are two calls: the one that failed and the retry that succeeded.
            Assert.Equal(2, db.Calls);
            // A count of 0 still makes one call. The echoed DBNull becomes -1 in GetRC1Int64.
            Assert.Equal(-1L, DataHelper.GetRC1Int64(db, 0, "select {0}", DBNull.Value));
            Assert.Equal(1L, DataHelper.GetRC1Int64(db, 0, "select"));
            // The fake ExecSQL always throws, and the exception passes out unchanged.
            Assert.Throws<InvalidOperationException>(() => DataHelper.ExecSQL(db, 0, "update"));
        }
    }
}
