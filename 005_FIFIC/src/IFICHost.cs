using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Web;

namespace FI.FIC
{
    /// <summary>
    /// FIC运行时环境相关的接口定义
    /// </summary>
    public interface IFICHost
    {
        #region Methods
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="category"></param>
        /// <param name="source"> </param>
        /// <param name="message"></param>
        /// <param name="detail"></param>
        void WriteLog(string logType, string category, string source, string message, string detail);

        /// <summary>
        /// 发送电子邮件
        /// </summary>
        /// <param name="message"></param>
        void SendMail(MailMessage message);

        /// <summary>
        /// 设置一个数据缓存，如果数据缓存存在，代替原来的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="buffer"></param>
        /// <param name="expirationsecond"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="createTime"></param>
        void SetCacheData(string key, byte[] buffer, int expirationsecond, bool slidingExpiration, DateTime createTime);

        /// <summary>
        /// 获取指定KEY的缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ignoreExpired">是否忽略失效数据，如果被标记为失效，返回空</param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        byte[] GetCacheData(string key, bool ignoreExpired, ref DateTime createTime);
        
        /// <summary>
        /// 设置一个数据缓存，如果数据缓存存在，代替原来的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        /// <param name="expirationsecond"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="createTime"></param>
        void SetCacheDataTable(string key, DataTable dt, int expirationsecond, bool slidingExpiration, DateTime createTime);

        /// <summary>
        /// 获取指定KEY的缓存的数据表格
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ignoreExpired">是否忽略失效数据，如果被标记为失效，返回空</param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        DataTable GetCacheDataTable(string key, bool ignoreExpired, ref DateTime createTime);

        /// <summary>
        /// 删除指定的KEY的数据缓存
        /// </summary>
        /// <param name="key"></param>
        void RemoveCache(string key);

        /// <summary>
        /// 对指定的资源加锁，如果资源已加锁，调用会一直阻塞直到指定资源可用（已解锁） 
        /// </summary>
        /// <param name="resourceid"></param>
        /// <param name="locksecond"></param>
        /// <returns>锁定ID</returns>
        string GetResourceLock(string resourceid,int locksecond);

        /// <summary>
        /// 释放一个资源锁
        /// </summary>
        /// <param name="lockid"></param>
        void ReleaseResourceLock(string lockid);

        /// <summary>
        /// 获取当前客户编码
        /// </summary>
        /// <returns></returns>
        FICCompanyInfo GetCompanyInfo();

        /// <summary>
        /// 获取系统中用户清单
        /// </summary>
        /// <param name="hasAdmin"></param>
        /// <returns></returns>
        FICUserInfo[] GetUsers(bool hasAdmin);
        /// <summary>
        /// 获取系统中用户清单（其中用户分组和成员的关系丢失）
        /// </summary>
        /// <param name="hasAdmin"></param>
        /// <returns></returns>
        FICUserInfo[] GetSimpleUsers(bool hasAdmin);

        /// <summary>
        /// 根据用户内部IID查询用户信息
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        FICUserInfo GetUserByIID(string useriid);

        /// <summary>
        /// 根据用户ID ID查询用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        FICUserInfo GetUserByUserID( string userId);
        
        /// <summary>
        /// 根据用户IID查询用户绑定的电子邮件地址
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        string GetUserEmail(string useriid);

        /// <summary>
        /// 获取当前登录会话相关的用户信息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        FICUserInfo GetUserByLoginSessionID(string sessionid);

        /// <summary>
        /// 根据提供的HttpContext获取相关用户登录上下文的信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        LoginContext GetCurrentLoginContext(HttpContext context);
        

        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <returns></returns>
        Zenlanix.Security.License.CompanyLic GetLicense();

        /// <summary>
        /// 发送服务器消息
        /// </summary>
        /// <param name="category"></param>
        /// <param name="msg"></param>
        void PostMessage(int category, string msg);

        /// <summary>
        /// 订阅消息
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        void SubscribeMessage(int category,Action<IEnumerable<MessageInformation>> action);
        #endregion Methods

        /// <summary>
        /// 产品版本（标准版，专业版，超级版）
        /// </summary>
        string ProductEdition { get; }

        /// <summary>
        /// FRS插件是否已安装
        /// </summary>
        bool FRSInstalled { get; }
        /// <summary>
        /// FIC插件是否已安装
        /// </summary>
        bool FICInstalled { get; }
        /// <summary>
        /// FIC数据库连接字串
        /// </summary>
        string FICDbConnectionString { get; }
        /// <summary>
        /// FRS数据库连接字串
        /// </summary>
        string FrsDbConnectionString { get; }
        /// <summary>
        /// 通用数据库的连接字符串
        /// </summary>
        string FICommonDbConnectionString { get; }

        /// <summary>
        /// 根据用户IID，查询该用户所属分组的分组ID集合
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        List<string> GetUserGroupIDByUserIID(string userIID);


