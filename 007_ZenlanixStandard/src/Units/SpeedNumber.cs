namespace Zenlanix.Standard.Units
{
    using System;

    /// <summary>
    /// Describe a speed number, speed as defined by a number and SpeedUnit.
    /// </summary>
    public struct SpeedNumber : IConvertible
    {
        /// <summary>
        /// Bare distance names such as "km" and "kilometre" are read as speeds per hour. Only
        /// "meter", "meters", "metre" and "metres" map to m/s.
        /// </summary>
        private static readonly string[] KPH_Names = new[]
        {
            "kph", "km/h", "km·h−1", "kmph", "km", "kilometre", "kilometres", "kilometer", "kilometers",
            "kilometre/h"
        };

        private static readonly string[] MPS_Names = new[]
        {
            "m/s", "m.s", "metre/s", "metres/s", "meter/s", "meters/s", "meter", "meters", "metre", "metres"
        };

        /// <summary>
        /// "mi" and "mile" are read as miles per hour.
        /// </summary>
        private static readonly string[] MPH_Names = new[]
        {
            "mph", "mi/h", "mile/h", "miles/h", "mi", "mile", "miles", "mi.h"
        };

        /// <summary>
        /// Determine the default units for a speed number object from a string
        /// </summary>
        /// <param name="name">The short hand name for the speed unit</param>
        /// <returns>
        /// the speed units determined, when unit cannot be determined, will use Km/h
        /// </returns>
        public static SpeedUnits DetermineSpeedUnit(string name)
        {
            // Null, empty or whitespace input defaults to km/h.
            if (string.IsNullOrWhiteSpace(name))
                return SpeedUnits.KPH;
            // Inner spaces are kept, so "km / h" matches no entry and falls back to km/h.
            string chastr = name.Trim();

            // The lists are checked in order and the first match wins, so a name added to more
            // than one list resolves to the earliest list here.
            foreach (string item in KPH_Names)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return SpeedUnits.KPH;
            }

            foreach (string item in MPS_Names)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return SpeedUnits.MetersPerSecond;
            }

            foreach (string item in MPH_Names)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return SpeedUnits.MPH;
            }

            // Unrecognised text such as "knots" silently becomes km/h.
            return SpeedUnits.KPH;
        }

        /// <summary>
        /// Get the default shorthand name for speed units
        /// </summary>
        /// <param name="unit">
        /// Unit shorthand name, when unit not defined will return the unit text/enum value
        /// </param>
        /// <returns></returns>
        private static string UnitToString(SpeedUnits unit)
        {
            // The labels "kph", "mph" and "m/s" each parse back to their own unit.
            switch (unit)
            {
                case SpeedUnits.KPH:
                    return "kph";
                case SpeedUnits.MPH:
                    return "mph";
                case SpeedUnits.MetersPerSecond:
                    return "m/s";
            }
            // An undefined enum value is shown as its enum text or number, not as a unit label.
            return unit.ToString();
        }

        /// <summary>
        /// The <see cref="SpeedUnits"/> to determine speed value
        /// </summary>
        public SpeedUnits Unit { get; private set; }

        /// <summary>
        /// The labale shorthand for speed type
        /// </summary>
        public string Lable { get; private set; }

        /// <summary>
        /// The value of of the speed number.
        /// To convert units use the ConvertTo method 
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// Initialize a <see cref="SpeedNumber"/> with using a <see cref="SpeedUnits"/>
        /// </summary>
        /// <param name="unit">The unit of speed</param>
        /// <param name="value">The speed value in the <see cref="SpeedUnits"/></param>
        public SpeedNumber(SpeedUnits unit, double value)
        {
            Unit = unit;
            this.Value = value;
            Lable = UnitToString(unit);
        }

        /// <summary>
        /// Initialize a <see cref="SpeedNumber"/> with a unit string and be converted to <see cref="SpeedUnits"/>
        /// </summary>
        /// <param name="unit">The string reprenentation of <see cref="SpeedUnits"/> </param>
        /// <param name="value">The speed value in the specificed unit</param>
        public SpeedNumber(string unit, double value)
        {
            Unit = DetermineSpeedUnit(unit);
            this.Value = value;
            Lable = UnitToString(Unit);
        }

        /// <summary>
        /// Initilize a <see cref="SpeedNumber"/> in Kilometers/Hour
        /// </summary>
        /// <param name="value">The speed value in Kilometers per hour</param>
        public SpeedNumber(double value) : this(SpeedUnits.KPH, value) { }

        public override string ToString()
        {
            // The result is formatted with the current culture.
            return Value + " " + Lable;
        }

        /// <summary>
        /// Add a value to the current <see cref="SpeedNumber"/>
        /// </summary>
        /// <param name="value">Speed value to add </param>
        /// <returns>A new <see cref="SpeedNumber"/> having summed value</returns>
        public SpeedNumber Add(double value)
        {
            // The added value is taken to be in this number's unit.
            return new SpeedNumber(Unit, Value + value);
        }

        /// <summary>
        /// Convert this speed number into a new <see cref="SpeedNumber"/> defined by destunit
        /// </summary>
        /// <param name="destunit">Destination speed units</param>
        /// <returns>New <see cref="SpeedNumber"/> converted to <see cref="SpeedUnits"/></returns>
        public SpeedNumber ConvertTo(SpeedUnits destunit)
        {
            if (this.Unit == destunit)
                return new SpeedNumber(Unit, Value);

            // Each unit pair is hard-coded here instead of using UnitConvertRate. 3.6 is the km/h
            // in one m/s, and 1.609344 is the km in one mile.
            switch (Unit)
            {
                case SpeedUnits.KPH:

                    switch (destunit)
                    {
                        case SpeedUnits.MPH:
                            // For example, 100 kph / 1.609344 ≈ 62.137 mph.
                            return (new SpeedNumber(destunit, Value / 1.609344));
                        case SpeedUnits.MetersPerSecond:
                            return (new SpeedNumber(destunit, Value / 3.6));
                    }
                    break;

                case SpeedUnits.MPH:
                    switch (destunit)
                    {
                        case SpeedUnits.KPH:
                            return (new SpeedNumber(destunit, Value * (1.609344)));
                        case SpeedUnits.MetersPerSecond:
                            // The value goes through km/h first. For example, 60 mph × 1.609344 /
                            // 3.6 ≈ 26.822 m/s.
                            return (new SpeedNumber(destunit, Value * 1.609344 / 3.6));

                    }
                    break;
                case SpeedUnits.MetersPerSecond:
                    switch (destunit)
                    {
                        case SpeedUnits.KPH:
                            return (new SpeedNumber(destunit, Value * 3.6));
                        case SpeedUnits.MPH:
                            // For example, 10 m/s × 3.6 / 1.609344 ≈ 22.369 mph.
                            return (new SpeedNumber(destunit, Value * 3.6 / 1.609344));
                    }
                    break;
            }
            // This is reached only for units with no case above. It returns the original unit, so
            // callers must check Unit.
            return new SpeedNumber(Unit, Value);
        }

        /// <summary>
        /// Convert this speed number into a new <see cref="SpeedNumber"/> defined by destunit
        /// </summary>
        /// <param name="destunit">Destination speed units short hand string</param>
        /// <returns>New <see cref="SpeedNumber"/> converted to <see cref="SpeedUnits"/></returns>
        public SpeedNumber ConvertTo(string destunit)
        {
            // Unrecognised destination text resolves to km/h.
            return ConvertTo(DetermineSpeedUnit(destunit));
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
        /// The value is rounded, with halves going to even. It throws OverflowException when out of
        /// range.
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
        /// Negative speeds throw OverflowException here and in the other unsigned conversions.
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
