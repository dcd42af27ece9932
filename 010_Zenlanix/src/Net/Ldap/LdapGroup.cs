/*
 * Represents a directory group: LdapObject's shared data plus Members, which ExtractLdapGroups
 * fills with one string per member value.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Net.Ldap
{
    public class LdapGroup : LdapObject
    {
        protected override void OnSetDistinguishedName(string dn)
        {
            base.OnSetDistinguishedName(dn);

        }

        public LdapGroup()
        {

        }

        private List<String> _Members = new List<String>();
        public List<String> Members
        {
            get { return _Members; }
        }
    }
}
