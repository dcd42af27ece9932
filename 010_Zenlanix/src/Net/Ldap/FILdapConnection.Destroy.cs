/*
 * Builds an organizational unit hierarchy from the flat list that the OU searches return, releases
 * the connection, and holds the attribute lists the queries request. CreateOrganizationUnitsTree
 * takes as roots the units sitting directly under DefaultNamingContext. CreateOUSubNode then
 * recursively attaches each unit whose DN, once its first component is removed, equals the
 * parent's DN. Dispose nulls the connection, so instance queries must not run after it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace Zenlanix.Net.Ldap
{
    public sealed partial class FILdapConnection
    {
        // --------------------------------------------------------------------------------
        // 查询辅助方法

        // 将组织单位列表构建为树结构
        private LdapOrganizationalUnit[] CreateOrganizationUnitsTree(IEnumerable<LdapOrganizationalUnit> orgs)
        {
            List<LdapOrganizationalUnit> ous = new List<LdapOrganizationalUnit>();
            foreach (LdapOrganizationalUnit org in orgs)
            {
                // Root test: for Name "Sales" and DefaultNamingContext "DC=corp,DC=local" the
                // expected DN is "OU=Sales,DC=corp,DC=local"; the comparison ignores case, and a
                // unit nested deeper fails it.
                String test = String.Format("OU={0},{1}", org.Name, DefaultNamingContext);
                if (String.Compare(test, org.DistinguishedName, true) == 0)
                {
                    ous.Add(org);
                    // Children are added to the same objects that sit in the input list, so
                    // building twice over one list would attach them twice;
                    // GetAllOrganizationUnits searches afresh on each call.
                    CreateOUSubNode(org, orgs);
                }
            }
            return ous.ToArray();
        }

        private static void CreateOUSubNode(LdapOrganizationalUnit parentou,
                                            IEnumerable<LdapOrganizationalUnit> orgs)
        {
            foreach (LdapOrganizationalUnit org in orgs)
            {
                // Skips the parent itself; each parent rescans the whole list.
                if (String.Compare(org.DistinguishedName, parentou.DistinguishedName, true) != 0)
                {
                    int pos = org.DistinguishedName.IndexOf(',');
                    // Example: "OU=East,OU=Sales,DC=corp,DC=local" yields
                    // "OU=Sales,DC=corp,DC=local", so East becomes a child of Sales.
                    string pdn = org.DistinguishedName.Substring(pos + 1);
                    if (String.Compare(pdn, parentou.DistinguishedName, true) == 0)
                    {
                        parentou.Children.Add(org);
                        CreateOUSubNode(org, orgs);
                    }
                }
            }
        }

        // 释放CdapConnection资源
        #region IDisposable成员
        public void Dispose()
        {
            // A second call finds disposed set and does nothing.
            if (!this.disposed)
            {
                if (this._Ldap != null)
                {
                    this._Ldap.Dispose();
                    this._Ldap = null;
                }
                disposed = true;
            }
        }
        #endregion

        // --------------------------------------------------------------------------------
        // 部分常量

        // 查询属性
        private static readonly String[] UserParams = { C_CN, C_NAME, C_DIAPLAYNAME, C_OBJECTGUID, C_SAMACCOUNTNAME, C_USERACCOUNTCONTROL, C_USERPRINCIPALNAME, C_MEMBEROF, C_FIRSTNAME, C_LASTNAME };
        /// <summary>
        /// Like UserParams, these lists limit what the server returns; an attribute read by an
        /// extractor but missing from its list never arrives.
        /// </summary>
        private static readonly String[] GroupParams = { C_CN, C_NAME, C_MEMBER, C_OBJECTGUID };
        private static readonly String[] OUParams = { C_NAME, C_OBJECTGUID };

        // 默认命名上下文和根域命名上下文
        private static readonly String[] _SearchRootDSEFilter = { DEFAULT_NAMING_CONTEXT, ROOT_DOMAINNAMING_CONTEXT };

        private LdapConnection _Ldap;

        // --------------------------------------------------------------------------------
        // 常量

        // 默认命名上下文
        private const String DEFAULT_NAMING_CONTEXT = "defaultNamingContext";
        // 根域命名下文
        private const String ROOT_DOMAINNAMING_CONTEXT = "rootDomainNamingContext";

        private bool disposed;
    }
}
