namespace FI.FIC
{
    /// <summary>
    /// An export kept in the cache under its key until the client polls for it: Data holds the
    /// exported file, or stays null and ErrorMessage says why the export failed.
    /// </summary>
    public class CacheExportData
    {
        public string Key { get; set; }

        public byte[] Data { get; set; }

        public string ErrorMessage { get; set; }
    }
}
