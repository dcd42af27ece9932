/*
 * Serves the jobsite pages' AJAX calls: ProcessRequest reads the MethodName request value, runs
 * the matching private handler, and writes whatever that handler returns to the response as JSON.
 * Most handlers first check for a login session or current user, then read a ClientData value that
 * is either JSON or several fields joined by the 'ª' character. They call a JobSiteProvider or
 * another fleet service client and map the result into view items. Handlers wrapped in try/catch
 * return the exception message as their result, so the client gets a JSON string instead of the
 * expected data; handlers without one let the exception reach ProcessRequest, which logs and
 * rethrows it. The import handlers read the first uploaded file as an Excel workbook, and
 * ConvertToJobSiteItem maps its columns onto jobsite fields.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.MapView;
using Zenlanix.Standard;
using WeltaVex.Contractor.ExportExcel;
using WeltaVex.Contractor.JobSites;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Shape;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;


namespace WeltaVex.Contractor.Site.JobSite
{
    /// <summary>
    /// No fields are declared, so every handler works only from the current request and the session
    /// or user it looks up, and requests share no state through this class.
    /// </summary>
    public class JobSitesBasePage : ContractorBasePage
    {
        #region Properties
        /// <summary>
        /// Plain carrier for a jobsite id, a machine type id and search text, all held as strings.
        /// </summary>
        public class JobSiteMahcineQueryItem
        {
            public string JobSiteID { get; set; }
            public string MachineTypeID { get; set; }
            public string SearchText { get; set; }
        }

        /// <summary>
        /// One entry of the menu built by GetNavigateItems; ID is the key that the license and
        /// permission checks in GetNavigations match on when they drop entries.
        /// </summary>
        public class JobsiteNavigateItem
        {
            public string ID { get; set; }
            public string Title { get; set; }
            public string Url { get; set; }
            public string IconPath { get; set; }
        }
        #endregion        

        #region Process Request

        /// <summary>
        /// Entry point for every call: the MethodName value picks exactly one handler, and a name
        /// that no case matches leaves returnData null, which Json.NET writes as null. The response
        /// is then written and ended, so nothing else is added to the output.
        /// </summary>
        protected void ProcessRequest()
        {
            object returnData = null;

            try
            {
                string methodName = Request.Params["MethodName"];
                switch (methodName)
                {
                    case "GetJobSites":
                        {
                            returnData = GetJobSites();
                            break;
                        }
                    case "GetJobSiteDataSource":
                        {
                            returnData = GetJobSiteDataSource();
                            break;
                        }
                    case "SaveJobSite":
                        {
                            returnData = SaveJobSite();
                            break;
                        }
                    case "DeleteJobSite":
                        {
                            returnData = DeleteJobSite();
                            break;
                        }
                    case "SaveJobSiteMachines":
                        {
                            returnData = SaveJobSiteMachines();
                            break;
                        }
                    case "GetMachines":
                        {
                            returnData = GetMachines();
                            break;
                        }
                    case "GetCompanyLocations":
                        {
                            returnData = GetCompanyLocations();
                            break;
                        }
                    case "GetForemans":
                        {
                            returnData = GetForemans();
                            break;
                        }
                    case "GetShapeFileInfos":
                        {
                            returnData = GetShapeFileInfos();
                            break;
                        }
                    case "GetShapeData":
                        {
                            returnData = GetShapeData();
                            break;
                        }
                    case "GetNavigations":
                        {
                            returnData = GetNavigations();
                            break;
                        }
                    case "GetSelectedAssets":
                        {
                            returnData = GetSelectedAssets();
                            break;
                        }
                    case "AddAssetToJobSite":
                        {
                            returnData = AddAssetToJobSite();
                            break;
                        }
                    case "RemoveAssetFromJobSite":
                        {
                            returnData = RemoveAssetFromJobSite();
                            break;
                        }
                    case "ChangeAssetOnSiteState":
                        {
                            returnData = ChangeAssetOnSiteState();
                            break;
                        }
                    case "GetBindingMachines":
                        {
                            returnData = GetBindingMachines();
                            break;
                        }
                    case "GetMachineTypes":
                        {
                            returnData = GetMachineTypes();
                            break;
                        }
                    case "ImportJobsitePolygon":
                        {
                            returnData = ImportJobsitePolygon();
                            break;
                        }
                    case "GetJobSiteUsers":
                        {
                            returnData = GetJobSiteUsers();
                            break;
                        }
                    case "GetJobSiteTypes":
                        {
                            returnData = GetJobSiteTypes();
                            break;
                        }
                    case "GetRegions":
                        {
                            returnData = GetRegions();
                            break;
                        }
                    case "GetImportJobsiteColumns":
                        {
                            returnData = GetImportJobsiteColumns();
                            break;
                        }
                    case "GetJobsiteAutoCreateItems":
                        {
                            returnData = GetJobsiteAutoCreateItems();
                            break;
                        }
                    case "SaveJobsiteAutoCreateItems":
                        {
                            returnData = SaveJobsiteAutoCreateItems();
                            break;
                        }
                    case "DeleteJobsiteAutoCreateItems":
                        {
                            returnData = DeleteJobsiteAutoCreateItems();
                            break;
                        }
                    case "ImportJobsites":
                        {
                            returnData = ImportJobsites();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape a handler land here; they are logged under this
                // page's name and rethrown, so the JSON write below does not run for that request.
                SystemParams.WriteLog("error", "JobSitesBasePage", ex.Message, ex.ToString());
                throw ex;
            }


            // Strings, arrays and anonymous objects are all serialized the same way, so a plain
            // result such as OK reaches the client as a quoted JSON string.
            string JSON = JsonConvert.SerializeObject(returnData);
            Response.Write(JSON);
            Response.End();
        }

        #endregion

        #region GetJobsites


        /// <summary>
        /// Builds the jobsite list for the map and grid views. Each provider item becomes a
        /// JobSiteViewItem whose dates, color and polygon are reshaped for the client.
        /// </summary>
        private object GetJobSites()
        {
            try
            {                
                JobSiteViewItem[] result = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    // ClientData holds three fields split on 'ª': a JSON array of jobsite types,
                    // HTML-encoded company ids, and a flag read by Helper.IsTrue. If fewer than
                    // three fields arrive, the indexing throws and the catch returns the message.
                    string[] clientDatas = Request.Form["ClientData"].Split('ª');
                    string[] types = JsonConvert.DeserializeObject<string[]>(clientDatas[0]);
                    string companyIds = HttpUtility.HtmlDecode(clientDatas[1]);
                    bool baseOnMachine = Helper.IsTrue(clientDatas[2]);
                    var jobSiteProvider = CreateClient<JobSiteProvider>();
                    // The logged-in company is always passed as the first argument, and the
                    // company ids from the client are passed as a separate argument.
                    var jobSiteItems = jobSiteProvider.GetJobSiteItems(SystemParams.CompanyID, companyIds, types, baseOnMachine);
                    List<JobSiteViewItem> listJobsite = new List<JobSiteViewItem>();
                    foreach (var jobsite in jobSiteItems)
                    {
                        JobSiteViewItem job = new JobSiteViewItem();
                        // The assignments after the clone fill view fields whose names differ from
                        // the source item's, such as BaseonMachineID to BaseOnMachineID and
                        // RadiusUOM to Radius_UOM.
                        Helper.CloneProperty(job, jobsite);
                        job.BaseOnMachineID = jobsite.BaseonMachineID;
                        // The stored type string is wrapped whole as a one-element array, so a
                        // value of "A,B" becomes ["A,B"]; SaveJobSite joins with commas, which
                        // turns it back into "A,B".
                        job.Types = new string[] { jobsite.JobSiteTypes };
                        job.ColorString = jobsite.Color;
                        Color mColor = Color.Black;
                        // A color string that ColorTranslator.FromHtml cannot parse leaves mColor
                        // black and replaces the string sent to the client with #000000, so the
                        // two color fields always agree.
                        try
                        {
                            mColor = System.Drawing.ColorTranslator.FromHtml(job.ColorString);
                        }
                        catch
                        {
                            job.ColorString = "#000000";
                        }
                        // The parsed color is split into ARGB channels; for example "#FF0000"
                        // gives Alpha 255, Red 255, Green 0, Blue 0.
                        job.Color = new IIColor() { Alpha = mColor.A, Red = mColor.R, Green = mColor.G, Blue = mColor.B };
                        // Missing dates are sent as DateTime.MinValue rather than null. Because
                        // SaveJobSite keeps a date only when it is later than
                        // Helper.DBMinDateTime, MinValue coming back from the client is never
                        // saved as a real date.
                        job.StartDate = jobsite.StartDate == null ? DateTime.MinValue : jobsite.StartDate.Value;
                        job.EndDate = jobsite.EndDate == null ? DateTime.MinValue : jobsite.EndDate.Value;
                        job.ProjectedEndDate = jobsite.ProjectedEndDate == null ? DateTime.MinValue : jobsite.ProjectedEndDate.Value;
                        job.Radius_UOM = jobsite.RadiusUOM;
                        // The provider's points are copied one by one into PostionItem values;
                        // when there are no points, no conversion runs here.
                        if (jobsite.Polygon != null && jobsite.Polygon.Length > 0)
                        {
                            List<PostionItem> postions = new List<PostionItem>();
                            foreach (var p in jobsite.Polygon)
                            {
                                postions.Add(new PostionItem(p.Latitude, p.Longtitude));
                            }
                            job.Polygon = postions.ToArray();
                        }
                        listJobsite.Add(job);
                    }
                    result = listJobsite.ToArray();
                }
                else
                {
                    // Without a session the client gets an empty array, not null.
                    result = new JobSiteViewItem[] { };
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed ClientData, is returned as the exception text
                // instead of an array.
                return ex.Message;
            }
        }

        /// <summary>
        /// Supplies dropdown data for a jobsite picker: jobsites sorted by name as ID/Name/Code
        /// triples, plus the distinct codes.
        /// </summary>
        private object GetJobSiteDataSource()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string companyIds = Request.Form["ClientData"];
                    if (string.IsNullOrEmpty(companyIds))
                        companyIds = SystemParams.CompanyID;
                    var jobSiteProvider = CreateClient<JobSiteProvider>();
                    // The company ids are passed as the first argument here, unlike GetJobSites,
                    // which always passes the logged-in company first.
                    var jobSiteItems = jobSiteProvider.GetJobSiteItems(companyIds, "", null, true);
                    var jobSites = jobSiteItems.OrderBy(g => g.Name).Select(i => new { ID = i.ID, Name = i.Name, Code = i.Code }).ToArray();
                    // Blank codes are dropped, duplicates are merged and the rest is sorted; for
                    // example codes B, A, blank, A give A, B. The query is only evaluated when the
                    // result is serialized.
                    var jobSiteCodes = jobSiteItems.Select(i => i.Code).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().OrderBy(i => i);
                    return new { JobSites = jobSites, JobSiteCodes = jobSiteCodes };
                }
                // Without a session the result is null, which the client receives as JSON null.
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region SaveJobsite

        /// <summary>
        /// Saves a new or edited jobsite from the client's JobSiteViewItem JSON, then refreshes
        /// that jobsite's asset data for the current session.
        /// </summary>
        private object SaveJobSite()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string jsonData = Request.Form["ClientData"];
                    // The JSON arrives HTML-encoded and has to be decoded before Json.NET can
                    // parse it.
                    jsonData = HttpUtility.HtmlDecode(jsonData);
                    JobSiteViewItem jobSite = JsonConvert.DeserializeObject<JobSiteViewItem>(jsonData);
                    JobSiteItem newJobSite = new JobSiteItem();
                    Helper.CloneProperty(newJobSite, jobSite);
                    newJobSite.RadiusUOM = jobSite.Radius_UOM;
                    newJobSite.BaseonMachineID = jobSite.BaseOnMachineID;
                    newJobSite.Color = jobSite.ColorString;
                    // Types is joined with commas; for example ["A","B"] is stored as "A,B". A
                    // null Types array makes Join throw, and the catch returns the message.
                    newJobSite.JobSiteTypes = string.Join(",", jobSite.Types);
                    // Each date is copied only when it is later than Helper.DBMinDateTime, so the
                    // MinValue placeholders from GetJobSites leave the saved dates unset.
                    if (jobSite.StartDate > Helper.DBMinDateTime)
                        newJobSite.StartDate = jobSite.StartDate;
                    if (jobSite.ProjectedEndDate > Helper.DBMinDateTime)
                        newJobSite.ProjectedEndDate = jobSite.ProjectedEndDate;
                    if (jobSite.EndDate > Helper.DBMinDateTime)
                        newJobSite.EndDate = jobSite.EndDate;

                    if (jobSite.Polygon != null && jobSite.Polygon.Length > 0)
                    {
                        List<Position> postions = new List<Position>();
                        foreach (var p in jobSite.Polygon)
                        {
                            // Client points use Latitude/Longitude and are rebuilt as service
                            // Position values in the same order, so the polygon's vertex order is
                            // kept.
                            Position pos = new Position(p.Latitude, p.Longitude);
                            postions.Add(pos);
                        }
                        newJobSite.Polygon = postions.ToArray();
                    }

                    var jobSiteProvider = CreateClient<JobSiteProvider>();
                    // The provider returns the saved jobsite's id, and that id is used both for
                    // the refresh below and in the reply.
                    long outJobSiteId = jobSiteProvider.SaveJobSite(SystemParams.CompanyID, newJobSite, GetCurrentLoginSession().User.UID);

                    //refresh current jobsite
                    WeltaVex.Contractor.JobSites.JobSitesManagement.RefreshJobsiteAssets(session.SessionID, outJobSiteId);

                    // On success the client gets a two-element array with the new or existing id
                    // first and a message second; without a session it gets the string Failed.
                    return new string[] { outJobSiteId.ToString(), "Saved successfully." };
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes a jobsite by id, passing the client's reason and the current user's IID to the
        /// provider.
        /// </summary>
        private string DeleteJobSite()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string[] clientDatas = Request.Form["ClientData"].Split('ª');
                    string id = HttpUtility.HtmlDecode(clientDatas[0]);
                    // ClientData fields are the HTML-encoded id and the reason, split on 'ª'. A
                    // non-numeric id makes Convert.ToInt64 throw, and its message is returned.
                    long jobsitID = Convert.ToInt64(id);
                    string reason = HttpUtility.HtmlDecode(clientDatas[1]);
                    CreateClient<JobSiteProvider>().DeleteJobSite(SystemParams.CompanyID, jobsitID, reason, user.IID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region SaveJobsiteMachines

        /// <summary>
        /// Parses the client's jobsite JSON and hands it to
        /// JobSitesManagement.AddMachinesToJobSite; the reply is OK, Failed without a session, or
        /// an exception message.
        /// </summary>
        private string SaveJobSiteMachines()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string jsonData = Request.Form["ClientData"];
                    jsonData = HttpUtility.HtmlDecode(jsonData);
                    JobSiteViewItem jobSite = JsonConvert.DeserializeObject<JobSiteViewItem>(jsonData);

                    JobSitesManagement.AddMachinesToJobSite(jobSite);

                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region GetMachine

        /// <summary>
        /// Returns the map pins for the logged-in company and user with fixed query arguments.
        /// There is no try/catch, so a failure propagates to ProcessRequest.
        /// </summary>
        private AssetMapViewPinItem[] GetMachines()
        {
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                return AssetMapViewManagement.GetAssets(session.SessionID, SystemParams.CompanyID, session.User.UID, "", -1, null, false, 0);
            }
            return new AssetMapViewPinItem[] { };
        }

        #endregion

        #region GetCompanyLocations

        /// <summary>
        /// Lists contractor and dealer locations for the map, reshaped into CompanyLocationViewItem
        /// values.
        /// </summary>
        private CompanyLocationViewItem[] GetCompanyLocations()
        {
            CompanyLocationViewItem[] result = null;
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                // Request.Params also searches the query string and cookies, not only the form. An
                // empty value falls back to the logged-in company.
                string dealerCode = Context.Request.Params["ClientData"];
                if (string.IsNullOrEmpty(dealerCode))
                    dealerCode = SystemParams.CompanyID;
                // The map client is created for the chosen company code and the current session,
                // so the lookup runs in that company's context.
                var mapClient = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(dealerCode,session.SessionID);
                var locations = mapClient.GetContractorAndDealerLocations(dealerCode);
                List<CompanyLocationViewItem> listLoc = new List<CompanyLocationViewItem>();
                foreach (var loc in locations)
                {
                    CompanyLocationViewItem viewItem = new CompanyLocationViewItem();
                    viewItem.ID = loc.ID;
                    viewItem.Latitude = loc.Latitude;
                    viewItem.Longitude = loc.Longitude;
                    viewItem.LocationName = loc.Name;
                    viewItem.Notes = loc.Notes;
                    viewItem.IconUrl = loc.IconUrl;                    
                    listLoc.Add(viewItem);
                }
                result = listLoc.ToArray();
            }
            else
            {
                result = new CompanyLocationViewItem[] { };
            }

            // Both branches leave result non-null, so this copy never fails and an empty array is
            // returned when there is no session.
            return result.ToArray();
        }

        #endregion

        #region GetShapeObjects

        /// <summary>
        /// Lists the shape files for a company, sorted by name, for the client to choose from.
        /// </summary>
        private object GetShapeFileInfos()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    // ClientData is HTML-encoded JSON for a StringKeyValue: Key is the company id,
                    // which falls back to the logged-in company when empty, and Value is passed
                    // straight to the provider as its filter argument.
                    string clientData = HttpUtility.HtmlDecode(this.Context.Request.Params["ClientData"]);
                    var pamStrs = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    var companyid = pamStrs.Key;
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    var shapeProvider = FleetServiceClientHelper.CreateClient<ShapeFileProvider>(companyid, session.SessionID);
                    ShapeFileInfo[] infos = shapeProvider.GetShapeFileInfos(companyid, pamStrs.Value);
                    return infos.OrderBy(m => m.Name).ToArray();
                }
                return new ShapeFileInfo[0];
            }catch
            {
                // Every failure, including bad JSON, gives an empty array, so the client cannot
                // tell an error from a company with no files.
                return new ShapeFileInfo[0];
            }
        }

        /// <summary>
        /// Loads one stored shape file and converts it to a SimpleShape for drawing on the map.
        /// </summary>
        private object GetShapeData()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientData = HttpUtility.HtmlDecode(this.Context.Request.Params["ClientData"]);
                    var pamStrs = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    var companyid = pamStrs.Key;
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    // Tag holds the file name whose extension picks the parser; a missing Tag is
                    // treated as empty and so handled as a shapefile.
                    var tagstr = pamStrs.Tag == null ? "" : pamStrs.Tag;

                    var shapeProvider = FleetServiceClientHelper.CreateClient<ShapeFileProvider>(companyid, session.SessionID);
                    // Value must be the numeric shape id; anything else makes Convert.ToInt64
                    // throw, and the catch returns the message.
                    var shapedata = shapeProvider.GetShapeData(companyid, Convert.ToInt64(pamStrs.Value));

                    WeltaVex.Contractor.Shape.Shape shape = new WeltaVex.Contractor.Shape.Shape();
                    // The extension is compared ignoring case, so "site.KMZ" uses the KMZ parser.
                    // A Tag with any other extension runs no parser, and an empty Shape is
                    // converted and returned.
                    if (tagstr == "" || tagstr.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
                        ShapeFileParser.ParseFromShapeFile(shapedata, shape);
                    else if (tagstr != null && tagstr.EndsWith(".kml", StringComparison.OrdinalIgnoreCase))
                        ShapeFileParser.ParseFromKMLFile(shapedata, shape);
                    else if (tagstr != null && tagstr.EndsWith(".kmz", StringComparison.OrdinalIgnoreCase))
                        ShapeFileParser.ParseFromKMZFile(shapedata, shape);

                    // SimpleShape.FromShapeObj turns the parsed shape into the object that is
                    // serialized back to the client.
                    SimpleShape result = new SimpleShape();
                    result.FromShapeObj(shape);

                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region Navigations

        /// <summary>
        /// Starts from the full menu and removes entries according to the license and the user's
        /// type and permissions.
        /// </summary>
        private JobsiteNavigateItem[] GetNavigations()
        {
            var nvs = GetNavigateItems();
            var license = SystemParams.GetLicense();
            // License filtering only runs when a license with at least one item exists; otherwise
            // the menu goes on to the user checks unchanged.
            if (license != null && license.Items.Count > 0)
            {
                var jobsites = license.Items.FirstOrDefault(m => m.Key == "JobSites");
                // Without a JobSites license item that Helper.IsTrue accepts, the menu is empty
                // for every user.
                if (jobsites == null || !Helper.IsTrue(jobsites.Value))
                {
                    return new JobsiteNavigateItem[] { };
                }

                var dis = license.Items.FirstOrDefault(m => m.Key == "JobsiteDispatch");
                // Without JobsiteDispatch, only the Jobsites entry survives the license step.
                if (dis == null || !Helper.IsTrue(dis.Value))
                {
                    var temp = nvs.FirstOrDefault(m => m.ID == "nav_jobsiterequirements");
                    // List.Remove with null simply returns false, so removing an entry that is
                    // already gone is harmless here and in the permission checks below.
                    nvs.Remove(temp);
                    temp = nvs.FirstOrDefault(m => m.ID == "nav_dispatchrequests");
                    nvs.Remove(temp);
                    temp = nvs.FirstOrDefault(m => m.ID == "nav_scheduler");
                    nvs.Remove(temp);
                }
            }

            var user = GetCurrentUser();
            // Dispatchers lose each entry whose permission id is absent from their permission
            // list; visitors get an empty menu, and all other user types keep what the license
            // step left.
            if (user.UserType == UserTypes.Dispatcher)
            {
                var emgr = CreateClient<Zenlanix.Fleet.Services.User.PermissionProvider>();
                var permissions = emgr.GetUserPermissions(SystemParams.CompanyID, user.IID);
                // A dispatcher with no permissions at all keeps every entry, because the
                // per-permission removals only run when the list is non-empty.
                if (permissions.Length > 0)
                {
                    //DisptachServerAssignment
                    var permission = permissions.FirstOrDefault(m => m.Item1.Id == 120);
                    if (permission == null)
                    {
                        var temp = nvs.FirstOrDefault(m => m.ID == "nav_jobsiterequirements");
                        nvs.Remove(temp);
                    }

                    //DispatchRequest
                    permission = permissions.FirstOrDefault(m => m.Item1.Id == 130);
                    if (permission == null)
                    {
                        var temp = nvs.FirstOrDefault(m => m.ID == "nav_dispatchrequests");
                        nvs.Remove(temp);
                    }

                    //MachineLoc
                    permission = permissions.FirstOrDefault(m => m.Item1.Id == 100);
                    if (permission == null)
                    {
                        var temp = nvs.FirstOrDefault(m => m.ID == "nav_jobsitemanage");
                        nvs.Remove(temp);
                    }

                    //Scheduler
                    permission = permissions.FirstOrDefault(m => m.Item1.Id == 140);
                    if (permission == null)
                    {
                        var temp = nvs.FirstOrDefault(m => m.ID == "nav_scheduler");
                        nvs.Remove(temp);
                    }
                }
            }
            else if (user.UserType == UserTypes.Visitor)
                nvs.Clear();
            // For example, a licensed dispatcher holding only permission 100 ends with just the
            // Jobsites entry.
            return nvs.ToArray();
        }

        /// <summary>
        /// Builds a new list on every call, so removals in GetNavigations never affect another
        /// request. The order is requirements, dispatch requests, jobsites, scheduler.
        /// </summary>
        private static List<JobsiteNavigateItem> GetNavigateItems()
        {
            List<JobsiteNavigateItem> navigatelist = new List<JobsiteNavigateItem>();
            JobsiteNavigateItem nv_requirement = new JobsiteNavigateItem();
            nv_requirement.ID = "nav_jobsiterequirements";
            nv_requirement.Title = "Jobsite Requirements";
            nv_requirement.Url = "JobSiteRequirements.aspx";
            nv_requirement.IconPath = "img/jobsiterequirements.png";
            navigatelist.Add(nv_requirement);
            JobsiteNavigateItem dis_requests = new JobsiteNavigateItem();
            dis_requests.ID = "nav_dispatchrequests";
            dis_requests.Title = "Dispatch Requests";
            dis_requests.Url = "DispatchRequests.aspx";
            dis_requests.IconPath = "img/dispatch.png";
            navigatelist.Add(dis_requests);
            JobsiteNavigateItem nv_js = new JobsiteNavigateItem();
            nv_js.ID = "nav_jobsitemanage";
            nv_js.Title = "Jobsites";
            nv_js.Url = "JobSiteManage.aspx";
            nv_js.IconPath = "img/jobsite.png";
            navigatelist.Add(nv_js);
            JobsiteNavigateItem nv_sch = new JobsiteNavigateItem();
            nv_sch.ID = "nav_scheduler";
            nv_sch.Title = "Scheduler";
            nv_sch.Url = "SchedulerManagement.aspx";
            nv_sch.IconPath = "img/scheduler.png";
            navigatelist.Add(nv_sch);
            return navigatelist;
        }
        #endregion


        #region Assets Mananger

        /// <summary>
        /// Returns the assets currently assigned to a jobsite as anonymous rows. There is no
        /// try/catch, so a malformed jobsite id makes long.Parse throw through to ProcessRequest.
        /// </summary>
        private object[] GetSelectedAssets()
        {
            var user = GetCurrentUser();
            if (user != null)
            {
                // ClientData fields are the HTML-encoded company id, which falls back to the
                // logged-in company when empty, and the jobsite id, split on 'ª'.
                string[] clientDatas = Request.Form["ClientData"].Split('ª');
                string companyID = HttpUtility.HtmlDecode(clientDatas[0]);
                if (string.IsNullOrEmpty(companyID))
                {
                    companyID = SystemParams.CompanyID;
                }
                long jobsitID = long.Parse(clientDatas[1]);

                var jobSiteProvider = CreateClient<JobSiteProvider>(companyID);
                JobSiteAssetItem[] assets = jobSiteProvider.GetAssetsCurrentInJobSite(companyID, jobsitID);
                // Visitors and dispatchers see only the jobsite assets that also appear in their
                // own asset list; other user types see every asset on the jobsite.
                if (user.UserType == UserTypes.Visitor || user.UserType == UserTypes.Dispatcher)
                {
                    var assetclient = CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(companyID);
                    var userassets = assetclient.GetAssetBasicInfoByUser(companyID, "", user.IID, 0);
                    var allassetids = userassets.Select(a => a.ID).ToList();
                    assets = assets.Where(a => allassetids.Contains(a.AssetId)).ToArray();
                }

                // The display name takes AssetName2 when it is non-empty, otherwise AssetName,
                // otherwise the VIN; for example an empty AssetName2 with AssetName "Dozer 4"
                // gives "Dozer 4".
                object[] result = assets.Select(i => new
                {
                    i.AssetId,
                    i.OnSite,
                    AssetName = string.IsNullOrEmpty(i.AssetName2) ? (string.IsNullOrEmpty(i.AssetName) ? i.VIN : i.AssetName) : i.AssetName2,//for safety
                    i.VIN,
                    i.MakeName,
                    i.ModelName,
                    i.TypeName
                }).ToArray();
                return result;
            }
            return new object[] { };
        }

        /// <summary>
        /// Assigns several assets to a jobsite in a single provider call, logging and returning the
        /// message on failure.
        /// </summary>
        private string AddAssetToJobSite()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    // Fields are the company id, the jobsite id and an HTML-encoded JSON array of
                    // asset ids such as [12,15], split on 'ª'.
                    string[] clientDatas = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientDatas[0]);
                    if (string.IsNullOrEmpty(companyID))
                    {
                        companyID = SystemParams.CompanyID;
                    }
                    long jobsitID = long.Parse(clientDatas[1]);
                    string ids = HttpUtility.HtmlDecode(clientDatas[2]);
                    long[] assetIds = JsonConvert.DeserializeObject<long[]>(ids);
                    JobSiteProvider client = CreateClient<JobSiteProvider>(companyID);
                    client.AddAssetsToJobSite(companyID, jobsitID, assetIds, false, user.IID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "JobSitesBasePage.AddAssetToJobSite", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Unassigns assets from a jobsite, one provider call per asset id.
        /// </summary>
        private string RemoveAssetFromJobSite()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string[] clientDatas = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientDatas[0]);
                    if (string.IsNullOrEmpty(companyID))
                    {
                        companyID = SystemParams.CompanyID;
                    }
                    long jobsitID = long.Parse(clientDatas[1]);
                    string ids = HttpUtility.HtmlDecode(clientDatas[2]);
                    long[] assetIds = JsonConvert.DeserializeObject<long[]>(ids);
                    JobSiteProvider client = CreateClient<JobSiteProvider>(companyID);
                    // Each removal is its own call, so if one throws, the earlier removals stay
                    // done, the rest are skipped, and the client gets the error message.
                    foreach (long aid in assetIds)
                    {
                        client.RemoveAssetFromJobSite(companyID, jobsitID, aid, user.IID);
                    }
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "JobSitesBasePage.RemoveAssetFromJobSite", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets whether one asset counts as on site for a jobsite.
        /// </summary>
        private string ChangeAssetOnSiteState()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string[] clientDatas = Request.Form["ClientData"].Split('ª');
                    string companyID = HttpUtility.HtmlDecode(clientDatas[0]);
                    if (string.IsNullOrEmpty(companyID))
                    {
                        companyID = SystemParams.CompanyID;
                    }
                    long jobsitID = long.Parse(clientDatas[1]);
                    long assetId = long.Parse(clientDatas[2]);
                    // Only the exact text "1" means on site; any other fourth field, including
                    // "true", sets the state to false.
                    bool state = clientDatas[3] == "1";
                    JobSiteProvider client = CreateClient<JobSiteProvider>(companyID);
                    client.ChangeAssetOnSiteState(companyID, jobsitID, assetId, state, user.IID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "JobSitesBasePage.ChangeAssetOnSiteState", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        #endregion
        #region GetData


        /// <summary>
        /// Returns the provider's binding machines for the logged-in company, sorted by display
        /// name; a null result is returned as null.
        /// </summary>
        private object GetBindingMachines()
        {
            var session = GetCurrentLoginSession();
            var client = CreateClient<JobSiteProvider>();
            var items = client.GetBindingMachines(SystemParams.CompanyID);
            if (items != null)
            {
                items = items.OrderBy(m => m.DisplayName).ToArray();
            }
            return items;
        }

        /// <summary>
        /// Returns the machine types from JobSitesManagement sorted by name, or null when it has
        /// none.
        /// </summary>
        private MachineTypeItem[] GetMachineTypes()
        {
            var items = JobSitesManagement.GetMachineTypes();
            if (items != null)
            {
                items = items.OrderBy(m => m.Name).ToArray();
            }
            return items;
        }

        #endregion

        #region ImoprtFromExcel

        /// <summary>
        /// Passes the ClientData text and the first uploaded file to
        /// JobSitesManagement.ImportJobsitePolygon and returns its result.
        /// </summary>
        private object ImportJobsitePolygon()
        {
            try
            {
                var client=GetCurrentLoginSession();
                if (client != null)
                {
                    string jsonData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    string SearchText = jsonData;
                    HttpPostedFile file = null;
                    byte[] datas = null;
                    // Only the first uploaded file is read; with no upload, datas stays null and
                    // is passed on as null.
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        datas = ConvertFile2bytes(file);
                    }
                    return JobSitesManagement.ImportJobsitePolygon(SearchText, datas);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region Get Information to save jobsite

        /// <summary>
        /// Lists the user names linked to one jobsite, copied into UserNameInfoItem values.
        /// </summary>
        private object GetJobSiteUsers()
        {
            try
            {
                UserNameInfoItem[] result = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string companyIds = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    // Despite the variable name, ClientData here is the numeric jobsite id; a
                    // non-number makes long.Parse throw, and the message is returned.
                    long jobsiteid = long.Parse(companyIds);
                    var jobSiteProvider = CreateClient<JobSiteProvider>();
                    var jobSiteUsers = jobSiteProvider.GetJobisteUserNamesList(SystemParams.CompanyID, jobsiteid);
                    List<UserNameInfoItem> listUsers = new List<UserNameInfoItem>();
                    foreach (var user in jobSiteUsers)
                    {
                        UserNameInfoItem job = new UserNameInfoItem();
                        Helper.CloneProperty(job, user);
                        listUsers.Add(job);
                    }
                    result = listUsers.ToArray();
                }
                else
                {
                    result = new UserNameInfoItem[] { };
                }
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the jobsite type names for the logged-in company, turning a null result or a
        /// missing session into an empty array.
        /// </summary>
        private object GetJobSiteTypes()
        {
            try
            {
                UserNameInfoItem[] result = null;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var jobSiteProvider = CreateClient<JobSiteProvider>();
                    string[] types = jobSiteProvider.GetJobsiteTypes(SystemParams.CompanyID);
                    if (types == null) return new string[0];

                    return types;
                }
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns only the active regions for the logged-in company.
        /// </summary>
        private object GetRegions()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    var custProvider = CreateClient<CustomerProvider>();
                    RegionInfo[] items = custProvider.GetRegions(SystemParams.CompanyID);
                    if (items == null || items.Length == 0)
                    {
                        return new RegionInfo[0];
                    }
                    return items.Where(m => m.IsActive).ToArray();
                }
                // Without a session an empty string array is returned, which serializes to the
                // same [] as an empty region array.
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the active users from UserManagement ordered by ID, for use as foreman choices.
        /// </summary>
        private object GetForemans()
        {

            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    var users = UserManagement.GetUsers(null, string.Empty);
                    users = users.Where(m => m.Active).OrderBy(u => u.ID).ToArray();
                    return users;
                }
                return new UserInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region ImportJobsites


        /// <summary>
        /// Reads the heading row of the uploaded Excel file so the client can map sheet columns to
        /// jobsite fields before calling ImportJobsites.
        /// </summary>
        private object GetImportJobsiteColumns()
        {
            try
            {
                var logedIn = GetCurrentLoginSession();
                if (logedIn != null)
                {
                    string jsonData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    HttpPostedFile file = null;
                    byte[] datas = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        datas = ConvertFile2bytes(file);
                    }
                    // With no file, or a file whose headings come back null or empty, the client
                    // gets an empty array.
                    if (datas != null)
                    {
                        string[] fileNames = new ImportFromExcel().LoadExcelColumnHead(datas, 1);
                        if (fileNames != null && fileNames.Length > 0)
                            return fileNames;
                    }
                }
                return new string[0];

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates or updates jobsites from the uploaded Excel file and returns how many rows were
        /// saved. Rows that fail are skipped without any message.
        /// </summary>
        private object ImportJobsites()
        {
            try
            {
                int rowCount = 0;
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string jsonData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    // ClientData is a JSON array of StringKeyValue pairs where Key is a jobsite
                    // field name, as matched in ConvertToJobSiteItem, and Value is the sheet
                    // column heading to read it from.
                    StringKeyValue[] colMaps = JsonConvert.DeserializeObject<StringKeyValue[]>(jsonData);
                    HttpPostedFile file = null;
                    byte[] datas = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        datas = ConvertFile2bytes(file);
                    }
                    if (datas != null)
                    {
                        ImportFromExcel inputer = new ImportFromExcel();
                        DataTable dt = inputer.LoadExcelData(datas, 1);
                        if (dt != null && dt.Rows.Count > 0)
                        {

                            var jobSiteProvider = CreateClient<JobSiteProvider>();
                            // The existing jobsites are read once before the loop, so this list
                            // only holds jobsites that existed before the import started.
                            var jobsites = jobSiteProvider.GetJobSiteItems(SystemParams.CompanyID, "", true);
                            var userid = GetCurrentLoginSession().User.UID;
                            foreach (DataRow dr in dt.Rows)
                            {
                                JobSiteItem jobsite = null;
                                try
                                {
                                    jobsite = ConvertToJobSiteItem(dr, colMaps);
                                    // Rows with a blank name are skipped and not counted.
                                    if (string.IsNullOrWhiteSpace(jobsite.Name))
                                    {
                                        continue;
                                    }
                                    // Each row is first saved as a new jobsite, and its assets are
                                    // refreshed under the returned id.
                                    long outjobsiteid = jobSiteProvider.SaveJobSite(SystemParams.CompanyID, jobsite, userid);
                                    WeltaVex.Contractor.JobSites.JobSitesManagement.RefreshJobsiteAssets(session.SessionID, outjobsiteid);
                                    rowCount++;
                                }
                                catch (BusinessException)
                                {
                                    // When the save throws BusinessException, the row is matched
                                    // to an existing jobsite by exact, case-sensitive name; if no
                                    // match is found, the row is dropped.
                                    if (jobsite != null && jobsites != null)
                                    {
                                        //update exists jobsite
                                        var sameJobsite = jobsites.FirstOrDefault(j => j.Name.Equals(jobsite.Name));
                                        if (sameJobsite != null)
                                        {
                                            try
                                            {
                                                // The row is written over the existing item, so only
                                                // mapped columns change and its ID is kept for the
                                                // save and the refresh.
                                                sameJobsite = ConvertToJobSiteItem(dr, colMaps, sameJobsite);
                                                jobSiteProvider.SaveJobSite(SystemParams.CompanyID, sameJobsite, userid);
                                                WeltaVex.Contractor.JobSites.JobSitesManagement.RefreshJobsiteAssets(session.SessionID, sameJobsite.ID);
                                                rowCount++;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
                // The count includes both newly created rows and rows merged into existing
                // jobsites.
                return rowCount;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Fills a JobSiteItem from one sheet row using the field-to-column map. When an existing
        /// item is passed in, it is changed in place and returned, and fields with no mapping keep
        /// their values.
        /// </summary>
        private JobSiteItem ConvertToJobSiteItem(DataRow dr, StringKeyValue[] kvs, JobSiteItem jobsite = null)
        {
            DateTime dtValue = DateTime.Now;
            double doubleValue = 0;
            // The map keys are compared ignoring case, and keys that match no branch below are
            // ignored.
            if (jobsite == null)
                jobsite = new JobSiteItem();
            foreach (StringKeyValue kv in kvs)
            {
                // A pair without a field name or without a column heading is ignored.
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                {
                    continue;
                }

                if (string.Compare(kv.Key, "Name", true) == 0)
                {
                    // Empty cells hold DBNull, whose ToString is an empty string. A heading that
                    // is not a column in the table makes the indexer throw, which ImportJobsites
                    // catches as a skipped row.
                    jobsite.Name = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Region", true) == 0)
                {
                    string value = dr[kv.Value].ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        int intValue = 0;
                        // TryParse leaves 0 on failure, so a non-numeric region cell sets RegionId
                        // to 0, while an empty cell leaves RegionId unchanged.
                        int.TryParse(value, out intValue);
                        jobsite.RegionId = intValue;
                    }
                }
                else if (string.Compare(kv.Key, "Number", true) == 0)
                {
                    jobsite.Number = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Code", true) == 0)
                {
                    jobsite.Code = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Types", true) == 0)
                {
                    jobsite.JobSiteTypes = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Latitude", true) == 0)
                {
                    doubleValue = 0;
                    // Latitude and longitude are set only when the cell parses as a double;
                    // otherwise the previous value is kept.
                    if (double.TryParse(dr[kv.Value].ToString(), out doubleValue))
                        jobsite.Latitude = doubleValue;
                }
                else if (string.Compare(kv.Key, "Longitude", true) == 0)
                {
                    doubleValue = 0;
                    if (double.TryParse(dr[kv.Value].ToString(), out doubleValue))
                        jobsite.Longitude = doubleValue;
                }
                else if (string.Compare(kv.Key, "Color", true) == 0)
                {
                    jobsite.Color = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Radius", true) == 0)
                {
                    doubleValue = 0;
                    string value = dr[kv.Value].ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The cell is split on spaces into a number and an optional unit word. For
                        // example "5 km" gives 5 Kilometre, "3 mi" gives 3 Mile, "2 ft" gives 2
                        // with the default unit from Helper, and "7" sets only the radius and
                        // leaves the unit as it was.
                        string[] vs = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (double.TryParse(vs[0].Trim(), out doubleValue))
                        {
                            jobsite.Radius = doubleValue;
                            if (vs.Length > 1)
                            {
                                // Only the first letter of the unit is checked, so any word
                                // starting with m, including "m" alone, maps to Mile.
                                if (vs[1].StartsWith("k", StringComparison.OrdinalIgnoreCase))
                                    jobsite.RadiusUOM = "Kilometre";
                                else if (vs[1].StartsWith("m", StringComparison.OrdinalIgnoreCase))
                                    jobsite.RadiusUOM = "Mile";
                                else
                                    jobsite.RadiusUOM = Helper.GetDefaultOdoUnitString();
                            }
                        }
                    }
                }
                else if (string.Compare(kv.Key, "Foreman", true) == 0)
                {
                    jobsite.Foreman = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Manager", true) == 0)
                {
                    jobsite.Manager = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Phone", true) == 0)
                {
                    jobsite.Phone = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Email", true) == 0)
                {
                    jobsite.Email = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Group", true) == 0)
                {
                    jobsite.Group = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Delivery Address 1", true) == 0)
                {
                    jobsite.Address1 = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Delivery Address 2", true) == 0)
                {
                    jobsite.Address2 = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "City", true) == 0)
                {
                    jobsite.City = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "State", true) == 0)
                {
                    jobsite.State = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Zip", true) == 0)
                {
                    jobsite.Zip = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "County", true) == 0)
                {
                    jobsite.County = dr[kv.Value].ToString();
                }
                else if (string.Compare(kv.Key, "Start Date", true) == 0)
                {
                    dtValue = DateTime.Now;
                    string value = dr[kv.Value].ToString();
                    // Each date is set only when the cell is non-empty and DateTime.TryParse
                    // accepts it; an unparseable date leaves the old value in place.
                    if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out dtValue))
                        jobsite.StartDate = dtValue;
                }
                else if (string.Compare(kv.Key, "Projected End Date", true) == 0)
                {
                    dtValue = DateTime.Now;
                    string value = dr[kv.Value].ToString();
                    if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out dtValue))
                        jobsite.ProjectedEndDate = dtValue;
                }
                else if (string.Compare(kv.Key, "End Date", true) == 0)
                {
                    dtValue = DateTime.Now;
                    string value = dr[kv.Value].ToString();
                    if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out dtValue))
                        jobsite.EndDate = dtValue;
                }
                else if (string.Compare(kv.Key, "Notes", true) == 0)
                {
                    jobsite.Notes = dr[kv.Value].ToString();
                }
            }
            return jobsite;
        }

        #endregion

        #region SpecialFunctions

        /// <summary>
        /// Returns the company's auto-create items sorted by name, or null without a session.
        /// </summary>
        private object GetJobsiteAutoCreateItems()
        {
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                var client = CreateClient<JobSiteProvider>();
                var items = client.GetJobsiteAutoCreateItems(SystemParams.CompanyID);
                if (items != null)
                {
                    items = items.OrderBy(m => m.Name).ToArray();
                }
                return items;
            }
            return null;
        }

        private object SaveJobsiteAutoCreateItems()
        {
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                string jsonData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                // ClientData decodes to a two-string JSON array: the interval in minutes and a
                // nested JSON array of ids, for example ["30","[4,9]"].
                var arr = JsonConvert.DeserializeObject<string[]>(jsonData);
                var intervalInMinutes = int.Parse(arr[0]);
                long[] ids = JsonConvert.DeserializeObject<long[]>(arr[1]);
                var client = CreateClient<JobSiteProvider>();
                client.SaveJobsiteAutoCreateItems(SystemParams.CompanyID, intervalInMinutes, ids);
            }
            return "OK";
        }

        /// <summary>
        /// Uses the same ClientData layout as SaveJobsiteAutoCreateItems and passes the interval
        /// and ids to the provider's delete call.
        /// </summary>
        private object DeleteJobsiteAutoCreateItems()
        {
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                string jsonData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                var arr = JsonConvert.DeserializeObject<string[]>(jsonData);
                var intervalInMinutes = int.Parse(arr[0]);
                long[] ids = JsonConvert.DeserializeObject<long[]>(arr[1]);
                var client = CreateClient<JobSiteProvider>();
                client.DeleteJobsiteAutoCreateItems(SystemParams.CompanyID, intervalInMinutes, ids);
            }
            return "OK";
        }

        #endregion
    }
}
