/*
 * Base for directory objects with a GUID, name and distinguished name; setting DistinguishedName
 * stores it, then calls OnSetDistinguishedName so subclasses can derive fields.
 */
using System;

namespace Zenlanix.Net.Ldap
{
    public class LdapObject
    {
        public Guid ObjectGuid = Guid.Empty;
        public string Name = String.Empty;
        private string _DistinguishedName = String.Empty;
        public string DistinguishedName
        {
            get { return _DistinguishedName; }
            set
            {
                _DistinguishedName = value; 
                this.OnSetDistinguishedName(value);
            }
        }
        protected virtual void OnSetDistinguishedName(string dn)
        {
        }
    }
}
