/*
 * Names three speed units: kilometres and miles per hour, metres per second.
 */
namespace Zenlanix.Standard.Units{
    public enum SpeedUnits {
        KPH, MPH, MetersPerSecond
    }
}
