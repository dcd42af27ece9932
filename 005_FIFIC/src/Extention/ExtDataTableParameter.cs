using System;

namespace FI.FIC.Extention
{
    /// <summary>
    /// 数据表提供程序需要的参数定义
    /// </summary>
    public class ExtDataTableParameter
    {
        /// <summary>
        /// 参数的编码
        /// </summary>
        public string ID
        {
            // Key under which the value is passed in GetData's parameters.
            get;set;
        }
        /// <summary>
        /// 参数的显示名称
        /// </summary>
        public string Name
        {
            get;set;
        }
        /// <summary>
        /// 参数的数据类型
        /// </summary>
        public DataTypes DataType
        {
            get;set;
        }
        /// <summary>
        /// 参数默认的值
        /// </summary>
        public Object DefaultValue
        {
            // Object-typed; it should match DataType, such as an int for Integer.
            get;set;
        }
    }

    /// <summary>
    /// 数据表参数的数据类型
    /// </summary>
    public enum DataTypes
    {
        /// <summary>
        /// 字符串（变长字符串）
        /// </summary>
        String = 0,
        /// <summary>
        /// 整数(4字节整数）
        /// </summary>
        Integer = 1,
        /// <summary>
        /// 浮点数
        /// </summary>
        Float = 2,
        /// <summary>
        /// 日期和时间
        /// </summary>
        DateTime = 3
    }
}
