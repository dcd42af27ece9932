/*
 * Holds the LDAP filter templates and attribute names that the other parts of FILdapConnection
 * share. Templates containing {0} are filled with String.Format. Callers first pass user text
 * through EscapeFilterValue, or for objectGUID use the byte-escaped form from GuidToHexString, so
 * characters such as '(' or '*' reach the server escaped rather than as filter syntax. The
 * extractors match attribute names against the server's response ignoring case, so the lowercase
 * spellings here still match names such as displayName or memberOf as the server returns them.
 */
using System;
using System.DirectoryServices.Protocols;

namespace Zenlanix.Net.Ldap
{
    partial class FILdapConnection
    {
        /// <summary>
        /// With a null base DN and base scope this filter matches the single RootDSE entry, which
        /// is how LoadRootDSE and GetDefaultNamingContext read the naming contexts.
        /// </summary>
        private const string SEARCH_ALL = "(objectClass=*)";

        // 按登陆账号搜索，不带搜索路径
        private const String SEARCH_USER_ID = "(&(objectClass=user)(sAMAccountName={0}))";
        // 按照GUID搜索
        private const String SEARCH_USER_GUID = "(&(objectClass=user)(objectGUID={0}))";
        // 按照CN值搜索
        private const String SEARCH_USER_CN = "(&(objectClass=user)(cn={0}))";
        // 按照UserPrincipalName(登陆账号)值搜索
        private const String SEARCH_USER_UPN = "(&(objectClass=user)(userPrincipalName={0}))";
        // 所有用户
        private const String SEARCH_USER = "(&(objectClass=user))";
        // 高级搜索，支持CN, 登陆账号, 名，姓，显示名，
        private const String SEARCH_USER_ADV = "(&(objectClass=user)(|(cn={0})(sAMAccountName={0})(givenName={0})(sn={0})(displayName={0})(name={0})(userPrincipalName={0})))";

        // 搜索群组
        // 按照设置的CN值搜索
        private const String SEARCH_GROUP_CN = "(&(objectClass=group)(cn={0}))";
        // 所有群组
        private const String SEARCH_GROUP = "(&(objectClass=group))";
        // 按照GUID搜索
        private const String SEARCH_GROUP_GUID = "(&(objectClass=group)(objectGUID={0}))";

        // 搜索组织单位
        private const String SEARCH_OU = "(&(objectClass=organizationalUnit))";
        // 按照设置的GUID搜索
        private const String SEARCH_OU_GUID = "(&(objectClass=organizationalUnit)(objectGUID={0}))";

        // ---------------------------------------------------------------
        // 属性参数
        // 注：有些属性只能只读，操作的时候要特别小心，像DirectoryAttribute.Name这类属性时不能赋值的
        // 公用属性

        // 名称
        private const String C_CN = "cn";
        // 名字
        private const String C_NAME = "name";
        // 显示名
        private const String C_DIAPLAYNAME = "displayname";
        // GUID
        private const String C_OBJECTGUID = "objectGUID";
        // 兼容登陆ID。域\账号 这种是作为ACTIVE DIRECTORY的LOGON格式
        private const String C_SAMACCOUNTNAME = "sAMAccountName";
        // 账号控制属性，例如2表示禁用账号
        private const String C_USERACCOUNTCONTROL = "userAccountControl";
        // 用户主体名称，作为登陆账号的显示方式
        private const String C_USERPRINCIPALNAME = "userPrincipalName";
        // 成员，
        private const String C_MEMBER = "member";
        // 所属组
        private const String C_MEMBEROF = "memberof";
        // 名
        private const String C_FIRSTNAME = "givenName";
        // 姓
        private const String C_LASTNAME = "sn";
    }
}
