/*
 * Lists the six shapes a series can take, including Line.
 */
namespace Zenlanix.Chart.Drawer.Contracts
{
    public enum SeriesShape
    {
        Circle,
        Square,
        Triangle,
        Cross,
        Diamond,
        Line
    }
}
