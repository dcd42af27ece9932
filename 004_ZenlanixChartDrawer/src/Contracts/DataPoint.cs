/*
 * Holds one chart value with a numeric X, an optional Y, labels and a colour.
 */
using System.Drawing;

namespace Zenlanix.Chart.Drawer.Contracts
{
    public class DataPoint
    {
        public double X { get; set; }
        public double? Y { get; set; }
        public string Name { get; set; }
        public string DisplayValue { get; set; }
        public Color Color { get; set; }
    }
}
