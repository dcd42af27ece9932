/*
 * Groups the option lists used for filtering: asset groups, advisors, statuses and order types as
 * key-value pairs, plus customer locations and departments in their own service types.
 */
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.Customer;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class FilterDataSourceItem
    {
        public StringKeyValue[] AssetGroups { get; set; }
        public CustomerLocation[] Locations { get; set; }
        public DepartmentInfo[] Departments { get; set; }
        public StringKeyValue[] Advisors { get; set; }
        public StringKeyValue[] Statuses { get; set; }
        public StringKeyValue[] OrderTypes { get; set; }
    }
}
