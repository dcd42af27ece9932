/*
 * Serializable data holders for extended data table requests. EmbedExtendParamter groups filter,
 * pivot, field and grouping settings, while ExtentPiovt, ExtentPiovtSort and ExtendFilter each
 * describe a single pivot, sort or column filter. None of these classes validate or compute
 * anything; their members are plain settable values.
 */
using System;
using System.Collections.Generic;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    /// <summary>
    /// [Serializable] lets formatter-based serialization copy these objects by value.
    /// </summary>
    [Serializable]
    public class EmbedExtendParamter
    {
        /// <summary>
        /// Filters and TableFilter share the ExtendFilter shape; nothing in this class ties either
        /// to a data source.
        /// </summary>
        public ExtendFilter[] Filters { get; set; }
        /// <summary>
        /// 扩展数据表行列对换
        /// </summary>
        public List<ExtentPiovt> Pivots { get; set; }
        /// <summary>
        /// 字典表中使用的字段
        /// </summary>
        public List<string> UsingFields { get; set; }
        public ExtendFilter[] TableFilter { get; set; }
        /// <summary>
        /// 汇总的字段
        /// </summary>
        public List<string> GroupFields { get; set; }
        /// <summary>
        /// String-to-string map; nothing here constrains its keys or values.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> DataSourceFilters { get; set; }
    }

    /// <summary>
    /// 制作报表使用的扩展数据表
    /// </summary>
    [Serializable]
    public class ExtentPiovt
    {
        /// <summary>
        /// 转换后的字段名称
        /// </summary>
        public string PivotName { get; set; }

        /// <summary>
        /// 需要转换的字段值列表
        /// </summary>
        public List<string> PivotValue { get; set; }

        /// <summary>
        /// 数据源
        /// </summary>
        public Guid DataSourceIID { get; set; }
    }

    /// <summary>
    /// 制作报表使用的扩展数据表的排序
    /// </summary>
    [Serializable]
    public class ExtentPiovtSort
    {
        /// <summary>
        /// Both sort values are free text; nothing here checks them.
        /// </summary>
        public string SortFiedName { get; set; }
        public string SortDirection { get; set; }
    }

    /// <summary>
    /// 扩展数据表查询
    /// </summary>
    [Serializable]
    public class ExtendFilter
    {
        private string _ColumnName;
        private string _FilterValue;
        private string _OperatorString;
        private Type _type;
        /// <summary>
        /// DataSourceIID starts as Guid.Empty; the other members start as null, or 0 for
        /// FilterType.
        /// </summary>
        public ExtendFilter()
        {
            this.DataSourceIID = Guid.Empty;
        }
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }
        public Type DataType
        {
            get { return _type; }
            set { _type = value; }
        }
        public string FilterValue
        {
            get { return this._FilterValue; }
            set { this._FilterValue = value; }
        }
        public string OperatorString
        {
            get { return this._OperatorString; }
            set { this._OperatorString = value; }
        }
        public int FilterType { get; set; }
        public Guid DataSourceIID { get; set; }
    }
}
