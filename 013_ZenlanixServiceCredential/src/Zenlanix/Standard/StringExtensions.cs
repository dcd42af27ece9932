namespace Zenlanix.Standard
{
    /// <summary>
    /// String forms of TextableDTO's helpers, called as extension methods by the credential DTOs
    /// (subnode.Name.IsEqual("Id"), text.IsTrue(), text.ToBase64String()).
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Case-insensitive, as element names are matched elsewhere.
        /// </summary>
        public static bool IsEqual(this string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "true", "yes", "1", "y" or "t" in any case; anything else, null included, is false.
        /// </summary>
        public static bool IsTrue(this string s)
        {
            return s != null && (s.IsEqual("true") || s.IsEqual("yes") || s == "1" || s.IsEqual("y") || s.IsEqual("t"));
        }

        /// <summary>
        /// UTF-8 base64 text; blank input comes back unchanged (see TextableDTO.ToBase64String).
        /// </summary>
        public static string ToBase64String(this string s)
        {
            return TextableDTO.ToBase64String(s);
        }
    }
}
