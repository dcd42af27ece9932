namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 子节点类型
    /// </summary>
    public enum EChildNodeType
    {
        /// <summary>
        /// 所有的节点
        /// </summary>
        All = 1,
        /// <summary>
        /// 非父节点
        /// </summary>
        Leaves = 2,
        /// <summary>
        /// 父节点
        /// </summary>
        NonLeaves = 3
    }

    /// <summary>
    /// 数据维度IID权限管理 
    /// </summary>
    internal enum EDataTableAccessRightType
    {
        /// <summary>
        /// Full, no, or limited access to a data table by IID.
        /// </summary>
        FullAccess,
        None,
        LimetedAccess
    }
}
