using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC
{
    /// <summary>
    /// 代表一个FIC内部的一个用户
    /// </summary>
    public class FICUserInfo
    {
        /// <summary>
        /// 内部唯一编码
        /// </summary>
        public string IID
        {
            // Internal unique key. Host lookups such as GetUserByIID, GetUserEmail and the filter
            // queries take this value, not ID.
            get;
            set;
        }
        /// <summary>
        /// 用户登录ID
        /// </summary>
        public string ID
        {
            // Login name. GetUserByUserID looks users up by this value.
            get;
            set;
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 电子邮件地址
        /// </summary>
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// 用户账号是否激活
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }
        /// <summary>
        /// 用户账户是否被锁定
        /// </summary>
        public bool IsLocked
        {
            get;
            set;
        }

        /// <summary>
        /// 用户移动电话
        /// </summary>
        public string Mobile
        {
            get;
            set;
        }
        /// <summary>
        /// 工作电话
        /// </summary>
        public string BusinessPhone
        {
            get;
            set;
        }

        /// <summary>
        /// 用户配置的语言
        /// </summary>
        public string UserLanguage
        {
            // Language code for this user, kept as a free string. It is not tied to
            // ResourceLanguages.
            get;
            set;
        }
        /// <summary>
        /// 用户配置的时区
        /// </summary>
        public string UserTimeZone
        {
            get;
            set;
        }

        /// <summary>
        /// 用户类型
        /// </summary>
        public FICUserTypes UserType
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Notes
        {
            get;
            set;
        }

        /// <summary>
        /// 用户默认PC页面IID
        /// </summary>
        public string DefaultWspIID
        {
            // IID of the default PC page. DefaultMobileWspIID holds the mobile one separately.
            get;
            set;
        }
        /// <summary>
        /// 用户默认移动页面IID
        /// </summary>
        public string DefaultMobileWspIID
        {
            get;
            set;
        }
        /// <summary>
        /// 是否有权限导出文件
        /// </summary>
        public bool CanExportFile
        {
            // Starts as true, so a user built without setting this flag is allowed to export.
            get;
            set;
        } = true;
    }

}
