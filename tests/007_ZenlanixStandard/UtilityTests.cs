/*
 * Checks ScheduleItem's due-time rules against the current clock. It also covers DataHelper's
 * null-defaulting readers and retry wrappers, FIUtility's hex, block, shift, search and sort
 * helpers, ObjectComparer and ArrayBlock. The remaining tests cover PhoneNumber parsing,
 * DateTimeUtility time-zone work, JsonHelper's lenient lookups and Haversine geometry. FlakyDb is
 * a minimal FIDbAccess whose calls fail a set number of times, so retry counts can be observed.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.Json;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Standard.Data;

namespace Tests.ZenlanixStandard;

public class UtilityTests
{
    /// <summary>
    /// The nested initializer sets members on the Daily object the ScheduleItem already holds, so
    /// the constructor must create it.
    /// </summary>
    static ScheduleItem Repeating(int minutes)
    {
        // Equal start and end wrap round the clock: the whole day is in the window.
        return new ScheduleItem { Daily = { OcurrsOnce = false, OcurrsInterval = minutes, StartingAt = DateTime.Today, EndingAt = DateTime.Today } };
    }

    [Fact]
    public void Schedule_RepeatingRunIsDueOnceTheIntervalHasPassed()
    {
        var s = Repeating(60);
        // DateTime.MinValue as the last run time means the item never ran, so it is due at once.
        Assert.True(s.TimeToExecute(DateTime.MinValue));
        Assert.True(s.TimeToExecute(DateTime.Now.AddMinutes(-61)));
        // Thirty minutes is short of the 60-minute interval, while 61 minutes above is past it.
        Assert.False(s.TimeToExecute(DateTime.Now.AddMinutes(-30)));

        // Outside the window nothing is due, whether or not it wraps past midnight.
        s.Daily.StartingAt = DateTime.Now.AddHours(1);
        s.Daily.EndingAt = DateTime.Now.AddHours(2);
        // The window opens an hour from now, so even a never-run item is not due.
        Assert.False(s.TimeToExecute(DateTime.MinValue));
    }

    [Fact]
    public void Schedule_SingleRunIsDueInTheMinuteAfterItsTime()
    {
        var s = new ScheduleItem { Daily = { OcurrsOnce = true, OcurrsOnceAt = DateTime.Now } };
        // A last run yesterday is before today's single time, so the item is due.
        Assert.True(s.TimeToExecute(DateTime.Today.AddDays(-1)));
        // A last run one second after the time means today's run has happened.
        Assert.False(s.TimeToExecute(DateTime.Now.AddSeconds(1)));
        s.Daily.OcurrsOnceAt = DateTime.Now.AddMinutes(-5);
        // Five minutes late is outside the minute after the time, so nothing is due even without a
        // prior run.
        Assert.False(s.TimeToExecute(DateTime.MinValue));
    }

    [Fact]
    public void Schedule_DateRangeWeekdayAndDayOfMonthRules()
    {
        var s = Repeating(1);
        s.StartDate = DateTime.Today.AddDays(1);
        // A StartDate of tomorrow rules today out, and so does an EndDate of yesterday below. The
        // line after shows both bounds include today.
        Assert.False(s.TimeToExecute(DateTime.MinValue));
        s.StartDate = DateTime.Today;
        s.EndDate = DateTime.Today.AddDays(-1);
        Assert.False(s.TimeToExecute(DateTime.MinValue));
        s.EndDate = DateTime.Today;
        Assert.True(s.TimeToExecute(DateTime.MinValue));

        s.Frequency = ScheduleFrequencies.Weekly;
        s.Sunday = false;
        // With Sunday cleared, the test expects today's weekday flag to be unset.
        Assert.False(s.TimeToExecute(DateTime.MinValue));
        // Sets the public field named like today's DayOfWeek value, so the test passes on any day.
        typeof(ScheduleItem).GetField(DateTime.Today.DayOfWeek.ToString()).SetValue(s, true);
        Assert.True(s.TimeToExecute(DateTime.MinValue));

        s.Frequency = ScheduleFrequencies.Monthly;
        s.DayOfMonth = DateTime.Today.Day;
        Assert.True(s.TimeToExecute(DateTime.MinValue));
        // Gives a day in 1..28 that is never today. For example, day 28 maps to 1 and day 31 maps
        // to 4.
        s.DayOfMonth = DateTime.Today.Day % 28 + 1;
        Assert.False(s.TimeToExecute(DateTime.MinValue));
        // A day past the month's end falls on its last day.
        s.DayOfMonth = 40;
        // Day 40 is due only on the last day of the month, which is when tomorrow is day 1.
        Assert.Equal(DateTime.Today.AddDays(1).Day == 1, s.TimeToExecute(DateTime.MinValue));
    }

    /// <summary>
    /// Counts ExecSQL calls and throws on the first Failures of them. GetRC1BySQL goes through
    /// ExecSQL and returns its first value, so both retry wrappers see the same pattern.
    /// Reader-based reads throw NotSupportedException.
    /// </summary>
    class FlakyDb : global::Zenlanix.Data.FIDbAccess
    {
        public int Failures, Calls;
        public FlakyDb() : base("none") { }
        public override void TestConnection() { }
        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values) => throw new NotSupportedException();
        /// <summary>
        /// The post-increment means that with Failures = 2, calls 0 and 1 throw and call 2
        /// succeeds.
        /// </summary>
        public override void ExecSQL(string sql, params object[] values) { if (Calls++ < Failures) throw new InvalidOperationException("down"); }
        public override object GetRC1BySQL(string sql, params object[] values) { ExecSQL(sql); return values[0]; }
        protected override IDataReader GetReaderBySQL(string sql, params object[] values) => throw new NotSupportedException();
        public override void BulkCopy(IDataReader reader, string desttablename) { }
        public override void BulkCopy(DataTable srctable, string desttablename) { }
    }

    [Fact]
    public void DataHelper_ReadsFieldsAndReaderColumnsWithDefaultsForNull()
    {
        // DBNull and null give the supplied default or null, and the string "12" is converted to
        // 12.
        Assert.Equal(new object[] { 7, 12, "d", null, null }, new object[] { DataHelper.GetFieldInt(DBNull.Value, 7),
            DataHelper.GetFieldInt("12", 0), DataHelper.GetFieldString(null, "d"), DataHelper.GetNullableDateTime(DBNull.Value), DataHelper.GetFieldBytes(null) });
        // A value that is not a byte array throws instead of defaulting.
        Assert.Throws<InvalidCastException>(() => DataHelper.GetFieldBytes("x"));

        var when = new DateTime(2021, 5, 6, 7, 8, 9);
        var t = new DataTable();
        t.Columns.Add("s"); t.Columns.Add("i", typeof(int)); t.Columns.Add("m", typeof(decimal));
        t.Columns.Add("t", typeof(DateTime)); t.Columns.Add("b", typeof(byte[]));
        t.Rows.Add("xAby", 3, 2.25m, when, new byte[] { 1, 2, 3 });
        // The all-DBNull second row is used for the default checks below.
        t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
        using (var r = t.CreateDataReader())
        {
            r.Read();
            // Integer column "i" is widened to 3L by GetInt64 and to 3.0 by GetDouble.
            Assert.Equal(new object[] { "xAby", 3L, 3.0, 2.25m, when }, new object[] { DataHelper.GetString(r, "s"),
                DataHelper.GetInt64(r, "i"), DataHelper.GetDouble(r, "i"), DataHelper.GetDecimal(r, "m"), DataHelper.GetDateTime(r, "t") });
            Assert.Equal(new byte[] { 1, 2, 3 }, DataHelper.GetBytes(r, "b"));
            // Columns 1 and 0 hold 3 and "xAby", so "AB" is found only when column 0 is among the
            // listed columns.
            Assert.Equal(new[] { true, false }, new[] { DataHelper.FieldLike(r, new[] { 1, 0 }, "AB"), DataHelper.FieldLike(r, new[] { 1 }, "AB") });
            r.Read();
            // On DBNull, strings give null or the given default, numbers give zero, DateTime gives
            // null or the given default, and bytes give null.
            Assert.Equal(new object[] { null, "dflt", 0, 0m, null, when, null }, new object[] { DataHelper.GetString(r, 0),
                DataHelper.GetString(r, 0, "dflt"), DataHelper.GetInt32(r, 1), DataHelper.GetDecimal(r, 2), DataHelper.GetDateTime(r, 3),
                DataHelper.GetDateTime(r, 3, when), DataHelper.GetBytes(r, 4) });
        }
    }

    [Fact]
    public void DataHelper_RetriesUpToTheGivenNumberOfAttempts()
    {
        var db = new FlakyDb { Failures = 2 };
        // Two failures and three attempts mean the third call returns "v". The 45-second timeout
        // is copied onto the connection's CommandTimeout.
        Assert.Equal("v", DataHelper.GetRC1(db, 45, 3, "select", "v"));
        Assert.Equal((3, 45), (db.Calls, db.CommandTimeout));

        db = new FlakyDb { Failures = 2 };
        // Both allowed attempts fail, and the last exception reaches the caller.
        Assert.Throws<InvalidOperationException>(() => DataHelper.ExecSQL(db, 10, 2, "update"));
        Assert.Equal(2, db.Calls);
        db = new FlakyDb { Failures = 1 };
        // Even zero attempts makes one call.
        Assert.Throws<InvalidOperationException>(() => DataHelper.ExecSQL(db, 10, 0, "update"));
        Assert.Equal(1, db.Calls);
    }

    [Fact]
    public void FIUtility_BytesHexShiftsAndSearch()
    {
        Assert.Equal("000AFF", FIUtility.ToHex(new byte[] { 0, 10, 255 }));
        Assert.Equal(new byte[] { 0, 10, 255 }, FIUtility.HexStrToBytes("000aff"));
        // Input of odd length cannot form whole bytes and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => FIUtility.HexStrToBytes("ABC"));

        var buf = new byte[20];
        int off = 2;
        FIUtility.BlockCopy(new byte[] { 7, 8, 9 }, buf, ref off);
        FIUtility.BlockCopy(new byte[0], buf, ref off);
        // Each BlockCopy writes a 4-byte length and then the data: 2 + 4 + 3 + 4 + 0 = 13.
        Assert.Equal(13, off);
        off = 2;
        Assert.Equal(new byte[] { 7, 8, 9 }, FIUtility.BlockRead(buf, ref off));
        // Each BlockRead consumes a length prefix and its bytes, so the second read yields the
        // empty block.
        Assert.Empty(FIUtility.BlockRead(buf, ref off));

        Assert.False(FIUtility.IsEqual(null, null));
        // Ten bytes in chunks of four give 4, 4 and then the remaining 2.
        Assert.Equal(new[] { 4, 4, 2 }, FIUtility.SplitBuffer(new byte[10], 4).Select(b => b.Length));
        Assert.Equal(new DateTime(1970, 1, 2), FIUtility.FromUnixTime(86400));
        // ByteShift rotates: 0x81 rotated left by one is 0x03, and 0x01 rotated right by one is
        // 0x80. Rotating by eight returns the byte unchanged.
        Assert.Equal(new byte[] { 0x03, 0x80, 0x81 }, new[] { FIUtility.ByteShift(0x81, 1), FIUtility.ByteShift(0x01, -1), FIUtility.ByteShift(0x81, 8) });

        Assert.Equal(2, FIUtility.BinarySearch(new[] { 1, 3, 5, 7 }, 5));
        // A value that is missing from the sorted array gives -1.
        Assert.Equal(-1, FIUtility.BinarySearch(new[] { 1.0, 3.0 }, 2.0));
        Assert.True(FIUtility.ContainText("Fleet Asset", "ASSET"));
    }

    /// <summary>
    /// Name is a property and Rank is a field, so the comparer must resolve both kinds of member by
    /// name.
    /// </summary>
    public class Item { public string Name { get; set; } public int Rank; }

    [Fact]
    public void Sorting_ByNamedMemberPutsNullsFirst()
    {
        var items = new[] { new Item { Name = "b", Rank = 2 }, new Item { Name = null, Rank = 3 }, new Item { Name = "a", Rank = 1 } };
        var list = items.ToList();
        list.Sort(new ObjectComparer<Item>("Name", true));
        // Sorting ascending puts a null Name before any string.
        Assert.Equal(new[] { null, "a", "b" }, list.Select(i => i.Name));
        list.Sort(new ObjectComparer<Item>("Rank", false));
        Assert.Equal(new[] { 3, 2, 1 }, list.Select(i => i.Rank));
        // An unknown member name compares every pair as equal.
        Assert.Equal(0, new ObjectComparer<Item>("Missing", true).Compare(items[0], items[1]));

        // Sorts the array in place by Rank, ascending.
        FIUtility.BubbleSort(items, "Rank", true);
        Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.Rank));
    }

    [Fact]
    public void ArrayBlock_SplitsIntoFixedSizeBlocks()
    {
        var b = new ArrayBlock<int>(Enumerable.Range(0, 10).ToArray(), 4);
        // Ten items in blocks of four give three blocks, and the last holds the remaining two.
        Assert.Equal(3, b.Length);
        Assert.Equal(new[] { 4, 5, 6, 7 }, b.GetBlock(1));
        Assert.Equal(new[] { 8, 9 }, b.GetBlock(2));
        Assert.Throws<IndexOutOfRangeException>(() => b.GetBlock(3));
        // A block size of zero divides by zero in the constructor.
        Assert.Throws<DivideByZeroException>(() => new ArrayBlock<int>(new int[1], 0));
    }

    [Theory]
    [InlineData("(555) 123-4567", "15551234567", "555-123-4567", "555")]
    [InlineData("+44 20 7946 0000", "442079460000", "+44-207-946-0000", "")]
    [InlineData("1 264 555 1234", "12645551234", "+1264-555-123-4", "264")]
    [InlineData("0044 20 7946 0000", "442079460000", "+44-207-946-0000", "")]
    [InlineData("0123456", "123456", "123456", "")]
    [InlineData(" ", "", "", "")]
    public void PhoneNumber_PreparesAndFormats(string input, string digits, string formatted, string usArea)
    {
        // Only digits remain. A ten-digit US number gains a leading 1, and the "0123456" row shows
        // a leading 0 is dropped.
        Assert.Equal(digits, PhoneNumber.PreparePhonenumber(input));
        Assert.Equal(formatted, PhoneNumber.FormatPhoneNumber(input));
        Assert.Equal(usArea, PhoneNumber.GetUSAreaNumber(input));
    }

    [Fact]
    public void PhoneNumber_IsEmailAddress() =>
        Assert.Equal(new[] { true, false, false, false }, new[] { "a@b", "@b", "a@", "ab" }.Select(PhoneNumber.IsEmailAddress));

    [Fact]
    public void DateTimeUtility_ConvertsBetweenZonesAndLongitudes()
    {
        var utc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        Assert.Equal(new DateTime(2024, 7, 1, 20, 0, 0), DateTimeUtility.ConvertTimeFromUtc(utc, "Asia/Shanghai"));
        Assert.Equal(new DateTime(2024, 7, 1, 8, 0, 0), DateTimeUtility.ConvertTimeFromUtc(utc, "America/New_York"));
        // New York is on daylight time (UTC−4) in July, so 08:00 local is 12:00 UTC.
        Assert.Equal(utc, DateTimeUtility.ConvertTimeToUtc(new DateTime(2024, 7, 1, 8, 0, 0, DateTimeKind.Local), "America/New_York"));
        Assert.Throws<TimeZoneNotFoundException>(() => DateTimeUtility.ConvertTimeFromUtc(utc, "Nowhere/Land"));
        Assert.True(Math.Abs((DateTimeUtility.Now("UTC") - DateTime.UtcNow).TotalSeconds) < 5);

        Assert.Equal(new[] { 8, -5, 0, -7, 12 },
            new[] { 116.4, -74.0, 7.4, -97.5, 179.0 }.Select(DateTimeUtility.CaculateTimeZone));
    }

    [Fact]
    public void JsonHelper_ReadsPropertiesLeniently()
    {
        using (var doc = JsonDocument.Parse("{\"A\":\"5\",\"flag\":1,\"when\":\"2024-01-02T03:04:05Z\",\"n\":null,\"o\":{\"y\":7}}"))
        {
            var root = doc.RootElement;
            // The flag true makes the name match case-insensitively, so "a" finds "A", and the
            // string "5" is parsed to 5.
            Assert.Equal(5, JsonHelper.TryGetInt32(root, "a", true));
            Assert.True(JsonHelper.TryGetBoolean(root, "flag", true, false));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), JsonHelper.TryGetDateTime(root, "when", true));
            Assert.True(JsonHelper.IsNull(JsonHelper.TryGetProperty(root, "n")));
            // Follows the path "O" then "y", and "O" matches "o" because of the case flag.
            Assert.Equal(7, JsonHelper.TryGetInt32(JsonHelper.TryGetProperty(root, new[] { "O", "y" }, true).Value));
        }
        // A failed parse gives null from TryParseInteger and 0 from ParseInteger, and "y" does not
        // count as true.
        Assert.Equal(new object[] { null, 0, false }, new object[] { JsonHelper.TryParseInteger("x"), JsonHelper.ParseInteger("x"), JsonHelper.IsTrue("y") });
    }

    [Fact]
    public void Haversine_DistancesCirclesAndPolygons()
    {
        // One degree of latitude is about 111.2 km.
        Assert.Equal(111.2, Haversine.GetDistanceKilometers(10, 20, 11, 20), 1);
        Assert.True(Haversine.IsInCircle(10.0005, 20, 10, 20, 100));
        // The radius is in metres: 0.0005° is about 56 m, which is inside 100, and 0.01° is about
        // 1.1 km, which is outside.
        Assert.False(Haversine.IsInCircle(10.01, 20, 10, 20, 100));

        // The empty item between ";;" is skipped, leaving the four corners.
        var square = Position.ExtractPositions("0,0;0,10;;10,10;10,0");
        Assert.True(Haversine.IsInSide(new Position(5, 5), square));
        Assert.False(Haversine.IsInSide(new Position(5, 11), square));
        // With three corners, (1,1) lies on the edge joining the first and third, and the test
        // expects it not to count as inside.
        Assert.False(Haversine.IsInSide(new Position(1, 1), square.Take(3).ToArray()));
    }
}
