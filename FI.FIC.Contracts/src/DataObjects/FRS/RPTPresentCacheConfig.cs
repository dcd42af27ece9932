using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Settings of the precalculated (cached) presentation of a report: which departments, locations and base period, and the users it serves.
    /// </summary>
    [Serializable]
    public class RPTPresentCacheConfig
    {
        public int ID { get; set; }
        public Guid IID { get; set; }
        public Guid RptInnerID { get; set; }
        public string Department { get; set; }
        public string DepartmentKeys { get; set; }
        public string Location { get; set; }
        public string LocationKeys { get; set; }
        public string BasePeriod { get; set; }
        public int? Offset { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? LastCacheTime { get; set; }
        /// <summary>Values before an edit, to tell whether the cache must be rebuilt.</summary>
        public string OldBasePeriod { get; set; }
        public string OldDepartmentKeys { get; set; }
        public string OldLocationKeys { get; set; }
        public List<string> UsersWithThisConfig { get; set; } = new List<string>();
        public List<string> UsersAllPatchConfigDepts { get; set; } = new List<string>();
        public List<string> UsersAllPatchConfigLocs { get; set; } = new List<string>();
    }
}
