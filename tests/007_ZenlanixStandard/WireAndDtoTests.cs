/*
 * Exercises the 007 wire classes NetRequest and NetResponse together with the DTO, TextableDTO and
 * XmlDTO base classes. The static constructor registers ValuesDto, its array type and two enums
 * with non-int underlying types before any test runs, whereas PointText is registered inside a
 * test so that the failure before registration and the success after it can both be seen. Wire
 * round trips go through Serialize and Deserialize, while DTO XML goes through ToString and
 * FromXmlString, partly under a comma-decimal culture. Other tests pin the key-value text format,
 * the element encodings of XmlDTO and how a MailMessage converts to and from XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Standard.Net;

namespace Tests.ZenlanixStandard;

// Writes each of its values through DTO.SerializeObject.
public class ValuesDto : DTO
{
    /// <summary>
    /// Values starts empty, so an unset instance writes no child elements.
    /// </summary>
    public object[] Values = new object[0];
    protected override void OnXmlSerialize(XElement node)
    {
        // Each value is written as element "v" plus its index, through the base class's typed
        // serializer.
        for (int i = 0; i < Values.Length; i++)
            SerializeObject(node, "v" + i, Values[i]);
    }
    protected override void OnXmlDeserialize(XElement node)
    {
        // Reading takes every element whose name starts with "v" in document order, so order in
        // the document decides position, not the number in the name; the type that
        // DeserializeObject reports is discarded.
        Values = node.Elements().Where(e => e.Name.LocalName.StartsWith("v"))
            .Select(e => DeserializeObject(e, out _)).ToArray();
    }
}

/// <summary>
/// UnregisteredDto and UnregisteredKind are never registered and serve as the refused cases;
/// ByteKind and LongKind test enums with byte and long underlying types.
/// </summary>
public class UnregisteredDto : DTO { }
public enum UnregisteredKind { A, B }
public enum ByteKind : byte { A, B }
public enum LongKind : long { A, B }

// A textable object only the known-types registry can find (it lives outside 007).
public class PointText : TextableDTO
{
    /// <summary>
    /// Y is nullable so that a null can be carried through the text form.
    /// </summary>
    public double X; public int? Y;
    public override void LoadText(string txt)
    {
        // The text must split into at least two parts; fewer parts throw an
        // IndexOutOfRangeException.
        var s = txt.Split(COMMA);
        X = ParseDouble(s[0]);
        Y = ParseNullableInt32(s[1]);
    }
    public override void ToString(StringBuilder sb)
    {
        Append(sb, X);
        // The separator is written before Y, so LoadText finds two parts even when Y is null.
        Append(sb, COMMA, Y);
    }
}

public class WireAndDtoTests
{
    /// <summary>
    /// Array types are registered alongside their element types, and this runs once before the
    /// first test in the class uses either of them.
    /// </summary>
    static WireAndDtoTests() => DTO.RegisterKnownTypes(new[] { typeof(ValuesDto), typeof(ValuesDto[]), typeof(ByteKind), typeof(LongKind) });

    /// <summary>
    /// Every value travels as the Result of a NetResponse that is serialized and read into a new
    /// instance.
    /// </summary>
    static NetResponse RoundTrip(object result)
    {
        var r = new NetResponse { Result = result };
        var back = new NetResponse();
        back.Deserialize(r.Serialize());
        return back;
    }

    [Fact]
    public void NetObject_TypesOutside007_NeedTheKnownTypesRegistry()
    {
        var p = new PointText { X = 1.5, Y = null };
        // Before registration, PointText is refused with an "Invalid data type" message.
        var ex = Assert.Throws<Exception>(() => RoundTrip(p));
        Assert.Contains("Invalid data type", ex.Message);

        // Registering through RemoteClientBase makes the type appear in NetObject.KnownTypes,
        // which is checked below.
        RemoteClientBase.RegisterKnownTypes(new[] { typeof(PointText), typeof(PointText[]) });
        var back = (PointText)RoundTrip(p).Result;
        Assert.Equal(1.5, back.X);
        Assert.Null(back.Y);
        Assert.Contains(typeof(PointText), NetObject.KnownTypes);

        // The null element checks that an array of a textable type keeps its holes.
        var arr = (PointText[])RoundTrip(new[] { new PointText { X = 2, Y = 3 }, null }).Result;
        Assert.Equal(3, arr[0].Y);
        Assert.Null(arr[1]);

        // An unregistered application enum is refused, while the framework enum DayOfWeek
        // round-trips without registration.
        Assert.Throws<Exception>(() => RoundTrip(UnregisteredKind.B));
        Assert.Equal(DayOfWeek.Monday, RoundTrip(DayOfWeek.Monday).Result);
    }

    [Fact]
    public void NetObject_CarriesDtosAndDtoArraysAsXml()
    {
        var dto = new ValuesDto { Values = new object[] { "a", 3 } };
        var back = (ValuesDto)RoundTrip(dto).Result;
        Assert.Equal(new object[] { "a", 3 }, back.Values);

        // A null hole ahead of the real element checks that positions in the array are kept.
        var arr = (ValuesDto[])RoundTrip(new[] { null, dto }).Result;
        Assert.Null(arr[0]);
        Assert.Equal(new object[] { "a", 3 }, arr[1].Values);
    }

    [Fact]
    public void NetRequest_ArraysOfOnlyNullsKeepTheParametersAfterThem()
    {
        // Arrays that hold only nulls must keep their length and element type, and "after" proves
        // the reader consumed exactly their bytes.
        var req = new NetRequest { ServiceClassName = "S", MethodName = "M",
            Parameters = new object[] { new TextableDTO[] { null, null }, new DTO[] { null, null }, "after" } };
        var back = new NetRequest();
        back.Deserialize(req.Serialize());
        Assert.Equal(new TextableDTO[] { null, null }, back.Parameters[0]);
        Assert.Equal(new DTO[] { null, null }, back.Parameters[1]);
        Assert.Equal("after", back.Parameters[2]);
    }

    [Fact]
    public void NetRequest_EnumsOfAnyWidthAndUnhandledTypesKeepTheParametersAfterThem()
    {
        var req = new NetRequest { ServiceClassName = "S", MethodName = "M",
            Parameters = new object[] { ByteKind.B, LongKind.B, 1.5f, 'c', "after" } };
        var back = new NetRequest();
        back.Deserialize(req.Serialize());
        // Both enums keep their types; float and char have no handler and come back as the strings
        // "1.5" and "c", and the reader still reaches "after".
        Assert.Equal(new object[] { ByteKind.B, LongKind.B, "1.5", "c", "after" }, back.Parameters);
    }

    [Fact]
    public void NetRequest_KeepsNullParametersAndNullHeaderValues()
    {
        // A null LanguageId comes back as "en-us".
        var req = new NetRequest { ServiceClassName = "S", MethodName = "M", Parameters = null, LanguageId = null };
        req.AdditionalProperty["Token"] = null;
        var back = new NetRequest();
        back.Deserialize(req.Serialize());
        Assert.Null(back.Parameters);
        Assert.Equal("en-us", back.LanguageId);
        // A header with a null value keeps its key, and looking it up as "token" shows that the
        // lookup ignores case.
        Assert.True(back.AdditionalProperty.ContainsKey("token"));
        Assert.Null(back.AdditionalProperty["Token"]);

        // A zero-length parameter list must come back as empty, not as null.
        req.Parameters = new object[0];
        back = new NetRequest();
        back.Deserialize(req.Serialize());
        Assert.Empty(back.Parameters);
    }

    [Fact]
    public void DTO_XmlRoundTrip_KeepsEveryValueKind()
    {
        // The 678 milliseconds check precision below one second in DTO XML.
        var when = new DateTime(2024, 1, 2, 3, 4, 5, 678);
        var inner = new ValuesDto { Values = new object[] { 9L } };
        var dto = new ValuesDto
        {
            Values = new object[] { "s", (byte)7, (short)-3, 42, 5L, 6u, 2.5, 1.25m, when, true, null,
                new byte[0], new byte[] { 1, 2 }, new[] { "x", null }, new[] { 1, -2 }, new[] { true, false },
                new[] { when }, inner, new[] { inner, null } }
        };
        var back = new ValuesDto();
        back.FromXmlString(dto.ToString());
        var v = back.Values;

        // The first 17 values are compared directly; the null item of the string array comes back
        // as "".
        Assert.Equal(new object[] { "s", (byte)7, (short)-3, 42, 5L, 6u, 2.5, 1.25m, when, true, null, new byte[0],
            new byte[] { 1, 2 }, new[] { "x", "" }, new[] { 1, -2 }, new[] { true, false }, new[] { when } }, v.Take(17).ToArray());
        // Nested ValuesDto instances are compared through their Values, both singly and inside an
        // array with a null hole.
        Assert.Equal(new object[] { 9L }, ((ValuesDto)v[17]).Values);
        var arr = (ValuesDto[])v[18];
        Assert.Equal(new object[] { 9L }, arr[0].Values);
        Assert.Null(arr[1]);
    }

    [Fact]
    public void DTO_ToStringBuilderAndCommaCultureArrays_ReadBack()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var sb = new StringBuilder();
            // This uses the ToString(StringBuilder) overload; new[] { 1.5, 2 } is a double[], and
            // both arrays must read back under the comma culture.
            new ValuesDto { Values = new object[] { new[] { 1.5, 2 }, new[] { 0.25m } } }.ToString(sb);
            var back = new ValuesDto();
            back.FromXmlString(sb.ToString());
            Assert.Equal(new object[] { new[] { 1.5, 2 }, new[] { 0.25m } }, back.Values);
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void DTO_UnregisteredNestedType_FailsToLoad()
    {
        var dto = new ValuesDto { Values = new object[] { new UnregisteredDto() } };
        // The nested unregistered type is written without complaint, but reading it fails with a
        // message naming its full type name.
        var ex = Assert.Throws<Exception>(() => new ValuesDto().FromXmlString(dto.ToString()));
        Assert.Contains(typeof(UnregisteredDto).FullName, ex.Message);
    }

    [Fact]
    public void TextableDTO_KeyValuesAndParsers()
    {
        var kv = new IntKeyValue { Key = 12, Value = "v", Tag = null };
        // Key, Value and Tag are each followed by the same separator character, and a null Tag is
        // written as nothing.
        Assert.Equal("12\u00AAv\u00AA", kv.ToString());
        var back = new IntKeyValue();
        back.LoadText(kv.ToString());
        // The empty Tag reads back as "", not as null.
        Assert.Equal(new object[] { 12, "v", "" }, new object[] { back.Key, back.Value, back.Tag });

        var list = new List<IntKeyValue> { kv, new IntKeyValue { Key = 3 } };
        // Sorting orders by Key, so 3 comes before 12.
        list.Sort();
        Assert.Equal(3, list[0].Key);
        // Text without a separator has no second part, so LoadText throws an
        // IndexOutOfRangeException.
        Assert.Throws<IndexOutOfRangeException>(() => new StringKeyValue().LoadText("onlykey"));

        // The comma in "1,234.5" is read as a group separator; text that is not a number gives
        // null instead of throwing.
        Assert.Equal(1234.5, TextableDTO.ParseNullableDouble("1,234.5"));
        Assert.Null(TextableDTO.ParseNullableDouble("abc"));
        // A plain number is read as ticks.
        Assert.Equal(new DateTime(5), TextableDTO.ParseDateTime("5"));
        Assert.Equal("dGV4dA==", TextableDTO.ToBase64String("text"));
        // A single space comes back unchanged.
        Assert.Equal(" ", TextableDTO.ToBase64String(" "));
    }

    [Fact]
    public void XmlDTO_ScheduleItem_RoundTripsThroughTextAndWire()
    {
        var s = new ScheduleItem
        {
            Frequency = ScheduleFrequencies.Weekly,
            Monday = true, Sunday = false, DayOfMonth = 31,
            StartDate = new DateTime(2024, 3, 1), EndDate = new DateTime(2025, 6, 30),
        };
        s.Daily.OcurrsOnce = false;
        s.Daily.OcurrsInterval = 15;
        s.Daily.StartingAt = new DateTime(2000, 1, 1, 8, 30, 0);
        s.Daily.EndingAt = new DateTime(2000, 1, 1, 17, 45, 10);

        // The text begins with Frequency and then the Daily block, in that element order.
        string text = s.ToString();
        Assert.StartsWith("<root><Frequency>Weekly</Frequency><Daily><OcurrsOnce>false</OcurrsOnce>", text);
        var back = (ScheduleItem)RoundTrip(s).Result;
        Assert.Equal(ScheduleFrequencies.Weekly, back.Frequency);
        Assert.Equal(new[] { true, false }, new[] { back.Monday, back.Sunday });
        Assert.Equal(31, back.DayOfMonth);
        Assert.Equal(new[] { s.StartDate, s.EndDate }, new[] { back.StartDate, back.EndDate });
        Assert.False(back.Daily.OcurrsOnce);
        Assert.Equal(15, back.Daily.OcurrsInterval);
        // Daily times keep their time of day, but StartingAt comes back on today's date rather
        // than the date set above.
        Assert.Equal(new TimeSpan(17, 45, 10), back.Daily.EndingAt.TimeOfDay);
        Assert.Equal(DateTime.Today, back.Daily.StartingAt.Date);
        // The description is built from the values read back: the weekly frequency, the Monday
        // flag and the 15-minute interval.
        Assert.Contains("Occurs every week on Monday every 15 minute(s)", back.Description);

        var doc = new XmlDocument();
        doc.LoadXml(text.Replace("Weekly", "Monthly"));
        // FillFromXml reloads an existing instance from an XmlDocument and replaces Frequency.
        back.FillFromXml(doc);
        Assert.Equal(ScheduleFrequencies.Monthly, back.Frequency);
        // The frequency name must match in case; "weekly" fails with an ArgumentException.
        Assert.Throws<ArgumentException>(() => new ScheduleItem().LoadText("<root><Frequency>weekly</Frequency></root>"));
    }

    [Fact]
    public void XmlDTO_AppendChild_WritesTicksFlagsAndBase64()
    {
        var doc = global::Zenlanix.XmlHelper.CreateXmlDocument();
        var root = doc.DocumentElement;
        XmlDTO.AppendChild(root, "i", 5);
        XmlDTO.AppendChild(root, "b", true);
        XmlDTO.AppendChild(root, "d", new DateTime(10));
        XmlDTO.AppendChild(root, "x", new byte[] { 1, 2, 3 });
        // An int is written as digits, a bool as 1, a DateTime as its ticks and a byte array as
        // Base64.
        Assert.Equal("<root><i>5</i><b>1</b><d>10</d><x>AQID</x></root>", root.OuterXml);
    }

    [Fact]
    public void MailMessageHelper_XmlRoundTrip()
    {
        // The blank recipient is skipped, which leaves two To addresses.
        var mail = MailMessageHelper.CreateMailMessage("Subj", "<b>hi</b>", true, "from@x.com",
            new[] { "a@x.com", " ", "b@x.com" },
            new[] { new KeyValuePair<string, byte[]>("r.txt", new byte[] { 1, 2, 3 }) },
            new[] { new KeyValuePair<string, byte[]>("img1", new byte[] { 9, 8 }) });
        mail.Priority = MailPriority.High;
        mail.CC.Add(new MailAddress("c@x.com", "Cee"));
        Assert.Equal(2, mail.To.Count);

        var doc = new XmlDocument();
        doc.LoadXml(MailMessageHelper.ToXml(mail).OuterXml);
        var back = MailMessageHelper.FromXml(doc);

        Assert.Equal(new object[] { "Subj", "<b>hi</b>", true, MailPriority.High },
            new object[] { back.Subject, back.Body, back.IsBodyHtml, back.Priority });
        Assert.Equal("from@x.com", back.From.Address);
        Assert.Equal(new[] { "a@x.com", "b@x.com" }, back.To.Select(a => a.Address));
        Assert.Equal("Cee", back.CC.Single().DisplayName);
        // Bcc was never filled, so it comes back empty.
        Assert.Empty(back.Bcc);
        var att = back.Attachments.Single();
        Assert.Equal("r.txt", att.Name);
        Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)att.ContentStream).ToArray());
        // The inline resource comes back inside an alternate view with an image/jpeg media type
        // and its bytes intact.
        var lr = back.AlternateViews.Single().LinkedResources.Single();
        Assert.Equal("img1", lr.ContentId);
        Assert.Equal("image/jpeg", lr.ContentType.MediaType, ignoreCase: true);
        Assert.Equal(new byte[] { 9, 8 }, ((MemoryStream)lr.ContentStream).ToArray());
    }
}
