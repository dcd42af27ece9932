/*
 * Stores a dictionary keyed by PivotValue as two parallel JSON arrays, Keys and Values, and
 * rebuilds it by pairing the two arrays by index. WriteJson relies on a dictionary listing Keys
 * and Values in matching order. ReadJson always returns a new Dictionary, whatever concrete type
 * was requested.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using FI.FIC.Contracts.DataObjects.BLObject;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.DataProviders.ChartItems
{
    public class DictionaryConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IDictionary<PivotValue, PivotValueResult> r = new Dictionary<PivotValue, PivotValueResult>();
            JObject jObject = JObject.ReadFrom(reader) as JObject;
            if (jObject != null)
            {
                PivotValue[] keys = JsonConvert.DeserializeObject<PivotValue[]>(jObject["Keys"].ToString());
                PivotValueResult[] values = JsonConvert.DeserializeObject<PivotValueResult[]>(jObject["Values"].ToString());
                // When the arrays differ in length, no pairs are added and an empty dictionary is
                // returned; a repeated key makes Add throw.
                if (keys.Length == values.Length)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        r.Add(keys[i], values[i]);
                    }
                }
            }
            return r;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jObject = new JObject();
            PropertyInfo[] properties = value.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                if (prop.CanRead)
                {
                    // Matching by name skips every other public property, including the indexer,
                    // which GetValue could not read without an index.
                    if (prop.Name == "Keys" || prop.Name == "Values")
                    {
                        object val = prop.GetValue(value, null);
                        // A property that is null is left out of the JSON object.
                        if (val != null)
                        {
                            jObject.Add(prop.Name, JToken.FromObject(val, serializer));
                        }
                    }
                }
            }
            jObject.WriteTo(writer);
        }

        public override bool CanConvert(Type objectType)
        {
            // Any type assignable to IDictionary<PivotValue, PivotValueResult> is claimed, so
            // derived dictionary types are written too but read back as a plain Dictionary.
            return typeof(IDictionary<PivotValue, PivotValueResult>).IsAssignableFrom(objectType);
        }
        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
