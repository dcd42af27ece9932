/*
 * Reads typed values from the current row of an IDataReader so that a database NULL yields a
 * fallback instead of an exception. The fallback is null for string, nullable DateTime and byte
 * arrays, and zero for Int32, Int64, Double and Decimal. One DateTime overload returns a default
 * value that the caller supplies. Each column-name overload resolves the ordinal with GetOrdinal
 * and passes it to the index overload, so both forms share one null check. No method advances the
 * reader, so the caller must already have positioned it on a row.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace Zenlanix.Data
{
    /// <summary>
    /// 安全的数据集读取辅助类。避免字段为空造成的异常问题。
    /// </summary>
    public static class SafeDataReaderHelper
    {
        /// <summary>
        /// 读取字符串，如果该字段数据为空则返回 NULL
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        /// <returns></returns>
        public static string GetString(IDataReader reader, int colidx)
        {
            // IsDBNull is checked before the typed getter because typed getters generally throw on
            // a DBNull field rather than returning a default.
            if (reader.IsDBNull(colidx))
                return null;

            // No conversion happens here, so the column must already hold a string value; any
            // other type surfaces as the reader's own exception.
            return reader.GetString(colidx);
        }

        /// <summary>
        /// 读取字符串，如果该字段数据为空则返回 NULL
        /// </summary>
        public static string GetString(IDataReader reader, string colname)
        {
            // An unknown column name fails inside GetOrdinal before the null check is reached.
            return GetString(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取整型值，如果该字段数据为空则返回 0
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static int GetInt32(IDataReader reader, int colidx)
        {
            // Returning 0 for NULL means a stored 0 and a NULL give the same result; callers that
            // must tell them apart should check IsDBNull themselves.
            if (reader.IsDBNull(colidx))
                return 0;

            return reader.GetInt32(colidx);
        }

        /// <summary>
        /// 读取整型值，如果该字段数据为空则返回 0
        /// </summary>
        public static int GetInt32(IDataReader reader, string colname)
        {
            return GetInt32(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取长整型值，如果该字段数据为空则返回 0
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static long GetInt64(IDataReader reader, int colidx)
        {
            // Same NULL-to-zero rule as GetInt32, so NULL and a stored 0 cannot be distinguished.
            if (reader.IsDBNull(colidx))
                return 0;

            return reader.GetInt64(colidx);
        }

        /// <summary>
        /// 读取长整型值，如果该字段数据为空则返回 0
        /// </summary>
        public static long GetInt64(IDataReader reader, string colname)
        {
            return GetInt64(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取浮点数值，如果该字段数据为空则返回 0
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static double GetDouble(IDataReader reader, int colidx)
        {
            // NULL becomes 0.0, indistinguishable from a stored zero.
            if (reader.IsDBNull(colidx))
                return 0;

            return reader.GetDouble(colidx);
        }

        /// <summary>
        /// 读取浮点数值，如果该字段数据为空则返回 0
        /// </summary>
        public static double GetDouble(IDataReader reader, string colname)
        {
            return GetDouble(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取时间值，如果该字段数据为空则返回 NULL
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static DateTime? GetDateTime(IDataReader reader, int colidx)
        {
            // The nullable return keeps NULL distinct from every real date, unlike the numeric
            // readers.
            if (reader.IsDBNull(colidx))
                return null;

            return reader.GetDateTime(colidx);
        }

        /// <summary>
        /// 读取时间值，如果该字段数据为空则返回 NULL
        /// </summary>
        public static DateTime? GetDateTime(IDataReader reader, string colname)
        {
            return GetDateTime(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取时间值，如果该字段数据为空则返回默认值 defaultvalue
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        /// <param name="defaultvalue">默认值</param>
        public static DateTime GetDateTime(IDataReader reader, int colidx, DateTime defaultvalue)
        {
            // The caller chooses the NULL fallback here, which keeps the return type non-nullable.
            if (reader.IsDBNull(colidx))
                return defaultvalue;

            return reader.GetDateTime(colidx);
        }

        /// <summary>
        /// 读取时间值，如果该字段数据为空则返回默认值 defaultvalue
        /// </summary>
        public static DateTime GetDateTime(IDataReader reader, string colname, DateTime defaultvalue)
        {
            return GetDateTime(reader, reader.GetOrdinal(colname), defaultvalue);
        }

        /// <summary>
        /// 读取字节数组，如果该字段数据为空则返回 NULL
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static byte[] GetBytes(IDataReader reader, int colidx)
        {
            // A NULL field gives null, while a non-NULL field of zero length gives an empty array,
            // because the loop below ends on the first read.
            if (reader.IsDBNull(colidx))
                return null;

            using (MemoryStream memstream = new MemoryStream())
            {
                // The value is copied in 1024-byte chunks, so the full length never has to be
                // known in advance.
                byte[] buf = new byte[1024];
                int reallen = 0;
                int getpos = 0;
                do
                {
                    // GetBytes copies at most 1024 bytes starting at offset getpos and returns the
                    // count copied, which is 0 once the end is passed. For a 2500-byte value the
                    // reads return 1024, 1024, 452 and then 0, so 2500 bytes are written in total.
                    reallen = (int)reader.GetBytes(colidx, getpos, buf, 0, 1024);
                    if (reallen != 0)
                        memstream.Write(buf, 0, reallen);
                    getpos += reallen;
                }
                while (reallen != 0);
                memstream.Flush();
                memstream.Position = 0;
                // ToArray returns everything written to the stream as a new array, and the stream
                // is disposed when the using block exits.
                return memstream.ToArray();
            }
        }

        /// <summary>
        /// 读取字节数组，如果该字段数据为空则返回 NULL
        /// </summary>
        public static byte[] GetBytes(IDataReader reader, string colname)
        {
            return GetBytes(reader, reader.GetOrdinal(colname));
        }

        /// <summary>
        /// 读取Decimal值，如果该字段数据为空则返回 0
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <param name="colidx">序号</param>
        public static decimal GetDecimal(IDataReader reader, int colidx)
        {
            // NULL becomes 0M, the same value as a stored zero.
            if (reader.IsDBNull(colidx))
                return 0M;

            return reader.GetDecimal(colidx);
        }

        /// <summary>
        /// 读取Decimal值，如果该字段数据为空则返回 0
        /// </summary>
        public static decimal GetDecimal(IDataReader reader, string colname)
        {
            return GetDecimal(reader, reader.GetOrdinal(colname));
        }
    }
}
