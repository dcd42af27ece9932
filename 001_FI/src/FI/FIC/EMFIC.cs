namespace FI.FIC
{
    /// <summary>
    /// Error codes of the FIC extended (plug-in) data tables. Codes of their own, in a range no
    /// other FIC code uses.
    /// </summary>
    public static class EMFIC
    {
        /// <summary>The plug-in file of an extended data table is missing or cannot be loaded.</summary>
        public const uint ERR_EXTENDED_FILENOTFOUND = 0x65029F01u;

        /// <summary>The class of an extended data table plug-in cannot be created or called.</summary>
        public const uint ERR_EXTENDED_CEATEINSTANCEERROR = 0x65029F02u;
    }
}
