/*
 * Tests geographic helpers and byte, text and date utilities. Distance checks compare kilometres
 * at whole-number precision, circle checks use a radius in metres, and the polygon check uses a
 * concave L-shaped ring. The utility tests pin exact outputs, including which exception type each
 * kind of bad input raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlanix;

namespace Tests.ZenlanixCore
{
    public class HaversineTests
    {
        [Theory]
        [InlineData(51.5074, -0.1278, 48.8566, 2.3522, 343.5)]      // London - Paris
        [InlineData(40.7128, -74.0060, 34.0522, -118.2437, 3935.7)] // New York - Los Angeles
        [InlineData(-33.8688, 151.2093, -37.8136, 144.9631, 713.4)] // Sydney - Melbourne
        [InlineData(0, 0, 0, 180, 20015.1)]                         // antipodes on the equator: half the circumference
        public void Distance_OfKnownCityPairs(double lat1, double lon1, double lat2, double lon2, double km)
        {
            // Precision 0 compares both values rounded to whole kilometres, so the listed figures
            // only need to lie within about half a kilometre of the computed ones.
            Assert.Equal(km, Haversine.GetDistanceKilometers(lat1, lon1, lat2, lon2), 0);
            // symmetric, and the Postion overload gives the same
            Assert.Equal(km, Haversine.GetDistanceKilometers(new Postion(lat2, lon2), new Postion(lat1, lon1)), 0);
            // The distance from a point to itself must be exactly zero.
            Assert.Equal(0, Haversine.GetDistanceKilometers(lat1, lon1, lat1, lon1));
        }

        [Fact]
        public void IsInCircle_RadiusInMetres_EdgeInclusive()
        {
            var centre = new Postion(0, 0);
            var north = new Postion(1, 0);   // 111.195 km away
            // One degree of latitude is about 111195 metres, so a radius of 111200 reaches the
            // north point and 111000 falls short.
            Assert.True(Haversine.IsInCircle(north, centre, 111200));
            Assert.False(Haversine.IsInCircle(north, centre, 111000));
            Assert.True(Haversine.IsInCircle(0, 0, 0, 0, 0));   // the centre itself, radius 0
            // The coordinate overload is expected to agree with the Postion overload at the same
            // 111000 radius.
            Assert.False(Haversine.IsInCircle(1, 0, 0, 0, 111000));
        }

        [Fact]
        public void IsInSide_RayCasting_WithClosedRingAndBoundingBox()
        {
            // L-shaped (concave) ring, first vertex repeated at the end
            var ring = new[] { P(0, 0), P(0, 4), P(2, 4), P(2, 2), P(4, 2), P(4, 0), P(0, 0) };
            // (1,1) lies in the vertical arm and (3,1) in the horizontal arm of the L, while (3,3)
            // is inside the 4 by 4 bounding box but in the notch cut out of it.
            Assert.True(Haversine.IsInSide(P(1, 1), ring));
            Assert.True(Haversine.IsInSide(P(3, 1), ring));
            Assert.False(Haversine.IsInSide(P(3, 3), ring));   // inside the box, outside the L
            Assert.False(Haversine.IsInSide(P(5, 1), ring));   // outside the box
            Assert.True(Haversine.IsInSide(P(2, 2), ring));    // a vertex counts as inside
            // fewer than four vertices is refused, even when the point lies within
            Assert.False(Haversine.IsInSide(P(1, 1), new[] { P(0, 0), P(0, 4), P(4, 0) }));
        }

        static Postion P(double lat, double lon) => new Postion(lat, lon);
    }

    public class FIUtilityTests
    {
        [Fact]
        public void BlockCopy_And_BlockRead_LayOutAndReadBackLengthPrefixedBlocks()
        {
            byte[] a = { 1, 2, 3 }, b = { }, c = Encoding.UTF8.GetBytes("hello");
            // The 12 extra bytes hold the length prefixes of the three blocks. The empty block b
            // still costs its prefix.
            var dest = new byte[12 + a.Length + b.Length + c.Length];
            int off = 0;
            foreach (var x in new[] { a, b, c }) FIUtility.BlockCopy(x, dest, ref off);
            Assert.Equal(dest.Length, off);

            int r = 0;
            Assert.Equal(a, FIUtility.BlockRead(dest, ref r));
            Assert.Equal(b, FIUtility.BlockRead(dest, ref r));
            Assert.Equal(c, FIUtility.BlockRead(dest, ref r));
            Assert.Equal(off, r);

            int o2 = 0;   // no room in dest
            // The 5 bytes of c plus their prefix cannot fit in 6 bytes. Any ArgumentException or
            // subclass is accepted.
            Assert.ThrowsAny<ArgumentException>(() => FIUtility.BlockCopy(c, new byte[6], ref o2));
        }

        [Fact]
        public void Hex_RoundTrip_AndRefusals()
        {
            var bytes = new byte[] { 0x00, 0x0A, 0xFF, 0x7F };
            // Output is uppercase while parsing accepts lowercase. Null yields an empty string, an
            // odd-length string such as ABC throws ArgumentOutOfRangeException, and non-hex digits
            // throw FormatException.
            Assert.Equal("000AFF7F", FIUtility.ToHex(bytes));
            Assert.Equal(bytes, FIUtility.HexStrToBytes("000aff7f"));
            Assert.Equal("", FIUtility.ToHex(null));
            Assert.Empty(FIUtility.HexStrToBytes(""));
            Assert.Throws<ArgumentOutOfRangeException>(() => FIUtility.HexStrToBytes("ABC"));
            Assert.Throws<FormatException>(() => FIUtility.HexStrToBytes("ZZ"));
        }

        [Fact]
        public void IsEqual_ComparesContent_NullIsNeverEqual()
        {
            Assert.True(FIUtility.IsEqual(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(FIUtility.IsEqual(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.False(FIUtility.IsEqual(new byte[] { 1 }, new byte[] { 1, 2 }));
            // Two nulls compare as unequal, unlike two equal arrays.
            Assert.False(FIUtility.IsEqual(null, null));
        }

        [Theory]
        [InlineData(0x81, 1, 0x03)]
        [InlineData(0x03, -1, 0x81)]
        [InlineData(0x5A, 8, 0x5A)]
        [InlineData(0x5A, 0, 0x5A)]
        [InlineData(0x01, -3, 0x20)]
        public void ByteShift_RotatesBits(int v, int offset, int expected)
        {
            // This is rotation, not shift. 0x81 is 10000001, which rotated left by 1 becomes
            // 00000011 = 0x03. Negative offsets rotate right, so 0x01 moved right 3 wraps round to
            // 00100000 = 0x20. Offsets 0 and 8 leave the byte unchanged.
            Assert.Equal((byte)expected, FIUtility.ByteShift((byte)v, offset));
        }

        [Theory]
        [InlineData(112.5, 8)]
        [InlineData(-100, -7)]
        [InlineData(7.4, 0)]
        [InlineData(-7.5, -1)]
        [InlineData(180, 12)]
        public void CaculateTimeZone_RoundsToNearest15Degrees(double lon, int zone)
        {
            // The zone is longitude divided by 15, rounded to nearest with halves away from zero.
            // 112.5 gives 7.5, so 8. -7.5 gives -0.5, so -1. 7.4 gives 0.49, so 0. -100 gives
            // -6.67, so -7.
            Assert.Equal(zone, FIUtility.CaculateTimeZone(lon));
        }

        [Fact]
        public void SplitBuffer_And_ReadBytesFromStream()
        {
            var data = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();
            var blocks = FIUtility.SplitBuffer(data, 4);
            // Ten bytes in blocks of 4 give two full blocks and a last block of 2.
            Assert.Equal(new[] { 4, 4, 2 }, blocks.Select(x => x.Length));
            Assert.Equal(data, blocks.SelectMany(x => x));

            var ms = new MemoryStream(data) { Position = 3 };   // reads from the current position
            Assert.Equal(data.Skip(3), FIUtility.ReadBytesFromStream(ms));
        }

        class Row { public string Name; int Age { get; set; } object Self => this; public Row(string n, int a) { Name = n; Age = a; } }

        [Fact]
        public void BubbleSort_ByValue_AndByMemberName()
        {
            var ints = new List<int> { 3, 1, 2 };
            FIUtility.BubbleSort(ints, false);
            Assert.Equal(new[] { 3, 2, 1 }, ints);
            var arr = new[] { "b", "c", "a" };
            FIUtility.BubbleSort(arr, true);
            Assert.Equal(new[] { "a", "b", "c" }, arr);

            var rows = new List<Row> { new Row("x", 30), new Row(null, 10), new Row("a", 20) };
            // Sorts ascending by the private Age property, 10, 20, 30, which puts the null-named
            // row first. True means ascending, as the int case with false gives 3, 2, 1.
            FIUtility.BubbleSort(rows, "AGE", true);            // non-public property, name in other case
            Assert.Equal(new[] { null, "a", "x" }, rows.Select(r => r.Name));
            var byName = rows.ToArray();
            FIUtility.BubbleSort(byName, "name", false);         // field, descending; null is smallest
            Assert.Equal(new[] { "x", "a", null }, byName.Select(r => r.Name));
            // Self returns the row itself, which is not comparable, so sorting by it throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => FIUtility.BubbleSort(new List<Row> { new Row("a", 1), new Row("b", 2) }, "Self", true));
        }

        [Fact]
        public void ExtractBinaryTextResource_CombinURL_ChageDateTime()
        {
            var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms, Encoding.UTF8))
            {
                // The layout is an int count followed by that many key and value strings, each
                // length-prefixed by BinaryWriter. Key a appears twice.
                bw.Write(3);
                bw.Write("a"); bw.Write("1");
                bw.Write("b"); bw.Write("2");
                bw.Write("a"); bw.Write("3");
            }
            var dic = new Dictionary<string, string> { { "z", "old" } };
            FIUtility.ExtractBinaryTextResource(ms.ToArray(), dic);
            Assert.Equal("3", dic["a"]);     // last one wins
            Assert.Equal("2", dic["b"]);
            Assert.Equal("old", dic["z"]);   // existing entries kept

            Assert.Equal("http://h/a/b", FIUtility.CombinURL("http://h/a", "b"));
            Assert.Equal("http://h/a/b", FIUtility.CombinURL("http://h/a/", "b"));

            var dt = new DateTime(2020, 5, 6, 7, 8, 9, 10);
            Assert.Equal(new DateTime(2020, 5, 6, 23, 0, 1, 2), FIUtility.ChageTime(dt, 23, 0, 1, 2));
            Assert.Equal(new DateTime(2021, 1, 2, 7, 8, 9, 10), FIUtility.ChageDate(dt, 2021, 1, 2));
            // ChageTime and ChageDate replace only their own parts of the value. Hour 24 and 31
            // February are out of range and throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => FIUtility.ChageTime(dt, 24, 0, 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => FIUtility.ChageDate(dt, 2021, 2, 31));
        }
    }
}
