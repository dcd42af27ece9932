/*
 * Initializes the FRS database with no scripts of its own. The script and stored versions are both
 * fixed at 5.19.225, so the inherited check always reports not newer.
 */
namespace FI.FIC.Database.Frs
{
    using System;

    public class FrsDbInitializer : FICoreDbInitializer
    {
        public FrsDbInitializer(string targetdbstring)
            : base(targetdbstring)
        {
        }

        public override Version CurrentScriptVersion
        {
            get
            {
                return new System.Version("5.19.225");
            }
        }

        protected override Version GetCurrentDbVersion()
        {
            return new System.Version("5.19.225");
        }

        protected override void UpdateDbVersion()
        {
        }
    }
}
