using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Boards (table Board, the level in IsPublic, the category in CategoryID) and the chart containers on them (ChartContainer, keyed by BoardID).
    /// Containers without a UserIID are the shared layout; a user's own layout is kept in rows
    /// with that UserIID. Translated names are in BoardLanguage.
    /// </summary>
    public partial class BoardManager : ManagerBase
    {
        private const string SelectContainers = "select * from ChartContainer where BoardID={0} and ";

        /// <summary>
        /// The board with its shared layout; null for an unknown board.
        /// </summary>
        public static BoardStructure GetBoard(string boardIID)
        {
            return GetBoard(null, boardIID, true);
        }

        /// <summary>
        /// The board as the user sees it: the user's own layout when the user has one (containers
        /// whose chart is not on the shared layout are marked Personal), else the shared layout.
        /// With skipUserLayout, or without a user, the shared layout is given. Null for an unknown
        /// board.
        /// </summary>
        public static BoardStructure GetBoard(string userIID, string boardIID, bool skipUserLayout)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from Board where IID={0}", boardIID);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            BoardStructure board = new BoardStructure();
            EntityStore.Fill(dt.Rows[0], board);
            board.IID = FIDbAccess.GetFieldString(dt.Rows[0]["IID"]);
            board.BoardName = FIDbAccess.GetFieldString(dt.Rows[0]["BoardName"]);
            board.Level = FIDbAccess.GetFieldInt(dt.Rows[0]["IsPublic"], 0);
            board.CategoryIID = FIDbAccess.GetFieldString(dt.Rows[0]["CategoryID"], null);
            List<ChartContainer> shared = FICDbAccess.GetObjectsBySQL<ChartContainer>(SelectContainers + "UserIID is null order by ContainerZIndex", boardIID).ToList();
            board.ChartList = shared;
            if (!skipUserLayout && !string.IsNullOrEmpty(userIID))
            {
                List<ChartContainer> own = FICDbAccess.GetObjectsBySQL<ChartContainer>(SelectContainers + "UserIID={1} order by ContainerZIndex", boardIID, userIID).ToList();
                if (own.Count > 0)
                {
                    foreach (ChartContainer container in own)
                    {
                        container.Personal = !shared.Any(m => string.Equals(m.ChartIID, container.ChartIID, StringComparison.OrdinalIgnoreCase));
                    }
                    board.ChartList = own;
                }
            }
            foreach (ChartContainer container in board.ChartList)
            {
                container.BoardIID = board.IID;
            }
            board.Languages = FICDbAccess.GetObjectsBySQL<BoardLanguage>("select * from BoardLanguage where BoardIID={0}", boardIID).ToList();
            return board;
        }

        /// <summary>
        /// Keeps the board's current layout as the user's own: the user's rows are replaced by the
        /// board's containers.
        /// </summary>
        public static void SaveUserContainerPosition(FIDbTransaction tran, BoardStructure board, string userIID)
        {
            if (board == null || string.IsNullOrEmpty(userIID))
            {
                return;
            }
            SaveContainers(tran, board, userIID);
        }

        /// <summary>
        /// Saves the board in the scopes the flags name: Default writes the Board row, its name in
        /// the language and the shared layout; Personal writes the user's own layout. A non-empty
        /// coverIID saves the board over that board. own receives the board as saved. Returns
        /// false when there is nothing to save.
        /// </summary>
        public static bool SaveBoard(FIDbTransaction tran, string userIID, BoardStructure board, ESaveFlags flags, string languageCode, Guid coverIID, ref BoardStructure own)
        {
            own = board;
            if (board == null || flags == ESaveFlags.None)
            {
                return false;
            }
            if (coverIID != Guid.Empty)
            {
                board.IID = coverIID.ToString();
            }
            if (string.IsNullOrEmpty(board.IID) || board.IID == Guid.Empty.ToString())
            {
                board.IID = Guid.NewGuid().ToString();
            }
            FIDbAccess db = tran ?? FICDbAccess;
            if ((flags & ESaveFlags.Default) == ESaveFlags.Default)
            {
                board.ModifyTime = DateTime.Now;
                board.ModifyUser = userIID;
                bool exists = Convert.ToInt32(db.GetRC1BySQL("select count(1) from Board where IID={0}", board.IID)) > 0;
                if (exists)
                {
                    db.ExecSQL("update Board set BoardName={1},BoardDescription={2},CategoryID={3},IsPublic={4},IsShare={5},PublishType={6},SecretType={7},ModifyTime={8},ModifyUser={9} where IID={0}",
                        board.IID, board.BoardName, board.BoardDescription, board.CategoryIID, board.Level, board.IsShare, board.PublishType, board.SecretType, board.ModifyTime, board.ModifyUser);
                }
                else
                {
                    if (string.IsNullOrEmpty(board.Creater))
                    {
                        board.Creater = userIID;
                        board.CreateTime = board.ModifyTime;
                    }
                    InsertBoardRow(db, board);
                }
                if (!string.IsNullOrEmpty(languageCode))
                {
                    db.ExecSQL("delete from BoardLanguage where BoardIID={0} and LanguageCode={1}", board.IID, languageCode);
                    db.ExecSQL("insert into BoardLanguage(IID,BoardIID,LanguageCode,BoardName) values({0},{1},{2},{3})", Guid.NewGuid().ToString(), board.IID, languageCode, board.BoardName);
                }
                SaveContainers(tran, board, null);
            }
            if ((flags & ESaveFlags.Personal) == ESaveFlags.Personal && !string.IsNullOrEmpty(userIID))
            {
                SaveContainers(tran, board, userIID);
            }
            return true;
        }

        /// <summary>
        /// Adds a new board with its shared layout and languages.
        /// </summary>
        public static void tran_AddBoard(FIDbTransaction tran, BoardStructure board)
        {
            FIDbAccess db = tran ?? FICDbAccess;
            InsertBoardRow(db, board);
            if (board.Languages != null)
            {
                foreach (BoardLanguage language in board.Languages)
                {
                    EntityStore.Insert(db, "BoardLanguage", language, EntityStore.Column("BoardIID", board.IID));
                }
            }
            SaveContainers(tran, board, null);
        }

        /// <summary>
        /// Every user's board pins (BoardBorderPin, BoardParamPin in UserDefaultInfo), keyed by
        /// user IID, board IID and the pin type number joined together.
        /// </summary>
        public static Dictionary<string, bool> GetAllPinnedStatus()
        {
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            DataTable dt = FICDbAccess.GetDataTableBySQL("select UserID,ObjectIID,UserDefaultType,ObjectValue from UserDefaultInfo where UserDefaultType in ({0},{1})",
                (int)EMUserDefaultInfoType.BoardBorderPin, (int)EMUserDefaultInfoType.BoardParamPin);
            foreach (DataRow row in dt.Rows)
            {
                string key = FIDbAccess.GetFieldString(row["UserID"]) + FIDbAccess.GetFieldString(row["ObjectIID"]) + FIDbAccess.GetFieldInt(row["UserDefaultType"], 0);
                result[key] = ChartManager.IsTrue(row["ObjectValue"]);
            }
            return result;
        }

        private static void InsertBoardRow(FIDbAccess db, BoardStructure board)
        {
            db.ExecSQL("insert into Board(IID,BoardName,BoardDescription,CategoryID,IsPublic,Creater,CreateTime,ModifyTime,ModifyUser,IsShare,PublishType,SecretType) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})",
                board.IID, board.BoardName, board.BoardDescription, board.CategoryIID, board.Level, board.Creater, board.CreateTime == DateTime.MinValue ? DateTime.Now : board.CreateTime,
                board.ModifyTime == DateTime.MinValue ? DateTime.Now : board.ModifyTime, board.ModifyUser, board.IsShare, board.PublishType, board.SecretType);
        }

        /// <summary>
        /// Replaces the containers of one layout (the shared one for a null user) with the board's
        /// chart list; personal containers go only to a user's layout. Shared containers keep
        /// their IIDs, a user's copies get new ones.
        /// </summary>
        private static void SaveContainers(FIDbTransaction tran, BoardStructure board, string userIID)
        {
            FIDbAccess db = tran ?? FICDbAccess;
            if (userIID == null)
            {
                db.ExecSQL("delete from ChartContainer where BoardID={0} and UserIID is null", board.IID);
            }
            else
            {
                db.ExecSQL("delete from ChartContainer where BoardID={0} and UserIID={1}", board.IID, userIID);
            }
            if (board.ChartList == null)
            {
                return;
            }
            foreach (ChartContainer container in board.ChartList)
            {
                if (userIID == null && container.Personal)
                {
                    continue;
                }
                db.ExecSQL("insert into ChartContainer(IID,BoardID,ChartIID,UserIID,Caption,ContainerTop,ContainerLeft,ContainerWidth,ContainerHeight,ContainerZIndex) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                    userIID == null && !string.IsNullOrEmpty(container.IID) ? container.IID : Guid.NewGuid().ToString(), board.IID, container.ChartIID, userIID, container.Caption, container.ContainerTop, container.ContainerLeft,
                    container.ContainerWidth, container.ContainerHeight, container.ContainerZIndex);
            }
        }
    }
}
