using System;
using Newtonsoft.Json;

namespace Zenlanix.Fleet.Services
{
    /// <summary>
    /// Writes a TimeZoneInfo of a data object as its serialized string (TimeZoneInfo.ToSerializedString)
    /// and reads it back with FromSerializedString; null stays null.
    /// </summary>
    public class TimeZoneInfoJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeZoneInfo);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var s = reader.Value as string;
            if (string.IsNullOrEmpty(s))
                return null;
            return TimeZoneInfo.FromSerializedString(s);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var tz = value as TimeZoneInfo;
            if (tz == null)
                writer.WriteNull();
            else
                writer.WriteValue(tz.ToSerializedString());
        }
    }
}
