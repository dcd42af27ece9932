/*
 * Plain holders for a directory entry: a distinguished name plus a list of named attributes, each
 * holding string values. The lists are created in the constructors and can be filled but not
 * replaced.
 */
using System.Collections.Generic;

namespace Zenlanix.Net.Ldap
{
    public class FIDirectoryAttribute
    {
        public List<string> Values { get; private set; }
        public string Name { get; private set; }

        public FIDirectoryAttribute(string name)
        {
            this.Name = name;
            this.Values = new List<string>();
        }
    }

    public class FIDirectoryEntry
    {
        public List<FIDirectoryAttribute> Attributes { get; private set; }
        public string DistinguishedName { get; private set; }
        public FIDirectoryEntry(string dn)
        {
            this.DistinguishedName = dn;
            this.Attributes = new List<FIDirectoryAttribute>();
        }
    }
}
