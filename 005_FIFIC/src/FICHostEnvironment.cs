using FI.FIC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Threading;

namespace FI.FIC
{
    /// <summary>
    /// FIC运行时环境支持（用于在其他插件中调用FIC的基础功能）
    /// </summary>
    public static class FICHostEnvironment
    {
        #region Private Variables
        /// <summary>
        /// Single host shared across the process. Every wrapper below reads it without a null
        /// check.
        /// </summary>
        private static IFICHost _FICHost;
        /// <summary>
        /// Stored here and never passed to the host, so only this class reads it.
        /// </summary>
        private static bool _RunInServices;
        #endregion
        #region Properties
        /// <summary>
        /// FIC核心运行环境的对象
        /// </summary>
        public static IFICHost FICHost
        {
            get { return _FICHost; }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// 设置运行环境的对象
        /// </summary>
        /// <param name="fichost"></param>
        public static void SetHost(IFICHost fichost)
        {
            // Call this before any other member. Until it runs, every host call throws
            // NullReferenceException. A later call replaces the host for all callers.
            _FICHost = fichost;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="category"></param>
        /// <param name="source"> </param>
        /// <param name="message"></param>
        /// <param name="detail"></param>
        public static void WriteLog(string logType, string category, string source, string message, string detail)
        {
            _FICHost.WriteLog(logType, category, source, message, detail);
        }

        /// <summary>
        /// 异步记录日志（调用方不需要等待日志完成，请确保日志记录所需的信息是异步线程调用时是准确的）
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="category"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="detail"></param>
        public static void WriteLogAsyc(string logType, string category, string source, string message, string detail)
        {
            // Runs on a pool thread after this returns. The arguments are captured now, but the
            // host is read when the item runs.
            ThreadPool.QueueUserWorkItem(
                (e) =>
                {
                    try
                    {
                        // Any exception from the host is discarded, so a failed log write is never
                        // reported to the caller.
                        _FICHost.WriteLog(logType, category, source, message, detail);
                    }
                    catch { }
                }
                );
        }

        /// <summary>
        /// 发送电子邮件
        /// </summary>
        /// <param name="message"></param>
        public static void SendMail(MailMessage message)
        {
            // Synchronous; exceptions from the host reach the caller.
            _FICHost.SendMail(message);
        }

        /// <summary>
        /// 异步发送电子邮件-Fire and Forget（不需要等待发送完成，也不捕获任何异常） 
        /// </summary>
        /// <param name="message"></param>
        public static void SendMailAsyc(MailMessage message)
        {
            // The caller must not dispose or change the MailMessage after this call. The pool
            // thread uses the same instance later.
            ThreadPool.QueueUserWorkItem(
                (e) =>
                {
                    try
                    {
                        // Send failures are swallowed; the caller gets no result and no mail ID.
                        _FICHost.SendMail(message);
                    }
                    catch { }
                }
                );
        }

        /// <summary>
        /// 设置一个数据缓存，如果数据缓存存在，代替原来的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="buffer"></param>
        /// <param name="expirationsecond"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="createTime"></param>
        public static void SetCacheData(string key, byte[] buffer, int expirationsecond, bool slidingExpiration, DateTime createTime)
        {
            // Overwrites any existing entry with the same key. createTime is stored and later
            // returned through GetCacheData.
            _FICHost.SetCacheData(key, buffer, expirationsecond, slidingExpiration, createTime);
        }

        /// <summary>
        /// 设置一个数据缓存，如果数据缓存存在，代替原来的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        /// <param name="expirationsecond"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="createTime"></param>
        public static void SetCacheDataTable(string key, DataTable dt, int expirationsecond, bool slidingExpiration, DateTime createTime)
        {
            _FICHost.SetCacheDataTable(key, dt, expirationsecond, slidingExpiration, createTime);
        }

        /// <summary>
        /// 获取指定KEY的缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ignoreExpired">是否忽略失效数据，如果被标记为失效，返回空</param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        public static byte[] GetCacheData(string key, bool ignoreExpired, ref DateTime createTime)
        {
            // createTime is passed by ref so the host can hand back the entry's creation time with
            // the data.
            return _FICHost.GetCacheData(key, ignoreExpired, ref createTime);
        }

        /// <summary>
        /// 获取指定KEY的缓存的数据表格
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ignoreExpired">是否忽略失效数据，如果被标记为失效，返回空</param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        public static DataTable GetCacheDataTable(string key, bool ignoreExpired, ref DateTime createTime)
        {
            return _FICHost.GetCacheDataTable(key, ignoreExpired, ref createTime);
        }

        /// <summary>
        /// 删除指定的KEY的数据缓存
        /// </summary>
        /// <param name="key"></param>
        public static void RemoveCache(string key)
        {
            _FICHost.RemoveCache(key);
        }

        /// <summary>
        /// 对指定的资源加锁，如果资源已加锁，调用会一直阻塞直到指定资源可用（已解锁） 
        /// </summary>
        /// <param name="resourceid"></param>
        /// <param name="locksecond"></param>
        /// <returns>锁定ID</returns>
        public static string GetResourceLock(string resourceid, int locksecond)
        {
            // Blocks until the resource is free. The returned lock ID is the only handle
            // ReleaseResourceLock accepts.
            return _FICHost.GetResourceLock(resourceid, locksecond);
        }

        /// <summary>
        /// 释放一个资源锁
        /// </summary>
        /// <param name="lockid"></param>
        public static void ReleaseResourceLock(string lockid)
        {
            // Takes the lock ID from GetResourceLock, not the resource ID.
            _FICHost.ReleaseResourceLock(lockid);
        }

        /// <summary>
        /// 获取当前客户编码
        /// </summary>
        /// <returns></returns>
        public static FICCompanyInfo GetCompanyInfo()
        {
            return _FICHost.GetCompanyInfo();
        }

        /// <summary>
        /// 获取系统中用户清单
        /// </summary>
        /// <param name="hasAdmin"></param>
        /// <returns></returns>
        public static FICUserInfo[] GetUsers(bool hasAdmin = false)
        {
            // Same call as the host, but hasAdmin defaults to false here.
            return _FICHost.GetUsers(hasAdmin); 
        }
        /// <summary>
        /// 获取系统中用户清单（其中用户分组和成员的关系丢失）
        /// </summary>
        /// <param name="hasAdmin"></param>
        /// <returns></returns>
        public static FICUserInfo[] GetSimpleUsers(bool hasAdmin)
        {
            return _FICHost.GetSimpleUsers(hasAdmin);             
        }
        
        /// <summary>
        /// 根据用户内部IID查询用户信息
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static FICUserInfo GetUserByIID(string useriid)
        {
            return _FICHost.GetUserByIID(useriid);
        }

        /// <summary>
        /// 根据用户ID ID查询用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static FICUserInfo GetUserByUserID(string userId)
        {
            return _FICHost.GetUserByUserID(userId);
        }

        /// <summary>
        /// 根据用户IID查询用户绑定的电子邮件地址
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static string GetCommUserEmail(string useriid)
        {
            // Named differently from the host method it forwards to, GetUserEmail.
            return _FICHost.GetUserEmail(useriid);
        }
        /// <summary>
        /// 获取当前登录会话相关的用户信息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        public static FICUserInfo GetUserByLoginSessionID(string sessionid)
        {
            // Looks up by web session ID, such as LoginContext.SessionID.
            return _FICHost.GetUserByLoginSessionID(sessionid);
        }
        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Security.License.CompanyLic GetLicense()
        {
            return _FICHost.GetLicense();
        }
        /// <summary>
        /// 发送服务器消息
        /// </summary>
        /// <param name="category"></param>
        /// <param name="msg"></param>
        public static void PostMessage(int category, string msg)
        {
            _FICHost.PostMessage(category, msg);
        }

        /// <summary>
        /// 订阅消息
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        public static void SubscribeMessage(int category, Action<IEnumerable<MessageInformation>> action)
        {
            // The callback receives messages in batches, as a sequence, for the given category.
            _FICHost.SubscribeMessage(category, action);
        }
        #endregion
        #region Properties
        /// <summary>
        /// FRS数据库连接字串
        /// </summary>
        public static string FrsDbConnectionString
        {
            get { return _FICHost.FrsDbConnectionString; }
        }
        /// <summary>
        /// FIC数据库连接字串
        /// </summary>
        public static string FICDbConnectionString
        {
            get { return _FICHost.FICDbConnectionString; }
        }
        /// <summary>
        /// 通用数据库的连接字符串
        /// </summary>
        public static string FICommonDbConnectionString
        {
            get { return _FICHost.FICommonDbConnectionString; }
        }
        /// <summary>
        /// FRS插件是否已安装
        /// </summary>
        public static bool FRSInstalled
        {
            get { return _FICHost.FRSInstalled; }
        }
        /// <summary>
        /// FIC插件是否已安装
        /// </summary>
        public static bool FICInstalled
        {
            get { return _FICHost.FICInstalled; }
        }

        /// <summary>
        /// 产品版本（标准版，专业版，超级版）
        /// </summary>
        public static string ProductEdition
        {
            get { return _FICHost.ProductEdition; }
        }
        /// <summary>
        /// 根据用户IID，查询该用户所属分组的分组ID集合
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static List<string> GetUserGroupIDByUserIID(string userIID)
        {
            return _FICHost.GetUserGroupIDByUserIID(userIID);
        }
        /// <summary>
        /// 根据提供的HttpContext获取相关用户登录上下文的信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static LoginContext GetCurrentLoginContext(System.Web.HttpContext context)
        {
            return _FICHost.GetCurrentLoginContext(context);
        }

        /// <summary>
        /// FIC外部数据库（自定义用户数据库）的连接字符串
        /// </summary>
        public static string FIExternalDBConnectionString
        {
            get { return _FICHost.FIExternalDBConnectionString; }
        }

        /// <summary>
        /// 获取指定用户可见的界面风格的内容
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static string GetStyleDefines(string useriid)
        {
            return _FICHost.GetStyleDefines(useriid);
        }

        /// <summary>
        /// 获取额外的参数信息
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetAdditionalParameter()
        {
            return _FICHost.GetAdditionalParameter();
        }

        /// <summary>
        /// 获取客户配置的数据库连接（多数据库连接支持）
        /// </summary>
        /// <returns></returns>
        public static SpecialDatabaseConnectionInfo[] GetSpecialDatabaseConnections()
        {
            return _FICHost.GetSpecialDatabaseConnections();
        }

        /// <summary>
        /// 获取客户的配置的时区，如果未设置时区，则返回NULL
        /// </summary>
        public static TimeZoneInfo CustomerTimeZoneInfo
        {
            get { return _FICHost.CustomerTimeZoneInfo; }
        }

        /// <summary>
        /// UTC时间转换成为给定的目标时区的时间
        /// </summary>
        /// <param name="utc"></param>
        /// <param name="desttimezone"></param>
        /// <returns></returns>
        public static DateTime UtcToCustomerTime(DateTime utc, TimeZoneInfo desttimezone)
        {
            // Kind must not be Local, or ConvertTimeFromUtc throws. Example: 08:00 UTC into a
            // +08:00 zone gives 16:00.
            return TimeZoneInfo.ConvertTimeFromUtc(utc, desttimezone);
        }

        /// <summary>
        /// UTC时间转换成为本地（客户）时间(如果客户时区未设置，将直接发回UTC时间)
        /// </summary>
        /// <param name="utc"></param>
        /// <returns></returns>
        public static DateTime UtcToCustomerTime(DateTime utc)
        {
            // Reads the host each call, so a change in configuration takes effect at once.
            TimeZoneInfo tzone = FICHostEnvironment.CustomerTimeZoneInfo;

            // When no zone is configured, the value is returned unchanged.
            if (tzone == null)
            {
                return utc;
            }
            else
            {
                return TimeZoneInfo.ConvertTimeFromUtc(utc, tzone);
            }
        }

        /// <summary>
        /// 将客户时间转换成为UTC时间（如果客户时间未设置）
        /// </summary>
        /// <param name="customerTime"></param>
        /// <returns></returns>
        public static DateTime CustomerToUtcTime(DateTime customerTime)
        {
            // Counterpart of UtcToCustomerTime; the same case skips conversion.
            TimeZoneInfo tzone = FICHostEnvironment.CustomerTimeZoneInfo;

            if (tzone == null)
            {
                return customerTime;
            }
            else
            {
                // Example: 16:00 in a +08:00 zone gives 08:00 UTC. Times that the zone skips throw
                // ArgumentException.
                return TimeZoneInfo.ConvertTimeToUtc(customerTime, tzone);
            }
        }

        /// <summary>
        /// 获取当前客户配置的LOGO
        /// </summary>
        /// <returns></returns>
        public static byte[] GetCompanyLogo()
        {
            return _FICHost.GetCompanyLogo();
        }

        /// <summary>
        /// 当前面积单位
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Standard.Units.AreaUnits GetAreaUnit()
        {
            return _FICHost.GetAreaUnit();
        }

        /// <summary>
        /// 当前距离单位
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Standard.Units.DistanceUnits GetDistanceUnit()
        {
            return _FICHost.GetDistanceUnit();
        }

        /// <summary>
        /// 当前速度单位
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Standard.Units.SpeedUnits GetSpeedUnit()
        {
            return _FICHost.GetSpeedUnit();
        }

        /// <summary>
        /// 当前容积单位
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Standard.Units.VolumnUnits GetVolumnUnit()
        {
            return _FICHost.GetVolumnUnit();
        }

        /// <summary>
        /// 当前重量单位
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Standard.Units.WeightUnits GetWeightUnit()
        {
            return _FICHost.GetWeightUnit();
        }

        /// <summary>
        /// 宿主平台的信息
        /// </summary>
        public static PlatForms HostPlatForm
        {
            get { return _FICHost.HostPlatForm; }
        }

        /// <summary>
        /// 当前系统的默认语言
        /// </summary>
        public static string DefaultLanguageId
        {
            get { return _FICHost.DefaultLanguageId; }
        }

        /// <summary>
        /// 系统可用的语言编码
        /// </summary>
        public static KeyValuePair<string, string>[] SupportedLanguages
        {
            get { return _FICHost.SupportedLanguages; }
        }

        /// <summary>
        /// 是否运行在无人值守下
        /// </summary>
        public static bool RunInServices {
            // Plain static flag set by the process. It is not read from the host and needs no
            // SetHost.
            get { return _RunInServices; }
            set { _RunInServices = value; }
        }

        /// <summary>
        /// 获取系统中可以被调用的特定的全局过滤器定义
        /// </summary>
        /// <returns></returns>
        public static SpecialGlobalFilterInfo[] GetSpecialGlobalFilters()
        {
            return _FICHost.GetSpecialGlobalFilters();
        }

        /// <summary>
        /// 获取指定用户配置的全局过滤器的值
        /// </summary>
        /// <param name="useriid"></param>
        /// <param name="filterid"></param>
        /// <returns></returns>
        public static object[] GetSpecialGlobalFilterValuesByUser(string useriid,string filterid)
        {
            // The filter ID is a string here, matching SpecialGlobalFilterInfo.IID.
            return _FICHost.GetSpecialGlobalFilterValuesByUser(useriid, filterid);
        }

        /// <summary>
        /// 获取当面用户可以使用过滤器模板
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static FilterTemplateInfo[] GetFilterTemplates(string useriid)
        {
            return _FICHost.GetFilterTemplates(useriid);
        }

        /// <summary>
        /// 获取某个过滤器模板中应用的值
        /// </summary>
        /// <param name="useriid"></param>
        /// <param name="filterid"></param>
        /// <returns></returns>
        public static object[] GetFilterValues(string useriid,int filterid)
        {
            // The filter ID is an int here, matching FilterTemplateInfo.IID.
            return _FICHost.GetFilterValues(useriid, filterid);
        }

        /// <summary>
        /// 是否能导出数据到文件
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static bool CanExportToFile(string useriid)
        {
            return _FICHost.CanExportToFile(useriid);
        }

        /// <summary>
        /// 写入导出的审计行为
        /// </summary>
        /// <param name="useriid">导出的用户</param>
        /// <param name="doctype">表单编码</param>
        /// <param name="docid">表单名称</param>
        /// <param name="notes">操作步骤说明</param>
        /// <param name="filename">导出最终文件路径</param>
        /// <param name="filetype">导出的文件类型</param>
        /// <param name="filedata">导出的原始数据</param>
        public static void WriteExportAuditTrail(string useriid, string doctype, string docid, string notes, string filename, string filetype, byte[] filedata)
        {
            // Stores the raw exported bytes alongside the file path and type.
            _FICHost.WriteExportAuditTrail(useriid, doctype, docid, notes, filename, filetype, filedata);
        }

        /// <summary>
        /// 发送SMS短信，返回发送的短信ID
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourceid"></param>
        /// <param name="sendingnumber"></param>
        /// <param name="receiverphonenumber"></param>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static long SendSMS(string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender)
        {
            // The returned ID is the key for GetSMSStatus.
            return _FICHost.SendSMS(source, sourceid, sendingnumber, receiverphonenumber, message, sender);
        }

        /// <summary>
        /// 查询SMS短信的发送状态
        /// </summary>
        /// <param name="smsid"></param>
        /// <returns></returns>
        public static int GetSMSStatus(long smsid)
        {
            return _FICHost.GetSMSStatus(smsid);
        }

        /// <summary>
        /// 发送EMAIL电子邮件
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static long SendEMail(MailMessage message)
        {
            // Unlike SendMail, this returns an ID to pass to GetEmailStatus.
            return _FICHost.SendEMail(message);
        }

        /// <summary>
        /// 获取电子邮件的发送状态
        /// </summary>
        /// <param name="mailid"></param>
        /// <returns></returns>
        public static int GetEmailStatus(long mailid)
        {
            return _FICHost.GetEmailStatus(mailid);
        }

        #endregion

    }
}
