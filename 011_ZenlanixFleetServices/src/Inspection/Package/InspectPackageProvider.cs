/*
 * Forwards package calls to the remote service. Each method passes its own name and its arguments
 * to Invoke_ and returns what comes back. The static constructor registers the package list types
 * before any instance is made. ServiceTypeClassName gives the base class the service name to
 * address.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection.Package
{
    /// <summary>
    /// Client proxy for inspection packages: form templates exported from one company and imported
    /// into another.
    /// </summary>
    public class InspectPackageProvider : Zenlanix.Standard.RemoteClientBase, IInspectPackageProvider
    {
        private static readonly string CLASSNAME = typeof(IInspectPackageProvider).FullName;

        /// <summary>
        /// Lists both the item and its array, because GetCreatedPackages returns the array form.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(InspectPackageItem), typeof(InspectPackageItem[])
        };

        static InspectPackageProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public, so the types can also be registered without creating a provider; the static
        /// constructor calls it once per process.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public InspectPackageProvider(string[] servers)
            : base(servers) { }

        public InspectPackageProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new package.
        /// </summary>
        public string CreatePackage(string companyid, string packagename, string issueid, string notes, long[] templateids, string[] sectionids)
        {
            // Template ids are longs and section ids are strings, as in the inspection clients.
            return Invoke_<string>("CreatePackage", companyid, packagename, issueid, notes, templateids, sectionids);
        }

        public void DeletePackage(string companyid, string packageid)
        {
            Invoke_("DeletePackage", companyid, packageid);
        }

        public InspectPackageItem[] GetCreatedPackages(string companyid)
        {
            return Invoke_<InspectPackageItem[]>("GetCreatedPackages", companyid);
        }

        public void ImportPackage(string companyid, byte[] package, long[] templateids, string[] sectionids, bool overwrite)
        {
            // package is the raw file bytes, the same form that _GetPackageContent returns; the
            // other arguments are passed on unchanged.
            Invoke_("ImportPackage", companyid, package, templateids, sectionids, overwrite);
        }

        /// <summary>
        /// The package file (see InspectPackage.FromBuffer); null when there is none.
        /// </summary>
        public byte[] _GetPackageContent(string companyid, string packageid)
        {
            return Invoke_<byte[]>("_GetPackageContent", companyid, packageid);
        }
    }
}
