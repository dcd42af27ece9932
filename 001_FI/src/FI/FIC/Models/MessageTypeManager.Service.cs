using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models
{
    /// <summary>
    /// The message (alert) types that the FIC services manage: the MessageType rows with the rows
    /// kept under them (Messagekey and MessageParams by MessageID, MessageFilter by MessageIID,
    /// and the chart tables ChartFilter, ChartParamValue and DrillDown by the type's IID as chart
    /// IID), the users' subscriptions (UserMessageEmail) and the shown state of their messages.
    /// </summary>
    public partial class MessageTypeManager : ManagerBase
    {
        /// <summary>
        /// Tables of the rows kept under a message type, with the column that holds its IID.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] ChildTables = new[]
        {
            new KeyValuePair<string, string>("Messagekey", "MessageID"),
            new KeyValuePair<string, string>("MessageParams", "MessageID"),
            new KeyValuePair<string, string>("MessageFilter", "MessageIID"),
            new KeyValuePair<string, string>("ChartFilter", "ChartIID"),
            new KeyValuePair<string, string>("ChartParamValue", "ChartIID"),
        };

        /// <summary>
        /// The message type; null for an unknown one.
        /// </summary>
        public static MessageStructure GetManagerType(string messageTypeIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from MessageType where IID={0}", messageTypeIID);
            return dt.Rows.Count == 0 ? null : ToStructure(dt.Rows[0]);
        }

        /// <summary>
        /// Saves a copy of the message type, with the rows kept under it, under the name,
        /// description, category and level of info; returns the copy.
        /// </summary>
        public MessageStructure SaveAs(MessageStructure source, MessageStructure info)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            string newIID = Guid.NewGuid().ToString();
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    CopyRows(tran, "MessageType", "IID", source.IID, newIID, false);
                    tran.ExecSQL("update MessageType set MessageTypeName={1},Description={2},CategoryID={3},IsPublic={4},Creater={5},ModifyUser={6} where IID={0}",
                        newIID, info.MessageTypeName ?? string.Empty, info.Description ?? string.Empty, (object)info.CategoryID ?? DBNull.Value, info.IsPublic, info.Creater ?? string.Empty, info.ModifyUser ?? string.Empty);
                    foreach (var child in ChildTables)
                    {
                        CopyRows(tran, child.Key, child.Value, source.IID, newIID, true);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return GetManagerType(newIID);
        }

        /// <summary>
        /// Stores the message type's name, description, category, level, data table, refresh span
        /// and active flag (a new row when its IID is not stored yet).
        /// </summary>
        public void SaveMessageType(MessageStructure message, string userIID)
        {
            if (string.IsNullOrEmpty(message.IID))
            {
                message.IID = Guid.NewGuid().ToString();
            }
            FICDbAccess.ExecSQL("if not exists(select 1 from MessageType where IID={0}) insert into MessageType(IID,Creater,CreateTime) values({0},{7},getdate());"
                + "update MessageType set MessageTypeName={1},Description={2},CategoryID={3},IsPublic={4},DataTableID={5},RefreshTimeSpan={6},IsActive={8},ModifyUser={7},ModifyTime=getdate() where IID={0}",
                message.IID, message.MessageTypeName ?? string.Empty, message.Description ?? string.Empty, (object)message.CategoryID ?? DBNull.Value, message.IsPublic,
                (object)message.DataTableID ?? DBNull.Value, message.RefreshTimeSpan, userIID, message.IsActive);
        }

        /// <summary>
        /// Deletes the message type with the rows kept under it and its subscriptions, in the given
        /// transaction or in one of its own.
        /// </summary>
        public void DeleteMessageType(FIDbTransaction tran, string messageTypeIID)
        {
            string sql = string.Join(";", ChildTables.Select(c => "delete from " + c.Key + " where " + c.Value + "={0}").ToArray())
                + ";delete from DrillDown where ChartIID={0};delete from UserMessageEmail where MessageID={0};delete from SubscribeMessage where MessageID={0};delete from MessageType where IID={0}";
            if (tran != null)
            {
                tran.ExecSQL(sql, messageTypeIID);
                return;
            }
            using (FISqlTransaction own = BeginFICDbTransaction())
            {
                try
                {
                    own.ExecSQL(sql, messageTypeIID);
                    own.Commit();
                }
                catch
                {
                    own.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// The active message types that a user of the type (-1 for the user's own) in the groups
        /// (IIDs joined by commas; empty for the user's own) may subscribe to, with whether the user
        /// subscribed to each. Levels as WorkspaceManager.SetUserLevelFilter allows them for
        /// workspaces (IsPublic, 0 being private to its creator); except for administrators, only
        /// types without a data table or whose data table the user or the groups may read
        /// (DataRight). An unknown user gets none.
        /// </summary>
        public static SubscribeMessageStructure[] GetMessageTypeList(string userIID, string languageCode, int userType, string groups)
        {
            var pars = new List<object> { userIID ?? string.Empty };
            string sql = "select m.IID,m.MessageTypeName,m.Description,(select count(1) from UserMessageEmail e where e.MessageID=m.IID and e.UserID={0}) as Subscribed from MessageType m where m.IsActive=1";
            UserItem user = userType == -1 ? UserManager.GetUser(userIID) : new UserItem { UserType = (FICUserTypes)userType };
            if (user == null)
            {
                sql += " and 1=2";
            }
            else if (!user.UserIsAdminOrSuperAdmin)
            {
                sql += userType == -1 && user.UserType != FICUserTypes.UserPublic ? " and (m.IsPublic<>0 or m.Creater={0})" : " and m.IsPublic<>0";
                IEnumerable<string> groupIIDs = string.IsNullOrEmpty(groups)
                    ? FICHostEnvironment.GetUserGroupIDByUserIID(userIID)
                    : groups.Split(',').Select(g => g.Trim());
                sql += " and (m.DataTableID is null or " + DataTableManager.GrantedTablesCondition("m.DataTableID", pars, userIID, groupIIDs) + ")";
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql + " order by m.MessageTypeName", pars.ToArray());
            return dt.Rows.Cast<DataRow>().Select(r => new SubscribeMessageStructure
            {
                IID = FIDbAccess.GetFieldString(r["IID"]),
                MessageTypeName = FIDbAccess.GetFieldString(r["MessageTypeName"]),
                Description = FIDbAccess.GetFieldString(r["Description"]),
                IsSubscribed = FIDbAccess.GetFieldInt(r["Subscribed"], 0) > 0,
            }).ToArray();
        }

        /// <summary>
        /// The message types of the category (all for an empty one) whose name contains
        /// messageName.
        /// </summary>
        public static AlertMessageField[] GetAlertMessageList(string userIID, string categoryIID, string messageName, string languageCode)
        {
            var pars = new List<object>();
            string sql = "select IID,MessageTypeName,Description,CategoryID,IsActive,Creater from MessageType where 1=1";
            if (!string.IsNullOrEmpty(categoryIID))
            {
                sql += " and CategoryID={" + pars.Count + "}";
                pars.Add(categoryIID);
            }
            if (!string.IsNullOrEmpty(messageName))
            {
                sql += " and MessageTypeName like {" + pars.Count + "}";
                pars.Add("%" + messageName + "%");
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql + " order by MessageTypeName", pars.ToArray());
            return dt.Rows.Cast<DataRow>().Select(r => new AlertMessageField
            {
                IID = FIDbAccess.GetFieldString(r["IID"]),
                MessageTypeName = FIDbAccess.GetFieldString(r["MessageTypeName"]),
                Description = FIDbAccess.GetFieldString(r["Description"]),
                CategoryID = FIDbAccess.GetFieldString(r["CategoryID"]),
                IsActive = ChartManager.IsTrue(r["IsActive"]),
                Creater = FIDbAccess.GetFieldString(r["Creater"]),
            }).ToArray();
        }

        /// <summary>
        /// Switches the message types on (value 1) or off, by IID.
        /// </summary>
        public static void SaveMessagesActive(Dictionary<string, int> condition)
        {
            foreach (var item in condition ?? new Dictionary<string, int>())
            {
                FICDbAccess.ExecSQL("update MessageType set IsActive={1} where IID={0}", item.Key, item.Value == 1);
            }
        }

        /// <summary>
        /// The message type's filters that the user may set, with the user's own values.
        /// </summary>
        public object GetUserAlertFilter(string messageTypeIID, string userIID)
        {
            return FICDbAccess.GetDataTableBySQL("select * from MessageFilter where MessageIID={0} and (UserIID={1} or UserIID is null) order by UserIID", messageTypeIID, userIID);
        }

        /// <summary>
        /// The filter templates that the host offers the user.
        /// </summary>
        public object GetFleetFilter(string userIID)
        {
            return FICHostEnvironment.GetFilterTemplates(userIID);
        }

        /// <summary>
        /// Records how the user's message of the pool is shown (read, hidden, ...).
        /// </summary>
        public static void SaveUserMessageShowState(string messagePoolIID, string userIID, int showState)
        {
            FICDbAccess.ExecSQL("delete from UserMessageShowState where MessagePoolIID={0} and UserIID={1};insert into UserMessageShowState(MessagePoolIID,UserIID,ShowState) values({0},{1},{2})",
                messagePoolIID, userIID, showState);
        }

        private static MessageStructure ToStructure(DataRow row)
        {
            Func<string, object> get = c => row.Table.Columns.Contains(c) ? row[c] : null;
            return new MessageStructure
            {
                IID = FIDbAccess.GetFieldString(get("IID")),
                MessageTypeName = FIDbAccess.GetFieldString(get("MessageTypeName")),
                Description = FIDbAccess.GetFieldString(get("Description")),
                CategoryID = FIDbAccess.GetFieldString(get("CategoryID")),
                IsPublic = FIDbAccess.GetFieldInt(get("IsPublic"), 0),
                Creater = FIDbAccess.GetFieldString(get("Creater")),
                ModifyUser = FIDbAccess.GetFieldString(get("ModifyUser")),
                DataTableID = FIDbAccess.GetFieldString(get("DataTableID")),
                IsActive = ChartManager.IsTrue(get("IsActive")),
                RefreshTimeSpan = FIDbAccess.GetFieldInt(get("RefreshTimeSpan"), 0),
            };
        }

        /// <summary>
        /// Copies the table's rows whose key column holds oldKey, with newKey there (and, with
        /// newRowIIDs, a new IID per row).
        /// </summary>
        private static void CopyRows(FISqlTransaction tran, string table, string keyColumn, string oldKey, string newKey, bool newRowIIDs)
        {
            DataTable rows = tran.GetDataTableBySQL("select * from " + table + " where " + keyColumn + "={0}", oldKey);
            string[] columns = rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = "insert into " + table + "(" + string.Join(",", columns.Select(c => "[" + c + "]").ToArray()) + ") values("
                + string.Join(",", columns.Select((c, i) => "{" + i + "}").ToArray()) + ")";
            foreach (DataRow row in rows.Rows)
            {
                object[] values = row.ItemArray;
                values[rows.Columns.IndexOf(keyColumn)] = newKey;
                if (newRowIIDs && rows.Columns.Contains("IID"))
                {
                    values[rows.Columns.IndexOf("IID")] = Guid.NewGuid().ToString();
                }
                tran.ExecSQL(sql, values);
            }
        }
    }
}
