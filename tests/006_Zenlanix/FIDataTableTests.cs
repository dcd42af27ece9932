/*
 * Round-trips an FIDataTable with one column of each column type through the binary and XML
 * formats, then checks the types, values and how nulls come back. Table builds the fixture:
 * columns follow the enum's order and the first row's values follow that same order, so each
 * cell's CLR type matches its column. Other tests patch a raw binary buffer to mimic version 0 or
 * a corrupt size, feed in an XML cell index past the columns, and check that Dispose clears the
 * columns and rows.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlanix.Data;
using Zenlanix.ServiceModel;

namespace Tests.ZenlanixCore
{
    public class FIDataTableTests
    {
        /// <summary>
        /// The 120 milliseconds show whether DateTime precision below a second survives both
        /// formats.
        /// </summary>
        static readonly DateTime When = new DateTime(2022, 7, 8, 9, 10, 11, 120);

        static FIDataTable Table()
        {
            var t = new FIDataTable();
            // The enum must run 0 to 12 in this order, which the round-trip test checks by casting
            // each DataType to int.
            foreach (FIDataTableColumnTypes ct in Enum.GetValues(typeof(FIDataTableColumnTypes)))
                t.AddColumn("c_" + ct, ct);
            // one cell per column type, in the enum's order
            t.Rows.Add(new object[] { "s", (byte)7, (short)-2, 3, 4L, (ushort)5, 6u, 7UL, 8.5, 9.25m, When, new byte[] { 1, 2 }, true });
            // A row of thirteen nulls, one per column.
            t.Rows.Add(new object[13]);
            return t;
        }

        [Theory]
        [InlineData(DataTransFormat.Binary)]
        [InlineData(DataTransFormat.Xml)]
        public void RoundTrip_KeepsColumnsTypesValuesAndNulls(DataTransFormat f)
        {
            var t = ServiceModelSerializationTests.RoundTrip(Table(), f);

            Assert.Equal(Enumerable.Range(0, 13), t.Columns.Select(c => (int)c.DataType));
            Assert.Equal("c_DateTime", t.Columns[10].Name);
            Assert.Equal(2, t.Rows.Count);
            // Assert.Equal compares the arrays element by element, including the contents of the
            // byte array.
            Assert.Equal(new object[] { "s", (byte)7, (short)-2, 3, 4L, (ushort)5, 6u, 7UL, 8.5, 9.25m, When, new byte[] { 1, 2 }, true }, t.Rows[0]);

            // nulls: XML leaves the cell out; binary uses per-type markers, and byte/bool have none
            var nulls = t.Rows[1];
            if (f == DataTransFormat.Xml)
                Assert.All(nulls, Assert.Null);
            else
            {
                // A null in a Byte or Boolean column comes back from binary as 0 and false, so
                // these two cells cannot be told apart from real values.
                Assert.Equal((byte)0, nulls[1]);
                Assert.Equal(false, nulls[12]);
                Assert.All(nulls.Where((v, i) => i != 1 && i != 12), Assert.Null);
            }
        }

        [Fact]
        public void Binary_UnsignedZero_StaysZero_AndVersion0NullsStillRead()
        {
            var t = new FIDataTable();
            t.AddColumn("u", FIDataTableColumnTypes.UInt32);
            t.Rows.Add(new object[] { 0u });
            t.Rows.Add(new object[] { null });
            // The buffer is kept so that it can be patched below into the version 0 layout.
            var buf = t.ToArray();
            Assert.Equal(new object[] { 0u, null }, ServiceModelSerializationTests.RoundTrip(t, DataTransFormat.Binary).Rows.Select(r => r[0]));

            // version 0 (table version at offset 1) wrote null as zero
            buf[1] = 0;
            // The last four bytes are the null row's UInt32 cell; set to zero, they must read back
            // as null under version 0.
            Array.Copy(BitConverter.GetBytes(0u), 0, buf, buf.Length - 4, 4);
            var old = new FIDataTable();
            old.FillFromBuffer(buf);
            Assert.Null(old.Rows[1][0]);
        }

        [Fact]
        public void Cells_MustHoldTheColumnsExactType()
        {
            var t = new FIDataTable();
            t.AddColumn("n", FIDataTableColumnTypes.Int16);
            // Serialization unboxes with the column's exact type, so a boxed Int32 cannot be read
            // as Int16.
            t.Rows.Add(new object[] { 5 });   // boxed Int32 in an Int16 column
            Assert.Throws<InvalidCastException>(() => t.ToArray());
        }

        [Fact]
        public void CorruptOrForeignInput_IsRefused()
        {
            var buf = Table().ToArray();
            // layout: ver, table ver, short column count, then the first column's Int32 size at offset 4
            Array.Copy(BitConverter.GetBytes(int.MaxValue), 0, buf, 4, 4);
            Assert.Throws<EndOfStreamException>(() => new FIDataTable().FillFromBuffer(buf));

            // an XML cell index past the columns
            var xml = "<root><columns><col type=\"3\">a</col></columns><rows><row><col idx=\"4\">1</col></row></rows></root>";
            // The XML declares only one column, so index 4 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FIDataTable().FromXmlString(xml));
        }

        [Fact]
        public void Dispose_EmptiesTheTable()
        {
            var t = Table();
            t.Dispose();
            Assert.Empty(t.Columns);
            Assert.Empty(t.Rows);
        }
    }
}
