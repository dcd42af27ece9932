namespace Zenlanix.Standard.Units
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Holds a volume in litres, US gallons or imperial (English) gallons. Adding and subtracting
    /// convert the right operand to the left operand's unit.
    /// </summary>
    public struct VolumnNumber : IConvertible
    {
        /// <summary>
        /// These constants give litres per gallon. GAL_EN_TO_US is the number of US gallons in one
        /// imperial gallon, about 4.5460919 / 3.7854118.
        /// </summary>
        private const double GAL_US_TO_LITRE = 3.7854118;
        private const double GAL_EN_TO_LITRE = 4.5460919;
        private const double GAL_EN_TO_US = 1.2009504;

        /// <summary>
        /// The unit convert rates for this VolumnNumber, it doesn't use an external class
        /// so this file can remain standalone
        /// </summary>
        private static readonly UnitConvertRate<VolumnUnits>[] Rates = new[]
        {
            new UnitConvertRate<VolumnUnits>(VolumnUnits.GallonEnglish, VolumnUnits.Litre, GAL_EN_TO_LITRE),
            new UnitConvertRate<VolumnUnits>(VolumnUnits.GallonEnglish, VolumnUnits.GallonUS, GAL_EN_TO_US),
            new UnitConvertRate<VolumnUnits>(VolumnUnits.GallonUS, VolumnUnits.Litre, GAL_US_TO_LITRE)
        };

        private static readonly string[] LitreNames = new[]
        {
            "l", "liter", "liters", "litre", "litres"
        };

        /// <summary>
        /// The single letter "g" is read as gallons, not grams.
        /// </summary>
        private static readonly string[] GallonNames = new[]
        {
            "ga", "gal", "gallon", "gallons", "g"
        };
        /// <summary>
        /// Determine the volume units for a short start string
        /// </summary>
        /// <param name="name">shorthand name of unit</param>
        /// <param name="isusunit">True when unit is US gallon, false otherwise</param>
        /// <returns></returns>
        public static VolumnUnits DetermineUnits(string name, bool isusunit)
        {
            // Null, empty or whitespace input defaults to litres.
            if (string.IsNullOrWhiteSpace(name))
                return VolumnUnits.Litre;

            // Inner spaces are kept, so "us gal" matches no entry and falls back to litres.
            string nunit = name.Trim();
            foreach (var item in LitreNames)
            {
                if (string.Equals(item, nunit, StringComparison.OrdinalIgnoreCase))
                    return VolumnUnits.Litre;
            }

            foreach (string item in GallonNames)
            {
                if (string.Equals(item, nunit, StringComparison.OrdinalIgnoreCase))
                {
                    return !isusunit ? VolumnUnits.GallonEnglish : VolumnUnits.GallonUS;
                }
            }

            // Unrecognised text such as "ml" silently becomes litres.
            return VolumnUnits.Litre;
        }

        /// <summary>
        /// Add two volume numbers and return a new VolumnNumber with units of the left series
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static VolumnNumber operator +(VolumnNumber a, VolumnNumber b)
        {
            // The result keeps the left operand's unit. For example, 1 imperial gallon + 1 US
            // gallon ≈ 1 + 0.8327 = 1.8327 imperial gallons.
            if (a.Unit == b.Unit)
                return new VolumnNumber(a.Unit, a.Value + b.Value);
            var rightvalue = b.ConvertTo(a.Unit);
            return new VolumnNumber(a.Unit, a.Value + rightvalue.Value);
        }

        /// <summary>
        /// Subtract two volume numbers and return a new volumenuber with units of the left volume
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static VolumnNumber operator -(VolumnNumber a, VolumnNumber b)
        {
            // For example, 10 L - 1 US gal ≈ 10 - 3.785 = 6.215 L.
            if (a.Unit == b.Unit)
                return new VolumnNumber(a.Unit, a.Value - b.Value);
            var rightvalue = b.ConvertTo(a.Unit);
            return new VolumnNumber(a.Unit, a.Value - rightvalue.Value);
        }

        /// <summary>
        /// Convert a volume number in one unit to the string representation
        /// </summary>
        /// <param name="units">Unit defining conversion</param>
        /// <returns>Converted string representation</returns>
        public static string UnitsToString(VolumnUnits units)
        {
            switch (units)
            {
                case VolumnUnits.Litre:
                    return "litre";
                case VolumnUnits.GallonUS:
                    // Both gallon kinds share the label "gal", so ToString cannot tell them apart.
                    // Parsing "gal" back always gives US gallons through the string constructor.
                    return "gal";
                case VolumnUnits.GallonEnglish:
                    return "gal";
                default:
                    return "litre";
            }
        }

        /// <summary>
        /// The Unit for this value
        /// </summary>
        public VolumnUnits Unit { get; private set; }

        /// <summary>
        /// The value of this number.
        /// To convert units use the ConvertTo method 
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// The shorthand units of this volume number
        /// </summary>
        public string Lable { get; private set; }

        /// <summary>
        /// The shorthand name of the current unit
        /// </summary>
        public string UnitName
        {
            // This holds the same text as Lable but is recomputed on every read.
            get
            {
                return UnitsToString(Unit);
            }
        }

        /// <summary>
        /// Return object string of unit and value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output depends on the current culture.
            return Value + " " + Lable;
        }
        #region Constructors

        /// <summary>
        /// Construct the volume nubmer in a particular unit
        /// </summary>
        /// <param name="unit">the <see cref="VolumnUnits"/> for type of volume number</param>
        /// <param name="value">the volume in these units litres</param>
        [JsonConstructor]
        public VolumnNumber(VolumnUnits unit, double value)
        {
            // Used for JSON deserialization. This is the only constructor that can create imperial
            // gallons, apart from ConvertTo and the operators.
            Unit = unit;
            Value = value;
            Lable = UnitsToString(unit);
        }

        /// <summary>
        /// Construct the volume number from a shorthand unit, gallons are taken as US gallons
        /// </summary>
        /// <param name="unit">THe desination unitm may be litre (for metric) and gal (US Gallon)</param>
        /// <param name="value">The volume in shorthand units </param>
        public VolumnNumber(string unit, double value)
        {
            // Gallon text always becomes US gallons here. An imperial gallon needs the enum
            // constructor.
            Unit = VolumnNumber.DetermineUnits(unit, true); //Default to US
            Value = value;
            Lable = UnitsToString(Unit);
        }

        /// <summary>
        /// Construct the volume number with a default units of metric litres
        /// </summary>
        /// <param name="value">The volume in litres</param>
        public VolumnNumber(double value) : this(VolumnUnits.Litre, value) { }

        #endregion

        #region Arithmetic

        /// <summary>
        /// Add a value to the current <see cref="VolumnNumber"/>
        /// </summary>
        /// <param name="value">Value to add in current measure</param>
        /// <returns>New Volumne number object</returns>
        public VolumnNumber Add(double value)
        {
            // The added value is taken to be in this number's unit.
            return new VolumnNumber(this.Unit, value + this.Value);
        }

        /// <summary>
        /// Add a <see cref="VolumnNumber"/> series to the current <see cref="VolumnNumber"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public VolumnNumber Add(VolumnNumber value)
        {
            return this + value;
        }

        #endregion

        /// <summary>
        /// Convert this number to a new unit
        /// </summary>
        /// <param name="destunit">New destination unit to use</param>
        /// <returns>Number converted to new desination unit</returns>
        public VolumnNumber ConvertTo(VolumnUnits destunit)
        {
            // Converting to the same unit returns a copy with no arithmetic.
            if (this.Unit == destunit)
                return new VolumnNumber(Unit, Value);
            // For example, from 10 L to US gallons the reverse of GallonUS→Litre is used: 10 /
            // 3.7854118 ≈ 2.642 gal.
            foreach (var conv in Rates)
            {
                if (conv.Source == Unit && conv.Destination == destunit)
                {
                    return new VolumnNumber(destunit, conv.Rate * Value);
                }
                else if (conv.Source == destunit && conv.Destination == Unit)
                {
                    return new VolumnNumber(destunit, conv.ReverseRate * Value);
                }
            }
            // Reached only for undefined enum values. The original unit is returned unchanged.
            return new VolumnNumber(Unit, Value);
        }

        /// <summary>
        /// Convert this number to a new unit
        /// </summary>
        /// <param name="destunit">New destination unit to use</param>
        /// <returns>Number converted to new desination unit</returns>
        public VolumnNumber ConvertTo(string destunit)
        {
            // Gallon text converts to US gallons, never to imperial.
            return ConvertTo(DetermineUnits(destunit, true));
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
        /// Negative volumes throw OverflowException here and in the other unsigned conversions.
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
