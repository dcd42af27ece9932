namespace Zenlanix.Standard
{
    /// <summary>
    /// How often a ScheduleItem falls due. The names are stored as text in the schedule XML.
    /// </summary>
    public enum ScheduleFrequencies
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }
}
