namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// No explicit values are set, so reordering members changes their stored numbers.
    /// </summary>
    public enum BatchPrintType
    {
        /// <summary>
        /// 全部
        /// </summary>
        ALL,
        /// <summary>
        /// 本机构
        /// </summary>
        DEPARTMENT,
        /// <summary>
        /// 本部门
        /// </summary>
        LOCATION,
    }
}
