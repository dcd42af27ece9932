/*
 * Round-trips the 006 service-model transfer objects (requests, responses, key-value pairs and
 * property items) through both the binary and the XML form, then checks what comes back. RoundTrip
 * builds a fresh instance and fills it from the source's ToArray or ToString output, so every
 * assertion compares the source with a separately read copy. Each theory runs once per
 * DataTransFormat value, and where the two forms legitimately differ the expectation branches on
 * f. The remaining tests feed edited or foreign data and expect an exception rather than a silent
 * read: unknown type names, inflated counts and out-of-range indexes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Net.Mail;
using Zenlanix.ServiceModel;

namespace Tests.ZenlanixCore
{
    /// <summary>A transfer object the 006 assembly cannot resolve by name unless registered.</summary>
    public sealed class TestOnlyDto : DataTransferObject2
    {
        /// <summary>
        /// Text starts as "" so an unset instance can still be written; BinaryWriter.Write(string)
        /// throws on null.
        /// </summary>
        public string Text = "";
        /// <summary>
        /// The reader must consume exactly what the writer produced, here one length-prefixed
        /// string, or whatever follows this object in an enclosing stream would be read from the
        /// wrong position.
        /// </summary>
        protected override void OnSerialize(BinaryWriter bw) { bw.Write(Text); }
        protected override void OnDeserialize(BinaryReader br) { Text = br.ReadString(); }
    }

    public class ServiceModelSerializationTests
    {
        /// <summary>
        /// The new() constraint makes the copy start as a default instance, so any field a format
        /// fails to carry keeps its default and shows up as a failed assertion.
        /// </summary>
        internal static T RoundTrip<T>(T o, DataTransFormat f) where T : DataTransferObject2, new()
        {
            var r = new T();
            // Only Binary takes the ToArray/FillFromBuffer path; every other format value uses the
            // ToString/FromXmlString pair.
            if (f == DataTransFormat.Binary) r.FillFromBuffer(o.ToArray());
            else r.FromXmlString(o.ToString());
            return r;
        }

        /// <summary>
        /// The mail has an HTML body, a sender with a display name, one recipient and one inline
        /// attachment with a content ID and bytes, so reading it back covers nested strings, a
        /// flag, a list and a byte array.
        /// </summary>
        static MailData Mail()
        {
            var m = new MailData { Subject = "Report", Body = "<b>hi</b>", IsBodyHtml = true, From = new MailAddress { Address = "a@x.org", DisplayName = "A" } };
            m.To.Add(new MailAddress { Address = "b@x.org" });
            m.Attachments.Add(new Attachment { FileName = "c.png", ContentID = "c1", Data = new byte[] { 9, 8, 7 } });
            return m;
        }

        [Theory]
        [InlineData(DataTransFormat.Binary)]
        [InlineData(DataTransFormat.Xml)]
        public void Request_RoundTrip_KeepsEnvelopeAndTypedParameters(DataTransFormat f)
        {
            // The 890 milliseconds check that precision below one second survives both forms.
            var when = new DateTime(2021, 3, 4, 5, 6, 7, 890);
            // The parameter positions are fixed and the assertions depend on them: twelve scalars
            // at 0–11, arrays at 12–16, a null at 17, the mail at 18, a transfer-object array with
            // a null hole at 19, a Guid at 20 that the test treats as unsupported, and a string at
            // 21 proving reading went on past it.
            var req = new NetRequestObject
            {
                LoginIID = "user-1", SessionID = "sess", LanguageID = "zh-cn", UtcOffset = 480, Flag = 3,
                ClientType = ClientTypes.iOS, AppName = "App", ServiceType = "Svc.Type", MethodName = "DoIt",
                Parameters = new object[]
                {
                    "text", 42, 7L, (short)-3, (byte)200, 5u, (ushort)6, 8UL, 3.25, 12.345m, when, true,
                    new byte[] { 1, 2, 3 }, new[] { "a", null, "c" }, new[] { 1, 2, 3 }, new[] { 1.5, 2.5 },
                    new[] { true, false }, null, Mail(),
                    new DataTransferObject2[] { new StringKeyValue { Key = "k", Value = "v" }, null, new IntKeyValue { Key = 5, Tag4 = "t" } },
                    Guid.Empty, "after-unsupported",
                }
            };
            req.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("H", "1"));

            var r = RoundTrip(req, f);

            // LoginIID and the header are checked after the parameters, once the stream has been
            // read past all of them.
            Assert.Equal(new object[] { "sess", "zh-cn", 480, 3, ClientTypes.iOS, "App", "Svc.Type", "DoIt" },
                new object[] { r.SessionID, r.LanguageID, r.UtcOffset, r.Flag, r.ClientType, r.AppName, r.ServiceType, r.MethodName });
            var p = r.Parameters;
            // A length of 22 shows that no parameter was dropped or merged, including the null and
            // the unsupported Guid.
            Assert.Equal(22, p.Length);
            // Boxed values are compared with their types, so 7L must come back as a long and 5u as
            // a uint; an int 7 would not be equal.
            Assert.Equal(new object[] { "text", 42, 7L, (short)-3, (byte)200, 5u, (ushort)6, 8UL, 3.25, 12.345m, when, true }, p.Take(12));
            Assert.Equal(new byte[] { 1, 2, 3 }, p[12]);
            // a null item of a string array survives the binary form; XML writes it as ""
            Assert.Equal(new[] { "a", f == DataTransFormat.Binary ? null : "", "c" }, p[13]);
            Assert.Equal(new[] { 1, 2, 3 }, p[14]);
            Assert.Equal(new[] { 1.5, 2.5 }, p[15]);
            Assert.Equal(new[] { true, false }, p[16]);
            Assert.Null(p[17]);

            var m = Assert.IsType<MailData>(p[18]);
            Assert.Equal(new object[] { "Report", "<b>hi</b>", true, "a@x.org", "A", "b@x.org", "c.png", "c1" },
                new object[] { m.Subject, m.Body, m.IsBodyHtml, m.From.Address, m.From.DisplayName, m.To.Single().Address, m.Attachments[0].FileName, m.Attachments[0].ContentID });
            Assert.Equal(new byte[] { 9, 8, 7 }, m.Attachments[0].Data);

            // IsType requires exactly DataTransferObject2[], not object[], so the array's element
            // type must also survive.
            var dtos = Assert.IsType<DataTransferObject2[]>(p[19]);
            Assert.Equal("v", Assert.IsType<StringKeyValue>(dtos[0]).Value);
            Assert.Null(dtos[1]);
            Assert.Equal(5, Assert.IsType<IntKeyValue>(dtos[2]).Key);

            // an unsupported value does not break the stream: binary gives null, XML an empty string
            Assert.Equal(f == DataTransFormat.Binary ? null : "", p[20]);
            Assert.Equal("after-unsupported", p[21]);

            Assert.Equal("user-1", r.LoginIID);
            Assert.Equal("1", r.Headers.Single(h => h.Key == "H").Value);

            // null and empty parameter lists stay apart
            Assert.Null(RoundTrip(new NetRequestObject { Parameters = null }, f).Parameters);
            // A zero-length array must come back as empty, not as null; the previous assertion
            // covers the opposite case.
            Assert.Empty(RoundTrip(new NetRequestObject { Parameters = new object[0] }, f).Parameters);
        }

        [Theory]
        [InlineData(DataTransFormat.Binary)]
        [InlineData(DataTransFormat.Xml)]
        public void Response_RoundTrip_KeepsErrorFieldsAndResultOfEachType(DataTransFormat f)
        {
            // Two typed columns and one row; the table is then compared by column names in order
            // and by the row's values.
            var table = new FIDataTable();
            table.AddColumn("name", FIDataTableColumnTypes.String);
            table.AddColumn("qty", FIDataTableColumnTypes.Int32);
            table.Rows.Add(new object[] { "bolt", 12 });

            // The results cover null, a string, the extremes int.MinValue and ulong.MaxValue, a
            // negative fraction, a decimal, a DateTime, three array types and a key-value object.
            var results = new object[]
            {
                null, "ok", int.MinValue, ulong.MaxValue, -0.5, 99.01m, new DateTime(1999, 12, 31, 23, 59, 59),
                new[] { 10L, -20L }, new decimal[] { 1.1m, 2.2m }, new[] { new DateTime(2000, 1, 2), new DateTime(2001, 2, 3) },
                new Int64KeyValue { Key = long.MaxValue, Value = "big" },
            };
            foreach (var res in results)
            {
                // The error fields are set on every response to show that they are kept whatever
                // the Result type is; ErrorCode is compared as 17u, so it must come back as a
                // uint.
                var r = RoundTrip(new NetResponseObject { ErrorCode = 17, ErrorMessage = "msg", ErrorDetail = "detail", Result = res }, f);
                Assert.Equal(new object[] { 17u, "msg", "detail" }, new object[] { r.ErrorCode, r.ErrorMessage, r.ErrorDetail });
                // The key-value result is compared field by field; every other result is compared
                // directly, with arrays compared element by element.
                if (res is Int64KeyValue kv)
                    Assert.Equal(new object[] { long.MaxValue, "big" }, new object[] { ((Int64KeyValue)r.Result).Key, ((Int64KeyValue)r.Result).Value });
                else
                    Assert.Equal(res, r.Result);
            }

            var t = Assert.IsType<FIDataTable>(RoundTrip(new NetResponseObject { Result = table }, f).Result);
            Assert.Equal(new[] { "name", "qty" }, t.Columns.Select(c => c.Name));
            Assert.Equal(new object[] { "bolt", 12 }, t.Rows.Single());
        }

        [Fact]
        public void XmlArrays_EmptyOnes_AndDecimalCommaCulture_RoundTrip()
        {
            // de-DE writes 1.5 as "1,5", so any number text written or read through the current
            // culture would break; the finally block restores the thread's culture for later
            // tests.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Empty arrays of each element type must come back as empty arrays of that same
                // type, and the two non-empty ones check fractional values under the comma
                // culture.
                foreach (var a in new object[] { new int[0], new ulong[0], new double[0], new decimal[0], new DateTime[0], new bool[0], new[] { 1.5, -2.25 }, new[] { 0.1m, 3m } })
                    Assert.Equal(a, RoundTrip(new NetResponseObject { Result = a }, DataTransFormat.Xml).Result);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void TypeNamesInData_OnlyTransferObjectsAreCreated_OthersMustBeRegistered()
        {
            // a non-DTO type named in the data is refused even though it resolves
            var xml = new NetResponseObject { Result = new StringKeyValue { Key = "k" } }.ToString()
                .Replace(typeof(StringKeyValue).FullName, typeof(System.Text.StringBuilder).FullName);
            var ex = Assert.ThrowsAny<Exception>(() => new NetResponseObject().FromXmlString(xml));
            Assert.Contains("Invalid type name", ex.Message);

            // a DTO from another assembly is refused until registered as a known type
            var buf = new NetResponseObject { Result = new TestOnlyDto { Text = "mine" } }.ToArray();
            ex = Assert.ThrowsAny<Exception>(() => new NetResponseObject().FillFromBuffer(buf));
            Assert.Contains("Invalid type name", ex.Message);
            DataTransferObject2.RegisterKnownTypes(typeof(TestOnlyDto));
            var r = new NetResponseObject();
            r.FillFromBuffer(buf);
            Assert.Equal("mine", Assert.IsType<TestOnlyDto>(r.Result).Text);
        }

        [Fact]
        public void CorruptData_IsRejected_NotOverAllocated()
        {
            // response layout: ver, data ver, uint code, "" , "", type tag, then the array count at offset 9
            var buf = new NetResponseObject { Result = new[] { 1, 2, 3 } }.ToArray();
            // Asserting the type tag at byte 8 first means that, if the layout moves, this test
            // fails here rather than by corrupting the wrong bytes.
            Assert.Equal((byte)SupportedTypes.Int32Array, buf[8]);
            // The count becomes 1,000,000 while only three Int32 elements follow, so the read must
            // end in EndOfStreamException once those 12 bytes run out.
            Array.Copy(BitConverter.GetBytes(1000000), 0, buf, 9, 4);
            Assert.Throws<EndOfStreamException>(() => new NetResponseObject().FillFromBuffer(buf));

            // XML parameters: a count above the elements present, or an index outside the count
            var xml = new NetRequestObject { Parameters = new object[] { 1, 2 } }.ToString();
            // A count of 5 with only two elements present, or an index of 7 outside a count of 2,
            // must both be refused with a FormatException.
            Assert.Throws<FormatException>(() => new NetRequestObject().FromXmlString(xml.Replace("count=\"2\"", "count=\"5\"")));
            Assert.Throws<FormatException>(() => new NetRequestObject().FromXmlString(xml.Replace("index=\"1\"", "index=\"7\"")));
        }

        [Theory]
        [InlineData(DataTransFormat.Binary)]
        [InlineData(DataTransFormat.Xml)]
        public void KeyValues_RoundTrip_NullTextBecomesEmpty(DataTransFormat f)
        {
            // A null Value comes back as "" in both forms, and the four tags keep their order.
            var s = RoundTrip(new StringKeyValue { Key = "K", Value = null, Tag1 = "1", Tag2 = "2", Tag3 = "3", Tag4 = "4" }, f);
            Assert.Equal(new[] { "K", "", "1", "2", "3", "4" }, new[] { s.Key, s.Value, s.Tag1, s.Tag2, s.Tag3, s.Tag4 });
            var i = RoundTrip(new IntKeyValue { Key = -9, Value = "v" }, f);
            Assert.Equal(-9, i.Key);
            Assert.Equal("v", i.Value);
            // long.MinValue checks the low end of the 64-bit key; the response test covers
            // long.MaxValue.
            Assert.Equal(long.MinValue, RoundTrip(new Int64KeyValue { Key = long.MinValue }, f).Key);
        }

        [Fact]
        public void KeyValue_And_PropertyItem_XmlRules()
        {
            // The upper-case KEY element is still read, so its non-numeric text fails to parse as
            // the integer key.
            Assert.Throws<FormatException>(() => new IntKeyValue().FromXmlString("<root><KEY>x</KEY></root>"));
            var kv = new StringKeyValue();
            // Unknown elements such as Other are skipped without error.
            kv.FromXmlString("<root><key>lower</key><Other>ignored</Other></root>");   // names match in any case
            Assert.Equal("lower", kv.Key);

            var p = RoundTrip(new PropertyItem { Name = "n", Title = "T", Value = "http://x", DataType = PropertyItemDataTypes.Url }, DataTransFormat.Xml);
            Assert.Equal(new object[] { "n", "T", "http://x", PropertyItemDataTypes.Url }, new object[] { p.Name, p.Title, p.Value, p.DataType });
            var empty = new PropertyItem();
            // An empty root leaves the strings as "" and DataType as String.
            empty.FromXmlString("<root/>");
            Assert.Equal(new object[] { "", "", "", PropertyItemDataTypes.String }, new object[] { empty.Name, empty.Title, empty.Value, empty.DataType });
            // The lower-case "url" is refused, so the enum value must match its name's case even
            // though element names need not.
            Assert.Throws<FormatException>(() => new PropertyItem().FromXmlString("<root><DataType>url</DataType></root>"));
        }
    }
}
