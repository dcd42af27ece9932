/*
 * Builds the admin database schema by giving the base creator an ordered list of embedded SQL
 * script names and a target version. The base class runs every listed script, then records the
 * version under WELTAVEX_DB_VERSION in SYSPARAMS.
 */
using System;
using System.Collections.Generic;

namespace WeltaVex.Services.Database.AdminDb
{
    public class AdminDbObjectsCreator : DatabaseObjectsCreator
    {
        /// <summary>
        /// Compared with the stored version; raising it makes the next Create rerun every file
        /// below.
        /// </summary>
        private const String VERSION = "2.21.126";

        public AdminDbObjectsCreator(String targetdbstring) : base(targetdbstring)
        {
        }

        private static readonly String[] Files = new String[]
        {
            "admin_tables.sql",
            "fn_pub.sql",
            "update.sql",
            "index.sql",
            "pro.sql",
            "adminview.sql",
            "pro_findapiasset.sql",
            "pro_device.sql"
        };

        protected override String[] SqlFiles
        {
            get
            {
                String ns = this.GetType().Namespace + ".";
                List<String> res = new List<String>();
                foreach (String file in AdminDbObjectsCreator.Files)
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
    }
}
