/*
 * Builds the master database from seven embedded scripts and keeps its version in a table named
 * SYS_PARAMS rather than the base SYSPARAMS. Both SetParams and GetCurrentDbVersion are
 * overridden, so Create's version check and the inherited UpdateDbVersion use the same table.
 * Overriding only one would leave the written version unreadable, and every Create would rerun all
 * files.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WeltaVex.Services.Database.MasterDb
{
    public class MasterDbObjectsCreator : DatabaseObjectsCreator
    {
        /// <summary>
        /// Raising this makes Create rerun the whole file list on databases that stored an older
        /// version.
        /// </summary>
        private const String VERSION = "2.21.302";

        public MasterDbObjectsCreator(String targetdbstring) : base(targetdbstring)
        {
        }

        /// <summary>
        /// Resource lookup is case-sensitive, so these upper-case names must match the embedded
        /// resources exactly, e.g. WeltaVex.Services.Database.MasterDb.MSTDB.SQL.
        /// </summary>
        private static readonly String[] Files = new String[]
        {
            "MSTDB.SQL",
            "UPDATE.SQL",
            "INDEX.SQL",
            "MSTDB_PRO.SQL",
            "appmodules.sql",
            "license.sql",
            "autoservice.sql"
        };

        protected override String[] SqlFiles
        {
            get
            {
                // GetType returns the runtime type, so the prefix follows the namespace of the
                // actual instance's class.
                String ns = this.GetType().Namespace + ".";
                List<String> res = new List<String>();
                foreach (String file in MasterDbObjectsCreator.Files)
                {
                    res.Add( ns+file );
                }

                return res.ToArray();
            }
        }

        public override Version ScriptVersion
        {
            get { return new Version(VERSION); }
        }

        /// <summary>
        /// Same upsert logic as the base, against SYS_PARAMS. UpdateDbVersion is not overridden, so
        /// the version lands here under WELTAVEX_DB_VERSION.
        /// </summary>
        public override void SetParams(String paramname, String paramvalue, Boolean alwaysupdate)
        {
            using (var conn = new SqlConnection(this.DbConnectionString))
            {
                conn.Open();
                // When alwaysupdate is true, the value is overwritten or inserted; when it is
                // false, a row is inserted only when the name is absent. Either way, BINCONTENT is
                // set to null and the command gets five attempts.
                var cmd =
                    new SqlCommand(
                        alwaysupdate
                            ? "if exists(select 1 from SYS_PARAMS where PARAMNAME=@pname) update SYS_PARAMS set PARAMVALUE=@pval,BINCONTENT=null where PARAMNAME=@pname    else insert into SYS_PARAMS(PARAMNAME,PARAMVALUE,BINCONTENT) values(@pname,@pval,null) "
                            : "if not exists(select 1 from SYS_PARAMS where PARAMNAME=@pname)    insert into SYS_PARAMS(PARAMNAME,PARAMVALUE,BINCONTENT) values(@pname,@pval,null) ", conn);
                cmd.Parameters.Add("@pname", System.Data.SqlDbType.NVarChar).Value = paramname;
                cmd.Parameters.Add("@pval", System.Data.SqlDbType.NVarChar).Value = paramvalue;
                this.ExecSQL(cmd, 5);
            }
        }

        /// <summary>
        /// Reads WELTAVEX_DB_VERSION from SYS_PARAMS, matching what the inherited UpdateDbVersion
        /// writes through the SetParams override.
        /// </summary>
        protected override Version GetCurrentDbVersion()
        {
            // Any failure, including a missing SYS_PARAMS table or an unparsable value, returns
            // null, which makes Create run all seven files.
            try
            {
                using (SqlConnection conn = new SqlConnection(this.DbConnectionString))
                {
                    conn.Open();
                    var cmd = new SqlCommand(
                        "select PARAMVALUE from SYS_PARAMS where PARAMNAME='WELTAVEX_DB_VERSION'",
                        conn);
                    Object val = cmd.ExecuteScalar();
                    if (val == null || Convert.IsDBNull(val))
                    {
                        return null;
                    }
                    else
                    {
                        String ver = val.ToString();
                        if (String.IsNullOrWhiteSpace(ver))
                        {
                            return null;
                        }
                        else
                        {
                            return new Version(ver);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
