/*
 * Serves the curfew screens' AJAX calls. A page passes a method name to ProcessRequest, which
 * calls one private handler and writes that handler's return value to the response as JSON. Most
 * handlers read one "ClientData" form field and split it on the 'ª' character into a company ID
 * followed by an ID, filter or JSON payload. They then call the curfew, job site or system option
 * service through CreateClient. On a non-dealer site the posted company ID is always replaced with
 * SystemParams.CompanyID. Twelve of the thirteen handlers catch their own exceptions and return
 * the message text as the result.
 */
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Security;
using WeltaVex.Contractor.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.SystemOption;
using Zenlanix.Fleet.Services.Customer;

namespace WeltaVex.Contractor.Site.Security
{

    public class CurfewBasePage : ContractorBasePage
    {
        /// <summary>
        /// A null method name, or one that matches no case, leaves result null, so the response
        /// body is the JSON literal null. Response.End stops the page once the JSON is written, so
        /// no page markup follows it.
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
                        case "GetCurfews":
                            result = GetCurfews();
                            break;
                        case "GetCurfewInfo":
                            result = GetCurfewInfo();
                            break;
                        case "SaveCurfew":
                            result = SaveCurfew();
                            break;
                        case "GetUsers":
                            result = GetUsers();
                            break;
                        case "DeleteCurfew":
                            result = DeleteCurfew();
                            break;
                        case "GetSelectedAssets":
                            result = GetSelectedAssets();
                            break;
                        case "AssignAssetsToUser":
                            result = AssignAssetsToUser();
                            break;
                        case "RemoveAssignedAssetsFromUser":
                            result = RemoveAssignedAssetsFromUser();
                            break;
                        case "GetJobsiteList":
                            result = GetJobsiteList();
                            break;
                        case "GetSelectedJobsites":
                            result = GetSelectedJobsites();
                            break;
                        case "SaveCurfewJobsites":
                            result = SaveCurfewJobsites();
                            break;
                        case "GetCurfewMovementTolerance":
                            result = GetCurfewMovementTolerance();
                            break;
                        case "UpdateCurfewMovementTolerance":
                            result = UpdateCurfewMovementTolerance();
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only exceptions that escape a handler reach this catch. Here that means
                // GetSelectedAssets, whose body has no catch of its own. The exception is logged
                // and rethrown, so no JSON is written for that request.
                SystemParams.WriteLog("error", "CurfewBasePage", ex.Message, ex.ToString());
                throw ex;
            }
            // Handlers that return a LINQ OrderBy sequence are enumerated here, during
            // serialization, so their sorting runs outside the handler's own try block.
            string jsonStr = JsonConvert.SerializeObject(result);
            this.Response.Write(jsonStr);
            this.Response.End();
        }

        /// <summary>
        /// ClientData is read as company ID, 'ª', filter, and both parts are HTML-decoded. If the
        /// field is missing, or has no separator so param[1] is out of range, the exception is
        /// caught and its message becomes the response.
        /// </summary>
        private object GetCurfews()
        {
            try
            {
                var session = GetCurrentLoginSession();
                Zenlanix.Fleet.Services.AssetHealth.CurfewInfo[] curfews = null;
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string filter = HttpUtility.HtmlDecode(param[1]);
                    // On a non-dealer site the posted company ID is thrown away and the configured
                    // one is used, so the client cannot pick another company.
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    curfews = CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).GetCurfews(companyId, filter);
                }
                else
                {
                    // An empty array keeps the response a JSON array, so a caller without a
                    // session gets [] rather than null.
                    curfews = new Zenlanix.Fleet.Services.AssetHealth.CurfewInfo[0];
                }
                // Sorted by Title. A null array from the service makes OrderBy throw, and the
                // catch returns that message.
                return curfews.OrderBy(m => m.Title);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Uses the same company ID and filter layout as GetCurfews but returns a single CurfewInfo
        /// from the service. Without a session it serializes a blank CurfewInfo rather than null.
        /// </summary>
        private object GetCurfewInfo()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string filter = HttpUtility.HtmlDecode(param[1]);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    return CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).GetCurfewInfo(companyId, filter);
                }
                return new Zenlanix.Fleet.Services.AssetHealth.CurfewInfo();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The second part of ClientData is a CurfewInfo serialized as JSON. On success the
        /// response is a two-element array of the service's returned ID and "OK". Every failure
        /// returns a plain string, so the two outcomes differ in shape.
        /// </summary>
        private object SaveCurfew()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string curfew = HttpUtility.HtmlDecode(param[1]);
                    // A payload of the JSON literal null deserializes to null. The c.Id assignment
                    // below then throws, and the catch returns the message.
                    var c = Newtonsoft.Json.JsonConvert.DeserializeObject<Zenlanix.Fleet.Services.AssetHealth.CurfewInfo>(curfew);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    // The ID returned by the service is written onto c before it is sent back, so
                    // a newly saved curfew reports the ID it was given.
                    c.Id = CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).SaveCurfew(companyId, c);                    
                    return new string[] { c.Id, "OK" };
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads no ClientData and no company ID. Users come from UserManagement.GetUsers with both
        /// arguments null and are ordered by ID.
        /// </summary>
        private object GetUsers()
        {
            UserInfo[] users = null;
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    users = Users.UserManagement.GetUsers(null, null);
                }
                else
                {
                    users = new UserInfo[0];
                }
                return users.OrderBy(m => m.ID);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The second part of ClientData is the curfew ID, passed to the service as a string. "OK"
        /// is returned once the service call completes without throwing.
        /// </summary>
        private string DeleteCurfew()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string id = HttpUtility.HtmlDecode(param[1]);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).DeleteCurfew(companyId, id);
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
        /// This handler has no try/catch. A malformed ClientData or a service error therefore goes
        /// up to ProcessRequest, which logs and rethrows it instead of returning a message string.
        /// </summary>
        private object[] GetSelectedAssets()
        {
            var session = GetCurrentLoginSession();
            if (session == null)
                return new object[0];
            string parameter = this.Request.Form["ClientData"];
            var param = parameter.Split('ª');
            var companyId = HttpUtility.HtmlDecode(param[0]);
            // A blank posted company ID falls back to the configured one. On a non-dealer site the
            // next check replaces the value regardless.
            if (String.IsNullOrEmpty(companyId))
            {
                companyId = SystemParams.CompanyID;
            }
            if (!SystemParams.IsDealer)
                companyId = SystemParams.CompanyID;
            var id = HttpUtility.HtmlDecode(param[1]);
            var assetinfos = CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).GetAssetsAssignedToCurfew(companyId, id);
            // Assets are sorted by VIN and flattened to short keys: k is the ID, v1 the display
            // name, and v2 to v5 are VIN, make, model and type. v1 uses Name2 and falls back to
            // Name when Name2 is null or empty. For example, Name2 "" with Name "Loader 4" gives
            // v1 "Loader 4".
            return assetinfos.OrderBy(m => m.VIN).Select(m => new { k = m.Id, v1 = string.IsNullOrEmpty(m.Name2) ? m.Name : m.Name2, v2 = m.VIN, v3 = m.MakeName, v4 = m.ModelName, v5 = m.TypeName }).ToArray();
        }

        /// <summary>
        /// ClientData has three parts: the company ID, the ID passed to the service as the curfew,
        /// and a JSON array of asset IDs such as "[101,102]". The logged-in user's UID is sent with
        /// the assignment.
        /// </summary>
        private string AssignAssetsToUser()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    if (String.IsNullOrEmpty(companyId))
                    {
                        companyId = SystemParams.CompanyID;
                    }
                    var id = HttpUtility.HtmlDecode(param[1]);
                    string data = HttpUtility.HtmlDecode(param[2]);
                    // If the third part is not a JSON array of integers, DeserializeObject throws
                    // before the service is called. The catch returns the message and nothing is
                    // assigned.
                    var assets = JsonConvert.DeserializeObject<long[]>(data);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).AssignAssetsToCurfew(companyId, id, assets, session.User.UID);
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
        /// Takes the same three-part ClientData as AssignAssetsToUser, but the asset IDs go to
        /// RemoveAssetsFromCurfew instead.
        /// </summary>
        private string RemoveAssignedAssetsFromUser()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    if (String.IsNullOrEmpty(companyId))
                    {
                        companyId = SystemParams.CompanyID;
                    }
                    var id = HttpUtility.HtmlDecode(param[1]);
                    string data = HttpUtility.HtmlDecode(param[2]);
                    var assets = JsonConvert.DeserializeObject<long[]>(data);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).RemoveAssetsFromCurfew(companyId, id, assets, session.User.UID);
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
        /// Gets the company's job sites from the job site service and keeps only each site's ID and
        /// Name, so the client receives small objects.
        /// </summary>
        private object GetJobsiteList()
        {
            try
            {
                JobSiteViewItem[] jobsites = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string name = HttpUtility.HtmlDecode(param[1]);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    var jobsiteinfos = CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>(companyId).GetJobSiteItems(companyId, "", false);
                    var list = new List<JobSiteViewItem>();
                    foreach (var j in jobsiteinfos)
                    {
                        var obj = new JobSiteViewItem();
                        obj.ID = j.ID;
                        obj.Name = j.Name;
                        list.Add(obj);
                    }
                    jobsites = list.ToArray();
                }
                else
                {
                    jobsites = new JobSiteViewItem[0];
                }
                return jobsites;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Applies the same ID and Name reduction as GetJobsiteList to the job sites the curfew
        /// service reports for the ID in the second part of ClientData.
        /// </summary>
        private object GetSelectedJobsites()
        {
            try
            {
                JobSiteViewItem[] jobsites = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    string id = HttpUtility.HtmlDecode(param[1]);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    var jobsiteinfos = CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).GetJobSitesAssignedToCurfew(companyId, id);
                    var list = new List<JobSiteViewItem>();
                    foreach (var j in jobsiteinfos)
                    {
                        var obj = new JobSiteViewItem();
                        obj.ID = j.ID;
                        obj.Name = j.Name;
                        list.Add(obj);
                    }
                    jobsites = list.ToArray();
                }
                else
                {
                    jobsites = new JobSiteViewItem[0];
                }
                return jobsites;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData has three parts: the company ID, the curfew ID and a JSON array of job site
        /// IDs. A company ID that is null, empty or whitespace falls back to the configured one, a
        /// wider test than the IsNullOrEmpty used in the asset handlers.
        /// </summary>
        private string SaveCurfewJobsites()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    string[] param = parameter.Split('ª');
                    var companyId = HttpUtility.HtmlDecode(param[0]);
                    var id = HttpUtility.HtmlDecode(param[1]);
                    string data = HttpUtility.HtmlDecode(param[2]);
                    if (string.IsNullOrWhiteSpace(companyId)) companyId = SystemParams.CompanyID;
                    var jobsites = JsonConvert.DeserializeObject<long[]>(data);
                    if (!SystemParams.IsDealer)
                        companyId = SystemParams.CompanyID;
                    CreateClient<Zenlanix.Fleet.Services.AssetHealth.CurfewClient>(companyId).AssignJobSitesToCurfew(companyId, id, jobsites);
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
        /// Reads no ClientData and always uses the configured company ID; the system option client
        /// is created with a null company. A fresh CurfewMovementToleranceInfo is returned when
        /// there is no session or the service returns null.
        /// </summary>
        private object GetCurfewMovementTolerance()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var companyId = SystemParams.CompanyID;
                    var tolerance = CreateClient<Zenlanix.Fleet.Services.SystemOption.SystemOptionProvider>(null).GetCurfewMovementTolerance(companyId);
                    if (tolerance == null)
                    {
                        return new CurfewMovementToleranceInfo();
                    }
                    var result = new CurfewMovementToleranceInfo();
                    result.DefaultTolerance = tolerance.DefaultTolerance;
                    // JobSites is set only when the service returned at least one entry. Otherwise
                    // it keeps whatever a new CurfewMovementToleranceInfo starts with.
                    if (tolerance.JobSites != null && tolerance.JobSites.Count > 0)
                    {
                        result.JobSites = new List<JobSiteCurfewMovementToleranceInfo>();
                        foreach (var jobSite in tolerance.JobSites)
                        {
                            var obj = new JobSiteCurfewMovementToleranceInfo();
                            // Each service entry is carried over into a new
                            // JobSiteCurfewMovementToleranceInfo through Helper.CloneProperty, and
                            // that object is what gets serialized.
                            Helper.CloneProperty(obj, jobSite);
                            result.JobSites.Add(obj);
                        }
                    }
                    return result;
                }
                return new CurfewMovementToleranceInfo();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Here the whole ClientData field is one HTML-decoded JSON document, not split on 'ª'. The
        /// posted object is rebuilt as a CurfewMovementTolerance and saved for the configured
        /// company with the user's UID.
        /// </summary>
        private string UpdateCurfewMovementTolerance()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string parameter = this.Request.Form["ClientData"];
                    parameter = HttpUtility.HtmlDecode(parameter);
                    var tolerance = Newtonsoft.Json.JsonConvert.DeserializeObject<CurfewMovementToleranceInfo>(parameter);
                    var addTolerance = new CurfewMovementTolerance();
                    addTolerance.DefaultTolerance = tolerance.DefaultTolerance;
                    // If the posted object has no JobSites, this loop throws on null. The catch
                    // returns the message before anything is saved.
                    foreach (var jobSite in tolerance.JobSites)
                    {
                        var obj = new JobSiteCurfewMovementTolerance();
                        Helper.CloneProperty(obj, jobSite);
                        addTolerance.JobSites.Add(obj);
                    }
                    CreateClient<Zenlanix.Fleet.Services.SystemOption.SystemOptionProvider>(null).UpdateCurfewMovementTolerance(SystemParams.CompanyID, addTolerance, session.User.UID);
                    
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
