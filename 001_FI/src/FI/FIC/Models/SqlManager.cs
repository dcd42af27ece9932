/*
 * Checks SQL text against a data connection before it is used, reporting problems as a returned
 * message and turning other failures into coded exceptions. The first overload validates table
 * parameter defaults, then asks the plugin layer for the result schema and flags column names that
 * contain spaces. The second builds a provider-specific connection, wraps the query as a subquery
 * and reads only its schema. Both overloads translate errors the same way: an exception whose code
 * resolves to 0 becomes the returned message, while listed codes are rethrown as grouped error
 * codes.
 */
using Zenlanix;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.Manager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using Oracle.DataAccess.Client;

namespace FI.FIC.Models
{
    public class SqlManager: ManagerBase
    {
        /// <summary>
        /// Returns an empty string when the SQL is valid, a localized tip when a parameter default
        /// fails, or a comma list of bad column names; other failures are thrown.
        /// </summary>
        public string ValidateSql(string CurrentUserIID, string connectionIID, EMDataTableType type, string sqlText, bool isAdvSql, bool twoPhasesExecute, string sheetName, string fileName, TableParams[] tps, string languageCode)
        {
            if (tps != null && tps.Length > 0)
            {
                for (int i = 0; i < tps.Length; i++)
                {
                    TableParams item = tps[i];
                    // DateTime parameters skip the default-value check here but still go through
                    // CheckTableParams below.
                    if (item.DataType != DBDataType.DateTime)
                    {
                        // A null default is rejected outright; otherwise the value must validate
                        // for its DataType, and the last argument reports whether the parameter
                        // has no data source ID.
                        if (item.ParaDefValue == null || !ChartFilterHandle.ValidatePivotValue(item.ParaDefValue, item.DataType, true, FICUtility.StringIsNullOrGuidEmpty(item.DataSourceID)))
                        {
                            string dateFormatTip = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_Client_Modules_DataTableWizard_A122");
                            // Number parameters get a second localized hint appended after the
                            // general tip, separated by a space.
                            if (item.DataType == DBDataType.Number)
                            {
                                dateFormatTip = dateFormatTip + " " + ResManager.GetLanguage(languageCode, "VALRITRA_FIC_Client_Wizard_ChartWizardHelper_A286");
                            }
                            // The first bad parameter ends validation, so later parameters are not
                            // checked.
                            return dateFormatTip;
                        }
                    }
                    new DataTableManager().CheckTableParams(item);
                }
            }

            try
            {

                // Asks the plugin layer for the result schema of the SQL; the parameters are
                // passed along with the text.
                DataTable dt = new PluginManager().GetDTSchema(connectionIID, type, Guid.Empty, sqlText, tps, isAdvSql, twoPhasesExecute, CurrentUserIID, sheetName, fileName);

                // The list starts with a marker entry, so Count > 1 means at least one bad column.
                // Example: columns "Id" and "Order Date" give "@ColumnBlank@,Order Date".
                List<string> errorCols = new List<string>() { "@ColumnBlank@" };
                foreach (DataColumn dc in dt.Columns)
                {
                    // Trim removes leading and trailing spaces first, so only a space inside the
                    // name counts.
                    if (dc.ColumnName.Trim().IndexOf(" ") >= 0)
                        errorCols.Add(dc.ColumnName);
                }
                if (errorCols.Count > 1)
                    return string.Join(",", errorCols.ToArray());

                return string.Empty;
            }
            catch (Exception ex)
            {
                uint errorCode = ObjectCommon.GetExceptionCode(ex);
                // The error is logged before translation, so it is recorded even when it ends up
                // returned as a message.
                FICHostEnvironment.WriteLogAsyc("Error", "FIC", "ValidateSql", ex.Message, ex.ToString());

                // Related source codes collapse into three caller-facing codes; any unlisted code
                // goes through ErrorManager with a default code.
                switch (errorCode)
                {
                    case 1694630169:
                    case 1694630176:
                        throw FIError.Exception(1694658690u, ex);
                    case 1694630145:
                    case 1694630152:
                    case 1694630161:
                    case 1694630162:
                    case 1694630177:
                    case 1694630178:
                    case 1694630179:
                    case 1694630180:
                        throw FIError.Exception(1694658691u, ex);
                    case 1694630166:
                    case 1694630167:
                        throw FIError.Exception(1694658692u, ex);
                    // Code 0 means no known code was found, and the message is handed back as the
                    // validation result instead of being thrown.
                    case 0:
                        return ex.Message;
                    default:
                        throw ErrorManager.AnalyzeException(errorCode, 1694658572u, ex);
                }
            }
        }

