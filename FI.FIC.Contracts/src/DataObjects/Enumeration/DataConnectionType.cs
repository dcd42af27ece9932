/*
 * Numbers the kinds of data connection, from 0 to 21 without gaps. The aliases let different
 * spellings parse to one stored number; for example, Enum.Parse of "Oracle_ODP" gives 1, the same
 * as Oracle.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a data connection (stored as an int in DataConnection.ConnectionType). Spellings of one kind share a value.
    /// </summary>
    [Serializable]
    public enum DataConnectionType
    {
        /// <summary>
        /// MSSQL is 0, so an unset or defaulted connection type reads as MSSQL.
        /// </summary>
        MSSQL = 0,
        MSSql = MSSQL,
        Mssql = MSSQL,
        SQL = MSSQL,
        Microsoft_SQL_Server = MSSQL,
        Oracle = 1,
        ORACLE = Oracle,
        Oracledb = Oracle,
        Oracle_Database = Oracle,
        Oracle_ODP = Oracle,
        ODBC = 2,
        Odbc = ODBC,
        OLEDB = 3,
        OLE = OLEDB,
        Access = 4,
        Microsoft_Access = Access,
        SQLAnywhere = 5,
        Excel = 6,
        EXCEL = Excel,
        Excel12 = 7,
        ExtendFile = 8,
        Agent = 9,
        AgentConn = Agent,
        External = 10,
        /// <summary>
        /// EmbedExternal is the same value as EmbedExtended (11), so the two cannot be told apart
        /// once stored.
        /// </summary>
        EmbedExtended = 11,
        EmbedExternal = EmbedExtended,
        Custom = 12,
        Connector = 13,
        CONNECTOR = Connector,
        Intercompany_Connector = 14,
        FIFRS = 15,
        CubeService = 16,
        OpenData = 17,
        DAILYSALES = 18,
        Generic = 19,
        Internal = 20,
        FRS = 21
    }
}
