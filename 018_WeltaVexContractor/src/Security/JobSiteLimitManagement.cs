/*
 * Reads and replaces the contacts subscribed to a job site limit in the JOBSITELIMITSUBSCRIBE
 * table, joining USERS for each contact's name and type.
 */
using Zenlanix.Data;
using WeltaVex.Contractor.Users;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WeltaVex.Contractor.Security
{
    public class JobsiteLimitManagement
    {
        static public UserInfo[] GetSubscribeContacts(long jlid)
        {
            List<UserInfo> ls = new List<UserInfo>();
            // The IS NOT NULL test on the left join drops subscriptions whose contact has no USERS
            // row; a null CONTACTTYPE becomes 100.
            var dt = SystemParams.GetDbInstance().GetDataTableBySQL("select u.USERIID,u.USERNAME,u.CONTACTTYPE from JOBSITELIMITSUBSCRIBE js left join USERS u on js.CONTACTID=u.USERIID where js.JOBSITELIMITID={0} and u.USERIID is not null", jlid);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    var user = new UserInfo();
                    user.IID = Zenlanix.Data.FIDbAccess.GetFieldString(row["USERIID"], string.Empty);
                    user.DisplayName = Zenlanix.Data.FIDbAccess.GetFieldString(row["USERNAME"], string.Empty);
                    user.ContactType = (ContactTypes)Zenlanix.Data.FIDbAccess.GetFieldInt(row["CONTACTTYPE"], 100);
                    ls.Add(user);
                }
            }
            return ls.ToArray();
        }

        static public void SaveSubscribeContacts(string jlid, string[] contactids)
        {
            var db = SystemParams.GetDbInstance();
            // Replaces the whole subscription set: existing rows are deleted first, then one row
            // is inserted per contact ID. An empty array therefore leaves no subscribers, and a
            // repeated ID is inserted twice.
            db.ExecSQL("delete from JOBSITELIMITSUBSCRIBE where JOBSITELIMITID={0}", jlid);
            foreach (var contactid in contactids)
            {
                db.ExecSQL("insert into JOBSITELIMITSUBSCRIBE(JOBSITELIMITID,CONTACTID) values({0},{1})", jlid, contactid);
            }
        }
    }
}
