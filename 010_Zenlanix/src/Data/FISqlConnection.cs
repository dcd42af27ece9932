/*
 * Implements FIDbAccess for SQL Server with SqlClient, opening a fresh connection for each call
 * and releasing it before the call returns. The exception is GetReaderBySQL, which hands the
 * connection's lifetime to the returned reader. SQL text uses {0}, {1} ... slots, which become
 * named parameters @p0, @p1 ..., one per value and in order, through GetParamedCommand; the
 * transaction class uses the same method. Bulk copy streams a reader or DataTable into a
 * destination table, matching columns by identical name. Two static helpers turn a reader's schema
 * table into TableColumnSchemaInfo records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Web;

namespace Zenlanix.Data
{
    /// <summary>
    /// An SqlServer session which auto closes the connection associated with it at the end of every operation
    /// </summary>
    public sealed class FISqlConnection : FIDbAccess
    {
        private const string PARAM_PLACE_HOLDER = "@p";

        public FISqlConnection(string dbstr) : base(dbstr)
        {
        }

        private static string GetParamedSQL(string s, int paramscount)
        {
            string[] paramstring = new string[paramscount];
            for (int i = 0; i < paramscount; i++)
            {
                // "WHERE id={0} OR parent={0}" with one value gives "WHERE id=@p0 OR parent=@p0",
                // so one value can be used in several places.
                paramstring[i] = String.Concat(PARAM_PLACE_HOLDER, i.ToString());
            }
            return String.Format(s, paramstring);
        }

        /// <summary>
        /// returns an IDbCommand with values automatically converted to parameters for use in queries
        /// </summary>
        /// <param name="s"> </param>
        /// <param name="objects"></param>
        /// <returns></returns>
        internal static SqlCommand GetParamedCommand(string s, object[] objects)
        {
            SqlCommand cmd = new SqlCommand();
            // Overwritten by CommandTimeout in GetCommand and in the transaction class.
            cmd.CommandTimeout = 120;
            // Without values, the text passes through untouched, so braces need not be doubled;
            // with values, literal braces must be written as {{ and }}.
            if (objects == null || objects.Length == 0)
            {
                cmd.CommandText = s;
            }
            else
            {
                cmd.CommandText = GetParamedSQL(s, objects.Length);
                for (int i = 0; i < objects.Length; i++)
                {
                    SqlParameter pm = new SqlParameter();
                    // The name matches the slot GetParamedSQL produces for the same index; a null
                    // value goes out as DBNull.Value.
                    pm.ParameterName = PARAM_PLACE_HOLDER + i.ToString();
                    pm.Value = objects[i] ?? DBNull.Value;
                    cmd.Parameters.Add(pm);
                }
            }
            return cmd;
        }

        private SqlCommand GetCommand(SqlConnection db, string sql, params object[] values)
        {
            SqlCommand cmd = GetParamedCommand(sql, values);
            cmd.CommandTimeout = CommandTimeout;
            cmd.Connection = db;
            return cmd;
        }

        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values)
        {
            // The using block closes the connection when the method returns, after Fill has read
            // all the rows it needs.
            using (SqlConnection db = new SqlConnection(ConnectionString))
            {
                db.Open();
                SqlDataAdapter sqldatatable = new SqlDataAdapter(GetCommand(db, sql, values));
                DataTable result = new DataTable();
                // A negative value fills all rows; otherwise it becomes Fill's maxRecords, where 0
                // returns every row and 10 keeps the first 10.
                if (maxrows <0)
                    sqldatatable.Fill(result);
                else
                    sqldatatable.Fill(0,maxrows, result);
                return result;
            }
        }

        public override void ExecSQL(string sql, params object[] values)
        {
            using (SqlConnection db = new SqlConnection(ConnectionString))
            {
                db.Open();
                SqlCommand result = GetCommand(db, sql, values);
                result.ExecuteNonQuery();
            }
        }

        public override object GetRC1BySQL(string sql, params object[] values)
        {
            using (SqlConnection db = new SqlConnection(ConnectionString))
            {
                db.Open();
                return GetCommand(db, sql, values).ExecuteScalar();
            }
        }

        /// <summary>
        /// get a reader (caller is responsible for afterwards closing it)
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"> </param>
        /// <returns></returns>
        protected override IDataReader GetReaderBySQL(string sql, params object[] values)
        {

            SqlConnection db = new SqlConnection(ConnectionString);
            try
            {
                db.Open();
                // CloseConnection closes this connection when the caller closes the reader;
                // SingleResult limits the reader to the first result set.
                return GetCommand(db, sql, values).ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
            }
            catch
            {
                // Reached when Open or ExecuteReader throws: no reader owns the connection then,
                // so it is disposed before rethrowing.
                db.Dispose();
                throw;
            }
        }

        
        public override void TestConnection()
        {
            using (SqlConnection db = new SqlConnection(ConnectionString))
            {
                db.Open();
            }
        }


        public override void BulkCopy(IDataReader reader, string desttablename)
        {
            // Given a connection string, SqlBulkCopy opens and closes its own connection, outside
            // any transaction.
            using (SqlBulkCopy bulkcopy = new SqlBulkCopy(ConnectionString))
            {
                bulkcopy.BatchSize = 1000; //one thousand rows of batch
                bulkcopy.BulkCopyTimeout = CommandTimeout;
                bulkcopy.DestinationTableName = desttablename;
                // Each source column maps to the destination column with the same name, so
                // matching is by name rather than position; a name missing from the destination
                // makes WriteToServer fail.
                for (int i=0;i<reader.FieldCount;i++)
                {
                    string columnname = reader.GetName(i);
                    bulkcopy.ColumnMappings.Add(columnname, columnname);
                }
                
                // Consumes the reader's remaining rows.
                bulkcopy.WriteToServer(reader);
            }
        }

        public override void BulkCopy(DataTable srctable, string desttablename)
        {
            using (SqlBulkCopy bulkcopy = new SqlBulkCopy(ConnectionString))
            {
                bulkcopy.BatchSize = 1000; //one thousand rows of batch
                bulkcopy.BulkCopyTimeout = CommandTimeout;
                bulkcopy.DestinationTableName = desttablename;

                for (int i = 0; i < srctable.Columns.Count; i++)
                {
                    // Uses the same by-name mapping as the reader overload, taken from the
                    // DataTable's columns.
                    bulkcopy.ColumnMappings.Add(srctable.Columns[i].ColumnName, srctable.Columns[i].ColumnName);
                }

                bulkcopy.WriteToServer(srctable);
            }
        }


        /// <summary>
        /// Overrides the base version to manage the connection, command and reader in nested using
        /// blocks, so all three are released even if processor throws; the processor still gets the
        /// reader before its first row.
        /// </summary>
        public override void GetDataObjectsBySQL(Action<IDataReader> processor, string sql, params object[] values)
        {
            using (SqlConnection db = new SqlConnection(ConnectionString))
            {
                db.Open();
                using (SqlCommand cmd = GetCommand(db, sql, values))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection))
                    {
                        processor.Invoke(reader);
                        reader.Close();
                        db.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Call reader.GetSchemaTable() to get the table parameter
        /// </summary>
        /// <param name="schematable"></param>
        /// <returns></returns>
        public static TableColumnSchemaInfo[] GetTableColumnSchemas(DataTable schematable)
        {
            List<TableColumnSchemaInfo> result = new List<TableColumnSchemaInfo>();
            // Reads one schema-table row per result column, using the standard GetSchemaTable
            // column names; the output keeps column order.
            foreach (DataRow dataRow in schematable.Rows)
            {
                TableColumnSchemaInfo item = new TableColumnSchemaInfo();
                item.ColumnName = dataRow["ColumnName"].ToString();
                item.Size = Convert.ToInt32(dataRow["ColumnSize"]);
                item.NumericPrecision = Convert.ToInt32(dataRow["NumericPrecision"]);
                item.NumericScale = Convert.ToInt32(dataRow["NumericScale"]);
                // IsLong and AllowDBNull are unboxed directly as bool.
                item.IsLong = (bool)dataRow["IsLong"];
                item.AllowDBNull = (bool)dataRow["AllowDBNull"];
                item.DataType = (Type)dataRow["DataType"];
                item.DataTypeName = dataRow["DataTypeName"].ToString();
                result.Add(item);
            }
            return result.ToArray();
        }
        
        public static TableColumnSchemaInfo[] GetTableColumnSchemas(SqlDataReader reader)
        {
            // Only the schema is read; the reader's rows are not consumed.
            return GetTableColumnSchemas(reader.GetSchemaTable());
        }
    }
}
