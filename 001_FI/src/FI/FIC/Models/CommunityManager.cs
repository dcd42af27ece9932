/*
 * Builds the community listings of non-public workspaces, boards, data sources and charts,
 * filtered by share flag, by whether the current user created them, and optionally by category.
 * GetCommunityList picks one of four list methods by kind name. Each of those appends SQL with
 * {0}, {1} and {2} placeholders to a StringBuilder, binds them to isShare, userIID and groupIID,
 * and maps each DataRow to an info object. For each object it looks up the creator's name through
 * UserManager and converts the creation time to the user's time zone through FICUtility.
 * GetCopyNameInfo and StopOrAddSharing take the same kind names and act on one object by IID. All
 * members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using System.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Lists, names and toggles sharing for four object kinds kept in the community area:
    /// workspaces, boards, data sources (MessageType) and charts.
    /// </summary>
    public class CommunityManager : ManagerBase
    {
        #region 获取社区中公共对象
        /// <summary>
        /// Dispatches by kind name. An unknown kind returns a bare object rather than a list, so
        /// callers must check the type.
        /// </summary>
        public static object GetCommunityList(string isShare, string selectShare, string objeGroup, string groupIID, string userIID)
        {
            // The four checks are separate if statements, not else-if, but the kind names cannot
            // overlap, so at most one branch assigns. The comparisons are exact and
            // case-sensitive, so "chart" or "Workspaces" matches none of them.
            object objectInfo = new object();
            if (objeGroup == "Workspace")
            {
                // The four filter arguments are passed on unchanged and in the same order to each
                // list method. objeGroup is used only to choose the method and never reaches the
                // SQL.
                objectInfo = GetWorkspaceList(isShare, selectShare, groupIID, userIID);
            }
            if (objeGroup == "Board")
            {
                objectInfo = GetBoardList(isShare, selectShare, groupIID, userIID);
            }
            if (objeGroup == "Message")
            {
                objectInfo = GetMessageList(isShare, selectShare, groupIID, userIID);
            }
            if (objeGroup == "Chart")
            {
                objectInfo = GetChartList(isShare, selectShare, groupIID, userIID);
            }
            return objectInfo;
        }
        #endregion

        #region 获取看板列表
        /// <summary>
        /// Lists non-public workspaces with the given share flag. selectShare "0" returns the
        /// user's own, any other value returns other users'.
        /// </summary>
        public static List<WorkSpaceInfo> GetWorkspaceList(string isShare, string selectShare, string groupIID, string userIID)
        {
            // The placeholders are bound by position in the GetDataTableBySQL call below ({0} to
            // isShare, {1} to userIID, {2} to groupIID). Any clause added to this builder must
            // keep those indices, even clauses that are only appended under a condition.
            var sqlText = new StringBuilder();
            // No Category columns are selected or filtered on, and the category filter added below
            // tests WS.CategoryID directly, so the left join keeps workspaces that have no
            // category.
            sqlText.Append(@"select WS.IID,WSPName as Name,WSPDescription as Description,CreateTime,Creater
                                                                         from WorkSpace WS 
                                                                         left join Category CG on WS.CategoryID = CG.IID
                                                                         where WS.IsPublic = 0
                                                                         and WS.IsShare = {0}");
            // Only the exact string "0" selects the user's own workspaces. Null, empty, "1" or any
            // other value selects workspaces created by others. For example, isShare "1" with
            // selectShare "1" lists what other users have shared.
            if (selectShare == "0")
            {
                sqlText.Append(" and WS.Creater = {1}");
            }
            else
            {
                sqlText.Append(" and WS.Creater <> {1}");
            }
            // Parameter {2} is added only when a category is given; unused arguments are still
            // passed and ignored.
            sqlText.Append(string.IsNullOrEmpty(groupIID) ? "" : " and WS.CategoryID = {2}");
            sqlText.Append(" order by WSPName");
            var wspData = FICDbAccess.GetDataTableBySQL(sqlText.ToString(), isShare, userIID, groupIID);
            var wspInfo = new List<WorkSpaceInfo>();
            // A null or empty table skips the loop, so the caller gets an empty list, never null,
            // and can always iterate the result.
            if (wspData != null && wspData.Rows.Count > 0)
            {
                // Looked up once per call, after the empty check, so an empty result needs no user
                // record.
                var timetStr = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
                foreach (DataRow row in wspData.Rows)
                {
                    var rowInfo = new WorkSpaceInfo();
                    rowInfo.IID = Zenlanix.Data.FIDbAccess.GetFieldString(row["IID"], string.Empty);
                    rowInfo.WSPName = Zenlanix.Data.FIDbAccess.GetFieldString(row["Name"], string.Empty);
                    rowInfo.WSPDescription = Zenlanix.Data.FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    // Creater holds a user IID. Each row makes its own name lookup through
                    // UserManager, so a listing of n workspaces makes n lookups in addition to the
                    // single time-zone lookup above.
                    rowInfo.Creater = UserManager.GetUserNameByIID(row["Creater"].ToString());
                    // A null CreateTime falls back to DateTime.MinValue before time-zone
                    // conversion.
                    rowInfo.CreateTimeValue = Zenlanix.Data.FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue);
                    // The stored time is converted with the zone string resolved once above. The
                    // converted value then feeds both the formatted text and the sortable value
                    // set next.
                    var displayDateTime = FICUtility.GetUserDisplayDateTime(timetStr, rowInfo.CreateTimeValue);
                    // Keeps a fixed US-style text form regardless of server culture for the
                    // formatted parts; the tt designator still follows the current culture.
                    rowInfo.CreateTime = displayDateTime.ToString("M/d/yyyy h:mm:ss tt");
                    // Overwrites the raw database time with the user's local time so the sortable
                    // value matches the displayed text.
                    rowInfo.CreateTimeValue = displayDateTime;
                    wspInfo.Add(rowInfo);
                }
            }
            return wspInfo;
        }
        #endregion

        #region 显示非公共看板对象列表
        /// <summary>
        /// Same filtering as the workspace list, applied to boards.
        /// </summary>
        public static List<BoardInfo> GetBoardList(string isShare, string selectShare, string groupIID, string userIID)
        {
            // Built the same way as the workspace query. The "Name" and "Description" aliases let
            // the row mapping below read the same column names in all four listings.
            var sqlText = new StringBuilder();
            sqlText.Append(@"select  bd.IID,BoardName as Name,BoardDescription as Description,CreateTime,Creater
                                                                         from Board bd
                                                                         left join Category CG on bd.CategoryID = CG.IID
                                                                         where bd.IsPublic = 0
                                                                         and   bd.IsShare = {0}");
            if (selectShare == "0")
            {
                sqlText.Append("  and bd.Creater = {1}");
            }
            else
            {
                sqlText.Append(" and bd.Creater <> {1}");
            }
            sqlText.Append(string.IsNullOrEmpty(groupIID) ? "" : " and bd.CategoryID = {2}");
            sqlText.Append(" order by BoardName");
            // The argument order matches the workspace call, so {0}, {1} and {2} mean the same in
            // every listing.
            var boardData = FICDbAccess.GetDataTableBySQL(sqlText.ToString(), isShare, userIID, groupIID);
            var boardInfo = new List<BoardInfo>();
            if (boardData != null && boardData.Rows.Count > 0)
            {
                var timetStr = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
                foreach (DataRow row in boardData.Rows)
                {
                    var rowInfo = new BoardInfo();
                    rowInfo.IID = Zenlanix.Data.FIDbAccess.GetFieldString(row["IID"], string.Empty);
                    rowInfo.BoardName = Zenlanix.Data.FIDbAccess.GetFieldString(row["Name"], string.Empty);
                    rowInfo.BoardDescription = Zenlanix.Data.FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    rowInfo.Creater = UserManager.GetUserNameByIID(row["Creater"].ToString());
                    rowInfo.CreateTimeValue = Zenlanix.Data.FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue);
                    var displayDateTime = FICUtility.GetUserDisplayDateTime(timetStr, rowInfo.CreateTimeValue);
                    rowInfo.CreateTime = displayDateTime.ToString("M/d/yyyy h:mm:ss tt");
                    rowInfo.CreateTimeValue = displayDateTime;
                    boardInfo.Add(rowInfo);
                }
            }
            return boardInfo;
        }
        #endregion

        #region 获取数据源
        /// <summary>
        /// Same filtering for data sources, stored in the MessageType table.
        /// </summary>
        public static List<MessageTypeInfo> GetMessageList(string isShare, string selectShare, string groupIID, string userIID)
        {
            var sqlText = new StringBuilder();
            // The aliases give the data-source rows the same Name and Description columns the
            // other listings read, even though the underlying column is MessageTypeName.
            sqlText.Append(@"select MT.IID,MessageTypeName as Name,MT.Description,CreateTime,Creater
                                                                         from MessageType MT
                                                                         left join Category CG on MT.CategoryID = CG.IID
                                                                         where MT.IsPublic = 0
                                                                         and   MT.IsShare = {0}");
            if (selectShare == "0")
            {
                sqlText.Append(" and MT.Creater = {1}");
            }
            else
            {
                sqlText.Append(" and MT.Creater <> {1}");
            }
            sqlText.Append(string.IsNullOrEmpty(groupIID) ? "" : "  and MT.CategoryID = {2}");
            sqlText.Append(" order by MessageTypeName");
            var msgData = FICDbAccess.GetDataTableBySQL(sqlText.ToString(), isShare, userIID, groupIID);
            var msgInfo = new List<MessageTypeInfo>();
            if (msgData != null && msgData.Rows.Count > 0)
            {
                var timetStr = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
                foreach (DataRow row in msgData.Rows)
                {
                    var rowInfo = new MessageTypeInfo();
                    rowInfo.IID = Zenlanix.Data.FIDbAccess.GetFieldString(row["IID"], string.Empty);
                    rowInfo.MessageTypeName = Zenlanix.Data.FIDbAccess.GetFieldString(row["Name"], string.Empty);
                    rowInfo.Description = Zenlanix.Data.FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    rowInfo.Creater = UserManager.GetUserNameByIID(row["Creater"].ToString());
                    rowInfo.CreateTimeValue = Zenlanix.Data.FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue);
                    var displayDateTime = FICUtility.GetUserDisplayDateTime(timetStr, rowInfo.CreateTimeValue);
                    rowInfo.CreateTime = displayDateTime.ToString("M/d/yyyy h:mm:ss tt");
                    rowInfo.CreateTimeValue = displayDateTime;
                    msgInfo.Add(rowInfo);
                }
            }

            return msgInfo;
        }
        #endregion

        #region 获取报表
        /// <summary>
        /// Same filtering for charts; the left join adds the chart class name, which is empty when
        /// the class row is missing.
        /// </summary>
        public static List<ChartInfo> GetChartList(string isShare, string selectShare, string groupIID, string userIID)
        {
            var sqlText = new StringBuilder();
            // Charts are the only kind whose query selects an extra column. The second left join
            // supplies ChartClassName, and like the Category join it never removes a chart from
            // the result.
            sqlText.Append(@"select ct.IID,ChartName as Name,ChartClassName,ChartDescription as Description,CreateTime,Creater
                                                                         from Chart ct
                                                                         left join Category CG on ct.CategoryID = CG.IID
                                                                         left join ChartClass CC on ct.ChartClassIID=cc.IID
                                                                         where ct.IsPublic = 0
                                                                         and   ct.IsShare = {0}");
            if (selectShare == "0")
            {
                sqlText.Append(" and ct.Creater = {1}");
            }
            else
            {
                sqlText.Append(" and ct.Creater <> {1}");
            }
            // With no category a single space is appended instead of an empty string, which leaves
            // the SQL unchanged.
            sqlText.Append(string.IsNullOrEmpty(groupIID) ? " " : " and ct.CategoryID = {2}");
            sqlText.Append(" order by ChartName");
            var chartData = FICDbAccess.GetDataTableBySQL(sqlText.ToString(), isShare, userIID, groupIID);
            var chartInfo = new List<ChartInfo>();
            if (chartData != null && chartData.Rows.Count > 0)
            {
                var timetStr = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
                foreach (DataRow row in chartData.Rows)
                {
                    var rowInfo = new ChartInfo();
                    rowInfo.IID = Zenlanix.Data.FIDbAccess.GetFieldString(row["IID"], string.Empty);
                    rowInfo.ChartName = Zenlanix.Data.FIDbAccess.GetFieldString(row["Name"], string.Empty);
                    // Only the chart listing fills a class name. The other three info types get no
                    // extra field.
                    rowInfo.ChartClassName = Zenlanix.Data.FIDbAccess.GetFieldString(row["ChartClassName"], string.Empty);
                    rowInfo.ChartDescription = Zenlanix.Data.FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    rowInfo.Creater = UserManager.GetUserNameByIID(row["Creater"].ToString());
                    rowInfo.CreateTimeValue = Zenlanix.Data.FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue);
                    var displayDateTime = FICUtility.GetUserDisplayDateTime(timetStr, rowInfo.CreateTimeValue);
                    rowInfo.CreateTime = displayDateTime.ToString("M/d/yyyy h:mm:ss tt");
                    rowInfo.CreateTimeValue = displayDateTime;
                    chartInfo.Add(rowInfo);
                }
            }

            return chartInfo;
        }
        #endregion

        #region 获取拷贝对象名称
        /// <summary>
        /// Despite its name, selectShare holds the IID of the object to copy. Only shared,
        /// non-public objects match; otherwise the result is a bare object.
        /// </summary>
        public static object GetCopyNameInfo(string selectShare, string objeGroup)
        {
            // Stays a plain object unless one of the four branches finds matching rows, so callers
            // must test the result type before treating it as a list.
            object copyName = new object();
            string sqlText = "";
            if (objeGroup == "Workspace")
            {
                // Uses select *, so rows are read by the table's own column names (WSPName,
                // BoardName, MessageTypeName, ChartName) rather than the Name alias used in the
                // listings.
                sqlText = "select * from WorkSpace where IID = {0} and IsPublic = 0 and IsShare = 1";
                var wspName = FICDbAccess.GetDataTableBySQL(sqlText, selectShare);
                var copyWSPName = new List<WorkSpaceInfo>();
                // An IID that is missing, public or not shared matches no rows. The empty list is
                // then never assigned, so the result stays the bare object rather than an empty
                // list.
                if (wspName != null && wspName.Rows.Count > 0)
                {
                    foreach (DataRow wsp in wspName.Rows)
                    {
                        // Unlike the listings, Creater is copied as the raw user IID and is not
                        // resolved to a name, and no description or time is filled.
                        copyWSPName.Add(new WorkSpaceInfo()
                        {
                            IID = Zenlanix.Data.FIDbAccess.GetFieldString(wsp["IID"], string.Empty),
                            WSPName = Zenlanix.Data.FIDbAccess.GetFieldString(wsp["WSPName"], string.Empty),
                            Creater = Zenlanix.Data.FIDbAccess.GetFieldString(wsp["Creater"], string.Empty)
                        });
                    }
                    copyName = copyWSPName;
                }
            }
            if (objeGroup == "Board")
            {
                sqlText = "select * from Board where IID={0} and IsPublic = 0 and IsShare = 1";
                var boardName = FICDbAccess.GetDataTableBySQL(sqlText, selectShare);
                var copyBoardName = new List<BoardInfo>();
                if (boardName != null && boardName.Rows.Count > 0)
                {
                    foreach (DataRow board in boardName.Rows)
                    {
                        copyBoardName.Add(new BoardInfo()
                        {
                            IID = Zenlanix.Data.FIDbAccess.GetFieldString(board["IID"], string.Empty),
                            BoardName = Zenlanix.Data.FIDbAccess.GetFieldString(board["BoardName"], string.Empty),
                            Creater = Zenlanix.Data.FIDbAccess.GetFieldString(board["Creater"], string.Empty)
                        });
                    }
                    copyName = copyBoardName;
                }
            }
            if (objeGroup == "Message")
            {
                // Same pattern on the MessageType table, but the rows are mapped to MessageType
                // objects.
                sqlText = "select * from MessageType where IID={0} and IsPublic = 0 and IsShare = 1";
                var messageTypeName = FICDbAccess.GetDataTableBySQL(sqlText, selectShare);
                // Data sources return MessageType objects, not MessageTypeInfo as in the listing.
                var copyMessageName = new List<MessageType>();
                if (messageTypeName != null && messageTypeName.Rows.Count > 0)
                {
                    foreach (DataRow mt in messageTypeName.Rows)
                    {
                        copyMessageName.Add(new MessageType()
                        {
                            IID = Zenlanix.Data.FIDbAccess.GetFieldString(mt["IID"], string.Empty),
                            MessageTypeName = Zenlanix.Data.FIDbAccess.GetFieldString(mt["MessageTypeName"], string.Empty),
                            Creater = Zenlanix.Data.FIDbAccess.GetFieldString(mt["Creater"], string.Empty)
                        });
                    }
                    copyName = copyMessageName;
                }
            }
            if (objeGroup == "Chart")
            {
                // Same pattern on the Chart table. Only IID, ChartName and Creater are filled, so
                // ChartClassName and the time fields keep their defaults.
                sqlText = "select * from Chart where IID={0} and IsPublic = 0 and IsShare = 1";
                var chartName = FICDbAccess.GetDataTableBySQL(sqlText, selectShare);
                var copyChartName = new List<ChartInfo>();
                if (chartName != null && chartName.Rows.Count > 0)
                {
                    foreach (DataRow ct in chartName.Rows)
                    {
                        copyChartName.Add(new ChartInfo()
                        {
                            IID = Zenlanix.Data.FIDbAccess.GetFieldString(ct["IID"], string.Empty),
                            ChartName = Zenlanix.Data.FIDbAccess.GetFieldString(ct["ChartName"], string.Empty),
                            Creater = Zenlanix.Data.FIDbAccess.GetFieldString(ct["Creater"], string.Empty)
                        });
                    }
                    copyName = copyChartName;
                }
            }
            return copyName;
        }
        #endregion

        #region  停止或重启共享
        /// <summary>
        /// Sets or clears IsShare on one object. Only the four known kind names reach the SQL, so
        /// the table name spliced in by string.Format comes from a fixed set.
        /// </summary>
        public static void StopOrAddSharing(string isShare, string objectName, string stopShareingIID, string userIID)
        {
            // Any other kind name skips the update entirely, with no error and no database call.
            if (objectName == "Workspace" || objectName == "Board" || objectName == "Chart" || objectName == "Message")
            {
                // "Message" is the kind name used by callers; the table is MessageType.
                objectName = objectName == "Message" ? "MessageType" : objectName;
                // Any value other than "1" stops sharing.
                var isShareInt = isShare == "1" ? 1 : 0;
                // Only the table name goes through string.Format. The IsShare, IID and Creater
                // placeholders are appended afterwards, so string.Format does not consume them and
                // ExecSQL binds them. For "Message" the text becomes "update MessageType  set
                // IsShare={0} where IID={1} and Creater={2}".
                string sqlText = string.Format("update {0} ", objectName);
                // The Creater condition limits the change to the owner's objects; for another
                // user's IID the update affects no rows and raises no error.
                sqlText += " set IsShare={0} where IID={1} and Creater={2}";
                // isShareInt is passed as an int, so the column is written as exactly 1 or 0
                // whatever string the caller sent.
                FICDbAccess.ExecSQL(sqlText, isShareInt, stopShareingIID, userIID);
            }
        }
        #endregion
    }
}
