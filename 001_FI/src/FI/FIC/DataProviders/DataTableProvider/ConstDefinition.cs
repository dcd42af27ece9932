namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 筛选条件操作符
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal,
        /// <summary>
        /// 大于
        /// </summary>
        GreaterThan,
        /// <summary>
        /// 小于
        /// </summary>
        LessThan,
        /// <summary>
        /// 小于等于
        /// </summary>
        EqualOrLesseThan,
        /// <summary>
        /// 大于等于
        /// </summary>
        EqualOrGreaterThan,
        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual,
        /// <summary>
        /// In
        /// </summary>
        In,
        /// <summary>
        /// Between
        /// </summary>
        Between,
        /// <summary>
        /// Is Null
        /// </summary> 
        IsNull,
        /// <summary>
        /// Is Not Null
        /// </summary>
        IsNotNull
    }

    /// <summary>
    /// 所有的系统参数
    /// </summary>
    public enum SysParam
    {
        /// <summary>
        /// 当前时间月份
        /// </summary>
        CM,
        /// <summary>
        /// 当前年
        /// </summary>
        CY,
        /// <summary>
        /// 当前季
        /// </summary>
        CQ,
        /// <summary>
        /// 当前期间
        /// </summary>
        CP,
        /// <summary>
        /// 当前天
        /// </summary>
        CD,
        /// <summary>
        /// 当前财年
        /// </summary>
        CFY,
        /// <summary>
        /// 当前财期
        /// </summary>
        CFP,
        /// <summary>
        /// 今天的日期
        /// </summary>
        TODAY,
        /// <summary>
        /// 时区偏移量
        /// </summary>
        OFFSET,
        /// <summary>
        /// 当前用户IID
        /// </summary>
        CUserIID,
        /// <summary>
        /// 当前用户ID
        /// </summary>
        CUserID,
        /// <summary>
        /// 当前用户名称
        /// </summary>
        CUserName,
        /// <summary>
        /// 当前月的开始时间
        /// </summary>
        MonthStart,
        /// <summary>
        /// 当前用户的今天时间
        /// </summary>
        USERTODAY,
        /// <summary>
        /// 当前月的开始时间，但是考虑时区的影响
        /// </summary>
        UserMonthStart
    }

    /// <summary>
    /// Aggregations offered on data table values; StDev and Var are standard deviation and
    /// variance.
    /// </summary>
    public enum DataTableAggregationMethod
    {
        Sum,
        Avg,
        Min,
        Max,
        Count,
        StDev,
        Var
    }

    /// <summary>
    /// Turns a date formula into a CustomerDate for the given time zone.
    /// </summary>
    public interface IAnalyzeDate
    {
        CustomerDate DO(string formula, string timezone);
    }
}
