namespace FI.FIC
{
    /// <summary>
    /// Format numeric number.
    /// </summary>
    internal static class FormatNumberic
    {
        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string IntegerF = "{0:#}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string Float2F = "{0:#0.00}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string Float2FwithSeparator = "{0:#,#0.00}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string Float2FwithPercent = "{0:#,#0.00%}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string Float2FwithNegative = "{0:#,#0.00;(#,#0.00)}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>   
        public const string Float2FwithDollar = "{0:$#,#0.00;($#,#0.00)}";

        /// <summary>
        /// Format Arguement = -12345.6789
        /// </summary>
        public const string Float2FwithPercentString = "%{0:#,#0.00}";
    }
}
