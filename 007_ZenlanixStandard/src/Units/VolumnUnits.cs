/*
 * Names three volume units: the litre plus US and English gallons.
 */
namespace Zenlanix.Standard.Units{
    public enum VolumnUnits {
        Litre, GallonUS, GallonEnglish
    }
}
