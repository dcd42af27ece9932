using System.Text;
using Newtonsoft.Json;

namespace Zenlanix.Fleet.Services
{
    /// <summary>
    /// Shared base of the Fleet service data objects: an object travels over the wire as the JSON
    /// text of its public properties and fields (written by ToString(sb), read back by LoadText).
    /// </summary>
    public abstract class FleetDataItem : Zenlanix.Standard.TextableDTO
    {
        /// <summary>
        /// Replace keeps a collection that a subclass creates in its initializer from being
        /// appended to when the text is loaded; nulls are written so that a loaded object matches
        /// the sent one.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        public override void LoadText(string txt)
        {
            // Blank text (an object sent with no content) leaves the defaults as they are.
            if (string.IsNullOrWhiteSpace(txt)) return;
            JsonConvert.PopulateObject(txt, this, Settings);
        }

        public override void ToString(StringBuilder sb)
        {
            sb.Append(JsonConvert.SerializeObject(this, Settings));
        }
    }
}
