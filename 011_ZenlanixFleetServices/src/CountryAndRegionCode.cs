/*
 * Holds fixed lookup tables for the UI: a few regions, language codes paired with display names,
 * and international dialling codes paired with country labels. FormatPhoneNumber builds on the
 * dialling-code table. It copies the table, sorts the copy by numeric code from highest to lowest,
 * and wraps the first code that prefixes a digit string as "(+code)". The tables are static
 * readonly arrays. Their references cannot be reassigned, but their elements are not protected
 * from writes, so any caller that changes an entry changes it for every later lookup and format
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Zenlanix.Fleet.Services
{
	/// <summary>
	/// Static holder with no instance state. All members are initialised once, when the type is
	/// first used.
	/// </summary>
	public static class CountryAndRegionCode
	{
		/// <summary>
		/// Each entry is built with the RegionInfo constructor from a two-letter region name. That
		/// constructor throws ArgumentException for a name it does not know, so a bad entry here
		/// would make the type initializer fail on first use of any member of this class.
		/// </summary>
		public static readonly RegionInfo[]
			CountryAndRegions =
			{
				new RegionInfo("US"),
				new RegionInfo("CA"),
				new RegionInfo("BZ"),
				new RegionInfo("AU"),
				new RegionInfo("FR"),
				new RegionInfo("GB")
			};


		/// <summary>
		/// Pairs of culture-style language tags (key) and the label shown for them (value). Keys
		/// mix lower-case and mixed-case forms, so a caller comparing against these keys has to
		/// decide its own case rules. The dialling-code table that follows is an array, not a
		/// dictionary, so keys may repeat: 1 is listed for both United States and Canada, and 7 for
		/// both Kazakhstan and Russia.
		/// </summary>
		public static readonly KeyValuePair<string, string>[]
			SupportedLanguages =
			{
				new KeyValuePair<string, string>("en", "English"),
				new KeyValuePair<string, string>("en-us", "English (United States)"),
				new KeyValuePair<string, string>("en-ca", "English (Canada)"),
				new KeyValuePair<string, string>("en-au", "English (Australia)"),
				new KeyValuePair<string, string>("en-Components", "English (Components)"),
				new KeyValuePair<string, string>("fr", "français"),
				new KeyValuePair<string, string>("fr-fr", "français (France)"),
				new KeyValuePair<string, string>("fr-ca", "français (Canada)"),
				new KeyValuePair<string, string>("es", "España")
			};

		/// <summary>
		/// Available phone country options. See:
		/// http://en.wikipedia.org/wiki/List_of_country_calling_codes
		/// </summary>

		public static readonly KeyValuePair<int, string>[]
			InternationalPhoneAreaCode =
		{
			new KeyValuePair<int, string>(1, "United States (+1)"),
			new KeyValuePair<int, string>(93, "Afghanistan (+93)"),
			new KeyValuePair<int, string>(355, "Albania (+355)"),
			new KeyValuePair<int, string>(213, "Algeria (+213)"),
			new KeyValuePair<int, string>(1684, "American Samoa (+1684)"),
			new KeyValuePair<int, string>(376, "Andorra (+376)"),
			new KeyValuePair<int, string>(244, "Angola (+244)"),
			new KeyValuePair<int, string>(1264, "Anguilla (+1264)"),
			new KeyValuePair<int, string>(672, "Antarctica (+672)"),
			new KeyValuePair<int, string>(1268, "Antigua and Barbuda (+1268)"),
			new KeyValuePair<int, string>(54, "Argentina (+54)"),
			new KeyValuePair<int, string>(374, "Armenia (+374)"),
			new KeyValuePair<int, string>(297, "Aruba (+297)"),
			new KeyValuePair<int, string>(247, "Ascension Island (+247)"),
			new KeyValuePair<int, string>(61, "Australia (+61)"),
			new KeyValuePair<int, string>(43, "Austria (+43)"),
			new KeyValuePair<int, string>(994, "Azerbaijan (+994)"),
			new KeyValuePair<int, string>(1242, "Bahamas, The (+1242)"),
			new KeyValuePair<int, string>(973, "Bahrain (+973)"),
			new KeyValuePair<int, string>(880, "Bangladesh (+880)"),
			new KeyValuePair<int, string>(1246, "Barbados (+1246)"),
			new KeyValuePair<int, string>(375, "Belarus (+375)"),
			new KeyValuePair<int, string>(32, "Belgium (+32)"),
			new KeyValuePair<int, string>(501, "Belize (+501)"),
			new KeyValuePair<int, string>(229, "Benin (+229)"),
			new KeyValuePair<int, string>(1441, "Bermuda (+1441)"),
			new KeyValuePair<int, string>(975, "Bhutan (+975)"),
			new KeyValuePair<int, string>(591, "Bolivia (+591)"),
			new KeyValuePair<int, string>(387, "Bosnia and Herzegovina (+387)"),
			new KeyValuePair<int, string>(267, "Botswana (+267)"),
			new KeyValuePair<int, string>(55, "Brazil (+55)"),
			new KeyValuePair<int, string>(673, "Brunei (+673)"),
			new KeyValuePair<int, string>(359, "Bulgaria (+359)"),
			new KeyValuePair<int, string>(226, "Burkina Faso (+226)"),
			new KeyValuePair<int, string>(257, "Burundi (+257)"),
			new KeyValuePair<int, string>(855, "Cambodia (+855)"),
			new KeyValuePair<int, string>(237, "Cameroon (+237)"),
			new KeyValuePair<int, string>(1, "Canada (+1)"),
			new KeyValuePair<int, string>(238, "Cape Verde (+238)"),
			new KeyValuePair<int, string>(1345, "Cayman Islands (+1345)"),
			new KeyValuePair<int, string>(236, "Central African Republic (+236)"),
			new KeyValuePair<int, string>(235, "Chad (+235)"),
			new KeyValuePair<int, string>(56, "Chile (+56)"),
			new KeyValuePair<int, string>(86, "China (+86)"),
			new KeyValuePair<int, string>(57, "Colombia (+57)"),
			new KeyValuePair<int, string>(269, "Comoros (+269)"),
			new KeyValuePair<int, string>(242, "Congo (+242)"),
			new KeyValuePair<int, string>(243, "Congo (DRC) (+243)"),
			new KeyValuePair<int, string>(682, "Cook Islands (+682)"),
			new KeyValuePair<int, string>(506, "Costa Rica (+506)"),
			new KeyValuePair<int, string>(225, "Côte d’Ivoire (+225)"),
			new KeyValuePair<int, string>(385, "Croatia (+385)"),
			new KeyValuePair<int, string>(53, "Cuba (+53)"),
			new KeyValuePair<int, string>(357, "Cyprus (+357)"),
			new KeyValuePair<int, string>(420, "Czech Republic (+420)"),
			new KeyValuePair<int, string>(45, "Denmark (+45)"),
			new KeyValuePair<int, string>(246, "Diego Garcia (+246)"),
			new KeyValuePair<int, string>(253, "Djibouti (+253)"),
			new KeyValuePair<int, string>(1767, "Dominica (+1767)"),
			new KeyValuePair<int, string>(1829, "Dominican Republic (+1829)"),
			new KeyValuePair<int, string>(1849, "Dominican Republic (+1849)"),
			new KeyValuePair<int, string>(1809, "Dominican Republic (+1809)"),
			new KeyValuePair<int, string>(593, "Ecuador (+593)"),
			new KeyValuePair<int, string>(20, "Egypt (+20)"),
			new KeyValuePair<int, string>(503, "El Salvador (+503)"),
			new KeyValuePair<int, string>(240, "Equatorial Guinea (+240)"),
			new KeyValuePair<int, string>(291, "Eritrea (+291)"),
			new KeyValuePair<int, string>(372, "Estonia (+372)"),
			new KeyValuePair<int, string>(251, "Ethiopia (+251)"),
			new KeyValuePair<int, string>(500, "Falkland Islands (Islas Malvinas) (+500)"),
			new KeyValuePair<int, string>(298, "Faroe Islands (+298)"),
			new KeyValuePair<int, string>(679, "Fiji Islands (+679)"),
			new KeyValuePair<int, string>(358, "Finland (+358)"),
			new KeyValuePair<int, string>(33, "France (+33)"),
			new KeyValuePair<int, string>(594, "French Guiana (+594)"),
			new KeyValuePair<int, string>(689, "French Polynesia (+689)"),
			new KeyValuePair<int, string>(241, "Gabon (+241)"),
			new KeyValuePair<int, string>(220, "Gambia, The (+220)"),
			new KeyValuePair<int, string>(995, "Georgia (+995)"),
			new KeyValuePair<int, string>(49, "Germany (+49)"),
			new KeyValuePair<int, string>(233, "Ghana (+233)"),
			new KeyValuePair<int, string>(350, "Gibraltar (+350)"),
			new KeyValuePair<int, string>(30, "Greece (+30)"),
			new KeyValuePair<int, string>(299, "Greenland (+299)"),
			new KeyValuePair<int, string>(1473, "Grenada (+1473)"),
			new KeyValuePair<int, string>(590, "Guadeloupe (+590)"),
			new KeyValuePair<int, string>(1671, "Guam (+1671)"),
			new KeyValuePair<int, string>(502, "Guatemala (+502)"),
			new KeyValuePair<int, string>(224, "Guinea (+224)"),
			new KeyValuePair<int, string>(245, "Guinea-Bissau (+245)"),
			new KeyValuePair<int, string>(592, "Guyana (+592)"),
			new KeyValuePair<int, string>(509, "Haiti (+509)"),
			new KeyValuePair<int, string>(379, "Holy See (Vatican City State) (+379)"),
			new KeyValuePair<int, string>(504, "Honduras (+504)"),
			new KeyValuePair<int, string>(852, "Hong Kong SAR (+852)"),
			new KeyValuePair<int, string>(36, "Hungary (+36)"),
			new KeyValuePair<int, string>(354, "Iceland (+354)"),
			new KeyValuePair<int, string>(91, "India (+91)"),
			new KeyValuePair<int, string>(62, "Indonesia (+62)"),
			new KeyValuePair<int, string>(98, "Iran (+98)"),
			new KeyValuePair<int, string>(964, "Iraq (+964)"),
			new KeyValuePair<int, string>(353, "Ireland (+353)"),
			new KeyValuePair<int, string>(972, "Israel (+972)"),
			new KeyValuePair<int, string>(39, "Italy (+39)"),
			new KeyValuePair<int, string>(1876, "Jamaica (+1876)"),
			new KeyValuePair<int, string>(1658, "Jamaica (+1658)"),
			new KeyValuePair<int, string>(81, "Japan (+81)"),
			new KeyValuePair<int, string>(962, "Jordan (+962)"),
			new KeyValuePair<int, string>(7, "Kazakhstan (+7)"),
			new KeyValuePair<int, string>(254, "Kenya (+254)"),
			new KeyValuePair<int, string>(686, "Kiribati (+686)"),
			new KeyValuePair<int, string>(850, "Democratic People's Republic of Korea (+850)"),
			new KeyValuePair<int, string>(82, "Republic of Korea(+82)"),
			new KeyValuePair<int, string>(383, "Kosovo (+383)"),
			new KeyValuePair<int, string>(965, "Kuwait (+965)"),
			new KeyValuePair<int, string>(996, "Kyrgyzstan (+996)"),
			new KeyValuePair<int, string>(856, "Laos (+856)"),
			new KeyValuePair<int, string>(371, "Latvia (+371)"),
			new KeyValuePair<int, string>(961, "Lebanon (+961)"),
			new KeyValuePair<int, string>(266, "Lesotho (+266)"),
			new KeyValuePair<int, string>(231, "Liberia (+231)"),
			new KeyValuePair<int, string>(218, "Libya (+218)"),
			new KeyValuePair<int, string>(423, "Liechtenstein (+423)"),
			new KeyValuePair<int, string>(370, "Lithuania (+370)"),
			new KeyValuePair<int, string>(352, "Luxembourg (+352)"),
			new KeyValuePair<int, string>(853, "Macao SAR (+853)"),
			new KeyValuePair<int, string>(389, "Macedonia, Former Yugoslav Republic of (+389)"),
			new KeyValuePair<int, string>(261, "Madagascar (+261)"),
			new KeyValuePair<int, string>(265, "Malawi (+265)"),
			new KeyValuePair<int, string>(60, "Malaysia (+60)"),
			new KeyValuePair<int, string>(960, "Maldives (+960)"),
			new KeyValuePair<int, string>(223, "Mali (+223)"),
			new KeyValuePair<int, string>(356, "Malta (+356)"),
			new KeyValuePair<int, string>(692, "Marshall Islands (+692)"),
			new KeyValuePair<int, string>(596, "Martinique (+596)"),
			new KeyValuePair<int, string>(222, "Mauritania (+222)"),
			new KeyValuePair<int, string>(230, "Mauritius (+230)"),
			new KeyValuePair<int, string>(52, "Mexico (+52)"),
			new KeyValuePair<int, string>(691, "Micronesia (+691)"),
			new KeyValuePair<int, string>(373, "Moldova (+373)"),
			new KeyValuePair<int, string>(377, "Monaco (+377)"),
			new KeyValuePair<int, string>(976, "Mongolia (+976)"),
			new KeyValuePair<int, string>(382, "Montenegro (+382)"),
			new KeyValuePair<int, string>(1664, "Montserrat (+1664)"),
			new KeyValuePair<int, string>(212, "Morocco (+212)"),
			new KeyValuePair<int, string>(258, "Mozambique (+258)"),
			new KeyValuePair<int, string>(95, "Myanmar (+95)"),
			new KeyValuePair<int, string>(264, "Namibia (+264)"),
			new KeyValuePair<int, string>(674, "Nauru (+674)"),
			new KeyValuePair<int, string>(977, "Nepal (+977)"),
			new KeyValuePair<int, string>(31, "Netherlands (+31)"),
			new KeyValuePair<int, string>(599, "Netherlands Antilles (Former) (+599)"),
			new KeyValuePair<int, string>(687, "New Caledonia (+687)"),
			new KeyValuePair<int, string>(64, "New Zealand (+64)"),
			new KeyValuePair<int, string>(505, "Nicaragua (+505)"),
			new KeyValuePair<int, string>(227, "Niger (+227)"),
			new KeyValuePair<int, string>(234, "Nigeria (+234)"),
			new KeyValuePair<int, string>(683, "Niue (+683)"),
			new KeyValuePair<int, string>(1670, "Northern Mariana Islands (+1670)"),
			new KeyValuePair<int, string>(47, "Norway (+47)"),
			new KeyValuePair<int, string>(968, "Oman (+968)"),
			new KeyValuePair<int, string>(92, "Pakistan (+92)"),
			new KeyValuePair<int, string>(680, "Palau (+680)"),
			new KeyValuePair<int, string>(970, "Palestinian Authority (+970)"),
			new KeyValuePair<int, string>(507, "Panama (+507)"),
			new KeyValuePair<int, string>(675, "Papua New Guinea (+675)"),
			new KeyValuePair<int, string>(595, "Paraguay (+595)"),
			new KeyValuePair<int, string>(51, "Peru (+51)"),
			new KeyValuePair<int, string>(63, "Philippines (+63)"),
			new KeyValuePair<int, string>(48, "Poland (+48)"),
			new KeyValuePair<int, string>(351, "Portugal (+351)"),
			new KeyValuePair<int, string>(1787, "Puerto Rico (+1787)"),
			new KeyValuePair<int, string>(1939, "Puerto Rico (+1939)"),
			new KeyValuePair<int, string>(974, "Qatar (+974)"),
			new KeyValuePair<int, string>(262, "Reunion (+262)"),
			new KeyValuePair<int, string>(40, "Romania (+40)"),
			new KeyValuePair<int, string>(7, "Russia (+7)"),
			new KeyValuePair<int, string>(250, "Rwanda (+250)"),
			new KeyValuePair<int, string>(290, "Saint Helena (+290)"),
			new KeyValuePair<int, string>(1869, "Saint Kitts and Nevis (+1869)"),
			new KeyValuePair<int, string>(1758, "Saint Lucia (+1758)"),
			new KeyValuePair<int, string>(508, "Saint Pierre and Miquelon (+508)"),
			new KeyValuePair<int, string>(1784, "Saint Vincent and the Grenadines (+1784)"),
			new KeyValuePair<int, string>(685, "Samoa (+685)"),
			new KeyValuePair<int, string>(378, "San Marino (+378)"),
			new KeyValuePair<int, string>(239, "São Tomé and Príncipe (+239)"),
			new KeyValuePair<int, string>(966, "Saudi Arabia (+966)"),
			new KeyValuePair<int, string>(221, "Senegal (+221)"),
			new KeyValuePair<int, string>(381, "Serbia (+381)"),
			new KeyValuePair<int, string>(248, "Seychelles (+248)"),
			new KeyValuePair<int, string>(232, "Sierra Leone (+232)"),
			new KeyValuePair<int, string>(65, "Singapore (+65)"),
			new KeyValuePair<int, string>(421, "Slovakia (+421)"),
			new KeyValuePair<int, string>(386, "Slovenia (+386)"),
			new KeyValuePair<int, string>(677, "Solomon Islands (+677)"),
			new KeyValuePair<int, string>(252, "Somalia (+252)"),
			new KeyValuePair<int, string>(27, "South Africa (+27)"),
			new KeyValuePair<int, string>(211, "South Sudan (+211)"),
			new KeyValuePair<int, string>(34, "Spain (+34)"),
			new KeyValuePair<int, string>(94, "Sri Lanka (+94)"),
			new KeyValuePair<int, string>(249, "Sudan (+249)"),
			new KeyValuePair<int, string>(597, "Suriname (+597)"),
			new KeyValuePair<int, string>(268, "Swaziland (+268)"),
			new KeyValuePair<int, string>(46, "Sweden (+46)"),
			new KeyValuePair<int, string>(41, "Switzerland (+41)"),
			new KeyValuePair<int, string>(963, "Syria (+963)"),
			new KeyValuePair<int, string>(886, "Taiwan (+886)"),
			new KeyValuePair<int, string>(992, "Tajikistan (+992)"),
			new KeyValuePair<int, string>(255, "Tanzania (+255)"),
			new KeyValuePair<int, string>(66, "Thailand (+66)"),
			new KeyValuePair<int, string>(670, "Timor-Leste (+670)"),
			new KeyValuePair<int, string>(228, "Togo (+228)"),
			new KeyValuePair<int, string>(690, "Tokelau (+690)"),
			new KeyValuePair<int, string>(676, "Tonga (+676)"),
			new KeyValuePair<int, string>(1868, "Trinidad and Tobago (+1868)"),
			new KeyValuePair<int, string>(216, "Tunisia (+216)"),
			new KeyValuePair<int, string>(90, "Turkey (+90)"),
			new KeyValuePair<int, string>(993, "Turkmenistan (+993)"),
			new KeyValuePair<int, string>(1649, "Turks and Caicos Islands (+1649)"),
			new KeyValuePair<int, string>(688, "Tuvalu (+688)"),
			new KeyValuePair<int, string>(256, "Uganda (+256)"),
			new KeyValuePair<int, string>(380, "Ukraine (+380)"),
			new KeyValuePair<int, string>(971, "United Arab Emirates (+971)"),
			new KeyValuePair<int, string>(44, "United Kingdom (+44)"),
			new KeyValuePair<int, string>(598, "Uruguay (+598)"),
			new KeyValuePair<int, string>(998, "Uzbekistan (+998)"),
			new KeyValuePair<int, string>(678, "Vanuatu (+678)"),
			new KeyValuePair<int, string>(58, "Venezuela (+58)"),
			new KeyValuePair<int, string>(84, "Vietnam (+84)"),
			new KeyValuePair<int, string>(1284, "Virgin Islands, British (+1284)"),
			new KeyValuePair<int, string>(1340, "Virgin Islands, U.S. (+1340)"),
			new KeyValuePair<int, string>(808, "Wake Island (+808)"),
			new KeyValuePair<int, string>(681, "Wallis and Futuna (+681)"),
			new KeyValuePair<int, string>(967, "Yemen (+967)"),
			new KeyValuePair<int, string>(260, "Zambia (+260)"),
			new KeyValuePair<int, string>(263, "Zimbabwe (+263)"),
		};
		/// <summary>
		/// Comparer used only by FormatPhoneNumber. It orders dialling-code pairs by key in
		/// descending numeric order and ignores the label. Because every 4-digit code is larger
		/// than every 3-digit code, and so on, longer codes come first in the sorted list.
		/// </summary>
		private class areacodesorter : IComparer<KeyValuePair<int, string>>
		{
			/// <summary>
			/// Pairs with equal keys, such as the two entries for 1, compare as equal. Either may
			/// come first after sorting, which does not matter because only the key reaches the
			/// output.
			/// </summary>
			public int Compare(KeyValuePair<int, string> x, KeyValuePair<int, string> y)
			{
				// int.CompareTo gives a negative, zero or positive result for less, equal or
				// greater.
				int r = x.Key.CompareTo(y.Key);
				// Negating the comparison reverses the order to descending. Example: comparing 44
				// with 1284 gives -1 from CompareTo, which becomes 1 here, so 1284 sorts ahead of
				// 44.
				return -1 * r;
			}
		}

		/// <summary>
		/// Prefixes a digit string with its dialling code in the form "(+code)". Example:
		/// "18765551234" is 11 characters long. In the descending list, 1939 does not match and
		/// 1876 does, so the result is "(+1876)5551234". Example: "447700900123" has no 4-digit or
		/// 3-digit table code as a prefix, so 44 matches and the result is "(+44)7700900123". Input
		/// that already starts with "+" or "(" matches no code and is returned unchanged.
		/// </summary>
		public static string FormatPhoneNumber(string phonenumber)
		{
			// Strings shorter than 10 characters are returned as they are, without any code
			// lookup. A null argument throws NullReferenceException here, because Length is read
			// before any check.
			if (phonenumber.Length < 10) return phonenumber;
			// A fresh list is built on every call, so sorting it never reorders the shared static
			// array. Every call therefore pays for a copy and a sort of the whole table.
			var list = new List<KeyValuePair<int, string>>();
			// Copies every dialling-code pair, including the entries whose keys repeat.
			list.AddRange(InternationalPhoneAreaCode);
			// The descending order is what makes the longest matching code win. If the list were
			// ascending, "12845551234" would match 1 before it reached 1284 and would become
			// "(+1)2845551234" instead of "(+1284)5551234".
			list.Sort(new areacodesorter());
			// The first match returns at once. Codes later in the list, which are shorter or
			// numerically smaller, are never tried once a match is found.
			foreach (var kvp in list)
			{
				// Holds the key as decimal text. Its Length is the number of characters stripped
				// from the front of the input when this code matches.
				var cclen = kvp.Key.ToString();
				// Plain prefix test on the raw string with no digit validation, so any characters
				// may follow the code. The key's text is built again here, with the same value as
				// cclen.
				if (phonenumber.StartsWith(kvp.Key.ToString()))
				{
					// Everything after the matched code is kept as is, including any spaces or
					// dashes.
					var rest = phonenumber.Substring(cclen.Length);
					// No separator is placed between the closing parenthesis and the remaining
					// digits.
					return "(+" + cclen + ")" + rest;
				}
			}
			// Reached only when no code in the table is a prefix of the input; the string comes
			// back unchanged.
			return phonenumber;
		}
	}
}
