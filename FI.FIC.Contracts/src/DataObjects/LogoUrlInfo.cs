using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace FI.FIC.Contracts.DataObjects
{
    /// <summary>
    /// A link shown beside the logo. LinkName and TooltipText hold the texts of every language as
    /// a JSON list of {LanguageCode, Name} entries, the same shape the style names use; the
    /// Save...LanguageMap methods set one language's text in that list and the Get...ByLanguageCode
    /// methods read it back (falling back to en-us, then to the stored text as it is).
    /// </summary>
    public class LogoUrlInfo : FICDataTransferObject
    {
        private const string DefaultLanguageCode = "en-us";

        [DataContract]
        private class LanguageText
        {
            [DataMember(Order = 0)]
            public string LanguageCode { get; set; }
            [DataMember(Order = 1)]
            public string Name { get; set; }
        }

        public byte[] File { get; set; }
        public string IID { get; set; }
        public string LinkName { get; set; }
        public string TooltipText { get; set; }
        public int OrderIndex { get; set; }
        public string Url { get; set; }
        public int IsSingletion { get; set; }
        public int Permissions { get; set; }
        public string WindowName { get; set; }

        public void SaveLinkNameTextLanguageMap(string languageCode, string text)
        {
            LinkName = SetText(LinkName, languageCode, text);
        }

        public void SaveTooltipTextLanguageMap(string languageCode, string text)
        {
            TooltipText = SetText(TooltipText, languageCode, text);
        }

        public string GetLinkNameByLanguageCode(string languageCode)
        {
            return GetText(LinkName, languageCode);
        }

        public string GetTooltipByLanguageCode(string languageCode)
        {
            return GetText(TooltipText, languageCode);
        }

        private static string SetText(string map, string languageCode, string text)
        {
            List<LanguageText> list = Parse(map);
            if (list == null)
            {
                // A plain text stored before is kept as the default language's text.
                list = new List<LanguageText>();
                if (!string.IsNullOrEmpty(map) && !string.Equals(languageCode, DefaultLanguageCode, StringComparison.OrdinalIgnoreCase))
                    list.Add(new LanguageText { LanguageCode = DefaultLanguageCode, Name = map });
            }
            LanguageText item = list.FirstOrDefault(m => string.Equals(m.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                item = new LanguageText { LanguageCode = languageCode };
                list.Add(item);
            }
            item.Name = text ?? string.Empty;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<LanguageText>));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, list);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static string GetText(string map, string languageCode)
        {
            List<LanguageText> list = Parse(map);
            if (list == null)
                return map ?? string.Empty;
            LanguageText item = list.FirstOrDefault(m => string.Equals(m.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(m => string.Equals(m.LanguageCode, DefaultLanguageCode, StringComparison.OrdinalIgnoreCase));
            return item == null ? string.Empty : (item.Name ?? string.Empty);
        }

        /// <summary>
        /// Null when the text is not such a JSON list.
        /// </summary>
        private static List<LanguageText> Parse(string map)
        {
            if (string.IsNullOrWhiteSpace(map) || !map.TrimStart().StartsWith("["))
                return null;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<LanguageText>));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(map)))
                {
                    return serializer.ReadObject(ms) as List<LanguageText>;
                }
            }
            catch (SerializationException)
            {
                return null;
            }
        }
    }
}
