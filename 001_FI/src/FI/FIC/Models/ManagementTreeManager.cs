using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models
{
    /// <summary>
    /// Rights on the FIC management (administration) pages.
    /// </summary>
    public partial class ManagementTreeManager : ManagerBase
    {
        /// <summary>
        /// An administrator, super administrator or host administrator may open every page. Another
        /// user may open a page whose text names an operation (Operations.FunctionName) that is granted
        /// (OperationRight, RightValue above 0) to the user or to one of the user's groups. Unknown
        /// users may open none.
        /// </summary>
        public static bool UserHasTextPagePower(string userIID, string pageText)
        {
            FICUserInfo user = FICHostEnvironment.GetUserByIID(userIID);
            if (user == null)
            {
                return false;
            }
            if (user.UserType == FICUserTypes.Admin || user.UserType == FICUserTypes.SuperAdmin || user.UserType == FICUserTypes.UserType_HostAdmin)
            {
                return true;
            }
            if (string.IsNullOrEmpty(pageText))
            {
                return false;
            }
            var args = new List<object> { pageText, (int)EMPermissionObjectType.User, userIID, (int)EMPermissionObjectType.Group };
            var groups = new List<string>();
            foreach (string groupIID in FICHostEnvironment.GetUserGroupIDByUserIID(userIID) ?? new List<string>())
            {
                groups.Add("{" + args.Count + "}");
                args.Add(groupIID);
            }
            string sql = "select count(1) from OperationRight r inner join Operations o on o.IID=r.FunctionID where o.FunctionName={0} and r.RightValue>0"
                + " and ((r.ObjectType={1} and r.ObjectID={2})" + (groups.Count > 0 ? " or (r.ObjectType={3} and r.ObjectID in (" + string.Join(",", groups.ToArray()) + "))" : "") + ")";
            return Convert.ToInt32(FICDbAccess.GetRC1BySQL(sql, args.ToArray())) > 0;
        }
    }
}
