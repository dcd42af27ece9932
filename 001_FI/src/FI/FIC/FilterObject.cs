/*
 * Data holders for filter management: global filters, a list of data tables, and per-table filter
 * groups, plus a save payload carrying the same filters for a user. Only FilterDataTypeString does
 * any work, turning the numeric data type into a display name.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;

namespace FI.FIC
{
    public class FilterObject
    {
        public FilterManagementItem[] GlobalFilters { get; set; }
        public DataTableManagementItem[] DataTableList { get; set; }
        public TableFilterObject[] TableFilters { get; set; }
    }

    public class DataTableManagementItem
    {
        public string IID { get; set; }
        public string Name { get; set; }
    }

    public class FilterManagementItem
    {
        public string IID { get; set; }
        public string FilterName { get; set; }
        public int FilterType { get; set; }//0 global,other table
        /// <summary>
        /// Stored separately from FilterType; nothing here keeps the two in step.
        /// </summary>
        public string FilterTypeString { get; set; }
        public string FieldName { get; set; }
        public int FilterDataType { get; set; }
        /// <summary>
        /// Maps FilterDataType to its DBDataType member name, returning null when no member has
        /// that value, and drops a leading "dt"; a member named dtAbc would give Abc, while names
        /// without the prefix come back unchanged.
        /// </summary>
        public string FilterDataTypeString 
        { 
            get 
            {
                string eFilterDataType = Enum.GetName(typeof(DBDataType), FilterDataType);
                if (null == eFilterDataType)
                {
                    return null;
                }
                if (eFilterDataType.StartsWith("dt"))
                {
                    return eFilterDataType.Substring(2, eFilterDataType.Length - 2);
                }
                return eFilterDataType;
            } 
        }
        public string FilterCondition { get; set; }
        public string FilterValue { get; set; }
        public string PluginID { get; set; }

    }

    public class SaveFilterObject
    {
        public string UserIID { get; set; }
        public int Type { get; set; } //0full，1partial
        public FilterManagementItem[] GlobalFilter { get; set; }
        public TableFilterObject[] TableFilters { get; set; }
    }

    public class TableFilterObject
    {
        public string TableIID { get; set; }
        public string TableName { get; set; }
        public FilterManagementItem[] Filters { get; set; }
    }
}
