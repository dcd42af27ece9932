using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Styles
{
    /// <summary>
    /// The remote service that StyleProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IStyleProvider
    {
        void DeleteCompanyUIStyle(string companyid, int styleid);
        CustUIStyleList GetCompanyUIStyles(string companyid);
        CustUIStyle GetDefaultUIStyle(string companyid, int styleid);
        byte[] GetLogoInMainStyle(string companyid, DefaultLogoFormat format);
        Zenlanix.Fleet.Services.Style.MainStyle GetMainStyle(string companyid);
        void SetCompanyUIStyle(string companyid, CustUIStyle style);
    }
}
