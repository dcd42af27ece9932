namespace FI.FIC.Models
{
    /// <summary>
    /// Error codes the FIC managers put on the FIException they throw.
    /// </summary>
    internal static class EC
    {
        /// <summary>A data connection could not be opened or queried.</summary>
        public const uint Common_DB_DataConnectFailed = 1694638100u;
    }
}
