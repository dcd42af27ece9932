namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// One interval of a PM schedule as the site shows it. The other properties share their names
    /// with Zenlanix.Fleet.Services.AssetHealth.PMIntervalItem, so Helper.CloneProperty copies them;
    /// only the id is mapped by hand (PmIntervalID is the Fleet item's Id).
    /// </summary>
    public class PmIntervalItem
    {
        public string PmIntervalID { get; set; }
        public string ScheduleId { get; set; }
        public string ServiceName { get; set; }
        public int Interval { get; set; }
        public bool Recurring { get; set; }
        /// <summary>
        /// A lower number wins where two intervals fall due together.
        /// </summary>
        public int Priority { get; set; }
    }
}
