using System;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 区域公式运算类型
    /// </summary>
    [Serializable]
    public enum OprType
    {
        /// <summary>
        /// 乘法运算
        /// </summary>
        Multiple,
        /// <summary>
        /// 除
        /// </summary>
        Divide,
        /// <summary>
        /// 无运算
        /// </summary>
        None
    }
}
