using System.Security;
using System.Security.Permissions;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public enum FilterConditionType
    {
        /// <summary>
        /// 图形缓存
        /// </summary>
        Chart,
        /// <summary>
        /// 数据源中间表
        /// </summary>
        Datatable,
        /// <summary>
        /// Filter applies to both chart cache and data source tables.
        /// </summary>
        Both
    }
}
