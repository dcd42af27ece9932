/*
 * Serves JSON for user-group administration. ProcessRequest dispatches on the supplied method name
 * to one of four handlers, serializes the result and ends the response.
 * AllowCurrentLoginSessionEnter admits only sessions whose user, reloaded from UserManagement, has
 * UserType Admin or higher. Handlers read "ClientData" from the form and reject bad input by
 * throwing ArgumentException. ProcessRequest catches every exception, logs it and sends its
 * message as the result. GroupDetail is the shape sent to the client and GroupObject the shape
 * received on save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using WeltaVex.Contractor.Users;
using Zenlanix.Fleet.Services.User;
using Newtonsoft.Json;
using System.Web;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;

namespace WeltaVex.Contractor.Site.Security
{
    public class UserGroupBasePage : ContractorBasePage
    {
        protected void ProcessRequest(string methodName)
        {
            object oResult = null;
            try
            {
                switch (methodName?.ToUpper())
                {
                    
                    case "GETGROUPS":
                        oResult = GetGroups();
                        break;
                    case "GETGROUPINFO":
                        oResult = GetGroupInfo();
                        break;
                    case "SAVEGROUP":
                        oResult = SaveGroup();
                        break;
                    case "DELETEGROUP":
                        oResult = DeleteGroup();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error text replaces the result, so the client receives a JSON string instead
                // of an error response.
                oResult = ex.Message;
                SystemParams.WriteLog("Error", "UserGroupBasePage.ProcessRequest", ex.Message, ex.ToString());
            }
            string sResult = JsonConvert.SerializeObject(oResult);
            Response.Write(sResult);
            Response.End();
        }


        protected override bool AllowCurrentLoginSessionEnter(LoginSession loginsession)
        {
            bool ret = base.AllowCurrentLoginSessionEnter(loginsession);
            if (!ret) return false;

            // The user is fetched again by UID, so the type check uses the stored user record
            // rather than anything cached on the session object.
            LoginSession currentLoginSession = GetCurrentLoginSession();
            if (currentLoginSession == null || currentLoginSession.User == null)
                return false;

            UserInfo user = UserManagement.GetUserByIID(currentLoginSession.User.UID);
            // Only users of type Admin or higher may use these handlers.
            return user != null && user.UserType >= WeltaVex.Contractor.Users.UserTypes.Admin;
        }


        protected override bool ThrowIfNotAllowed => true;

		public UserGroupInfo[] GetGroups()
        {
            return UserManagement.GetGroups().ToArray();
        }

        /// <summary>
        /// An empty ClientData yields a blank UserGroupInfo for creating a new group. Otherwise the
        /// value must parse as a Guid, or ArgumentException is thrown.
        /// </summary>
        public GroupDetail GetGroupInfo() {
            string sGroupID = Request.Form["ClientData"];
            UserGroupInfo groupInfo;

            if(string.IsNullOrEmpty(sGroupID)) {
                groupInfo = new UserGroupInfo();
            } else {
                Guid gid;
                if(!Guid.TryParse(sGroupID, out gid)) {
                    throw new ArgumentException("Group ID is not valid.");
                }
                // gid.ToString() normalizes the ID to the lowercase hyphenated form, so an ID sent
                // with braces or in uppercase still looks up the same group.
                groupInfo = UserManagement.GetGroup(gid.ToString());
            }

            // The user list, ordered by ID, is returned whether or not a group ID was given.
            UserInfo[] users = UserManagement.GetUsers(null, null).OrderBy(u => u.ID).ToArray();
            return new GroupDetail() { GroupInfo = groupInfo, Users = users };

        }

        public string SaveGroup() {
            LoginSession loginsession = base.GetCurrentLoginSession();
            string json = Request.Form["ClientData"];
            json = HttpUtility.HtmlDecode(json);
            GroupObject groupObj = JsonConvert.DeserializeObject<GroupObject>(json);
            UserGroupInfo group = groupObj.GroupInfo;

            // A name of only spaces is rejected. Otherwise it is trimmed, so "  Drivers " is
            // stored as "Drivers".
            if(string.IsNullOrWhiteSpace(group.Name)) {
                throw new ArgumentException("Group Name cannot be empty.");
            }
            group.Name = group.Name.Trim();
        
            // An empty ID means a new group: a fresh Guid is assigned before AddGroup. Features
            // are applied only on the update path, and only when at least one entry was sent.
            if(string.IsNullOrEmpty(group.ID)) {
                group.ID = Guid.NewGuid().ToString();
                UserManagement.AddGroup(group);
            } else {
                UserManagement.UpdateGroup(group);

                if(groupObj.Features != null && groupObj.Features.Length > 0) {
                    var pp = CreateClient<PermissionProvider>();
                    pp.UpdateFeaturesForUser(SystemParams.CompanyID, group.ID, groupObj.Features, loginsession.User.UID);
                }
                
            }
            // The empty string serializes to "", which the client receives on success.
            return "";
        }

        public string DeleteGroup() {
            string sGroupID = Request.Form["ClientData"];

            Guid gid;
            // A null or empty ID also fails TryParse and throws here.
            if(!Guid.TryParse(sGroupID, out gid)) {
                throw new ArgumentException("Group ID is not valid.");
            }

            try {
                UserManagement.DeleteGroup(gid.ToString());
                return "";
            } catch(Exception ex) {
                SystemParams.WriteLog("Error", "DeleteGroup", ex.Message, ex.ToString());
                // The rethrow reaches ProcessRequest, which logs the same exception a second time
                // and returns its message.
                throw ex;
            }

        }
    }

    public class GroupDetail {
        public UserGroupInfo GroupInfo {get; set;}
        public UserInfo[] Users {get; set;}
    }

    public class GroupObject {
        public UserGroupInfo GroupInfo {get; set;}
        /// <summary>
        /// Each entry pairs an int key with the Permissions granted under it, passed unchanged to
        /// UpdateFeaturesForUser.
        /// </summary>
        public KeyValuePair<int, Permissions[] >[] Features {get; set;}
    }
}
