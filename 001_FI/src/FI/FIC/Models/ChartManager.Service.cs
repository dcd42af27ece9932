using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Models.Chart;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The chart lists and chart changes that the FIC services offer: charts of a board (its
    /// containers), charts by filter as workspaces are listed (IsPublic is the level, 0 being
    /// private), saving, copying and deleting a chart, the users' grid layouts (GridWidth) and
    /// favorites (MYFAVCHARTS, MYFAVBOARDS, MYFAVWORKSPACES). Names, descriptions and notes are read
    /// in the user's language (ChartLanguage), else the default one.
    /// </summary>
    public partial class ChartManager
    {
        private const string ChartColumns = @"c.IID,isnull(isnull(cl.ChartName,cll.ChartName),c.ChartName) as ChartName,
isnull(isnull(cl.ChartDescription,cll.ChartDescription),c.ChartDescription) as ChartDescription,c.ChartClassIID,c.IsPublic,c.Creater,c.CreateTime,c.SecretType";
        private const string ChartLanguageJoins = @" left join ChartLanguage cl on c.IID=cl.ChartIID and cl.LanguageCode={0}
 left join ChartLanguage cll on c.IID=cll.ChartIID and cll.LanguageCode={1}";

        #region lists

        /// <summary>
        /// The charts on the board, in the user's own layout unless useDefault (then the shared
        /// one), each once.
        /// </summary>
        public static List<ChartListItemInfo> GetCharts(string boardIID, string userIID, string languageCode, bool useDefault)
        {
            string owner = useDefault || string.IsNullOrEmpty(userIID) ? "k.UserIID is null"
                : "(k.UserIID={3} or (k.UserIID is null and not exists(select 1 from ChartContainer u where u.BoardID={2} and u.UserIID={3})))";
            DataTable dt = FICDbAccess.GetDataTableBySQL("select " + ChartColumns + ",k.ContainerZIndex from ChartContainer k inner join Chart c on c.IID=k.ChartIID" + ChartLanguageJoins
                + " where k.BoardID={2} and " + owner + " order by k.ContainerZIndex", languageCode ?? string.Empty, defaultLanguageCode, boardIID, userIID ?? string.Empty);
            var result = new List<ChartListItemInfo>();
            foreach (DataRow row in dt.Rows)
            {
                string iid = FIDbAccess.GetFieldString(row["IID"]);
                if (!result.Any(c => string.Equals(c.ID, iid, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(ToListItem(row, userIID));
                }
            }
            return result;
        }

        /// <summary>
        /// Charts the user may see, filtered by chart class (type), category, level (3 for every
        /// public level, -1 for any), creator (part of the creator's name) and name (part of it).
        /// </summary>
        public static ChartInfo[] GetChartsByFilter(string userIID, string type, string groupIID, long level, string creator, string chartName, string languageCode, bool getPinned)
        {
            var pars = new List<object> { languageCode ?? string.Empty, defaultLanguageCode };
            string sql = "select " + ChartColumns + ",cc.ChartClassName from Chart c left join ChartClass cc on cc.IID=c.ChartClassIID" + ChartLanguageJoins
                + " where 1=1" + WorkspaceManager.SetUserLevelFilter(userIID, "c");
            if (!string.IsNullOrEmpty(type))
            {
                sql += " and c.ChartClassIID={" + pars.Count + "}";
                pars.Add(type);
            }
            if (level > -1)
            {
                sql += level == 3 ? " and c.IsPublic>{" + pars.Count + "}" : " and c.IsPublic={" + pars.Count + "}";
                pars.Add(level);
            }
            if (!string.IsNullOrEmpty(groupIID))
            {
                sql += " and c.CategoryID={" + pars.Count + "}";
                pars.Add(groupIID);
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL("select s.* from (" + sql + ") s order by s.ChartName", pars.ToArray());
            var users = string.IsNullOrEmpty(creator) ? null : FICHostEnvironment.GetSimpleUsers(true);
            var result = new List<ChartInfo>();
            foreach (DataRow row in dt.Rows)
            {
                string name = FIDbAccess.GetFieldString(row["ChartName"]);
                string createrIID = FIDbAccess.GetFieldString(row["Creater"]);
                if (!string.IsNullOrEmpty(chartName) && name.IndexOf(chartName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                if (users != null)
                {
                    var user = users.FirstOrDefault(u => string.Equals(u.IID, createrIID, StringComparison.OrdinalIgnoreCase));
                    if (user == null || (user.DisplayName ?? string.Empty).IndexOf(creator, StringComparison.Ordinal) < 0)
                    {
                        continue;
                    }
                }
                DateTime created = BoardManager.ToUserTime(userIID, FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue));
                result.Add(new ChartInfo
                {
                    IID = FIDbAccess.GetFieldString(row["IID"]),
                    ChartName = name,
                    ChartClassName = FIDbAccess.GetFieldString(row["ChartClassName"]),
                    ChartDescription = FIDbAccess.GetFieldString(row["ChartDescription"]),
                    Creater = createrIID,
                    CreateTimeValue = created,
                    CreateTime = created.ToString("M/d/yyyy h:mm:ss tt"),
                });
            }
            return result.ToArray();
        }

        public static ChartInfo[] GetChartList(string userIID, string type, string groupIID, long level, string chartName, string languageCode)
        {
            return GetChartsByFilter(userIID, type, groupIID, level, string.Empty, chartName, languageCode, false);
        }

        /// <summary>
        /// The charts that a chart may be saved over: for level 0 only the user's own ones.
        /// </summary>
        public static ChartInfo[] GetChartSaveAsList(string userIID, string type, string groupIID, long level, string creator, string chartName, string languageCode)
        {
            return GetChartsByFilter(userIID, type, groupIID, level, creator, chartName, languageCode, false)
                .Where(c => level != 0 || string.Equals(c.Creater, userIID, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// The user's favorite charts.
        /// </summary>
        public static List<ChartListItemInfo> GetFavoriteCharts(string userIID, string languageCode)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select " + ChartColumns + " from Chart c" + ChartLanguageJoins + " where c.IID in (select CHARTID from MYFAVCHARTS where UserID={2}) order by ChartName",
                languageCode ?? string.Empty, defaultLanguageCode, userIID);
            return dt.Rows.Cast<DataRow>().Select(r => ToListItem(r, userIID)).ToList();
        }

        /// <summary>
        /// The chart's name in the default language; empty for an unknown chart.
        /// </summary>
        public static string GetChartName(string chartIID)
        {
            return FIDbAccess.GetFieldString(FICDbAccess.GetRC1BySQL("select isnull(cl.ChartName,c.ChartName) from Chart c left join ChartLanguage cl on c.IID=cl.ChartIID and cl.LanguageCode={1} where c.IID={0}",
                chartIID, defaultLanguageCode));
        }

        /// <summary>
        /// The chart's note for its viewers, in the language, else as stored.
        /// </summary>
        public static string GetChartNote(string chartIID, string languageCode)
        {
            return FIDbAccess.GetFieldString(FICDbAccess.GetRC1BySQL("select isnull(cl.ChartNote,c.ChartNotes) from Chart c left join ChartLanguage cl on c.IID=cl.ChartIID and cl.LanguageCode={1} where c.IID={0}",
                chartIID, languageCode ?? string.Empty));
        }

        /// <summary>
        /// The chart's internal note, in the language, else as stored.
        /// </summary>
        public static string GetChartInternalNote(string chartIID, string languageCode)
        {
            return FIDbAccess.GetFieldString(FICDbAccess.GetRC1BySQL("select isnull(cl.ChartInternalNote,c.ChartInternalNotes) from Chart c left join ChartLanguage cl on c.IID=cl.ChartIID and cl.LanguageCode={1} where c.IID={0}",
                chartIID, languageCode ?? string.Empty));
        }

        /// <summary>
        /// What the rights check needs of a chart: its level, creator, secret type and class;
        /// null for an unknown chart.
        /// </summary>
        public static MenuData GetChartData(object chartIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select IID,IsPublic,Creater,SecretType,ChartClassIID from Chart where IID={0}", chartIID);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = dt.Rows[0];
            return new MenuData
            {
                IID = FIDbAccess.GetFieldString(row["IID"]),
                Level = FIDbAccess.GetFieldInt(row["IsPublic"], 0),
                Creater = FIDbAccess.GetFieldString(row["Creater"]),
                SecretType = FIDbAccess.GetFieldInt(row["SecretType"], 0),
                ChartClassIID = FIDbAccess.GetFieldString(row["ChartClassIID"]),
            };
        }

        /// <summary>
        /// True when the licence's chart count would be passed by adding newQuantity charts. A
        /// negative licence value means no limit.
        /// </summary>
        public static bool OverstepChatMaxQuantity(long newQuantity)
        {
            int max = FICLicense.MaxCharts;
            if (max < 0)
            {
                return false;
            }
            long count = Convert.ToInt64(FICDbAccess.GetRC1BySQL("select count(1) from Chart"));
            return count + newQuantity > max;
        }

        #endregion

        #region save, copy, delete

        /// <summary>
        /// Saves the chart (a new one or over the stored one): the Chart row, the chart class's
        /// other tables (through its chart operation), its name in the language and, when given,
        /// the target data of its target Y.
        /// </summary>
        public static void SaveChart(BaseChartStructure chart, DataTable targetData, string userIID, string userName, string languageCode)
        {
            ChartItem item = ToChartItem(chart);
            ChartBaseOP op = ChartOPFactory.Create(item);
            op.SaveCheck(item);
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    WriteChart(tran, item, op, userIID, userName, languageCode);
                    DimChart dim = item as DimChart;
                    if (targetData != null && dim != null && dim.TargetY != null)
                    {
                        DynamicYDataOP.DeleteDynamicYData(tran, item.IID);
                        DynamicYDataOP.AddDynamicYData(tran, targetData, dim.TargetY.TargetYMatchFields, DynamicYDataOP.GetDynamicYFields(dim.YS), item.IID);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves a copy of the chart under the new name, category, description and level, as a
        /// new chart of the user or over the chart coverIID. Returns the copy.
        /// </summary>
        public static BaseChartStructure SaveChartAs(Guid chartIID, Guid coverIID, string chartName, Guid categoryIID, string description, int level, Guid userIID, string languageCode)
        {
            ChartItem item = GetChartItem(chartIID.ToString(), userIID.ToString(), languageCode);
            if (item == null)
            {
                throw new ArgumentException("The chart does not exist: " + chartIID);
            }
            ChartBaseOP op = ChartOPFactory.Create(item);
            op.AlterIID(item, coverIID.ToString());
            BaseChartStructure copy = ToBaseChartStructure(item);
            copy.ChartName = chartName;
            copy.ChartDescription = description;
            copy.CategoryID = categoryIID.ToString();
            copy.Level = level;
            copy.Creater = userIID.ToString();
            copy.CreateTime = DateTime.Now;
            SaveChart(copy, null, userIID.ToString(), null, languageCode);
            return copy;
        }

        /// <summary>
        /// Deletes the chart with its other tables, names, containers and favorites, in the given
        /// transaction or in one of its own. With keepContainers the boards keep their containers.
        /// </summary>
        public static void DeleteChart(string chartIID, FIDbTransaction tran, bool keepContainers)
        {
            FISqlTransaction own = tran == null ? BeginFICDbTransaction() : null;
            FIDbTransaction t = tran ?? own;
            try
            {
                ChartItem item = ChartItemFactory.Create(FIDbAccess.GetFieldString(t.GetRC1BySQL("select ChartClassIID from Chart where IID={0}", chartIID)));
                if (item != null)
                {
                    ChartOPFactory.Create(item).OtherInformationDelete(t, chartIID);
                }
                t.ExecSQL("delete from ChartLanguage where ChartIID={0};delete from MYFAVCHARTS where CHARTID={0};delete from GridWidth where ObjectID={0};delete from Chart where IID={0}", chartIID);
                if (!keepContainers)
                {
                    t.ExecSQL("delete from ChartContainer where ChartIID={0}", chartIID);
                }
                if (own != null)
                {
                    own.Commit();
                }
            }
            catch
            {
                if (own != null)
                {
                    own.Rollback();
                }
                throw;
            }
            finally
            {
                if (own != null)
                {
                    own.Dispose();
                }
            }
        }

        private static ChartItem ToChartItem(BaseChartStructure chart)
        {
            ChartItem item = ChartItemFactory.Create(chart.ChartClassIID);
            if (item == null)
            {
                throw new ArgumentException("Unknown chart class: " + chart.ChartClassIID);
            }
            FICUtility.ShadowClone(chart, item);
            if (string.IsNullOrEmpty(item.IID) || item.IID == Guid.Empty.ToString())
            {
                item.IID = Guid.NewGuid().ToString();
                chart.IID = item.IID;
            }
            return item;
        }

        /// <summary>
        /// Replaces the chart's row (its level also in IsPublic, which the lists and rights read); a stored
        /// chart's other tables are changed by its operation's Modify, a new one's added; the creator and
        /// creation time of a stored chart are kept.
        /// </summary>
        private static void WriteChart(FIDbTransaction tran, ChartItem item, ChartBaseOP op, string userIID, string userName, string languageCode)
        {
            DataTable old = tran.GetDataTableBySQL("select Creater,CreateTime from Chart where IID={0}", item.IID);
            string creater = old.Rows.Count > 0 ? FIDbAccess.GetFieldString(old.Rows[0]["Creater"]) : (string.IsNullOrEmpty(item.Creater) ? userIID : item.Creater);
            DateTime created = old.Rows.Count > 0 ? FIDbAccess.GetFieldDateTime(old.Rows[0]["CreateTime"], DateTime.Now) : DateTime.Now;
            if (old.Rows.Count > 0)
            {
                tran.ExecSQL("delete from Chart where IID={0}", item.IID);
            }
            item.Creater = creater;
            EntityStore.Insert(tran, "Chart", item,
                EntityStore.Column("Creater", creater),
                EntityStore.Column("IsPublic", item.Level),
                EntityStore.Column("CreateTime", created),
                EntityStore.Column("ModifyTime", DateTime.Now),
                EntityStore.Column("ModifyUser", userName ?? userIID));
            if (old.Rows.Count > 0)
            {
                op.OtherInformationModify(tran, item);
            }
            else
            {
                op.OtherInformationAdd(tran, item);
            }
            if (!string.IsNullOrEmpty(languageCode))
            {
                tran.ExecSQL("delete from ChartLanguage where ChartIID={0} and LanguageCode={1};insert into ChartLanguage(IID,ChartIID,LanguageCode,ChartName) values({2},{0},{1},{3})",
                    item.IID, languageCode, Guid.NewGuid().ToString(), item.ChartName ?? string.Empty);
            }
        }

        #endregion

        #region the user's own chart settings

        /// <summary>
        /// The user's own settings of the chart (filters, pivot values, levels, axis and refresh
        /// choices), kept as JSON in ChartUserSelfInfo; null when the user has none.
        /// </summary>
        public static ChartUserSelfInfo GetChartUserSelfInfo(string chartIID, string userIID)
        {
            string json = FIDbAccess.GetFieldString(FICDbAccess.GetRC1BySQL("select SelfInfo from ChartUserSelfInfo where ChartIID={0} and UserIID={1}", chartIID, userIID));
            return string.IsNullOrEmpty(json) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ChartUserSelfInfo>(json);
        }

        /// <summary>
        /// Merges the given settings into the user's own ones: every setting that is set (not
        /// null) replaces the stored one, the others are kept. Runs in the given transaction or on
        /// its own.
        /// </summary>
        public static void SaveChartUserSelfInfo(FIDbTransaction tran, ChartUserSelfInfo info, string userIID, string chartIID)
        {
            if (info == null || string.IsNullOrEmpty(userIID) || string.IsNullOrEmpty(chartIID))
            {
                return;
            }
            FIDbAccess db = tran ?? FICDbAccess;
            string json = FIDbAccess.GetFieldString(db.GetRC1BySQL("select SelfInfo from ChartUserSelfInfo where ChartIID={0} and UserIID={1}", chartIID, userIID));
            ChartUserSelfInfo stored = string.IsNullOrEmpty(json) ? new ChartUserSelfInfo() : Newtonsoft.Json.JsonConvert.DeserializeObject<ChartUserSelfInfo>(json);
            if (info.UserChartFilter != null) stored.UserChartFilter = info.UserChartFilter;
            if (info.PivotValues != null) stored.PivotValues = info.PivotValues;
            if (info.Levels != null) stored.Levels = info.Levels;
            if (info.SetYAxisToZero.HasValue) stored.SetYAxisToZero = info.SetYAxisToZero;
            if (info.AutoRefresh.HasValue) stored.AutoRefresh = info.AutoRefresh;
            if (info.UseChartPersonal.HasValue) stored.UseChartPersonal = info.UseChartPersonal;
            if (info.FixedColumnsEnabled.HasValue) stored.FixedColumnsEnabled = info.FixedColumnsEnabled;
            if (info.FixedColumns.HasValue) stored.FixedColumns = info.FixedColumns;
            db.ExecSQL("delete from ChartUserSelfInfo where ChartIID={0} and UserIID={1};insert into ChartUserSelfInfo(ChartIID,UserIID,SelfInfo) values({0},{1},{2})",
                chartIID, userIID, Newtonsoft.Json.JsonConvert.SerializeObject(stored));
        }

        #endregion

        #region grid layouts and favorites

        /// <summary>
        /// Replaces the user's column widths, sorts and order of the grid (a chart or a management
        /// page, by object type).
        /// </summary>
        public static void SaveChartGridLayout(BaseGridWidth[] columns, string userIID, string objectID, string objectType)
        {
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("delete from GridWidth where UserIID={0} and ObjectType={1} and ObjectID={2}", userIID, objectType, objectID);
                    foreach (BaseGridWidth column in columns ?? new BaseGridWidth[0])
                    {
                        tran.ExecSQL("insert into GridWidth(ObjectID,ColumnKey,Width,Sort,OrderIndex,UserIID,ObjectType) values({0},{1},{2},{3},{4},{5},{6})",
                            objectID, column.ColumnKey, column.Width, column.Sort, column.OrderIndex, userIID, objectType);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        public static void DeleteGridWidthByType(string userIID, string objectType, string objectID)
        {
            FICDbAccess.ExecSQL("delete from GridWidth where UserIID={0} and ObjectType={1} and ObjectID={2}", userIID, objectType, objectID);
        }

        public static void SaveFavoriteChart(string userIID, string chartIID, bool isAdd)
        {
            SaveFavorite("MYFAVCHARTS", "UserID", "CHARTID", userIID, chartIID, isAdd);
        }

        public static void SaveFavoriteCharts(string userIID, string[] chartIIDs, bool isAdd)
        {
            foreach (string chartIID in chartIIDs ?? new string[0])
            {
                SaveFavoriteChart(userIID, chartIID, isAdd);
            }
        }

        public static void SaveFavoriteBoard(string userIID, string boardIID, bool isAdd)
        {
            SaveFavorite("MYFAVBOARDS", "UserIID", "BOARDIID", userIID, boardIID, isAdd);
        }

        public static void SaveFavoriteWorkSpace(string userIID, string wspIID, bool isAdd)
        {
            SaveFavorite("MYFAVWORKSPACES", "UserIID", "WORKSPACEIID", userIID, wspIID, isAdd);
        }

        /// <summary>
        /// Adds the object to the user's favorites (once) or takes it off.
        /// </summary>
        private static void SaveFavorite(string table, string userColumn, string objectColumn, string userIID, string objectIID, bool isAdd)
        {
            if (isAdd)
            {
                FICDbAccess.ExecSQL("if not exists(select 1 from " + table + " where " + userColumn + "={0} and " + objectColumn + "={1}) insert into " + table + "(" + userColumn + "," + objectColumn + ") values({0},{1})", userIID, objectIID);
            }
            else
            {
                FICDbAccess.ExecSQL("delete from " + table + " where " + userColumn + "={0} and " + objectColumn + "={1}", userIID, objectIID);
            }
        }

        #endregion

        private static ChartListItemInfo ToListItem(DataRow row, string userIID)
        {
            string level = FIDbAccess.GetFieldString(row["IsPublic"], "0");
            return new ChartListItemInfo
            {
                ID = FIDbAccess.GetFieldString(row["IID"]),
                Name = FIDbAccess.GetFieldString(row["ChartName"]),
                Description = FIDbAccess.GetFieldString(row["ChartDescription"]),
                ChartType = FIDbAccess.GetFieldString(row["ChartClassIID"]),
                Level = level,
                IsPrivate = level == "0",
                Creater = FIDbAccess.GetFieldString(row["Creater"]),
                CreateTime = BoardManager.ToUserTime(userIID, FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue)).ToString("M/d/yyyy h:mm:ss tt"),
            };
        }
    }
}
