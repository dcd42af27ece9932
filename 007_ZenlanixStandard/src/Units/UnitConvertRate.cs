namespace Zenlanix.Standard.Units
{
    /// <summary>
    /// This is a standalone class for use with computing different
    /// units and their conversion factors.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal struct UnitConvertRate<T>
    {
        /// <summary>
        /// The source unit for this conversion rate
        /// </summary>
        public T Source { get; private set; }

        /// <summary>
        /// The destination units for the conversion
        /// </summary>
        public T Destination { get; private set; }

        /// <summary>
        /// The rate that the sorce unit can be multiplied by to get the destination unit
        /// </summary>
        public double Rate { get; private set; }

        /// <summary>
        /// The rate if the destination is converted into the source unit
        /// </summary>
        public double ReverseRate { get; private set; }

        /// <summary>
        /// Rate must not be zero. A zero rate makes ReverseRate infinity, which is not an
        /// exception, and any conversion in the reverse direction then gives infinity or NaN.
        /// </summary>
        public UnitConvertRate(T sourceunit, T destunit, double rate)
        {
            Source = sourceunit;
            Destination = destunit;
            Rate = rate;
            // The reverse rate is computed, not stored separately, so both directions of a pair
            // always agree. For example, a Rate of 100 gives a ReverseRate of 0.01.
            ReverseRate = 1d / rate;
        }
    }
}
