using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Data type of a field or parameter. Callers spell one type several ways, so those names share one value; switches that list SmallInt, Int, BigInt, Decimal and Float side by side keep them apart.
    /// </summary>
    [Serializable]
    public enum DBDataType
    {
        None = 0,
        UNKNOWN = None,
        String = 1,
        STRING = String,
        STR = String,
        NVarchar = String,
        Text = String,
        TEXT = String,
        Integer = 2,
        INTEGER = Integer,
        Int = Integer,
        INT = Integer,
        Int32 = Integer,
        Float = 3,
        FLOAT = Float,
        Double = Float,
        DOUBLE = Float,
        REAL = Float,
        DateTime = 4,
        DATETIME = DateTime,
        dateTime = DateTime,
        DTIME = DateTime,
        Date = DateTime,
        Boolean = 5,
        BOOLEAN = Boolean,
        Bool = Boolean,
        BOOL = Boolean,
        Bit = Boolean,
        BIT = Boolean,
        Guid = 6,
        GUID = Guid,
        UniqueIdentifier = Guid,
        Decimal = 7,
        Numeric = Decimal,
        Number = Decimal,
        NUMBER = Decimal,
        Currency = Decimal,
        @decimal = Decimal,
        BigInt = 8,
        LONG = BigInt,
        SmallInt = 9,
        Char = 10
    }
}
