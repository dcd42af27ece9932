/*
 * Wraps XmlSerializer to turn an object into an XML string and back, with the serializer built for
 * the type argument T rather than the object's runtime type.
 */
using System.Xml.Serialization;
using System.IO;

namespace FI.FIC.Export
{
    public class SerializerHelper
    {
        public static string Serialize<T>(object obj)
        {
            var s = new XmlSerializer(typeof(T));
            var strw = new StringWriter();            
            s.Serialize(strw, obj);
            return strw.ToString();
        }

        public static T Deserialize<T>(string str)
        {
            var s = new XmlSerializer(typeof(T));
            var strr = new StringReader(str);
            var obj = s.Deserialize(strr);
            // A null result fails the is check, so default(T) is returned.
            if (obj is T)
            {
                return (T)obj;
            }
            else
            {
                return default(T);
            }
        }
    }
}
