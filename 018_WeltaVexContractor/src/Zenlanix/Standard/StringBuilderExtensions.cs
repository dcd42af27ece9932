using System.Text;

namespace Zenlanix.Standard
{
    /// <summary>
    /// Builds separated text fields: Append(sep, value) writes the separator, then the value's text
    /// (nothing for null). Note an int value binds to StringBuilder.Append(char, int repeatCount)
    /// instead, so callers pass ints as object.
    /// </summary>
    public static class StringBuilderExtensions
    {
        public static StringBuilder Append(this StringBuilder sb, char splitchar, object value)
        {
            sb.Append(splitchar);
            if (value != null)
                sb.Append(value);
            return sb;
        }
    }
}
