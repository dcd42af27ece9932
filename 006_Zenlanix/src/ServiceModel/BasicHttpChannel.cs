/*
 * Sends a request buffer to Url by HTTP POST and returns the response bytes; every Invoke builds a
 * new FIWebClient from the current Url and Timeout.
 */
using Zenlanix.Net;

namespace Zenlanix.ServiceModel
{
    public sealed class BasicHttpChannel : INetChannel
    {
        public string Url { get; set; }

        public int Timeout = 20;

        public BasicHttpChannel(string url)
        {
            Url = url;
        }

        public byte[] Invoke(byte[] buffer)
        {
            FIWebClient fwc = new FIWebClient(Url);
            fwc.Timeout = Timeout;
            return fwc.PostDataToServer(buffer);
        }

    }
}
