namespace Zenlanix.Standard.Units
{
    using System;

    /// <summary>
    /// Class providing a model for working with 
    /// area values and area units
    /// </summary>
    public struct AreaNumber : IConvertible
    {
        /// <summary>
        /// The result always takes the unit of the left operand, so a + b and b + a are equal in
        /// size but can differ in unit and label. For example 1 ha + 5000 m² gives 1.5 ha.
        /// </summary>
        public static AreaNumber operator +(AreaNumber a, AreaNumber b)
        {
            // When the units match, the right value is added as is, with no conversion or
            // rounding.
            if (a.Unit == b.Unit)
                return new AreaNumber(a.Unit, a.Value + b.Value);
            // ConvertTo returns the value unchanged when no rate links the two units, so this only
            // gives a correct sum for unit pairs listed in Rates.
            var rightvalue = b.ConvertTo(a.Unit);
            return new AreaNumber(a.Unit, a.Value + rightvalue.Value);
        }

        /// <summary>
        /// Like addition, the result keeps the left operand's unit. For example 1 km² - 50 ha gives
        /// 0.5 km².
        /// </summary>
        public static AreaNumber operator -(AreaNumber a, AreaNumber b)
        {
            if (a.Unit == b.Unit)
                return new AreaNumber(a.Unit, a.Value - b.Value);
            var rightvalue = b.ConvertTo(a.Unit);
            return new AreaNumber(a.Unit, a.Value - rightvalue.Value);
        }

        /// <summary>
        /// Determine the area units using short hand names.
        /// Due to inconsistency returns square meter when no units are defined or cannot be determined
        /// </summary>
        /// <param name="name">Area unit shorthand</param>
        /// <returns></returns>
        public static AreaUnits DetermineUnits(string name)
        {
            // Null, empty or whitespace input falls back to square metres, the same as
            // unrecognised text, so a missing unit cannot be told apart from an explicit "m²".
            if (string.IsNullOrWhiteSpace(name))
                return AreaUnits.SquareMeter;

            // All spaces are removed, not only those at the ends, so "sq.km" and "sq. km" both
            // match, and so do "Square Meter" and "SquareMeter".
            string chastr = name.Replace(" ", "").Trim();

            // Lists are checked in order and the first match wins. A name placed in two lists
            // resolves to whichever list comes first here.
            foreach (string item in SMNames)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return AreaUnits.SquareMeter;
            }

            foreach (string item in KMNames)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return AreaUnits.SquareKilometre;
            }

