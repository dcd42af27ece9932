using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models
{
    /// <summary>
    /// Rights on the FIC management (administration) pages.
    /// </summary>
    public partial class ManagementTreeManager : ManagerBase
    {
        /// <summary>
        /// The management pages are for administrators: an administrator, super administrator or
        /// host administrator may open any of them; other users and unknown users may not.
        /// </summary>
        public static bool UserHasTextPagePower(string userIID, string pageText)
        {
            FICUserInfo user = FICHostEnvironment.GetUserByIID(userIID);
            if (user == null)
            {
                return false;
            }
            return user.UserType == FICUserTypes.Admin || user.UserType == FICUserTypes.SuperAdmin || user.UserType == FICUserTypes.UserType_HostAdmin;
        }
    }
}
