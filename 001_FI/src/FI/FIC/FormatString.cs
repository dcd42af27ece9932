namespace FI.FIC
{
    /// <summary>
    /// 格式化的字符格式
    /// </summary>
    internal static class FormatString
    {
        /// <summary>
        /// Format Appreance -> {0}
        /// </summary>
        public const string Strs = "{0}";

        /// <summary>
        /// Format Appreance -> customize text {0}
        /// </summary>
        public const string Days = "customize text {0}";

        /// <summary>
        /// Format Appreance -> {0} customize text
        /// </summary>
        public const string Months = "{0} customize text";

        /// <summary>
        /// Format Appreance -> customize text {0} customize text
        /// </summary>
        public const string Years = "customize text {0} customize text";
    }
}