            foreach (string item in HANames)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return AreaUnits.Hectare;
            }

            foreach (string item in ACRENames)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return AreaUnits.Acre;
            }

            foreach (string item in MILENames)
            {
                if (string.Equals(item, chastr, StringComparison.OrdinalIgnoreCase))
                    return AreaUnits.SquareMile;
            }

            // Unrecognised text such as "sq ft" silently becomes square metres, so a caller cannot
            // detect bad input from the result.
            return AreaUnits.SquareMeter;
        }

        /// <summary>
        /// Determine the short hand name from the area units
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string UnitsToString(AreaUnits unit)
        {
            // These labels are the ones stored in Lable and printed by ToString. Each one is also
            // accepted by DetermineUnits, so a label parses back to its own unit.
            switch (unit)
            {
                case AreaUnits.SquareMeter:
                    return "m²";
                case AreaUnits.SquareKilometre:
                    return "km²";
                case AreaUnits.Hectare:
                    return "ha";
                case AreaUnits.Acre:
                    return "ac";
                case AreaUnits.SquareMile:
                    return "mile²";
                default:
                    return "m²";
            }
        }

        /// <summary>
        /// Unit of these area number values
        /// </summary>
        public AreaUnits Unit { get; private set; }

        /// <summary>
        /// The value of the area.
        /// To convert units use the ConvertTo method
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// The shorthand name of the area value
        /// </summary>
        public string Lable { get; private set; }

        public override string ToString()
        {
            // Value.ToString() uses the current culture, so the decimal separator changes between
            // cultures and the text may not parse back elsewhere.
            return Value.ToString() + " " + Lable;
        }

        #region Constructors

        /// <summary>
        /// Initialize a new Area with a value in particular Units
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        public AreaNumber(AreaUnits unit, double value)
        {
            // Lable is derived from the unit once, here. Every constructor must route through this
            // one so that Lable and Unit stay consistent.
            this.Value = value;
            this.Unit = unit;
            this.Lable = UnitsToString(unit);
        }

        /// <summary>
        /// Initialize a new Area with a value in particular Units based on the shorthand name
        /// </summary>
        /// <param name="name">The short hand name of the unit</param>
        /// <param name="value">The unconverted value</param>
        public AreaNumber(string name, double value) : this(DetermineUnits(name), value) { }

        /// <summary>
        /// Create a new AreaNumber using square meter units
        /// </summary>
        /// <param name="value"></param>
        public AreaNumber(double value) : this(AreaUnits.SquareMeter, value) { }

        #endregion

        #region Conversion

        /// <summary>
        /// Convert this area number to a new numbers units
        /// </summary>
        /// <param name="destunit">Destination area number unit</param>
        /// <returns></returns>
        public AreaNumber ConvertTo(AreaUnits destunit)
        {
            // Converting to the same unit returns a copy, so no rate lookup is done and no
            // rounding is introduced.
            if (destunit == Unit)
                return new AreaNumber(this.Unit, this.Value);
            // Each pair is stored only once, and the reverse direction uses ReverseRate. For
            // example, 3 ha to acres uses Hectare→Acre: 3 × 2.4710538 ≈ 7.413 ac.
            foreach (var conv in Rates)
            {
                if (conv.Source == Unit && conv.Destination == destunit)
                {
                    return new AreaNumber(destunit, conv.Rate * Value);
                }
                else if (conv.Source == destunit && conv.Destination == Unit)
                {
                    // This is the reverse lookup. For example, 640 ac to square miles uses
                    // SquareMile→Acre reversed: 640 × (1/640) = 1 mile².
                    return new AreaNumber(destunit, conv.ReverseRate * Value);
                }
            }
            // When no rate exists, the original unit and value are returned instead of destunit.
            // Callers must check Unit on the result.
            return new AreaNumber(Unit, Value);
        }

        /// <summary>
        /// Convert this area number to a new numbers units
        /// </summary>
        /// <param name="destunit">Destination area number unit</param>
        /// <returns></returns>
        public AreaNumber ConvertTo(string destunit)
        {
            // Unrecognised destination text resolves to square metres, so the conversion goes to
            // m² rather than failing.
            return ConvertTo(DetermineUnits(destunit));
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

        /// <summary>
        /// Convert.ToDecimal throws OverflowException for values outside the decimal range, and
        /// also for NaN or infinity.
        /// </summary>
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
            // The value is rounded to the nearest integer, with halves going to even, and it
            // throws OverflowException when it is out of range.
            return Convert.ToInt16(Value);
        }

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
        /// Negative areas throw OverflowException here and in the other unsigned conversions.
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

        /// <summary>
        /// Plain "m" and "km" are read as square units, because this parser only deals with area.
        /// </summary>
        private static readonly string[] SMNames = new[]
        {
            "m²", "m2", "m", "meter", "meters", "metre", "metres",
            "SquareMeter", "SquareMetre", "SquareMeters", "SquareMetres"
        };

        private static readonly string[] KMNames = new[]
        {
            "km²", "km2", "km", "kilometer", "kilometers", "kilometre",
            "kilometres", "Squarekilometer", "Squarekilometre", "Squarekilometers", "Squarekilometres", "sq.km"
        };

        private static readonly string[] HANames = new[]
        {
            "ha", "hectare", "hectares"
        };

        private static readonly string[] ACRENames = new[]
        {
            "ac", "acre", "acres"
        };

        private static readonly string[] MILENames = new[]
        {
            "mile²", "mile2", "miles2", "miles²", "mile", "miles",
            "SquareMile", "SquareMiles", "sq.mi"
        };

        /// <summary>
        /// The unit convert rates for this AreaNumber, it doesn't use an external class
        /// so this file can remain standalone
        /// </summary>
        private static readonly UnitConvertRate<AreaUnits>[] Rates = new[]
        {
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareKilometre, AreaUnits.SquareMeter, 1000000d),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareKilometre, AreaUnits.Hectare, 100d),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareKilometre, AreaUnits.Acre, 247.1053815),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareMile, AreaUnits.SquareKilometre, 2.5899881),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareMile, AreaUnits.SquareMeter, 2589988.110336),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareMile, AreaUnits.Acre, 640d),
            new UnitConvertRate<AreaUnits>(AreaUnits.SquareMile, AreaUnits.Hectare, 258.998811),
            new UnitConvertRate<AreaUnits>(AreaUnits.Hectare, AreaUnits.SquareMeter, 10000d),
            new UnitConvertRate<AreaUnits>(AreaUnits.Hectare, AreaUnits.Acre, 2.4710538),
            new UnitConvertRate<AreaUnits>(AreaUnits.Acre, AreaUnits.SquareMeter, 4046.8564224)            
        };
    }
}
