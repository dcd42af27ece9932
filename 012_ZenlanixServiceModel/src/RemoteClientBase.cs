/*
 * Supplies the defaults shared by remote clients built on ServiceClientBase: binary data format,
 * Silverlight client type, application name ForesightClient and a timeout of 100. The login
 * session id is empty unless one is given. GetNetChannel turns ServiceAddress and Timeout into a
 * channel, through the static ClientChannelProvider when one is set and otherwise through
 * ForesightHttpChannel. WorkingCompanyID keeps its value as a request header, so it travels with
 * the other headers instead of in a field.
 */
using System.Collections.Generic;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// N层远程访问构造客户端.
    /// </summary>
    public abstract class RemoteClientBase
        : ServiceClientBase
    {
        /// <summary>
        ///  工作公司在Http头部的名称.
        /// </summary>
        private const string WORKING_COMPANY_HEADER = "WorkingCompanyID";

        /// <summary>
        /// 超时时间.
        /// </summary>
        private const int TIMEOUT = 100;

        /// <summary>
        ///  客户端创建通道的提供者.
        /// </summary>
        public static IClientChannelProvider ClientChannelProvider
        {
            set;
            get;
        }

        /// <summary>
        /// 初始化.
        /// </summary>
        /// <param name="url">Url.</param>
        /// <param name="loginsessionid">登录口令.</param>
        public RemoteClientBase(string url, string loginsessionid)
        {
            this.ClientType = ClientTypes.Silverlight;
            this.DataFormat = DataTransFormat.Binary;
            ServiceAddress = url;
            this.LoginSessionID = loginsessionid;
            this.AppName = "ForesightClient";
            this.Timeout = TIMEOUT;
        }

        /// <summary>
        /// 缺省情况下,无口令.
        /// </summary>
        /// <param name="url"></param>
        public RemoteClientBase(string url)
        {
            this.DataFormat = DataTransFormat.Binary;
            this.ClientType = ClientTypes.Silverlight;
            this.Timeout = TIMEOUT;
            this.AppName = "ForesightClient";
            ServiceAddress = url;
            this.LoginSessionID = string.Empty;
        }

        /// <summary>
        /// 无参的构造方法.
        /// </summary>
        public RemoteClientBase()
        {
            // No URL is taken here, so ServiceAddress keeps whatever the base class gives it until
            // it is set.
            this.DataFormat = DataTransFormat.Binary;
            this.ClientType = ClientTypes.Silverlight;
            this.Timeout = TIMEOUT;
            this.AppName = "ForesightClient";
            this.LoginSessionID = string.Empty;
        }

        /// <summary>
        /// 创建网络通道.
        /// </summary>
        /// <returns>网络通道实例.</returns>
        protected override INetChannel GetNetChannel()
        {
            if (ClientChannelProvider != null)
            {
                // ClientChannelProvider is static, so assigning it changes how channels are
                // created for every RemoteClientBase instance at once.
                return ClientChannelProvider.CreateNetChannel(ServiceAddress, Timeout);
            }
            else
            {
                // Timeout is passed through unchanged. ForesightHttpChannel reads it as seconds,
                // so the default 100 becomes a 100000 ms limit for each network step.
                return new ForesightHttpChannel(ServiceAddress) { Timeout = Timeout };
            }
        }

        /// <summary>
        /// 工作公司编号.
        /// </summary>
        public string WorkingCompanyID
        {
            get
            {
                foreach (var item in this.Headers)
                {
                    // Header names are matched ignoring case. The first match wins, and null means
                    // no such header exists.
                    if (string.Compare(item.Key, WORKING_COMPANY_HEADER, true) == 0)
                    {
                        return item.Value;
                    }
                }
                return null;
            }
            set
            {
                foreach (var item in this.Headers)
                {
                    if (string.Compare(item.Key, WORKING_COMPANY_HEADER, true) == 0)
                    {
                        // Only the first case-insensitive match is removed, and the loop stops at
                        // once because the collection it enumerates has just changed.
                        this.Headers.Remove(item);
                        break;
                    }
                }
                // The new header is added after the removal, so one entry for this name remains
                // when there was at most one before.
                this.AddHeader(WORKING_COMPANY_HEADER, value);
            }
        }
    }
}
