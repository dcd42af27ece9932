using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zenlanix.Standard
{
    /// <summary>
    /// Carries a serialized request to one server address and writes the decompressed reply into
    /// the caller's stream, rewound for reading. Request and reply bodies are raw deflate data.
    /// With a positive BlockSize the server may send a large reply in blocks: the first reply then
    /// carries the total length and a call ID, and the rest is fetched with GET requests.
    /// </summary>
    public abstract class TransferChannelBase
    {
        public const string HEADER_BLOCK_SIZE = "FI-BlockSize";
        public const string HEADER_RESULTLENGTH = "FI-ResultLength";
        public const string HEADER_RESULT_CALLID = "FI-ResultCallID";

        public string Url { get; private set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(200);
        public int BlockSize { get; set; } = -1;

        protected TransferChannelBase(string url)
        {
            this.Url = url;
        }

        public void Post(byte[] buffer, Stream dest)
        {
            if (this.BlockSize > 0)
                PostWithBlock(buffer, dest);
            else
                PostNormal(buffer, dest);
            if (dest.CanSeek)
                dest.Position = 0;
        }

        public async Task PostAsync(byte[] buffer, Stream dest)
        {
            if (this.BlockSize > 0)
                await PostWithBlockAsync(buffer, dest);
            else
                await PostNormalAsync(buffer, dest);
            if (dest.CanSeek)
                dest.Position = 0;
        }

        protected abstract void PostNormal(byte[] buffer, Stream receiver);
        protected abstract Task PostNormalAsync(byte[] buffer, Stream receiver);
        protected abstract void PostWithBlock(byte[] buffer, Stream receiver);
        protected abstract Task PostWithBlockAsync(byte[] buffer, Stream receiver);
        protected abstract byte[] GetBytesFromServer(string url, TimeSpan timeout);
        protected abstract Task<byte[]> GetBytesFromServerAsync(string url, TimeSpan timeout);

        /// <summary>
        /// Total length and call ID of a reply sent in blocks; null when the reply is whole.
        /// </summary>
        protected static Tuple<int, string> _GetResponseLength(HttpResponseMessage response)
        {
            System.Collections.Generic.IEnumerable<string> values;
            int length;
            if (!response.Headers.TryGetValues(HEADER_RESULTLENGTH, out values) || !int.TryParse(values.FirstOrDefault(), out length))
                return null;
            string callid = response.Headers.TryGetValues(HEADER_RESULT_CALLID, out values) ? values.FirstOrDefault() : null;
            return new Tuple<int, string>(length, callid);
        }

        protected static void Decompress(Stream src, Stream dest)
        {
            using (DeflateStream zip = new DeflateStream(src, CompressionMode.Decompress, true))
                zip.CopyTo(dest);
        }

        protected static async Task DecompressAsync(Stream src, Stream dest)
        {
            using (DeflateStream zip = new DeflateStream(src, CompressionMode.Decompress, true))
                await zip.CopyToAsync(dest);
        }

        protected static byte[] ReadBytes(Stream src)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                src.CopyTo(ms);
                return ms.ToArray();
            }
        }

        protected static async Task<byte[]> ReadBytesAsync(Stream src)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                await src.CopyToAsync(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Appends the blocks after the first one to ms, asking for each from the offset reached.
        /// </summary>
        protected void DownloadRemainingData(string callid, int length, MemoryStream ms)
        {
            while (ms.Length < length)
            {
                byte[] block = GetBytesFromServer(GetBlockUrl(callid, ms.Length), this.Timeout);
                if (block == null || block.Length == 0)
                    throw new NetworkException("The server sent no data for call " + callid + ".");
                ms.Write(block, 0, block.Length);
            }
        }

        protected async Task DownloadRemainingDataAsync(string callid, int length, MemoryStream ms)
        {
            while (ms.Length < length)
            {
                byte[] block = await GetBytesFromServerAsync(GetBlockUrl(callid, ms.Length), this.Timeout);
                if (block == null || block.Length == 0)
                    throw new NetworkException("The server sent no data for call " + callid + ".");
                ms.Write(block, 0, block.Length);
            }
        }

        private string GetBlockUrl(string callid, long offset)
        {
            return this.Url + (this.Url.Contains("?") ? "&" : "?") + "callid=" + Uri.EscapeDataString(callid ?? string.Empty) + "&offset=" + offset;
        }
    }
}
