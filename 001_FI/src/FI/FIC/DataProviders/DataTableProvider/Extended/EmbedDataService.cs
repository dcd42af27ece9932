/*
 * Implements IDataService for code running inside the host. It runs SQL through a stored data
 * connection by wrapping the SQL in a one-off table structure and a data table provider. It also
 * writes host log entries, exposes the department-type setting with caching, lets callers reach
 * its own members by name through reflection, and hands resource locks to ResourceMutex.
 */
using System;
using System.Data;
using System.Reflection;
using Zenlanix.Log;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    /// <summary>
    /// 一期由主程序实现
    /// 当前作为一个临时的实现方式,
    /// </summary>
    internal class EmbedDataService : IDataService
    {
        #region IDataService 成员
        /// <summary>
        /// 用系统定义好的数据连接获得数据
        /// </summary>
        /// <param name="dataConnectionIID"></param>
        /// <param name="sqlText"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public DataTable GetDataByInnerDataConnection(Guid dataConnectionIID, string sqlText, int timeOut)
        {

            DataTable dt = null;
            // The connection is looked up by the id's string form; no match ends in the
            // NullReferenceException below rather than an empty result.
            var dlcdataconn = Models.DataConnectionManager.GetDataConnection(dataConnectionIID.ToString(), null);
            if(dlcdataconn != null)
            {
                //密文转明文
                Models.DataTableSecurity.DecryptDataConnection(dlcdataconn);

                // The structure exists only for this call: it holds a fresh IID, the decrypted
                // connection and the SQL text as given.
                var tableStructure = new Contracts.DataObjects.BLObject.DataTableStructure()
                {
                    IID = Guid.NewGuid().ToString(),
                    DataConnection = dlcdataconn,
                    DataTableSQL = sqlText,
                    IsAdvancedSql = true
                };

                // The provider is disposed after loading, so the data is copied first to stay
                // usable afterwards; a null result gives null.
                using(var provider = FDataTableProvider.Create(tableStructure, Guid.Empty))
                {
                    DataTableResult result = provider.LoadData(true, timeOut, false);
                    dt = result != null ? result.Data.Copy() : null;
                }
            }
            else
            {
                throw new System.NullReferenceException("DataConnection");
            }
            return dt;

        }

        /// <summary>
        /// 写系统日志
        /// </summary>
        /// <param name="strMess"></param>
        /// <param name="logType"></param>
        public void WriteLog(string strMess, ExtentLogType logType)
        {
            // Any failure while logging is swallowed, so this never throws to the caller.
            // Information maps to the Info level, Waring to Waring and every other value to Error,
            // and the message is prefixed with the local time.
            try
            {
                var logContent = string.Format("{0} : {1} \r\n", DateTime.Now.ToString(), strMess);
                switch(logType)
                {
                    case ExtentLogType.Information:
                        FICHostEnvironment.WriteLogAsyc("Info", "ZALVITRA", string.Format("{0}.WriteLog", this.GetType().FullName), logContent, "");
                        break;
                    case ExtentLogType.Waring:
                        FICHostEnvironment.WriteLogAsyc("Waring", "ZALVITRA", string.Format("{0}.WriteLog", this.GetType().FullName), logContent, "");
                        break;
                    default:
                        FICHostEnvironment.WriteLogAsyc("Error", "ZALVITRA", string.Format("{0}.WriteLog", this.GetType().FullName), logContent, "");
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Null until first read; both a successful read and a read that throws (stored as false)
        /// are cached, so only the first access per instance touches FICParams.
        /// </summary>
        bool? _EnableDepartmentType = null;
        /// <summary>
        /// 是否启用了资源分类,以分类为基础计算机构成员的时候，需要启用资源分类
        /// </summary>
        public bool EnableDepartmentType
        {

            get
            {
                try
                {
                    if(_EnableDepartmentType == null)
                    {
                        _EnableDepartmentType = FICParams.EnableDepartmentType;
                    }
                }
                catch
                {
                    _EnableDepartmentType = false;
                }

                return _EnableDepartmentType.Value;

            }
        }

        /// <summary>
        /// Case-insensitive late binding over this object's public instance methods, fields and
        /// properties; an unknown name makes reflection throw.
        /// </summary>
        public object Invoke(string name, params object[] parameters)
        {
            return GetType().InvokeMember(name, BindingFlags.IgnoreCase
                | BindingFlags.Instance | BindingFlags.Public
                | BindingFlags.InvokeMethod | BindingFlags.GetField | BindingFlags.GetProperty,
                null, this, parameters);

        }

        /// <summary>
        /// Both lock calls pass their arguments straight to ResourceMutex.
        /// </summary>
        public bool GetLock(string resId, string processId, int timeout)
        {
            return ResourceMutex.GetLock(resId, processId, timeout);
        }

        public void ReleaseLock(string resId, string processId)
        {
            ResourceMutex.ReleaseLock(resId, processId);
        }
        #endregion IDataService 成员
    }
}
