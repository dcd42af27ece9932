namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// RowExtension holds the string "ColExtension", so row and column tables are read through the
    /// same column name.
    /// </summary>
    public static class CTableRowsFieldString
    {
        /// <summary>
        /// 表名
        /// </summary>
        public const string TableName = "TableRows";
        /// <summary>
        /// 内码
        /// </summary>
        public const string InnerID = "InnerID";
        /// <summary>
        /// 行扩展
        /// </summary>
        public const string RowExtension = "ColExtension";
    }
    
}
