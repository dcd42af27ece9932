/*
 * Groups a named array of data points with the settings for drawing them: series type, shape,
 * colour, start-from-zero and second-axis flags.
 */
using System.Drawing;

namespace Zenlanix.Chart.Drawer.Contracts
{
    public class DataSeries
    {
        public string Name { get; set; }

        public SeriesType SeriesType { get; set; }

        /// <summary>
        /// Series Design: Line, circle, cross, etc
        /// </summary>
        public SeriesShape SeriesShape { get; set; }

        public bool IsSecondAxis { get; set; }

        public bool StartFromZero { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// No initializer sets this, so it stays null until a caller assigns an array.
        /// </summary>
        public DataPoint[] DataPoints { get; set; }
    }
}
