/*
 * Answers the package pages: it lists exportable objects and kept packages, works out which
 * objects travel together, and deletes packages with or without their objects. ObjectTables gives
 * each kind's select with a {0} slot for the where condition, and ToDetailModel turns one select
 * per kind into a PackageDetailModel. GetReferenceObjectsRecursion walks the References table
 * breadth-first through GetDirectReferences, and Add keeps each IID only once.
 * PurgePackageAndObjects hands each object to DeleteObject, which calls the manager of that kind,
 * and takes it off PackageList. It removes the PackageInfo row only once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models
{
    /// <summary>
    /// The package management that the FIC services offer: the exportable objects, the packages
    /// kept (PackageInfo) and their objects (PackageList), the objects that objects refer to (as
    /// ExtendedPackage finds them), and removing packages with their objects.
    /// </summary>
    public partial class PackageManager
    {
        /// <summary>
        /// Tables of the objects of each kind, as the export page lists them.
        /// </summary>
        private static readonly KeyValuePair<BusinessObjectType, string>[] ObjectTables = new[]
        {
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.WorkSpace, "select * from WorkSpace where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.Board, "select * from Board where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.Chart, "select * from Chart where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.MessageType, "select * from MessageType where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.DataTable, "select IID,DataTableName,Description,[Type],DTTypeIID,Creater,CreateTime from DataTable where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.DataConnection, "select * from DataConnection where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.Plugin, "select * from Plugin where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.GlobalFilter, "select * from GlobalFilter where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.DataTableCacheSchedule, "select * from DataTableCacheSchedule where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.Snapshot, "select * from Snapshots where {0}"),
            new KeyValuePair<BusinessObjectType, string>(BusinessObjectType.ColorScheme, "select * from ColorScheme where {0}"),
        };

        #region lists

        /// <summary>
        /// Every object that may go into a package, by kind.
        /// </summary>
        public PackageDetailModel GetExportObjects(string userIID, string languageCode)
        {
            // "1=1" fills the {0} slot of each kind's select, so every row of every kind is read.
            return ToDetailModel(kind => FICDbAccess.GetDataTableBySQL(string.Format(kind.Value, "1=1")));
        }

        /// <summary>
        /// The packages that were imported, newest first.
        /// </summary>
        public DataTable GetImportedPackageList()
        {
            return FICDbAccess.GetDataTableBySQL("select * from PackageInfo where PackageDirection={0} order by ImportTime desc", (int)EMPackageDirection.Import);
        }

        /// <summary>
        /// The packages kept, imported or exported, newest first.
        /// </summary>
        public DataTable GetPackageList(string userIID)
        {
            return FICDbAccess.GetDataTableBySQL("select * from PackageInfo order by CreateTime desc");
        }

        /// <summary>
        /// The objects that came with the package, by kind.
        /// </summary>
        public PackageDetailModel GetObjectsInImportedPackage(string packageIID, string languageCode)
        {
            // string.Format puts the condition text into the slot without parsing it again, so its
            // {0} and {1} reach the database call as parameters. For a snapshot the query becomes
            // "select * from Snapshots where ID in (select ObjectIID from PackageList where
            // PackageIID={0} and ObjectType={1})".
            return ToDetailModel(kind => FICDbAccess.GetDataTableBySQL(string.Format(kind.Value,
                ObjectKeyColumn(kind.Key) + " in (select ObjectIID from PackageList where PackageIID={0} and ObjectType={1})"), packageIID, (int)kind.Key));
        }

        /// <summary>
        /// The logo of the package that the object came with; null when it came with none.
        /// </summary>
        public string GetPackageLogoICO(int level, string objectIID, int objectType)
        {
            // When several imported packages list the object, ordering by ImportTime desc with top
            // 1 picks the logo of the newest import.
            object logo = FICDbAccess.GetRC1BySQL("select top 1 p.LogoICO from PackageInfo p inner join PackageList l on l.PackageIID=p.IID where l.ObjectIID={0} and l.ObjectType={1} order by p.ImportTime desc", objectIID, objectType);
            // No row and a DBNull logo both give null.
            return logo == null || Convert.IsDBNull(logo) ? null : Convert.ToString(logo);
        }

        #endregion

        #region references

        /// <summary>
        /// The objects given with every object that they refer to, directly or through others
        /// (a workspace its boards and pivot sources, a board its charts, a chart its data table,
        /// messages and color scheme, a data table its data tables, connections, plugins and
        /// global filters, ...).
        /// </summary>
        public Dictionary<BusinessObjectType, List<string>> GetReferenceObjectsRecursion(Dictionary<BusinessObjectType, List<string>> objects, FISqlTransaction tran)
        {
            // The result maps each kind to the IIDs found, and the given objects are included too,
            // since they are queued like any reference.
            var result = new Dictionary<BusinessObjectType, List<string>>();
            var pending = new Queue<KeyValuePair<BusinessObjectType, string>>();
            foreach (var kind in objects)
            {
                foreach (string iid in kind.Value)
                {
                    pending.Enqueue(new KeyValuePair<BusinessObjectType, string>(kind.Key, iid));
                }
            }
            // Work proceeds breadth-first. A workspace W is added first, then its boards, then
            // their charts, then those charts' data tables, and so on until the queue is empty.
            while (pending.Count > 0)
            {
                var item = pending.Dequeue();
                // Add returns false for an IID already kept, whatever its case. Such an object is
                // not expanded again, which ends cycles: chart A drilling down to chart B that
                // drills back to A stops when A comes off the queue a second time.
                if (!Add(result, item.Key, item.Value))
                {
                    continue;
                }
                foreach (var reference in GetDirectReferences(item.Key, item.Value))
                {
                    pending.Enqueue(reference);
                }
            }
            return result;
        }

        /// <summary>
        /// The objects that the object refers to (itself included) that none of the other
        /// selected objects needs, so they can be dropped from a package with it.
        /// </summary>
        public Dictionary<BusinessObjectType, List<string>> GetReferenceObjectsButNotInOtherObjectsReference(BusinessObjectType type, Guid iid, Dictionary<BusinessObjectType, List<string>> selected)
        {
            // Passing null as the transaction here means the walk reads outside any transaction.
            var own = GetReferenceObjectsRecursion(new Dictionary<BusinessObjectType, List<string>> { { type, new List<string> { iid.ToString() } } }, null);
            var others = new Dictionary<BusinessObjectType, List<string>>();
            foreach (var kind in selected ?? new Dictionary<BusinessObjectType, List<string>>())
            {
                // The object itself is taken out of the other selections, so its own references
                // cannot count as needed by the others.
                others[kind.Key] = kind.Value.Where(v => !(kind.Key == type && string.Equals(v, iid.ToString(), StringComparison.OrdinalIgnoreCase))).ToList();
            }
            // Suppose charts A and B are selected and both use data table D. For A, own is
            // {Chart:[A], DataTable:[D]}, others is {Chart:[B]}, and needed is {Chart:[B],
            // DataTable:[D]}, so the result is {Chart:[A]}.
            var needed = GetReferenceObjectsRecursion(others, null);
            var result = new Dictionary<BusinessObjectType, List<string>>();
            foreach (var kind in own)
            {
                List<string> keep;
                needed.TryGetValue(kind.Key, out keep);
                // An IID stays only when no other selected object reaches it. If B drills down to
                // A, A is in needed, so even A itself drops out of the result.
                var rest = kind.Value.Where(v => keep == null || !keep.Contains(v, StringComparer.OrdinalIgnoreCase)).ToList();
                if (rest.Count > 0)
                {
                    result[kind.Key] = rest;
                }
            }
            return result;
        }

        /// <summary>
        /// What each kind of object refers to: the kind found and the query giving its IIDs from
        /// the object's IID.
        /// </summary>
        private static readonly Tuple<BusinessObjectType, BusinessObjectType, string>[] References = new[]
        {
            Tuple.Create(BusinessObjectType.WorkSpace, BusinessObjectType.Board, "select distinct BoardID from WSPBoard where UserIID is null and WSPID={0}"),
            Tuple.Create(BusinessObjectType.WorkSpace, BusinessObjectType.Plugin, "select distinct DataSoruceIID from WorkspacePivot where WorkspaceIID={0} and DataSoruceIID is not null"),
            Tuple.Create(BusinessObjectType.Board, BusinessObjectType.Chart, "select distinct ChartIID from ChartContainer where UserIID is null and BoardID={0}"),
            Tuple.Create(BusinessObjectType.Chart, BusinessObjectType.DataTable, "select DataTableIID from Chart where IID={0} and DataTableIID is not null"),
            Tuple.Create(BusinessObjectType.Chart, BusinessObjectType.Chart, "select DestChartIID from DrillDown where ChartIID={0} and DestChartIID is not null"),
            Tuple.Create(BusinessObjectType.Chart, BusinessObjectType.MessageType, "select distinct MessageID from SubscribeMessage where ChartID={0}"),
            Tuple.Create(BusinessObjectType.Chart, BusinessObjectType.ColorScheme, "select distinct StringValue from ChartPropertyValue where ChartIID={0} and PropertyName='ColorScheme' and isnull(StringValue,'')<>''"),
            Tuple.Create(BusinessObjectType.MessageType, BusinessObjectType.DataTable, "select DataTableID from MessageType where IID={0} and DataTableID is not null"),
            Tuple.Create(BusinessObjectType.MessageType, BusinessObjectType.Plugin, "select distinct PluginIID from MessageFilter where MessageIID={0} and PluginIID is not null"),
            Tuple.Create(BusinessObjectType.DataTable, BusinessObjectType.DataTable, "select RelationTableIID from TableRelation where MasterTableIID={0} union select SelectedDataTableIID from TransformationTable where ContactIID={0}"),
            Tuple.Create(BusinessObjectType.DataTable, BusinessObjectType.DataConnection, "select ConnectionID from DataTable where IID={0} and ConnectionID is not null"),
            Tuple.Create(BusinessObjectType.DataTable, BusinessObjectType.Plugin, "select PluginID from TableFilter where DataTableID={0} and IsGlobal=0 union select DataSourceID from TableParams where DTIID={0} union select PluginIID from TableField where DataTableID={0} and PluginIID is not null"),
            Tuple.Create(BusinessObjectType.DataTable, BusinessObjectType.GlobalFilter, "select distinct GlobalFilterID from TableFilter where DataTableID={0} and IsGlobal=1"),
            Tuple.Create(BusinessObjectType.GlobalFilter, BusinessObjectType.Plugin, "select PluginID from GlobalFilter where IID={0} and PluginID is not null"),
            Tuple.Create(BusinessObjectType.Snapshot, BusinessObjectType.DataTable, "select SourceDT from Snapshots where [ID]={0}"),
            Tuple.Create(BusinessObjectType.DataTableCacheSchedule, BusinessObjectType.DataConnection, "select ConnectionIID from DataTableCacheSchedule where IID={0}"),
        };

        /// <summary>
        /// The iterator is lazy: each reference query runs only as the caller enumerates, one per
        /// References entry whose first item is the given kind.
        /// </summary>
        private static IEnumerable<KeyValuePair<BusinessObjectType, string>> GetDirectReferences(BusinessObjectType type, string iid)
        {
            foreach (var reference in References.Where(r => r.Item1 == type))
            {
                // Only the first column of each row is read, and it is taken as the IID of the
                // kind in Item2.
                foreach (DataRow row in FICDbAccess.GetDataTableBySQL(reference.Item3, iid).Rows)
                {
                    string found = FIDbAccess.GetFieldString(row[0]);
                    // Values that FICUtility.StringIsNullOrGuidEmpty accepts are skipped, so null
                    // columns and empty Guids never enter the walk.
                    if (!FICUtility.StringIsNullOrGuidEmpty(found))
                    {
                        yield return new KeyValuePair<BusinessObjectType, string>(reference.Item2, found);
                    }
                }
            }
        }

        #endregion

        #region checks and removal

        /// <summary>
        /// Of the objects ("type_iid"), those that other packages brought too, with those
        /// packages' names; removing them would take them from the other packages.
        /// </summary>
        public DataTable CheckBeforePurgePackageObjects(string packageIID, List<string> objects)
        {
            // Each row of the result names one object and one other package that also lists it; an
            // object listed by three other packages gives three rows.
            DataTable result = new DataTable();
            result.Columns.Add("ObjectType", typeof(int));
            result.Columns.Add("ObjectIID", typeof(string));
            result.Columns.Add("PackageName", typeof(string));
            foreach (string key in objects ?? new List<string>())
            {
                // The key is split at its first '_': "n_abc" gives type n and IID "abc". A key
                // with no '_', or one that starts with it, is skipped.
                int split = key.IndexOf('_');
                if (split <= 0)
                {
                    continue;
                }
                int type = int.Parse(key.Substring(0, split));
                string iid = key.Substring(split + 1);
                // Rows of the package being purged are excluded by p.IID<>{2}, so only other
                // packages are reported.
                foreach (DataRow row in FICDbAccess.GetDataTableBySQL("select p.PackageName from PackageInfo p inner join PackageList l on l.PackageIID=p.IID where l.ObjectIID={0} and l.ObjectType={1} and p.IID<>{2}", iid, type, packageIID).Rows)
                {
                    result.Rows.Add(type, iid, FIDbAccess.GetFieldString(row[0]));
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the objects listed (ObjectId, ObjectType) and takes them off the package, each in
        /// its own transaction (a workspace's delete reads it on a second connection, which would wait
        /// on the rows an earlier delete of the same transaction holds); the package record goes when
        /// it has no objects left. Returns the number of objects deleted.
        /// </summary>
        public int PurgePackageAndObjects(string packageIID, DataTable objects)
        {
            int count = 0;
            // The table needs the columns ObjectId and ObjectType.
            foreach (DataRow row in objects.Rows)
            {
                string iid = FIDbAccess.GetFieldString(row["ObjectId"]);
                // A missing ObjectType reads as -1, which DeleteObject does not handle, so the
                // object is only taken off the package.
                var type = (BusinessObjectType)FIDbAccess.GetFieldInt(row["ObjectType"], -1);
                using (FISqlTransaction tran = BeginFICDbTransaction())
                {
                    try
                    {
                        // Only kinds that DeleteObject handles add to the count. Connections,
                        // plugins and color schemes are taken off the list but their rows stay and
                        // are not counted.
                        if (DeleteObject(tran, type, iid))
                        {
                            count++;
                        }
                        // The PackageList row goes in the same transaction as the object, so an
                        // object never disappears while still listed, or the other way round.
                        tran.ExecSQL("delete from PackageList where PackageIID={0} and ObjectIID={1} and ObjectType={2}", packageIID, iid, (int)type);
                        tran.Commit();
                    }
                    catch
                    {
                        tran.Rollback();
                        // Objects committed before a failure stay deleted. The exception stops the
                        // loop, so the PackageInfo check below does not run.
                        throw;
                    }
                }
            }
            // This runs outside any transaction, after all objects. The package row goes only when
            // no PackageList row is left, so a partial list keeps it.
            FICDbAccess.ExecSQL("if not exists(select 1 from PackageList where PackageIID={0}) delete from PackageInfo where IID={0}", packageIID);
            return count;
        }

        /// <summary>
        /// Deletes the package records and their object lists; the objects stay.
        /// </summary>
        public void DeletePackages(string[] packageIIDs)
        {
            // A null array deletes nothing. Each package gets its own statement pair, and the list
            // goes before the info row.
            foreach (string iid in packageIIDs ?? new string[0])
            {
                FICDbAccess.ExecSQL("delete from PackageList where PackageIID={0};delete from PackageInfo where IID={0}", iid);
            }
        }

        /// <summary>
        /// Null when every selected object still exists; otherwise a message naming the missing
        /// ones.
        /// </summary>
        public string CheckExportPackage(PackageItemModel[] selectedItems, string userIID, string languageCode)
        {
            var missing = new List<string>();
            foreach (PackageItemModel item in selectedItems ?? new PackageItemModel[0])
            {
                // ObjectTables holds KeyValuePair structs, so FirstOrDefault gives a pair with a
                // null Value for a kind it lacks, and such items are skipped.
                var kind = ObjectTables.FirstOrDefault(t => t.Key == item.Type);
                if (kind.Value == null)
                {
                    continue;
                }
                foreach (string iid in item.IIDs ?? new string[0])
                {
                    // ObjectKeyColumn picks ID for snapshots and IID for the rest, and the {0}
                    // left in the condition becomes the parameter iid.
                    if (FICDbAccess.GetDataTableBySQL(string.Format(kind.Value, ObjectKeyColumn(item.Type) + "={0}"), iid).Rows.Count == 0)
                    {
                        missing.Add(item.Type + " " + iid);
                    }
                }
            }
            // Each missing object appears as its kind name and IID, for example "Chart <iid>",
            // separated by commas.
            return missing.Count == 0 ? null : "The objects do not exist: " + string.Join(", ", missing.ToArray());
        }

        /// <summary>
        /// Returns true when the object's kind has a delete here, and false for any other kind,
        /// whose rows are left alone. Every delete runs in the caller's transaction.
        /// </summary>
        private static bool DeleteObject(FISqlTransaction tran, BusinessObjectType type, string iid)
        {
            switch (type)
            {
                case BusinessObjectType.WorkSpace:
                    WorkspaceManager.DeleteWorkspace(tran, iid);
                    return true;
                case BusinessObjectType.Board:
                    BoardManager.DeleteBoard(tran, iid);
                    return true;
                case BusinessObjectType.Chart:
                    // The argument order differs from the other managers: the IID comes before the
                    // transaction.
                    ChartManager.DeleteChart(iid, tran, false);
                    return true;
                case BusinessObjectType.MessageType:
                    new MessageTypeManager().DeleteMessageType(tran, iid);
                    return true;
                case BusinessObjectType.DataTable:
                    new DataTableManager().DeleteDataTable(tran, iid, true);
                    return true;
                case BusinessObjectType.GlobalFilter:
                    GlobalFilterManager.DeleteGlobalFilter(iid, tran, true);
                    return true;
                case BusinessObjectType.DataTableCacheSchedule:
                    tran.ExecSQL("delete from DataTableCacheSchedule where IID={0}", iid);
                    return true;
                case BusinessObjectType.Snapshot:
                    // Rows in SnapshotToFRS go before the Snapshots row they point to.
                    tran.ExecSQL("delete from SnapshotToFRS where SnapshotID={0};delete from Snapshots where ID={0}", iid);
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        private static string ObjectKeyColumn(BusinessObjectType type)
        {
            // Snapshots is the one table keyed by ID; the References query for snapshots uses [ID]
            // too.
            return type == BusinessObjectType.Snapshot ? "ID" : "IID";
        }

        private static PackageDetailModel ToDetailModel(Func<KeyValuePair<BusinessObjectType, string>, DataTable> read)
        {
            // read is called once per ObjectTables entry. Every kind named in the initializer
            // below must be in ObjectTables, or the indexer throws KeyNotFoundException.
            var tables = ObjectTables.ToDictionary(t => t.Key, read);
            return new PackageDetailModel
            {
                Workspace = tables[BusinessObjectType.WorkSpace],
                Board = tables[BusinessObjectType.Board],
                Chart = tables[BusinessObjectType.Chart],
                Message = tables[BusinessObjectType.MessageType],
                DataTable = tables[BusinessObjectType.DataTable],
                DataConnection = tables[BusinessObjectType.DataConnection],
                Plugin = tables[BusinessObjectType.Plugin],
                GlobalFilter = tables[BusinessObjectType.GlobalFilter],
                DataTableCache = tables[BusinessObjectType.DataTableCacheSchedule],
                Snapshot = tables[BusinessObjectType.Snapshot],
                ColorScheme = tables[BusinessObjectType.ColorScheme],
            };
        }

        /// <summary>
        /// Creates the kind's list on first use and keeps the first spelling of an IID: adding
        /// "ABC" after "abc" returns false and leaves "abc".
        /// </summary>
        private static bool Add(Dictionary<BusinessObjectType, List<string>> result, BusinessObjectType type, string iid)
        {
            List<string> list;
            if (!result.TryGetValue(type, out list))
            {
                list = new List<string>();
                result.Add(type, list);
            }
            if (list.Contains(iid, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            list.Add(iid);
            return true;
        }
    }
}
