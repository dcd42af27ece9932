/*
 * Stores and loads the named row levels of reports: a global default list in the DefaultLevel
 * table and per-report lists in TableRowLevels keyed by RptInnerID. The save methods replace a
 * whole list by removing the old rows and inserting the new ones in one transaction, rolling back
 * and rethrowing on failure. The overload that writes into a transaction owned by the caller does
 * neither. GetActualRowLevels combines both tables with the deepest row level in TableRows to give
 * one entry per level in use. RowLevelComparer lets that list be de-duplicated by Level alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.FrsCalculator
{
    public class RowLevel
    {
        public int Level
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Two levels are equal when their Level numbers match, whatever their Description; a null on
    /// either side is never equal, not even to another null.
    /// </summary>
    public class RowLevelComparer : IEqualityComparer<RowLevel>
    {
        /// <summary>
        /// Shared instance, passed to Distinct in GetActualRowLevels.
        /// </summary>
        public static readonly RowLevelComparer Default = new RowLevelComparer();

        public bool Equals(RowLevel x, RowLevel y)
        {
            return x == null || y == null ? false : x.Level == y.Level;
        }

        public int GetHashCode(RowLevel obj)
        {
            // Hashes on Level only so it agrees with Equals; null hashes to 0.
            return obj == null ? 0 : obj.Level.GetHashCode();
        }
    }

    public static class RowLevelManager
    {
        #region static methods

        public static List<RowLevel> GetDefaultLevels()
        {
            List<RowLevel> ls = new List<RowLevel>();

            // Rows come back ordered by RowLevel, so the list is in level order; no table or no
            // rows gives an empty list.
            DataTable dt = FRPTService.GetDataTableBySQL("select * from DefaultLevel order by RowLevel");
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    RowLevel rl = new RowLevel();
                    rl.Level = RPTPubFun.GetFieldIntValue(r["RowLevel"]);
                    rl.Description = RPTPubFun.GetFieldStringValue(r["Description"]);
                    ls.Add(rl);
                }
            }
            return ls;
        }

        public static void SaveDefaultLevels(List<RowLevel> levels)
        {
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // The whole default list is replaced: truncate, then insert each level; a null
                    // list leaves the table empty after commit.
                    FRPTService.ExecSQL("truncate table DefaultLevel", tran);

                    if (levels != null)
                    {
                        foreach (RowLevel l in levels)
                        {
                            FRPTService.ExecSQL("insert into DefaultLevel(RowLevel,Description) values({0},{1})", tran, new object[] { l.Level, l.Description });
                        }
                    }

                    tran.Commit();
                }
                catch (Exception x)
                {
                    // A failed insert undoes the truncate as well, so the old list survives, and
                    // the exception is passed on.
                    tran.Rollback();
                    throw x;
                }
            }
        }

        public static List<RowLevel> GetRowLevels(string rptid)
        {
            List<RowLevel> ls = new List<RowLevel>();

            DataTable dt = FRPTService.GetDatatable("select * from TableRowLevels where RptInnerID={0} order by RowLevel", rptid);            
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    RowLevel rl = new RowLevel();
                    rl.Level = RPTPubFun.GetFieldIntValue(r["RowLevel"]);
                    rl.Description = RPTPubFun.GetFieldStringValue(r["Description"]);
                    ls.Add(rl);
                }
            }
            return ls;
        }

        public static List<string> GetRowLevelDescrs(string rptid)
        {
            List<string> ss = new List<string>();

            // Descriptions only, in level order; position in this list matches the level numbering
            // the transaction overload of SaveRowLevels uses.
            DataTable dt = FRPTService.GetDatatable("select Description from TableRowLevels where RptInnerID={0} order by RowLevel", rptid);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    ss.Add(RPTPubFun.GetFieldStringValue(r["Description"]));
                }
            }
            return ss;
        }

        public static void SaveRowLevels(string rptid, List<RowLevel> levels)
        {
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // Deletes only this report's rows, then reinserts the given levels with their
                    // own Level values.
                    FRPTService.ExecSQL("delete from TableRowLevels where RptInnerID={0}", tran, new object[] { rptid });

                    if (levels != null)
                    {
                        foreach (RowLevel l in levels)
                        {
                            FRPTService.ExecSQL("insert into TableRowLevels(RptInnerID,RowLevel,Description) values({0},{1},{2})", tran, new object[] { rptid, l.Level, l.Description });
                        }
                    }

                    tran.Commit();
                }
                catch (Exception x)
                {
                    tran.Rollback();
                    throw x;
                }
            }
        }

        /// <summary>
        /// Runs in the caller's transaction and neither commits nor rolls back; level numbers come
        /// from list position, so descrs "Total","Detail" are stored as levels 0 and 1.
        /// </summary>
        public static void SaveRowLevels(string rptid, List<string> descrs, FIDbTransaction tran)
        {
            FRPTService.ExecSQL("delete from TableRowLevels where RptInnerID={0}", tran, new object[] { rptid });

            if (descrs != null)
            {
                int i = 0;
                foreach (string d in descrs)
                {
                    FRPTService.ExecSQL("insert into TableRowLevels(RptInnerID,RowLevel,Description) values({0},{1},{2})", tran, new object[] { rptid, i, d });
                    i++;
                }
            }
        }

        public static List<RowLevel> GetActualRowLevels(string rptid)
        {
            List<RowLevel> ls = new List<RowLevel>();

            // The report's own levels take priority; the global defaults are used only when it has
            // none.
            DataTable dt = FRPTService.GetDatatable("select RowLevel,Description from TableRowLevels where RptInnerID={0} order by RowLevel", rptid);
            if (dt == null || dt.Rows.Count <= 0)
                dt = FRPTService.GetDatatable("select RowLevel,Description from DefaultLevel order by RowLevel");
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    RowLevel rl = new RowLevel();
                    rl.Level = RPTPubFun.GetFieldIntValue(r["RowLevel"]);
                    rl.Description = RPTPubFun.GetFieldStringValue(r["Description"]);
                    ls.Add(rl);
                }
            }

            // max(Level)+1 is the number of levels the report's rows use. With no TableRows rows
            // for the report, max returns DBNull, which reads as 0, so one level is kept.
            dt = FRPTService.GetDatatable("select max(Level) from TableRows where RptInnerID={0}", rptid);
            if (dt != null && dt.Rows.Count > 0)
            {
                int maxlevel = RPTPubFun.GetFieldIntValue(dt.Rows[0][0]) + 1;
                // Trimming cuts by list position, not by Level value. Padding numbers new levels
                // by position and uses the number as text: 3 stored levels and a deepest row at
                // Level 4 give maxlevel 5, so levels 3 and 4 described "3" and "4" are added.
                if (maxlevel < ls.Count)
                    ls.RemoveRange(maxlevel, ls.Count - maxlevel);
                else if (maxlevel > ls.Count)
                {
                    for (int i = ls.Count; i < maxlevel; i++)
                    {
                        RowLevel rl = new RowLevel();
                        rl.Level = i;
                        rl.Description = i.ToString();
                        ls.Add(rl);
                    }
                }
            }

            // Keeps the first entry for each Level: stored levels 0 and 2 with maxlevel 3 get a
            // padded Level 2, which is dropped here in favour of the stored one.
            ls = ls.Distinct<RowLevel>(RowLevelComparer.Default).ToList();

            return ls;
        }

        public static void CloneRowLevels(Guid rptid, Guid destRptid)
        {
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // The destination's rows are cleared first, so the copy replaces rather than
                    // merges; the source query below is issued without the transaction object.
                    FRPTService.ExecSQL("delete from TableRowLevels where RptInnerID={0}", tran, new object[] { destRptid });

                    DataTable dt = FRPTService.GetDataTableBySQL(string.Format("select RowLevel,Description from TableRowLevels where RptInnerID='{0}'", rptid));
                    foreach (DataRow r in dt.Rows)
                    {
                        FRPTService.ExecSQL("insert into TableRowLevels(RptInnerID,RowLevel,Description) values({0},{1},{2})", tran, new object[] { destRptid, r["RowLevel"], r["Description"] });
                    }

                    tran.Commit();
                }
                catch (Exception x)
                {
                    tran.Rollback();
                    throw x;
                }
            }
        }

        #endregion
    }
}
