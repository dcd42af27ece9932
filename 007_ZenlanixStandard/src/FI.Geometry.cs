/*
 * Computes great-circle distance on a spherical earth with the haversine formula, tests whether a
 * point lies in a circle or a polygon, and models a latitude/longitude pair that round-trips
 * through text. Both IsInCircle overloads reduce to GetDistanceKilometers and compare the result
 * in meters. IsInSide rejects points outside the polygon's bounding box before running the
 * ray-casting test. Position serializes as "lat,lon" with the invariant culture, and lists of
 * positions are joined with semicolons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zenlanix.Standard
{
    /// <summary>
    /// Helper class to calculate the distance between two points on earth using the Haversine formula
    /// ==> This is a pure algorithe
    /// Ref: http://www.codeproject.com/Articles/19024/Distance-Between-Two-Points
    /// </summary>
    public static class Haversine
    {
        /// <summary>
        /// All distances scale linearly with this radius, so changing it rescales every result and
        /// every circle test.
        /// </summary>
        private const double EARTH_RADIUS_KM = 6371.393; //WGS84
        private static double ToRad(double input)
        {
            return input * (Math.PI / 180.0);
        }

        private static double ConvertRadiansToDegrees(double radian)
        {
            return radian * 180.0 / Math.PI;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="point1">Unit: Degree</param>
        /// <param name="point2">Unit: Degree</param>
        /// <returns></returns>
        public static double GetDistanceKilometers(Position point1, Position point2)
        {
            //  Unit of measurement in kilometers:
            if (point1.Latitude == point2.Latitude && point1.Longtitude == point2.Longtitude)
                return 0;
            // The angle differences are converted to radians before the half-angle sines. Example:
            // two points one degree of latitude apart on the same meridian give radlat 0.017453, a
            // = sin²(0.008727) ≈ 7.615e-5, c ≈ 0.017453, and a distance of about 111.2 km.
            var radlat = ToRad(point2.Latitude - point1.Latitude);
            var radlon = ToRad(point2.Longtitude - point1.Longtitude);
            double a = Math.Pow(Math.Sin(radlat / 2), 2) + Math.Cos(ToRad(point1.Latitude)) * Math.Cos(ToRad(point2.Latitude)) * Math.Pow(Math.Sin(radlon / 2), 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return EARTH_RADIUS_KM * c;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lat1">Unit: Degree</param>
        /// <param name="lon1">Unit: Degree</param>
        /// <param name="lat2">Unit: Degree</param>
        /// <param name="lon2">Unit: Degree</param>
        /// <returns></returns>
        public static double GetDistanceKilometers(double lat1, double lon1, double lat2, double lon2)
        {
            // This repeats the equality shortcut that the Position overload also performs, before
            // building the two Position values.
            if (lat1 == lat2 && lon1 == lon2)
                return 0;
            var point1 = new Position(lat1, lon1);
            var point2 = new Position(lat2, lon2);

            return GetDistanceKilometers(point1, point2);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="postion"></param>
        /// <param name="center"></param>
        /// <param name="radiusinmeter">Unit: meter</param>
        /// <returns></returns>
        public static bool IsInCircle(Position postion, Position center, double radiusinmeter)
        {
            if (postion.Equals(center))
                return true;
            var distance = GetDistanceKilometers(postion, center);
            // Kilometers are converted to meters before comparing. The boundary is inclusive, so a
            // point exactly radiusinmeter away counts as inside.
            return (distance * 1000 <= radiusinmeter);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="latitude">Unit: Degree</param>
        /// <param name="longtitude">Unit: Degree</param>
        /// <param name="lat_center">Unit: Degree</param>
        /// <param name="lon_center">Unit: Degree</param>
        /// <param name="radiusinmeter">Unit: meter</param>
        /// <returns></returns>
        public static bool IsInCircle(double latitude, double longtitude, double lat_center, double lon_center, double radiusinmeter)
        {
            if (latitude == lat_center && longtitude == lon_center)
                return true;
            var distance = GetDistanceKilometers(latitude, longtitude, lat_center, lon_center);
            return (distance * 1000 <= radiusinmeter);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="point"></param>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static bool IsInSide(Position point, Position[] polygon)
        {
            // Fewer than four vertices always returns false, whatever the point. A point equal to
            // any vertex returns true before the bounding box is used.
            if (polygon.Length < 4)
                return false;
            double minlat = Double.MaxValue;
            double maxlat = Double.MinValue;
            double minlon = Double.MaxValue;
            double maxlon = Double.MinValue;
            foreach (var p in polygon)
            {
                if (point.Equals(p))
                    return true;
                if (p.Latitude < minlat)
                    minlat = p.Latitude;
                if (p.Latitude > maxlat)
                    maxlat = p.Latitude;
                if (p.Longtitude < minlon)
                    minlon = p.Longtitude;
                if (p.Longtitude > maxlon)
                    maxlon = p.Longtitude;
            }
            // Cheap bounding-box rejection; only points inside the box reach the ray-casting loop.
            if (point.Latitude < minlat || point.Latitude > maxlat || point.Longtitude < minlon || point.Longtitude > maxlon)
                return false;
            return IsPointInPolygon(point, polygon);
        }
        private static bool IsPointInPolygon(Position point, Position[] polygon)
        {
            bool result = false;
            int i, j = 0;
            // Pairs each vertex i with the previous vertex j, starting j at the last one, so the
            // closing edge from the last vertex back to the first is also tested.
            for (i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {

                // Counts edges that cross the point's latitude at a longitude greater than the
                // point's; each crossing flips result, and an odd count means inside. The straddle
                // test runs first and && short-circuits, so the division only runs when the two
                // latitudes differ and is never by zero.
                if (polygon[i].Latitude > point.Latitude != polygon[j].Latitude > point.Latitude && point.Longtitude < ((polygon[j].Longtitude - polygon[i].Longtitude) * (point.Latitude - polygon[i].Latitude)) / (polygon[j].Latitude - polygon[i].Latitude) + polygon[i].Longtitude)
                {
                    result = !result;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Equality compares both coordinates with exact double ==, so values that differ only by
    /// rounding are not equal.
    /// </summary>
    public struct Position : IEquatable<Position>
    {
        public Double Latitude { get; private set; }
        public Double Longtitude { get; private set; }

        public bool Equals(Position other)
        {
            return (this.Latitude == other.Latitude && this.Longtitude == other.Longtitude);
        }
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longtitude = longitude;
        }   
        /// <summary>
        /// Only the first two comma-separated parts are read and any extra parts are ignored; text
        /// without a comma throws IndexOutOfRangeException.
        /// </summary>
        public Position(string latlon)
        {
            // Expects "lat,lon"; Double.Parse uses the invariant culture, so the decimal
            // separator is always a dot and does not clash with the split.
            var v = latlon.Split(',');
            Latitude = Double.Parse(v[0], CultureInfo.InvariantCulture);
            Longtitude = Double.Parse(v[1], CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Adds degree offsets as given, with no clamping of latitude or wrapping of longitude.
        /// </summary>
        public Position Move(double offset_lat, double offset_lon)
        {
            return new Position(Latitude + offset_lat, Longtitude + offset_lon);
        }

        public override string ToString()
        {
            // Formatted with the invariant culture, paired with the invariant parsing above.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longtitude);
        }



        private static readonly char[] SEMICOLON = new char[] { ';' };
        /// <summary>
        /// Joins positions with ';', for example "1.5,2;3,4", which is the form ExtractPositions
        /// reads back.
        /// </summary>
        public static string ToString(IEnumerable<Position> items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var p in items)
            {
                if (sb.Length == 0)
                    sb.Append(p.ToString());
                else
                {
                    sb.Append(";");
                    sb.Append(p.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Blank input gives null rather than an empty array. Empty entries are dropped, so a
        /// trailing ';' is tolerated.
        /// </summary>
        public static Position[] ExtractPositions(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;
            var parts = s.Split(SEMICOLON, StringSplitOptions.RemoveEmptyEntries);
            var dest = new Position[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                dest[i] = new Position(parts[i]);
            }
            return dest;
        }
    }
    
}
