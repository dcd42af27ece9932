/*
 * Names the two chart axes: X and Y.
 */
namespace Zenlanix.Chart.Drawer.Contracts
{
    public enum AxisType
    {
        AxisX,
        AxisY,
    }
}
