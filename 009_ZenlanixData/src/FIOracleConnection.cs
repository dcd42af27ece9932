/*
 * Runs SQL against Oracle through the FIDbAccess operations, opening a new OracleConnection from
 * the connection string for each call. Callers write positional {0}, {1} markers in the SQL.
 * GetParamedCommand rewrites them into :p0, :p1 bind names and adds one OracleParameter per value,
 * and GetCommand then attaches the connection and the instance timeout. The table, non-query and
 * scalar calls dispose their connection before returning, while the reader call hands the open
 * connection to the reader it returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;

namespace Zenlanix.Data
{
    public sealed class FIOracleConnection : FIDbAccess
    {
        private const string PARAM_PLACE_HOLDER = ":p";

        public FIOracleConnection(string dbstr)
            : base(dbstr)
        {
        }

        /// <summary>
        /// 对字符串执行格式化，目的是替换参数为对应的数据库格式
        /// </summary>
        static string GetParamedSQL(string s, int paramscount)
        {
            // Builds one bind name per argument. With 2 arguments, "where a={0} and b={1}" becomes
            // "where a=:p0 and b=:p1". Literal braces in the SQL must be doubled, and a marker
            // index not below paramscount makes string.Format throw.
            string[] values = new string[paramscount];
            for (int i = 0; i < paramscount; i++)
            {
                values[i] = PARAM_PLACE_HOLDER + i.ToString();
            }
            return string.Format(s, values);
        }

        /// <summary>
        /// 生成一个包含参数的command
        /// </summary>
        internal static OracleCommand GetParamedCommand(string s, object[] objects)
        {
            OracleCommand command = new OracleCommand();
            command.CommandTimeout = 120;//设置为2分钟
            // With no values the SQL is used as written, so its braces need no escaping.
            if (objects == null || objects.Length == 0)
            {
                command.CommandText = s;
            }
            else
            {
                command.CommandText = GetParamedSQL(s, objects.Length);
                for (int i = 0; i < objects.Length; i++)
                {
                    OracleParameter para = new OracleParameter();
                    // Each name matches the one GetParamedSQL wrote, so value i binds to marker
                    // {i}.
                    para.ParameterName = PARAM_PLACE_HOLDER + i.ToString();
                    // Null values are sent as DBNull.Value so they bind as SQL NULL.
                    if (objects[i] == null)
                    {
                        para.Value = DBNull.Value;
                    }
                    else
                    {
                        para.Value = objects[i];
                    }
                    command.Parameters.Add(para);
                }
            }
            return command;
        }

        /// <summary>
        /// 返回一个包含了给定连接，以及给定sql语句和参数的command对象
        /// </summary>
        OracleCommand GetCommand(OracleConnection db, string sql, params object[] values)
        {
            OracleCommand command = GetParamedCommand(sql, values);
            // Replaces the 120-second timeout set in GetParamedCommand with the instance setting.
            command.CommandTimeout = this.CommandTimeout;
            command.Connection = db;
            return command;
        }

        public override DataTable GetDataTableBySQL(int maxrows, String sql, params Object[] values)
        {
            using (OracleConnection db = new OracleConnection(this.ConnectionString))
            {
                db.Open();
                OracleDataAdapter adt = new OracleDataAdapter(GetCommand(db, sql, values));
                DataTable table = new DataTable();
                // A negative maxrows loads every row. Otherwise rows are read from record 0 up to
                // maxrows, and ADO.NET treats a maxrows of 0 as no limit.
                if (maxrows < 0)
                {
                    adt.Fill(table);
                }
                else
                {
                    adt.Fill(0, maxrows, table);
                }
                return table;
            }
        }

        public override void ExecSQL(String sql, params Object[] values)
        {
            using (OracleConnection db = new OracleConnection(this.ConnectionString))
            {
                db.Open();
                OracleCommand cmd1 = GetCommand(db, sql, values);
                cmd1.ExecuteNonQuery();
            }
        }

        public override object GetRC1BySQL(string sql, params object[] values)
        {
            using (OracleConnection db = new OracleConnection(this.ConnectionString))
            {
                db.Open();
                OracleCommand cmd1 = GetCommand(db, sql, values);
                return cmd1.ExecuteScalar();
            }
        }

        protected override IDataReader GetReaderBySQL(string sql, params object[] values)
        {
            // The connection is not in a using block because it must outlive this method.
            // CommandBehavior.CloseConnection closes it when the caller closes the returned
            // reader.
            OracleConnection db = new OracleConnection(this.ConnectionString);
            try
            {
                db.Open();
                OracleCommand cmd1 = GetCommand(db, sql, values);
                return cmd1.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
            }
            catch
            {
                // The connection is disposed only when opening or executing fails, and then the
                // original exception is rethrown.
                db.Dispose();
                throw;
            }
        }

        public override void TestConnection()
        {
            using (OracleConnection db = new OracleConnection(this.ConnectionString))
            {
                db.Open();
            }
        }

        public override void BulkCopy(IDataReader reader, string desttablename)
        {
            throw new NotImplementedException();
        }

        public override void BulkCopy(DataTable srctable, string desttablename)
        {
            throw new NotImplementedException();
        }
    }
}
