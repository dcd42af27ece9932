/*
 * Sends a byte payload to an HTTP endpoint as a raw-deflate-compressed POST body and returns the
 * deflate-decompressed response body. Invoke compresses the input, then drives the request through
 * three asynchronous steps: opening the request stream, writing the body and getting the response.
 * It polls each step every 10 ms against the same millisecond limit derived from Timeout. Compress
 * and Decompress are the static helpers on either side of the network exchange. Url and Timeout
 * are read on every call, so changes take effect on the next Invoke.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// Foresight HTTP 通道信道实现.
    /// </summary>
    public class ForesightHttpChannel
        : INetChannel
    {
        /// <summary>
        /// 访问的URL地址.
        /// </summary>
        public string Url
        {
            set;
            get;
        }

        /// <summary>
        /// 访问的超时时间. 以秒为单位.
        /// </summary>
        public int Timeout = 20;

        /// <summary>
        ///  访问的URL地址.
        /// </summary>
        /// <param name="url"></param>
        public ForesightHttpChannel(string url)
        {
            this.Url = url;
        }

        /// <summary>
        /// 压缩数据.
        /// </summary>
        /// <param name="data">待压缩的数据.</param>
        /// <returns>压缩后的数据.</returns>
        private static byte[] Compress(byte[] data)
        {
            // Null or empty input is returned as is, without creating a deflate stream.
            if (data == null || data.Length == 0)
            {
                return data;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so that closing the deflate stream, which flushes its final
                // block, leaves ms readable for ToArray.
                using (DeflateStream compessedzipStream = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    compessedzipStream.Write(data, 0, data.Length);
                    // Close must come before ToArray; without it the last compressed block would
                    // still be buffered and the output would be truncated.
                    compessedzipStream.Close();
                    byte[] outs = ms.ToArray();
                    ms.Close();
                    return outs;
                }
            }
        }

        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="ms">压缩的数据缓冲.</param>
        /// <returns>解压出来的数据.</returns>
        private static byte[] Decompress(Stream ms)
        {
            // leaveOpen is true, so the stream passed in is disposed by its owner (the response
            // stream's using block in Invoke), not here.
            using (DeflateStream decompessedzipStream = new DeflateStream(ms, CompressionMode.Decompress, true))
            {
                using (MemoryStream decomp = new MemoryStream())
                {
                    byte[] bytes = new byte[1024];
                    int count = 0;
                    // Copies in 1024-byte chunks until Read returns 0, which marks the end of the
                    // decompressed data; the total size is not known in advance.
                    do
                    {
                        count = decompessedzipStream.Read(bytes, 0, 1024);
                        if (count != 0)
                        {
                            decomp.Write(bytes, 0, count);
                        }
                    }
                    while (count != 0);
                    return decomp.ToArray();
                }
            }
        }

        /// <summary>
        /// 调用服务.
        /// </summary>
        /// <param name="data">请求数据.</param>
        /// <returns>服务返回的数据.</returns>
        public byte[] Invoke(byte[] data)
        {
            byte[] zipdata = Compress(data);
            HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(Url);
            webrequest.Method = "POST";
            webrequest.ContentType = "application/octet-stream";

            // Timeout is in seconds and HttpWebRequest.Timeout in milliseconds: the default 20
            // becomes 20000 ms, while zero or any negative value falls back to 100000 ms (100
            // seconds).
            webrequest.Timeout = Timeout > 0 ? Timeout * 1000 : 100 * 1000;

            // ContentLength is the compressed size, not the length of the caller's data.
            webrequest.ContentLength = zipdata.Length;
            DateTime Start = DateTime.Now;
            var result = webrequest.BeginGetRequestStream(null, null);
            // Polls every 10 ms. If the stream is not available within webrequest.Timeout
            // milliseconds, the request is aborted and a WebException with status Timeout is
            // thrown.
            while (!result.IsCompleted)
            {
                if ((DateTime.Now - Start).TotalMilliseconds > webrequest.Timeout)
                {
                    webrequest.Abort();
                    throw new WebException("Access network timed out", WebExceptionStatus.Timeout);
                }
                Thread.Sleep(10);
            }
            using (Stream reqStream = webrequest.EndGetRequestStream(result))
            {
                // The clock restarts here, so the write gets the full limit on its own, whatever
                // time opening the stream took.
                Start = DateTime.Now;
                var asyncWrite = reqStream.BeginWrite(zipdata, 0, zipdata.Length, null, null);
                while (!asyncWrite.IsCompleted)
                {
                    if ((DateTime.Now - Start).TotalMilliseconds > webrequest.Timeout)
                    {
                        webrequest.Abort();
                        throw new WebException("Access network timed out", WebExceptionStatus.Timeout);
                    }
                    Thread.Sleep(10);
                }
                reqStream.EndWrite(asyncWrite);
                reqStream.Flush();
            }

            // Opening the request stream, writing the body and waiting for the response are each
            // checked against the timeout.
            Start = DateTime.Now;
            var getResponse = webrequest.BeginGetResponse(null, null);
            while (!getResponse.IsCompleted)
            {
                if ((DateTime.Now - Start).TotalMilliseconds > webrequest.Timeout)
                {
                    webrequest.Abort();
                    throw new WebException("Access network timed out", WebExceptionStatus.Timeout);
                }
                Thread.Sleep(10);
            }
            HttpWebResponse myResponse = (HttpWebResponse)webrequest.EndGetResponse(getResponse);

            byte[] returndata = null;
            using (Stream respStream = myResponse.GetResponseStream())
            {
                // The body is read as raw deflate, the same format Compress produces for the
                // request body.
                returndata = Decompress(respStream);
                myResponse.Close();
            }
            return returndata;
        }
    }
}
