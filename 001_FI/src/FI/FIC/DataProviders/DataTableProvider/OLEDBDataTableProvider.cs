/*
 * Plugs OLE DB classes from System.Data.OleDb into the shared SQLDataProvider. It supplies the
 * connection, command and adapter, and binds each FParameter with a matching OleDbType. The
 * command timeout is taken from the table structure's QueryTimeout.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.DataProviders.DataTableProvider
{
    internal sealed class OLEDBDataTableProvider : SQLDataProvider
    {
        #region Instance Constructor/Destructor

        internal OLEDBDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {

        }

        #endregion Instance Constructor/Destructor

        #region Instance Method

        protected override DbConnection GetDbConnection()
        {
            // Makes a new, unopened connection on each call.
            return new OleDbConnection(this.DTStructure.DataConnection.ConnectionString);
        }

        protected override DbCommand GetDbCommand()
        {
            DbCommand dbc = new OleDbCommand();
            // The cast throws InvalidCastException if DTStructure is not an FDataTable.
            dbc.CommandTimeout = ((FDataTable)DTStructure).QueryTimeout;
            return dbc;
        }

        /// <summary>
        /// Adds one parameter for each FParameter whose name is not yet in the collection. Existing
        /// parameters and their values are left as they are.
        /// </summary>
        protected override void AssignParameterValue(DbCommand dbcmd, bool schemaTable)
        {
            OleDbCommand cmd = (OleDbCommand)dbcmd;
            foreach (FParameter p in Parameters)
            {
                if (!cmd.Parameters.Contains(p.Name))
                    switch (p.DataType)
                    {
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Bit:
                            // Bit is bound as the OLE DB Boolean type.
                            cmd.Parameters.Add(p.Name, OleDbType.Boolean).Value = GetParamValue(schemaTable, p);
                            break;
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.DateTime:
                            // DateTime is bound as DBTimeStamp, which carries both the date and
                            // the time.
                            cmd.Parameters.Add(p.Name, OleDbType.DBTimeStamp).Value = GetParamValue(schemaTable, p);
                            break;
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Numeric:
                            cmd.Parameters.Add(p.Name, OleDbType.Decimal).Value = GetParamValue(schemaTable, p);
                            break;
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.UniqueIdentifier:
                            // UniqueIdentifier is bound as VarWChar, the same as NVarchar, so Guid
                            // values travel as text.
                            cmd.Parameters.Add(p.Name, OleDbType.VarWChar).Value = GetParamValue(schemaTable, p);
                            break;
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Int:
                            cmd.Parameters.Add(p.Name, OleDbType.Integer).Value = GetParamValue(schemaTable, p);
                            break;
                        case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.NVarchar:
                            cmd.Parameters.Add(p.Name, OleDbType.VarWChar).Value = GetParamValue(schemaTable, p);
                            break;
                        // A DataType not listed here adds no parameter, and no error is raised.
                        default:
                            break;
                    }
            }
        }

        protected override DbDataAdapter GetDbDataAdapter()
        {
            return new OleDbDataAdapter();
        }

        #endregion Instance Method
    }

}
