using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FIC
{
    /// <summary>
    /// The remote service that FICObjectProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IFICObjectProvider
    {
        FICChartInfo[] GetCharts(string companyid, string keyword, long assetid);
        FICWorkspaceInfo[] GetWorkSpaces(string companyid, string keyword, bool includeprivate, long assetid);
    }
}
