/*
 * Builds the per-session UserParameters object that describes what the current user may do and how
 * their views default, and stores per-user default settings in the UserDefaultInfo table.
 * GetUserParameters looks up the user and fills identity fields. When the FIC host is installed,
 * it also computes permission flags through the Check* methods and copies license and FICParams
 * flags. It then loads system-wide defaults from SystemParams and lets the user's own
 * UserDefaultInfo rows override them. The Save* methods write those rows with a
 * count-then-update-or-insert step, either directly or inside the transaction opened by
 * SaveUserOptions.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC
{
    /// <summary>
    /// Holds no state of its own; every call reads the user store, the host environment or the
    /// database again.
    /// </summary>
    public static class UserParametersInfo
    {
        /// <summary>
        /// Throws for an unknown user instead of returning a partial object, so callers such as
        /// UserRightValidate.Validate fail before any rule is checked. Without the FIC host, only
        /// identity fields and EnableFRPTChart are set and every other member keeps its default.
        /// </summary>
        public static UserParameters GetUserParameters(Zenlanix.ServiceModel.ClientContext cc)
        {
            UserParameters userParameters = new UserParameters();
            // Read once so that the permission block and the settings block below agree even if
            // the host flag were to change during the call.
            bool isFic=FICHostEnvironment.FICInstalled;
            UserItem user = UserManager.GetUser(cc.CurrentUserIID);
            if (user != null)
            {
                userParameters.SessionID = cc.LoginSessionID;
                userParameters.UserID = user.UserID;
                userParameters.UserName = user.UserName;
                userParameters.UserType = user.UserType;
                userParameters.LoginUserIID = user.IID;
                userParameters.Email = user.Email;
                if (isFic)
                {
                    // Communicator users get CanAccessSave false, and every other user type gets
                    // true; the save rules in UserRightValidate all start from this flag.
                    userParameters.CanAccessSave = user.UserType != FICUserTypes.Communicator;
                    userParameters.CanAccessPublic = CheckAccessPublic(user);
                    userParameters.CanNewEditCharts = CheckNewEditCharts(user);
                    userParameters.CanNewWorkspace = CheckNewWorkspace(user);
                    userParameters.CanNewBoard = CheckNewBoard(user);
                    userParameters.CanSaveOtherUserObject = user.UserIsAdminOrSuperAdmin;
                    userParameters.CanExportFile = FICHostEnvironment.CanExportToFile(user.IID);
                }
            }
            else
            {
                throw FIError.Exception(1694655354u, "The user does not exist.");
            }
            // Set whether or not FIC is installed. AllowPeriodSet below is true only when this
            // flag and FICParams.AllowPeriodSet are both true.
            userParameters.EnableFRPTChart = FICHostEnvironment.FRSInstalled;
            if (isFic)
            {
                userParameters.AllowPeriodSet = userParameters.EnableFRPTChart && FICParams.AllowPeriodSet;
                userParameters.ScatteChartEnable = FICLicense.ScatterChart;
                userParameters.ColumnAndLineChartEnable = FICLicense.ColumnLineCombinationChart;
                userParameters.FreeReportChartEnable = FICLicense.FreeChart;
                userParameters.ExportChartToXPS = FICLicense.ExportChartToXPS;
                userParameters.PrintingCharts = FICLicense.PrintingCharts;
                userParameters.CanSQlGenerator = FICLicense.SQlGenerator;
                userParameters.EnableDepartmentType = FICParams.EnableDepartmentType;
                // The two pin defaults come from FICParams rather than SystemParams, and only the
                // per-user rows further down can override them.
                userParameters.DefaultPinBorder = FICParams.SystemDefaultPinnedBorder;
                userParameters.DefaultPinPivot = FICParams.SystemDefaultPinnedPivot;
                userParameters.ClientTimer = FICParams.ClientTimer;
                userParameters.EmailSubscribe = FICLicense.EmailSubscribe;
                // System defaults must be applied before the per-user rows, because later
                // assignments win; reversing the two blocks would let system values hide user
                // choices.
                DataTable dt = GetSystemParameters();

                // SystemParams rows are matched by the enum member's name in ParamName. A setting
                // is taken only when exactly one row matches, so zero or duplicate rows leave the
                // earlier value in place. A stored value that Convert.ToBoolean cannot read makes
                // the whole call throw.
                DataRow[] rows = dt.Select("ParamName='" + EMUserDefaultInfoType.ShowRefreshTimeEnable.ToString() + "'");
                if (rows != null && rows.Length == 1)
                {
                    userParameters.DefaultShowRefreshTime = Convert.ToBoolean(rows[0]["ParamValue"]);
                }
                rows = dt.Select("ParamName='" + EMUserDefaultInfoType.AutoRotateBoardsEnable.ToString() + "'");
                if (rows != null && rows.Length == 1)
                {
                    userParameters.AutoRotateBoards = Convert.ToBoolean(rows[0]["ParamValue"]);
                }
                rows = dt.Select("ParamName='" + EMUserDefaultInfoType.AutoRotateBoardsInterval.ToString() + "'");
                if (rows != null && rows.Length == 1)
                {
                    // The interval is copied as text and is not parsed or range-checked here.
                    userParameters.AutoRotateBoardsInterval = rows[0]["ParamValue"].ToString();
                }
                rows = dt.Select("ParamName='" + EMUserDefaultInfoType.DEShowLevelName.ToString() + "'");
                if (rows != null && rows.Length == 1)
                {
                    userParameters.DefaultDisplayLevels = Convert.ToBoolean(rows[0]["ParamValue"]);
                }

                rows = dt.Select("ParamName='" + EMUserDefaultInfoType.Skin.ToString()+ "'");
                if (rows != null && rows.Length == 1)
                {
                    userParameters.DefaultSkin = rows[0]["ParamValue"].ToString();
                }
                
                rows = dt.Select("ParamName='" + EMUserDefaultInfoType.HelpSiteAddress.ToString() + "'");
                if (rows != null && rows.Length == 1)
                {
                    // HelpSiteAddress has a system value only; no per-user override exists for it
                    // below.
                    userParameters.HelpSiteAddress = rows[0]["ParamValue"].ToString();
                }

                #region User Parameter

                // Loads every UserDefaultInfo row for the current user, including rows tied to a
                // specific ObjectIID.
                dt = GetAppUserSystemParameters(cc.CurrentUserIID);
                // With no user rows, the system defaults above stand unchanged.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // User rows are matched by the enum's integer value in UserDefaultType, not by
                    // name. If a type has both a general row and object-specific rows, more than
                    // one row matches and the override is skipped.
                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.ShowRefreshTimeEnable + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        // Booleans written by SaveUserOptions come from bool.ToString ("True" or
                        // "False"), which Convert.ToBoolean reads back.
                        userParameters.DefaultShowRefreshTime = Convert.ToBoolean(rows[0]["ObjectValue"]);
                    }
                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.AutoRotateBoardsEnable + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.AutoRotateBoards = Convert.ToBoolean(rows[0]["ObjectValue"]);
                    }
                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.AutoRotateBoardsInterval + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.AutoRotateBoardsInterval = rows[0]["ObjectValue"].ToString();
                    }
                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.DEShowLevelName + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.DefaultDisplayLevels = Convert.ToBoolean(rows[0]["ObjectValue"]);
                    }

                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.Skin + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.DefaultSkin = rows[0]["ObjectValue"].ToString();
                    }

                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.DefaultPinBorder + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.DefaultPinBorder = Convert.ToBoolean(rows[0]["ObjectValue"]);
                    }
                    rows = dt.Select("UserDefaultType='" + (int)EMUserDefaultInfoType.DefaultPinPivot + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        userParameters.DefaultPinPivot = Convert.ToBoolean(rows[0]["ObjectValue"]);
                    }
                }
                #endregion
            }

            return userParameters;
        }

       

        /// <summary>
        /// Upsert keyed on UserID and UserDefaultType. The count decides between update and insert,
        /// and a new row gets a fresh GUID as IID with no ObjectIID. The update has no ObjectIID
        /// condition, so it also rewrites object-specific rows of the same type. Arguments are
        /// bound to the {n} markers by position.
        /// </summary>
        public static void SaveUserDefaultParameterOne(FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID, string value)
        {
            if ((int)ManagerBase.FICDbAccess.GetRC1BySQL("select count(1) from UserDefaultInfo where UserID={0} and UserDefaultType={1}", userIID, type) > 0)
            {
                ManagerBase.FICDbAccess.ExecSQL("update UserDefaultInfo set ObjectValue={2} where UserID={0} and UserDefaultType={1}", userIID, type, value);
            }
            else
            {
                ManagerBase.FICDbAccess.ExecSQL("insert UserDefaultInfo(IID,UserID,UserDefaultType,ObjectValue) values({0},{1},{2},{3})",
                    Guid.NewGuid(), userIID, type, value);
            }

        }

        /// <summary>
        /// Same upsert, but keyed additionally on ObjectIID, so each user, type and object keeps
        /// its own value.
        /// </summary>
        public static void SaveUserDefaultParameterOne(FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID, string objectIID, string value)
        {
            if ((int)ManagerBase.FICDbAccess.GetRC1BySQL("select count(1) from UserDefaultInfo where UserID={0} and UserDefaultType={1} and ObjectIID={2}", userIID, type, objectIID) > 0)
            {
                ManagerBase.FICDbAccess.ExecSQL("update UserDefaultInfo set ObjectValue={3} where UserID={0} and UserDefaultType={1} and ObjectIID={2}", userIID, type, objectIID, value);
            }
            else
            {
                ManagerBase.FICDbAccess.ExecSQL("insert UserDefaultInfo(IID,UserID,UserDefaultType,ObjectIID,ObjectValue) values({0},{1},{2},{3},{4})"
                    , Guid.NewGuid(), userIID, type, objectIID, value);
            }
        }

        /// <summary>
        /// Update only: if the user has no row of this type, nothing is written. It changes every
        /// row of the type for that user, whatever their ObjectIID.
        /// </summary>
        public static void SaveUserDefaultParameterBatch(FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID, string value)
        {
            ManagerBase.FICDbAccess.ExecSQL("update UserDefaultInfo set ObjectValue={2} where UserID={0} and UserDefaultType={1}", userIID, type, value);
        }

        /// <summary>
        /// Update only, limited to the listed objects; missing rows are not created.
        /// </summary>
        public static void SaveUserDefaultParameterBatch(FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID, string[] objectIIDs, string value)
        {
            // Returning early avoids building an empty "in ()" list.
            if (objectIIDs == null || objectIIDs.Length == 0)
            {
                return;
            }
            List<object> args = new List<object> { userIID, type, value };
            List<string> placeholders = new List<string>();
            foreach (string objectIID in objectIIDs)
            {
                // Markers start at {3} because {0} to {2} are already taken. Example: IDs "a" and
                // "b" give args [userIID, type, value, "a", "b"] and the clause "ObjectIID in
                // ({3},{4})".
                placeholders.Add("{" + args.Count + "}");
                args.Add(objectIID);
            }
            string sql = "update UserDefaultInfo set ObjectValue={2} where UserID={0} and UserDefaultType={1} and ObjectIID in (" + string.Join(",", placeholders.ToArray()) + ")";
            ManagerBase.FICDbAccess.ExecSQL(sql, args.ToArray());
        }

        /// <summary>
        /// Same upsert as the public overload, but it runs on the caller's transaction so that all
        /// settings commit together.
        /// </summary>
        private static void SaveUserDefaultParameterOne(Zenlanix.Data.FIDbTransaction tran, FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID, string value)
        {
            if ((int)tran.GetRC1BySQL("select count(1) from UserDefaultInfo where UserID={0} and UserDefaultType={1}", userIID, type) > 0)
            {
                tran.ExecSQL("update UserDefaultInfo set ObjectValue={2} where UserID={0} and UserDefaultType={1}", userIID, type, value);
            }
            else
            {
                tran.ExecSQL("insert UserDefaultInfo(IID,UserID,UserDefaultType,ObjectValue) values({0},{1},{2},{3})", Guid.NewGuid(), userIID, type, value);
            }
        }

        /// <summary>
        /// Saves five display settings and replaces the user's email list in one transaction. The
        /// pin defaults are not saved here. A null userParameters skips the settings but still
        /// rewrites the email list, while emails must not be null.
        /// </summary>
        public static void SaveUserOptions(UserParameters userParameters, string emails, string userIID)
        {
            using (Zenlanix.Data.FIDbTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                if (userParameters != null)
                {
                    SaveUserDefaultParameterOne(tran, EMUserDefaultInfoType.Skin, userIID, userParameters.DefaultSkin);
                    SaveUserDefaultParameterOne(tran, EMUserDefaultInfoType.AutoRotateBoardsEnable, userIID, userParameters.AutoRotateBoards.ToString());
                    SaveUserDefaultParameterOne(tran, EMUserDefaultInfoType.AutoRotateBoardsInterval, userIID, userParameters.AutoRotateBoardsInterval);
                    SaveUserDefaultParameterOne(tran, EMUserDefaultInfoType.ShowRefreshTimeEnable, userIID, userParameters.DefaultShowRefreshTime.ToString());
                    SaveUserDefaultParameterOne(tran, EMUserDefaultInfoType.DEShowLevelName, userIID, userParameters.DefaultDisplayLevels.ToString());
                }
                // Example: "p;;q;" splits into "p", "", "q" and "", so only p and q are inserted.
                // Duplicates are not removed.
                string[] emailItems = emails.Split(';');
                // All existing email rows are deleted first, so the list ends up equal to the
                // input rather than merged with it.
                tran.ExecSQL("delete UserEmail where UserID={0}", userIID);
                foreach (string email in emailItems)
                {
                    if (!string.IsNullOrEmpty(email))
                    {
                        tran.ExecSQL("insert UserEmail(IID,UserID,Email) values({0},{1},{2})", Guid.NewGuid().ToString(), userIID, email);
                    }
                }
                // Commit is reached only when every statement above succeeded.
                tran.Commit();
            }
        }

        /// <summary>
        /// Returns the ObjectValue of the user's row for the type, or "" when the query yields
        /// null.
        /// </summary>
        public static string GetUserSystemParameter(FI.FIC.Contracts.DataObjects.Enumeration.EMUserDefaultInfoType type, string userIID)
        {
            string paramValue = "";
            try
            {
                UserDefaultInfo userDefaultInfo = new UserDefaultInfo();
                userDefaultInfo.UserIID = userIID;

                object obj = ManagerBase.FICDbAccess.GetRC1BySQL("select ObjectValue from UserDefaultInfo where UserDefaultType={0} and UserID ={1} "
                                                                , type, userIID.ToString());
                if (obj != null)
                {
                    paramValue = obj.ToString();
                }
                return paramValue;
            }
            catch (Exception ex)
            {
                // Exceptions with this code are rethrown as a plain Exception that keeps the
                // message and inner exception; all others propagate unchanged.
                if (ObjectCommon.GetExceptionCode(ex) == 1694659593u)
                {
                    throw new Exception(ex.Message, ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike GetUserParameters, an unknown user yields false instead of an exception.
        /// </summary>
        public static bool CanAccessPublic(string userIID)
        {
            bool flag = false;
            UserItem user = UserManager.GetUser(userIID);
            if (user != null)
            {
                flag = CheckAccessPublic(user);
            }
            return flag;
        }

        /// <summary>
        /// Admins and super admins always pass and Communicators never do; every other user needs
        /// an OperationRight grant for this operation ID, either directly or through a group. Any
        /// failure, including a null user, is rethrown as one FIError with the same code.
        /// </summary>
        public static bool CheckNewEditCharts(UserItem user)
        {
            try
            {
                if (user.UserIsAdminOrSuperAdmin)
                {
                    return true;
                }

                if (user.UserType == FICUserTypes.Communicator)
                {
                    return false;
                }

               return CheckOperationAccessByOperationID(user.IID.ToString(), DBObjectType.User, "62EE3749-0D73-4214-B82E-1362CDCAAC1C");
            }
            catch(Exception e)
            {
                throw FIError.Exception(1694655253u, "Check user access new/edit charts is failed.", e);
            }
        }

        /// <summary>
        /// Same rule as CheckNewEditCharts, with its own operation ID and message.
        /// </summary>
        public static bool CheckNewWorkspace(UserItem user)
        {
            try
            {
                if (user.UserIsAdminOrSuperAdmin)
                {
                    return true;
                }

                if (user.UserType == FICUserTypes.Communicator)
                {
                    return false;
                }

                return CheckOperationAccessByOperationID(user.IID.ToString(), DBObjectType.User, "14DBF8C2-49E1-417A-B9A2-02E0737AA1FA");
            }
            catch (Exception e)
            {
                throw FIError.Exception(1694655253u, "Check user access new workspace is failed.", e);
            }
        }

        /// <summary>
        /// Same rule as CheckNewEditCharts, with its own operation ID and message.
        /// </summary>
        public static bool CheckNewBoard(UserItem user)
        {
            try
            {
                if (user.UserIsAdminOrSuperAdmin)
                {
                    return true;
                }

                if (user.UserType == FICUserTypes.Communicator)
                {
                    return false;
                }

                return CheckOperationAccessByOperationID(user.IID.ToString(), DBObjectType.User, "52C3988D-24FC-41FD-B0CE-9DF1EE04B3B7");
            }
            catch (Exception e)
            {
                throw FIError.Exception(1694655253u, "Check user access new board is failed.", e);
            }
        }

        /// <summary>
        /// Same rule as CheckNewEditCharts, with its own operation ID and message; it backs
        /// CanAccessPublic and the CanAccessPublic flag.
        /// </summary>
        public static bool CheckAccessPublic(UserItem user)
        {
            try
            {
                if (user.UserIsAdminOrSuperAdmin)
                {
                    return true;
                }
                
                if (user.UserType == FICUserTypes.Communicator)
                {
                    return false;
                }

                return CheckOperationAccessByOperationID(user.IID.ToString(), DBObjectType.User, "8bf99a9f-b5eb-47cb-bbf0-6e7bdd66655f");
            }
            catch (Exception e)
            {
                throw FIError.Exception(1694655253u, "Check user access public object is failed.", e);
            }
        }

        /// <summary>
        /// True when at least one OperationRight row with RightValue above zero exists for the
        /// function. For a user, rows match the user's own ID or any of the user's group IDs stored
        /// under ObjectType Role.
        /// </summary>
        private static bool CheckOperationAccessByOperationID(string ObjectID, DBObjectType ObjectType, string OperationIID)
        {
            string sql = "";
            // Fixed slots are {0} object type, {1} object ID, {2} operation ID and {3} Role type;
            // group IDs are appended from {4} on. The non-user query never uses {3}.
            List<object> args = new List<object> { (int)ObjectType, ObjectID, OperationIID, (int)DBObjectType.Role };
            if (DBObjectType.User == ObjectType)
            {
                List<string> userGroupIds = FICHostEnvironment.GetUserGroupIDByUserIID(ObjectID);
                List<string> groupPlaceholders = new List<string>();
                foreach (string groupId in userGroupIds)
                {
                    // Example: groups g1 and g2 give "ObjectID in ({4},{5})".
                    groupPlaceholders.Add("{" + args.Count + "}");
                    args.Add(groupId);
                }
                // With no groups, the list becomes '' so the SQL stays valid and only rows for the
                // user itself can count.
                string groupList = groupPlaceholders.Count > 0 ? string.Join(",", groupPlaceholders.ToArray()) : "''";

                sql = "select count(*) from OperationRight where ((ObjectType={0} and RightValue>0 and ObjectID={1} ) " +
                    "or (ObjectType={3} and RightValue>0 and ObjectID in (" + groupList + ")" +
                    "))  and FunctionID={2}";
            }
            else
            {
                sql = "select count(*) from OperationRight where ObjectType={0} and RightValue>0 and ObjectID={1}  and FunctionID={2}";
            }
            // The cast assumes count(*) comes back as a 32-bit integer in the first cell.
            return (int)ManagerBase.FICDbAccess.GetDataTableBySQL(sql, args.ToArray()).Rows[0][0] > 0;
        }

        private static DataTable GetAppUserSystemParameters(string UserIID)
        {
            return ManagerBase.FICDbAccess.GetDataTableBySQL("select * from UserDefaultInfo where UserID={0}", UserIID);
        }

        private static DataTable GetSystemParameters()
        {
            // Returns every system parameter; GetUserParameters filters the rows in memory.
            return ManagerBase.FICDbAccess.GetDataTableBySQL("select * from SystemParams");
        }
    }
}
