using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The remote service that InspectMobileClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IInspectMobileClient
    {
        AssetItem[] DownloadAssets(string companyid, string useriid, long startid, int size);
        JobSiteItem[] DownloadJobSites(string companyid, string useriid);
        UserEmailInfo[] DownloadTeamIntelligenceUsers(string companyid);
    }
}
