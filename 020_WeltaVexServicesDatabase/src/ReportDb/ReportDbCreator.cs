/*
 * Builds the reporting database from an ordered list of embedded scripts, keeping its version in
 * SYSPARAMS under FLEET_RPTDB_VERSION instead of the base name. GetCurrentDbVersion and
 * UpdateDbVersion are both overridden to use that name. SetParams is inherited, so the version row
 * is written to the same SYSPARAMS table that the read queries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WeltaVex.Services.Database.ReportDb;

namespace WeltaVex.Services.Database.ReportDb
{
    public class ReportDbCreator : DatabaseObjectsCreator
    {
        /// <summary>
        /// Compared with FLEET_RPTDB_VERSION; for example, a stored 1.21.300 is lower, so Create
        /// reruns all files.
        /// </summary>
        private const String VERSION = "1.21.330";

        public ReportDbCreator(String targetdbstring) : base(targetdbstring)
        {
        }

        public override Version ScriptVersion
        {
            get { return new Version(VERSION); }
        }

        /// <summary>
        /// Executed top to bottom; a script that depends on objects from another file must stay
        /// below it.
        /// </summary>
        private static readonly String[] Files = new String[]
        {
            "tables.sql",
            "tables_us.sql",
            "alter.sql",
            "view.sql",
            "init.sql",
            "pro_assetdatasource.sql",
            "pro_updateasset.sql",
            "pro_cat.sql",
            "index.sql",
            "pro_recalcidle_odo_enginhours.sql",
            "pro_getNonCalampEvent.sql",
            "delete.sql",
            "calamp_eventtypes.sql",
            "pro_recalc_enginehours.sql",
            "pro_getlocationhistory.sql",
            "pro_asset_audit.sql",
            "HarshDrivingParams.sql",
            "pro_calamp.sql",
            "init_datasourcemapping.sql",
            "pro_assetstatus.sql",
            "pro_assetfuellog.sql"
        };

        protected override String[] SqlFiles
        {
            get
            {
                String ns = this.GetType().Namespace + ".";
                List<String> res = new List<String>();
                foreach (String file in ReportDbCreator.Files)
                {
                    res.Add( ns+file );
                }

                return res.ToArray();
            }
        }

        /// <summary>
        /// Returns null on a missing, NULL, blank or unparsable FLEET_RPTDB_VERSION value, or on
        /// any error, so Create then runs every file. A database that holds only
        /// WELTAVEX_DB_VERSION is treated the same way.
        /// </summary>
        protected override Version GetCurrentDbVersion()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(this.DbConnectionString))
                {
                    conn.Open();
                    var cmd = new SqlCommand("select PARAMVALUE from SYSPARAMS where PARAMNAME='FLEET_RPTDB_VERSION'",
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

        /// <summary>
        /// Uses the always-update mode, so a stored lower version is overwritten under the same
        /// name that GetCurrentDbVersion reads.
        /// </summary>
        protected override void UpdateDbVersion()
        {
            this.SetParams("FLEET_RPTDB_VERSION", this.ScriptVersion.ToString(), true);
        }
    }
}
