/*
 * Wraps a value in a JSON object holding a Type tag and a Data payload, so that ReadJson can tell
 * how to rebuild it. WriteJson stores a DataTable as the bytes of its XML with schema, an array of
 * FreeChartDisplayData as nested JSON text, and anything else as nested JSON text tagged Other.
 * Only the first two forms come back typed when read.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using FI.FIC.Contracts.DataObjects.BLObject;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.DataProviders.ChartItems
{
    public class DataConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // When the token is not an object, such as a JSON null, no decoding happens and the
            // existingValue passed in is returned.
            JObject jObject = JObject.ReadFrom(reader) as JObject;
            if (jObject != null)
            {
                string type = jObject["Type"].ToString();
                // The tag compared here is the full type name written by WriteJson,
                // System.Data.DataTable.
                if (type == typeof(DataTable).ToString())
                {
                    byte[] data = JsonConvert.DeserializeObject<byte[]>(jObject["Data"].ToString());
                    DataTable table = new DataTable();
                    using (MemoryStream memoryStream = new MemoryStream(data, false))
                    {
                        // The schema stored with the XML lets ReadXml rebuild the columns on an
                        // empty table.
                        table.ReadXml(memoryStream);
                    }
                    return table;
                }
                else if (type == "FreeChart")
                {
                    return JsonConvert.DeserializeObject<FreeChartDisplayData[]>(jObject["Data"].ToString());
                }
                else
                {
                    // Without a target type the result is a JSON.NET token or a primitive, not the
                    // type that was written.
                    return JsonConvert.DeserializeObject(jObject["Data"].ToString());
                }
            }
            return existingValue;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Type objType = value.GetType();
            JObject jObject = new JObject();
            if (value is DataTable)
            {
                jObject.Add("Type", JToken.FromObject(typeof(DataTable).ToString(), serializer));
                DataTable dt = (DataTable)value;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // WriteXml refuses a table with no name, so an unnamed table is given a random
                    // GUID name, which renames the caller's table too.
                    if (string.IsNullOrEmpty(dt.TableName))
                    {
                        dt.TableName = Guid.NewGuid().ToString();
                    }
                    dt.WriteXml(memoryStream, XmlWriteMode.WriteSchema);
                    jObject.Add("Data", JToken.FromObject(memoryStream.ToArray(), serializer));
                }
            }
            else if (value is FreeChartDisplayData[])
            {
                jObject.Add("Type", JToken.FromObject("FreeChart", serializer));
                jObject.Add("Data", JToken.FromObject(JsonConvert.SerializeObject(value), serializer));
            }
            else
            {
                jObject.Add("Type", JToken.FromObject("Other", serializer));
                jObject.Add("Data", JToken.FromObject(JsonConvert.SerializeObject(value), serializer));
            }
            jObject.WriteTo(writer);
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
