namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// A PM schedule with its intervals. PmScheduleType is e.g. HM, RDM or TBM.
    /// </summary>
    public class PmScheduleInfo
    {
        public string PmScheduleID { get; set; }
        public string PmScheduleName { get; set; }
        public string PmScheduleUom { get; set; }
        public string PmScheduleType { get; set; }
        public string Notes { get; set; }
        public PmIntervalItem[] Intervals { get; set; }
        /// <summary>
        /// Every due point of the recurring intervals, ascending (only for HM, RDM and TBM schedules).
        /// </summary>
        public int[] AllIntervals { get; set; }
    }
}
