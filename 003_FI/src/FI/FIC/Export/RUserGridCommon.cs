/*
 * Static helpers for spreadsheet-style grids. They convert between zero-based column indexes and
 * letter titles such as A, Z and AA, and parse color strings in #AARRGGBB or rgba(r,g,b,a) form
 * into WPF colors. When a color string can't be read, the parser falls back to a default color.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace FI.FIC.Export
{
    public class RUserGridCommon
    {
        private const string ColumnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// 列序号转换为列标题(0->A)
        /// </summary>
        public static string ColumnIndexToText(int columnIndex)
        {
            string text = "";
            if (columnIndex >= 0)
            {
                // The scheme is bijective base 26. The last letter is the index mod 26, and the
                // prefix index/26 - 1 is converted recursively. For example, 27 gives 27%26=1, so
                // B, and prefix 0, so A, making AB; 701 gives ZZ; a negative index returns an
                // empty string.
                text = ColumnLetters[columnIndex % 26].ToString();
                int prefixIndex = columnIndex / 26 - 1;
                if (prefixIndex >= 0)
                {
                    text = ColumnIndexToText(prefixIndex) + text;
                }
            }
            return text;
        }

        /// <summary>
        /// 列标题转换为列序号(A->0)，无法识别时返回-1
        /// </summary>
        public static int ColumnTextToIndex(string columnText)
        {
            // Upper-casing makes lowercase letters valid. A null argument throws here, and an
            // empty string returns 0.
            columnText = columnText.ToUpper();
            int? index = 0;
            for (int i = 0; i < columnText.Length; i++)
            {
                int letterIndex = ColumnLetters.IndexOf(columnText[i]);
                if (letterIndex < 0)
                {
                    // Any character outside A-Z makes the whole result -1.
                    index = null;
                    break;
                }
                index = index + letterIndex;
                if (i < columnText.Length - 1)
                {
                    // Each non-final letter adds one and then shifts by 26, the inverse of the
                    // minus one above. For AB, A gives (0+1)*26=26, then B adds 1, giving 27.
                    index = (index + 1) * 26;
                }
            }
            return index.HasValue ? index.Value : -1;
        }

        /// <summary>
        /// 字符串转换为颜色(#AARRGGBB 或 rgba(r,g,b,a))
        /// </summary>
        public static Color ConvertToColor(string colorValue)
        {
            return ConvertToColor(colorValue, default(Color));
        }

        /// <summary>
        /// 字符串转换为颜色，无法转换时返回默认颜色
        /// </summary>
        public static Color ConvertToColor(string colorValue, Color defColor)
        {
            if (string.IsNullOrEmpty(colorValue))
            {
                return defColor;
            }
            // Any length other than nine goes to the rgba branch. Exactly nine is read as #
            // followed by AA RR GG BB hex pairs, with no catch around the parsing.
            if (colorValue.Length != 9)
            {
                if (colorValue.IndexOf('(') > -1 && colorValue.IndexOf(')') > -1 && colorValue.IndexOf(',') > -1)
                {
                    try
                    {
                        string inner = colorValue.Substring(colorValue.IndexOf('(') + 1);
                        // This drops the final character and relies on ')' ending the string.
                        inner = inner.Substring(0, inner.Length - 1);
                        string[] parts = inner.Split(new char[] { ',' });
                        if (parts.Length == 4)
                        {
                            // Alpha is floored from parts[3], but ToHtml keeps only red, green and
                            // blue, and the color is rebuilt with alpha fixed at FF. So the
                            // string's alpha never reaches the result. Any conversion or range
                            // error is swallowed, and defColor is returned.
                            string html = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(
                                Convert.ToInt32(Math.Floor(Convert.ToDouble(parts[3], CultureInfo.InvariantCulture))), Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2])));
                            return Color.FromArgb(byte.Parse("FF", NumberStyles.HexNumber),
                                byte.Parse(html.Substring(1, 2), NumberStyles.HexNumber),
                                byte.Parse(html.Substring(3, 2), NumberStyles.HexNumber),
                                byte.Parse(html.Substring(5, 2), NumberStyles.HexNumber));
                        }
                    }
                    catch
                    {
                    }
                }
                return defColor;
            }
            return Color.FromArgb(byte.Parse(colorValue.Substring(1, 2), NumberStyles.HexNumber),
                byte.Parse(colorValue.Substring(3, 2), NumberStyles.HexNumber),
                byte.Parse(colorValue.Substring(5, 2), NumberStyles.HexNumber),
                byte.Parse(colorValue.Substring(7, 2), NumberStyles.HexNumber));
        }
    }
}
