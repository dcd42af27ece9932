namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// A PM alert that a maintenance log can be linked to. AlertTime is already formatted.
    /// </summary>
    public class PMAlert
    {
        public string LogID { get; set; }
        public string AlertID { get; set; }
        public string AlertTitle { get; set; }
        public string AlertTime { get; set; }
    }
}
