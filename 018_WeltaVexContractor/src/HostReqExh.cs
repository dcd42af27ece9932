/*
 * Routes host network requests to server-side handlers and implements user, group, permission and
 * settings operations. ProcessNetRequest handles a few method names itself. For any other name it
 * builds a HostService, assigns the request, and invokes the public HostService method of that
 * name by reflection, passing the request's parameters. Assigning the request resolves the calling
 * user from its session ID. HostService methods then use that user and the request's language to
 * check permissions and localize messages. User and group saves validate and truncate input before
 * handing off to UserManagement, and most failures come back as message strings rather than
 * exceptions.
 */
using Zenlanix;
using FI.FIC;
using FI.FIC.BLC;
using FI.FIC.BLC.Cache;
using FI.FIC.BLC.Delta;
using FI.FIC.BLC.RegistryModule;
using FI.FIC.BLC.WSP;
using FI.FIC.BLC.WSP.Comm;
using FI.FIC.BLC.WSP.Data;
using FI.FIC.BLC.WSP.StdAction;
using FI.FIC.BLC.WSP.StdTable;
using FI.FIC.Contracts;
using FI.FIC.Contracts.Client.DataObjects;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Delta;
using FI.FIC.Contracts.DataObjects.Meta;
using FI.FIC.Contracts.DataObjects.Relational;
using FI.FIC.Contracts.DataObjects.WSP;
using FI.FIC.Contracts.DataObjects.WSP.Const;
using FI.FIC.Contracts.DataObjects.WSP.GebProc;
using FI.FIC.Contracts.DataObjects.WSP.UI.DT;
using FI.FIC.Contracts.DataObjects.WSP.WSPCase;
using FI.FIC.Contracts.DataObjects.WSP.WSPData;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Data;
using WeltaVex.Contractor.SmartSpace.BO;
using WeltaVex.Contractor.SmartSpace.BO.Dto;
using WeltaVex.Contractor.SmartSpace.Wizard;
using WeltaVex.Contractor.Users;
using WeltaVex.Services.Audit.Client;
using WeltaVex.Services.MsgService;
using WeltaVex.Services.MsgService.RabbitMQ;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using static WeltaVex.Contractor.HostRequesEntry;

namespace WeltaVex.Contractor
{
    public class HostRequesEntry
    {
        /// <summary>
        /// Dispatches on MethodName. Parameters is cast to object[], so callers must send an array
        /// whose order and types match the target handler's signature.
        /// </summary>
        public static object ProcessNetRequest(FICNetRequestObject netQuery, HttpContext context)
        {
            switch (netQuery.MethodName)
            {
                case "ChangePassword":
                    var loginContext = FICHostEnvironment.GetCurrentLoginContext(context);
                    // Takes the first two parameters as strings, together with the session ID and
                    // the client host name. A false result becomes an FIException.
                    if (!UserManagement.ChangePassword(netQuery.LoginIID, ((object[])netQuery.Parameters)[0].ToString(), ((object[])netQuery.Parameters)[1].ToString(),
                        loginContext.SessionID, context.Request.UserHostName))
                    {
                        throw new FIException(1694655235u); //IDS_VALRITRA_SMARTSPACE_MSG_CHANGEPASSWORD_FAILED
                    }
                    return null;
                case "LoginFIC":
                    // Returns an empty string and does no work here.
                    return "";
                case "GetVersion":
                    return SystemParams.GetFICVersion();
                
                default:
                    // Request must be set before the invoke, because its setter loads the user
                    // that CurrentUserIID and the permission checks depend on.
                    var hostSvs = new HostService();
                    hostSvs.Request = netQuery;
                    var svsType = typeof(HostService);
                    // GetMethod(name) looks only at public members. Where a public and a private
                    // overload share a name, as with SaveUser and SaveGroup, the public one is
                    // bound.
                    var methodInfo = svsType.GetMethod(netQuery.MethodName);
                    try
                    {
                        return methodInfo.Invoke(hostSvs, (object[])netQuery.Parameters);
                    }
                    catch (System.Reflection.TargetInvocationException ex)
                    {
                        // Unwraps the reflection wrapper so the caller sees the exception the
                        // handler actually threw.
                        if (ex.InnerException != null) throw ex.InnerException;
                        else throw;
                    }
            }
        }
    }

