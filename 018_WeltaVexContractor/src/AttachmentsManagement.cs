/*
 * Stores file attachments as rows in the ATTACHES table and reads them back. Uploading takes two
 * steps. AddAttachment inserts the file with no REFID and returns a new upper-case GUID.
 * SaveAttach later writes REFID, ADDEDBY and SOURCE onto those IDs. Rows that still have no REFID
 * after more than 23 hours are purged by DeleteTimeoutTempAttach, which runs on every add and
 * every single delete. The listing queries build their results through ConvertToSKarray, while
 * GetAttachment reads from the fleet service attachment provider instead of the table.
 */
using Zenlanix.Data;
using Zenlanix.Fleet.Services;
using Zenlanix.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using WeltaVex.Contractor.Users;
namespace WeltaVex.Contractor
{
    public class AttachmentsManagement
    {
        /// <summary>
        /// Lists the attachments bound to refID and source; {0} and {1} are placeholders filled
        /// from the trailing arguments, and every available user is loaded so ADDEDBY IDs can be
        /// shown as names.
        /// </summary>
        public static StringKeyValue[] GetAttachList(string refID,string source)
        {
            var sql = @"SELECT ATTACHID,FILENAME,ADDEDBY,ADDEDON_UTC
                                        FROM ATTACHES WHERE REFID={0} and SOURCE={1}";
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL(sql, refID,source);
            var users = WeltaVex.Contractor.Users.UserManagement.GetAllAvailableUsers();
            return ConvertToSKarray(dt,  users);
        }

        /// <summary>
        /// Returns an empty StringKeyValue rather than null when no row matches, and looks up only
        /// the one user who added the attachment.
        /// </summary>
        public static StringKeyValue GetAttachByAttachID(string attachID)
        {
            var sql = @"SELECT ATTACHID,FILENAME,ADDEDBY,ADDEDON_UTC
                                        FROM ATTACHES WHERE ATTACHID={0}";
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL(sql, attachID);
            if (dt.Rows.Count > 0)
            {
                var user = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(FIDbAccess.GetFieldString(dt.Rows[0]["ADDEDBY"], string.Empty));
                var ret = ConvertToSKarray(dt,  new UserInfo[] { user });
                if (ret.Length > 0) return ret[0];
            }
            return new StringKeyValue();
        }
        /// <summary>
        /// Expects attachID to match a row, since the first row is read directly; fileName falls
        /// back to an empty string when FILENAME is null.
        /// </summary>
        public static byte[] GetAttachFileData(string attachID,out string fileName)
        {
            var sql = "select FILENAME,ATTACHDATA from ATTACHES where ATTACHID={0}";
            var db = SystemParams.GetDbInstance();
            var dt = db.GetDataTableBySQL(sql, attachID);

            var fileData= FIDbAccess.GetFieldBytes(dt.Rows[0]["ATTACHDATA"]);
            fileName= FIDbAccess.GetFieldString(dt.Rows[0]["FILENAME"], "");
            return fileData;
        }
        /// <summary>
        /// Binds uploaded attachments to a record by giving each ID its REFID, adder and source,
        /// which also stops the timeout purge from deleting them. A null array does nothing, and an
        /// ID with no row updates nothing.
        /// </summary>
        public static void SaveAttach(string refid, string username, string[] attachids, string source) {
            if (attachids != null) {
                foreach (var attid in attachids) {
                    var sql = "update ATTACHES set REFID={1},ADDEDBY={2},SOURCE={3} where ATTACHID={0}";
                    var db = SystemParams.GetDbInstance();
                    db.ExecSQL(sql, attid, refid, username, source);

                }
            }
        }


        /// <summary>
        /// REFID is left unset, so the row counts as temporary until SaveAttach binds it;
        /// ADDEDON_UTC comes from the database clock.
        /// </summary>
        public static string AddAttachment(string fileName, byte[] fileData)
        {
            var attid = Guid.NewGuid().ToString().ToUpper();
            var sql = "insert into ATTACHES (ATTACHID,FILENAME,ATTACHDATA,ADDEDON_UTC) values({0},{1},{2},getutcdate())";
            var db = SystemParams.GetDbInstance();
            db.ExecSQL(sql, attid, fileName, fileData);

            // The purge runs after the insert, and the new row is under an hour old, so it is
            // never removed by this call.
            DeleteTimeoutTempAttach();
            return attid;
        }

