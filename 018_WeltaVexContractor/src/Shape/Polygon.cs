/*
 * Holds a polygon's rings and its bounding corners, which stay null until a parser sets them.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Shape
{
    public sealed class Polygon
    {
        private List<MapPoints> _Rings = new List<MapPoints>();
        public List<MapPoints> Rings { get { return _Rings; } }
        public MapPoint TopLeft = null;
        public MapPoint BottomRight = null;
    }
}
