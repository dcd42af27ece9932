namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// One data table cache: the query on a data connection whose result is copied into a local
    /// table, kept RefreshTimeSpan minutes.
    /// </summary>
    public class DataTableCacheSchedule : FICDataTransferObject
    {
        public string IID { get; set; }
        public string ScheduleName { get; set; }
        public string ConnectionIID { get; set; }
        public string CacheDataTableName { get; set; }
        public bool TwoPhaseExecute { get; set; }
        public int RefreshTimeSpan { get; set; }
        public string DataTableSql { get; set; }
        public string BeforeDataTableSql { get; set; }
        public string AfterDataTableSql { get; set; }
        public bool Enabled { get; set; }
    }
}
