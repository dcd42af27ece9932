/*
 * Collects parsed geometry as point groups, polylines and polygons, in lists created once that the
 * parsers append to. Parsing several inputs into one Shape therefore accumulates their contents.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Shape
{
    public sealed class Shape
    {
        private List<MapPoints> _Points = new List<MapPoints>();
        private List<Polyline> _Polylines = new List<Polyline>();
        private List<Polygon> _Polygones = new List<Polygon>();

        public List<MapPoints> Points { get { return _Points; } }
        public List<Polyline> Polylines { get { return _Polylines; } }
        public List<Polygon> Polygons { get { return _Polygones; } }
    }
}
