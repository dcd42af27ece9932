/*
 * Runs a loopback HTTP listener that stands in for the credential service. A background thread
 * takes each request, inflates the raw-deflate body into a NetRequest and records it in Requests.
 * It then asks Reply for a NetResponse and sends that back deflated. Tests set Reply before making
 * calls and read Requests afterwards, locking the list because the serving thread appends to it.
 * Dispose closes the listener, which makes the blocked GetContext throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zenlanix.Standard;

namespace Tests.ZenlanixServiceCredential
{
    // A credential service on 127.0.0.1 speaking the clients' wire format: the raw-deflate POST
    // body is a NetRequest, the raw-deflate reply a NetResponse. Reply decides what each call gets.
    sealed class CredentialServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly List<NetRequest> Requests = new List<NetRequest>();
        /// <summary>
        /// The default answers every call with an empty NetResponse.
        /// </summary>
        public Func<NetRequest, NetResponse> Reply = r => new NetResponse();
        public string Url { get; }

        public CredentialServer()
        {
            // HttpListener prefixes must end with a slash, so the path carries one.
            Url = "http://127.0.0.1:" + FreePort() + "/credential/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread lets the test run exit even while Serve is blocked in
            // GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static NetResponse Ok(object result) => new NetResponse { Result = result };

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // Any failure here ends the serving thread, including the one raised when Dispose
                // closes the listener.
                try { ctx = _listener.GetContext(); } catch { return; }
                NetResponse response;
                try
                {
                    var request = new NetRequest();
                    using (var ms = new MemoryStream())
                    {
                        using (var zip = new DeflateStream(ctx.Request.InputStream, CompressionMode.Decompress))
                            zip.CopyTo(ms);
                        ms.Position = 0;
                        request.Deserialize(ms);
                    }
                    lock (Requests) Requests.Add(request);
                    response = Reply(request);
                }
                catch (Exception ex)
                {
                    // A body that will not inflate or deserialize, or a Reply that throws, still
                    // gets an answer: ErrorCode -1 with the exception's message.
                    response = new NetResponse { ErrorCode = -1, ErrorMessage = ex.Message };
                }
                byte[] body = response.Serialize();
                using (var packed = new MemoryStream())
                {
                    // leaveOpen true keeps packed usable after the deflater is disposed. Disposing
                    // it first flushes the final block, so packed.Length is the full compressed
                    // size.
                    using (var zip = new DeflateStream(packed, CompressionMode.Compress, true))
                        zip.Write(body, 0, body.Length);
                    ctx.Response.ContentType = "application/octet-stream";
                    ctx.Response.ContentLength64 = packed.Length;
                    ctx.Response.OutputStream.Write(packed.ToArray(), 0, (int)packed.Length);
                }
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
