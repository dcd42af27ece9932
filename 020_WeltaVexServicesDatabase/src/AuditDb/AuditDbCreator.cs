/*
 * Supplies the audit database's two embedded schema scripts and its target version to the base
 * creator, which runs them in listed order whenever the stored version is missing or lower.
 */
using System;
using System.Collections.Generic;

namespace WeltaVex.Services.Database.AuditDb
{
    /// <summary>
    /// Audit database: version kept in SYSPARAMS under WELTAVEX_DB_VERSION via the base members.
    /// </summary>
    public class AuditDbCreator : DatabaseObjectsCreator
    {
        public AuditDbCreator(String targetdbstring) : base(targetdbstring)
        {
        }

        public override Version ScriptVersion
        {
            get { return new Version("1.21.311"); }
        }

        private static String[] Files = new String[]
        {
            "tables.sql",
            "alter.sql"
        };

        protected override String[] SqlFiles
        {
            get
            {
                // Resource names are this class's namespace plus the file name, e.g.
                // WeltaVex.Services.Database.AuditDb.tables.sql.
                String ns = this.GetType().Namespace + ".";
                List<String> res = new List<String>();
                foreach (String file in AuditDbCreator.Files)
                {
                    res.Add( ns+file );
                }

                return res.ToArray();
            }
        }
    }
}
