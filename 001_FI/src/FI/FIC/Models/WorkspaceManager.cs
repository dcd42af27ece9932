/*
 * Reads and writes workspaces, which group boards, together with the rows hung on them: localized
 * names, board links, workspace pivots with their captions and relations, per-user personal data,
 * skins, favorites and e-mail subscriptions. Read queries limit what a user may see through
 * SetUserLevelFilter. They fill names from WorkspaceLanguage, trying the requested language first,
 * then defaultLanguageCode, then the base column. Most writes follow one pattern: a public method
 * takes an optional transaction, opens and commits its own when given null, and hands the
 * statements to a tran_ method. Saving replaces child rows by deleting and re-inserting them and
 * then sweeping orphans, so the order of deletes and inserts matters throughout.
 */
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.DataTableProvider;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml;
using WorkspacePivotRelation = FI.FIC.Contracts.DataObjects.BaseObject.WorkspacePivotRelation;

namespace FI.FIC.Models
{
    /// <summary>
    /// Holds static members apart from AddWorkspace, ModifyWorkSpace, SaveCheck, CheckNameRepeat
    /// and their tran_ helpers, which are instance methods and need an instance to call. No fields
    /// are declared, but FiltersHelper.CurrentUserIID is static state that the pivot and
    /// system-parameter methods set before use.
    /// </summary>
    public class WorkspaceManager : ManagerBase
    {
        /// <summary>
        /// Lists the workspaces the user may see, ordered by base name, each with creator name,
        /// personal pin-board data and a localized name. Language rows for all listed workspaces
        /// come from a single IN query, and InitChartLanguage picks each workspace's row from that
        /// table in memory. Only the personal-data read still costs one call per workspace.
        /// </summary>
        public static List<WorkSpace> GetWorkspaceList(string CurrentUserIID, string languageCode = "en-us")
        {
            List<WorkSpace> workspaceList = new List<WorkSpace>();
            //获取掌控用户类型
            string UDef = SetUserLevelFilter(CurrentUserIID, "a");

            // An empty user IID drops the level filter entirely, so every workspace is listed.
            if (string.IsNullOrEmpty(CurrentUserIID))
            {
                UDef = "";//如果是RC客户端用户接口
            }
            // UDef is either empty or starts with " And", so it slots after "where 1=1" without
            // changing the rest of the statement.
            DataTable dt = FICDbAccess.GetDataTableBySQL(String.Format("select a.*,u.UserName from WorkSpace a left join Users u on u.IID = a.Creater where 1=1 {0} order by WSPName", UDef));
            if (dt != null && dt.Rows.Count > 0)
            {
                // The IIDs are joined with "','" and the format string supplies the outer quotes,
                // giving an IN list such as 'a','b','c'.
                var wspIIDs = dt.AsEnumerable().Select(row => row["IID"].ToString()).ToArray();
                DataTable dtWspLanguage = FICDbAccess.GetDataTableBySQL(string.Format("select WorkSpaceName,WorkSpaceDescription,WorkSpaceIID,LanguageCode from WorkspaceLanguage where WorkSpaceIID in('{0}')", string.Join("','", wspIIDs)));
                foreach (DataRow dr in dt.Rows)
                {
                    WorkSpace ws = new WorkSpace
                    {
                        IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty),
                        Level = FIDbAccess.GetFieldInt(dr["IsPublic"], 0),
                        WSPName = FIDbAccess.GetFieldString(dr["WSPName"], string.Empty),
                        WSPDescription = FIDbAccess.GetFieldString(dr["WSPDescription"], string.Empty),
                        Creater = FIDbAccess.GetFieldString(dr["Creater"], string.Empty),
                        SecretType = FIDbAccess.GetFieldInt(dr["SecretType"], 0),
                        CreateTime = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue)
                    };
                    // Compared case-insensitively, so the same GUID text in upper and lower case
                    // still counts as the creator.
                    ws.IsMyCreate = ws.Creater.Equals(CurrentUserIID, StringComparison.OrdinalIgnoreCase);
                    ws.CreaterName = FIDbAccess.GetFieldString(dr["UserName"], string.Empty);
                    // When no personal data is stored, an empty WorkSpacePinBoards is set, so
                    // PersonalData is never null on workspaces returned here.
                    object personalData = UserManager.GetPersonalData(CurrentUserIID, UserObject.WorkSpacePinBoards, ws.IID);
                    if (personalData != null)
                    {
                        ws.PersonalData = (WorkSpacePinBoards)personalData;
                    }
                    else
                    {
                        ws.PersonalData = new WorkSpacePinBoards();
                    }
                    // Overwrites WSPName and WSPDescription only when a matching language row
                    // exists; otherwise the base columns read above stay.
                    InitChartLanguage(ws, languageCode, dtWspLanguage);
                    workspaceList.Add(ws);
                }
            }
            return workspaceList;
        }
        /// <summary>
        /// Finds this workspace's row in the preloaded language table through
        /// DefaultView.RowFilter: first the requested language, then defaultLanguageCode; with
        /// neither, the base name stays. The filter is state on the table's default view and every
        /// call replaces it, so calls for different workspaces must not run on one table at the
        /// same time. A null table leaves the workspace unchanged. Example: rows exist for fr-fr
        /// and the default language, languageCode is de-de, so the default-language name is used.
        /// </summary>
        private static void InitChartLanguage(WorkSpace workspace, string languageCode, DataTable workspaceLanguageDT)
        {
            if(workspaceLanguageDT != null)
            {
                workspaceLanguageDT.DefaultView.RowFilter = string.Format("WorkSpaceIID='{0}' and LanguageCode='{1}'", workspace.IID, languageCode);
                if(workspaceLanguageDT.DefaultView.Count > 0)
                {
                    workspace.WSPName = FIDbAccess.GetFieldString(workspaceLanguageDT.DefaultView[0]["WorkSpaceName"], string.Empty);
                    workspace.WSPDescription = FIDbAccess.GetFieldString(workspaceLanguageDT.DefaultView[0]["WorkSpaceDescription"], string.Empty);
                }
                else
                {
                    workspaceLanguageDT.DefaultView.RowFilter = string.Format("WorkSpaceIID='{0}' and LanguageCode='{1}'", workspace.IID, defaultLanguageCode);
                    if (workspaceLanguageDT.DefaultView.Count > 0)
                    {
                        workspace.WSPName = FIDbAccess.GetFieldString(workspaceLanguageDT.DefaultView[0]["WorkSpaceName"], string.Empty);
                        workspace.WSPDescription = FIDbAccess.GetFieldString(workspaceLanguageDT.DefaultView[0]["WorkSpaceDescription"], string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the user's default workspace, which is the WorkSpace row whose IID is stored in
        /// UserDefaultInfo with UserDefaultType 0, or null when there is none. Unlike the list
        /// method, it also fills IsFavorite and localizes through a per-workspace query. If several
        /// rows match, only the first is used.
        /// </summary>
        internal static WorkSpace GetWorkspaceInfo(string CurrentUserIID, string languageCode = "en-us")
        {
            WorkSpace ws = null;
            // CurrentUserIID is passed as the argument for {0} instead of being pasted into the
            // text.
            DataTable dt = FICDbAccess.GetDataTableBySQL(@"select * from WorkSpace where IID in(
	            select ObjectValue from UserDefaultInfo where UserID={0} and UserDefaultType=0
	            )", CurrentUserIID);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                ws = new WorkSpace
                {
                    IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty),
                    Level = FIDbAccess.GetFieldInt(dr["IsPublic"], 0),
                    WSPName = FIDbAccess.GetFieldString(dr["WSPName"], string.Empty),
                    WSPDescription = FIDbAccess.GetFieldString(dr["WSPDescription"], string.Empty),
                    Creater = FIDbAccess.GetFieldString(dr["Creater"], string.Empty),
                    SecretType = FIDbAccess.GetFieldInt(dr["SecretType"], 0)
                };
                // SQL Server returns count as an int, which the cast unboxes; any count above zero
                // marks the workspace as a favorite.
                ws.IsFavorite = (int)FICDbAccess.GetRC1BySQL("select count(1) from MYFAVWORKSPACES where UserIID={0} and WORKSPACEIID={1}", new object[] { CurrentUserIID, ws.IID }) > 0;
                ws.IsMyCreate = ws.Creater.Equals(CurrentUserIID, StringComparison.OrdinalIgnoreCase);

                object personalData = UserManager.GetPersonalData(CurrentUserIID, UserObject.WorkSpacePinBoards, ws.IID);
                if (personalData != null)
                {
                    ws.PersonalData = (WorkSpacePinBoards)personalData;
                }
                else
                {
                    ws.PersonalData = new WorkSpacePinBoards();
                }
                InitChartLanguage(ws, languageCode);
            }
            return ws;
        }

        /// <summary>
        /// Loads the name and description with a UNION ALL of the requested-language row and the
        /// default-language row, and reads row 0. The code relies on the first branch's row coming
        /// first, so the requested language wins when present. With no rows the base name stays.
        /// When languageCode equals defaultLanguageCode, both branches return the same row, and
        /// only row 0 is read.
        /// </summary>
        private static void InitChartLanguage(WorkSpace workspace, string languageCode)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL(@"
select WorkSpaceName,WorkSpaceDescription from WorkspaceLanguage where WorkSpaceIID={0} and LanguageCode={1} 
union all
select WorkSpaceName,WorkSpaceDescription from WorkspaceLanguage where WorkSpaceIID={0} and LanguageCode={2}",
new object[] { workspace.IID, languageCode, defaultLanguageCode });
            if (dt != null && dt.Rows.Count > 0)
            {
                workspace.WSPName = FIDbAccess.GetFieldString(dt.Rows[0]["WorkSpaceName"], string.Empty);
                workspace.WSPDescription = FIDbAccess.GetFieldString(dt.Rows[0]["WorkSpaceDescription"], string.Empty);
            }
        }


        /// <summary>
        /// Builds a filtered, localized workspace list. The level filter, category filter and name
        /// search go into SQL. The creator filter is applied afterwards in memory, against the
        /// resolved creator name. Each match also gets its create time shifted into the caller's
        /// time zone, plus a favorite flag and IsMyCreate. When userType is not -1,
        /// SetUserLevelFilter uses a synthetic user of that type instead of looking the caller up.
        /// </summary>
        public static WorkSpaceInfo[] GetWorkspaceByFilter(string CurrentUserIID, string GroupIID, long level, string creator, string workspaceName, string languageCode, int userType = -1)
        {
            List<WorkSpaceInfo> result = new List<WorkSpaceInfo>();
            List<object> pars = new List<object>();

            string sqlfilter = SetUserLevelFilter(CurrentUserIID, "a", userType);

            // A level of -1 means no level filter. Placeholders are numbered by pars.Count at the
            // moment of appending, so each {n} lines up with the value added right after it; the
            // doubled braces produce literal braces around the number. Example: level 0 plus a
            // GroupIID gives " and a.IsPublic={0} and a.CategoryID={1}" with pars [0, GroupIID].
            if (level > -1)
            {
                // Level 3 switches to a greater-than test, so the value 3 selects rows with
                // IsPublic above 3 rather than equal to it.
                if(level == 3)
                {
                    //系统中心所有公有的
                    sqlfilter += string.Format(" and a.IsPublic>{{{0}}}", pars.Count);
                    pars.Add(level);
                }
                else
                {
                    sqlfilter += string.Format(" and a.IsPublic={{{0}}}", pars.Count);
                    pars.Add(level);
                }
                
            }
            if (!String.IsNullOrEmpty(GroupIID))
            {
                sqlfilter += string.Format(" and a.CategoryID={{{0}}}", pars.Count);
                pars.Add(GroupIID);
            }
            // The inner query resolves WSPName and WSPDescription in three steps: requested
            // language, then defaultLanguageCode, then the base column. Wrapping it as s lets the
            // name search below match the resolved name. The {n} markers already inside sqlfilter
            // pass through untouched, because string.Format does not parse its argument values.
            string sqlstr = string.Format(@"
                        select s.* from(
                        select a.[IID]
                        ,isnull(isnull(wl.[WorkSpaceName],wll.[WorkSpaceName]),a.[WSPName]) as WSPName
                        ,a.[CreateTime]
                        ,c.CategoryName
                        ,a.IsPublic
                        ,a.Creater   
                        ,a.SecretType              
                        ,isnull(isnull(wl.[WorkSpaceDescription],wll.[WorkSpaceDescription]),a.[WSPDescription]) as WSPDescription
                        ,u.UserName
                        from WorkSpace a 
                        left join Category c on a.CategoryID=c.IID
                        left join WorkSpaceLanguage wl on a.IID = wl.WorkSpaceIID and wl.LanguageCode = '{0}'
                        left join WorkSpaceLanguage wll on a.IID = wll.WorkSpaceIID and wll.LanguageCode = '{1}'
                        left join Users u on u.IID = a.Creater
                        where 1=1 {2} ) s where 1=1 ", EscapeSqlText(languageCode), defaultLanguageCode, sqlfilter);
            // Appended after the wrapper, so it filters on the localized WSPName. The % signs on
            // both sides make it a substring match: "Sales" becomes "%Sales%".
            if (!String.IsNullOrEmpty(workspaceName))
            {
                sqlstr += string.Format(" and s.WSPName like {{{0}}}", pars.Count);
                pars.Add("%" + workspaceName + "%");
            }
            sqlstr += " order by s.WSPName";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sqlstr, pars.ToArray());

            //All User获取Board的创建者名称
            if (dt != null && dt.Rows.Count > 0)
            {
                // Fetched once before the loop and consulted only for rows whose creator had no
                // match in the Users join.
                var users = FICHostEnvironment.GetSimpleUsers(true);
                foreach (DataRow dr in dt.Rows)
                {
                    var Creater = FIDbAccess.GetFieldString(dr["Creater"], string.Empty);
                    var CreaterName = FIDbAccess.GetFieldString(dr["UserName"], null);
                    // A null name means no Users row matched Creater. The host user list is tried
                    // next, and if that also fails the name becomes an empty string.
                    if (CreaterName == null)
                    {
                        //如果创建者是用户名，查看用户是否被删除
                        var creator_user = users.FirstOrDefault(u => string.Compare(u.IID, Creater, true) == 0);
                        if(creator_user != null)
                        {
                            CreaterName = creator_user.DisplayName;
                        }
                        else
                        {
                            CreaterName = string.Empty;
                        }
                    }
                    // A case-sensitive substring test on the display name, run after the query.
                    // Rows with an empty CreaterName drop out whenever creator is set.
                    if (String.IsNullOrEmpty(creator) || CreaterName.Contains(creator))
                    {
                        WorkSpaceInfo info = new WorkSpaceInfo
                        {
                            IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty),
                            WSPName = FIDbAccess.GetFieldString(dr["WSPName"], string.Empty),
                            UserName = CreaterName,
                            CategoryName = FIDbAccess.GetFieldString(dr["CategoryName"], string.Empty),
                            CreateTime = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue).ToString("M/d/yyyy h:mm:ss tt"),
                            CreateTimeValue = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue),
                            Level = FIDbAccess.GetFieldString(dr["IsPublic"], string.Empty),
                            Creater = Creater,
                            SecretType = FIDbAccess.GetFieldInt(dr["SecretType"], 0),
                            WSPDescription = FIDbAccess.GetFieldString(dr["WSPDescription"], string.Empty)
                        };
                        
                        // Looked up for every matching row. Without a host user, the stored time
                        // is kept and only formatted.
                        var user = FICHostEnvironment.GetUserByIID(CurrentUserIID);
                        if (user != null)
                        {
                            // Converts the stored time into the user's time zone and replaces both
                            // the text and the DateTime, so the two agree.
                            DateTime time = FICUtility.GetUserDisplayDateTime(FICUtility.GetUserTimeZone(user.UserTimeZone), info.CreateTimeValue, false);
                            info.CreateTime = time.ToString("M/d/yyyy h:mm:ss tt");
                            info.CreateTimeValue = time;
                        }
                        else
                        {
                            info.CreateTime = info.CreateTimeValue.ToString("M/d/yyyy h:mm:ss tt");
                        }
                        // One count query per row decides IsFavorite.
                        info.IsFavorite = (int)FICDbAccess.GetRC1BySQL("select count(1) from MYFAVWORKSPACES where UserIID={0} and WORKSPACEIID={1}", CurrentUserIID, info.IID) > 0;
                        info.IsMyCreate = info.Creater.Equals(CurrentUserIID, StringComparison.OrdinalIgnoreCase);
                        result.Add(info);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the same list as GetWorkspaceByFilter, but for level 0 it keeps only workspaces
        /// the caller created. For admins, whose level filter lets other users' private workspaces
        /// through, this leaves only their own. Other levels pass through unchanged.
        /// </summary>
        public static WorkSpaceInfo[] GetWorkspaceSaveAsList(string CurrentUserIID, string GroupIID, long level, string creator, string workspaceName, string languageCode)
        {
            List<WorkSpaceInfo> result = new List<WorkSpaceInfo>();
            foreach (var workspaceInfo in GetWorkspaceByFilter(CurrentUserIID, GroupIID, level, creator, workspaceName, languageCode))
            {
                if (level == 0)
                {
                    if (workspaceInfo.IsMyCreate)
                    {
                        result.Add(workspaceInfo);
                    }
                }
                else
                {
                    result.Add(workspaceInfo);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 通过IID获取Workspace名称的方法
        /// </summary>
        /// <param name="wspIID"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public static string GetWorkspaceNameByIID(string wspIID, string languageCode)
        {
            // Falls back from the requested language to defaultLanguageCode and then to the base
            // WSPName. An unknown IID returns no value, and the ?? below turns that into an empty
            // string.
            string sqlstr = @"select  isnull(isnull(wl.[WorkSpaceName],wll.[WorkSpaceName]),a.[WSPName]) as WSPName
                           from WorkSpace a
                           left join WorkSpaceLanguage wl on a.IID = wl.WorkSpaceIID and wl.LanguageCode = {0}
                           left join WorkSpaceLanguage wll on a.IID = wll.WorkSpaceIID and wll.LanguageCode = {1}
                           where a.[IID]={2}";
            string Name = FICDbAccess.GetRC1BySQL(sqlstr, languageCode, defaultLanguageCode, wspIID) as string;

            return Name ?? "";
        }

        /// <summary>
        /// 通过IID获取workspace对象的方法
        /// </summary>
        /// <param name="wspIID"></param>
        /// <returns></returns>
        public static WorkSpaceInfo GetWorkspaceByIID(string wspIID, string CurrentUserIID, string languageCode)
        {
            {
                // Loads one workspace for editing: localized name and description, category name,
                // creator display name, IsMyCreate and every language row. The create time is
                // formatted without time-zone conversion. A missing workspace throws, which stops
                // SaveWorkspaceInfo and tran_DeleteWorkspace before they write anything.
                List<WorkSpaceInfo> result = new List<WorkSpaceInfo>();
                // languageCode and wspIID are pasted into quoted literals, which is why both go
                // through EscapeSqlText.
                string sqlstr = string.Format(@"
                        select s.* from(
                        select a.[IID]
                        ,isnull(isnull(wl.[WorkSpaceName],wll.[WorkSpaceName]),a.[WSPName]) as WSPName
                        ,a.[CreateTime]
                        ,c.CategoryName
                        ,a.IsPublic
                        ,a.Creater   
                        ,a.SecretType              
                        ,isnull(isnull(wl.[WorkSpaceDescription],wll.[WorkSpaceDescription]),a.[WSPDescription]) as WSPDescription
                        from WorkSpace a 
                        left join Category c on a.CategoryID=c.IID
                        left join WorkSpaceLanguage wl on a.IID = wl.WorkSpaceIID and wl.LanguageCode = '{0}'
                        left join WorkSpaceLanguage wll on a.IID = wll.WorkSpaceIID and wll.LanguageCode = '{1}'
                        where a.[IID]='{2}'  ) s where 1=1 ", EscapeSqlText(languageCode), defaultLanguageCode, EscapeSqlText(wspIID));
                DataTable dt = FICDbAccess.GetDataTableBySQL(sqlstr);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        WorkSpaceInfo info = new WorkSpaceInfo
                        {
                            IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty),
                            WSPName = FIDbAccess.GetFieldString(dr["WSPName"], string.Empty),
                            CategoryName = FIDbAccess.GetFieldString(dr["CategoryName"], string.Empty),
                            CreateTime = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue).ToString("MM/dd/yyyy HH:mm"),
                            CreateTimeValue = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue),
                            Level = FIDbAccess.GetFieldString(dr["IsPublic"], string.Empty),
                            Creater = FIDbAccess.GetFieldString(dr["Creater"], string.Empty),
                            SecretType = FIDbAccess.GetFieldInt(dr["SecretType"], 0),
                            WSPDescription = FIDbAccess.GetFieldString(dr["WSPDescription"], string.Empty)
                        };
                        // UserName stays unset when the creator is not found among host users.
                        var user = UserManager.GetHostUserByIID(info.Creater);
                        if (user != null)
                        {
                            info.UserName = user.DisplayName;
                        }

                        info.IsMyCreate = info.Creater.Equals(CurrentUserIID, StringComparison.OrdinalIgnoreCase);
                        info.Languages = FICDbAccess.GetObjectsBySQL<WorkSpaceLanguage>(@"select * from WorkSpaceLanguage where WorkSpaceIID={0} order by WorkSpaceName", info.IID).ToList();
                        result.Add(info);
                    }
                }
                if (result == null || result.Count <= 0)
                {
                    throw new Exception("There is no workspace with IID: " + wspIID);
                }
                return result[0];
            }
        }

        #region 复制的代码
        /// <summary>
        /// 根据当前用户类型生成过滤条件，公共用户只能选择公有的
        /// </summary>
        /// <param name="CurrentUserIID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        internal static string SetUserLevelFilter(string CurrentUserIID, string tableName, int userType = -1)
        {
            // Returns an SQL fragment, empty or starting with " And", to append after "where 1=1",
            // restricting rows of the given alias to what the user may see. An unknown user gets "
            // And 1=2 ", so nothing matches. An admin or super admin gets an empty string, so
            // everything matches. A public-type user sees only non-private rows. Any other user
            // sees non-private rows plus their own private ones: alias a and user X give " And
            // (a.IsPublic<>0 or (a.IsPublic=0 And a.Creater='X'))".
            string UDef = string.Empty;

            Contracts.DataObjects.BaseObject.UserItem userItem;
            // A userType other than -1 skips the database and builds a user of that type with an
            // empty-GUID IID. Unless that type counts as admin, it lands in the last branch and
            // sees only non-private rows.
            if(userType == -1) {
                userItem = UserManager.GetUser(CurrentUserIID);
            } else {
                userItem = new Contracts.DataObjects.BaseObject.UserItem { UserType = (Contracts.DataObjects.Enumeration.FICUserTypes)userType, IID = Guid.Empty.ToString() };
            }

            if (userItem == null)
            {
                UDef += " And 1=2 "; //防止SQL报错，可以直接写成" 1=2 "
            }
            else if (!userItem.UserIsAdminOrSuperAdmin)
            {
                if (userItem.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.UserPublic)
                {
                    UDef += string.Format(" And {0}.IsPublic<>0", tableName);
                }
                else if (!Guid.Empty.ToString().Equals(userItem.IID))
                {
                    // CurrentUserIID is quote-escaped because it sits in a literal; tableName is
                    // pasted as is and must be a plain alias.
                    UDef += string.Format(" And ({0}.IsPublic<>0 or ({0}.IsPublic=0 And {0}.Creater='{1}'))", tableName, EscapeSqlText(CurrentUserIID));
                }
                else
                {
                    UDef += string.Format(" And {0}.IsPublic<>0", tableName);
                }
            }
            return UDef;
        }

        /// <summary>
        /// Reads the IsChecked flag from the user's personal data for the workspace; returns false
        /// when none is stored.
        /// </summary>
        public static bool GetWorkspacePersonalCheck(string wspIID, string CurrentUserIID)
        {
            bool isChecked = false;
            object personalData = UserManager.GetPersonalData(CurrentUserIID, UserObject.WorkSpace, wspIID);
            if (personalData != null)
            {
                isChecked = ((WorkspacePersonalData)personalData).IsChecked;
            }
            return isChecked;
        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside '...' in SQL text; for example,
        /// a'b becomes a''b. Null passes through as null, which string.Format renders as an empty
        /// string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns every skin from StyleCatalog with its localized name, description and seven
        /// colors, or nothing when FICHostEnvironment.FICInstalled is false. The three style tables
        /// are read once and searched in memory by GetLocalColor. Colors the host defines for the
        /// user in its style XML take precedence over the stored ones.
        /// </summary>
        public static StyleInfo[] GetAllSKin(string currentuseriid, string languagecode)
        {
            List<StyleInfo> result = new List<StyleInfo>();
            if (FICHostEnvironment.FICInstalled)
            {
                //获取皮肤样式集合
                DataTable StyleMain = FICDbAccess.GetDataTableBySQL("select * from StyleCatalog order by StyleName");
                DataTable StyleObject = FICDbAccess.GetDataTableBySQL("select * from StyleObject");
                DataTable StyleValue = FICDbAccess.GetDataTableBySQL("select * from StyleValue");
                if (StyleMain != null && StyleMain.Rows.Count > 0)
                {
                    
                    foreach (DataRow dr in StyleMain.Rows)
                    {
                        string stylecatalogiid = FIDbAccess.GetFieldString(dr["IID"], string.Empty);
                        // The host XML depends only on the user, so its overrides apply to every
                        // skin alike.
                        XmlElement hostelement = GetHostXmlRoot(currentuseriid);
                        
                        StyleInfo info = new StyleInfo
                        {
                            ID = stylecatalogiid,
                            Name = GetStyleName(dr["LanguageMap"], dr["StyleName"], languagecode),
                            Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty),
                            WorkspaceTitleBackgroundColor = GetColor("Workspace", "Title", "Background", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            WorkspaceTitleForegroundColor = GetColor("Workspace", "Title", "Foreground", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            ChartTitleBackgroundColor = GetColor("Chart", "Title", "Background", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            ChartTitleForegroundColor = GetColor("Workspace", "Title", "Foreground", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            ChartBorderColor = GetColor("Chart", "", "Board", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            BoardBackgroundColor = GetColor("Board", "Title", "Background", stylecatalogiid, StyleObject, StyleValue, hostelement),
                            BoardForegroundColor = GetColor("Board", "Title", "Foreground", stylecatalogiid, StyleObject, StyleValue, hostelement)
                        };
                        result.Add(info);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Parses the host's style definitions for the user and returns the document element, or
        /// null when the host returns an empty string or null. Malformed XML makes LoadXml throw,
        /// and the exception leaves GetAllSKin.
        /// </summary>
        private static XmlElement GetHostXmlRoot(string currentuseriid)
        {
            string defines = FICHostEnvironment.GetStyleDefines(currentuseriid);
            if (!string.IsNullOrEmpty(defines))
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(defines);
                return xml.DocumentElement;
            }
            return null;
        }
        /// <summary>
        /// Builds the absolute path /root/object/sub/key, or /root/object/key when subObjectName is
        /// empty, and returns that node's text or an empty string. An absolute path is evaluated
        /// from the document, so the host XML's top element must be named root. Example: Chart,
        /// empty, Board gives /root/Chart/Board.
        /// </summary>
        private static string GetHostColor(string objectName, string subObjectName, string key, XmlElement root)
        {
            StringBuilder sbPath = new StringBuilder();
            sbPath.Append("/root/");
            sbPath.Append(objectName + "/");
            sbPath.Append(string.IsNullOrEmpty(subObjectName) ? key : subObjectName + "/" + key);
            XmlNode node = root.SelectSingleNode(sbPath.ToString());
            if(node != null)
            {
                return node.InnerText;
            }
            return "";
        }

        /// <summary>
        /// Picks the style name from the LanguageMap JSON. An entry for languagecode returns at
        /// once; an en-us entry replaces the StyleName column as the fallback; with neither, or an
        /// empty map, StyleName is returned. Codes compare without case. Example: a map with fr-fr
        /// "A" and en-us "B" gives "B" for de-de and "A" for fr-fr.
        /// </summary>
        private static string GetStyleName(object LanguageMap, object StyleName, string languagecode)
        {
            string defaultvalue = FIDbAccess.GetFieldString(StyleName, string.Empty);
            var values = ConvertToListStyleLanguageByString(FIDbAccess.GetFieldString(LanguageMap, string.Empty));
            if(values != null && values.Count > 0)
            {
                foreach (var s in values)
                {
                    if(languagecode.Equals(s.LanguageCode,StringComparison.OrdinalIgnoreCase))
                    {
                        return s.Name;
                    }
                    else if("en-us".Equals(s.LanguageCode,StringComparison.OrdinalIgnoreCase))
                    {
                        defaultvalue = s.Name;
                    }
                }
            }
            return defaultvalue;
        }

        /// <summary>
        /// Returns null for an empty string, so GetStyleName skips the map. Anything else is read
        /// as a JSON array of StyleLanguage, and invalid JSON makes Json.NET throw.
        /// </summary>
        private static List<StyleLanguage> ConvertToListStyleLanguageByString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<List<StyleLanguage>>(str);
        }

        /// <summary>
        /// Lists skins with only ID and localized name, without the install check or color lookups
        /// of GetAllSKin.
        /// </summary>
        public static StyleInfo[] GetAllSKinName(string languagecode)
        {
            DataTable StyleMain = FICDbAccess.GetDataTableBySQL("select * from StyleCatalog order by StyleName");
            List<StyleInfo> result = new List<StyleInfo>();
            if (StyleMain != null && StyleMain.Rows.Count > 0)
            {
                foreach (DataRow dr in StyleMain.Rows)
                {
                    string stylecatalogiid = FIDbAccess.GetFieldString(dr["IID"], string.Empty);
                    StyleInfo info = new StyleInfo
                    {
                        ID = stylecatalogiid,
                        Name = GetStyleName(dr["LanguageMap"], dr["StyleName"], languagecode)
                    };
                    result.Add(info);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 获取workbench默认的title backgroud 颜色
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultWorkSpaceTitleColor()
        {
            // A single T-SQL batch. @CIID takes the catalog IID from the DefaultSkin system
            // parameter, and @OIID takes the child object under the first Workspace object in that
            // catalog. The batch then selects that child's Background value. A null result becomes
            // an empty string below.
            var color = @"declare @CIID varchar(50)
                                  declare @OIID varchar(50)
                                  set @CIID= (SELECT ParamValue FROM SystemParams WHERE ParamCode='DefaultSkin')
                                  set @OIID = (SELECT IID FROM StyleObject WHERE FIID= (SELECT top 1 IID FROM StyleObject WHERE CatalogIID=@CIID AND ObjectName='Workspace'))
                                  
                                  SELECT SValue FROM StyleValue WHERE ObjectIID=@OIID AND CatalogIID=@CIID AND SKey='Background'";
            return (String)(FICDbAccess.GetRC1BySQL(color) ?? "");
        }

        /// <summary>
        /// Resolves one skin color. When host XML exists and defines the path, that value is
        /// parsed; otherwise the stored skin tables decide. The result is null when neither source
        /// has the color.
        /// </summary>
        private static FICColor GetColor(string objectName, string subObjectName, string key, string categoryIID,
            DataTable dt_object, DataTable dt_value, XmlElement root)
        {
            //先看Host有没有这个项
            if(root != null)
            {
                string hostValue = WorkspaceManager.GetHostColor(objectName, subObjectName, key, root);
                if (string.IsNullOrEmpty(hostValue))
                {
                    return WorkspaceManager.GetLocalColor(objectName, subObjectName, key, categoryIID, dt_object, dt_value);
                }
                else
                {
                    // FromHtml accepts forms such as #RRGGBB and named colors. An unparseable host
                    // value throws rather than falling back to the stored color.
                    Color c = ColorTranslator.FromHtml(hostValue);
                    return new FICColor {
                        Alpha = c.A,
                        Red = c.R,
                        Green = c.G,
                        Blue = c.B
                    };
                }
            }
            return WorkspaceManager.GetLocalColor(objectName, subObjectName, key, categoryIID, dt_object, dt_value);
        }

        /// <summary>
        /// Walks the style tables in memory. It finds the object row for the catalog and
        /// ObjectName; then, when SubObjectName is set, the child row whose FIID is that object's
        /// IID; then the StyleValue row for the catalog, that row's IID and Key. Only the first
        /// match at each step is used, and a miss at any step returns null. Example:
        /// Workspace/Title/Background finds the Workspace object, its Title child, then that
        /// child's Background value.
        /// </summary>
        private static FICColor GetLocalColor(string ObjectName,string SubObjectName,string Key,string categoryIID,DataTable dt_object, DataTable dt_value)
        {
            DataRow[] objectDR = dt_object.Select(string.Format("CatalogIID = '{0}' and ObjectName='{1}'", categoryIID, ObjectName));
            if (objectDR.Length > 0)
            {
                DataRow[] subObjectDR = null;
                if (string.IsNullOrEmpty(SubObjectName))
                {
                    // Without a sub-object, the value hangs directly on the object row, as it does
                    // for the chart border.
                    subObjectDR = objectDR;
                }
                else
                {
                    subObjectDR = dt_object.Select(string.Format("CatalogIID = '{0}' and ObjectName='{1}' and FIID='{2}' ", categoryIID, SubObjectName, objectDR[0]["IID"].ToString()));
                }
                if (subObjectDR.Length > 0)
                {
                    DataRow[] valueDR = dt_value.Select(string.Format("CatalogIID = '{0}' and ObjectIID='{1}' and SKey='{2}' ", categoryIID, subObjectDR[0]["IID"].ToString(), Key));
                    if (valueDR.Length > 0)
                    {
                        Color c = ColorTranslator.FromHtml(valueDR[0]["SValue"].ToString());
                        return new FICColor
                        {
                            Alpha = c.A,
                            Red = c.R,
                            Green = c.G,
                            Blue = c.B
                        };
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Loads a workspace for display or editing: header row, access check, personal data,
        /// language rows, board links with their boards and personal data, the selected board, and
        /// workspace pivots. saveAs is passed on to the access check.
        /// </summary>
        public static WorkspaceStructure GetWorkspace(string userIID, string id, bool saveAs = false)
        {
            // The empty GUID is rejected as if no id had been given.
            if (Guid.Empty.ToString() == id)
            {
                throw new ArgumentNullException("id");
            }
            ImportedObjectValidate.DOValidate(id, BusinessObjectType.Workspace);
            WorkspaceStructure ws = FICDbAccess.GetObjectsBySQL<WorkspaceStructure>("select * from WorkSpace where IID={0}", id.ToString()).FirstOrDefault();
            // No matching row means the workspace does not exist, and an FIError exception is
            // raised.
            if (ws == null)
            {
                throw FIError.Exception(1694655018);
            }
            // Set before the access check runs, in the same way name properties are set before
            // FIError.Exception calls elsewhere in this class.
            FIError.Properties[FICProperty.WSPName] = ws.WSPName;
            UserManager.CheckHaveAccessControl(userIID, ws.Level, ws.Creater, saveAs);
            // With no stored personal data, PersonalData keeps whatever value WorkspaceStructure
            // gives it.
            object personalData = UserManager.GetPersonalData(userIID, UserObject.WorkSpace, id.ToString());
            if (personalData != null)
            {
                ws.PersonalData = (WorkspacePersonalData)personalData;
            }
            ws.Languages = FICDbAccess.GetObjectsBySQL<WorkSpaceLanguage>("select * from WorkSpaceLanguage where WorkSpaceIID={0} order by WorkSpaceName", ws.IID).ToList();
            // Shared links have a null UserIID and personal links carry this user's IID, so the
            // list mixes both, ordered by BoardIndex.
            ws.Boards = FICDbAccess.GetObjectsBySQL<WSPBoard>("select * from WSPBoard where WSPID={0} and (UserIID is null or UserIID={1}) order by BoardIndex", id, userIID).ToList();
            // The predicate loads each board as a side effect and returns true for links to
            // remove. A selected personal link always takes the selection; a selected shared link
            // takes it only while no selection is set yet. An exception before Board is assigned
            // is swallowed and leaves Board null, so that link is dropped instead of failing the
            // whole workspace.
            ws.Boards.RemoveAll(wb =>
            {
                try
                {
                    if (wb.Selected && (wb.Personal || ws.SelectBoardIID == Guid.Empty.ToString()))
                    {
                        ws.SelectBoardIID = wb.BoardIID;
                    }
                    wb.Board = BoardManager.GetBoard(userIID, wb.BoardIID, false);
                    if (wb.Board != null)
                    {
                        object boardPersonalData = UserManager.GetPersonalData(userIID, UserObject.WSPBoard, wb.IID);
                        if (boardPersonalData != null)
                        {
                            wb.PersonalData = (BoardContainerPonseralData)boardPersonalData;
                        }
                    }
                }
                catch
                {
                }
                return wb.Board == null;
            });
            // With no selected link, the first remaining board becomes the selection; with no
            // boards left, SelectBoardIID becomes null.
            if (ws.SelectBoardIID == Guid.Empty.ToString())
            {
                ws.SelectBoardIID = ws.Boards.Select(bs => bs.BoardIID).FirstOrDefault();
            }
            ws.WorkspacePivots = GetWorkspacePivots(userIID, ws.IID);
            return ws;
        }
        /// <summary>
        /// Saves each board's container positions for the user in one transaction. A null workspace
        /// or a null board list does nothing.
        /// </summary>
        public static void SaveWorksapceLayout(WorkspaceStructure workspace, string userIID)
        {
            try
            {
                if (workspace == null || workspace.Boards == null)
                {
                    return;
                }
                using (FIDbTransaction tran = BeginFICDbTransaction())
                {
                    foreach (WSPBoard wb in workspace.Boards)
                    {
                        BoardManager.SaveUserContainerPosition(tran, wb.Board, userIID);
                    }
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                uint errorCode = ObjectCommon.GetExceptionCode(e);
                // These four codes are passed on with their message kept, wrapped in a plain
                // Exception. Any other error goes through DataBaseExceptionAnalyse first and, if
                // that returns, surfaces as a generic FIException.
                if (errorCode == 1694654817 || errorCode == 1694654818 || errorCode == 1694654819 || errorCode==1694654839)
                {
                    throw new Exception(e.Message, e);
                }
                ObjectCommon.DataBaseExceptionAnalyse(errorCode, e);
                throw new FIException(1694654994, "", e);
            }
        }

        /// <summary>
        /// Loads the workspace's pivots in OrderIndex order. For each pivot it loads the caption
        /// rows in every language and the relations, both shared (null UserIID) and the given
        /// user's, at two queries per pivot.
        /// </summary>
        public static List<WorkspacePivotStructure> GetWorkspacePivots(string userIID, string wspIID)
        {
            List<WorkspacePivotStructure> wsps = FICDbAccess.GetObjectsBySQL<WorkspacePivotStructure>("select * from WorkspacePivot where WorkspaceIID={0} order by OrderIndex", wspIID).ToList();
            foreach (WorkspacePivotStructure wsp in wsps)
            {
                wsp.Languages = FICDbAccess.GetObjectsBySQL<WorkspacePivotLanguage>("select * from WorkspacePivotLanguage where WorkspacePivotIID={0} order by WorkspacePivotCaption", wsp.IID).ToList();
                wsp.WorkspacePivotRelations = FICDbAccess.GetObjectsBySQL<WorkspacePivotRelation>("select * from WorkspacePivotRelation where WorkspacePivotIID={0} and (UserIID is null or UserIID={1})", wsp.IID,
                    userIID).ToList();
            }
            return wsps;
        }

        /// <summary>
        /// Merges client board changes into the stored workspace and saves it; GetWorkspace runs
        /// the access check first. Links are matched by BoardIID without case. A match takes the
        /// new index and selection, plus the board name when one is sent. An unmatched IID loads
        /// that board and appends a link with an empty-GUID IID, which tran_SaveWorkspace replaces
        /// when it inserts the link. Links not mentioned keep their stored values, and a null array
        /// does nothing.
        /// </summary>
        public static void SaveWorkspaceBoards(string useriid, string wspIID, ESaveFlags flags, WSPBoard[] WspBoards)
        {
            if (WspBoards != null)
            {
                WorkspaceStructure ws = GetWorkspace(useriid, wspIID);
                foreach (WSPBoard item in WspBoards)
                {
                    WSPBoard board = ws.Boards.FirstOrDefault(m => m.BoardIID.Equals(item.BoardIID, StringComparison.OrdinalIgnoreCase));
                    if (board != null)
                    {
                        if (item.Board != null)
                        {
                            board.Board.BoardName = item.Board.BoardName;
                        }
                        // Both branches clear the chart list of every board they touch before the
                        // boards reach BoardManager.SaveBoard.
                        board.Board.ChartList = null;
                        board.BoardIndex = item.BoardIndex;
                        board.Selected = item.Selected;
                    }
                    else
                    {
                        var ws1 = BoardManager.GetBoard(item.BoardIID);
                        if (ws1 != null)
                        {
                            ws1.ChartList = null;
                            if (item.Board != null)
                            {
                                ws1.BoardName = item.Board.BoardName;
                            }

                            WSPBoard wb = new WSPBoard
                            {
                                IID = Guid.Empty.ToString(),
                                BoardIID = ws1.IID,
                                Board = ws1,
                                BoardIndex = item.BoardIndex,
                                Selected = item.Selected,
                                WSPIID = wspIID,
                                Personal = item.Personal
                            };
                            ws.Boards.Add(wb);
                        }
                    }
                }
                // Saved with defaultLanguageCode, so the name check and the language row written
                // by tran_SaveWorkspace use the default language.
                WorkspaceManager.SaveWorkspace(null, useriid, ws, flags, ManagerBase.defaultLanguageCode, true);
            }
        }

        /// <summary>
        /// Updates name, description, category and all language rows of a workspace in one
        /// transaction. GetWorkspaceByIID throws first for an unknown IID. Only a level "1"
        /// workspace or the caller's own may be edited. Names must be unique per language among
        /// other workspaces of the same level, and any failure rolls back everything.
        /// </summary>
        public static void SaveWorkspaceInfo(string wspIID, string wspName, string wspDesc, WorkSpaceLanguage[] languages, string CategoryIID, string languageCode, string userIID)
        {
            WorkSpaceInfo info = GetWorkspaceByIID(wspIID, userIID, languageCode);
            if (info.Level != "1" && !info.Creater.Equals(userIID, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid Operation");
            }
            using (FISqlTransaction trans = BeginFICDbTransaction())
            {
                string strsql;
                try
                {
                    // Checks the new name in the caller's language against other workspaces at the
                    // same level. A hit throws a localized message that ends with the culture's
                    // display name in parentheses.
                    strsql = @"select count(ws.IID) from WorkSpace ws 
                                                inner join WorkSpaceLanguage wsl on ws.IID = wsl.WorkSpaceIID 
                                                where ws.IID<>{0} and ws.IsPublic={1} and wsl.WorkSpaceName={2} and wsl.LanguageCode={3}";
                    if ((int)trans.GetRC1BySQL(strsql, wspIID, info.Level, wspName, languageCode) > 0)
                    {
                        StringBuilder sbEx = new StringBuilder();
                        sbEx.Append(ResManager.GetLanguage(languageCode, "VALRITRA_EXCEPTION_E0X65026112"));
                        sbEx.Append("(" + DataFormat.GetCulture(languageCode).DisplayName + ")");
                        throw new Exception(sbEx.ToString());
                    }

                    strsql = "update WorkSpace set WSPName={0},WSPDescription={1},CategoryID={2} where IID={3}";
                    trans.ExecSQL(strsql, wspName, wspDesc, CategoryIID, wspIID);
                    // All language rows are deleted and rebuilt from languages, so any language
                    // left out of the array is gone afterwards.
                    strsql = "delete from WorkSpaceLanguage where WorkSpaceIID={0}";
                    trans.ExecSQL(strsql, wspIID);
                    if (languages != null && languages.Length > 0)
                    {
                        foreach (WorkSpaceLanguage l in languages)
                        {
                            // The caller's own language was already checked above against wspName,
                            // so only the other languages are checked here, each against its own
                            // name.
                            if (!l.LanguageCode.Equals(languageCode))
                            {
                                strsql = @"select count(ws.IID) from WorkSpace ws 
                                                inner join WorkSpaceLanguage wsl on ws.IID = wsl.WorkSpaceIID 
                                                where ws.IID<>{0} and ws.IsPublic={1} and wsl.WorkSpaceName={2} and wsl.LanguageCode={3}";
                                if ((int)trans.GetRC1BySQL(strsql, wspIID, info.Level, l.WorkSpaceName, l.LanguageCode) > 0)
                                {
                                    StringBuilder sbEx = new StringBuilder();
                                    sbEx.Append(ResManager.GetLanguage(languageCode, "VALRITRA_EXCEPTION_E0X65026112"));
                                    sbEx.Append("(" + DataFormat.GetCulture(l.LanguageCode).DisplayName + ")");
                                    throw new Exception(sbEx.ToString());
                                }
                            }
                            strsql = "insert into WorkSpaceLanguage ([IID],[WorkSpaceIID],[LanguageCode],[WorkSpaceName],[WorkSpaceDescription]) values ({0},{1},{2},{3},{4})";
                            trans.ExecSQL(strsql, l.IID, wspIID, l.LanguageCode, l.WorkSpaceName, l.WorkSpaceDescription);
                        }
                    }
                    else
                    {
                        // With no language rows sent, a single row for languageCode is written
                        // from wspName and wspDesc, so the workspace keeps one language row.
                        strsql = "insert into WorkSpaceLanguage ([IID],[WorkSpaceIID],[LanguageCode],[WorkSpaceName],[WorkSpaceDescription]) values ({0},{1},{2},{3},{4})";
                        trans.ExecSQL(strsql, Guid.NewGuid().ToString(), wspIID, languageCode, wspName, wspDesc);
                    }
                    trans.Commit();
                }
                catch
                {
                    // Rolls back on any failure, including the duplicate-name exceptions thrown
                    // inside the try, then rethrows the exception unchanged.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// With tran null, opens a transaction, saves and commits. Otherwise it saves inside the
        /// caller's transaction and leaves committing to the caller. SaveWorkspaceBoards uses the
        /// first form and SaveWorkspaceAs the second.
        /// </summary>
        public static WorkspaceStructure SaveWorkspace(FIDbTransaction tran, string userIID, WorkspaceStructure ws, ESaveFlags flags, string languageCode, bool isSaveBoard, bool share = false)
        {
            WorkspaceStructure retws = null;
            if (tran == null)
            {
                using (tran = BeginFICDbTransaction())
                {
                    retws = tran_SaveWorkspace(tran, userIID, ws, flags, languageCode, isSaveBoard, share);
                    tran.Commit();
                }
            }
            else
            {
                retws = tran_SaveWorkspace(tran, userIID, ws, flags, languageCode, isSaveBoard, share);
            }
            return retws;
        }
        /// <summary>
        /// Writes a workspace inside one transaction in up to four parts: pivots, the header with
        /// its language rows, personal data, and board links with their boards. The Default flag
        /// writes the shared part and the Personal flag writes the caller's own part. The header is
        /// also written for a new or not-yet-stored workspace. Returns a summary copy with
        /// BoardList, or an empty structure when the header was not written and no stored row
        /// exists.
        /// </summary>
        private static WorkspaceStructure tran_SaveWorkspace(FIDbTransaction tran, string UserIID, WorkspaceStructure ws, ESaveFlags flags, string languageCode, bool isSaveBoard, bool share = false)
        {
            if (ws == null)
            {
                throw new ArgumentNullException("ws", "WorkspaceStructure is Null");
            }
            WorkspaceStructure retws = new WorkspaceStructure();
            // Pivots are replaced wholesale: the workspace's relations and pivot rows are deleted,
            // then each pivot is inserted again with OrderIndex 0, 1, 2… in list order. A null
            // list leaves stored pivots alone; an empty list deletes them all.
            if (ws.WorkspacePivots != null)
            {
                tran.ExecSQL("delete from WorkspacePivotRelation where WorkspacePivotIID in (select IID from  WorkspacePivot where WorkspaceIID ={0});delete from WorkspacePivot where WorkspaceIID={0}", ws.IID);
                int i = 0;
                foreach (WorkspacePivotStructure wp in ws.WorkspacePivots)
                {
                    // OldIID keeps the incoming IID so that the caption rows stored under it can
                    // be deleted even when a new IID is assigned below.
                    var OldIID = wp.IID;
                    if (wp.IID == Guid.Empty.ToString())
                    {
                        wp.IID = Guid.NewGuid().ToString();
                    }
                    wp.WorkspaceIID = ws.IID;
                    wp.OrderIndex = i++;
                    Save_WorkSpacePivot(tran, wp);
                    if (wp.Languages != null)
                    {
                        // Captions are replaced only for pivots that carry a Languages list, and
                        // every caption row gets a fresh IID on each save.
                        tran.ExecSQL("delete from WorkspacePivotLanguage where WorkspacePivotIID={0}", OldIID);
                        foreach (WorkspacePivotLanguage wpl in wp.Languages)
                        {
                            wpl.IID = Guid.NewGuid().ToString();
                            wpl.WorkspacePivotIID = wp.IID;
                            Save_WorkspacePivotLanguage(tran, wpl);
                        }
                    }
                    if (wp.WorkspacePivotRelations != null)
                    {
                        foreach (WorkspacePivotRelation wr in wp.WorkspacePivotRelations)
                        {
                            wr.IID = Guid.NewGuid().ToString();
                            wr.WorkspacePivotIID = wp.IID;
                            // Personal relations belong to the saving user and shared ones get a
                            // null UserIID, which GetWorkspacePivots matches with "UserIID is
                            // null". Every relation gets a new IID because all old rows were
                            // deleted above.
                            wr.UserIID = wr.Personal ? UserIID : null;
                            Save_WorkspacePivotRelation(tran, wr);
                        }
                    }

                }
            }
            DateTime now = OtherManager.Now;
            // At first, isWsp means the Default flag is set. Inside the block below it is
            // overwritten with the result of UserManager.CanSave, and from then on it means the
            // shared part may be written.
            bool isWsp = (flags & ESaveFlags.Default) == ESaveFlags.Default;
            // The header block runs for a shared save, for an empty-GUID IID, or when no WorkSpace
            // row with this IID exists yet. A personal-only save of a new workspace therefore
            // still reaches it.
            if (isWsp || ws.IID == Guid.Empty.ToString() || !CheckWorkspaceExistance(ws))
            {
                if (string.IsNullOrEmpty(ws.IID) || ws.IID == Guid.Empty.ToString())
                {
                    ws.IID = Guid.NewGuid().ToString();
                }
                // An empty-GUID creator marks a new workspace: the caller becomes creator and the
                // create time is set to now. An existing creator keeps its time unless that time
                // is DateTime.MinValue.
                if (ws.Creater == Guid.Empty.ToString())
                {
                    ws.Creater = UserIID;
                    ws.CreateTime = now;
                }
                else if (ws.CreateTime == DateTime.MinValue)
                {
                    ws.CreateTime = now;
                }
                isWsp = UserManager.CanSave(UserIID, ws.Level, ws.Creater);
                DateTime modifyTime = OtherManager.Now;
                // Without save permission, the whole header write is skipped without an error; the
                // check after the block decides what is returned.
                if (isWsp)
                {
                    ws.ModifyUser = UserManager.GetUser(UserIID).UserName;
                    ws.ModifyTime = modifyTime;
                    FIError.Properties[FICProperty.WSPName] = ws.WSPName;

                    if (string.IsNullOrEmpty(ws.WSPName))
                    {
                        throw FIError.Exception(1694654737);
                    }
                    // Checks for a duplicate name in the save language among other workspaces at
                    // the same level. For level 0, the creator is added, so private names clash
                    // only with the same user's other private workspaces. Example: two users may
                    // each keep a private "Sales", but two public "Sales" in one language are
                    // refused.
                    string strsql = @"select count(ws.IID) from WorkSpace ws 
                                                inner join WorkSpaceLanguage wsl on ws.IID = wsl.WorkSpaceIID 
                                                where ws.IID<>{0} and ws.IsPublic={1} and wsl.WorkSpaceName={2} and wsl.LanguageCode={3}";
                    List<object> pars = new List<object>() { ws.IID, ws.Level, ws.WSPName, languageCode };
                    if (ws.Level == 0)
                    {
                        strsql += " and ws.Creater={4}";
                        pars.Add(ws.Creater);
                    }
                    if ((int)tran.GetRC1BySQL(strsql, pars.ToArray()) > 0)
                    {
                        StringBuilder sbEx = new StringBuilder();
                        sbEx.Append(ResManager.GetLanguage(languageCode, "VALRITRA_EXCEPTION_E0X65026112"));
                        sbEx.Append("(" + DataFormat.GetCulture(languageCode).DisplayName + ")");
                        throw new Exception(sbEx.ToString());
                    }

                    // Links whose Board is null are removed first. A public workspace (level 1)
                    // may not hold a private board on a shared link, though a personal link to one
                    // is allowed. A share save skips both steps.
                    if(!share && ws.Boards != null)
                    {
                        ws.Boards.RemoveAll(wb => wb.Board == null);
                        //检查图表有没有私有的
                        if (ws.Level == 1)
                        {
                            foreach (WSPBoard wb in ws.Boards)
                            {
                                if (!wb.Personal && wb.Board.Level == 0)
                                {
                                    FIError.Properties[FICProperty.BoardName] = wb.Board.BoardName;
                                    throw FIError.Exception(1694654739);
                                }
                            }
                        }
                    }

                    if (ws.WSPDescription == null)
                    {
                        ws.WSPDescription = string.Empty;
                    }
                    // An existing workspace gets an upsert of its language row for languageCode
                    // and an update of name, level and modify fields in WorkSpace. Language rows
                    // for other languages stay as stored.
                    if (CheckWorkspaceExistance(ws))
                    {
                        var wspLanguage = FICDbAccess.GetObjectsBySQL<WorkSpaceLanguage>("select * from WorkSpaceLanguage where WorkSpaceIID={0} and LanguageCode={1}", ws.IID, languageCode).FirstOrDefault();
                        if (wspLanguage == null)
                        {
                            wspLanguage = new WorkSpaceLanguage()
                            {
                                WorkSpaceDescription = ws.WSPDescription,
                                WorkSpaceIID = ws.IID,
                                WorkSpaceName = ws.WSPName
                            }; wspLanguage.IID = Guid.NewGuid().ToString();
                            wspLanguage.LanguageCode = languageCode;
                            tran.ExecSQL("insert into WorkSpaceLanguage(IID,WorkSpaceIID,LanguageCode,WorkSpaceName,WorkSpaceDescription) values({0},{1},{2},{3},{4})", wspLanguage.IID,
                                wspLanguage.WorkSpaceIID,
                                wspLanguage.LanguageCode,
                                wspLanguage.WorkSpaceName,
                                wspLanguage.WorkSpaceDescription);
                        }
                        else
                        {
                            wspLanguage.WorkSpaceName = ws.WSPName;
                            tran.ExecSQL("update WorkSpaceLanguage set WorkSpaceDescription={1},WorkSpaceName={2} where IID={0}", wspLanguage.IID,
                                wspLanguage.WorkSpaceDescription,
                                wspLanguage.WorkSpaceName);
                        }

                        tran.ExecSQL("update WorkSpace set WSPName={1},IsPublic={2},ModifyTime={3},ModifyUser={4} where IID={0}", ws.IID,
                            ws.WSPName,
                            ws.Level,
                            ws.ModifyTime,
                            ws.ModifyUser);
                    }
                    else
                    {
                        // A new workspace writes every row from ws.Languages, checking each for
                        // duplicates in its own language. With no list, it writes one row for
                        // languageCode from the header. The WorkSpace row itself is inserted after
                        // its language rows.
                        if (ws.Languages != null && ws.Languages.Count > 0)
                        {
                            foreach (WorkSpaceLanguage l in ws.Languages)
                            {
                                strsql = @"select count(ws.IID) from WorkSpace ws 
                                                inner join WorkSpaceLanguage wsl on ws.IID = wsl.WorkSpaceIID 
                                                where ws.IID<>{0} and ws.IsPublic={1} and wsl.WorkSpaceName={2} and wsl.LanguageCode={3}";
                                pars = new List<object>() { ws.IID, ws.Level, l.WorkSpaceName, l.LanguageCode };
                                if (ws.Level == 0)
                                {
                                    strsql += " and ws.Creater={4}";
                                    pars.Add(ws.Creater);
                                }
                                if ((int)tran.GetRC1BySQL(strsql, pars.ToArray()) > 0)
                                {
                                    StringBuilder sbEx = new StringBuilder();
                                    sbEx.Append(ResManager.GetLanguage(languageCode, "VALRITRA_EXCEPTION_E0X65026112"));
                                    sbEx.Append("(" + DataFormat.GetCulture(l.LanguageCode).DisplayName + ")");
                                    throw new Exception(sbEx.ToString());
                                }

                                tran.ExecSQL("insert into WorkSpaceLanguage(IID,WorkSpaceIID,LanguageCode,WorkSpaceName,WorkSpaceDescription) values({0},{1},{2},{3},{4})", l.IID,
                                ws.IID,
                                l.LanguageCode,
                                l.WorkSpaceName,
                                l.WorkSpaceDescription);
                            }
                        }
                        else
                        {
                            WorkSpaceLanguage l = new WorkSpaceLanguage()
                            {
                                WorkSpaceDescription = ws.WSPDescription,
                                WorkSpaceIID = ws.IID,
                                WorkSpaceName = ws.WSPName
                            }; l.IID = Guid.NewGuid().ToString();
                            l.LanguageCode = languageCode;
                            tran.ExecSQL("insert into WorkSpaceLanguage(IID,WorkSpaceIID,LanguageCode,WorkSpaceName,WorkSpaceDescription) values({0},{1},{2},{3},{4})", l.IID,
                                ws.IID,
                                l.LanguageCode,
                                l.WorkSpaceName,
                                l.WorkSpaceDescription);
                        }
                        tran.ExecSQL("insert into WorkSpace(IID,CategoryID,WSPName,WSPDescription,IsPublic,Creater,CreateTime,ModifyTime,ModifyUser,SecretType,PublishType,IsShare) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})",
                            ws.IID,
                            ws.CategoryIID,
                            ws.WSPName,
                            ws.WSPDescription,
                            ws.Level,
                            ws.Creater,
                            ws.CreateTime,
                            ws.ModifyTime,
                            ws.ModifyUser,
                            ws.SecretType,
                            ws.PublishType,
                            ws.IsShare
                            );
                    }
                }
            }
            // Returns the empty structure when the header was not written and no stored row
            // exists, so the later steps run only for a workspace written here or already present.
            // With isWsp true, the existence query is not run.
            if (!isWsp && (ws.IID == Guid.Empty.ToString() || !CheckWorkspaceExistance(ws)))
            {
                return retws;
            }
            //资源正常写入
            retws.IID = ws.IID;
            retws.WSPName = ws.WSPName;
            retws.WSPDescription = ws.WSPDescription;
            retws.Level = ws.Level;
            retws.SecretType = ws.SecretType;
            retws.Creater = ws.Creater;
            retws.IsMyCreate = ws.Creater.Equals(UserIID, StringComparison.OrdinalIgnoreCase);
            // Workspace personal data is written on every save that gets this far, whatever the
            // flags. A null PersonalData stores an empty string.
            bool isSavePersonal = (flags & ESaveFlags.Personal) == ESaveFlags.Personal;
            UserManager.SetPersonalData(
                UserIID,
                UserObject.WorkSpace,
                ws.IID,
                ws.PersonalData != null ? ws.PersonalData.ToXml().ToString() : String.Empty,
                tran);

            //每次先清除该wsp对应的board关系数据，然后保存新的board
            string sqlDelBoard = "delete from WSPBoard where WSPID='" + EscapeSqlText(ws.IID.ToString()) + "'";
            //sql根据确定参数得到哪些选择器（公用、共享、单用）
            List<string> strSelectBoard = new List<string>();
            // The link delete is limited to what this save writes back. It covers shared links
            // (null UserIID) when the shared part may be written, and the caller's links when the
            // Personal flag is set. Example: a personal-only save by user X deletes only WSPBoard
            // rows with UserIID X. With neither scope, nothing is deleted.
            if (isWsp)
            {
                strSelectBoard.Add("UserIID is null");
            }
            if (isSavePersonal)
            {
                strSelectBoard.Add("UserIID='" + EscapeSqlText(UserIID) + "'");
            }
            if (strSelectBoard.Count > 0)
            {
                sqlDelBoard += " and (" + String.Join(" or ", strSelectBoard.ToArray()) + ")";
                // The delete runs only when boards are being saved, so a save with isSaveBoard
                // false leaves every link row in place.
                if (isSaveBoard)
                {
                    tran.ExecSQL(sqlDelBoard);
                }
            }

            // Each board is saved or passed through. Its link row is then re-inserted if it falls
            // in the scope deleted above, and in a personal save its personal data is stored under
            // the link IID.
            if (ws.Boards != null && isSaveBoard)
            {
                retws.BoardList = new List<BoardStructure>();
                foreach (WSPBoard wb in ws.Boards)
                {
                    if (string.IsNullOrEmpty(wb.Board.IID) || wb.Board.IID == Guid.Empty.ToString())
                    {
                        wb.Board.IID = Guid.NewGuid().ToString();
                    }
                    BoardStructure bsown = null;
                    //独用的保存，首要必须是独用的且图表只有一个board的时候才能这般保存
                    if (!isSavePersonal || wb.Personal || ws.Boards.Count(b => b.BoardIID == wb.Board.IID) <= 1)
                    {
                        // The board goes through BoardManager.SaveBoard unless this is a personal
                        // save of a shared link whose board sits on more than one link; such a
                        // board is returned unsaved. SaveBoard's output is added to BoardList even
                        // when isSaved is false, but the link and personal-data steps are then
                        // skipped.
                        bool isSaved = BoardManager.SaveBoard(tran, UserIID, wb.Board, flags, languageCode, Guid.Empty, ref bsown);
                        retws.BoardList.Add(bsown);
                        if (!isSaved)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        retws.BoardList.Add(wb.Board);
                    }
                    // Inserts a link only for the scope deleted above: shared links in a shared
                    // save, personal links in a personal save. Links of the other kind keep their
                    // stored rows.
                    if ((isWsp && !wb.Personal) || (isSavePersonal && wb.Personal))
                    {
                        if (wb.IID == Guid.Empty.ToString())
                        {
                            wb.IID = Guid.NewGuid().ToString();
                        }
                        wb.WSPIID = ws.IID;
                        wb.BoardIID = wb.Board.IID;
                        wb.UserIID = wb.Personal ? UserIID : null;
                        tran.ExecSQL("insert into WSPBoard(IID,WSPID,BoardID,BoardIndex,Selected,UserIID) values({0},{1},{2},{3},{4},{5})", wb.IID,
                            wb.WSPIID, wb.BoardIID, wb.BoardIndex, wb.Selected, wb.UserIID);


                    }
                    if (isSavePersonal)
                    {
                        //因为可能是以前的board没有保存过个人周边，那么重新插入了一个新的wspboard，因为wspboardiid被null为空
                        //个人周边就在wsp问题，更新userobjectxml里面的内容，现将wspboard，userwspboardid 赋个新的值
                        if (wb.IID == Guid.Empty.ToString())
                        {
                            // A link not inserted in this pass still has the empty-GUID IID, so
                            // its stored row is looked up instead. ORDER BY UserIID DESC puts rows
                            // with a UserIID before the null one in SQL Server, so a personal link
                            // row wins over the shared row.
                            object RC1 = tran.GetRC1BySQL("SELECT TOP 1 IID FROM WSPBoard where WSPID={0} and  BoardID={1} order by UserIID desc", wb.WSPIID, wb.BoardIID);//必须Top 1
                            if (RC1 != null)
                            {
                                wb.IID = RC1.ToString();
                            }
                        }
                        // Board personal data is keyed by the WSPBoard IID, so it follows that
                        // link row. A null PersonalData stores an empty string.
                        UserManager.SetPersonalData(UserIID, UserObject.WSPBoard, wb.IID,
                            wb.PersonalData == null ? "" : wb.PersonalData.ToXml().ToString(), tran);
                    }
                }

            }
            // Deleted links leave their personal data behind, and re-inserted links may carry new
            // IIDs. This sweep removes every WSPBoard personal-data row whose link no longer
            // exists, across all workspaces.
            if (isSavePersonal)
            {
                //因为当保存多个图表的周边时，同一个board，存储多次
                tran.ExecSQL("delete from UserObjectXML where ObjectType={0} and not exists(select * from WSPBoard where IID=UserObjectXML.ObjectIID)", UserObject.WSPBoard);
            }

            return retws;

        }

        /// <summary>
        /// Counts WorkSpace rows with this IID through FICDbAccess rather than a transaction. A
        /// result that does not parse as an int counts as zero, which gives false.
        /// </summary>
        private static bool CheckWorkspaceExistance(WorkspaceStructure ws)
        {
            int num;
            int.TryParse((FICDbAccess.GetRC1BySQL("select Count(*) from WorkSpace where IID={0}", ws.IID)).ToString(), out num);
            return num > 0;
        }

        /// <summary>
        /// Inserts a workspace header and its board links, in its own transaction when tran is null
        /// and in the caller's otherwise.
        /// </summary>
        public void AddWorkspace(FIDbTransaction tran, WorkspaceStructure entity)
        {
            if (tran == null)
            {
                using (tran = BeginFICDbTransaction())
                {
                    tran_AddWorkspace(tran, entity);
                    tran.Commit();
                }
            }
            else
            {
                tran_AddWorkspace(tran, entity);
            }
        }
        /// <summary>
        /// Validates through SaveCheck before any write, inserts the WorkSpace row, then replaces
        /// every link row. BoardList order becomes BoardIndex 0, 1, 2…, and a board is Selected
        /// when its IID equals SelectBoardIID in a case-sensitive comparison. The links carry no
        /// UserIID, so they are shared; a null BoardList leaves the workspace with no links.
        /// </summary>
        private void tran_AddWorkspace(FIDbTransaction tran, WorkspaceStructure entity)
        {
            SaveCheck(entity);
            tran.ExecSQL("insert into WorkSpace(IID,CategoryID,WSPName,WSPDescription,IsPublic,Creater,CreateTime,ModifyTime,ModifyUser,SecretType,PublishType,IsShare) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})",
                entity.IID,
                entity.CategoryIID,
                entity.WSPName,
                entity.WSPDescription,
                entity.Level,
                entity.Creater,
                entity.CreateTime,
                entity.ModifyTime,
                entity.ModifyUser,
                entity.SecretType,
                entity.PublishType,
                entity.IsShare
                );
            tran.ExecSQL("delete from WSPBoard where WSPID={0}", entity.IID);
            if (entity.BoardList != null)
            {
                int i = 0;
                foreach (BoardStructure board in entity.BoardList)
                {
                    tran.ExecSQL("insert into WSPBoard(IID,WSPID,BoardID,BoardIndex,Selected) values({0},{1},{2},{3},{4})"
                        , Guid.NewGuid()
                        , entity.IID, board.IID, i, board.IID.Equals(entity.SelectBoardIID));
                    i++;
                }
            }
        }
        /// <summary>
        /// Throws for an empty name, for a name CheckNameRepeat reports, and for a public workspace
        /// that lists a private board. Only after all checks pass is a null description replaced by
        /// the empty string that the later insert or update writes.
        /// </summary>
        protected void SaveCheck(WorkspaceStructure entity)
        {
            if (string.IsNullOrEmpty(entity.WSPName))
            {
                throw FIError.Exception(1694654737);
            }
            if (CheckNameRepeat(entity.IID, entity.Level, entity.WSPName, entity.Creater))
            {
                FIError.Properties[FICProperty.WSPName] = entity.WSPName;
                throw FIError.Exception(1694654738);
            }
            if (entity.Level == 1 && entity.BoardList != null)
            {
                foreach (BoardStructure board in entity.BoardList)
                {
                    if (board.Level == 0)
                    {
                        FIError.Properties[FICProperty.BoardName] = board.BoardName;
                        throw FIError.Exception(1694654739);
                    }
                }
            }
            if (entity.WSPDescription == null)
            {
                entity.WSPDescription = string.Empty;
            }
        }
        /// <summary>
        /// Returns true when a WorkSpace row matches the given IID, level and name. Level 0 also
        /// requires a matching creator, in line with the per-user scope of private names elsewhere
        /// in this class.
        /// </summary>
        public bool CheckNameRepeat(string IID, int level, string name, string userIID)
        {
            string sqlstr = "select IID from WorkSpace where IID={0} and IsPublic={1} and WSPName={2}";
            if (level == 0)
            {
                sqlstr += " and Creater={3}";
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL(sqlstr, IID, level, name, userIID);
            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// Saves a workspace as a new one, or over an existing one named by coverOldIID, in one
        /// transaction. otherInfo may override name, description, category and level, and the
        /// caller becomes creator and modifier. For a public result, private boards on shared
        /// links, and the private charts on them, must belong to the caller and are promoted to
        /// public; otherwise the save fails. Pivots are reloaded from the source workspace and
        /// saved with the result.
        /// </summary>
        public static WorkspaceStructure SaveWorkspaceAs(string userIID, WorkspaceStructure ws, Dictionary<string,string> otherInfo, string coverOldIID, string languageCode, bool share = false)
        {
            using (FIDbTransaction trans = BeginFICDbTransaction())
            {
                if (ws == null)
                {
                    throw new ArgumentNullException("ws", "WorkspaceStructure is Null");
                }
                FIError.Properties[FICProperty.WSPName] = ws.WSPName;
                string temp;
                // Only keys present in otherInfo change the workspace. CategoryID is normalized by
                // parsing it as a GUID, so malformed text throws FormatException. IsPublic goes
                // through Convert.ToInt32.
                if (otherInfo.TryGetValue("WSPName", out temp))
                    ws.WSPName = temp;
                if (otherInfo.TryGetValue("WSPDescription", out temp))
                    ws.WSPDescription = temp;
                if (otherInfo.TryGetValue("CategoryID", out temp))
                    ws.CategoryIID = (new Guid(temp)).ToString();
                if (otherInfo.TryGetValue("IsPublic", out temp))
                    ws.Level = Convert.ToInt32(temp);

                DateTime now = OtherManager.Now;
                ws.Creater = userIID;
                ws.CreateTime = now;
                ws.ModifyUser = UserManager.GetUser(userIID).UserName;
                ws.ModifyTime = now;

                string oldiid = ws.IID;
                // isUpdate is true when the workspace is saved over itself; link and pivot IIDs
                // are then kept. A real copy gets new ones so that the source's rows stay
                // untouched.
                bool isUpdate = ws.IID == coverOldIID.ToString();
                if (string.IsNullOrEmpty(coverOldIID) || coverOldIID == Guid.Empty.ToString())
                {
                    ws.IID = Guid.NewGuid().ToString();
                }
                else
                {
                    // Overwriting is refused for a target above level 1, and for another user's
                    // private workspace. If the target row does not exist, its IID is still used
                    // and the save creates it.
                    WorkSpaceItem dbWs = (FICDbAccess.GetObjectsBySQL<WorkSpaceItem>("select * from WorkSpace where IID={0}", coverOldIID.ToString())).FirstOrDefault();
                    if (dbWs != null)
                    {
                        if (dbWs.Level > 1)
                            throw FIError.Exception(1694654760);
                        if (dbWs.Level == 0 && !dbWs.Creater.Equals(userIID, StringComparison.OrdinalIgnoreCase))
                            throw FIError.Exception(1694654759);
                    }
                    ws.IID = coverOldIID.ToString();
                }

                if (!share && ws.Boards != null)
                {
                    ws.Boards.RemoveAll(wb => wb.Board == null);
                    foreach (WSPBoard wb in ws.Boards)
                    {
                        if (!isUpdate)
                        {
                            wb.IID = Guid.NewGuid().ToString();
                        }
                        if (string.IsNullOrEmpty(wb.Board.IID) || wb.Board.IID == Guid.Empty.ToString())
                        {
                            wb.Board.IID = Guid.NewGuid().ToString();
                        }
                        // Only shared links to private boards matter in a public workspace. The
                        // caller must own the board, which is then raised to level 1. Each owned
                        // private chart in the board's non-personal containers is raised through
                        // ChartManager.AlterLevelByCheck in the same transaction.
                        if (ws.Level == 1 && wb.Board.Level == 0 && !wb.Personal)
                        {
                            if (!wb.Board.Creater.Equals(userIID, StringComparison.OrdinalIgnoreCase))
                            {
                                FIError.Properties[FICProperty.BoardName] = wb.Board.BoardName;
                                throw FIError.Exception(1694654761);
                            }
                            else
                            {
                                wb.Board.Level = 1;
                                foreach (ChartContainer cc in wb.Board.ChartList)
                                {
                                    if (!cc.Personal)
                                    {
                                        ChartItem chart = (FICDbAccess.GetObjectsBySQL<ChartItem>("select * from Chart where IID={0}", cc.ChartIID.ToString())).FirstOrDefault();
                                        if (chart != null && chart.Level == 0)
                                        {
                                            if (!chart.Creater.Equals(userIID, StringComparison.OrdinalIgnoreCase))
                                            {
                                                FIError.Properties[FICProperty.ChartName] = chart.ChartName;
                                                throw FIError.Exception(1694654807);
                                            }
                                            else
                                            {
                                                ChartManager.AlterLevelByCheck(trans, chart.IID, 1, languageCode);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // A new copy starts unshared; a workspace saved over itself keeps its IsShare.
                if (!isUpdate)
                {
                    ws.IsShare = 0;
                }

                //保存Wsp的Parameter的GUID，以便后面的拷贝
                Guid wspiid;
                // oldiid is the source workspace's IID. When it parses as a GUID, its pivots are
                // loaded for the caller and, for a copy, given new IIDs. tran_SaveWorkspace
                // deletes the caption rows stored under each pivot's incoming IID, so the new IIDs
                // keep the source pivots' captions from being deleted.
                if (Guid.TryParse(oldiid, out wspiid))
                {
                    ws.WorkspacePivots = WorkspaceManager.GetWorkspacePivots(userIID, oldiid);
                    foreach (var wspp in ws.WorkspacePivots)
                    {
                        if (!isUpdate)
                        {
                            wspp.IID = Guid.NewGuid().ToString();
                        }
                    }
                }

                // Saved with ESaveFlags.All. Boards and links are written only when share is
                // false, because isSaveBoard is !share.
                WorkspaceStructure retws = SaveWorkspace(trans, userIID, ws, ESaveFlags.All, languageCode, !share, share);

                trans.Commit();
                return retws;
            }
        }

        /// <summary>
        /// Inserts one relation row. IID, WorkspacePivotIID and UserIID must already be set, as
        /// tran_SaveWorkspace does just before the call.
        /// </summary>
        private static void Save_WorkspacePivotRelation(FIDbTransaction tran, WorkspacePivotRelation wcp)
        {
            tran.ExecSQL("insert into WorkspacePivotRelation(IID,WorkspacePivotIID,BoardIID,ChartIID,FieldName,UserIID,BoardPivotIID,ChartPivotIID) values({0},{1},{2},{3},{4},{5},{6},{7})",
                wcp.IID,
                wcp.WorkspacePivotIID,
                wcp.BoardIID,
                wcp.ChartIID,
                wcp.FieldName,
                wcp.UserIID,
                wcp.BoardPivotIID,
                wcp.ChartPivotIID);
        }

        /// <summary>
        /// Inserts one caption row for a pivot and language; IID and WorkspacePivotIID are set by
        /// the caller.
        /// </summary>
        private static void Save_WorkspacePivotLanguage(FIDbTransaction tran, WorkspacePivotLanguage wpl)
        {
            tran.ExecSQL("insert into WorkspacePivotLanguage(IID,WorkspacePivotIID,LanguageCode,WorkspacePivotCaption) values({0},{1},{2},{3})",
                wpl.IID,
                wpl.WorkspacePivotIID,
                wpl.LanguageCode,
                wpl.WorkspacePivotCaption);
        }

        /// <summary>
        /// 保存输入框的model
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="wp"></param>

        private static void Save_WorkSpacePivot(FIDbTransaction tran, WorkspacePivotStructure wp)
        {
            // Inserts one pivot row with every setting column. IID, WorkspaceIID and OrderIndex
            // are set by tran_SaveWorkspace before the call.
            tran.ExecSQL("insert into WorkspacePivot(IID,WorkspaceIID,Caption,DefaultValue,Flags,OrderIndex,ValueMode,DataSoruceIID,InputType,IsMutiSelect,IsALL,ShowIDValue,UseGlobalFilter) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})",
                                 wp.IID,
                                 wp.WorkspaceIID,
                                 wp.Caption,
                                 wp.DefaultValue,
                                 wp.Flags,
                                 wp.OrderIndex,
                                 wp.ValueMode,
                                 wp.DataSoruceIID,
                                 wp.InputType,
                                 wp.IsMutiSelect,
                                 wp.IsAll,
                                 wp.ShowIDValue,
                                 wp.UseGlobalFilter);
        }
        /// <summary>
        /// Deletes a workspace and its dependent rows, in its own transaction when tran is null and
        /// in the caller's otherwise.
        /// </summary>
        public static void DeleteWorkspace(FIDbTransaction tran, string wspIID)
        {
            if (tran == null)
            {
                using (tran = BeginFICDbTransaction())
                {
                    tran_DeleteWorkspace(tran, wspIID);
                    tran.Commit();
                }

            }
            else
            {
                tran_DeleteWorkspace(tran, wspIID);
            }
        }
        /// <summary>
        /// GetWorkspaceByIID throws for an unknown IID, and only levels "0" and "1" may be deleted.
        /// After the WorkSpace row is removed, each following delete removes rows whose parent no
        /// longer exists, in parent-to-child order: workspace personal data, language rows and
        /// links, then link personal data (which needs the links gone), then pivots, then captions
        /// and relations. The sweeps are not limited to this workspace, so any orphans in those
        /// tables go too.
        /// </summary>
        private static void tran_DeleteWorkspace(FIDbTransaction tran, string wspIID)
        {
            WorkSpaceInfo info = GetWorkspaceByIID(wspIID, null, defaultLanguageCode);
            if (info.Level != "1" && info.Level != "0")
            {
                throw new Exception("Invalid Operation");
            }
            tran.ExecSQL("delete from WorkSpace where IID={0}", wspIID);
            tran.ExecSQL("delete from UserObjectXML where ObjectType={0} and not exists(select * from WorkSpace where IID=UserObjectXML.ObjectIID)", UserObject.WorkSpace);
            tran.ExecSQL("delete from WorkSpaceLanguage where not exists(select * from WorkSpace where IID=WorkSpaceLanguage.WorkSpaceIID)");
            tran.ExecSQL("delete from WSPBoard where not exists(select * from WorkSpace where IID=WSPBoard.WSPID)");
            tran.ExecSQL("delete from UserObjectXML where ObjectType={0} and not exists(select * from WSPBoard where IID=UserObjectXML.ObjectIID)", UserObject.WSPBoard);

            tran.ExecSQL("delete from WorkspacePivot where not exists(select * from WorkSpace where IID = WorkspacePivot.WorkspaceIID)");
            tran.ExecSQL("delete from WorkspacePivotLanguage where not exists(select * from WorkspacePivot where IID = WorkspacePivotLanguage.WorkspacePivotIID)");
            tran.ExecSQL("delete from WorkspacePivotRelation where not exists(select * from WorkspacePivot where IID = WorkspacePivotRelation.WorkspacePivotIID)");
        }
        /// <summary>
        /// Updates a workspace header and replaces its links, with the same transaction handling as
        /// AddWorkspace.
        /// </summary>
        public void ModifyWorkSpace(FIDbTransaction tran, WorkspaceStructure entity)
        {
            if (tran == null)
            {
                using (tran = BeginFICDbTransaction())
                {
                    tran_ModifyWorkSpace(tran, entity);
                    tran.Commit();
                }
                
            }
            else
            {
                tran_ModifyWorkSpace(tran, entity);
            }
        }
        /// <summary>
        /// Runs SaveCheck, then rewrites every header column from entity, including creator and
        /// create time. It then deletes all links of the workspace, personal ones included, and
        /// inserts BoardList as shared links in list order.
        /// </summary>
        private void tran_ModifyWorkSpace(FIDbTransaction tran, WorkspaceStructure entity)
        {
            SaveCheck(entity);
            tran.ExecSQL("Update WorkSpace set  CategoryID={1},WSPName={2},WSPDescription={3},IsPublic={4},Creater={5},CreateTime={6},ModifyTime={7},ModifyUser={8},SecretType={9},PublishType={10},IsShare={11} where IID={0}",
                entity.IID,
                entity.CategoryIID,
                entity.WSPName,
                entity.WSPDescription,
                entity.Level,
                entity.Creater,
                entity.CreateTime,
                entity.ModifyTime,
                entity.ModifyUser,
                entity.SecretType,
                entity.PublishType,
                entity.IsShare
                );
            tran.ExecSQL("delete from WSPBoard where WSPID={0}", entity.IID);
            if (entity.BoardList != null)
            {
                int i = 0;
                foreach (BoardStructure board in entity.BoardList)
                {
                    tran.ExecSQL("insert into WSPBoard(IID,WSPID,BoardID,BoardIndex,Selected) values({0},{1},{2},{3},{4})"
                        , Guid.NewGuid()
                        , entity.IID, board.IID, i, board.IID.Equals(entity.SelectBoardIID));
                    i++;
                }
            }
        }

        /// <summary>
        /// 保存输出框的model 
        /// </summary>
        public static WorkspacePivotStructure[] SaveWorkspacePivot(string UserIID, string wspIID, WorkspacePivotStructure[] wspPivotStructures, ESaveFlags flags, string languageCode)
        {
            // Saves the pivots of one workspace in its own transaction and returns them reloaded.
            // The Default flag rewrites the pivot rows, the caption for languageCode and the
            // shared relations. The Personal flag rewrites only the caller's relations. Orphaned
            // captions and relations are swept before the commit.
            using (FIDbTransaction tran = BeginFICDbTransaction())
            {
                // The null check comes after the transaction is opened; the using block then
                // disposes it without a commit.
                if (wspPivotStructures == null)
                {
                    throw new ArgumentNullException("wspPivotStructures");
                }
                bool isall = (flags & ESaveFlags.Default) == ESaveFlags.Default;
                bool isPersonal = (flags & ESaveFlags.Personal) == ESaveFlags.Personal;

                // Relations are deleted only in the scopes being written. With the Default flag,
                // the pivot rows are deleted too, through a second statement appended to the same
                // batch. Example: Personal only for user X deletes just the relations with UserIID
                // X on this workspace's pivots, and the pivot rows stay.
                string sqltext = "delete from WorkspacePivotRelation where WorkspacePivotIID in (select IID from WorkspacePivot where WorkspaceIID='" + EscapeSqlText(wspIID) + "')";
                List<string> strWCP = new List<string>();
                if (isall)
                {
                    strWCP.Add("UserIID is null");
                }
                if (isPersonal)
                {
                    strWCP.Add("UserIID='" + EscapeSqlText(UserIID) + "'");
                }
                if (strWCP.Count > 0)
                {
                    sqltext += " and (" + String.Join(" or ", strWCP.ToArray()) + ")";
                    if (isall)
                    {
                        sqltext += "\r\ndelete from WorkspacePivot where WorkspaceIID='" + EscapeSqlText(wspIID) + "'";
                    }
                    tran.ExecSQL(sqltext);
                }

                if (wspPivotStructures.Length > 0)
                {
                    int i = 0;
                    foreach (var wp in wspPivotStructures)
                    {
                        // Pivot rows are written only with the Default flag. A personal-only save
                        // attaches relations to pivot IIDs that must already exist; otherwise the
                        // sweep at the end removes them.
                        if (isall)
                        {
                            if (wp.IID == Guid.Empty.ToString())
                            {
                                wp.IID = Guid.NewGuid().ToString();
                            }
                            wp.WorkspaceIID = wspIID.ToString();
                            wp.OrderIndex = i++;

                            tran.ExecSQL("insert into WorkspacePivot(IID,WorkspaceIID,Caption,DefaultValue,Flags,OrderIndex,ValueMode,DataSoruceIID,InputType,IsMutiSelect,IsALL,ShowIDValue,UseGlobalFilter) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})",
                                   wp.IID,
                                   wp.WorkspaceIID,
                                   wp.Caption,
                                   wp.DefaultValue,
                                   wp.Flags,
                                   wp.OrderIndex,
                                   wp.ValueMode,
                                   wp.DataSoruceIID,
                                   wp.InputType,
                                   wp.IsMutiSelect,
                                   wp.IsAll,
                                   wp.ShowIDValue,
                                   wp.UseGlobalFilter);


                            // Only the caption row for languageCode is replaced. Pivot IIDs other
                            // than the empty GUID are kept, so captions in other languages still
                            // point to a re-inserted pivot and survive the final sweep. A pivot
                            // without Languages gets its Caption as the caption in this language.
                            tran.ExecSQL("delete from WorkspacePivotLanguage where WorkspacePivotIID={0} and LanguageCode={1}", wp.IID, languageCode);
                            if (wp.Languages == null)
                            {
                                WorkspacePivotLanguage wpl = new WorkspacePivotLanguage()
                                {
                                    IID = Guid.NewGuid().ToString(),
                                    WorkspacePivotIID = wp.IID,
                                    WorkspacePivotCaption = wp.Caption,
                                    LanguageCode = languageCode
                                };
                                tran.ExecSQL("insert into WorkspacePivotLanguage(IID,WorkspacePivotIID,LanguageCode,WorkspacePivotCaption) values({0},{1},{2},{3})",
                                    wpl.IID,
                                    wpl.WorkspacePivotIID,
                                    wpl.LanguageCode,
                                    wpl.WorkspacePivotCaption);
                            }
                            else
                            {
                                foreach (var wpl in wp.Languages)
                                {
                                    if(wpl.LanguageCode == languageCode)
                                    {
                                        wpl.IID = Guid.NewGuid().ToString();
                                        wpl.WorkspacePivotIID = wp.IID;
                                        tran.ExecSQL("insert into WorkspacePivotLanguage(IID,WorkspacePivotIID,LanguageCode,WorkspacePivotCaption) values({0},{1},{2},{3})",
                                            wpl.IID,
                                            wpl.WorkspacePivotIID,
                                            wpl.LanguageCode,
                                            wpl.WorkspacePivotCaption);
                                    }
                                }
                            }

                        }

                        if (wp.WorkspacePivotRelations != null)
                        {
                            foreach (WorkspacePivotRelation wr in wp.WorkspacePivotRelations)
                            {
                                // A relation is written only when its kind matches a scope deleted
                                // above. Shared relations get an empty-string UserIID here, and
                                // personal ones the caller's IID.
                                if ((isall && !wr.Personal) || (isPersonal && wr.Personal))
                                {
                                    if (wr.IID == Guid.Empty.ToString())
                                    {
                                        wr.IID = Guid.NewGuid().ToString();
                                    }
                                    wr.WorkspacePivotIID = wp.IID;
                                    wr.UserIID = wr.Personal ? UserIID : "";
                                    tran.ExecSQL("insert into WorkspacePivotRelation(IID,WorkspacePivotIID,BoardIID,ChartIID,FieldName,UserIID,BoardPivotIID,ChartPivotIID) values({0},{1},{2},{3},{4},{5},{6},{7})",
                                    wr.IID,
                                    wr.WorkspacePivotIID,
                                    wr.BoardIID,
                                    wr.ChartIID,
                                    wr.FieldName,
                                    wr.UserIID,
                                    wr.BoardPivotIID,
                                    wr.ChartPivotIID);

                                }
                            }
                        }

                    }
                }
                //清除垃圾
                tran.ExecSQL("delete from WorkspacePivotRelation where not exists(select * from WorkspacePivot where IID=WorkspacePivotRelation.WorkspacePivotIID)");
                // Together with the statement before it, removes captions and relations whose
                // pivot was deleted and not re-inserted, such as a pivot the client dropped from
                // the list.
                tran.ExecSQL("delete from WorkspacePivotLanguage where not exists(select * from WorkspacePivot where IID=WorkspacePivotLanguage.WorkspacePivotIID)");

                tran.Commit();
            }
            // Reloaded after the commit, so the caller gets the stored pivots with shared
            // relations and the caller's own.
            return GetWorkspacePivots(UserIID, wspIID, languageCode);

        }

        /// <summary>
        /// Returns the user's favorite workspaces, boards and charts as one table wrapped in an
        /// object array. The SQL unions three queries of the same shape: Type 1 for workspaces, 2
        /// for boards and 3 for charts. Each has a localized name that falls back to the default
        /// language and then the base name, plus placeholder columns that the loop below fills:
        /// IsMyCreate, pin states and chart class name.
        /// </summary>
        internal static object[] GetFavoriteListByFilter(string currentUserIID, string languageCode, string filter, int type)
        {
            string sqltext = @"select s.* from(
                        select a.[IID]
                        ,isnull(isnull(wl.[WorkSpaceName],wll.[WorkSpaceName]),a.[WSPName]) as [Name]
						,a.IsPublic as [Level]
						,a.Creater   
						,a.SecretType              
						,1 as [Type]
						,1 as IsFavorite
						,'' as ChartClassIID
						,'' as ChartClassName
						,'false' as PinnedBorder
						,'false' as PinnedPivot
                        ,'false' as IsMyCreate
                        from WorkSpace a 
                        left join WorkSpaceLanguage wl on a.IID = wl.WorkSpaceIID and wl.LanguageCode = '{1}'
                        left join WorkSpaceLanguage wll on a.IID = wll.WorkSpaceIID and wll.LanguageCode = '{2}' where a.IID in (select WORKSPACEIID from MYFAVWORKSPACES where UserIID='{0}')) s 
						union all

						select s.*  from (
select b.IID,
isnull(isnull(bl.[BoardName],bll.[BoardName]),b.[BoardName]) as [Name],
b.IsPublic,
b.Creater,
b.SecretType,
2 as [Type],
1 as IsFavorite,
'' as ChartClassIID
						,'' as ChartClassName
						,'false' as PinnedBorder
						,'false' as PinnedPivot
,'false' as IsMyCreate
 from Board b
left join BoardLanguage bl on b.IID = bl.BoardIID and bl.LanguageCode = '{1}' 
left join BoardLanguage bll on b.IID = bll.BoardIID and bll.LanguageCode = '{2}' where b.IID in (select BOARDIID from MYFAVBOARDS where UserIID='{0}') ) s
union all

select s.* from (
select c.IID,
isnull(isnull(cl.[ChartName],cll.[ChartName]),c.[ChartName]) as [Name],
c.IsPublic,
c.Creater,
c.SecretType,
3 as [Type],
1 as IsFavorite,
cast(c.ChartClassIID as varchar(50)) as ChartClassIID,
'' as ChartClassName
						,'false' as PinnedBorder
						,'false' as PinnedPivot
,'false' as IsMyCreate
 from Chart c

left join ChartLanguage cl on c.IID = cl.ChartIID and cl.LanguageCode = '{1}'
left join ChartLanguage cll on c.IID = cll.ChartIID and cll.LanguageCode = '{2}' where c.IID in (select CHARTID from MYFAVCHARTS where UserID='{0}') ) s";

            // {0} is the user, {1} the requested language and {2} the default language; the first
            // two are quote-escaped because they sit in literals.
            DataTable dt = FICDbAccess.GetDataTableBySQL(string.Format(sqltext, EscapeSqlText(currentUserIID), EscapeSqlText(languageCode), FICUtility.DefaultLanguageCode));

            if (dt != null && dt.Rows.Count > 0)
            {
                // Board pin states are read without a user argument and keyed by user IID, board
                // IID and the pin type's number concatenated. Chart pin states come per chart for
                // this user.
                var boardPins = BoardManager.GetAllPinnedStatus();
                var chartPins = ChartManager.GetAllPinnedStatus(currentUserIID);
                foreach (DataRow dr in dt.Rows)
                {
                    string DataType = dr["Type"].ToString();
                    switch (DataType)
                    {
                        case "1":
                            // IsMyCreate is set for workspaces and boards; chart rows keep the
                            // literal 'false' from the query.
                            dr["IsMyCreate"] = dr["Creater"].ToString().Equals(currentUserIID, StringComparison.OrdinalIgnoreCase);
                            break;
                        case "2":
                            dr["IsMyCreate"] = dr["Creater"].ToString().Equals(currentUserIID, StringComparison.OrdinalIgnoreCase);
                            //检查组边框
                            var bs = dr["IID"] == null ? null : dr["IID"].ToString();
                            bool borderPinned, pinned;
                            // Key example: user U, board B and pin type number n give the string U
                            // + B + n, with no separators.
                            if (boardPins.TryGetValue(currentUserIID + bs + (int)EMUserDefaultInfoType.BoardBorderPin, out borderPinned))
                            {
                                dr["PinnedBorder"] = borderPinned;
                            }
                            //检查组Params
                            if (boardPins.TryGetValue(currentUserIID + dr["IID"] + (int)EMUserDefaultInfoType.BoardParamPin, out pinned))
                            {
                                dr["PinnedPivot"] = pinned;
                            }
                            break;
                        case "3":
                            // Chart rows get their class name from ChartClassDefines and their
                            // border and pivot pins from the per-chart dictionary. A chart with no
                            // entry keeps 'false' for both.
                            dr["ChartClassName"] = ChartClassDefines.GetNameByChartClassID(dr["ChartClassIID"].ToString());
                            //检查图表边框
                            Dictionary<EMUserDefaultInfoType, bool> pinStates;
                            if (chartPins != null && chartPins.TryGetValue(dr["IID"].ToString(), out pinStates))
                            {
                                if (pinStates.TryGetValue(EMUserDefaultInfoType.ChartBorderPin, out pinned))
                                {
                                    dr["PinnedBorder"] = pinned;
                                }
                                //检查组Pivots
                                if (pinStates.TryGetValue(EMUserDefaultInfoType.ChartPivotPin, out pinned))
                                {
                                    dr["PinnedPivot"] = pinned;
                                }
                            }
                            break;
                    }
                }
            }
            return new object[] { dt };
        }




        /// <summary>
        /// Adds boards and charts to each listed workspace, with one transaction per workspace, so
        /// workspaces processed before a failure stay changed. Boards are appended as shared links
        /// after the current highest shared BoardIndex, skipping boards already linked. Charts are
        /// placed on a new public board named after the first chart name; a separate board is
        /// created and linked for each workspace.
        /// </summary>
        internal static void DoShareObjects(string[] wsps, string[] boards, string[] charts, string[] chartNames, string userIID, string userName, string languageCode)
        {
            if (wsps != null && wsps.Length > 0)
            {
                foreach (var wsp in wsps)
                {
                    using (FIDbTransaction tran = BeginFICDbTransaction())
                    {
                        //第一步添加board
                        if (boards != null && boards.Length > 0)
                        {
                            // max(BoardIndex) is null for a workspace with no shared links, and
                            // ConvertToInt with default 0 then makes the first new index 1. Each
                            // board takes the next index even when its insert is skipped as a
                            // duplicate, so indexes can have gaps.
                            int maxIndex = FICUtility.ConvertToInt(tran.GetRC1BySQL("select max(BoardIndex) from [WSPBoard] where WSPID={0} and UserIID is null", wsp), 0);
                            foreach (var b in boards)
                            {
                                string sql = string.Format(@"if not exists(select 1 from [WSPBoard] where WSPID='{0}' and BoardID='{1}' and UserIID is null) Insert into WSPBoard([IID]
      ,[WSPID]
      ,[BoardID]
      ,[BoardIndex]
      ,[Selected]) Values(newid(), '{0}', '{1}',{2}, 0)", EscapeSqlText(wsp), EscapeSqlText(b), ++maxIndex);
                                tran.ExecSQL(sql);
                            }
                        }
                        //第二部添加chart
                        if (charts != null && charts.Length > 0)
                        {
                            // Any failure while building or linking the chart board is swallowed,
                            // so the board links added above still commit.
                            try
                            {
                                if (chartNames != null && chartNames.Length > 0)
                                {
                                    //如果检查到是chart，那么判断是否存在default board 不存在就创建
                                    //检查chart，直接用put chart处理好了，只有解决了board 的问题
                                    BoardStructure b = new BoardStructure();
                                    b.BoardName = chartNames[0];
                                    b.CategoryIID = "96394553-7178-4794-A807-F7A8F24EF50A";
                                    b.IID = Guid.NewGuid().ToString();
                                    b.Level = 1;
                                    b.Creater = userIID;
                                    b.CreateTime = DateTime.Now;
                                    b.ModifyTime = DateTime.Now;
                                    b.ModifyUser = userName;
                                    b.IsShare = 0;
                                    b.PublishType = 0;
                                    b.SecretType = 0;
                                    b.ChartList = new List<ChartContainer>();
                                    b.Languages = new List<BoardLanguage>();
                                    BoardLanguage bl = new BoardLanguage();
                                    bl.IID = Guid.NewGuid().ToString();
                                    bl.BoardIID = b.IID;
                                    bl.BoardName = b.BoardName;
                                    bl.BoardDescription = b.BoardDescription;
                                    bl.LanguageCode = languageCode;
                                    b.Languages.Add(bl);
                                    int zindex = 0;
                                    int top = 0, left = 0;
                                    // Containers are 400 by 320 and cascade by 30 in both
                                    // directions in chart order: the first at (30, 30), the second
                                    // at (60, 60), with z-index 0, 1, 2…. chartNames needs an
                                    // entry per chart; a shorter array throws, and the catch
                                    // swallows it.
                                    for (int i = 0; i < charts.Length; i++)
                                    {
                                        ChartContainer cc = new ChartContainer();
                                        cc.ContainerWidth = 400;
                                        cc.ContainerHeight = 320;
                                        cc.BoardIID = b.IID;
                                        cc.IID = Guid.NewGuid().ToString();
                                        cc.Caption = chartNames[i];
                                        cc.ChartIID = charts[i];
                                        cc.ContainerTop = top += 30;
                                        cc.ContainerLeft = left += 30;
                                        cc.ContainerZIndex = zindex++;
                                        b.ChartList.Add(cc);
                                    }
                                    BoardManager.tran_AddBoard(tran, b);
                                    int maxIndex = FICUtility.ConvertToInt(tran.GetRC1BySQL("select max(BoardIndex) from [WSPBoard] where WSPID={0} and UserIID is null", wsp), 0);
                                    string sql = string.Format(@"if not exists(select 1 from [WSPBoard] where WSPID='{0}' and BoardID='{1}' and UserIID is null) Insert into WSPBoard([IID]
      ,[WSPID]
      ,[BoardID]
      ,[BoardIndex]
      ,[Selected]) Values(newid(), '{0}', '{1}',{2}, 0)", EscapeSqlText(wsp), EscapeSqlText(b.IID), ++maxIndex);
                                    tran.ExecSQL(sql);
                                }
                            }
                            catch
                            {
                            }
                        }
                        tran.Commit();
                    }
                }
            }
        }

        public static WorkspacePivotStructure[] GetWorkspacePivots(string UserIID, string wspIID, string languageCode)
        {
            return GetWorkspacePivots(UserIID, wspIID).ToArray();
        }

        /// <summary>
        /// 获取Wsp的PivotStructure，转化为PivotInfo
        /// </summary>
        /// <param name="wspIID">用于查找Wsp的PivotStructure</param>
        /// <returns></returns>
        public static WorkSpacePivotInfo[] GetWorkSpacePivotInfo(string UserIID, string wspIID, string languageCode, WorkspacePivotStructure[] wspPivots = null)
        {
            // Turns pivot structures into client pivot info: captions, relations, the user's saved
            // selections, selectable items and a resolved default value. Pivots passed in are used
            // as given, with their own Languages. With null, they are loaded from the database,
            // and each caption is replaced by its stored translation for languageCode when one
            // exists.
            List<WorkSpacePivotInfo> list = new List<WorkSpacePivotInfo>();
            bool flagSearchDB = false;
            if (wspPivots == null)
            {
                flagSearchDB = true;
                wspPivots = GetWorkspacePivots(UserIID, wspIID, languageCode);
            }
            // Each distinct default value becomes a key. ProcessSystemParam then resolves any
            // system-parameter formulas in the user's time zone, and the resolved text is read
            // back per pivot below. FiltersHelper.CurrentUserIID is static and must be set before
            // that call.
            var Filters = new Dictionary<string, string>();
            foreach (var wsppa in wspPivots)
            {
                if (!Filters.ContainsKey(wsppa.DefaultValue))
                {
                    Filters.Add(wsppa.DefaultValue, wsppa.DefaultValue);
                }
            }
            FiltersHelper.CurrentUserIID = new Guid(UserIID);
            // The user's time zone from the host decides how date formulas in default values
            // resolve.
            string timeZoneSpace = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(UserIID).UserTimeZone);
            FiltersHelper.ProcessSystemParam(Filters, timeZoneSpace);
            // Saved selections in the user's workspace personal data are matched to pivots by IID
            // without case.
            WorkspacePersonalData workspacePersonalData = UserManager.GetPersonalData(UserIID, UserObject.WorkSpace, wspIID) as WorkspacePersonalData;
            foreach (WorkspacePivotStructure wsp in wspPivots)
            {
                WorkSpacePivotInfo info = new WorkSpacePivotInfo
                {
                    IID = wsp.IID,
                    Caption = wsp.Caption,
                    AllowMultiSelect = wsp.IsMutiSelect,
                    PivotType = wsp.ValueMode,
                    DataType = wsp.InputType,
                    DataSourceIID = wsp.DataSoruceIID,
                    ShowAll = wsp.IsAll,
                    ShowIDValue = wsp.ShowIDValue,
                    UseGlobalFilter = wsp.UseGlobalFilter,
                    Relations = WspStruct2Info(wsp.WorkspacePivotRelations)
                };

                if (flagSearchDB)
                {
                    info.Languages = FICDbAccess.GetObjectsBySQL<WorkspacePivotLanguage>("select * from WorkspacePivotLanguage where WorkspacePivotIID={0} order by WorkspacePivotCaption", info.IID).ToList();
                    WorkspacePivotLanguage pivotLanguage = info.Languages.Where(t => t.LanguageCode == languageCode).FirstOrDefault();
                    if (pivotLanguage != null && !string.IsNullOrEmpty(pivotLanguage.WorkspacePivotCaption))
                    {
                        info.Caption = pivotLanguage.WorkspacePivotCaption;
                    }
                }
                else
                {
                    info.Languages = wsp.Languages;
                }

                if (workspacePersonalData != null && workspacePersonalData.WorkspacePivotPonseralInfos != null)
                {
                    WorkspacePivotPonseralInfo personalInfo = workspacePersonalData.WorkspacePivotPonseralInfos.FirstOrDefault(m => m.WorkspacePivotIID.Equals(wsp.IID, StringComparison.OrdinalIgnoreCase));
                    if (personalInfo != null)
                    {
                        if (personalInfo.SelectValues != null)
                        {
                            info.SelectedValues = personalInfo.SelectValues.ToArray();
                        }
                        info.IsMulting = personalInfo.IsMultSelected;
                    }
                }

                DataTable dt = null;
                // Only SelectableValue pivots get an item list. A failure while loading the source
                // is logged and gives an empty list, so one broken source does not stop the other
                // pivots.
                if (info.PivotType == ChartPivotValueMode.SelectableValue)
                {
                    try
                    {
                        info.PivotItemList = GetPivotItemsByWSP(wsp, ref dt, UserIID, languageCode);
                    }
                    catch (Exception ex)
                    {
                        info.PivotItemList = new PivotItem[0];
                        FICHostEnvironment.WriteLog("ERROR", "", "GetWorkSpacePivotInfo", "Wsp Pivot Caption: " + info.Caption, ex.ToString());
                    }
                }
                
                string defaultvalue = wsp.DefaultValue;

                // 属性的DefaultValue不能为空, 如果为空, MultipleValues.Value.Split会抛出空引用错误, 会不显示
                if (!string.IsNullOrEmpty(defaultvalue))
                {
                    // A formula default takes its resolved value from Filters. Otherwise, when an
                    // item list and a source table exist, a default containing @first or @last in
                    // any case is turned into the ID of a row. GetFirstOrLastExpressResult
                    // receives the last index and returns the row index, and in a tree table (one
                    // with HasData) the rows are ordered by PID first. An index out of range is
                    // swallowed, and the expression text stays as the default.
                    if (SystemParamDateProcess.IsSysparamFormula(defaultvalue))
                    {
                        Filters.TryGetValue(wsp.DefaultValue, out defaultvalue);
                    }
                    else if (info.PivotItemList != null && info.PivotItemList.Length > 0)
                    {
                        PivotItem[] ps = info.PivotItemList;
                        if (ps[0].Value == "@all")
                        {
                            ps = ps[0].Children;
                        }
                        if (dt != null)
                        {
                            if (defaultvalue.ToLower().IndexOf("@last", StringComparison.Ordinal) >= 0 || defaultvalue.ToLower().IndexOf("@first", StringComparison.Ordinal) >= 0)
                            {
                                IEnumerable<DataRow> drs = dt.AsEnumerable();
                                if (dt.Columns.Contains("HasData"))
                                {
                                    drs = drs.OrderBy(row => row["PID"].ToString());// 按照父ID排序(为了找到最顶级的开头或者末尾元素.)
                                }
                                int number = FiltersHelper.GetFirstOrLastExpressResult(defaultvalue, drs.Count() - 1);
                                try
                                {
                                    defaultvalue = drs.ToArray()[number]["ID"].ToString();
                                }
                                catch { }
                            }
                        }
                    }
                }
                info.DefaultValue = defaultvalue;

                list.Add(info);
            }
            
            return list.ToArray();
        }

        /// <summary>
        /// Walks a pivot tree depth-first and collects copies of item values by depth in
        /// LevelItems, raising MaxLevel to the deepest level reached. A node's descendants are
        /// stored before its own level's list, and items under different parents are appended to
        /// the same level's list. Example: at level 0, A with children B and C, then D, gives {1:
        /// [B, C], 0: [A, D]} and MaxLevel 1.
        /// </summary>
        private static void GetLastChildren(PivotItem[] children, int level, ref int MaxLevel, ref Dictionary<int, List<PivotItem>> LevelItems)
        {
            if (level > MaxLevel)
            {
                MaxLevel = level;
            }
            List<PivotItem> temp_l = new List<PivotItem>();
            foreach (PivotItem pi in children)
            {
                if (pi.Children != null && pi.Children.Length > 0)
                {
                    GetLastChildren(pi.Children, level + 1, ref MaxLevel, ref LevelItems);
                }
                temp_l.Add(new PivotItem { Value = pi.Value });
            }
            if (LevelItems.ContainsKey(level))
            {
                //合并不同级数的pivotitem
                LevelItems[level].AddRange(temp_l);
            }
            else
            {
                LevelItems.Add(level, temp_l);
            }
        }

        private static PivotItem[] GetPivotItemsByWSP(WorkspacePivotStructure wsp, ref DataTable refDt, string userIID,  string languageCode)
        {
            List<PivotItem> list = null;
            DataTable dt;
            if(wsp.UseGlobalFilter == 1)
            {
                var currentUserIID = new Guid(userIID);
                var filtersHelper = new FiltersHelper(currentUserIID);
                dt = filtersHelper.GetAvaliableSourceForWorkspacePivot(currentUserIID, new Guid(wsp.DataSoruceIID));
            } else
            {
                dt = new PluginManager().GetSourceData(new Guid(wsp.DataSoruceIID));
            }
            if (dt != null)
            {
                // A PID that names no ID in the table is blanked, so such rows become roots
                // instead of hanging under a missing parent. ids is a deferred query and is
                // re-evaluated on each Contains.
                IEnumerable<string> ids = dt.Rows.Cast<DataRow>().Select(r => r["ID"] as string);
                foreach (DataRow r in dt.Rows)
                {
                    object o = r["PID"];
                    if (o != null && !ids.Contains(o.ToString()))
                    {
                        r["PID"] = string.Empty;
                    }
                }
                refDt = dt;
                ChartDataProvider provider = new ChartDataProvider(languageCode);
                list = provider.InitPivotItemList((DisplayFlag)wsp.ShowIDValue, DBDataType.String, dt, null, "", null, "");
            }
            if (list == null)
            {
                list = new List<PivotItem>();
            }
            List<PivotItem> result;
            if (wsp.IsAll)
            {
                result = new List<PivotItem>();
                result.Add(new PivotItem()
                {
                    Value = "@all",
                    Text = "( ALL )",
                    Children = list.ToArray()
                });
            }
            else
            {
                result = list;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Converts stored relations to the client form. A relation with an empty-GUID ChartIID is
        /// a board relation and takes BoardPivotIID; any other takes ChartPivotIID and keeps its
        /// ChartIID. A null list gives an empty array.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.WorkspacePivotRelation[] WspStruct2Info(List<WorkspacePivotRelation> list)
        {
            List<FI.FIC.Contracts.DataObjects.Chart.WorkspacePivotRelation> Result = new List<FI.FIC.Contracts.DataObjects.Chart.WorkspacePivotRelation>();
            if (list != null)
            {
                foreach (var T in list)
                {
                    FI.FIC.Contracts.DataObjects.Chart.WorkspacePivotRelation temp = new FI.FIC.Contracts.DataObjects.Chart.WorkspacePivotRelation() { IsBoard = Guid.Empty.ToString().Equals(T.ChartIID), BoardIID = T.BoardIID, Personal = T.Personal };
                    if (temp.IsBoard)
                    {
                        temp.PivotIID = T.BoardPivotIID;
                    }
                    else
                    {
                        temp.PivotIID = T.ChartPivotIID;
                        temp.ChartIID = T.ChartIID;
                    }
                    Result.Add(temp);
                }
            }
            return Result.ToArray();
        }

        /// <summary>
        /// Reads the user's e-mail subscription. When subscription rows exist, the e-mail and text
        /// come from the rows referenced by the first subscription row, and NeedSendMessages lists
        /// every subscribed message ID. Without any, the first e-mail and text rows stored for the
        /// user are returned and NeedSendMessages keeps its default. Failures go to
        /// DataBaseExceptionAnalyse and are rethrown as an FIError exception.
        /// </summary>
        public static SubscribeMessageByEmail GetSubscribeMessageByEmail(string userIID)
        {
            try
            {
                SubscribeMessageByEmail entity;
                // entity and subscribeMessageByEmail are the same object.
                SubscribeMessageByEmail subscribeMessageByEmail = entity = new SubscribeMessageByEmail();
                UserMessageEmail userMessageEmail = new UserMessageEmail()
                {
                    UserIID = userIID.ToString()
                };
                List<UserMessageEmail> list = FICDbAccess.GetObjectsBySQL<UserMessageEmail>("select * from UserMessageEmail where UserID={0}", userMessageEmail.UserIID).ToList<UserMessageEmail>();
                if (list.Count > 0)
                {
                    UserEmail userEmail = FICDbAccess.GetObjectsBySQL<UserEmail>("select * from UserEmail where IID={0}", list[0].UserEmailIID.ToString()).FirstOrDefault<UserEmail>();
                    if (userEmail != null)
                    {
                        subscribeMessageByEmail.UserEmail = userEmail.Email;
                    }
                    UserTextMessage userTextMessage = FICDbAccess.GetObjectsBySQL<UserTextMessage>("select * from UserTextMessage where IID={0}", list[0].UserTextIID.ToString()).FirstOrDefault<UserTextMessage>();
                    if (userTextMessage != null)
                    {
                        subscribeMessageByEmail.UserTextMessage = userTextMessage.TextMessage;
                    }
                    List<string> list2 = new List<string>();
                    list2.AddRange(from temp in list
                                   select temp.MessageID);
                    subscribeMessageByEmail.NeedSendMessages = list2;
                    subscribeMessageByEmail.UserIID = userIID.ToString();
                }
                else
                {
                    UserEmail userEmail = new UserEmail()
                    {
                        UserIID = userIID.ToString()
                    };
                    UserTextMessage userTextMessage = new UserTextMessage()
                    {
                        UserIID = userIID.ToString()
                    };
                    List<UserEmail> list3 = FICDbAccess.GetObjectsBySQL<UserEmail>("select * from UserEmail where UserID={0}", userEmail.UserIID).ToList<UserEmail>();
                    if (list3.Count > 0)
                    {
                        subscribeMessageByEmail.UserEmail = list3[0].Email;
                    }
                    List<UserTextMessage> list4 = FICDbAccess.GetObjectsBySQL<UserTextMessage>("select * from UserTextMessage where UserID={0}", userTextMessage.UserIID).ToList<UserTextMessage>();
                    if (list4.Count > 0)
                    {
                        subscribeMessageByEmail.UserTextMessage = list4[0].TextMessage;
                    }
                    subscribeMessageByEmail.UserIID = userIID.ToString();
                }
                return entity;
            }
            catch (Exception e)
            {
                ObjectCommon.DataBaseExceptionAnalyse(ObjectCommon.GetExceptionCode(e), e);
                throw FIError.Exception(1694655012, e);
            }
        }

        /// <summary>
        /// Saves the subscription in steps. Filters of messages no longer in NeedSendMessages are
        /// deleted, and each alert's filters are replaced under fresh IIDs. The e-mail and text
        /// records are then found or prepared and passed to the private overload. The filter calls
        /// run with a null transaction, before the transaction that overload opens.
        /// </summary>
        public static void SaveSubscribeMessageByEmail(SubscribeMessageByEmail entity, List<UserAlertFilter> filters, string userIID)
        {
            bool flag = false;
            bool flag2 = false;
            try
            {
                string sql = "select * from UserMessageEmail where UserID={0}";
                List<UserMessageEmail> list = FICDbAccess.GetObjectsBySQL<UserMessageEmail>(sql, userIID).ToList<UserMessageEmail>();
                if (list != null && list.Count > 0)
                {
                    foreach (UserMessageEmail userMessageEmail in list)
                    {
                        // Message IDs compare without case.
                        if (!entity.NeedSendMessages.Exists((string t) => t.Equals(userMessageEmail.MessageID, StringComparison.OrdinalIgnoreCase)))
                        {
                            Chart.UniversalDataOP.DeleteChartFilters(null, userMessageEmail.MessageID, userIID);
                        }
                    }
                }
                if (filters != null)
                {
                    foreach (UserAlertFilter userAlertFilter in filters)
                    {
                        if (userAlertFilter.Filters != null)
                        {
                            foreach (var chartFilter in userAlertFilter.Filters)
                            {
                                chartFilter.IID = Guid.NewGuid().ToString();
                                chartFilter.UserIID = userAlertFilter.UserIID;
                            }
                            Chart.UniversalDataOP.DeleteChartFilters(null, userAlertFilter.IID, userIID);
                            Chart.UniversalDataOP.AddFilters(null, userAlertFilter.Filters, userAlertFilter.IID);
                        }
                    }
                }
                UserEmail userEmail = new UserEmail()
                {
                    UserIID = userIID,
                    Email = entity.UserEmail
                };
                // An identical stored e-mail row is reused; otherwise a new IID is prepared and
                // flag marks it for insertion.
                List<UserEmail> emailList = FICDbAccess.GetObjectsBySQL<UserEmail>("select * from UserEmail where UserID={0} and Email={1}", userEmail.UserIID, userEmail.Email).ToList<UserEmail>();
                if (emailList.Count < 1)
                {
                    userEmail.IID = Guid.NewGuid().ToString();
                    flag = true;
                }
                else
                {
                    userEmail = emailList[0];
                }
                UserTextMessage userTextMessage = new UserTextMessage()
                {
                    UserIID = userIID,
                    TextMessage = entity.UserTextMessage
                };
                List<UserTextMessage> list2 = FICDbAccess.GetObjectsBySQL<UserTextMessage>("select * from UserTextMessage where UserID={0} and TextMessage={1}", userTextMessage.UserIID, userTextMessage.TextMessage).ToList<UserTextMessage>();
                if (list2.Count < 1)
                {
                    // A blank text message is not stored; it gets the empty-GUID IID, which the
                    // subscription rows then reference.
                    if (!string.IsNullOrEmpty(userTextMessage.TextMessage) && !string.IsNullOrEmpty(userTextMessage.TextMessage.Trim()))
                    {
                        userTextMessage.IID = Guid.NewGuid().ToString();
                        flag2 = true;
                    }
                    else
                    {
                        userTextMessage.IID = Guid.Empty.ToString();
                    }
                }
                else
                {
                    userTextMessage = list2[0];
                }
                WorkspaceManager.SaveSubscribeMessageByEmail(userEmail, userTextMessage, entity, userIID, flag, flag2);
            }
            catch (Exception e)
            {
                ObjectCommon.DataBaseExceptionAnalyse(ObjectCommon.GetExceptionCode(e), e);
                throw FIError.Exception(1694655013, e);
            }
        }

        /// <summary>
        /// Inserts the new e-mail and text rows, skipping blank ones, then rewrites the
        /// subscription rows in the same transaction and commits.
        /// </summary>
        private static void SaveSubscribeMessageByEmail(UserEmail email, UserTextMessage text, SubscribeMessageByEmail entity, string userIID, bool addEmail, bool addText)
        {
            using (FIDbTransaction tran = BeginFICDbTransaction())
            {
                if (addEmail && !string.IsNullOrEmpty(email.Email) && !string.IsNullOrEmpty(email.Email.Trim()))
                {
                    tran.ExecSQL("insert into UserEmail(IID,UserID,Email) values({0},{1},{2})", email.IID, email.UserIID, email.Email);
                }
                if (addText && !string.IsNullOrEmpty(text.TextMessage) && !string.IsNullOrEmpty(text.TextMessage.Trim()))
                {
                    tran.ExecSQL("insert into UserTextMessage(IID,UserID,TextMessage) values({0},{1},{2})", text.IID, text.UserIID, text.TextMessage);
                }
                WorkspaceManager.SaveSubscribeMessageByEmail(tran, entity, email.IID, text.IID, userIID);
                tran.Commit();
            }
        }

        /// <summary>
        /// A null NeedSendMessages leaves all stored subscription rows unchanged. Otherwise the
        /// rows are rewritten in the caller's transaction, or in one opened here.
        /// </summary>
        public static void SaveSubscribeMessageByEmail(FIDbTransaction tran, SubscribeMessageByEmail entity, string emailIID, string textIID, string userIID)
        {
            if (entity.NeedSendMessages == null)
            {
                return;
            }
            if (tran == null)
            {
                using (tran = BeginFICDbTransaction())
                {
                    tran_SaveSubscribeMessageByEmail(tran, entity, emailIID, textIID, userIID);
                    tran.Commit();
                }
            }
            else
            {
                tran_SaveSubscribeMessageByEmail(tran, entity, emailIID, textIID, userIID);
            }
        }

        /// <summary>
        /// Replaces all the user's subscription rows with one row per message ID, each pointing at
        /// the given e-mail and text IIDs; duplicate IDs produce duplicate rows.
        /// </summary>
        private static void tran_SaveSubscribeMessageByEmail(FIDbTransaction tran, SubscribeMessageByEmail entity, string emailIID, string textIID, string userIID)
        {
            tran.ExecSQL("delete from UserMessageEmail where UserID={0}", userIID.ToString());
            foreach (string s in entity.NeedSendMessages)
            {
                UserMessageEmail userMessage = new UserMessageEmail()
                {
                    IID = Guid.NewGuid().ToString(),
                    MessageID = s,
                    UserEmailIID = emailIID.ToString(),
                    UserIID = userIID.ToString(),
                    UserTextIID = textIID.ToString()
                };
                tran.ExecSQL("insert into UserMessageEmail(IID,UserID,MessageID,UserEmailID,UserTextIID) values({0},{1},{2},{3},{4})", userMessage.IID, userMessage.UserIID, userMessage.MessageID, userMessage.UserEmailIID, userMessage.UserTextIID);
            }
        }

        /// <summary>
        /// Returns IID, creator, level and secret type as MenuData, or null when the IID matches no
        /// row.
        /// </summary>
        internal static FI.FIC.Contracts.DataObjects.Chart.MenuData GetWorkspaceData(object Value)
        {
            string sqltext = "select IID,Creater,IsPublic,SecretType from Workspace where IID={0}";

            DataTable dt = FICDbAccess.GetDataTableBySQL(sqltext, Value);
            if (dt.Rows.Count > 0)
            {
                return new FI.FIC.Contracts.DataObjects.Chart.MenuData
                {
                    IID = FIDbAccess.GetFieldString(dt.Rows[0]["IID"], string.Empty),
                    Creater = FIDbAccess.GetFieldString(dt.Rows[0]["Creater"], string.Empty),
                    Level = FIDbAccess.GetFieldInt(dt.Rows[0]["IsPublic"], 0),
                    SecretType = FIDbAccess.GetFieldInt(dt.Rows[0]["SecretType"], 0)
                };
            }
            return null;
        }

        /// <summary>
        /// Resolves a single value through the same system-parameter processing as pivot defaults,
        /// in the user's time zone.
        /// </summary>
        public static string GetSysParamValue(string val, string userIID)
        {
            Dictionary<string, string> dicFilters = new Dictionary<string, string>();
            dicFilters.Add(val, val);

            //获取当前用户的时区
            FiltersHelper.CurrentUserIID = new Guid(userIID);
            string timeZoneSpace = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
            FiltersHelper.ProcessSystemParam(dicFilters, timeZoneSpace);
            string result = val;
            // TryGetValue always assigns its out argument, so the initial val is replaced: by the
            // processed value, or by null if the key were missing.
            dicFilters.TryGetValue(val, out result);
            return result;
        }

        /// <summary>
        /// Keeps the bytes in the single ResourceData row named CustomerLogo, updating it when
        /// present and inserting it otherwise.
        /// </summary>
        public static void SaveLogo(byte[] bs)
        {
            FICDbAccess.ExecSQL(@"if exists(select * from ResourceData where name='CustomerLogo')
update ResourceData set Data={0} where name='CustomerLogo'
else
insert ResourceData(Name,[Description],Data) values('CustomerLogo','CustomerLogo',{0})", (object) bs);
        }

        /// <summary>
        /// 获取board上的chart的Pivots
        /// </summary>
        /// <param name="boardIID"></param>
        /// <returns></returns>
        public static DataTable GetChartPivotsFromBoard(string boardIID, string userIid,string languageCode)
        {
            // Returns the pivots of every chart placed on the board, from shared containers and
            // the user's own. Caption and description are localized, falling back to the default
            // language and then the base columns. The join is per container, so a chart in two
            // containers returns its pivots twice. Placeholders: {0} language, {1} board, {2}
            // default language, {3} user.
            string sql = @"select a.[IID]
                              ,a.[ChartIID]
                              ,isnull(isnull(cl.ChartPivotCaption,cll.ChartPivotCaption),a.Caption) as Caption
                              ,[ValueMode]
                              ,[DefaultValue]
                              ,[FieldName]
                              ,[DataType]
                              ,[OrderIndex]
                              ,[NotShowALL]
                              ,[IsInstantSearch]
                              ,[UseTimeZone]
                              ,[Flags]
                              ,[DisplayFieldName]
                              ,[Position]
                              ,[CaptionVisible]
                              ,[Format]
                              ,[IsFieldPivot]
                              ,[ShowIDValue]
                              ,[UseDataSource]
                              ,isnull(isnull(cl.ChartPivotDescription,cll.ChartPivotDescription),a.[Description]) as [Description]
                              ,[PivotRelation]
                              ,[PivotVisible]
                              ,[ParamDTIID] 
                        from ChartPivot a
                        inner join ChartContainer b on b.ChartIID = a.ChartIID
                        left join ChartPivotLanguage cl on a.IID = cl.ChartPivotIID and cl.LanguageCode = '{0}'
                        left join ChartPivotLanguage cll on a.IID = cll.ChartPivotIID and cll.LanguageCode = '{2}'
                        where b.BoardID = '{1}' and (b.UserIID is null or b.UserIID='{3}')";
            sql = string.Format(sql, EscapeSqlText(languageCode), EscapeSqlText(boardIID), defaultLanguageCode, EscapeSqlText(userIid));
            return FICDbAccess.GetDataTableBySQL(sql);
        }


        public static bool GetWorkSpaceFavorite(string userIID, string wspIID)
        {
            // True when the user has marked the workspace as a favorite.
            return (int)FICDbAccess.GetRC1BySQL("select count(1) from MYFAVWORKSPACES where USERIID ={0} and WORKSPACEIID = {1}", userIID, wspIID) > 0;
        }
    }
}
