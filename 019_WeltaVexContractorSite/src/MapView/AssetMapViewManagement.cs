/*
 * Turns Fleet service answers into the map pages' view items. Each single-company method resolves
 * the company id, creates a typed client for that company and session through
 * FleetServiceClientHelper, runs one or more queries, and maps the answer, giving an empty array
 * rather than null for lists. The Dealer forms, other than the alert views, walk a contractor list
 * and call the single-company form for each contractor. For assets, groups and jobsites that list
 * is the user's, from MapViewer; for locations and shapes it is the site's, from SystemParams.
 * Their results are concatenated in contractor order. The class holds no state, so every call
 * reads afresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.MapView;

namespace WeltaVex.Contractor.MapView
{
    /// <summary>
    /// What the map shows: asset pins, asset lists, groups, jobsites, locations, shapes, alert views
    /// and an asset's detail and location history, read from the Fleet services with the caller's
    /// session. An empty company id stands for the site's company. The Dealer* forms are for a
    /// dealer's site: they read each contractor the user may see (or the one asked for) and mark
    /// every item with its contractor.
    /// </summary>
    public static class AssetMapViewManagement
    {
        #region Assets

        /// <summary>
        /// A null answer becomes an empty array, so the dealer loop and other callers can enumerate
        /// the result directly.
        /// </summary>
        public static AssetMapViewPinItem[] GetAssets(string sessionid, string companyid, string useriid, string searchtext, int onroad,
            MachineAlertViewQueryParameter param, bool includenolocation, int attachment)
        {
            // The id is resolved before the client is made, so the client and the query name the
            // same company.
            companyid = CompanyOrSite(companyid);
            var pins = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(companyid, sessionid)
                .GetAssets(companyid, useriid, searchtext, onroad, param, includenolocation, attachment);
            return pins ?? new AssetMapViewPinItem[0];
        }

        public static AssetMapViewPinItem[] GetDealerAssets(string sessionid, string contractorid, string useriid, string searchtext, int onroad,
            MachineAlertViewQueryParameter param, bool includenolocation, int attachment)
        {
            var result = new List<AssetMapViewPinItem>();
            // A contractorid the user may not see matches nothing, which gives an empty result
            // rather than an error.
            foreach (var c in GetUserContractors(useriid, contractorid))
            {
                foreach (var pin in GetAssets(sessionid, c.Key, useriid, searchtext, onroad, param, includenolocation, attachment))
                {
                    // The contractor's id and name are set on the new client item before the pin's
                    // properties are copied onto it.
                    var item = new AssetMapViewPinItemClient { CompanyID = c.Key, CompanyName = c.Value };
                    Helper.CloneProperty(item, pin);
                    result.Add(item);
                }
            }
            return result.ToArray();
        }

        public static MapViewAssetItem[] GetAssetBasicInfos(string sessionid, string companyid, string useriid)
        {
            // Passing null asset ids asks for every asset of the user.
            return GetAssetItemsByAssets(sessionid, companyid, useriid, null);
        }

        public static MapViewAssetItem[] GetDealerAssetBasicInfos(string sessionid, string contractorid, string useriid)
        {
            var result = new List<MapViewAssetItem>();
            // The items are added as returned, without being marked with their contractor.
            foreach (var c in GetUserContractors(useriid, contractorid))
                result.AddRange(GetAssetBasicInfos(sessionid, c.Key, useriid));
            return result.ToArray();
        }

        /// <summary>
        /// The user's assets as the map lists them; null assetids means all of them.
        /// </summary>
        public static MapViewAssetItem[] GetAssetItemsByAssets(string sessionid, string companyid, string useriid, long[] assetids)
        {
            companyid = CompanyOrSite(companyid);
            var items = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(companyid, sessionid)
                .GetAssetBasicInfos(companyid, useriid, assetids);
            return items ?? new MapViewAssetItem[0];
        }

        /// <summary>
        /// The asset's detail panel; its location is the one of the data source asked for, or the
        /// primary one when datasource is empty or the asset has no location from it.
        /// </summary>
        public static AssetDetailViewItem GetAssetDetailItem(string sessionid, string companyid, long assetid, string datasource)
        {
            companyid = CompanyOrSite(companyid);
            var client = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid);
            // An unknown asset gives null, not an empty item, so callers must check the result.
            var detail = client.GetAssetDetailInfo(companyid, assetid);
            if (detail == null)
                return null;

            var item = new AssetDetailViewItem();
            // Same-named properties are copied first; the lines that follow set those whose names
            // differ or that need another lookup.
            Helper.CloneProperty(item, detail);
            item.Make = detail.MakeName;
            item.Model = detail.ModelName;
            item.AssetType = detail.TypeName;
            item.IconUrl = detail.MapViewIconUrl;
            item.CompanyID = companyid;
            // The name is looked up only for a company other than the site's, compared ignoring
            // case. For the site's own company, or a customer not found, CompanyName is left as
            // the copy set it.
            if (string.Compare(companyid, SystemParams.CompanyID, true) != 0)
            {
                var customer = SystemParams.GetCustomerDetail(companyid);
                if (customer != null)
                    item.CompanyName = customer.Name;
            }

            // This is a second service call, made only for the display name; when it finds
            // nothing, the detail's Name is used.
            var basic = client.GetAssetBasicInfoByID(companyid, assetid);
            item.DisplayName = basic == null ? detail.Name : basic.DisplayName;

            // Hours and odometer are set only when the detail carries them; otherwise the copied
            // values stay.
            if (detail.CurrentHours != null)
            {
                item.EngineHours = detail.CurrentHours.Hours;
                item.EngineHoursDate = detail.CurrentHours.AsofTimeLocal;
            }
            if (detail.CurrentOdometer != null)
            {
                item.Odometer = detail.CurrentOdometer.Odometer;
                item.OdometerUOM = detail.CurrentOdometer.UOM;
            }

            AssetLocationInfo location = null;
            // Only a named data source costs the extra location query. The first location whose
            // DataSource matches ignoring case is taken, so "gps" finds "GPS".
            if (!string.IsNullOrEmpty(datasource))
            {
                var locations = client.GetAssetCurrentLocation(companyid, assetid);
                if (locations != null)
                    location = locations.FirstOrDefault(l => string.Compare(l.DataSource, datasource, true) == 0);
            }
            // The detail's current location is used when no source was asked for, none matched, or
            // the query gave null; when neither exists, Location is left unset.
            if (location != null)
                item.Location = ConvertToLocationViewItem(location);
            else if (detail.CurrentLocation != null)
            {
                // Unlike ConvertToLocationViewItem, this mapping also carries MsgUID. Null
                // EventType, MsgUID and Street become empty strings.
                var l = detail.CurrentLocation;
                item.Location = new LocationViewItem
                {
                    Latitude = l.Latitude,
                    Longitude = l.Longitude,
                    LocationTime = l.AsofTimeLocal,
                    DataSource = l.DataSource,
                    SubSource = l.SubSource,
                    EventType = l.EventType ?? string.Empty,
                    MsgUID = l.MsgUID ?? string.Empty,
                    Speed = l.Speed,
                    SpeedUnit = l.SpeedUnits,
                    PostedSpeed = l.PostedSpeedLimit,
                    PostedSpeedUnit = l.SpeedLimitUnits,
                    Street = l.Street ?? string.Empty
                };
            }
            return item;
        }

        /// <summary>
        /// The asset and where it was from "from" to "to" (only the trips' points when onlytrips),
        /// from one data source or, when datasource is empty, the primary ones.
        /// </summary>
        public static AssetLocationHistoryViewItem GetMachineLocationHistory(string sessionid, string assetid, DateTime from, DateTime to,
            string companyid, bool onlytrips, string datasource)
        {
            companyid = CompanyOrSite(companyid);
            // Convert.ToInt64 gives 0 for a null id and throws for text that is not a whole
            // number.
            long id = Convert.ToInt64(assetid);
            var item = new AssetLocationHistoryViewItem();
            // Machine is null when the asset is not found; the history is still asked for.
            item.Machine = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAssetBasicInfoByID(companyid, id);
            var locations = FleetServiceClientHelper.CreateClient<AssetLocationQueryClient>(companyid, sessionid)
                .GetAssetLocationHistory(companyid, id, from, to, onlytrips, datasource);
            // Points keep the order the service returned them in.
            item.Locations = locations == null ? new LocationViewItem[0] : locations.Select(ConvertToLocationViewItem).ToArray();
            return item;
        }

        /// <summary>
        /// Shared by the history and the data-source branch of the detail. Null EventType and
        /// Street become empty strings; MsgUID is not set.
        /// </summary>
        private static LocationViewItem ConvertToLocationViewItem(AssetLocationInfo l)
        {
            return new LocationViewItem
            {
                Latitude = l.Latitude,
                Longitude = l.Longitude,
                LocationTime = l.AsofTimeLocal,
                DataSource = l.DataSource,
                SubSource = l.SubSource,
                EventType = l.EventType ?? string.Empty,
                Speed = l.Speed,
                SpeedUnit = l.SpeedUnits,
                PostedSpeed = l.PostedSpeedLimit,
                PostedSpeedUnit = l.SpeedLimitUnits,
                Street = l.Street ?? string.Empty
            };
        }

        #endregion

        #region Asset groups

        public static AssetGroupViewItem[] GetAssetGroups(string sessionid, string companyid, string useriid, string searchtext)
        {
            companyid = CompanyOrSite(companyid);
            var client = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid);
            // The service takes searchtext before useriid, unlike this method's parameters.
            var groups = client.GetAssetGroups(companyid, searchtext, useriid);
            if (groups == null)
                return new AssetGroupViewItem[0];

            var result = new List<AssetGroupViewItem>();
            // Each group costs one more GetAssetsByAssetGroup call, so 5 groups make 6 service
            // calls. A group with no assets gets an empty id array.
            foreach (var g in groups)
            {
                var assets = client.GetAssetsByAssetGroup(companyid, g.Id);
                result.Add(new AssetGroupViewItem
                {
                    ID = g.Id,
                    Name = g.Name,
                    Assets = assets == null ? new long[0] : assets.Select(a => a.ID).ToArray()
                });
            }
            return result.ToArray();
        }

        public static AssetGroupViewItem[] GetDealerAssetGroups(string sessionid, string contractorid, string useriid, string searchtext)
        {
            var result = new List<AssetGroupViewItem>();
            foreach (var c in GetUserContractors(useriid, contractorid))
            {
                // Groups from every contractor are concatenated, each stamped with its contractor;
                // equal ids from different contractors are not merged.
                foreach (var g in GetAssetGroups(sessionid, c.Key, useriid, searchtext))
                {
                    g.CompanyID = c.Key;
                    g.CompanyName = c.Value;
                    result.Add(g);
                }
            }
            return result.ToArray();
        }

        #endregion

        #region Jobsites

        /// <summary>
        /// The jobsites the user may see whose name or code holds searchtext, with their shapes.
        /// </summary>
        public static JobSiteViewItem[] GetJobsites(string sessionid, string companyid, string useriid, string searchtext)
        {
            companyid = CompanyOrSite(companyid);
            // The first query gives the jobsites the user may see, and the second gives the full
            // items. Only full items whose id is in the visible set are kept.
            var available = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(companyid, sessionid)
                .GetAvailableJobSites(companyid, useriid, searchtext, false);
            // With nothing visible, the second query is skipped.
            if (available == null || available.Length == 0)
                return new JobSiteViewItem[0];

            // A set makes each membership test a constant-time lookup during the filter.
            var ids = new HashSet<long>(available.Select(j => j.ID));
            var jobsites = FleetServiceClientHelper.CreateClient<JobSiteProvider>(companyid, sessionid).GetJobSiteItems(companyid, searchtext, false);
            if (jobsites == null)
                return new JobSiteViewItem[0];
            // The order follows GetJobSiteItems, not the visible list.
            return jobsites.Where(j => ids.Contains(j.ID)).Select(j => ConvertToJobSiteViewItem(j, companyid)).ToArray();
        }

        public static JobSiteViewItem[] GetDealerJobsites(string sessionid, string contractorid, string useriid, string searchtext)
        {
            var result = new List<JobSiteViewItem>();
            // Jobsites need no stamping here, as ConvertToJobSiteViewItem already sets
            // ContractorID to each contractor.
            foreach (var c in GetUserContractors(useriid, contractorid))
                result.AddRange(GetJobsites(sessionid, c.Key, useriid, searchtext));
            return result.ToArray();
        }

        private static JobSiteViewItem ConvertToJobSiteViewItem(JobSiteItem jobsite, string companyid)
        {
            var job = new JobSiteViewItem();
            Helper.CloneProperty(job, jobsite);
            // This is the resolved company, so a jobsite of the site's own company carries the
            // site's id rather than an empty string.
            job.ContractorID = companyid;
            job.BaseOnMachineID = jobsite.BaseonMachineID;
            // The jobsite's single type text is wrapped as is in a one-element array.
            job.Types = new string[] { jobsite.JobSiteTypes };
            job.ColorString = jobsite.Color;
            // Black is the fallback. When the stored text cannot be parsed, the text is reset to
            // "#000000" so the string and the parts agree.
            Color color = Color.Black;
            try
            {
                color = ColorTranslator.FromHtml(job.ColorString);
            }
            catch
            {
                job.ColorString = "#000000";
            }
            // For example, "#FF8C00" gives Alpha 255, Red 255, Green 140 and Blue 0.
            job.Color = new IIColor() { Alpha = color.A, Red = color.R, Green = color.G, Blue = color.B };
            // Missing dates become DateTime.MinValue, which is never above Helper.DBMinDateTime,
            // so the view item's date strings show them as blank.
            job.StartDate = jobsite.StartDate ?? DateTime.MinValue;
            job.EndDate = jobsite.EndDate ?? DateTime.MinValue;
            job.ProjectedEndDate = jobsite.ProjectedEndDate ?? DateTime.MinValue;
            job.Radius_UOM = jobsite.RadiusUOM;
            // Polygon stays null when there are no points; each point is built from latitude, then
            // longitude.
            if (jobsite.Polygon != null && jobsite.Polygon.Length > 0)
                job.Polygon = jobsite.Polygon.Select(p => new PostionItem(p.Latitude, p.Longtitude)).ToArray();
            return job;
        }

        #endregion

        #region Locations

        /// <summary>
        /// The company's locations and its dealer's.
        /// </summary>
        public static CompanyLocationViewItem[] GetLocations(string sessionid, string companyid)
        {
            companyid = CompanyOrSite(companyid);
            var locations = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(companyid, sessionid).GetContractorAndDealerLocations(companyid);
            if (locations == null)
                return new CompanyLocationViewItem[0];
            return locations.Select(l => new CompanyLocationViewItem
            {
                ID = l.ID,
                Latitude = l.Latitude,
                Longitude = l.Longitude,
                LocationName = l.Name,
                Notes = l.Notes,
                IconUrl = l.IconUrl
            }).ToArray();
        }

        /// <summary>
        /// The locations of the contractor asked for, or of every contractor of the dealer; the
        /// dealer's own locations, which each contractor's list holds, are given once.
        /// </summary>
        public static CompanyLocationViewItem[] GetDealerLocations(string sessionid, string contractorid)
        {
            // A named contractor goes straight to GetLocations; the site's contractor list is read
            // only when none is named.
            if (!string.IsNullOrEmpty(contractorid))
                return GetLocations(sessionid, contractorid);

            var result = new List<CompanyLocationViewItem>();
            var ids = new HashSet<int>();
            foreach (var c in GetSiteContractors())
            {
                foreach (var l in GetLocations(sessionid, c.Key))
                {
                    // HashSet.Add returns false for an id already seen, so a location that several
                    // contractors share is kept once, as the first contractor's copy.
                    if (ids.Add(l.ID))
                        result.Add(l);
                }
            }
            return result.ToArray();
        }

        #endregion

        #region Alert views

        /// <summary>
        /// The map's alert views of the given type, each with its layers, their parameters and the
        /// lookup lists the parameters choose from.
        /// </summary>
        public static MapAlertViewDefinitionItem[] GetMapAlertViews(string sessionid, string viewtype, string companyid)
        {
            companyid = CompanyOrSite(companyid);
            var views = FleetServiceClientHelper.CreateClient<MapViewQueryClient>(companyid, sessionid).GetMapAlertViews(companyid, viewtype);
            if (views == null)
                return new MapAlertViewDefinitionItem[0];

            var result = new List<MapAlertViewDefinitionItem>();
            foreach (var v in views)
            {
                var item = new MapAlertViewDefinitionItem { ID = v.ID, Name = v.Name };
                // Null layer or pivot lists become empty arrays, so every view has non-null Layers
                // and every layer has non-null Pivots.
                item.Layers = (v.Layers ?? new MapAlertLayerDefinition[0]).Select(l => new MapAlertLayerDefinitionItem
                {
                    ID = l.ID,
                    Name = l.Name,
                    Pivots = (l.Pivots ?? new MapAlertLayerPivot[0]).Select(p =>
                    {
                        var pivot = new AlertLayerPivotViewItem();
                        Helper.CloneProperty(pivot, p);
                        return pivot;
                    }).ToArray()
                }).ToArray();
                // Sources are appended to lists the item and each source already hold, so those
                // lists must exist once they are constructed.
                foreach (var s in v.LookupDataSources ?? new MapLookupDataSource[0])
                {
                    var source = new LookupDataSourceDataItem { ID = s.ID, Name = s.Name };
                    if (s.Items != null)
                        source.Items.AddRange(s.Items.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value)));
                    item.LookupDataSources.Add(source);
                }
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A dealer's alert views are its own (the contractor's when one is asked for).
        /// </summary>
        public static MapAlertViewDefinitionItem[] GetDealerMapAlertViews(string sessionid, string viewtype, string contractorid)
        {
            // An empty contractorid resolves to the site's company through GetMapAlertViews.
            return GetMapAlertViews(sessionid, viewtype, contractorid);
        }

        #endregion

        #region Shapes

        public static ShapeFileItem[] GetShapes(string sessionid, string companyid, string searchtext)
        {
            companyid = CompanyOrSite(companyid);
            var shapes = FleetServiceClientHelper.CreateClient<ShapeFileProvider>(companyid, sessionid).GetShapeFileInfos(companyid, searchtext);
            if (shapes == null)
                return new ShapeFileItem[0];
            return shapes.Select(s => new ShapeFileItem { ID = s.ID, Name = s.Name, Notes = s.Notes, FileName = s.FileName }).ToArray();
        }

        public static ShapeFileItem[] GetDealerShapes(string sessionid, string contractorid, string searchtext)
        {
            // These are the site's contractors, not the user's. A contractorid that is not on the
            // site, compared ignoring case, gives an empty result.
            var contractors = string.IsNullOrEmpty(contractorid)
                ? GetSiteContractors()
                : GetSiteContractors().Where(c => string.Compare(c.Key, contractorid, true) == 0).ToArray();
            var result = new List<ShapeFileItem>();
            foreach (var c in contractors)
            {
                foreach (var s in GetShapes(sessionid, c.Key, searchtext))
                {
                    // Items are stamped after GetShapes builds them, and shapes of all contractors
                    // are concatenated.
                    s.CompanyID = c.Key;
                    s.CompanyName = c.Value;
                    result.Add(s);
                }
            }
            return result.ToArray();
        }

        #endregion

        /// <summary>
        /// Null and empty both resolve to the site's company, but whitespace is kept as a company
        /// id.
        /// </summary>
        private static string CompanyOrSite(string companyid)
        {
            return string.IsNullOrEmpty(companyid) ? SystemParams.CompanyID : companyid;
        }

        /// <summary>
        /// The contractors (id, name) the user may see, or just the one asked for when the user may
        /// see it.
        /// </summary>
        private static KeyValuePair<string, string>[] GetUserContractors(string useriid, string contractorid)
        {
            // The match ignores case, so "abc" finds a contractor keyed "ABC". Every entry with a
            // matching key is kept.
            var contractors = MapViewer.GetContractors(useriid);
            if (string.IsNullOrEmpty(contractorid))
                return contractors;
            return contractors.Where(c => string.Compare(c.Key, contractorid, true) == 0).ToArray();
        }

        /// <summary>
        /// Every contractor of the dealer's site (id, name).
        /// </summary>
        private static KeyValuePair<string, string>[] GetSiteContractors()
        {
            var contractors = SystemParams.GetContractors();
            // A null list gives an empty array, so the dealer loops run zero times and return
            // empty results.
            if (contractors == null)
                return new KeyValuePair<string, string>[0];
            return contractors.Select(c => new KeyValuePair<string, string>(c.ID, c.Name)).ToArray();
        }
    }
}
