/*
 * Lists how often a schedule repeats: daily, weekly or monthly.
 */
namespace Zenlanix.Fleet.Services
{
    public enum ScheduleFrequencies
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }
}
