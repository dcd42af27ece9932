/*
 * Names the six measure kinds that the unit enums here cover.
 */
namespace Zenlanix.Standard.Units{
    public enum MeasureCategory {
        Distance, Volume, Time, Speed, Area, Weight
    }
}
