/*
 * Immutable latitude/longitude pair whose Equals compares both doubles exactly, used by the
 * Haversine distance and containment checks.
 */
using System;

namespace Zenlanix
{
    public struct Postion : IEquatable<Postion>
    {
        /// <summary>
        /// 纬度
        /// </summary>
        public double Latitude { get; private set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double Longtitude { get; private set; }

        /// <summary>
        /// The : this() call zero-initialises the struct so the auto-property setters can be called
        /// inside the constructor.
        /// </summary>
        public Postion(double latitude, double longtitude)
            : this()
        {
            Latitude = latitude;
            Longtitude = longtitude;
        }

        #region IEquatable<T> Members

        public bool Equals(Postion other)
        {
            return Latitude == other.Latitude && Longtitude == other.Longtitude;
        }

        #endregion
    }
}
