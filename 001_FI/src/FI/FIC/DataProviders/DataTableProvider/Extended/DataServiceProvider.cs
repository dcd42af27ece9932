using System;
using System.ComponentModel;
using System.Data;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    /// <summary>
    /// Each language value carries its culture name in a Description attribute.
    /// </summary>
    [Serializable]
    public enum EMResouceType
    {
        [Description("En-us")]
        En_us,
        [Description("Zh-cn")]
        Zh_cn
    }

    /// <summary>
    /// Values start at 1, so a default of 0 is no defined log type.
    /// </summary>
    public enum ExtentLogType
    {
        Error = 1,
        Information = 2,
        Waring = 3
    }

    /// <summary>
    /// 用户维度IDataService接口
    /// </summary>
    public interface IDataService
    {

        /// <summary>
        /// 通过内置数据库连接字符串获取
        /// </summary>
        /// <param name="dataConnectionIID"></param>
        /// <param name="sqlText"></param>
        /// <param name="timeOut">SQL是执行超时时间</param>
        /// <returns></returns>
        DataTable GetDataByInnerDataConnection(Guid dataConnectionIID, string sqlText, int timeOut);

        /// <summary>
        /// 写日志
        /// </summary> 
        void WriteLog(string strMess, ExtentLogType logType);

      

        /// <summary>
        /// 是否启用部门权限管
        /// </summary>
        bool EnableDepartmentType { get;}

        /// <summary>
        /// 动态调用对象的属性和方法，实例方法
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters">可变长参数</param>
        /// <returns></returns>
        object Invoke(string name, params object[] parameters);

       

        /// <summary>
        /// 获取锁
        /// </summary>
        /// <param name="resId">资源号</param>
        /// <param name="processId">进程号</param>
        /// <param name="timeout">超时时间</param> 
        bool GetLock(string resId, string processId, int timeout);

        /// <summary>
        /// 释放锁
        /// </summary>
        /// <param name="resId">资源号</param>
        /// <param name="processId">进程号</param> 
        void ReleaseLock(string resId, string processId);
    }

    /// <summary>
    /// 数据服务提供者接口
    /// 任何外部提供数据的数据类都要实现此接口
    /// </summary>
    public interface IDataServiceProvider
    {
        /// <summary>
        /// 服务接口
        /// </summary> 
        IDataService IDataService { set; }
    }
}
