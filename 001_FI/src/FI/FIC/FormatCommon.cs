namespace FI.FIC
{
    /// <summary>
    /// Format common using values.
    /// </summary>
    internal static class FormatCommon
    {
        /// <summary>
        /// Format Appreance -> " "
        /// </summary>
        public const string Common = " ";

        /// <summary>
        /// Format Appreance -> " | "
        /// </summary>      
        public const string Separator = " | ";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const double Number = -12345.6789;

        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const long INumber = -12345;
    }
}
