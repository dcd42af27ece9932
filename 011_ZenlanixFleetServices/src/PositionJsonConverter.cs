using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlanix.Standard;

namespace Zenlanix.Fleet.Services
{
    /// <summary>
    /// Writes a Position of a data object as {"Latitude":..,"Longtitude":..} and reads it back through
    /// its constructor (its setters are private, so a plain read would lose the values).
    /// </summary>
    public class PositionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Position) || objectType == typeof(Position?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(Position) ? (object)default(Position) : null;
            var o = JObject.Load(reader);
            return new Position((double?)o["Latitude"] ?? 0, (double?)o["Longtitude"] ?? 0);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var p = (Position)value;
            writer.WriteStartObject();
            writer.WritePropertyName("Latitude");
            writer.WriteValue(p.Latitude);
            writer.WritePropertyName("Longtitude");
            writer.WriteValue(p.Longtitude);
            writer.WriteEndObject();
        }
    }
}
