/*
 * Reads and writes named application settings kept as rows of the SystemParams table in the main
 * database, and turns them into typed static properties. Each property read runs one lookup
 * through GetStringParameter, which opens a fresh connection and queries by ParamCode. Only the
 * server version and the two derived connection strings are cached in static fields. Setters go
 * through SetStringParameter, which updates the row or inserts it. Numeric and boolean properties
 * convert the stored text and fall back to a fixed default when it is missing or unparsable.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zenlanix.Data;
using Zenlanix;
using System.Data.SqlClient;

namespace FI.FIC
{
    /// <summary>
    /// Paramters in db for FIC
    /// </summary>
    public class FICParams
    {
        /// <summary>
        /// Stays null until the first SQLServerVersion read, which fills it from the server or with
        /// the 8.0 fallback.
        /// </summary>
        private static Version _SQLServerVersion = null;
        /// <summary>
        /// Empty until the first FICExtDbConnectionString read, which builds and keeps the value
        /// for the life of the process.
        /// </summary>
        private static string _FICExtDbConnectionString = string.Empty;
        private static string _AgentDbConnectionString = string.Empty;

        /// <summary>
        /// Returns the ParamValue stored for paramname, or the GetFieldString fallback of
        /// string.Empty when no row exists. Five codes get a default row written on first read, so
        /// later reads find it in the table.
        /// </summary>
        static string GetStringParameter(string paramname)
        {
            FISqlConnection conn = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            object o = conn.GetRC1BySQL("select ParamValue from SystemParams where ParamCode={0}", paramname);
            // A null here means the query returned no row for this code.
            if (o == null)
            {
                switch (paramname)
                {
                    case "SystemDefaultPinnedBorder":
                        o = InsertSystemParam(conn, "SystemDefaultPinnedBorder", "true");
                        break;
                    case "SystemDefaultPinnedPivot":
                        o = InsertSystemParam(conn, "SystemDefaultPinnedPivot", "true");
                        break;
                    case "FleetAppKey":
                        o = InsertSystemParam(conn, "FleetAppKey", "<FLEET_APP_KEY>");
                        break;
                    case "FleetAuthRequestUrl":
                        o = InsertSystemParam(conn, "FleetAuthRequestUrl", "https://auth.example/fleet/requestauthtoken");
                        break;
                    case "FleetSecret":
                        o = InsertSystemParam(conn, "FleetSecret", "<FLEET_SECRET>");
                        break;
                    // Any other missing code writes nothing, so every read of it queries the table
                    // again.
                    default:
                        break;
                }
            }
            // For the five seeded codes o now holds the default just inserted, so the caller gets
            // it without a second query.
            return FIDbAccess.GetFieldString(o, string.Empty);
        }

        /// <summary>
        /// Inserts by column position, so it relies on the table columns being IID, ParamType,
        /// ParamCode, ParamName, ParamValue, ParamMemo, as spelled out in SetStringParameter. The
        /// key fills code, name and memo, and ParamType is always 1.
        /// </summary>
        static object InsertSystemParam(FIDbAccess db, string key, object value)
        {
            var sql = "insert into SystemParams values (NEWID(), 1, {0},{0}, {1}, {0});";
            db.ExecSQL(sql, key, value);
            return value;
        }

        /// <summary>
        /// Missing, empty or non-numeric text gives 0, because TryParse leaves i at 0 when it
        /// fails. Callers that need a positive value replace 0 themselves.
        /// </summary>
        static int GetIntParameter(string paramname)
        {
            int i;
            int.TryParse(GetStringParameter(paramname), out i);
            return i;
        }

        /// <summary>
        /// Upserts in one SQL batch: an existing row gets the new ParamValue, otherwise a row with
        /// ParamType 1 is inserted, using paramname as code, name and memo.
        /// </summary>
        public static void SetStringParameter(string paramname, string value)
        {
            FISqlConnection conn = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            conn.ExecSQL("if exists(select 1 from SystemParams where ParamCode={0}) "
                + " update SystemParams set ParamValue={1} where ParamCode={0}"
                + " else insert into SystemParams"
                + "(IID,ParamType,ParamCode,ParamName,ParamValue,ParamMemo) "
                + "values(newid(),1,{0},{0},{1},{0}) ",
paramname, value);
        }

        /// <summary>
        /// Reads serverproperty('productversion') once per process. A string such as "15.0.2000.5"
        /// parses to 15.0.2000.5; text that Version cannot parse leaves 8.0 in the cache.
        /// </summary>
        public static Version SQLServerVersion
        {
            get
            {
                if (_SQLServerVersion == null)
                {
                    FISqlConnection conn = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
                    string version = conn.GetRC1BySQL("select serverproperty('productversion')").ToString();
                    if (!Version.TryParse(version, out _SQLServerVersion))
                    {
                        _SQLServerVersion = new Version(8, 0);
                    }
                }
                return _SQLServerVersion;
            }
        }


        /// <summary>
        /// Version of FIC
        /// </summary>
        public static string FICVersion
        {
            get
            {
                // This reads the file version from the DALVOVAN.dll binary and does not consult
                // the database.
                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Bin/DALVOVAN.dll");
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(fileName);
                return version.FileVersion;
            }

        }

        /// <summary>
        /// Returns 0 when the parameter is missing or not an integer.
        /// </summary>
        public static int PivotValueMaxCount
        {
            get
            {
                return GetIntParameter("PivotValueMaxCount");
            }
        }

        /// <summary>
        /// A stored value of 0, a negative number, or text that is not numeric all become 140. For
        /// example "abc" parses to 0 and returns 140.
        /// </summary>
        public static int SMSTextBodyLimit
        {
            get
            {
                int limit = GetIntParameter("SMSTextBodyLimit");
                if (limit <= 0)
                {
                    limit = 140;
                }

                return limit;
            }
        }


        /// <summary>
        /// Compares the host's product edition with a fixed edition name, ignoring case.
        /// </summary>
        public static bool IsRallaRiaSite
        {
            get
            {
                return FICHostEnvironment.ProductEdition.Equals("RallaRia", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// max records allowed to access by default from two-dimension datatable
        /// </summary>
        public static int MAX_RECORDS_DT_ALLOWED
        {
            get
            {
                return GetIntParameter("MAX_RECORDS_DT_ALLOWED");
            }
        }

        /// <summary>
        /// message process threads count
        /// </summary>
        public static int MessageProcessThreadPoolSize
        {
            get
            {
                return GetIntParameter("MessageProcessThreadPoolSize");
            }
        }

        /// <summary>
        /// Passes 900 to ConvertToInt as the default for this setting.
        /// </summary>
        public static int DefaultAlertEffectiveTime
        {
            get
            {
                return FICUtility.ConvertToInt(FICParams.GetStringParameter("DefaultAlertEffectiveTime"), 900);
            }
        }

        /// <summary>
        /// Only text equal to "true" after lowercasing gives true. A missing row reads as the empty
        /// string and gives false.
        /// </summary>
        public static bool FilterDatatableInMemory
        {
            get
            {
                return FICParams.GetStringParameter("FilterDatatableInMemory").ToLower().Equals("true");
            }
        }

        /// <summary>
        /// Skips the database when no main connection string is configured and returns
        /// ResManager.DefaultLanguage, "en-us". An empty stored value also falls back to it.
        /// </summary>
        public static string DefaultLanguage
        {
            get
            {
                //avoid confict.
                string defLan = (string.IsNullOrEmpty(FICHostEnvironment.FICDbConnectionString) ? null : GetStringParameter("DefaultLanguage"));
                if (!string.IsNullOrEmpty(defLan))
                    return defLan;
                return ResManager.DefaultLanguage;
            }
        }

        public static int ChartMaxRecords
        {
            get
            {
                return GetIntParameter("ChartMaxRecords");
            }
        }

        public static int ChartMaxRequestCount
        {
            get
            {
                return GetIntParameter("ChartMaxRequestCount");
            }
        }

        public static string CacheMode
        {
            get
            {
                return GetStringParameter("CacheMode");
            }
        }

        /// <summary>
        /// True for any CacheMode other than "NONE" in any case, including a missing value, which
        /// reads as empty.
        /// </summary>
        public static bool CacheResult
        {
            get
            {
                return string.Compare(CacheMode, "NONE", true) != 0;
            }
        }

        /// <summary>
        /// Enabled only by the text "YES" in any case. "true" or "1" leave it off.
        /// </summary>
        public static bool AllowPerformanceLog
        {
            get
            {
                return GetStringParameter("AllowPerformanceLog").Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool AllowChartPerformanceLog
        {
            get
            {
                return GetStringParameter("AllowChartPerformanceLog").Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// The default passed to ConvertToBoolean is false.
        /// </summary>
        public static bool AlertUserFilterLog
        {
            get
            {
                return FICUtility.ConvertToBoolean(FICParams.GetStringParameter("AlertUserFilterLog"), false);
            }
        }


        public static bool EnableDepartmentType
        {
            get
            {
                return FICParams.GetStringParameter("EnableDepartmentType").ToLower().Equals("true");
            }
        }

        /// <summary>
        /// Defaults to true in practice, because GetStringParameter inserts "true" when the row is
        /// missing.
        /// </summary>
        public static bool SystemDefaultPinnedBorder
        {
            get
            {
                return GetStringParameter("SystemDefaultPinnedBorder").Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool SystemDefaultPinnedPivot
        {
            get
            {
                return GetStringParameter("SystemDefaultPinnedPivot").Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static string DefaultSkin
        {
            get
            {
                return GetStringParameter("DefaultSkin");
            }
        }

        public static string DefaultDisplayLevels
        {
            get
            {
                return GetStringParameter("DefaultDisplayLevels");
            }
        }
        public static string AutoRotateBoards
        {
            get
            {
                return GetStringParameter("AutoRotateBoards");
            }
        }

        public static string AutoRotateBoardsInterval
        {
            get
            {
                return GetStringParameter("AutoRotateBoardsInterval");
            }
        }

        public static string DefaultShowRefreshTime
        {
            get
            {
                return GetStringParameter("DefaultShowRefreshTime");
            }
        }

        public static string Publisher
        {
            get
            {
                return GetStringParameter("Publisher");
            }
        }

        /// <summary>
        /// Only a stored integer 1 enables this. Any other number, or non-numeric text, gives 0
        /// from GetIntParameter and so false.
        /// </summary>
        public static bool AllowPeriodSet
        {
            get
            {
                return GetIntParameter("AllowPeriodSet") == 1;
            }
        }

        /// <summary>
        /// Built from the ExtDBName parameter on first use and then reused. A later change to
        /// ExtDBName is not picked up by a running process.
        /// </summary>
        public static string FICExtDbConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_FICExtDbConnectionString))
                {
                    _FICExtDbConnectionString = GetConnectionString(GetStringParameter("ExtDBName"));
                }
                return _FICExtDbConnectionString;
            }
        }

        /// <summary>
        /// Same caching as FICExtDbConnectionString, with the database name taken from the
        /// AgentDBName parameter.
        /// </summary>
        public static string AgentDbConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AgentDbConnectionString))
                {
                    _AgentDbConnectionString = GetConnectionString(GetStringParameter("AgentDBName"));
                }
                return _AgentDbConnectionString;
            }
        }

        /// <summary>
        /// Keeps the server, credentials and other settings of the main connection string and swaps
        /// only InitialCatalog for DBName.
        /// </summary>
        static string GetConnectionString(string DBName)
        {
            return new SqlConnectionStringBuilder(FICHostEnvironment.FICDbConnectionString) { InitialCatalog = DBName }.ConnectionString;
        }

        public static bool CanUseFICDataService
        {
            get
            {
                return FICUtility.ConvertToBoolean(GetStringParameter("CanUseFICDataService"), false);
            }
            // Stores the bool as value.ToString(), which writes "True" or "False".
            set
            {
                FICParams.SetStringParameter("CanUseFICDataService", value.ToString());
            }
        }

        public static string FICDataServiceAddress
        {
            get
            {
                return GetStringParameter("FICDataServiceAddress");
            }
            set
            {
                FICParams.SetStringParameter("FICDataServiceAddress", value);
            }
        }
        public static string FICDataServiceDestDbString
        {
            get
            {
                return GetStringParameter("FICDataServiceDestDbString");
            }
            set
            {
                FICParams.SetStringParameter("FICDataServiceDestDbString", value);
            }
        }

        public static bool CanUseSedonaApi
        {
            get
            {
                return FICUtility.ConvertToBoolean(GetStringParameter("CanUseSedonaApi"), false);
            }
            set
            {
                FICParams.SetStringParameter("CanUseSedonaApi", value.ToString());
            }
        }

        public static string SedonaApiAddress
        {
            get
            {
                return GetStringParameter("SedonaApiAddress");
            }
            set
            {
                FICParams.SetStringParameter("SedonaApiAddress", value);
            }
        }

        public static string SedonaApiKey
        {
            get
            {
                return GetStringParameter("SedonaApiKey");
            }
            set
            {
                FICParams.SetStringParameter("SedonaApiKey", value);
            }
        }


        public static bool CanUseAlertTimeZone
        {
            get
            {
                return FICUtility.ConvertToBoolean(GetStringParameter("CanUseAlertTimeZone"), false);
            }
            set
            {
                FICParams.SetStringParameter("CanUseAlertTimeZone", value.ToString());
            }
        }

        /// <summary>
        /// Reads the SpecialHandlingCompany parameter; the property and parameter names differ.
        /// </summary>
        public static bool CanUseSameCompanyID
        {
            get
            {
                return FICUtility.ConvertToBoolean(FICParams.GetStringParameter("SpecialHandlingCompany"), false);
            }
        }

        /// <summary>
        /// This flag is the only one here that passes true to ConvertToBoolean as its default.
        /// </summary>
        public static bool UserCanSaveOwnSize
        {
            get
            {
                return FICUtility.ConvertToBoolean(GetStringParameter("UserCanSaveOwnSize"), true);
            }
        }

        /// <summary>
        /// The parameter code is "ExportLogEnable", without the trailing "d".
        /// </summary>
        public static bool ExportLogEnabled
        {
            get
            {
                return FICUtility.ConvertToBoolean(GetStringParameter("ExportLogEnable"), false);
            }
        }

        public static string ExportDirectory
        {
            get
            {
                return GetStringParameter("ExportDirectory");
            }
        }

        /// <summary>
        /// Values of 0 or less, missing values and non-numeric text all become 3.
        /// </summary>
        public static int AutoDisableDataTableRetryTimes
        {
            get
            {
                int times = FICParams.GetIntParameter("AutoDisableDataTableRetryTimes");
                if (times <= 0)
                {
                    times = 3;
                }
                return times;
            }
        }

        /// <summary>
        /// Values of 0 or less, missing values and non-numeric text all become 5.
        /// </summary>
        public static int ClientTimer
        {
            get
            {
                int val = GetIntParameter("ClientTimer");
                if (val <= 0)
                {
                    val = 5;
                }
                return val;
            }
        }
        /// <summary>
        /// Report recipients' time zone from server.
        /// </summary>
        public static int AlertTimeZoneOffSet
        {
            // Passes 0 as the default, so this getter gives the same result for a missing value
            // and for a stored 0.
            get
            {
                return FICUtility.ConvertToInt(GetStringParameter("AlertTimeZoneOffSet"), 0);
            }
            set
            {
                SetStringParameter("AlertTimeZoneOffSet", value.ToString());
            }
        }

        public static string CustomerTimeZone
        {
            get
            {
                return GetStringParameter("CustomerTimeZone");
            }
            set
            {
                SetStringParameter("CustomerTimeZone", value);
            }
        }

        /// <summary>
        /// Reads the same AlertTimeZoneOffSet row as AlertTimeZoneOffSet but returns null when it
        /// is missing or not an integer. This lets callers tell an unset offset from an offset of
        /// 0.
        /// </summary>
        public static int? AlertTimeZoneOffSetForEmail
        {
            get
            {
                int alertTimezoneOffSet;
                bool result = int.TryParse(GetStringParameter("AlertTimeZoneOffSet"), out alertTimezoneOffSet);
                if (result)
                {
                    return alertTimezoneOffSet;
                }
                else { return null; }
            }
        }

        /// <summary>
        /// Defaults through the seeding in GetStringParameter, like FleetSecret and
        /// FleetAuthRequestUrl.
        /// </summary>
        public static string FleetAppKey
        {
            get
            {
                return GetStringParameter("FleetAppKey");
            }
        }

        public static string FleetSecret
        {
            get
            {
                return GetStringParameter("FleetSecret");
            }
        }

        public static string FleetAuthRequestUrl
        {
            get
            {
                return GetStringParameter("FleetAuthRequestUrl");
            }
        }
    }
}
