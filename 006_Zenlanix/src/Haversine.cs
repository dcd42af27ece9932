using System;

namespace Zenlanix
{
    /// <summary>
    /// C# Method to determine the distance between two points on the earth
    /// </summary>
    public static class Haversine
    {
        #region Haversine

        /// <summary>
        /// Mean Earth radius; treating the Earth as a sphere leaves a small error in the distance.
        /// </summary>
        private const double EARTH_RADIUS_KM = 6371.0;

        private static double ToRad(double input)
        {
            return input * (Math.PI / 180);
        }

        /// <summary>
        /// haversine formula를 이용하여 두 지점간의 거리 계산하기
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double GetDistanceKilometers(Postion point1, Postion point2)
        {
            // Equal points return 0 straight away without doing the trigonometry.
            if (point1.Latitude == point2.Latitude && point1.Longtitude == point2.Longtitude)
                return 0;

            // There are 2π radians in a circle, a full circle has 360 degrees.
            // This means: 360 degrees = 2π radians
            // This in turn means that one degree = π / 180 radians
            double dLat1 = ToRad(point2.Latitude - point1.Latitude);
            double dLon1 = ToRad(point2.Longtitude - point1.Longtitude);

            //Latitude and the value in Radians Latitude   
            double a = Math.Pow(Math.Sin(dLat1 / 2), 2) + Math.Cos(ToRad(point1.Latitude)) * Math.Cos(ToRad(point2.Latitude)) * Math.Pow(Math.Sin(dLon1 / 2), 2);
            // Atan2 keeps the angle accurate for both short and nearly antipodal distances.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double d = EARTH_RADIUS_KM * c;

            return d;
        }

        public static double GetDistanceKilometers(double lat1, double lon1, double lat2, double lon2)
        {
            if (lat1 == lat2 && lon1 == lon2)
                return 0;

            Postion point1 = new Postion(lat1, lon1);
            Postion point2 = new Postion(lat2, lon2);

            return GetDistanceKilometers(point1, point2);
        }

        /// <summary>
        /// 判断点是否在圆中
        /// </summary>
        /// <param name="postion"></param>
        /// <param name="center"></param>
        /// <param name="radiusinmeter"></param>
        /// <returns></returns>
        public static bool IsInCircle(Postion postion, Postion center, double radiusinmeter)
        {
            if (postion.Equals(center))
                return true;

            double distance_km = GetDistanceKilometers(postion, center);

            // The distance is in kilometres and the radius in metres, hence the factor of 1000; a
            // point on the edge counts as inside.
            return distance_km * 1000 <= radiusinmeter;
        }

        /// <summary>
        /// 判断点是否在圆中
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longtitude"></param>
        /// <param name="lat_center"></param>
        /// <param name="lon_center"></param>
        /// <param name="radiusinmeter"></param>
        /// <returns></returns>
        public static bool IsInCircle(double latitude, double longtitude, double lat_center, double lon_center, double radiusinmeter)
        {
            if (latitude == lat_center && longtitude == lon_center)
                return true;

            double distance_km = GetDistanceKilometers(latitude, longtitude, lat_center, lon_center);

            return distance_km * 1000 <= radiusinmeter;
        }

        #endregion

        #region Point in Polygon

        //出处：http://www.faqs.org/faqs/graphics/algorithms-faq/

        /// <summary>
        /// 判断点是否在多边形中
        /// </summary>
        /// <param name="point"></param>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static bool IsInSide(Postion point, Postion[] polygon)
        {
            // Fewer than four vertices gives false, so a triangle needs its first vertex repeated
            // at the end to be tested.
            if (polygon.Length < 4)
                return false;

            //minx, miny, maxx, maxy
            double minLat = double.MaxValue;
            double maxLat = double.MinValue;

            double minLon = double.MaxValue;
            double maxLon = double.MinValue;

            foreach (Postion p in polygon)
            {
                // A point equal to any vertex counts as inside.
                if (point.Equals(p))
                    return true;

                if (p.Latitude < minLat) minLat = p.Latitude;
                if (p.Latitude > maxLat) maxLat = p.Latitude;

                if (p.Longtitude < minLon) minLon = p.Longtitude;
                if (p.Longtitude > maxLon) maxLon = p.Longtitude;
            }

            // A point outside the bounding box is rejected before the ray-casting test runs.
            if (point.Latitude < minLat || point.Latitude > maxLat || 
                point.Longtitude < minLon || point.Longtitude > maxLon)
                return false;

            return IsPointInPolygon(point, polygon);
        }

        private static bool IsPointInPolygon(Postion point, Postion[] polygon)
        {
            bool inpoly = false;

            int i, j = 0;
            j = polygon.Length - 1;

            // Ray casting: each edge (j, i) that the ray from the point crosses flips inpoly; j
            // trails i and starts at the last vertex, which closes the ring.
            for (i = 0; i < polygon.Length; j = i++)
            {
                // The first test ensures the edge spans the point's latitude, so the division
                // below never has a zero denominator.
                if ((((polygon[i].Latitude > point.Latitude) != (polygon[j].Latitude > point.Latitude)) &&
                     (point.Longtitude < (polygon[j].Longtitude - polygon[i].Longtitude) * (point.Latitude - polygon[i].Latitude) / (polygon[j].Latitude - polygon[i].Latitude) + polygon[i].Longtitude)))                 
                    inpoly = !inpoly;
            }

            return inpoly;
        }

        #endregion

    }
}
