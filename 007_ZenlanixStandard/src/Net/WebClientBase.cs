/*
 * Sends a byte payload by HTTP POST to one of several server addresses, deflate-compressing the
 * request body and inflating the response. PostToServer(byte[]) picks a random starting server,
 * tries each address once in round-robin order and returns the first successful reply. The inner
 * overload compresses, writes and reads for one request built by CreateRequest. Subclasses can
 * override any of these three virtual steps.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;

namespace Zenlanix.Standard.Net
{
    public class WebClientBase
    {
        #region static
        /// <summary>
        /// Returns a value in 0..max-1 by taking 8 cryptographic random bytes modulo max; a max of
        /// 0 or 1 gives 0.
        /// </summary>
        private static int Random(int max)
        {
            if (max <= 1)
            {
                return 0;
            }
            using (var r1 = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] d = new byte[8];
                r1.GetBytes(d);
                int v = (int)(BitConverter.ToUInt64(d, 0) % (UInt64)max);
                d = null;
                return v;
            }
        }
        /// <summary>
        /// Advances an index and wraps it to the start; for length 3, index 2 steps to 0.
        /// </summary>
        private static int StepOne(int length, int index)
        {
            int v = index + 1;
            if (v >= length)
            {
                v = 0;
            }
            return v;
        }
        private static byte[] Compress(byte[] data)
        {
            if (data == null || data.Length == 0) return data;

            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so ms can still be read after the deflate stream closes. Close
                // must come before ToArray so the final compressed block is flushed.
                using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                {
                    ds.Write(data, 0, data.Length);
                    ds.Close();
                    var r = ms.ToArray();
                    ms.Close();
                    return r;
                }
            }
        }
        private static byte[] Decompress(Stream ms)
        {
            using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress, true))
            using (MemoryStream buffer = new MemoryStream())
            {
                var t1 = new byte[1024];
                int v = 0;
                do
                {
                    v = ds.Read(t1, 0, 1024);
                    if (v != 0)
                    {
                        buffer.Write(t1, 0, v);
                    }
                } while (v != 0);
                return buffer.ToArray();
            }
        }
        #endregion
        #region protected
        /// <summary>
        /// With three servers and a random start of 1, the order is 1, 2, 0, and the loop stops
        /// when the index wraps back to the start. If all fail, the exception from the last attempt
        /// is thrown. Closing a WebException's response frees its connection before the next try.
        /// </summary>
        protected virtual byte[] PostToServer(byte[] data)
        {
            Exception ex = null;
            int startindex = Random(ServerAddresses.Length);
            int currindex = startindex;
            do
            {
                HttpWebRequest r1 = CreateRequest(ServerAddresses[currindex]);
                try
                {
                    return PostToServer(r1, data);
                }
                catch (Exception er)
                {
                    ex = er;
                    (er as WebException)?.Response?.Close();
                }
                currindex = StepOne(ServerAddresses.Length, currindex);
            } while (currindex != startindex);
            throw ex;
        }
        protected virtual byte[] PostToServer(HttpWebRequest request, byte[] data)
        {
            byte[] cdata = Compress(data);
            request.ContentLength = cdata.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(cdata, 0, cdata.Length);
            }
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (Stream responseStream = response.GetResponseStream())
            {
                var d = Decompress(responseStream);
                response.Close();
                return d;
            }
        }

		protected virtual HttpWebRequest CreateRequest(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/octet-stream";
			// Timeout is in seconds and is converted to milliseconds, so 30 becomes 30000 ms;
			// values of zero or less fall back to 100 seconds.
			request.Timeout = (Timeout > 0 ? Timeout * 1000 : 100 * 1000);
			return request;
		}
        #endregion
        #region public
        public WebClientBase(string[] servers)
        {
            this.ServerAddresses = servers;
        }

        public string[] ServerAddresses { get; private set; }
        public int Timeout { get; set; } = 100;
        #endregion
    }
}
