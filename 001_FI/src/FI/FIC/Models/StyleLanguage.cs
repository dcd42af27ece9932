/*
 * Holds a language code, a name and a description as plain settable properties.
 */
namespace FI.FIC.Models
{
    public class StyleLanguage
    {
        public string LanguageCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public StyleLanguage()
        { }
    }
}