        public static void DeleteAttachment(string attachid)
        {
            var sql = "DELETE FROM ATTACHES WHERE ATTACHID={0}";
            var db = SystemParams.GetDbInstance();
            DeleteTimeoutTempAttach();
            db.ExecSQL(sql, attachid);
        }
        /// <summary>
        /// Builds one placeholder per ID: for three refids, refidsStr becomes "{0},{1},{2}" and the
        /// query reads "REFID in ({0},{1},{2})", with the array supplying the values. An empty
        /// array runs no query.
        /// </summary>
        public void DeleteAttachments(string[] refids)
        {
            if (refids.Length > 0)
            {
                var refidsStr = string.Empty;
                for (var i = 0; i < refids.Length; i++)
                {
                    refidsStr += "{" + i + "},";
                }
                // Drops the trailing comma left by the loop.
                if (!string.IsNullOrEmpty(refidsStr))
                {
                    refidsStr = refidsStr.Substring(0, refidsStr.Length - 1);
                }
                var sql = string.Format("delete from ATTACHES where REFID in ({0})", refidsStr);
                var db = SystemParams.GetDbInstance();
                db.ExecSQL(sql, refids);
            }
        }

        /// <summary>
        /// Maps each row to Key = ATTACHID, Tag1 = FILENAME, Tag2 = " Add by " plus the adder, and
        /// Tag3 = the local added time as text. An ADDEDBY that parses as a GUID is replaced by the
        /// DisplayName of the user with a case-insensitively equal IID, or blanked if no user
        /// matches. Other values, or all values when users is null, are shown as stored.
        /// </summary>
        private static StringKeyValue[] ConvertToSKarray(DataTable dt, IEnumerable<UserInfo> users)
        {
            var lst = new List<StringKeyValue>();
            StringKeyValue kv = null;
            string tmp;
            foreach (DataRow dr in dt.Rows)
            {
                kv = new StringKeyValue();
                kv.Key = FIDbAccess.GetFieldString(dr["ATTACHID"], string.Empty);
                kv.Tag1 = FIDbAccess.GetFieldString(dr["FILENAME"], string.Empty);
                var addBy = FIDbAccess.GetFieldString(dr["ADDEDBY"], string.Empty);
                if (users != null)
                {
                    Guid tmpAddedBy;
                    if (Guid.TryParse(addBy, out tmpAddedBy))
                    {
                        var u = users.FirstOrDefault(trytoFindUser=> string.Compare(trytoFindUser.IID, addBy, true) == 0);
                        if (u != null) addBy = u.DisplayName;
                        else addBy = "";
                    }
                }
                tmp = " Add by " + addBy;
                kv.Tag2 = tmp;
                // A null ADDEDON_UTC becomes DateTime.MinValue before it is converted to local
                // time.
                var addedOn = FIDbAccess.GetFieldDateTime(dr["ADDEDON_UTC"], DateTime.MinValue);
                addedOn = addedOn.ToLocalTime();
                kv.Tag3 = addedOn.ToString();
                lst.Add(kv);
            }
            // Sorting is by the Tag3 string, so the order follows the text of the date, not its
            // time; with a month-first culture, "10/1/..." sorts before "9/30/...".
            return lst.OrderBy(s => s.Tag3).ToArray();

        }

        /// <summary>
        /// DATEDIFF counts hour boundaries crossed, so an unbound row qualifies once 24 or more
        /// boundaries lie between its ADDEDON_UTC and now.
        /// </summary>
        private static void DeleteTimeoutTempAttach()
        {
            var sql = @"DELETE from ATTACHES where REFID IS NULL AND DATEDIFF(HOUR,ADDEDON_UTC,GETUTCDATE())>23";
            var db = SystemParams.GetDbInstance();

            db.ExecSQL(sql);
        }

        /// <summary>
        /// Fetches the attachment by numeric ID through the fleet service under the given session;
        /// an empty custid falls back to SystemParams.CompanyID.
        /// </summary>
        public static Tuple<string,byte[]> GetAttachment(string sessionid, string custid, long attid)
        {
            if (string.IsNullOrEmpty(custid))
                custid = SystemParams.CompanyID;
            var fsc = FleetServiceClientHelper.CreateClient<global::Zenlanix.Fleet.Services.AttachmentProvider>(custid, sessionid);

            return fsc.GetAttachmentData(custid, attid);
        }
    }

}
