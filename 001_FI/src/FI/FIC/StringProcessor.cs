/*
 * Small string helpers: bracket wrapping for column names, adding to a list without duplicates,
 * and a cached copy of the licence's company ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FI.FIC
{
    public static class StringProcessor
    {
        const string LEFTCHAR = "[";
        const string RIGHTCHAR = "]";

        public static String DataColumnNameInWrapper(String columnName)
        {
            return LEFTCHAR + columnName + RIGHTCHAR;
        }

        public static String DataColumnNameRemoveWrapper(String columnName)
        {
            // Strips exactly one bracket from each end, and only when both are present: "[Amount]"
            // gives "Amount", "[[a]]" gives "[a]", and "[a" is returned unchanged. A null name
            // throws NullReferenceException.
            if (columnName.StartsWith(LEFTCHAR) && columnName.EndsWith(RIGHTCHAR))
            {
                String realName = columnName.Substring(1);
                realName = realName.Substring(0, realName.Length - 1);
                return realName;
            }
            return columnName;
        }
        #region 添加到list中；如果全等，则不添加
        public static void AddInListWhetherNotIn(List<String> list, String value, bool IgnoreCase)
        {
            // Linear scan with string.Compare, case-insensitive when IgnoreCase is true. With
            // IgnoreCase true, "abc" is not added if "ABC" is already present.
            if (!list.Any(str => string.Compare(str, value, IgnoreCase) == 0))
            {
                list.Add(value);
            }
        }
        #endregion
        private static string _CustomerIDInLicense = null;
        internal static string GetCustomerIDInLicense()
        {
            // Re-reads FICLicense.CompanyID until a non-empty value is found, then keeps it. Once
            // the value is cached, later changes through the CompanyID setter are not seen.
            if (string.IsNullOrEmpty(_CustomerIDInLicense))
            {
                _CustomerIDInLicense = FICLicense.CompanyID;
            }
            return _CustomerIDInLicense;
        }
    }
}
