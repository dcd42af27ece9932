/*
 * Lists the cell types an FIDataTable column can have. The numeric values are written to XML as
 * each column's type attribute, so reordering or renumbering members would change how stored
 * tables read back.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlanix.Data
{
    [DataContract]
    public enum FIDataTableColumnTypes
    {
        [EnumMember]
        String = 0,
        [EnumMember]
        Byte,
        [EnumMember]
        Int16,
        [EnumMember]
        Int32,
        [EnumMember]
        Int64,
        [EnumMember]
        UInt16,
        [EnumMember]
        UInt32,
        [EnumMember]
        UInt64,
        [EnumMember]
        Double,
        [EnumMember]
        Decimal,
        [EnumMember]
        DateTime,
        [EnumMember]
        ByteArray,
        [EnumMember]
        Boolean,
    }
}
