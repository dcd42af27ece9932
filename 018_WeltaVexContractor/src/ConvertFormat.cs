/*
 * Turns a .NET composite format string such as "Total {0:0.00} kg" into an Excel number format
 * code for a cell of a given CellDataType. The main method first tries the string against a sample
 * value of that type and clears it if formatting throws. It then uses a regex to find the {0} or
 * {0:...} placeholders, quotes the literal text around the first one, and copies that text into
 * every ';'-separated section of the inner format. Date sections go through
 * ConvertSpecialDateFormat. The remaining helpers test a format against a double and a DateTime,
 * signalling failure by throwing.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;


namespace WeltaVex.Contractor
{
    public class ConvertFormat
    {
        /// <summary>
        /// To maintain compatibility with the formatting used in Excel, the CSharp string format must be converted 
        /// to the format that excel uses.
        /// </summary>
        /// <param name="csharpFormat">The C# format string</param>
        /// <returns></returns>
        public static string ConvertFormatFromCSharpToExcel(string csharpFormat, CellDataType DataType)
        {
            // A null or empty input yields "", with no format code applied.
            if (string.IsNullOrEmpty(csharpFormat))
                return "";

            switch (DataType)
            {
                case CellDataType.Bool:
                    if (!string.IsNullOrEmpty(csharpFormat))
                    {
                        // Each Bool section becomes quoted text, e.g. "Yes;No" gives
                        // "\"Yes\";\"No\"". With exactly two sections the second is repeated as a
                        // third, giving "\"Yes\";\"No\";\"No\"" to fill Excel's
                        // positive;negative;zero layout. This text has no placeholder, so it is
                        // returned unchanged below.
                        var items = csharpFormat.Split(';');
                        csharpFormat = "\"" + string.Join("\";\"", items.ToArray()) + "\"";

                        if (items.Length == 2)
                        {
                            csharpFormat = csharpFormat + ";\"" + items[1] + "\"";
                        }
                    }
                    break;
                case CellDataType.Date:
                    try
                    {
                        // String.Format throws FormatException for malformed braces or an index
                        // other than 0, such as "{1}". The catch then clears the format, and the
                        // method returns "".
                        String.Format(csharpFormat, DateTime.Now);
                    }
                    catch
                    {
                        csharpFormat = "";
                    }
                    break;
                // Guid formats are not tested and pass through unchanged.
                case CellDataType.Guid:
                    break;
                case CellDataType.Integer:
                    try
                    {
                        String.Format(csharpFormat, 1234);
                    }
                    catch
                    {
                        csharpFormat = "";
                    }
                    break;
                case CellDataType.Float:
                    try
                    {
                        String.Format(csharpFormat, 1234.56789);
                    }
                    catch
                    {
                        csharpFormat = "";
                    }
                    break;
            }

            string perceivedFormat = csharpFormat;
            string result = "";
            // The string formatting for C# starts with {0, :
            string regexCSharpFormattingString = @"\{0\}|\{0:[^\}]+\}";
            System.Text.RegularExpressions.Regex myRegex = new System.Text.RegularExpressions.Regex(regexCSharpFormattingString);
            var formatStringInWord = myRegex.Matches(csharpFormat);
            if (formatStringInWord.Count > 0)
            {
                // Removes every placeholder except the first, working from last to first so the
                // stored indexes of earlier matches stay valid. For example, "{0} of {0}" becomes
                // "{0} of ".
                for (var i = formatStringInWord.Count - 1; i >= 1; i--)
                {
                    perceivedFormat = perceivedFormat.Remove(formatStringInWord[i].Index, formatStringInWord[i].Length);

                }
                if(string.Equals (formatStringInWord[0].Value , "{0}",StringComparison.OrdinalIgnoreCase)  )
                
                {
                    // Substring(indexOfFormat + 3) skips the three characters of "{0}". For
                    // Integer, "Count: {0}" gives "\"Count: \"0\"\"", with a default format chosen
                    // by type.
                    int indexOfFormat = perceivedFormat.IndexOf(formatStringInWord[0].Value);
                    string baseFormat = "General";
                    if (DataType == CellDataType.Float)
                    {
                        baseFormat = "0.00";
                    }
                    else if (DataType == CellDataType.Integer)
                    {
                        baseFormat = "0";
                    }
                    else if (DataType == CellDataType.Date)
                    {
                        baseFormat = "M-d-yyyy";
                    }
                    else if (DataType == CellDataType.Bool)
                    {
                        baseFormat = "True\";\"False\";\"False";
                    }
                    result = "\"" + perceivedFormat.Substring(0, indexOfFormat) + "\"" + baseFormat + "\"" + perceivedFormat.Substring(indexOfFormat + 3) + "\"";
                }
                else
                {
                    int indexOfFormat = perceivedFormat.IndexOf(formatStringInWord[0].Value);
                    // Strips the braces and "0:" to leave the inner format, e.g.
                    // "{0:#,##0;(#,##0)}" gives "#,##0;(#,##0)", which is then split into Excel
                    // sections.
                    string innerFormat = formatStringInWord[0].Value.Replace("{0:", "");
                    innerFormat = innerFormat.Replace("}", "");
                    var csharpFormatOptions = innerFormat.Split(';');
                    string beginning = perceivedFormat.Substring(0, indexOfFormat);
                    string end = perceivedFormat.Substring(indexOfFormat + formatStringInWord[0].Value.Length);
                    string innerFormatForExcel = "";
                    // Each section is wrapped in the same quoted prefix and suffix and joined with
                    // ';'. For example, "Total {0:0.00;-0.00} kg" gives "\"Total \"0.00\"
                    // kg\";\"Total \"-0.00\" kg\"".
                    foreach (string s in csharpFormatOptions)
                    {
                        innerFormatForExcel = s;
                        if (DataType == CellDataType.Date)
                        {
                            innerFormatForExcel = ConvertSpecialDateFormat(s);
                        }
                        if (string.IsNullOrEmpty(result))
                        {
                            result = "\"" + beginning + "\"" + innerFormatForExcel + "\"" + end + "\"";
                        }
                        else
                        {
                            var next = "\"" + beginning + "\"" + innerFormatForExcel + "\"" + end + "\"";
                            result = result + ";" + next;
                        }
                    }

                }
            }
            else
            {
                // With no placeholder, the string is returned as it stands, so a bare format such
                // as "0.00" passes straight through.
                result = perceivedFormat;
            }


            return result;

        }

        /// <summary>
        /// Converts special DateTime formats to equivalent Excel formats.
        /// Example:  each "f" after a "." in C# corresponds to a "0" after the "." in Excel.
        ///           "tt" in C# corresponds to "AM/PM" in Excel
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        static string ConvertSpecialDateFormat(string format)
        {
            string result = format;
            // "tt" is replaced before the fraction pass, e.g. "h:mm tt" gives "h:mm AM/PM".
            result = result.Replace("tt", "AM/PM");
            string special_format_regex = @"\.f+";
            System.Text.RegularExpressions.Regex myRegex = new System.Text.RegularExpressions.Regex(special_format_regex);
            var special_formats = myRegex.Matches(result);
            foreach (System.Text.RegularExpressions.Match special_format in special_formats)
            {
                if (special_format.Value == null)
                {
                    continue;
                }
                string appendZeros = "";
                // Counts the f's after the dot, so ".fff" becomes ".000" and "HH:mm:ss.fff" gives
                // "HH:mm:ss.000".
                int count = special_format.Value.Substring(1).Length;
                while (count > 0)
                {
                    appendZeros += "0";
                    count--;
                }
                // Replace swaps every occurrence of this exact run, so later identical matches
                // find nothing left to change.
                result = result.Replace(special_format.Value, "." + appendZeros);
            }

            return result;
        }

        /// <summary>
        /// Returns true if the format works with either a double or a DateTime. Each helper reports
        /// failure only by throwing.
        /// </summary>
        static bool CheckIfCSharpFormatIsValid(string format)
        {
            bool valid = false;
            try
            {
                FormatDouble(format);
                return true;
            }
            catch { }
            try
            {
                FormatDateTime(format);
                return true;
            }
            catch { }

            return valid;

        }

        /// <summary>
        /// Tries the string as a composite format first, then as a format passed to ToString. An
        /// exception from that fallback propagates to the caller.
        /// </summary>
        static void FormatDouble(string format)
        {
            double value = 12345.789;

            try
            {
                string output = String.Format(format, value);
            }
            catch { value.ToString(format); }



        }
        /// <summary>
        /// Same two-step test with the current time. A DateTime format that ToString cannot parse
        /// throws out of the catch to the caller.
        /// </summary>
        static void FormatDateTime(string format)
        {
            DateTime dt = DateTime.Now;
            try
            {
                string output = String.Format(format, dt);
            }
            catch
            {
                string test = dt.ToString(format);
            }



        }


    }
}
