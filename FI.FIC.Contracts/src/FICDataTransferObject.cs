using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlanix.Data;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts
{
    /// <summary>
    /// Base of the FI contract data objects that travel through the FIC service in 006's DataTransferObject2
    /// framing (binary and XML). It writes and reads every public read/write property and public field by its
    /// name, each value through DataTransferObject2's SerializeObject/DeserializeObject. Values of kinds those
    /// do not know travel as kinds they know: enumerations as Int64, Guid and char as text, float as double,
    /// a DataTable as 006's FIDataTable, a DataSet as its XML with schema, JSON as its text, lists as arrays,
    /// dictionaries and collections of other items as arrays of <see cref="Entry"/>, and the program's other
    /// classes and structures as arrays of their members' <see cref="Entry"/> (Key the name). The FIC service (ServiceProcessor) and
    /// its clients put results and parameters through <see cref="ToWire"/> and <see cref="FromWire"/> too.
    /// DataTransferObject2 is a [DataContract], which would make Json.NET write only [DataMember]s of the
    /// derived classes: [JsonObject(OptOut)] keeps Json.NET writing all their public members, as before.
    /// </summary>
    [DataContract]
    [JsonObject(MemberSerialization.OptOut)]
    public class FICDataTransferObject : DataTransferObject2
    {
        private static readonly Dictionary<Type, MemberInfo[]> _Members = new Dictionary<Type, MemberInfo[]>();

        static FICDataTransferObject()
        {
            RegisterKnownTypes(typeof(Entry));
        }

        /// <summary>
        /// A key and value of a dictionary, a member's name and value, or (Value only) an item of a
        /// collection whose items are not transfer objects.
        /// </summary>
        public sealed class Entry : FICDataTransferObject
        {
            public object Key;
            public object Value;
        }

        protected override void OnSerialize(BinaryWriter bw)
        {
            MemberInfo[] members = GetMembers(GetType());
            bw.Write(members.Length);
            foreach (MemberInfo m in members)
            {
                WriteString(bw, m.Name);
                SerializeObject(bw, ToWire(GetValue(m, this)));
            }
        }

        protected override void OnDeserialize(BinaryReader br)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = br.ReadString();
                SupportedTypes type;
                SetValue(name, DeserializeObject(br, out type));
            }
        }

        protected override void OnXmlSerialize(XElement node)
        {
            foreach (MemberInfo m in GetMembers(GetType()))
                SerializeObject(node, m.Name, ToWire(GetValue(m, this)));
        }

        protected override void OnXmlDeserialize(XElement node)
        {
            foreach (XElement e in node.Elements())
            {
                // Only elements that SerializeObject wrote carry a type.
                if (e.Attribute(NODE_ATTRIBUTE_OBJTYPE) == null)
                    continue;
                SupportedTypes type;
                SetValue(e.Name.LocalName, DeserializeObject(e, out type));
            }
        }

        /// <summary>
        /// Public read/write properties and fields, by name; where "new" hides a member, the most derived one.
        /// </summary>
        private static MemberInfo[] GetMembers(Type type)
        {
            lock (_Members)
            {
                MemberInfo[] members;
                if (!_Members.TryGetValue(type, out members))
                {
                    members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                        .Cast<MemberInfo>()
                        .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly))
                        .GroupBy(m => m.Name)
                        .Select(g => g.OrderByDescending(m => Depth(m.DeclaringType)).First())
                        .OrderBy(m => m.Name, StringComparer.Ordinal)
                        .ToArray();
                    _Members[type] = members;
                }
                return members;
            }
        }

        private static int Depth(Type t)
        {
            int depth = 0;
            for (; t != null; t = t.BaseType) depth++;
            return depth;
        }

        private static object GetValue(MemberInfo m, object target)
        {
            PropertyInfo p = m as PropertyInfo;
            return p != null ? p.GetValue(target, null) : ((FieldInfo)m).GetValue(target);
        }

        private void SetValue(string name, object wire)
        {
            SetValue(this, name, wire);
        }

        private static void SetValue(object target, string name, object wire)
        {
            MemberInfo m = GetMembers(target.GetType()).FirstOrDefault(x => x.Name == name);
            if (m == null)
                return;
            PropertyInfo p = m as PropertyInfo;
            Type type = p != null ? p.PropertyType : ((FieldInfo)m).FieldType;
            object value = FromWire(wire, type);
            // A null (or a value of a kind that could not be written) leaves a value type at its default.
            if (value == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                return;
            if (p != null)
                p.SetValue(target, value, null);
            else
                ((FieldInfo)m).SetValue(target, value);
        }

        private static bool IsWireScalar(Type t)
        {
            return t == typeof(string) || t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(long)
                || t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong) || t == typeof(double) || t == typeof(decimal)
                || t == typeof(DateTime) || t == typeof(bool);
        }

        /// <summary>
        /// The value as a kind that DataTransferObject2.SerializeObject writes.
        /// </summary>
        public static object ToWire(object value)
        {
            if (value == null || value is string || value is byte[] || value is DataTransferObject2 || value is DataTransferObject2[])
                return value;
            Type t = value.GetType();
            if (IsWireScalar(t))
                return value;
            if (t.IsEnum)
                return Convert.ToInt64(value);
            if (value is Guid || value is char)
                return value.ToString();
            if (value is float)
                return (double)(float)value;
            if (value is sbyte)
                return (short)(sbyte)value;
            if (value is TimeSpan)
                return ((TimeSpan)value).Ticks;
            if (value is DataTable)
            {
                // Columns of a kind FIDataTable has by name; others as text.
                FIDataTable table = new FIDataTable();
                foreach (DataColumn c in ((DataTable)value).Columns)
                {
                    FIDataTableColumnTypes type;
                    table.AddColumn(c.ColumnName, c.DataType == typeof(byte[]) ? FIDataTableColumnTypes.ByteArray
                        : Enum.TryParse(c.DataType.Name, out type) && c.DataType.Namespace == "System" ? type : FIDataTableColumnTypes.String);
                }
                foreach (DataRow row in ((DataTable)value).Rows)
                    table.Rows.Add(row.ItemArray.Select((v, i) => v is DBNull ? null : table.Columns[i].DataType == FIDataTableColumnTypes.String ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : v).ToArray());
                return table;
            }
            if (value is JToken)
                return ((JToken)value).ToString(Formatting.None);
            if (value is DataSet)
            {
                using (StringWriter sw = new StringWriter())
                {
                    ((DataSet)value).WriteXml(sw, XmlWriteMode.WriteSchema);
                    return sw.ToString();
                }
            }
            if (value is DictionaryEntry)
                return new Entry { Key = ((DictionaryEntry)value).Key, Value = ((DictionaryEntry)value).Value };
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                return new Entry { Key = t.GetProperty("Key").GetValue(value, null), Value = t.GetProperty("Value").GetValue(value, null) };
            if (value is IDictionary)
            {
                List<DataTransferObject2> entries = new List<DataTransferObject2>();
                foreach (DictionaryEntry d in (IDictionary)value)
                    entries.Add(new Entry { Key = d.Key, Value = d.Value });
                return entries.ToArray();
            }
            if (value is IEnumerable)
            {
                Type elem = ElementType(t);
                object[] items = ((IEnumerable)value).Cast<object>().ToArray();
                if (elem == typeof(string))
                    return items.Cast<string>().ToArray();
                if (elem.IsEnum || IsWireScalar(elem))
                {
                    // An empty number array is not read back from XML; an empty string array is.
                    if (items.Length == 0)
                        return new string[0];
                    Type wireElem = elem.IsEnum ? typeof(long) : elem;
                    Array array = Array.CreateInstance(wireElem, items.Length);
                    for (int i = 0; i < items.Length; i++)
                        array.SetValue(elem.IsEnum ? Convert.ToInt64(items[i]) : items[i], i);
                    return array;
                }
                return items.Select(i => i == null || i is DataTransferObject2 ? (DataTransferObject2)i : new Entry { Value = i }).ToArray();
            }
            if (IsPlain(t))
                return t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
                    .Concat(t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    .Select(m => (DataTransferObject2)new Entry { Key = m.Name, Value = GetValue(m, value) }).ToArray();
            // Not known to DataTransferObject2: written as Unknown (binary) or "" (XML).
            return value;
        }

        /// <summary>
        /// A value that DataTransferObject2.DeserializeObject read, as the given type.
        /// </summary>
        public static object FromWire(object wire, Type type)
        {
            if (wire == null)
                return null;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            // An array of entries read as items that are no transfer objects (object[], ...) is unwrapped below.
            if (t.IsInstanceOfType(wire) && !(wire is DataTransferObject2[] && t != typeof(object) && !typeof(DataTransferObject2).IsAssignableFrom(ElementType(t))))
                return wire;
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt64(wire));
            if (t == typeof(Guid))
                return new Guid((string)wire);
            if (t == typeof(char))
                return ((string)wire)[0];
            if (t == typeof(TimeSpan))
                return new TimeSpan(Convert.ToInt64(wire));
            if (t == typeof(DataTable) && wire is FIDataTable)
            {
                DataTable table = new DataTable();
                foreach (FIDataTableColumn c in ((FIDataTable)wire).Columns)
                    table.Columns.Add(c.Name, c.DataType == FIDataTableColumnTypes.ByteArray ? typeof(byte[]) : Type.GetType("System." + c.DataType));
                foreach (object[] row in ((FIDataTable)wire).Rows)
                    table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
                return table;
            }
            if (typeof(JToken).IsAssignableFrom(t) && wire is string)
                return JToken.Parse((string)wire);
            if (t == typeof(DataSet))
            {
                DataSet set = new DataSet();
                set.ReadXml(new StringReader((string)wire), XmlReadMode.ReadSchema);
                return set;
            }
            if (t == typeof(DictionaryEntry) && wire is Entry)
                return new DictionaryEntry(((Entry)wire).Key, ((Entry)wire).Value);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(KeyValuePair<,>) && wire is Entry)
            {
                Type[] kv = t.GetGenericArguments();
                return Activator.CreateInstance(t, FromWire(((Entry)wire).Key, kv[0]), FromWire(((Entry)wire).Value, kv[1]));
            }
            if (typeof(IDictionary).IsAssignableFrom(t) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
            {
                Type[] kv = t.IsGenericType ? t.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                IDictionary dic = (IDictionary)Activator.CreateInstance(t.IsInterface ? typeof(Dictionary<,>).MakeGenericType(kv) : t);
                foreach (Entry e in ((Array)wire).OfType<Entry>())
                    dic[FromWire(e.Key, kv[0])] = FromWire(e.Value, kv[1]);
                return dic;
            }
            if (wire is Array && typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(string))
            {
                Type elem = ElementType(t);
                Array items = (Array)wire;
                IList list = t.IsArray ? Array.CreateInstance(elem, items.Length)
                    : (IList)Activator.CreateInstance(t.IsInterface ? typeof(List<>).MakeGenericType(elem) : t);
                for (int i = 0; i < items.Length; i++)
                {
                    object item = items.GetValue(i);
                    object value = FromWire(item is Entry && elem != typeof(Entry) ? ((Entry)item).Value : item, elem);
                    if (value == null && elem.IsValueType && Nullable.GetUnderlyingType(elem) == null)
                        value = Activator.CreateInstance(elem);
                    if (t.IsArray)
                        list[i] = value;
                    else
                        list.Add(value);
                }
                return list;
            }
            if (wire is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                return Convert.ChangeType(wire, t, System.Globalization.CultureInfo.InvariantCulture);
            if (wire is Array && IsPlain(t) && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null))
            {
                // A class's (or structure's) members by name.
                object target = Activator.CreateInstance(t);
                foreach (Entry e in ((Array)wire).OfType<Entry>())
                    SetValue(target, e.Key as string, e.Value);
                return target;
            }
            // A member of a kind that could not be written (read back as "" from XML) keeps its default.
            return null;
        }

        /// <summary>
        /// A class or structure of the program's own (not of the framework: DBNull, Type, ...), which travels as its members.
        /// </summary>
        private static bool IsPlain(Type t)
        {
            return t != typeof(object) && !(t.Namespace ?? string.Empty).StartsWith("System");
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray)
                return t.GetElementType();
            Type e = (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? new[] { t } : t.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return e != null ? e.GetGenericArguments()[0] : typeof(object);
        }
    }
}
