using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Data type of a configurable chart property.
    /// </summary>
    [Serializable]
    public enum ChartPropertyDataType
    {
        NotConfigured,
        StringType,
        LongStringType,
        IntType,
        DecimalType,
        BoolType,
        DateTimeType
    }
}
