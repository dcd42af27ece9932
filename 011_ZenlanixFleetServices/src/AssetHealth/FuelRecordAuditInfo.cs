using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// One saved state of a fuel record, with who changed it and when.
    /// </summary>
    public class FuelRecordAuditInfo : FuelRecord
    {
        public long LogID { get; set; }
        public DateTime LogTime { get; set; }
        public string AddedBy { get; set; }
        public string AddedByName { get; set; }
        public string LasetUpdatedBy { get; set; }
        public string LasetUpdatedByName { get; set; }
        public DateTime AddedOn { get; set; }
        public DateTime AddedOn_Local { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public DateTime LastUpdatedOn_Local { get; set; }
    }
}
