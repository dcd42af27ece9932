/*
 * A named group of machines, identified by GroupID, that lists its members by machine id.
 */
namespace WeltaVex.Contractor.Machines
{
    public class MachineGroup
    {

        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public long[] MachineIDs { get; set; }

    }
}
