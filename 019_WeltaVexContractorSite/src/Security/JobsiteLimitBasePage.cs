/*
 * Serves the job site limit screens' AJAX calls with the same pattern: ProcessRequest maps a
 * method name to a handler and writes its return value as JSON. The limit handlers split
 * ClientData on 'ª' into a company ID and a filter, ID or JSON payload, then call the job site
 * service. On non-dealer sites the company ID is forced to SystemParams.CompanyID. The contact
 * handlers call UserManagement and JobsiteLimitManagement directly and never read a company ID.
 * GetContactList has no try block, so its failures reach ProcessRequest's catch.
 */
using WeltaVex.Contractor.Users;
using Ext = WeltaVex.Contractor.Machines;
using Fleet = Zenlanix.Fleet.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.Asset;
using WeltaVex.Contractor.MapView;
using Zenlanix.Fleet.Services.SystemOption;
using WeltaVex.Contractor.Security;
using WeltaVex.Contractor.Machines;
using Zenlanix.Fleet.Services.Customer;

namespace WeltaVex.Contractor.Site.Security
{
    public class JobsiteLimitBasePage : ContractorBasePage
    {
        /// <summary>
        /// A null or unknown method name leaves result null, and the response is the JSON literal
        /// null.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object result = null;
            try
            {
                if (methodName != null)
                {
                    switch (methodName)
                    {
                        case "GetJobsiteLimits":
                            result = GetJobsiteLimits();
                            break;
                        case "SaveJobsiteLimit":
                            result = SaveJobsiteLimit();
                            break;
                        case "DeleteJobsiteLimit":
                            result = DeleteJobsiteLimit();
                            break;
                        case "GetContactList":
                            result = GetContactList();
                            break;
                        case "GetSelectedContacts":
                            result = GetSelectedContacts();
                            break;
                        case "SaveSubscribeContacts":
                            result = SaveSubscribeContacts();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions that reach this point are logged and rethrown, so the request ends in
                // an error instead of JSON.
                SystemParams.WriteLog("error", "CurfewBasePage", ex.Message, ex.ToString());
                throw ex;
            }
            string jsonStr = JsonConvert.SerializeObject(result);
            this.Response.Write(jsonStr);
            this.Response.End();
        }

        /// <summary>
        /// The filter is sent to the service and also applied here, after asset type names are
        /// resolved. It is matched against the job site name, the type names and the notes, and a
        /// blank filter keeps every item.
        /// </summary>
        private object GetJobsiteLimits()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    var filter = HttpUtility.HtmlDecode(param[1]);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    var limitItems = CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>(companyId).GetJobSiteLimitItems(companyId, filter);
                    if (limitItems == null || limitItems.Length == 0)
                    {
                        return new JobsiteLimitInfo[0];
                    }
                    var machineTypes = Ext.MachineManagement.GetMachineTypes();
                    var list = new List<JobsiteLimitInfo>();
                    foreach (var item in limitItems)
                    {
                        var obj = new JobsiteLimitInfo();
                        Helper.CloneProperty(obj, item);
                        // AssetTypes holds comma-separated type IDs, and empty entries are
                        // dropped, so "3,,7" yields "3" and "7". A null value is split as an empty
                        // string and yields no IDs.
                        var t = (obj.AssetTypes ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (t != null)
                        {
                            foreach (var tyid in t)
                            {
                                // Each ID is parsed inside the lookup, so a non-numeric entry
                                // throws FormatException when compared, and the catch returns the
                                // message. IDs with no matching machine type add no name.
                                var at = machineTypes.FirstOrDefault(m => m.ID == Convert.ToInt32(tyid));
                                if (at != null)
                                {
                                    // Names are joined with commas in the order of the IDs, so
                                    // "3,7" becomes the name for 3, a comma, then the name for 7.
                                    // Any AssetTypeNames value already copied by CloneProperty
                                    // stays at the front.
                                    if (string.IsNullOrWhiteSpace(obj.AssetTypeNames))
                                        obj.AssetTypeNames = at.Name;
                                    else
                                        obj.AssetTypeNames = (obj.AssetTypeNames + "," + at.Name);
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(filter))
                        {
                            if (Helper.Contains(obj.JobSiteName, filter) || Helper.Contains(obj.AssetTypeNames, filter) || Helper.Contains(obj.Notes, filter))
                                list.Add(obj);
                        }
                        else
                            list.Add(obj);

                    }
                    // Sorted by ID. The deferred sequence is enumerated when ProcessRequest
                    // serializes it.
                    return list.OrderBy(m => m.ID);
                }
                return new JobsiteLimitInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The second part of ClientData is a JobsiteLimitInfo in JSON, copied into a
        /// JobSiteLimitItem for the service. The returned ID is written onto item and sent back
        /// with "OK" as a two-element array of strings.
        /// </summary>
        private object SaveJobsiteLimit()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string limit = HttpUtility.HtmlDecode(param[1]);
                    var item = Newtonsoft.Json.JsonConvert.DeserializeObject<JobsiteLimitInfo>(limit);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    var fithem = new Zenlanix.Fleet.Services.JobSite.JobSiteLimitItem();

                    Helper.CloneProperty(fithem, item);
                    var client = CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>(companyId);
                    item.ID = client.SaveJobSiteLimit(companyId, fithem, session.User.UID);
                    // The over/under trucking alert check runs only for an active limit, and only
                    // after SaveJobSiteLimit has returned.
                    if (item.Active)
                        client.CheckOverUnderTruckingAlert(companyId, item.JobSiteID);
                    return new string[] { item.ID.ToString(), "OK" };
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The second part of ClientData must parse as a 64-bit integer. If it doesn't,
        /// Convert.ToInt64 throws and the catch returns the message without calling the service.
        /// </summary>
        private string DeleteJobsiteLimit()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string strID = HttpUtility.HtmlDecode(param[1]);
                    var id = Convert.ToInt64(strID);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>(companyId).DeleteJobSiteLimit(companyId, id, string.Empty, session.User.UID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the active users for the current session, sorted by display name. With no try
        /// block, a failing lookup is logged and rethrown by ProcessRequest.
        /// </summary>
        private UserInfo[] GetContactList()
        {
            var session = GetCurrentLoginSession();
            UserInfo[] users = null;
            if (session != null)
            {
                users = Users.UserManagement.GetActiveUsers(session.SessionID, null);
                users = users.OrderBy(u => u.DisplayName).ToArray();
            }
            else
            {
                users = new UserInfo[0];
            }
            return users;
        }

        private object GetSelectedContacts()
        {
            try
            {
                UserInfo[] users = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    // Here ClientData is the bare ID, neither split nor HTML-decoded. A missing
                    // field is null, which Convert.ToInt64 turns into 0 rather than throwing.
                    var id = Convert.ToInt64(parameter);
                    users = JobsiteLimitManagement.GetSubscribeContacts(id);
                    users = users.OrderBy(u => u.DisplayName).ToArray();
                }
                else
                {
                    users = new UserInfo[0];
                }
                return users;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData holds an ID and a JSON string array of user IDs. The ID stays a string and is
        /// passed on unparsed.
        /// </summary>
        private object SaveSubscribeContacts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var id = HttpUtility.HtmlDecode(param[0]);
                    string data = HttpUtility.HtmlDecode(param[1]);
                    var userIDs = JsonConvert.DeserializeObject<string[]>(data);
                    JobsiteLimitManagement.SaveSubscribeContacts(id, userIDs);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
