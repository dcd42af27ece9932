using System;
using System.Collections.Generic;

namespace FRPTAccount
{
    /// <summary>
    /// A set of closed intervals [from, to]; a value is in range when some interval holds it.
    /// Used for the account ranges of a report cell, as fixed-width account keys compared as
    /// text.
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        private readonly List<KeyValuePair<T, T>> _Intervals = new List<KeyValuePair<T, T>>();

        /// <summary>
        /// Adds the interval from..to, both ends included; the ends may be given in either order.
        /// </summary>
        public void Add(T from, T to)
        {
            if (from.CompareTo(to) > 0)
            {
                T t = from;
                from = to;
                to = t;
            }
            _Intervals.Add(new KeyValuePair<T, T>(from, to));
        }

        public bool ValueInRange(T value)
        {
            foreach (var interval in _Intervals)
            {
                if (interval.Key.CompareTo(value) <= 0 && interval.Value.CompareTo(value) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
