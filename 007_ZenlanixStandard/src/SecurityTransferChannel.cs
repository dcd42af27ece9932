namespace Zenlanix.Standard
{
    /// <summary>
    /// The channel RemoteClientBase takes when SecurityTransfer is set: the HttpWebRequest transfer,
    /// whose server certificate must validate without policy errors.
    /// </summary>
    public class SecurityTransferChannel : HttpWebRequestTransferChannel
    {
        public SecurityTransferChannel(string url)
            : base(url)
        {
        }
    }
}
