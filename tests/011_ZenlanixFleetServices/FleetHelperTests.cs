/*
 * Tests helpers from Zenlanix.Fleet.Services: cutting byte arrays into fixed-size blocks, reading
 * file extensions and image types, joining and parsing strings, turning GeoAddress and
 * DataItemBase records into text and back, the private time zone table, and the site's country and
 * language lists. Each test builds its own input and checks only the returned values, so the tests
 * share no state. Bytes is the common data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using Zenlanix.Fleet.Services;

namespace Tests.ZenlanixFleetServices
{
    // 011's file blocks, string helpers, geo addresses and text records.
    public class FleetHelperTests
    {
        /// <summary>
        /// Gives 1, 2, ..., n (cast to byte), so Bytes(3) is {1,2,3}; distinct values let the
        /// concatenation checks catch blocks returned out of order.
        /// </summary>
        static byte[] Bytes(int n) => Enumerable.Range(1, n).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Ten bytes at size 4 give three blocks of 4, 4 and 2; an empty array gives no blocks at
        /// all.
        /// </summary>
        [Theory]
        [InlineData(10, 4, new[] { 4, 4, 2 })]
        [InlineData(8, 4, new[] { 4, 4 })]
        [InlineData(3, 4, new[] { 3 })]
        [InlineData(0, 4, new int[0])]
        public void FileBlockSplitsDataIntoBlocksWithAShorterLastOne(int length, int size, int[] sizes)
        {
            var data = Bytes(length);
            var fb = new FileBlock(size, data);
            Assert.Equal(sizes.Length, fb.TotalBlocks);
            // Blocks are fetched by index from 0 to TotalBlocks-1, and joining them must rebuild
            // the data exactly.
            var blocks = Enumerable.Range(0, fb.TotalBlocks).Select(fb.GetBlockData).ToList();
            Assert.Equal(sizes, blocks.Select(b => b.Length));
            Assert.Equal(data, blocks.SelectMany(b => b));
            // Data that fits in one block must come back as the same array instance, not a copy.
            if (sizes.Length == 1)
                Assert.Same(data, blocks[0]);
        }

        [Fact]
        public void FileBlockOfSizeZeroThrows()
        {
            // The constructor itself is expected to throw DivideByZeroException for a block size
            // of zero.
            Assert.Throws<DivideByZeroException>(() => new FileBlock(0, Bytes(3)));
        }

        [Fact]
        public void SplitFileBlocksAppendsBlocksWithoutATrailingEmptyOne()
        {
            // The list already holds one block, which shows that SplitFileBlocks appends: after 10
            // bytes at size 4 the lengths are 1, 4, 4, 2.
            var blocks = new List<byte[]> { new byte[] { 0 } };
            AttachmentProvider.SplitFileBlocks(Bytes(10), 4, blocks);
            Assert.Equal(new[] { 1, 4, 4, 2 }, blocks.Select(b => b.Length));
            Assert.Equal(Bytes(10), blocks.Skip(1).SelectMany(b => b));

            blocks.Clear();
            // An exact multiple (8 at size 4) gives two full blocks and no empty third one.
            AttachmentProvider.SplitFileBlocks(Bytes(8), 4, blocks);
            Assert.Equal(new[] { 4, 4 }, blocks.Select(b => b.Length));

            var small = Bytes(4);
            blocks.Clear();
            // Data no longer than the block size is added as the same array instance.
            AttachmentProvider.SplitFileBlocks(small, 4, blocks);
            Assert.Same(small, Assert.Single(blocks));
        }

        /// <summary>
        /// The extension keeps its dot and its case; a blank or null name falls back to ".jpg", and
        /// a name without a usable extension comes back whole.
        /// </summary>
        [Theory]
        [InlineData("photo.JPG", ".JPG")]
        [InlineData("a.b.png", ".png")]
        [InlineData(" ", ".jpg")]
        [InlineData(null, ".jpg")]
        [InlineData(".hidden", ".hidden")]
        [InlineData("file.", "file.")]
        [InlineData("README", "README")]
        public void FileExtensionIsTakenAfterTheLastDot(string name, string ext)
        {
            Assert.Equal(ext, AttachmentProvider.GetFileExtention(name));
        }

        /// <summary>
        /// The leading dot is required, and case is ignored (".PNG" counts as an image).
        /// </summary>
        [Theory]
        [InlineData(".PNG", true)]
        [InlineData(".jfif", true)]
        [InlineData("png", false)]
        [InlineData(".pdf", false)]
        [InlineData(null, false)]
        public void ImagesAreKnownByExtension(string ext, bool image)
        {
            Assert.Equal(image, PublicUtilites.IsImage(ext));
        }

        [Fact]
        public void StringJoinSeparatesValuesAndKeepsEmptyFieldsForNulls()
        {
            // Values are appended after the builder's existing text; null and "" each add an empty
            // field, and 3 is written as its text, giving "a||3|".
            var sb = new StringBuilder("x:");
            StringHelper.StringJoin(sb, '|', "a", null, 3, "");
            Assert.Equal("x:a||3|", sb.ToString());
            // An empty value list and a null array both leave the builder unchanged.
            StringHelper.StringJoin(sb, '|');
            StringHelper.StringJoin(sb, '|', null);
            Assert.Equal("x:a||3|", sb.ToString());
        }

        /// <summary>
        /// 2147483648 fits Int64 but not Int32, 9223372036854775808 overflows Int64 but still
        /// parses as a double, and malformed or blank text gives null for all three.
        /// </summary>
        [Theory]
        [InlineData("42", 42L, 42, 42d)]
        [InlineData("2147483648", 2147483648L, null, 2147483648d)]
        [InlineData("9223372036854775808", null, null, 9223372036854775808d)]
        [InlineData("4x", null, null, null)]
        [InlineData(" ", null, null, null)]
        public void StringHelperParsesNumbersOrGivesNull(string s, long? l, int? i, double? d)
        {
            Assert.Equal(l, StringHelper.ParseInt64(s));
            Assert.Equal(i, StringHelper.ParseInt32(s));
            Assert.Equal(d, StringHelper.ParseDouble(s));
        }

        [Fact]
        public void GeoAddressRoundTripsItsThirteenFields()
        {
            var g = new GeoAddress
            {
                Source = "esri", Latitude = 45.5017, Longitude = -73.5673, Address = "1 Main St", LongLabel = "1 Main St, Montreal",
                ShortLabel = "1 Main", City = "Montreal", Region = "Quebec", RegionCode = "QC", Postal = "H2X", CountryCode = "CA",
                CountryName = "Canada", PlaceName = "Home",
            };
            // The fields are joined by 'ª' with latitude and longitude first and Source last,
            // which is not the order they are set in.
            string text = g.ToString();
            Assert.StartsWith("45.5017ª-73.5673ª1 Main St", text);
            Assert.EndsWith("ªHomeªesri", text);

            var back = new GeoAddress();
            back.LoadText(text);
            Assert.Equal(
                new object[] { g.Source, g.Latitude, g.Longitude, g.Address, g.LongLabel, g.ShortLabel, g.City, g.Region, g.RegionCode, g.Postal, g.CountryCode, g.CountryName, g.PlaceName },
                new object[] { back.Source, back.Latitude, back.Longitude, back.Address, back.LongLabel, back.ShortLabel, back.City, back.Region, back.RegionCode, back.Postal, back.CountryCode, back.CountryName, back.PlaceName });
            // Text with only three fields is expected to throw IndexOutOfRangeException rather
            // than load part of a record.
            Assert.Throws<IndexOutOfRangeException>(() => new GeoAddress().LoadText("1ª2ª3"));
        }

        /// <summary>
        /// A minimal record that stores its text as Base64, so text containing CR/LF still stays on
        /// one line.
        /// </summary>
        class Line : DataItemBase
        {
            public string Text;
            public override string ConvertToString() => ToBase64String(Text);
            public override void LoadFromString(string s) => Text = FromBase64String(s);
        }

        [Fact]
        public void DataItemsRoundTripOneLineEach()
        {
            var items = new[] { new Line { Text = "first\r\nline" }, new Line { Text = "été" } };
            var ls = new List<Line> { new Line { Text = "kept" } };
            // LoadItems appends ("kept" stays first), and the trailing blank lines add no items;
            // "été" checks that non-ASCII text survives the round trip.
            DataItemBase.LoadItems(DataItemBase.ToString(items) + "\r\n  \r\n", ls);
            Assert.Equal(new[] { "kept", "first\r\nline", "été" }, ls.Select(l => l.Text));

            DataItemBase.LoadItems(" ", ls);
            Assert.Equal(3, ls.Count);
            // Whitespace is returned as it is rather than encoded, and text that is not Base64
            // throws FormatException.
            Assert.Equal(" ", DataItemBase.ToBase64String(" "));
            Assert.Throws<FormatException>(() => DataItemBase.FromBase64String("not base64!"));
            Assert.Equal("root", new Line().ToXml().DocumentElement.Name);
        }

        [Fact]
        public void TimeZoneMappingKeepsEachWindowsZonesDaylightSaving()
        {
            // TimeZones is a private static array of comma-separated rows keyed by their first
            // column; columns 1 and 2 are passed to FindSystemTimeZoneById.
            var rows = ((string[])typeof(TimeZoneMapping).GetField("TimeZones", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null)).Select(r => r.Split(',')).ToDictionary(r => r[0]);
            // Windows zone -> UTC offset in hours in January and in July
            var expected = new (string Zone, double Jan, double Jul)[] {
                ("Pacific Standard Time", -8, -7), ("UTC-08", -8, -8), ("UTC-09", -9, -9), ("GMT Standard Time", 0, 1), ("UTC+12", 12, 12) };
            // Both mapped ids must match the Windows zone in January and in July; for example,
            // "Pacific Standard Time" expects -8 then -7, so a mapping to a fixed -8 zone fails in
            // July.
            foreach (var e in expected)
                for (int c = 1; c <= 2; c++)
                {
                    var tz = TimeZoneInfo.FindSystemTimeZoneById(rows[e.Zone][c]);
                    // The zone and column go into the compared tuple so that a failure names the
                    // row at fault.
                    Assert.Equal((e.Zone, c, e.Jan, e.Jul), (e.Zone, c, tz.GetUtcOffset(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc)).TotalHours,
                        tz.GetUtcOffset(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)).TotalHours));
                }
        }

        [Fact]
        public void SiteListsOfCountriesAndLanguagesLoad()
        {
            // Both the six countries and their order are checked.
            Assert.Equal(new[] { "US", "CA", "BZ", "AU", "FR", "GB" }, CountryAndRegionCode.CountryAndRegions.Select(r => r.TwoLetterISORegionName));
            Assert.Equal("English", CountryAndRegionCode.SupportedLanguages.First(l => l.Key == "en").Value);
        }
    }
}
