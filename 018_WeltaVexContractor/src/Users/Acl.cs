/*
 * Answers access questions about a user. Contractor IDs are read straight from the database.
 * Module tiles and security navigation items are handed off to AppModulesManagement.
 */
using System.Data;

namespace WeltaVex.Contractor.Users
{
    public static class Acl
    {
        #region Contractors
        public static string[] GetUserAvailableContractors(string useriid)
        {
            var db = SystemParams.GetDbInstance();

            // Matches contractors linked to the user's own IID and to any group the user belongs
            // to; distinct keeps a contractor only once when both links grant it.
            var dt = db.GetDataTableBySQL(@"select distinct CONTRACTORID from USERTOCONTRACTOR where USERIID={0}
                                or USERIID in(select GROUPID from USERGROUPMAP where USERIID ={0})", useriid);

            var contractors = new System.Collections.Generic.List<string>();
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // A null CONTRACTORID is read with string.Empty as the fallback value.
                contractors.Add(Zenlanix.Data.FIDbAccess.GetFieldString(dr["CONTRACTORID"], string.Empty));
            }
            return contractors.ToArray();
        }
        #endregion

        public static AppModuleInfo[] GetAvailableAppModuleInfos(UserInfo user)
        {
            return AppModulesManagement.GetAvailableAppModuleInfos(user);
        }

        public static AppModuleInfo[] GetAvailableAppModuleInfos(string useriid)
        {
            var user = UserManagement.GetUserByIID(useriid);
            return AppModulesManagement.GetAvailableAppModuleInfos(user);
        }
        
        public static SecurityNavigateItem[] GetSecurityNavigateItems(UserInfo user)
        {
            return AppModulesManagement.GetSecurityNavigateItems(user);
        }

    }
}
