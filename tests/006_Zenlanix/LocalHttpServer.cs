/*
 * Runs a minimal HTTP server for tests on a loopback port chosen at construction. A background
 * thread takes each request and reads the body, inflated with raw deflate when enabled. It passes
 * the body to the handler and writes the handler's bytes back as application/octet-stream,
 * deflated in the same mode. Dispose stops the listener, which ends the loop.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.ZenlanixCore
{
    /// <summary>Test-only HTTP endpoint on 127.0.0.1 (free port) that hands each POST body to a handler.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<byte[], byte[]> _handler;
        readonly bool _deflate;
        public string Url { get; }
        public string LastContentType { get; private set; }

        public LocalHttpServer(Func<byte[], byte[]> handler, bool deflate)
        {
            _handler = handler;
            _deflate = deflate;
            Url = "http://127.0.0.1:" + FreePort() + "/svc/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread does not keep the test process alive if Dispose is never called.
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // HttpListener can bind the same port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is stopped or closed, and that is how the
                // loop exits.
                try { ctx = _listener.GetContext(); } catch { return; }
                try
                {
                    // Written from the listener thread; tests read it only after their call has
                    // returned.
                    LastContentType = ctx.Request.ContentType;
                    byte[] body;
                    using (var ms = new MemoryStream())
                    {
                        Stream s = ctx.Request.InputStream;
                        if (_deflate) s = new DeflateStream(s, CompressionMode.Decompress);
                        s.CopyTo(ms);
                        body = ms.ToArray();
                    }
                    byte[] reply = _handler(body);
                    if (_deflate)
                    {
                        using (var ms = new MemoryStream())
                        {
                            // leaveOpen keeps ms usable after the deflate stream is disposed.
                            // Disposing it flushes the final compressed block before ToArray runs.
                            using (var ds = new DeflateStream(ms, CompressionMode.Compress, true)) ds.Write(reply, 0, reply.Length);
                            reply = ms.ToArray();
                        }
                    }
                    ctx.Response.ContentType = "application/octet-stream";
                    ctx.Response.ContentLength64 = reply.Length;
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
                catch { try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { } }
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending GetContext throw, which ends the background
            // loop.
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
