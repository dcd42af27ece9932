/*
 * Converts a .NET composite format string such as "{0:0.00} kg" into an Excel number-format string
 * for a cell of a given CellDataType. ConvertFormatFromCSharpToExcel first quotes or test-formats
 * the input according to the type. It then finds the {0} placeholders with a regex and wraps the
 * literal text around the first one in double quotes, giving one Excel section per ';' section of
 * the .NET spec. Date sections pass through ConvertSpecialDateFormat. The remaining helpers test a
 * string as a double or DateTime format.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;


namespace FI.FIC.Export
{
    public class ConvertFormat
    {
        /// <summary>
        /// Returns "" for null or empty input, and also for Date, Integer or Float formats that
        /// string.Format rejects. A format with no {0} placeholder comes back unchanged, apart from
        /// the quoting applied to Bool.
        /// </summary>
        public static string ConvertFormatFromCSharpToExcel(string csharpFormat, CellDataType DataType)
        {
            if (string.IsNullOrEmpty(csharpFormat))
            {
                return "";
            }
            switch (DataType)
            {
                case CellDataType.Bool:
                    if (!string.IsNullOrEmpty(csharpFormat))
                    {
                        // Each ';' part becomes a quoted literal, so "Yes;No" gives "Yes";"No".
                        // With exactly two parts the second is repeated as a third section, giving
                        // "Yes";"No";"No".
                        var items = csharpFormat.Split(';');
                        csharpFormat = "\"" + string.Join("\";\"", items.ToArray()) + "\"";
                        if (items.Length == 2)
                        {
                            csharpFormat += ";\"" + items[1] + "\"";
                        }
                    }
                    break;
                case CellDataType.Date:
                    if (csharpFormat != null)
                    {
                        try
                        {
                            // The formatted result is discarded; this only tests the format. A
                            // FormatException, for example from "{1}" or an unbalanced brace,
                            // clears the format.
                            string.Format(csharpFormat, DateTime.Now);
                        }
                        catch
                        {
                            csharpFormat = "";
                        }
                    }
                    break;
                case CellDataType.Integer:
                    if (csharpFormat != null)
                    {
                        int a = 1234;

                        try
                        {
                            // Same test, using a sample integer.
                            string.Format(csharpFormat, a);
                        }
                        catch
                        {
                            csharpFormat = "";
                        }
                    }
                    break;
                case CellDataType.Float:
                    if (csharpFormat != null)
                    {
                        double a = 1234.56789;

                        try
                        {
                            // Same test, using a sample double.
                            string.Format(csharpFormat, a);
                        }
                        catch
                        {
                            csharpFormat = "";
                        }
                    }
                    break;
            }
            string excelFormat = csharpFormat;
            string excelFormat1 = "";
            // Matches a bare {0}, or {0:spec} where spec contains no closing brace; placeholders
            // for other indexes such as {1} are not matched.
            Regex r = new Regex("\\{0\\}|\\{0:[^\\}]+\\}");
            MatchCollection mc = r.Matches(csharpFormat);

            if (mc.Count > 0)
            {
                // Deletes every match after the first, working from the last so that the stored
                // indexes of earlier matches still point at the right text.
                for (int i = mc.Count - 1; i >= 1; i--)
                {
                    excelFormat = excelFormat.Remove(mc[i].Index, mc[i].Length);
                }
                if (string.Equals(mc[0].Value, "{0}", StringComparison.OrdinalIgnoreCase))
                {

                    int indexHolder0 = excelFormat.IndexOf(mc[0].Value);
                    // A bare {0} carries no spec, so a default for the type is used; the Bool
                    // default spells out three quoted sections.
                    string defaultFormat = "General";
                    if (DataType == CellDataType.Float)
                    {
                        defaultFormat = "0.00";
                    }
                    else if (DataType == CellDataType.Integer)
                    {
                        defaultFormat = "0";
                    }
                    else if (DataType == CellDataType.Date)
                    {
                        defaultFormat = "MM-dd-yyyy";
                    }
                    else if (DataType == CellDataType.Bool)
                    {
                        defaultFormat = "True\";\"False\";\"False";
                    }
                    // Skipping 3 characters drops "{0}" itself. For Integer, "Total {0} units"
                    // becomes "Total "0" units" wrapped in outer quotes, so the text around the
                    // number stays literal in Excel.
                    excelFormat1 = "\"" + excelFormat.Substring(0, indexHolder0) + "\"" + defaultFormat + "\"" + excelFormat.Substring(indexHolder0 + 3) + "\"";
                }
                else
                {
                    int indexHolder0 = excelFormat.IndexOf(mc[0].Value);
                    // Strips the "{0:" and "}" wrapper to leave the spec, and each ';' section of
                    // the spec becomes one Excel section.
                    string defaultFormats = mc[0].Value.Replace("{0:", "").Replace("}", "");
                    var formatsArray = defaultFormats.Split(';');
                    string prevString = excelFormat.Substring(0, indexHolder0);
                    string nextString = excelFormat.Substring(indexHolder0 + mc[0].Value.Length);
                    string defaultFormat = "";
                    foreach (string item in formatsArray)
                    {
                        defaultFormat = item;
                        //将C#日期格式转为Excel
                        if (DataType == CellDataType.Date)
                        {
                            defaultFormat = ConvertSpecialDateFormat(item);
                        }
                        //格式化时先自中心两侧格式化然后再 在开始和结尾处加"
                        if (string.IsNullOrEmpty(excelFormat1))
                        {
                            // Every section repeats the same prefix and suffix. For Float,
                            // "{0:#,##0.00;(#,##0.00)} USD" gives ""#,##0.00" USD";""(#,##0.00)"
                            // USD"".
                            excelFormat1 = "\"" + prevString + "\"" + defaultFormat + "\"" + nextString + "\"";
                        }
                        else
                        {
                            string tmp = "\"" + prevString + "\"" + defaultFormat + "\"" + nextString + "\"";
                            excelFormat1 = excelFormat1 + ";" + tmp;
                        }
                    }

                }
            }
            else
            {
                excelFormat1 = excelFormat;
            }
            return excelFormat1;
        }

        /// <summary>
        /// Rewrites .NET date tokens that Excel spells differently. "tt" becomes AM/PM, and each
        /// ".f…" run becomes a dot plus the same count of zeros, so "HH:mm:ss.fff tt" gives
        /// "HH:mm:ss.000 AM/PM".
        /// </summary>
        private static string ConvertSpecialDateFormat(string format)
        {
            string converted = format;
            converted = converted.Replace("tt", "AM/PM");
            Regex r = new Regex("\\.f+");
            foreach (Match d in r.Matches(converted))
            {
                if (d.Value != null)
                {
                    string tmp = "";
                    {
                        for (int i = d.Value.Substring(1).Length; i > 0; i--)
                        {
                            tmp += "0";
                        }
                        converted = converted.Replace(d.Value, "." + tmp);
                    }
                }
            }
            return converted;
        }
        /// <summary>
        /// Returns true if the format works for a double, otherwise true if it works for a
        /// DateTime, else false. It relies on each helper throwing when neither of its two attempts
        /// succeeds.
        /// </summary>
        private static bool CheckIfCSharpFormatIsValid(string format)
        {
            bool ret = false;
            try
            {
                FormatDouble(format);
                return true;
            }
            catch
            {

            }
            try
            {
                FormatDateTime(format);
                return true;
            }
            catch
            {

            }
            return ret;
        }

        /// <summary>
        /// Tries the string as a composite format first; if that throws, it tries it as a plain
        /// numeric format through ToString, and any exception from that reaches the caller.
        /// </summary>
        private static void FormatDouble(string format)
        {
            double d = 12345.789;
            try
            {
                string.Format(format, d);
            }
            catch
            {
                d.ToString(format);
            }
        }
        /// <summary>
        /// Same two-step test, using the current time as the sample value.
        /// </summary>
        private static void FormatDateTime(string format)

        {
            DateTime dt = DateTime.Now;
            try
            {
                string.Format(format, dt);
            }
            catch
            {
                dt.ToString(format);
            }
        }
    }
}
