/*
 * Hands out SMS sending numbers in rotation from a semicolon-separated list. The parsed list and a
 * cursor are static state, shared by every caller and guarded by one lock. A call with a list
 * string different from the cached one parses it again and restarts at the first entry, while an
 * empty argument returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FI.FIC.DataProviders.Alert
{
    public class SMSSendingNumbers
    {
        static string _Numbers = null;
        static List<string> nums = new List<string>();
        static int index = 0;
        static object lockObj = new object();

        private static void InitNumbers(string numbers)
        {
            // Empty segments are dropped, so "a;;b;" yields two entries; surrounding whitespace
            // stays in the list and is trimmed only on return.
            nums = numbers.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            index = 0;
        }

        public static string GetSendingNumber(string sysNumbers)
        {
            lock (lockObj)
            {
                if (string.IsNullOrEmpty(_Numbers))
                {
                    if (string.IsNullOrEmpty(sysNumbers))
                        return "";

                    _Numbers = sysNumbers;
                    InitNumbers(_Numbers);
                }
                else if (!_Numbers.Equals(sysNumbers))
                {
                    if (string.IsNullOrEmpty(sysNumbers))
                        return "";

                    _Numbers = sysNumbers;
                    InitNumbers(_Numbers);

                }
                if (nums.Count == 1)
                {
                    return nums[0].Trim();
                }

                // At the last entry the cursor wraps to zero: with three entries, successive calls
                // return entries 0, 1, 2, then 0 again.
                if (index + 1 >= nums.Count)
                {
                    var ret = nums[index];
                    index = 0;
                    return ret.Trim();
                }

                return nums[index++].Trim();
            }
        }
    }
}
