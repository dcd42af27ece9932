/*
 * Describes one job site truck limit: an active flag, start and end times kept as strings, minimum
 * and maximum truck counts, asset types with their names, and notes.
 */
namespace WeltaVex.Contractor.Security
{
    public class JobsiteLimitInfo
    {
        public long ID { get; set; }

        public long JobSiteID { get; set; }

        public string JobSiteName { get; set; }

        public bool Active { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int MinTrucks { get; set; }

        public int MaxTrucks { get; set; }

        public string AssetTypes { get; set; }

        public string AssetTypeNames { get; set; }

        public string Notes { get; set; }
    }
}