    public class LoginModel
    {
        public int ErrorCode { get; set; }
        public string Message { get; set; }
        public string Cookie { get; set; }
    }

    public partial class HostService
    {

        /// <summary>
        /// Filled from the session whenever a non-null request is assigned. Assigning null leaves
        /// it unchanged.
        /// </summary>
        private FICUserInfo _User;
        private FICNetRequestObject _Request;
        public FICNetRequestObject Request
        {
            get { return _Request; }
            set {
                _Request = value;
                if (value == null) return;
                _User = FICHostEnvironment.GetUserByLoginSessionID(value.SessionID);
            }
        }

        /// <summary>
        /// Accepts only letters, digits, underscore and hyphen, for example "ops-01".
        /// </summary>
        private static Regex reg_userid = new Regex("^[a-zA-Z0-9_-]+$");
        private static Regex reg_email = new Regex(@"^([a-zA-Z0-9]+[-_.]?)*[a-zA-Z0-9]+@([a-zA-Z0-9-_]+\.)*[a-zA-Z]{2,4}$");

        public string CurrentUserIID
        {
            get { return _User == null ? null : _User.IID; }
        }

        public string CurrentUserName
        {
            get { return _User == null ? null : _User.DisplayName; }
        }

        public string ClientLanguage
        {
            // Falls back to "en-us" when no request is set, so localized messages still resolve.
            get { return _Request == null ? "en-us" : _Request.LanguageID; }
        }

        /// <summary>
        /// On failure, logs the underlying error and throws a localized generic exception instead.
        /// Returns null on success.
        /// </summary>
        public string DeleteUserGroup(string iid)
        {
            try
            {
                UserManagement.DeleteGroup(iid);
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("ERROR", "DeleteUserGroup", ex.Message, ex.ToString());
                throw new Exception(ResManager.GetLanguage(ClientLanguage, "VALRITRA_EXCEPTION_E0X6502704C"));//删除用户组失败。
            }
            return null;
        }

        /// <summary>
        /// Maps the stored user type to a display level. User becomes "User", Administrator and
        /// SuperAdministrator become "Admin", and every other type becomes "Read Only User". Active
        /// mirrors Enabled as "Yes" or "No".
        /// </summary>
        private UserManagementItem ConvertFromFICUser(UserInfoItem user)
        {
            var item = new UserManagementItem
            {
                IID = user.IID,
                ID = user.ID,
                DisplayName = user.DisplayName,
                Email = user.Email,
                Mobile = user.Mobile,
                BusinessPhone = user.BusinessPhone,
                UserType = user.UserType,
                Enabled = user.Enabled,
                Active = user.Enabled ? "Yes" : "No",
                UserMode = user.UserMode
            };
            switch (user.UserType)
            {
                case FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.User:
                    item.UserLevel = "User";
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Administrator:
                case FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.SuperAdministrator:
                    item.UserLevel = "Admin";
                    break;
                default:
                    item.UserLevel = "Read Only User";
                    break;
            }
            return item;
        }

        private bool IsAdminOrSuper(FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes type)
        {
            return type == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Administrator
                || type == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.SuperAdministrator;
        }

        private string VerifyPermission(string iid)
        {
            // Wraps an existing IID with type Read. The check therefore takes the edit path and
            // compares the caller against that user's stored type.
            return VerifyPermission(new UserManagementItem { IID = iid, UserType = FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Read });
        }

