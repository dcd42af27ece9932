using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// The remote service that ContactClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IContactClient
    {
        UserPermissionItem[] GetUserPermissions(string companyid, string useriid);
        void SaveUserGroups(string companyid, string useriid, string[] groupids);
    }
}
