namespace FI.FIC
{
    /// <summary>
    /// Format integer numbers.
    /// </summary>
    internal static class FormatInteger
    {
        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const string IntegerF = "{0:#}";

        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const string IntegerWithSeparator = "{0:#,#}";

        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const string IntegerWithPercent = "{0:#,#%}";

        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const string IntegerWithNegative = "{0:#,#;(#,#)}";

        /// <summary>
        /// Format Arguement = -12345
        /// </summary>
        public const string IntegerWithDollar = "{0:$#,#;($#,##)}";
    }
}
