using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A module of the site (a menu entry) that groups features.
    /// </summary>
    public class FeatureModule : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string IconPath { get; set; }
        public string BackgroundColor { get; set; }
        public string ForeColor { get; set; }

        /// <summary>
        /// The modules the site knows; the first is the one every user is offered.
        /// </summary>
        public static readonly FeatureModule[] Modules = new FeatureModule[]
        {
            new FeatureModule { Id = (int)FeatureTypes.JobsitesMgmt, Name = "Jobsites" },
            new FeatureModule { Id = (int)FeatureTypes.Maintenance, Name = "Maintenance" },
            new FeatureModule { Id = (int)FeatureTypes.CredentialMgmt, Name = "Credentials" },
            new FeatureModule { Id = (int)FeatureTypes.Security, Name = "Security" },
            new FeatureModule { Id = (int)FeatureTypes.Assets, Name = "Assets" }
        };

        /// <summary>
        /// The known module with the id, or a module carrying only the id when it is not known.
        /// </summary>
        public static FeatureModule GetModule(int id)
        {
            return Modules.FirstOrDefault(m => m.Id == id) ?? new FeatureModule { Id = id };
        }
    }
}
