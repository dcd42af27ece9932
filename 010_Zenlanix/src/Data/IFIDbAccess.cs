using System.Data;

namespace Zenlanix.Data
{
    /// <summary>
    /// 数据库访问接口
    /// </summary>
    public interface IFIDbAccess
    {
        /// <summary>
        /// 根据SQL语句获取数据集。
        /// </summary>
        /// <param name="sql">SQL语句(示例: Select * From Table Where NAME=? And AGE=?)</param>
        /// <param name="values">参数值示例: GetDataTableBySQL("Select * From Table Where NAME=? And AGE=?", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        DataTable GetDataTableBySQL(string sql, params object[] values);

        /// <summary>
        /// 根据SQL语句获取数据集。
        /// </summary>
        /// <param name="maxrows">最大的记录数，为0时不限制</param>
        /// <param name="sql">SQL语句(示例: Select * From Table Where NAME=? And AGE=?)</param>
        /// <param name="values">参数值示例: GetDataTableBySQL("Select * From Table Where NAME=? And AGE=?", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values);

        /// <summary>
        /// 根据SQL语句获取FIDataTable数据集。
        /// </summary>
        /// <param name="sql">SQL语句(示例: Select * From Table Where NAME=? And AGE=?)</param>
        /// <param name="values">参数值示例:GetDataTable("Select * From Table Where NAME=? And AGE=?", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        FIDataTable GetFIDataTableBySQL(string sql, params object[] values);

        /// <summary>
        /// 根据SQL语句获取FIDataTable数据集。
        /// </summary>
        /// <param name="maxrows">最大的记录数，为0时不限制</param>
        /// <param name="sql">SQL语句(示例: Select * From Table Where NAME=? And AGE=?)</param>
        /// <param name="values">参数值示例:GetDataTable("Select * From Table Where NAME=? And AGE=?", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        FIDataTable GetFIDataTableBySQL(int maxrows, string sql, params object[] values);

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句(示例:Insert Into Table(NAME,AGE) Values (?,?))</param>
        /// <param name="values">参数值示例:ExecSQL("Insert Into Table(NAME,AGE) Values (?,?)", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        void ExecSQL(string sql, params object[] values);

        /// <summary>
        /// 获取查询SQL语句的第一个字段值
        /// </summary>
        /// <param name="sql">SQL语句(示例: Select Count(*) From Table Where NAME=? And AGE=?)</param>
        /// <param name="values">参数值示例: GetRC1BySQL("Select Count(*) From Table Where NAME=? And AGE=?", "abc", 30)。注意:参数的顺序一定要符合SQL中问号(?)的顺序。</param>
        object GetRC1BySQL(string sql, params object[] values);
    }
}