        /// <summary>
        /// Returns null when allowed, or a localized error text otherwise. An empty IID means an
        /// add, which is blocked only when a non-admin tries to create an Administrator or
        /// SuperAdministrator. A non-empty IID means an edit, which is blocked when the caller's
        /// type ranks numerically below either the requested type or the target's stored type.
        /// </summary>
        private string VerifyPermission(UserManagementItem user)
        {
            var current = FICHostEnvironment.GetUserByIID(CurrentUserIID);
            bool illegal = false;
            if (String.IsNullOrEmpty(user.IID))
            {
                // add operation, adding admin should be carefully executed by only super admin.
                if (!IsAdminOrSuper(current.UserType) && IsAdminOrSuper(user.UserType))
                {
                    illegal = true;
                }
            }
            else
            {
                var target = FICHostEnvironment.GetUserByIID(user.IID);
                if (current.UserType < user.UserType || (target != null && current.UserType < target.UserType))
                {
                    illegal = true;
                }
            }
            if (illegal)
            {
                // Logs the caller's IID and name so refused attempts can be traced.
                SystemParams.WriteLog("ERROR", "SaveUser", "user try to edit user with illegal permission.",
                    $"current user: {CurrentUserIID}, {CurrentUserName}");
                return ResManager.GetLanguage(ClientLanguage, "ERROR_VALRITRA_FIC_BLC_BLWORKSPACE_A0034");//您无权执行此操作
            }
            return null;
        }
        /// <summary>
        /// Public entry point. It copies the incoming user, password and group IIDs into a
        /// management item and returns "OK" or a message text.
        /// </summary>
        public string SaveUser(FICUserInfo user, string password, string[] groups)
        {
            var item = new UserManagementItem
            {
                IID = user.IID,
                ID = user.ID,
                DisplayName = user.DisplayName,
                Mobile = user.Mobile,
                BusinessPhone = user.BusinessPhone,
                Email = user.Email,
                UserType = user.UserType,
                DefaultWspIID = user.DefaultWspIID,
                DefaultMobileWspIID = user.DefaultMobileWspIID,
                Enabled = user.Enabled,
                Password = password,
                GroupIIDs = groups
            };
            return SaveUser(item, null);
        }

        private string SaveUser(UserManagementItem user, string subject)
        {
            // The permission check runs before any field validation, so an unauthorized caller
            // gets the permission message whatever the input.
            if (user == null) return "User param is invalid.";

            var verify = VerifyPermission(user);
            if (verify != null) return verify;

            if (String.IsNullOrWhiteSpace(user.ID)) return ResManager.GetLanguage(ClientLanguage, "VALRITRA_FIC_CLIENT_MODULES_USERMANAGERCTRL_A023");//User ID不能为空
            if (!reg_email.Match(user.ID).Success && !reg_userid.Match(user.ID).Success)
            {
                return ResManager.GetLanguage(ClientLanguage, "VALRITRA_FIC_CLIENT_MODULES_USERMANAGERCTRL_A056");//User ID格式不合法（只能包含大小写字母、数字、下划线和破折号)
            }
            if (String.IsNullOrWhiteSpace(user.DisplayName)) return ResManager.GetLanguage(ClientLanguage, "VALRITRA_FIC_CLIENT_MODULES_USERMANAGERCTRL_A024");//Display Name不能为空
            // Email is optional and is checked only when non-blank.
            if (!String.IsNullOrWhiteSpace(user.Email) && !reg_email.Match(user.Email).Success)
            {
                return ResManager.GetLanguage(ClientLanguage, "VALRITRA_FIC_CLIENT_MODULES_USERMANAGERCTRL_A066");//邮件地址格不合法
            }

             // After validation the ID is trimmed. ID and DisplayName are then cut to 100
             // characters, Password to 300, and Mobile and BusinessPhone to 50, with no error for
             // longer input.
             user.ID = user.ID.Trim();
            if (user.ID.Length > 100) { user.ID = user.ID.Substring(0, 100); }
            if (user.DisplayName != null && user.DisplayName.Length > 100) { user.DisplayName = user.DisplayName.Substring(0, 100); }
            if (user.Password != null && user.Password.Length > 300) { user.Password = user.Password.Substring(0, 300); }
            if (user.Mobile != null && user.Mobile.Length > 50) { user.Mobile = user.Mobile.Substring(0, 50); }
            if (user.BusinessPhone != null && user.BusinessPhone.Length > 50) { user.BusinessPhone = user.BusinessPhone.Substring(0, 50); }
            var info = new UserInfoItem
            {
                IID = user.IID,
                ID = user.ID,
                DisplayName = user.DisplayName,
                Enabled = user.Enabled,
                Mobile = user.Mobile,
                BusinessPhone = user.BusinessPhone,
                Email = user.Email,
                UserType = user.UserType,
                DefaultWspIID = user.DefaultWspIID,
                DefaultMobileWspIID = user.DefaultMobileWspIID
            };
            // The four-argument overload returns null on success, which becomes "OK".
            var message = SaveUser(info, user.Password, user.GroupIIDs, subject);
            return message == null ? "OK" : message;
        }

