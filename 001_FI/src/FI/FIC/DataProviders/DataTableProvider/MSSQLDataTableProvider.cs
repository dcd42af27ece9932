/*
 * Plugs SQL Server classes from System.Data.SqlClient into the shared SQLDataProvider: it supplies
 * the connection, command and adapter, and binds each FParameter with a matching SqlDbType.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders.DataTableProvider
{
    internal class MSSQLDataTableProvider: SQLDataProvider
    {
        internal MSSQLDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt,Guid userid):base(dt,userid)
        {
        }

        protected override DbCommand GetDbCommand()
        {
            DbCommand dbc= new SqlCommand();
            // Takes the timeout from the table structure. The cast throws InvalidCastException if
            // DTStructure is not an FDataTable.
            dbc.CommandTimeout = ((FDataTable)DTStructure).QueryTimeout;
            return dbc;
        }

        /// <summary>
        /// Adds one typed parameter for each FParameter, with its value from GetParamValue. A name
        /// already in cmd.Parameters is skipped, so the parameter already there and its value stay
        /// unchanged.
        /// </summary>
        protected override void AssignParameterValue(DbCommand dbcmd, bool schemaTable)
        {
            SqlCommand cmd = (SqlCommand)dbcmd;
            foreach (FParameter p in Parameters)
            {
                if (!cmd.Parameters.Contains(p.Name))
                    switch (p.DataType)
                    {
                        case DBDataType.Bit:
                            cmd.Parameters.Add(p.Name, SqlDbType.Bit).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.DateTime:
                            cmd.Parameters.Add(p.Name, SqlDbType.DateTime).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Numeric:
                            // Numeric parameters are sent as Decimal, although
                            // FParameter.DataValidate checks them as float.
                            cmd.Parameters.Add(p.Name, SqlDbType.Decimal).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.UniqueIdentifier:
                            cmd.Parameters.Add(p.Name, SqlDbType.UniqueIdentifier).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Int:
                            cmd.Parameters.Add(p.Name, SqlDbType.Int).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.NVarchar:
                            cmd.Parameters.Add(p.Name, SqlDbType.NVarChar).Value = GetParamValue(schemaTable, p);
                            break;
                        // A DataType not listed here adds no parameter, and no error is raised.
                        default:
                            break;
                    }

            }
        }

        protected override DbConnection GetDbConnection()
        {
             // Makes a new, unopened connection on each call from the data connection's connection
             // string.
             return new SqlConnection(this.DTStructure.DataConnection.ConnectionString);
        }

        protected override DbDataAdapter GetDbDataAdapter()
        {
            return new SqlDataAdapter();
        }
    }
}
