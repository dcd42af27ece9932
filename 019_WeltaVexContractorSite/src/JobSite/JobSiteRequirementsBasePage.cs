/*
 * Serves the job-site requirement and dispatch screens as one request endpoint: ProcessRequest
 * reads MethodName, runs the matching private handler and writes whatever it returns to the
 * response as JSON. Most handlers read their input from the ClientData form field, usually
 * HTML-decoding it and parsing it with Json.NET, then call a JobSiteDispatchProvider or another
 * service client for the company in SystemParams.CompanyID. Service records are copied into the
 * nested item classes, whose read-only properties add formatted date strings and other display
 * values to the JSON. Handlers check for a login session or current user first and return an empty
 * array, null or "Failed" when there is none; most catch their own exceptions and return the
 * message text as the result. The availability and scheduler handlers share
 * DispatchAssetItem.Convert, which counts conflict days and splits each asset's schedules into
 * non-overlapping parts, and SendEmails mails an HTML table built by GenerateDispatchHtml.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Attachment;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.MapView;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.JobSites;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Site.JobSite;
using WeltaVex.Contractor.Site.MapView;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;

namespace WeltaVex.Contractor.Site.JobSite
{
    /// <summary>
    /// Base page for the requirement and dispatch pages; a derived page calls ProcessRequest to
    /// answer the client's data requests, so each handler's return value is the JSON contract the
    /// browser script reads.
    /// </summary>
    public class JobSiteRequirementsBasePage : ContractorBasePage
    {
        /// <summary>
        /// Dispatches on the MethodName request parameter and always serializes the single result
        /// object, so a handler's choice of return type (array, anonymous object, plain string or
        /// null) is exactly what the client receives.
        /// </summary>
        protected void ProcessRequest()
        {
            object resultobj = null;

            try
            {
                // Request.Params covers the query string, form fields and more, so the client may
                // send MethodName in either the URL or the posted body.
                string methodname = Request.Params["MethodName"];
                if (methodname != null)
                {
                    // A missing or unrecognized method name matches no case, leaves resultobj null
                    // and the response body becomes the JSON literal null rather than an error.
                    switch (methodname)
                    {
                        case "GetRequirements":
                            resultobj = GetRequirements();
                            break;
                        case "CreateNewRequirments":
                            resultobj = CreateNewRequirments();
                            break;
                        case "CreateNewRequirment":
                            resultobj = CreateNewRequirment();
                            break;
                        case "DeleteRequirment":
                            resultobj = DeleteRequirment();
                            break;
                        case "GetJobsites":
                            resultobj = GetJobsites();
                            break;
                        case "GetMachines":
                            resultobj = GetMachines();
                            break;
                        case "GetRoadMachines":
                            resultobj = GetRoadMachines();
                            break;
                        case "GetJobsitesAndRegions":
                            resultobj = GetJobsitesAndRegions();
                            break;
                        case "GetAssetTypes":
                            resultobj = GetAssetTypes();
                            break;
                        case "GetAssetGroups":
                            resultobj = GetAssetGroups();
                            break;
                        case "GetAvailableAssets":
                            resultobj = GetAvailableAssets();
                            break;
                        case "GetAvailableAssetsByRequirement":
                            resultobj = GetAvailableAssetsByRequirement();
                            break;
                        case "SetRequirmentsDefault":
                            resultobj = SetRequirmentsDefault();
                            break;
                        case "GetRequirmentsDefault":
                            resultobj = GetRequirmentsDefault();
                            break;
                        case "GetRequirementHistory":
                            resultobj = GetRequirementHistory();
                            break;
                        case "GetAssetDispatchItems":
                            resultobj = GetAssetDispatchItems();
                            break;
                        case "GetAssetDispatchHistory":
                            resultobj = GetAssetDispatchHistory();
                            break;
                        case "GetAssetDispatchsByIds":
                            resultobj = GetAssetDispatchsByIds();
                            break;
                        case "AssignDispatch":
                            resultobj = AssignDispatch();
                            break;
                        case "AddDispatch":
                            resultobj = AddDispatch();
                            break;
                        case "UpdateDispatch":
                            resultobj = UpdateDispatch();
                            break;
                        case "DeleteDispatch":
                            resultobj = DeleteDispatch();
                            break;
                        case "SendEmails":
                            resultobj = SendEmails();
                            break;

                        case "UpdateDispatchCompleted":
                            resultobj = UpdateDispatchCompleted();
                            break;
                        case "GetDispatchContacts":
                            resultobj = GetDispatchContacts();
                            break;
                        case "GetAssetSchedulers":
                            resultobj = GetAssetSchedulers();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape a handler reach here, such as those thrown in
                // GetMachines and GetRoadMachines, which have no catch of their own; they are
                // logged with the full exception text and then rethrown, so nothing is written to
                // the response.
                SystemParams.WriteLog("error", "JobSiteRequirementsBasePage", ex.Message, ex.ToString());
                throw ex;
            }

            // Any plain string a handler returns, including an exception message, is serialized as
            // a quoted JSON string, so the client tells success from failure by the shape or text
            // of the value.
            string str_result = JsonConvert.SerializeObject(resultobj);
            Response.Write(str_result);
            // Response.End stops the page pipeline after the JSON is written, so no page markup
            // follows the data in the response.
            Response.End();
        }

        /// <summary>
        /// Reports whether the current user is limited to request-only access for the given
        /// customer id; it returns false when there is no user, for either admin type, and for any
        /// user type other than customer.
        /// </summary>
        protected bool CheckRequestonly(string custid)
        {
            var userinfo = GetCurrentUser();
            if (userinfo == null)
                return false;

            // Both admin user types are never treated as request-only, whatever permissions are
            // stored for them.
            if (userinfo.UserType == UserTypes.admin || userinfo.UserType == UserTypes.builtin_admin)
                return false;

            if (userinfo.UserType == UserTypes.customer)
            {
                var upclient = CreateClient<PermissionProvider>();
                var p4userlist = upclient.GetUserPermissions(custid, userinfo.IID);
                if (p4userlist.Length > 0)
                {
                    // Only the permission entry whose Item1.Id is 120 decides the result; when the
                    // user has no such entry, or it holds any level other than RequestOnly, the
                    // method falls through to false.
                    var i4location = p4userlist.FirstOrDefault(m => m.Item1.Id == 120);
                    if (i4location != null && i4location.Item2 == Permissions.RequestOnly)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the company's requirements filtered by latest start date, job sites, regions and
        /// an unscheduled-only flag, each copied into JobSiteRequirmentItem so the JSON carries the
        /// extra date strings and asset count.
        /// </summary>
        private object GetRequirements()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    JobSiteRequirementQueryItem parameters = JsonConvert.DeserializeObject<JobSiteRequirementQueryItem>(clientdata);

                    // An empty or unparsable LatestStartDate falls back to Helper.DBMinDateTime,
                    // so the filter then places no lower bound from the client's side.
                    DateTime latestbegindate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(parameters.LatestStartDate, out latestbegindate))
                        latestbegindate = Helper.DBMinDateTime;

                    var client = this.CreateClient<JobSiteDispatchProvider>();
                    // parameters is used without a null check, so a missing ClientData body makes
                    // this line throw and the catch below returns the exception message instead of
                    // an array.
                    var rs = client.GetRequirmentItems(SystemParams.CompanyID, latestbegindate, parameters.JobSites, parameters.Regions, parameters.UnScheduledOnly);
                    if (rs == null || rs.Length == 0)
                        return new JobSiteRequirmentItem[0];

                    List<JobSiteRequirmentItem> dms = new List<JobSiteRequirmentItem>();
                    foreach (var item in rs)
                    {
                        JobSiteRequirmentItem dm = new JobSiteRequirmentItem();
                        Helper.CloneProperty(dm, item);
                        dms.Add(dm);
                    }
                    // Rows are sorted by requirement begin date before returning, so the client
                    // receives them in chronological order regardless of service order.
                    return dms.OrderBy(r => r.BeginDate).ToArray();
                }

                return new JobSiteRequirmentItem[0];
            }
            catch (Exception ex)
            {
                // Errors become the message string as the result, which ProcessRequest serializes
                // like any other value; the client sees a JSON string where it expected an array.
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the history records for a set of requirement ids inside an optional date window,
        /// copied into JobSiteRequirmentItem and sorted by begin date.
        /// </summary>
        private object GetRequirementHistory()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    // ClientData is a JSON array of three strings: begin date, end date, and a
                    // nested JSON array of requirement ids; the first two are HTML-decoded a
                    // second time after the whole body was decoded.
                    string[] parameters = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string sbegindate = HttpUtility.HtmlDecode(parameters[0]);
                    string senddate = HttpUtility.HtmlDecode(parameters[1]);
                    long[] requireids = JsonConvert.DeserializeObject<long[]>(parameters[2]);

                    // Unparsable bounds widen the window: a bad begin date becomes
                    // Helper.DBMinDateTime and a bad end date becomes DateTime.MaxValue, so
                    // sending two empty strings asks for the full history of the given ids.
                    DateTime begindate = Helper.DBMinDateTime;
                    DateTime enddate = DateTime.MaxValue;
                    if (!DateTime.TryParse(sbegindate, out begindate))
                        begindate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(senddate, out enddate))
                        enddate = DateTime.MaxValue;

                    var client = CreateClient<JobSiteDispatchProvider>();
                    var rs = client.GetRequirmentHistory(SystemParams.CompanyID, begindate, enddate, requireids);
                    if (rs == null || rs.Length == 0)
                        return new JobSiteRequirmentItem[0];

                    List<JobSiteRequirmentItem> dms = new List<JobSiteRequirmentItem>();
                    foreach (var item in rs)
                    {
                        JobSiteRequirmentItem dm = new JobSiteRequirmentItem();
                        Helper.CloneProperty(dm, item);
                        dms.Add(dm);
                    }
                    return dms.OrderBy(r => r.BeginDate).ToArray();
                }

                return new JobSiteRequirmentItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates one requirement per element of the posted JSON array and returns the new ids in
        /// the same order as the input.
        /// </summary>
        private object CreateNewRequirments()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    var requirements = JsonConvert.DeserializeObject<JobSiteRequirmentInfo[]>(clientdata);

                    List<long> requirids = new List<long>();
                    if (requirements != null && requirements.Length != 0)
                    {
                        var client = CreateClient<JobSiteDispatchProvider>();
                        foreach (var item in requirements)
                        {
                            // Each requirement is a separate service call; if one throws, the ones
                            // already created stay created and the client only receives the
                            // exception message, not the ids made so far.
                            var result = client.CreateNewRequirments(SystemParams.CompanyID, item);
                            requirids.Add(result.Id);
                        }
                    }
                    return requirids.ToArray();
                }

                // Without a current user an empty string array is returned, which serializes to []
                // just like an empty id list.
                return new string[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates a single requirement and returns a two-element array of the first assigned
        /// asset's dispatch id and "OK", or "Failed" when the created requirement has no assets.
        /// </summary>
        private object CreateNewRequirment()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    var requirements = JsonConvert.DeserializeObject<JobSiteRequirmentInfo>(clientdata);

                    var client = CreateClient<JobSiteDispatchProvider>();
                    var result = client.CreateNewRequirments(SystemParams.CompanyID, requirements);
                    // Success depends on the service returning at least one asset on the new
                    // requirement; a requirement created without assets still exists but this
                    // handler reports "Failed".
                    if (result.Assets != null && result.Assets.Count > 0)
                    {
                        long did = result.Assets[0].DispatchId;
                        return new string[] { result.Assets[0].DispatchId.ToString(), "OK" };
                    }
                    return "Failed";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes one requirement; ClientData is a StringKeyValue whose Key holds the requirement
        /// id and whose Value is passed through as the third argument of DeleteRequirment.
        /// </summary>
        private string DeleteRequirment()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    StringKeyValue p = JsonConvert.DeserializeObject<StringKeyValue>(clientdata);
                    // Convert.ToInt64 throws on a non-numeric key, which the catch turns into the
                    // message string instead of "OK".
                    long requireid = Convert.ToInt64(p.Key);
                    var client = CreateClient<JobSiteDispatchProvider>();
                    client.DeleteRequirment(SystemParams.CompanyID, requireid, p.Value);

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
        /// Lists the job sites available to the signed-in user as key/value pairs sorted by name,
        /// with Tag1 and Tag2 carrying the start and end dates as short date strings or empty text.
        /// </summary>
        private object GetJobsites()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    var client = CreateClient<MapViewQueryClient>();
                    var list = client.GetAvailableJobSites(SystemParams.CompanyID, contractorLoginSession.User.UID, string.Empty, false);
                    var result = new List<StringKeyValue>();
                    foreach (var item in list)
                    {
                        var o = new StringKeyValue();
                        o.Key = item.ID.ToString();
                        o.Value = item.Name;
                        // ToShortDateString follows the server's current culture, unlike the fixed
                        // "M/d/yyyy" format used by the item classes below.
                        o.Tag1 = item.StartDate == null ? "" : item.StartDate.Value.ToShortDateString();
                        o.Tag2 = item.EndDate == null ? "" : item.EndDate.Value.ToShortDateString();

                        result.Add(o);
                    }
                    // Sorting on Value orders by job-site name; the id stays in Key for the
                    // client's selection.
                    return result.OrderBy(m => m.Value).ToArray();
                }

                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the user's assets as anonymous objects sorted by display name; it has no
        /// try/catch, so a service failure propagates to ProcessRequest, which logs and rethrows
        /// it.
        /// </summary>
        private object GetMachines()
        {
            var contractorLoginSession = GetCurrentLoginSession();
            if (contractorLoginSession != null)
            {
                var client = CreateClient<AssetQueryClient>(SystemParams.CompanyID);
                var assetitems = client.GetAssetListItem2ByUser(SystemParams.CompanyID, "", contractorLoginSession.User.UID, false, 0);
                // The short property names n1 to n7 are the JSON field names the client reads (id,
                // VIN, make, model, type name and type id in that order), so renaming them changes
                // the response contract.
                return assetitems.Select(i => new { n1 = i.Id, n2 = i.VIN, n3 = i.MakeName, n4 = i.ModelName, n5 = i.TypeName, DisplayName = i.DisplayName, n7 = i.TypeId }).OrderBy(g => g.DisplayName).ToArray();
            }

            // With no login session the result is an empty array; filtering and ordering an empty
            // MachineItem array yields the same empty array.
            var machines = new MachineItem[0];
            return machines.Where(m => !m.Hide).OrderBy(m => m.DisplayName).ToArray();
        }

        /// <summary>
        /// Like GetMachines but restricted to on-road assets and including engine hours and
        /// odometer; it also has no catch of its own.
        /// </summary>
        private object GetRoadMachines()
        {
            var contractorLoginSession = GetCurrentLoginSession();
            if (contractorLoginSession != null)
            {
                var client = CreateClient<AssetQueryClient>(SystemParams.CompanyID);
                var assetitems = client.GetAssetListItemsByUser(SystemParams.CompanyID, contractorLoginSession.User.UID, "", false, 0, true, null, null, null);
                // Only assets whose OnRoad flag is set survive; the service call itself is passed
                // true and three nulls as further filters.
                var items = assetitems.Where(m => m.OnRoad).ToArray();

                // Missing engine hours or odometer readings become 0 before rounding to two
                // decimals, so the client always gets a number, for example 1234.567 becomes
                // 1234.57.
                return items.Select(i => new { n1 = i.Id, n2 = i.VIN, n3 = i.MakeName, n4 = i.ModelName, n5 = i.TypeName, n6 = i.OnRoad, n7 = Math.Round(i.EngineHours ?? 0, 2), n8 = Math.Round(i.Odometer ?? 0, 2), DisplayName = GetDisplayName(i) }).OrderBy(g => g.DisplayName).ToArray();
            }

            var machines = new MachineItem[0];
            return machines.Where(m => !m.Hide).OrderBy(m => m.DisplayName).ToArray();
        }

        /// <summary>
        /// Picks the first of Name2, Name, VIN and the numeric id that is not null, empty or
        /// whitespace; for example Name2 " " and Name "" with VIN "ABC123" give "ABC123", and all
        /// three blank give the id as text.
        /// </summary>
        private string GetDisplayName(AssetListItemInfo a)
        {
            string dn = a.Name2;
            if (string.IsNullOrWhiteSpace(dn))
                dn = a.Name;
            if (string.IsNullOrWhiteSpace(dn))
                dn = a.VIN;
            if (string.IsNullOrWhiteSpace(dn))
                dn = a.Id.ToString();

            return dn;
        }

        /// <summary>
        /// Returns job sites and active regions together in one JobSitesAndRegionsItem, both sorted
        /// by name, so the client fills its two filters with one request.
        /// </summary>
        private object GetJobsitesAndRegions()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    // Only the exact string "1" asks for active job sites only; any other value,
                    // including a missing field, requests all of them.
                    bool onlyactive = (clientdata == "1");

                    var result = new JobSitesAndRegionsItem();
                    var jssclient = CreateClient<JobSiteProvider>();
                    var jobsites = jssclient.GetJobSiteItems(SystemParams.CompanyID, "", null, onlyactive);
                    var jobsitelist = new List<StringKeyValue>();
                    foreach (JobSiteItem item in jobsites)
                    {
                        var o = new StringKeyValue();
                        o.Key = item.ID.ToString();
                        o.Value = item.Name;
                        o.Tag1 = item.StartDate == null ? "" : item.StartDate.Value.ToShortDateString();
                        o.Tag2 = item.EndDate == null ? "" : item.EndDate.Value.ToShortDateString();
                        // Tag3 carries each job site's region id so the client can link the
                        // job-site list to the region filter.
                        o.Tag3 = item.RegionId.ToString();

                        jobsitelist.Add(o);
                    }
                    result.Jobsites = jobsitelist.OrderBy(m => m.Value).ToArray();


                    var cclient = CreateClient<CustomerProvider>();
                    var regions = cclient.GetRegions(SystemParams.CompanyID);
                    var regionlist = new List<StringKeyValue>();
                    if (regions != null && regions.Length != 0)
                    {
                        foreach (var item in regions)
                        {
                            // Inactive regions are dropped here, while job sites follow the
                            // onlyactive flag; a null or empty region list simply yields an empty
                            // Regions array.
                            if (item.IsActive)
                            {
                                var o = new StringKeyValue();
                                o.Key = item.Id.ToString();
                                o.Value = item.Name;
                                regionlist.Add(o);
                            }
                        }
                    }

                    result.Regions = regionlist.OrderBy(m => m.Value).ToArray();

                    return result;
                }
                return new JobSitesAndRegionsItem();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists every machine type sorted by name, marking in Tag1 whether the company currently
        /// has assets of that type.
        /// </summary>
        private object GetAssetTypes()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    MachineTypeItem[] machinetypes = JobSitesManagement.GetMachineTypes();
                    var iclient = CreateClient<AssetDataAdjustClient>();
                    int[] assettypesinuse = iclient.GetAssetTypesInUse(SystemParams.CompanyID);

                    List<StringKeyValue> items = new List<StringKeyValue>();
                    foreach (MachineTypeItem machineType in machinetypes)
                    {
                        var s = new StringKeyValue();
                        s.Key = machineType.ID.ToString();
                        s.Value = machineType.Name;
                        // Tag1 is "1" when the type id appears in the in-use list and "0"
                        // otherwise; Contains is a linear scan of that array for each type.
                        s.Tag1 = assettypesinuse.Contains(machineType.ID) ? "1" : "0";

                        items.Add(s);
                    }
                    return items.OrderBy(m => m.Value).ToArray();
                }

                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists the machine groups visible to the signed-in user as id/name pairs sorted by group
        /// name; this handler also writes the error to the log before returning the message.
        /// </summary>
        private object GetAssetGroups()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    MachineGroup[] groups = MachineManagement.GetMachineGroupsByUser(contractorLoginSession.User.UID);
                    List<StringKeyValue> items = new List<StringKeyValue>();
                    foreach (MachineGroup group in groups)
                    {
                        var s = new StringKeyValue();
                        s.Key = group.GroupID;
                        s.Value = group.GroupName;

                        items.Add(s);
                    }

                    return items.OrderBy(m => m.Value).ToArray();
                }

                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAssetGroups", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Finds assets of a type that could go to a job site over a date range and returns them
        /// with conflict information plus the overall span of all their schedules for the timeline
        /// view.
        /// </summary>
        private object GetAvailableAssets()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    AssetQueryItem parameters = JsonConvert.DeserializeObject<AssetQueryItem>(clientdata);

                    // Both dates fall back to Helper.DBMinDateTime when unparsable; such a date
                    // lies outside the five-year window Convert checks, so ConflictDays then stays
                    // 0 for every asset.
                    DateTime begindate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(parameters.BeginDate, out begindate))
                        begindate = Helper.DBMinDateTime;
                    DateTime enddate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(parameters.EndDate, out enddate))
                        enddate = Helper.DBMinDateTime;

                    var client = this.CreateClient<JobSiteDispatchProvider>();
                    var assets = client.GetAvailableAssets(SystemParams.CompanyID, parameters.AssetType, parameters.JobSiteID, begindate, enddate);
                    // No candidates returns null, serialized as null, instead of the object shape
                    // below; the client must handle both.
                    if (assets.Count() == 0)
                        return null;

                    // Assets with the fewest conflicting days come first, ties broken by name, so
                    // the most available machines lead the list.
                    var items = DispatchAssetItem.Convert(assets, begindate, enddate).OrderBy(i => i.ConflictDays).ThenBy(i => i.AssetName);

                    // The earliest schedule begin and latest schedule end across all assets; an
                    // asset without schedules contributes MaxValue to the minimum and MinValue to
                    // the maximum, so those values remain only when no asset has any schedule.
                    DateTime begindate2 = items.Min(i => i.Schedules.Count == 0 ? DateTime.MaxValue : i.Schedules.Min(ii => ii.BeginDate));
                    DateTime enddate2 = items.Max(i => i.Schedules.Count == 0 ? DateTime.MinValue : i.Schedules.Max(ii => ii.EndDate));

                    // Conflict is false when no schedules exist at all; otherwise Days counts both
                    // ends, for example an earliest begin on day 3 and a latest end on day 7 of
                    // the same month give 7 - 3 + 1 = 5 days.
                    return new
                    {
                        Conflict = (begindate2 != DateTime.MaxValue),
                        StartDate = begindate2,
                        Days = ((enddate2 - begindate2).Days + 1),
                        Assets = items
                    };
                }
                return new DispatchAssetItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Like GetAvailableAssets but driven by an existing requirement: it uses the requirement's
        /// own date range and marks the assets already dispatched to it as selected, with their
        /// dispatch details.
        /// </summary>
        private object GetAvailableAssetsByRequirement()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    // ClientData here is just the requirement id as text, not JSON.
                    string sid = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    long requireid = Convert.ToInt64(sid);

                    var client = this.CreateClient<JobSiteDispatchProvider>();
                    var assets = client.GetAvailableAssetsByRequirement(SystemParams.CompanyID, requireid);
                    if (assets.Count() == 0)
                        return null;


                    var require = this.CreateClient<JobSiteDispatchProvider>().GetRequirementInfo(SystemParams.CompanyID, requireid);
                    // Conflict days are measured against the requirement's begin and end dates,
                    // read with a second service call after the candidate assets.
                    var items = DispatchAssetItem.Convert(assets, require.BeginDate, require.EndDate).OrderBy(i => i.ConflictDays).ThenBy(i => i.AssetName);

                    if (require != null && require.Assets != null && require.Assets.Count > 0)
                    {
                        foreach (var dai in require.Assets)
                        {
                            // items is a lazily ordered view over the array Convert returned, so
                            // setting properties on the found objects changes the same instances
                            // that later enumerations and the JSON output see.
                            DispatchAssetItem o = items.FirstOrDefault(m => m.AssetId == dai.AssetId);
                            if (o != null)
                            {
                                o.Selected = true;
                                o.Completed = dai.Completed;
                                o.DispatchId = dai.DispatchId;
                                o.BeginDate = dai.BeginDate;
                                o.EndDate = dai.EndDate;
                            }
                        }
                    }

                    // Span over all candidate assets' schedules, with the same MaxValue/MinValue
                    // convention as GetAvailableAssets.
                    DateTime begindate = items.Min(i => i.Schedules.Count == 0 ? DateTime.MaxValue : i.Schedules.Min(ii => ii.BeginDate));
                    DateTime enddate = items.Max(i => i.Schedules.Count == 0 ? DateTime.MinValue : i.Schedules.Max(ii => ii.EndDate));
                    var selected = items.Where(i => i.Selected);
                    DateTime ssbegindate = DateTime.MaxValue;
                    DateTime ssenddate = DateTime.MinValue;
                    // A second span is computed over the selected assets only; it stays
                    // MaxValue/MinValue when nothing is selected or the selected assets have no
                    // schedules, and SchedulesDays is then reported as 0.
                    if (selected.Count() > 0)
                    {
                        ssbegindate = selected.Min(i => i.Schedules.Count == 0 ? DateTime.MaxValue : i.Schedules.Min(ii => ii.BeginDate));
                        ssenddate = selected.Max(i => i.Schedules.Count == 0 ? DateTime.MinValue : i.Schedules.Max(ii => ii.EndDate));
                    }

                    // Returns both spans, the selected-assets conflict flag and the requirement's
                    // related dispatches; for example selected schedules running from day 10 to
                    // day 12 give SchedulesDay on day 10 and SchedulesDays 3.
                    return new
                    {
                        Conflict = (begindate != DateTime.MaxValue),
                        StartDate = begindate,
                        TotalDays = ((enddate - begindate).Days + 1),
                        SChedulesConflict = (ssbegindate != DateTime.MaxValue),
                        SchedulesDay = ssbegindate,
                        SchedulesDays = ssbegindate != DateTime.MaxValue ? ((ssenddate - ssbegindate).Days + 1) : 0,
                        RelatedDispatches = require.RelatedRequirementAssets,
                        Assets = items
                    };
                }

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Stores the decoded ClientData text as the user's RequirmentsDefault parameter without
        /// parsing it, so whatever the client sends is what GetRequirmentsDefault later parses.
        /// </summary>
        private string SetRequirmentsDefault()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    UserParams.SetStringParameter(contractorLoginSession.User.UID, "RequirmentsDefault", clientdata);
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
        /// Reads the RequirmentsDefault parameter back for the signed-in user and parses it as a
        /// RequirementsDefaultItem holding job-site and region lists.
        /// </summary>
        private object GetRequirmentsDefault()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    string sd = UserParams.GetStringParameter(contractorLoginSession.User.UID, "RequirmentsDefault");
                    RequirementsDefaultItem parameters = null;
                    // When nothing has been saved the result is null; stored text that is not
                    // valid JSON for RequirementsDefaultItem throws and the message string is
                    // returned instead.
                    if (!string.IsNullOrEmpty(sd))
                        parameters = JsonConvert.DeserializeObject<RequirementsDefaultItem>(sd);

                    return parameters;
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns asset dispatch rows using the same query item as GetRequirements (latest start
        /// date, job sites, regions, unscheduled-only), copied into JobSiteAssetDispatchItem for
        /// the date strings.
        /// </summary>
        private object GetAssetDispatchItems()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    JobSiteRequirementQueryItem parameters = JsonConvert.DeserializeObject<JobSiteRequirementQueryItem>(clientdata);

                    DateTime latestbegindate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(parameters.LatestStartDate, out latestbegindate))
                        latestbegindate = Helper.DBMinDateTime;

                    var client = CreateClient<JobSiteDispatchProvider>();
                    var rs = client.GetAssetDispatchItems(SystemParams.CompanyID, latestbegindate, parameters.JobSites, parameters.Regions, parameters.UnScheduledOnly);
                    if (rs == null || rs.Length == 0)
                        return new JobSiteAssetDispatchItem[0];

                    List<JobSiteAssetDispatchItem> dms = new List<JobSiteAssetDispatchItem>();
                    foreach (var item in rs)
                    {
                        JobSiteAssetDispatchItem dm = new JobSiteAssetDispatchItem();
                        Helper.CloneProperty(dm, item);
                        dms.Add(dm);
                    }
                    // Unlike the requirement lists, dispatch rows keep the order the service
                    // returned.
                    return dms.ToArray();
                }

                return new JobSiteAssetDispatchItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns dispatch history either for a requirement or for one dispatch, chosen by the
        /// first element of a two-string JSON array; the second element is the id.
        /// </summary>
        private object GetAssetDispatchHistory()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    string[] parameters = JsonConvert.DeserializeObject<string[]>(clientdata);
                    int type = Convert.ToInt32(parameters[0]);
                    long objectid = Convert.ToInt64(parameters[1]);

                    JobSiteAssetDispatchInfo[] rs = null;
                    // Type 0 means the id is a requirement id and type 1 means it is a dispatch
                    // id; any other type leaves rs null, which falls into the empty-array return
                    // below.
                    if (type == 0)
                        rs = CreateClient<JobSiteDispatchProvider>().GetAssetDispatchHistoryByRequirementID(SystemParams.CompanyID, objectid);
                    else if (type == 1)
                        rs = CreateClient<JobSiteDispatchProvider>().GetAssetDispatchHistoryByID(SystemParams.CompanyID, objectid);
                    if (rs == null || rs.Length == 0)
                        return new JobSiteAssetDispatchItem[0];

                    List<JobSiteAssetDispatchItem> dms = new List<JobSiteAssetDispatchItem>();
                    foreach (var item in rs)
                    {
                        JobSiteAssetDispatchItem dm = new JobSiteAssetDispatchItem();
                        Helper.CloneProperty(dm, item);
                        dms.Add(dm);
                    }
                    return dms.ToArray();
                }

                return new JobSiteAssetDispatchItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the dispatches with the posted ids, copied into JobSiteAssetDispatchItem.
        /// </summary>
        private object GetAssetDispatchsByIds()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    // This ClientData is parsed as-is, without the HtmlDecode step most other
                    // handlers apply, so the client must send a plain JSON array of numbers.
                    long[] dispatchids = JsonConvert.DeserializeObject<long[]>(clientdata);

                    var client = CreateClient<JobSiteDispatchProvider>();
                    var rs = client.GetAssetDispatchsByIds(SystemParams.CompanyID, dispatchids);
                    if (rs == null || rs.Length == 0)
                        return new JobSiteAssetDispatchItem[0];

                    List<JobSiteAssetDispatchItem> dms = new List<JobSiteAssetDispatchItem>();
                    foreach (var item in rs)
                    {
                        JobSiteAssetDispatchItem dm = new JobSiteAssetDispatchItem();
                        Helper.CloneProperty(dm, item);
                        dms.Add(dm);
                    }
                    return dms.ToArray();
                }

                return new JobSiteAssetDispatchItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Assigns one asset to a set of dispatches; the posted ObjectIDs are either requirement
        /// ids or dispatch ids depending on Type.
        /// </summary>
        private string AssignDispatch()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    DispatchAssignmentItem dap = JsonConvert.DeserializeObject<DispatchAssignmentItem>(clientdata);
                    var client = CreateClient<JobSiteDispatchProvider>();

                    long[] dispatchs;
                    // Type 0 resolves the requirement ids into all their dispatch ids first; any
                    // other Type value passes the ids straight through as dispatch ids.
                    if (dap.Type == 0)
                    {
                        var disinfos = client.GetAssetDispatchsByRequirementIds(SystemParams.CompanyID, dap.ObjectIDs);
                        dispatchs = disinfos.Select(m => m.DispatchId).ToArray();
                    }
                    else
                    {
                        dispatchs = dap.ObjectIDs;
                    }

                    this.CreateClient<JobSiteDispatchProvider>().AssignDispatch(SystemParams.CompanyID, dispatchs, dap.AssetID);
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
        /// Adds dispatches and their assets under one object id and returns the service's result
        /// directly, or an empty long array when there is no user.
        /// </summary>
        private object AddDispatch()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    // ClientData holds three parts separated by the 'ª' character: the object id,
                    // a JSON array of dispatches and a JSON array of assets; each part is
                    // HTML-decoded after the split, and fewer than three parts makes the indexing
                    // throw.
                    string[] rs = Request.Form["ClientData"].Split('ª');
                    string objectid = HttpUtility.HtmlDecode(rs[0]);
                    string disdata = HttpUtility.HtmlDecode(rs[1]);
                    string assdata = HttpUtility.HtmlDecode(rs[2]);

                    var dispatchs = JsonConvert.DeserializeObject<JobSiteAssetDispatchInfo[]>(disdata);
                    var assets = JsonConvert.DeserializeObject<DispatchAssetInfo[]>(assdata);

                    var client = CreateClient<JobSiteDispatchProvider>();
                    // Convert.ToInt64 requires the first part to be numeric text; a bad value ends
                    // in the catch and the message is returned.
                    return client.AddDispatch(SystemParams.CompanyID, Convert.ToInt64(objectid), dispatchs, assets);
                }
                return new long[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Updates each posted dispatch with one service call per item and returns "OK", "" for an
        /// empty or missing list, or the exception message.
        /// </summary>
        private string UpdateDispatch()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    var pa = JsonConvert.DeserializeObject<JobSiteAssetDispatchInfo[]>(clientdata);
                    // An empty list returns an empty string rather than "OK", so the client can
                    // tell that nothing was sent.
                    if (pa == null || pa.Length == 0) return "";

                    var client = CreateClient<JobSiteDispatchProvider>();
                    // The inner catch rethrows, so a failure still reaches the outer catch;
                    // updates already sent for earlier items are not undone by this method.
                    try
                    {
                        foreach (var p in pa)
                        {
                            client.UpdateDispatch(SystemParams.CompanyID, p);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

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
        /// Deletes the dispatches listed in the posted DispatchItem, passing its DeleteNotes along
        /// to the service.
        /// </summary>
        private string DeleteDispatch()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    DispatchItem p = JsonConvert.DeserializeObject<DispatchItem>(clientdata);

                    this.CreateClient<JobSiteDispatchProvider>().DeleteDispatch(SystemParams.CompanyID, p.DispatchId, p.DeleteNotes);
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
        /// Payload shape with dispatch ids, a description, and email and text address lists;
        /// SendEmails below parses MapViewHandler.SendEmailsInfo instead of this class.
        /// </summary>
        public class SendEmailsItem
        {
            public long[] DispatchId { get; set; }
            public string Description { get; set; }
            public string[] EmailAddress { get; set; }
            public string[] TextAddress { get; set; }
        }

        /// <summary>
        /// Collects the dispatches named by the request and sends them as a dispatch-request email;
        /// ObjectIDs are requirement ids when Type is 0 and dispatch ids otherwise.
        /// </summary>
        private string SendEmails()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    MapViewHandler.SendEmailsInfo si = JsonConvert.DeserializeObject<MapViewHandler.SendEmailsInfo>(clientdata);

                    var client = CreateClient<JobSiteDispatchProvider>();
                    JobSiteAssetDispatchInfo[] dispatchs = null;
                    // Type 0 expands each requirement to all its dispatches, matching the
                    // convention used by AssignDispatch.
                    if (si.Type == 0)
                    {
                        dispatchs = client.GetAssetDispatchsByRequirementIds(SystemParams.CompanyID, si.ObjectIDs);
                    }
                    else
                    {
                        dispatchs = client.GetAssetDispatchsByIds(SystemParams.CompanyID, si.ObjectIDs);
                    }

                    SendDispatchRequest(dispatchs, si);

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
        /// Sends one email per email receiver, each rendered in that receiver's language with the
        /// same dispatch list, description and assignee.
        /// </summary>
        private void SendDispatchRequest(JobSiteAssetDispatchInfo[] dispatchs, MapViewHandler.SendEmailsInfo si)
        {
            var ct = si.EmailAddress;
            var st = si.TextAddress;
            // Languages are looked up for both the email and text receivers together; the loop
            // below sends only to the email list, keyed by each receiver's Key.
            var langs = MapViewHandler.GetUserLanguages(ct, st);
            string userid = GetCurrentUser().IID;

            var client = CreateClient<AttachmentClient>();
            if (ct != null && ct.Length != 0)
            {
                // A null or empty email list sends nothing; each receiver gets a separate email
                // addressed only to its Value, so recipients do not see each other.
                foreach (var receiver in ct)
                {
                    var lang = MapViewHandler.GetUserLanguage(langs, receiver.Key);
                    var title = SystemParams.GetTextByKey(lang, "P_JS_DISPATCHREQUESTS", "Dispatch Requests");
                    var html = GenerateDispatchHtml(lang, dispatchs, si.Description, si.AssignTo);

                    client.SendDispathRequestsEmail(SystemParams.CompanyID, title, html, new string[] { receiver.Value }, userid);
                }
            }
        }

        /// <summary>
        /// Builds the HTML body of a dispatch-request email: an optional "For Asset" line, the
        /// description and a table with one row per dispatch, with column headings localized
        /// through SystemParams.GetTextByKey.
        /// </summary>
        public static string GenerateDispatchHtml(string lang, JobSiteAssetDispatchInfo[] dispatchs, string description, string assignto)
        {
            string tabletitle = "";
            // The heading template uses string.Format placeholders: {0} is filled with the table
            // rows, {1} with the description and {2} with the assignee, which is only shown when
            // assignto is not empty.
            if (!string.IsNullOrEmpty(assignto))
                tabletitle += SystemParams.GetTextByKey(lang, "P_JS_FORASSET_COLON", "For Asset:") + " {2}<br/>";
            tabletitle += "{1}<br/>";
            tabletitle += "<table style=\"border:solid 1px #e1dbdb;border-collapse: collapse;\"><tr>";
            tabletitle += "<tr style=\"height:30px; background-color:#f1f1f1;\">";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_MOVEDATE", "Move Date") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_ASSETNAME", "Asset Name") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_ASSETTYPE", "Asset Type") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_FROMJOBSITE", "From Jobsite") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_TOJOBSITE", "To Jobsite") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_NOTES", "Notes") + "</td>";
            tabletitle += "<td style=\"border:1px solid #e1dbdb;\">" + SystemParams.GetTextByKey(lang, "P_JS_POINTOFCONTACT", "Point Of Contact") + "</td>";
            tabletitle += "</tr>";
            // The rows are inserted at {0} between the header row and the closing table tag during
            // the final string.Format.
            tabletitle += "{0}";
            tabletitle += "</table>";


            // A null dispatch array returns an empty string, so the email body is blank rather
            // than an empty table; an empty array still produces the table with only headings.
            if (dispatchs != null)
            {
                string rows = string.Empty;
                foreach (var disp in dispatchs)
                {
                    rows += "<tr>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + (disp.BeginDate == null ? "" : disp.BeginDate.Value.ToString("M/d/yyyy")) + "</td>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.AssetName) + "</td>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.AssetTypeName) + "</td>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.CurrentJobSiteName) + "</td>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.RequiredJobSiteName) + "</td>";
                    // Notes are HTML-encoded before newlines become <br>, so the line breaks
                    // render while any markup typed into the notes is shown as text.
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.Notes ?? "").Replace("\n", "<br>") + "</td>";
                    rows += "<td style=\"border:1px solid #e1dbdb;\">" + HttpUtility.HtmlEncode(disp.PointOfContact) + "</td>";
                    rows += "</tr>";
                }

                // The description gets the same encode-then-<br> treatment as the notes; a null
                // description becomes empty text and the assignee is encoded as well.
                return string.Format(tabletitle, rows, HttpUtility.HtmlEncode(description ?? "").Replace("\n", "<br>"), HttpUtility.HtmlEncode(assignto));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Sets or clears a dispatch's completed flag; the posted StringKeyValue carries the
        /// dispatch id in Key and the flag as text in Value, and the current user's IID is recorded
        /// with the change.
        /// </summary>
        private string UpdateDispatchCompleted()
        {
            try
            {
                var userinfo = GetCurrentUser();
                if (userinfo != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    var kv = JsonConvert.DeserializeObject<Zenlanix.ServiceModel.StringKeyValue>(clientdata);
                    long dispatchid = Convert.ToInt64(kv.Key);
                    bool completed = Helper.IsTrue(kv.Value);

                    var client = CreateClient<JobSiteDispatchProvider>();
                    client.UpdateDispatchCompleted(SystemParams.CompanyID, dispatchid, completed, userinfo.IID);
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
        /// Returns the users linked to the posted asset ids for picking dispatch contacts, looked
        /// up with the current session id.
        /// </summary>
        private object GetDispatchContacts()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    long[] assetids = JsonConvert.DeserializeObject<long[]>(clientdata);

                    return UserManagement.GetUsersByAssets(contractorLoginSession.SessionID, assetids, SystemParams.CompanyID);
                }
                return new UserInfo[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the asset scheduler timeline: filters assets by ids, job sites, regions, types,
        /// reference text and a date window, then returns the schedule span rounded to whole months
        /// with per-month column widths.
        /// </summary>
        private object GetAssetSchedulers()
        {
            try
            {
                var contractorLoginSession = GetCurrentLoginSession();
                if (contractorLoginSession != null)
                {
                    string clientdata = Request.Form["ClientData"];
                    clientdata = HttpUtility.HtmlDecode(clientdata);
                    // ClientData is a JSON array of eight strings: asset ids, job sites, regions
                    // and asset types as nested JSON arrays, then the reference text, begin date,
                    // end date and an integer passed to the service as its schedules option.
                    string[] qps = JsonConvert.DeserializeObject<string[]>(clientdata);
                    long[] assetids = JsonConvert.DeserializeObject<long[]>(qps[0]);
                    string[] jobsites = JsonConvert.DeserializeObject<string[]>(qps[1]);
                    string[] regions = JsonConvert.DeserializeObject<string[]>(qps[2]);
                    int[] assettypes = JsonConvert.DeserializeObject<int[]>(qps[3]);
                    string reference = qps[4];
                    // Unparsable dates widen the window to Helper.DBMinDateTime and
                    // DateTime.MaxValue; the date-string parse failures are silent but a
                    // non-numeric eighth element throws.
                    DateTime begindate = Helper.DBMinDateTime;
                    DateTime enddate = DateTime.MaxValue;
                    if (!DateTime.TryParse(qps[5], out begindate))
                        begindate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(qps[6], out enddate))
                        enddate = DateTime.MaxValue;
                    int achedules = Convert.ToInt32(qps[7]);

                    var client = this.CreateClient<JobSiteDispatchProvider>();
                    var rs = client.GetAssetSchedulers(SystemParams.CompanyID, assetids, jobsites, regions, assettypes, begindate, enddate, achedules, reference);

                    // schedulerlist true makes Convert fill StartDate, FinishDate, NextJobSite and
                    // DurationDays from each asset's first schedule; assets are sorted by name
                    // only, not by conflict days.
                    var items = DispatchAssetItem.Convert(rs, begindate, enddate, true).OrderBy(m => m.AssetName).ToArray();
                    if (items.Count() == 0)
                        return null;

                    DateTime begindate2 = items.Min(i => i.Schedules.Count == 0 ? DateTime.MaxValue : i.Schedules.Min(ii => ii.BeginDate));
                    DateTime enddate2 = items.Max(i => i.Schedules.Count == 0 ? DateTime.MinValue : i.Schedules.Max(ii => ii.EndDate));

                    List<StringKeyValue> dateStrList = new List<StringKeyValue>();
                    // Both checks pass only when some asset has a schedule; otherwise the month
                    // list stays empty and Conflict is false.
                    if (begindate2 != DateTime.MaxValue && enddate2 != DateTime.MinValue)
                    {
                        // The span snaps to whole months: the start goes to the 1st of its month,
                        // and the end moves two months on and then to the 1st; for example an
                        // earliest begin on the 15th of one month and a latest end on the 10th two
                        // months later give a start on the 1st of the first month and an end on
                        // the 1st of the month four months after it.
                        begindate2 = new DateTime(begindate2.Year, begindate2.Month, 1);
                        enddate2 = enddate2.AddMonths(2);
                        enddate2 = new DateTime(enddate2.Year, enddate2.Month, 1);

                        DateTime? lastDate = null;
                        // Each pass records the previous month start with the number of days until
                        // the current one, so the list holds one entry per whole month before the
                        // end date, each with that month's length, such as 31 or 30.
                        for (DateTime d = begindate2; d <= enddate2; d = d.AddMonths(1))
                        {
                            if (lastDate != null)
                            {
                                dateStrList.Add(new StringKeyValue() { Key = lastDate.Value.ToString("MM/dd/yyyy"), Value = (d - lastDate.Value).Days.ToString() });
                            }

                            lastDate = d;
                        }
                    }

                    // Days counts inclusively from the snapped start to the snapped end, so in the
                    // four-month example it is the sum of the four month lengths plus one.
                    return new
                    {
                        Conflict = (begindate2 != DateTime.MaxValue),
                        StartDate = begindate2,
                        Days = ((enddate2 - begindate2).Days + 1),
                        DateStr = dateStrList,
                        Assets = items
                    };
                }

                return new DispatchAssetItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Combined response for GetJobsitesAndRegions; both arrays are left null when returned
        /// without a login session.
        /// </summary>
        private class JobSitesAndRegionsItem
        {
            public StringKeyValue[] Jobsites
            {
                get;
                set;
            }
            public StringKeyValue[] Regions
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Query filters posted by the requirement and dispatch list handlers; LatestStartDate
        /// stays text so an unparsable value can fall back to Helper.DBMinDateTime instead of
        /// failing deserialization.
        /// </summary>
        private class JobSiteRequirementQueryItem
        {
            public string LatestStartDate
            {
                get;
                set;
            }
            public long[] JobSites
            {
                get;
                set;
            }
            public string[] Regions
            {
                get;
                set;
            }
            public string SearchText
            {
                get;
                set;
            }
            public bool UnScheduledOnly
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Filters posted to GetAvailableAssets; the dates are strings for the same
        /// fall-back-on-parse-failure reason.
        /// </summary>
        private class AssetQueryItem
        {
            public int AssetType
            {
                get;
                set;
            }
            public long JobSiteID
            {
                get;
                set;
            }
            public string BeginDate
            {
                get;
                set;
            }
            public string EndDate
            {
                get;
                set;
            }
            public long RequireId
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Requirement record extended with display values for the client: the scheduled asset
        /// count and begin, end and deleted dates in "M/d/yyyy" form.
        /// </summary>
        private class JobSiteRequirmentItem : JobSiteRequirmentInfo
        {
            /// <summary>
            /// The number of assets on the requirement; a null Assets collection would make this
            /// getter throw during serialization.
            /// </summary>
            public int Schedule
            {
                get { return Assets.Count(); }
            }

            public string BeginDateStr
            {
                get
                {
                    DateTime dt = this.BeginDate;
                    return this.BeginDate.ToString("M/d/yyyy");
                }
            }

            public string EndDateStr
            {
                get
                {
                    DateTime dt = this.EndDate;
                    return this.EndDate.ToString("M/d/yyyy");
                }
            }

            public string DeletedOnStr
            {
                get
                {
                    return this.DeletedOn == null ? "" : this.DeletedOn.Value.ToString("M/d/yyyy");
                }
            }
        }

        /// <summary>
        /// Asset candidate enriched for the dispatch and scheduler views: selection and dispatch
        /// state, conflict day count, first-schedule summary fields, and the schedule split into
        /// parts by ComputeSchedules.
        /// </summary>
        private class DispatchAssetItem : DispatchAssetInfo
        {
            public bool Selected { get; set; }

            public bool Completed { get; set; }

            public long DispatchId { get; set; }

            /// <summary>
            /// Filled only by ComputeSchedules; calling it twice on the same item would append the
            /// parts a second time.
            /// </summary>
            public List<SchedulePart> ScheduleParts { get; private set; } = new List<SchedulePart>();

            /// <summary>
            /// Days in the requested range covered by at least one of the asset's schedules, left 0
            /// when Convert skips the count.
            /// </summary>
            public int ConflictDays { get; set; }

            public DateTime? BeginDate { get; set; }

            public DateTime? EndDate { get; set; }

            public DateTime? StartDate { get; set; }

            public DateTime? FinishDate { get; set; }

            public string NextJobSite { get; set; }

            public int DurationDays { get; set; }

            public string BeginDateStr
            {
                get
                {
                    return  BeginDate == null ? "" : BeginDate.Value.ToString("M/d/yyyy");
                }
            }

            public string EndDateStr
            {
                get
                {
                    return EndDate == null ? "" : EndDate.Value.ToString("M/d/yyyy");
                }
            }

            public string StartDateStr
            {
                get
                {
                    return StartDate == null ? "" : StartDate.Value.ToString("M/d/yyyy");
                }
            }

            public string FinishDateStr
            {
                get
                {
                    return FinishDate == null ? "" : FinishDate.Value.ToString("M/d/yyyy");
                }
            }

            /// <summary>
            /// Shows the distance to the destination job site with its unit and "(s)", for example
            /// 12.35 with unit "mile" gives "12.35 mile(s)"; null or non-positive distances give an
            /// empty string.
            /// </summary>
            public string DistanceStr
            {
                get
                {
                    if (this.DistanceToDestJobSite != null && this.DistanceToDestJobSite > 0)
                        return this.DistanceToDestJobSite.ToString() + " " + this.DistanceUnit + "(s)";
                    else
                        return "";
                }
            }

            /// <summary>
            /// Cuts the asset's schedules at every begin date and every day after an end date, then
            /// keeps each non-empty interval with the schedules that overlap it, so overlapping
            /// bookings show as stacked segments.
            /// </summary>
            public void ComputeSchedules()
            {
                List<DateTime> allboundtimes = new List<DateTime>();
                List<DateTime> begindates = new List<DateTime>();
                List<DateTime> enddates = new List<DateTime>();
                foreach (var s in this.Schedules)
                {
                    if (!begindates.Contains(s.BeginDate))
                        begindates.Add(s.BeginDate);
                    // End bounds are stored as the day after the end, making each part's EndDate
                    // exclusive; for example schedule A on days 1 to 3 and B on days 2 to 5 give
                    // sorted bounds 1, 2, 4, 6.
                    if (!enddates.Contains(s.EndDate))
                        enddates.Add(s.EndDate.AddDays(1));
                }

                allboundtimes.AddRange(begindates);
                allboundtimes.AddRange(enddates);
                allboundtimes = allboundtimes.OrderBy(d => d).ToList();

                // Consecutive bounds form the candidate parts; with the bounds 1, 2, 4, 6 the
                // parts are [1,2) holding A, [2,4) holding A and B, and [4,6) holding B.
                for (int i = 0; i < allboundtimes.Count - 1; i++)
                {
                    SchedulePart part = new SchedulePart();
                    part.BeginDate = allboundtimes[i];
                    part.EndDate = allboundtimes[i + 1];
                    foreach (var s in this.Schedules)
                    {
                        // A schedule belongs to a part when it has not ended before the part
                        // starts and begins before the part's exclusive end.
                        if (s.EndDate >= part.BeginDate && s.BeginDate < part.EndDate)
                            part.Schedules.Add(s);
                    }

                    // Empty parts are dropped; they arise in gaps between schedules and where a
                    // begin date equals another schedule's end plus one, which puts the same bound
                    // in the list twice and yields a zero-length part.
                    if (part.Schedules.Count > 0)
                        this.ScheduleParts.Add(part);
                }
            }

            /// <summary>
            /// Turns service asset records into DispatchAssetItem instances: copies properties,
            /// rounds the distance, counts conflict days when the range is sensible, copies
            /// attached assets, rebuilds the schedules as AssetScheduleItem, computes the schedule
            /// parts and optionally fills the first-schedule summary.
            /// </summary>
            public static DispatchAssetItem[] Convert(IEnumerable<DispatchAssetInfo> infos, DateTime begindate, DateTime enddate, bool schedulerlist = false)
            {
                List<DispatchAssetItem> dms = new List<DispatchAssetItem>();
                foreach (var item in infos)
                {
                    DispatchAssetItem dm = new DispatchAssetItem();
                    Helper.CloneProperty(dm, item);
                    // Distance is rounded to two decimals so DistanceStr shows at most two
                    // fractional digits, such as 3.14159 becoming 3.14.
                    if (dm.DistanceToDestJobSite != null)
                        dm.DistanceToDestJobSite = Math.Round(dm.DistanceToDestJobSite.Value, 2);

                    // Conflict days are counted only when the range lies within five years either
                    // side of now, which keeps the day-by-day loop short; fallback dates such as
                    // DBMinDateTime or DateTime.MaxValue skip the count and leave ConflictDays at
                    // 0.
                    if (begindate > DateTime.Now.AddYears(-5) && enddate < DateTime.Now.AddYears(5))
                        dm.ConflictDays = GetConflictDays(item, begindate, enddate);

                    dm.AttachedAssets.AddRange(item.AttachedAssets);

                    // Schedules are rebuilt as AssetScheduleItem so each one serializes with its
                    // ColorV and date strings; ComputeSchedules must run after this so it sees the
                    // copied schedules.
                    foreach (var s in item.Schedules)
                    {
                        AssetScheduleItem si = new AssetScheduleItem();
                        Helper.CloneProperty(si, s);
                        dm.Schedules.Add(si);
                    }

                    dm.ComputeSchedules();

                    // In scheduler mode the summary comes from the first schedule in list order;
                    // DurationDays is inclusive, so a schedule from day 2 to day 4 gives 3.
                    if (schedulerlist)
                    {
                        if (dm.Schedules.Count > 0)
                        {
                            var d = dm.Schedules[0];
                            dm.StartDate = d.BeginDate;
                            dm.FinishDate = d.EndDate;
                            dm.NextJobSite = d.JobSiteName;
                            dm.DurationDays = (d.EndDate - d.BeginDate).Days + 1;
                        }
                    }

                    dms.Add(dm);
                }

                return dms.ToArray();
            }

            /// <summary>
            /// Counts the days from begindate to enddate inclusive that fall inside at least one
            /// schedule; null info or no schedules give 0.
            /// </summary>
            private static int GetConflictDays(DispatchAssetInfo info, DateTime begindate, DateTime enddate)
            {
                if (info == null)
                    return 0;
                if (info.Schedules == null || info.Schedules.Count == 0)
                    return 0;

                int result = 0;
                // For example schedules on days 1 to 3 and 2 to 5 checked over days 4 to 8 count
                // days 4 and 5, giving 2.
                while (begindate <= enddate)
                {
                    foreach (var s in info.Schedules)
                    {
                        if (s.BeginDate <= begindate && s.EndDate >= begindate)
                        {
                            result++;
                            // Stopping at the first covering schedule counts a day once even when
                            // several schedules overlap on it.
                            break;
                        }
                    }

                    begindate = begindate.AddDays(1);
                }

                return result;
            }
        }

        /// <summary>
        /// One interval produced by ComputeSchedules, with an exclusive EndDate and the schedules
        /// active in it; the date strings are empty for DateTime.MinValue.
        /// </summary>
        private class SchedulePart
        {
            public DateTime BeginDate { get; set; }

            public DateTime EndDate { get; set; }

            public List<AssetScheduleInfo> Schedules { get; private set; } = new List<AssetScheduleInfo>();

            public string BeginDateStr
            {
                get
                {
                    return BeginDate == DateTime.MinValue ? "" : BeginDate.ToString("M/d/yyyy");
                }
            }

            public string EndDateStr
            {
                get
                {
                    return EndDate == DateTime.MinValue ? "" : EndDate.ToString("M/d/yyyy");
                }

            }
        }

        /// <summary>
        /// Schedule record extended with an ARGB colour object and "M/d/yyyy" date strings for the
        /// timeline client.
        /// </summary>
        private class AssetScheduleItem : AssetScheduleInfo
        {
            /// <summary>
            /// Parses the schedule's HTML colour text through Helper.ConvertHtmlColor with black as
            /// the fallback, then copies its alpha, red, green and blue channels into an IIColor.
            /// </summary>
            public IIColor ColorV
            {
                get
                {
                    Color c = Helper.ConvertHtmlColor(this.Color, System.Drawing.Color.Black);
                    IIColor ic = new IIColor();
                    ic.Alpha = c.A;
                    ic.Red = c.R;
                    ic.Green = c.G;
                    ic.Blue = c.B;
                    return ic;
                }
            }

            public string BeginDateStr
            {
                get
                {
                    return BeginDate == DateTime.MinValue ? "" : BeginDate.ToString("M/d/yyyy");
                }
            }

            public string EndDateStr
            {
                get
                {
                    return EndDate == DateTime.MinValue ? "" : EndDate.ToString("M/d/yyyy");
                }
            }
        }

        /// <summary>
        /// Dispatch record extended with "M/d/yyyy" strings for the move, begin, end, added,
        /// completed and deleted dates, each empty when the date is null.
        /// </summary>
        public class JobSiteAssetDispatchItem : JobSiteAssetDispatchInfo
        {
            public string MoveDateStr
            {
                get
                {
                    return this.MoveDate == null ? "" : this.MoveDate.Value.ToString("M/d/yyyy");
                }
            }

            public string BeginDateStr
            {
                get
                {
                    return this.BeginDate == null ? "" : this.BeginDate.Value.ToString("M/d/yyyy");
                }
            }

            public string EndDateStr
            {
                get
                {
                    return this.EndDate == null ? "" : this.EndDate.Value.ToString("M/d/yyyy");
                }
            }

            public string AddedOnStr
            {
                get
                {
                    return this.AddedOn == null ? "" : this.AddedOn.Value.ToString("M/d/yyyy");
                }
            }

            /// <summary>
            /// The completed date is shown only while Completed is set, so a leftover timestamp on
            /// an uncompleted dispatch stays hidden; DeletedOnStr applies the same rule with
            /// Deleted.
            /// </summary>
            public string CompletedTimeStr
            {
                get
                {
                    if (this.Completed)
                        return this.CompletedTime == null ? "" : this.CompletedTime.Value.ToString("M/d/yyyy");
                    else
                        return "";
                }
            }

            public string DeletedOnStr
            {
                get
                {
                    if (this.Deleted)
                        return this.DeletedOn == null ? "" : this.DeletedOn.Value.ToString("M/d/yyyy");
                    else
                        return "";
                }
            }
        }

        /// <summary>
        /// Saved filter defaults for the requirements screen, stored as JSON by
        /// SetRequirmentsDefault and parsed back by GetRequirmentsDefault.
        /// </summary>
        public class RequirementsDefaultItem
        {
            public string[] Jobsites { get; set; }
            public string[] Regions { get; set; }
        }

        /// <summary>
        /// Delete request for DeleteDispatch: the dispatch ids to remove and the notes recorded
        /// with the deletion.
        /// </summary>
        public class DispatchItem
        {
            public long[] DispatchId { get; set; }

            public string DeleteNotes { get; set; }
        }

        /// <summary>
        /// Assignment request for AssignDispatch: Type 0 means ObjectIDs are requirement ids and
        /// any other value means they are dispatch ids; AssetID is the asset assigned to all of
        /// them.
        /// </summary>
        private class DispatchAssignmentItem
        {
            public int Type { get; set; }
            public long AssetID { get; set; }
            public long[] ObjectIDs { get; set; }
        }
    }
}