        /// <summary>
        /// 获取用户所属组列表，且指示哪些属于
        /// </summary>
        /// <returns></returns>
        public UserGroupSimple[] GetUserGroups(string iid)
        {
            // Lists every local group sorted by name, and flags those whose UserGroupID appears
            // among the user's group IDs.
            var groups = SearchLocalGroups(null);
            var selGroups = FICHostEnvironment.GetUserGroupIDByUserIID(iid);

            foreach (var t in groups)
            {
                if (selGroups.Contains(t.UserGroupID))
                {
                    t.IsSelected = true;
                }
            }

            return groups;
        }

        /// <summary>
        /// 获取所有组(不含成员)
        /// </summary>
        /// <returns></returns>
        public UserGroupSimple[] GetAllGroups()
        {
            var groups = SearchLocalGroups(null);
            return groups;
        }

        /// <summary>
        /// 获取组所有成员
        /// </summary>
        /// <param name="iid"></param>
        /// <returns></returns>
        public List<UserSimple> GetGroupMembers(string iid)
        {
            // Returns every user, flagging those who belong to the group.
            var users = FICHostEnvironment.GetUsers(false);
            if (string.IsNullOrEmpty(iid))
            {
                // An empty IID is replaced by the all-zero GUID text so the member lookup still
                // receives a value.
                iid = Guid.Empty.ToString();
            }
            var groupUserInfo = UserManagement.GetUserInfoByGoupid(iid);
            List<UserSimple> userList = new List<UserSimple>();
            foreach (var u in users)
            {
                var userModel = new UserSimple
                {
                    IID = u.IID,
                    UserID = u.ID,
                    UserName = u.DisplayName
                };

                // IIDs are compared case-insensitively.
                UserInfo select = groupUserInfo.FirstOrDefault(t => t.IID.Equals(u.IID, System.StringComparison.OrdinalIgnoreCase));

                if (select != null)
                {
                    userModel.IsSelected = true;
                }
                userList.Add(userModel);

            }

            return userList;
        }

        public string SaveGroup(string gs)
        {
            // The group arrives as JSON. A null deserialization result and a blank name are
            // rejected. Name is then cut to 100 characters and Description to 200.
            var group = JsonConvert.DeserializeObject<UserGroupManagementItem>(gs);
            if (group == null) return "Group param is invalid.";
            if (String.IsNullOrWhiteSpace(group.Name)) return ResManager.GetLanguage(ClientLanguage, "VALRITRA_FIC_CLIENT_MODULES_USERADDDIALOG_A004");                //Name不能为空
            if (group.Name.Length > 100) { group.Name = group.Name.Substring(0, 100); }
            if (group.Description != null && group.Description.Length > 200) { group.Description = group.Description.Substring(0, 200); }
            var g = new UserGroupSimple { UserGroupID = group.IID, UserGroupName = group.Name, Description = group.Description };
            var msg = SaveGroup(g, group.UserIIDs);
            if (msg == null) return "OK";
            else return msg;
        }

