namespace FI.FIC.Models
{
    /// <summary>
    /// Operators of conditions.
    /// </summary>
    public static class Operators
    {
        /// <summary>
        /// Operator -> "="
        /// </summary>
        public const string Equal = "=";
        /// <summary>
        /// Operator -> ">"
        /// </summary>
        public const string Greater = ">";
        /// <summary>
        /// Operator -> ">="
        /// </summary>
        public const string GreaterEqual = ">=";
        /// <summary>
        /// Operator -> "&lt;"
        /// </summary>
        public const string Less = "<";
        /// <summary>
        /// Operator -> "&lt;="
        /// </summary>
        public const string LessEqual = "<=";
        /// <summary>
        /// Operator -> "&lt;>"
        /// </summary>
        public const string NotEqual = "<>";
        /// <summary>
        /// Operator -> "Is Null"
        /// </summary>
        public const string Null = "Is Null";
        /// <summary>
        /// Operator -> "Is Not Null"
        /// </summary>
        public const string NotNull = "Is Not Null";
        /// <summary>
        /// Operator -> "In"
        /// </summary>
        public const string In = "In";
        /// <summary>
        /// Operator -> "Between "
        /// </summary>
        public const string Between = "Between";
    }
}
