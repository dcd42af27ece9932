/*
 * Small string helpers: joining values with a separator into an existing builder, and parsing
 * numbers into nullable results that are null instead of throwing.
 */
using System;
using System.Text;

namespace Zenlanix.Fleet.Services
{
    public static class StringHelper
    {
        /// <summary>
        /// An empty or null array appends nothing, and null entries become empty text, so (1, null,
        /// 3) with ',' appends "1,,3". The separator goes only between values.
        /// </summary>
        public static void StringJoin(StringBuilder dest, char splitchar, params object[] values)
        {
            if (values == null || values.Length == 0)
                return;

            for (int c = 0; c < values.Length; c++)
            {
                if (c == 0)
                    dest.Append(values[c] == null ? string.Empty : values[c]);
                else
                {
                    dest.Append(splitchar);
                    dest.Append(values[c] == null ? string.Empty : values[c]);
                }
            }
        }

        /// <summary>
        /// Blank or unparsable input yields null, and parsing follows the current culture's number
        /// format.
        /// </summary>
        public static double? ParseDouble(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;

            double ret;
            bool b = double.TryParse(s, out ret);
            if (b)
                return ret;
            return null;
        }

        public static long? ParseInt64(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;

            long ret;
            bool b = Int64.TryParse(s, out ret);
            if (b)
                return ret;
            return null;
        }

        /// <summary>
        /// Text out of range, such as "3000000000", also gives null rather than overflowing.
        /// </summary>
        public static int? ParseInt32(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;

            int ret;
            bool b = Int32.TryParse(s, out ret);
            if (b)
                return ret;
            return null;
        }
    }
}
