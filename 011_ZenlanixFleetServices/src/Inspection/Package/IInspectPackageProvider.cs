using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection.Package
{
    /// <summary>
    /// The remote service that InspectPackageProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IInspectPackageProvider
    {
        string CreatePackage(string companyid, string packagename, string issueid, string notes, long[] templateids, string[] sectionids);
        void DeletePackage(string companyid, string packageid);
        InspectPackageItem[] GetCreatedPackages(string companyid);
        void ImportPackage(string companyid, byte[] package, long[] templateids, string[] sectionids, bool overwrite);
        byte[] _GetPackageContent(string companyid, string packageid);
    }
}
