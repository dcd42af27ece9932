/*
 * Tests RemoteClientBase against WireServer, a loopback server that the xUnit class fixture shares
 * among all tests in the class. Each test builds its own client and reads back what the server
 * recorded: the last request, the block size header and the count of block fetches. The cases
 * cover parameter and header round trips on both HTTP channels, error code mapping, failover
 * across server lists and block-wise download of replies.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Standard.Security;

namespace Tests.ZenlanixStandard;

// A server on 127.0.0.1 speaking the wire format (raw-deflate NetRequest in, NetResponse out).
// "Echo" returns the first parameter, "Fail" answers ErrorCode = first parameter. With a block
// size header the reply is sent in blocks, the rest fetched by GET ?callid=&offset=.
public sealed class WireServer : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    public string Url { get; }
    public NetRequest LastRequest;
    public string LastBlockSize;
    public int BlockGets;
    /// <summary>
    /// Holds the full compressed reply of the latest oversized call. Block GETs slice it, so only
    /// one chunked reply can be in flight at a time.
    /// </summary>
    byte[] _pending;

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public WireServer()
    {
        Url = "http://127.0.0.1:" + FreePort() + "/svc/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    void Loop()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); } catch { return; }
            try
            {
                // Any exception from Handle, including a wrong call id, becomes status 500, and
                // the response is still closed afterwards.
                byte[] reply = Handle(ctx);
                ctx.Response.ContentLength64 = reply.Length;
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch { ctx.Response.StatusCode = 500; }
            ctx.Response.Close();
        }
    }

    byte[] Handle(HttpListenerContext ctx)
    {
        int block;
        if (ctx.Request.HttpMethod == "GET")
        {
            BlockGets++;
            if (ctx.Request.QueryString["callid"] != "c1") throw new InvalidOperationException();
            int offset = int.Parse(ctx.Request.QueryString["offset"]);
            // The block length comes from the header of the latest POST, so the GET must follow
            // that POST.
            block = int.Parse(LastBlockSize);
            // For a 300-byte reply with blocks of 64, offsets 64, 128, 192 and 256 return 64, 64,
            // 64 and then the remaining 44 bytes.
            return _pending.Skip(offset).Take(block).ToArray();
        }
        var req = new NetRequest();
        using (var ms = new MemoryStream())
        {
            // Request bodies arrive as raw deflate and are fully inflated before being
            // deserialized from position 0.
            using (var z = new DeflateStream(ctx.Request.InputStream, CompressionMode.Decompress))
                z.CopyTo(ms);
            ms.Position = 0;
            req.Deserialize(ms);
        }
        LastRequest = req;
        LastBlockSize = ctx.Request.Headers[TransferChannelBase.HEADER_BLOCK_SIZE];
        var res = new NetResponse();
        if (req.MethodName == "Fail")
        {
            res.ErrorCode = (int)req.Parameters[0];
            res.ErrorMessage = "boom";
        }
        else
            res.Result = req.Parameters[0];
        byte[] reply = SecurityHelper.Compress(res.Serialize());
        // The reply goes back whole when no block size was sent or it fits in one block. block is
        // assigned only when the header is present.
        if (LastBlockSize == null || reply.Length <= (block = int.Parse(LastBlockSize)))
            return reply;
        _pending = reply;
        // These headers give the client the total length and the call id to use in its follow-up
        // GETs.
        ctx.Response.AddHeader(TransferChannelBase.HEADER_RESULTLENGTH, reply.Length.ToString());
        ctx.Response.AddHeader(TransferChannelBase.HEADER_RESULT_CALLID, "c1");
        return reply.Take(block).ToArray();
    }

    public void Dispose()
    {
        _listener.Close();
    }
}

public class RemoteClientTests : IClassFixture<WireServer>
{
    class TestClient : RemoteClientBase
    {
        public TestClient(params string[] servers) : base(servers) { }
        protected override string ServiceTypeClassName => "Fleet.TestService";
        public object Call(string method, params object[] p) => Invoke_(method, p);
        public T Call<T>(string method, params object[] p) => Invoke_<T>(method, p);
        public Task<T> CallAsync<T>(string method, params object[] p) => InvokeAsync_<T>(method, p);
    }

    readonly WireServer _server;
    public RemoteClientTests(WireServer server) { _server = server; }

    /// <summary>
    /// A port that was free a moment ago has no listener, so calls to it fail at the transport.
    /// </summary>
    static string DeadUrl() => "http://127.0.0.1:" + WireServer.FreePort() + "/svc/";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Invoke_RoundTripsRequestAndResponse_OnBothChannels(bool useHttpClient)
    {
        var client = new TestClient(_server.Url)
        {
            UseHttpClient = useHttpClient,
            SessionID = "s-1",
            WorkingCompanyID = "C9",
            AppName = "tests",
            ClientAgent = "agent/1",
            LanguageId = "fr-fr",
            ClientHost = "host-a",
        };
        var kv = new IntKeyValue { Key = 5, Value = "five", Tag = "t" };
        var when = new DateTime(2024, 2, 29, 13, 14, 15);
        var bytes = new byte[] { 0, 1, 255 };

        // Echo returns the first parameter, so the IntKeyValue comes back deserialized. The other
        // parameters cover numbers, decimal, date, bool, a byte array, arrays with null, an enum
        // and null, and are checked as the server received them.
        var back = client.Call<IntKeyValue>("Echo", kv, "text", 42, 7L, 2.5, 1.25m, when, true,
            bytes, new[] { "a", null }, new[] { 1, 2 }, DayOfWeek.Friday, null);

        Assert.Equal(new object[] { 5, "five", "t" }, new object[] { back.Key, back.Value, back.Tag });
        var r = _server.LastRequest;
        Assert.Equal(new[] { "Fleet.TestService", "Echo", "s-1", "fr-fr", "tests", "C9", "host-a", "agent/1" },
            new[] { r.ServiceClassName, r.MethodName, r.SessionId, r.LanguageId, r.AppName, r.WorkingCompany, r.ClientHostAddress, r.ClientAgent });
        // Without BlockSize set, the client sends no block size header.
        Assert.Null(_server.LastBlockSize);
        Assert.Equal(new object[] { "text", 42, 7L, 2.5, 1.25m, when, true, bytes, new[] { "a", null }, new[] { 1, 2 },
            DayOfWeek.Friday, null }, r.Parameters.Skip(1).ToArray());

        // The async path goes through the same channel.
        Assert.Equal(new[] { 3, 4 }, await client.CallAsync<int[]>("Echo", new[] { 3, 4 }));
    }

    [Fact]
    public void Invoke_WithoutClientHost_SendsLocalHostName()
    {
        new TestClient(_server.Url).Call("Echo", 1);
        Assert.Equal(Dns.GetHostName(), _server.LastRequest.ClientHostAddress);
        // With ClientHost and LanguageId unset, the request carries the machine name and en-us.
        Assert.Equal("en-us", _server.LastRequest.LanguageId);
    }

    [Theory]
    [InlineData(14, typeof(ServerException))]
    [InlineData(-2, typeof(ServerException))]
    [InlineData(7, typeof(BusinessException))]
    public void Invoke_MapsErrorCodesToExceptions(int code, Type expected)
    {
        // Fail replies with ErrorCode set to the passed code and the message boom. Codes 14 and -2
        // are expected as ServerException, and 7 as BusinessException carrying the code.
        var ex = Assert.Throws(expected, () => new TestClient(_server.Url).Call("Fail", code));
        Assert.Equal("boom", ex.Message);
        if (ex is BusinessException be)
            Assert.Equal(code, be.ErrorCode);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Invoke_FailsOverToTheNextServer(bool useHttpClient)
    {
        // With RandomServer false the dead address is tried first, then the live one.
        var client = new TestClient(DeadUrl(), _server.Url) { RandomServer = false, UseHttpClient = useHttpClient };
        Assert.Equal("up", client.Call<string>("Echo", "up"));

        // With random order both orders must still reach the live server.
        var random = new TestClient(DeadUrl(), _server.Url) { UseHttpClient = useHttpClient };
        // Four calls give the random ordering several chances to start with either server, and
        // each must still get its echo.
        for (int i = 0; i < 4; i++)
            Assert.Equal(i, random.Call<int>("Echo", i));
    }

    [Fact]
    public void Invoke_AllServersDown_ThrowsTheTransportError()
    {
        // When every address is dead, the transport's WebException is expected to surface
        // directly.
        Assert.Throws<WebException>(() => new TestClient(DeadUrl()).Call("Echo", 1));
        Assert.Throws<WebException>(() => new TestClient(DeadUrl(), DeadUrl()).Call("Echo", 1));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Invoke_WithBlockSize_FetchesTheRestOfTheReplyInBlocks(bool useHttpClient)
    {
        var client = new TestClient(_server.Url) { BlockSize = 64, UseHttpClient = useHttpClient };
        // Random bytes barely compress, so the reply stays above 300 bytes and spans at least five
        // 64-byte blocks: one in the POST reply and four or more fetched by GET.
        var data = SecurityHelper.CreateRandomNumber(300);
        // The fixture's counter is shared with other tests, so the increase is measured from this
        // snapshot.
        int gets = _server.BlockGets;

        Assert.Equal(data, client.Call<byte[]>("Echo", data));
        Assert.Equal("64", _server.LastBlockSize);
        Assert.True(_server.BlockGets - gets >= 4);

        Assert.Equal(data, await client.CallAsync<byte[]>("Echo", data));
        // A reply shorter than a block comes back whole.
        Assert.Equal("x", client.Call<string>("Echo", "x"));
    }
}
