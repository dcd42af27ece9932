namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 表格行列扩展对象关系表字段名称常量集
    /// </summary>
    public static class CRowColExtObjFieldString
    {
        /// <summary>
        /// 表格行列扩展对象关系表表名
        /// </summary>
        public const string TableName = "TableRowColExt";

        /// <summary>
        /// 报表定义内码
        /// </summary>
        public const string RptInnerID = "RptInnerID";

        /// <summary>
        /// 行列扩展对象内码
        /// </summary>
        public const string RowColInnerID = "RowColInnerID";

        /// <summary>
        /// 扩展对象内码
        /// </summary>
        public const string ExtInnerID = "ExtInnerID";

        /// <summary>
        /// 顺序索引
        /// </summary>
        public const string OrderIndex = "OrderIndex";
    }
}
