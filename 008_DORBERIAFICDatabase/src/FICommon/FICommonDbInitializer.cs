/*
 * Holds a settings writer and an updates-script runner for the common database. RunDefault runs
 * its script without any version check, and both version members return 1.0, so the inherited
 * check would report the database as not newer.
 */
namespace FI.FIC.Database.FICommon
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public class FICommonDbInitializer : FICoreDbInitializer
    {
        private string DefaultPath = string.Concat(typeof(FICommonDbInitializer).Namespace, ".Default");

        public FICommonDbInitializer(string targetdbstring)
            : base(targetdbstring)
        {
        }

        /// <summary>
        /// Uses the same insert-or-update pattern as the main database, but against SysParams keyed
        /// by ParamName with only name and value columns. Without alwaysupdate an existing value is
        /// kept, and the command is retried up to five times.
        /// </summary>
        public void SetSystemParams(string paramname, string paramvalue, bool alwaysupdate)
        {
            using (SqlConnection conn = new SqlConnection(DbConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(alwaysupdate ? 
                @"if not exists(select 1 from SysParams where ParamName=@name)
                           insert into SysParams(ParamName,ParamValue) values(@name, @val)
                           else 
                            update SysParams set ParamValue=@val where ParamName=@name"
                :@"if not exists(select 1 from SysParams where ParamName=@name)
                           insert into SysParams(ParamName,ParamValue) values(@name, @val)", conn);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = paramname;
                cmd.Parameters.Add("@val", SqlDbType.NVarChar).Value = paramvalue;
                ExecuteCommand(cmd, 5);
            }
        }

        /// <summary>
        /// The resource name resolves to "FI.FIC.Database.FICommon.Default.updates.sql", and the
        /// script runs every time this is called.
        /// </summary>
        public void RunDefault()
        {
            ExecuteEmbeddedSQLFile(DefaultPath + ".updates.sql", null);
        }

        public override Version CurrentScriptVersion
        {
            get
            {
                return new System.Version("1.0");
            }
        }

        protected override Version GetCurrentDbVersion()
        {
            return new System.Version("1.0");
        }

        protected override void UpdateDbVersion()
        {
        }
    }
}
