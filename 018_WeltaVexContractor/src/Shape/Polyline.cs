/*
 * Holds a polyline's parts and its bounding corners, which stay null until a parser sets them.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Shape
{
    public sealed class Polyline
    {
        private List<MapPoints> _Parts = new List<MapPoints>();
        public List<MapPoints> Parts { get { return _Parts; } }
        public MapPoint TopLeft = null;
        public MapPoint BottomRight = null;
    }
}
