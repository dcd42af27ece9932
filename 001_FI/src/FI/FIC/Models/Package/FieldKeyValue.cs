using System;

namespace FI.FIC.Models.Package
{
    /// <summary>
    /// A column and the value it must hold, for existence checks (ExtendedPackage.CheckFieldsExistance).
    /// The value is given to the database as the named type: text becomes a Guid for a Guid column.
    /// </summary>
    public class FieldKeyValue
    {
        public FieldKeyValue(string key, object value, Type type)
        {
            Key = key;
            Type = type;
            Value = ConvertValue(value, type);
        }

        public string Key { get; private set; }

        public object Value { get; private set; }

        public Type Type { get; private set; }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            return Convert.ChangeType(value, type);
        }
    }
}
