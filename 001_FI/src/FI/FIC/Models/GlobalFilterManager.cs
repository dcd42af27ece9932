/*
 * Reads and writes global filters and the filter authorizations of users and user groups in the
 * FIC database. Reads go through Db, which fetches ManagerBase.FICDbAccess on each access. Writes
 * that change several rows run in a transaction from ManagerBase.BeginFICDbTransaction. The public
 * ForGroup and ForUser methods only choose the DBObjectType and pass on to three private workers.
 * Reads left-join the authorizations, so a filter without one still appears. A save first deletes
 * every authorization of the object and then inserts the new ones. DeleteGlobalFilter can join a
 * transaction the caller already holds.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The global filters, and the values that a user or a user group is given for them: for
    /// every global filter (GlobalFilterAuthorize) and for every own filter of a data table
    /// (TableFilterAuthorize, the TableFilter rows that are not global). An authorization is kept
    /// by object (the user or group IID) and object type (DBObjectType).
    /// </summary>
    public static class GlobalFilterManager
    {
        /// <summary>
        /// No access object is held by the class, so each use of Db reads ManagerBase.FICDbAccess
        /// at that moment.
        /// </summary>
        private static FIDbAccess Db
        {
            get { return ManagerBase.FICDbAccess; }
        }

        #region global filters

        public static GlobalFilter[] GetGlobalFilter()
        {
            return Db.GetObjectsBySQL<GlobalFilter>("select * from GlobalFilter order by FilterName");
        }

        /// <summary>
        /// Adds the filter when its IID is not stored yet, otherwise updates it (the creator is
        /// kept).
        /// </summary>
        public static void SaveGlobalFilter(GlobalFilter filter)
        {
            // A null filter, or a name that is empty or only whitespace, throws before any SQL
            // runs.
            if (filter == null || string.IsNullOrWhiteSpace(filter.FilterName))
            {
                throw new ArgumentException("The global filter needs a name.");
            }
            // This is one upsert keyed by IID. The update list leaves out Creater, so the creator
            // written by the first insert stays. An empty PluginID is stored as DBNull, and a null
            // Description or Creater is stored as an empty string.
            Db.ExecSQL("if exists(select 1 from GlobalFilter where IID={0}) "
                + "update GlobalFilter set FilterName={1},Description={2},FilterType={3},FilterDataType={4},PluginID={5} where IID={0} "
                + "else insert into GlobalFilter(IID,FilterName,Description,FilterType,FilterDataType,PluginID,Creater) values({0},{1},{2},{3},{4},{5},{6})",
                filter.IID, filter.FilterName, filter.Description ?? string.Empty, (int)filter.FilterType, (int)filter.FilterDataType,
                string.IsNullOrEmpty(filter.PluginID) ? (object)DBNull.Value : filter.PluginID, filter.Creater ?? string.Empty);
        }

        /// <summary>
        /// Deletes the filter with its authorizations, in the given transaction or in one of its
        /// own. A filter that data tables still use is refused unless force is set; with force the
        /// uses are removed too.
        /// </summary>
        public static void DeleteGlobalFilter(string iid, FISqlTransaction tran, bool force)
        {
            // The method opens its own transaction only when the caller passes none. Otherwise own
            // stays null, and commit, rollback and dispose are left to the caller.
            FISqlTransaction own = tran == null ? ManagerBase.BeginFICDbTransaction() : null;
            FISqlTransaction t = tran ?? own;
            try
            {
                // The check runs only without force. The refusal is thrown inside the try, so an
                // own transaction is rolled back before the exception leaves.
                if (!force && Convert.ToInt32(t.GetRC1BySQL("select count(1) from TableFilter where IsGlobal=1 and GlobalFilterID={0}", iid)) > 0)
                {
                    throw new InvalidOperationException("The global filter is used by data tables.");
                }
                // The three deletes run as one batch in t: first the data tables' uses of the
                // filter, then its authorizations, then the filter itself.
                t.ExecSQL("delete from TableFilter where IsGlobal=1 and GlobalFilterID={0};"
                    + "delete from GlobalFilterAuthorize where FilterIID={0};"
                    + "delete from GlobalFilter where IID={0}", iid);
                // A caller's transaction is not committed here, so the deletes take effect only
                // when the caller commits.
                if (own != null)
                {
                    own.Commit();
                }
            }
            catch
            {
                // Only the own transaction is rolled back. The exception is rethrown either way,
                // so a caller holding tran must roll back its own.
                if (own != null)
                {
                    own.Rollback();
                }
                throw;
            }
            finally
            {
                // Dispose runs after commit or rollback on both paths, and only for the
                // transaction opened here.
                if (own != null)
                {
                    own.Dispose();
                }
            }
        }

        #endregion

        #region authorizations

        public static GlobalFilterAuthorize[] GetGlobalFilterAuthorizeForGroup(string userGroupIID)
        {
            // The four getters and two savers differ only in the object type they pass, User or
            // UserGroup.
            return GetGlobalFilterAuthorize(userGroupIID, DBObjectType.UserGroup);
        }

        public static GlobalFilterAuthorize[] GetGlobalFilterAuthorizeForUser(string userIID)
        {
            return GetGlobalFilterAuthorize(userIID, DBObjectType.User);
        }

        public static TableFilterAuthorize[] GetTableFilterAuthorizeForGroup(string userGroupIID, string tableIID)
        {
            return GetTableFilterAuthorize(userGroupIID, DBObjectType.UserGroup, tableIID);
        }

        public static TableFilterAuthorize[] GetTableFilterAuthorizeForUser(string userIID, string tableIID)
        {
            return GetTableFilterAuthorize(userIID, DBObjectType.User, tableIID);
        }

        public static void SaveGlobalFilterAuthorizeForGroup(string userGroupIID, GlobalFilterAuthorize[] globalFilter, TableFilterAuthorize[] tableFilter)
        {
            SaveAuthorize(userGroupIID, DBObjectType.UserGroup, globalFilter, tableFilter);
        }

        public static void SaveGlobalFilterAuthorizeForUser(string userIID, GlobalFilterAuthorize[] globalFilter, TableFilterAuthorize[] tableFilter)
        {
            SaveAuthorize(userIID, DBObjectType.User, globalFilter, tableFilter);
        }

        /// <summary>
        /// Every global filter, with the condition and value given to the object (empty when none
        /// is given).
        /// </summary>
        private static GlobalFilterAuthorize[] GetGlobalFilterAuthorize(string objectIID, DBObjectType objectType)
        {
            // The object conditions sit in the join's ON clause and not in a WHERE clause, so
            // global filters with no authorization for the object still come back, with null
            // condition and value.
            DataTable tb = Db.GetDataTableBySQL("select g.IID,g.FilterName,g.FilterType,g.FilterDataType,g.PluginID,a.FilterCondition,a.FilterValue from GlobalFilter g "
                + "left join GlobalFilterAuthorize a on a.FilterIID=g.IID and a.ObjectIID={0} and a.ObjectType={1} order by g.FilterName", objectIID, (int)objectType);
            // Null columns become an empty string, or 0 cast to the enum, so an unauthorized
            // filter has an empty FilterCondition and FilterValue.
            return tb.Rows.Cast<DataRow>().Select(r => new GlobalFilterAuthorize
            {
                IID = FIDbAccess.GetFieldString(r["IID"], string.Empty),
                FilterName = FIDbAccess.GetFieldString(r["FilterName"], string.Empty),
                FilterType = (FilterType)FIDbAccess.GetFieldInt(r["FilterType"], 0),
                FilterDataType = (DBDataType)FIDbAccess.GetFieldInt(r["FilterDataType"], 0),
                PluginID = FIDbAccess.GetFieldString(r["PluginID"], string.Empty),
                FilterCondition = FIDbAccess.GetFieldString(r["FilterCondition"], string.Empty),
                FilterValue = FIDbAccess.GetFieldString(r["FilterValue"], string.Empty),
            }).ToArray();
        }

        /// <summary>
        /// The own filters of the data table, with the condition and value given to the object.
        /// </summary>
        private static TableFilterAuthorize[] GetTableFilterAuthorize(string objectIID, DBObjectType objectType, string tableIID)
        {
            // Only the table's non-global filters are listed. The join also matches DataTableIID
            // to the filter's own table, so an authorization stored under another table does not
            // attach.
            DataTable tb = Db.GetDataTableBySQL("select f.IID,f.FieldName,f.FilterName,f.FilterType,f.FilterDataType,f.PluginID,a.FilterCondition,a.FilterValue from TableFilter f "
                + "left join TableFilterAuthorize a on a.FilterIID=f.IID and a.DataTableIID=f.DataTableID and a.ObjectIID={0} and a.ObjectType={1} "
                + "where f.DataTableID={2} and f.IsGlobal=0 order by f.FilterName", objectIID, (int)objectType, tableIID);
            return tb.Rows.Cast<DataRow>().Select(r => new TableFilterAuthorize
            {
                IID = FIDbAccess.GetFieldString(r["IID"], string.Empty),
                FieldName = FIDbAccess.GetFieldString(r["FieldName"], string.Empty),
                FilterName = FIDbAccess.GetFieldString(r["FilterName"], string.Empty),
                FilterType = (FilterType)FIDbAccess.GetFieldInt(r["FilterType"], 0),
                FilterDataType = (DBDataType)FIDbAccess.GetFieldInt(r["FilterDataType"], 0),
                PluginID = FIDbAccess.GetFieldString(r["PluginID"], string.Empty),
                FilterCondition = FIDbAccess.GetFieldString(r["FilterCondition"], string.Empty),
                FilterValue = FIDbAccess.GetFieldString(r["FilterValue"], string.Empty),
            }).ToArray();
        }

        /// <summary>
        /// Replaces all authorizations of the object. A filter given with neither a condition nor
        /// a value is left unauthorized. The data table of a table filter is read from TableFilter.
        /// </summary>
        private static void SaveAuthorize(string objectIID, DBObjectType objectType, GlobalFilterAuthorize[] globalFilter, TableFilterAuthorize[] tableFilter)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    // Both kinds of authorization are deleted first, so a save replaces the whole
                    // set. For example, saving one authorized global filter leaves exactly that
                    // one row for the object.
                    tran.ExecSQL("delete from GlobalFilterAuthorize where ObjectIID={0} and ObjectType={1};delete from TableFilterAuthorize where ObjectIID={0} and ObjectType={1}", objectIID, (int)objectType);
                    // A null array is treated as empty, so passing null for both arrays just
                    // clears the object's authorizations.
                    foreach (GlobalFilterAuthorize g in globalFilter ?? new GlobalFilterAuthorize[0])
                    {
                        // An entry whose condition and value are both null or empty is skipped.
                        // Because of the delete above, that removes any authorization the filter
                        // had.
                        if (string.IsNullOrEmpty(g.FilterCondition) && string.IsNullOrEmpty(g.FilterValue))
                        {
                            continue;
                        }
                        tran.ExecSQL("insert into GlobalFilterAuthorize(ObjectIID,ObjectType,FilterIID,FilterCondition,FilterValue) values({0},{1},{2},{3},{4})",
                            objectIID, (int)objectType, g.IID, g.FilterCondition ?? string.Empty, g.FilterValue ?? string.Empty);
                    }
                    foreach (TableFilterAuthorize f in tableFilter ?? new TableFilterAuthorize[0])
                    {
                        if (string.IsNullOrEmpty(f.FilterCondition) && string.IsNullOrEmpty(f.FilterValue))
                        {
                            continue;
                        }
                        // The insert selects from TableFilter, so DataTableIID comes from the
                        // stored filter. A filter IID that is not in TableFilter inserts nothing
                        // and raises no error.
                        tran.ExecSQL("insert into TableFilterAuthorize(ObjectIID,ObjectType,DataTableIID,FilterIID,FilterCondition,FilterValue) select {0},{1},DataTableID,IID,{3},{4} from TableFilter where IID={2}",
                            objectIID, (int)objectType, f.IID, f.FilterCondition ?? string.Empty, f.FilterValue ?? string.Empty);
                    }
                    // Commit comes only after every insert. Any failure rolls back the deletes as
                    // well, so the old authorizations stay.
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        #endregion
    }
}