        /// <summary>
        /// 保存系统组的信息
        /// </summary>
        /// <param name="group"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        private string SaveGroup(UserGroupSimple group, string[] users)
        {
            try
            {
                // Treated as a new group when there is no group ID, or when no user list is given
                // and GroupMode is 1. Otherwise the existing group is updated.
                bool creating = string.IsNullOrEmpty(group.UserGroupID) || (users == null && group.GroupMode == 1);
                var g = new UserGroupInfo();
                g.ID = group.UserGroupID;
                g.Name = group.UserGroupName;
                g.Notes = group.Description;
                var userList = new List<UserInfo>();
                // A null user list produces an empty Users array, not a null one.
                if (users != null)
                {
                    foreach (var u in users)
                    {
                        userList.Add(new UserInfo { IID = u});
                    }
                }
                g.Users = userList.ToArray();
                if (creating)
                {
                    UserManagement.AddGroup(g);
                }
                else
                {
                    UserManagement.UpdateGroup(g);
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned as its message text. Null means success.
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// 用于分享等功能的选择用户组件，获取用户和用户组列表
        /// </summary>
        /// <returns></returns>
        public object[] GetUsersAndGroups()
        {
            // Keeps only users whose type ranks below Administrator, so admins are left out. The
            // query is deferred and runs when the result is enumerated.
            var allUsers = from u in FI.FIC.FICHostEnvironment.GetUsers(false)
                           where u.UserType < FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Administrator
                           select u;
            var groups = SearchLocalGroups("");
            
            return new object[] { allUsers, groups };
        }

        public UserGroupSimple[] SearchLocalGroups(string prefix)
        {
            var results = UserManagement.SearchLocalGroups(prefix);
            // Sorted by group name so lists come back in a stable order.
            return results.OrderBy(m => m.UserGroupName).ToArray();
        }


        /// <summary>
        /// 返回所有选中管理企业的用户信息。
        /// </summary>
        /// <returns></returns>
        public UserSimple[] GetPermissionUsers()
        {
            List<UserSimple> results = new List<UserSimple>();

            var users = UserManagement.GetPermissionUsers();
            foreach (var user in users)
            {
                var se = new UserSimple();
                se.IID = user.IID;
                se.UserID = user.ID;
                se.UserName = user.DisplayName;
                results.Add(se);
            }
            // Sorted by user ID.
            return results.OrderBy(m => m.UserID).ToArray();
        }


        /// <summary>
        /// 返回空间管理企业方面的权限集合（限制编辑设备及设备组的权限先不在此开放）。
        /// </summary>
        /// <param name="UserOrGroup"></param>
        /// <param name="objIID">管理企业对象的IID集合</param>
        /// <returns></returns>
        public UserPermissionData[] GetUserOrGroupPermission(string UserOrGroup, string objIID)
        {
            // Passes the caller's IID and language along with the requested user or group and
            // object IIDs.
            return UserManagement.GetUserOrGroupPermission(UserOrGroup, objIID, CurrentUserIID, ClientLanguage);
        }
        
        #region Settings

        public void SaveConnectorConfigs(string[] configs)
        {
            if (configs != null)
            {
                // Entry 0 is stored as the server and entry 1 as the token, with null entries
                // stored as empty strings. A null array saves nothing.
                SystemParams.SetFICStringParameter("ConnectorServer", configs[0] ?? "");
                SystemParams.SetFICStringParameter("ConnectorToken", configs[1] ?? "");
            }
        }

        public void SaveLDAPConnector(string[] configs)
        {
            if (configs != null)
            {
                // Same layout as the connector settings: entry 0 is the agent ID and entry 1 is
                // the token.
                SystemParams.SetFICStringParameter("LdapAgentID", configs[0] ?? "");
                SystemParams.SetFICStringParameter("LdapAgentToken", configs[1] ?? "");
            }
        }

        public void SaveRedisConfigs(bool enabled, string token)
        {
            if (token != null)
            {
                // Newlines become semicolons, so a multi-line token is stored on one line.
                token = token.Replace('\n', ';');
            }
            // Stored as "Yes" or "No". A null token is passed through unchanged.
            SystemParams.SetFICStringParameter("RedisEnabled", enabled ? "Yes" : "No");
            SystemParams.SetFICStringParameter("RedisToken", token);
        }
        public object GetRedisConfigs()
        {
            // Returns an anonymous object with lowercase property names "enabled" and "token".
            return new
            {
                enabled = SystemParams.RedisEnabled,
                token = SystemParams.RedisToken
            };
        }
        #endregion
    }
    
}