        /// <summary>
        /// Lighter check that only needs the query to run against the target connection; returns
        /// empty on success or when sqlText is null or empty.
        /// </summary>
        public string ValidateSql(string connectionIID, string sqlText)
        {
            string validateResult = string.Empty;
            if (string.IsNullOrEmpty(sqlText))
            {
                return validateResult;
            }

            try
            {
                var dataconnection = DataConnectionManager.GetDataConnecionStructrue(connectionIID, false);

                DbConnection dbconnection = null;
                DbCommand dbCommand = null;

                // The stored connection string must be decrypted before a provider connection can
                // be built from it.
                DataTableSecurity.DecryptDataConnection(dataconnection);

                // Only SQL, ODBC, Oracle and agent connections are probed; any other type runs
                // nothing and the method returns an empty string.
                if (dataconnection.ConnectionType == DataConnectionType.SQL || dataconnection.ConnectionType == DataConnectionType.ODBC || dataconnection.ConnectionType == DataConnectionType.Oracle)
                {
                    switch (dataconnection.ConnectionType)
                    {
                        case DataConnectionType.SQL:
                            dbconnection = new SqlConnection(dataconnection.ConnectionString);
                            dbCommand = new SqlCommand();
                            dbCommand.Connection = dbconnection;
                            break;
                        case DataConnectionType.ODBC:
                            dbconnection = new OdbcConnection(dataconnection.ConnectionString);
                            dbCommand = new OdbcCommand();
                            dbCommand.Connection = dbconnection;
                            break;
                        // Oracle needs no connection object here because OracleDataTableProvider
                        // handles it below.
                        case DataConnectionType.Oracle:
                            break;
                        default:
                            dbconnection = new SqlConnection(dataconnection.ConnectionString);
                            dbCommand = new SqlCommand();
                            dbCommand.Connection = dbconnection;
                            break;
                    }
                    // Wrapping as a derived table means only the outer SELECT is executed, e.g.
                    // "select a from x" becomes "select * from (select a from x) t". The agent
                    // branch below is outside this block and receives the unwrapped text.
                    sqlText = string.Format("select * from ({0}) t", sqlText);
                    if (dataconnection.ConnectionType.Equals(DataConnectionType.Oracle))
                    {
                        OracleDataTableProvider.GETDataTableByOrcale(dataconnection.ConnectionString, sqlText, true);
                    }
                    else
                    {
                        // Both using blocks dispose the connection and command even if opening or
                        // executing fails.
                        using (dbconnection)
                        using (dbCommand)
                        {
                            dbconnection.Open();
                            dbCommand.CommandText = sqlText;
                            // CloseConnection closes the connection when the reader is disposed;
                            // only the schema is requested and no rows are read.
                            using (DbDataReader dr = dbCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                            {
                                dr.GetSchemaTable();
                            }
                        }
                    }
                }

                if (dataconnection.ConnectionType == DataConnectionType.AgentConn)
                {
                    var cm = new ConnectorManager();
                    // Agent connections send the query to the connector with agent details parsed
                    // from the connection string.
                    var agentInfoStruct = ConnectorManager.GetAgentInfoFromConnectionString(dataconnection.ConnectionString);
                    cm.GetSchemaTable(sqlText, agentInfoStruct);
                }
            }
            catch (Exception ex)
            {
                uint errorCode = ObjectCommon.GetExceptionCode(ex);
                // Same code grouping as the first overload, but exceptions are built directly with
                // resource keys and nothing is logged.
                switch (errorCode)
                {
                    case 1694630169:
                    case 1694630176:
                        throw new FIException(1694658690u, "VALRITRA_EXCEPTION_E0X65027082", ex);
                    case 1694630145:
                    case 1694630152:
                    case 1694630161:
                    case 1694630162:
                    case 1694630177:
                    case 1694630178:
                    case 1694630179:
                    case 1694630180:
                        throw new FIException(1694658691u, "VALRITRA_EXCEPTION_E0X65027083", ex);
                    case 1694630166:
                    case 1694630167:
                        throw new FIException(1694658692u, "VALRITRA_EXCEPTION_E0X65027084", ex);
                    case 0:
                        return ex.Message;
                    default:
                        throw ErrorManager.AnalyzeException(errorCode, 1694658572u, ex);
                }
            }

            // Stays empty on every non-throwing path; a code-0 exception returns its message from
            // inside the catch instead.
            return validateResult;
        }
    }
}
