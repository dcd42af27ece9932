/*
 * Gives manager classes shared static access to the FIC host: the default language code,
 * asynchronous logging, the host object, connection strings and database access. Each database
 * property and Begin method builds a new connection or transaction object from a connection string
 * read at call time from FICHostEnvironment, FICParams or FRSParam.
 */
using System;


using Zenlanix.Data;

namespace FI.FIC
{
    public class ManagerBase
    {
        public static string defaultLanguageCode
        {
            get { return FICUtility.DefaultLanguageCode; }
        }

        protected static void WriteLog(String logtype, String source, String message, String detail)
        {
            // Every entry is logged under the fixed "FIC" value, passed between the log type and
            // the caller's source.
            FICHostEnvironment.WriteLogAsyc(logtype, "FIC", source, message, detail);
        }

        protected static IFICHost HostEnviroment
        {
            get { return FICHostEnvironment.FICHost; }
        }

        public static FIDbAccess FICDbAccess
        {
            get { return new FISqlConnection(FICHostEnvironment.FICDbConnectionString); }
        }

        public static string FICDbConnectionString
        {
            get { return FICHostEnvironment.FICDbConnectionString; }
        }

        public static FIDbAccess FICExtDbAccess
        {
            get { return new FISqlConnection(FICParams.FICExtDbConnectionString); }
        }

        public static FIDbAccess FRSDbAccess
        {
            get { return new FISqlConnection(FICHostEnvironment.FrsDbConnectionString); }
        }

        public static FIDbAccess FRSDataDbAccess
        {
            get { return new FISqlConnection(FRSParam.FrsDataDbConnectionString); }
        }

        public static FISqlTransaction BeginFICDbTransaction()
        {
            return new FISqlTransaction(FICHostEnvironment.FICDbConnectionString);
        }

        /// <summary>
        /// The FRS transaction is returned as the FIDbTransaction type, while BeginFICDbTransaction
        /// exposes FISqlTransaction.
        /// </summary>
        public static FIDbTransaction BeginFRSDbTransaction()
        {
            return new FISqlTransaction(FICHostEnvironment.FrsDbConnectionString);
        }
    }
}
