namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 筛选条件优先级
    /// </summary>
    public enum EExportLockFlag
    {
        /// <summary>
        /// 使用报表方案值
        /// </summary>
        CancelAll = 1,
        /// <summary>
        /// 使用（形式或导出）时筛选条件的值
        /// </summary>
        RemainAll = 2,        
        /// <summary>
        /// 以报表方案为准, 剔除已存在的筛选字段
        /// </summary>
        OneAll =3
    }
}
