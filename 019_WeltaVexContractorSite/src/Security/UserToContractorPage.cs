/*
 * Handles admin requests that assign users to contractors. ProcessRequest dispatches on the method
 * name to a handler that writes its own reply and ends the response. The reply is JSON for the
 * lists and plain text after a save. Access uses the same Admin-or-higher check on the reloaded
 * user as the group pages. Input comes from named request parameters rather than ClientData, and
 * no handler catches exceptions.
 */
using System;
using System.Linq;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.User;
using System.Web;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;

namespace WeltaVex.Contractor.Site.Security
{
    public class UserToContractorPage : ContractorBasePage
    {
        public const char splitChar = 'ª';

        protected void ProcessRequest(string methodName)
        {
            switch (methodName?.ToUpper())
            {
                case "GETUSERS":
                    GetUsers();
                    break;
                case "GETGROUPS":
                    GetGroups();
                    break;
                case "GETCONTRACTORS":
                    GetContractors();
                    break;
                case "SAVECONTRACTOR":
                    SaveContractor();
                    break;
            }
            // When the method name matches no case, this ends the response with an empty body.
            Response.End();
        }

        protected override bool AllowCurrentLoginSessionEnter(LoginSession loginsession)
        {
            bool ret = base.AllowCurrentLoginSessionEnter(loginsession);
            if (!ret) return false;

            LoginSession currentLoginSession = GetCurrentLoginSession();
            if (currentLoginSession == null || currentLoginSession.User == null)
                return false;

            UserInfo user = UserManagement.GetUserByIID(currentLoginSession.User.UID);
            // Same rule as the group pages: Admin or higher.
            return user != null && user.UserType >= WeltaVex.Contractor.Users.UserTypes.Admin;
        }

        private void GetUsers()
        {
            String json = "";
            // Users from GetUnmanagementUsers are sorted by DisplayName; groups below are sorted
            // by Name.
            UserInfo[] userList = UserManagement.GetUnmanagementUsers().OrderBy(u => u.DisplayName).ToArray();
            json = JsonConvert.SerializeObject(userList);
            Response.Write(json);
            Response.End();
        }

        private void GetGroups()
        {
            String json = "";
            UserGroupInfo[] userList = UserManagement.GetGroups().OrderBy(u => u.Name).ToArray();
            json = JsonConvert.SerializeObject(userList);
            Response.Write(json);
            Response.End();
        }

        private void GetContractors()
        {
            // A missing "uiid" becomes an empty string. "Flag" is required: Int32.Parse throws on
            // a missing value or text such as "abc", and nothing here catches that.
            var uiid = Request.Params["uiid"] == null ? string.Empty : Request.Params["uiid"];
            var flag = Int32.Parse(Request.Params["Flag"]);

            String json = "";    
            var list = UserManagement.GetContractorsByIId(uiid, flag);
            var contractors = list.OrderBy(c => c.Name).ToArray();

            json = JsonConvert.SerializeObject(contractors);
            Response.Write(json);
            Response.End();
        }

        private void SaveContractor()
        {
            var uiid=Request.Params["id"];
            var strContractors = Request.Params["contractors"];
            // "contractors" must be a JSON array of strings. Each entry is URL-decoded, so "A%20B"
            // becomes "A B", before the array is stored against the user given by "id".
            var contractors = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(strContractors);
            for (var i = 0; i < contractors.Length; i++)
            {
                contractors[i] = HttpUtility.UrlDecode(contractors[i]);
            }
            UserManagement.AddUserToContractor(uiid, contractors);
            // Unlike the other handlers, the reply is plain text, not JSON.
            Response.Write("Save contractors info successfully.");
            Response.End();
        }

    }  
}
