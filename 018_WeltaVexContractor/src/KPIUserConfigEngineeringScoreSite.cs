/*
 * Builds remote service clients and declares the user and group records exchanged by user
 * management. The static constructor reads the semicolon-separated FleetAssetServiceAddress app
 * setting once into an address array, which is empty when the setting is unset. Every CreateClient
 * call passes that shared array to the client type's constructor, sets a fixed AppName, and fills
 * in the company and session IDs. UserInfoItem extends the FIC user record with extra account
 * fields and can be built from a base record.
 */
using System;
using System.Web;

using System.Configuration;
using DocumentFormat.OpenXml.Spreadsheet;

using Newtonsoft.Json;

using System.Web.UI.WebControls;
using System.Web.UI;

namespace WeltaVex.Contractor
{
    public static class FleetServiceClientHelper
    {
        static string[] FleetAssetServiceAddresses = null;

        static FleetServiceClientHelper()
        {
            string fleetaddrs = ConfigurationManager.AppSettings["FleetAssetServiceAddress"];
            if (!string.IsNullOrWhiteSpace(fleetaddrs))
            {
                // RemoveEmptyEntries drops the blanks left by doubled or trailing semicolons, so
                // "a;;b;" yields two addresses.
                FleetAssetServiceAddresses = fleetaddrs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                FleetAssetServiceAddresses = new string[0];
            }
        }

        public static T CreateClient<T>(string workingcompanyid, string sessionid) where T : Zenlanix.Standard.RemoteClientBase
        {
            // T must have a public constructor that accepts a string array; otherwise
            // Activator.CreateInstance throws MissingMethodException.
            T fleetclient = (T)Activator.CreateInstance(typeof(T), new object[] { FleetAssetServiceAddresses });
            fleetclient.AppName = "WeltaVexCustomerSite";
            // A null, empty or whitespace company ID falls back to SystemParams.CompanyID.
            fleetclient.WorkingCompanyID = string.IsNullOrWhiteSpace(workingcompanyid) ? SystemParams.CompanyID : workingcompanyid;
            fleetclient.SessionID = sessionid;
            return fleetclient;
        }
        /// <summary>
        /// Passes an empty company ID, so the client always uses SystemParams.CompanyID.
        /// </summary>
        public static T CreateClient<T>(string sessionid) where T : Zenlanix.Standard.RemoteClientBase
        {
            return CreateClient<T>(string.Empty, sessionid);
        }
        /// <summary>
        /// Both IDs are empty, so the company falls back to SystemParams.CompanyID and the session
        /// ID is an empty string.
        /// </summary>
        public static T CreateClient<T>() where T : Zenlanix.Standard.RemoteClientBase
        {
            return CreateClient<T>(string.Empty, string.Empty);
        }
    }



    /// <summary>
    /// FIC user item
    /// </summary>
    public class UserInfoItem : FI.FIC.FICUserInfo
    {
        public string Source { get; set; }

        public int IsTempPassword { get; set; }
        public DateTime PWDExpiration { get; set; }
        public int UserMode { get; set; }
        public int UserCatalog { get; set; }
        public UserInfoItem()
        {
        }

        /// <summary>
        /// Copies only the listed base fields; Source stays null, the int fields stay 0 and
        /// PWDExpiration stays DateTime.MinValue. user must not be null.
        /// </summary>
        public static UserInfoItem From(FI.FIC.FICUserInfo user)
        {
            return new UserInfoItem
                        {
                            IID = user.IID,
                            ID = user.ID,
                            DisplayName = user.DisplayName,
                            Email = user.Email,
                            Enabled = user.Enabled,
                            Mobile = user.Mobile,
                            UserType = user.UserType,                            
                            BusinessPhone = user.BusinessPhone,
                            DefaultMobileWspIID = user.DefaultMobileWspIID,
                            DefaultWspIID = user.DefaultWspIID,
                            Notes = user.Notes                            
                        };
        }
    }

    public class UserManagementItem
    {
        public string IID { get; set; } //empty for new user
        public string ID { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string BusinessPhone { get; set; }
        public FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes UserType { get; set; }
        public string UserLevel { get; set; }
        public bool Enabled { get; set; }
        public string Active { get; set; }


        public int UserMode { get; set; }
        public string Groups { get; set; }

        public string DefaultWspIID { get; set; }
        public string DefaultMobileWspIID { get; set; }

        public string[] GroupIIDs { get; set; }


    }


    public class UserGroupManagementItem
    {
        public string IID { get; set; } //empty for new group
        public string Name { get; set; }
        public string Description { get; set; }
        public string[] UserIIDs { get; set; }
    }
}
