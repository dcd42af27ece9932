/*
 * Handles the work order page's data requests. Most handlers take their input from the
 * "ClientData" form field, check for a current login session, call the user, customer or work
 * order services, and return an object. The requests cover an asset's contacts, emailing a work
 * order link, filter lists, per-user saved defaults and collapsed state, invoice numbers and
 * internal comments. Every method catches any exception and returns its message as a string in the
 * same return slot, so the caller can get either data or error text. Location and department lists
 * are flattened into a two-level order: each root is followed by its direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using Zenlanix.Data;
using Zenlanix.Standard;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using ContactTypes = WeltaVex.Contractor.Users.ContactTypes;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;


namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        /// <summary>
        /// Takes ClientData as an asset ID and returns the users linked to that asset, with each
        /// mobile number rewritten through PhoneNumber.PreparePhonenumber. Without a session it
        /// returns an empty array rather than an error.
        /// </summary>
        private object GetMachineContacts()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    // Convert.ToInt64 throws FormatException on non-numeric ClientData; the catch
                    // below turns that into the returned message.
                    UserInfo[] contacts = UserManagement.GetUsersByAssetID(session.SessionID, Convert.ToInt64(clientObjString), SystemParams.CompanyID);                    
                    foreach (UserInfo contact in contacts)
                    {
                        // The Mobile value is changed in place on the returned objects, so the
                        // caller only ever sees the prepared form.
                        contact.Mobile = PhoneNumber.PreparePhonenumber(contact.Mobile);
                    }
                    return contacts;
                }
                else
                {
                    return new UserInfo[0];
                }
            }
            catch (Exception ex)
            {
                // Errors come back as a plain string instead of a UserInfo array, so the caller
                // must check the type of the result.
                return ex.Message;
            }
        }

        /// <summary>
        /// Emails a work order link to the chosen contacts. ClientData carries three fields split
        /// on 'ª': the work order ID, a JSON array of contacts and the remarks, and each is
        /// HTML-decoded. For example, "42ª[...]ªCheck brakes" gives ID 42 and the remarks "Check
        /// brakes". With fewer than three fields the indexing throws, and the exception message is
        /// returned.
        /// </summary>
        private object SendWorkOrder()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    string[] clientObjs = clientObjString.Split('ª');
                    string workOrderID = System.Web.HttpUtility.HtmlDecode(clientObjs[0]);
                    string contactInfoList = System.Web.HttpUtility.HtmlDecode(clientObjs[1]);
                    string remarks = System.Web.HttpUtility.HtmlDecode(clientObjs[2]);

                    Zenlanix.Standard.StringKeyValue[] contacts = JsonConvert.DeserializeObject<Zenlanix.Standard.StringKeyValue[]>(contactInfoList);
                    // A null or empty contact list fails here, before any link is built or the
                    // service is called.
                    if (contacts == null || contacts.Length == 0) return FailedResult;

                    // Parsing to long first means the link below holds canonical digits, e.g.
                    // "0042" becomes "42".
                    long id = Convert.ToInt64(workOrderID);
                    string url = Context.Request.Url.AbsoluteUri;
                    // The base keeps everything before the last "/Maintenance" segment, found
                    // case-insensitively. If the request path has no such segment, LastIndexOf
                    // gives -1, Substring throws, and the catch returns the message.
                    string link = url.Substring(0, url.LastIndexOf("/Maintenance", StringComparison.OrdinalIgnoreCase));
                    // The jump parameter is the text "jt=woe;woid=<id>" encoded as UTF-8 and then
                    // as Base64. For ID 42 the encoded text is "jt=woe;woid=42".
                    link = link + "/jump.aspx?p=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("jt=woe;woid=" + id.ToString()));

                    WorkOrderProvider woProvider = CreateClient<WorkOrderProvider>();
                    woProvider.SendWorkOrderEmail(SystemParams.CompanyID, id, remarks, link, contacts);

                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds every list the filter panel needs: asset groups, locations, departments, service
        /// advisors, order types and statuses. Each key/value list is sorted by its display text.
        /// Without a session it returns an empty FilterDataSourceItem instead of a failure.
        /// </summary>
        private object GetFilterDataSource()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    FilterDataSourceItem items = new FilterDataSourceItem();

                    // Only groups returned for the current user's UID are offered.
                    MachineGroup[] groups = MachineManagement.GetMachineGroupsByUser(session.User.UID, null);
                    List<StringKeyValue> kvs = new List<StringKeyValue>();
                    foreach (var dr in groups)
                    {
                        StringKeyValue kv = new StringKeyValue();
                        kv.Key = dr.GroupID;
                        kv.Value = dr.GroupName;
                        kvs.Add(kv);
                    }
                    // Groups are sorted by name, not by ID, so their key order is not stable
                    // against renames.
                    items.AssetGroups = kvs.OrderBy(m => m.Value).ToArray();

                    CustomerProvider cProvider = CreateClient<CustomerProvider>();
                    CustomerLocation[] locs = cProvider.GetLocations(SystemParams.CompanyID);
                    // Roots are locations with PId of zero or less, sorted by name, and each root
                    // is followed by its direct children sorted by name. With roots A (ID 1) and B
                    // (ID 2) and children Z and Y under 1, the result is A, Y, Z, B. An item whose
                    // parent is not a root never appears.
                    var plocs = locs.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<CustomerLocation> locations = new List<CustomerLocation>();
                    foreach (CustomerLocation ploc in plocs)
                    {
                        locations.Add(ploc);
                        // Locations are matched to their parent through ID; departments below use
                        // Id.
                        locations.AddRange(locs.Where(d => d.PId == ploc.ID).OrderBy(d => d.Name));                       
                    }
                    items.Locations = locations.ToArray();

                    DepartmentInfo[] deps = cProvider.GetAllDepartments(SystemParams.CompanyID);
                    var pdeps = deps.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<DepartmentInfo> departments = new List<DepartmentInfo>();
                    foreach (DepartmentInfo pdep in pdeps)
                    {
                        departments.Add(pdep);
                        departments.AddRange(deps.Where(d => d.PId == pdep.Id).OrderBy(d => d.Name));
                    }
                    items.Departments = departments.ToArray();

                    List<StringKeyValue> advisorKvs = new List<StringKeyValue>();
                    // All users are fetched and then filtered in memory to those with ContactType
                    // ServicAdvisor.
                    UserInfo[] users = UserManagement.GetUsers(null, null);
                    foreach (var dr in users.Where(u => u.ContactType == ContactTypes.ServicAdvisor))
                    {
                        StringKeyValue kv = new StringKeyValue();
                        // Advisor keys are lowercased IIDs, so any match against them must also
                        // use lowercase.
                        kv.Key = dr.IID.ToLower();
                        kv.Value = dr.DisplayName;
                        advisorKvs.Add(kv);
                    }
                    items.Advisors = advisorKvs.OrderBy(m => m.Value).ToArray();

                    List<StringKeyValue> typeKvs = new List<StringKeyValue>();
                    WorkOrderProvider woProvider = CreateClient<WorkOrderProvider>();
                    // A null list of types is replaced with an empty one, and each type string
                    // serves as both key and label.
                    string[] orderTypes = woProvider.GetWorkOrderTypes(SystemParams.CompanyID) ?? new string[0];
                    foreach (string woType in orderTypes)
                    {
                        StringKeyValue kv = new StringKeyValue();
                        kv.Key = woType;
                        kv.Value = woType;
                        typeKvs.Add(kv);
                    }
                    items.OrderTypes = typeKvs.OrderBy(m => m.Value).ToArray();

                    List<StringKeyValue> statusKvs = new List<StringKeyValue>();
                    // Unlike the types, a null status array is not replaced, so the loop below
                    // would throw and the whole call would return the exception message.
                    WorkOrderStatus[] orderStatuses = woProvider.GetWorkOrderStatuses(SystemParams.CompanyID);
                    foreach (WorkOrderStatus status in orderStatuses)
                    {
                        StringKeyValue kv = new StringKeyValue();
                        // A status key is its numeric Id as text, while the sort order follows
                        // Name.
                        kv.Key = status.Id.ToString();
                        kv.Value = status.Name;
                        statusKvs.Add(kv);
                    }
                    items.Statuses = statusKvs.OrderBy(m => m.Value).ToArray();

                    return items;
                }
                else
                {
                    return new FilterDataSourceItem();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
               
        /// <summary>
        /// Returns only the locations and departments, flattened in the same root-then-children
        /// order as in GetFilterDataSource. The other filter properties stay at their defaults.
        /// </summary>
        private object GetLocationsAndDepartments()
        {
            try
            {
                Zenlanix.Fleet.Services.User.LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    FilterDataSourceItem items = new FilterDataSourceItem();

                    CustomerProvider cProvider = CreateClient<CustomerProvider>();
                    CustomerLocation[] locs = cProvider.GetLocations(SystemParams.CompanyID);
                    var plocs = locs.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<CustomerLocation> locations = new List<CustomerLocation>();
                    foreach (CustomerLocation ploc in plocs)
                    {
                        locations.Add(ploc);
                        locations.AddRange(locs.Where(d => d.PId == ploc.ID).OrderBy(d => d.Name));
                    }
                    items.Locations = locations.ToArray();

                    DepartmentInfo[] deps = cProvider.GetAllDepartments(SystemParams.CompanyID);
                    var pdeps = deps.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<DepartmentInfo> departments = new List<DepartmentInfo>();
                    foreach (DepartmentInfo pdep in pdeps)
                    {
                        departments.Add(pdep);
                        departments.AddRange(deps.Where(d => d.PId == pdep.Id).OrderBy(d => d.Name));
                    }
                    items.Departments = departments.ToArray();

                    return items;
                }
                else
                {
                    return new FilterDataSourceItem();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the flattened department array by itself, roots by name, each followed by its
        /// direct children by name.
        /// </summary>
        private object GetDepartments()
        {
            try
            {
                Zenlanix.Fleet.Services.User.LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    CustomerProvider cProvider = CreateClient<CustomerProvider>();
                    DepartmentInfo[] deps = cProvider.GetAllDepartments(SystemParams.CompanyID);
                    var pdeps = deps.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<DepartmentInfo> departments = new List<DepartmentInfo>();
                    foreach (DepartmentInfo pdep in pdeps)
                    {
                        departments.Add(pdep);
                        departments.AddRange(deps.Where(d => d.PId == pdep.Id).OrderBy(d => d.Name));
                    }
                    return departments.ToArray();
                }
                else
                {
                    return new DepartmentInfo[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the flattened location array by itself, in the same two-level order as the
        /// departments.
        /// </summary>
        private object GetLocations()
        {
            try
            {
                Zenlanix.Fleet.Services.User.LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    CustomerProvider cProvider = CreateClient<CustomerProvider>();
                    CustomerLocation[] locs = cProvider.GetLocations(SystemParams.CompanyID);
                    var plocs = locs.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<CustomerLocation> locations = new List<CustomerLocation>();
                    foreach (CustomerLocation ploc in plocs)
                    {
                        locations.Add(ploc);
                        locations.AddRange(locs.Where(d => d.PId == ploc.ID).OrderBy(d => d.Name));
                    }
                    return locations.ToArray();
                }
                else
                {
                    return new CustomerLocation[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Stores the HTML-decoded ClientData exactly as given under the user parameter
        /// "WorkOrderDefault", with no validation. GetWorkOrderDefault later parses it as JSON.
        /// </summary>
        private string SetWorkOrderDefault()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    clientObjString = System.Web.HttpUtility.HtmlDecode(clientObjString);
                    UserParams.SetStringParameter(session.User.UID, "WorkOrderDefault", clientObjString);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads back the saved "WorkOrderDefault" text and parses it into a WorkOrderDefaultItem.
        /// </summary>
        private object GetWorkOrderDefault()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    clientObjString = HttpUtility.HtmlDecode(clientObjString);
                    string clientObjVal = UserParams.GetStringParameter(session.User.UID, "WorkOrderDefault");
                    WorkOrderDefaultItem item = null;
                    try
                    {
                        // An empty stored value skips parsing, and the empty catch turns malformed
                        // JSON into a null result instead of an error string.
                        if (!string.IsNullOrEmpty(clientObjVal)) item = JsonConvert.DeserializeObject<WorkOrderDefaultItem>(clientObjVal);
                    }
                    catch { }
                    return item;
                }
                else
                {
                    // With no session this returns null, unlike the handlers that return empty
                    // arrays.
                    return null;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the HTML-decoded ClientData as the user's "WorkOrderCollapsed" value;
        /// GetWorkOrderCollapsed reads it back as a key/value array.
        /// </summary>
        private string SetWorkOrderCollapsed()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    clientObjString = System.Web.HttpUtility.HtmlDecode(clientObjString);
                    UserParams.SetStringParameter(session.User.UID, "WorkOrderCollapsed", clientObjString);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetWorkOrderCollapsed()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    clientObjString = HttpUtility.HtmlDecode(clientObjString);
                    string clientObjVal = UserParams.GetStringParameter(session.User.UID, "WorkOrderCollapsed");                    
                    StringKeyValue[] cItems = null;
                    // There is no inner catch here, so malformed stored JSON comes back as an
                    // exception message rather than null.
                    if (!string.IsNullOrEmpty(clientObjVal)) cItems = JsonConvert.DeserializeObject<StringKeyValue[]>(clientObjVal);
                    return cItems;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Passes ClientData to WorkOrderManager.GetInvoiceNumber as it arrives, without
        /// HTML-decoding, using the data database connection. Without a session it returns an empty
        /// string array.
        /// </summary>
        private object GetInvoiceNumber()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    return new WorkOrderManager(SystemParams.DataDbConnectionString).GetInvoiceNumber(clientObjString);
                }
                else
                {
                    return new string[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Takes ClientData as a work order ID and returns that order's internal text messages,
        /// each copied into a TextMessageClient.
        /// </summary>
        private object GetComments()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientObjString = Request.Form["ClientData"];
                    WorkOrderProvider woProvider = CreateClient<WorkOrderProvider>();
                    TextMessage[] messages = woProvider.GetInternalTextMessages(SystemParams.CompanyID, Convert.ToInt64(clientObjString));
                    List<TextMessageClient> tml = new List<TextMessageClient>();
                    foreach (TextMessage tmsg in messages)
                    {
                        TextMessageClient tm = new TextMessageClient();
                        // Helper.CloneProperty gets the new object and the source message.
                        // Participants are then appended separately through the Participator list.
                        Helper.CloneProperty(tm, tmsg);
                        ((TextMessage)tm).Participator.AddRange(tmsg.Participator);
                        tml.Add(tm);
                    }
                    return tml.ToArray();
                }
                else
                {
                    return new TextMessageClient[0];
                }
            }
            catch (Exception ex)
            {
                // This is the only handler that logs the exception before returning its message.
                base.AddLog("ERROR", "WorkOrderBasePage.GetComments", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
    }
}
