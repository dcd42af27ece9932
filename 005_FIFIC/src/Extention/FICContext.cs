/*
 * Holds a single settable user IID that is handed to extension data providers through Init; the
 * class is serializable and sealed.
 */
using System;


namespace FI.FIC.Extention
{
    /// <summary>
    /// FIC插件服务上下文（如果实现IFICExtService，使用该上下文参数）
    /// </summary>
    /// 
    [Serializable]
    public sealed class FICContext
    {
        /// <summary>
        /// 提供服务用户数据库中的程序执行存储过程所属用户
        /// </summary>
        public string UserIID
        {
            get;
            set;
        }
    }
}
