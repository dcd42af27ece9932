using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.SystemOption
{
    /// <summary>
    /// The remote service that SystemOptionProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ISystemOptionProvider
    {
        CurfewMovementTolerance GetCurfewMovementTolerance(string companyid);
        string GetMasterSysParam(string paramname);
        void UpdateCurfewMovementTolerance(string companyid, CurfewMovementTolerance tolerance, string useriid);
    }
}
