/*
 * Sends compressed request bodies and downloads byte arrays over one process-wide HttpClient,
 * which every instance shares and which is built lazily on first use. Each post deflate-compresses
 * the caller's buffer into a memory stream, posts it to the channel's Url and checks the status
 * code. It then inflates the response into the caller's stream with the base class's Decompress.
 * The block variants also send a block-size header. When the reply announces a total result
 * length, they buffer what arrived and hand the rest to DownloadRemainingData before inflating. A
 * handler passed to InitClientHandler is used only if it is set before the first client is
 * created.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlanix.Standard
{
    public class HttpClientTransferChannel : TransferChannelBase
    {
        /// <summary>
        /// Pause in milliseconds between failed download attempts in the retry loops.
        /// </summary>
        private const int SLEEP_TIME = 100;

        /// <summary>
        /// Shared by all instances and threads. It is created once by CreateHttpClient, so the
        /// timeout and handler in effect at that first call stay for the life of the process.
        /// </summary>
        static HttpClient _Client = null;
        /// <summary>
        /// Lock object that guards the one-time creation of _Client.
        /// </summary>
        static object _sycobj = new object();
        /// <summary>
        /// Handler supplied through InitClientHandler. When it is set, CreateHttpClientHandler
        /// returns it instead of building its own default.
        /// </summary>
        static HttpClientHandler _ClientHandler = null;

        /// <summary>
        /// Takes effect only if called before the first CreateHttpClient call, because the handler
        /// is read only when _Client is built.
        /// </summary>
        public static void InitClientHandler(HttpClientHandler handler)
        {
            _ClientHandler = handler;
        }

        public HttpClientTransferChannel(string url)
            : base(url)
        {

        }

        /// <summary>
        /// Returns the injected handler if there is one. Otherwise it builds a handler that allows
        /// TLS 1.0 to 1.2, bypasses any proxy, checks certificates through
        /// ServerCertificateCustomValidation and allows up to 512 connections per server.
        /// </summary>
        private static HttpClientHandler CreateHttpClientHandler()
        {
            if (_ClientHandler != null)
                return _ClientHandler;
            HttpClientHandler handler = new HttpClientHandler();
            handler.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            handler.UseProxy = false;
            handler.ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation;
            handler.MaxConnectionsPerServer = 512;
            return handler;
        }

        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the client exists, and
        /// the inner test stops two threads that both passed the first test from each building a
        /// client. The timeout is applied only at creation, so later callers with a different
        /// timeout get the existing client unchanged.
        /// </summary>
        protected static HttpClient CreateHttpClient(TimeSpan timeout)
        {
            if (_Client == null)
            {
                lock (_sycobj)
                {
                    if (_Client == null)
                    {
                        HttpClient client = new HttpClient(CreateHttpClientHandler());
                        client.Timeout = timeout;
                        // The User-Agent header is added once to the shared client's defaults, so
                        // it goes out on every request from every instance.
                        client.DefaultRequestHeaders.Add("User-Agent", "FI HttpClient");
                        _Client = client;
                    }
                }
            }
            return _Client;
        }

        /// <summary>
        /// Accepts the server certificate only when sslErrors is None, so a name mismatch, chain
        /// error or missing certificate rejects the connection.
        /// </summary>
        private static bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors) => sslErrors == SslPolicyErrors.None;

        /// <summary>
        /// Blocks on the asynchronous HttpClient calls through Result, so the caller's thread waits
        /// for the whole round trip.
        /// </summary>
        protected override void PostNormal(byte[] buffer, Stream responsedatareceriver)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, this.Url))
            {
                using (MemoryStream src = new MemoryStream())
                {
                    // leaveOpen is true so that closing the deflate stream writes its final block
                    // without disposing src, which is still needed as the request content.
                    using (DeflateStream zip = new DeflateStream(src, CompressionMode.Compress, true))
                    {
                        zip.Write(buffer, 0, buffer.Length);
                        // Closing here flushes the deflate trailer into src. Without it the
                        // request would carry an incomplete compressed stream.
                        zip.Close();
                    }
                    // Rewinds so that StreamContent reads the compressed bytes from the start
                    // rather than from the end where Write left off.
                    src.Position = 0;

                    msg.Content = new StreamContent(src);
                    Task<HttpResponseMessage> result = client.SendAsync(msg);
                    // Throws for a non-success status before any response body is read or
                    // decompressed.
                    result.Result.EnsureSuccessStatusCode();

                    using (Stream response = result.Result.Content.ReadAsStreamAsync().Result)
                    {
                        // The response body is treated as deflate data and inflated into the
                        // caller's stream.
                        Decompress(response, responsedatareceriver);
                        response.Close();
                        src.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as PostNormal, but awaits each step instead of blocking on
        /// Result.
        /// </summary>
        protected override async Task PostNormalAsync(byte[] buffer, Stream responsedatareceriver)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, this.Url))
            {
                using (MemoryStream src = new MemoryStream())
                {
                    using (DeflateStream zip = new DeflateStream(src, CompressionMode.Compress, true))
                    {
                        await zip.WriteAsync(buffer, 0, buffer.Length);
                        zip.Close();
                    }
                    src.Position = 0;

                    msg.Content = new StreamContent(src);
                    HttpResponseMessage result = await client.SendAsync(msg);
                    result.EnsureSuccessStatusCode();

                    using (Stream response = await result.Content.ReadAsStreamAsync())
                    {
                        Decompress(response, responsedatareceriver);
                        response.Close();
                        src.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The client is obtained with this.Timeout, which applies only if this call is the one
        /// that creates the shared client.
        /// </summary>
        protected override byte[] GetBytesFromServer(string url, TimeSpan timeout)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            int trytimes = 0;
            byte[] bResult;
            while (true)
            {
                trytimes++;
                try
                {
                    bResult = client.GetByteArrayAsync(url).Result;
                }
                catch (HttpRequestException)
                {
                    // trytimes counts attempts. A failure on the first or second attempt sleeps
                    // SLEEP_TIME and loops, while the third failure rethrows.
                    if (trytimes >= 3)
                        throw;
                    Thread.Sleep(SLEEP_TIME);
                    continue;
                }
                break;
            }
            return bResult;
        }

        /// <summary>
        /// Attempts at most three GETs. For example, failures on attempts 1 and 2 each wait 100 ms,
        /// and a third HttpRequestException propagates to the caller. Exceptions of any other type
        /// are not caught and end the loop at once.
        /// </summary>
        protected override async Task<byte[]> GetBytesFromServerAsync(string url, TimeSpan timeout)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            int trytimes = 0;
            byte[] bResult;
            while (true)
            {
                trytimes++;
                try
                {
                    bResult = await client.GetByteArrayAsync(url);
                }
                catch (HttpRequestException)
                {
                    if (trytimes >= 3)
                        throw;
                    Thread.Sleep(SLEEP_TIME);
                    continue;
                }
                break;
            }
            return bResult;
        }

        /// <summary>
        /// Adds HEADER_BLOCK_SIZE so the response may arrive in parts. The response headers then
        /// say whether more data has to be fetched.
        /// </summary>
        protected override void PostWithBlock(byte[] buffer, Stream responsedatareceriver)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, this.Url))
            {
                msg.Headers.Add(HEADER_BLOCK_SIZE, this.BlockSize.ToString());
                using (MemoryStream src = new MemoryStream())
                {
                    using (DeflateStream zip = new DeflateStream(src, CompressionMode.Compress, true))
                    {
                        zip.Write(buffer, 0, buffer.Length);
                        zip.Close();
                    }
                    src.Position = 0;

                    msg.Content = new StreamContent(src);
                    Task<HttpResponseMessage> result = client.SendAsync(msg);
                    result.Result.EnsureSuccessStatusCode();
                    // Null when there is no usable result-length header. In that case the body is
                    // treated as the complete compressed result.
                    var rl = _GetResponseLength(result.Result);
                    using (Stream response = result.Result.Content.ReadAsStreamAsync().Result)
                    {
                        if (rl == null)
                        {
                            Decompress(response, responsedatareceriver);
                            response.Close();
                            src.Close();
                            return;
                        }
                        else
                        {
                            // Reads everything in this first response. rl.Item1 is the total
                            // compressed length the server announced.
                            byte[] bf = ReadBytes(response);
                            response.Close();
                            // The capacity is set to the announced total. For example, with a
                            // total of 10000 and 4096 bytes read, the lengths differ, so rl.Item2
                            // (the call id), 10000 and mms go to DownloadRemainingData. mms is
                            // then rewound and inflated, so it is expected to hold the full result
                            // by then.
                            MemoryStream mms = new MemoryStream(rl.Item1);
                            mms.Write(bf, 0, bf.Length);
                            // If the first response already holds the announced length, nothing
                            // more is requested.
                            if (bf.Length == rl.Item1)
                            {
                                // Rewinds because Write left the position at the end of the copied
                                // bytes.
                                mms.Position = 0;
                                Decompress(mms, responsedatareceriver);
                                return;
                            }
                            else
                            {
                                DownloadRemainingData(rl.Item2, rl.Item1, mms);
                                mms.Position = 0;
                                Decompress(mms, responsedatareceriver);
                                mms.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronous form of PostWithBlock, with the same header handling and length check.
        /// </summary>
        protected override async Task PostWithBlockAsync(byte[] buffer, Stream responsedatareceriver)
        {
            HttpClient client = CreateHttpClient(this.Timeout);
            using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, this.Url))
            {
                msg.Headers.Add(HEADER_BLOCK_SIZE, this.BlockSize.ToString());
                using (MemoryStream src = new MemoryStream())
                {
                    using (DeflateStream zip = new DeflateStream(src, CompressionMode.Compress, true))
                    {
                        await zip.WriteAsync(buffer, 0, buffer.Length);
                        zip.Close();
                    }
                    src.Position = 0;
                    msg.Content = new StreamContent(src);
                    HttpResponseMessage result = await client.SendAsync(msg);
                    result.EnsureSuccessStatusCode();
                    // Headers are read before the body stream, and a null result selects the
                    // direct-inflate path.
                    var rl = _GetResponseLength(result);
                    using (Stream response = await result.Content.ReadAsStreamAsync())
                    {
                        if (rl == null)
                        {
                            await DecompressAsync(response, responsedatareceriver);
                            response.Close();
                            src.Close();
                            return;
                        }
                        else
                        {
                            // Buffers the first part so its length can be compared with rl.Item1.
                            byte[] bf = await ReadBytesAsync(response);                            
                            response.Close();
                            MemoryStream ms = new MemoryStream(rl.Item1);
                            ms.Write(bf, 0, bf.Length);
                            if (bf.Length == rl.Item1)
                            {
                                ms.Position = 0;
                                Decompress(ms, responsedatareceriver);
                                return;
                            }
                            else
                            {
                                await DownloadRemainingDataAsync(rl.Item2, rl.Item1, ms);
                                ms.Position = 0;
                                await DecompressAsync(ms, responsedatareceriver);
                                ms.Close();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the response headers case-insensitively and takes the first value of the
        /// result-length and call-id headers. It returns null when the length is missing, blank or
        /// not a valid Int32, for example "12abc" or "3000000000". The call id may be null.
        /// </summary>
        private static Tuple<int, string> _GetResponseLength(HttpResponseMessage response)
        {
            string sResultLength = null;
            string sCallID = null;
            foreach (var h in response.Headers)
            {
                if (string.Equals(h.Key, HEADER_RESULTLENGTH, StringComparison.OrdinalIgnoreCase))
                    sResultLength = h.Value.First();
                else if (string.Equals(h.Key, HEADER_RESULT_CALLID, StringComparison.OrdinalIgnoreCase))
                    sCallID = h.Value.First();
            }

            if (string.IsNullOrWhiteSpace(sResultLength))
                return null;
            Int32 iResultLength;
            if (!Int32.TryParse(sResultLength, out iResultLength))
                return null;
            return new Tuple<int, string>(iResultLength, sCallID);
        }
    }
}
