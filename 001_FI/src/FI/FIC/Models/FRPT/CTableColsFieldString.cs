namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Code that looks up these columns depends on these names matching the TableCols schema
    /// exactly.
    /// </summary>
    public static class CTableColsFieldString
    {
        /// <summary>
        /// 表名
        /// </summary>
        public const string TableName = "TableCols";
        /// <summary>
        /// 内码
        /// </summary>
        public const string InnerID = "InnerID";
        /// <summary>
        /// 列扩展
        /// </summary>
        public const string ColExtension = "ColExtension";
    }
    
}
