/*
 * Organizational unit that keeps its child units and derives FullName from its distinguished name.
 */
using System.Collections.Generic;

namespace Zenlanix.Net.Ldap
{
    public class LdapOrganizationalUnit : LdapObject
    {
        List<LdapOrganizationalUnit> _Childs = new List<LdapOrganizationalUnit>();
        public string FullName { get; private set; }
        /// <summary>
        /// Keeps only the OU= parts in order: "OU=Sales,OU=East,DC=corp,DC=com" gives
        /// "OU=Sales,OU=East". Parts are trimmed only for the test and appended untrimmed. FullName
        /// stays null until DistinguishedName is assigned.
        /// </summary>
        protected override void OnSetDistinguishedName(string dn)
        {
            base.OnSetDistinguishedName(dn);
            string[] splitedpath = dn.Split(',');
            string res = string.Empty;
            foreach (var str in splitedpath)
            {
                if (str.Trim().StartsWith("OU=", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(res))
                        res = str;
                    else
                        res = res + "," + str;
                }
            }
            this.FullName = res;
        }
        public List<LdapOrganizationalUnit> Children
        {
            get { return this._Childs; }
        }
    }
}
