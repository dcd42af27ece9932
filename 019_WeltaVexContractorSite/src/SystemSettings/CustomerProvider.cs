/*
 * Answers settings requests for customer locations, departments, regions and system parameters. A
 * method name picks a handler. Every handler needs a login session, reads its input from the
 * HTML-decoded ClientData request field, and calls a CustomerProvider client scoped to
 * SystemParams.CompanyID. ProcessRequest writes the handler's returned object as JSON and ends the
 * response. Failures come back as the bare exception message string rather than as an HTTP error,
 * so callers must tell a message apart from an array, an id or "OK". Regions are wrapped in
 * RegionItem to add formatted date strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Zenlanix;
using Zenlanix.Fleet.Services.Customer;
using Newtonsoft.Json;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services;

namespace WeltaVex.Contractor.Site.SystemSettings
{
    public class CustomerProviderBasePage : ContractorBasePage
    {
        /// <summary>
        /// True only when a session exists and its user ID appears in Helper.DevAccounts, compared
        /// case-insensitively; with no session it is false.
        /// </summary>
        protected bool IsDev
        {
            get
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    if (Helper.DevAccounts.Contains(cur_session.User.ID, StringComparer.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The method name is matched case-insensitively through ToUpper. A null or unknown name
        /// leaves result null, so the client receives the JSON literal null.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object result = null;
            try
            {
                if (methodName != null)
                {
                    switch (methodName.ToUpper())
                    {
                        case "GETCUSTOMERLOCATIONS":
                            result = GetCustomerLocations();
                            break;
                        case "SAVECUSTOMERLOCATION":
                            result = SaveCustomerLocation();
                            break;
                        case "DELETECUSTOMERLOCATION":
                            result = DeleteCustomerLocation();
                            break;
                        case "GETDEPARTMENTS":
                            result = GetDepartments();
                            break;
                        case "SAVEDEPARTMENT":
                            result = SaveDepartment();
                            break;
                        case "DELETEDEPARTMENT":
                            result = DeleteDepartment();
                            break;
                        case "GETREGIONS":
                            result = GetRegions();
                            break;
                        case "SAVEREGION":
                            result = SaveRegion();
                            break;
                        case "DELETEREGION":
                            result = DeleteRegion();
                            break;
                        case "GETSYSTEMPARAMS":
                            result = GetSystemParams();
                            break;
                        case "SETSYSTEMPARAMS":
                            result = SetSystemParams();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                result = e.Message;
                SystemParams.WriteLog("Error", "CustomerProvider.ProcessRequest", e.Message, e.ToString());
            }
            string json = JsonConvert.SerializeObject(result);
            Response.Write(json);
            // Ending the response here stops the page from rendering any further output after the
            // JSON.
            Response.End();
        }

        private object GetCustomerLocations()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    var client = this.CreateClient<CustomerProvider>();
                    var locs = client.GetLocations(SystemParams.CompanyID);

                    // Builds a two-level list: roots (PId <= 0) sorted by name, each followed
                    // directly by its own children sorted by name. For example, roots North (ID 1)
                    // and East (ID 2) plus Depot (PId 1) give East, North, Depot. Entries whose
                    // parent is not a root are not included.
                    var plocs = locs.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<CustomerLocation> lst = new List<CustomerLocation>();
                    foreach (var ploc in plocs)
                    {
                        lst.Add(ploc);
                        lst.AddRange(locs.Where(d => d.PId == ploc.ID).OrderBy(d => d.Name));
                    }

                    return lst.ToArray();
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object SaveCustomerLocation()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    // ClientData carries the location as JSON, while an optional logo arrives as
                    // the first uploaded file. Any other files are ignored.
                    string str_loc = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    HttpPostedFile logo = null;
                    byte[] logo_bytes = null;
                    if (Request.Files.Count > 0)
                    {
                        logo = Request.Files[0];
                        logo_bytes = ConvertFile2bytes(logo);
                    }

                    var loc = JsonConvert.DeserializeObject<CustomerLocation>(str_loc);
                    var client = this.CreateClient<CustomerProvider>();
                    var id = loc.ID;
                    // An ID of -1 marks a new location. The ID returned by AddLocation is kept so
                    // that a logo sent with a new location is attached to the record just created.
                    if (id == -1) id = client.AddLocation(SystemParams.CompanyID, loc);
                    else client.UpdateLocation(SystemParams.CompanyID, loc);
                    if (logo_bytes != null) client.ChangeLocationLOGO(SystemParams.CompanyID, id, logo_bytes);

                    return "OK";
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object DeleteCustomerLocation()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    string str_id = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    // If the text is not a number, TryParse overwrites the -1 with 0, so "abc"
                    // results in DeleteLocation being called with id 0.
                    int id = -1;
                    int.TryParse(str_id, out id);

                    var client = this.CreateClient<CustomerProvider>();
                    client.DeleteLocation(SystemParams.CompanyID, id);

                    // An empty array serializes to [], which tells the client the call succeeded.
                    return new string[0];
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object GetDepartments()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    var client = this.CreateClient<CustomerProvider>();
                    var deps = client.GetAllDepartments(SystemParams.CompanyID);

                    // Uses the same root-then-children ordering as GetCustomerLocations, matching
                    // children to their parent through Id rather than ID.
                    var pdeps = deps.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<DepartmentInfo> lst = new List<DepartmentInfo>();
                    foreach (var pdep in pdeps)
                    {
                        lst.Add(pdep);
                        lst.AddRange(deps.Where(d => d.PId == pdep.Id).OrderBy(d => d.Name));
                    }

                    return lst.ToArray();
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object SaveDepartment()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    string str_loc = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    var dep = JsonConvert.DeserializeObject<DepartmentInfo>(str_loc);
                    var client = this.CreateClient<CustomerProvider>();
                    // Unlike locations, any Id of 0 or below counts as new here. AddNewDepartment
                    // returns the stored department, so the response carries the new Id the client
                    // needs.
                    if (dep.Id > 0) client.UpdateDepartment(SystemParams.CompanyID, dep);
                    else dep = client.AddNewDepartment(SystemParams.CompanyID, dep);

                    return dep.Id;
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object DeleteDepartment()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    string str_id = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    int id = -1;
                    int.TryParse(str_id, out id);

                    var client = this.CreateClient<CustomerProvider>();
                    client.DeleteDepartment(SystemParams.CompanyID, id);

                    return new string[0];
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object GetRegions()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    var client = this.CreateClient<CustomerProvider>();
                    var regions = client.GetRegions(SystemParams.CompanyID);
                    // A null or empty result becomes an empty array, so the client gets [] instead
                    // of null.
                    if (regions == null || regions.Length == 0) return new RegionItem[0];

                    List<RegionItem> lst = new List<RegionItem>();
                    foreach (var r in regions)
                    {
                        var ri = new RegionItem();
                        // Each RegionInfo is copied into a RegionItem so that the JSON also
                        // carries the formatted date string properties.
                        Helper.CloneProperty(ri, r);
                        lst.Add(ri);
                    }

                    return lst.ToArray();
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object SaveRegion()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    string str_loc = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    var reg = JsonConvert.DeserializeObject<RegionInfo>(str_loc);
                    var client = this.CreateClient<CustomerProvider>();
                    // Ids above 0 update an existing region and all others add a new one. No id is
                    // returned either way, so the client must reload to learn a new region's Id.
                    if (reg.Id > 0) client.UpdateRegion(SystemParams.CompanyID, reg);
                    else client.AddNewRegion(SystemParams.CompanyID, reg);

                    return new string[0];
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object DeleteRegion()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    string str_id = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    int id = -1;
                    int.TryParse(str_id, out id);

                    var client = this.CreateClient<CustomerProvider>();
                    // As in DeleteCustomerLocation, unparsable input reaches the service as id 0.
                    client.DeleteRegion(SystemParams.CompanyID, id);

                    return new string[0];
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object GetSystemParams()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                if (cur_session != null)
                {
                    var client = this.CreateClient<CustomerProvider>();
                    var sps = client.GetSystemParams(SystemParams.CompanyID);
                    // An empty or null parameter set is normalised to an empty array for the
                    // client.
                    if (sps == null || sps.Length == 0) return new StringKeyValue[0];

                    return sps;
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private object SetSystemParams()
        {
            try
            {
                var cur_session = GetCurrentLoginSession();
                // Besides a session, the caller must be a dev account. A logged-in user who is not
                // a dev account also gets the "not login." message.
                if (cur_session != null && IsDev)
                {
                    string str_para = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    // ClientData must be a JSON string array whose first two elements are passed
                    // in order. A shorter array throws IndexOutOfRangeException, and its message
                    // is returned.
                    var para = JsonConvert.DeserializeObject<string[]>(str_para);
                    var client = this.CreateClient<CustomerProvider>();
                    client.SetSystemParams(SystemParams.CompanyID, para[0], para[1]);

                    return "OK";
                }
                throw new Exception("not login.");
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

    /// <summary>
    /// Adds read-only string forms of the nullable region dates for display. ToShortDateString
    /// follows the server's current culture, and a missing date becomes an empty string.
    /// </summary>
    class RegionItem : RegionInfo
    {
        public string StartDateStr
        {
            get
            {
                return StartDate.HasValue ? StartDate.Value.ToShortDateString() : "";
            }
        }

        public string EndDateStr
        {
            get
            {
                return EndDate.HasValue ? EndDate.Value.ToShortDateString() : "";
            }
        }

        public string ProjectedEndDateStr
        {
            get
            {
                return ProjectedEndDate.HasValue ? ProjectedEndDate.Value.ToShortDateString() : "";
            }
        }
    }
}
