/*
 * Plugs Oracle's ODP.NET classes into the shared SQLDataProvider. It also replaces how the filter
 * condition is built, using OracleFilterConvertor so date values become Oracle to_date
 * expressions. GETDataTableByOrcale is a static helper that runs any SQL on its own connection. It
 * returns either the result's schema or the rows, with the row count capped.
 */
using System;
using System.Data;
using System.Data.Common;
using Oracle.DataAccess.Client;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders.DataTableProvider
{
    internal sealed class OracleDataTableProvider : SQLDataProvider
    {
        internal OracleDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt, Guid userid) : base(dt,userid)
        {
            
        }

        protected override DbConnection GetDbConnection()
        {
            return new OracleConnection(this.DTStructure.DataConnection.ConnectionString);
        }

        protected override DbCommand GetDbCommand()
        {
            DbCommand dbc = new OracleCommand();
            dbc.CommandTimeout = ((FDataTable)DTStructure).QueryTimeout;
            return dbc;
        }

        protected override void AssignParameterValue(DbCommand dbcmd, bool schemaTable)
        {
            OracleCommand cmd = (OracleCommand)dbcmd;
            foreach (FParameter p in Parameters)
            {
                if (!cmd.Parameters.Contains(p.Name))
                    switch (p.DataType)
                    {
                        case DBDataType.Bit:
                            // Bit is bound as a 16-bit integer, so a true/false value is sent as a
                            // number.
                            cmd.Parameters.Add(p.Name, OracleDbType.Int16).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.DateTime:
                            // DateTime is bound as OracleDbType.Date, which holds the date and the
                            // time to the second.
                            cmd.Parameters.Add(p.Name, OracleDbType.Date).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Numeric:
                            cmd.Parameters.Add(p.Name, OracleDbType.Decimal).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.UniqueIdentifier:
                            // UniqueIdentifier values are bound as Raw.
                            cmd.Parameters.Add(p.Name, OracleDbType.Raw).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Int:
                            cmd.Parameters.Add(p.Name, OracleDbType.Int32).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.NVarchar:
                            cmd.Parameters.Add(p.Name, OracleDbType.NVarchar2).Value = GetParamValue(schemaTable, p);
                            break;
                        default:
                            break;
                    }
            }
        }

        /// <summary>
        /// A null filter produces an empty condition string; otherwise the Oracle converter builds
        /// it.
        /// </summary>
        protected override string GetFilterConditionSQLString(FDataTableProviderFilter filter)
        {
            if (filter != null)
            {
                OracleFilterConvertor convertor = new OracleFilterConvertor(filter);
                return convertor.ToSQLCondition();
            }
            else return string.Empty;
        }

        protected override DbDataAdapter GetDbDataAdapter()
        {
            return new OracleDataAdapter();
        }

        /// <summary>
        /// Works without a provider instance and uses the connection string and SQL it is given as
        /// they are.
        /// </summary>
        public static DataTable GETDataTableByOrcale(string connStr,string sql, bool isSchemaTable = false)
        {
            OracleConnection conn = new OracleConnection();
            conn.ConnectionString = connStr;
            OracleCommand cmd = new OracleCommand();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            DataTable dt = new DataTable();

            if (isSchemaTable)
            {
                // The reader needs an open connection. CommandBehavior.CloseConnection closes it
                // again when the using block disposes the reader.
                if (cmd.Connection.State == ConnectionState.Closed)
                    cmd.Connection.Open();
                using (OracleDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    dt = reader.GetSchemaTable();
            }
            else
            {
                // In this branch the connection is never opened here; DbDataAdapter.Fill opens a
                // closed connection and closes it again itself.
                DbDataAdapter d = new OracleDataAdapter();
                d.SelectCommand = cmd;

                int maxRecords = FICParams.MAX_RECORDS_DT_ALLOWED;
                // A cap of zero or less loads every row. With 500, Fill(0, 500, dt) loads at most
                // the first 500 rows.
                if (maxRecords <= 0) d.Fill(dt);
                else
                {
                    d.Fill(0, maxRecords, dt);
                }
            }

            return dt;
        }   
    }

    /// <summary>
    /// Changes only how date values are written into the SQL condition built by the base
    /// SQLFilterConvertor.
    /// </summary>
    internal class OracleFilterConvertor : SQLFilterConvertor
    {
        public OracleFilterConvertor(FDataTableProviderFilter filter): base(filter)
        {

        }

        protected override string ConvertToDateValueString(object v)
        {
            try
            {
                // Accepts a DateTime or a parseable string. A null value becomes DateTime.MinValue
                // rather than an error.
                DateTime d = Convert.ToDateTime(v);
                // The .NET format "yyyy-MM-dd HH:mm:ss" matches Oracle's mask, where mm is the
                // month, mi the minutes and hh24 the 24-hour clock.
                return string.Format("to_date('{0}','yyyy-mm-dd hh24:mi:ss')", d.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch
            {
                // A value that is not a date returns the base class's FALSE_CONDITION instead of
                // throwing.
                return FALSE_CONDITION;
            }
        }
    }
}
