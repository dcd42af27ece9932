/*
 * Runs the Fleet service clients (MessageProvider, AttachmentProvider, DocCommentProvider,
 * SystemUtil) against the in-process FleetServer and checks both sides of each call. On the way
 * out it checks the request that arrives: interface name, method name, parameters and session
 * fields. On the way back it checks how the client turns the canned NetResponse into a return
 * value or an exception. Each test sets srv.Answer before the call it should answer and reads the
 * recorded request with srv.Take afterwards, so calls and Takes must stay in the same order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;
using Xunit;
using Zenlanix.Fleet.Services;
using Zenlanix.Standard;
using Zenlanix.Standard.Net;

namespace Tests.ZenlanixFleetServices
{
    // 011's service clients against a local endpoint: what goes out (class, method, arguments)
    // and what comes back.
    public class FleetClientTests
    {
        [Fact]
        public void MessageProviderGetsMessagesSinceAStartId()
        {
            using (var srv = new FleetServer())
            {
                var when = new DateTime(2024, 3, 1, 8, 30, 0);
                // Answer is read when the request arrives, so it must be set before the client
                // call; the second message leaves most fields unset to show their defaults on the
                // way back.
                srv.Answer = r => FleetServer.Ok(new[]
                {
                    new MessageInfo { Id = 7, CreatedTime = when, MessageType = MessageType.InvoicePaid, Severity = 2, Title = "Paid", Message = "Invoice 12 paid", Source = "wo", SourceId = "12", Readed = true },
                    new MessageInfo { Id = 8, CreatedTime = when, Title = "t", Readed = false },
                });
                // The three session properties travel with the request as SessionId,
                // WorkingCompany and ClientHostAddress, as checked below.
                var client = new MessageProvider(srv.Servers) { SessionID = "s1", WorkingCompanyID = "C1", ClientHost = "ws1" };

                var got = client.GetMessages("cust", 5);

                var req = srv.Take();
                Assert.Equal("Zenlanix.Fleet.Services.IMessageProvider", req.ServiceClassName);
                Assert.Equal("GetMessages", req.MethodName);
                // The int 5 arrives as 5L, so GetMessages sends its start id as a long.
                Assert.Equal(new object[] { "cust", 5L }, req.Parameters);
                Assert.Equal(new[] { "s1", "C1", "ws1" }, new[] { req.SessionId, req.WorkingCompany, req.ClientHostAddress });
                Assert.Equal(2, got.Length);
                var m = got[0];
                // MessageType comes back as the int 40, which pins MessageType.InvoicePaid to that
                // number.
                Assert.Equal(new object[] { 7L, when, 40, 2, "Paid", "Invoice 12 paid", "wo", "12", true },
                    new object[] { m.Id, m.CreatedTime, m.MessageType, m.Severity, m.Title, m.Message, m.Source, m.SourceId, m.Readed });
                Assert.False(got[1].Readed);
                // A Message never set on the server side comes back as an empty string, not null.
                Assert.Equal("", got[1].Message);
            }
        }

        [Fact]
        public void MessageProviderSendsIdsAndRestrictsAndReadsCounts()
        {
            using (var srv = new FleetServer())
            {
                // No Answer is set here, so the default empty NetResponse serves the void calls
                // below.
                var client = new MessageProvider(srv.Servers);
                client.DeleteMessage("cust", new long[] { 1, 2 });
                var del = srv.Take();
                Assert.Equal("DeleteMessage", del.MethodName);
                // Parameters[1] is the id array itself, sent as long[].
                Assert.Equal(new long[] { 1, 2 }, del.Parameters[1]);

                client.MarkReaded("cust", new long[] { 3 });
                Assert.Equal("MarkReaded", srv.Take().MethodName);

                client.UpdateMessageRestrictsForUser("cust", "u1", new[]
                {
                    new MessageRestrictInfo { MessageType = MessageType.PastDueDate, RestrictType = (int)Restricts.MyLocationOrDepartment, AdditionalText = true },
                });
                var upd = srv.Take();
                Assert.Equal(new object[] { "UpdateMessageRestrictsForUser", "cust", "u1" }, new[] { upd.MethodName, upd.Parameters[0], upd.Parameters[1] });
                var r = Assert.Single((MessageRestrictInfo[])upd.Parameters[2]);
                // The restrict record arrives with PastDueDate as 100 and MyLocationOrDepartment
                // as 10; AdditionalEmail, never set, is false.
                Assert.Equal(new object[] { 100, 10, true, false }, new object[] { r.MessageType, r.RestrictType, r.AdditionalText, r.AdditionalEmail });

                // A RestrictType the client does not know (99999) is read back as Restricts.All,
                // while the other fields pass through unchanged.
                srv.Answer = q => FleetServer.Ok(new[] { new MessageRestrictInfo { MessageType = 20, RestrictType = 99999, AdditionalEmail = true } });
                var back = Assert.Single(client.GetUserMessageRestricts("cust", "u1"));
                Assert.Equal(new object[] { 20, (int)Restricts.All, false, true }, new object[] { back.MessageType, back.RestrictType, back.AdditionalText, back.AdditionalEmail });

                srv.Answer = q => FleetServer.Ok(4);
                Assert.Equal(4, client.GetNewMessageNumber("cust"));
            }
        }

        [Theory]
        [InlineData(14, typeof(ServerException))]
        [InlineData(-2, typeof(ServerException))]
        [InlineData(5, typeof(BusinessException))]
        public void ServerErrorsComeBackAsExceptions(int code, Type expected)
        {
            using (var srv = new FleetServer())
            {
                // ErrorCode on the response picks the exception: in these cases 14 and -2 give
                // ServerException and 5 gives BusinessException, and ErrorMessage becomes the
                // exception's Message.
                srv.Answer = q => new NetResponse { ErrorCode = code, ErrorMessage = "no such customer" };
                var ex = Record.Exception(() => new MessageProvider(srv.Servers).GetNewMessageNumber("x"));
                Assert.IsType(expected, ex);
                Assert.Equal("no such customer", ex.Message);
                // Only BusinessException carries the server's code, on its ErrorCode.
                if (ex is BusinessException be)
                    Assert.Equal(5, be.ErrorCode);
            }
        }

        [Fact]
        public void MessageTypesAreLookedUpById()
        {
            // GetMessageTypes looks a type up by its int id: 110 offers four restricts, and 15
            // matches none, so it returns null.
            Assert.Equal("Invoice Paid", MessageType.GetMessageTypes(MessageType.InvoicePaid).Name);
            Assert.Equal(4, MessageType.GetMessageTypes(110).AvailableRestricts.Length);
            Assert.Null(MessageType.GetMessageTypes(15));
        }

        [Fact]
        public void AttachmentProviderUnpacksFileNameAndData()
        {
            using (var srv = new FleetServer())
            {
                // Builds the packed form the client unpacks: a length-prefixed UTF-8 file name, an
                // Int32 byte count, then the bytes.
                byte[] packed;
                using (var ms = new MemoryStream())
                using (var bw = new BinaryWriter(ms, Encoding.UTF8))
                {
                    bw.Write("scan.pdf");
                    bw.Write(3);
                    bw.Write(new byte[] { 9, 8, 7 });
                    bw.Flush();
                    packed = ms.ToArray();
                }
                srv.Answer = q => FleetServer.Ok(packed);
                var client = new AttachmentProvider(srv.Servers);

                var got = client.GetAttachmentData("cust", 42);

                var req = srv.Take();
                Assert.Equal("Zenlanix.Fleet.Services.IAttachmentProvider", req.ServiceClassName);
                // The wire method is "_GetAttachmentData", not the client method's name, and the
                // int id 42 is sent as 42L.
                Assert.Equal(new object[] { "_GetAttachmentData", "cust", 42L }, new[] { req.MethodName, req.Parameters[0], req.Parameters[1] });
                Assert.Equal("scan.pdf", got.Item1);
                Assert.Equal(new byte[] { 9, 8, 7 }, got.Item2);

                // An empty byte array and a null result both make GetAttachmentData return null
                // instead of a tuple.
                srv.Answer = q => FleetServer.Ok(new byte[0]);
                Assert.Null(client.GetAttachmentData("cust", 43));
                srv.Answer = q => FleetServer.Ok(null);
                Assert.Null(client.GetAttachmentData("cust", 44));
            }
        }

        [Fact]
        public void AttachmentProviderListsAddsAndUploadsAttachments()
        {
            using (var srv = new FleetServer())
            {
                var added = new DateTime(2023, 12, 24, 16, 0, 0);
                var item = new AttachmentItem { ID = 5, FileName = "a.png", Source = "wo", SourceID = "77", AddedByUserName = "ann", Notes = "front", AddedOn = added };
                item.Extensions.Add(new AttachmentExtensionInfo { Key = "width", Value = "640" });
                item.Extensions.Add(new AttachmentExtensionInfo { Key = "height", Value = "480" });
                // The second item has no extensions set, so its Extensions list comes back empty
                // rather than null.
                srv.Answer = q => FleetServer.Ok(new[] { item, new AttachmentItem { ID = 6, FileName = "b.txt", AddedOn = added } });
                var client = new AttachmentProvider(srv.Servers);

                var items = client.GetAttachmentItems("cust", "wo", "77");

                var list = srv.Take();
                Assert.Equal("GetAttachmentItems", list.MethodName);
                Assert.Equal(new object[] { "cust", "wo", "77" }, list.Parameters);
                var a = items[0];
                Assert.Equal(new object[] { 5L, "a.png", "wo", "77", "ann", "front", added }, new object[] { a.ID, a.FileName, a.Source, a.SourceID, a.AddedByUserName, a.Notes, a.AddedOn });
                // Extensions keep their order across the round trip.
                Assert.Equal(new[] { "width=640", "height=480" }, a.Extensions.Select(e => e.Key + "=" + e.Value));
                Assert.Empty(items[1].Extensions);

                srv.Answer = q => FleetServer.Ok(91L);
                Assert.Equal(91L, client.AddAttachment("cust", "wo", "77", "n.txt", "note", new byte[] { 1 }));
                var add = srv.Take();
                Assert.Equal(new object[] { "cust", "wo", "77", "n.txt", "note", new byte[] { 1 } }, add.Parameters);

                // Wait lets the upload finish before Take reads its request; an empty response is
                // enough because the call has no result.
                srv.Answer = q => new NetResponse();
                client.UploadBlobByBlocksAsync("cust", "f1", "wo", "77", 10, 3, 2, new byte[] { 4, 5 }).Wait();
                var up = srv.Take();
                Assert.Equal("UploadBlobByBlocks", up.MethodName);
                Assert.Equal(new object[] { "cust", "f1", "wo", "77", 10, 3, 2, new byte[] { 4, 5 } }, up.Parameters);

                client.DeleteAttachment("cust", 5);
                var del = srv.Take();
                // DeleteAttachment sends its id as a long (5L).
                Assert.Equal(new object[] { "DeleteAttachment", "cust", 5L }, new[] { del.MethodName, del.Parameters[0], del.Parameters[1] });
            }
        }

        [Fact]
        public void DocCommentProviderSubmitsAndReadsComments()
        {
            using (var srv = new FleetServer())
            {
                srv.Answer = q => FleetServer.Ok(12L);
                var client = new DocCommentProvider(srv.Servers);

                Assert.Equal(12L, client.SubmitComment("cust", "u1", "wo", "9", "call back", true));
                var req = srv.Take();
                Assert.Equal("Zenlanix.Fleet.Services.IDocCommentProvider", req.ServiceClassName);
                Assert.Equal("SubmitComment", req.MethodName);
                // All six arguments go out in call order, the bool included.
                Assert.Equal(new object[] { "cust", "u1", "wo", "9", "call back", true }, req.Parameters);

                var when = new DateTime(2024, 1, 2, 3, 4, 5);
                srv.Answer = q => FleetServer.Ok(new[] { new CommentInfo { Id = 3, SubmitLocalDate = when, UserName = "bo", Comment = "ok", FollowUp = "mon" } });
                var c = Assert.Single(client.GetComments("cust", "wo", "9"));
                Assert.Equal(new object[] { 3L, when, "bo", "ok", "mon" }, new object[] { c.Id, c.SubmitLocalDate, c.UserName, c.Comment, c.FollowUp });

                // This Answer serves the audit call below; the Take on the next line still returns
                // the earlier GetComments request, since requests queue in arrival order.
                srv.Answer = q => new NetResponse();
                Assert.Equal(new object[] { "cust", "wo", "9" }, srv.Take().Parameters);
                client.DocumentExportAuditTrail("cust", "u1", "wo", "9", "sent", "wo9", ".pdf", new byte[] { 1, 2 });
                var audit = srv.Take();
                Assert.Equal("DocumentExportAuditTrail", audit.MethodName);
                Assert.Equal(new object[] { "cust", "u1", "wo", "9", "sent", "wo9", ".pdf", new byte[] { 1, 2 } }, audit.Parameters);
            }
        }

        [Fact]
        public void SystemUtilForwardsEachCallByName()
        {
            using (var srv = new FleetServer())
            {
                var util = new SystemUtil(srv.Servers);
                var zones = new[] { new StringKeyValue { Key = "UTC", Value = "(UTC) Coordinated Universal Time", Tag = "" } };
                // Each row pairs a call with the result the server returns, the wire method name
                // and the expected parameters. Void calls return null so every row fits
                // Func<object>. GetEmailStatus and GetSMSStatus take ints but are expected as 31L
                // and 32L on the wire, and SendSMS passes its null argument through in place.
                var calls = new (Func<object> call, object result, string method, object[] args)[]
                {
                    (() => util.GetResourceLock("cust", "wo-9", 30), "lock-1", "GetResourceLock", new object[] { "cust", "wo-9", 30 }),
                    (() => { util.ReleaseResourceLock("lock-1"); return null; }, null, "ReleaseResourceLock", new object[] { "lock-1" }),
                    (() => { util.SetCache("cust", "k", new byte[] { 1 }, 60); return null; }, null, "SetCache", new object[] { "cust", "k", new byte[] { 1 }, 60 }),
                    (() => util.GetCache("cust", "k"), new byte[] { 1 }, "GetCache", new object[] { "cust", "k" }),
                    (() => { util.RemoveCache("cust", "k"); return null; }, null, "RemoveCache", new object[] { "cust", "k" }),
                    (() => util.SendEmail("cust", "Alert", "wo", "9", new[] { "a@b.c" }, "T", "B", true), 31L, "SendEmail", new object[] { "cust", "Alert", "wo", "9", new[] { "a@b.c" }, "T", "B", true }),
                    (() => util.GetEmailStatus("cust", 31), -1, "GetEmailStatus", new object[] { "cust", 31L }),
                    (() => util.SendSMS("cust", "wo", "9", null, "5551234", "hi", "ann"), 32L, "SendSMS", new object[] { "cust", "wo", "9", null, "5551234", "hi", "ann" }),
                    (() => util.GetSMSStatus("cust", 32), 0, "GetSMSStatus", new object[] { "cust", 32L }),
                    (() => { util.RegisterMobileDevice("old", "new", "ios", "2", "sess"); return null; }, null, "RegisterMobileDevice", new object[] { "old", "new", "ios", "2", "sess" }),
                    (() => { util.UpdateMobileBadgeNumber("new", 3); return null; }, null, "UpdateMobileBadgeNumber", new object[] { "new", 3 }),
                };
                foreach (var c in calls)
                {
                    // The lambda captures c from this iteration, since foreach gives each
                    // iteration its own variable, so each call is answered with its own row's
                    // result.
                    srv.Answer = q => FleetServer.Ok(c.result);
                    Assert.Equal(c.result, c.call());
                    var req = srv.Take();
                    Assert.Equal("Zenlanix.Fleet.Services.ISystemUtil", req.ServiceClassName);
                    Assert.Equal(c.method, req.MethodName);
                    Assert.Equal(c.args, req.Parameters);
                }

                // GetSystemTimeZones is checked apart from the table, reading Key and Value off
                // the single returned zone.
                srv.Answer = q => FleetServer.Ok(zones);
                var zone = Assert.Single(util.GetSystemTimeZones());
                Assert.Equal(new[] { "UTC", "(UTC) Coordinated Universal Time" }, new[] { zone.Key, zone.Value });
                Assert.Equal("GetSystemTimeZones", srv.Take().MethodName);
            }
        }

        [Fact]
        public void SystemUtilSendsMailMessagesAsXml()
        {
            using (var srv = new FleetServer())
            {
                srv.Answer = q => FleetServer.Ok(8L);
                var msg = new MailMessage("from@x.com", "to@y.com", "Hello", "<b>body</b>") { IsBodyHtml = true };

                Assert.Equal(8L, new SystemUtil(srv.Servers).SendMail("cust", "Notification", msg));

                var req = srv.Take();
                // The MailMessage is not sent as an object: the third parameter is an XML string,
                // which MailMessageHelper.FromXml turns back into a message here.
                Assert.Equal(new object[] { "SendMail", "cust", "Notification" }, new[] { req.MethodName, req.Parameters[0], req.Parameters[1] });
                var doc = new XmlDocument();
                doc.LoadXml((string)req.Parameters[2]);
                var back = MailMessageHelper.FromXml(doc);
                Assert.Equal("Hello", back.Subject);
                Assert.Equal("to@y.com", back.To.Single().Address);
            }
        }

        [Fact]
        public void WriteLogRunsInTheBackgroundWithThisHostAndSwallowsFailures()
        {
            using (var srv = new FleetServer())
            {
                // The server answers with an error, yet WriteLog must not throw.
                srv.Answer = q => new NetResponse { ErrorCode = -1, ErrorMessage = "log store down" };
                new SystemUtil(srv.Servers).WriteLog("cust", "Cron", "error", "Fleet.Cron.Repair", "failed", "detail", "ext");

                // WriteLog may return before its request is sent, so Take's wait is what lets the
                // test see it.
                var req = srv.Take();
                Assert.Equal("WriteLog", req.MethodName);
                // The client inserts RemoteClientBase.LocalHostName as the second parameter, right
                // after the customer id.
                Assert.Equal(new object[] { "cust", RemoteClientBase.LocalHostName, "Cron", "error", "Fleet.Cron.Repair", "failed", "detail", "ext" }, req.Parameters);
            }
        }

        [Fact]
        public void CustomerTimeZoneFallsBackToLocalWhenServerHasNone()
        {
            using (var srv = new FleetServer())
            {
                var util = new SystemUtil(srv.Servers);
                srv.Answer = q => FleetServer.Ok("UTC");
                Assert.Equal("UTC", util.GetCustomerTimeZoneName("cust"));
                var req = srv.Take();
                Assert.Equal(new object[] { "GetCustomerTimeZoneName", "cust" }, new[] { req.MethodName, req.Parameters[0] });
                // "UTC" resolves to a zone with zero base offset, and GetCustomerDateTimeNow then
                // lands within a minute of UtcNow.
                Assert.Equal(TimeSpan.Zero, util.GetCustomerTimeZoneInfo("cust").BaseUtcOffset);
                Assert.InRange(util.GetCustomerDateTimeNow("cust"), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

                // A whitespace-only name counts as none: the name and the zone both fall back to
                // TimeZoneInfo.Local, the very same instance.
                srv.Answer = q => FleetServer.Ok(" ");
                Assert.Equal(TimeZoneInfo.Local.Id, util.GetCustomerTimeZoneName("cust"));
                Assert.Same(TimeZoneInfo.Local, util.GetCustomerTimeZoneInfo("cust"));

                // An unknown name is not replaced by the local zone; resolving it throws
                // TimeZoneNotFoundException.
                srv.Answer = q => FleetServer.Ok("Nowhere/Nothing");
                Assert.Throws<TimeZoneNotFoundException>(() => util.GetCustomerTimeZoneInfo("cust"));
            }
        }
    }
}
