/*
 * Holds default filter selections for work orders: location and department ids, and advisor and
 * order type strings.
 */
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.Customer;


namespace WeltaVex.Contractor.Site.Maintenance
{
    public class WorkOrderDefaultItem
    {
        public int[] Locations { get; set;}
        public int[] Departments { get; set; }
        public string[] Advisors { get; set; }
        public string[] OrderTypes { get; set; }
    }
}
