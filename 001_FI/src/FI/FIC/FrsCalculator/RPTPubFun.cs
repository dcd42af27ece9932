/*
 * Static helpers for the report code: converters from DataRow field values to strings, numbers,
 * booleans and dates, small string repeaters, logging wrappers and a byte-to-hex formatter. The
 * converters map null and DBNull to a default value instead of throwing. The number and date
 * converters also do this when a conversion fails. Every logging overload ends in
 * FICHostEnvironment.WriteLogAsyc, and the exception overload first formats a detailed text block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Collections;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Data.SqlClient;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models;
using FI.FIC.Models.FRPT;
using FI.FIC.FrsCalculator;
using FI.FIC.Contracts;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FI.FIC.FrsCalculator
{
    public static class RPTPubFun
    {
        public static string GetFieldStringValue(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return "";
            else
                return obj.ToString();
        }

        /// <summary>
        /// Returns 0 for null, DBNull or any value Convert.ToInt32 rejects, so a real 0 cannot be
        /// told apart from a missing or bad field; "12" gives 12, "abc" gives 0.
        /// </summary>
        public static int GetFieldIntValue(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return 0;

            try
            {
                return Convert.ToInt32(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool GetFieldBoolValue(object obj)
        {
            // True only for positive integers: 1 or a boolean true give true, while 0, -1, DBNull
            // and text like "yes" give false.
            return GetFieldIntValue(obj) > 0;
        }

        /// <summary>
        /// Declared as an extension, so it can also be called as row["x"].GetFieldDecimalValue().
        /// </summary>
        public static decimal GetFieldDecimalValue(this object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return 0;

            try
            {
                return Convert.ToDecimal(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static DateTime GetFieldDateTimeValue(object obj)
        {
            // Missing or unconvertible values give default(DateTime), which is DateTime.MinValue.
            if (obj == null || Convert.IsDBNull(obj))
                return new DateTime();
            else
            {
                try
                {
                    return Convert.ToDateTime(obj);
                }
                catch
                {
                    return new DateTime();
                }
            }
        }

        /// <summary>
        /// Returns n HTML non-breaking spaces, so 3 gives "&amp;nbsp;&amp;nbsp;&amp;nbsp;"; zero or
        /// negative n gives an empty string.
        /// </summary>
        public static string CreateSpace(int n)
        {
            string s = "";
            for (int i = 0; i < n; i++)
            {
                s += "&nbsp;";
            }
            return s;
        }

        /// <summary>
        /// Same repetition for any string: Replicate("ab", 3) is "ababab".
        /// </summary>
        public static string Replicate(string s, int n)
        {
            string result = "";
            for (int i = 0; i < n; i++)
            {
                result += s;
            }
            return result;
        }

        #region logger

        public static void WriteToLog(string logtype, Exception exc, string source)
        {
            StringBuilder sb = new StringBuilder();
            // The detail starts with a timestamped banner, and inner exception details, when
            // present, come before the outer ones.
            sb.Append("******************** " + System.DateTime.Now.ToString());
            sb.AppendLine(" ********************");

            if (exc.InnerException != null)
            {
                sb.Append("Inner Exception Type: ");
                sb.AppendLine(exc.InnerException.GetType().ToString());
                sb.Append("Inner Exception: ");
                sb.AppendLine(exc.InnerException.Message);
                sb.Append("Inner Source: ");
                sb.AppendLine(exc.InnerException.Source);
                if (exc.InnerException.StackTrace != null)
                {
                    sb.AppendLine("Inner Stack Trace: ");
                }
                sb.AppendLine(exc.InnerException.StackTrace);
            }
            sb.Append("Exception Type: ");
            sb.AppendLine(exc.GetType().ToString());
            sb.Append("Exception: " + exc.Message);
            sb.AppendLine("Source: " + source);
            sb.Append("Stack Trace: ");
            if (exc.StackTrace != null)
            {
                sb.AppendLine(exc.StackTrace);
            }
            // exc.Message becomes the short message, while the assembled text goes in as the
            // detail.
            WriteToLog(logtype, source, exc.Message, sb.ToString());
        }

        public static void WriteToLog(string logType, string source, string message, string detail)
        {
            // All overloads funnel here with the fixed "FRS" argument.
            FICHostEnvironment.WriteLogAsyc(logType, "FRS", source, message, detail);            
        }

        public static void WriteToLog(string logType, string source, string message)
        {
            // Logs with an empty detail.
            WriteToLog(logType, source, message, "");
        }

        #endregion

        #region hexstring

        public static string ToHexString(byte[] bytes)
        {
            char[] HexChars = new char[]
                                  {
                                      '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D',
                                      'E', 'F'
                                  };

            // Two characters per byte, high nibble first, uppercase: bytes 0x1F, 0xA0 give "1FA0".
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                chars[i * 2] = HexChars[b >> 4];
                chars[i * 2 + 1] = HexChars[b & 0xF];
            }
            return new string(chars);
        }

        #endregion
    }
}
