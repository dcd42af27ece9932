using System;

namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// A PM schedule as seen from one asset: whether the asset is assigned to it and where the
    /// asset stands in it.
    /// </summary>
    public class PMAssetAlertInfo : PmScheduleInfo
    {
        public bool Selected { get; set; }
        public long AssetId { get; set; }
        public string PmIntervalId { get; set; }
        public string ServiceName { get; set; }
        public DateTime? LastAlertTime { get; set; }
        public DateTime? StartDate { get; set; }
        public double? StartHours { get; set; }
        public double? StartOdometer { get; set; }
        public int? StartIntervalValue { get; set; }
        public int UnMaintainedAlert { get; set; }
    }
}
