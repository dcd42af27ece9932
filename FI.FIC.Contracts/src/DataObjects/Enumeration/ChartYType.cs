/*
 * Numbers the kinds of chart Y item. Most numbers carry several alias names, and parsing any of
 * those names gives the same number.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a chart Y item (value field, target, expression ...), and of its scale and computing mode.
    /// </summary>
    [Serializable]
    public enum ChartYType
    {
        /// <summary>
        /// The eight names for 0 are one value. A switch can list only one name from each group,
        /// because a second case label with an alias of the same value does not compile.
        /// </summary>
        Normal = 0,
        Field = Normal,
        FieldType = Normal,
        DATA = Normal,
        Default = Normal,
        Y = Normal,
        ChartYType_AsField = Normal,
        飞阅字段 = Normal,
        Value = 1,
        Target = Value,
        TARGET = Value,
        COMPUTED = 2,
        Expression = COMPUTED,
        EXPRESS = COMPUTED,
        ExpressType = COMPUTED,
        FORMULA = COMPUTED,
        AGGREGATION = 3,
        CalculationField = 4,
        Const = 5,
        Fixed = Const,
        Custom = 6,
        Defined = Custom,
        DataTable = 7,
        DynamicY = 8,
        IndicatorExpess = 9,
        MapY = 10,
        MaxValue = 11,
        MultiSeries = 12,
        /// <summary>
        /// None is 13, not 0. default(ChartYType) is therefore Normal, so an unset field reads as
        /// Normal.
        /// </summary>
        None = 13,
        Originate = 14,
        Regular = 15,
        Scale = 16,
        SingleCell = 17,
        Special = 18,
        BaseValue = 19,
        列 = 20
    }
}
