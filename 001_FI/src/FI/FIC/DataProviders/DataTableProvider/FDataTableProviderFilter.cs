/*
 * Describes a filter condition as a tree: a leaf names a field, data type, operator and value, and
 * a node with Items groups child filters joined by AND or OR. Two recursive checks walk the tree:
 * IsValid looks for any leaf with a field name, and CannotAccessAnything looks for any leaf whose
 * field name is a fixed marker meaning no permission is configured.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FI.FIC.DataProviders.DataTableProvider
{

    public   class FDataTableProviderFilter
    {
        /// <summary>
        /// Both lists start empty and the operator defaults to Equal with AND logic, so a new
        /// filter is an invalid leaf until FieldName is set.
        /// </summary>
        public FDataTableProviderFilter()
        {
            FieldName =string.Empty; 
            Values = new List<object>();
            Operator = FilterOperator.Equal;
            Value = null;
            IsAndLogical = true;
            DataType = DBDataType.String;
            Items = new List<FDataTableProviderFilter>();
        }

        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName { get; set; }

        public DBDataType DataType { get; set; }

        /// <summary>
        /// 条件起效方式 默认等于
        /// </summary>
        public FilterOperator Operator { get; set; }

        /// <summary>
        /// 过滤字段值，如果为集合则可使用分号连接
        /// </summary>
        public object Value { get; set; }

        public List<object> Values { get; private set; }


        /// <summary>
        /// 是否为“且”逻辑，默认都是且，需要同时满足记录要求
        /// </summary>
        public bool IsAndLogical { get; set; }

        /// <summary>
        /// 用于多个过滤嵌套逻辑时的分别放置
        /// </summary>
        public List<FDataTableProviderFilter> Items { get; private set; }


        /// <summary>
        /// A group's own FieldName is ignored. A group with leaves named "Amount" and "" is valid
        /// because one leaf has a name, while a group whose leaves all lack names is not.
        /// </summary>
        private bool IsValidFilter(FDataTableProviderFilter filter)
        {
            if (filter.Items.Count == 0)
                return !string.IsNullOrEmpty(filter.FieldName);
            return filter.Items.Select(f => IsValidFilter(f)).Any(b => b);
        }

        public bool IsValid
        {
            get { return IsValidFilter(this); }
        }

        /// <summary>
        /// 没有对于数据集和过滤器的权限配置的标识
        /// 当为true时，表示关联数据集和过滤器都为空
        /// </summary>
        private bool CannotAccessAnything_(FDataTableProviderFilter filter)
        {
            if (filter == null)
                return false;

            // The marker must match exactly under ordinal comparison, so any difference in case or
            // spacing does not count.
            if (filter.Items.Count == 0)
                return string.CompareOrdinal(filter.FieldName, "[CannotAccessDTOrGlobalFilter]") == 0;

            return filter.Items.Any(CannotAccessAnything_);
        }

        public bool CannotAccessAnything
        {
            get
            {
                return CannotAccessAnything_(this);
            }
        }

    }
}
