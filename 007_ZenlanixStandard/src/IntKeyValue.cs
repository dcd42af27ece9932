/*
 * Holds an integer key with a value and a tag, ordered by key alone, and round-trips them as one
 * text line joined by a split character.
 */
using System;
using System.Text;
using System.Linq;

namespace Zenlanix.Standard
{
	/// <summary>
	/// 구조체 타입 단일항목값.
	/// </summary>
	public class IntKeyValue : CustomizeTextableDTO, IComparable<IntKeyValue>
	{
		private const char SPLITCHAR = 'ª';

		public int Key { get; set; }

		public string Value { get; set; }

		public string Tag { get; set; }


		protected override char DefaultSplitChar { get { return SPLITCHAR; } }

		public int CompareTo(IntKeyValue other)
		{
			return Key.CompareTo(other.Key);
		}

		public override void LoadText(string s, char splitchar)
		{
			// Needs at least three tokens, or indexing throws; any extra tokens are ignored.
			string[] tokens = s.Split(new char[] { splitchar });
			Key = ParseInt32(tokens[0]);
			Value = tokens[1];
			Tag = tokens[2];
		}

		public override void ToString(StringBuilder sb, char splitchar)
		{
			sb.Append(Key);
			sb.Append(splitchar);
			// Null becomes empty, so Key 5, Value "a", Tag null writes "5ªaª" and reloads with an
			// empty Tag.
			sb.Append(Value == null ? string.Empty : Value);
			sb.Append(splitchar);
			sb.Append(Tag == null ? string.Empty : Tag);
		}
	}
}
