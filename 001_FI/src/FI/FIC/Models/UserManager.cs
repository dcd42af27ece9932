/*
 * Looks up users through the host environment, turns them into UserItem objects, and adds FRS
 * roles and budget level from the FRS LOGINS table. It also gathers a user's e-mail addresses and
 * mobile numbers from the user record and extra tables. It stores per-user XML settings in
 * UserObjectXML, checks access and save rights from a level and a creator, and replaces operation
 * rights for users or groups. It also inserts and updates raw user rows, and stores and requests
 * Fleet login responses. The only shared state is the HostUsers list, loaded once and then kept.
 * Every write that replaces rows deletes the old ones first and then inserts, inside one
 * transaction or one SQL batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using System.Net;
using System.IO;
using System.Security.Cryptography;

using System.Xml.Linq;
using System.Text.RegularExpressions;

using Zenlanix.Data;

using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;








namespace FI.FIC.Models
{
    /// <summary>
    /// Every member is static. BeginFICDbTransaction is called unqualified and opens the
    /// transactions used for personal data and operation rights.
    /// </summary>
    public class UserManager : ManagerBase
    {

        #region Host账户操作接口
        /// <summary>
        /// Loads the full host user list on the first read and caches it in a static field. Nothing
        /// in this class clears the field, so later reads return the same list object. GetAdminIID
        /// reads this cache, while the single-user lookups below ask the host each time.
        /// </summary>
        public static List<FICUserInfo> HostUsers
        {
            get
            {
                // The check runs outside the lock, so reads after the first load take no lock at
                // all.
                if (_hostUsers == null)
                {
                    lock (hostLockObj)
                    {
                        _hostUsers = FICHostEnvironment.GetUsers(true).ToList();
                    }
                }
                _hostUsers = _hostUsers ?? new List<FICUserInfo>();

                return _hostUsers;
            }
        }

        /// <summary>
        /// Lock object held while the host user list is loaded.
        /// </summary>
        private static object hostLockObj = new object();

        private static List<FICUserInfo> _hostUsers = null;
        #endregion



        /// <summary>
        /// Asks the host directly on each call and does not use the HostUsers cache.
        /// </summary>
        public static FICUserInfo GetHostUserByIID(string useriid)
        {
            return FICHostEnvironment.GetUserByIID(useriid);
        }

        public static FICUserInfo GetHostUserByID(string userid)
        {
            return FICHostEnvironment.GetUserByUserID(userid);
        }

        /// <summary>
        /// Returns an empty string for an unknown IID, so display code needs no null check.
        /// </summary>
        internal static string GetUserNameByIID(string useriid)
        {
            FICUserInfo fui = GetHostUserByIID(useriid);
            if (fui != null)
            {
                return fui.DisplayName;
            }
            return string.Empty;
        }

        /// <summary>
        /// 通过用户IID获取用户
        /// </summary>
        /// <param name="useriid"></param>
        /// <returns></returns>
        public static UserItem GetUser(string useriid)
        {
            // Returns null when the host has no user with this IID; other methods here, such as
            // GetUserEmails and CheckHaveAccessControl, handle that null.
            FICUserInfo fui = GetHostUserByIID(useriid);
            if (fui != null)
            {
                return ConvertToUserItem(fui);
            }

            return null;
        }

        /// <summary>
        /// 获取所有可选用户，只包含IID和Name
        /// </summary>
        /// <returns></returns>
        public static List<UserItem> GetUsers()
        {
            // Per the summary, the simple users carry only IID and name, yet they pass through the
            // same ConvertToUserItem as full lookups. The other UserItem fields hold whatever the
            // host leaves in them.
            FICUserInfo[] fuis = FICHostEnvironment.GetSimpleUsers(true);

            List<UserItem> items = new List<UserItem>();

            foreach (var fui in fuis)
            {
                UserItem ui = ConvertToUserItem(fui);
                items.Add(ui);
            }

            return items;
        }


        /// <summary>
        /// Behaves the same as GetUser: the host lookup by IID, then conversion, or null.
        /// </summary>
        public static UserItem GetUserByUserIID(string userIID)
        {
            FICUserInfo fui = GetHostUserByIID(userIID);
            if (fui != null)
            {
                return ConvertToUserItem(fui);
            }

            return null;
        }

        /// <summary>
        /// 通过用户ID获取用户
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static UserItem GetUserByUserId(string userid)
        {
            FICUserInfo fui = GetHostUserByID(userid);
            if (fui != null)
            {
                return ConvertToUserItem(fui);
            }

            return null;
        }


        /// <summary>
        /// 通过userid获取用户，session对象也从FRS取
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static UserItem GetUserByUserIdFromFrs(string uid)
        {
            // Resolves by login ID and then applies the FRS role mapping in GetUserFromFrs; an
            // unknown ID gives null.
            FICUserInfo fui = GetHostUserByID(uid);
            return GetUserFromFrs(fui);
        }

        /// <summary>
        /// 通过userIID获取用户，session对象也从FRS取
        /// </summary>
        /// <param name="iid"></param>
        /// <returns></returns>
        public static UserItem GetUserByIIDFromFrs(string iid)
        {
            FICUserInfo fui = GetHostUserByIID(iid);
            return UserManager.GetUserFromFrs(fui);
        }

        /// <summary>
        /// 从财务中心中查找用户是否可用
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static bool GetUserActiveFromFicByIID(string userIID)
        {
            // Any exception, whether from the host lookup or the query, results in false rather
            // than an error.
            try
            {
                FICUserInfo fui = GetHostUserByIID(userIID);

                //先判断session对象是否可用
                if (fui != null && fui.Enabled)
                {
                    // On the Finance platform the Active column of the Users table has the last
                    // word, even for a user the host marks Enabled; on any other platform the host
                    // flag alone decides.
                    if (FICHostEnvironment.HostPlatForm == PlatForms.Finance)
                    {
                        object ob = FICDbAccess.GetRC1BySQL("select Active from Users where IID={0}", userIID);
                        if (ob != null)
                        {
                            // A missing row gives false through the line below, and a value
                            // ConvertToBoolean cannot read also gives false.
                            return FICUtility.ConvertToBoolean(ob, false);
                        }
                        return false;

                    }
                    else
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overrides the host user type, designer flag and budget level with FRS values; a null
        /// input gives null.
        /// </summary>
        private static UserItem GetUserFromFrs(FICUserInfo fui)
        {
            if (fui != null)
            {
                UserItem ui = ConvertToUserItem(fui);
                // A host Admin skips the LOGINS query entirely and always gets full FRS rights.
                if (ui.UserType == FICUserTypes.Admin)
                {
                    //如果用户类型是admin，那么设置为frs admin
                    ui.UserType = FICUserTypes.FrsAdministrator;
                    ui.IsFrsDesigner = true;
                    ui.BudgetLevel = BudgetLevel.Full;
                }
                else
                {
                    // Other users are looked up in LOGINS by their login ID (UserID), not by IID.
                    DataTable dt = FRSDbAccess.GetDataTableBySQL("select ISADMIN,ISDESIGNER,BUDGETLEVEL from LOGINS where LoginID={0}", ui.UserID);

                    if (dt.Rows.Count > 0)
                    {
                        //当ISADMIN为1时设置为Frs Admin，否则设置为Frs Designer
                        ui.UserType = FIDbAccess.GetFieldInt(dt.Rows[0][0], 0) == 1 ? FICUserTypes.FrsAdministrator : FICUserTypes.General;
                        ui.IsFrsDesigner = FIDbAccess.GetFieldInt(dt.Rows[0][1], 0) == 1;
                        // The raw BUDGETLEVEL integer is cast straight to the enum, so a NULL
                        // column becomes the enum's 0 value and numbers outside the enum pass
                        // through unchanged.
                        ui.BudgetLevel = (BudgetLevel)(FIDbAccess.GetFieldInt(dt.Rows[0][2], 0));
                    }
                    else
                    {
                        // A user with no LOGINS row gets no FRS rights at all: General, not a
                        // designer, and budget Prohibited.
                        ui.UserType = FICUserTypes.General;
                        ui.IsFrsDesigner = false;
                        ui.BudgetLevel = BudgetLevel.Prohibited;
                    }
                }

                return ui;
            }
            return null;
        }

        /// <summary>
        /// 判断指定的FRS用户是否是预算管理员
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static bool IsBudgetAdmin(string userid)
        {
            // A missing row or a NULL column gives false. Otherwise the value is unboxed as int,
            // so the column must come back as a 32-bit integer.
            object obj = FRSDbAccess.GetRC1BySQL("select BUDGETLEVEL from LOGINS where LoginID={0}", userid);
            if (obj == null || Convert.IsDBNull(obj))
                return false;
            return (int)obj == (int)BudgetLevel.Full;
        }

        internal static UserItem ConvertToUserItem(FICUserInfo ui)
        {
            // Copies only the listed fields, and the caller must pass a non-null user; every
            // caller in this class checks for null first.
            UserItem i = new UserItem()
            {
                IID = ui.IID,
                UserName = ui.DisplayName,
                Email = ui.Email,
                UserID = ui.ID,
                Enabled = ui.Enabled,
                BusinessPhone = ui.BusinessPhone,
                UserLanguage = ui.UserLanguage,
                Mobile = ui.Mobile,
                UserType = ui.UserType,
                UserTimeZone = ui.UserTimeZone,
                CanExportFile= ui.CanExportFile,
            };
            return i;
        }

        /// <summary>
        /// Returns the first host Admin in the cached list, and failing that the first
        /// FrsAdministrator. With neither, it returns the Guid.Empty string, the same value
        /// GetPersonalData and SetPersonalData treat as "no user".
        /// </summary>
        public static string GetAdminIID()
        {
            List<FICUserInfo> fuis = UserManager.HostUsers;
            if (fuis != null)
            {
                for (int i = 0; i < fuis.Count; i++)
                {
                    if (fuis[i].UserType == FICUserTypes.Admin)
                    {
                        return fuis[i].IID;
                    }
                }
                FICUserInfo fui = fuis.FirstOrDefault(m => m.UserType == FICUserTypes.FrsAdministrator);
                if (fui != null)
                {
                    return fui.IID;
                }
            }
            return System.Guid.Empty.ToString();
        }

        /// <summary>
        /// 获取用户所有的eMail地址
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static string[] GetUserEmailsForSubscribe(string userIID)
        {
            // Database failures go to DataBaseExceptionAnalyse first and are then rethrown wrapped
            // with a fixed error code.
            List<string> emails = new List<string>();
            try
            {
                //先获取本身的Email以及USEREMAIL表中指定的Email
                List<string> ls = GetUserEmails(userIID).ToList();
                if (ls.Count > 0)
                {
                    emails.AddRange(ls);
                }

                // Distinct keeps the first occurrence of each value in order, so the sorted order
                // from GetUserEmails survives.
                emails = emails.Distinct().ToList();

                return emails.ToArray();
            }
            catch (Exception ex)
            {
                ObjectCommon.DataBaseExceptionAnalyse(ObjectCommon.GetExceptionCode(ex), ex);
                throw FIError.Exception(1694655244, ex);
            }
        }

        /// <summary>
        /// Collects addresses in this order: the user's own Email, the UserID if it looks like an
        /// address, the comm e-mail from the host, then the USEREMAIL rows. An unknown user yields
        /// an empty array, not null.
        /// </summary>
        public static string[] GetUserEmails(string userIID)
        {
            List<string> emails = new List<string>();

            UserItem ui = GetUser(userIID);
            if (ui == null) return emails.ToArray();

            if (!string.IsNullOrWhiteSpace(ui.Email))
                emails.Add(ui.Email);

            if (UserManager.IsEmail(ui.UserID))
            {
                // Added without a duplicate check, so a UserID equal to Email appears twice here;
                // the Distinct in GetUserEmailsForSubscribe collapses it.
                emails.Add(ui.UserID);
            }

            //获取comm中的，这里用get
            string email = FICHostEnvironment.GetCommUserEmail(userIID);
            if (!string.IsNullOrEmpty(email) && !emails.Contains(email))
            {
                emails.Add(email);
            }

            DataRowCollection drc = FICDbAccess.GetDataTableBySQL("select distinct EMAIL from USEREMAIL where USERID={0}", userIID).Rows;

            foreach (DataRow dr in drc)
            {
                string email_ = FIDbAccess.GetFieldString(dr[0]);
                if (!string.IsNullOrWhiteSpace(email_) && !emails.Contains(email_))
                {
                    emails.Add(email_);
                }
            }

            // Sorted with the default string comparer, so callers receive the addresses
            // alphabetically rather than in source order.
            return emails.OrderBy(m => m).ToArray();
        }

        public static bool IsEmail(string txt)
        {
            Regex rx = new Regex("^\\w[-\\w.+]*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$");
            return rx.IsMatch(txt);
        }

        /// <summary>
        /// 获取用户所有的手机
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static string[] GetUserTextMessagesForSubscribe(string userIID)
        {
            // Unlike the e-mail version, there is no try/catch here, so database errors reach the
            // caller as they are.
            List<string> messages = new List<string>();
            //先获取本身的手机以及USERTEXTMESSAGE表中指定的手机
            List<string> ls = GetUserTextMessages(userIID).ToList();
            if (ls.Count > 0)
            {
                messages.AddRange(ls);
            }

            messages = messages.Distinct().ToList();

            return messages.ToArray();
        }

        public static string[] GetUserTextMessages(string userIID)
        {
            List<string> mobiles = new List<string>();

            UserItem ui = GetUser(userIID);
            if (ui == null) return mobiles.ToArray();

            if (!string.IsNullOrWhiteSpace(ui.Mobile))
                mobiles.Add(ui.Mobile);

            // Reads the extra numbers by column name. Blank values and numbers already in the list
            // are skipped in the loop, and the result is sorted the same way as the e-mail list.
            DataRowCollection drc = FICDbAccess.GetDataTableBySQL("select distinct TextMessage from UserTextMessage where USERID={0}", userIID).Rows;

            foreach (DataRow dr in drc)
            {
                string email_ = FIDbAccess.GetFieldString(dr["TextMessage"]);
                if (!string.IsNullOrWhiteSpace(email_) && !mobiles.Contains(email_))
                {
                    mobiles.Add(email_);
                }
            }

            return mobiles.OrderBy(m => m).ToArray();
        }

        /// <summary>
        /// Reads the stored XML for one (user, object type, object) key and turns it into the
        /// matching personal-data object. A Guid.Empty user, an unknown ObjectType, a missing row
        /// (XElement.Parse fails on null) or malformed XML all end in the empty catch and return
        /// null.
        /// </summary>
        public static object GetPersonalData(string UserIID, int ObjectType, string ObjectIID)
        {
            try
            {
                if (UserIID != System.Guid.Empty.ToString())
                {
                    string data = FICDbAccess.GetRC1BySQL("select ObjectXMLData from UserObjectXML where UserIID={0} and ObjectType={1} and ObjectIID={2}", UserIID, ObjectType, ObjectIID) as string;
                    // Each UserObject constant selects its own class, and each class fills itself
                    // from the root element of the stored XML.
                    if (ObjectType == UserObject.WorkSpace)
                    {
                        WorkspacePersonalData wpd = new WorkspacePersonalData();
                        wpd.FillFromXml(XElement.Parse(data));
                        return wpd;
                    }
                    else if (ObjectType == UserObject.WSPBoard)
                    {
                        BoardContainerPonseralData wpd = new BoardContainerPonseralData();
                        wpd.FillFromXml(XElement.Parse(data));
                        return wpd;
                    }else if (ObjectType == UserObject.ChartContainer)
                    {
                        ChartContainerPonseralData wpd = new ChartContainerPonseralData();
                        wpd.FillFromXml(XElement.Parse(data));
                        return wpd;
                    }
                    else if (ObjectType == UserObject.WorkSpacePinBoards)
                    {
                        WorkSpacePinBoards wpd = new WorkSpacePinBoards();
                        wpd.FillFromXml(XElement.Parse(data));
                        return wpd;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// With no caller transaction, it opens its own and commits it. With one, it joins that
        /// transaction and leaves the commit to the caller. Every exception is swallowed, so
        /// callers cannot tell whether the save happened.
        /// </summary>
        public static void SetPersonalData(string UserIID, int ObjectType, string ObjectIID, string data, FIDbTransaction tran)
        {
            try
            {
                if (UserIID != System.Guid.Empty.ToString())
                {
                    if (tran == null)
                    {
                        using (FISqlTransaction t = BeginFICDbTransaction())
                        {
                            tran_SetPersonalData(UserIID, ObjectType, ObjectIID, data, t);

                            // Commit is reached only after both the delete and the insert have
                            // succeeded.
                            t.Commit();
                        }
                    }
                    else
                        tran_SetPersonalData(UserIID, ObjectType, ObjectIID, data, tran);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deleting before inserting keeps at most one row per (UserIID, ObjectType, ObjectIID)
        /// through this path. Null or empty data only clears the stored row.
        /// </summary>
        private static void tran_SetPersonalData(string UserIID, int ObjectType, string ObjectIID, string data, FIDbTransaction tran)
        {
            tran.ExecSQL("delete from UserObjectXML where UserIID={0} and ObjectType={1} and ObjectIID={2}", UserIID, ObjectType, ObjectIID);

            if (!string.IsNullOrEmpty(data) && data.Length > 0)
            {
                // Each save gets a fresh row IID, so the IID of a setting changes every time it is
                // written.
                UserObject uo = new UserObject()
                {
                    IID = Guid.NewGuid().ToString(),
                    UserIID = UserIID,
                    ObjectType = ObjectType,
                    ObjectIID = ObjectIID.ToString(),
                    ObjectXMLData = data
                };
                tran.ExecSQL("insert into UserObjectXML(IID,UserIID,ObjectIID,ObjectType,ObjectXMLData) values({0},{1},{2},{3},{4})",
                    uo.IID, uo.UserIID, uo.ObjectIID, uo.ObjectType, uo.ObjectXMLData);
            }
        }

        /// <summary>
        /// 检测当前用户能否访问带保密级别的Object
        /// </summary>
        /// <param name="userIID"></param>
        /// <param name="level"></param>
        /// <param name="creator"></param>
        internal static void CheckHaveAccessControl(string userIID, int level, string creator, bool saveAs = false)
        {
            // Returns quietly when access is allowed and throws when it is not. The user may be
            // null here and is still passed to CheckAccessPublic.
            UserItem ui = GetUser(userIID);

            //利责下属单位且同一个部门，其他的不开放
            if (saveAs || UserParametersInfo.CheckAccessPublic(ui))
            {
                return;
            }

            // Only level 0 is restricted. For example, at level 0 a non-admin who is not the
            // creator, or an unknown user, gets the exception; at level 1 or 2 anyone gets
            // through.
            if (level == 0)
            {
                if (ui == null || (ui.IID != creator && !ui.UserIsAdminOrSuperAdmin))
                {
                    throw FIError.Exception(1694654720);
                }
            }
        }

        /// <summary>
        /// Levels other than 0 and 1 always return false.
        /// </summary>
        internal static bool CanSave(string userIID, int level, string creator)
        {
            // At level 1, any known user whose user type is not Disable may save.
            if (level == 1)
            {
                bool ret = true;
                UserItem ui_ = GetUser(userIID);
                if (ui_ == null || ui_.UserType == FICUserTypes.Disable)
                    ret = false;

                return ret;
            }
            // The creator test ignores case: creator "ABC" and userIID "abc" may save at level 0.
            return level == 0 && creator.Equals(userIID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 生成随机密码
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string MakePassword(int len)
        {
            // The alphabet holds 62 characters. Each character takes four fresh random bytes read
            // as a uint, taken modulo 62; for example 1000 % 62 = 8 selects '8'. A len of zero or
            // less returns an empty string.
            string array = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string s = "";
            int l;
            using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < len; i++)
                {
                    rnd.GetBytes(buffer);
                    l = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)array.Length);
                    s += array[l];
                }
            }
            return s;
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="newPassword"></param>
        public static void ResetPassword(string userid, string newPassword)
        {
        }


        /// <summary>
        /// Replaces all rights of the object in one transaction, so either every new row is written
        /// or the commit is skipped. Any failure is rethrown with a code that depends on whether
        /// UserOrGroup is "Group".
        /// </summary>
        public static void SaveUserOrGroupOperationPermissions(string UserOrGroup,string objIID,string[] havePermissionOperations)
        {
            try
            {
                //删除原有授权
                using (FIDbTransaction tran = BeginFICDbTransaction())
                {
                    tran_SaveUserOrGroupOperationPermissions(UserOrGroup, objIID, havePermissionOperations, tran);
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                if (UserOrGroup == "Group")
                    throw FIError.Exception(1694658600, ex);
                else
                    throw FIError.Exception(1694658599, ex);
            }
        }
        private static void tran_SaveUserOrGroupOperationPermissions(string UserOrGroup, string objIID, string[] havePermissionOperations, FIDbTransaction tran)
        {
             // ObjectType is 1 only for the exact, case-sensitive string "Group"; any other value,
             // including "group", is stored as 2.
             tran.ExecSQL("delete from OperationRight where ObjectID={0} and ObjectType={1}", objIID, UserOrGroup == "Group" ? 1 : 2);
            //添加授权
            foreach (string item in havePermissionOperations)
            {
                // Each listed operation becomes one Opened row. An empty array leaves the object
                // with no rights, and a repeated ID is inserted twice.
                tran.ExecSQL("insert into OperationRight(IID,ObjectID,FunctionID,ObjectType,RightValue) values({0},{1},{2},{3},{4})",
                     Guid.NewGuid().ToString(), objIID, item, UserOrGroup == "Group" ? 1 : 2, (int)OperationRightValue.Opened);
            }
        }

        #region 原始操作
        /// <summary>
        /// 将用户类型转换为FIC数据库中User.Type类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static int ZALVITRAUserTypeToDBInt(FICUserTypes type)
        {
            // Maps General to 0, Disable to 2 and everything else to 1; for example,
            // FrsAdministrator is stored as 1, the same as Admin.
            switch (type)
            {
                case FICUserTypes.General: return 0;
                case FICUserTypes.Disable: return 2;
                case FICUserTypes.Admin:
                default:
                    return 1;//若不是以上两种，则全是1，一般是为了兼容WEBSERVICE中的SET用户类型操作
            }

        }

        /// <summary>
        /// 转换FICUserInfo
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static FICUserInfo ConvertToUserInfo(DataRow dr)
        {
            // NULL text columns become empty strings, and any ACTIVE value above 0 counts as
            // enabled.
            FICUserInfo ui = new FICUserInfo()
            {
                IID = dr["IID"].ToString(),
                DisplayName = FIDbAccess.GetFieldString(dr["USERNAME"], string.Empty),
                ID = FIDbAccess.GetFieldString(dr["USERID"], string.Empty),
                Email = FIDbAccess.GetFieldString(dr["EMAIL"], string.Empty),
                Mobile = FIDbAccess.GetFieldString(dr["MOBILE"], string.Empty),
                BusinessPhone = FIDbAccess.GetFieldString(dr["BUSINESSPHONE"], string.Empty),
                Enabled = FIDbAccess.GetFieldInt(dr["ACTIVE"], 0) > 0,
            };
            int userMode = FIDbAccess.GetFieldInt(dr["UserMode"], 0);
            // A NULL NOTES column defaults to "Local".
            ui.Notes = FIDbAccess.GetFieldString(dr["NOTES"], "Local");
            return ui;
        }

        public static bool AddRawUser(FIDbAccess db, FICUserInfo user, EMUserCatalog catalog, bool overwrite = false)
        {
            try
            {
                // With overwrite, any row having the same UserID is deleted in the same batch
                // first, so the insert replaces that user even if its IID differs.
                string sql = overwrite ? @"delete from Users where UserID={1};insert into Users(IID,UserID,UserName,UserType,UserMode,UserCatalog,Active) values({0},{1},{2},{3},{4},{5},{6})"
                    : "insert into Users(IID,UserID,UserName,UserType,UserMode,UserCatalog,Active) values({0},{1},{2},{3},{4},{5},{6})";
                // UserMode is always written as 0. A failure is logged and reported as false
                // instead of thrown.
                db.ExecSQL(sql, user.IID, user.ID, user.DisplayName, ZALVITRAUserTypeToDBInt(user.UserType), 0, catalog, user.Enabled);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("ERROR", "", "AddRawUser", "failed to insert into zalvitra.", ex.ToString());
                return false;
            }
            return true;
        }

        public static void UpdateUserName(Zenlanix.Data.FIDbAccess db, FICUserInfo user)
        {
            try
            {
                // The placeholders bind by index, so {1} is the display name and {0} is the IID,
                // whatever their order in the text.
                db.ExecSQL("update Users set UserName={1} where IID={0}", user.IID, user.DisplayName);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("ERROR", "", "UpdateUserName", "failed to update the user.", ex.ToString());
            }
        }
        #endregion


        /// <summary>
        /// 从Fleet服务器获取验证，成功返回token
        /// </summary>
        /// <returns></returns>
        public static string GetValidateUserFleetToken(string userIID)
        {
            // Each call opens its own connection. A stored response older than one year (UTC)
            // counts as absent and gives null, just as a missing row does.
            FIDbAccess db = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            object o = db.GetRC1BySQL("select Response from UserFleetLogin where UserIID={0} and CreateTime>{1}", userIID, DateTime.UtcNow.AddYears(-1));
            if (o != null && o != DBNull.Value)
            {
                return o.ToString();
            }
            return null;
        }

        /// <summary>
        /// 保存Fleet服务器返回的验证信息
        /// </summary>
        /// <param name="userIID"></param>
        /// <param name="response"></param>
        public static void WriteUserFleetToken(string userIID, string response)
        {
            FIDbAccess db = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            // The delete and the insert run in one batch, so each user keeps a single row.
            // CreateTime is in UTC to match the one-year check in GetValidateUserFleetToken.
            db.ExecSQL("delete from UserFleetLogin where UserIID={0}; insert into UserFleetLogin(UserIID,Response,CreateTime) values({0},{1},{2})", userIID, response, DateTime.UtcNow);
        }

        /// <summary>
        /// 清空用户的Token
        /// </summary>
        /// <param name="userIID"></param>
        public static void ClearUserFleetToken(string userIID)
        {
            // Removes the stored response, so GetValidateUserFleetToken returns null for this user
            // until WriteUserFleetToken runs again.
            FIDbAccess db = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            db.ExecSQL("delete from UserFleetLogin where UserIID={0}", userIID);
        }

        /// <summary>
        /// GET Redirect Url
        /// </summary>
        /// <param name="sitePath"></param>
        /// <returns></returns>
        public static string GetFleetRequestUrl(string sitePath)
        {
            // Posts an XML Request with the app key, secret and a redirect address, and returns
            // the raw response body on HTTP 200.
            string url = FICParams.FleetAuthRequestUrl;

            XDocument doc = new XDocument();
            doc.Declaration = new XDeclaration("1.0", "", "");
            // Each request carries the current UTC time and a fresh Guid as its ID.
            XElement request = new XElement("Request", new XAttribute("IssueInstant", DateTime.UtcNow), new XAttribute("ID", Guid.NewGuid().ToString()));
            request.Add(new XElement("AppKey", FICParams.FleetAppKey),
                new XElement("Secret", FICParams.FleetSecret),
                new XElement("RedirectUrl", sitePath + "FleetRedirect.aspx?path=" + HttpUtility.UrlEncode(sitePath))
                );

            doc.Add(request);

            string body = doc.ToString();
            // The XML text is sent as UTF-8 bytes, and the request stream is closed before the
            // response is read.
            byte[] bufferBytes = Encoding.UTF8.GetBytes(body);

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            req.Method = "POST";
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(bufferBytes, 0, bufferBytes.Length);
            }

            // Error statuses such as 404 or 500 make GetResponse throw a WebException. Only a
            // non-error status other than 200 reaches the null return.
            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream sm = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(sm))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }

            }

            return null;
        }
    }
}
