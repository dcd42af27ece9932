/*
 * Turns objects into XML text and back with XmlSerializer, entirely in memory through string
 * writers and readers. The generic pair uses the type argument T, while the non-generic Serialize
 * uses the object's runtime type.
 */
using System.IO;
using System.Xml.Serialization;

namespace FI.FIC.DataProviders.ChartItems
{
    public class SerializerHelper
    {
        /// <summary>
        /// 序列化 
        /// </summary>
        public static string Serialize<T>(object obj)
        {
            // Because the serializer is built for typeof(T), obj must be a T that XmlSerializer
            // can handle for T, or Serialize throws.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringWriter strWriter = new StringWriter();
            ser.Serialize(strWriter, obj);

            return strWriter.ToString();

        }

        /// <summary>
        /// Serializes obj by its own runtime type.
        /// </summary>
        public static string Serialize(object obj)
        {
            // obj.GetType() throws on a null obj.
            XmlSerializer ser = new XmlSerializer(obj.GetType());
            StringWriter strWriter = new StringWriter();
            ser.Serialize(strWriter, obj);
            return strWriter.ToString();
        }

        /// <summary>
        /// 反序列化类
        /// </summary>
        public static T Deserialize<T>(string str)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringReader strReader = new StringReader(str);
            object result = ser.Deserialize(strReader);
            // A null result fails this test, so the caller gets default(T).
            if (result is T)
            {
                return (T)result;
            }
            return default(T);

        }
    }
}
