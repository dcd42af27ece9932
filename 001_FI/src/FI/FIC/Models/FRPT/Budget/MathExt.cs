using System;
using static System.Net.Mime.MediaTypeNames;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Rounding helpers that treat the magnitude and restore the sign, so halves round away from
    /// zero.
    /// </summary>
    public class MathExt
    {
        /// <summary>
        /// 四舍五入，保留小数位数
        /// </summary>
        /// <param name="v">原来的数</param>
        /// <param name="x">保留几位小数</param>
        /// <returns></returns>
        public static double Round(double v, int x)
        {
            var nagtive = false;

            if (v < 0)
            {
                nagtive = true;
                v = -v;
            }
            // x0 is 10^x and is an int, so x above 9 overflows. With x of 0 or less, x0 stays 1.
            int x0 = 1;
            for (int i = 1; i <= x; i++)
            {
                x0 = x0 * 10;
            }
            double xx = v * x0;
            // This compares the length of the scaled text with x, not its digit count. When they
            // differ, 0.5 is added and the result floored, so 1.24 with x=1 gives 12.9, floored
            // to 12, giving 1.2, and 1.25 gives 13, giving 1.3.
            if (xx != 0 && xx.ToString().Length != x)
            {
                v = Math.Floor(v * x0 + 0.5) / x0;
            }
            if (nagtive) v = -v;

            return v;

        }

        /// <summary>
        /// 四舍五入，保留小数位数
        /// </summary>
        /// <param name="v">原来的数</param>
        /// <param name="x">保留几位小数</param>
        /// <returns></returns>
        public static decimal Round(decimal v, int x)
        {
            var nagtive = false;
            if (v < 0)
            {
                nagtive = true;
                v = -v;
            }
            int x0 = 1;
            for (int i = 1; i <= x; i++)
            {
                x0 = x0 * 10;
            }
            decimal xx = v * x0;
            // Values that are already whole after scaling, or whose fraction reads "00", are
            // returned unchanged.
            if (xx != 0 && xx.ToString().IndexOf('.') > 0)
            {
                if (xx.ToString().Split('.')[1] != "00")
                {
                    decimal d = 0;
                    // Decides on the first digit after the point. Example: 1.235 with x=2 scales
                    // to 123.5, so the digit is 5, and 124.0 rounds to 124, giving 1.24.
                    if (xx.ToString().Split('.')[1][0] < '5')
                    {
                        d = Math.Round(v * x0, 0);
                    }
                    else
                    {
                        d = Math.Round(v * x0 + 0.5m, 0);
                    }
                    v = d / x0;
                }
            }

            if (nagtive) v = -v;
            return v;
        }
    }

}
