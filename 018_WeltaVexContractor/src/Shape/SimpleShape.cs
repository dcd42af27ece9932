/*
 * Flattens a Shape into one plain point list, plus one point list per polyline part and one per
 * polygon ring.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Shape
{
    //Cleaned up version of Shape, we can use this object to simplify treatments

    public sealed class SimpleShape
    {
        private List<MapPoint> _Points = new List<MapPoint>();
        private List<MapPoints> _Polylines = new List<MapPoints>();
        private List<MapPoints> _Polygones = new List<MapPoints>();

        public List<MapPoint> Points { get { return _Points; } }
        public List<MapPoints> Polylines { get { return _Polylines; } }
        public List<MapPoints> Polygons { get { return _Polygones; } }

        /// <summary>
        /// Appends rather than replaces, so calling it twice duplicates the content, and a null
        /// Shape adds nothing. Points and rings are added by reference and stay shared with the
        /// source Shape; e.g. a polygon with two rings adds two entries to Polygons.
        /// </summary>
        public void FromShapeObj(Shape s)
        {
            if (s != null)
            {
                foreach (MapPoints pts in s.Points)
                {
                    this.Points.AddRange(pts.Points);
                }

                foreach (Polyline polyline1 in s.Polylines)
                {
                    this.Polylines.AddRange(polyline1.Parts);
                }
                foreach (Polygon polygon1 in s.Polygons)
                {
                    this.Polygons.AddRange(polygon1.Rings);
                }
            }
        }
    }
}
