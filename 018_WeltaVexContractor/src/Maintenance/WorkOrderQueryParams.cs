/*
 * Carries work order search filters: an asset id, a work order id, search text, lists of contacts,
 * statuses, asset groups, locations, departments, advisors and order types, and the maintenance
 * and completed settings.
 */
using System.Web;
using WeltaVex.Contractor.JobSite;

namespace WeltaVex.Contractor.Maintenance
{
    public class WorkOrderQueryParams
    {
        public long AssetID { get; set; }
        public long WorkOrderID { get; set; }
        public string SearchText { get; set; }
        public string[] Contacts { get; set; }
        public string[] Statuses { get; set; }
        public string[] AssetGroups { get; set; }
        public bool ShowMaintenance { get; set; }
        public int Completed { get; set; }
        public string[] Locations { get; set; }
        public string[] Departments { get; set; }
        public string[] Advisors { get; set; }
        public string[] OrderTypes { get; set; }
    }
}
