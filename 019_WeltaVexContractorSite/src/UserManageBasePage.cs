/*
 * Answers the user-administration page's client requests. ProcessRequest maps an upper-cased
 * method name to a private handler, serializes whatever that handler returns with Json.NET and
 * writes it as the entire response. Handlers read the posted "ClientData" field, which is plain
 * text, a JSON value or parts joined by 'ª', plus any uploaded file, and then call service clients
 * from CreateClient or the Users and Machines management classes. AllowCurrentLoginSessionEnter
 * admits only sessions whose stored user ranks at least CompanyAdministrator. Bulk import takes
 * two calls: GetImportUserColumns returns a spreadsheet's headings so the client can map them,
 * then ImportUsers turns each row into a user through ConvertToUserItem, which caches name-to-ID
 * lookup tables in instance fields. Many handlers report failure by returning an exception message
 * as the result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Data;
using Zenlanix.ServiceModel;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.JobSite;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models.Schedule;
using System.Drawing.Printing;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;
using MessageType = Zenlanix.Fleet.Services.MessageType;

namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Page base whose only entry point is ProcessRequest. Derived pages pass it a method name, and
    /// every other member here is a helper reached from that switch.
    /// </summary>
    public class UserManageBasePage : ContractorBasePage
    {
        /// <summary>
        /// Matches methodName case-insensitively by upper-casing it. A null or unknown name leaves
        /// returnData null, and Json.NET then writes the text null. A handler's return value goes
        /// to the client exactly as returned, so an error string and a data array reach the client
        /// the same way and the client must tell them apart.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object returnData = null;
            string responseString = null;

            try
            {
                if (methodName != null)
                {
                    switch (methodName.ToUpper())
                    {
                        case "GETUSERS":
                            returnData = GetUsers();
                            break;
                        case "EDITUSER":
                            returnData = SaveUser(false);
                            break;
                        case "ADDUSER":
                            returnData = SaveUser(true);
                            break;
						case "UPDATEUSER":
							returnData = UpdateUser();
							break;
						case "DELETEUSER":
							returnData = DeleteUser();
							break;
						case "RESETPASSWORD":
							returnData = ResetPassword();
							break;
						case "GETASSETTYPES":
							returnData = GetAssetTypes();
							break;
                        case "GETUSERASSIGNEDJOBSITES":
                            returnData = GetUserAssignedJobsites();
                            break;
                        case "COPYUSERBYIID":
                            returnData = CopyUser();
                            break;
                        case "GETFEATURESDEFINEDONUSER":
                            returnData = GetFeaturesDefinedOnUser();
                            break;
                        case "GETUSERMACHINEGROUP":
                            returnData = GetUserMachineGroup();
                            break;
                        case "GETSELECTEDMACHINES":
							returnData = GetSelectedMachines();
							break;
                        case "GETSELECTEDJOBSITES":
                            returnData = GetSelectedJobsites();
                            break;
                        case "SAVECONTACTMACHINES":
                            returnData = SaveContactMachines();
                            break;
                        case "SAVECONTACTJOBSITES":
                            returnData = SaveContactJobsites();
                            break;
                        case "GETFEATURESMOUDULES":
                            returnData = GetFeaturesMoudules();
                            break;
                        case "SAVEUSERMACHINEGROUP":
                            returnData = SaveUserMachineGroup();
                            break;
                        case "GETIMPORTUSERCOLUMNS":
                            returnData = GetImportUserColumns();
                            break;
                        case "GETUSERINFO":
                            returnData = GetUserInfo();
                            break;
						case "GETMACHINELIST":
							returnData = GetMachineList();
							break;
                        case "GETALLGROUPS":
                            returnData = GetAllGroups();
                            break;
                        case "GETMACHINETYPES":
							// Refreshes the machine-type cache before reading it, so types added
							// since the last load are included. Returns only ID and Name, sorted
							// by Name.
							Machines.MachineManagement.RefreshMachineTypes();
							returnData = Machines.MachineManagement.GetMachineTypes().OrderBy(m => m.Name).Select(t => new { ID = t.ID, Name = t.Name }).ToArray();
							break;
                        case "IMPORTUSERS":
                            returnData = ImportUsers();
                            break;
                        case "GETLOCATIONSANDDEPARTMENTS":
                            returnData = GetLocationsAndDepartments();
                            break;
                        case "GETJOBSITELIST":
                            returnData = GetJobsiteList();
                            break;
                        case "ASSIGNASSETSTOUSER":
                            returnData = AssignAssetsToUser();
                            break;
                        case "GETSELECTEDASSETS":
                            returnData = GetSelectedAssets();
                            break;
                        case "REMOVEASSIGNEDASSETSFROMUSER":
                            returnData = RemoveAssignedAssetsFromUser();
                            break;
                        case "GETLANGUAGES":
                            returnData = GetLanguages();
                            break;
                        case "GETMESSAGETYPES":
                            returnData = GetMessageTypes();
                            break;
                        case "GETASSETGROUPLIST":
                            returnData = GetAssetGroupList();
                            break;
                        case "GETSELECTEDASSETGROUPS":
                            returnData = GetSelectedAssetGroups();
                            break;
                        case "GETUSERASSIGNEDASSETGROUPS":
                            returnData = GetUserAssignedAssetGroups();
                            break;
                        case "GETUSERASSIGNEDASSETTYPES":
                            returnData = GetUserAssignedAssetTypes();
                            break;
                        case "GETGROUPSBYUSER":
                            returnData = GetGroupsByUser();
                            break;
                        case "SAVEUSERASSETTYPES":
                            returnData = SaveUserAssetTypes();
                            break;
                        case "GETSELECTEDASSETTYPES":
                            returnData = GetSelectedAssetTypes();
                            break;
                        case "GETFILTERTEMPLATES":
                            returnData = GetFilterTemplates();
                            break;
                        case "GETFILTERTEMPLATEITEM":
                            returnData = GetFilterTemplateItem();
                            break;
                        case "GETUSERADDITIONALATTRIBUTE":
                            returnData = GetUserAdditionalAttribute();
                            break;
                        case "UPDATEUSERADDITIONALATTRIBUTE":
                            returnData = UpdateUserAdditionalAttribute();
                            break;
                        case "GETIMPORTUSERPERMISSIONITEMS":
                            returnData = GetImportUserPermissionItems();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions that handlers let escape, such as those from DeleteUser and
                // ResetPassword, are logged and rethrown. Nothing is serialized or written for
                // that request.
                SystemParams.WriteLog("error", "ContactBasePage", e.Message, e.ToString());
                throw e;
            }

            // Serialization runs only when no exception escaped the switch. Response.End then
            // stops the page, so no other markup follows the JSON.
            responseString = JsonConvert.SerializeObject(returnData);

            Response.Write(responseString);
            Response.End();
        }
        private object CopyUser()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                try
                {
                    string copyUseriid = System.Web.HttpUtility.HtmlDecode(Request.Form["CopyUserIID"]);
                    string username = System.Web.HttpUtility.HtmlDecode(Request.Form["UserID"]);
                    string displayName = System.Web.HttpUtility.HtmlDecode(Request.Form["UserName"]);
                    string pwd = System.Web.HttpUtility.HtmlDecode(Request.Form["PWD"]);
                    string mobile = System.Web.HttpUtility.HtmlDecode(Request.Form["Mobile"]);
                    string fob = System.Web.HttpUtility.HtmlDecode(Request.Form["FOB"]);
                    UserQueryClient client = CreateClient<UserQueryClient>();
                    var result = client.CopyUser(SystemParams.CompanyID, copyUseriid, username, displayName, pwd, mobile, fob, login.User.UID);
                    try
                    {
                        // The Guid constructor throws on text that is not a GUID. The catch below
                        // uses that as the test that separates an IID reply from an error message
                        // sent back by the service.
                        Guid guid = new Guid(result);
                        return result;
                    }
                    catch (Exception)
                    {
                        return "@error@" + result;
                    }
                }
                catch (Exception ex)
                {
                    return "@error@" + ex.Message;
                }
            }
            return "";
        }
        /// <summary>
        /// Passes the decoded ClientData straight through as the user identifier and returns the
        /// stored attribute object. A service failure returns the exception's message text.
        /// </summary>
        private object GetUserAdditionalAttribute()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                try
                {
                    string clientData = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    UserQueryClient client = CreateClient<UserQueryClient>(SystemParams.CompanyID);
                    return client.GetUserAdditionalAttribute(clientData);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return "";
        }

        /// <summary>
        /// ClientData is a JSON array of two strings: [0] the target user's IID and [1] a
        /// JSON-encoded UserAdditionalAttribute. Returns an empty string on success and also when
        /// nobody is logged in. Only a failure returns text, the exception's message. An array
        /// shorter than two elements fails at the index and produces that message.
        /// </summary>
        private object UpdateUserAdditionalAttribute()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                try
                {
                    string clientData = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    string[] kvs = JsonConvert.DeserializeObject<string[]>(clientData);
                    UserAdditionalAttribute param = JsonConvert.DeserializeObject<UserAdditionalAttribute>(kvs[1]);
                    // Overwrites any UserIID in the posted object with the array's first element,
                    // so the stored record always belongs to the user named in kvs[0].
                    param.UserIID = kvs[0];
                    UserQueryClient client = CreateClient<UserQueryClient>(SystemParams.CompanyID);
                    client.UpdateUserAdditionalAttribute(kvs[0], param);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the feature permissions stored for the user whose IID is the raw, undecoded
        /// ClientData, grouped by module through GetFeaturesDefined. Without a session it returns
        /// an empty array.
        /// </summary>
        private object GetFeaturesDefinedOnUser()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string useriid = Request.Form["ClientData"];
                    return GetFeaturesDefined(useriid);
                }
                return new FeatureModuleItem[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Groups the user's stored (feature, permissions) pairs by module and drops every pair
        /// whose module or feature ID is in the skip lists. Modules appear in the order their first
        /// feature is met. Example: pairs (module 200, feature 201), (module 500, feature 501),
        /// (module 200, feature 202) give two items, module 200 holding features 201 and 202 and
        /// module 500 holding 501. No data, or nothing left after filtering, gives an empty array.
        /// </summary>
        private FeatureModuleItem[] GetFeaturesDefined(string useriid)
        {
            PermissionProvider client = CreateClient<PermissionProvider>();
            Tuple<Feature, Permissions[]>[] items = client.GetFeaturesDefinedOnUser(SystemParams.CompanyID, useriid);
            if (items == null || items.Length == 0)
                return new FeatureModuleItem[] { };
            List<FeatureModuleItem> list = new List<FeatureModuleItem>();
			// The same two skip lists appear in GetUserPermissions and
			// GetImportUserPermissionItems. Keep all three alike, or the page will show, import
			// and save different sets of features.
			List<int> notincludedModules = new List<int>() { 100, 300, 350,450, 700 };
            List<int> notincludedFeatures = new List<int>() { 603, 240 };
            foreach (var feature in items)
            {				
				if (notincludedModules.Contains(feature.Item1.ModuleId))
				{
					continue;
				}

                if (notincludedFeatures.Contains(feature.Item1.Id))
                {
                    continue;
                }

                // Linear search for the module item already built for this feature. The lists are
                // short, so each feature is compared with every module item collected so far.
                FeatureModuleItem module = list.FirstOrDefault(m => m.Module.Id == feature.Item1.ModuleId);
                if (module == null)
                {
                    module = new FeatureModuleItem();
                    // The Features list already exists through its property initializer, so a new
                    // module item can take its first feature at once.
                    module.Module = FeatureModule.GetModule(feature.Item1.ModuleId);
                    module.Features.Add(feature);

                    list.Add(module);
                }
                else
                    module.Features.Add(feature);
            }

            return list.ToArray();
        }

		/// <summary>
		/// Runs the base check first and rejects the session if that fails. It then reloads the
		/// acting user from UserManagement by session UID instead of relying on the session's copy,
		/// so a demotion saved since login takes effect on the next request. The comparison depends
		/// on the ordering of the UserTypes values: CompanyAdministrator and every type that
		/// compares above it are admitted.
		/// </summary>
		protected override bool AllowCurrentLoginSessionEnter(LoginSession loginsession)
		{
			bool enteroi = base.AllowCurrentLoginSessionEnter(loginsession);
			if (!enteroi)
			{
				return false;
			}

            var session = GetCurrentLoginSession();
            if (session == null || session.User == null)
            {
                return false;
            }

            Users.UserInfo user = Users.UserManagement.GetUserByIID(session.User.UID);
            return user != null && user.UserType >= Users.UserTypes.CompanyAdministrator;
		}

		/// <summary>
		/// Always true for this page. Read by the base page when it decides what to do with a
		/// session that AllowCurrentLoginSessionEnter rejects.
		/// </summary>
		protected override bool ThrowIfNotAllowed
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// ClientData is a JSON array of StringKeyValue in which Key names a user field, feature ID
        /// or message-type ID and Value names the spreadsheet column holding it. Only the first
        /// uploaded file is read. Returns the number of rows that were saved. A row that throws is
        /// skipped silently and left out of that count, while a failure before the row loop returns
        /// the exception's message. The five service clients are created once and reused for every
        /// row.
        /// </summary>
        private object ImportUsers()
        {
            try
            {
                int updatedCount = 0;
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string clientData = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    StringKeyValue[] kvs = JsonConvert.DeserializeObject<StringKeyValue[]>(clientData);
                    HttpPostedFile file = null;
                    byte[] buffer = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        buffer = ConvertFile2bytes(file);
                    }
                    if (buffer != null)
                    {
                        // The second argument, 1, matches the one given to LoadExcelColumnHead in
                        // GetImportUserColumns. Keep them equal, or the headings the client mapped
                        // will not match the columns read here.
                        System.Data.DataTable dt = new ExportExcel.ImportFromExcel().LoadExcelData(buffer, 1);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            UserQueryClient client1 = CreateClient<UserQueryClient>();
                            ContactClient client2 = CreateClient<ContactClient>();
                            UserProfileProvider client3 = CreateClient<UserProfileProvider>();
                            PermissionProvider client4 = CreateClient<PermissionProvider>();
                            MessageProvider client5 = CreateClient<MessageProvider>();

                            foreach (System.Data.DataRow dr in dt.Rows)
                            {
                                try
                                {
                                    // Each row is resolved against existing users by its ID
                                    // column, so re-importing a sheet updates the same accounts
                                    // rather than creating duplicates. A result without an ID, as
                                    // happens when no column is mapped to "ID", is skipped and not
                                    // counted.
                                    Users.UserObject user = ConvertToUserItem(dr, kvs, login.User.UID);
                                    Users.UserInfo ui = user.UserInfo;
                                    if (string.IsNullOrEmpty(ui.ID))
                                    {
                                        continue;
                                    }

                                    // Clears every login permission for rows that are not users.
                                    // This runs before the administrator block below, so an
                                    // administrator row always ends with all four flags set,
                                    // whatever its IsUser cell says.
                                    if (!ui.IsUser)
                                    {
                                        ui.AllowLoginIntoFleetMobile = false;
                                        ui.AllowLoginIntoInspectMobile = false;
                                        ui.AllowLoginIntoPC = false;
                                        ui.AllowMobileBarcodeScanning = false;
                                    }

                                    // Imported LocalAdministrator rows are saved as
                                    // CompanyAdministrator. Because of this, the
                                    // feature-permission test further down never sees the
                                    // LocalAdministrator type on an imported row.
                                    if (ui.UserType == Users.UserTypes.CompanyAdministrator || ui.UserType == Users.UserTypes.LocalAdministrator)
                                    {
                                        ui.UserType = Users.UserTypes.CompanyAdministrator;
                                        ui.AllowLoginIntoFleetMobile = true;
                                        ui.AllowLoginIntoInspectMobile = true;
                                        ui.AllowLoginIntoPC = true;
                                        ui.AllowMobileBarcodeScanning = true;
                                    }

                                    UserAdditionalAttribute attr = null;
                                    string userIID = "";
                                    // An empty IID means ConvertToUserItem found no existing user
                                    // with this ID and kept the blank UserInfo it created, so the
                                    // row is added. Otherwise the stored user, overlaid with the
                                    // row's cells, is updated.
                                    if (string.IsNullOrWhiteSpace(ui.IID))
                                    {
                                        //add user
                                        if (string.IsNullOrWhiteSpace(ui.TransPass))
                                        {
                                            // A new user with no password cell gets a random
                                            // 32-character hex string: a GUID with its dashes
                                            // removed.
                                            ui.TransPass = Guid.NewGuid().ToString().Replace("-", "");
                                        }

                                        if (string.IsNullOrEmpty(ui.DisplayName))
                                        {
                                            // Display name falls back to the login ID, which
                                            // ConvertToUserItem has already checked is an e-mail
                                            // address.
                                            ui.DisplayName = ui.ID;
                                        }
                                        userIID = Users.UserManagement.AddUser(ui, ui.TransPass, login.User.UID, login.SessionID, Request.UserHostName, null);

                                        attr = new UserAdditionalAttribute();
                                        attr.WorkOrderFollower = ui.WorkOrderFollower;
                                        attr.ExcelExports = ui.ExcelExports;
                                        // Only new users are given AccessAllAssets. On the update
                                        // path the stored attribute is fetched and only its two
                                        // imported flags change, so an existing user's asset
                                        // access stays as it was.
                                        attr.AccessAllAssets = true;
                                    }
                                    else
                                    {
                                        userIID = ui.IID;
                                        Users.UserManagement.UpdateUserInfo(ui, login.User.UID, login.SessionID, Request.UserHostName, null);
                                        attr = client1.GetUserAdditionalAttribute(userIID);
                                        attr.WorkOrderFollower = ui.WorkOrderFollower;
                                        attr.ExcelExports = ui.ExcelExports;
                                    }

                                    // The landing page is written on both paths. For an update
                                    // with no LandingPage column, ConvertToUserItem has already
                                    // loaded the stored value, so writing it back changes nothing.
                                    Users.UserParams.SetStringParameter(userIID, "LandingPage", ui.LandingPage);
                                    client1.UpdateUserAdditionalAttribute(userIID, attr);

                                    // A null list means the column was not mapped or its cell was
                                    // empty, and stored assignments stay untouched. A non-empty
                                    // cell whose names all fail to match produces an empty array,
                                    // which is saved and so replaces the user's current groups,
                                    // locations or departments.
                                    if (ui.GroupIDs != null)
                                    {
                                        client2.SaveUserGroups(SystemParams.CompanyID, userIID, ui.GroupIDs);
                                    }

                                    if (ui.LocationIds != null)
                                    {
                                        client3.SaveUserLocations(SystemParams.CompanyID, userIID, ui.LocationIds);
                                    }

                                    if (ui.DepartmentIds != null)
                                    {
                                        client3.SaveUserDepartments(SystemParams.CompanyID, userIID, ui.DepartmentIds);
                                    }

                                    // After the promotion above, this passes only for rows whose
                                    // type ranks below CompanyAdministrator. Administrator rows
                                    // therefore keep their stored feature permissions. For an
                                    // existing user, Features holds the stored permissions with
                                    // the row's columns applied on top.
                                    if (user.Features != null && user.Features.Length > 0 && (user.UserInfo.UserType < Users.UserTypes.CompanyAdministrator || ui.UserType == Users.UserTypes.LocalAdministrator))
                                    {
                                        //only empower featurepermissions while the user(who modifies this user permission) is administrator or cadmin
                                        client4.UpdateFeaturesForUser(SystemParams.CompanyID, userIID, user.Features, login.User.UID);
                                    }

                                    // GetUserMessageTypes fills this list with one entry for every
                                    // defined message type, so it is empty only when no message
                                    // types are defined. Every saved row therefore rewrites its
                                    // message restrictions.
                                    if (user.MessageTypes != null && user.MessageTypes.Length > 0)
                                    {
                                        client5.UpdateMessageRestrictsForUser(SystemParams.CompanyID, userIID, user.MessageTypes);
                                    }

                                    // Counts rows only after all service calls succeed. A row that
                                    // fails partway can already have been added or updated and
                                    // still not be counted.
                                    updatedCount++;
                                }
                                catch (Exception)
                                {
                                    //continue for no problem
                                }
                            }
                        }
                    }
                }

                return updatedCount;
            }
            catch (Exception ex1)
            {
                return ex1.Message;
            }
        }

        /// <summary>
        /// Lookup tables built the first time a row needs them and then reused for every later row
        /// of the same page instance. Keys are lower-cased names, so matching ignores case.
        /// </summary>
        private Dictionary<string, int> departments = null;
        private Dictionary<string, int> locations = null;
        private Dictionary<string, string> groups = null;
        /// <summary>
        /// Landing-page lookups built from the importing administrator's available system app
        /// modules. landPages holds every module, home feature and sub-item title. commonlandPages
        /// holds the subset offered to accounts of type User.
        /// </summary>
        private Dictionary<string, string> landPages = null;
        private Dictionary<string, string> commonlandPages = null;
        /// <summary>
        /// Turns one spreadsheet row into a UserObject. When the row's ID matches an existing user,
        /// that user's stored info, permissions, message restrictions, attributes and landing page
        /// are the starting point, so unmapped columns keep their stored values. A new user starts
        /// as type Software with contact type Standard and "MapView.aspx" as landing page. Every
        /// mapped column is then applied in turn. Feature columns go through SetUserPermissions and
        /// message-type columns through SetMessageTypeRestrict, each of which replaces any earlier
        /// entry for the same ID.
        /// </summary>
        private Users.UserObject ConvertToUserItem(System.Data.DataRow dr, StringKeyValue[] kvs, string uid)
        {
            Users.UserObject u = new Users.UserObject();
            Users.UserInfo user = new Users.UserInfo();
            List<KeyValuePair<int, Permissions[]>> features = new List<KeyValuePair<int, Permissions[]>>();
            List<MessageRestrictInfo> msgTypes = new List<MessageRestrictInfo>();

            UserQueryClient client = CreateClient<UserQueryClient>();


            //if the ID column is missing, return an empty item; if the ID is invalid, throw exception
            {
                // The "ID" mapping is found without regard to case. A missing mapping or an empty
                // column name returns the UserObject before its UserInfo is set.
                StringKeyValue kv = kvs.FirstOrDefault(m => string.Compare(m.Key, "ID", true) == 0);
                if (kv == null || string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                {
                    return u;
                }

                // The DataRow indexer throws when the mapped column name does not exist in the
                // sheet, which fails the row in ImportUsers.
                user.ID = dr[kv.Value].ToString().Trim();
                // The login ID must pass Helper.IsEmail. A blank cell or a non-e-mail value
                // throws, and ImportUsers skips the row.
                if (string.IsNullOrEmpty(user.ID) || !Helper.IsEmail(user.ID))
                {
                    throw new Exception("User ID/Email Error.");
                }
                Users.UserInfo ou = Users.UserManagement.GetUserByID(user.ID);
                // An empty IID loads no stored restrictions, so a new user starts with
                // RestrictType 1 for every message type.
                msgTypes = GetUserMessageTypes(ou != null ? ou.IID : "");

                if (ou != null)
                {
                    // Replaces the blank UserInfo with the stored one. From here on user.IID is
                    // set, which sends ImportUsers down its update path.
                    user = ou;
                    features = GetUserPermissions(user.IID);

                    UserAdditionalAttribute tmpattr = client.GetUserAdditionalAttribute(user.IID);
                    user.WorkOrderFollower = tmpattr.WorkOrderFollower;
                    user.ExcelExports = tmpattr.ExcelExports;

                    user.LandingPage = Users.UserParams.GetStringParameter(user.IID, "LandingPage");
                }
                else
				{
					// Defaults for a new account. Each can be overwritten below by the UserType,
					// ContactType and LandingPage columns.
					user.UserType = Users.UserTypes.Software;
					user.ContactType = Users.ContactTypes.Standard;
					user.LandingPage = "MapView.aspx";
				}

				// UserType is read before the column loop, so its value is already known when
				// LandingPage is resolved, whatever the column order.
				kv = kvs.FirstOrDefault(m => string.Compare(m.Key, "UserType", true) == 0);

				try
				{
					// Enum.Parse accepts the type's name in any case, or its numeric text.
					// Example: "companyadministrator" gives CompanyAdministrator. A missing
					// mapping, a missing column or unparsable text throws into the empty catch and
					// leaves the type as it was.
					user.UserType = (Users.UserTypes)Convert.ToInt32(Enum.Parse(typeof(Users.UserTypes), dr[kv.Value].ToString().Trim(), true));
				}
				catch
				{

				}

                // Applies only to a new account whose final type is User. The default entries
                // listed next can still be replaced by the row's own columns for the same feature
                // IDs, because SetUserPermissions removes the earlier entry before adding.
                if (string.IsNullOrWhiteSpace(user.IID) && user.UserType == Users.UserTypes.User)
                {
                    //a new user of this type gets these features by default
                    var tfKeyValue = new KeyValuePair<int, Permissions[]>(100, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(200, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(210, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(220, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(230, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(600, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(800, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(900, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(253, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(254, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(255, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(256, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                    tfKeyValue = new KeyValuePair<int, Permissions[]>(257, new Permissions[] { Permissions.FullControl });
                    features.Add(tfKeyValue);
                }
            }

            // Applies every mapping in the order the client sent it. The ID and UserType keys
            // match no branch below and pass through without effect.
            foreach (var kv in kvs)
            {
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                {
                    continue;
                }

                // Only null or DBNull cells are skipped. A cell of empty text still reaches the
                // branches, so for example an empty DisplayName cell sets the name to "" and
                // ImportUsers then replaces it with the ID.
                if (dr[kv.Value] == DBNull.Value || dr[kv.Value] == null)
                {
                    continue;
                }

                if (string.Compare(kv.Key, "DisplayName", true) == 0)
                {
                    user.DisplayName = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "Password", true) == 0)
                {
                    user.TransPass = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "TextAddress", true) == 0)
                {
                    user.TextAddress = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "Mobile", true) == 0)
                {
                    user.Mobile = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "BusinessPhone", true) == 0)
                {
                    user.BusinessPhone = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "IsUser", true) == 0)
                {
                    // Helper.IsTrue decides which cell texts count as yes. The same call is used
                    // for every yes/no column in this loop.
                    user.IsUser = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "WebBrowserAccess", true) == 0)
                {
                    user.AllowLoginIntoPC = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "Inspect", true) == 0)
                {
                    user.AllowLoginIntoInspectMobile = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "FleetApp", true) == 0)
                {
                    user.AllowLoginIntoFleetMobile = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "MobileApp", true) == 0)
                {
                    user.AllowMobileBarcodeScanning = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "ContactType", true) == 0)
                {
                    // Contact types are matched by lower-cased display text. Any other text,
                    // including an empty cell, becomes Standard. Example: "Fleet Manager" becomes
                    // "fleet manager" and gives FleetManager.
                    string s = dr[kv.Value].ToString().Trim().ToLower();

                    switch (s)
                    {
                        case "driver":
                            user.ContactType = Users.ContactTypes.Driver;
                            break;
                        case "foreman":
                            user.ContactType = Users.ContactTypes.Foreman;
                            break;
                        case "inventory manager":
                            user.ContactType = Users.ContactTypes.InventoryManager;
                            break;
                        case "rental manager":
                            user.ContactType = Users.ContactTypes.RentalManager;
                            break;
                        case "service manager":
                            user.ContactType = Users.ContactTypes.ServiceManager;
                            break;
                        case "fleet manager":
                            user.ContactType = Users.ContactTypes.FleetManager;
                            break;
                        case "technician":
                            user.ContactType = Users.ContactTypes.Technician;
                            break;
                        case "advisor":
                            user.ContactType = Users.ContactTypes.Advisor;
                            break;
                        default:
                            user.ContactType = Users.ContactTypes.Standard;
                            break;
                    }
                }
                else if (string.Compare(kv.Key, "AssignedWorkOrders", true) == 0)
                {
                    user.AssignedWorkOrders = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "OptOutOfEmail", true) == 0)
                {
                    user.EmailOptOut = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "InspectEmail", true) == 0)
                {
                    user.InspectEmailList = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "TeamIntelligenceUser", true) == 0)
				{
					user.TeamIntelligenceUser = Helper.IsTrue(dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "FOB", true) == 0)
                {
                    user.FOB = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "LandingPage", true) == 0)
                {
                    // Resolves the landing page from a page or feature title as it appears in the
                    // app menu. Text that matches no title leaves the landing page unchanged,
                    // whether that is the stored value or the new-user default.
                    string s = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Built once, on the first row with a non-empty LandingPage cell. It uses
                        // the modules available to the importing administrator (uid), not to the
                        // imported user.
                        if (landPages == null)
                        {
                            landPages = new Dictionary<string, string>();
                            commonlandPages = new Dictionary<string, string>();
                            List<Users.AppModuleInfo> apps = Users.Acl.GetAvailableAppModuleInfos(uid).Where(t => t.ModuleType == Users.AppModuleType.System).ToList();
                            if (apps != null && apps.Count() > 0)
                            {
                                foreach (var item in apps)
                                {
                                    // Menu entries with these four IDs are placed in landPages
                                    // only. All other system entries also go into commonlandPages.
                                    if (item.ID == "250" || item.ID == "300" || item.ID == "350" || item.ID == "650")
                                    {
                                        //modules
                                        landPages.Add(item.Name.ToLower(), item.Url);
                                        // Sub-item titles are added only if not already present,
                                        // so the first module to list a title wins.
                                        if (item.SubItems != null && item.SubItems.Count() > 0)
                                        {
                                            //features under modules
                                            foreach (var f in item.SubItems)
                                            {
                                                // This one sub-item is never offered as a landing
                                                // page. The same check appears in the Home branch
                                                // below.
                                                if (f.FeatureID == 510 && f.ID == "nav_curfewmt")
                                                {
                                                    continue;
                                                }

                                                if (!landPages.ContainsKey(f.Title.ToLower()))
                                                {
                                                    landPages.Add(f.Title.ToLower(), f.Url);
                                               }
                                            }
                                        }                                        
                                    }
                                    else
                                    {
                                        //features under Home
                                        landPages.Add(item.Name.ToLower(), item.Url);
                                        // Dictionary.Add throws on a key already present, so two
                                        // system modules sharing a name make this row fail, and
                                        // the table stays half built for later rows.
                                        commonlandPages.Add(item.Name.ToLower(), item.Url);
                                        if (item.SubItems != null && item.SubItems.Count() > 0)
                                        {
                                            foreach (var f in item.SubItems)
                                            {
                                                if (f.FeatureID == 510 && f.ID == "nav_curfewmt")
                                                {
                                                    continue;
                                                }

                                                if (!landPages.ContainsKey(f.Title.ToLower()))
                                                {
                                                    landPages.Add(f.Title.ToLower(), f.Url);
                                                }

                                                // Only Home sub-items with these feature IDs can
                                                // become a User-type account's landing page.
                                                if (f.FeatureID == 100 || f.FeatureID == 200 || f.FeatureID == 210 || f.FeatureID == 220 || f.FeatureID == 230)
                                                {
                                                    if (!commonlandPages.ContainsKey(f.Title.ToLower()))
                                                    {  
                                                        commonlandPages.Add(f.Title.ToLower(), f.Url);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Accounts of type User may pick only common pages. Higher types pick from
                        // the full table. Any type that compares below User, such as a new account
                        // still on the Software default, keeps its current landing page.
                        if (user.UserType == Users.UserTypes.User)
                        {
                            if (commonlandPages.ContainsKey(s.ToLower().Trim()))
                            {
                                user.LandingPage = commonlandPages[s.ToLower().Trim()];
                            }
                        }
                        else if (user.UserType > Users.UserTypes.User)
                        {
                            if (landPages.ContainsKey(s.ToLower().Trim()))
                            {
                                user.LandingPage = landPages[s.ToLower().Trim()];
                            }
                        }

                    }
                }
                else if (string.Compare(kv.Key, "UserGroup", true) == 0)
                {
                    // Comma-separated group names, each trimmed and matched case-insensitively.
                    // Unknown names are dropped. Example: "Drivers, Yard" with only "drivers"
                    // known gives one group ID. If no name matches, the result is an empty array,
                    // and ImportUsers saves that empty list.
                    string s = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (groups == null)
                        {
                            // When two groups share a name, the later one overwrites the earlier,
                            // so a name resolves to the last group returned. Departments and
                            // locations below follow the same rule.
                            Users.UserGroupInfo[] gs = Users.UserManagement.GetGroups();
                            groups = new Dictionary<string, string>();
                            if (gs != null && gs.Length > 0)
                            {
                                foreach (var g in gs)
                                {
                                    if (groups.ContainsKey(g.Name.ToLower()))
                                    {
                                        groups[g.Name.ToLower()] = g.ID;
                                    }
                                    else
                                    {
                                        groups.Add(g.Name.ToLower(), g.ID);
                                    }
                                }
                            }
                        }

                        List<string> gids = new List<string>();
                        string[] strs = s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (strs != null && strs.Length > 0)
                        {
                            foreach (var ss in strs)
                            {
                                if (groups.ContainsKey(ss.ToLower().Trim()))
                                {
                                    gids.Add(groups[ss.ToLower().Trim()]);
                                }
                            }
                        }

                        user.GroupIDs = gids.ToArray();
                    }
                }
                else if (string.Compare(kv.Key, "Department", true) == 0)
                {
                    // Same comma-separated, case-insensitive matching as UserGroup, resolved
                    // against the company's departments and giving integer IDs.
                    string s = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (departments == null)
                        {
                            CustomerProvider customerClient = CreateClient<CustomerProvider>();
                            DepartmentInfo[] departmentInfos = customerClient.GetAllDepartments(SystemParams.CompanyID);
                            departments = new Dictionary<string, int>();

                            if (departmentInfos != null && departmentInfos.Length > 0)
                            {
                                foreach (var dept in departmentInfos)
                                {
                                    if (departments.ContainsKey(dept.Name.ToLower()))
                                    {
                                        departments[dept.Name.ToLower()] = dept.Id;
                                    }
                                    else
                                    {
                                        departments.Add(dept.Name.ToLower(), dept.Id);
                                    }
                                }
                            }
                        }

                        List<int> dids = new List<int>();
                        string[] strs = s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (strs != null && strs.Length > 0)
                        {
                            foreach (var ss in strs)
                            {
                                if (departments.ContainsKey(ss.ToLower().Trim()))
                                {
                                    dids.Add(departments[ss.ToLower().Trim()]);
                                }
                            }
                        }

                        user.DepartmentIds = dids.ToArray();
                    }
                }
                else if (string.Compare(kv.Key, "Location", true) == 0)
                {
                    // Same matching again, against the company's customer locations.
                    string s = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (locations == null)
                        {
                            CustomerProvider customerClient = CreateClient<CustomerProvider>();
                            locations = new Dictionary<string, int>();
                            CustomerLocation[] cls = customerClient.GetLocations(SystemParams.CompanyID);
                            if (cls != null && cls.Length > 0)
                            {
                                foreach (var location in cls)
                                {
                                    if (locations.ContainsKey(location.Name.ToLower()))
                                    {
                                        locations[location.Name.ToLower()] = location.ID;
                                    }
                                    else
                                    {
                                        locations.Add(location.Name.ToLower(), location.ID);
                                    }
                                }
                            }
                        }

                        List<int> locs = new List<int>();
                        string[] strs = s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (strs != null && strs.Length > 0)
                        {
                            foreach (var ss in strs)
                            {
                                if (locations.ContainsKey(ss.ToLower().Trim()))
                                {
                                    locs.Add(locations[ss.ToLower().Trim()]);
                                }
                            }
                        }

                        user.LocationIds = locs.ToArray();
                    }
                }
                else if (string.Compare(kv.Key, "WorkOrderFollower", true) == 0)
				{
					user.WorkOrderFollower = Helper.IsTrue(dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "ExcelExports", true) == 0)
                {
                    user.ExcelExports = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "PreferredLanguage", true) == 0)
				{
					// Maps the language display names listed below to culture codes, ignoring
					// case. Example: "Français (Canada)" gives "fr-ca". Text that matches none of
					// them stores an empty string.
					string lan = "";
					string tmp = dr[kv.Value].ToString().Trim();
					if (string.Compare("English", tmp, true) == 0) lan = "en";
					else if (string.Compare("English (United States)", tmp, true) == 0) lan = "en-us";
					else if (string.Compare("English (Canada)", tmp, true) == 0) lan = "en-ca";
					else if (string.Compare("English (Australia)", tmp, true) == 0) lan = "en-au";
					else if (string.Compare("English (Components)", tmp, true) == 0) lan = "en-Components";
					else if (string.Compare("français", tmp, true) == 0) lan = "fr";
					else if (string.Compare("français (France)", tmp, true) == 0) lan = "fr-fr";
					else if (string.Compare("français (Canada)", tmp, true) == 0) lan = "fr-ca";

					user.PreferredLanguage = lan;
				}
				else if (string.Compare(kv.Key, "TimeZone", true) == 0)
				{
					// Keeps the text between the first and second ')' and does not trim it.
					// Example: "(UTC-05:00) Eastern Time" stores " Eastern Time" with its leading
					// space. Text with no ')' leaves the time zone unchanged.
					string timezone = dr[kv.Value].ToString().Trim();
					if (!string.IsNullOrWhiteSpace(timezone))
					{
						string[] str = timezone.Split(')');
						if (str != null && str.Length > 1)
							user.TimeZone = str[1];
					}
				}
                else if (string.Compare(kv.Key, "200", true) == 0)
                {
                    // Feature permission columns are keyed by numeric feature ID strings. The
                    // branches from here to 252 continue the field else-if chain. From 253 on,
                    // each test is a separate if statement.
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "210", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }                
                else if (string.Compare(kv.Key, "230", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }                
                else if (string.Compare(kv.Key, "235", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }                
                else if (string.Compare(kv.Key, "237", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                else if (string.Compare(kv.Key, "239", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "245", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "248", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "249", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "250", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "252", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}

				if (string.Compare(kv.Key, "253", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "254", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "255", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "256", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "257", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
                if (string.Compare(kv.Key, "100", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "110", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "120", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "130", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "140", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "220", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "240", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "300", true) == 0)
                {
                    SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "600", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "601", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "602", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "603", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "800", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "900", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1000", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1100", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1101", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1110", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1200", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				if (string.Compare(kv.Key, "1201", true) == 0)
				{
					SetUserPermissions(features, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "10", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "20", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "30", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "40", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "50", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "60", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "70", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "80", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "90", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "100", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
				else if (string.Compare(kv.Key, "110", true) == 0)
				{
					SetMessageTypeRestrict(msgTypes, Convert.ToInt32(kv.Key), dr[kv.Value].ToString().Trim());
				}
			}

			// The lists are copied into arrays only now, after all replacements made by the two
			// Set helpers are done.
			u.UserInfo = user;
            u.Features = features.ToArray();
            u.MessageTypes = msgTypes.ToArray();
            
            return u;
        }

        /// <summary>
        /// Flat version of GetFeaturesDefined: the user's stored permissions as (feature ID,
        /// permissions) pairs, filtered by the same module and feature skip lists.
        /// ConvertToUserItem uses it as the starting point that row columns overwrite.
        /// </summary>
        private List<KeyValuePair<int, Permissions[]>> GetUserPermissions(string useriid)
        {
            PermissionProvider client = CreateClient<PermissionProvider>();
            Tuple<Feature, Permissions[]>[] items = client.GetFeaturesDefinedOnUser(SystemParams.CompanyID, useriid);
            if (items == null || items.Length == 0)
                return new List<KeyValuePair<int, Permissions[]>>();
            List<KeyValuePair<int, Permissions[]>> list = new List<KeyValuePair<int, Permissions[]>>();
			List<int> notincludedModules = new List<int>() { 100, 300, 350, 450, 700 };
            List<int> notincludedFeatures = new List<int>() { 603, 240 };
			foreach (var feature in items)
            {
                if (notincludedModules.Contains(feature.Item1.ModuleId))
                {
                    continue;
				}

				if (notincludedFeatures.Contains(feature.Item1.Id))
                {
                    continue;
                }

                KeyValuePair<int, Permissions[]> f = new KeyValuePair<int, Permissions[]>(feature.Item1.Id, feature.Item2);
                list.Add(f);
            }

            return list;
        }

        /// <summary>
        /// Accepts a permission level as a number or a name, with or without spaces, in any case.
        /// Text that matches none of them gives None. The new pair then replaces any entry with the
        /// same feature ID and is appended at the end of the list. Example: the list holds (200,
        /// [FullControl]) and the cell reads "Read Only", so that pair is removed and (200,
        /// [ReadOnly]) is added.
        /// </summary>
        private void SetUserPermissions(List<KeyValuePair<int, Permissions[]>> features, int id, string s)
        {
            Permissions[] ps = null;
            if (string.Compare(s, "0", true) == 0 || string.Compare(s, "None", true) == 0)
                ps = new Permissions[] { Permissions.None };
            else if (string.Compare(s, "1", true) == 0 || string.Compare(s, "ReadOnly", true) == 0 || string.Compare(s, "Read Only", true) == 0)
                ps = new Permissions[] { Permissions.ReadOnly };
            else if (string.Compare(s, "2", true) == 0 || string.Compare(s, "MyWorkOrders", true) == 0 || string.Compare(s, "My Work Orders", true) == 0)
                ps = new Permissions[] { Permissions.OnlyMyWorkOrders };
            else if (string.Compare(s, "10", true) == 0 || string.Compare(s, "RequestOnly", true) == 0 || string.Compare(s, "Request Only", true) == 0)
                ps = new Permissions[] { Permissions.RequestOnly };
            else if (string.Compare(s, "11", true) == 0 || string.Compare(s, "MyLocationOrDepartment", true) == 0 || string.Compare(s, "My Location Or Department", true) == 0)
                ps = new Permissions[] { Permissions.OnlyMyLocOrDept };
            else if (string.Compare(s, "99999", true) == 0 || string.Compare(s, "FullControl", true) == 0 || string.Compare(s, "Full Control", true) == 0 || string.Compare(s, "All", true) == 0)
                ps = new Permissions[] { Permissions.FullControl };
            else
                ps = new Permissions[] { Permissions.None };

            // KeyValuePair is a struct, so when no entry matches, FirstOrDefault returns the
            // default pair (0, null). Remove then finds nothing equal to it and leaves the list as
            // it is.
            var found = features.FirstOrDefault(m => m.Key == id);
            features.Remove(found);
            features.Add(new KeyValuePair<int, Permissions[]>(id, ps));
        }

        /// <summary>
        /// Accepts a message restriction as a number or a name. Its numbers differ from
        /// SetUserPermissions: "1" means My Work Orders and "10" means My Location Or Department
        /// here, while "2" and "11" match nothing and fall to 0. Example: "My Work Orders" gives
        /// RestrictType 1. The new entry replaces any entry with the same message type.
        /// </summary>
        private void SetMessageTypeRestrict(List<MessageRestrictInfo> msgtypes, int id, string s)
        {
            MessageRestrictInfo msg = new MessageRestrictInfo();
            msg.MessageType = id;

            if (string.Compare(s, "0", true) == 0 || string.Compare(s, "None", true) == 0)
                msg.RestrictType = 0;
            else if (string.Compare(s, "1", true) == 0 || string.Compare(s, "MyWorkOrders", true) == 0 || string.Compare(s, "My Work Orders", true) == 0)
                msg.RestrictType = 1;
            else if (string.Compare(s, "10", true) == 0 || string.Compare(s, "MyLocationOrDepartment", true) == 0 || string.Compare(s, "My Location Or Department", true) == 0)
                msg.RestrictType = 10;
            else if (string.Compare(s, "99999", true) == 0 || string.Compare(s, "All", true) == 0 || string.Compare(s, "FullControl", true) == 0 || string.Compare(s, "Full Control", true) == 0)
                msg.RestrictType = 99999;
            else
                msg.RestrictType = 0;

            // MessageRestrictInfo is compared by reference, so when no entry matches, found is
            // null and Remove does nothing.
            var found = msgtypes.FirstOrDefault(m => m.MessageType == id);
            msgtypes.Remove(found);
            msgtypes.Add(msg);
        }

        /// <summary>
        /// First half of the import flow. Returns the header cells of the first uploaded
        /// spreadsheet so the client can map them to fields. No file, or no headings, gives an
        /// empty array, and a read failure returns the exception's message.
        /// </summary>
        private object GetImportUserColumns()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string clientData = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    HttpPostedFile file = null;
                    byte[] buffer = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        buffer = ConvertFile2bytes(file);
                    }
                    if (buffer != null)
                    {
                        string[] items = new ExportExcel.ImportFromExcel().LoadExcelColumnHead(buffer, 1);
                        if (items != null && items.Length>0)
                        {
                            return items;
                        }
                    }
                }
                return new string[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// One row of the import mapping list. Type is 1 for a feature permission and 2 for a
        /// message type, as set in GetImportUserPermissionItems.
        /// </summary>
        public class ImportUserPermissionItem
        {
            public int Id
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public int Type
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Lists every importable feature permission, then every message type, so the client can
        /// offer them as mapping targets. Each entry's Id is the key that ConvertToUserItem expects
        /// in the mapping. Features are filtered by the shared skip lists, with the entry's Tag
        /// read as its module ID. Message types are not filtered. Without a session it returns the
        /// text "Failed".
        /// </summary>
        private object GetImportUserPermissionItems()
        {
            var session = GetCurrentLoginSession();
            if (session != null)
            {
                List<ImportUserPermissionItem> list = new List<ImportUserPermissionItem>();

                PermissionProvider client = CreateClient<PermissionProvider>();
                Zenlanix.Standard.StringKeyValue[] feas = client.GetAvailableFeatures(SystemParams.CompanyID);
                if (feas != null && feas.Length > 0)
                {
                    List<int> notincludedModules = new List<int>() { 100, 300, 350,450, 700 };
                    List<int> notincludedFeatures = new List<int>() { 603, 240 };
                    foreach (var fea in feas)
                    {
                        ImportUserPermissionItem iup = new ImportUserPermissionItem();
                        // The key is parsed before the skip tests. A non-numeric feature key
                        // throws, and because this handler has no catch, the error reaches
                        // ProcessRequest.
                        iup.Id = Convert.ToInt32(fea.Key);
                        iup.Name = fea.Value;
                        iup.Type = 1;

                        if (notincludedModules.Contains(Convert.ToInt32(fea.Tag)))
					    {
						    continue; 
					    }

                        if (notincludedFeatures.Contains(iup.Id))
                        {
                            continue;
                        }

                        list.Add(iup);
                    }
                }

                MessageType[] mtypes = MessageType.MessageTypes;
                if (mtypes != null && mtypes.Length > 0)
                {
                    foreach (var m in mtypes)
                    {
                        ImportUserPermissionItem iup = new ImportUserPermissionItem();
                        iup.Id = m.Id;
                        iup.Name = m.Name;
                        iup.Type = 2;
                        list.Add(iup);
                    }
                }

                return list.ToArray();
            }
            else
                return "Failed";
        }

        /// <summary>
        /// Without a session the thrown exception is caught just below, so the client receives the
        /// text "not login." instead of a list.
        /// </summary>
        private object GetLanguages()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    return CountryAndRegionCode.SupportedLanguages;
                }
                else
                    throw new Exception("not login.");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData is the user's IID, decoded. An empty IID still returns every message type,
        /// each with the default RestrictType 1.
        /// </summary>
        private object GetMessageTypes()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string data = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    return GetMessageTypes(data);
                }
                return new MessageTypeItem[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Module with its features as sent to the client. Features starts as an empty list so
        /// callers can add to it without a null check.
        /// </summary>
        public class FeatureModuleItem
        {
            public FeatureModule Module
            {
                get;
                set;
            }
            public List<Tuple<Feature, Permissions[]>> Features
            {
                get;
                set;
            } = new List<Tuple<Feature, Permissions[]>>();
        }

        /// <summary>
        /// A message type with the user's restriction, as sent to the client. Id and Name are
        /// filled by Helper.CloneProperty from the MessageType it describes.
        /// </summary>
        public class MessageTypeItem
        {
            public int Id
            {
                get;
                set;
            }
            public string Name
            {
                get;
                set;
            }
            public int RestrictType
            {
                get;
                set;
            }
            public bool AdditionalText
            {
                get;
                set;
            }
            public bool AdditionalEmail
            {
                get;
                set;
            }
            public Restricts[] AvailableRestricts
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Builds one item for every defined message type. When the user has no stored
        /// restrictions, or none for a given type, RestrictType defaults to 1. AdditionalText and
        /// AdditionalEmail are copied only from a stored record.
        /// </summary>
        private MessageTypeItem[] GetMessageTypes(string useriid)
        {
            MessageType[] messagetypes = MessageType.MessageTypes;
            if (messagetypes == null)
                return new MessageTypeItem[] { };
            List<MessageTypeItem> list = new List<MessageTypeItem>();

            MessageRestrictInfo[] uinfos = null;
            if(!string.IsNullOrEmpty(useriid))
                uinfos = CreateClient<MessageProvider>().GetUserMessageRestricts(SystemParams.CompanyID, useriid);
            foreach (var item in messagetypes)
            {
                MessageTypeItem typeitem = new MessageTypeItem();
                Helper.CloneProperty(typeitem, item);
                typeitem.AvailableRestricts = typeitem.AvailableRestricts;
                if (uinfos == null || uinfos.Length == 0)
                {
                    typeitem.RestrictType = 1;
                }
                else
                {
                    var foundone = uinfos.FirstOrDefault(m => m.MessageType == typeitem.Id);
                    typeitem.RestrictType = foundone == null ? 1 : foundone.RestrictType;
                    if (foundone != null)
                    {
                        typeitem.AdditionalText = foundone.AdditionalText;
                        typeitem.AdditionalEmail = foundone.AdditionalEmail;
                    }
                }

                list.Add(typeitem);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Same defaults as GetMessageTypes, but returns the service's own records. A stored record
        /// is used whole in place of the new one, so its other fields are kept, while a type with
        /// no record gets RestrictType 1.
        /// </summary>
        private List<MessageRestrictInfo> GetUserMessageTypes(string useriid)
        {
            MessageType[] messagetypes = MessageType.MessageTypes;
            if (messagetypes == null)
                return new List<MessageRestrictInfo>();
            List<MessageRestrictInfo> list = new List<MessageRestrictInfo>();

            MessageRestrictInfo[] uinfos = null;
            if (!string.IsNullOrEmpty(useriid))
                uinfos = CreateClient<MessageProvider>().GetUserMessageRestricts(SystemParams.CompanyID, useriid);
            foreach (var type in messagetypes)
            {
                MessageRestrictInfo typeitem = new MessageRestrictInfo();
                typeitem.MessageType = type.Id;
                if (uinfos == null || uinfos.Length == 0)
                {
                    typeitem.RestrictType = 1;
                }
                else
                {
                    var foundone = uinfos.FirstOrDefault(m => m.MessageType == type.Id);
                    if (foundone != null)
                    {
                        typeitem = foundone;
                    }
                    else
                    {
                        typeitem.RestrictType = 1;
                    }
                }

                list.Add(typeitem);
            }

            return list;
        }

        /// <summary>
        /// ClientData is a JSON array [filterType, permission]. Users are fetched with permission
        /// as the filter and sorted by ID. filterType 1 keeps only active users, 0 keeps only
        /// inactive ones, and any other number keeps all.
        /// </summary>
        private object GetUsers()
        {
            string data = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
            string[] items = JsonConvert.DeserializeObject<string[]>(data);
            int filterType = Convert.ToInt32(items[0]);
            string permission = items[1];
            var users = Users.UserManagement.GetUsers(filter: permission).OrderBy(u => u.ID).ToArray();
            if (filterType == 1)
                users = users.Where(m => m.Active).OrderBy(u => u.ID).ToArray();
            else if (filterType == 0)
                users = users.Where(m => !m.Active).OrderBy(u => u.ID).ToArray();
            return users;
        }

        /// <summary>
        /// ClientData is the raw IID. An unknown IID returns a blank UserInfo, but the landing
        /// page, location IDs and department IDs are still looked up for that IID.
        /// </summary>
        private object GetUserInfo()
        {
            string iid = Request.Form["ClientData"];
			Users.UserInfo user = Users.UserManagement.GetUserByIID(iid);
            if (user == null)
                user = new Users.UserInfo();
            user.LandingPage = Users.UserParams.GetStringParameter(iid, "LandingPage");

            UserProfileProvider cprovider = CreateClient<UserProfileProvider>();
            user.LocationIds = cprovider.GetLocationIdByUser(SystemParams.CompanyID, iid);
            user.DepartmentIds = cprovider.GetDepartmentIdByUser(SystemParams.CompanyID, iid);

			return user;
		}

        /// <summary>
        /// Adds a user (adduser true) or updates one from a JSON UserObject in ClientData. An
        /// uploaded file, if any, is passed as bytes to AddUser or UpdateUserInfo. Asset, group,
        /// type and jobsite assignments are saved only when their lists are non-null. Landing page,
        /// locations, departments, filter templates and message restrictions are then saved for
        /// both paths. Returns [IID, "Saved successfully."], or on any failure the exception's
        /// message. Steps already done before a failure stay saved.
        /// </summary>
        private object SaveUser(bool adduser)
        {
            var login = GetCurrentLoginSession();
            if (login == null)
                return "";

            // The acting administrator's stored record. Its type decides whether feature
            // permissions may be written for an administrator-level target.
            var session = Users.UserManagement.GetUserByIID(login.User.UID);

            string clientData = Request.Form["ClientData"];
            clientData = System.Web.HttpUtility.HtmlDecode(clientData);
            Users.UserObject userobj = JsonConvert.DeserializeObject<Users.UserObject>(clientData);
            Users.UserInfo user = userobj.UserInfo;
            byte[] buffer = null;
            if (Request.Files.Count > 0)
            {
                HttpPostedFile file = Request.Files[0];
                buffer = ConvertFile2bytes(file);
            }

            try
            {
                if (adduser)
                {
                    //Add User
                    if (string.IsNullOrWhiteSpace(user.ID))
                    {
                        throw new ArgumentException("User ID cannot be empty.");
                    }
                    if (string.IsNullOrWhiteSpace(user.DisplayName))
                    {
                        throw new ArgumentException("User name cannot be empty.");
                    }
                    // New accounts are always saved as active, whatever the posted Active value.
                    user.Active = true;
                    // AddUser returns the new IID, and every later call on this path and after the
                    // branch needs it.
                    user.IID = Users.UserManagement.AddUser(user, user.TransPass, login.User.UID, login.SessionID, Request.UserHostName, buffer);

                    // Writes feature permissions when the target ranks below CompanyAdministrator,
                    // or when the acting user is a LocalAdministrator. Example: a
                    // CompanyAdministrator saving another CompanyAdministrator skips this step.
                    if (userobj.Features != null && userobj.Features.Length > 0 && (userobj.UserInfo.UserType < Users.UserTypes.CompanyAdministrator || session.UserType == Users.UserTypes.LocalAdministrator))
                    {
                        //only empower featurepermissions while the user(who modifies this user permission) is administrator or cadmin
                        PermissionProvider client = CreateClient<PermissionProvider>();
                        client.UpdateFeaturesForUser(SystemParams.CompanyID, user.IID, userobj.Features, login.User.UID);
                    }

                    // Each list is saved only when present, so null means leave it as it is, while
                    // an empty array is passed to the service.
                    AssetQueryClient client1 = CreateClient<AssetQueryClient>();
                    if (user.AssetIDs != null)
                        client1.SaveUserAssets(SystemParams.CompanyID, user.IID, user.AssetIDs);
                    if (user.AssetGroupIDs != null)
                        client1.SaveUserAssetGroups(SystemParams.CompanyID, user.IID, user.AssetGroupIDs);
                    if (user.JobsiteIDs != null)
                    {
                        var client = CreateClient<JobSiteProvider>();
                        client.SaveUserJobsites(SystemParams.CompanyID, user.IID, user.JobsiteIDs);
                    }
                    if (user.AssetTypeIDs != null)
                        client1.SaveUserAssetTypes(SystemParams.CompanyID, user.IID, user.AssetTypeIDs);
                }
                else
                {
                    //Update User
                    Users.UserManagement.UpdateUserInfo(user, login.User.UID, login.SessionID, Request.UserHostName, buffer);
                    if (user.GroupIDs != null)
					{
						ContactClient client2 = CreateClient<ContactClient>();
						client2.SaveUserGroups(SystemParams.CompanyID, user.IID, user.GroupIDs);
					}
                    AssetQueryClient client3 = CreateClient<AssetQueryClient>();
                    if (user.AssetIDs != null)
                        client3.SaveUserAssets(SystemParams.CompanyID, user.IID, user.AssetIDs);
                    if (user.AssetGroupIDs != null)
                        client3.SaveUserAssetGroups(SystemParams.CompanyID, user.IID, user.AssetGroupIDs);
                    if (user.JobsiteIDs != null)
                    {
                        var client = CreateClient<JobSiteProvider>();
                        client.SaveUserJobsites(SystemParams.CompanyID, user.IID, user.JobsiteIDs);
                    }
                    if (user.AssetTypeIDs != null)
                        client3.SaveUserAssetTypes(SystemParams.CompanyID, user.IID, user.AssetTypeIDs);

                    // Subscriptions are saved only on update. UserAlertFilter travels as a JSON
                    // string inside the JSON object and is deserialized separately. A null or
                    // empty string passes null filters.
                    if (userobj.Subscribe != null)
                    {
                        //Update subcription
                        userobj.Subscribe.UserIID = user.IID;
                        List<UserAlertFilter> filters = null;
                        if (!string.IsNullOrEmpty(userobj.UserAlertFilter))
                        {
                            filters = JsonConvert.DeserializeObject<List<UserAlertFilter>>(userobj.UserAlertFilter);                           
                        }
                        WorkspaceManager.SaveSubscribeMessageByEmail(userobj.Subscribe, filters, user.IID);
                    }

                    if (userobj.Features != null && userobj.Features.Length > 0 && (userobj.UserInfo.UserType < Users.UserTypes.CompanyAdministrator || session.UserType == Users.UserTypes.LocalAdministrator))
                    {
                        //only empower featurepermissions while the user(who modifies this user permission) is administrator or cadmin
                        PermissionProvider client = CreateClient<PermissionProvider>();
                        client.UpdateFeaturesForUser(SystemParams.CompanyID, user.IID, userobj.Features, login.User.UID);
                    }

                    // Email schedules are saved only when the site holds the "EmailSubscribe"
                    // license. The culture passed is always "en-us".
                    if (SystemParams.HasLicense("EmailSubscribe") && userobj.Schedule != null)
                    {
                        ScheduleManager.SaveEmailScheduleItems(user.IID, userobj.Schedule, "en-us");
                    }
                }

                // The landing page, locations and departments are written on both paths and
                // without a null check, so their posted values are always sent to the services.
                Users.UserParams.SetStringParameter(user.IID, "LandingPage", user.LandingPage);

                UserProfileProvider cprovider = CreateClient<UserProfileProvider>();
                cprovider.SaveUserLocations(SystemParams.CompanyID, user.IID, user.LocationIds);
                cprovider.SaveUserDepartments(SystemParams.CompanyID, user.IID, user.DepartmentIds);

                UserFilterProvider uprovider = CreateClient<UserFilterProvider>();
                if (userobj.FilterTemplates != null && userobj.FilterTemplates.Length > 0)
                {
                    foreach (var ft in userobj.FilterTemplates)
                    {
                        // A negative template ID marks a template created on the client. The ID
                        // returned by AddFilterTemplate is written back into ft.Id before the
                        // filters below use it.
                        if (ft.Id < 0)
                            ft.Id = uprovider.AddFilterTemplate(SystemParams.CompanyID, user.IID, ft.Name);
                        else
                            uprovider.ChangeFilterName(SystemParams.CompanyID, ft.Id, ft.Name);

                        // Each filter list is sent as null when empty. The same pattern is used
                        // for groups, types and jobsites below.
                        long[] assetids = null;
                        if(ft.Assets != null && ft.Assets.Length>0)
                        {
                            assetids = ft.Assets.Select(m => m.Id).ToArray();
                        }
                        uprovider.SetAssetFilter(SystemParams.CompanyID, ft.Id, assetids);

                        string[] assetgids = null;
                        if (ft.AssetGroups != null && ft.AssetGroups.Length > 0)
                        {
                            assetgids = ft.AssetGroups.Select(m => m.GroupID).ToArray();
                        }
                        uprovider.SetAssetGroupFilter(SystemParams.CompanyID, ft.Id, assetgids);

                        int[] assettypes = null;
                        if (ft.AssetTypes != null && ft.AssetTypes.Length > 0)
                        {
                            assettypes = ft.AssetTypes.Select(m => m.ID).ToArray();
                        }
                        uprovider.SetAssetTypeFilter(SystemParams.CompanyID, ft.Id, assettypes);

                        long[] jobsites = null;
                        if (ft.Jobsites != null && ft.Jobsites.Length > 0)
                        {
                            jobsites = ft.Jobsites.Select(m => m.ID).ToArray();
                        }
                        uprovider.SetJobSiteFilter(SystemParams.CompanyID, ft.Id, jobsites);
                    }
                }
                // Deletions run after all adds and renames in this request.
                if (userobj.DeleteFilterTemplates != null && userobj.DeleteFilterTemplates.Length > 0)
                {
                    foreach (var ft in userobj.DeleteFilterTemplates)
                    {
                        uprovider.DeleteFilterTemplate(SystemParams.CompanyID, ft);
                    }
                }

                // Message restrictions are never written for Software accounts.
                if (userobj.MessageTypes != null && userobj.MessageTypes.Length > 0 && userobj.UserInfo.UserType != Users.UserTypes.Software)
                {
                    var client = CreateClient<MessageProvider>();
                    client.UpdateMessageRestrictsForUser(SystemParams.CompanyID, user.IID, userobj.MessageTypes);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }

            return new string[] { user.IID, "Saved successfully." };
        }

        /// <summary>
        /// Saves only the fields of a JSON UserInfo in ClientData, with no file and no assignment
        /// lists. Returns [IID, "Saved successfully."] or the exception's message.
        /// </summary>
        private object UpdateUser()
        {
			var login = GetCurrentLoginSession();
			if (login == null)
				return "";

			var session = Users.UserManagement.GetUserByIID(login.User.UID);

            string clientData = Request.Form["ClientData"];
            clientData = System.Web.HttpUtility.HtmlDecode(clientData);
            Users.UserInfo user = JsonConvert.DeserializeObject<Users.UserInfo>(clientData);
            try
            {
                Users.UserManagement.UpdateUserInfo(user, login.User.UID, login.SessionID, Request.UserHostName, null);
            }
            catch (Exception e)
            {
                return e.Message;
            }

            return new string[] { user.IID, "Saved successfully." };
        }

        /// <summary>
        /// ClientData must be the user's IID as a GUID. An invalid IID, or a user that
        /// CanDeleteUser refuses, throws. These errors are not caught here, so ProcessRequest logs
        /// and rethrows them instead of returning text. Success returns "OK".
        /// </summary>
        private string DeleteUser()
        {
            var login = GetCurrentLoginSession();
            if (login == null)
                return "";

            string clientData = Request.Form["ClientData"];
            Guid guid;
            if (!Guid.TryParse(clientData, out guid))
            {
                throw new ArgumentException("User IID is not valid.");
            }
            if (!Users.UserManagement.CanDeleteUser(clientData))
            {
                throw new Exception("This user cannot be deleted.");
            }

            UserQueryClient client = CreateClient<UserQueryClient>();
            client.DeleteUser(clientData, login.User.UID, "");

            return "OK";
        }

		/// <summary>
		/// ClientData is "IIDªpassword". Each part is HTML-decoded after the split. Text without
		/// the separator fails at ss[1], and an IID that is not a GUID throws. Neither is caught
		/// here. Returns "OK".
		/// </summary>
		private object ResetPassword()
		{
			var login = GetCurrentLoginSession();
			if (login == null)
				return "";

			string clientData = Request.Form["ClientData"];
			string[] ss = clientData.Split(new char[] { 'ª' });
			string uid = System.Web.HttpUtility.HtmlDecode(ss[0]);
			string pwd = System.Web.HttpUtility.HtmlDecode(ss[1]);
			Guid guid;
			if (!Guid.TryParse(uid, out guid))
			{
				throw new ArgumentException("User IID is not valid.");
			}
            
            Users.UserManagement.ResetPassword(uid, pwd, login.User.UID, login.SessionID, Request.UserHostName);

            return "OK";
		}

        /// <summary>
        /// Returns every asset group and the decoded user's groups, both sorted by GroupName, so
        /// the client can mark the user's groups within the full list. Without a session it returns
        /// "OK".
        /// </summary>
        private object GetUserMachineGroup()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                string clientData = Request.Form["ClientData"];
                string id = System.Web.HttpUtility.HtmlDecode(clientData);
                Machines.MachineGroup[] machineGroups = Machines.MachineManagement.GetMachineGroups("");
                Machines.MachineGroup[] userMachineGroups = Machines.MachineManagement.GetMachineGroupByUser(id);

                var info = new UserMachineGroupInfoItem();
                info.AllMachineGroups = machineGroups.OrderBy(m => m.GroupName).ToArray();
                info.MachineGroups = userMachineGroups.OrderBy(m => m.GroupName).ToArray();
                return info;
            }
            else
                return "OK";
        }

        /// <summary>
        /// ClientData is JSON shaped like UserMachineGroupSaveItem. Its GroupIDs are passed to
        /// SaveUserAssetGroups for that user. Returns "OK", or "Failed" without a session.
        /// </summary>
        private object SaveUserMachineGroup()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                string clientData = Request.Form["ClientData"];
                clientData = System.Web.HttpUtility.HtmlDecode(clientData);
                UserMachineGroupSaveItem items = JsonConvert.DeserializeObject<UserMachineGroupSaveItem>(clientData);
                AssetQueryClient client = CreateClient<AssetQueryClient>();
                client.SaveUserAssetGroups(SystemParams.CompanyID, items.UserIID, items.GroupIDs);
                return "OK";
            }
            else
                return "Failed";

        }

        /// <summary>
        /// Response shape for GetUserMachineGroup.
        /// </summary>
        private class UserMachineGroupInfoItem
        {
            public Machines.MachineGroup[] AllMachineGroups { get; set; }
            public Machines.MachineGroup[] MachineGroups { get; set; }
        }

        /// <summary>
        /// Request shape posted to SaveUserMachineGroup.
        /// </summary>
        private class UserMachineGroupSaveItem
        {
            public string UserIID { get; set; }
            public string[] GroupIDs { get; set; }
        }

        /// <summary>
        /// Every user group, or the text "Failed" without a session.
        /// </summary>
        private object GetAllGroups()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                return Users.UserManagement.GetGroups();
            }
            else
                return "Failed";
        }

        /// <summary>
        /// Groups of the user named by the decoded ClientData, or "Failed" without a session.
        /// </summary>
        private object GetGroupsByUser()
        {
            var login = GetCurrentLoginSession();
            if (login != null)
            {
                string clientData = Request.Form["ClientData"];
                clientData = System.Web.HttpUtility.HtmlDecode(clientData);
                return Users.UserManagement.GetGroupsByUser(clientData);
            }
            else
                return "Failed";
        }

        /// <summary>
        /// ClientData is the raw identifier passed to GetContactMachinesByID. The result is sorted
        /// by VIN.
        /// </summary>
        private WeltaVex.Contractor.Maintenance.MaintenanceMachineInfo[] GetSelectedMachines()
        {
            string id = Request.Form["ClientData"];
            WeltaVex.Contractor.Maintenance.MaintenanceMachineInfo[] machines = Machines.MachineManagement.GetContactMachinesByID(id);
            return machines.OrderBy(m => m.VIN).ToArray();
        }

        /// <summary>
        /// ClientData is "companyIDªuserID". An empty company ID falls back to the current company.
        /// Each asset is reduced to a few display fields, using Name2 as its name when set and Name
        /// otherwise, and the list is sorted by VIN.
        /// </summary>
        private object[] GetSelectedAssets()
        {
            string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
            string companyid = System.Web.HttpUtility.HtmlDecode(clientData[0]);
            if (string.IsNullOrEmpty(companyid))
            {
                companyid = SystemParams.CompanyID;
            }
            string userid = System.Web.HttpUtility.HtmlDecode(clientData[1]);

            AssetDataAdjustClient client = CreateClient<AssetDataAdjustClient>(companyid);

            AssetListItemInfo[] machines = client.GetAssetsAssignedToUser(companyid, userid);
            return machines.OrderBy(m => m.VIN).Select(m => new
            {
                Id = m.Id,
                Name = string.IsNullOrEmpty(m.Name2) ? m.Name : m.Name2,
                VIN = m.VIN,
                MakeName = m.MakeName,
                ModelName = m.ModelName,
                TypeName = m.TypeName
            }).ToArray<object>();
        }

        /// <summary>
        /// ClientData is "companyIDªuserIDªJSON array of asset IDs", and an empty company ID means
        /// the current company. The IDs are passed to AssignAssetsToUser for that user. Returns
        /// "OK", "Failed" without a session, or the exception's message.
        /// </summary>
        private string AssignAssetsToUser()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                    string companyid = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                    if (string.IsNullOrEmpty(companyid))
                    {
                        companyid = SystemParams.CompanyID;
                    }
                    string userid = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                    string assetItemsStr = System.Web.HttpUtility.HtmlDecode(clientData[2]);
                    long[] items = JsonConvert.DeserializeObject<long[]>(assetItemsStr);
                    AssetDataAdjustClient client = CreateClient<AssetDataAdjustClient>(companyid);
                    client.AssignAssetsToUser(companyid, userid, items);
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
        /// Same three-part ClientData as AssignAssetsToUser, but the listed assets are passed to
        /// RemoveAssignedAssetsFromUser.
        /// </summary>
        private string RemoveAssignedAssetsFromUser()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                    string companyid = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                    if (string.IsNullOrEmpty(companyid))
                    {
                        companyid = SystemParams.CompanyID;
                    }
                    string userid = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                    string assetItemsStr = System.Web.HttpUtility.HtmlDecode(clientData[2]);
                    long[] items = JsonConvert.DeserializeObject<long[]>(assetItemsStr);
                    AssetDataAdjustClient client = CreateClient<AssetDataAdjustClient>(companyid);
                    client.RemoveAssignedAssetsFromUser(companyid, userid, items);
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
        /// ClientData is "userIIDªJSON array of asset IDs". The whole set is passed to
        /// SaveUserAssets, which SaveUser also uses for its AssetIDs.
        /// </summary>
        private string SaveContactMachines()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                    string userIID = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                    string machineItemsStr = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                    long[] items = JsonConvert.DeserializeObject<long[]>(machineItemsStr);
                    AssetQueryClient client = CreateClient<AssetQueryClient>();
                    client.SaveUserAssets(SystemParams.CompanyID, userIID, items);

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
		/// Returns the current company's jobsites, queried with an empty filter and false. Without
		/// a session it returns an empty array.
		/// </summary>
		private object GetJobsiteList()
		{
			try
			{
				JobSiteItem[] jobsites = null;

				if (GetCurrentLoginSession() != null)
				{
					string clientData = Request.Form["ClientData"];
					clientData = System.Web.HttpUtility.HtmlDecode(clientData);
					JobSiteProvider client = CreateClient<JobSiteProvider>();
					jobsites = client.GetJobSiteItems(SystemParams.CompanyID, "", false);
                }
				else
				{
					jobsites = new JobSiteItem[] { };
				}

				return jobsites;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		/// <summary>
		/// Jobsites assigned to the user whose IID is the decoded ClientData. Without a session it
		/// returns an empty array.
		/// </summary>
		private object GetSelectedJobsites()
		{
			try
			{
				JobSiteItem[] jobsites = null;

				if (GetCurrentLoginSession() != null)
				{
					string clientData = Request.Form["ClientData"];
					clientData = System.Web.HttpUtility.HtmlDecode(clientData);
					JobSiteProvider client = CreateClient<JobSiteProvider>();
                    jobsites = client.GetUserJobsites(SystemParams.CompanyID,clientData);
				}
				else
				{
					jobsites = new JobSiteItem[] { };
				}

				return jobsites;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

        /// <summary>
        /// Jobsites a user may see, defaulting to the logged-in user when ClientData is blank.
        /// Users at CompanyAdministrator level and above, or with AccessAllAssets, get the full
        /// list from GetJobsiteList. Others get only their assigned jobsites. An unknown IID throws
        /// on user.UserType, and the catch returns the message.
        /// </summary>
        private object GetUserAssignedJobsites()
        {
            try
            {
                JobSiteItem[] jobsites = null;
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = System.Web.HttpUtility.HtmlDecode(clientData);

                    if (string.IsNullOrWhiteSpace(clientData))
                        clientData = login.User.UID;

                    var user = Users.UserManagement.GetUserByIID(clientData);
                    if (user.UserType < Users.UserTypes.CompanyAdministrator)
                    {
                        bool accessall = GetAccessAllAssets(clientData);
                        if (accessall)
                            return GetJobsiteList();

                        JobSiteProvider client = CreateClient<JobSiteProvider>();
                        jobsites = client.GetUserJobsites(SystemParams.CompanyID, clientData);
                    }
                    else
                        return GetJobsiteList();
                }
                else
                {
                    jobsites = new JobSiteItem[] { };
                }

                return jobsites;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Every asset group sorted by GroupName, or an empty array without a session.
        /// </summary>
        private object GetAssetGroupList()
        {
            try
            {
                Machines.MachineGroup[] machineGroups = null;
                if (GetCurrentLoginSession() != null)
                {
                    machineGroups = Machines.MachineManagement.GetMachineGroups("").OrderBy(m => m.GroupName).ToArray();
                }
                else
                {
                    machineGroups = new Machines.MachineGroup[] { };
                }

                return machineGroups;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Asset groups assigned to the user whose IID is the decoded ClientData, sorted by
        /// GroupName.
        /// </summary>
        private object GetSelectedAssetGroups()
        {
            try
            {
                string clientData = Request.Form["ClientData"];
                string id = System.Web.HttpUtility.HtmlDecode(clientData);
                Machines.MachineGroup[] machineGroups = null;

                if (GetCurrentLoginSession() != null)
                {
                    machineGroups = Machines.MachineManagement.GetMachineGroupByUser(id).OrderBy(m => m.GroupName).ToArray();
                }
                else
                {
                    machineGroups = new Machines.MachineGroup[] { };
                }

                return machineGroups;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Asset-group version of GetUserAssignedJobsites. Same blank-means-self default, the same
        /// full list for administrators or AccessAllAssets, and only assigned groups otherwise.
        /// </summary>
        private object GetUserAssignedAssetGroups()
        {
            try
            {
                Machines.MachineGroup[] machineGroups = null;
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = System.Web.HttpUtility.HtmlDecode(clientData);

                    if (string.IsNullOrWhiteSpace(clientData))
                        clientData = login.User.UID;

                    var user = Users.UserManagement.GetUserByIID(clientData);
                    if (user.UserType < Users.UserTypes.CompanyAdministrator)
                    {
                        bool accessall = GetAccessAllAssets(clientData);
                        if (accessall)
                            return GetAssetGroupList();

                        machineGroups = Machines.MachineManagement.GetMachineGroupByUser(clientData).OrderBy(m => m.GroupName).ToArray();
                    }
                    else
                        return GetAssetGroupList();

                }
                else
                {
                    machineGroups = new Machines.MachineGroup[] { };
                }

                return machineGroups;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// ClientData is "userIIDªJSON array of jobsite IDs". Unlike the asset handlers, the IDs
        /// are deserialized as strings.
        /// </summary>
        private string SaveContactJobsites()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                    string userIID = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                    string machineItemsStr = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                    string[] items = JsonConvert.DeserializeObject<string[]>(machineItemsStr);
                    JobSiteProvider client = CreateClient<JobSiteProvider>();
                    client.SaveUserJobsites(SystemParams.CompanyID, userIID, items);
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
        /// The company's asset types sorted by Name, or an empty array without a session.
        /// </summary>
        private object GetAssetTypes()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    AssetClassProvider dprovider = CreateClient<AssetClassProvider>();
                    AssetType[] ats = dprovider.GetAssetTypes(SystemParams.CompanyID);
                    return ats.OrderBy(t => t.Name).ToArray();
                }
                else
                {
                    return new AssetType[] { };
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Asset types assigned to the user whose IID is the decoded ClientData.
        /// </summary>
        private object GetSelectedAssetTypes()
        {
            try
            {
                string clientData = Request.Form["ClientData"];
                string id = System.Web.HttpUtility.HtmlDecode(clientData);
                AssetType[] ats = null;

                if (GetCurrentLoginSession() != null)
                {
                    ats = Machines.MachineManagement.GetMachineTypesByUser(id);
                }
                else
                {
                    ats = new AssetType[] { };
                }

                return ats;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Asset-type version of GetUserAssignedJobsites, with the same self default and the same
        /// access-all rule.
        /// </summary>
        private object GetUserAssignedAssetTypes()
        {
            try
            {
                AssetType[] ats = null;
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = System.Web.HttpUtility.HtmlDecode(clientData);

                    if (string.IsNullOrWhiteSpace(clientData))
                        clientData = login.User.UID;

                    var user = Users.UserManagement.GetUserByIID(clientData);
                    if (user.UserType < Users.UserTypes.CompanyAdministrator)
                    {
                        bool accessall = GetAccessAllAssets(clientData);
                        if (accessall)
                            return GetAssetTypes();

                        ats = Machines.MachineManagement.GetMachineTypesByUser(clientData);
                    }
                    else
                        return GetAssetTypes();
                }
                else
                {
                    ats = new AssetType[] { };
                }

                return ats;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// ClientData is "userIIDªJSON array of type IDs as strings". The set is passed to
        /// SaveUserAssetTypes.
        /// </summary>
        private string SaveUserAssetTypes()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                    string userIID = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                    string machineItemsStr = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                    string[] items = JsonConvert.DeserializeObject<string[]>(machineItemsStr);
                    AssetQueryClient client = CreateClient<AssetQueryClient>();
                    client.SaveUserAssetTypes(SystemParams.CompanyID, userIID, items);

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
        /// Orders locations and departments as a two-level tree: each top-level entry (PId of zero
        /// or below), sorted by name, is followed at once by its direct children, sorted by name.
        /// Example: A (ID 1), B (ID 2), and A2 and A1 with PId 1 come out as A, A1, A2, B. Entries
        /// deeper than one level below a top-level entry are left out.
        /// </summary>
        private object GetLocationsAndDepartments()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    Maintenance.FilterDataSourceItem item = new Maintenance.FilterDataSourceItem();

                    CustomerProvider cprovider = CreateClient<CustomerProvider>();
                    CustomerLocation[] clocations = cprovider.GetLocations(SystemParams.CompanyID);
                    var cloc = clocations.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<CustomerLocation> clocs = new List<CustomerLocation>();
                    foreach (var ploc in cloc)
                    {
                        clocs.Add(ploc);
                        clocs.AddRange(clocations.Where(d => d.PId == ploc.ID).OrderBy(d => d.Name));
                    }
                    item.Locations = clocs.ToArray();

                    var departments = cprovider.GetAllDepartments(SystemParams.CompanyID);
                    var dept = departments.Where(d => d.PId <= 0).OrderBy(d => d.Name);
                    List<DepartmentInfo> depts = new List<DepartmentInfo>();
                    foreach (var pdep in dept)
                    {
                        depts.Add(pdep);
                        depts.AddRange(departments.Where(d => d.PId == pdep.Id).OrderBy(d => d.Name));
                    }
                    item.Departments = depts.ToArray();

                    return item;
                }
                else
                    return new Maintenance.FilterDataSourceItem();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

		/// <summary>
		/// ClientData is a JSON StringKeyValue whose Key is parsed as an integer and passed with
		/// Value, the session ID and the user's UID to GetMaintenanceMachines. The result is sorted
		/// by DisplayName.
		/// </summary>
		private WeltaVex.Contractor.Maintenance.MaintenanceMachineInfo[] GetMachineList()
		{
			var login = GetCurrentLoginSession();
			string clientData = Request.Form["ClientData"];
			StringKeyValue skv = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
			return WeltaVex.Contractor.Maintenance.MaintenanceManagement.GetMaintenanceMachines(login.SessionID, Int32.Parse(skv.Key), skv.Value, login.User.UID).OrderBy(m => m.DisplayName).ToArray();
		}

		/// <summary>
		/// App modules available to the logged-in user, or an empty array without a session.
		/// </summary>
		private object GetFeaturesMoudules()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					List<Users.AppModuleInfo> list = Users.Acl.GetAvailableAppModuleInfos(login.User.UID).ToList();
					return list.ToArray();
					
				}
				else
					return new Users.AppModuleInfo[] { };
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

        /// <summary>
        /// The user's saved filter templates as (ID, name) pairs. Null from the service, or no
        /// session, gives an empty array.
        /// </summary>
        private object GetFilterTemplates()
        {
            try
            {
                string clientData = Request.Form["ClientData"];
                string useriid = System.Web.HttpUtility.HtmlDecode(clientData);
                if (GetCurrentLoginSession() != null)
                {
                    UserFilterProvider uprovider = CreateClient<UserFilterProvider>();
                    KeyValuePair<int, string>[] templates = uprovider.GetFilterTemplates(SystemParams.CompanyID, useriid);
                    if (templates == null || templates.Length == 0)
                        return new KeyValuePair<int, string>[] { };
                    return templates;
                }
                return new KeyValuePair<int, string>[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData is "filterIDªuserIID". Rebuilds one filter template's assets, asset groups,
        /// types and jobsites, keeping only entries the target user may see unless access-all
        /// applies. Example: the filter lists assets 1, 2 and 3, the user is assigned 2, 3 and 4,
        /// and access-all is off, so the result holds 2 and 3. Without a session it returns null,
        /// which the client receives as null.
        /// </summary>
        private object GetFilterTemplateItem()
        {
            try
            {
                string[] clientData = Request.Form["ClientData"].Split(new char[] { 'ª' });
                string filteridStr = System.Web.HttpUtility.HtmlDecode(clientData[0]);
                int filterid = Convert.ToInt32(filteridStr);
                string useriid = System.Web.HttpUtility.HtmlDecode(clientData[1]);
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    UserFilterProvider uprovider = CreateClient<UserFilterProvider>();
                    // Access-all comes from the acting session's type, compared with
                    // UserTypes.Admin, or else from the target user's AccessAllAssets flag.
                    bool accessall = login.User.UserType >= UserTypes.Admin;
                    if (!accessall)
                    {
                        UserAdditionalAttribute attr = CreateClient<UserQueryClient>(SystemParams.CompanyID).GetUserAdditionalAttribute(useriid);
                        if (attr != null)
                            accessall = attr.AccessAllAssets;
                    }

                    Users.UserFilterTemplateItem item = new Users.UserFilterTemplateItem();

                    List<AssetListItemInfo> assets = new List<AssetListItemInfo>();
                    AssetFilterInfo[] assetfilters = uprovider.GetAssetFilter(SystemParams.CompanyID, filterid);
                    if (assetfilters != null && assetfilters.Length > 0)
                    {
                        AssetListItemInfo[] userassets = null;
                        // With no target user and no access-all, userassets stays null and every
                        // asset filter entry is dropped. The group, type and jobsite sections
                        // below behave the same way.
                        if (!string.IsNullOrWhiteSpace(useriid))
                            userassets = CreateClient<AssetDataAdjustClient>(SystemParams.CompanyID).GetAssetsAssignedToUser(SystemParams.CompanyID, useriid);
                        foreach (var af in assetfilters)
                        {
                            AssetListItemInfo asset = new AssetListItemInfo();
                            asset.Id = af.Id;
                            asset.Name = af.Name;
                            asset.VIN = af.VIN;
                            asset.MakeName = af.MakeName;
                            asset.ModelName = af.ModelName;
                            asset.TypeName = af.TypeName;
                            if (accessall)
                                assets.Add(asset);
                            else if (userassets != null && userassets.Length > 0 && userassets.Select(m => m.Id).Contains(af.Id))
                                assets.Add(asset);
                        }
                    }
                    item.Assets = assets.ToArray();

                    List<Machines.MachineGroup> assetgroups = new List<Machines.MachineGroup>();
                    KeyValuePair<string, string>[] groupfilters = uprovider.GetAssetGroupFilter(SystemParams.CompanyID, filterid);
                    if (groupfilters != null && groupfilters.Length > 0)
                    {
                        Machines.MachineGroup[] usergroups = null;
                        if (!string.IsNullOrWhiteSpace(useriid))
                            usergroups = Machines.MachineManagement.GetMachineGroupByUser(useriid).OrderBy(m => m.GroupName).ToArray();
                        foreach (var gf in groupfilters)
                        {
                            Machines.MachineGroup group = new Machines.MachineGroup();
                            group.GroupID = gf.Key;
                            group.GroupName = gf.Value;
                            if (accessall)
                                assetgroups.Add(group);
                            else if (usergroups != null && usergroups.Length > 0 && usergroups.Select(m => m.GroupID).Contains(gf.Key))
                                assetgroups.Add(group);
                        }
                    }
                    item.AssetGroups = assetgroups.ToArray();

                    List<AssetType> assettypes = new List<AssetType>();
                    KeyValuePair<int, string>[] typefilters = uprovider.GetAssetTypeFilter(SystemParams.CompanyID, filterid);
                    if (typefilters != null && typefilters.Length > 0)
                    {
                        AssetType[] usertypes = null;
                        if (!string.IsNullOrWhiteSpace(useriid))
                            usertypes = Machines.MachineManagement.GetMachineTypesByUser(useriid);
                        foreach (var tf in typefilters)
                        {
                            AssetType type = new AssetType();
                            type.ID = tf.Key;
                            type.Name = tf.Value;
                            if (accessall)
                                assettypes.Add(type);
                            else if (usertypes != null && usertypes.Length > 0 && usertypes.Select(m => m.ID).Contains(tf.Key))
                                assettypes.Add(type);
                        }
                    }
                    item.AssetTypes = assettypes.ToArray();

                    List<JobSiteItem> jobsites = new List<JobSiteItem>();
                    KeyValuePair<long, string>[] jobsitefilters = uprovider.GetJobsiteFilter(SystemParams.CompanyID, filterid);
                    if (jobsitefilters != null && jobsitefilters.Length > 0)
                    {
                        JobSiteItem[] userjobsites = null;
                        if (!string.IsNullOrWhiteSpace(useriid))
                            userjobsites = CreateClient<JobSiteProvider>().GetUserJobsites(SystemParams.CompanyID, useriid);
                        foreach (var jf in jobsitefilters)
                        {
                            JobSiteItem jobsite = new JobSiteItem();
                            jobsite.ID = jf.Key;
                            jobsite.Name = jf.Value;
                            if (accessall)
                                jobsites.Add(jobsite);
                            else if (userjobsites != null && userjobsites.Length > 0 && userjobsites.Select(m => m.ID).Contains(jf.Key))
                                jobsites.Add(jobsite);
                        }
                    }
                    item.Jobsites = jobsites.ToArray();

                    return item;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads the user's AccessAllAssets flag. No stored attribute gives false.
        /// </summary>
        private bool GetAccessAllAssets(string uid)
        {
            bool ok = false;
            UserAdditionalAttribute attr = CreateClient<UserQueryClient>(SystemParams.CompanyID).GetUserAdditionalAttribute(uid);
            if (attr != null)
                ok = attr.AccessAllAssets;
            return ok;
        }
	}
}
