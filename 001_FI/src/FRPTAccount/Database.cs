/*
 * Wraps either an ADO.NET connection built from a provider factory or a Connector agent described
 * by a connection string, and the constructor used decides which path is set up. The factory
 * constructor opens its connection at once. DoRead, Select and GetDataTable then create commands
 * from the factory and run them on that one shared connection. GetConnectorDataTable instead goes
 * through the connector manager with the agent details parsed at construction. Dispose releases
 * the ADO.NET connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using FI.FIC.DataProviders.Manager;
using Zenlanix.Data.Connector.DataObjects;

namespace FRPTAccount
{
    /// <summary>
    /// 封装一些操作数据库的工具方法
    /// </summary>
    public class Database : IDisposable
    {
        private readonly System.Data.Common.DbProviderFactory _factory;
        private System.Data.Common.DbConnection _conn;
        private readonly string _ConnectionString;
        public string ConnectionString => _ConnectionString;

        /// <summary>
        /// Set to true only by the connection-string constructor, which sets up the connector
        /// fields and leaves the factory and connection unset.
        /// </summary>
        public bool IsConnector = false;
        private ConnectorManager cm;
        private AgentInfoStruct ais;

        //创建数据库，连接到SQL 数据库看用
        public Database(System.Data.Common.DbProviderFactory factory, string ConnStr)
        {
            _factory = factory;
            _conn = _factory.CreateConnection();
            // When the factory yields no connection, ConnectionString stays null and nothing is
            // opened.
            if (_conn != null)
            {
                _conn.ConnectionString = ConnStr;
                _ConnectionString = ConnStr;
                _conn.Open();
            }
        }
        //创建数据库，连接到Connector
        public Database(string connStr)
        {
            IsConnector = true;
            cm = new ConnectorManager();
            ais = ConnectorManager.GetAgentInfoFromConnectionString(connStr);
        }

        public DataTable GetConnectorDataTable(string sql)
        {
            // The agent ids and token come from the connection string parsed in the constructor;
            // the remaining arguments are fixed values.
            QueryCommand cmd = cm.CreateQueryCommand(sql, ais.AgentIID, ais.AgentDbIID, ais.AgentToken, false, -1, false, "");
            return cm.GetConnectorDataTable(cmd);
        }

        //执行命令方法
        private TResult DoCommand<TResult>(string sql, Func<DbCommand, TResult> fun)
        {
            // Stays at the type's default, such as 0 for DoRead, when the factory creates no
            // command.
            TResult result = default(TResult);
            using (var cmd = _factory.CreateCommand())
            {
                if (cmd != null)
                {
                    cmd.Connection = _conn;
                    cmd.CommandText = sql;
                    result = fun.Invoke(cmd);
                }
            }
            return result;
        }

        public int DoRead(string sql, Action<DbDataReader> Read)
        {
            return DoCommand(sql, cmd =>
            {
                // Counts rows handed to the callback, so a query returning three rows returns 3.
                int recordNum = 0;
                using (var reader = cmd.ExecuteReader())
                {
                    //如果异常必须手动调用,cmd.Cancel()取消，不会自动关闭
                    var isError = true;
                    try
                    {
                        while (reader.Read())
                        {
                            Read.Invoke(reader);
                            recordNum++;
                        }
                        // Reached only after every row has been read, so an exception from Read or
                        // the callback leaves isError true and cancels the command before the
                        // reader is disposed.
                        isError = false;
                    }
                    finally
                    {
                        if (isError)
                        {
                            cmd.Cancel();
                        }
                    }
                }
                return recordNum;
            });
        }

        /// <summary>
        /// Runs lazily: nothing executes until enumeration, and the command and reader stay open
        /// until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<TResult> Select<TResult>(string sql, Func<IDataRecord, TResult> selector)
        {
            using (var cmd = _factory.CreateCommand())
            {
                if (cmd != null)
                {
                    cmd.Connection = _conn;
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        //不能够在try中直接返回值，影响try语句的完整性，只能够使用迭代器返回值，并能够使资源正常释放
                        var records = reader.Cast<IDataRecord>();
                        // Each record is the reader itself at its current row, so selector must
                        // copy what it needs before the next row is read.
                        foreach (var r in records)
                            yield return selector.Invoke(r);
                    }
                }
            }
        }

        public DataTable GetDataTable(string sql)
        {
            DataTable table = null;
            using (var cmd = _factory.CreateCommand())
            {
                if (cmd != null)
                {
                    cmd.Connection = _conn;
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        DataTable schema = reader.GetSchemaTable();
                        // Yields a null table, not an empty one, when the reader reports no result
                        // columns.
                        if (schema != null && schema.Rows.Count > 0)
                        {
                            table = new DataTable();
                            foreach (DataRow row in schema.Rows)
                            {
                                var columnName = row["ColumnName"].ToString();
                                // A repeated name is passed as null so DataTable assigns a default
                                // name such as Column1, keeping one column per reader field in the
                                // same order.
                                table.Columns.Add(table.Columns.Contains(columnName) ? null : columnName, (Type)row["DataType"]);
                            }
                        }
                        if (table != null)
                        {
                            while (reader.Read())
                            {
                                DataRow newRow = table.NewRow();
                                foreach (DataColumn column in table.Columns)
                                    newRow[column] = reader[column.Ordinal];
                                table.Rows.Add(newRow);
                            }
                        }
                    }
                }
            }
            return table;
        }

        public void Dispose()
        {
            // The field is nulled after disposal, so a second call does nothing; the connector
            // path holds nothing released here.
            if (_conn != null)
            {
                _conn.Dispose();
                _conn = null;
            }
        }
    }
}
