/*
 * Runs the single embedded external-database script against the connection string it was given,
 * and Run does so without consulting the version check.
 */
namespace FI.FIC.Database.FIC.ExtDb
{
    using System;

    public class ExtDbInitializer : FICoreDbInitializer
    {
        public ExtDbInitializer(string targetdbstring)
            : base(targetdbstring)
        {
        }

        public override Version CurrentScriptVersion
        {
            get
            {
                return new System.Version("5.22.802");
            }
        }

        protected override Version GetCurrentDbVersion()
        {
            return new System.Version(1, 0, 0);
        }

        protected override void UpdateDbVersion()
        {
        }

        public void Run()
        {
            var path = GetType().Namespace;
            // The resource name is the runtime type's namespace plus ".extdb.sql", and a batch
            // that still fails after five attempts throws.
            ExecuteEmbeddedSQLFile(path + ".extdb.sql", null);

        }
    }
}
