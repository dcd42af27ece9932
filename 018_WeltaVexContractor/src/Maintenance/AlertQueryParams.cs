/*
 * Carries alert-search criteria: one asset id, free text, begin and end dates kept as strings, a
 * flag for uncompleted alerts, and several string-array filters. It contains no logic.
 */
using Zenlanix.Fleet.Services.User;

namespace WeltaVex.Contractor.Maintenance
{
    public class AlertQueryParams
    {
        public long AssetID { get; set; }

        public string SearchText { get; set; }

        public string[] AlertStatus { get; set; }

        public string[] AssetGroups { get; set; }

        public string[] AlertTypes { get; set; }

        public string[] JobSites { get; set; }

        public string BeginDate { get; set; }

        public string EndDate { get; set; }

        public bool IncludeunCompleted { get; set; }

        public string[] Category { get;set; }
    }
}
