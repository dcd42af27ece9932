/*
 * Names four weight units, two metric and two non-metric.
 */
namespace Zenlanix.Standard.Units{
    public enum WeightUnits {
        Kilogram, Tonne, Pound, ShortTon
    }
}
