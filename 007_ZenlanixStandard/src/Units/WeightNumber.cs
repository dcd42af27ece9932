/*
 * Holds a weight as a double with a unit and converts between kilograms, tonnes, pounds and short
 * tons using a fixed table of rates. DetermineUnits maps unit names given as text to a unit and
 * falls back to kilograms. Each instance stores the short label for its unit. Addition and
 * subtraction first convert the right-hand value into the left-hand unit, so the result carries
 * the left operand's unit.
 */
using System;

namespace Zenlanix.Standard.Units
{
	public struct WeightNumber
	{
		private static readonly string[] KGNames = { "kg", "kgs", "kg.", "kilogram", "kilograms", "kilogramme", "kilogrammes" };
		private static readonly string[] TONNENames = { "t", "t.", "tonne", "tonnes" };
		private static readonly string[] POUNDNames = { "lb", "lb.", "pound", "pounds" };
		private static readonly string[] TONNames = { "ton", "tons" };
		public static WeightUnits DetermineUnits(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return WeightUnits.Kilogram;
			}
			// Spaces are removed and matching ignores case, so "Kilo Grams" matches "kilograms"
			// and "T." means tonne. "ton" and "tons" mean short ton, and unknown text gives
			// kilograms.
			string v = name.Replace(" ", "").Trim();

			foreach (string str in KGNames)
			{
				if (string.Equals(str, v, StringComparison.OrdinalIgnoreCase))
				{
					return WeightUnits.Kilogram;
				}
			}
			foreach (string str in TONNENames)
			{
				if (string.Equals(str, v, StringComparison.OrdinalIgnoreCase))
				{
					return WeightUnits.Tonne;
				}
			}
			foreach (string str in POUNDNames)
			{
				if (string.Equals(str, v, StringComparison.OrdinalIgnoreCase))
				{
					return WeightUnits.Pound;
				}
			}
			foreach (string str in TONNames)
			{
				if (string.Equals(str, v, StringComparison.OrdinalIgnoreCase))
				{
					return WeightUnits.ShortTon;
				}
			}
			return WeightUnits.Kilogram;
		}

		/// <summary>
		/// Each entry serves both directions: ConvertTo uses Rate from Source to Destination and
		/// ReverseRate the other way. Pound to kilogram therefore uses the Kilogram-to-Pound entry.
		/// </summary>
		static readonly UnitConvertRate<WeightUnits>[] Rates = new UnitConvertRate<WeightUnits>[]
		{
			new UnitConvertRate<WeightUnits>(WeightUnits.Tonne , WeightUnits.Kilogram , 1000.0 ),
			new UnitConvertRate<WeightUnits>(WeightUnits.Tonne , WeightUnits.ShortTon , 1.1023113 ),
			new UnitConvertRate<WeightUnits>(WeightUnits.Tonne , WeightUnits.Pound , 2204.6226218 ),
			new UnitConvertRate<WeightUnits>(WeightUnits.Kilogram , WeightUnits.Pound , 2.2046226 ),
			new UnitConvertRate<WeightUnits>(WeightUnits.ShortTon , WeightUnits.Pound , 2000.0),
			new UnitConvertRate<WeightUnits>(WeightUnits.ShortTon , WeightUnits.Kilogram , 907.18474),
		};

		/// <summary>
		/// For 1 kg + 1 t, the tonne value is converted with the 1000.0 rate, so the result is 1001
		/// kg.
		/// </summary>
		public static WeightNumber operator +(WeightNumber a, WeightNumber b)
		{
			if (a.Unit == b.Unit)
			{
				return new WeightNumber(a.Unit , a.Value + b.Value);
			}
			var b1 = b.ConvertTo(a.Unit);
			return new WeightNumber(a.Unit , a.Value + b1.Value);
		}

		public static WeightNumber operator -(WeightNumber a, WeightNumber b)
		{
			if (a.Unit == b.Unit)
			{
				return new WeightNumber(a.Unit , a.Value - b.Value);
			}
			var b1 = b.ConvertTo(a.Unit);
			return new WeightNumber(a.Unit , a.Value - b1.Value);
		}

		public static string UnitToString(WeightUnits unit)
		{
			switch (unit)
			{
				case WeightUnits.Kilogram: return "kg";
				case WeightUnits.Tonne: return "t";
				case WeightUnits.Pound: return "lb";
				case WeightUnits.ShortTon: return "ton";
			}
			return "kg";
		}

		public WeightUnits Unit { get; private set; }
		public double Value { get; private set; }
		public string Lable { get; private set; }

		public override string ToString() 
		{
			return Value + " " + Lable;
		}

		public WeightNumber(double value)
			:this(WeightUnits.Kilogram , value)
		{

		}
		public WeightNumber(WeightUnits unit , double value)
		{
			Unit = unit;
			Value = value;
			Lable = UnitToString(unit);
		}
		public WeightNumber(string name , double value)
			:this(DetermineUnits(name) , value)
		{
		}

		/// <summary>
		/// Scans Rates for a direct or reversed pair; 2 t to kg gives 2 × 1000.0 = 2000 kg. When no
		/// entry matches, the value comes back unchanged in its own unit rather than in destunit.
		/// </summary>
		public WeightNumber ConvertTo(WeightUnits destunit)
		{
			if (destunit == Unit)
			{
				return new WeightNumber(Unit, Value);
			}
			foreach (var rate in Rates)
			{
				if (rate.Source == Unit && rate.Destination == destunit)
				{
					return new WeightNumber(destunit , rate.Rate * Value);
				}
				else if (rate.Source == destunit && rate.Destination == Unit)
				{
					return new WeightNumber(destunit, rate.ReverseRate * Value);
				}
			}
			return new WeightNumber(Unit, Value);
		}

		public WeightNumber ConvertTo(string destunit)
		{
			return ConvertTo(DetermineUnits(destunit));
		}
	}
}
