using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.OTRConfig
{
    /// <summary>
    /// The remote service that OTRConfigClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IOTRConfigClient
    {
        void ExcludedHarshDrivingEvents(string companyid, long assetid, long[] logids, string useriid, string notes);
        HarshDrivingInfo[] GetHarshDrivingEvents(string companyid, DateTime startdate, DateTime enddate);
        void IncludedHarshDrivingEvents(string companyid, long assetid, long[] logids, string useriid, string notes);
    }
}
