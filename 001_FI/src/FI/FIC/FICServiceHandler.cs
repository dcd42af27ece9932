/*
 * Handles HTTP requests asynchronously by moving each one onto a thread-pool worker: the begin
 * call only creates a FICAsyncService, whose constructor queues the work and returns itself as the
 * pending IAsyncResult. The worker inflates the Deflate-compressed request body, hands the bytes
 * with client host, address and agent to a ServiceProcessor, and writes its reply
 * Deflate-compressed as an octet stream. Completion is signalled by setting IsCompleted and
 * invoking the ASP.NET callback, which happens after success and after failure alike.
 */
using Zenlanix.ServiceModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Web;

namespace FI.FIC
{
    public class FICServiceHandler : IHttpAsyncHandler
    {
        public bool IsReusable
        {
            // False, so ASP.NET does not reuse a handler instance for another request.
            get { return false; }
        }

        public System.IAsyncResult BeginProcessRequest(HttpContext context, System.AsyncCallback cb, object extraData)
        {
            return new FICAsyncService(context, cb, extraData);
        }

        public void EndProcessRequest(System.IAsyncResult result)
        {
        }

        public void ProcessRequest(HttpContext context)
        {
            // Only the asynchronous path is supported; synchronous dispatch throws.
            throw new System.NotSupportedException();
        }
    }

    class FICAsyncService : System.IAsyncResult
    {
        private const string CONTENT_TYPE = "application/octet-stream";

        private bool iscompleted;
        private object state;
        private System.AsyncCallback Callback;
        private HttpContext Context;

        /// <summary>
        /// Reads the inflated data in 1024-byte chunks until Read returns 0; leaveOpen is true, so
        /// disposing the DeflateStream does not close the request's input stream.
        /// </summary>
        private static byte[] Decompress(Stream ms)
        {
            using (DeflateStream data = new DeflateStream(ms, CompressionMode.Decompress, true))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    byte[] buffer = new byte[1024];
                    int count = 0;
                    do
                    {
                        count = data.Read(buffer, 0, 1024);
                        if (count != 0)
                            outputStream.Write(buffer, 0, count);
                    } while (count != 0);

                    return outputStream.ToArray();
                }
            }
        }

        public FICAsyncService(HttpContext context, System.AsyncCallback cb, object extraData)
        {
            this.iscompleted = false;
            this.Callback = cb;
            this.state = extraData;
            this.Context = context;

            // The fields are all set above before queuing because the worker may start at once;
            // BeginProcessRequest returns without waiting for it.
            System.Threading.ThreadPool.QueueUserWorkItem(e =>
            {
                ProcessRequest();
            }, null);
        }

        private static string GetUserHostAddress(HttpRequest request)
        {
            if (request == null)
                return string.Empty;

            // A "client-ip" header takes precedence over the connection address; a blank or
            // missing header falls back, and the result is never null.
            string ip = request.Headers["client-ip"];

            if (string.IsNullOrWhiteSpace(ip))
                ip = request.UserHostAddress;

            return ip ?? string.Empty;
        }

        private void ProcessRequest()
        {

            byte[] inBytes;

            try
            {
                inBytes = Decompress(Context.Request.InputStream);
                string userHostAddress = GetUserHostAddress(Context.Request);
                string userHostName = Context.Request.UserHostName;
                string userAgent = Context.Request.UserAgent;
                NetRequestObject inObj = new NetRequestObject();
                var processor = new ServiceProcessor();
                // The host name is used as the client name when present, otherwise the address; a
                // missing user agent becomes an empty string.
                var retBytes = processor.ProcessRequest(userHostName == null ? userHostAddress : userHostName
                    , userHostAddress, userAgent == null ? string.Empty : userAgent, inBytes);
                Context.Response.ContentType = CONTENT_TYPE;
                // leaveOpen true keeps the response stream usable for the Flush below; closing the
                // compressor writes its final block first.
                using (DeflateStream ds = new DeflateStream(Context.Response.OutputStream, CompressionMode.Compress, true))
                {
                    ds.Write(retBytes, 0, retBytes.Length);
                    ds.Close();
                }
                Context.Response.Flush();
            }
            catch (System.Exception ex)
            {
                // Any failure, including a malformed compressed body, yields status 500 and an
                // asynchronous log entry; the request is still completed below.
                Context.Response.StatusCode = 500;
                FIC.FICHostEnvironment.WriteLogAsyc("Error", "FIC Service", this.GetType().FullName + ".ProcessRequest()", "Error occurred while processing client request", ex.ToString());
            }

            if (Context.Response.IsClientConnected)
            {
                if (Context.ApplicationInstance != null)
                    Context.ApplicationInstance.CompleteRequest();
                else
                    Context.Response.End();
            }

            iscompleted = true;
            if (Callback != null)
                Callback(this);
        }

        public object AsyncState
        {
            get { return this.state; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return null; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return iscompleted; }
        }
    }
}
