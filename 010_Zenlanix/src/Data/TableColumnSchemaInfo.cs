/*
 * Holds the schema of one table column. DbDataTypeName turns DataType, DataTypeName, Size,
 * NumericPrecision, NumericScale and IsLong into the type text used when a table is created.
 */
using System;

namespace Zenlanix.Data
{
    /// <summary>
    /// 表字段结构信息描述类
    /// </summary>
    public class TableColumnSchemaInfo
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 列的最大长度
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// 列的数字精度
        /// </summary>
        public int NumericPrecision { get; set; }

        /// <summary>
        /// 列的数字刻度
        /// </summary>
        public int NumericScale { get; set; }

        /// <summary>
        /// .NET的数据类型
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// 是否容许为Null
        /// </summary>
        public bool AllowDBNull { get; set; }

        /// <summary>
        /// 是否为大字段
        /// </summary>
        public bool IsLong { get; set; }

        /// <summary>
        /// 数据库数据类型名称
        /// </summary>
        public string DataTypeName { get; set; }

        /// <summary>
        /// 返回建立数据库表所使用的字段描述信息
        /// </summary>
        public string DbDataTypeName
        {
            get
            {
                // DataType must be set before this getter is read, since Equals is called on it.
                if (this.DataType.Equals(typeof(string)))
                {
                    // A short string column gives DataTypeName plus Size, for example "nvarchar"
                    // and 50 give "nvarchar(50)". A long one always gives "nvarchar(max)",
                    // whatever DataTypeName is.
                    if (!IsLong)
                        return string.Format("{0}({1})", this.DataTypeName, this.Size);
                    else
                        return "nvarchar(max)";
                }
                else if (this.DataType.Equals(typeof(decimal)))
                {
                    // Precision and scale are always included, for example "decimal", 18 and 2
                    // give "decimal(18,2)".
                    return string.Format("{0}({1},{2})", this.DataTypeName, this.NumericPrecision, this.NumericScale);
                }
                else if (this.DataType.Equals(typeof(byte[])))
                {
                    // Binary columns follow the string rule: a sized type such as "varbinary(16)",
                    // or "varbinary(max)" when IsLong is set.
                    if (!IsLong)
                        return string.Format("{0}({1})", this.DataTypeName, this.Size);
                    else
                        return "varbinary(max)";
                }

                // Every other .NET type returns DataTypeName unchanged, with no size or precision
                // appended.
                return this.DataTypeName;
            }
        }
    }
}
