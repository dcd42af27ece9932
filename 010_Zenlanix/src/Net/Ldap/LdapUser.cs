/*
 * Directory user record whose OU is derived from its distinguished name and whose domain-qualified
 * logon name is built from its principal name.
 */
using System;
using System.DirectoryServices.Protocols;

namespace Zenlanix.Net.Ldap
{
    public class LdapUser : LdapObject
    {
        public string ID = String.Empty;
        public string DisplayName = String.Empty;
        public string UserPrincipalName = String.Empty;
        public string SAMAccountName = String.Empty;
        public string CN = String.Empty;
        public bool Enabled = false;
        public bool Locked = false;
        public string MemberOf = String.Empty;
        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        public string OU { get; private set; }
        /// <summary>
        /// Same extraction as LdapOrganizationalUnit: the OU= parts are kept in order, so
        /// "CN=u1,OU=Staff,DC=corp" gives "OU=Staff".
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
            this.OU = res;
        }

        private string GetNormalLogonName()
        {
            if (String.IsNullOrEmpty(UserPrincipalName))
                return String.Empty;
            int ai = this.UserPrincipalName.IndexOf('@');
            if (ai < 1)
                return this.UserPrincipalName;
            else
                return (this.UserPrincipalName.Substring(ai + 1).Split('.')[0] + "\\" + this.SAMAccountName).ToUpper();
        }
        /// <summary>
        /// Recomputed on every read, so it follows later changes to UserPrincipalName or
        /// SAMAccountName.
        /// </summary>
        public string NormalLogonName { get { return this.GetNormalLogonName(); } }
    }
}
