/*
 * Serves the map page's AJAX calls: each request names an operation in the MethodName parameter,
 * most carry their input in ClientData, and the chosen handler's return value goes back as JSON.
 * Most handlers check LoginSession first and return an empty array, null or a fixed string when no
 * one is signed in, so an anonymous caller never reaches the fleet services. Reads fork on
 * SystemParams.IsDealer between the dealer and non-dealer variants of AssetMapViewManagement. An
 * empty contractor id usually falls back to SystemParams.CompanyID before a service client is made
 * for that company and session. The sharing handlers build localized email and text bodies per
 * recipient, using each recipient's language looked up by user id.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.MapView;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Shape;
using WeltaVex.Contractor.Users;
using WeltaVex.Contractor.MapView;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Zenlanix;
using WeltaVex.Contractor.Web;

namespace WeltaVex.Contractor.Site.MapView
{
    /// <summary>
    /// Each instance wraps one HttpContext; ProcessRequest is the entry point and every other
    /// member either handles one MethodName or helps build a response.
    /// </summary>
    public class MapViewHandler : WeltaVexHttpHandlerBase
    {
        /// <summary>
        /// Separates CompanyID from CompanyName in the asset keys built by GetAssets, and separates
        /// company id from the JSON item in UpdateShapeName's form input.
        /// </summary>
        private const char SPLITCHAR170 = 'ª';
        /// <summary>
        /// Separates the company key from the asset's own string in GetAssets, e.g. "C1ªAcme«"
        /// followed by item.ToString().
        /// </summary>
        private const char SPLITCHAR171 = '«';

        public MapViewHandler(HttpContext context) : base(context)
        {
        }

        /// <summary>
        /// Picks a handler by MethodName, then writes its result as JSON with null properties left
        /// out and ends the response. A handler's exception is logged under "MapViewHandler" and
        /// rethrown, so nothing is written for that request. Handlers that return "OK" send
        /// "\"OK\"" to the client; an unknown MethodName keeps the initial value, which already
        /// holds quote characters, so the client receives those quotes escaped inside the JSON
        /// string.
        /// </summary>
        public override void ProcessRequest()
        {
            // The literal already contains JSON quotes; it is still serialized again below along
            // with every other result.
            object result = "\"OK\"";
            string methodName = Context.Request.Params["MethodName"];
            try
            {
                switch (methodName)
                {
                    case "GetAssets":
                        result = GetAssets();
                        break;
                    case "GetHistoryLocation":
                        result = GetHistoryLocation();
                        break;
                    case "GetContractors":
                        result = GetContractors();
                        break;
                    case "GetJobSites":
                        result = GetJobSites();
                        break;
                    case "GetCompanyLocations":
                        result = GetCompanyLocations();
                        break;
                    case "GetAssetByID":
                        result = GetAssetByID();
                        break;
                    case "GetContacts":
                        result = GetContacts();
                        break;
                    case "GetMachineContacts":
                        result = GetMachineContacts();
                        break;
                    case "GetJobsiteContacts":
                        result = GetJobsiteContacts();
                        break;
                    case "SendEmails":
                        result = SendEmails();
                        break;
                    case "GetMapAlertLayers":
                        result = GetMapAlertLayers();
                        break;
                    case "GetUserParams":
                        result = GetUserParams();
                        break;
                    case "SetUserParams":
                        result = SetUserParams();
                        break;
                    case "SaveMapViewSearch":
                        result = SaveMapViewSearch();
                        break;
                    case "DeleteMapViewSearch":
                        result = DeleteMapViewSearch();
                        break;
                    case "GetAssetGroups":
                        result = GetAssetGroups();
                        break;
                    case "GetAssetMapAttachments":
                        result = GetAssetMapAttachments();
                        break;
                    case "RequestVideo":
                        result = RequestVideo();
                        break;
                    case "GetAssetTripLins":
                        result = GetAssetTripLins();
                        break;
                    case "GetServerVersion":
                        result = GetServerVersion();
                        break;
                    case "GetNowFormatDate":
                        result = GetNowFormatDate();
                        break;
                    case "GetLocationPrimaryDataSource":
                        result = GetLocationPrimaryDataSource();
                        break;
                    #region New Web APIs for Web side
                    case "GetAssetBasicInfos":
                        result = GetAssetBasicInfos();
                        break;
                    case "GetAssetBasicInfoByAssets":
                        result = GetAssetBasicInfoByAssets();
                        break;
                    #endregion
                    #region Import Shape function
                    case "GetShapeFileInfos":
                        result = GetShapeFileInfos();
                        break;
                    case "ImportShape":
                        result = ImportShape();
                        break;
                    case "GetShapeData":
                        result = GetShapeData();
                        break;
                    case "DeleteShape":
                        result = DeleteShape();
                        break;
                    case "UpdateShapeName":
                        result = UpdateShapeName();
                        break;
                    default:
                        break;
                        #endregion
                }
            }
            catch (Exception ex)
            {
                // Logging happens before rethrow so the failure is recorded even though the caller
                // then sees a server error.
                SystemParams.WriteLog("error", "MapViewHandler", ex.Message, ex.ToString());
                throw ex;
            }

            // The shape handlers catch their own exceptions and return the message, so in that
            // case this writes an error text as an ordinary JSON string.
            var jsonstring = JsonConvert.SerializeObject(result, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(jsonstring);
            Context.Response.End();
        }

        private string GetServerVersion()
        {
            return SystemParams.GetVersion();
        }

        /// <summary>
        /// Returns assets as flat strings rather than objects. Client-type assets are prefixed with
        /// their company so the page can group them: "CompanyIDªCompanyName«" plus the item's
        /// ToString(); other assets are just their ToString(). Not signed in yields an empty array.
        /// </summary>
        private object GetAssets()
        {
            AssetMapViewPinItem[] assets = null;

            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                GetMachineParameterItem machineparam = JsonConvert.DeserializeObject<GetMachineParameterItem>(param);
                // The search text arrives HTML-encoded inside the JSON, so it is decoded after
                // deserializing.
                machineparam.SearchText = HttpUtility.HtmlDecode(machineparam.SearchText);
                MachineAlertViewQueryParameter queryparam = null;
                // A view query is built only when a view is chosen; otherwise null goes to the
                // service and no alert layers are applied.
                if (!string.IsNullOrWhiteSpace(machineparam.ViewID))
                {
                    queryparam = ConvertToMachineAlertViewQueryParameter(machineparam);
                }
                // The request field means "exclude", while the service takes "include", hence the
                // negation on both branches.
                if (!SystemParams.IsDealer)
                    assets = AssetMapViewManagement.GetAssets(LoginSession.SessionID, machineparam.ContractorID, LoginSession.User.UID, machineparam.SearchText, machineparam.Onroad, queryparam, !machineparam.ExcludeNoLocation, machineparam.Attachment);
                else assets = AssetMapViewManagement.GetDealerAssets(LoginSession.SessionID, machineparam.ContractorID, LoginSession.User.UID, machineparam.SearchText, machineparam.Onroad, queryparam, !machineparam.ExcludeNoLocation, machineparam.Attachment);
                // Records each load as auto or manual refresh along with the caller's user id and
                // host address.
                SystemParams.WriteRefreshLog(LoginSession.User.UID, UserHostAddress, "Assets", machineparam.IsAutoRefresh ? "Auto" : "Manual");
            }
            else
            {
                assets = new AssetMapViewPinItem[0];
            }
            var results = new List<string>();
            foreach (var item in assets)
            {
                if (item is AssetMapViewPinItemClient)
                {
                    AssetMapViewPinItemClient a2 = (item as AssetMapViewPinItemClient);
                    string key = a2.CompanyID + SPLITCHAR170 + a2.CompanyName;
                    results.Add(key + SPLITCHAR171 + item.ToString());
                }
                else results.Add(item.ToString());
            }
            return results.ToArray();
        }

        /// <summary>
        /// ClientData is a JSON string array, HTML-decoded as a whole before parsing; only its
        /// first element is used and is passed as the second argument to the basic-info lookup.
        /// </summary>
        private MapViewAssetItem[] GetAssetBasicInfos()
        {
            MapViewAssetItem[] assets = null;

            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                var items = JsonConvert.DeserializeObject<string[]>(param);
                if (!SystemParams.IsDealer)
                    assets = AssetMapViewManagement.GetAssetBasicInfos(LoginSession.SessionID, items[0], LoginSession.User.UID);
                else assets = AssetMapViewManagement.GetDealerAssetBasicInfos(LoginSession.SessionID, items[0], LoginSession.User.UID);
            }
            else
            {
                assets = new MapViewAssetItem[0];
            }
            return assets;
        }

        /// <summary>
        /// ClientData is a JSON string array whose second element is itself a JSON array of asset
        /// ids, e.g. ["C1","[5,9]"]. There is no dealer branch here.
        /// </summary>
        private MapViewAssetItem[] GetAssetBasicInfoByAssets()
        {
            MapViewAssetItem[] assets = null;

            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                var items = JsonConvert.DeserializeObject<string[]>(param);
                long[] assetids = JsonConvert.DeserializeObject<long[]>(items[1]);

                // With no ids this returns the still-null array, which the serializer writes as
                // null rather than [].
                if (assetids.Length == 0) return assets;

                assets = AssetMapViewManagement.GetAssetItemsByAssets(LoginSession.SessionID, items[0], LoginSession.User.UID, assetids);
            }
            else
            {
                assets = new MapViewAssetItem[0];
            }
            return assets;
        }

        /// <summary>
        /// Loads asset groups for the contractor (or the site's own company when none is given) and
        /// appends a localized "No Asset Group Assigned" entry with ID "-1", so a signed-in caller
        /// always gets at least one item and the sentinel always comes last.
        /// </summary>
        private AssetGroupViewItem[] GetAssetGroups()
        {
            AssetGroupViewItem[] assetgroups = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                GetMachineParameterItem machineparam = JsonConvert.DeserializeObject<GetMachineParameterItem>(param);
                machineparam.SearchText = HttpUtility.HtmlDecode(machineparam.SearchText);
                string contractorid = machineparam.ContractorID;
                if (string.IsNullOrEmpty(contractorid)) contractorid = SystemParams.CompanyID;

                List<AssetGroupViewItem> ags = new List<AssetGroupViewItem>();
                if (!SystemParams.IsDealer)
                    assetgroups = AssetMapViewManagement.GetAssetGroups(LoginSession.SessionID, contractorid, LoginSession.User.UID, machineparam.SearchText);
                else assetgroups = AssetMapViewManagement.GetDealerAssetGroups(LoginSession.SessionID, contractorid, LoginSession.User.UID, machineparam.SearchText);
                ags.AddRange(assetgroups);
                // The sentinel's name is looked up in the language from the caller's cookie, with
                // the English text as the fallback.
                AssetGroupViewItem none = new AssetGroupViewItem()
                {
                    ID = "-1",
                    Name = SystemParams.GetTextByKey(GetLanguageCookie(), "P_MV_NOASSETGROUPASSIGNED", "No Asset Group Assigned")
                };
                ags.Add(none);
                assetgroups = ags.ToArray();
            }
            else
            {
                assetgroups = new AssetGroupViewItem[0];
            }
            return assetgroups;
        }

        /// <summary>
        /// Turns the page's view selection into the query object the map services take: the view
        /// id, plus one layer entry per requested layer. Each pivot of a layer goes into
        /// CriteriaParameters when IsCriteriaSQL is set and into AlertDescriptionParameters
        /// otherwise, keyed by pivot name.
        /// </summary>
        private MachineAlertViewQueryParameter ConvertToMachineAlertViewQueryParameter(GetMachineParameterItem machineparam)
        {
            MachineAlertViewQueryParameter queryparam = new MachineAlertViewQueryParameter();
            queryparam.ViewID = machineparam.ViewID;
            // No layers leaves queryparam.Layers as constructed, so only the view id filters.
            if (machineparam.Layers != null && machineparam.Layers.Length > 0)
            {
                List<MachineAlertLayerQueryParameter> layers = new List<MachineAlertLayerQueryParameter>();
                foreach (var item in machineparam.Layers)
                {
                    MachineAlertLayerQueryParameter layerparam = new MachineAlertLayerQueryParameter();
                    layerparam.LayerID = item.ID;
                    if (item.Pivots != null && item.Pivots.Length > 0)
                    {
                        foreach (var pivot in item.Pivots)
                        {
                            if (pivot.IsCriteriaSQL)
                                layerparam.CriteriaParameters.Add(pivot.Name, pivot.ParameterValue);
                            else layerparam.AlertDescriptionParameters.Add(pivot.Name, pivot.ParameterValue);
                        }
                    }
                    layers.Add(layerparam);
                }
                queryparam.Layers.AddRange(layers);
            }
            return queryparam;
        }

        /// <summary>
        /// ClientData is a JSON array of [assetId, contractorId]. A non-numeric id becomes 0
        /// because TryParse sets 0 on failure, and the lookup still runs with it. Returns null when
        /// not signed in.
        /// </summary>
        private AssetDetailViewItem GetAssetByID()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var items = JsonConvert.DeserializeObject<string[]>(param);
                long assetid = 0;
                long.TryParse(items[0], out assetid);
                string contractorid = items[1];
                if (string.IsNullOrEmpty(contractorid)) contractorid = SystemParams.CompanyID;
                return AssetMapViewManagement.GetAssetDetailItem(LoginSession.SessionID, contractorid, assetid, null);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the contractors visible to the user as key/value pairs sorted by value, or an
        /// empty array when not signed in.
        /// </summary>
        private KeyValuePair<string, string>[] GetContractors()
        {
            if (LoginSession != null)
            {
                var cts = MapViewer.GetContractors(LoginSession.User.UID);
                cts = cts.OrderBy(kv => kv.Value).ToArray();
                return cts;
            }
            else
            {
                return new KeyValuePair<string, string>[0];
            }
        }

        /// <summary>
        /// ClientData is "assetId;from;to;contractorId;onlyTrips" with an optional sixth datasource
        /// field, e.g. "42;from;to;C1;1". Only "1" turns on trips-only. If either date fails to
        /// parse the method returns null; missing fields throw an index exception, which
        /// ProcessRequest logs and rethrows.
        /// </summary>
        private AssetLocationHistoryViewItem GetHistoryLocation()
        {
            AssetLocationHistoryViewItem item = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var items = param.Split(';');

                DateTime from = DateTime.Now;
                DateTime to = DateTime.Now;
                if (!DateTime.TryParse(items[1], out from) || !DateTime.TryParse(items[2], out to))
                    return item;
                var contractorid = items[3].Trim();
                var onlytrips = items[4] == "1";
                string datasource = "";
                // The datasource field is optional; an empty string goes to the service when it is
                // absent.
                if (items.Length > 5)
                    datasource = items[5];
                item = AssetMapViewManagement.GetMachineLocationHistory(LoginSession.SessionID, items[0], from, to, contractorid, onlytrips, datasource);
            }
            else
            {
                // Not signed in returns an empty object rather than null, unlike the bad-date
                // case.
                item = new AssetLocationHistoryViewItem();
            }
            return item;
        }

        /// <summary>
        /// ClientData is "assetId;from;to;contractorId". Trips are fetched from the location query
        /// service, those with neither a start nor an end point are dropped, and each remaining
        /// trip is copied into an AssetTripItem with a random color. long.Parse throws on a
        /// non-numeric asset id.
        /// </summary>
        private AssetTripItem[] GetAssetTripLins()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var items = param.Split(';');
                DateTime from = DateTime.Now;
                DateTime to = DateTime.Now;
                if (!DateTime.TryParse(items[1], out from) || !DateTime.TryParse(items[2], out to))
                    return new AssetTripItem[0];
                var contractorid = items[3].Trim();
                if (string.IsNullOrEmpty(contractorid))
                    contractorid = SystemParams.CompanyID;
                var provider = FleetServiceClientHelper.CreateClient<AssetLocationQueryClient>(contractorid, LoginSession.SessionID);
                var trips = provider.GetAssetTripLins(contractorid, long.Parse(items[0]), from, to);
                // A trip with at least one endpoint is kept, so the formatted properties below may
                // still see one side null.
                trips = trips.Where(m => m.TripOn != null || m.TripOff != null).ToArray();
                List<AssetTripItem> atis = new List<AssetTripItem>();
                // Colors are drawn from all TripColor values; Next(0, 6) returns 0 through 5, so
                // every value can be picked, and the same trip can get a different color on each
                // call.
                TripColor[] colors = Enum.GetValues(typeof(TripColor)) as TripColor[];
                Random rand = new Random();
                foreach (var item in trips)
                {
                    AssetTripItem ati = new AssetTripItem();
                    // Copies the service trip's properties onto the subclass so the added display
                    // properties can read them.
                    Helper.CloneProperty(ati, item);
                    var color = colors[rand.Next(0, colors.Length)];
                    ati.Color = color;
                    atis.Add(ati);
                }
                return atis.ToArray();
            }
            else
            {
                return new AssetTripItem[0];
            }
        }

        /// <summary>
        /// Trip record sent to the page: the service's trip data plus a color and preformatted
        /// strings, which the JSON serializer emits as extra properties.
        /// </summary>
        public class AssetTripItem : AssetTripInfo
        {
            public TripColor Color { get; set; }
            public string TripTimeStr
            {
                get
                {
                    // Uses the value's default ToString, so its text follows the server's culture.
                    return TripTime.HasValue ? TripTime.Value.ToString() : "";
                }
            }
            public string TripOnLocalAsofTimeStr
            {
                get
                {
                    // Twelve-hour clock with AM/PM; an absent start point gives an empty string
                    // instead of throwing.
                    return TripOn != null ? TripOn.LocalAsofTime.ToString("MM/dd/yyyy hh:mm:ss tt") : "";
                }
            }
            public string TripOffLocalAsofTimeStr
            {
                get
                {
                    return TripOff != null ? TripOff.LocalAsofTime.ToString("MM/dd/yyyy hh:mm:ss tt") : "";
                }
            }
            /// <summary>
            /// Joins street, city and state with ", ". A blank street still leaves the leading
            /// separator, e.g. city "X" and state "Y" give ", X, Y".
            /// </summary>
            public string TripOnAddress
            {
                get
                {
                    string address = "";
                    if (TripOn != null)
                    {
                        if (!string.IsNullOrEmpty(TripOn.Street)) address = TripOn.Street;
                        if (!string.IsNullOrEmpty(TripOn.City)) address += ", " + TripOn.City;
                        if (!string.IsNullOrEmpty(TripOn.State)) address += ", " + TripOn.State;
                    }
                    return address;
                }
            }

            /// <summary>
            /// Same joining rule as TripOnAddress, applied to the end point.
            /// </summary>
            public string TripOffAddress
            {
                get
                {
                    string address = "";
                    if (TripOff != null)
                    {
                        if (!string.IsNullOrEmpty(TripOff.Street)) address = TripOff.Street;
                        if (!string.IsNullOrEmpty(TripOff.City)) address += ", " + TripOff.City;
                        if (!string.IsNullOrEmpty(TripOff.State)) address += ", " + TripOff.State;
                    }
                    return address;
                }
            }
        }

        /// <summary>
        /// Order only matters for GetAssetTripLins, which picks a random index over all values; the
        /// serializer writes the numeric value unless configured otherwise.
        /// </summary>
        public enum TripColor
        {
            Blue,
            Green,
            Purple,
            Yellow,
            Pink,
            Red
        }

        /// <summary>
        /// ClientData is "assetId;contractorId"; returns the service's pair for that asset, or two
        /// empty strings when not signed in. long.Parse throws on a non-numeric asset id.
        /// </summary>
        private Tuple<string, string> GetLocationPrimaryDataSource()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var items = param.Split(';');
                var contractorid = items[1].Trim();
                if (string.IsNullOrEmpty(contractorid))
                    contractorid = SystemParams.CompanyID;
                var provider = FleetServiceClientHelper.CreateClient<AssetLocationQueryClient>(contractorid, LoginSession.SessionID);
                return provider.GetLocationPrimaryDataSource(contractorid, long.Parse(items[0]));
            }
            else
            {
                return new Tuple<string, string>(string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// ClientData is a JSON GetJobsiteParameterItem. Like GetAssetGroups, it appends a
        /// localized "No Jobsite Assigned" entry with ID -1 after the loaded jobsites, but it
        /// passes the contractor id through without falling back to the site's company.
        /// </summary>
        private JobSiteViewItem[] GetJobSites()
        {
            JobSiteViewItem[] jobsites = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                GetJobsiteParameterItem jobsiteparam = JsonConvert.DeserializeObject<GetJobsiteParameterItem>(param);
                jobsiteparam.SearchText = HttpUtility.HtmlDecode(jobsiteparam.SearchText);

                List<JobSiteViewItem> jss = new List<JobSiteViewItem>();
                if (!SystemParams.IsDealer)
                    jobsites = AssetMapViewManagement.GetJobsites(LoginSession.SessionID, jobsiteparam.ContractorID, LoginSession.User.UID, jobsiteparam.SearchText);
                else jobsites = AssetMapViewManagement.GetDealerJobsites(LoginSession.SessionID, jobsiteparam.ContractorID, LoginSession.User.UID, jobsiteparam.SearchText);
                jss.AddRange(jobsites);
                JobSiteViewItem none = new JobSiteViewItem()
                {
                    ID = -1,
                    Name = SystemParams.GetTextByKey(GetLanguageCookie(), "P_MV_NOJOBSITEASSIGNED", "No Jobsite Assigned")
                };
                jss.Add(none);
                jobsites = jss.ToArray();
            }
            else
            {
                jobsites = new JobSiteViewItem[0];
            }
            return jobsites;
        }

        /// <summary>
        /// ClientData is the bare contractor id, not JSON; empty falls back to the site's company.
        /// </summary>
        private CompanyLocationViewItem[] GetCompanyLocations()
        {
            CompanyLocationViewItem[] locations = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                string contractorid = param;
                if (string.IsNullOrEmpty(contractorid))
                    contractorid = SystemParams.CompanyID;

                List<CompanyLocationViewItem> jss = new List<CompanyLocationViewItem>();
                if (!SystemParams.IsDealer)
                    locations = AssetMapViewManagement.GetLocations(LoginSession.SessionID, contractorid);
                else locations = AssetMapViewManagement.GetDealerLocations(LoginSession.SessionID, contractorid);
            }
            else
            {
                locations = new CompanyLocationViewItem[0];
            }
            return locations.ToArray();
        }

        /// <summary>
        /// ClientData is "viewType;contractorId", split at the first semicolon so the contractor
        /// part may itself contain semicolons. Without any semicolon IndexOf gives -1 and Substring
        /// throws.
        /// </summary>
        private MapAlertViewDefinitionItem[] GetMapAlertLayers()
        {
            MapAlertViewDefinitionItem[] maps = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                int index = param.IndexOf(";");
                string viewtype = param.Substring(0, index);
                string contractorid = param.Substring(index + 1);
                if (!SystemParams.IsDealer)
                    maps = AssetMapViewManagement.GetMapAlertViews(LoginSession.SessionID, viewtype, contractorid);
                else maps = AssetMapViewManagement.GetDealerMapAlertViews(LoginSession.SessionID, viewtype, contractorid);
            }
            else
            {
                maps = new MapAlertViewDefinitionItem[0];
            }
            return maps;
        }

        /// <summary>
        /// The default with AutoRecenterMap on is only returned to callers who are not signed in; a
        /// signed-in user gets whatever the stored lookup returns.
        /// </summary>
        private UserParamInfo GetUserParams()
        {
            var userparam = new UserParamInfo();
            userparam.AutoRecenterMap = true;
            if (LoginSession != null)
            {
                userparam = UserParams.GetUserParams(LoginSession.SessionID, LoginSession.User.UID);
            }
            return userparam;
        }

        /// <summary>
        /// Stores the posted JSON settings for the signed-in user and reports "OK"; anonymous calls
        /// also get "OK" without storing anything.
        /// </summary>
        private string SetUserParams()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var userparam = JsonConvert.DeserializeObject<UserParamInfo>(param);
                UserParams.SetUserParams(LoginSession.User.UID, userparam);

            }
            return "OK";
        }

        /// <summary>
        /// Saves the posted search for the signed-in user and returns the service's result; not
        /// signed in returns an empty array.
        /// </summary>
        private object SaveMapViewSearch()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var item = JsonConvert.DeserializeObject<MapViewSearchItem>(param);
                return UserParams.SaveMapViewSearch(LoginSession.SessionID, LoginSession.User.UID, item);

            }
            return new MapViewSearchItem[0];
        }

        /// <summary>
        /// ClientData is the HTML-encoded identifier of the saved search, decoded before being
        /// passed on.
        /// </summary>
        private object DeleteMapViewSearch()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                return UserParams.DeleteMapViewSearch(LoginSession.SessionID, LoginSession.User.UID, param);

            }
            return new MapViewSearchItem[0];
        }

        /// <summary>
        /// ClientData is a JSON array of [contractorId, assetId]; a non-numeric asset id returns
        /// null without calling the service.
        /// </summary>
        private object GetAssetMapAttachments()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                var items = JsonConvert.DeserializeObject<string[]>(param);
                string contractorid = items[0];
                if (string.IsNullOrEmpty(contractorid))
                    contractorid = SystemParams.CompanyID;
                long assetid = 0;
                if (!long.TryParse(items[1], out assetid))
                    return null;
                var provider = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(contractorid, LoginSession.SessionID);
                return provider.GetAssetDocumentsOnMap(contractorid, assetid);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only runs when the user is signed in and the site holds the SmartWitness license.
        /// ClientData is a JSON array of ten strings: contractor, machine id, live flag, time,
        /// short-duration flag, driver id, user name, email, phone and carrier. Returns the
        /// service's error text, or "OK" when it reports none or when no request is sent at all.
        /// </summary>
        private object RequestVideo()
        {
            if (LoginSession != null && SystemParams.HasLicense("SmartWitness"))
            {
                var param = Context.Request.Params["ClientData"];
                var items = JsonConvert.DeserializeObject<string[]>(param);
                string contractorid = items[0];
                if (string.IsNullOrEmpty(contractorid))
                    contractorid = SystemParams.CompanyID;
                long machineid = 0;
                DateTime dt = DateTime.MinValue;
                // A non-numeric machine id skips the request silently and falls through to "OK".
                if (long.TryParse(items[1], out machineid))
                {
                    var provider = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(contractorid, LoginSession.SessionID);
                    var islivevideo = items[2] == "1";
                    // A parsed time is taken as the customer's local time and converted to UTC; an
                    // unparsable one stays DateTime.MinValue.
                    if (DateTime.TryParse(items[3], out dt))
                    {
                        var custDetail = SystemParams.GetCustomerDetail(contractorid);
                        dt = custDetail.CustomerTimeToUtc(dt);
                    }
                    // "1" selects 30, anything else 120.
                    var duration = items[4] == "1" ? 30 : 120;
                    var driverid = 0L;
                    // An unparsable driver id is sent as -1.
                    if (!long.TryParse(items[5], out driverid))
                        driverid = -1L;
                    var username = items[6];
                    var email = items[7];
                    var phonenumber = items[8];
                    var carriervalue = items[9];
                    string errormessage = provider.SendSmartWitnessVideoRequestWithTime(contractorid, LoginSession.User.UID, machineid, islivevideo, dt, duration, driverid, username, email, phonenumber, carriervalue);
                    return string.IsNullOrEmpty(errormessage) ? "OK" : errormessage;
                }
            }
            return "OK";
        }

        /// <summary>
        /// Returns every active user; both filter arguments are null.
        /// </summary>
        private UserInfo[] GetContacts()
        {
            UserInfo[] users = null;
            if (LoginSession != null)
            {
                users = UserManagement.GetUsers(null, null).Where(u => u.Active).ToArray();
            }
            else
            {
                users = new UserInfo[0];
            }
            return users;
        }

        /// <summary>
        /// ClientData is "viewType;assetId", split at the first semicolon. Convert.ToInt64 throws
        /// on a non-numeric id.
        /// </summary>
        private UserInfo[] GetMachineContacts()
        {
            UserInfo[] users = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                int index = param.IndexOf(";");
                string viewtype = param.Substring(0, index);
                string objectid = param.Substring(index + 1);
                users = UserManagement.GetUsersByAssetID(LoginSession.SessionID, Convert.ToInt64(objectid), viewtype);
            }
            else
            {
                users = new UserInfo[0];
            }
            return users;
        }

        /// <summary>
        /// Same "viewType;id" layout as GetMachineContacts, with the id naming a jobsite.
        /// </summary>
        private UserInfo[] GetJobsiteContacts()
        {
            UserInfo[] users = null;
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                int index = param.IndexOf(";");
                string viewtype = param.Substring(0, index);
                string objectid = param.Substring(index + 1);
                users = UserManagement.GetUsersByJobsiteID(LoginSession.SessionID, Convert.ToInt64(objectid), viewtype);
            }
            else
            {
                users = new UserInfo[0];
            }
            return users;
        }

        /// <summary>
        /// Shares an asset location, jobsite or route by email and text. Type 0 loads the asset
        /// detail and sends per-recipient messages, 1 loads the jobsite, and 3 sends one route
        /// email; any other type sends nothing. The reply is always "OK", so failures only show up
        /// as exceptions.
        /// </summary>
        private string SendEmails()
        {
            if (LoginSession != null)
            {
                var param = Context.Request.Params["ClientData"];
                param = HttpUtility.HtmlDecode(param);
                SendEmailsInfo si = JsonConvert.DeserializeObject<SendEmailsInfo>(param);
                // An empty company falls back to the site's company before any lookup, and the
                // send methods reuse this updated value.
                if (string.IsNullOrEmpty(si.CompanyID))
                    si.CompanyID = SystemParams.CompanyID;
                if (si.Type == 0)
                {
                    var asset = AssetMapViewManagement.GetAssetDetailItem(LoginSession.SessionID, si.CompanyID, si.ObjectID, null);
                    SendAssetLocation(asset, si);
                }
                else if (si.Type == 1)
                {
                    var jprovider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>().GetJobSiteItem(si.CompanyID, si.ObjectID);
                    SendJobsite(jprovider, si);
                }
                else if (si.Type == 3)
                {
                    SendRoute(si);
                }
            }

            return "OK";
        }

        /// <summary>
        /// Sends one message per recipient so each can be written in that recipient's language.
        /// Address entries pair a user id (Key) with an email address or phone target (Value).
        /// Emails get an HTML body and a subject built from the asset's names, make, model, VIN and
        /// year; texts get a plain body and an empty subject.
        /// </summary>
        private void SendAssetLocation(AssetDetailViewItem asset, SendEmailsInfo si)
        {
            var emailaddress = si.EmailAddress;
            var textaddress = si.TextAddress;
            // Languages are fetched once for all recipients and then looked up per recipient.
            var alllangs = GetUserLanguages(emailaddress, textaddress);
            var senderid = LoginSession.User.UID;
            var alertclient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Attachment.AttachmentClient>();
            if (emailaddress != null && emailaddress.Length > 0)
            {
                foreach (var item in emailaddress)
                {
                    var lang = GetUserLanguage(alllangs, item.Key);
                    // A year of zero or less is left out, though the space before it stays.
                    var subject = SystemParams.GetTextByKey(lang, "P_MV_LOCATIONOFASSET_COLON", "Location of Asset:") + " " + asset.Name2 + " " + asset.Name + " " + asset.Make + " " + asset.Model + " " + asset.VIN + " " + (asset.MakeYear > 0 ? asset.MakeYear.ToString() : "");
                    var body = OrdinaryEmailFormat(lang, asset, si.Description, LoginSession.User.Name);
                    alertclient.SendAssetLoationEmail(si.CompanyID, si.ObjectID, subject, body, new string[] { item.Value }, senderid);
                }
            }
            if (textaddress != null && textaddress.Length > 0)
            {
                foreach (var item in textaddress)
                {
                    var lang = GetUserLanguage(alllangs, item.Key);
                    var body = OrdinaryTextFormat(lang, asset, si.Description, LoginSession.User.Name);
                    var subject = "";
                    alertclient.SendAssetLoationText(si.CompanyID, si.ObjectID, subject, body, new string[] { item.Value }, senderid);
                }
            }
        }

        /// <summary>
        /// Builds the HTML email body: a localized heading with the asset's identifiers, the
        /// description, and a driving-directions link to the asset's coordinates. Placeholders
        /// [site name], [User Name] and [asset name] in the description are replaced
        /// case-insensitively before encoding, so substituted values are HTML-encoded too.
        /// </summary>
        private string OrdinaryEmailFormat(string lang, AssetDetailViewItem asset, string desc, string username)
        {
            string bodyformat = SystemParams.GetTextByKey(lang, "P_MV_LOCATIONOFASSET_COLON", "Location of Asset:") + "&nbsp;{0}&nbsp;{1}&nbsp;{2}&nbsp;{3}&nbsp;{4}&nbsp;{5}<br/><br/>"
                                      + SystemParams.GetTextByKey(lang, "P_MV_DESCRIPTION_COLON", "Description:") + "<br/>"
                                        + "{6}<br/><br/>"
                                        + SystemParams.GetTextByKey(lang, "P_MV_CLICKTHELINKBELOWTOVIEWDIRECTIONSTOTHISASSET", "Click the link below to view directions to this asset:") + "<br/>"
                                        + "<a href=\"{7}\">" + SystemParams.GetTextByKey(lang, "P_MV_VIEWDIRECTIONS", "View Directions") + "</a>";
            // Gives the asset an empty location so the coordinates below can be read; this changes
            // the passed-in object, so later calls for the same asset see it too.
            if (asset.Location == null) asset.Location = new LocationViewItem();
            if (!string.IsNullOrEmpty(desc))
            {
                desc = Regex.Replace(desc, @"\[site name\]", SystemParams.CustomerDetail.Name, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[User Name\]", username, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[asset name\]", asset.DisplayName, RegexOptions.IgnoreCase);
            }
            // Each identifier is HTML-encoded; the description's newlines become <br> only after
            // encoding, so the inserted tags survive.
            return string.Format(bodyformat, HttpUtility.HtmlEncode(asset.Name2), HttpUtility.HtmlEncode(asset.Name), HttpUtility.HtmlEncode(asset.Make), HttpUtility.HtmlEncode(asset.Model), HttpUtility.HtmlEncode(asset.VIN), HttpUtility.HtmlEncode(asset.MakeYear > 0 ? asset.MakeYear.ToString() : ""), HttpUtility.HtmlEncode(desc ?? "").Replace("\n", "<br>"), @"https://www.google.com/maps/dir/?api=1&destination=" + asset.Location.Latitude.ToString() + "," + asset.Location.Longitude.ToString() + "&travelmode=driving");
        }

        /// <summary>
        /// Plain-text counterpart of OrdinaryEmailFormat: the description with the same placeholder
        /// substitution, a blank line, then a directions link without the travel mode. No HTML
        /// encoding is applied, and a null description leaves the body starting with the two
        /// newlines.
        /// </summary>
        private string OrdinaryTextFormat(string lang, AssetDetailViewItem asset, string desc, string username)
        {
            if (asset.Location == null) asset.Location = new LocationViewItem();
            if (!string.IsNullOrEmpty(desc))
            {
                desc = Regex.Replace(desc, @"\[site name\]", SystemParams.CustomerDetail.Name, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[User Name\]", username, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[asset name\]", asset.DisplayName, RegexOptions.IgnoreCase);
            }
            return desc + System.Environment.NewLine + System.Environment.NewLine + @"https://www.google.com/maps/dir/?api=1&destination=" + asset.Location.Latitude.ToString() + "," + asset.Location.Longitude.ToString();
        }

        /// <summary>
        /// Sends the jobsite to each recipient in that recipient's language. The subject is the
        /// jobsite name joined with code and number where present, e.g. "Main/J1/100", or
        /// "Main/100" with no code. A new attachment client is created for every message.
        /// </summary>
        private void SendJobsite(Zenlanix.Fleet.Services.JobSite.JobSiteItem jobsite, SendEmailsInfo si)
        {
            var emailaddress = si.EmailAddress;
            string code = jobsite.Name;
            if (!string.IsNullOrEmpty(jobsite.Code)) code += "/" + jobsite.Code;
            if (!string.IsNullOrEmpty(jobsite.Number)) code += "/" + jobsite.Number;
            var textaddress = si.TextAddress;
            var alllangs = GetUserLanguages(emailaddress, textaddress);
            var senderid = LoginSession.User.UID;
            if (emailaddress != null && emailaddress.Length > 0)
            {
                foreach (var item in emailaddress)
                {
                    var lang = GetUserLanguage(alllangs, item.Key);
                    string body = OrdinaryJobsiteEmailFormat(lang, jobsite, si.Description, LoginSession.User.Name);
                    FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Attachment.AttachmentClient>().SendAssetLoationEmail(si.CompanyID, si.ObjectID, code, body, new string[] { item.Value }, senderid);
                }
            }
            if (textaddress != null && textaddress.Length > 0)
            {
                foreach (var item in textaddress)
                {
                    var lang = GetUserLanguage(alllangs, item.Key);
                    string body = OrdinaryJobsiteTextFormat(lang, jobsite, si.Description, LoginSession.User.Name);
                    FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Attachment.AttachmentClient>().SendAssetLoationText(si.CompanyID, si.ObjectID, code, body, new string[] { item.Value }, senderid);
                }
            }
        }

        /// <summary>
        /// Route sharing sends a single email to all addresses at once; text recipients are ignored
        /// and no per-language body is built.
        /// </summary>
        private void SendRoute(SendEmailsInfo si)
        {
            var emailaddress = si.EmailAddress;
            string title = si.Title;
            var senderid = LoginSession.User.UID;
            if (emailaddress != null && emailaddress.Length > 0)
            {
                // Styles the routeSummary and routeFeature classes, which only take effect where
                // the posted HtmlBody uses them.
                string body = @"<!doctype html>
<html lang=""en""><head><style type=""text/css"">
.fa {
    display: none;
    font: normal normal normal 14px/1 FontAwesome;
    font-size: inherit;
    text-rendering: auto;
    -webkit-font-smoothing: antialiased;
    -moz-osx-font-smoothing: grayscale;
}
.routeSummary {
    line-height: 30px;
    padding: 0 20px 10px 20px;
    border-bottom: 1px solid #ccc;
    margin-bottom: 20px;
}
.routeSummary > .routeSummaryTitle {
    font-size: 1.6em;
    font-weight: 500;
}
.routeSummary > .routeSummaryDetail {
    font-size: 1.2em;
    color: gray;
}
.routeSummary .fa-car {
    font-size: 1.2em;
    padding-right: 6px;
    font-weight: bold;
}
.routeSummary .fa-car::before { content: '\f1b9'; }
.routeSummary .routeSummaryDistance { margin-left: 10px; }
.routeFeature {
    line-height: 30px;
    padding: 0 20px 0 40px;
    position: relative;
}
.routeFeature > .fa {
    position: absolute;
    width: 24px;
    height: 24px;
    left: 10px;
    top: 3px;
    line-height: 24px;
    text-align: center;
    font-size: 1.3em;
}
.routeFeature > .fa::before { content: '\f054'; }
.routeFeature > .fa-ship::before { content: '\f21a'; }
.routeFeature > .fa-merge-right { transform: scaleX(-1); }
.routeFeature > .fa-merge-right::before,
.routeFeature > .fa-merge::before { content: '\f387'; }
.routeFeature > .fa-up::before { content: '\f176'; }
.routeFeature > .fa-left::before,
.routeFeature > .fa-right::before { content: '\f148'; }
.routeFeature > .fa-back::before { content: '\f175'; }
.routeFeature > .fa-left { transform: rotate(-90deg); }
.routeFeature > .fa-right { transform: scaleX(-1) rotate(-90deg); }
.routeFeature > .fa-back { transform: rotate(180deg); }
.routeFeature > .routeFeatureMessage { font-size: 1.2em; }
.routeFeature > .routeFeatureDetail {
    color: #aaa;
    position: relative;
    height: 30px;
    font-size: 0.9em;
}
.routeFeature > .routeFeatureDetail > .routeFeatureDetailBorder {
    border-bottom: 1px solid #ccc;
    position: absolute;
    width: 100%;
    top: 50%;
}
.routeFeature > .routeFeatureDetail > span {
    background-color: white;
    position: absolute;
    padding-right: 10px;
}
</style></head><body>";
                // The description is encoded, while HtmlBody is appended exactly as posted.
                body += "<p>" + HttpUtility.HtmlEncode(si.Description ?? "").Replace("\n", "<br>") + "</p>";
                body += si.HtmlBody + "</body></html>";
                var allemails = emailaddress.Select(m => m.Value).ToArray();
                FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Attachment.AttachmentClient>().SendRoutesEmail(si.CompanyID, title, body, allemails, senderid);
            }
        }

        /// <summary>
        /// Builds the jobsite HTML body. Slot {7} holds the description block and comes first,
        /// followed by a blank line when present. Placeholders [site name], [User Name] and
        /// [jobsite] are replaced and the result is HTML-encoded before newlines become
        /// &lt;br/&gt;; notes are encoded the same way.
        /// </summary>
        private string OrdinaryJobsiteEmailFormat(string lang, Zenlanix.Fleet.Services.JobSite.JobSiteItem jobsite, string desc, string username)
        {
            string bodyformat = "{7}" + SystemParams.GetTextByKey(lang, "P_MV_LATLONG_COLON", "Lat/Long:") + " {0},{1}<br/>"
                                      + SystemParams.GetTextByKey(lang, "P_MV_DELIVERYADDRESS_COLON", "Delivery Address:") + " {2}<br/><br/>"
                                      + SystemParams.GetTextByKey(lang, "P_JS_FOREMAN_COLON", "Foreman:") + " {3}<br/><br/>"
                                      + SystemParams.GetTextByKey(lang, "P_JS_STATDATE_COLON", "Start Date:") + " {4}<br/>"
                                      + SystemParams.GetTextByKey(lang, "P_JS_ENDDATE_COLON", "End Date:") + " {5}<br/><br/>"
                                      + SystemParams.GetTextByKey(lang, "P_MA_NOTES_COLON", "Notes:") + " {6}<br/>";
            if (!string.IsNullOrEmpty(desc))
            {
                desc = Regex.Replace(desc, @"\[site name\]", SystemParams.CustomerDetail.Name, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[User Name\]", username, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[jobsite\]", jobsite.Name, RegexOptions.IgnoreCase);
                desc = HttpUtility.HtmlEncode(desc);
            }
            
            return string.Format(bodyformat, HttpUtility.HtmlEncode(jobsite.Latitude), HttpUtility.HtmlEncode(jobsite.Longitude), HttpUtility.HtmlEncode(jobsite.Address1), HttpUtility.HtmlEncode(jobsite.Foreman), HttpUtility.HtmlEncode(!jobsite.StartDate.HasValue ? "" : jobsite.StartDate.Value.ToShortDateString()), HttpUtility.HtmlEncode(!jobsite.EndDate.HasValue ? "" : jobsite.EndDate.Value.ToShortDateString()), HttpUtility.HtmlEncode(jobsite.Notes ?? "").Replace("\n", "<br/>"), string.IsNullOrWhiteSpace(desc) ? "" : desc.Replace("\n", "<br/>") + "<br/><br/>");
        }

        /// <summary>
        /// Plain-text jobsite body with fields separated by two spaces instead of line breaks, and
        /// the description plus a blank line first; nothing is HTML-encoded.
        /// </summary>
        private string OrdinaryJobsiteTextFormat(string lang, Zenlanix.Fleet.Services.JobSite.JobSiteItem jobsite, string desc, string username)
        {
            string bodyformat = "{7}" + SystemParams.GetTextByKey(lang, "P_MV_LATLONG_COLON", "Lat/Long:") + " {0},{1}  "
                                      + SystemParams.GetTextByKey(lang, "P_MV_DELIVERYADDRESS_COLON", "Delivery Address:") + " {2}  "
                                      + SystemParams.GetTextByKey(lang, "P_JS_FOREMAN_COLON", "Foreman:") + " {3}  "
                                      + SystemParams.GetTextByKey(lang, "P_JS_STATDATE_COLON", "Start Date:") + " {4}  "
                                      + SystemParams.GetTextByKey(lang, "P_JS_ENDDATE_COLON", "End Date:") + " {5}  "
                                      + SystemParams.GetTextByKey(lang, "P_MA_NOTES_COLON", "Notes:") + " {6}";
            if (!string.IsNullOrEmpty(desc))
            {
                desc = Regex.Replace(desc, @"\[site name\]", SystemParams.CustomerDetail.Name, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[User Name\]", username, RegexOptions.IgnoreCase);
                desc = Regex.Replace(desc, @"\[jobsite\]", jobsite.Name, RegexOptions.IgnoreCase);
            }
            return string.Format(bodyformat, jobsite.Latitude, jobsite.Longitude, jobsite.Address1, jobsite.Foreman, !jobsite.StartDate.HasValue ? "" : jobsite.StartDate.Value.ToShortDateString(), !jobsite.EndDate.HasValue ? "" : jobsite.EndDate.Value.ToShortDateString(), jobsite.Notes ?? "", string.IsNullOrWhiteSpace(desc) ? "" : desc + "\r\n\r\n");
        }

        /// <summary>
        /// Collects the non-empty user ids from both address lists. Only when at least one exists
        /// does it fetch the language list, which holds all users' languages rather than just these
        /// ids. With no ids it returns null, which GetUserLanguage treats as "use the default".
        /// </summary>
        public static Zenlanix.Standard.StringKeyValue[] GetUserLanguages(StringKeyValue[] emailaddress, StringKeyValue[] textaddress)
        {
            List<string> alluids = new List<string>();
            if (emailaddress != null && emailaddress.Length > 0)
            {
                var ids = emailaddress.Where(m => !string.IsNullOrEmpty(m.Key)).Select(m => m.Key).ToList();
                if (ids != null && ids.Count > 0) alluids.AddRange(ids);
            }
            if (textaddress != null && textaddress.Length > 0)
            {
                var ids = textaddress.Where(m => !string.IsNullOrEmpty(m.Key)).Select(m => m.Key).ToList();
                if (ids != null && ids.Count > 0) alluids.AddRange(ids);
            }
            Zenlanix.Standard.StringKeyValue[] alllangs = null;
            if (alluids.Count > 0)
            {
                alllangs = FleetServiceClientHelper.CreateClient< Zenlanix.Fleet.Services.User.UserQueryClient>().GetUserLanguages();
            }
            return alllangs;
        }

        /// <summary>
        /// Finds the language whose Key equals the user id; a null list, a missing id or an address
        /// with no user id all give the default.
        /// </summary>
        public static string GetUserLanguage(Zenlanix.Standard.StringKeyValue[] alllangs, string uid)
        {
            //default lang is "en-us"
            string result = "en-us";
            if (alllangs != null)
            {
                var item = alllangs.FirstOrDefault(m => m.Key == uid);
                if (item != null) result = item.Value;
            }
            return result;
        }

        /// <summary>
        /// Posts the long URL to a link-shortening endpoint and returns the "shortLink" field of
        /// the JSON reply. Any exception, including a reply without that field, is logged under
        /// "GetShotLink" and the original URL is returned.
        /// </summary>
        private string GetShotLink(string longurl)
        {
            var url = "https://firebasedynamiclinks.googleapis.com/v1/shortLinks?key=YOUR_API_KEY";
            string shortlink = longurl;
            try
            {
                var urldirect = new { dynamicLinkInfo = new { domainUriPrefix = "https://links.example", link = longurl }, suffix = new { option = "SHORT" } };
                string json = JsonConvert.SerializeObject(urldirect);
                WebRequest httpRequest = HttpWebRequest.Create(url);
                httpRequest.Method = "POST";
                ((HttpWebRequest)httpRequest).Accept = "application/json";
                httpRequest.ContentType = "application/json";
                byte[] JsonDataBytes = System.Text.Encoding.Default.GetBytes(json);
                using (Stream reqStream = httpRequest.GetRequestStream())
                {
                    reqStream.Write(JsonDataBytes, 0, JsonDataBytes.Length);
                }

                using (var myResp = (HttpWebResponse)httpRequest.GetResponse())
                {
                    var Answer = myResp.GetResponseStream();
                    var reader = new StreamReader(Answer, System.Text.Encoding.UTF8);
                    var srt = reader.ReadToEnd();
                    var obj = JsonConvert.DeserializeObject(srt) as JObject;
                    // A reply that is not a JSON object leaves shortlink as the long URL.
                    if (obj != null)
                    {
                        shortlink = obj["shortLink"].ToString();
                    }
                    reader.Close();
                    Answer.Close();
                    myResp.Close();
                }
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "GetShotLink", ex.Message, ex.ToString());
            }
            return shortlink;
        }

        /// <summary>
        /// Input of SendEmails. Type selects asset (0), jobsite (1) or route (3); ObjectID names
        /// the asset or jobsite; EmailAddress and TextAddress pair user ids with targets; HtmlBody
        /// and Title are read only for routes.
        /// </summary>
        public class SendEmailsInfo
        {
            public int Type { get; set; }
            public string CompanyID { get; set; }
            public long ObjectID { get; set; }
            public long[] ObjectIDs { get; set; }
            public string Description { get; set; }
            public StringKeyValue[] EmailAddress { get; set; }
            public StringKeyValue[] TextAddress { get; set; }
            public string HtmlBody { get; set; }
            public string Title { get; set; }
            public string AssignTo { get; set; }
        }

        /// <summary>
        /// Input of GetAssets and GetAssetGroups, deserialized from ClientData; SearchText arrives
        /// HTML-encoded.
        /// </summary>
        public class GetMachineParameterItem
        {
            public bool IsAutoRefresh { get; set; }
            public string ViewID { get; set; }
            public string ContractorID { get; set; }
            /// <summary>
            /// Passed through to the asset services without being interpreted here.
            /// </summary>
            public int Onroad { get; set; }
            public string SearchText { get; set; }
            /// <summary>
            /// Used only when ViewID is set, via ConvertToMachineAlertViewQueryParameter.
            /// </summary>
            public MapAlertLayerDefinitionItem[] Layers { get; set; }
            public string MachineIDs { get; set; }
            public bool ExcludeNoLocation { get; set; }
            public int Attachment { get; set; }
        }

        /// <summary>
        /// Input of GetJobSites; only ContractorID and SearchText are read there.
        /// </summary>
        public class GetJobsiteParameterItem
        {
            public bool IsAutoRefresh { get; set; }
            public string ContractorID { get; set; }
            public int Onroad { get; set; }
            public string SearchText { get; set; }
        }

        /// <summary>
        /// ClientData is a StringKeyValue whose Key is the company and Value goes to the shape
        /// lookup as its third argument. Results are sorted by name. Exceptions are caught and
        /// their message returned as the JSON result, so ProcessRequest does not log them.
        /// </summary>
        private object GetShapeFileInfos()
        {
            try
            {
                if (LoginSession != null)
                {
                    var param = HttpUtility.HtmlDecode(Context.Request.Params["ClientData"]);
                    var chooseitem = JsonConvert.DeserializeObject<StringKeyValue>(param);
                    string companyid = chooseitem.Key;
                    ShapeFileItem[] shapes = null;
                    if (!SystemParams.IsDealer)
                        shapes = AssetMapViewManagement.GetShapes(LoginSession.SessionID, companyid, chooseitem.Value);
                    else shapes = AssetMapViewManagement.GetDealerShapes(LoginSession.SessionID, companyid, chooseitem.Value);
                    return shapes.OrderBy(m => m.Name).ToArray();
                }
                return new ShapeFileItem[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads the company and two values from the ClientData StringKeyValue and sends the first
        /// uploaded file's bytes and name to the shape service. With no file attached it still
        /// calls the service with an empty name and a null buffer. Returns "OK", "Failed" when not
        /// signed in, or an exception's message.
        /// </summary>
        private object ImportShape()
        {
            try
            {
                if (LoginSession != null)
                {
                    var param = HttpUtility.HtmlDecode(Context.Request.Params["ClientData"]);
                    var chooseitem = JsonConvert.DeserializeObject<StringKeyValue>(param);
                    string companyid = chooseitem.Key;
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    HttpPostedFile uploadfile = null;
                    byte[] filebuffer = null;
                    string filename = "";
                    if (Context.Request.Files.Count > 0)
                    {
                        uploadfile = Context.Request.Files[0];
                        filebuffer = ConvertFile2bytes(uploadfile);
                        filename = uploadfile.FileName;
                    }
                    var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.ShapeFileProvider>(companyid, LoginSession.SessionID);
                    client.ImportShape(companyid, chooseitem.Value, chooseitem.Tag1, LoginSession.User.UID, filename, filebuffer);
                    return "OK";
                }
                else
                    return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Value is the shape id and Tag1 the stored file name, whose extension picks the parser:
        /// none or .shp, .kml, or .kmz. Any other extension skips parsing, so an empty shape is
        /// converted and returned. The parsed shape is reduced to a SimpleShape for the page;
        /// errors, such as a non-numeric id, come back as their message.
        /// </summary>
        private object GetShapeData()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    var param = HttpUtility.HtmlDecode(Context.Request.Params["ClientData"]);
                    var chooseitem = JsonConvert.DeserializeObject<StringKeyValue>(param);
                    string companyid = chooseitem.Key;
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    string filename = chooseitem.Tag1 ?? "";
                    var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.ShapeFileProvider>(companyid, LoginSession.SessionID);
                    var filebuffer = client.GetShapeData(companyid, Convert.ToInt64(chooseitem.Value));
                    Shape.Shape s = new Shape.Shape();
                    if ((filename == "" || filename.EndsWith(".shp", StringComparison.OrdinalIgnoreCase)))
                        ShapeFileParser.ParseFromShapeFile(filebuffer, s);
                    else if (filename.EndsWith(".kml", StringComparison.OrdinalIgnoreCase))
                        ShapeFileParser.ParseFromKMLFile(filebuffer, s);
                    else if (filename.EndsWith(".kmz", StringComparison.OrdinalIgnoreCase))
                        ShapeFileParser.ParseFromKMZFile(filebuffer, s);
                    SimpleShape ss = new SimpleShape();
                    ss.FromShapeObj(s);
                    return ss;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads ClientData from the posted form, not the query string, as "companyIdªshapeJson".
        /// Each part is HTML-decoded after splitting, so an encoded separator inside the values
        /// does not split them. Only the shape's ID, Name and Notes are sent on.
        /// </summary>
        private object UpdateShapeName()
        {
            try
            {
                if (LoginSession != null)
                {
                    var param = Context.Request.Form["ClientData"].Split(SPLITCHAR170);
                    var companyid = HttpUtility.HtmlDecode(param[0]);
                    var item = HttpUtility.HtmlDecode(param[1]);
                    ShapeFileItem sitem = JsonConvert.DeserializeObject<ShapeFileItem>(item);
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.ShapeFileProvider>(companyid, LoginSession.SessionID);
                    client.UpdateShapeName(companyid, sitem.ID, sitem.Name, sitem.Notes);
                    return "OK";
                }
                else
                    return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes the shape whose id is in Value for the company in Key, recording the caller's
        /// user id; returns "OK", "Failed" or an error message.
        /// </summary>
        private object DeleteShape()
        {
            try
            {
                if (LoginSession != null)
                {
                    var param = HttpUtility.HtmlDecode(Context.Request.Params["ClientData"]);
                    var chooseitem = JsonConvert.DeserializeObject<StringKeyValue>(param);
                    string companyid = chooseitem.Key;
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;

                    var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.ShapeFileProvider>(companyid, LoginSession.SessionID);
                    client.DeleteShape(companyid, Convert.ToInt64(chooseitem.Value), LoginSession.User.UID);
                    return "OK";
                }
                else
                    return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sizes the buffer to the whole stream, rewinds to the start in case it was read before,
        /// then reads and closes the stream, so the posted file cannot be read again afterwards.
        /// </summary>
        private byte[] ConvertFile2bytes(HttpPostedFile uploadFile)
        {
            var filebuffer = new byte[uploadFile.InputStream.Length];
            uploadFile.InputStream.Position = 0;
            uploadFile.InputStream.Read(filebuffer, 0, filebuffer.Length);
            uploadFile.InputStream.Close();
            return filebuffer;
        }
        /// <summary>
        /// Current time in the signed-in user's time zone, with hour, minute and second unpadded,
        /// e.g. 9:05:07 in the morning becomes "9:5:7 AM". Returns an empty string when not signed
        /// in.
        /// </summary>
        private string GetNowFormatDate()
        {
            if (LoginSession != null)
            {
                return SystemParams.ConvertToUserTimeFromUtc(LoginSession.User, DateTime.UtcNow).ToString("M/d/yyyy h:m:s tt");
            }
            return "";
        }
    }
}
