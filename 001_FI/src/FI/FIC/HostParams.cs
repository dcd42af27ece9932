/*
 * Reads string settings that the host supplies through FICHostEnvironment.GetAdditionalParameter
 * and exposes them as static properties, some turned into booleans. Each property read fetches the
 * dictionary again, with nothing cached. A missing key yields an empty string, so the boolean
 * properties are false when unset.
 */
using System;

namespace FI.FIC
{
    public class HostParams
    {
        /// <summary>
        /// Looks up paramCode with the dictionary's own key comparison. An absent key gives ""
        /// instead of throwing.
        /// </summary>
        static string GetStringParameter(string paramCode)
        {
            var dict = FICHostEnvironment.GetAdditionalParameter();
            if (dict.ContainsKey(paramCode))
            {
                //Host环境变量不管有没有，我们认为都不是问题
                return dict[paramCode];
            }
            return "";
        }
        //Connector授权令牌
        public static string ConnectorToken { get { return GetStringParameter("ConnectorToken"); } }
        //连接器服务地址
        public static string ConnectorServer { get { return GetStringParameter("ConnectorServer"); } }
        //Ldap连接器ID
        public static string LdapAgentID { get { return GetStringParameter("LdapAgentID"); } }
        //Ldap连接器授权令牌
        public static string LdapAgentToken { get { return GetStringParameter("LdapAgentToken"); } }
        //是否使用了LDAP
        public static bool CanUseConnectorLDAP
        {
            get
            {
                // Only the exact text "1" turns this on; "true" or " 1" give false. The properties
                // below differ: they accept "true" in any case.
                return GetStringParameter("CanUseConnectorLDAP") == "1";
            }
        }
        /// <summary>
        /// 是否使用了确认度功能；
        /// </summary>
        public static bool CanUseAcceptance
        {
            get
            {
                // Case-insensitive match on "true": "TRUE" enables it, while "1" or "yes" does
                // not. An unset value gives "" and so false.
                return GetStringParameter("CanUseAcceptance").Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// 确认度是否是必填项
        /// </summary>
        public static bool AcceptanceNeeds
        {
            get
            {
                return GetStringParameter("AcceptanceNeeds").Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// 租户ID
        /// </summary>
        public static string AzureTenantID
        {
            get { return GetStringParameter("AzureTenantID"); }
        }
        /// <summary>
        /// 应用程序id
        /// </summary>
        public static string AzureApplicationID
        {
            get { return GetStringParameter("AzureApplicationID"); }
        }
        /// <summary>
        /// IDP服务地址
        /// </summary>
        public static string ForesightIDPServiceAddress
        {
            get { return GetStringParameter("ForesightIDPServiceAddress"); }
        }
        /// <summary>
        /// 应用客户端机密
        /// </summary>
        public static string AzureClientSecret
        {
            get { return GetStringParameter("AzureClientSecret"); }
        }

        /// <summary>
        /// 是否一直显示
        /// </summary>
        public static bool AcceptanceAlwaysShow
        {
            get
            {
                return GetStringParameter("AcceptanceAlwaysShow").Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// 确认度显示文本
        /// </summary>
        public static string AcceptanceText
        {
            get { return GetStringParameter("AcceptanceText"); }
        }
    }
}
