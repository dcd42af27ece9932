using FI.FIC.Contracts.DataObjects.BaseObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Comments that users post on an object (a chart, by RefType "chart" and the chart IID),
    /// kept in the Comments table of the given database.
    /// </summary>
    public class CommentManager
    {
        private readonly string _ConnectionString;

        public CommentManager(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// The comments on the object, oldest first; PostedOn_Utc is in UTC ticks.
        /// </summary>
        public List<CommentInfo> GetComments(string refID, string refType)
        {
            DataTable tb = new FISqlConnection(_ConnectionString).GetDataTableBySQL("select RefID,RefType,Comments,PostedByID,PostedByName,PostedOn_Utc from Comments where RefID={0} and RefType={1} order by PostedOn_Utc", refID, refType);
            return tb.Rows.Cast<DataRow>().Select(r => new CommentInfo
            {
                RefID = FIDbAccess.GetFieldString(r["RefID"], string.Empty),
                RefType = FIDbAccess.GetFieldString(r["RefType"], string.Empty),
                Comments = FIDbAccess.GetFieldString(r["Comments"], string.Empty),
                PostedByID = FIDbAccess.GetFieldString(r["PostedByID"], string.Empty),
                PostedByName = FIDbAccess.GetFieldString(r["PostedByName"], string.Empty),
                PostedOn_Utc = FIDbAccess.GetFieldInt64(r["PostedOn_Utc"], 0),
            }).ToList();
        }

        /// <summary>
        /// Stores a comment posted now.
        /// </summary>
        public void AddComment(string refType, string refID, string comments, string postedByID, string postedByName)
        {
            new FISqlConnection(_ConnectionString).ExecSQL("insert into Comments(RefID,RefType,Comments,PostedByID,PostedByName,PostedOn_Utc) values({0},{1},{2},{3},{4},{5})",
                refID, refType, comments ?? string.Empty, postedByID ?? string.Empty, postedByName ?? string.Empty, DateTime.UtcNow.Ticks);
        }
    }
}
