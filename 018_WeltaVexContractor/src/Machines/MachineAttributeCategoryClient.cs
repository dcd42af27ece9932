/*
 * Groups custom asset attributes under a named category, with TabID, TabName and OrderIndex giving
 * the tab it belongs to and its order.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Machines
{
    public class MachineAttributeCategoryClient
    {
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public int TabID { get; set; }
        public string TabName { get; set; }
        public int OrderIndex { get; set; }

        public List<MachineAttributeClient> MachineAttributes { get; set; }
    }
}
