/*
 * Declares running SQL with parameter values, returning a DataTable, one object, or nothing.
 */
using System.Data;

namespace Zenlanix.Standard.Data{
    public interface IFIDbAccess{
        DataTable GetDataTableBySQL(string sql, params object[] values);
        /// <summary>
        /// Overload of the DataTable query that also takes a maxrows count before the SQL.
        /// </summary>
        DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values);
        void ExecSQL(string sql, params object[] values);
        object GetRC1BySQL(string sql, params object[] values);
    }
}
