namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 表格扩展对象字段名称常量集
    /// </summary>
    public static class CExtensionObjFieldString
    {
        /// <summary>
        /// 表格扩展对象表名
        /// </summary>
        public const string TableName = "TableExtensions";

        /// <summary>
        /// 内码
        /// </summary>
        public const string InnerID = "InnerID";


        /// <summary>
        /// 报表内码
        /// </summary>
        public const string RptInnerID = "RptInnerID";

        /// <summary>
        /// 表格扩展对象名称
        /// </summary>
        public const string ExtName = "ExtName";

        /// <summary>
        /// 表格扩展对象描述
        /// </summary>
        public const string ExtMode = "ExtMode";

        /// <summary>
        /// 表格扩展对象类型
        /// </summary>
        public const string ExtType = "ExtType";

        /// <summary>
        /// 表格扩展对象项
        /// </summary>
        public const string ExtItem = "ExtItem";

        /// <summary>
        /// 表格扩展对象级次
        /// </summary>
        public const string ExtLevel = "ExtLevel";

        /// <summary>
        /// 表格扩展对象成员排序
        /// </summary>
        public const string ExtSort = "ExtSort";

        /// <summary>
        /// 是否显示合计
        /// </summary>
        public const string ShowTotal = "ShowTotal";

        /// <summary>
        /// 合计显示位置
        /// </summary>
        public const string Total = "Total";

        /// <summary>
        /// 合计显示格式化字段
        /// </summary>
        public const string TotalLoc = "TotalLoc";

        /// <summary>
        /// 扩展坐标信息
        /// </summary>
        public const string Additional = "Additional";
    }
}
