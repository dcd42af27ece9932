/*
 * Names five area units, three metric and two imperial.
 */
namespace Zenlanix.Standard.Units{
    public enum AreaUnits {
        SquareMeter,
        SquareKilometre,
        Hectare,
        Acre,
        SquareMile
    }
}
