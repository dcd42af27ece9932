/*
 * Exercises RemoteClientBase end to end through a small subclass that names a service class and
 * forwards calls to Invoke_. Most tests start a LocalHttpServer on loopback whose handler decodes
 * the posted request, records it and returns an encoded NetResponseObject. Each assertion can then
 * check both what the client put on the wire and what it made of the reply. The error tests cover
 * server error objects, a refused connection and a listener that never answers. The last test
 * swaps the static ClientChannelProvider for an in-memory channel and restores null afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Tests.ZenlanixCore;
using Xunit;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.ServiceModel;

namespace Tests.ZenlanixServiceModel
{
    /// <summary>All tests touching RemoteClientBase's static ClientChannelProvider stay in this one class.</summary>
    public class RemoteClientTests
    {
        /// <summary>
        /// Minimal concrete client: ServiceTypeClassName becomes the request's ServiceType, and the
        /// two methods reach the typed and untyped Invoke_ overloads.
        /// </summary>
        sealed class AssetClient : RemoteClientBase
        {
            public AssetClient(string url, string session) : base(url, session) { }
            public override string ServiceTypeClassName => "Fleet.AssetService";
            public FIDataTable QueryAssets(string customer, int[] ids) => Invoke_<FIDataTable>("QueryAssets", customer, ids);
            public object Call(string method) => Invoke_(method);
        }

        /// <summary>Server side of the wire: deflated binary NetRequestObject in, deflated NetResponseObject out.</summary>
        static LocalHttpServer Server(Func<NetRequestObject, NetResponseObject> answer, Action<NetRequestObject> seen = null)
        {
            return new LocalHttpServer(body =>
            {
                var req = new NetRequestObject();
                req.FillFromBuffer(body);
                // The request goes to the observer before the answer is built, so a test can
                // inspect it even when the reply is an error.
                seen?.Invoke(req);
                return answer(req).ToArray();
            }, deflate: true);
        }

        [Fact]
        public void Invoke_RoundTripsRequestAndResponse_OverForesightHttpChannel()
        {
            NetRequestObject got = null;
            using (var server = Server(req =>
            {
                var t = new FIDataTable();
                t.AddColumn("id", FIDataTableColumnTypes.Int32);
                t.AddColumn("owner", FIDataTableColumnTypes.String);
                // One row per requested id, with the owner taken from the first argument, so the
                // result proves both arguments arrived in order with their types: ids 3 and 4 with
                // "ACME" give rows (3, "ACME") and (4, "ACME").
                foreach (int id in (int[])req.Parameters[1]) t.Rows.Add(new object[] { id, (string)req.Parameters[0] });
                return new NetResponseObject { Result = t };
            }, r => got = r))
            {
                // LanguageID and CurrentUserIID are expected back as the request's LanguageID and
                // LoginIID, next to the session passed to the constructor.
                var c = new AssetClient(server.Url, "sess-1") { LanguageID = "fr-fr", CurrentUserIID = "u7" };
                var table = c.QueryAssets("ACME", new[] { 3, 4 });

                Assert.Equal(new[] { "id", "owner" }, table.Columns.Select(x => x.Name));
                Assert.Equal(new[] { new object[] { 3, "ACME" }, new object[] { 4, "ACME" } }, table.Rows);
                // AppName and ClientType are never set by this test, so these are the values the
                // client fills in by itself.
                Assert.Equal(new object[] { "Fleet.AssetService", "QueryAssets", "sess-1", "u7", "fr-fr", "ForesightClient", ClientTypes.Silverlight },
                    new object[] { got.ServiceType, got.MethodName, got.SessionID, got.LoginIID, got.LanguageID, got.AppName, got.ClientType });
                Assert.Equal("application/octet-stream", server.LastContentType);
            }
        }

        [Fact]
        public void WorkingCompanyID_ReplacesItsHeader_AndTravelsInXmlFormat()
        {
            NetRequestObject got = null;
            using (var server = new LocalHttpServer(body =>
            {
                got = new NetRequestObject();
                // This server parses XML instead of the binary buffer, so the call below succeeds
                // only if DataTransFormat.Xml switches the wire format.
                got.FillFromXml(XDocument.Load(new MemoryStream(body)));
                var ms = new MemoryStream();
                new NetResponseObject { Result = 1 }.ToXml().Save(ms);
                return ms.ToArray();
            }, deflate: true))
            {
                var c = new AssetClient(server.Url, "s") { DataFormat = DataTransFormat.Xml };
                c.AddHeader("workingcompanyid", "OLD");   // matched in any case
                // Setting WorkingCompanyID after a header added under the lower-case name must
                // overwrite that header; got.Headers.Single below fails if two headers travel.
                c.WorkingCompanyID = "C2";
                Assert.Equal("C2", c.WorkingCompanyID);
                Assert.Equal(1, c.Call("Ping"));
                Assert.Equal("C2", got.Headers.Single().Value);
            }
        }

        [Theory]
        [InlineData(8u, typeof(FILicenseException))]
        [InlineData(1234u, typeof(FIServerException))]
        public void Invoke_ServerErrorObject_IsRaisedWithCodeMessageAndDetail(uint code, Type expected)
        {
            // Result is filled in too, but the error code takes precedence and Result is never
            // returned.
            using (var server = Server(req => new NetResponseObject { ErrorCode = code, ErrorMessage = "refused", ErrorDetail = "why", Result = "ignored" }))
            {
                // The exception type follows the error code: 8 is expected to give
                // FILicenseException and 1234 FIServerException.
                var ex = (FIException)Assert.Throws(expected, () => new AssetClient(server.Url, "s").Call("Anything"));
                Assert.Equal(code, ex.ErrorCode);
                Assert.Equal("refused", ex.Message);
                // ErrorDetail is checked only in the FIServerException case.
                if (code != 8) Assert.Equal("why", ex.ErrorDetail);
            }
        }

        [Fact]
        public void Invoke_NoServerAnswer_FailsWithinTheTimeout()
        {
            // nothing listening: the connection is refused
            var c = new AssetClient("http://127.0.0.1:" + LocalHttpServer.FreePort() + "/", "s") { Timeout = 2 };
            // FreePort gives a port with no listener, so the call fails with WebException from the
            // refused connect.
            Assert.Throws<WebException>(() => c.Call("Ping"));

            // a listener that accepts but never replies: the channel gives up after Timeout seconds
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a port, read back from LocalEndpoint below; the listener
            // never calls Accept, yet its backlog completes the TCP connect, so the request is
            // sent and no reply ever comes.
            silent.Start();
            try
            {
                // The same client is reused, so new ServiceAddress and Timeout values must take
                // effect on the next call.
                c.ServiceAddress = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
                c.Timeout = 1;
                var sw = Stopwatch.StartNew();
                var ex = Assert.Throws<WebException>(() => c.Call("Ping"));
                Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
                // Timeout is in seconds: with 1 the call must last at least about 0.9 s, and the
                // 10 s upper bound only guards against a hang.
                Assert.InRange(sw.Elapsed.TotalSeconds, 0.9, 10);
            }
            finally { silent.Stop(); }
        }

        /// <summary>
        /// Acts as both the provider and the channel it hands out, recording the address and
        /// timeout the client asked for.
        /// </summary>
        sealed class MemoryChannel : INetChannel, IClientChannelProvider
        {
            public string Address; public int Timeout;
            public INetChannel CreateNetChannel(string serviceaddress, int timeout) { Address = serviceaddress; Timeout = timeout; return this; }
            public byte[] Invoke(byte[] buffer)
            {
                var req = new NetRequestObject();
                req.FillFromBuffer(buffer);
                // Answers without any HTTP and echoes the method name, so the test can tell the
                // reply came from here.
                return new NetResponseObject { Result = "via provider " + req.MethodName }.ToArray();
            }
        }

        [Fact]
        public void RegisteredChannelProvider_TakesOverFromHttp()
        {
            var p = new MemoryChannel();
            // ClientChannelProvider is static and shared by every RemoteClientBase, which is why
            // the finally block resets it to null.
            RemoteClientBase.ClientChannelProvider = p;
            try
            {
                Assert.Equal("via provider M", new AssetClient("mem://x", "s").Call("M"));
                Assert.Equal("mem://x", p.Address);
                Assert.Equal(100, p.Timeout);   // the remote client's default timeout
            }
            finally { RemoteClientBase.ClientChannelProvider = null; }
        }
    }
}
