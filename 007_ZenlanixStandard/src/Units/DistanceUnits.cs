/*
 * Names three distance units: one imperial and two metric.
 */
namespace Zenlanix.Standard.Units{
    public enum DistanceUnits {
        Miles,
        Kilometres,
        Metres
    }
}
