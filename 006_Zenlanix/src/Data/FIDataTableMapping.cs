using System;

namespace Zenlanix.Data
{
    /// <summary>
    /// At most one table name can be set per class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class FIDatatableMappingAttribute : Attribute
    {
        /// <summary>
        /// Create a DatatableMappingAttribute.
        /// </summary>
        /// <param name="tablename">Table Name</param>
        public FIDatatableMappingAttribute(string tablename)
        {
            TableName = tablename;
        }

        /// <summary>
        /// Table Name
        /// </summary>
        public string TableName { get; private set; }
    }


    /// <summary>
    /// At most one column name can be set per field or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class FIDatatableColumnMappingAttribute : Attribute
    {
        /// <summary>
        /// Create new instance.
        /// </summary>
        /// <param name="fieldname">Field Name.</param>
        public FIDatatableColumnMappingAttribute(string fieldname)
        {
            FieldName = fieldname;
        }

        /// <summary>
        /// Database table filed name.
        /// </summary>
        public string FieldName { get; private set; }
    }
}
