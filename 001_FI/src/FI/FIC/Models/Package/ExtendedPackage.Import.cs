/*
 * Trims a package's DataSet down to the objects chosen for import, then writes that DataSet into
 * the database inside the caller's transaction. DeleteImportObjectData builds one removal
 * predicate per business object type. Each Delete…NotImport method removes the top-level rows with
 * RemoveDataRow, then uses RemoveDataRowWithNotIn to drop child rows whose parent key no longer
 * survives, nesting for grandchildren. ImportObjectData runs ID conversion and a chain of data
 * fixes, keeps package bookkeeping for third-party packages, deletes existing rows for every
 * incoming IID and then inserts the new rows. The remaining static helpers are lookups and value
 * rewrites over DataTables.
 */
using Zenlanix.Data;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.ChartItems;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// Runs the per-type trims in a fixed order with the predicate GetMatch returns for each
        /// type; a predicate returning true means "remove this row". Each trim only touches its own
        /// type's table family, so a type whose table is absent from dataSet is skipped without
        /// error.
        /// </summary>
        public static void DeleteImportObjectData(DataSet dataSet, Func<BusinessObjectType, Predicate<string>> GetMatch)
        {
            DeleteWorkspaceNotImport(dataSet, GetMatch(BusinessObjectType.WorkSpace));

            DeleteBoardNotImport(dataSet, GetMatch(BusinessObjectType.Board));

            DeleteChartNotImport(dataSet, GetMatch(BusinessObjectType.Chart));

            DeleteMessageTypeNotImport(dataSet, GetMatch(BusinessObjectType.MessageType));

            DeleteDataTableNotImport(dataSet, GetMatch(BusinessObjectType.DataTable));

            DeleteDataConnectionNotImport(dataSet, GetMatch(BusinessObjectType.DataConnection));

            DeleteDataSourceNotImport(dataSet, GetMatch(BusinessObjectType.DataSource));

            DeleteGlobalFilterNotImport(dataSet, GetMatch(BusinessObjectType.GlobalFilter));

            DeleteDataTableCacheScheduleNotImport(dataSet, GetMatch(BusinessObjectType.DataTableCacheSchedule));

            DeleteSnapshotNotImport(dataSet, GetMatch(BusinessObjectType.Snapshot));

            DeleteColorSchemeNotImport(dataSet, GetMatch(BusinessObjectType.ColorScheme));
        }

        public static void DeleteImportObjectData(DataSet dataSet, IDictionary<BusinessObjectType, System.Collections.Generic.List<string>> needImportObjects)
        {
            // Turns the selection dictionary into predicates. For a type with a non-empty list,
            // rows whose key is not in the list are removed, so {Chart: ["b","a"]} keeps only
            // charts a and b. A null dictionary, a missing type or an empty list yields id =>
            // true, which removes every row of that type.
            DeleteImportObjectData(dataSet, t =>
            {
                List<string> lst;
                Predicate<string> match = null;
                if (needImportObjects != null && needImportObjects.TryGetValue(t, out lst) && lst.Count > 0)
                {
                    // Sorts the caller's list in place, which BinarySearch requires; the
                    // dictionary's lists stay sorted after the call.
                    lst.Sort();
                    match = id => lst.BinarySearch(id) < 0;
                }
                else
                {
                    match = id => true;
                }
                return match;
            });
        }

        private static void DeleteWorkspaceNotImport(DataSet dataSet, Predicate<string> match)
        {
            // RemoveDataRow returns the WorkSpace table after trimming, or null when the DataSet
            // has no such table; in the null case the callback below gets id => true and all child
            // rows are removed too.
            var filter_dt = RemoveDataRow(dataSet, "WorkSpace", "IID", match);

            // Child tables are trimmed against the workspace IIDs that survived, so a language or
            // board link row whose workspace was dropped goes with it.
            RemoveDataRowWithNotIn(filter_dt, "IID", m =>
            {
                RemoveDataRow(dataSet, "WSPBoard", "WSPID", m);
                RemoveDataRow(dataSet, "WorkSpaceLanguage", "WorkSpaceIID", m);

                // Pivot rows are trimmed first and their returned table then drives the nested
                // trim, so pivot language and relation rows are matched only against pivots that
                // still remain.
                RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "WorkspacePivot", "WorkSpaceIID", m), "IID", m2 =>
                {
                    RemoveDataRow(dataSet, "WorkspacePivotLanguage", "WorkspacePivotIID", m2);
                    RemoveDataRow(dataSet, "WorkspacePivotRelation", "WorkspacePivotIID", m2);
                });
            });
        }

        private static void DeleteBoardNotImport(DataSet dataSet, Predicate<string> match)
        {
            // Same parent-then-children pattern as workspaces, keyed on Board.IID.
            var filter_dt = RemoveDataRow(dataSet, "Board", "IID", match);

            RemoveDataRowWithNotIn(filter_dt, "IID", m =>
            {
                RemoveDataRow(dataSet, "ChartContainer", "BoardID", m);
                // BoardChartPivot is filtered against the BoardPivot rows left after BoardPivot
                // itself was trimmed by board, so a chart pivot under a removed board pivot is
                // removed even if its board survived.
                RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "BoardPivot", "BoardIID", m), "IID", m2 =>
                {
                    RemoveDataRow(dataSet, "BoardChartPivot", "BoardPivotIID", m2);
                });
                RemoveDataRow(dataSet, "BoardLanguage", "BoardIID", m);
                // BoardPivotLanguage is keyed directly on BoardIID rather than on the pivot, so it
                // is filtered by surviving boards only.
                RemoveDataRow(dataSet, "BoardPivotLanguage", "BoardIID", m);
            });
        }

        private static void DeleteChartNotImport(DataSet dataSet, Predicate<string> match)
        {
            // Every listed chart detail table carries ChartIID, so all are filtered in one pass
            // against the surviving Chart IIDs; a new chart child table must be added here or its
            // rows for dropped charts will remain in the import.
            RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "Chart", "IID", match), "IID", m =>
            {
                RemoveDataRow(dataSet, "ChartLanguage", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartCategories", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartExtendAxis", "ChartIID", m);
                RemoveDataRow(dataSet, "ExtendAxisCategory", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartScale", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartSeries", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartDrillDetail", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartDrillDown", "ChartIID", m);
                RemoveDataRow(dataSet, "SeriesFormula", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramSeries", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramModel", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramLastDate", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramResult", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramRule", "ChartIID", m);
                RemoveDataRow(dataSet, "ScatterDiagramRuleConfig", "ChartIID", m);
                RemoveDataRow(dataSet, "CubeSetting", "ChartIID", m);
                RemoveDataRow(dataSet, "ChartBarLineBubbleFunctionLine", "ChartIID", m);
                RemoveDataRow(dataSet, "ParallelDiagramParams", "ChartIID", m);
                RemoveDataRow(dataSet, "ParallelDiagramSeriesShow", "ChartIID", m);
                RemoveDataRow(dataSet, "ParallelDiagramValue", "ChartIID", m);
                RemoveDataRow(dataSet, "StrategyAnalysisParams", "ChartIID", m);
                RemoveDataRow(dataSet, "StrategyAnalysisProhibitedController", "ChartIID", m);
                RemoveDataRow(dataSet, "StrategyAnalysisProhibitScope", "ChartIID", m);
                RemoveDataRow(dataSet, "ExtendAxisSummarySeries", "ChartIID", m);
                RemoveDataRow(dataSet, "StackDetailControlConfigure", "ChartIID", m);
                RemoveDataRow(dataSet, "LineDrillDetailControlConfigure", "ChartIID", m);
                RemoveDataRow(dataSet, "ExtendSeriesCategory", "ChartIID", m);
                RemoveDataRow(dataSet, "WordCloudProperties", "ChartIID", m);
                RemoveDataRow(dataSet, "SeriesShowFormat", "ChartIID", m);
                RemoveDataRow(dataSet, "SeriesPlus", "ChartIID", m);
                RemoveDataRow(dataSet, "AreaFillingRegion", "ChartIID", m);
            });
        }

        private static void DeleteMessageTypeNotImport(DataSet dataSet, Predicate<string> match)
        {
            // Message type children are filtered against surviving MessageType IIDs.
            RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "MessageType", "IID", match), "IID", m =>
            {
                RemoveDataRow(dataSet, "Messages", "MessageTypeIID", m);
                RemoveDataRow(dataSet, "MTCaptionValues", "MessageTypeIID", m);
                RemoveDataRow(dataSet, "MTComboValues", "MessageTypeIID", m);
                RemoveDataRow(dataSet, "MTYearValues", "MessageTypeIID", m);
                RemoveDataRow(dataSet, "MessageTypeParam", "MessageTypeIID", m);
            });
        }

        private static void DeleteDataTableNotImport(DataSet dataSet, Predicate<string> match)
        {
            RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "DataTable", "IID", match), "IID", m =>
            {
                // Fields are trimmed by data table first, and multi-level field rows are then
                // matched against the fields that remain.
                RemoveDataRowWithNotIn(RemoveDataRow(dataSet, "TableField", "DataTableID", m), "IID", m2 =>
                {
                    RemoveDataRow(dataSet, "MultiLevelField", "TableFieldIID", m2);
                });
                RemoveDataRow(dataSet, "TableParams", "DTIID", m);
                RemoveDataRow(dataSet, "TableFilter", "DataTableID", m);
                // TransformationTable is matched through its ContactIID column and TableRelation
                // through MasterTableIID; both are compared with surviving DataTable IIDs like the
                // other child tables.
                RemoveDataRow(dataSet, "TransformationTable", "ContactIID", m);
                RemoveDataRow(dataSet, "TransformationRowValue", "DTIID", m);
                RemoveDataRow(dataSet, "TransformationColumn", "DTIID", m);
                RemoveDataRow(dataSet, "DataTableClassRelation", "DataTableIID", m);
                RemoveDataRow(dataSet, "TableRelation", "MasterTableIID", m);
            });
        }

        private static void DeleteDataConnectionNotImport(DataSet dataSet, Predicate<string> match)
        {
            // Data connections have no child tables trimmed here; only the DataConnection rows
            // themselves are filtered.
            var filter_dt = RemoveDataRow(dataSet, "DataConnection", "IID", match);
        }

        private static void DeleteDataSourceNotImport(DataSet ds, Predicate<string> match)
        {
            // Data sources live in the Plugin table, keyed on IID.
            var filter_dt = RemoveDataRow(ds, "Plugin", "IID", match);

            RemoveDataRowWithNotIn(filter_dt, "IID", m =>
            {
                RemoveDataRow(ds, "PluginCaption", "PluginIID", m);
                RemoveDataRow(ds, "PluginDataImport", "PluginIID", m);
            });

            // A second pass uses the surviving plugins' DataTableIID values as the key set,
            // removing PluginDataTable rows no remaining plugin points to. If Plugin has no
            // DataTableIID column the key list is null and every PluginDataTable row is removed.
            RemoveDataRowWithNotIn(filter_dt, "DataTableIID", m =>
            {
                RemoveDataRow(ds, "PluginDataTable", "IID", m);
            });
        }

        private static void DeleteGlobalFilterNotImport(DataSet ds, Predicate<string> match)
        {
            var filter_dt = RemoveDataRow(ds, "GlobalFilter", "IID", match);
        }

        private static void DeleteSnapshotNotImport(DataSet ds, Predicate<string> match)
        {
            // Snapshots are keyed on ID, not IID.
            RemoveDataRow(ds, "Snapshots", "ID", match);
        }

        private static void DeleteDataTableCacheScheduleNotImport(DataSet ds, Predicate<string> match)
        {
            RemoveDataRow(ds, "DataTableCacheSchedule", "IID", match);
        }

        private static void DeleteColorSchemeNotImport(DataSet ds, Predicate<string> match)
        {
            // Color schemes are keyed on SchemeIID.
            RemoveDataRow(ds, "ColorScheme", "SchemeIID", match);
        }

        /// <summary>
        /// Removes every row of the named table whose field value, converted to string, satisfies
        /// match, and returns the table. Returns null when the table does not exist; returns the
        /// table untouched when the column does not exist.
        /// </summary>
        static DataTable RemoveDataRow(DataSet ds, string tableName, string fieldName, Predicate<string> match)
        {
            int i = ds.Tables.IndexOf(tableName);
            if (i >= 0)
            {
                var dt = ds.Tables[i];
                int j = dt.Columns.IndexOf(fieldName);
                if (j >= 0)
                {
                    // Walks from the last row down so RemoveAt does not shift the indexes of rows
                    // still to be visited; a forward loop would skip the row after each removal.
                    for (i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        if (match(Convert.ToString(dt.Rows[i][j])))
                        {
                            // RemoveAt takes the row out of the collection entirely rather than
                            // marking it deleted, so the row leaves no trace in the DataSet.
                            dt.Rows.RemoveAt(i);
                            continue;
                        }
                    }
                }
                return dt;
            }
            return null;
        }

        /// <summary>
        /// Resolves the parent table by name and defers to the DataTable overload; a missing table
        /// becomes null, which leads to the remove-all predicate.
        /// </summary>
        static void RemoveDataRowWithNotIn(DataSet ds, string pk_tableName, string pk_fieldName, Action<Predicate<string>> OnRemoveDataRow)
        {
            int i = ds.Tables.IndexOf(pk_tableName);
            RemoveDataRowWithNotIn(i >= 0 ? ds.Tables[i] : null, pk_fieldName, OnRemoveDataRow);
        }

        /// <summary>
        /// Collects the parent key values and hands OnRemoveDataRow a predicate that is true for
        /// keys not among them. With parent keys ["x","y"], a child key "z" gives true (remove) and
        /// "x" gives false (keep).
        /// </summary>
        static void RemoveDataRowWithNotIn(DataTable pk_dt, string pk_fieldName, Action<Predicate<string>> OnRemoveDataRow)
        {
            List<string> lst = null;
            if (pk_dt != null)
            {
                int i = pk_dt.Columns.IndexOf(pk_fieldName);
                if (i >= 0)
                {
                    lst = (from r in pk_dt.Rows.Cast<DataRow>() select Convert.ToString(r[i])).ToList();
                }
            }
            // A null or empty key list means no parent survived or the key column is missing, so
            // the callback receives s => true and removes all children.
            if (lst != null && lst.Count > 0)
            {
                // Sorting enables the binary search; Sort and BinarySearch both use the default
                // string comparer, so membership is tested consistently.
                lst.Sort();
                OnRemoveDataRow(s => lst.BinarySearch(s) < 0);
            }
            else
            {
                OnRemoveDataRow(s => true);
            }
        }

        /// <summary>
        /// Looks up a category by exact name through the table's DefaultView and returns the first
        /// match's IID, or "" when none matches. Single quotes are doubled so a name such as O'Neil
        /// stays a valid filter literal; the RowFilter remains set on DefaultView after the call.
        /// </summary>
        static string FindTheSameNameCatagory(DataTable catagoryDt, string newName)
        {
            string catagoryID = "";
            catagoryDt.DefaultView.RowFilter = "CategoryName='" + newName.Replace("'", "''") + "'";
            if (catagoryDt.DefaultView.Count > 0)
                catagoryID = catagoryDt.DefaultView[0]["IID"].ToString();
            return catagoryID;
        }

        /// <summary>
        /// Replaces every value of the field that equals oldValue, ignoring case through ToLower on
        /// both sides; a missing table or column makes the call a no-op.
        /// </summary>
        static void ReplaceFieldValue(DataSet dataSet, string tableName, string fieldName, string oldValue, string newValue)
        {
            if (!dataSet.Tables.Contains(tableName))
                return;
            if (!dataSet.Tables[tableName].Columns.Contains(fieldName))
                return;
            foreach (DataRow dr in dataSet.Tables[tableName].Rows)
            {
                if (dr[fieldName].ToString().ToLower() == oldValue.ToString().ToLower())
                    dr[fieldName] = newValue;
            }
        }

        /// <summary>
        /// Overwrites the field in every row of the table with newValue, regardless of the current
        /// value; a missing table or column makes the call a no-op.
        /// </summary>
        static void ReplaceFieldValue(DataSet dataSet, string tableName, string fieldName, string newValue)
        {
            if (!dataSet.Tables.Contains(tableName))
                return;
            if (!dataSet.Tables[tableName].Columns.Contains(fieldName))
                return;
            foreach (DataRow dr in dataSet.Tables[tableName].Rows)
            {
                dr[fieldName] = newValue;
            }
        }

        /// <summary>
        /// Finds the first row whose IID equals drilldowniid ignoring case and returns its
        /// DestChartIID when isTargetChart is set, otherwise its ChartIID. Returns "" when no row
        /// matches. For example, a row {IID="A1", ChartIID="C1", DestChartIID="C2"} gives "C2" for
        /// isTargetChart=true and "C1" otherwise.
        /// </summary>
        static string GetChartIIDByDrilldownIID(string drilldowniid, DataTable table, bool isTargetChart = false)
        {
            string iid = "";
            foreach (DataRow dr in table.Rows)
            {
                if (string.Equals(dr["IID"].ToString(), drilldowniid, StringComparison.OrdinalIgnoreCase))
                {
                    if (isTargetChart)
                    {
                        iid = dr["DestChartIID"].ToString();
                        break;
                    }
                    else
                    {
                        iid = dr["ChartIID"].ToString();
                        break;
                    }
                }
            }
            return iid;
        }

        /// <summary>
        /// Returns the rows of chartxyz whose ChartIID matches ignoring case, or an empty list for
        /// a null table. The list holds references to the table's own rows, so edits through it
        /// change the table.
        /// </summary>
        static List<DataRow> GetChartXYZByChartIID(string chartiid, DataTable chartxyz)
        {
            List<DataRow> newDr = new List<DataRow>();
            if (chartxyz == null)
                return newDr;
            foreach (DataRow dr in chartxyz.Rows)
            {
                if (string.Equals(dr["ChartIID"].ToString(), chartiid, StringComparison.OrdinalIgnoreCase))
                {
                    newDr.Add(dr);
                }
            }
            return newDr;
        }

        /// <summary>
        /// Same lookup as GetChartXYZByChartIID, applied to a chart pivot table.
        /// </summary>
        static List<DataRow> GetChartPivotByChartIID(string chartiid, DataTable chartpivotTable)
        {
            List<DataRow> newDr = new List<DataRow>();
            if (chartpivotTable == null)
                return newDr;
            foreach (DataRow dr in chartpivotTable.Rows)
            {
                if (string.Equals(dr["ChartIID"].ToString(), chartiid, StringComparison.OrdinalIgnoreCase))
                {
                    newDr.Add(dr);
                }
            }
            return newDr;
        }

        /// <summary>
        /// Imports the package DataSet inside tran. The order is: capture ID maps for foreign
        /// packages, convert IDs, fix drill-down and refresh data, apply connection mapping, run
        /// third-party conversions, record package bookkeeping, delete existing rows for every
        /// incoming IID, insert the new rows, then clear the subscription cache.
        /// </summary>
        public static void ImportObjectData(DataSet dataSet, PackageInfo package, byte[] content, DataTable dtNowToExistingDC, DataTable constructorObject, FISqlTransaction tran)
        {
            // These maps stay empty unless the package comes from another constructor; they are
            // read again by the relation deletes near the end.
            Dictionary<string, string> wspIDMap = new Dictionary<string, string>();
            Dictionary<string, string> boardIDMap = new Dictionary<string, string>();
            Dictionary<string, string> chartIDMap = new Dictionary<string, string>();

            // A null package is treated the same as a package whose Contructor equals the licensed
            // company ID.
            bool isDefaultOrIncludeInnerCompanyIid = package == null || package.Contructor.Equals(FICLicense.CompanyID);
            if (!isDefaultOrIncludeInnerCompanyIid)
            {
                // The maps are gathered before ImportConvertID runs, so they reflect the IDs as
                // they were in the incoming DataSet.
                wspIDMap=FindWorkSpaceObjectData(dataSet, constructorObject);
                boardIDMap = FindBoardObjectData(dataSet, constructorObject);
                chartIDMap = FindChartObjectData(dataSet, constructorObject);
            }
            // An empty-GUID package IID is replaced before ID conversion and the mapping step both
            // receive the package.
            if (package != null && package.IID == Guid.Empty.ToString())
                package.IID = Guid.NewGuid().ToString();

            // ProcessDCMapping returns a deferred action that is only invoked after the drill-down
            // and refresh-time fixes below; moving the invocation changes the order in which these
            // edits apply to dataSet.
            var NowToDCProcessor = ProcessDCMapping(dataSet, package, dtNowToExistingDC, tran);
            // dataSet2 is the set later trimmed and stored as the package backup; the steps below
            // edit dataSet, and dataSet2 keeps the reference taken here even if
            // ProcessPackageLanguage replaces dataSet.
            var dataSet2 = ImportConvertID(package, dataSet, constructorObject, tran);

            ProcessDrillDownFilter(dataSet);
            ProcessDrillDownUrlParamValueOldData(dataSet);
            ProcessDrilldownDetailOldData(dataSet);
            ProcessDrillDownY(dataSet);
            ProcessIsCoverChartAndDTRefreshTime(dataSet,tran);
            if (NowToDCProcessor != null)
            {
                NowToDCProcessor.Invoke();
            }

            // SetFIFRSDTConnectionIDToSpecialID runs in both branches; the composition, EQP
            // connection and chart pivot conversions run only for third-party packages that come
            // with a constructorObject table.
            if (package != null && IsThirdParty(package) && constructorObject != null)
            {
                // Composition tables are rebuilt only when the package carries no SystemVersion.
                if (string.IsNullOrEmpty(package.SystemVersion))
                {
                    ProcessCompositionDataTable(dataSet, package, tran);
                }

                ReplaceCompositionDataTable(dataSet, package, constructorObject);
                ConvertEQPDC(dataSet, constructorObject);
                SetFIFRSDTConnectionIDToSpecialID(dataSet, tran);
                SetFIFRSChartPivot(dataSet);
            }
            else
            {
                SetFIFRSDTConnectionIDToSpecialID(dataSet, tran);
            }

            // Passed by ref, so dataSet may be a different instance afterwards; the IID lists
            // below are read from whatever it holds then.
            ProcessPackageLanguage(ref dataSet);

            List<string> wspIIDList = FindIIDCollection(dataSet, "Workspace");
            List<string> boardIIDList = FindIIDCollection(dataSet, "Board");
            List<string> chartIIDList = FindIIDCollection(dataSet, "Chart");
            List<string> msgIIDList = FindIIDCollection(dataSet, "MessageType");
            List<string> dtIIDList = FindIIDCollection(dataSet, "DataTable");
            List<string> dcIIDList = FindIIDCollection(dataSet, "DataConnection");
            List<string> dsIIDList = FindIIDCollection(dataSet, "Plugin");
            List<string> gfIIDList = FindIIDCollection(dataSet, "GlobalFilter");
            List<string> snapshotIIDList = FindIIDCollection(dataSet, "Snapshots", "ID");
            List<string> dtCacheScheduleIIDList = FindIIDCollection(dataSet, "DataTableCacheSchedule", "IID");
            List<string> colorSchemeIIDList = FindIIDCollection(dataSet, "ColorScheme", "SchemeIID");
            // Duplicate color scheme IDs are dropped, so the package list and the SQL filter each
            // name a scheme once.
            colorSchemeIIDList = colorSchemeIIDList.Distinct().ToList();

            if (package != null && IsThirdParty(package))
            {
                List<VirtualDC> vdcs = GetVirtualDC(dataSet, package);
                // Virtual connections whose IID already exists in DataConnection are dropped
                // before saving, so only new ones are stored.
                vdcs.RemoveAll(vdc => CheckFieldsExistance(tran, "DataConnection", new FieldKeyValue("IID", vdc.IID, typeof(Guid))));
                SaveCollection<VirtualDC>(tran, "VirtualDC", vdcs);

                package.PackageDirection = EMPackageDirection.Input;
                if (package.IID == Guid.Empty.ToString())
                    package.IID = Guid.NewGuid().ToString();
                else
                {
                    // An existing PackageInfo with the same IID means this package was imported
                    // before.
                    var old_package = tran.GetObjectsBySQL<PackageInfo>("select * from PackageInfo where IID={0}", package.IID).FirstOrDefault();
                    if (old_package != null)
                    {
                        // Only a previous input data package from the same constructor is replaced
                        // in place; any other match forces a fresh IID for this package so the
                        // existing record is kept.
                        if (old_package.PackageDirection == EMPackageDirection.Input
                            && old_package.PackageType == EMPackageType.Data
                            && old_package.Contructor == package.Contructor)
                        {
                            var content_old = tran.GetObjectsBySQL<PackageContent>("select * from PackageContent where PackageIID={0}", old_package.IID).FirstOrDefault();
                            if (content_old != null)
                            {
                                // d is the backup DataSet stored with the previous import; null
                                // means there is nothing to restore from.
                                var d = ToDataSet(content_old.PackageBack);
                                if (d != null)
                                {
                                    // Selects list entries from other packages imported after the
                                    // previous import time that name any object listed under this
                                    // package IID, meaning those objects were later imported again
                                    // by another package.
                                    string where = @"
select b.*
from PackageInfo a,PackageList b where a.IID = b.PackageIID 
and a.IID <>'{0}'
and b.ObjectIID in (select ObjectIID from PackageList where PackageIID ='{0}')
and a.ImportTime >'{1}'
";
                                    // Quotes in the IID are doubled and the time is formatted with
                                    // milliseconds so it can be compared with ImportTime; entries
                                    // are then grouped by object type.
                                    var pids_exist = tran.GetObjectsBySQL<PackageList>(string.Format(where, package.IID.ToString().Replace("'", "''"), old_package.ImportTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))).GroupBy(p => (BusinessObjectType)p.ObjectType, p => p.ObjectIID.ToString());
                                    var exist_dic = new Dictionary<BusinessObjectType, List<string>>();
                                    foreach (var item in pids_exist)
                                    {
                                        exist_dic.Add(item.Key, item.Distinct().ToList());
                                    }
                                    //condition: d.rows.iid NOTIN pids_exist.Key
                                    DeleteImportObjectData(dataSet2, t =>
                                    {
                                        List<string> lst;
                                        Predicate<string> match = null;
                                        if (exist_dic != null && exist_dic.TryGetValue(t, out lst) && lst.Count > 0)
                                        {
                                            lst.Sort();
                                            match = id => lst.BinarySearch(id) < 0;
                                        }
                                        else
                                        {
                                            match = id => true;
                                        }
                                        return match;
                                    });

                                    // The previous package's own object list, grouped by type,
                                    // decides what is removed from its backup.
                                    var pids_old = tran.GetObjectsBySQL<PackageList>("select * from PackageList where PackageIID={0}", old_package.IID).GroupBy(p => (BusinessObjectType)p.ObjectType, p => p.ObjectIID.ToString());
                                    var old_dic = new Dictionary<BusinessObjectType, List<string>>();
                                    foreach (var item in pids_old)
                                    {
                                        old_dic.Add(item.Key, item.ToList());
                                    }
                                    // The backup is adjusted with ProcessOldData before it is
                                    // trimmed.
                                    ProcessOldData(d, old_package);
                                    //condition: d.rows.iid IN pids_old.Value
                                    DeleteImportObjectData(d, t =>
                                    {
                                        List<string> lst;
                                        Predicate<string> match = null;
                                        if (old_dic != null && old_dic.TryGetValue(t, out lst) && lst.Count > 0)
                                        {
                                            lst.Sort();
                                            match = id => lst.BinarySearch(id) >= 0;
                                        }
                                        else
                                        {
                                            match = id => false;
                                        }
                                        return match;
                                    });
                                    // The trimmed backup and dataSet2 are combined through
                                    // TransferTable before dataSet2 is serialized as the new
                                    // backup.
                                    TransferTable(d, dataSet2);
                                }
                                // The previous content and info rows are deleted before the new
                                // ones are added under the same IID, leaving one PackageInfo row
                                // per IID.
                                Delete<PackageContent>(tran, "PackageContent", content_old);
                            }
                            Delete<PackageInfo>(tran, "PackageInfo", old_package);
                        }
                        else
                        {
                            package.IID = Guid.NewGuid().ToString();
                        }
                    }
                }

                // The package record and its content are written with the raw package bytes and
                // the serialized dataSet2 as PackageBack.
                Add<PackageInfo>(tran, "PackageInfo", package);
                Add<PackageContent>(tran, "PackageContent", new PackageContent() { IID = Guid.NewGuid().ToString(), PackageIID = package.IID, Content = content, PackageBack = ToBytes(dataSet2) });

                // Records, per object type, which IIDs this package brought; later imports match
                // against these lists.
                SavePackageListObject(package.IID, BusinessObjectType.WorkSpace, wspIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.Board, boardIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.Chart, chartIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.MessageType, msgIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.DataTable, dtIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.DataConnection, dcIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.DataSource, dsIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.GlobalFilter, gfIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.Snapshot, snapshotIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.DataTableCacheSchedule, dtCacheScheduleIIDList, tran);
                SavePackageListObject(package.IID, BusinessObjectType.ColorScheme, colorSchemeIIDList, tran);
            }

            // Existing database rows for every incoming IID are deleted before the Set… calls
            // insert the new ones. An empty IID list gives an empty filter, and the two Delete…
            // methods shown here then return without running SQL.
            DeleteWorkspaceObjectData(ConvertToSqlFilterType(wspIIDList), true, tran);
            DeleteBoardObjectData(ConvertToSqlFilterType(boardIIDList), true, tran);
            // For packages from another constructor, workspace-board links, chart containers and
            // pivots are cleaned using the ID maps captured before conversion.
            if (!isDefaultOrIncludeInnerCompanyIid)
            {
                DeleteWSPBoardObjectData(wspIDMap, boardIDMap, dataSet, constructorObject, tran);
                DeleteChartContainerObjectData(boardIDMap, chartIDMap, dataSet, constructorObject, tran);
                DeleteWSPPiovtObjectData(wspIDMap, boardIDMap, chartIDMap, dataSet, constructorObject, tran);
            }
            DeleteChartObjectData(ConvertToSqlFilterType(chartIIDList), tran);
            DeleteMessageTypeObjectData(ConvertToSqlFilterType(msgIIDList), tran);
            DeleteDataTableObjectData(ConvertToSqlFilterType(dtIIDList), tran);
            DeleteDataConnectionObjectData(ConvertToSqlFilterType(dcIIDList), tran);
            DeleteDataSourceObjectData(ConvertToSqlFilterType(dsIIDList), tran);
            DeleteGlobalFilterObjectData(ConvertToSqlFilterType(gfIIDList), tran);

            DeleteSnapshotObjectData(ConvertToSqlFilterType(snapshotIIDList), tran);
            DeleteDataTableCacheObjectData(ConvertToSqlFilterType(dtCacheScheduleIIDList), tran);
            DeleteColorSchemeObjectData(ConvertToSqlFilterType(colorSchemeIIDList), tran);

            SetWorkspaceObjectData(dataSet, tran);
            SetBoardObjectData(dataSet, tran);
            SetChartObjectData(dataSet, tran);
            SetMessageTypeObjectData(dataSet, tran);
            SetDataTableObjectData(dataSet, tran);
            SetDataConnectionObjectData(dataSet, tran);
            SetDataSourceObjectData(dataSet, tran);
            SetGlobalFilterObjectData(dataSet, tran);
            SetSnapshotObjectData(dataSet, tran);
            SetDataTableCacheObjectData(dataSet, tran);
            SetColorSchemeObjectData(dataSet, tran);

            // Data table registration runs only when a package object was supplied.
            if (package != null)
            {
                ExtendedDTReg(dtIIDList, tran);
            }

            // Categories are not in the delete pass; each row goes through CheckAndAddOnly keyed
            // on IID rather than being deleted and reinserted.
            if (dataSet.Tables.Contains("Category"))
            {
                foreach (DataRow dr in dataSet.Tables["Category"].Rows)
                {
                    CheckAndAddOnly(tran, "Category", "IID", dr);
                }
            }

            // Any exception from clearing the subscription cache is swallowed, so the import's
            // database work does not depend on it.
            try
            {
                SubscribeCacheManager.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one SQL batch deleting workspaces and their dependents; iids is inserted
        /// verbatim, so it must already be a valid SQL IN list.
        /// </summary>
        static void DeleteWorkspaceObjectData(string iids, bool canDeleteWSPBoard, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
                return;
            sql += "delete from WorkSpace where IID in (" + iids + ");\r\n";
            sql += "delete from WorkSpaceLanguage where WorkSpaceIID in (" + iids + ");\r\n";
            // Only WSPBoard rows with a null UserIID are deleted, so per-user board links survive;
            // the flag lets a caller keep all WSPBoard rows.
            if (canDeleteWSPBoard)
                sql += "delete from WSPBoard where WSPID in (" + iids + ") and UserIID is null;\r\n";
            // Pivot language and relation rows are deleted through subqueries on WorkspacePivot,
            // so they must run before WorkspacePivot itself is deleted; otherwise the subqueries
            // would find no pivots and leave those rows behind.
            sql += "delete from WorkspacePivotLanguage where WorkspacePivotIID in(select IID from WorkspacePivot where WorkSpaceIID in (" + iids + "));\r\n";
            sql += "delete from WorkspacePivotRelation where WorkspacePivotIID in(select IID from WorkspacePivot where WorkSpaceIID in (" + iids + "));\r\n";
            sql += "delete from WorkspacePivot where WorkSpaceIID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }

        /// <summary>
        /// Builds and runs one SQL batch deleting boards and their dependents for the given IN
        /// list; an empty list skips the database call.
        /// </summary>
        static void DeleteBoardObjectData(string iids, bool canDeleteChartContainer, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
                return;
            sql += "delete from Board where IID in (" + iids + ");\r\n";
            // Only ChartContainer rows with a null UserIID are deleted when the flag is set,
            // keeping per-user containers.
            if (canDeleteChartContainer)
                sql += "delete from ChartContainer where BoardID in (" + iids + ") and UserIID is null;\r\n";
            sql += "delete from BoardLanguage where BoardIID in (" + iids + ");\r\n";
            sql += "delete from BoardPivotLanguage where BoardIID in (" + iids + ");\r\n";
            // BoardChartPivot rows are deleted through a subquery on BoardPivot, so this statement
            // must come before BoardPivot is deleted.
            sql += "delete from BoardChartPivot where BoardPivotIID in (select IID from BoardPivot where BoardIID in (" + iids + "));\r\n";
            sql += "delete from BoardPivot where BoardIID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }
    }
}