        /// <summary>
        /// FIC外部数据库（自定义用户数据库）的连接字符串
        /// </summary>
        string FIExternalDBConnectionString { get; }

        /// <summary>
        /// 获取客户配置的数据库连接（多数据库连接支持）
        /// </summary>
        /// <returns></returns>
        SpecialDatabaseConnectionInfo[] GetSpecialDatabaseConnections();
        /// <summary>
        /// 获取系统中可以被调用的特定的全局过滤器定义
        /// </summary>
        /// <returns></returns>
        SpecialGlobalFilterInfo[] GetSpecialGlobalFilters();

        /// <summary>
        /// 获取指定用户配置的全局过滤器的值
        /// </summary>
        /// <param name="useriid"></param>
        /// <param name="filterid"></param>
        /// <returns></returns>
        object[] GetSpecialGlobalFilterValuesByUser(string useriid, string filterid);
        /// <summary>
        /// 获取当面用户可以使用过滤器模板
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        FilterTemplateInfo[] GetFilterTemplates(string useriid);

        /// <summary>
        /// 获取某个过滤器模板中应用的值
        /// </summary>
        /// <param name="useriid"></param>
        /// <param name="filterid"></param>
        /// <returns></returns>
        object[] GetFilterValues(string useriid, int filterid);
        /// <summary>
        /// 获取指定用户可见的界面风格的内容
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        string GetStyleDefines(string useriid);
        /// <summary>
        /// 获取额外的参数信息
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetAdditionalParameter();

        /// <summary>
        /// UTC偏移量
        /// </summary>
        TimeSpan BaseUtcOffset { get; }      

        /// <summary>
        /// 获取客户的配置的时区，如果未设置时区，则返回NULL
        /// </summary>
        TimeZoneInfo CustomerTimeZoneInfo { get; }

        /// <summary>
        /// 获取当前客户配置的LOGO
        /// </summary>
        /// <returns></returns>
        byte[] GetCompanyLogo();

        /// <summary>
        /// 当前面积单位
        /// </summary>
        /// <returns></returns>
        Zenlanix.Standard.Units.AreaUnits GetAreaUnit();

        /// <summary>
        /// 当前距离单位
        /// </summary>
        /// <returns></returns>
        Zenlanix.Standard.Units.DistanceUnits GetDistanceUnit();

        /// <summary>
        /// 当前速度单位
        /// </summary>
        /// <returns></returns>
        Zenlanix.Standard.Units.SpeedUnits GetSpeedUnit();

        /// <summary>
        /// 当前容积单位
        /// </summary>
        /// <returns></returns>
        Zenlanix.Standard.Units.VolumnUnits GetVolumnUnit();

        /// <summary>
        /// 当前重量单位
        /// </summary>
        /// <returns></returns>
        Zenlanix.Standard.Units.WeightUnits GetWeightUnit();

        /// <summary>
        /// 宿主平台的信息
        /// </summary>
        PlatForms HostPlatForm
        {
            get;
        }

        /// <summary>
        /// 当前系统的默认语言
        /// </summary>
        string DefaultLanguageId
        {
            get;
        }

        /// <summary>
        /// 系统可用的语言编码
        /// </summary>
        KeyValuePair<string, string>[] SupportedLanguages
        {
            get;
        }

        /// <summary>
        /// 是否能导出数据到文件
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        bool CanExportToFile(string useriid);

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
        void WriteExportAuditTrail(string useriid, string doctype, string docid, string notes, string filename, string filetype, byte[] filedata);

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
        long SendSMS(string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender);

        /// <summary>
        /// 查询SMS短信的发送状态
        /// </summary>
        /// <param name="smsid"></param>
        /// <returns></returns>
        int GetSMSStatus(long smsid);

        /// <summary>
        /// 发送EMAIL电子邮件
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        long SendEMail(MailMessage message);

        /// <summary>
        /// 获取电子邮件的发送状态
        /// </summary>
        /// <param name="mailid"></param>
        /// <returns></returns>
        int GetEmailStatus(long mailid);
    }

    /// <summary>
    /// 多语言支持环境中可以选择的语言
    /// </summary>
    public enum ResourceLanguages
    {
        /// <summary>
        /// 美国英语
        /// </summary>
        English = 0,
        /// <summary>
        /// 中国简体汉字
        /// </summary>
        Chinese = 1,
        /// <summary>
        /// 法语
        /// </summary>
        French = 2
    }

    /// <summary>
    /// 宿主平台
    /// </summary>
    public enum PlatForms
    {
        /// <summary>
        /// FI.FIC.运行环境
        /// </summary>
        FIC = 0,
        /// <summary>
        /// FI.Fleet.运行环境
        /// </summary>
        Fleet = 1,
        /// <summary>
        /// FI.IATC.运行环境
        /// </summary>
        IATC = 2,
        ServerApp,
        Finance,
        PC,
        WeltaVex,
    }
}
