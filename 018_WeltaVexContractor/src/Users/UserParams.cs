/*
 * Reads and writes per-user settings stored as name/value rows in the USERSPARAM table, plus a
 * list of saved map view searches kept as one XML string in a session-scoped user profile
 * provider. GetUserParams loads every row for a user into a UserParamInfo by matching each
 * PARAMNAME against the key constants. It then adds the saved searches, a system-wide refresh
 * interval, the icon URLs, and the language and time zone from a user query client. SetUserParams
 * writes each stored field back with an update-or-insert statement, deleting the row when a field
 * is empty or out of range. The search methods read the XML list, change it in memory, write it
 * back whole, and return it with the default first; MapViewSearcheHelper converts between that XML
 * and item lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Security;
using Zenlanix.Fleet.Services.User;
using System.Xml;
using System.Security.Authentication;
using System.Data.Common;
using Zenlanix;
using Zenlanix.Data;

namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// Holds no state: every method gets a fresh database instance or service client, so calls do
    /// not depend on each other's order.
    /// </summary>
    public static class UserParams
    {
        /// <summary>
        /// Each constant is the exact PARAMNAME text used both when reading and when writing, so
        /// changing a value here leaves rows already saved under the old name unread.
        /// </summary>
        const string _AutoRecenterMap = "AutoRecenterMap";
        const string _ShowJSTooltip = "ShowJSTooltip";
        const string _BaseMap = "BaseMap";
        const string _MapViewContratorID = "MapViewContratorID";
        const string _MapAlertLayer = "MapAlertLayer";
        public const string _SystemStyleID = "SystemStyleID";


        /// <summary>
        /// Used as a system parameter name passed to SystemParams, not as a per-user row;
        /// SetUserParams never writes it.
        /// </summary>
        const string _MapRefreshInterval = "MapRefreshInterval";
        
        const string _AssetDefaultSearch = "AssetDefaultSearch";
        const string _JobSiteDefaultSearch = "JobSiteDefaultSearch";
        const string _AssetGroupDefaultSearch = "AssetGroupDefaultSearch";

        const string _UnShownMachines = "UnShownMachines";
        const string _UnShownJobsites = "UnShownJobsites";
        const string _UnShownJobsiteMachines = "UnShownJobsiteMachines";
        const string _Onroad = "Onroad";
        const string _Attachment = "Attachment";
        const string _ExcludeNoLocation = "ExcludeNoLocation";

        /// <summary>
        /// Key for the XML search list held by the user profile provider, not for a USERSPARAM row.
        /// </summary>
        const string _MapViewSearches = "MapViewSearches";

        const string _LandingPage = "LandingPage";

        /// <summary>
        /// Builds the full settings object in four steps: USERSPARAM rows for this user, saved
        /// searches through the session, system-wide values, then language and time zone from the
        /// fleet user service. Fields with no stored row keep the defaults set in UserParamInfo.
        /// </summary>
        public static UserParamInfo GetUserParams(string sessionid, string useriid)
        {
            var result = new UserParamInfo();

            // Fetches every parameter row for the user in one query; rows whose name matches no
            // case in the switch below are ignored.
            var strSQL = "select PARAMNAME,PARAMVALUE from USERSPARAM where USERIID={0} ";
            var db = SystemParams.GetDbInstance();
            var t = db.GetDataTableBySQL(strSQL, useriid);
            // Rows are applied in the order returned, so if one name appears twice the later row's
            // value is the one kept.
            foreach (DataRow r in t.Rows)
            {
                string paramName = FIDbAccess.GetFieldString(r["PARAMNAME"], "");
                string paramValue = FIDbAccess.GetFieldString(r["PARAMVALUE"], "");
                switch (paramName)
                {
                    case _AutoRecenterMap:
                        result.AutoRecenterMap = Helper.IsTrue(paramValue);
                        break;

                    case _BaseMap:
                        result.BaseMap = paramValue;
                        break;

                    case _UnShownMachines:
                        // Reverses the comma join done by SetUserParams, e.g. "m1,m2" becomes
                        // ["m1","m2"]; an element that itself contained a comma comes back as two
                        // elements.
                        result.UnShownMachines = paramValue.Split(',');
                        break;

                    case _UnShownJobsites:
                        result.UnShownJobsites = paramValue.Split(',');
                        break;
                    case _ShowJSTooltip:
                        result.ShowJSTooltip = Helper.IsTrue(paramValue);
                        break;
                    case _MapViewContratorID:
                        result.MapViewContratorID = paramValue;
                        break;
                    case _MapAlertLayer:
                        result.MapAlertLayer = paramValue;
                        break;
                    case _SystemStyleID:
                        result.SystemStyleID = paramValue;
                        break;
                    case _AssetDefaultSearch:
                        result.AssetDefaultSearch = paramValue;
                        break;
                    case _JobSiteDefaultSearch:
                        result.JobSiteDefaultSearch = paramValue;
                        break;
                    case _AssetGroupDefaultSearch:
                        result.AssetGroupDefaultSearch = paramValue;
                        break;
                    case _UnShownJobsiteMachines:
                        result.UnShownJobsiteMachines = paramValue.Split(',');
                        break;
                    case _Onroad:
                        // The stored text is decimal, as SetUserParams writes it, and only values
                        // of zero or more are ever written there.
                        result.Onroad = int.Parse(paramValue);
                        break;
                    case _Attachment:
                        result.Attachment = int.Parse(paramValue);
                        break;
                    case _ExcludeNoLocation:
                        // Only the integer 1 means true, matching the 1/0 written by
                        // SetUserParams; with no row the property keeps its default of true.
                        result.ExcludeNoLocation = int.Parse(paramValue) == 1;
                        break;
                    case _LandingPage:
                        result.LandingPage = paramValue;
                        break;
                }
            }

            // Saved searches come through a different store and need the session id;
            // GetMapViewSearches returns an empty array on any failure, so this step cannot stop
            // the rest of the load.
            result.MapViewSearches = GetMapViewSearches(sessionid,useriid);

            var setStr = SystemParams.GetStringParam(_MapRefreshInterval, true, null);
            int mapRefreshInterval = 0;
            // The interval is accepted only when it parses and is above 60; anything else gives
            // 60, so the result is never below 60. E.g. "120" gives 120, while "30", "60", blank
            // or "abc" all give 60.
            if (!string.IsNullOrWhiteSpace(setStr) && int.TryParse(setStr, out mapRefreshInterval) && mapRefreshInterval > 60)
                result.MapRefreshInterval = mapRefreshInterval;
            else
                result.MapRefreshInterval = 60;

            // Icon URLs are system-wide values copied into every user's result, not per-user rows.
            result.MachineIconURL = SystemParams.MachineTypeMapViewIconUrl;
            result.MachineMovingIconURL = SystemParams.MachineMovingIconUrl;

            // This client is created without the session id, unlike the profile provider used for
            // searches.
            var client = FleetServiceClientHelper.CreateClient<UserQueryClient>();

            result.PreferredLanguage = client.GetUserPreferredLanguageByIID(useriid);
            result.TimeZone = client.GetUserTimeZoneByIID(useriid);
            return result;
        }

        /// <summary>
        /// Persists the per-user fields with one statement each, in four patterns: the two tooltip
        /// and recenter flags and ExcludeNoLocation are always written; strings are written when
        /// non-empty and otherwise deleted; arrays are joined with commas when non-empty and
        /// otherwise deleted; Onroad and Attachment are written when zero or more and otherwise
        /// deleted. MapRefreshInterval, the icon URLs, MapViewSearches, PreferredLanguage and
        /// TimeZone are not stored by this method.
        /// </summary>
        public static void SetUserParams(string useriid, UserParamInfo userParams)
        {
            var db = SystemParams.GetDbInstance();

            // The update branch also sets BINCONTENT to null, so any binary content saved under
            // the same name by SetBinaryParameter is lost when this runs.
            db.ExecSQL(
                @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _AutoRecenterMap, userParams.AutoRecenterMap ? "true" : "false");
            // Goes through SetStringParameter, which runs the same update-or-insert statement as
            // the inline calls around it.
            SetStringParameter(useriid, _ShowJSTooltip, userParams.ShowJSTooltip ? "true" : "false");

            // An empty or null value removes the row rather than storing an empty string, so a
            // later load leaves BaseMap null.
            if (!string.IsNullOrEmpty(userParams.BaseMap))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _BaseMap, userParams.BaseMap);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _BaseMap);

            if (!string.IsNullOrEmpty(userParams.MapViewContratorID))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _MapViewContratorID, userParams.MapViewContratorID);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _MapViewContratorID);

            if (!string.IsNullOrEmpty(userParams.MapAlertLayer))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _MapAlertLayer, userParams.MapAlertLayer);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _MapAlertLayer);

            if (!string.IsNullOrEmpty(userParams.SystemStyleID))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _SystemStyleID, userParams.SystemStyleID);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _SystemStyleID);

            if (!string.IsNullOrEmpty(userParams.AssetDefaultSearch))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _AssetDefaultSearch, userParams.AssetDefaultSearch);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _AssetDefaultSearch);

            if (!string.IsNullOrEmpty(userParams.JobSiteDefaultSearch))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _JobSiteDefaultSearch, userParams.JobSiteDefaultSearch);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _JobSiteDefaultSearch);

            if (!string.IsNullOrEmpty(userParams.AssetGroupDefaultSearch))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _AssetGroupDefaultSearch, userParams.AssetGroupDefaultSearch);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _AssetGroupDefaultSearch);

            // Deleting the row for a null or empty array means GetUserParams never splits an empty
            // string into a one-element array from data written here.
            if (userParams.UnShownMachines != null && userParams.UnShownMachines.Length > 0)
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _UnShownMachines, string.Join(",", userParams.UnShownMachines));
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _UnShownMachines);

            if (userParams.UnShownJobsites != null && userParams.UnShownJobsites.Length > 0)
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _UnShownJobsites, string.Join(",", userParams.UnShownJobsites));
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _UnShownJobsites);

            if (userParams.UnShownJobsiteMachines != null && userParams.UnShownJobsiteMachines.Length > 0)
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _UnShownJobsiteMachines, string.Join(",", userParams.UnShownJobsiteMachines));
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _UnShownJobsiteMachines);

            // UserParamInfo defaults Onroad to -1, so saving an object that never set it removes
            // the row, and loading without a row gives -1 back.
            if (userParams.Onroad >=0)
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _Onroad, userParams.Onroad);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _Onroad);

            // Attachment defaults to 0, so it is stored unless set negative; a negative value
            // deletes the row, and the next load then returns the default 0.
            if (userParams.Attachment >= 0)
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _Attachment, userParams.Attachment);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _Attachment);

            // Always written as 1 or 0, so after any save the stored row overrides the default of
            // true.
            db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _ExcludeNoLocation, userParams.ExcludeNoLocation ? 1 : 0);

            // Same rule as the other strings: empty or null deletes the row.
            if (!string.IsNullOrEmpty(userParams.LandingPage))
                db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, _LandingPage, userParams.LandingPage);
            else
                db.ExecSQL("delete from USERSPARAM where USERIID={0} and PARAMNAME={1} ", useriid, _LandingPage);
        }		

		/// <summary>
		/// Reads a single named value for a user; the query result is passed to
		/// FIDbAccess.GetFieldString with an empty string as its default argument.
		/// </summary>
		public static string GetStringParameter(string useriid, string paramname)
        {
            var db = SystemParams.GetDbInstance();
            var value = db.GetRC1BySQL(
                    @"select PARAMVALUE from USERSPARAM where USERIID={0} and PARAMNAME={1}",
                    useriid, paramname);	
			return FIDbAccess.GetFieldString(value, string.Empty);
		}
		
		/// <summary>
		/// Update-or-insert for one named value; like SetUserParams it nulls BINCONTENT, so it
		/// overwrites binary data stored under the same name.
		/// </summary>
		public static void SetStringParameter(string useriid, string paramname, string value)
        {
            var db = SystemParams.GetDbInstance();
            db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                    update USERSPARAM set PARAMVALUE = {2}, BINCONTENT = null where USERIID = {0} and PARAMNAME = {1}
                    else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},{2},null) ",
                    useriid, paramname, value);
        }
		
		/// <summary>
		/// Reads the binary column of the same row that string parameters use, and converts it with
		/// FIDbAccess.GetFieldBytes.
		/// </summary>
		public static byte[] GetBinaryParameter(string useriid, string paramname)
        {
            var db = SystemParams.GetDbInstance();
            var value = db.GetRC1BySQL(
                    @"select BINCONTENT from USERSPARAM where USERIID={0} and PARAMNAME={1}",
                    useriid, paramname);	
			return FIDbAccess.GetFieldBytes(value);
		}
		
		/// <summary>
		/// Shares the row keyed by user and name with the string methods, setting PARAMVALUE to an
		/// empty string; a string write to the same name later clears this buffer, and a binary
		/// write clears the string.
		/// </summary>
		public static void SetBinaryParameter(string useriid, string paramname, byte[] buffer)
        {
            var db = SystemParams.GetDbInstance();
            db.ExecSQL(
                    @"if exists(select 1 from USERSPARAM where USERIID={0} and PARAMNAME={1})  
                     update USERSPARAM set PARAMVALUE = '', BINCONTENT = {2} where USERIID = {0} and PARAMNAME = {1}
                     else insert into USERSPARAM(USERIID, PARAMNAME, PARAMVALUE, BINCONTENT) values({0},{1},'',{2})",
                    useriid, paramname, buffer);
        }

        /// <summary>
        /// Any exception from creating the client, fetching the XML or parsing it is caught, and an
        /// empty array is returned instead.
        /// </summary>
        static MapViewSearchItem[] GetMapViewSearches(string sessionid,string useriid)
        {
            try
            {
                var client = FleetServiceClientHelper.CreateClient<UserProfileProvider >(sessionid);
                var searchString = client.GetUserParams(SystemParams.CompanyID, useriid, _MapViewSearches);
                var searches = MapViewSearcheHelper.FromXML(searchString);
                // Descending on the bool puts default searches first, then ascending by Name; e.g.
                // {B, A, C(default)} becomes C, A, B.
                return searches.OrderByDescending(s => s.IsDefault).ThenBy(s => s.Name).ToArray();
            }
            catch
            {
                return new MapViewSearchItem[0];
            }
        }
        /// <summary>
        /// Read-modify-write of the whole XML list with no catch, so failures reach the caller,
        /// unlike GetMapViewSearches. Two overlapping calls for the same user each write their own
        /// full list, and the later write is the one kept.
        /// </summary>
        public static MapViewSearchItem[] SaveMapViewSearch(string sessionid,string useriid, MapViewSearchItem search)
        {
            var client = FleetServiceClientHelper.CreateClient<UserProfileProvider>(sessionid );
            var searchString = client.GetUserParams(SystemParams.CompanyID,useriid, _MapViewSearches);
            var searches = MapViewSearcheHelper.FromXML(searchString);
            // Names match case-insensitively, so saving "north" replaces an existing "North"
            // instead of adding a second entry.
            var old = searches.FirstOrDefault(s => s.Name.Equals(search.Name, StringComparison.OrdinalIgnoreCase));
            if (old != null) searches.Remove(old);
            // Keeps at most one default: a new default clears the flag on every other item, while
            // a non-default save leaves the existing default in place.
            if (search.IsDefault)
            {
                foreach(var s in searches)
                {
                    s.IsDefault = false;
                }
            }
            searches.Add(search);
            // The complete document text is stored, replacing whatever list the provider held for
            // this key.
            client.SetUserParam(SystemParams.CompanyID, useriid, _MapViewSearches, MapViewSearcheHelper.ToXml(searches).InnerXml);
            return searches.OrderByDescending(s => s.IsDefault).ThenBy(s => s.Name).ToArray();
        }

        /// <summary>
        /// Array variant of the save logic: a null input is treated as an empty list, and the
        /// result is a new array. ToList copies references, so clearing IsDefault here also changes
        /// the item objects in the caller's array.
        /// </summary>
        static MapViewSearchItem[] AddSearchItem(MapViewSearchItem [] searches, string search,bool isDefault)
        {
            List<MapViewSearchItem> list = null;
          
            if (searches != null)
            {
                list = searches.ToList();
                // Case-insensitive name match, as in SaveMapViewSearch; only the first match is
                // removed.
                var old = list.FirstOrDefault(s => s.Name.Equals(search, StringComparison.OrdinalIgnoreCase));
                if (old != null) list.Remove(old);
            }
            else
                list = new List<MapViewSearchItem>();
            if (isDefault)
            {
                foreach (var s in list)
                {
                    s.IsDefault = false;
                }
            }
            list.Add(new MapViewSearchItem { Name = search, IsDefault = isDefault });
            return list.ToArray();
        }
    
        /// <summary>
        /// Removes the first case-insensitive name match and rewrites the list; if nothing matches,
        /// the unchanged list is still written back.
        /// </summary>
        public static MapViewSearchItem[] DeleteMapViewSearch(string sessionid,string useriid, string searchName)
        {
            var client = FleetServiceClientHelper.CreateClient<UserProfileProvider>(sessionid);
            var searchString = client.GetUserParams(SystemParams.CompanyID,useriid, _MapViewSearches);
            var searches = MapViewSearcheHelper.FromXML(searchString);
            var old = searches.FirstOrDefault(s => s.Name.Equals(searchName, StringComparison.OrdinalIgnoreCase));
            if (old != null) searches.Remove(old);
            client.SetUserParam(SystemParams.CompanyID, useriid, _MapViewSearches, MapViewSearcheHelper.ToXml(searches).InnerXml);
            return searches.OrderByDescending(s => s.IsDefault).ThenBy(s => s.Name).ToArray();
        }

        /// <summary>
        /// A null array gives null rather than an empty array; otherwise a new array without the
        /// first case-insensitive name match.
        /// </summary>
        static MapViewSearchItem[] RemoveSearchItem(MapViewSearchItem[] searches, string search)
        {
            if (searches == null) return null;        
            var list = searches.ToList();
            var old = list.FirstOrDefault(s => s.Name.Equals(search, StringComparison.OrdinalIgnoreCase));
            if (old != null) list.Remove(old);
            return list.ToArray();
        }

       
    }

    /// <summary>
    /// Carries settings between the load and save methods; its property defaults decide the result
    /// when no row exists, and some properties are filled only on load.
    /// </summary>
    public class UserParamInfo
    {
        public bool AutoRecenterMap { get; set; } = false;
        public bool ShowJSTooltip { get; set; } = false;
        public string BaseMap { get; set; }
        public string MapViewContratorID { get; set; }
        public string MapAlertLayer { get; set; }
        public string SystemStyleID { get; set; }

        /// <summary>
        /// Set only by GetUserParams, always 60 or more; SetUserParams ignores it.
        /// </summary>
        public int MapRefreshInterval { get; set; }

        public string MachineIconURL { get; set; }
        public string MachineMovingIconURL { get; set; }

        public string AssetDefaultSearch { get; set; }
        public string JobSiteDefaultSearch { get; set; }
        public string AssetGroupDefaultSearch { get; set; }
        public string[] UnShownMachines { get; set; }
        public string[] UnShownJobsites { get; set; }
        public string[] UnShownJobsiteMachines { get; set; }

        public MapViewSearchItem[] MapViewSearches { get; set; }
        /// <summary>
        /// -1 here means no stored value: SetUserParams deletes the row for any negative value.
        /// </summary>
        public int Onroad { get; set; } = -1;
        public int Attachment { get; set; } = 0;
        /// <summary>
        /// Stays true on load unless a stored row holds a value other than 1.
        /// </summary>
        public bool ExcludeNoLocation { get; set; } = true;

        public string LandingPage { get; set; }

        /// <summary>
        /// Filled from the user query client on load and not written by SetUserParams.
        /// </summary>
        public string PreferredLanguage { get; set; }

        public string TimeZone { get; set; }

        public UserParamInfo()
        {
        }
    }

    /// <summary>
    /// Converts between the stored XML text and lists of MapViewSearchItem; FromXML and ToXml must
    /// agree on element names and on Searches being the first child of the document element.
    /// </summary>
    public class MapViewSearcheHelper
    {
        /// <summary>
        /// Expects the document element's first child to be a Searches element (name compared
        /// case-insensitively) whose children are the individual searches, e.g.
        /// &lt;root&gt;&lt;Searches&gt;&lt;Search&gt;...&lt;/Search&gt;&lt;/Searches&gt;&lt;/root&gt;.
        /// </summary>
        public static List<MapViewSearchItem> FromXML(string xmlstr)
        {
            List<MapViewSearchItem> list = new List<MapViewSearchItem>();
            // Null or empty text gives an empty list without parsing, which is how a user with no
            // saved searches is handled.
            if (!string.IsNullOrEmpty(xmlstr))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlstr);
                var root = doc.DocumentElement.FirstChild;  // use the first node as root, the first node is the only node
                // If the first child has any other name, the result is an empty list rather than
                // an error.
                if (string.Compare(root.Name, "Searches", true) == 0)
                {
                    // Every child of Searches is parsed as an item, whatever its own element name.
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        list.Add(FromXml(node));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds one item from the child elements of a search node; names are compared
        /// case-insensitively, unknown elements are ignored and missing ones leave the item's
        /// defaults.
        /// </summary>
        static MapViewSearchItem FromXml(XmlNode node)
        {
            var i = new MapViewSearchItem();
            foreach (XmlNode n1 in node.ChildNodes)
            {
                // Onroad and Attachment are parsed with Convert.ToInt32, ExcludeNoLocation is true
                // only for 1, and the three lists are split on commas; ToXml omits empty lists, so
                // its output never yields a one-element array holding an empty string.
                if (string.Compare(n1.Name, "Name", true) == 0)
                    i.Name = n1.InnerText;
                else if (string.Compare(n1.Name, "IsDefault", true) == 0)
                    i.IsDefault = Helper.IsTrue(n1.InnerText);
               else if (string.Compare(n1.Name, "Onroad", true) == 0)
                    i.Onroad = Convert.ToInt32(n1.InnerText);
                else if (string.Compare(n1.Name, "Attachment", true) == 0)
                    i.Attachment = Convert.ToInt32(n1.InnerText);
                else if (string.Compare(n1.Name, "AssetDefaultSearch", true) == 0)
                    i.AssetDefaultSearch = n1.InnerText;
                else if (string.Compare(n1.Name, "JobSiteDefaultSearch", true) == 0)
                    i.JobSiteDefaultSearch = n1.InnerText;
                else if (string.Compare(n1.Name, "AssetGroupDefaultSearch", true) == 0)
                    i.AssetGroupDefaultSearch = n1.InnerText;
                else if (string.Compare(n1.Name, "ExcludeNoLocation", true) == 0)
                    i.ExcludeNoLocation = Convert.ToInt32(n1.InnerText) == 1;
                else if (string.Compare(n1.Name, "UnShownMachines", true) == 0)
                    i.UnShownMachines = n1.InnerText.Split(',');
                else if (string.Compare(n1.Name, "UnShownJobsites", true) == 0)
                    i.UnShownJobsites = n1.InnerText.Split(',');
                else if (string.Compare(n1.Name, "UnShownJobsiteMachines", true) == 0)
                    i.UnShownJobsiteMachines = n1.InnerText.Split(',');
            }
            return i;
        }
        /// <summary>
        /// Writes each search as a Search element under one Searches node appended to the document
        /// element; FromXML reads only the first child, so Searches has to stay the first node
        /// added here.
        /// </summary>
        public static XmlDocument ToXml(List<MapViewSearchItem> searches)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            var node = XmlHelper.AppendChildNode(doc.DocumentElement, "Searches", "");
            // A null or empty list still produces an empty Searches element, which FromXML reads
            // back as an empty list.
            if (searches != null && searches.Count > 0)
            {
                foreach (MapViewSearchItem i in searches)
                {
                    var s = AddSubNode(node, "Search", "");
                    AddSubNode(s, "Name", i.Name);
                    // IsDefault is written as Yes or No, and FromXml reads it back through
                    // Helper.IsTrue.
                    AddSubNode(s, "IsDefault", i.IsDefault ? "Yes" : "No");
                    // Empty optional strings are left out, so reading back leaves those properties
                    // at the item's default.
                    if (!string.IsNullOrEmpty(i.AssetDefaultSearch))
                        AddSubNode(s, "AssetDefaultSearch", i.AssetDefaultSearch);
                    if (!string.IsNullOrEmpty(i.JobSiteDefaultSearch))
                        AddSubNode(s, "JobSiteDefaultSearch", i.JobSiteDefaultSearch);
                    if (!string.IsNullOrEmpty(i.AssetGroupDefaultSearch))
                        AddSubNode(s, "AssetGroupDefaultSearch", i.AssetGroupDefaultSearch);
                    // Onroad, Attachment and ExcludeNoLocation are written for every item, the
                    // last as 1 or 0 to match FromXml's check for 1.
                    AddSubNode(s, "Onroad", i.Onroad.ToString());
                    AddSubNode(s, "Attachment", i.Attachment.ToString());
                    AddSubNode(s, "ExcludeNoLocation", i.ExcludeNoLocation ?"1":"0");
                    if (i.UnShownMachines != null && i.UnShownMachines.Length > 0)
                        AddSubNode(s, "UnShownMachines", string.Join(",", i.UnShownMachines));
                    if (i.UnShownJobsites != null && i.UnShownJobsites.Length > 0)
                        AddSubNode(s, "UnShownJobsites", string.Join(",", i.UnShownJobsites));
                    if (i.UnShownJobsiteMachines != null && i.UnShownJobsiteMachines.Length > 0)
                        AddSubNode(s, "UnShownJobsiteMachines", string.Join(",", i.UnShownJobsiteMachines));
                }
            }
            return doc;
        }

        /// <summary>
        /// Creates an element in the parent's owner document with no namespace and appends it as
        /// the parent's last child; text is set only when non-empty, so AddSubNode(node, "Search",
        /// "") gives an empty container element that later calls fill.
        /// </summary>
        static XmlNode AddSubNode(XmlNode parent, string nodename, string innertext)
        {
            var r = parent.OwnerDocument.CreateNode(XmlNodeType.Element, nodename, string.Empty);
            if (!string.IsNullOrEmpty(innertext))
            {
                r.InnerText = innertext;
            }
            
            parent.AppendChild(r);
            return r;
        }


    }
}
