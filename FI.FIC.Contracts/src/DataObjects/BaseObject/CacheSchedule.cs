using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A schedule that refreshes data table caches, with the same frequencies as a snapshot job
    /// schedule.
    /// </summary>
    public class CacheSchedule : FICDataTransferObject
    {
        public string IID { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string Notes { get; set; }
        public int Offset { get; set; }
        public EnumOccursType OccursType { get; set; }
        public DailyFrequencyProperties DailyFrequency { get; set; }
        public WeeklyFrequencyProperties WeeklyFrequency { get; set; }
        public MonthlyFrequencyProperties MonthlyFrequency { get; set; }
        /// <summary>
        /// IIDs of the DataTableCacheSchedule rows that the schedule refreshes.
        /// </summary>
        public string[] DataTableCacheList { get; set; }
    }
}
