namespace FI.FIC
{
    /// <summary>
    /// 特殊的数据库连接的公开信息

    /// 外部的集成可以获取已定义的数据库连接资源，并使用通用的连接API连接到目标数据库中
    /// </summary>
    public class SpecialDatabaseConnectionInfo
    {
        /// <summary>
        /// 内部ID
        /// </summary>
        public string ID
        {
            get;
            set;
        }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 数据库类型 支持的类型（MSSQLSERVER/ORACLE）
        /// </summary>
        public string DatabaseType
        {
            // Free string; the text documents MSSQLSERVER and ORACLE as the values.
            get;
            set;
        }

        /// <summary>
        /// 数据库连接参数
        /// </summary>
        public string ConnectionString
        {
            // Raw connection text. The caller opens the connection with an API that fits
            // DatabaseType.
            get;
            set;
        }
    }
}
