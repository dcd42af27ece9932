namespace Zenlanix.Standard.Units
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Provide a model for working with time values.
    /// Time values are measured in default units Hours
    /// </summary>
    public struct TimeNumber : IConvertible
    {
        /// <summary>
        /// Determine the time units base on a shorthand of units
        /// </summary>
        /// <param name="name">The shorthand name for a unit</param>
        /// <returns>Matching TimeUnit</returns>
        public static TimeUnits DetermineTimeUnits(string name)
        {
            // Null, empty or whitespace input defaults to hours.
            if (string.IsNullOrWhiteSpace(name))
                return TimeUnits.Hour;
            string chastr = name.Trim();
            // Only the first letter is checked, so "hrs", "min", "month" and "ms" match by prefix.
            // "month" becomes minutes, and "ms" also becomes minutes rather than milliseconds.
            if (chastr.StartsWith("h", StringComparison.OrdinalIgnoreCase))
                return TimeUnits.Hour;
            else if (chastr.StartsWith("m", StringComparison.OrdinalIgnoreCase))
                return TimeUnits.Minutes;
            else if (chastr.StartsWith("s", StringComparison.OrdinalIgnoreCase))
                return TimeUnits.Second;
            else
                return TimeUnits.Hour;
        }

        /// <summary>
        /// Add two time numbers, and return a new time number with units of a
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeNumber operator +(TimeNumber a, TimeNumber b)
        {
            // The result keeps the left operand's unit. For example, 1 h + 30 min = 1.5 h, while
            // 30 min + 1 h = 90 min.
            if (a.Unit == b.Unit)
                return new TimeNumber(a.Unit, a.Value + b.Value);
            // Every pair of the three time units is handled in ConvertTo, so this conversion
            // always succeeds for defined units.
            var convert = b.ConvertTo(a.Unit);
            return new TimeNumber(a.Unit, a.Value + convert.Value);
        }

        /// <summary>
        /// Subtract to time numbers and return a new number with units of a
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeNumber operator -(TimeNumber a, TimeNumber b)
        {
            // For example, 2 h - 30 min gives 1.5 h.
            if (a.Unit == b.Unit)
                return new TimeNumber(a.Unit, a.Value - b.Value);
            var convert = b.ConvertTo(a.Unit);
            return new TimeNumber(a.Unit, a.Value - convert.Value);
        }

        /// <summary>
        /// Get the string (shorthand) for a particular time unit
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string UnitToName(TimeUnits unit)
        {
            // These are full words, not short labels, and each parses back to its own unit by
            // first letter.
            if (unit == TimeUnits.Hour)
                return "Hours";
            else if (unit == TimeUnits.Minutes)
                return "Minutes";
            // Any unit other than hours or minutes, including undefined enum values, is labelled
            // "Seconds".
            return "Seconds";
        }

        #region Constructors

        /// <summary>
        /// Construct a new time number
        /// </summary>
        /// <param name="unit">Units of time</param>
        /// <param name="value">The value in specified units</param>
        [JsonConstructor]
        public TimeNumber(TimeUnits unit, double value)
        {
            // Used for JSON deserialization. Lable is recomputed from the unit, so a stored label
            // is not used.
            Unit = unit;
            Value = value;
            Lable = UnitToName(Unit);
        }

        /// <summary>
        /// Construct a new time number from a shorthand time measure (Hour, Minutes, seconds)
        /// </summary>
        /// <param name="unit">The shorthand name for the time</param>
        /// <param name="value">the value of the time in th shorthand units</param>
        public TimeNumber(string unit, double value)
        {
            // Unit is resolved by first letter only, so "monthly" creates a value in minutes.
            Unit = DetermineTimeUnits(unit);
            Value = value;
            Lable = UnitToName(Unit);
        }

        /// <summary>
        /// Construct a new time number using hours as the time units
        /// </summary>
        /// <param name="hour">The hours for this time number</param>
        public TimeNumber(double hour) : this(TimeUnits.Hour, hour) { }
        /// <summary>
        /// The Units that the value can be specified in
        /// </summary>
        public TimeUnits Unit { get; private set; }

        /// <summary>
        /// A shorthand lable for the units
        /// </summary>
        public string Lable { get; private set; }

        /// <summary>
        /// The current value of this time number
        /// </summary>
        public double Value { get; private set; }

        #endregion

        /// <summary>
        /// Return a value and lable as the current string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output depends on the current culture.
            return Value + " " + Lable;
        }

        #region Arithmetic

        /// <summary>
        /// Add a value to the current <see cref="TimeNumber"/>
        /// </summary>
        /// <param name="value">Value to add in current measure</param>
        /// <returns>New time number object</returns>
        public TimeNumber Add(double value)
        {
            // The added value is taken to be in this number's unit.
            return new TimeNumber(this.Unit, this.Value + value);
        }

        /// <summary>
        /// Add a <see cref="TimeNumber"/> series to the current <see cref="TimeNumber"/>
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public TimeNumber Add(TimeNumber number)
        {
            return this + number;
        }

        #endregion

        #region Convert Number

        /// <summary>
        /// Convert this time number object into new Time numbers with new Units
        /// </summary>
        /// <param name="destunit">Destination Time units</param>
        /// <returns>New Time number object with defined destunit</returns>
        public TimeNumber ConvertTo(TimeUnits destunit)
        {
            // Converting to the same unit returns a copy with no arithmetic.
            if (destunit == this.Unit)
                return new TimeNumber(this.Unit, this.Value);

            if (this.Unit == TimeUnits.Hour)
            {
                // For example, 1.5 h × 60 = 90 minutes.
                if (destunit == TimeUnits.Minutes)
                    return new TimeNumber(destunit, Value * 60);
                else if (destunit == TimeUnits.Second)
                    return new TimeNumber(destunit, Value * 60 * 60);
            }
            else if (this.Unit == TimeUnits.Minutes)
            {
                if (destunit == TimeUnits.Hour)
                    return new TimeNumber(destunit, Value / 60);
                else if (destunit == TimeUnits.Second)
                    return new TimeNumber(destunit, Value * 60);
            }
            else if (this.Unit == TimeUnits.Second)
            {
                // For example, 5400 s / 3600 = 1.5 h.
                if (destunit == TimeUnits.Hour)
                    return new TimeNumber(destunit, Value / (60 * 60));
                else if (destunit == TimeUnits.Minutes)
                    return new TimeNumber(destunit, Value / 60);
            }
            // Reached only for undefined enum values. The original unit is returned unchanged.
            return new TimeNumber(this.Unit, this.Value);
        }

        /// <summary>
        /// Convert this time number object into a new number with destination units
        /// </summary>
        /// <param name="destunit">Destination units, shorthanded</param>
        /// <returns>New time number with matching destination units</returns>
        public TimeNumber ConvertTo(string destunit)
        {
            // The destination text is resolved by first letter, so unrecognised text converts to
            // hours.
            return ConvertTo(DetermineTimeUnits(destunit));
        }
        #endregion

        #region IConvertable

        public TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public byte ToByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(Value);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Value;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(Value);
        }

        /// <summary>
        /// The value is rounded, with halves going to even, so 0.5 h becomes 0. It throws on
        /// overflow.
        /// </summary>
        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(Value);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(Value);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(Value);
        }

        public string ToString(IFormatProvider provider)
        {
            return Value.ToString(provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Negative durations throw OverflowException here and in the other unsigned conversions.
        /// </summary>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(Value);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(Value);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(Value);
        }
        #endregion
    }
}
