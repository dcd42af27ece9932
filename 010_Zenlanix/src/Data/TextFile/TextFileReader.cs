/*
 * Parses delimited text into a DataTable: the first non-blank line gives the column names and each
 * later non-blank line adds one row. The public overloads open a file or take a stream, pick an
 * encoding, and funnel into the private StreamReader overload, which calls CreateTable for the
 * header. When the encoding is null, it is detected from byte order marks. The result is null when
 * the input has no non-blank line. Disposing the StreamReader also closes the stream that was
 * passed in.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

namespace Zenlanix.Data.TextFile
{
    /// <summary>
    /// 文本文件数据集读取类
    /// </summary>
    public class TextFileReader
    {
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="splitchar">分隔字符</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string filepath, char splitchar)
        {
            // FileShare.Read lets other processes read the file while it is being parsed.
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return GetDataTable(fs, splitchar);
            }
        }

        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="splitchar">分隔符</param>
        /// <param name="encoding">编码类型，为NULL时自动识别编码类型</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string filepath, char splitchar, Encoding encoding)
        {
            // A null encoding falls back to the byte-order-mark detection overload.
            if (encoding == null)
                return GetDataTable(filepath, splitchar);

            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return GetDataTable(fs, splitchar, encoding);
            }
        }

        /// <summary>
        /// 从文本数据流中提取数据表
        /// </summary>
        /// <param name="stream">文本文件流</param>
        /// <param name="splitchar">分隔符</param>
        /// <returns></returns>
        public static DataTable GetDataTable(Stream stream, char splitchar)
        {
            // The true argument turns on byte-order-mark detection, and UTF-8 is used when no mark
            // is present.
            using (StreamReader reader = new StreamReader(stream, true))
            {
                return GetDataTable(reader, splitchar);
            }
        }

        /// <summary>
        /// 从文本数据流中提取数据表
        /// </summary>
        /// <param name="stream">文本文件流</param>
        /// <param name="splitchar">分隔符</param>
        /// <param name="encoding">编码类型，为NULL时自动识别编码类型</param>
        /// <returns></returns>
        public static DataTable GetDataTable(Stream stream, char splitchar, Encoding encoding)
        {
            if (encoding == null)
                return GetDataTable(stream, splitchar);

            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                return GetDataTable(reader, splitchar);
            }
        }

        /// <summary>
        /// 提取数据表
        /// </summary>
        /// <param name="reader">流读取器</param>
        /// <param name="splitchar">字段分隔符</param>
        /// <returns>返回数据表</returns>
        private static DataTable GetDataTable(StreamReader reader, char splitchar)
        {
            // dt stays null unless at least one non-blank line is read.
            DataTable dt = null;
            bool tableCreated = false;
            string lineText = null;

            while ((lineText = reader.ReadLine()) != null)
            {
                // Whitespace-only lines are skipped everywhere, so they neither become the header
                // nor produce empty rows.
                if (string.IsNullOrWhiteSpace(lineText))
                    continue;

                // Split has no notion of quoting, so a delimiter inside a quoted value still
                // splits that value into two fields.
                string[] valueList = lineText.Split(splitchar);
                if (!tableCreated)
                {
                    dt = CreateTable(valueList);
                    tableCreated = true;
                }
                else
                {
                    // Only min(values, columns) cells are filled. With 3 columns, "a,b" leaves the
                    // third cell DBNull, and "a,b,c,d" drops "d".
                    int n = valueList.Length <= dt.Columns.Count ? valueList.Length : dt.Columns.Count;
                    DataRow nrow = dt.NewRow();
                    for (int i = 0; i < n; i++)
                    {
                        // The comparison is case-sensitive, so only a value that trims to exactly
                        // "NULL" stays DBNull; "null" is stored as text. Stored values keep their
                        // original spaces.
                        if (string.Compare(valueList[i].Trim(), "NULL", false) != 0)
                            nrow[i] = valueList[i];
                    }
                    dt.Rows.Add(nrow);
                }
            }

            return dt;
        }

        /// <summary>
        /// 创建DataTable
        /// </summary>
        /// <param name="fields">字段名称数组</param>
        /// <returns>返回数据表</returns>
        private static DataTable CreateTable(string[] fields)
        {
            // Columns added by name only are of type string, so every cell holds text.
            DataTable dt = new DataTable("TB");

            int columnIndex = 0;
            foreach (string f in fields)
            {
                // Blank header names are numbered only among themselves, so "id,,name," gives id,
                // Column_1, name, Column_2. A repeated name makes Columns.Add throw.
                if (string.IsNullOrWhiteSpace(f))
                {
                    columnIndex += 1;
                    dt.Columns.Add("Column_" + columnIndex.ToString());
                }
                else
                    dt.Columns.Add(f.Trim());
            }

            return dt;
        }
    }
}
