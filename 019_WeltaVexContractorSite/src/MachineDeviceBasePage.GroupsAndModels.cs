/*
 * Handles the page's asset and machine requests: group save, delete and list, asset lists, makes
 * and models, jobsites, contacts and machine icons. Each method checks for a login session first,
 * then reads the posted "ClientData" field, which holds a plain value, a JSON document or several
 * fields split on 'ª'. It then calls MachineManagement, UserManagement or a service client made by
 * CreateClient, and returns a status string, an array or an anonymous projection. An empty company
 * ID in the request falls back to SystemParams.CompanyID. On dealer sites, some methods open a
 * connection to that company's database instead. Most methods catch exceptions and return the
 * message text as the result, so callers must expect either data or a string.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;
using Zenlanix.Standard;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;


namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage : ContractorBasePage
    {
        /// <summary>
        /// Saves a machine group posted as JSON. Without FleetStatus_Write permission on asset
        /// management it returns an empty string, which differs from "Failed" for a missing
        /// session. Otherwise it returns "OK" after MachineManagement saves the group.
        /// </summary>
        object SaveMachineGroup()
        {
            if (this.GetCurrentLoginSession() != null)
            {
                if (this.CheckRight(SystemParams.CompanyID, (int)FeatureTypes.AssetMgmt, Zenlanix.Fleet.Services.User.Permissions.FleetStatus_Write) == false)
                    return "";

                var clientData = this.Request.Form["ClientData"];
                // The form value is HTML-decoded before JSON parsing, so entity-encoded characters
                // such as &quot; become the real quotes the parser needs.
                clientData = HttpUtility.HtmlDecode(clientData);

                MachineGroup mg = JsonConvert.DeserializeObject<MachineGroup>(clientData);
                MachineManagement.SaveMachineGroup(mg);

                return "OK";
            }
            return "Failed";
        }

        /// <summary>
        /// Save asset group
        /// </summary>
        object SaveAssetGroup()
        {
            // Returns the group's ID rather than "OK", so the client learns the ID of a newly
            // created group. On failure it returns "Failed" without a session, or a message
            // prefixed with "Failed to save asset group: " after logging the exception.
            try
            {
                var login = this.GetCurrentLoginSession();

                if (login != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var assetGroup = JsonConvert.DeserializeObject<AssetGroupInfo>(clientData);

                    // Generate ID if this is a new group
                    if (string.IsNullOrEmpty(assetGroup.Id))
                    {
                        // An empty or null Id marks a new group. The fresh GUID is assigned before
                        // the service call, so the value saved and the value returned are the
                        // same.
                        assetGroup.Id = Guid.NewGuid().ToString();
                    }

                    var client = CreateClient<AssetDataAdjustClient>();
                    // The company comes from SystemParams, not from the client, and the acting
                    // user's UID is passed along with the group.
                    client.UpdataAssetGroup(SystemParams.CompanyID, assetGroup, login.User.UID);

                    return assetGroup.Id;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "MachineDeviceBasePage.SaveAssetGroup", ex.Message, ex.ToString());
                return "Failed to save asset group: " + ex.Message;
            }
        }

        /// <summary>
        /// ClientData holds the group name as plain text, not JSON, so it is only HTML-decoded.
        /// </summary>
        object DeleteMachineGroup()
        {
            if (this.GetCurrentLoginSession() != null)
            {
                var groupNameJson = this.Request.Form["ClientData"];

                var groupName = HttpUtility.HtmlDecode(groupNameJson);

                int result = MachineManagement.DeleteMachineGroup(groupName);

                // A -1 result from MachineManagement is passed back as "-1" so the client can tell
                // it apart from success. Every other result gives "OK".
                if (result == -1) return "-1";

                return "OK";
            }
            return "Failed";
        }

        /// <summary>
        /// Delete asset group
        /// </summary>
        object DeleteAssetGroup()
        {
            // Unlike SaveAssetGroup, the catch returns the bare exception message. The client
            // therefore sees "OK", "Failed" or the message text.
            try
            {
                var login = this.GetCurrentLoginSession();

                if (login != null)
                {
                    var groupIdJson = this.Request.Form["ClientData"];
                    var groupId = HttpUtility.HtmlDecode(groupIdJson);

                    var client = CreateClient<AssetDataAdjustClient>();
                    client.DeleteAssetGroup(SystemParams.CompanyID, groupId, login.User.UID);

                    return "OK";
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "MachineDeviceBasePage.DeleteAssetGroup", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        object GetMachineGroups()
        {
            try
            {
                if (this.GetCurrentLoginSession() != null)
                {
                    // ClientData carries company ID and include-users text separated by 'ª'. With
                    // fewer than two fields, data[1] throws, and the catch returns that message.
                    var data = this.Request.Form["ClientData"].Split('ª');
                    var companyId = HttpUtility.HtmlDecode(data[0]);
                    var includeUsers = HttpUtility.HtmlDecode(data[1]);

                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    Zenlanix.Data.FISqlConnection conn = null;

                    // Only dealer sites build a connection to the requested company's database.
                    // Elsewhere conn stays null when passed to GetMachineGroups.
                    if (SystemParams.IsDealer)
                    {
                        var db = SystemParams.GetDbStringByCompany(companyId);
                        conn = new Zenlanix.Data.FISqlConnection(db);
                    }

                    var result = MachineManagement.GetMachineGroups(includeUsers, conn);

                    // Groups are returned sorted by GroupName.
                    return result.OrderBy(m => m.GroupName).ToArray();
                }

                return new MachineGroup[0];
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetMachineGroups", err.Message, err.ToString());
                return err.Message;
            }
        }

        /// <summary>
        /// Get asset groups
        /// </summary>
        object GetAssetGroups()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    var data = this.Request.Form["ClientData"].Split('ª');
                    var companyId = HttpUtility.HtmlDecode(data[0]);
                    var includeUsers = HttpUtility.HtmlDecode(data[1]);

                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    // The requested company is given to CreateClient, so the query client is made
                    // for that company rather than through a dealer connection.
                    var client = CreateClient<AssetQueryClient>(companyId);
                    var result = client.GetAssetGroups(companyId, includeUsers, login.User.UID);

                    return result.OrderBy(g => g.Name).ToArray();
                }

                return new AssetGroupInfo[0];
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetAssetGroups", err.Message, err.ToString());
                return err.Message;
            }
        }

        /// <summary>
        /// Get asset list
        /// </summary>
        object GetAssetList()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    // ClientData has at least seven 'ª'-separated fields: company, include-users
                    // text, VIN flag, aow flag, then machine, jobsite and make filters.
                    var data = this.Request.Form["ClientData"].Split('ª');
                    var companyId = HttpUtility.HtmlDecode(data[0]);
                    var includeUsers = HttpUtility.HtmlDecode(data[1]);

                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    // Only the exact string "1" counts as true; "0", "true" or an empty field all
                    // give false.
                    bool vin = data[2] == "1";
                    bool aow = data[3] == "1";
                    string[] machineIDs = null;
                    long[] jobsiteIDs = null;
                    string[] makeIDs = null;

                    // A filter other than "-1" becomes a one-element array, and "-1" leaves it
                    // null. For example, fields "-1", "42", "-1" give machineIDs null, jobsiteIDs
                    // {42} and makeIDs null. A non-numeric jobsite makes long.Parse throw, which
                    // the catch returns as text.
                    if (data[4] != "-1") machineIDs = new string[] { data[4] };
                    if (data[5] != "-1") jobsiteIDs = new long[] { long.Parse(data[5]) };
                    if (data[6] != "-1") makeIDs = new string[] { data[6] };

                    var client = CreateClient<AssetQueryClient>(companyId);
                    var assets = client.GetAssetListItemsByUser(companyId, login.User.UID, includeUsers, vin, 0, aow, machineIDs, jobsiteIDs, makeIDs);

                    // Results are sorted by VIN and projected. Name uses Name2 unless it is null
                    // or empty. Missing engine hours or odometer become 0, and values are rounded
                    // to two decimals, so 1234.567 becomes 1234.57.
                    return assets.OrderBy(m => m.VIN)
                        .Select(i => new
                        {
                            i.Id,
                            Name = string.IsNullOrEmpty(i.Name2) ? i.Name : i.Name2,
                            i.VIN,
                            i.MakeName,
                            i.ModelName,
                            i.TypeID,
                            i.TypeName,
                            EngineHours = Math.Round(i.EngineHours ?? 0, 2),
                            Odometer = Math.Round(i.Odometer ?? 0, 2),
                            i.OdometerUnits,
                            DisplayName = GetDisplayName(i),
                            i.OnRoad,
                            i.ShareStatus,
                            i.AcquisitionType,
                            i.AssetGroups,
                            i.Jobsites
                        }).ToArray();
                }

                return new AssetGroupInfo[0];
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetAssetList", err.Message, err.ToString());
                return err.Message;
            }
        }

        object[] GetUserAssignedAssets()
        {
            var login = this.GetCurrentLoginSession();
            if (login != null)
            {
                // Uses the same seven-field layout as GetAssetList, with search text in the second
                // field, plus an eighth field naming the user whose assets are wanted.
                var data = this.Request.Form["ClientData"].Split('ª');
                var companyId = HttpUtility.HtmlDecode(data[0]);
                var searchtext = HttpUtility.HtmlDecode(data[1]);
                if (string.IsNullOrEmpty(companyId))
                    companyId = SystemParams.CompanyID;

                bool vin = data[2] == "1";
                bool aow = data[3] == "1";
                string[] machineIDs = null;
                long[] jobsiteIDs = null;
                string[] makeIDs = null;

                if (data[4] != "-1") machineIDs = new string[] { data[4] };
                if (data[5] != "-1") jobsiteIDs = new long[] { long.Parse(data[5]) };
                if (data[6] != "-1") makeIDs = new string[] { data[6] };
                string userIID = data[7];
                // A blank or whitespace user IID means the logged-in user.
                if(string.IsNullOrWhiteSpace(userIID))
                    userIID = login.User.UID;

                var user = UserManagement.GetUserByIID(userIID);
                
                AssetListItemInfo[] assets = null;
                // The enum comparison selects users ranked below Admin. Such a user gets the full
                // asset query only when their additional attribute sets AccessAllAssets. Otherwise
                // they get just the assets assigned to them. A missing attribute record counts as
                // no access to all assets, while Admin and above always get the full query.
                if (user.UserType < UserTypes.Admin)
                {
                    var seeAllAsset = false;
                    var uAdnAttri = CreateClient<UserQueryClient>(SystemParams.CompanyID).GetUserAdditionalAttribute(userIID);
                    if (uAdnAttri != null)
                        seeAllAsset = uAdnAttri.AccessAllAssets;
                    if (seeAllAsset)
                        assets = CreateClient<AssetQueryClient>(companyId).GetAssetListItemsByUser(
                            companyId, userIID, searchtext, vin, 0, aow, machineIDs, jobsiteIDs, makeIDs);
                    else
                        assets = CreateClient<AssetDataAdjustClient>(companyId).GetAssetsAssignedToUser(companyId, userIID);
                }
                else assets = CreateClient<AssetQueryClient>(companyId).GetAssetListItemsByUser(
                    companyId, userIID, searchtext, vin, 0, aow, machineIDs, jobsiteIDs, makeIDs);

                // The search text is applied again locally across VIN, ID, both names, make, type
                // and model using Helper.Contains. This also filters the assigned-assets path,
                // which takes no search text.
                if (!string.IsNullOrWhiteSpace(searchtext))
                {
                    assets = assets.Where(mi => Helper.Contains(mi.VIN, searchtext) || Helper.Contains(mi.Id.ToString(), searchtext)
                       || Helper.Contains(mi.Name, searchtext) || Helper.Contains(mi.Name2, searchtext) || Helper.Contains(mi.MakeName, searchtext)
                       || Helper.Contains(mi.TypeName, searchtext) || Helper.Contains(mi.ModelName, searchtext)).ToArray();
                }

                // Uses the same projection as GetAssetList but without TypeID.
                return assets.OrderBy(m => m.VIN)
                        .Select(i => new
                        {
                            i.Id,
                            Name = string.IsNullOrEmpty(i.Name2) ? i.Name : i.Name2,
                            i.VIN,
                            i.MakeName,
                            i.ModelName,
                            i.TypeName,
                            EngineHours = Math.Round(i.EngineHours ?? 0, 2),
                            Odometer = Math.Round(i.Odometer ?? 0, 2),
                            i.OdometerUnits,
                            DisplayName = GetDisplayName(i),
                            i.OnRoad,
                            i.ShareStatus,
                            i.AcquisitionType,
                            i.AssetGroups,
                            i.Jobsites
                        }).ToArray();
            }
            else return new AssetGroupInfo[0];
        }

        /// <summary>
        /// Get display name for asset
        /// </summary>
        string GetDisplayName(AssetListItemInfo a)
        {
            // Falls through Name2, Name, VIN and then Id, skipping null or whitespace values. For
            // example, Name2 " ", Name null and VIN "ABC" give "ABC". The Name field in the
            // projections only tests for empty, so there a whitespace Name2 is kept.
            var result = a.Name2;
            if (string.IsNullOrWhiteSpace(result))
                result = a.Name;

            if (string.IsNullOrWhiteSpace(result))
                result = a.VIN;

            if (string.IsNullOrWhiteSpace(result))
                result = a.Id.ToString();

            return result;
        }

        object GetJobsiteAssetList()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    // ClientData has three 'ª'-separated fields: company, search text and jobsite
                    // ID. The jobsite ID goes through long.Parse, so a bad value ends in the
                    // catch.
                    var data = this.Request.Form["ClientData"].Split('ª');
                    var companyId = HttpUtility.HtmlDecode(data[0]);
                    var searchtext = HttpUtility.HtmlDecode(data[1]);
                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    var jobsiteID = long.Parse(data[2]);

                    var client = CreateClient<JobSiteProvider>(companyId);
                    // Lists assets not in the given jobsite, filtered by search text for the
                    // current user.
                    var assets = client.GetAssetsNotInJobSite(companyId, jobsiteID, searchtext, login.User.UID);

                    // The service's order is kept and no sort is applied. AssetName prefers
                    // AssetName2 when it is not empty, and the distance is rounded to two
                    // decimals.
                    return assets.Select(i => new
                    {
                        AssetId = i.AssetId,
                        AssetName = string.IsNullOrEmpty(i.AssetName2) ? i.AssetName : i.AssetName2,
                        i.VIN,
                        i.MakeName,
                        i.ModelName,
                        i.TypeName,
                        DistanceFromSite = Math.Round(i.DistanceFromSite, 2),
                        i.DistanceUnits,
                        i.Suggested
                    }).ToArray();
                }

                return new AssetGroupInfo[0];
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetJobsiteAssetList", err.Message, err.ToString());
                return err.Message;
            }
        }

        object GetMachineGroupByUser()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    // Reads no ClientData. Groups come from the logged-in user's UID and are
                    // sorted by GroupName.
                    var result = MachineManagement.GetMachineGroupByUser(login.User.UID);

                    return result.OrderBy(m => m.GroupName).ToArray();
                }

                return new MachineItem[0];
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetMachineGroupByUser", err.Message, err.ToString());
                return err.Message;
            }
        }

        object GetAssetsByGroup()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (this.GetCurrentLoginSession() != null)
                {
                    var itemStr = this.Request.Form["ClientData"];
                    // ClientData is the decoded asset group identifier.
                    var item = HttpUtility.HtmlDecode(itemStr);

                    var client = CreateClient<AssetQueryClient>();

                    // The query always uses the site's own company, not one supplied by the
                    // client.
                    var result = client.GetAssetsByAssetGroup(SystemParams.CompanyID, item);

                    // Assets flagged Hide are removed before returning. Without a session the
                    // method returns an empty string instead of an array.
                    return result.Where(a => !a.Hide).ToArray();
                }

                return "";
            }
            catch (Exception err)
            {
                AddLog("ERROR", "MachineDeviceBasePage.GetAssetsByGroup", err.Message, err.ToString());
                return err.Message;
            }
        }

        object GetAssetMakes()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    // The decoded ClientData is used as the company ID directly, with no fallback
                    // to SystemParams.CompanyID.
                    var companyId = HttpUtility.HtmlDecode(clientData);
                    var client = CreateClient<AssetClassProvider>();
                    var result = client.GetAssetMakes(companyId);
                    List<AssetMakeItem> makes = new List<AssetMakeItem>();
                    foreach (var mk in result)
                    {
                        var m = new AssetMakeItem();
                        // Each service make is copied into an AssetMakeItem with
                        // Helper.CloneProperty, and the list is sorted by Name. The catch returns
                        // the message without logging it.
                        Helper.CloneProperty(m, mk);
                        makes.Add(m);
                    }
                    return makes.OrderBy(m => m.Name).ToArray();
                }
                else return new AssetMakeItem[0];
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }
        object GetAssetModels()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    // ClientData here is a JSON string array, [make ID, company ID], rather than
                    // 'ª'-separated text. Only the company element is HTML-decoded.
                    var data = JsonConvert.DeserializeObject<string[]>(clientData);

                    int makeID = -1;
                    // A non-numeric make ID yields 0, not -1, because int.TryParse sets its out
                    // value to 0 on failure.
                    int.TryParse(data[0], out makeID);
                    var companyId = HttpUtility.HtmlDecode(data[1]);

                    var client = CreateClient<AssetClassProvider>();
                    var result = client.GetAssetModels(makeID, companyId);
                    List<AssetModelItem> models = new List<AssetModelItem>();
                    foreach (var mk in result)
                    {
                        var m = new AssetModelItem();
                        Helper.CloneProperty(m, mk);
                        // Make and type values are copied explicitly between the differently named
                        // members, and only when the source ID is positive. Otherwise the item
                        // keeps whatever CloneProperty set.
                        if (mk.MakeId > 0)
                        {
                            m.MakeID = mk.MakeId;
                            m.MakeName = mk.MakeName;
                        }
                        if (mk.TypeId > 0)
                        {
                            m.TypeID = mk.TypeId;
                            m.TypeName = mk.TypeName;
                        }
                        models.Add(m);
                    }
                    return models.OrderBy(m => m.Name).ToArray();
                }
                else return new AssetModelItem[0];
            }
            catch (Exception excep)
            {
                return excep.Message;
            }
        }
        object SaveMachineMake()
        {
            try
            {
                var login = this.GetCurrentLoginSession();
                if (login != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    // Only a make whose ID is zero or below reaches UpdateOrCreateMake. Any
                    // positive ID returns "OK" straight away.
                    AssetMakeItem make = JsonConvert.DeserializeObject<AssetMakeItem>(clientData);
                    if (make.ID > 0) return "OK";
                    var client = CreateClient<AssetClassProvider>();
                    client.UpdateOrCreateMake(make.ID, make.Name, login.User.UID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        object SaveMachineModel()
        {
            try
            {
                var user = GetCurrentUser();
                var canSyncToFleet = CheckRight(SystemParams.CompanyID, (int)FeatureTypes.AssetMgmt, Zenlanix.Fleet.Services.User.Permissions.FleetStatus_Write);
                // Access depends on user type, not on a session: only SuperAdmin and Admin users
                // pass, and all others, or no user, get "Failed".
                if (user != null && (user.UserType == UserTypes.SuperAdmin || user.UserType == UserTypes.Admin))
                {
                    var clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    AssetModelItem make = JsonConvert.DeserializeObject<AssetModelItem>(clientData);
                    if (make.ID > 0) return "OK";
                    var client = CreateClient<AssetClassProvider>();
                    // The model is saved with its make, type and name under the user's IID. As
                    // with makes, only items with ID zero or below get this far.
                    client.UpdateOrCreateModel(make.MakeID, make.ID, make.Name, make.TypeID, user.IID);
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        object DeleteMachineMake()
        {
            return "OK";
        }
        object DeleteMachineModel()
        {
            return "OK";
        }

        object GetActiveJobsites()
        {
            try
            {
                JobSiteViewItem[] jobsites = null;
                if (this.GetCurrentLoginSession() != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    var companyId = HttpUtility.HtmlDecode(clientData);
                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    var jobSiteClient = CreateClient<JobSiteProvider>(companyId);
                    // Each job site is reduced to a view item with just ID and Name.
                    var jobsitelist = jobSiteClient.GetJobSiteItems(companyId, "", false);

                    var jobviewlist = new List<JobSiteViewItem>();
                    foreach (var job in jobsitelist)
                    {
                        var jobview = new JobSiteViewItem();
                        jobview.ID = job.ID;
                        jobview.Name = job.Name;
                        jobviewlist.Add(jobview);
                    }
                    jobsites = jobviewlist.ToArray();
                }
                else
                {
                    jobsites = new JobSiteViewItem[0];
                }

                // The OrderBy result is returned without ToArray, so it is a lazily evaluated
                // sequence sorted by Name.
                return jobsites.OrderBy(m => m.Name);
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }

        object GetContacts()
        {
            try
            {
                var login = this.GetCurrentLoginSession();

                UserInfo[] account = null;
                if (login != null)
                {
                    var clientData = this.Request.Form["ClientData"];
                    var companyId = HttpUtility.HtmlDecode(clientData);
                    if (string.IsNullOrEmpty(companyId))
                        companyId = SystemParams.CompanyID;

                    // Active users are fetched with the session ID for the requested company and
                    // sorted by DisplayName. Without a session, an empty array is returned.
                    account = UserManagement.GetActiveUsers(login.SessionID, companyId);

                    account = account.OrderBy(u => u.DisplayName).ToArray();
                }
                else
                {
                    account = new UserInfo[0];
                }


                return account;
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }

        object ChangeMachineIconFile()
        {
            try
            {
                if (this.GetCurrentLoginSession() != null)
                {
                    // ClientData is read from Request.Params, which also covers the query string,
                    // and is parsed as a key/value pair. Key is the company used on dealer sites,
                    // and Value is the machine ID.
                    var str2 = HttpUtility.HtmlDecode(this.Request.Params["ClientData"]);
                    var par2 = JsonConvert.DeserializeObject<Zenlanix.ServiceModel.StringKeyValue>(str2);

                    HttpPostedFile file = null;
                    byte[] buf = null;
                    // Only the first uploaded file is used. With none, an empty file name and a
                    // null buffer are passed on.
                    if (this.Request.Files.Count > 0)
                    {
                        file = this.Request.Files[0];
                        buf = ConvertFile2bytes(file);
                    }


                    Zenlanix.Data.FISqlConnection conn = null;
                    if (SystemParams.IsDealer)
                    {
                        var id = par2.Key;
                        if (string.IsNullOrEmpty(id))
                            id = SystemParams.CompanyID;
                        var db = SystemParams.GetDbStringByCompany(id);
                        conn = new Zenlanix.Data.FISqlConnection(db);
                    }

                    // Convert.ToInt64 throws on a non-numeric machine ID, and the catch returns
                    // that message.
                    MachineManagement.ChangeMachineIconFile(Convert.ToInt64(par2.Value), file == null ? "" : file.FileName, buf,
                        conn);

                    return "OK";
                }

                return "Failed";
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }
    }
}
