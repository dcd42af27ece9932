using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The board lists and board changes that the FIC services offer: boards of a workspace
    /// (WSPBoard), boards by filter as WorkspaceManager lists workspaces (IsPublic is the level,
    /// 0 being private), the board's pivots and the board's name, copy and deletion. Names and
    /// descriptions are read in the user's language (BoardLanguage), else the default one.
    /// </summary>
    public partial class BoardManager
    {
        private const string BoardColumns = @"b.IID,isnull(isnull(bl.BoardName,bll.BoardName),b.BoardName) as BoardName,
isnull(isnull(bl.BoardDescription,bll.BoardDescription),b.BoardDescription) as BoardDescription,b.Creater,b.CreateTime,b.IsPublic,b.CategoryID";
        private const string BoardLanguageJoins = @" left join BoardLanguage bl on b.IID=bl.BoardIID and bl.LanguageCode={0}
 left join BoardLanguage bll on b.IID=bll.BoardIID and bll.LanguageCode={1}";

        /// <summary>
        /// The boards of the workspace in their order: the shared links and, unless sharedOnly, the
        /// user's own ones; only boards the user may see.
        /// </summary>
        public static List<BoardClient> GetBoardByWSPIID(string wspIID, string userIID, string languageCode, bool sharedOnly = false)
        {
            string sql = "select " + BoardColumns + ",w.BoardIndex,w.Selected from WSPBoard w inner join Board b on b.IID=w.BoardID" + BoardLanguageJoins
                + " where w.WSPID={2} and (w.UserIID is null" + (sharedOnly ? "" : " or w.UserIID={3}") + ")" + WorkspaceManager.SetUserLevelFilter(userIID, "b")
                + " order by w.BoardIndex";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql, languageCode ?? string.Empty, defaultLanguageCode, wspIID, userIID ?? string.Empty);
            var result = new List<BoardClient>();
            foreach (DataRow row in dt.Rows)
            {
                string iid = FIDbAccess.GetFieldString(row["IID"]);
                if (result.Any(b => string.Equals(b.IID, iid, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                var board = new BoardClient
                {
                    BoardIndex = FIDbAccess.GetFieldInt(row["BoardIndex"], 0),
                    Selected = ChartManager.IsTrue(row["Selected"]),
                };
                FillBoard(board, row, userIID);
                result.Add(board);
            }
            return result;
        }

        /// <summary>
        /// The board's list information; null for an unknown board.
        /// </summary>
        public static BoardInfo GetBoardByIID(string boardIID, string userIID, string languageCode)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select " + BoardColumns + " from Board b" + BoardLanguageJoins + " where b.IID={2}", languageCode ?? string.Empty, defaultLanguageCode, boardIID);
            return dt.Rows.Count == 0 ? null : ToBoardInfo(dt.Rows[0], userIID);
        }

        /// <summary>
        /// Boards the user may see, filtered as workspaces are: level (3 for every public level,
        /// -1 for any), category, creator (part of the creator's name) and name (part of it).
        /// </summary>
        public static BoardInfo[] GetBoardsByFilter(string userIID, string groupIID, long level, string creator, string boardName, string languageCode)
        {
            var pars = new List<object> { languageCode ?? string.Empty, defaultLanguageCode };
            string sql = "select " + BoardColumns + " from Board b" + BoardLanguageJoins + " where 1=1" + WorkspaceManager.SetUserLevelFilter(userIID, "b");
            if (level > -1)
            {
                sql += level == 3 ? " and b.IsPublic>{" + pars.Count + "}" : " and b.IsPublic={" + pars.Count + "}";
                pars.Add(level);
            }
            if (!string.IsNullOrEmpty(groupIID))
            {
                sql += " and b.CategoryID={" + pars.Count + "}";
                pars.Add(groupIID);
            }
            DataTable dt = FICDbAccess.GetDataTableBySQL("select s.* from (" + sql + ") s order by s.BoardName", pars.ToArray());
            var users = FICHostEnvironment.GetSimpleUsers(true);
            var result = new List<BoardInfo>();
            foreach (DataRow row in dt.Rows)
            {
                BoardInfo info = ToBoardInfo(row, userIID);
                if (!string.IsNullOrEmpty(boardName) && (info.BoardName ?? string.Empty).IndexOf(boardName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(creator))
                {
                    var user = users == null ? null : users.FirstOrDefault(u => string.Equals(u.IID, info.Creater, StringComparison.OrdinalIgnoreCase));
                    if (user == null || (user.DisplayName ?? string.Empty).IndexOf(creator, StringComparison.Ordinal) < 0)
                    {
                        continue;
                    }
                }
                result.Add(info);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The boards that a board may be saved over: for level 0 only the user's own ones.
        /// </summary>
        public static BoardInfo[] GetBoardSaveAsList(string userIID, string groupIID, long level, string creator, string boardName, string languageCode)
        {
            return GetBoardsByFilter(userIID, groupIID, level, creator, boardName, languageCode)
                .Where(b => level != 0 || string.Equals(b.Creater, userIID, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// The board's pivots in order, with their captions in the user's language
        /// (BoardPivotLanguage), else the stored ones. In a workspace, a pivot that one of the
        /// workspace's pivots drives for the board (WorkspacePivotRelation, shared or the user's
        /// own, as GetWorkspacePivots reads them) is left out: the workspace pivot sets it.
        /// </summary>
        public static List<BoardPivots> GetBoardPivots(string boardIID, string userIID, string wspIID, string languageCode)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL(@"select p.IID,p.BoardIID,isnull(pl.Caption,p.Caption) as Caption,p.DefaultValue,p.OrderIndex from BoardPivot p
 left join BoardPivotLanguage pl on pl.BoardPivotIID=p.IID and pl.LanguageCode={1} where p.BoardIID={0}
 and not exists(select 1 from WorkspacePivotRelation r inner join WorkspacePivot w on w.IID=r.WorkspacePivotIID
 where w.WorkspaceIID={2} and r.BoardIID={0} and r.BoardPivotIID=p.IID and (r.UserIID is null or r.UserIID={3})) order by p.OrderIndex",
                boardIID, languageCode ?? string.Empty, wspIID ?? string.Empty, userIID ?? string.Empty);
            return dt.Rows.Cast<DataRow>().Select(r => new BoardPivots
            {
                IID = FIDbAccess.GetFieldString(r["IID"]),
                BoardIID = FIDbAccess.GetFieldString(r["BoardIID"]),
                Caption = FIDbAccess.GetFieldString(r["Caption"]),
                DefaultValue = FIDbAccess.GetFieldString(r["DefaultValue"]),
                OrderIndex = FIDbAccess.GetFieldInt(r["OrderIndex"], 0),
            }).ToList();
        }

        /// <summary>
        /// Saves a copy of the board under the name, description, category and level of data
        /// (keys BoardName, BoardDescription, CategoryID, IsPublic), or over the board coverIID.
        /// With infoOnly the copy gets no charts. The copy belongs to the user.
        /// </summary>
        public static BoardStructure SaveBoardAs(FIDbTransaction tran, string userIID, BoardStructure board, Dictionary<string, string> data, Guid coverIID, string languageCode, bool infoOnly)
        {
            if (board == null)
            {
                throw new ArgumentNullException("board");
            }
            string value;
            if (data.TryGetValue("BoardName", out value)) board.BoardName = value;
            if (data.TryGetValue("BoardDescription", out value)) board.BoardDescription = value;
            if (data.TryGetValue("CategoryID", out value)) board.CategoryIID = value;
            if (data.TryGetValue("IsPublic", out value)) board.Level = Convert.ToInt32(value);
            board.IID = coverIID == Guid.Empty ? Guid.NewGuid().ToString() : coverIID.ToString();
            board.Creater = userIID;
            board.CreateTime = DateTime.Now;
            board.Languages = null;
            if (infoOnly || board.ChartList == null)
            {
                board.ChartList = new List<ChartContainer>();
            }
            foreach (ChartContainer container in board.ChartList)
            {
                container.IID = Guid.NewGuid().ToString();
                container.BoardIID = board.IID;
            }
            BoardStructure saved = null;
            SaveBoard(tran, userIID, board, ESaveFlags.Default, languageCode, Guid.Empty, ref saved);
            return saved;
        }

        /// <summary>
        /// Renames the board, in the given languages and in the user's language.
        /// </summary>
        public static void SaveBoardInfo(string boardIID, string boardName, string boardDescription, BoardLanguage[] languages, string categoryIID, string languageCode, string userIID)
        {
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("update Board set BoardName={1},BoardDescription={2},CategoryID={3},ModifyTime={4},ModifyUser={5} where IID={0}",
                        boardIID, boardName ?? string.Empty, boardDescription ?? string.Empty, categoryIID, DateTime.Now, userIID);
                    var names = new List<BoardLanguage>(languages ?? new BoardLanguage[0]);
                    if (!string.IsNullOrEmpty(languageCode) && !names.Any(l => string.Equals(l.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase)))
                    {
                        names.Add(new BoardLanguage { LanguageCode = languageCode, BoardName = boardName, BoardDescription = boardDescription });
                    }
                    foreach (BoardLanguage language in names.Where(l => !string.IsNullOrEmpty(l.LanguageCode)))
                    {
                        tran.ExecSQL("delete from BoardLanguage where BoardIID={0} and LanguageCode={1};insert into BoardLanguage(IID,BoardIID,LanguageCode,BoardName,BoardDescription) values({2},{0},{1},{3},{4})",
                            boardIID, language.LanguageCode, Guid.NewGuid().ToString(), language.BoardName ?? string.Empty, language.BoardDescription ?? string.Empty);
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
        /// Deletes the board with its layouts, names, pivots and workspace links, in the given
        /// transaction or in one of its own.
        /// </summary>
        public static void DeleteBoard(FIDbTransaction tran, string boardIID)
        {
            const string sql = @"delete from ChartContainer where BoardID={0};
delete from BoardLanguage where BoardIID={0};
delete from BoardPivotLanguage where BoardIID={0};
delete from BoardChartPivot where BoardPivotIID in (select IID from BoardPivot where BoardIID={0});
delete from BoardPivot where BoardIID={0};
delete from WSPBoard where BoardID={0};
delete from MYFAVBOARDS where BOARDIID={0};
delete from Board where IID={0}";
            if (tran != null)
            {
                tran.ExecSQL(sql, boardIID);
                return;
            }
            using (FISqlTransaction own = BeginFICDbTransaction())
            {
                try
                {
                    own.ExecSQL(sql, boardIID);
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
        /// The charts on the board's shared layout.
        /// </summary>
        public static string[] GetChartIIDsOfBoard(string boardIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select distinct ChartIID from ChartContainer where BoardID={0} and UserIID is null", boardIID);
            return dt.Rows.Cast<DataRow>().Select(r => FIDbAccess.GetFieldString(r[0])).ToArray();
        }

        /// <summary>
        /// What the rights check needs of a board: its level, creator and secret type; null for
        /// an unknown board.
        /// </summary>
        public static MenuData GetBoardData(object boardIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select IID,IsPublic,Creater,SecretType from Board where IID={0}", boardIID);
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
            };
        }

        private static void FillBoard(Board board, DataRow row, string userIID)
        {
            board.IID = FIDbAccess.GetFieldString(row["IID"]);
            board.BoardName = FIDbAccess.GetFieldString(row["BoardName"]);
            board.BoardDescription = FIDbAccess.GetFieldString(row["BoardDescription"]);
            board.Creater = FIDbAccess.GetFieldString(row["Creater"]);
            board.Level = FIDbAccess.GetFieldString(row["IsPublic"], "0");
            board.IsPrivate = board.Level == "0";
            board.CreateTime = ToUserTime(userIID, FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue)).ToString("M/d/yyyy h:mm:ss tt");
        }

        private static BoardInfo ToBoardInfo(DataRow row, string userIID)
        {
            DateTime created = ToUserTime(userIID, FIDbAccess.GetFieldDateTime(row["CreateTime"], DateTime.MinValue));
            string level = FIDbAccess.GetFieldString(row["IsPublic"], "0");
            return new BoardInfo
            {
                IID = FIDbAccess.GetFieldString(row["IID"]),
                BoardName = FIDbAccess.GetFieldString(row["BoardName"]),
                BoardDescription = FIDbAccess.GetFieldString(row["BoardDescription"]),
                Creater = FIDbAccess.GetFieldString(row["Creater"]),
                CreateTimeValue = created,
                CreateTime = created.ToString("M/d/yyyy h:mm:ss tt"),
                Level = level,
                IsPrivate = level == "0",
            };
        }

        /// <summary>
        /// A stored time shown in the user's time zone; unchanged for an unknown user.
        /// </summary>
        internal static DateTime ToUserTime(string userIID, DateTime time)
        {
            FICUserInfo user = string.IsNullOrEmpty(userIID) ? null : FICHostEnvironment.GetUserByIID(userIID);
            if (user == null || time == DateTime.MinValue)
            {
                return time;
            }
            return FICUtility.GetUserDisplayDateTime(FICUtility.GetUserTimeZone(user.UserTimeZone), time, false);
        }
    }
}
