namespace FI.FIC
{
    /// <summary>
    /// Format make special strings.
    /// </summary>
    public static class SpecialFormatString
    {
        /// <summary>
        /// Format Appreance -> {Phone Number}
        /// </summary>
        public const string PhoneNumber = "{Phone Number}";

        /// <summary>
        /// Format Appreance -> {Social Security Number}
        /// </summary>
        public const string SocialSecurityNumber = "{Social Security Number}";

        /// <summary>
        /// Format Appreance -> {Zip Code}
        /// Format Arguement -> 107700
        /// </summary>
        public const string ZipCode = "{Zip Code}";

        /// <summary>
        /// Format Appreance -> {Zip Code 4}
        /// Format Arguement -> 1077001234
        /// </summary>
        public const string ZipCode4 = "{Zip Code 4}";
    }
}
