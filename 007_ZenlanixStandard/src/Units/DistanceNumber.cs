namespace Zenlanix.Standard.Units
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Provide a model for working with distance values.
    /// All distance values are defined in a Unit do not use a explicit structured type.
    /// </summary>
    public struct DistanceNumber : IConvertible
    {
        /// <summary>
        /// The LABLE_* constants are full names, while UnitsToString returns short labels. Only
        /// LABLE_KM is used, and only as the fallback label.
        /// </summary>
        private const string LABLE_MILES = "Miles";
        private const string LABLE_KM = "Kilometres";
        private const string LABLE_METER = "Metres";

        /// <summary>
        /// This is the number of kilometres in one statute mile.
        /// </summary>
        private const double MILES_RATIO = 1.609344;

        /// <summary>
        /// Determine the distance units based on an arbituary string
        /// </summary>
        /// <param name="name">Unint short hand name</param>
        /// <returns>
        /// Return matching distance units, when not determined will return kilometres
        /// </returns>
        public static DistanceUnits DetermineDistanceUnits(string name)
        {
            // Null, empty or whitespace input defaults to kilometres, not metres, which differs
            // from AreaNumber.
            if (string.IsNullOrWhiteSpace(name))
                return DistanceUnits.Kilometres;

            // Unlike AreaNumber, inner spaces are kept, so "k m" does not match and falls back to
            // kilometres.
            string nunit = name.Trim();
            // Names are matched case-insensitively, so "M" is read as metres, not as a mile.
            foreach (string item in MileNames)
            {
                if (string.Equals(item, nunit, StringComparison.OrdinalIgnoreCase))
                    return DistanceUnits.Miles;
            }

            foreach (string item in KilometerNames)
            {
                if (string.Equals(item, nunit, StringComparison.OrdinalIgnoreCase))
                    return DistanceUnits.Kilometres;
            }

            foreach (string item in MeterNames)
            {
                if (string.Equals(item, nunit, StringComparison.OrdinalIgnoreCase))
                    return DistanceUnits.Metres;
            }
            // Unrecognised text such as "ft" silently becomes kilometres.
            return DistanceUnits.Kilometres;
        }

        /// <summary>
        /// Note that "kilometers" is matched but "kilometer" is not, so the singular falls back to
        /// kilometres anyway.
        /// </summary>
        private static string[] MileNames = new[] { "mile", "miles", "mi" };
        private static string[] KilometerNames = new[] { "kilometre", "kilometres", "kilometers", "km" };
        private static readonly string[] MeterNames = new[] { "metre", "metres", "meter", "meters", "m" };

        /// <summary>
        /// The unit convert rates for this DistanceNumber, it doesn't use an external class
        /// so this file can remain standalone
        /// </summary>
        private static readonly UnitConvertRate<DistanceUnits>[] Ratios = new[]
        {
            new UnitConvertRate<DistanceUnits>(DistanceUnits.Miles,DistanceUnits.Kilometres, MILES_RATIO),
            new UnitConvertRate<DistanceUnits>(DistanceUnits.Miles, DistanceUnits.Metres, 1000*MILES_RATIO),
            new UnitConvertRate<DistanceUnits>(DistanceUnits.Kilometres, DistanceUnits.Metres, 1000)
        };

        /// <summary>
        /// Add two distance numbers and return a new Distance number with units matching the 'a' number
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static DistanceNumber operator +(DistanceNumber a, DistanceNumber b)
        {
            // The result keeps the left operand's unit. For example 1 km + 500 m = 1.5 km, while
            // 500 m + 1 km = 1500 m.
            if (a.Unit == b.Unit)
                return new DistanceNumber(a.Unit, a.Value + b.Value);
            else
            {
                // All three distance units are linked in Ratios, so this conversion always
                // succeeds.
                var dd = b.ConvertTo(a.Unit);
                return new DistanceNumber(a.Unit, a.Value + dd.Value);
            }
        }

        /// <summary>
        /// Subtract two distance numbers and return a new distance number with units based on the left number 'a'
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static DistanceNumber operator -(DistanceNumber a, DistanceNumber b)
        {
            // Like addition, the result keeps the left operand's unit. For example 1 mi - 1 km ≈ 1
            // - 0.6214 = 0.3786 mi.
            if (a.Unit == b.Unit)
                return new DistanceNumber(a.Unit, a.Value - b.Value);
            else
            {
                var dd = b.ConvertTo(a.Unit);
                return new DistanceNumber(a.Unit, a.Value - dd.Value);
            }
        }

        /// <summary>
        /// Convert a distance value from "Units" to string short hand units
        /// </summary>
        /// <param name="oriunits">original units string</param>
        /// <param name="oridistance">Original distance in orignal Unit</param>
        /// <param name="tounits">destination distance in destination Unit</param>
        /// <returns></returns>
        public static double Convert(string oriunits, double oridistance, string tounits)
        {
            // Both unit strings go through DetermineDistanceUnits, so text that is not understood
            // is treated as kilometres on either side.
            var distancenumber = new DistanceNumber(oriunits, oridistance);
            var destunit = DistanceNumber.DetermineDistanceUnits(tounits);
            var newdistance = distancenumber.ConvertTo(destunit);
            return newdistance.Value;
        }

        /// <summary>
        /// Convert a distance number from one unit to destination unit
        /// </summary>
        /// <param name="oriunit">Short hand unit of original distance</param>
        /// <param name="oridistance">original distance</param>
        /// <param name="tounit">Short hand destination units</param>
        /// <returns>Distance in destination Unit of measure</returns>
        public static double Convert(DistanceUnits oriunit, double oridistance, DistanceUnits tounit)
        {
            // For the same unit, the input is returned without building a DistanceNumber.
            if (oriunit == tounit)
                return oridistance;
            var dd = new DistanceNumber(oriunit, oridistance);
            var newdd = dd.ConvertTo(tounit);
            return newdd.Value;
        }

        /// <summary>
        /// Get Distance label from units
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        public static string UnitsToString(DistanceUnits units)
        {
            // These short labels differ from the long LABLE_* constants. "mi", "km" and "m" each
            // parse back to their own unit.
            switch (units)
            {
                case DistanceUnits.Miles:
                    return "mi";
                case DistanceUnits.Kilometres:
                    return "km";
                case DistanceUnits.Metres:
                    return "m";

            }
            // This is reached only for undefined enum values. It returns "Kilometres", not the
            // "km" that the switch returns for Kilometres.
            return LABLE_KM;
        }

        /// <summary>
        /// The UNit this value is defined in
        /// </summary>
        public DistanceUnits Unit { get; private set; }

        /// <summary>
        /// The value of this number.
        /// To convert units use the ConvertTo method
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// The labale of this distance value
        /// </summary>
        public string Lable { get; private set; }
        
        /// <summary>
        /// String represenation of Units and value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output depends on the current culture. For example 1.5 km prints as "1,5 km" in
            // some cultures.
            return Value.ToString() + " " + Lable;
        }

        #region Constructors

        /// <summary>
        /// JSON deserialization uses this constructor. Lable is always recomputed from the unit, so
        /// any label stored in JSON is ignored.
        /// </summary>
        [JsonConstructor]
        public DistanceNumber(DistanceUnits unit, double value)
        {
            Value = value;
            Unit = unit;
            Lable = UnitsToString(unit);
        }

        /// <summary>
        /// Construct a distance number from a distance in a particular measure.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        public DistanceNumber(string unit, double value)
        {
            Value = value;
            Unit = DetermineDistanceUnits(unit);
            Lable = UnitsToString(Unit);
        }

        /// <summary>
        /// Construct the distance number in kilometers 
        /// </summary>
        /// <param name="value"></param>
        public DistanceNumber(double value) : this(DistanceUnits.Kilometres, value) { }

        #endregion

        #region Arithmetic

        /// <summary>
        /// Add a value to the current <see cref="DistanceNumber"/>
        /// </summary>
        /// <param name="value">Value to add in current measure</param>
        /// <returns>New distance number object</returns>
        public DistanceNumber Add(double value)
        {
            // The value is taken to be in this number's unit, and no conversion is done.
            return new DistanceNumber(this.Unit, value + this.Value);
        }

        /// <summary>
        /// Add a distance number series to the current <see cref="DistanceNumber"/>
        /// The number will be converted to current <see cref="DistanceNumber"/>'s units
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public DistanceNumber Add(DistanceNumber number)
        {
            return this + number;
        }

        #endregion

        /// <summary>
        /// Convert this distance number to a new numbers units
        /// </summary>
        /// <param name="destunit">Destination distance number unit</param>
        /// <returns></returns>
        public DistanceNumber ConvertTo(DistanceUnits destunit)
        {
            // Converting to the same unit returns a copy with no arithmetic, which avoids rounding
            // from a rate and its reverse.
            if (this.Unit == destunit)
                return new DistanceNumber(Unit, Value);
            // For example, 5 mi to metres uses Miles→Metres: 5 × 1609.344 = 8046.72 m. Going from
            // 1000 m to miles uses the reverse, 1/1609.344, which gives ≈ 0.6214 mi.
            foreach (var conv in Ratios)
            {
                if (conv.Source == Unit && conv.Destination == destunit)
                {
                    return new DistanceNumber(destunit, conv.Rate * Value);
                }
                else if (conv.Source == destunit && conv.Destination == Unit)
                {
                    return new DistanceNumber(destunit, conv.ReverseRate * Value);
                }
            }
            // This is reached only for units missing from Ratios, such as undefined enum values.
            // The unit is returned unchanged.
            return new DistanceNumber(Unit, Value);
        }
        /// <summary>
        /// Convert this distance number to a new numbers units
        /// </summary>
        /// <param name="destunit">Destination distance number unit</param>
        /// <returns></returns>
        public DistanceNumber ConvertTo(string destunit)
        {
            return ConvertTo(DistanceNumber.DetermineDistanceUnits(destunit));
        }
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

        /// <summary>
        /// Throws OverflowException for NaN, infinity or out-of-range values.
        /// </summary>
        public decimal ToDecimal(IFormatProvider provider)
        {
            return System.Convert.ToDecimal(Value);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Value;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return System.Convert.ToInt16(Value);
        }

        /// <summary>
        /// The value is rounded, with halves going to even, so 2.5 km becomes 2. It throws on
        /// overflow.
        /// </summary>
        public int ToInt32(IFormatProvider provider)
        {
            return System.Convert.ToInt32(Value);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return System.Convert.ToInt64(Value);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return System.Convert.ToSingle(Value);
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
        /// Negative distances throw OverflowException here and in the other unsigned conversions.
        /// </summary>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return System.Convert.ToUInt16(Value);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return System.Convert.ToUInt32(Value);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return System.Convert.ToUInt64(Value);
        }

        #endregion
    }
}
