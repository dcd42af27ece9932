// Stand-in (see the project file): a file fetched from a connector agent.
namespace Zenlanix.Data.Connector.DataObjects
{
    public class DownloadFileResult
    {
        public byte[] Data { get; set; }
    }
}
