/*
 * Geocoded address record that travels as one text line. ToString writes 13 fields separated by
 * 'ª' and LoadText reads them back by position, so both methods must keep the same field order,
 * with Source last.
 */
using System;
using System.Text;
using Zenlanix.Standard;

namespace Zenlanix.Fleet.Services
{
	public class GeoAddress : TextableDTO
	{
		const char SPLITCHAR = 'ª';
		
		public string Source { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Address { get; set; }
		public string LongLabel { get; set; }
		public string ShortLabel { get; set; }
		public string City { get; set; }
		public string Region { get; set; }
		public string RegionCode { get; set; }
		public string Postal { get; set; }
		public string CountryCode { get; set; }
		public string CountryName { get; set; }
		public string PlaceName { get; set; }

		public override void LoadText(string txt)
		{
			// Fewer than 13 fields throws IndexOutOfRangeException. A field value that itself
			// contains 'ª' would shift every later field.
			string[] values = txt.Split(SPLITCHAR);
			Latitude = ParseDouble(values[0]);
			Longitude = ParseDouble(values[1]);
			Address = values[2];
			LongLabel = values[3];
			ShortLabel = values[4];
			City = values[5];
			Region = values[6];
			RegionCode = values[7];
			Postal = values[8];
			CountryCode = values[9];
			CountryName = values[10];
			PlaceName = values[11];
			Source = values[12];
		}

		/// <summary>
		/// The first field gets no separator in front of it, so the output holds exactly 12
		/// separators.
		/// </summary>
		public override void ToString(StringBuilder sb)
		{
			Append(sb, Latitude);
			Append(sb, SPLITCHAR, Longitude);
			Append(sb, SPLITCHAR, Address);
			Append(sb, SPLITCHAR, LongLabel);
			Append(sb, SPLITCHAR, ShortLabel);
			Append(sb, SPLITCHAR, City);
			Append(sb, SPLITCHAR, Region);
			Append(sb, SPLITCHAR, RegionCode);
			Append(sb, SPLITCHAR, Postal);
			Append(sb, SPLITCHAR, CountryCode);
			Append(sb, SPLITCHAR, CountryName);
			Append(sb, SPLITCHAR, PlaceName);
			Append(sb, SPLITCHAR, Source);
		}

	}
}
