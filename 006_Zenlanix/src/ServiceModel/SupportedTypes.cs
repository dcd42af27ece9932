/*
 * Enumerates value types in three numbered bands: scalars and arrays from zero, DataTransObject
 * and its array from 100, and Void, Null and Unknown from 200. The numbering up to ByteArray
 * matches FIDataTableColumnTypes, but Boolean has a different value here.
 */
using System;

namespace Zenlanix.ServiceModel
{
    public enum SupportedTypes
    {
        String = 0,
        Byte,
        Int16,
        Int32,
        Int64,
        UInt16,
        UInt32,
        UInt64,
        Double,
        Decimal,
        DateTime,
        ByteArray,
        StringArray,
        Int16Array,
        Int32Array,
        Int64Array,
        UInt16Array,
        UInt32Array,
        UInt64Array,
        DoubleArray,
        DecimalArray,
        DateTimeArray,
        Boolean,
        BooleanArray,
        DataTransObject = 100,
        DataTransObjectArray,
        Void = 200,
        Null,
        Unknown,
    }
}
