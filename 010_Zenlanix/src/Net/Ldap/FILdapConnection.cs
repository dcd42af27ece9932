/*
 * Wraps a bound LDAP connection to query users, groups and organizational units, and offers static
 * helpers that authenticate a login by binding with it. Each constructor binds first and then
 * reads the RootDSE, which sets DefaultNamingContext. Every instance search derives its base DN
 * from that value through CombinDn, so a path like "OU=Sales" becomes relative to the domain.
 * Searches build a filter from the constant templates with escaped input and send it on _Ldap.
 * They then hand the SearchResponse to an Extract method that appends typed objects to a
 * caller-supplied list without clearing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices.Protocols;
using System.Net;

namespace Zenlanix.Net.Ldap
{
    public sealed partial class FILdapConnection : IDisposable
    {
        // --------------------------------------------------------------------------------
        // 静态方法部分
        // 辅助方法
        #region

        // 获得当前域名
        private static string GetDomainName(IPAddress ip)
        {
            // Reverse-resolves the address and drops the first label: host "dc1.corp.local" gives
            // "corp.local"; a name without a dot has IndexOf -1, so Substring(0) returns it whole.
            IPHostEntry hostentry = Dns.GetHostEntry(ip);
            int pos = hostentry.HostName.IndexOf('.');
            return hostentry.HostName.Substring(pos + 1);
        }

        // 取地址
        private static IPAddress ParseIpAddress(String s)
        {
            IPAddress ip = null;
            // Returns null rather than throwing when the text is not an IP address.
            if (IPAddress.TryParse(s, out ip))
            {
                return ip;
            }
            return null;
        }

        // 转义LDAP过滤器中的特殊字符
        private static String EscapeFilterValue(String value)
        {
            // Null and empty input are returned unchanged.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder strb = new StringBuilder();
            foreach (char c in value)
            {
                // Each filter metacharacter becomes a backslash and its two hex digits, so "a*(b)"
                // becomes "a\2a\28b\29"; the backslash itself is escaped too, so input already
                // containing "\2a" is matched literally rather than read as an escape.
                switch (c)
                {
                    case '\\': strb.Append("\\5c"); break;
                    case '*': strb.Append("\\2a"); break;
                    case '(': strb.Append("\\28"); break;
                    case ')': strb.Append("\\29"); break;
                    case '\0': strb.Append("\\00"); break;
                    default: strb.Append(c); break;
                }
            }
            return strb.ToString();
        }

        #endregion

        /// <summary>
        /// Filled once by LoadRootDSE; the RootDSE property hands out this same list.
        /// </summary>
        private List<FIDirectoryEntry> _RootDSE = new List<FIDirectoryEntry>();

        public List<FIDirectoryEntry> RootDSE
        {
            get { return _RootDSE; }
        }

        public FILdapConnection(String username, String password)
        {
            // A null server leaves the choice of server to the LDAP library.
            LdapDirectoryIdentifier id = new LdapDirectoryIdentifier(null);
            NetworkCredential ncredential = new NetworkCredential(username, password);
            this._Ldap = new LdapConnection(id, ncredential);
            // Bind must succeed before LoadRootDSE, whose DefaultNamingContext becomes the base of
            // later searches; Bind throws on rejected credentials, so the constructor fails
            // instead of returning an unbound instance.
            this._Ldap.Bind();
            LoadRootDSE();
        }

        public FILdapConnection(String server, String username, String password)
        {
            LdapDirectoryIdentifier id = null;
            // An empty server name is treated like null.
            if (String.IsNullOrEmpty(server))
            {
                id = new LdapDirectoryIdentifier(null);
            }
            else
            {
                id = new LdapDirectoryIdentifier(server);
            }
            NetworkCredential ncredential = new NetworkCredential(username, password);
            this._Ldap = new LdapConnection(id, ncredential);
            this._Ldap.Bind();
            LoadRootDSE();
        }

        private void LoadRootDSE()
        {
            // Base scope with a null base DN addresses the RootDSE; a null attribute list asks for
            // the server's default attribute set.
            SearchRequest request = new SearchRequest(null, SEARCH_ALL, SearchScope.Base, null);
            // For a SearchRequest the response is a SearchResponse; an LDAP error result makes
            // SendRequest throw instead.
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            foreach (SearchResultEntry entry in response.Entries)
            {
                FIDirectoryEntry item = new FIDirectoryEntry(entry.DistinguishedName);
                foreach (DirectoryAttribute dirattribute in entry.Attributes.Values)
                {
                    FIDirectoryAttribute dattribute = new FIDirectoryAttribute(dirattribute.Name);
                    foreach (byte[] attrvalues in dirattribute)
                    {
                        String str = String.Empty;
                        try
                        {
                            // UTF-8 Translate
                            str = Encoding.UTF8.GetString(attrvalues);
                        }
                        catch
                        {
                            // HEX String
                            str = ByteArrayToHexString(attrvalues);
                        }
                        // Every value of a multi-valued attribute is added in server order.
                        dattribute.Values.Add(str);

                        // The naming-context properties are set as values are read; if the
                        // attribute carried several values, the last one would be kept.
                        if (String.Compare(dirattribute.Name, DEFAULT_NAMING_CONTEXT, true) == 0)
                        {
                            DefaultNamingContext = str;
                        }
                        else if (String.Compare(dirattribute.Name, ROOT_DOMAINNAMING_CONTEXT, true) == 0)
                        {
                            RootDomainNamingContext = str;
                        }
                    }
                    item.Attributes.Add(dattribute);
                }
                _RootDSE.Add(item);
            }
        }

        /// <summary>
        /// Static counterpart used by Authenticate_, which has only a temporary connection; it
        /// requests just the two naming-context attributes and returns the first
        /// defaultNamingContext value, or String.Empty when the server sends none.
        /// </summary>
        private static string GetDefaultNamingContext(LdapConnection ldap)
        {
            String path = String.Empty;
            SearchRequest request = new SearchRequest(null,
                                                      SEARCH_ALL,
                                                      SearchScope.Base,
                                                      _SearchRootDSEFilter);
            SearchResponse response = (SearchResponse)ldap.SendRequest(request);
            foreach (var entry in response.Entries)
            {
                var searchResultEntry = (SearchResultEntry)entry;
                foreach (var dirattribute in searchResultEntry.Attributes.Values)
                {
                    var attribute = (DirectoryAttribute)dirattribute;
                    String name = attribute.Name;
                    if (String.Compare(name, DEFAULT_NAMING_CONTEXT, true) != 0)
                    {
                        continue;
                    }
                    foreach (byte[] part in attribute)
                    {
                        return Encoding.UTF8.GetString(part);
                    }
                }
            }
            return String.Empty;
        }

        public String DefaultNamingContext { get; private set; }

        public String RootDomainNamingContext { get; private set; }

        /// <summary>
        /// Alias for DefaultNamingContext, used as the search base by the instance queries.
        /// </summary>
        private String DcString { get { return DefaultNamingContext; } }

        #region 属性转换为Hex字符串
        // 属性转换为HEX字符
        private static string ByteArrayToHexString(byte[] bytes)
        {
            // Null gives an empty string; otherwise "0x" is followed by two uppercase hex digits
            // per byte, so {0x0A, 0xFF} becomes "0x0AFF".
            if (bytes == null)
            {
                return String.Empty;
            }
            StringBuilder strb = new StringBuilder();
            strb.Append("0x");
            foreach (byte b in bytes)
            {
                strb.Append(String.Format("{0:X2}", b));
            }
            return strb.ToString();
        }
        #endregion

        // --------------------------------------------------------------------------------
        // 静态身份验证函数

        private static LdapUser Authenticate_(String server,
                                              String username,
                                              String password,
                                              String searchpath)
        {
            // Wraps the single path so both overloads share the search loop.
            return Authenticate_(server, username, password, new String[] { searchpath });
        }

        private static LdapUser Authenticate_(String server,
                                              String username,
                                              String password,
                                              String[] searchpaths)
        {
            LdapDirectoryIdentifier id = null;
            if (String.IsNullOrEmpty(server))
            {
                id = new LdapDirectoryIdentifier(null);
            }
            else
            {
                id = new LdapDirectoryIdentifier(server);
            }
            NetworkCredential credential = new NetworkCredential(username, password);
            // The using block disposes this throwaway connection on every return path and on
            // exceptions.
            using (LdapConnection ldap = new LdapConnection(id, credential))
            {
                // Binding with the caller's credentials is the password check itself; a rejected
                // password makes Bind throw, so callers see an exception rather than null.
                ldap.Bind();
                string searchtext = FILdapConnection.GetDefaultNamingContext(ldap);
                foreach (var searchpath in searchpaths)
                {
                    // A blank path searches the whole naming context; otherwise CombinDn anchors a
                    // relative path such as "OU=Staff" under it.
                    String dn = searchtext;
                    if (!String.IsNullOrWhiteSpace(searchpath))
                    {
                        dn = CombinDn(searchpath, searchtext);
                    }
                    List<LdapUser> ls = new List<LdapUser>();
                    FindUserByLoginID(ldap, username, dn, ls);
                    // Paths are tried in array order, and the first one that yields a match wins
                    // with its first entry; searchpaths must not be null, since foreach over it
                    // would throw.
                    if (ls.Count > 0)
                    {
                        return ls[0];
                    }
                }

                // Null means the bind succeeded but no path contained the account.
                return null;
            }
        }

        // 提供服务器，用户名，密码、验证
        public static LdapUser Authenticate(String server,
                                            String username,
                                            String password,
                                            String searchpath)
        {
            return Authenticate(server, username, password, new String[] { searchpath });
        }

        public static LdapUser Authenticate(String server,
                                            String username,
                                            String password,
                                            String[] searchpaths)
        {
            LdapUser user = null;

            // 格式型：账号@域名
            int charpos = username.IndexOf('@');
            // A separator counts only after position 0, so "@corp" or "\alice" fall through to the
            // later branches.
            if (charpos > 0)
            {
                user = Authenticate_(server, username, password, searchpaths);
                // The found entry must carry exactly this UPN, compared ignoring case, or the
                // method returns null even though the bind worked.
                if (user != null && String.Compare(user.UserPrincipalName, username, true) == 0)
                {
                    return user;
                }
            }
            else
            {
                // 格式型：域\账号
                charpos = username.IndexOf('\\');
                if (charpos > 0)
                {
                    // Only the part after the backslash is sent as the bind name: "CORP\alice"
                    // binds as "alice", and the full input is then compared with the user's
                    // NormalLogonName.
                    user = Authenticate_(server, username.Substring(charpos + 1), password, searchpaths);
                    if (user != null && String.Compare(user.NormalLogonName, username, true) == 0)
                    {
                        return user;
                    }
                }
                else
                {
                    // Plain names are returned as found, with no further name comparison.
                    return Authenticate_(server, username, password, searchpaths);
                }
            }
            return null;
        }

        // 指定用户名和密码和范围进行验证
        public static LdapUser Authenticate(String username, String password, String searchpath)
        {
            // Passes a null server, which Authenticate_ treats like an empty one.
            return Authenticate(null, username, password, searchpath);
        }

        public static LdapUser Authenticate(String username, String password, String[] searchpath)
        {
            return Authenticate(null, username, password, searchpath);
        }

        // --------------------------------------------------------------------------------
        // 成员方法

        // 处理搜索
        //(1) 判断账号性质，用户账号还是邮箱格式账号
        //(2) 搜索用户，返回搜索结果
        private static void FindUserByLoginID(LdapConnection ldap, String loginid, String dn, List<LdapUser> ls)
        {
            String ldapFilter = String.Empty;
            // 判断基于Email的账号
            if (loginid.IndexOf('@') > 0)
            {
                ldapFilter = String.Format(SEARCH_USER_UPN, EscapeFilterValue(loginid));
            }
            else
            {
                int pos = loginid.IndexOf('\\');
                if (pos > 0)
                {
                    ldapFilter = String.Format(SEARCH_USER_ID, EscapeFilterValue(loginid.Substring(pos + 1)));
                }
                else
                {
                    ldapFilter = String.Format(SEARCH_USER_ID, EscapeFilterValue(loginid));
                }
            }
            SearchUser(ldap, dn, ldapFilter, ls);
        }

        /// <summary>
        /// Same logic on the instance connection; dn is used as given, not passed through CombinDn,
        /// so callers supply a complete base DN.
        /// </summary>
        public void FindUserByLoginID(String loginid, String dn, List<LdapUser> ls)
        {
            String ldapFilter = String.Empty;
            // 判断基于Email的账号
            if (loginid.IndexOf('@') > 0)
            {
                ldapFilter = String.Format(SEARCH_USER_UPN, EscapeFilterValue(loginid));
            }
            else
            {
                int pos = loginid.IndexOf('\\');
                if (pos > 0)
                {
                    ldapFilter = String.Format(SEARCH_USER_ID, EscapeFilterValue(loginid.Substring(pos + 1)));
                }
                else
                {
                    ldapFilter = String.Format(SEARCH_USER_ID, EscapeFilterValue(loginid));
                }
            }
            SearchUser(_Ldap, dn, ldapFilter, ls);
        }

        /// <summary>
        /// An empty dn gives the naming context. A dn without "dc=" anywhere is treated as
        /// relative, so "OU=Sales" with "DC=corp,DC=local" becomes "OU=Sales,DC=corp,DC=local". A
        /// dn that already contains "dc=", in any case, is returned unchanged as a full DN.
        /// </summary>
        private static String CombinDn(String dn, String dc)
        {
            if (String.IsNullOrEmpty(dn))
            {
                return dc;
            }
            if (dn.IndexOf("dc=", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return dn + "," + dc;
            }
            return dn;
        }

        // 按姓名查找用户
        public void FindUerByName(String username, String dn, List<LdapUser> ls)
        {
            // Matches cn exactly; no wildcard is added.
            String ldapFilter = String.Format(SEARCH_USER_CN, EscapeFilterValue(username));
            String ldapDN = CombinDn(dn, DcString);
            SearchUser(_Ldap, ldapDN, ldapFilter, ls);
        }

        //按登陆账号查找用户
        public void FindUserByPrincipalName(String username, String dn, List<LdapUser> ls)
        {
            String ldapFilter = String.Format(SEARCH_USER_UPN, EscapeFilterValue(username));
            String ldapDN = CombinDn(dn, DcString);
            SearchUser(_Ldap, ldapDN, ldapFilter, ls);
        }

        public void FindUser(String searchtest, String dn, List<LdapUser> ls)
        {
            // 按指定搜索关键字查找，全路径搜索
            String ldapFilter = String.Empty;
            // Blank text lists every user below the base.
            if (String.IsNullOrWhiteSpace(searchtest))
            {
                ldapFilter = SEARCH_USER;
            }
            else
            {
                // The text is trimmed and escaped, then an unescaped "*" is added so it acts as a
                // wildcard; String.Format puts the value into all seven {0} slots, so "ali"
                // matches any listed attribute starting with "ali".
                ldapFilter = String.Format(SEARCH_USER_ADV, EscapeFilterValue(searchtest.Trim()) + "*");
            }
            String ldapDN = CombinDn(dn, DcString);
            SearchUser(_Ldap, ldapDN, ldapFilter, ls);
        }

        // 按GUID查用户
        public LdapUser FindUserByGuid(Guid objguid, String dn)
        {
            // GuidToHexString yields the byte-escaped form needed to compare against the binary
            // objectGUID attribute.
            String hexstring = GuidToHexString(objguid);
            String ldapFilter = String.Format(SEARCH_USER_GUID, hexstring);
            List<LdapUser> ls = new List<LdapUser>();
            String ldapDN = CombinDn(dn, DcString);
            SearchUser(_Ldap, ldapDN, ldapFilter, ls);
            // Only the first match is returned; null when nothing matches.
            if (ls.Count > 0)
            {
                return ls[0];
            }
            return null;
        }

        public LdapUser FindUserByLogonName(String logonname, string dn)
        {
            // 账号可能有多种格式，根据账号格式分为以下几种情况：
            // - 域\账号
            // - 账号@域名
            // - 账号
            // 搜索并找出匹配的结果，然后返回搜索对象
            if (String.IsNullOrEmpty(logonname))
            {
                // Null or empty input returns null without querying.
                return null;
            }

            string ldapDN = CombinDn(dn, DcString);
            var ls = new List<LdapUser>();
            // The backslash test runs first, so "CORP\a@b" is handled in domain form.
            if (logonname.IndexOf('\\') > 0)
            {
                // "CORP\alice" splits into ["CORP", "alice"], and strs[1] is the account part
                // passed to the search.
                var strs = logonname.Split('\\');
                FindUserByLoginID(strs[1], ldapDN, ls);
                foreach (var user in ls)
                {
                    // The search key ignores the domain part, so candidates are filtered by
                    // comparing the whole input with NormalLogonName, ignoring case.
                    if (String.Compare(user.NormalLogonName, logonname, true) == 0)
                    {
                        return user;
                    }
                }
            }
            else if (logonname.IndexOf('@') > 0)
            {
                // Results are still rechecked against the whole text, ignoring case.
                FindUserByPrincipalName(logonname, ldapDN, ls);
                foreach (var user in ls)
                {
                    if (String.Compare(user.UserPrincipalName, logonname, true) == 0)
                    {
                        return user;
                    }
                }
            }
            else
            {
                FindUserByLoginID(logonname, ldapDN, ls);
                foreach (var user in ls)
                {
                    // Bare names are compared with ID, which ExtractLdapUsers fills from
                    // sAMAccountName.
                    if (String.Compare(logonname, user.ID, true) == 0)
                    {
                        return user;
                    }
                }
            }
            return null;
        }

        // 进行用户搜索，返回列表
        private static void SearchUser(LdapConnection ldap, String dn, String filter, List<LdapUser> ls)
        {
            // Subtree scope searches the base entry and everything beneath it; only UserParams
            // attributes come back, and results are appended to ls without clearing it.
            SearchRequest request = new SearchRequest(dn, filter, SearchScope.Subtree, UserParams);
            SearchResponse response = (SearchResponse)ldap.SendRequest(request);
            ExtractLdapUsers(response, ls);
        }
        public void ListAllUsers(String dn, List<LdapUser> ls)
        {
            string ldap;
            // An empty dn searches from the naming context; CombinDn would give the same base.
            if (String.IsNullOrEmpty(dn))
            {
                ldap = DcString;
            }
            else
            {
                ldap = CombinDn(dn, DcString);
            }
            SearchUser(_Ldap, ldap, SEARCH_USER, ls);
        }

        public void ListAllUsers(string path, string filter, List<LdapUser> ls)
        {
            // Without a filter this is a plain listing.
            if (String.IsNullOrWhiteSpace(filter))
            {
                ListAllUsers(path, ls);
                return;
            }
            // Otherwise filtering happens client-side: every user under the path is fetched, and
            // only those passing Match are appended to ls.
            var users = new List<LdapUser>();
            ListAllUsers(path, users);
            foreach (var user in users)
            {
                if (Match(user, filter))
                {
                    ls.Add(user);
                }
            }
        }

        private static bool StringInclude(String a, String b)
        {
            if (a == null && a == null)
            {
                return false;
            }
            if (String.Compare(a, b, true) == 0)
            {
                return true;
            }
            // True when b occurs anywhere in a, ignoring case: "Alice Smith" with "smi" matches.
            if (a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fields are tried in order and the first containment hit returns true, so a user matches
        /// when any of the eight fields contains the filter text.
        /// </summary>
        private static bool Match(LdapUser user, string filter)
        {
            if (StringInclude(user.ID, filter))
            {
                return true;
            }
            if (StringInclude(user.Name, filter))
            {
                return true;
            }
            if (StringInclude(user.SAMAccountName, filter))
            {
                return true;
            }
            if (StringInclude(user.NormalLogonName, filter))
            {
                return true;
            }
            if (StringInclude(user.UserPrincipalName, filter))
            {
                return true;
            }
            if (StringInclude(user.DisplayName, filter))
            {
                return true;
            }
            if (StringInclude(user.FirstName, filter))
            {
                return true;
            }
            if (StringInclude(user.LastName, filter))
            {
                return true;
            }
            return false;
        }

        // 列出选项单位信息
        public void ListAllOrganizationalUnits(String dn, List<LdapOrganizationalUnit> ls)
        {
            string ldap;
            if (String.IsNullOrEmpty(dn))
            {
                ldap = DcString;
            }
            else
            {
                ldap = CombinDn(dn, DcString);
            }
            // Subtree scope also returns the base itself when it is an organizational unit.
            SearchRequest request = new SearchRequest(ldap, SEARCH_OU, SearchScope.Subtree, OUParams);
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            ExtractLdapOUs(response, ls);
        }

        // 列出所有OU并以树结构返回
        public LdapOrganizationalUnit[] GetAllOrganizationUnits()
        {
            // Lists every OU in the domain, then links them into a tree; clearing the flat list
            // afterwards leaves the tree intact, because the roots hold their children directly.
            List<LdapOrganizationalUnit> ous = new List<LdapOrganizationalUnit>();
            ListAllOrganizationalUnits(String.Empty, ous);
            LdapOrganizationalUnit[] tree = CreateOrganizationUnitsTree(ous);
            ous.Clear();
            return tree;
        }

        public void ListAllRootOrganizationUnits(List<LdapOrganizationalUnit> ls)
        {
            // OneLevel returns only units directly under the naming context, neither the base
            // itself nor deeper units.
            SearchRequest request = new SearchRequest(DcString, SEARCH_OU, SearchScope.OneLevel, OUParams);
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            ExtractLdapOUs(response, ls);
        }

        // 根据ID获得一个组织单位
        public LdapOrganizationalUnit GetOrganizationalUnit(String dn, Guid objid)
        {
            String ldap;
            if (String.IsNullOrEmpty(dn))
            {
                ldap = DcString;
            }
            else
            {
                ldap = CombinDn(dn, DcString);
            }
            // Looks up by objectGUID anywhere below the base and returns the first match or null.
            String ldapfilter = String.Format(SEARCH_OU_GUID, GuidToHexString(objid));
            SearchRequest request = new SearchRequest(ldap, ldapfilter, SearchScope.Subtree, OUParams);
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            List<LdapOrganizationalUnit> ls = new List<LdapOrganizationalUnit>();
            ExtractLdapOUs(response, ls);
            if (ls.Count > 0)
            {
                return ls[0];
            }
            return null;
        }

        public void ListAllGroups(String dn, List<LdapGroup> ls)
        {
            String ldap;
            if (String.IsNullOrEmpty(dn))
            {
                ldap = DcString;
            }
            else
            {
                ldap = CombinDn(dn, DcString);
            }
            // Groups come back with only the GroupParams attributes, and each member value is kept
            // as a separate string.
            SearchRequest request = new SearchRequest(ldap, SEARCH_GROUP, SearchScope.Subtree, GroupParams);
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            ExtractLdapGroups(response, ls);
        }

        // 根据ID获得一个组
        public LdapGroup GetGroup(String dn, Guid objid)
        {
            String ldap;
            if (String.IsNullOrEmpty(dn))
            {
                ldap = DcString;
            }
            else
            {
                ldap = CombinDn(dn, DcString);
            }
            string ldapfilter = String.Format(SEARCH_GROUP_GUID, GuidToHexString(objid));
            SearchRequest request = new SearchRequest(ldap, ldapfilter, SearchScope.Subtree, GroupParams);
            SearchResponse response = (SearchResponse)_Ldap.SendRequest(request);
            List<LdapGroup> ls = new List<LdapGroup>();
            ExtractLdapGroups(response, ls);
            if (ls.Count > 0)
            {
                return ls[0];
            }
            return null;
        }



        // --------------------------------------------------------------------------------
        // 根据响应解析LDAP 对象
        private static void ExtractLdapUsers(SearchResponse rsp, List<LdapUser> ls)
        {
            // Each result entry becomes one LdapUser appended to ls; attributes the server omits
            // leave their fields unset.
            foreach (SearchResultEntry entry in rsp.Entries)
            {
                LdapUser user = new LdapUser();
                user.DistinguishedName = entry.DistinguishedName;
                foreach (DirectoryAttribute dirattribute in entry.Attributes.Values)
                {
                    foreach (byte[] values in dirattribute)
                    {
                        // Names are compared ignoring case because the server's spelling, such as
                        // "displayName", may differ from the requested "displayname".
                        if (String.Compare(dirattribute.Name, C_OBJECTGUID, true) == 0)
                        {
                            // new Guid(byte[]) needs exactly 16 bytes and throws otherwise.
                            user.ObjectGuid = new Guid(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_USERACCOUNTCONTROL, true) == 0)
                        {
                            // The value arrives as decimal text; bit 0x0002 decides Enabled and
                            // bit 0x0010 sets Locked, so "514" (512 + 2) gives Enabled false and
                            // Locked false.
                            int flag = Convert.ToInt32(Encoding.UTF8.GetString(values));
                            int value = flag & 0x0002;
                            user.Enabled = value <= 0 ? true : false;
                            value = flag & 0x0010;
                            user.Locked = value > 0 ? true : false;
                        }
                        else if (String.Compare(dirattribute.Name, C_CN, true) == 0)
                        {
                            user.CN = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_NAME, true) == 0)
                        {
                            user.Name = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_DIAPLAYNAME, true) == 0)
                        {
                            user.DisplayName = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_FIRSTNAME, true) == 0)
                        {
                            user.FirstName = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_LASTNAME, true) == 0)
                        {
                            user.LastName = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_SAMACCOUNTNAME, true) == 0)
                        {
                            // The same sAMAccountName value fills both ID and SAMAccountName.
                            user.ID = Encoding.UTF8.GetString(values);
                            user.SAMAccountName = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_USERPRINCIPALNAME, true) == 0)
                        {
                            user.UserPrincipalName = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_MEMBEROF, true) == 0)
                        {
                            var str = Encoding.UTF8.GetString(values);
                            // memberOf values are joined in server order, with commas between
                            // them.
                            if (String.IsNullOrEmpty(user.MemberOf))
                            {
                                user.MemberOf = str;
                            }
                            else
                            {
                                user.MemberOf = user.MemberOf + "," + str;
                            }
                        }
                    }
                }
                ls.Add(user);
            }
        }

        private static void ExtractLdapOUs(SearchResponse rsp, List<LdapOrganizationalUnit> ls)
        {
            foreach (SearchResultEntry entry in rsp.Entries)
            {
                // Only objectGUID and name are read; DistinguishedName comes from the entry itself
                // and drives the tree building.
                LdapOrganizationalUnit ou = new LdapOrganizationalUnit();
                ou.DistinguishedName = entry.DistinguishedName;
                foreach (DirectoryAttribute dirattribute in entry.Attributes.Values)
                {
                    foreach (byte[] values in dirattribute)
                    {
                        if (String.Compare(dirattribute.Name, C_OBJECTGUID, true) == 0)
                        {
                            ou.ObjectGuid = new Guid(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_NAME, true) == 0)
                        {
                            ou.Name = Encoding.UTF8.GetString(values);
                        }
                    }
                }
                ls.Add(ou);
            }
        }

        private static void ExtractLdapGroups(SearchResponse rsp, List<LdapGroup> ls)
        {
            foreach (SearchResultEntry entry in rsp.Entries)
            {
                LdapGroup group = new LdapGroup();
                group.DistinguishedName = entry.DistinguishedName;
                foreach (DirectoryAttribute dirattribute in entry.Attributes.Values)
                {
                    foreach (byte[] values in dirattribute)
                    {
                        if (String.Compare(dirattribute.Name, C_OBJECTGUID, true) == 0)
                        {
                            group.ObjectGuid = new Guid(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_NAME, true) == 0)
                        {
                            group.Name = Encoding.UTF8.GetString(values);
                        }
                        else if (String.Compare(dirattribute.Name, C_MEMBER, true) == 0)
                        {
                            // Each member value becomes its own list entry.
                            group.Members.Add(Encoding.UTF8.GetString(values));
                        }
                    }
                }
                ls.Add(group);
            }
        }

        static String GuidToHexString(Guid id)
        {
            // Guid.ToByteArray uses the same byte order that new Guid(byte[]) reads in the
            // extractors, so a Guid taken from objectGUID maps back to the stored bytes. Each of
            // the 16 bytes becomes a backslash and two uppercase hex digits, giving a 48-character
            // string.
            Byte[] b = id.ToByteArray();
            String s = "";
            for (int i = 0; i < b.Length; i++)
            {
                s = s + "\\" + b[i].ToString("X2");
            }
            return s;
        }
    }
}
