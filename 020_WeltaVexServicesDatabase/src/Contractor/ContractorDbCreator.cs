/*
 * Gives the contractor database's ordered list of embedded SQL scripts and its target version to
 * the base creator. Create executes the files one after another, each on a fresh connection, and
 * writes the version only after the last one succeeds.
 */
using System;
using System.Collections.Generic;

namespace WeltaVex.Services.Database.Contractor
{
    /// <summary>
    /// Contractor database: uses the base SYSPARAMS table and WELTAVEX_DB_VERSION name for its
    /// version.
    /// </summary>
    public class ContractorDbCreator : DatabaseObjectsCreator
    {
        private const String VERSION = "2.21.513";

        public ContractorDbCreator(String targetdbstring) : base(targetdbstring)
        {
        }

        /// <summary>
        /// Run in exactly this order, so a script that uses tables, functions or views from another
        /// file must be listed after it. Each name added here also needs a matching embedded
        /// resource in this namespace.
        /// </summary>
        private static readonly String[] Files = new String[]
        {
            "tables.sql",
            "fn_pub.sql",
            "update.sql",
            "index.sql",
            "initdata.sql",
            "pro_deluser.sql",
            "securitynavnode.sql",
            "pro_useracl.sql",
            "pro_assignjobsitemachine.sql",
            "pro_pm_alerts.sql",
            "pro_machineaudit.sql",
            "pro_rental.sql",
            "view.sql",
            "pro_workorder.sql",
            "pro_jobsite.sql",
            "fn_getnames.sql"
        };

        protected override String[] SqlFiles
        {
            get
            {
                String ns = this.GetType().Namespace + ".";
                List<String> res = new List<String>();
                foreach (String file in ContractorDbCreator.Files)
                {
                    res.Add( ns+file );
                }

                return res.ToArray();
            }
        }

        public override Version ScriptVersion
        {
            get { return new Version(ContractorDbCreator.VERSION); }
        }
    }
}
