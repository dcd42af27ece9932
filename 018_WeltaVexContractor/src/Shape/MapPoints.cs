/*
 * Wraps a list of points that is created once and never replaced.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Shape
{
    public sealed class MapPoints
    {
        private List<MapPoint> _Points = new List<MapPoint>();
        public List<MapPoint> Points { get { return _Points; } }
    }
}
