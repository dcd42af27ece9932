/*
 * Brings the main database up to the script version and records that version in SystemParams. Each
 * Run variant checks the stored version through the base class and then runs the shared numbered
 * scripts and its own style and update scripts. It then writes the new version and finally runs
 * the external database script if SystemParams names one. The Set*DBName methods store database
 * names as parameters, and ExtDBName must be stored before a Run call for the external step to do
 * anything.
 */
namespace FI.FIC.Database.FIC
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using FI.FIC.Database.FIC.ExtDb;
    using FI.FIC.Database.Frs;
    using FI.FIC.Database.FICommon;

    public class FICDbInitializer : FICoreDbInitializer
    {
        public override Version CurrentScriptVersion
        {
            get
            {
                return new System.Version("5.23.1024");
            }
        }

        private string[] Files = new string[] { };

        /// <summary>
        /// Resource prefixes are this class's namespace plus a variant folder, for example
        /// "FI.FIC.Database.FIC.Default".
        /// </summary>
        private string DefaultPath = string.Concat(typeof(FICDbInitializer).Namespace, ".Default");
        private string PRIDERELPath = string.Concat(typeof(FICDbInitializer).Namespace, ".PRIDEREL");
        private string WeltaVexPath = string.Concat(typeof(FICDbInitializer).Namespace, ".WeltaVex");

        public FICDbInitializer(string targetdbstring)
            : base(targetdbstring)
        {
        }

        /// <summary>
        /// With alwaysupdate, the row is inserted when ParamCode is missing and ParamValue is
        /// overwritten otherwise. Without it, an existing row is kept, so the first value written
        /// wins. New rows get a fresh IID, ParamType '1', and the code repeated as name and memo.
        /// </summary>
        public void SetSystemParams(string paramname, string paramvalue, bool alwaysupdate)
        {
            using (SqlConnection conn = new SqlConnection(DbConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(alwaysupdate ? "if not exists(select 1 from SystemParams where ParamCode=@code)" +
                "Insert into SystemParams(IID,ParamType,ParamCode,ParamName,ParamValue,ParamMemo) " +
                "Values(newid(), '1', @code,@code, @val,@code)  " + 
                "else update SystemParams set ParamValue=@val where ParamCode=@code"
                :                 "if not exists(select 1 from SystemParams where ParamCode=@code)" +
                "Insert into SystemParams(IID,ParamType,ParamCode,ParamName,ParamValue,ParamMemo) " +
                "Values(newid(), '1', @code,@code, @val,@code)", 
                conn);
                cmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = paramname;
                cmd.Parameters.Add("@val", SqlDbType.NVarChar).Value = paramvalue;
                ExecuteCommand(cmd, 5);
            }
        }

        /// <summary>
        /// Returns an empty string when ExtDBName is absent, NULL or blank. Otherwise it returns
        /// the current connection string with only Initial Catalog swapped, so a stored value of
        /// ExtData reuses the same server and credentials against database ExtData.
        /// </summary>
        private string GetExtDbString()
        {
            using (SqlConnection conn = new SqlConnection(DbConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("select ParamValue from SystemParams where ParamCode='ExtDBName'", conn);
                object result = cmd.ExecuteScalar();
                if (result == null || Convert.IsDBNull(result) || string.IsNullOrWhiteSpace(result.ToString()))
                    return string.Empty;
                else
                {
                    var b = new System.Data.SqlClient.SqlConnectionStringBuilder(DbConnectionString);
                    b.InitialCatalog= result.ToString();
                    return b.ConnectionString;
                }
            }
        }

        /// <summary>
        /// The shared scripts run in this fixed order, and a batch that still fails after five
        /// attempts throws so the remaining files are not run.
        /// </summary>
        private void ExecuteCommonSQL()
        {
            ExecuteEmbeddedSQLFile(DefaultPath + ".1_usertype.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".2_tables.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".2_alert_tables.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".3_Index.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".4_pro.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".5_view.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".6_ChartClass.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".7_Sysparams.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".8_ManagementTree.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".9_operations.sql", null);
            ExecuteEmbeddedSQLFile(DefaultPath + ".updates.sql", null);
            // Any failure in this script, including a missing resource, is swallowed so the
            // upgrade continues.
            try
            {
                ExecuteEmbeddedSQLFile(DefaultPath + ".11_CreateNotify.sql", null);
            }
            catch { }
        }

        public void RunExtDb()
        {
            string extdb = GetExtDbString();
            if (string.IsNullOrWhiteSpace(extdb))
                return;
            ExtDbInitializer em = new ExtDbInitializer(extdb);
            em.Run();
        }

        /// <summary>
        /// Returns false without running any script when the stored version is not older. The
        /// version is written only after every script succeeds, so a failure leaves the old version
        /// and the next call reruns everything. RunExtDb comes after that write, so a failure there
        /// does not undo it.
        /// </summary>
        public bool RunDefault()
        {
            if (!ThisIsNewlyVersion)
                return false;
            ExecuteCommonSQL();
            ExecuteEmbeddedSQLFile(DefaultPath + ".10_Style.sql", null);
            UpdateDbVersion();
            RunExtDb();
            return true;
        }

        /// <summary>
        /// Follows the same gate and order as RunDefault, with the WeltaVex style file and an extra
        /// WeltaVex updates script after the shared ones.
        /// </summary>
        public bool RunWeltaVex()
        {
            if (!ThisIsNewlyVersion)
                return false;
            ExecuteCommonSQL();
            ExecuteEmbeddedSQLFile(WeltaVexPath + ".10_Style.sql", null);
            ExecuteEmbeddedSQLFile(WeltaVexPath + ".updates.sql", null);
            UpdateDbVersion();
            RunExtDb();
            return true;
        }

        /// <summary>
        /// Follows the same pattern with the PRIDEREL style, embdc, management tree and updates
        /// scripts, run in that order.
        /// </summary>
        public bool RunPRIDEREL()
        {
            if (!ThisIsNewlyVersion)
                return false;
            ExecuteCommonSQL();
            ExecuteEmbeddedSQLFile(PRIDERELPath + ".10_Style.sql", null);
            ExecuteEmbeddedSQLFile(PRIDERELPath + ".embdc.sql", null);
            ExecuteEmbeddedSQLFile(PRIDERELPath + ".managementtree.sql", null);
            ExecuteEmbeddedSQLFile(PRIDERELPath + ".updates.sql", null);
            UpdateDbVersion();
            RunExtDb();
            return true;
        }

        public void SetFICommonDbName(string dbname, bool alwaysupdate)
        {
            SetSystemParams("FICommonDBName", dbname, alwaysupdate);
        }

        /// <summary>
        /// GetExtDbString reads this parameter to locate the external database.
        /// </summary>
        public void SetExtDBName(string dbname, bool alwaysupdate)
        {
            SetSystemParams("ExtDBName", dbname, alwaysupdate);
        }

        public void SetFRSSysDBName(string dbname, bool alwaysupdate)
        {
            SetSystemParams("FRSSysDBName", dbname, alwaysupdate);
        }

        public void SetFRSDataDBName(string dbname, bool alwaysupdate)
        {
            SetSystemParams("FRSDataDBName", dbname, alwaysupdate);
        }

        

        /// <summary>
        /// A missing, NULL, blank or unparsable value and any connection error all yield null,
        /// which ThisIsNewlyVersion treats as a fresh database, so every script runs.
        /// </summary>
        protected override Version GetCurrentDbVersion()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(DbConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("select ParamValue from SystemParams where ParamCode='FICORE_DB_VERSION'", conn);
                    object result = cmd.ExecuteScalar();
                    if (result == null || Convert.IsDBNull(result))
                        return null;
                    var str = result.ToString();
                    if (string.IsNullOrWhiteSpace(str))
                        return null;
                    return new System.Version(str);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Stores the version as text, for example "5.23.1024", overwriting any earlier value so
        /// the next check finds the versions equal and skips the upgrade.
        /// </summary>
        protected override void UpdateDbVersion()
        {
            SetSystemParams("FICORE_DB_VERSION", CurrentScriptVersion.ToString(), true);
        }

        

    }
}
