/*
 * Names four repeat periods, valued 0 for Daily through 3 for Yearly.
 */
namespace FI.FIC.Models.Schedule
{
    public enum ScheduleFrequencies
    {
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
