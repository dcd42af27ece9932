namespace FI.FIC
{
    /// <summary>
    /// Named FIC error codes. As with the other codes of the product, the number is also the key of
    /// its message resource ("VALRITRA_EXCEPTION_E0X" and the code in hexadecimal).
    /// </summary>
    public enum FICErrorCode : uint
    {
        /// <summary>A call to the data connector failed (0x65200012; ErrorManager passes it on as it is).</summary>
        Fic_Error_DataProvider_ConnectorError = 0x65200012u,

        /// <summary>Searching directory users through the connector failed (0x65027018).</summary>
        Fic_Error_DataProvider_SearchLdapUsersFailed = 0x65027018u
    }
}
