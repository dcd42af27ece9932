/*
 * Starts an HttpListener on a free loopback port and serves each POST on a background thread. It
 * inflates the body into a NetRequest, queues it for Take, and sends back the deflated bytes of
 * whatever NetResponse Answer returns. Tests swap Answer between calls and read requests in
 * arrival order.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zenlanix.Standard;

namespace Tests.ZenlanixFleetServices
{
    // A Fleet endpoint on 127.0.0.1 speaking 007's wire: the POST body is a raw-deflated
    // NetRequest, the answer a raw-deflated NetResponse. It keeps every request it is sent.
    sealed class FleetServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly BlockingCollection<NetRequest> requests = new BlockingCollection<NetRequest>();
        public readonly string Url;
        /// <summary>
        /// Read once per request, so tests can replace it between calls; the default answers with
        /// an empty response.
        /// </summary>
        public Func<NetRequest, NetResponse> Answer = r => new NetResponse();

        public FleetServer()
        {
            // Binding port 0 lets the OS pick an unused port, which is read and released before
            // HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public string[] Servers => new[] { Url };

        public static NetResponse Ok(object result) => new NetResponse { Result = result };

        // The next request that reached the server (waits for calls made on another thread).
        public NetRequest Take()
        {
            NetRequest r;
            if (!requests.TryTake(out r, 10000))
                throw new TimeoutException("no request reached the server");
            return r;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, which ends the loop and its
                // thread.
                try { ctx = listener.GetContext(); }
                catch { return; }
                // If handling fails the response is aborted, so the client gets a broken
                // connection rather than waiting, and the loop keeps serving.
                try { Handle(ctx); } catch { ctx.Response.Abort(); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var request = new NetRequest();
            using (var ms = new MemoryStream())
            {
                using (var zip = new DeflateStream(ctx.Request.InputStream, CompressionMode.Decompress))
                    zip.CopyTo(ms);
                ms.Position = 0;
                request.Deserialize(ms);
            }
            // The request is queued before Answer runs, so Take still gets it even when Answer
            // throws.
            requests.Add(request);
            byte[] reply = Answer(request).Serialize();
            byte[] body;
            using (var ms = new MemoryStream())
            {
                // The DeflateStream is disposed before ToArray, which writes its final compressed
                // block; leaveOpen leaves ms to its own using.
                using (var zip = new DeflateStream(ms, CompressionMode.Compress, true))
                    zip.Write(reply, 0, reply.Length);
                body = ms.ToArray();
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
