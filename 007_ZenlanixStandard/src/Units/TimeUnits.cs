/*
 * Names three time units, from second through minutes to hour.
 */
namespace Zenlanix.Standard.Units{
    public enum TimeUnits {
        Second, Minutes, Hour
    }
}
