/*
 * Provides the same channel operations as the HttpClient variant, but builds a fresh
 * HttpWebRequest for each call. A static constructor sets process-wide ServicePointManager options
 * once, before the type is first used, and these affect every HttpWebRequest in the process. Posts
 * deflate the buffer straight into the request stream, read the response and inflate it into the
 * receiver. The block variants add the block-size header and follow a result-length header through
 * DownloadRemainingData. The asynchronous paths go through GetResponseWithTimeoutAsync, because
 * HttpWebRequest.Timeout governs only the synchronous GetResponse.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlanix.Standard
{
    public class HttpWebRequestTransferChannel : TransferChannelBase
    {
        /// <summary>
        /// Pause in milliseconds between download retries.
        /// </summary>
        private const int SLEEP_TIME = 100;

        /// <summary>
        /// Accepts a certificate only when no SSL policy errors are reported.
        /// </summary>
        private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            => sslPolicyErrors == SslPolicyErrors.None;

        /// <summary>
        /// Runs once per process. The += adds this callback to any already registered, and the
        /// connection limit is only raised to 512, never lowered.
        /// </summary>
        static HttpWebRequestTransferChannel()
        {
            ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallback;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            if (ServicePointManager.DefaultConnectionLimit < 512)
                ServicePointManager.DefaultConnectionLimit = 512;
        }

        /// <summary>
        /// Returns a new POST request each time. The timeout in milliseconds is truncated to an
        /// int, so 30.5 s becomes 30500. KeepAlive false asks for the connection to be closed after
        /// the response.
        /// </summary>
        protected static HttpWebRequest CreateRequest(string url, TimeSpan timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.Timeout = (int)timeout.TotalMilliseconds;
            request.Proxy = null;
            request.KeepAlive = false;
            request.UserAgent = "FI HttpWebRequest";
            return request;
        }

        /// <summary>
        /// Races the response against a delay of req.Timeout milliseconds. If the delay finishes
        /// first, the request is aborted and the awaited task fails. For example, with a 5000 ms
        /// timeout and a server that answers after 7000 ms, the abort fires at 5000 ms. Cancelling
        /// cts afterwards ends a still-pending delay when the response won.
        /// </summary>
        private static async Task<WebResponse> GetResponseWithTimeoutAsync(HttpWebRequest req)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                Task<WebResponse> task = req.GetResponseAsync();
                if (await Task.WhenAny(task, Task.Delay(req.Timeout, cts.Token)) != task)
                    req.Abort();
                // Cancelled in both cases. When the response arrived first, this stops the delay
                // task from running to its full length.
                cts.Cancel();
                return await task;
            }
        }

        public HttpWebRequestTransferChannel(string url)
            : base(url)
        {
        }

        /// <summary>
        /// Reads the length header through the header indexer, which gives null when it is absent.
        /// Blank or non-Int32 values return null, and the call id may be null.
        /// </summary>
        protected static Tuple<int, string> _GetResponseLength(HttpWebResponse response)
        {
            string sResultLength = response.Headers[HEADER_RESULTLENGTH];
            if (string.IsNullOrWhiteSpace(sResultLength))
                return null;
            Int32 iResultLength;
            if (!Int32.TryParse(sResultLength, out iResultLength))
                return null;
            string sCallID = response.Headers[HEADER_RESULT_CALLID];
            return new Tuple<int, string>(iResultLength, sCallID);
        }

        protected override void PostWithBlock(byte[] buffer, Stream receiver)
        {
            HttpWebRequest req = CreateRequest(this.Url, this.Timeout);
            req.Headers.Add(HEADER_BLOCK_SIZE, this.BlockSize.ToString());
            // Writing into the request stream sends the body. The outer using closes that stream
            // after the deflate trailer is flushed, which must happen before GetResponse.
            using (Stream sr = req.GetRequestStream())
            {
                // leaveOpen is true, so closing zip flushes the compressed data but leaves closing
                // the request stream to the outer using.
                using (DeflateStream zip = new DeflateStream(sr, CompressionMode.Compress, true))
                {
                    zip.Write(buffer, 0, buffer.Length);
                    zip.Close();
                }
            }

            // GetResponse throws WebException for error status codes, so only successful responses
            // reach the decompression below.
            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            {
                using (Stream sr = response.GetResponseStream())
                {
                    Tuple<int, string> rl = _GetResponseLength(response);
                    if (rl == null)
                    {
                        Decompress(sr, receiver);
                        return;
                    }
                    else
                    {
                        // Buffers this first response so its length can be compared with the
                        // announced total in rl.Item1.
                        byte[] bf = ReadBytes(sr);
                        response.Close();
                        // The stream is sized to the announced total. If fewer bytes arrived,
                        // rl.Item2 (the call id), the total and ms go to DownloadRemainingData
                        // before ms is rewound and inflated.
                        MemoryStream ms = new MemoryStream(rl.Item1);
                        ms.Write(bf, 0, bf.Length);
                        if (bf.Length == rl.Item1)
                        {
                            // Rewinds because Write left the position at the end.
                            ms.Position = 0;
                            Decompress(ms, receiver);
                            return;
                        }
                        else
                        {
                            DownloadRemainingData(rl.Item2, rl.Item1, ms);
                            ms.Position = 0;
                            Decompress(ms, receiver);
                            ms.Close();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the whole compressed body in one request and inflates the single response into
        /// receiver.
        /// </summary>
        protected override void PostNormal(byte[] buffer, Stream receiver)
        {
            HttpWebRequest req = CreateRequest(this.Url, this.Timeout);
            using (Stream sr = req.GetRequestStream())
            {
                using (DeflateStream zip = new DeflateStream(sr, CompressionMode.Compress, true))
                {
                    zip.Write(buffer, 0, buffer.Length);
                    zip.Close();
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            {
                using (Stream sr = response.GetResponseStream())
                {
                    Decompress(sr, receiver);
                    sr.Close();
                    response.Close();
                }
            }
        }

        protected override async Task PostNormalAsync(byte[] buffer, Stream receiver)
        {
            HttpWebRequest req = CreateRequest(this.Url, this.Timeout);
            using (Stream sr = await req.GetRequestStreamAsync())
            {
                using (DeflateStream zip = new DeflateStream(sr, CompressionMode.Compress, true))
                {
                    await zip.WriteAsync(buffer, 0, buffer.Length);
                    zip.Close();
                }
            }

            // Uses the timeout race because req.Timeout is not applied to GetResponseAsync on its
            // own.
            var r = await GetResponseWithTimeoutAsync(req);
            using (HttpWebResponse response = (HttpWebResponse)r)
            {
                using (Stream sr = response.GetResponseStream())
                {
                    await DecompressAsync(sr, receiver);
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Asynchronous block post, with the same length handling as PostWithBlock.
        /// </summary>
        protected override async Task PostWithBlockAsync(byte[] buffer, Stream receiver)
        {
            HttpWebRequest req = CreateRequest(this.Url, this.Timeout);
            req.Headers.Add(HEADER_BLOCK_SIZE, this.BlockSize.ToString());
            using (Stream sr = await req.GetRequestStreamAsync())
            {
                using (DeflateStream zip = new DeflateStream(sr, CompressionMode.Compress, true))
                {
                    await zip.WriteAsync(buffer, 0, buffer.Length);
                    zip.Close();
                }
            }
            var s = await GetResponseWithTimeoutAsync(req);
            using (HttpWebResponse response = (HttpWebResponse)s)
            {
                using (Stream sr = response.GetResponseStream())
                {
                    Tuple<int, string> rl = _GetResponseLength(response);
                    if (rl == null)
                    {
                        // No length header was found, so the body is inflated directly from the
                        // network stream.
                        await DecompressAsync(sr, receiver);
                        response.Close();
                        return;
                    }
                    else
                    {
                        // Buffers the first part for comparison with the announced total.
                        byte[] bf = await ReadBytesAsync(sr);                        
                        response.Close();
                        MemoryStream ms = new MemoryStream(rl.Item1);
                        ms.Write(bf, 0, bf.Length);
                        if (bf.Length == rl.Item1)
                        {
                            ms.Position = 0;
                            Decompress(ms, receiver);
                            return;
                        }
                        else
                        {
                            await DownloadRemainingDataAsync(rl.Item2, rl.Item1, ms);
                            ms.Position = 0;
                            await DecompressAsync(ms, receiver);
                            ms.Close();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new GET request on every attempt, since an HttpWebRequest cannot be sent twice.
        /// Every exception type is caught. Failures on attempts 1 and 2 sleep SLEEP_TIME, and the
        /// third rethrows.
        /// </summary>
        protected override byte[] GetBytesFromServer(string url, TimeSpan timeout)
        {
            int trytimes = 0;
            byte[] bResult;
            while (true)
            {
                trytimes++;
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "GET";
                    req.ContentType = "application/octet-stream";
                    req.Timeout = (int)timeout.TotalMilliseconds;
                    req.Proxy = null;
                    req.UserAgent = "FI HttpWebRequest";
                    using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                    {
                        using (Stream sr = response.GetResponseStream())
                        {
                            bResult = ReadBytes(sr);
                        }
                        // Leaves the loop only after the whole body has been read into bResult.
                        break;
                    }
                }
                catch
                {
                    if (trytimes >= 3)
                        throw;
                    Thread.Sleep(SLEEP_TIME);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Asynchronous form of GetBytesFromServer. The timeout is enforced through
        /// GetResponseWithTimeoutAsync, so an aborted slow attempt also counts toward the three
        /// tries.
        /// </summary>
        protected override async Task<byte[]> GetBytesFromServerAsync(string url, TimeSpan timeout)
        {
            int trytimes = 0;
            byte[] bResult;
            while (true)
            {
                trytimes++;
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "GET";
                    req.ContentType = "application/octet-stream";
                    req.Timeout = (int)timeout.TotalMilliseconds;
                    req.Proxy = null;
                    req.UserAgent = "FI HttpWebRequest";
                    var r = await GetResponseWithTimeoutAsync(req);
                    using (HttpWebResponse response = (HttpWebResponse)r)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            bResult = await ReadBytesAsync(stream);
                        }
                        break;
                    }
                }
                catch
                {
                    if (trytimes >= 3)
                        throw;
                    Thread.Sleep(SLEEP_TIME);
                }
            }
            return bResult;
        }
    }
}
