/*
 * Reads and maintains the site's users, user groups, contractor links and operation permissions by
 * combining a remote Fleet user service with local database tables. User lists come from Fleet
 * clients created per company and session, are filtered in memory and are converted to the site's
 * UserInfo shape by the paired ConvertUserItem overloads, with ToSiteUserType and ToFleetUserType
 * translating the two level schemes. Group membership, contractor grants and site title styles are
 * read through SystemParams.GetDbInstance, while operation rights come from
 * SystemParams.FICDBInstance. GetUserOrGroupPermission builds one row per operation and then
 * overlays direct, group and restricted rights, so its lists must stay index-aligned. Multi-row
 * writes run in one FISqlTransaction that commits as its last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.User;
using System.Data;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects;
using Zenlanix.Fleet.Services.Base;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using Zenlanix.ServiceModel;


namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// Stateless helper: every method opens its own service client or database instance, so calls
    /// need no set-up order beyond a valid session or company where one is asked for.
    /// </summary>
    public static class UserManagement
    {
        /// <summary>
        /// Returns every user of a company as site UserInfo objects with their local group names
        /// attached; a null or empty companyid falls back to SystemParams.CompanyID.
        /// </summary>
        public static UserInfo[] GetUsers(string companyid = null, string filter = null)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            // The client is created with an empty session string, so this lookup does not carry a
            // caller's session; filter is passed through to the service unchanged.
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(companyid,string.Empty).GetUsersByCustomerID(companyid,filter);  
            // A null or empty service result returns an empty array before the group table is
            // read, so no database query is spent on a company without users.
            if (users == null || users.Length == 0) return new UserInfo[0];

    
            // The group map is loaded once for all users instead of one query per user; it is
            // keyed by user IID, matching IID on the converted user.
            var usergrs = GetGroupsMaps();


            List<UserInfo> uservos = new List<UserInfo>();


            foreach (var row in users)
            {
                var uservo = ConvertUserItem(row);
                // Users with no USERGROUPMAP row keep whatever GroupNames the converter left;
                // users found in the map get its names, which may be an empty array.
                if(usergrs.ContainsKey(uservo.IID))
                    uservo.GroupNames = usergrs[uservo.IID].ToArray();
                uservos.Add(uservo);
            }

            return uservos.ToArray();
        }

        
        /// <summary>
        /// Builds user IID to group-name lists from one joined query. The left join keeps map rows
        /// whose group row is missing; such a user still gets a key but a null name is read as
        /// empty and is not added, so that user ends up with an empty list.
        /// </summary>
        private static Dictionary<string, List<string>> GetGroupsMaps()
        {
            var db = SystemParams.GetDbInstance();
            // Ordering by GROUPNAME means each user's list comes out alphabetical, since rows are
            // appended in query order.
            var dt = db.GetDataTableBySQL("select m.USERIID,m.GROUPID,g.GROUPNAME from USERGROUPMAP m left join USERGROUPS g on m.GROUPID=g.GROUPID order by GROUPNAME");
            if (dt.Rows.Count == 0) return new Dictionary<string, List<string>>();

            Dictionary<string, List<string>> iidgrsdict = new Dictionary<string, List<string>>();
            foreach (DataRow dr in dt.Rows)
            {
                string iid = FIDbAccess.GetFieldString(dr["USERIID"], string.Empty);
                string gid= FIDbAccess.GetFieldString(dr["GROUPID"], string.Empty);
                string grname = FIDbAccess.GetFieldString(dr["GROUPNAME"], string.Empty);
                // Two rows for the same IID, for example groups "Crew" then "Office", produce one
                // key with ["Crew", "Office"].
                if (!iidgrsdict.ContainsKey(iid))
                    iidgrsdict[iid] = new List<string>();

                if(!string.IsNullOrEmpty(grname))
                    iidgrsdict[iid].Add(grname);
            }
            return iidgrsdict;
        }

        /// <summary>
        /// Like GetUsers but carries the caller's session, drops inactive users and attaches no
        /// group names.
        /// </summary>
        public static UserInfo[] GetActiveUsers(string sessionid, string companyid = null)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(companyid, sessionid).GetUsersByCustomerID(companyid,"");
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                if(item.Active)
                    retlist.Add(ConvertUserItem(item));
            }
            return retlist.ToArray();
        }
        /// <summary>
        /// Returns active login users who are marked as work order followers in the customer's
        /// additional user attributes.
        /// </summary>
        public static UserInfo[] GetAllFollowers(string sessionid, string companyid = null)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(companyid, sessionid);
            var users = client.GetUsersByCustomerID(companyid, "");
            var addattrs = client.GetUserAdditionalAttributeByCustomer(companyid);
            // The follower IIDs come from a second call on the same client; a user is kept only if
            // its UID is in this list.
            var followers = (from x in addattrs where x.WorkOrderFollower select x.UserIID).ToArray();
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                // UID matching ignores case, so "ab12" in the attribute list matches a user UID of
                // "AB12"; contacts that are not login users (IsUser false) are excluded even if
                // flagged.
                if (item.Active && item.IsUser && followers.Contains(item.UID, StringComparer.OrdinalIgnoreCase))
                    retlist.Add(ConvertUserItem(item));
            }
            return retlist.ToArray();
        }
    
        /// <summary>
        /// Returns active users, optionally narrowed by a text filter; the filter is applied here
        /// in memory, not sent to the service, which receives an empty string.
        /// </summary>
        public static UserInfo[] GetSalespersons(string sessionid, string companyid = null, string filter="")
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            // Example: with filter "sm", active users "jsmith" (ID) and "Smart, A." (Name) both
            // match, while an inactive "smith2" does not, because the Active test comes first.
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(companyid, sessionid).GetUsersByCustomerID(companyid, "");
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                if (item.Active)
                {
                    // A blank filter returns every active user. Otherwise the filter is a
                    // case-insensitive substring match on ID, Name or FOB; a null FOB or Name on a
                    // user simply does not match.
                    if(string.IsNullOrWhiteSpace(filter))
                        retlist.Add(ConvertUserItem(item));
                    else if (item.ID.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        (item.Name != null && item.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (item.FOB != null && item.FOB.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                        retlist.Add(ConvertUserItem(item));
                }                
                    
            }
            return retlist.ToArray();
        }
        
        /// <summary>
        /// Maps a Fleet user to the site UserInfo field by field; a null input returns null so
        /// callers such as GetUserByIID pass a missing user straight through.
        /// </summary>
        private static UserInfo ConvertUserItem(Zenlanix.Fleet.Services.User.UserInfo user)
        {
            if (user == null) return null;
            UserInfo ui = new UserInfo();
            ui.IID = user.UID;
            ui.ID = user.ID;
            ui.DisplayName = user.Name;
            // Levels are translated, not copied, because the two enums number them differently;
            // see ToSiteUserType.
            ui.UserType = ToSiteUserType(user.UserType);
            ui.Active = user.Active;
            ui.TextAddress = user.TextAddress;
            ui.TextAddressDisplayText = user.TextAddressDisplayText;
            ui.Mobile = user.Mobile;
            ui.MobilePhoneDisplayText = user.MobilePhoneDisplayText;
            ui.BusinessPhone = user.BusinessPhone;
            ui.BusinessPhoneDisplayText = user.BusinessPhoneDisplayText;
            ui.Notes = user.Remark;
            ui.IsUser = user.IsUser;
            // ContactType is cast by numeric value between the two enums, so both must keep the
            // same numbers for each contact type.
            ui.ContactType = (ContactTypes)user.ContactType;
            ui.ManagerIID = user.ManagerIID;
            ui.ManagerName = user.ManagerName;
            ui.AssignedWorkOrders = user.AssignedWorkOrders;
            ui.EmailOptOut = user.EmailOptOut;
            ui.InspectEmailList = user.InspectEmailList;
            ui.TeamIntelligenceUser = user.TeamIntelligenceUser;
            ui.FOB = user.FOB;
            ui.HourlyRate = user.HourlyRate;
            ui.AllowLoginIntoPC = user.AllowLoginIntoPC;
            ui.AllowLoginIntoFleetMobile = user.AllowLoginIntoFleetMobile;
            ui.AllowLoginIntoInspectMobile = user.AllowLoginIntoInspectMobile;
            ui.AllowMobileBarcodeScanning = user.AllowMobileBarcodeScanning;
            ui.PreferredLanguage = user.PreferredLanguage;
            ui.LoginVerifyType = user.LoginVerifyType;
            ui.TimeZone = user.TimeZone;
            // When a manager IID is present, Managers is filled with a single stub holding only
            // IID and DisplayName; otherwise Managers is left as the UserInfo default.
            if (!string.IsNullOrWhiteSpace(ui.ManagerIID))
                ui.Managers = new UserInfo[] { new UserInfo { IID = ui.ManagerIID, DisplayName = ui.ManagerName } };
            return ui;
        
        }

        /// <summary>
        /// Reverse mapping used before add and update calls. Email is set from the site ID, and the
        /// display-text fields and ManagerName are not copied, so only the fields assigned here
        /// reach the service.
        /// </summary>
        private static Zenlanix.Fleet.Services.User.UserInfo ConvertUserItem(UserInfo user)
        {
            if (user == null) return null;
            Zenlanix.Fleet.Services.User.UserInfo ui = new Zenlanix.Fleet.Services.User.UserInfo();
            ui.UID = user.IID;
            ui.ID = user.ID;
            ui.Name = user.DisplayName;
            // Level goes through ToFleetUserType so a site Admin becomes the Fleet Admin value
            // rather than its raw number.
            ui.UserType = ToFleetUserType(user.UserType);
            ui.Active = user.Active;
            ui.Email = user.ID;
            ui.TextAddress = user.TextAddress;
            ui.Mobile = user.Mobile;
            ui.BusinessPhone = user.BusinessPhone;
            ui.Remark = user.Notes;
            ui.IsUser = user.IsUser;
            ui.ContactType = (Zenlanix.Fleet.Services.User.ContactTypes)user.ContactType;
            ui.ManagerIID = user.ManagerIID;
            ui.AssignedWorkOrders = user.AssignedWorkOrders;
            ui.EmailOptOut = user.EmailOptOut;
            ui.InspectEmailList = user.InspectEmailList;
            ui.TeamIntelligenceUser = user.TeamIntelligenceUser;
            ui.FOB = user.FOB;
            ui.HourlyRate = user.HourlyRate;
            ui.AllowLoginIntoPC = user.AllowLoginIntoPC;
            ui.AllowLoginIntoFleetMobile = user.AllowLoginIntoFleetMobile;
            ui.AllowLoginIntoInspectMobile = user.AllowLoginIntoInspectMobile;
            ui.AllowMobileBarcodeScanning = user.AllowMobileBarcodeScanning;
            ui.PreferredLanguage = user.PreferredLanguage;
            ui.LoginVerifyType = user.LoginVerifyType;
            ui.TimeZone = user.TimeZone;
            return ui;
        }

        /// <summary>
        /// The Fleet service numbers its levels otherwise (Normal 1 .. ForesightManager 6, Admin 10,
        /// SuperAdmin 20): its user levels become Common, its Admin Admin and its SuperAdmin
        /// SupperAdmin; 0 and below (Readonly, Software) keep their number.
        /// </summary>
        private static UserTypes ToSiteUserType(Zenlanix.Fleet.Services.User.UserTypes type)
        {
            // Checks run from the highest threshold down; reordering them would let a SuperAdmin
            // match the Admin test first. Example: a Fleet level of 6 fails the first two tests
            // and returns Common.
            if (type >= Zenlanix.Fleet.Services.User.UserTypes.SuperAdmin) return UserTypes.SupperAdmin;
            if (type >= Zenlanix.Fleet.Services.User.UserTypes.Admin) return UserTypes.Admin;
            if (type >= Zenlanix.Fleet.Services.User.UserTypes.Normal) return UserTypes.Common;
            return (UserTypes)(int)type;
        }

        /// <summary>
        /// Inverse of ToSiteUserType with the same top-down order: site values at or above
        /// SupperAdmin, Admin and Common collapse to one Fleet value each, and anything lower is
        /// cast through its number unchanged.
        /// </summary>
        private static Zenlanix.Fleet.Services.User.UserTypes ToFleetUserType(UserTypes type)
        {
            if (type >= UserTypes.SupperAdmin) return Zenlanix.Fleet.Services.User.UserTypes.SuperAdmin;
            if (type >= UserTypes.Admin) return Zenlanix.Fleet.Services.User.UserTypes.Admin;
            if (type >= UserTypes.Common) return Zenlanix.Fleet.Services.User.UserTypes.Normal;
            return (Zenlanix.Fleet.Services.User.UserTypes)(int)type;
        }

        /// <summary>
        /// Returns login users of the current company whose translated site level is below
        /// SalesRepresentative, so the comparison depends on the order of the site UserTypes enum.
        /// </summary>
        public static UserInfo[] GetUnmanagementUsers()
        {
            // The service result is iterated directly, so this method expects a non-null array
            // from GetUsersByCustomerID.
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(SystemParams.CompanyID, string.Empty).GetUsersByCustomerID(SystemParams.CompanyID,"");  
            
            List<UserInfo> uservos = new List<UserInfo>();

            foreach (var row in users)
            {
                //only selete dealer user
                if (row.IsUser && ToSiteUserType(row.UserType) < UserTypes.SalesRepresentative)
                {
                    var uservo = ConvertUserItem(row);
                    uservos.Add(uservo);
                }
            }

            return uservos.ToArray();
        }

        /// <summary>
        /// Concatenates the company's users, the Foresight users and, on non-dealer sites, the
        /// first dealer's users. No de-duplication is done, so a user returned by two sources
        /// appears twice.
        /// </summary>
        public static UserInfo[] GetAllAvailableUsers()
        {

            List<UserInfo> retusers = new List<UserInfo>();

            retusers.AddRange(GetUsers());
            retusers.AddRange(GetForesightUsers());

           

            // Only non-dealer sites add a dealer's users; when GetFirstDealerInfo returns null
            // nothing extra is added.
            if (!SystemParams.IsDealer)
            {
                var firstdealer = SystemParams.GetFirstDealerInfo();
                if (firstdealer != null)
                {
                    // The dealer's users come through GetUsers, so they also get local group names
                    // attached.
                    var dusers = GetUsers(firstdealer.ID);
                    retusers.AddRange(dusers);
                }
            }
            return retusers.ToArray();

        }

        /// <summary>
        /// Reads users of the fixed customer ID "Foresight" using a client created without company
        /// or session arguments; no group names are attached.
        /// </summary>
        public static UserInfo[] GetForesightUsers()
        {
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>().GetUsersByCustomerID("Foresight","");

            List<UserInfo> uservos = new List<UserInfo>();

            foreach (var user in users)
            {
                uservos.Add(ConvertUserItem(user));
            }

            return uservos.ToArray();
            
        }

        /// <summary>
        /// Converts a row from the local USERS table. USERTYPE is cast straight to the site enum
        /// without ToSiteUserType, and ACTIVE counts as true only when it equals 1; null columns
        /// become empty strings or 0.
        /// </summary>
        private static UserInfo ConvertToUserInfo(DataRow dr)
        {
            UserInfo ui = new UserInfo();
            ui.IID = FIDbAccess.GetFieldString(dr["USERIID"], string.Empty);
            ui.ID = FIDbAccess.GetFieldString(dr["USERID"], string.Empty);
            ui.DisplayName = FIDbAccess.GetFieldString(dr["USERNAME"], string.Empty);
            ui.UserType = (UserTypes)FIDbAccess.GetFieldInt(dr["USERTYPE"], 0);          
            ui.Active = FIDbAccess.GetFieldInt(dr["ACTIVE"], 0) == 1;
            ui.Mobile = FIDbAccess.GetFieldString(dr["MOBILE"], string.Empty);
            ui.BusinessPhone =FIDbAccess.GetFieldString(dr["BUSINESSPHONE"], string.Empty);
            ui.Notes = FIDbAccess.GetFieldString(dr["NOTES"], string.Empty);
            return ui;
        }


        /// <summary>
        /// Resolves the user behind a login session; a null session result returns null.
        /// </summary>
        public static UserInfo GetUserBySessionID(string sessionid)
        {
            var user = FleetServiceClientHelper.CreateClient<UserQueryClient>(sessionid).GetLoginSession(sessionid);
            if (user == null)
            {
                return null;
            }
            else if (user.User.IsForesightUser)
            {
                UserInfo ui = new UserInfo();
                ui.IID = user.User.UID;
                ui.ID = user.User.ID;
                ui.DisplayName = user.User.Name;
                ui.Active = true;
                ui.UserType = UserTypes.SupperAdmin;
                ui.TimeZone = user.User.TimeZone;
                return ui;
            }
            else
            {
                return ConvertUserItem(user.User);           
            }
        }

        /// <summary>
        /// A null result from the service passes through ConvertUserItem and returns null.
        /// </summary>
        public static UserInfo GetUserByIID(string iid)
        {
            var user = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>().GetUserByIID(iid);
            return ConvertUserItem(user);
        }

        public static UserInfo GetUserByID(string userid)
        {
            var user = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>().GetUserByUserID(userid);
            return ConvertUserItem(user);
        }

      

        /// <summary>
        /// Creates a user through the Fleet service and returns the UID the service assigned. The
        /// site object is converted first and stamped with the current company; the avatar, if
        /// given, is stored after the user exists because it needs the returned UID.
        /// </summary>
        public static string AddUser(UserInfo ui, string password, string addby, string sessionid, string clienthost, byte[] avadarBytes)
        {
            try
            {
                var user = ConvertUserItem(ui);
                user.CompanyID = SystemParams.CompanyID;
                var queryclient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
                // The session and client host are set as properties on the client as well as
                // passed at creation, so the service call carries both.
                queryclient.SessionID = sessionid;
                queryclient.ClientHost = clienthost;
                user = queryclient.AddNewUser(user, password, addby);
                if (avadarBytes != null)
                {
                    // The avatar is passed through Helper.GetThumbImg with 300 by 300 before
                    // upload; a null avatar skips both steps.
                    avadarBytes = Helper.GetThumbImg(avadarBytes, 300, 300);
                    queryclient.SetUserAvatar(user.UID, avadarBytes);
                }
                return user.UID;
            }
            catch (Exception ex)
            {
                // Failures are logged with the user's ID and then rethrown with the bare throw,
                // which keeps the original stack trace for the caller.
                SystemParams.WriteLog("Error", typeof(UserManagement).FullName + ".AddUser", "Add new user failed: " + ui.ID, ex.ToString());
                throw;
            }
        
        }
        /// <summary>
        /// Updates an existing user through the service and optionally replaces the avatar; unlike
        /// AddUser the UID comes from the caller's UserInfo.IID.
        /// </summary>
        public static void UpdateUserInfo(UserInfo ui, string updatedby, string sessionid, string clienthost, byte[] avadarBytes)
        {
            try
            {
                var user = ConvertUserItem(ui);
                user.CompanyID = SystemParams.CompanyID;
                var queryclient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
                queryclient.SessionID = sessionid;
                queryclient.ClientHost = clienthost;
                queryclient.UpdateUser(user, updatedby);
                // The avatar is uploaded only after UpdateUser returns, so a failed update leaves
                // the old avatar in place; a failed upload after a successful update still
                // rethrows.
                if (avadarBytes != null)
                {
                    avadarBytes = Helper.GetThumbImg(avadarBytes, 300, 300);
                    queryclient.SetUserAvatar(user.UID, avadarBytes);
                }
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("Error", typeof(UserManagement).FullName + ".UpdateUserInfo", "Update user failed: " + ui.IID, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Stores the bytes as given; unlike AddUser and UpdateUserInfo this path does not resize
        /// the image first.
        /// </summary>
        public static void SetUserAvatar(string sessionid, string uid, byte[] avadarBytes)
        {
            try
            {
                var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
                client.SetUserAvatar(uid, avadarBytes);
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("Error", typeof(UserManagement).FullName + ".SetUserAvatar", "Set user Avatar failed: " + uid, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sets a new password through the service; no exception handling here, so service errors
        /// reach the caller unlogged.
        /// </summary>
        public static void ResetPassword(string useriid, string password, string resetby, string sessionid, string clienthost)
        {
            
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
            client.SessionID = sessionid;
            client.ClientHost = clienthost;
            client.ResetPassword(useriid, password,true, resetby);
        }

        /// <summary>
        /// Returns true for any IID; the argument is not read.
        /// </summary>
        public static bool CanDeleteUser(string useriid)
        {
            return true;
        }
        public static byte[] GetUserAvatar(string sessionid,string useriid)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
            return client.GetUserAvatar(useriid);
        }

        /// <summary>
        /// Lists all local user groups sorted by name, without their member lists.
        /// </summary>
        public static UserGroupInfo[] GetGroups()
        {
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL("select GROUPID,GROUPNAME,NOTES from USERGROUPS order by GROUPNAME ASC");
           
            List<UserGroupInfo> ugis = new List<UserGroupInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                ugis.Add(ConvertToUserGroupInfo(dr));
            }
            return ugis.ToArray();
        }

        /// <summary>
        /// Lists the groups a user belongs to, found through USERGROUPMAP, sorted by name; an
        /// unknown IID yields an empty array.
        /// </summary>
        public static UserGroupInfo[] GetGroupsByUser(string useriid)
        {
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL("select GROUPID,GROUPNAME,NOTES from USERGROUPS where GROUPID in (select GroupID from USERGROUPMAP where UserIID={0}) order by GROUPNAME ASC", useriid);

            List<UserGroupInfo> ugis = new List<UserGroupInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                ugis.Add(ConvertToUserGroupInfo(dr));
            }
            return ugis.ToArray();
        }


        /// <summary>
        /// Returns null when no group has this ID; otherwise fills Users from the local USERS table
        /// via GetUserInfoByGoupid.
        /// </summary>
        public static UserGroupInfo GetGroup(string groupid)
        {
            var db = SystemParams.GetDbInstance();
            UserGroupInfo ug = null;
            var dt = db.GetDataTableBySQL("select GROUPID,GROUPNAME,NOTES from USERGROUPS where GROUPID={0}", groupid);
            if (dt.Rows.Count > 0)
            {
                ug = ConvertToUserGroupInfo(dt.Rows[0]);
                ug.Users = GetUserInfoByGoupid(groupid);
            }

            return ug;
        }

        /// <summary>
        /// Returns the IDs of the user's groups. When the user has none the list holds a single
        /// empty GUID string, so callers building an IN list never receive an empty list.
        /// </summary>
        public static List<string> GetUserGroupIDByUserIID(string userIID)
        {
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL("select GroupID from [USERGROUPMAP] where UserIID={0}", userIID);

            List<string> groupids = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // A null GroupID value is replaced by the empty GUID string.
                groupids.Add(FIDbAccess.GetFieldString(dr["GroupID"], Guid.Empty.ToString()));
            }
            if (groupids.Count == 0)
                groupids.Add(Guid.Empty.ToString());
            return groupids;
        }

        /// <summary>
        /// Inserts a group and its member rows in one transaction. The name must not match another
        /// group's name; the check excludes the group's own ID.
        /// </summary>
        public static void AddGroup(UserGroupInfo gi)
        {
            if (CheckGroupnameRepeat(gi.Name, gi.ID))
            {
                throw new Exception("The User Group name must be unique.");
            }
            using (FISqlTransaction tran = new FISqlTransaction(SystemParams.DataDbConnectionString))
            {
                tran.ExecSQL("insert into USERGROUPS(GROUPID,GROUPNAME,NOTES) values({0},{1},{2})", gi.ID, gi.Name, gi.Notes);
                // Users must be non-null here, since Count() is called on it; an empty array
                // inserts only the group row.
                if (gi.Users.Count() > 0)
                {
                    foreach (UserInfo user in gi.Users)
                    {
                        tran.ExecSQL("insert into USERGROUPMAP(GROUPID,USERIID) values({0},{1})", gi.ID, user.IID);
                    }
                }
                // Commit is the last step, so an exception from any insert leaves the using block
                // before it.
                tran.Commit();
            }
        }

        /// <summary>
        /// Rewrites the group's name and notes and replaces its membership wholesale: all map rows
        /// for the group are deleted, then one row per listed user is inserted.
        /// </summary>
        public static void UpdateGroup(UserGroupInfo gi)
        {
            if (CheckGroupnameRepeat(gi.Name, gi.ID))
            {
                throw new Exception("The User Group name must be unique");
            }
            using (FISqlTransaction tran = new FISqlTransaction(SystemParams.DataDbConnectionString))
            {
                tran.ExecSQL("update USERGROUPS set GROUPNAME={1},NOTES={2} where GROUPID={0}", gi.ID, gi.Name, gi.Notes);
                // Deleting before inserting keeps no stale members and avoids duplicate map rows
                // when a user is kept; both steps share the transaction.
                tran.ExecSQL("delete from USERGROUPMAP where GROUPID={0}", gi.ID);
                if (gi.Users.Count() > 0)
                {
                    foreach (UserInfo user in gi.Users)
                    {
                        tran.ExecSQL("insert into USERGROUPMAP(GROUPID,USERIID) values({0},{1})", gi.ID, user.IID);
                    }
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Refuses to delete a group that still has mapped users; otherwise removes the group row,
        /// its map rows and any contractor grants stored under the group ID.
        /// </summary>
        public static void DeleteGroup(string groupid)
        {
            if (CheckGroupHasUser(groupid))
            {
                throw new Exception("There are one or more users in this user group,so it cannot be deleted.");
            }
            var db = SystemParams.GetDbInstance();
            // The three statements run in one batch through a single ExecSQL call, all keyed by
            // the same groupid parameter. Contractor grants for groups are stored with the group
            // ID in USERIID, as GetContractorById reads them.
            db.ExecSQL("delete from USERGROUPS where GROUPID={0} delete from USERGROUPMAP where GROUPID={0} delete from USERTOCONTRACTOR where USERIID ={0}", groupid);
        }

        /// <summary>
        /// Reads group members from the local USERS table joined to USERGROUPMAP, not from the
        /// Fleet service, so fields outside ConvertToUserInfo are left at their defaults.
        /// </summary>
        public static UserInfo[] GetUserInfoByGoupid(string groupid)
        {
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL(@"select a.USERIID,a.USERID,a.USERNAME,a.USERTYPE,a.EMAIL,a.ACTIVE,a.MOBILE,a.BUSINESSPHONE,a.NOTES
                            from USERS a, USERGROUPMAP b where a.USERIID = b.USERIID and b.GROUPID ={0}", groupid);

            List<UserInfo> users = new List<UserInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                users.Add(ConvertToUserInfo(dr));
            }
            return users.ToArray();
        }

        /// <summary>
        /// True when another group (different ID) already has this exact name; passing the group's
        /// own ID lets an update keep its current name.
        /// </summary>
        private static bool CheckGroupnameRepeat(string groupname, string groupid)
        {
            var db = SystemParams.GetDbInstance();
            object count = db.GetRC1BySQL("select count(1) from USERGROUPS where GROUPNAME={0} and GROUPID!={1}", groupname, groupid);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// True when at least one USERGROUPMAP row references the group.
        /// </summary>
        private static bool CheckGroupHasUser(string groupid)
        {
            var db = SystemParams.GetDbInstance();
            object count = db.GetRC1BySQL("select COUNT(1) from USERGROUPMAP where GROUPID={0}", groupid);
            return Convert.ToInt32(count) > 0;
        }

        private static UserGroupInfo ConvertToUserGroupInfo(DataRow dr)
        {
            UserGroupInfo gi = new UserGroupInfo();
            gi.ID = FIDbAccess.GetFieldString(dr["GROUPID"], string.Empty);
            gi.Name = FIDbAccess.GetFieldString(dr["GROUPNAME"], string.Empty);
            gi.Notes = FIDbAccess.GetFieldString(dr["NOTES"], string.Empty);
            return gi;
        }

        /// <summary>
        /// Returns the users the Fleet asset service reports as available for one asset, converted
        /// without filtering.
        /// </summary>
        public static UserInfo[] GetUsersByAssetID(string sessionid, long assetid, string companyid)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var users = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetUsersAvailableForAsset(companyid, assetid);
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                retlist.Add(ConvertUserItem(item));
            }
            return retlist.ToArray();
        }

        /// <summary>
        /// Builds the list of users a work order on an asset may be assigned to: users available
        /// for the asset plus the asset's contacts, de-duplicated, filtered and sorted by display
        /// name.
        /// </summary>
        public static UserInfo[] GetWorkOrderAssignToUsers(string sessionid, string companyid, long assetid, int locid, int depid)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var users = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetUsersAvailableForAsset(companyid, assetid);
            var contacts = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>(companyid, sessionid).GetAssetContacts(companyid, assetid);

            List<Zenlanix.Fleet.Services.User.UserInfo> allusers = new List<Zenlanix.Fleet.Services.User.UserInfo>();
            // Either source may be null or empty; each is added only when it has entries.
            if (users != null && users.Length > 0)
                allusers.AddRange(users);
            if (contacts != null && contacts.Length > 0)
                allusers.AddRange(contacts);

            string[] locdepusers = null;
            // The location/department filter is fetched only when locid or depid is positive; with
            // both at 0 or below, locdepusers stays null and no one is filtered out by it.
            if (locid > 0 || depid > 0)
                locdepusers = FleetServiceClientHelper.CreateClient<UserProfileProvider>(companyid, sessionid).GetUsersByLocAndDep(companyid, locid, depid);

            List<UserInfo> retlist = new List<UserInfo>();
            List<string> addeduids = new List<string>();
            foreach (var item in allusers)
            {
                // UIDs already added are skipped, so a user who is both available and a contact
                // appears once; this check uses the list's default, case-sensitive string
                // comparison.
                if (addeduids.Contains(item.UID))
                    continue;
                // A user stays only if AssignedWorkOrders is set or its contact type has the
                // numeric value 7.
                if (!item.AssignedWorkOrders && item.ContactType != (Zenlanix.Fleet.Services.User.ContactTypes)7)
                    continue;
                // UID membership in the location/department list ignores case. A user rejected
                // here is not recorded in addeduids.
                if (locdepusers == null || locdepusers.Contains(item.UID, StringComparer.OrdinalIgnoreCase))
                {
                    retlist.Add(ConvertUserItem(item));
                    addeduids.Add(item.UID);
                }
            }
            // Sorting uses DisplayName with the default comparer for strings.
            return retlist.OrderBy(u => u.DisplayName).ToArray();
        }

        /// <summary>
        /// Same as GetUsersByAssetID but asks the service for users available across a set of
        /// assets in one call.
        /// </summary>
        public static UserInfo[] GetUsersByAssets(string sessionid, long[] assetids, string companyid)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var users = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetUsersAvailableForAssets(companyid, assetids);
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                retlist.Add(ConvertUserItem(item));
            }
            return retlist.ToArray();
        }

        /// <summary>
        /// Returns users the asset service reports as available for the given jobsite.
        /// </summary>
        public static UserInfo[] GetUsersByJobsiteID(string sessionid, long jsid, string companyid)
        {
            if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
            var users = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetUsersAvailableForJobsite(companyid, jsid);
            List<UserInfo> retlist = new List<UserInfo>();
            foreach (var item in users)
            {
                retlist.Add(ConvertUserItem(item));
            }
            return retlist.ToArray();
        }

        /// <summary>
        /// Reads local user-to-machine assignments; a caller may pass an existing connection to
        /// reuse, and null falls back to a new instance.
        /// </summary>
        public static string[] GetAssignedUsersByAssetID(FISqlConnection db, long machineid)
        {
            if (db == null)
                db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL("select USERIID from USERMACHINEMAP where MACHINEID={0}", machineid);
            if (dt.Rows.Count <= 0) return new string[0];

            List<string> useriids = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // A null USERIID is returned as an empty string rather than skipped.
                string useriid = FIDbAccess.GetFieldString(dr["USERIID"], "");
                useriids.Add(useriid);
            }
            return useriids.ToArray();
        }

        /// <summary>
        /// Replaces the user's contractor grants: all existing rows for the IID are deleted, then
        /// one row per contractor ID is inserted, in one transaction. An empty array leaves the
        /// user with no grants.
        /// </summary>
        public static void AddUserToContractor(string iid, string[] contractorids)
        {
            using (FISqlTransaction tran = new FISqlTransaction(SystemParams.DataDbConnectionString))
            {
                tran.ExecSQL("delete from USERTOCONTRACTOR where USERIID ={0}", iid);
                foreach (string contractorid in contractorids)
                {
                    tran.ExecSQL("insert into USERTOCONTRACTOR(CONTRACTORID,USERIID) values({0},{1})", contractorid, iid);
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Removes only the listed contractor grants for the IID and leaves others; IDs with no row
        /// are a no-op delete.
        /// </summary>
        public static void DeleteUserToContractor(string iid, string[] contractorids)
        {
            using (FISqlTransaction tran = new FISqlTransaction(SystemParams.DataDbConnectionString))
            {
                foreach (string contractorid in contractorids)
                {
                    tran.ExecSQL("delete from USERTOCONTRACTOR where CONTRACTORID={0} and USERIID ={1}", contractorid, iid);
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Returns every contractor with flags for whether the user or group holds it. With seltype
        /// 1 the IID is treated as a user, grants through the user's groups count, and each
        /// contractor also gets AuthorizedIngroup from a separate query.
        /// </summary>
        public static UserToContractorInfo[] GetContractorsByIId(string iid, int seltype)
        {
            var contractors = SystemParams.GetContractors();
            List<UserToContractorInfo> retlist = new List<UserToContractorInfo>();
            string[] checkedids = GetContractorById(iid, seltype);
            foreach (var contractor in contractors)
            {
                UserToContractorInfo uc = new UserToContractorInfo();
                uc.ID = contractor.ID;
                uc.Name = contractor.Name;
                if (seltype == 1)
                {
                    // This runs one count query per contractor, so the query count grows with the
                    // contractor list.
                    uc.AuthorizedIngroup = CheckAuthorizedIngroup(iid, contractor.ID);
                }
                foreach (string checkedid in checkedids)
                {
                    // Matching ignores case: string.Compare with true returns 0 for "c01" and
                    // "C01".
                    if (string.Compare(contractor.ID, checkedid, true) == 0)
                    {
                        uc.IsChecked = true;
                        break;
                    }
                }
                retlist.Add(uc);
            }
            return retlist.ToArray();
        }

        /// <summary>
        /// With seltype 1 grants stored under the user's own IID or any of its group IDs are
        /// returned; otherwise only rows stored directly under the given IID. distinct keeps a
        /// contractor granted both ways from appearing twice.
        /// </summary>
        private static string[] GetContractorById(string iid, int seltype)
        {
            var db = SystemParams.GetDbInstance();
            DataTable dt = null;
            if (seltype == 1)
            {
                dt = db.GetDataTableBySQL(@"select distinct CONTRACTORID from USERTOCONTRACTOR where USERIID={0}
                                 or USERIID in(select GROUPID from USERGROUPMAP where USERIID ={0})", iid);
            }
            else
            {
                dt = db.GetDataTableBySQL("select distinct CONTRACTORID from USERTOCONTRACTOR where USERIID={0}", iid);
            }

            List<string> contractorids = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                contractorids.Add(FIDbAccess.GetFieldString(dr["CONTRACTORID"], string.Empty));
            }
            return contractorids.ToArray();
        }

        /// <summary>
        /// True when one of the user's groups, not the user directly, holds the contractor grant.
        /// </summary>
        private static bool CheckAuthorizedIngroup(string useriid, string contractorid)
        {
            var db = SystemParams.GetDbInstance();
            object count = db.GetRC1BySQL("select Count(*) from USERTOCONTRACTOR where CONTRACTORID={0} and USERIID in(select GROUPID from USERGROUPMAP where USERIID ={1})", contractorid, useriid);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Returns false on any exception from client creation or the service call, so the caller
        /// cannot tell a wrong old password from a connection failure; true means the call returned
        /// normally.
        /// </summary>
        public static bool ChangePassword(string uid, string oldpwd, string newpwd, string sessionid, string clienthost)
        {
            try
            {
                var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(sessionid);
                client.SessionID = sessionid;
                client.ClientHost = clienthost;
                client.ChangePassword(uid, oldpwd, newpwd, sessionid);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Despite the parameter name this is a substring search: the value is wrapped as "%value%"
        /// in a LIKE, so "ops" matches "DevOps Team". A null prefix concatenates as empty and
        /// matches every group.
        /// </summary>
        public static List<UserGroupSimple> SearchLocalGroups(string prefix)
        {
            var db = SystemParams.GetDbInstance();
            // GroupMode is the constant 0 from the SQL, so every returned group reports mode 0.
            var dt = db.GetDataTableBySQL("select GROUPID as IID,GROUPNAME as GroupName,NOTES as Description,0 as GroupMode from USERGROUPS where GROUPNAME like {0} order by GroupName", "%" + prefix + "%");

            List<UserGroupSimple> groups = new List<UserGroupSimple>();
            foreach (DataRow dr in dt.Rows)
            {
                groups.Add(new UserGroupSimple()
                {
                    UserGroupID = FIDbAccess.GetFieldString(dr["IID"], null),
                    UserGroupName = FIDbAccess.GetFieldString(dr["GroupName"], null),
                    Description = FIDbAccess.GetFieldString(dr["Description"], null),
                    GroupMode = FIDbAccess.GetFieldInt(dr["GroupMode"], 0)
                });
            }
            return groups;
        }

        /// <summary>
        /// Reads undeleted rows from the local Users table and keeps those whose USERTYPE is 1 (a
        /// null type counts as 1) and whose USERID is not "admin" in any case.
        /// </summary>
        internal static UserInfoItem[] GetPermissionUsers1()
        {
            List<UserInfoItem> retusers = new List<UserInfoItem>();
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL("select * from Users where isnull(DELETED,0)=0");

            string strUserID = "";
            // The loop walks backwards because RemoveAt shifts later rows down; going forwards
            // would skip the row after each removal. As a result the output is in reverse table
            // order.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                strUserID = dt.Rows[i]["USERID"].ToString();
                if (string.Compare(strUserID, "admin", true) == 0 || FIDbAccess.GetFieldInt(dt.Rows[i]["USERTYPE"], 1) != 1)
                {
                    dt.Rows.RemoveAt(i);
                }
                else
                {
                    UserInfoItem item = new UserInfoItem();
                    item.IID = FIDbAccess.GetFieldString(dt.Rows[i]["USERIID"], string.Empty);
                    item.ID = FIDbAccess.GetFieldString(dt.Rows[i]["USERID"], string.Empty);
                    item.DisplayName = FIDbAccess.GetFieldString(dt.Rows[i]["USERNAME"], string.Empty);
                    retusers.Add(item); ;
                }
            }

            return retusers.ToArray();
        }


        /// <summary>
        /// Same selection as GetPermissionUsers1 but from the Fleet service: users whose translated
        /// site level equals Operator, excluding ID "admin" in any case, reduced to IID, ID and
        /// display name.
        /// </summary>
        internal static UserInfoItem[] GetPermissionUsers()
        {
            List<UserInfoItem> retusers = new List<UserInfoItem>();
            var users = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(SystemParams.CompanyID,string.Empty).GetUsersByCustomerID(SystemParams.CompanyID,"");
            if (users == null || users.Length == 0) return new UserInfoItem[0];


            foreach (var row in users)
            {
                // The admin check ignores case, so "Admin" and "ADMIN" are also skipped.
                if ((string.Compare(row.ID, "admin", true) == 0 )|| (ToSiteUserType(row.UserType) != UserTypes.Operator))
                {
                    continue;
                }
                else
                {
                    UserInfoItem item = new UserInfoItem();
                    item.IID = row.UID;
                    item.ID = row.ID;
                    item.DisplayName = row.Name;
                    retusers.Add(item); 
                }
            }

            return retusers.ToArray();
        }

        /// <summary>
        /// Builds one permission row per operation for a user or a group. Steps run in order:
        /// defaults of not allowed, then direct rights, then for users the rights granted through
        /// their groups, then for non-super users the restricted operations are forced off. Each
        /// later step overwrites the earlier.
        /// </summary>
        internal static UserPermissionData[] GetUserOrGroupPermission(string UserOrGroup, string objIID, string userIID, string lang)
        {
            List<UserPermissionData> retData = new List<UserPermissionData>();
            DataTable dt = null;
            // UserOrGroup is compared with the enum member's name as text, so the caller must pass
            // exactly "Group" or "User"; any other value is read as a user.
            if (UserOrGroup == EMPermissionObjectType.Group.ToString())
            {

                dt = GetUserGroupOperationPermissions(objIID);
            }
            else
            {
                dt = GetUserOperationPermissions(objIID);
            }
           
            // retData is filled in the same order as operations, so retData[i] describes
            // operations[i]; the later index lookups and the final loop depend on this alignment.
            List<Operations> operations = GetOperationPermissions();

            foreach (Operations opt in operations)
            {
                UserPermissionData pdata = new UserPermissionData();
                pdata.FunctionIID = opt.IID;
                pdata.IsAllowed = false;
                pdata.ManagementFunction = ResManager.GetLanguage(lang, ResManager.GetResourceString(opt.FunctionName));
                pdata.Description = ResManager.GetLanguage(lang, ResManager.GetResourceString(opt.Description));
                pdata.IsNotPermissionInGroup = true;
                retData.Add(pdata);
            }

            // Direct rights: a RightValue above 0 allows, 0 or less denies; FunctionIDs not found
            // among operations are ignored.
            foreach (DataRow dr in dt.Rows)
            {
                string functionIid = FIDbAccess.GetFieldString(dr["FunctionID"], Guid.Empty.ToString());
                int index = GetPermissionFunctionIndex(functionIid, operations);
                if (index < 0) continue;
                if (FIDbAccess.GetFieldInt(dr["RightValue"],0) > 0)
                {
                    retData[index].IsAllowed = true;
                }
                else
                {
                    retData[index].IsAllowed = false;
                }
            }
            var ugroup = new List<string>();
            // Only users get group rights merged; for a group, ugroup stays an empty list and the
            // loop below does nothing.
            if(UserOrGroup==EMPermissionObjectType.User.ToString())
                ugroup = GetMaxUserGroupOperationPermissionsOfUser(objIID);
            if (ugroup != null)
            {
                for (int i = 0; i < ugroup.Count; i++)
                {
                    int index = GetPermissionFunctionIndex(ugroup[i], operations);
                    if (index < 0) continue;
                    // A group grant wins over a direct denial and marks the row as coming from a
                    // group by clearing IsNotPermissionInGroup.
                    retData[index].IsAllowed = true;
                    retData[index].IsNotPermissionInGroup = false;
                }
               
            }
            // The super-user flag is read for userIID, the person viewing, not for objIID, the
            // user or group being edited; only the exact text "1" counts.
            string admin = UserParametersInfo.GetUserSystemParameter(EMUserDefaultInfoType.SupperUser, userIID);
            bool IsAdmin = false;
            if (string.Equals(admin, "1", StringComparison.OrdinalIgnoreCase))
            {
                IsAdmin = true;
            }
            else
            {
                IsAdmin = false;
            }

            // For non-super users the restricted operations are forced to not allowed and
            // IsNotPermissionInGroup is set to false; other rows keep their value, since ANDing
            // with true changes nothing.
            if (!IsAdmin)
            {
                for (int i = 0; i < operations.Count; i++)
                {
                    bool b = true;
                    b = CanThisPermissionAllowed(operations[i].IID, true);
                    if (!b)
                    {
                        retData[i].IsAllowed = false;
                        retData[i].IsNotPermissionInGroup = b;
                    }
                    else
                    {
                        retData[i].IsNotPermissionInGroup = retData[i].IsNotPermissionInGroup && b;
                    }
                }
            }

            return retData.ToArray();
        }
        /// <summary>
        /// Check this permission can be reset?
        /// </summary>
        private static bool CanThisPermissionAllowed(string iid, bool isFiltered)
        {
            // With isFiltered false every operation is allowed; GetUserOrGroupPermission always
            // passes true.
            if (!isFiltered) return true;
            bool retbool = false;

            // The IID is upper-cased before matching, so a lower-case GUID string still hits its
            // case; any IID not listed returns true.
            switch (iid.ToUpper())
            {
                case "67519B95-DED6-4213-B99B-000143A26608"://Create Custom App
                case "041CA49F-2843-475F-9951-1680CBC720C6"://Send Email Blast
                case "C5749051-C325-47C6-BEB7-A764BBA45B52"://Refresh Chats
                case "F80DAC30-63C0-4F69-AE36-AA2C4B65ED56"://Import Sales Service History to FIC
                case "0DA897EE-396C-465E-AE1C-B1EF69D40DE6":// Import Manuals Into Blast Emails
                case "D5D2EC1D-96DB-4500-A6CA-E4952C72D500": //Blast Email- Question & Answer
                case "C76328E2-20B3-4ECB-B787-7221DFB3BC34": //Blast Email- Survey
                case "C96E16A3-B93A-40F4-BCA7-535EFC600970": // Site Title Logos and Names
                    retbool = false;
                    break;
                default:
                    retbool = true;
                    break;
            }

            return retbool;
        }
      
        /// <summary>
        /// Get user have  permission by  UserGroup
        /// </summary>
        private static List<string> GetMaxUserGroupOperationPermissionsOfUser(string userIID)
        {
            try
            {
                List<string> rtnPermissionList2 = new List<string>();

                FISqlConnection db = SystemParams.FICDBInstance;

                // {GIDS} is replaced below by numbered placeholders so each group ID is passed as
                // its own parameter; {0} stays the object type.
                string strSql = "select * from OperationRight where ObjectType={0} " +
                "and ObjectID in ({GIDS})";
                // This list is never empty (the empty GUID stands in for no groups), so the IN
                // clause always has at least one placeholder and stays valid SQL.
                List<string> ugroup = GetUserGroupIDByUserIID(userIID);
                List<object> sqlparams = new List<object>();
                sqlparams.Add((int)EMPermissionObjectType.Group);
                List<string> placeholders = new List<string>();
                // Example: two groups give placeholders "{1},{2}" and parameters [Group type, id1,
                // id2], so the query becomes ObjectID in ({1},{2}).
                for (int i = 0; i < ugroup.Count; i++)
                {
                    placeholders.Add("{" + (i + 1) + "}");
                    sqlparams.Add(ugroup[i]);
                }
                string gids = string.Join(",", placeholders);
                strSql = strSql.Replace("{GIDS}", gids);
                DataTable dt = db.GetDataTableBySQL(strSql, sqlparams.ToArray());
                foreach (DataRow dr in dt.Rows)
                {
                    // RightValue is compared as text, so only exactly "1" grants; this differs
                    // from the numeric "> 0" test used for direct rights.
                    if (FIDbAccess.GetFieldString(dr["RightValue"], string.Empty) == "1")
                    {
                        // A function granted by several groups is added once; the list is returned
                        // in the order rows were read.
                        if (!rtnPermissionList2.Contains(FIDbAccess.GetFieldString(dr["FunctionID"], Guid.Empty.ToString())))
                        {
                            rtnPermissionList2.Add(FIDbAccess.GetFieldString(dr["FunctionID"], Guid.Empty.ToString()));
                        }
                    }
                }
                return rtnPermissionList2;
            }
            catch (Exception ex)
            {
                throw FIError.Exception((uint)FIErrorID.GetOperationAllowId, ex);
            }
        }

        /// <summary>
        /// Returns the position of the first operation whose IID matches ignoring case, or -1 when
        /// there is no match or the list is null; the caller uses it to index retData.
        /// </summary>
        private static int GetPermissionFunctionIndex(string iid, List<Operations> allPermissionList)
        {
            int index = -1;
            if (allPermissionList == null) return index;
            for (int j = 0; j < allPermissionList.Count; j++)
            {
                if (allPermissionList[j].IID.ToUpper() == iid.ToUpper())
                {
                    index = j;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Reads the OperationRight rows stored for a group ID; database errors are rethrown as an
        /// FIError with GetAllGroupPermission.
        /// </summary>
        private static DataTable GetUserGroupOperationPermissions(string groupIID)
        {
            try
            {
                FISqlConnection db = SystemParams.FICDBInstance;
                return db.GetDataTableBySQL("select * from OperationRight where ObjectID={0} and ObjectType={1}", groupIID, (int)EMPermissionObjectType.Group);

            }
            catch (Exception ex)
            {
                throw FIError.Exception((uint)FIErrorID.GetAllGroupPermission, ex);
            }
        }

        /// <summary>
        /// Reads the OperationRight rows stored directly for a user ID; database errors are
        /// rethrown as an FIError with GetAllUserPermission.
        /// </summary>
        private static DataTable GetUserOperationPermissions(string userIID)
        {
            try
            {
                FISqlConnection db = SystemParams.FICDBInstance;
                return db.GetDataTableBySQL("select * from OperationRight where ObjectID={0} and ObjectType={1}", userIID, (int)EMPermissionObjectType.User);
            }
            catch (Exception ex)
            {
                throw FIError.Exception((uint)FIErrorID.GetAllUserPermission, ex);
            }
        }

        /// <summary>
        /// Loads every operation ordered by OrderIndex then FunctionName; this order fixes the row
        /// order of the permission list shown to callers.
        /// </summary>
        private static List<Operations> GetOperationPermissions()
        {
            List<Operations> retPermission = new List<Operations>();
            try
            {
                FISqlConnection db = SystemParams.FICDBInstance;
                DataTable dt = db.GetDataTableBySQL("select * from Operations order by OrderIndex,FunctionName");
                foreach (DataRow dr in dt.Rows)
                {
                    Operations op = new Operations();
                    // Null columns fall back to the empty GUID string, empty text or 0.
                    op.IID = FIDbAccess.GetFieldString(dr["IID"], Guid.Empty.ToString());
                    op.FunctionName = FIDbAccess.GetFieldString(dr["FunctionName"], string.Empty);
                    op.Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty);
                    op.OrderIndex = FIDbAccess.GetFieldInt(dr["OrderIndex"], 0);
                    retPermission.Add(op);
                }
                return retPermission;
            }
            catch (Exception ex)
            {
                throw FIError.Exception((uint)FIErrorID.GetAllOperation, ex);
            }
        }

        /// <summary>
        /// Describes the session user's site title style. Key is the style ID as text ("0" when the
        /// user has no style, through the left join), Tag1 and Tag2 are "True" or "False" for
        /// whether the contractor and dealer logos have a positive length. Returns null when the
        /// user has no USERS row.
        /// </summary>
        public static StringKeyValue GetSiteHederStyleLogo(string sessionid)
        {
            var login = FleetServiceClientHelper.CreateClient<UserQueryClient>(sessionid).GetLoginSession(sessionid);
            var db = SystemParams.GetDbInstance();    
            // Only logo lengths are selected, not the images, so this check does not pull the
            // binary data; the images come from the other overload.
            DataTable dt = db.GetDataTableBySQL("select STYLEID,LEN(s.CONTRACTORLOGO) CONTRACTORLOGO,LEN(s.DEALERLOGO) DEALERLOGO,LEN(s.DEFAULTLOCATIONLOGO) DEFAULTLOCATIONLOGO from USERS u left join SITETITLESTYLE s on u.SITETITLESTYLEID=s.STYLEID where USERIID={0}", login.User.UID);
            if (dt.Rows.Count == 0) return null;
            StringKeyValue kv = new StringKeyValue();
            kv.Key = FIDbAccess.GetFieldInt(dt.Rows[0]["STYLEID"],0).ToString();
            kv.Tag1 = (FIDbAccess.GetFieldInt64(dt.Rows[0]["CONTRACTORLOGO"], 0) > 0).ToString();
            kv.Tag2 = (FIDbAccess.GetFieldInt64(dt.Rows[0]["DEALERLOGO"], 0) > 0).ToString();
            return kv;
        }
        /// <summary>
        /// Returns the session user's SITETITLESTYLEID from the local USERS table, or 0 when it is
        /// null or missing.
        /// </summary>
        public static int GetUserSiteTitleStyleID(string sessionid)
        {
            var login = FleetServiceClientHelper.CreateClient<UserQueryClient>(sessionid).GetLoginSession(sessionid);
            var db = SystemParams.GetDbInstance(); 
            return FIDbAccess.GetFieldInt(db.GetRC1BySQL("select SITETITLESTYLEID from USERS where USERIID={0}", login.User.UID),0);   
        }

        /// <summary>
        /// Returns the header note of the style linked to the user, or an empty string when the
        /// user has no style or the note is null.
        /// </summary>
        public static string GetSiteHeaderNote(string useriid)
        {
            var db = SystemParams.GetDbInstance();
            return FIDbAccess.GetFieldString(db.GetRC1BySQL("select s.SITEHEADERNOTE from SITETITLESTYLE s,USERS u where s.STYLEID=u.SITETITLESTYLEID and USERIID={0}", useriid), string.Empty);
        }
        /// <summary>
        /// Returns one logo's bytes for a style: logotype 1 is the contractor logo, 2 the dealer
        /// logo, 3 the default location logo. Any other logotype, or an unknown style ID, returns
        /// null.
        /// </summary>
        public static byte[] GetSiteHederStyleLogo(int styleid,int logotype)
        {
            var db = SystemParams.GetDbInstance();
            DataTable dt = db.GetDataTableBySQL("SELECT CONTRACTORLOGO,DEALERLOGO,DEFAULTLOCATIONLOGO FROM SITETITLESTYLE where STYLEID={0}", styleid);
            if (dt.Rows.Count == 0) return null;
            var dr = dt.Rows[0];
            byte[] retbytes = null;
            if (logotype == 1)
                retbytes = FIDbAccess.GetFieldBytes(dr["CONTRACTORLOGO"]);
            else if (logotype == 2)
                retbytes = FIDbAccess.GetFieldBytes(dr["DEALERLOGO"]);
            else if (logotype == 3)
                retbytes = FIDbAccess.GetFieldBytes(dr["DEFAULTLOCATIONLOGO"]);
            return retbytes;
        }

        /// <summary>
        /// Asks the Fleet contact service for the user's permissions in the current company and
        /// returns true only when an entry with this numeric ID exists and is allowed; a null list
        /// or no match returns false.
        /// </summary>
        public static bool CheckUserPermission(string sessionid, string useriid, int permissionid)
        {
            bool canbool = false;
            var pitems = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.ContactClient>(sessionid).GetUserPermissions(SystemParams.CompanyID, useriid);
            if (pitems != null)
            {
                var pitem = pitems.FirstOrDefault(m => m.ID == permissionid);
                canbool = pitem != null && pitem.IsAllowed;
            }

            return canbool;
        }
    }
}
