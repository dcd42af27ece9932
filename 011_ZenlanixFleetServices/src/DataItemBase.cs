/*
 * Base type for data items that can be written to and read from a single text line or an XML node.
 * Subclasses override ConvertToString/LoadFromString and ToXml/LoadFromXml; the base versions do
 * nothing, or return object.ToString(), which is the type name. LoadItems and ToString move whole
 * lists of items, one per line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zenlanix.Standard;

namespace Zenlanix.Fleet.Services
{
	public class DataItemBase
	{
		/// <summary>
		/// Null, empty or whitespace input is returned as is, not encoded.
		/// </summary>
		public static string ToBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s)) return s;
			var bytearray = System.Text.Encoding.UTF8.GetBytes(s);
			return Convert.ToBase64String(bytearray);
		}

		/// <summary>
		/// Throws FormatException if the input is not valid Base64.
		/// </summary>
		public static string FromBase64String(string s)
		{
			if (string.IsNullOrWhiteSpace(s)) return s;
			var bytes = Convert.FromBase64String(s);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}


		public virtual string ConvertToString()
		{
			return base.ToString();
		}

		public virtual void LoadFromString(string s)
		{
		}

		public virtual void LoadFromXml(XmlNode node)
		{
		}

		public void LoadFromXml(XmlDocument doc)
		{
			this.LoadFromXml(doc.DocumentElement);
		}

		public void LoadFromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// Setting XmlResolver to null stops the parser from resolving external DTDs and
			// entities while loading the string.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			this.LoadFromXml(doc.DocumentElement);
		}


		public XmlDocument ToXml()
		{
			var doc = XmlHelper.CreateXmlDocument();
			this.ToXml(doc.DocumentElement);
			return doc;
		}

		public virtual void ToXml(XmlNode parentnode)
		{

		}

		/// <summary>
		/// Creates one T per non-blank line and appends it to ls. Null or blank text leaves ls
		/// untouched.
		/// </summary>
		public static void LoadItems<T>(string text, List<T> ls) where T : DataItemBase, new()
		{
			if (string.IsNullOrWhiteSpace(text)) return;
			using (StringReader reader = new StringReader(text))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					if (string.IsNullOrWhiteSpace(line)) continue;
					T item = new T();
					item.LoadFromString(line);
					ls.Add(item);
				}
			}
		}

		/// <summary>
		/// Writes one line per item. LoadItems can read the result back only if each subclass's
		/// ConvertToString output contains no line break.
		/// </summary>
		public static string ToString(IEnumerable<DataItemBase> items)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (var item in items)
			{
				sb.AppendLine(item.ConvertToString());
			}
			return sb.ToString();
		}


	}
}
