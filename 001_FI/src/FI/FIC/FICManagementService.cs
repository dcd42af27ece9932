/*
 * Implements the management operations of IFICManagement. Most public methods forward a request to
 * a manager class and add the current user's IID and the client language. A few methods do real
 * work here: they validate and save filter authorizations, build FRS permission trees from SQL
 * queries, turn plugin rows into flat or nested data-source lists, keep one row per package name
 * by highest version, and stamp new charts with IIDs and default language rows before saving.
 * Apart from three string constants the class keeps no state. Every manager is either created
 * inside the call or used through static methods, so calls do not depend on each other's order.
 */
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using Zenlanix;

using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.Manager;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.UrlGenerator;
using FI.FIC.Export;
using FI.FIC.FrsCalculator;
using FI.FIC.Models;
using FI.FIC.Models.FRPT;
using FI.FIC.Models.Management;
using FI.FIC.Models.Schedule;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;

namespace FI.FIC
{
    /// <summary>
    /// Identity comes from FICServiceBase through CurrentUserIID, CurrentUserName, CurrentUserID
    /// and ClientLanguage, so every call acts for the session's user. The class declares no fields
    /// other than the three filter-condition constants below.
    /// </summary>
    public class FICManagementService : FICServiceBase, IFICManagement
    {
        /// <summary>
        /// Compared exactly, with case sensitivity, against FilterCondition in ValidateFilter. A
        /// condition equal to "In" skips the single-value type check, while the null and length
        /// checks still apply.
        /// </summary>
        private const string sqlIn = "In";

        /// <summary>
        /// A condition equal to this constant, or to isnotnull, has its FilterValue cleared to an
        /// empty string during validation. These conditions take no operand, and the cleared value
        /// is what DoSaveFilter later saves.
        /// </summary>
        private const string isnull = "Is Null";

        private const string isnotnull = "Is Not Null";

        #region FICManagementService interface impl.

        /// <summary>
        /// 超出最大可创建的Chart数量
        /// </summary>
        public bool OverstepChatMaxQuantity(long newQuantity)
        {
            // Delegates to ChartManager. IsOverstep uses this method for the chart half of its
            // combined limit check.
            return ChartManager.OverstepChatMaxQuantity(newQuantity);
        }

        /// <summary>
        /// Returns the resource key of the first limit exceeded, or null when neither limit is
        /// exceeded. The data table limit is checked first, so when both counts are over their
        /// limits only the data table key is returned.
        /// </summary>
        public string IsOverstep(long newChartCount, long newDatatableCount)
        {
            if (OverstepDatatableMaxQuantity(newDatatableCount))
            {
                return "VALRITRA_FIC_Client_Modules_DataTableWizard_A126";
            }
            if (OverstepChatMaxQuantity(newChartCount))
            {
                return "VALRITRA_FIC_Client_Modules_ChartsCtrl_A016";
            }
            return null;
        }

        #region Package Manager

        /// <summary>
        /// Returns the full plugin list from a new PluginManager. GetPlugin further down returns
        /// the result of PluginManager.GetPlugin instead.
        /// </summary>
        public Plugin[] GetPluginAllList()
        {
            PluginManager manager = new PluginManager();
            return manager.GetPluginList();
        }

        public DataTableClass[] GetDataTableClass()
        {
            // Converts the manager's collection to an array so that the service contract returns a
            // plain array.
            DataTableManager manager = new DataTableManager();
            return manager.GetDataTableClass().ToArray();
        }


        public PackageDetailModel GetExportObjects()
        {
            // The export candidates are scoped to the calling user and localized with the client
            // language.
            return new PackageManager().GetExportObjects(this.CurrentUserIID, this.ClientLanguage);
        }

        public DataTable GetImportedPackageList()
        {
            // Returns the manager's DataTable unchanged. The column layout is whatever
            // PackageManager produces.
            return new PackageManager().GetImportedPackageList();
        }
        public PackageDetailModel GetObjectsInImportedPackage(string packageIID)
        {
            // packageIID is passed through as text. Only the language is taken from the session.
            return new PackageManager().GetObjectsInImportedPackage(packageIID, this.ClientLanguage);
        }


        /// <summary>
        /// Wraps the given IIDs in a one-entry dictionary keyed by the type cast to
        /// BusinessObjectType, with no range check on the cast. It then asks PackageManager for the
        /// referenced objects and flattens the result into one PackageItemModel per object type.
        /// </summary>
        public PackageItemModel[] GetReferenceObjectsWithList(long type, string[] iids)
        {
            // new List<string>(iids) throws ArgumentNullException when iids is null, before the
            // try block is entered.
            var objectIIDsDict = new Dictionary<BusinessObjectType, List<string>>()
            {
                {(BusinessObjectType)type,new List<string>(iids) }
            };
            try
            {
                PackageManager manager = new PackageManager();
                // Each key/value pair of the returned dictionary becomes one item, with the type
                // as the key and the IID list converted to an array.
                return manager.GetReferenceObjectsRecursion(objectIIDsDict, null).Select(kv => new PackageItemModel
                {
                    Type = kv.Key,
                    IIDs = kv.Value.ToArray()
                }).ToArray();
            }
            catch (Exception ex)
            {
                // Every failure is rethrown through ErrorManager.AnalyzeException. It receives the
                // exception's own code, a fixed code for this operation and the original
                // exception. DeleteDataConnection and DeletePlugin use the same pattern.
                throw (ErrorManager.AnalyzeException(ex.GetExceptionCode(), 0x65027805U, ex));
            }

        }

        /// <summary>
        /// Builds a dictionary of the already-selected objects from selectedItems, where null means
        /// none selected. It then asks PackageManager to evaluate the references of one object
        /// against that selection. iid must be valid Guid text, or new Guid throws FormatException.
        /// </summary>
        public PackageItemModel[] GetReferenceObjectsButNotInOtherObjectsReference(long type, string iid, PackageItemModel[] selectedItems)
        {
            var objectIIDsDict = new Dictionary<BusinessObjectType, List<string>>();
            if (selectedItems != null)
            {
                foreach (var item in selectedItems)
                {
                    // Dictionary.Add throws ArgumentException when two selected items share the
                    // same Type, so the caller must send at most one item per object type.
                    objectIIDsDict.Add(item.Type, new List<string>(item.IIDs));
                }
            }
            PackageManager manager = new PackageManager();
            return manager.GetReferenceObjectsButNotInOtherObjectsReference(
                (BusinessObjectType)type, new Guid(iid),
                objectIIDsDict).Select(kv => new PackageItemModel
                {
                    Type = kv.Key,
                    IIDs = kv.Value.ToArray()
                }).ToArray();
        }

        /// <summary>
        /// Encodes each selected object as "&lt;numeric type&gt;_&lt;iid&gt;" and passes the flat
        /// list to PackageManager. For example, type 3 with IID "abc" gives "3_abc". selectedItems
        /// and every IIDs array must be non-null here, or the loop throws NullReferenceException.
        /// </summary>
        public DataTable CheckBeforePurgePackageObjects(string pkgIID, PackageItemModel[] selectedItems)
        {
            var objIIds = new List<string>();
            foreach (var x in selectedItems)
            {
                // x.Type is cast to int before ToString, so the number goes into the key rather
                // than the enum's name.
                objIIds.AddRange(x.IIDs.Select(s => ((int)x.Type).ToString() + "_" + s));
            }
            return new PackageManager().CheckBeforePurgePackageObjects(pkgIID, objIIds);
        }

        /// <summary>
        /// Rejects a null selection with an FIException. It then flattens the per-type IID arrays
        /// into a two-column DataTable, so PackageManager receives every object in one structure.
        /// The returned int comes straight from PurgePackageAndObjects.
        /// </summary>
        public int PurgePackageObjects(string packageIID, PackageItemModel[] selectedItems)
        {
            if (selectedItems == null)
            {
                throw new FIException(0x6502781CU, "parameter can not be null.", null);
            }

            PackageManager manager = new PackageManager();

            // Column order matters, because Rows.Add below passes values by position: the object
            // IID first, then the numeric type.
            DataTable dtObjs = new DataTable();
            dtObjs.Columns.Add("ObjectId", typeof(string));
            dtObjs.Columns.Add("ObjectType", typeof(int));

            foreach (var typeItem in selectedItems)
            {
                // A null IIDs array in any item throws NullReferenceException here, after the
                // earlier rows have already been added.
                foreach (var objectId in typeItem.IIDs)
                {
                    dtObjs.Rows.Add(objectId, (int)typeItem.Type);
                }
            }
            return manager.PurgePackageAndObjects(packageIID, dtObjs);
        }

        #endregion Package Manager

        #region Freeform report related

        public DataTable GetTargetData(string chartIID)
        {
            // Chart target data is localized with the client language. The IID is passed through
            // as text.
            return ChartManager.GetTargetData(chartIID, this.ClientLanguage);
        }
        #endregion

        #region External Data
        /// <summary>
        /// Copies the JSON object's properties into a name-to-bool dictionary. Each value must be a
        /// JSON boolean or another token that the explicit bool conversion accepts, or the cast
        /// throws. pivotFields must be non-null, because ToList is called on it.
        /// </summary>
        public Dictionary<string, FIDataTable> GetExternalDataDistinct(string dataTableIID, JObject xFieldNames, ChartPivotStructure[] pivotFields)
        {
            var xNames = new Dictionary<string, bool>();
            foreach (var kv in xFieldNames)
            {
                // The indexer assignment lets a repeated key overwrite the earlier one instead of
                // throwing.
                xNames[kv.Key] = (bool)kv.Value;
            }
            return OtherManager.GetExternalDataDistinct(dataTableIID, xNames, pivotFields.ToList(), this.CurrentUserIID, this.ClientLanguage);
        }

        public FDataConnection[] GetDataConnectionNotExtend()
        {
            // Returns the data connections from DataConnectionManager.GetDataConnectionNotExtend.
            // No user or language is passed.
            return DataConnectionManager.GetDataConnectionNotExtend();
        }
        #endregion

        #region DailySales report
        /// <summary>
        /// Deserializes the manager's text result into a DailySalesReportList. An empty result
        /// gives a new empty list object.
        /// </summary>
        public DailySalesDataTable.DailySalesReportList GetDailySalesExpectResultWithParametersByDTTypeIID(string DTTypeIID, string DcIID, string cmdParas, string cmdType)
        {
            return GetDailySalesExpectResultWithParametersByDTTypeIID<DailySalesDataTable.DailySalesReportList>(DTTypeIID, DcIID, cmdParas, cmdType, ClientLanguage);
        }

        /// <summary>
        /// Uses the same generic helper as the method above, but passes reportIID in the cmdParas
        /// position and deserializes into DailySalesRowColList.
        /// </summary>
        public DailySalesDataTable.DailySalesRowColList GetDailySalesExpectResultWithParametersByReportIID(string DTTypeIID, string DcIID, string reportIID, string cmdType)
        {
            return GetDailySalesExpectResultWithParametersByDTTypeIID<DailySalesDataTable.DailySalesRowColList>(DTTypeIID, DcIID, reportIID, cmdType, ClientLanguage);
        }

        /// <summary>
        /// Gets a serialized result string from DataTableManager and deserializes it into T. When
        /// the string is null or empty, the freshly constructed T is returned and no
        /// deserialization is attempted. This is why T needs the new() constraint.
        /// </summary>
        private static T GetDailySalesExpectResultWithParametersByDTTypeIID<T>(string DTTypeIID, string DcIID, string cmdParas, string cmdType, string languageCode) where T : new()
        {
            T result = new T();
            DataTableManager dtMgr = new DataTableManager();
            string val = dtMgr.GetExpectResultWithParametersByDTTypeIID(DTTypeIID, DcIID, cmdParas, cmdType, languageCode);
            if (!string.IsNullOrEmpty(val))
                result = SerializerHelper.Deserialize<T>(val);
            return result;
        }


        #endregion

        #region GAUGE data
        /// <summary>
        /// pivotFields must be non-null, because ToList is called on it. The data table IID, the
        /// user and the language are forwarded unchanged.
        /// </summary>
        public Dictionary<string, FIDataTable> GetPivotValuesforGuage(string dataTableIID, ChartPivotStructure[] pivotFields)
        {
            return OtherManager.GetPivotValuesforGuage(dataTableIID, pivotFields.ToList(), this.CurrentUserIID, this.ClientLanguage);
        }
        #endregion

        #region Package List
        public DataTable GetPackageList()
        {
            PackageManager manager = new PackageManager();
            // The package list is loaded for the calling user only.
            DataTable dataTable = manager.GetPackageList(CurrentUserIID);

            return dataTable;
        }

        /// <summary>
        /// A null or empty packageiids array is passed through as is. The manager decides what
        /// happens.
        /// </summary>
        public void DeletePackages(string[] packageiids)
        {
            PackageManager manager = new PackageManager();
            manager.DeletePackages(packageiids);
        }

        public DataTable GetDistinctPackageList()
        {
            var packageList = new PackageManager().GetPackageList(CurrentUserIID);
            var defVer = "1.0.0.0";
            var pkgDict = new Dictionary<string, DataRow>();
            foreach (DataRow pkg in packageList.Rows)
            {
                var name = FIDbAccess.GetFieldString(pkg["PackageName"], "").ToLower();
                var ver = FIDbAccess.GetFieldString(pkg["Version"], defVer);
                Version tarVer = null;
                // Version.TryParse needs two to four numeric parts. For example, "2.1" parses,
                // while "v2" and "" fail and fall back to the default.
                var succ = Version.TryParse(ver, out tarVer);
                if (!succ)
                {
                    // The write-back is needed because the comparison branch below re-reads the
                    // stored row's Version with Version.Parse. That call would throw on the
                    // original unparseable text.
                    pkg["Version"] = defVer;
                    tarVer = new Version(defVer);
                }
                if (!pkgDict.ContainsKey(name))
                {
                    pkgDict[name] = pkg;
                }
                else
                {
                    var curVer = Version.Parse(FIDbAccess.GetFieldString(pkgDict[name]["Version"], defVer));
                    if (curVer < tarVer)
                    {
                        pkgDict[name] = pkg;
                    }
                }
            }
            // Iterates backward so that removing a row does not shift the indices still to be
            // visited. ContainsValue scans the dictionary for the exact DataRow object, so each
            // check is linear in the number of distinct names.
            for (var i = packageList.Rows.Count - 1; i >= 0; --i)
            {
                var pkg = packageList.Rows[i];
                if (!pkgDict.ContainsValue(pkg))
                {
                    packageList.Rows.Remove(pkg);
                }
            }
            return packageList;
        }
        #endregion

        #endregion

        #region CheckExport
        public string CheckExportPackage(PackageItemModel[] selectedItems)
        {
            // The selection, calling user and client language are passed to PackageManager, and
            // its message string is returned unchanged.
            return new PackageManager().CheckExportPackage(selectedItems, this.CurrentUserIID, this.ClientLanguage);
        }
        #endregion

        #region FRPT report list
        /// <summary>
        /// Returns a dictionary with two keys. "Group" holds the FRPT groups, and "Report" holds
        /// the report list localized to the client language.
        /// </summary>
        public Dictionary<string, object> GetFRPTReportList()
        {
            var rs = new ReportService();
            var groups = rs.GetFRPTGroup();

            var templates = rs.GetFRPTReportList(this.ClientLanguage);

            return new Dictionary<string, object>() { { "Group", groups }, { "Report", templates } };
        }

        #endregion

        #region Free Report

        public DataTable GetDataTableListForFreeReport(string categoryIID)
        {
            DataTableManager dataTableMgr = new DataTableManager();
            // Lists the data tables in one category that the calling user can see, localized with
            // the client language.
            return dataTableMgr.GetDataTableList(this.CurrentUserIID, categoryIID, this.ClientLanguage);
        }

        public DataTable GetChartPivotsFromBoard(string boardIID)
        {
            // The pivots are read from the given board for the calling user.
            return WorkspaceManager.GetChartPivotsFromBoard(boardIID, this.CurrentUserIID, this.ClientLanguage);
        }
        #endregion

        #region Schedule
        /// <summary>
        /// When the license lacks email subscription, returns a schedule with empty (not null)
        /// arrays and reads no data. Otherwise it loads the given user's schedule items and pairs
        /// them with that user's subscription emails.
        /// </summary>
        public EmailSchedule GetEmailSchedule(string userIid)
        {
            if (!FICLicense.EmailSubscribe)
                return new EmailSchedule() { Emails = new string[0], ScheduleItems = new EmailScheduleItem[0] };
            var schedules = ScheduleManager.GetEmailScheduleItems(userIid, ClientLanguage);
            var emails = UserManager.GetUserEmailsForSubscribe(userIid);
            return new EmailSchedule() { Emails = emails, ScheduleItems = schedules };
        }

        /// <summary>
        /// Same as GetEmailSchedule, but both the schedule items and the emails belong to the
        /// calling user.
        /// </summary>
        public EmailSchedule GetEmailScheduleForCurrent()
        {
            if (!FICLicense.EmailSubscribe)
                return new EmailSchedule() { Emails = new string[0], ScheduleItems = new EmailScheduleItem[0] };
            var schedules = ScheduleManager.GetEmailScheduleItems(this.CurrentUserIID, ClientLanguage);
            var emails = UserManager.GetUserEmailsForSubscribe(CurrentUserIID);
            return new EmailSchedule() { Emails = emails, ScheduleItems = schedules };
        }

        /// <summary>
        /// Schedule items are limited to one chart for the calling user. The emails are the calling
        /// user's full subscription list.
        /// </summary>
        public EmailSchedule GetEmailScheduleForChart(string chartIid)
        {
            if (!FICLicense.EmailSubscribe)
                return new EmailSchedule() { Emails = new string[0], ScheduleItems = new EmailScheduleItem[0] };
            var schedules = ScheduleManager.GetEmailScheduleItemsForChart(this.CurrentUserIID, chartIid, ClientLanguage);
            var emails = UserManager.GetUserEmailsForSubscribe(CurrentUserIID);
            return new EmailSchedule() { Emails = emails, ScheduleItems = schedules };
        }

        public void SaveEmailScheduleItems(EmailSchedule schedule, string chartIid)
        {
            // Passes the calling user, the schedule, the client language and the chart IID to
            // ScheduleManager in that order.
            ScheduleManager.SaveEmailScheduleItems(CurrentUserIID, schedule, ClientLanguage, chartIid);
        }

        /// <summary>
        /// Returns without doing anything when email subscription is not licensed, so deletions are
        /// ignored without notice in that case.
        /// </summary>
        public void DeleteEmailScheduleItem(string[] iid)
        {
            if (!FICLicense.EmailSubscribe)
                return;
            ScheduleManager.DeleteEmailScheduleItem(iid);
        }

        /// <summary>
        /// Lists every time zone the operating system reports. Each entry has the zone Id as its
        /// key and a label such as "Tokyo Standard Time(+09:00)". The offset is taken at the
        /// current UTC instant, so zones with daylight saving show the offset in force at the time
        /// of the call.
        /// </summary>
        public StringKeyValue[] GetTimezones()
        {
            var list = new List<StringKeyValue>();
            foreach (var item in TimeZoneInfo.GetSystemTimeZones())
            {
                var offset = item.GetUtcOffset(DateTime.UtcNow);
                // Hours.ToString("00") for -5 gives "-05", so the sign prefix is added only for
                // non-negative hours. An offset of zero shows as "+00:00". The Id is placed first
                // through format slot {3}.
                var name = string.Format("{3}({0}{1}:{2})", offset.Hours >= 0 ? "+" : "", offset.Hours.ToString("00"), offset.Minutes.ToString("00"), item.Id);
                var kv = new StringKeyValue()
                {
                    Key = item.Id,
                    Value = name
                };
                list.Add(kv);
            }
            return list.ToArray();
        }
        #endregion


        #region FilterManagement
        /// <summary>
        /// Loads the user's workspaces and removes those that are public to all but were not
        /// created by this user. Every other workspace is kept.
        /// </summary>
        public WorkSpace[] GetWorkspacesByUserIID(string useriid)
        {

            var wsps = WorkspaceManager.GetWorkspaceList(useriid, this.ClientLanguage);
            // Iterates backward so that RemoveAt does not skip the element that slides into the
            // removed slot.
            for (var i = wsps.Count - 1; i >= 0; --i)
            {
                var wsp = wsps[i];
                if (wsp.Level == (int)FICLevel.PublicForAll && !wsp.IsMyCreate)
                {
                    wsps.RemoveAt(i);
                }
            }
            return wsps.ToArray();
        }

        /// <summary>
        /// Casts userType to int. The other filter arguments are fixed at null, or -1 for the third
        /// argument.
        /// </summary>
        public WorkSpaceInfo[] GetWorkspacesByUserIid(string userIid, long userType)
        {
            return WorkspaceManager.GetWorkspaceByFilter(userIid, null, -1, null, null, this.ClientLanguage, (int)userType);
        }

        /// <summary>
        /// Maps a stored table-filter authorization to the editable item shape. A null condition
        /// becomes an empty string and the enum fields become ints. FilterTypeString is "Single
        /// Value" for type 0, otherwise the matching plugin's name, which is empty when no plugin
        /// matches. GetFilterObject repeats this mapping inline for global filters, which have no
        /// FieldName.
        /// </summary>
        public static FilterManagementItem ConvertFilter(TableFilterAuthorize item, List<Plugin> pluginList)
        {
            FilterManagementItem filter = new FilterManagementItem();
            filter.FieldName = item.FieldName;
            filter.FilterName = item.FilterName;
            filter.FilterCondition = item.FilterCondition ?? "";
            filter.FilterDataType = (int)item.FilterDataType;
            filter.FilterType = (int)item.FilterType;
            if (filter.FilterType == 0)
            {
                filter.FilterTypeString = "Single Value";
            }
            else
            {
                filter.FilterTypeString = getPluginName(item.PluginID, pluginList);
            }
            filter.FilterValue = item.FilterValue;
            filter.IID = item.IID;
            filter.PluginID = item.PluginID;
            return filter;
        }

        /// <summary>
        /// Builds the filter-management view for a user group or a user, chosen by casting typeid
        /// to DBObjectType. For any other type, GlobalFilters and DataTableList stay null and only
        /// an empty TableFilters array is returned. The plugin list is loaded once and shared by
        /// every conversion.
        /// </summary>
        public FilterObject GetFilterObject(string iid, long typeid)
        {
            var type = (FI.FIC.Contracts.DataObjects.Enumeration.DBObjectType)typeid;
            GlobalFilterAuthorize[] globalFilter = null;
            List<DataTableInfo> dataTableList = null;
            List<TableFilterObject> tableFilterList = new List<TableFilterObject>();
            List<Plugin> pluginList = new PluginManager().GetPlugin();
            // The UserGroup and User branches differ only in which manager methods they call. Each
            // data table that has table filters gets one TableFilterObject holding its converted
            // filters.
            if (type == FI.FIC.Contracts.DataObjects.Enumeration.DBObjectType.UserGroup)
            {
                globalFilter = GlobalFilterManager.GetGlobalFilterAuthorizeForGroup(iid);
                DataTableManager dtMgr = new DataTableManager();
                dataTableList = dtMgr.GetHaveTableFilterDataTableListForUserGroup(iid, ClientLanguage);
                if (dataTableList != null && dataTableList.Count > 0)
                {
                    foreach (DataTableInfo dt in dataTableList)
                    {
                        tableFilterList.Add(new TableFilterObject()
                        {
                            TableIID = dt.IID,
                            TableName = dt.DataTableName,
                            Filters = GlobalFilterManager.GetTableFilterAuthorizeForGroup(iid, dt.IID).Select(f => { return ConvertFilter(f, pluginList); }).ToArray()
                        });
                    }

                }
            }
            else if (type == FI.FIC.Contracts.DataObjects.Enumeration.DBObjectType.User)
            {
                globalFilter = GlobalFilterManager.GetGlobalFilterAuthorizeForUser(iid);
                DataTableManager dtMgr = new DataTableManager();
                dataTableList = dtMgr.GetHaveTableFilterDataTableList(iid, ClientLanguage);
                if (dataTableList != null && dataTableList.Count > 0)
                {
                    foreach (DataTableInfo dt in dataTableList)
                    {
                        tableFilterList.Add(new TableFilterObject()
                        {
                            TableIID = dt.IID,
                            TableName = dt.DataTableName,
                            Filters = GlobalFilterManager.GetTableFilterAuthorizeForUser(iid, dt.IID).Select(f => { return ConvertFilter(f, pluginList); }).ToArray()
                        });
                    }

                }
            }
            FilterObject result = new FilterObject();
            // GlobalFilters stays null, not an empty array, when nothing was loaded for the given
            // type.
            if (globalFilter != null)
            {
                List<FilterManagementItem> list = new List<FilterManagementItem>();
                foreach (GlobalFilterAuthorize item in globalFilter)
                {
                    FilterManagementItem filter = new FilterManagementItem();
                    filter.FilterName = item.FilterName;
                    filter.FilterCondition = item.FilterCondition ?? "";
                    filter.FilterDataType = (int)item.FilterDataType;
                    filter.FilterType = (int)item.FilterType;
                    if (filter.FilterType == 0)
                    {
                        filter.FilterTypeString = "Single Value";
                    }
                    else
                    {
                        filter.FilterTypeString = getPluginName(item.PluginID, pluginList);
                    }
                    filter.FilterValue = item.FilterValue;
                    filter.IID = item.IID;
                    filter.PluginID = item.PluginID;
                    list.Add(filter);
                }
                result.GlobalFilters = list.ToArray();
            }
            // DataTableList carries only each table's IID and name. The filters themselves are in
            // TableFilters.
            if (dataTableList != null)
            {
                List<DataTableManagementItem> list2 = new List<DataTableManagementItem>();
                foreach (DataTableInfo item2 in dataTableList)
                {
                    DataTableManagementItem filter2 = new DataTableManagementItem();
                    filter2.IID = item2.IID;
                    filter2.Name = item2.DataTableName;
                    list2.Add(filter2);
                }
                result.DataTableList = list2.ToArray();
            }
            result.TableFilters = tableFilterList.ToArray();
            return result;
        }

        /// <summary>
        /// Matches the IID against the preloaded list, ignoring case. Returns an empty string when
        /// the list is null or no plugin matches. Each plugin's IID must be non-null, because
        /// Equals is called on it.
        /// </summary>
        private static string getPluginName(string iid, List<Plugin> pluginList)
        {
            string result = "";
            if (pluginList != null)
            {
                Plugin plugin = pluginList.FirstOrDefault(p => { return p.IID.Equals(iid, StringComparison.OrdinalIgnoreCase); });
                if (plugin != null)
                {
                    result = plugin.PluginName;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null on success. When validation fails it returns an ErrorObject with code 1 and
        /// the localized message, and nothing is saved. Validation also changes the filters in
        /// place, clearing some values and replacing null with empty, and DoSaveFilter saves those
        /// changed values.
        /// </summary>
        public ErrorObject SaveFilter(SaveFilterObject item)
        {
            string error = "";
            if (!Validate(ref error, item, ClientLanguage))
            {
                return new ErrorObject() { ErrorCode = 1, ErrorMessage = error };
            }
            DoSaveFilter(item);
            return null;
        }

        /// <summary>
        /// Checks the global filters first, then each table's filters in order, and stops at the
        /// first invalid filter. The message is a localized template formatted with the filter name
        /// (and, for table filters, the table name), followed by a newline and the specific reason
        /// from ValidateFilter.
        /// </summary>
        private bool Validate(ref string error, SaveFilterObject FilterObj, string languageCode)
        {
            string error2 = "";
            if (FilterObj.GlobalFilter != null && FilterObj.GlobalFilter.Length != 0)
            {

                FilterManagementItem errorObj = null;
                if (!ValidateFilter(ref error2, FilterObj.GlobalFilter, out errorObj, languageCode))
                {
                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A016") + "\n";
                    // The newline is appended before formatting, so it is part of the format
                    // string. The template's placeholders are filled from errorObj, which
                    // ValidateFilter sets whenever it returns false.
                    error = string.Format(error, errorObj.FilterName);
                    error += error2;
                    return false;
                }
            }
            if (FilterObj.TableFilters != null && FilterObj.TableFilters.Length != 0)
            {
                // A table entry whose Filters array is null makes ValidateFilter throw, because
                // that method reads Filters.Length without a null check.
                foreach (TableFilterObject tableFilter in FilterObj.TableFilters)
                {
                    FilterManagementItem errorObj = null;
                    if (!ValidateFilter(ref error2, tableFilter.Filters, out errorObj, languageCode))
                    {
                        error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A017") + "\n";
                        error = string.Format(error, errorObj.FilterName, tableFilter.TableName);
                        error += error2;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the filters in order and stops at the first bad one, setting errorObj and a
        /// localized reason in error. A blank or whitespace condition skips the filter entirely.
        /// "Is Null" and "Is Not Null" clear the value, "In" skips the type check, and every other
        /// condition must parse as its data type. Then null becomes empty, and values longer than
        /// 2000 characters fail.
        /// </summary>
        private bool ValidateFilter(ref string error, FilterManagementItem[] Filters, out FilterManagementItem errorObj, string languageCode)
        {
            errorObj = null;
            for (int i = 0; i < Filters.Length; i++)
            {
                FilterManagementItem item = Filters[i];
                if (!string.IsNullOrWhiteSpace(item.FilterCondition))
                {
                    if (item.FilterCondition == isnull || item.FilterCondition == isnotnull)
                    {
                        item.FilterValue = "";
                    }
                    else if (item.FilterCondition != sqlIn)
                    {
                        bool result = true;
                        switch (item.FilterDataType)
                        {
                            // bool.Parse accepts only "true" or "false", ignoring case. Text such
                            // as "1" or "yes" fails and sets the Boolean message.
                            case (int)FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Boolean:
                                try
                                {
                                    bool.Parse(item.FilterValue);
                                }
                                catch
                                {
                                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A012");
                                    result = false;
                                }
                                break;
                            case (int)FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.DateTime:
                                try
                                {
                                    // The value is parsed with a new DateTimeFormatInfo, which
                                    // uses culture-independent format settings. The '.' and '/'
                                    // separators are then replaced by '-'. The text must begin
                                    // with the parsed date written in one of eight month-first or
                                    // year-first patterns, with one- or two-digit month and day.
                                    DateTime dt = DateTime.Now;
                                    try
                                    {
                                        dt = DateTime.Parse(item.FilterValue, new System.Globalization.DateTimeFormatInfo());
                                    }
                                    catch { }
                                    string date = item.FilterValue.Replace(".", "-").Replace("/", "-");
                                    if (!(date.StartsWith(dt.ToString("MM-dd-yyyy")) ||
                                        date.StartsWith(dt.ToString("MM-d-yyyy")) ||
                                         date.StartsWith(dt.ToString("M-dd-yyyy")) ||
                                         date.StartsWith(dt.ToString("M-d-yyyy")) ||
                                         date.StartsWith(dt.ToString("yyyy-MM-dd")) ||
                                         date.StartsWith(dt.ToString("yyyy-MM-d")) ||
                                        date.StartsWith(dt.ToString("yyyy-M-dd")) ||
                                         date.StartsWith(dt.ToString("yyyy-M-d"))
                                        ))
                                    {
                                        // Throwing here sends a value that parses but does not
                                        // match any pattern into the same catch block as a failed
                                        // parse, so both produce the same localized message.
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A013");
                                    error += " " + ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A286");
                                    result = false;
                                }
                                break;
                            // Double filter values are checked by parsing with the server's
                            // current culture, so the accepted decimal separator depends on that
                            // culture.
                            case (int)FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Double:
                                try
                                {
                                    float.Parse(item.FilterValue);
                                }
                                catch
                                {
                                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A014");
                                    result = false;
                                }
                                break;
                            case (int)FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Int32:
                                try
                                {
                                    // int.Parse rejects decimals and values outside the Int32
                                    // range. For example, "2147483648" fails and sets the Int32
                                    // message.
                                    int.Parse(item.FilterValue);
                                }
                                catch
                                {
                                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A015");
                                    result = false;
                                }
                                break;
                            case (int)FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.GUID:
                                try
                                {
                                    // An empty GUID value is replaced with Guid.Empty's text
                                    // instead of being rejected. Any other value must parse as a
                                    // Guid.
                                    if (string.IsNullOrEmpty(item.FilterValue))
                                        item.FilterValue = Guid.Empty.ToString();
                                    else
                                        new Guid(item.FilterValue);
                                }
                                catch
                                {
                                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_FILTERMANAGEMENT_A018");
                                    result = false;
                                }
                                break;
                        }
                        // Any type check that failed stops the whole walk. Filters after this one
                        // are not examined or changed.
                        if (!result)
                        {
                            errorObj = item;
                            return result;
                        }
                    }
                    // Runs for every non-blank condition, including "In", so the length check
                    // below never sees null.
                    if (item.FilterValue == null)
                        item.FilterValue = "";
                    // The limit is exactly 2000 characters: a 2000-character value passes and a
                    // 2001-character value fails. This message is not localized.
                    if (item.FilterValue.Length > 2000)
                    {
                        errorObj = item;
                        error = "The length of the Filter Value must be less than 2000.";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the validated items back into authorization objects, saving null values as
        /// empty strings. Global and table filters are saved together in one manager call. Type 1
        /// saves for a user group and Type 2 for a user, with UserIID holding the group or user
        /// IID. Any other Type builds both lists but saves nothing.
        /// </summary>
        private void DoSaveFilter(SaveFilterObject filterObject)
        {
            List<GlobalFilterAuthorize> globalFilterList = new List<GlobalFilterAuthorize>();
            if (filterObject.GlobalFilter != null)
            {
                foreach (FilterManagementItem item in filterObject.GlobalFilter)
                {
                    GlobalFilterAuthorize global = new GlobalFilterAuthorize();
                    global.FilterName = item.FilterName;
                    global.FilterCondition = item.FilterCondition;
                    global.FilterDataType = (FI.FIC.Contracts.DataObjects.Enumeration.DBDataType)item.FilterDataType;
                    global.FilterType = (FI.FIC.Contracts.DataObjects.Enumeration.FilterType)item.FilterType;
                    global.FilterValue = item.FilterValue ?? "";
                    global.IID = item.IID;
                    global.PluginID = item.PluginID;
                    globalFilterList.Add(global);
                }
            }
            List<TableFilterAuthorize> tableFilterList = new List<TableFilterAuthorize>();
            if (filterObject.TableFilters != null)
            {
                foreach (TableFilterObject itemT in filterObject.TableFilters)
                {
                    // Every table's Filters array must be non-null. Filters from all tables are
                    // merged into one flat list, and each keeps its own IID.
                    foreach (FilterManagementItem item2 in itemT.Filters)
                    {
                        TableFilterAuthorize filter = new TableFilterAuthorize();
                        filter.FilterName = item2.FilterName;
                        filter.FilterCondition = item2.FilterCondition;
                        filter.FilterDataType = (FI.FIC.Contracts.DataObjects.Enumeration.DBDataType)item2.FilterDataType;
                        filter.FilterType = (FI.FIC.Contracts.DataObjects.Enumeration.FilterType)item2.FilterType;
                        filter.FilterValue = item2.FilterValue ?? "";
                        filter.IID = item2.IID;
                        filter.PluginID = item2.PluginID;
                        tableFilterList.Add(filter);
                    }
                }
            }
            if (filterObject.Type == 1)
            {
                GlobalFilterManager.SaveGlobalFilterAuthorizeForGroup(filterObject.UserIID, globalFilterList.ToArray(), tableFilterList.ToArray());
            }
            else if (filterObject.Type == 2)
            {
                GlobalFilterManager.SaveGlobalFilterAuthorizeForUser(filterObject.UserIID, globalFilterList.ToArray(), tableFilterList.ToArray());
            }
        }
        #endregion

        #region Risk Data Source
        /// <summary>
        /// Turns a plugin's data into a DataSourceObject. Key and value captions come from the
        /// plugin's caption list. Columns are found by the configured value, display and parent
        /// field names, falling back to ID, Description and PID. The rows become either a flat list
        /// sorted by ID or a tree built from PID links. When the plugin structure is not found, an
        /// empty object is returned.
        /// </summary>
        public DataSourceObject GetDataSource(string dsiid)
        {
            var result = new DataSourceObject();
            var dsStructure = new PluginManager().GetPluginStructure(dsiid);
            if (dsStructure == null)
                return new DataSourceObject();

            var dsMrg = new PluginManager();
            var dt = dsMrg.GetPluginData(dsiid);

            if (dsStructure.PlugInCaptions != null && dsStructure.PlugInCaptions.Length > 0)
            {
                // The key caption belongs to ValueField and the value caption to DisplayField,
                // matching how ID and Description are filled further down.
                var keyCap = dsStructure.PlugInCaptions.FirstOrDefault(p => p.FieldName == dsStructure.DataImport.ValueField);
                if (keyCap != null)
                    result.KeyCaption = keyCap.FieldCaption;

                var valueCap = dsStructure.PlugInCaptions.FirstOrDefault(p => p.FieldName == dsStructure.DataImport.DisplayField);
                if (valueCap != null)
                    result.ValueCaption = valueCap.FieldCaption;
            }

            int descIdx = dt.Columns.IndexOf(dsStructure.DataImport.DisplayField);
            int valIdx = dt.Columns.IndexOf(dsStructure.DataImport.ValueField);
            int pidIdx = dt.Columns.IndexOf(dsStructure.DataImport.ParentField);

            // When a configured column is absent, IndexOf returns -1 and the conventional name is
            // tried next. descIdx and valIdx must end up non-negative or the row reads below
            // throw, while pidIdx may stay -1.
            if (descIdx < 0)
            {
                descIdx = dt.Columns.IndexOf("Description");
            }

            if (valIdx < 0)
            {
                valIdx = dt.Columns.IndexOf("ID");
            }

            if (pidIdx < 0)
            {
                pidIdx = dt.Columns.IndexOf("PID");
            }

            result.IID = dsStructure.IID;
            // A structure flagged as flat (IsFlat == 1) is treated as flat without looking at the
            // data. Otherwise IsFlat inspects the rows, so an unflagged source can still come out
            // flat.
            result.IsFlat = dsStructure.IsFlat == 1;
            if (!result.IsFlat)
            {
                result.IsFlat = IsFlat(dt, valIdx, pidIdx);
            }
            result.Name = dsStructure.PluginName;
            var dataList = new List<DataSourceData>();
            if (result.IsFlat)
            {
                // Select with an empty filter returns every row, sorted ascending by the value
                // column in that column's own type. Each ID is also converted to Value according
                // to DSIDDataType: Int32 and Double become double, DateTime becomes a DateTime,
                // and any other type keeps the ID text. A failed parse leaves Value unset.
                foreach (DataRow dr in dt.Select("", $"{dt.Columns[valIdx].ColumnName} asc"))
                {
                    var item = new DataSourceData();
                    item.ID = dr[valIdx].ToString();
                    switch (dsStructure.DSIDDataType)
                    {
                        case DBDataType.Int32:
                        case DBDataType.Double:
                            {
                                double value = 0;
                                if (double.TryParse(item.ID, out value))
                                {
                                    item.Value = value;
                                }
                            }

                            break;
                        case DBDataType.DateTime:
                            {
                                DateTime value = new DateTime();
                                if (DateTime.TryParse(item.ID, out value))
                                {
                                    item.Value = value;
                                }
                            }
                            break;
                        default:
                            item.Value = item.ID;
                            break;
                    }
                    item.Description = dr[descIdx].ToString();
                    // PID is set only when a parent column exists. A DBNull parent gives an empty
                    // string through ToString.
                    if (pidIdx >= 0)
                        item.PID = dr[pidIdx].ToString();
                    dataList.Add(item);
                }
            }
            else
            {
                // This branch runs only when pidIdx is non-negative, because IsFlat returns true
                // otherwise, so PID is never null here. Rows are indexed by ID, and a repeated ID
                // keeps the last row. Each item whose PID is a known ID is then added to that
                // parent's SubData, and the rest become roots. For example, A with an empty PID
                // and B with PID "A" give one root A with SubData [B].
                var dict = new Dictionary<string, DataSourceData>();
                foreach (DataRow dr in dt.Select("", $"{dt.Columns[valIdx].ColumnName} asc"))
                {
                    var item = new DataSourceData();
                    item.ID = dr[valIdx].ToString();
                    item.Description = dr[descIdx].ToString();
                    if (pidIdx >= 0)
                        item.PID = dr[pidIdx].ToString();
                    dict[item.ID] = item;
                }
                foreach (var kv in dict)
                {
                    if (dict.ContainsKey(kv.Value.PID))
                    {
                        var p = dict[kv.Value.PID];
                        // SubData is an array, so each new child copies the existing children into
                        // a new list and back into an array. Adding n children to one parent costs
                        // on the order of n² copies.
                        var subData = new List<DataSourceData>();
                        if (p.SubData != null)
                        {
                            subData.AddRange(p.SubData);
                        }
                        subData.Add(kv.Value);
                        p.SubData = subData.ToArray();
                    }
                    else
                    {
                        dataList.Add(kv.Value);
                    }
                }
            }

            result.Data = dataList.ToArray();

            return result;
        }

        /// <summary>
        /// Decides flatness from the rows when the structure does not declare it.
        /// </summary>
        private bool IsFlat(DataTable dt, int idIndex, int pidIndex)
        {
            // Without a parent column there can be no hierarchy, so the data counts as flat.
            if (pidIndex < 0)
                return true;

            List<string> plist = new List<string>();
            List<string> idlist = new List<string>();

            foreach (DataRow dr in dt.Rows)
            {
                string id = dr[idIndex].ToString();
                if (idlist.IndexOf(id) >= 0)
                {
                    return false;
                }
                string pid = dr[pidIndex].ToString();
                if (plist.IndexOf(pid) >= 0)
                {
                    return false;
                }
                plist.Add(id);
                idlist.Add(pid);
            }
            return true;
        }
        #endregion

        #region FRS User Permission Setting

        /// <summary>
        /// Recursively copies a tree node into a PermissionItem. Selected is true when the node's
        /// ID is in the selected list. Disabled is true when the node is selected but its ID is
        /// missing from the enabled list, and a null enabled list never disables anything. For
        /// example, with selected [D1, D2] and enabled [D1], D2 comes back selected and disabled.
        /// </summary>
        private PermissionItem CopyFromTreeNode(FTreeNode node, List<string> selected, List<string> enabled)
        {
            var item = new PermissionItem()
            {
                ID = node.ID,
                Description = node.Description,
                Selected = selected == null ? false : selected.Contains(node.ID),
            };
            item.Disabled = item.Selected && enabled != null && !enabled.Contains(node.ID);

            if (node.Children != null && node.Children.Count > 0)
            {
                var children = new List<PermissionItem>();
                foreach (var child in node.Children)
                {
                    children.Add(CopyFromTreeNode(child, selected, enabled));
                }
                item.SubData = children.ToArray();
            }
            return item;
        }

        /// <summary>
        /// Places all top-level department nodes under a synthetic "ALL" root. The root's Selected
        /// and Disabled follow the same rule as the nodes, using the ID "ALL". Callers reuse one
        /// DepartmentManager for several panels and pass different lists.
        /// </summary>
        private PermissionGroup GetDepartmentGroup(DepartmentManager deptManager, string caption, List<string> departments, List<string> enabledList)
        {
            var deptGroup = new PermissionGroup() { Title = caption };
            var deptNodes = deptManager.Nodes;

            var deptItems = new List<PermissionItem>();
            foreach (var dept in deptNodes)
            {
                deptItems.Add(CopyFromTreeNode(dept, departments, enabledList));
            }

            var deptAll = new PermissionItem() { ID = "ALL", Description = "ALL", SubData = deptItems.ToArray(), Selected = departments != null && departments.Contains("ALL") };
            deptAll.Disabled = deptAll.Selected && enabledList != null && !enabledList.Contains("ALL");
            deptGroup.Nodes = new PermissionItem[] { deptAll };
            return deptGroup;
        }

        /// <summary>
        /// Same structure as GetDepartmentGroup, built over the location tree from
        /// LocationManager.Nodes.
        /// </summary>
        private PermissionGroup GetLocationGroup(LocationManager locManager, string caption, List<string> locations, List<string> enabledList)
        {
            var locGroup = new PermissionGroup() { Title = caption };
            var locNodes = locManager.Nodes;

            var locItems = new List<PermissionItem>();
            foreach (var loc in locNodes)
            {
                locItems.Add(CopyFromTreeNode(loc, locations, enabledList));
            }

            var locAll = new PermissionItem() { ID = "ALL", Description = "ALL", SubData = locItems.ToArray(), Selected = locations != null && locations.Contains("ALL") };
            locAll.Disabled = locAll.Selected && enabledList != null && !enabledList.Contains("ALL");
            locGroup.Nodes = new PermissionItem[] { locAll };
            return locGroup;
        }

        /// <summary>
        /// Builds seven permission panels for one FRS user: reports grouped by report group,
        /// departments, locations, drill-down departments and locations, and hidden-report
        /// departments and locations. For a designer, the ALL root and every group are selected and
        /// disabled, and each report is selected but disabled only when it is missing from
        /// ReportsForUser.
        /// </summary>
        public PermissionGroup[] GetFrsUserPermissions(string userId)
        {
            var dbConn = new FISqlConnection(FICHostEnvironment.FrsDbConnectionString);

            var userAcl = new FrsACL(userId);
            // The CTE adds a synthetic group '00' named 'Default Group' to the real report groups.
            // The left join keeps groups that have no reports, as rows with a null InnerID.
            // RptLevel adds up matching row counts from six ACL tables, where a row matches the
            // report or 'ALL'. The loop below uses only whether that sum is zero.
            var rptTableQuery = @"with g as (select * from ReportGroup union select '00','Default Group','',0) 
                                          select InnerID,TableName,g.GroupName,g.GroupID,g.OrderID,(select sum(c) from (select count(1) as c from ReportDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID 
			union select count(1) from ReportLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDrillDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportDrillLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDepartmentACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportLocationACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID) as tt) as RptLevel  from g 
                                          left join [Tables] t on g.GroupID=t.GroupID 
                                          where g.GroupID is not null order by TableName";
            var rptTable = dbConn.GetDataTableBySQL(rptTableQuery);
            // Groups rows by group name and orders the groups by the OrderID of each group's first
            // row. Within a group, rows keep the query's TableName order, because GroupBy
            // preserves source order.
            var rptGroups = from r in rptTable.Rows.Cast<DataRow>()
                            group r by FIDbAccess.GetFieldString(r["GroupName"], string.Empty) into g
                            orderby FIDbAccess.GetFieldInt(g.First()["OrderID"], 0)
                            select g;
            var rptGroup = new PermissionGroup() { Title = "FI_FRS_UPG012" };
            var rptAll = new PermissionItem() { ID = "ALL", Description = "ALL", Selected = userAcl.isDesigner, Disabled = userAcl.isDesigner };
            var rpts = new List<PermissionItem>();
            foreach (var group in rptGroups)
            {
                // The grouping key is the name, so the group's ID is read from its first row
                // inside the loop.
                var rg = new PermissionItem() { Description = group.Key, Selected = userAcl.isDesigner, Disabled = userAcl.isDesigner };
                var reports = new List<PermissionItem>();
                foreach (var rpt in group)
                {
                    // rg.ID is null only for the first row of the group. A non-designer's group
                    // selection and lock state are set from the report-group lists at that point.
                    if (rg.ID == null)
                    {
                        rg.ID = FIDbAccess.GetFieldString(rpt["GroupID"], string.Empty);
                        if (!userAcl.isDesigner)
                        {
                            rg.Selected = userAcl.ReportGrps.Contains(rg.ID);
                            rg.Disabled = rg.Selected && !userAcl.ReportGrpsForUser.Contains(rg.ID);
                        }
                    }
                    // A null InnerID comes from a group with no reports. Such groups still appear,
                    // with an empty SubData array.
                    var reportInner = FIDbAccess.GetFieldString(rpt["InnerID"], null);
                    if (reportInner != null)
                    {
                        var r = new PermissionItem()
                        {
                            ID = reportInner,
                            Description = FIDbAccess.GetFieldString(rpt["TableName"], string.Empty),
                            Selected = (userAcl.isDesigner || userAcl.Reports.Contains(reportInner)),
                            Disabled = userAcl.isDesigner,
                            RptLevel = FIDbAccess.GetFieldInt(rpt["RptLevel"], 0) == 0 ? "Black" : "Green",
                        };
                        // This replaces the Disabled value from the initializer. A selected report
                        // is locked unless it is in ReportsForUser, whether or not the user is a
                        // designer.
                        r.Disabled = r.Selected && !userAcl.ReportsForUser.Contains(reportInner);
                        reports.Add(r);
                    }
                }
                rg.SubData = reports.ToArray();
                rpts.Add(rg);
            }
            rptAll.SubData = rpts.ToArray();
            rptGroup.Nodes = new PermissionItem[] { rptAll };

            // One DepartmentManager and one LocationManager serve all six tree panels, so each
            // tree is read from the same manager instance.
            var deptManager = new DepartmentManager();
            var locManager = new LocationManager();
            var deptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG015", userAcl.Departments, userAcl.DepartmentsForUser);
            var locGroup = GetLocationGroup(locManager, "FI_FRS_UPG016", userAcl.Locations, userAcl.LocationsForUser);
            var drillDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG027", userAcl.DrilldownDepartments, userAcl.DrilldownDepartmentsForUser);
            var drillLocGroup = GetLocationGroup(locManager, "FI_FRS_UPG028", userAcl.DrilldownLocations, userAcl.DrilldownLocationsForUser);
            var hiddenDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG029", userAcl.HiddenRptDepartments, userAcl.HiddenRptDepartmentsForUser);
            var hiddenlocGroup = GetLocationGroup(locManager, "FI_FRS_UPG030", userAcl.HiddenRptLocations, userAcl.HiddenRptLocationsForUser);

            // The panel order is fixed: reports, departments, locations, drill-down departments,
            // drill-down locations, hidden departments, hidden locations.
            return new PermissionGroup[] { rptGroup, deptGroup, locGroup, drillDeptGroup, drillLocGroup, hiddenDeptGroup, hiddenlocGroup };

        }

        /// <summary>
        /// Group version of the permission panels. Report and report-group selections come from
        /// ReportACL_GRP and ReportGrpACL_GRP for the group, nothing is disabled, and the tree
        /// selections come from FrsACL's group getters. When the FRS license allows budgets, three
        /// more panels follow: a flat budget list and budget department and location trees.
        /// </summary>
        public PermissionGroup[] GetFrsUserGroupPermissions(string groupId)
        {
            var dbConn = new FISqlConnection(FICHostEnvironment.FrsDbConnectionString);

            var reports = dbConn.GetDataTableBySQL("select RptInnerID from ReportACL_GRP where GroupID={0}", groupId);
            var reportList = new List<string>();
            foreach (DataRow report in reports.Rows)
            {
                reportList.Add(FIDbAccess.GetFieldString(report["RptInnerID"], string.Empty));
            }

            var reportGroups = dbConn.GetDataTableBySQL("select RptGroupID from ReportGrpACL_GRP where GroupID={0}", groupId);
            var reportGroupList = new List<string>();
            foreach (DataRow reportGroup in reportGroups.Rows)
            {
                reportGroupList.Add(FIDbAccess.GetFieldString(reportGroup["RptGroupID"], string.Empty));
            }

            var rptTable = dbConn.GetDataTableBySQL(@"with g as (select * from ReportGroup union select '00','Default Group','',0) 
                                          select InnerID,TableName,g.GroupName,g.GroupID,g.OrderID, (select sum(c) from (select count(1) as c from ReportDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID 
			union select count(1) from ReportLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDrillDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportDrillLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDepartmentACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportLocationACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID) as tt) as RptLevel from g 
                                          left join [Tables] t on g.GroupID=t.GroupID
                                          where g.GroupID is not null order by TableName");
            var rptGroups = from r in rptTable.Rows.Cast<DataRow>()
                            group r by FIDbAccess.GetFieldString(r["GroupName"], string.Empty) into g
                            orderby FIDbAccess.GetFieldInt(g.First()["OrderID"], 0)
                            select g;
            var rptGroup = new PermissionGroup() { Title = "FI_FRS_UPG012" };
            var rptAll = new PermissionItem() { ID = "ALL", Description = "ALL" };
            var rpts = new List<PermissionItem>();
            foreach (var group in rptGroups)
            {
                var rg = new PermissionItem() { Description = group.Key };
                var rgs = new List<PermissionItem>();
                foreach (var rpt in group)
                {
                    if (rg.ID == null)
                    {
                        rg.ID = FIDbAccess.GetFieldString(rpt["GroupID"], string.Empty);
                        // A report group counts as selected when its own ID, or the "ALL" marker,
                        // is in the group's report-group list.
                        rg.Selected = reportGroupList.Contains(rg.ID) || reportGroupList.Contains("ALL");
                    }
                    var reportInner = FIDbAccess.GetFieldString(rpt["InnerID"], null);
                    if (reportInner != null)
                    {
                        rgs.Add(new PermissionItem()
                        {
                            ID = reportInner,
                            Description = FIDbAccess.GetFieldString(rpt["TableName"], string.Empty),
                            Selected = reportList.Contains(reportInner),
                            RptLevel = FIDbAccess.GetFieldInt(rpt["RptLevel"], 0) == 0 ? "Black" : "Green",
                        });
                    }
                }
                rg.SubData = rgs.ToArray();
                rpts.Add(rg);
            }
            rptAll.SubData = rpts.ToArray();
            rptGroup.Nodes = new PermissionItem[] { rptAll };

            var deptManager = new DepartmentManager();
            var locManager = new LocationManager();
            // The enabled list is null for every group panel, so CopyFromTreeNode never disables a
            // node here.
            var deptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG015", FrsACL.GetGroupDepartments(groupId), null);
            var locGroup = GetLocationGroup(locManager, "FI_FRS_UPG016", FrsACL.GetGroupLocations(groupId), null);
            var drillDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG027", FrsACL.GetGroupDrilldownDepartments(groupId), null);
            var drillLocGroup = GetLocationGroup(locManager, "FI_FRS_UPG028", FrsACL.GetGroupDrilldownLocations(groupId), null);
            var hiddenDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG029", FrsACL.GetGroupHiddenRptDepartments(groupId), null);
            var hiddenlocGroup = GetLocationGroup(locManager, "FI_FRS_UPG030", FrsACL.GetGroupHiddenRptLocations(groupId), null);
            if (FRSLicense.CanUseBudget)
            {
                var budgetIds = FrsACL.GetGroupBudgets(groupId);
                // Budgets are listed by name and then version. Each one is keyed "name_version",
                // so "Plan" with version "2" gets the ID "Plan_2" and the description
                // "Plan-<localized version caption> 2". A budget is selected only when the group's
                // budget list contains that exact key.
                var budgets = dbConn.GetDataTableBySQL("select IID,BudgetName,BudgetVersion from Budget order by BudgetName,BudgetVersion");
                var versionCaption = ResManager.GetLanguage(ClientLanguage, "FI_FRS_BLRD0055");
                var budgetGroup = new PermissionGroup() { Title = "FI_FRS_UPG036" };
                var budgetAll = new PermissionItem() { ID = "ALL", Description = "ALL", Selected = budgetIds.Contains("ALL") };
                var budgetItems = new List<PermissionItem>();
                foreach (DataRow budget in budgets.Rows)
                {
                    var budgetName = FIDbAccess.GetFieldString(budget["BudgetName"], string.Empty);
                    var budgetVersion = FIDbAccess.GetFieldString(budget["BudgetVersion"], string.Empty);
                    var budgetKey = budgetName + "_" + budgetVersion;
                    budgetItems.Add(new PermissionItem() { ID = budgetKey, Description = budgetName + "-" + versionCaption + " " + budgetVersion, Selected = budgetIds.Contains(budgetKey) });
                }
                budgetAll.SubData = budgetItems.ToArray();
                budgetGroup.Nodes = new PermissionItem[] { budgetAll };

                var budgetDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG037", FrsACL.GetGroupBudgetDepartments(groupId), null);
                var budgetLocGroup = GetLocationGroup(locManager, "FI_FRS_UPG039", FrsACL.GetGroupBudgetLocations(groupId), null);
                // With budgets enabled, the seven usual panels come first and the budget list,
                // budget departments and budget locations are appended in that order.
                return new PermissionGroup[] { rptGroup, deptGroup, locGroup, drillDeptGroup, drillLocGroup, hiddenDeptGroup, hiddenlocGroup, budgetGroup, budgetDeptGroup, budgetLocGroup };
            }

            return new PermissionGroup[] { rptGroup, deptGroup, locGroup, drillDeptGroup, drillLocGroup, hiddenDeptGroup, hiddenlocGroup };
        }

        /// <summary>
        /// Lists only the reports the group can reach, through a granted report group or a directly
        /// granted report. Reports carry no selection state, and the department and location trees
        /// are returned with nothing selected. The join here starts from Tables and left joins
        /// ReportGroup, so reports whose group row is missing get an empty group name.
        /// </summary>
        public PermissionGroup[] GetFrsUserGroupReportPermissions(string groupId)
        {
            var dbConn = new FISqlConnection(FICHostEnvironment.FrsDbConnectionString);
            var rptTable = dbConn.GetDataTableBySQL(@"select InnerID,TableName,g.GroupName,g.GroupID,g.OrderID,(select sum(c) from (select count(1) as c from ReportDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID 
			union select count(1) from ReportLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDrillDepartmentACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportDrillLocationACL_GRP where RptInnerID='ALL' or RptInnerID=t.InnerID union select count(1) from ReportDepartmentACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID
			union select count(1) from ReportLocationACL_GRP_DSRpt where RptInnerID='ALL' or RptInnerID=t.InnerID) as tt) as RptLevel from [Tables] t 
                                          left join ReportGroup g on g.GroupID=t.GroupID 
                                          where t.GroupID in (select RptGroupID from ReportGrpACL_GRP where GroupID={0})
                                          or t.InnerID in (select RptInnerID from ReportACL_GRP where GroupID={0}) 
                                          order by TableName", groupId);
            var rptGroups = from r in rptTable.Rows.Cast<DataRow>()
                            group r by FIDbAccess.GetFieldString(r["GroupName"], string.Empty) into g
                            orderby FIDbAccess.GetFieldInt(g.First()["OrderID"], 0)
                            select g;
            var rptGroup = new PermissionGroup() { Title = "FI_FRS_UPG012" };
            var rptAll = new PermissionItem() { ID = "ALL", Description = "ALL" };
            var rpts = new List<PermissionItem>();
            foreach (var group in rptGroups)
            {
                var rg = new PermissionItem() { Description = group.Key };
                // A group name read as empty is shown as ID "00", "Default Group". The ID is then
                // non-null, so the first-row check below leaves it unchanged.
                if (string.IsNullOrEmpty(group.Key))
                {
                    rg.ID = "00";
                    rg.Description = "Default Group";
                }
                var rgs = new List<PermissionItem>();
                foreach (var rpt in group)
                {
                    if (rg.ID == null)
                        rg.ID = FIDbAccess.GetFieldString(rpt["GroupID"], string.Empty);
                    rgs.Add(new PermissionItem()
                    {
                        ID = FIDbAccess.GetFieldString(rpt["InnerID"], string.Empty),
                        Description = FIDbAccess.GetFieldString(rpt["TableName"], string.Empty),
                        RptLevel = FIDbAccess.GetFieldInt(rpt["RptLevel"], 0) == 0 ? "Black" : "Green",
                    });
                }
                rg.SubData = rgs.ToArray();
                rpts.Add(rg);
            }
            rptAll.SubData = rpts.ToArray();
            rptGroup.Nodes = new PermissionItem[] { rptAll };

            var deptManager = new DepartmentManager();
            var locManager = new LocationManager();
            // Null selected and enabled lists give trees with nothing selected or disabled.
            var deptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG015", null, null);
            var locGroup = GetLocationGroup(locManager, "FI_FRS_UPG016", null, null);
            var drillDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG027", null, null);
            var drillLocGroup = GetLocationGroup(locManager, "FI_FRS_UPG028", null, null);
            var hiddenDeptGroup = GetDepartmentGroup(deptManager, "FI_FRS_UPG029", null, null);
            var hiddenlocGroup = GetLocationGroup(locManager, "FI_FRS_UPG030", null, null);

            return new PermissionGroup[] { rptGroup, deptGroup, locGroup, drillDeptGroup, drillLocGroup, hiddenDeptGroup, hiddenlocGroup };

        }

        /// <summary>
        /// Saves each category for one user but keeps an incoming ID only when it is in that
        /// category's ForUser list or not already in the current list. Each current list is then
        /// replaced and saved category by category, and the method returns null. For example, with
        /// current [A, B], ForUser [A] and incoming [A, B, C], the saved list is [A, C]. Reports
        /// are skipped entirely for designers.
        /// </summary>
        public string SaveFrsUserPermissions(string userId, string[] reports, string[] depts, string[] locs,
            string[] deptsDrill, string[] locsDrill, string[] deptsHidden, string[] locsHidden)
        {

            var userAcl = new FrsACL(userId);
            if (!userAcl.isDesigner)
            {
                var newReportGrps = new List<string>();
                var newReports = new List<string>();
                foreach (var report in reports)
                {
                    if (!string.IsNullOrEmpty(report))
                    {
                        // Report-group IDs and report IDs arrive in one array and are told apart
                        // by length. Fewer than 10 characters, such as "00", means a report group,
                        // and 10 or more means a report InnerID.
                        if (report.Length < 10)
                        {
                            if (userAcl.ReportGrpsForUser.Contains(report) ||
                                !userAcl.ReportGrps.Contains(report))
                            {
                                newReportGrps.Add(report);
                            }
                        }
                        else
                        {
                            if (userAcl.ReportsForUser.Contains(report) ||
                                !userAcl.Reports.Contains(report))
                            {
                                newReports.Add(report);
                            }
                        }
                    }
                }
                // The ACL's lists are replaced in place first and then saved. The report groups
                // are saved before the reports.
                userAcl.ReportGrps.Clear();
                userAcl.ReportGrps.AddRange(newReportGrps);
                userAcl.Reports.Clear();
                userAcl.Reports.AddRange(newReports);
                userAcl.SaveReportGrp();
                userAcl.SaveReport();
            }

            // One scratch list is reused for all six categories and cleared before each one, so no
            // category receives another's IDs.
            var lst = new List<string>();

            foreach (var dept in depts)
            {
                if (!string.IsNullOrEmpty(dept))
                {
                    if (userAcl.DepartmentsForUser.Contains(dept) ||
                        !userAcl.Departments.Contains(dept))
                    {
                        lst.Add(dept);
                    }
                }
            }
            userAcl.Departments.Clear();
            userAcl.Departments.AddRange(lst);
            // Each category is saved right after its list is rebuilt. An exception in a later
            // category leaves the earlier saves in place.
            userAcl.SaveDepartment();

            lst.Clear();
            foreach (var deptHidden in deptsDrill)
            {
                if (!string.IsNullOrEmpty(deptHidden))
                {
                    if (userAcl.DrilldownDepartmentsForUser.Contains(deptHidden) ||
                        !userAcl.DrilldownDepartments.Contains(deptHidden))
                    {
                        lst.Add(deptHidden);
                    }
                }
            }
            userAcl.DrilldownDepartments.Clear();
            userAcl.DrilldownDepartments.AddRange(lst);
            userAcl.SaveDrilldownDepartment();

            lst.Clear();
            foreach (var deptHidden in deptsHidden)
            {
                if (!string.IsNullOrEmpty(deptHidden))
                {
                    if (userAcl.HiddenRptDepartmentsForUser.Contains(deptHidden) ||
                        !userAcl.HiddenRptDepartments.Contains(deptHidden))
                    {
                        lst.Add(deptHidden);
                    }
                }
            }
            userAcl.HiddenRptDepartments.Clear();
            userAcl.HiddenRptDepartments.AddRange(lst);
            userAcl.SaveHiddenRptDepartment();

            lst.Clear();
            foreach (var loc in locs)
            {
                if (!string.IsNullOrEmpty(loc))
                {
                    if (userAcl.LocationsForUser.Contains(loc) ||
                        !userAcl.Locations.Contains(loc))
                    {
                        lst.Add(loc);
                    }
                }
            }
            userAcl.Locations.Clear();
            userAcl.Locations.AddRange(lst);
            userAcl.SaveLocation();
            lst.Clear();
            foreach (var loc in locsDrill)
            {
                if (!string.IsNullOrEmpty(loc))
                {
                    if (userAcl.DrilldownLocationsForUser.Contains(loc) ||
                        !userAcl.DrilldownLocations.Contains(loc))
                    {
                        lst.Add(loc);
                    }
                }
            }
            userAcl.DrilldownLocations.Clear();
            userAcl.DrilldownLocations.AddRange(lst);
            userAcl.SaveDrilldownLocation();

            lst.Clear();
            foreach (var loc in locsHidden)
            {
                if (!string.IsNullOrEmpty(loc))
                {
                    if (userAcl.HiddenRptLocationsForUser.Contains(loc) ||
                        !userAcl.HiddenRptLocations.Contains(loc))
                    {
                        lst.Add(loc);
                    }
                }
            }
            userAcl.HiddenRptLocations.Clear();
            userAcl.HiddenRptLocations.AddRange(lst);
            userAcl.SaveHiddenRptLocation();
            return null;
        }

        public string SaveFrsUserGroupPermissions(string groupId, string[] reports, string[] depts, string[] locs,
            string[] deptsDrill, string[] locsDrill, string[] deptsHidden, string[] locsHidden, string[] budgets, string[] deptsBudget, string[] locsBudget)
        {

            // Every category for the group is written inside one database transaction, so either
            // all are saved or, on any exception, all are rolled back. The exception message is
            // returned instead of thrown, and null means success. Budget categories are written
            // only when budgets is not null.
            using (var t = FRPTService.BeginDbTransaction())
            {
                try
                {
                    FrsACL.SaveGroupReports(t, groupId, reports);
                    FrsACL.SaveGroupDepartments(t, groupId, depts);
                    FrsACL.SaveGroupLocations(t, groupId, locs);
                    FrsACL.SaveGroupDrilldownDepartments(t, groupId, deptsDrill);
                    FrsACL.SaveGroupDrilldownLocations(t, groupId, locsDrill);
                    FrsACL.SaveGroupHiddenRptDepartments(t, groupId, deptsHidden);
                    FrsACL.SaveGroupHiddenRptLocations(t, groupId, locsHidden);
                    if (budgets != null)
                    {
                        FrsACL.SaveGroupBudgets(t, groupId, budgets);
                        FrsACL.SaveGroupBudgetDepartments(t, groupId, deptsBudget);
                        FrsACL.SaveGroupBudgetLocations(t, groupId, locsBudget);
                    }

                    // Commit comes after the last write. Returning inside the using block still
                    // disposes the transaction afterwards.
                    t.Commit();


                    return null;
                }
                catch (Exception e)
                {
                    t.Rollback();
                    return e.Message;
                }
            }
        }

        public string SaveFrsUserGroupReportPermissions(string groupId, string[] reports,
            string[] depts, string[] locs,
            string[] deptsDrill, string[] locsDrill, string[] deptsHidden, string[] locsHidden)
        {
            // Uses the same transaction pattern, but each category is saved per report, with the
            // reports array passed alongside every list.
            using (var t = FRPTService.BeginDbTransaction())
            {
                try
                {
                    FrsACL.SaveGroupReportDepartments(t, groupId, reports, depts);
                    FrsACL.SaveGroupReportLocations(t, groupId, reports, locs);
                    FrsACL.SaveGroupReportDrilldownDepartments(t, groupId, reports, deptsDrill);
                    FrsACL.SaveGroupReportDrilldownLocations(t, groupId, reports, locsDrill);
                    FrsACL.SaveGroupReportHiddenRptDepartments(t, groupId, reports, deptsHidden);
                    FrsACL.SaveGroupReportHiddenRptLocations(t, groupId, reports, locsHidden);

                    t.Commit();
                    return null;
                }
                catch (Exception e)
                {
                    t.Rollback();
                    return e.Message;
                }
            }
        }

        /// <summary>
        /// Returns the group's six per-report lists in a fixed order: departments, locations,
        /// drill-down departments, drill-down locations, hidden departments and hidden locations.
        /// An empty list is returned when no report is given.
        /// </summary>
        public List<string[]> ChangeFrsUserGroupReportPermissions(string groupId, string report)
        {
            if (string.IsNullOrEmpty(report))
                return new List<string[]>();
            return new List<string[]>()
            {
                FrsACL.GetGroupReportDepartments(groupId, report).ToArray(),
                FrsACL.GetGroupReportLocations(groupId, report).ToArray(),
                FrsACL.GetGroupReportDrilldownDepartments(groupId, report).ToArray(),
                FrsACL.GetGroupReportDrilldownLocations(groupId, report).ToArray(),
                FrsACL.GetGroupReportHiddenRptDepartments(groupId, report).ToArray(),
                FrsACL.GetGroupReportHiddenRptLocations(groupId, report).ToArray(),
            };
        }

        #endregion

        #region Board Save
        /// <summary>
        /// Returns true without doing any other work. A successful call shows only that the service
        /// responded.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }
        #endregion

        #region Save Chart
        public BoardStructure SaveBoard(BoardStructure bs, long flags, string languageCode)
        {
            BoardStructure boardResult = null;
            // The saved board comes back through the ref argument, which starts as null. flags is
            // cast directly to ESaveFlags.
            BoardManager.SaveBoard(null, CurrentUserIID, bs, (ESaveFlags)flags, languageCode, Guid.Empty, ref boardResult);
            return boardResult;
        }

        public BoardStructure SaveBoardAs(BoardStructure bs, string boardName, string description, string GroupIID, string coverOldIID, long level, string languageCode, bool saveContent)
        {
            // The manager reads the new name, description, category and level from these keys. The
            // level is stored as its decimal text, so 2 becomes "2". saveContent is passed to the
            // manager inverted.
            var data = new Dictionary<string, string>
            {
                {"BoardName",boardName },
                {"BoardDescription",description },
                {"CategoryID",GroupIID },
                {"IsPublic",level.ToString() },
            };
            var coverGuid = Guid.Empty;

            return BoardManager.SaveBoardAs(null, CurrentUserIID, bs, data, coverGuid, languageCode, !saveContent);
        }
        #endregion

        #region Save Workspace As

        public WorkspaceStructure SaveWorkSpaceAs(string oldWorkspaceIID, string newWorkspaceName, string description, string categoryIID, string coverOldWorkspaceIID, long level, string languageCode)
        {
            // Loads the existing workspace for the calling user, then saves it as a new one using
            // the dictionary values. The final argument is true, while SaveWorkspaceAs further
            // down passes false.
            var data = new Dictionary<string, string>() 
            {
                { "WSPName", newWorkspaceName },
                { "WSPDescription", description },
                { "CategoryID", categoryIID },
                { "IsPublic", level.ToString()}
            };
            var ws = WorkspaceManager.GetWorkspace(CurrentUserIID, oldWorkspaceIID, true);
            var coverGuid = Guid.Empty;
            return WorkspaceManager.SaveWorkspaceAs(CurrentUserIID, ws, data, coverGuid.ToString(), languageCode, true);
        }
        #endregion

        #region SaveMessageTypeAs

        /// <summary>Save the message type as a new messagetype</summary>
        /// <param name="oldMessageIID">The old messageType iid.</param>
        /// <param name="newMessageName">Name of the new messageType.</param>
        /// <param name="description">The description.</param>
        /// <param name="categoryIID">The category iid.</param>
        /// <param name="coverOldMessageeIID">The cover old message iid.</param>
        /// <param name="level">The level.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        public MessageStructure SaveMessageAs(string oldMessageIID, string newMessageName, string description, string categoryIID, string coverOldMessageeIID, long level, string languageCode)
        {
            // The new message type records the caller as creator and the session user name as
            // modifier. Convert.ToInt32 throws OverflowException for a level outside the int
            // range.
            var message = new MessageStructure
            {
                MessageTypeName = newMessageName,
                Description = description,
                CategoryID = categoryIID,
                IsPublic = Convert.ToInt32(level),
                Creater = CurrentUserIID,
                ModifyUser = CurrentUserName
            };
            var srcMessage = MessageTypeManager.GetManagerType(oldMessageIID);
            var coverGuid = Guid.Empty;
            Guid.TryParse(coverOldMessageeIID, out coverGuid);

            var mgr = new MessageTypeManager();
            // The source message type is loaded by IID and passed to SaveAs together with the new
            // metadata, and SaveAs's result is returned.
            return mgr.SaveAs(srcMessage, message);
        }
        #endregion
        #region SaveMessageType

        /// <summary>Gets the type of the message.
        /// </summary>
        /// <param name="msgIID">The message IID.</param>
        /// <returns></returns>
        public MessageStructure GetMessageTypeStructure(string msgIID)
        {
            // Reads the message type structure through the static
            // MessageTypeManager.GetManagerType.
            return MessageTypeManager.GetManagerType(msgIID);
        }

        /// <summary>Saves the type of the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SaveMessageType(MessageStructure message)
        {
            var mgr = new MessageTypeManager();
            // The calling user's IID is passed along so the manager can record who saved.
            mgr.SaveMessageType(message, CurrentUserIID);
        }

        #endregion

        #region SaveChartAS
        /// <summary>
        /// The UserRight attribute names the oldChartIID parameter as the object for a ChartModify
        /// permission check.
        /// </summary>
        [UserRight(JudgePermissionType.Object, RMenuType.ChartModify, "oldChartIID")]
        public BaseChartStructure SaveChartAs(string oldChartIID, string coverOldChartIID, string newChartName, string categoryIID, string description, long level, string languageCode)
        {
            coverOldChartIID = ""; //先暂时屏蔽image，因为切换图类型现在默认截图而不截用户自己设定的image，不过用户不设定chart image虽然保存但显示还是截图，会引起也恶心，索性屏蔽掉
            // oldChartIID, categoryIID and the current user IID must be valid Guid text, or new
            // Guid throws FormatException. Since coverOldChartIID was just set to empty,
            // Guid.Empty is passed.
            return ChartManager.SaveChartAs(new Guid(oldChartIID), string.IsNullOrEmpty(coverOldChartIID) ? Guid.Empty : new Guid(coverOldChartIID),
                newChartName, new Guid(categoryIID), description, (int)level, new Guid(this.CurrentUserIID), languageCode);
        }

        #endregion

        #region DeleteChart

        /// <summary>根据图表的标识符删除图表</summary>
        /// <param name="iid">图表的标识符</param>
        public void DeleteChart(string iid)
        {
            // No transaction is passed, and the third argument is fixed at false.
            ChartManager.DeleteChart(iid, null, false);
        }
        #endregion

        #region Save Board Info
        public void SaveBoardInfo(string iid, string boardName, string boardDesc, BoardLanguage[] languages, string categoryIID)
        {
            // Forwards the board's name, description and per-language texts, with the session
            // language and user added.
            BoardManager.SaveBoardInfo(iid, boardName, boardDesc, languages, categoryIID, this.ClientLanguage, this.CurrentUserIID);
        }
        #endregion

        #region Delete Board
        public void DeleteBoard(string IID)
        {
            // DeleteBoard receives null in place of a transaction or connection, as most delete
            // calls in this class do.
            BoardManager.DeleteBoard(null, IID);
        }
        #endregion

        #region AdditionalFilterValidate

        /// <summary>图表额外(个性化)筛选条件验证</summary>
        /// <param name="chartUserSelfInfo">图表个性化的 Filter及Pivot信息结构</param>
        /// <returns>
        /// 错误信息不为空:个性化条件验证出错;
        /// 错误信息为空:成功
        /// </returns>
        public string AdditionalFilterValidate(ChartUserSelfInfo chartUserSelfInfo)
        {
            // An empty or null message means the additional filter passed. Otherwise the text is
            // the error shown to the user.
            return ChartFilterHandle.AdditionalFilterValidate(chartUserSelfInfo, ClientLanguage);
        }
        #endregion

        #region WorkspaceBoard
        public void SaveWorkspaceBoards(string wspIID, long flags, WSPBoard[] boards)
        {
            // flags is cast to ESaveFlags. The boards array and workspace IID are saved for the
            // calling user.
            WorkspaceManager.SaveWorkspaceBoards(CurrentUserIID, wspIID, (ESaveFlags)flags, boards);
        }
        #endregion
        #region WorkspaceSave
        /// <summary>Saves the workspace.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="isSaveBoard"></param>
        /// <returns></returns>
        [UserRight(JudgePermissionType.Object, RMenuType.EditWorkspace, "ws.IID", "flags")]
        public WorkspaceStructure SaveWorkspace(WorkspaceStructure ws, long flags, string languageCode, bool isSaveBoard)
        {
            return WorkspaceManager.SaveWorkspace(null, CurrentUserIID, ws, (ESaveFlags)flags, languageCode, isSaveBoard, false);
        }

        public void SaveWorkspaceLayout(WorkspaceStructure ws)
        {
            // The layout is saved only when users may keep their own sizes, and the rest of the
            // method runs either way. Without a valid, non-empty SelectBoardIID the method returns
            // before touching personal data or the default-workspace setting.
            if (FICParams.UserCanSaveOwnSize)
            {
                WorkspaceManager.SaveWorksapceLayout(ws, CurrentUserIID);
            }
            if (!Guid.TryParse(ws.SelectBoardIID, out Guid selectBoardIID) || selectBoardIID == Guid.Empty)
            {
                return;
            }
            if (ws.PersonalData != null)
            {
                // Only IsChecked is copied onto existing personal data, and only when that data
                // exists and is a WorkspacePersonalData. Otherwise the as cast yields null and
                // nothing is written.
                var pd = UserManager.GetPersonalData(CurrentUserIID, UserObject.WorkSpace, ws.IID) as WorkspacePersonalData;
                if (pd != null)
                {
                    pd.IsChecked = ws.PersonalData.IsChecked;
                    UserManager.SetPersonalData(CurrentUserIID, UserObject.WorkSpace, ws.IID, pd.ToXml().ToString(), null);
                }
            }
            // The selected board's IID is stored under the DefaultWorkspace setting for the
            // calling user.
            UserParametersInfo.SaveUserDefaultParameterOne(EMUserDefaultInfoType.DefaultWorkspace, this.CurrentUserIID, ws.SelectBoardIID);
        }

        // Single click for workspace favorite: saves the workspace's pinned-board setting.
        public void SaveWorkspacePinBoardPersonalData(long pinned, string wsIID)
        {
            var thePD = new WorkSpacePinBoards();

            // pinned is narrowed to int, and the record is stored as XML personal data keyed by
            // the workspace IID.
            thePD.PinWorkSpaceBoard = (int)pinned;
            UserManager.SetPersonalData(CurrentUserIID, UserObject.WorkSpacePinBoards, wsIID, thePD.ToXml().ToString(), null);
        }

        #endregion

        

        #region SaveWorkspaceInfo
        public void SaveWorkspaceInfo(string wspIID, string wspName, string wspDesc, WorkSpaceLanguage[] languages, string CategoryIID)
        {
            // Forwards the workspace's name, description and per-language texts together with the
            // session language and user.
            WorkspaceManager.SaveWorkspaceInfo(wspIID, wspName, wspDesc, languages, CategoryIID, this.ClientLanguage, this.CurrentUserIID);
        }
        #endregion

        #region SaveWorkspaceAs
        public WorkspaceStructure SaveWorkspaceAs(WorkspaceStructure item, string workspaceName, string description, string GroupIID, string coverOldIID, long level, string languageCode)
        {
            // Uses the same dictionary keys as SaveWorkSpaceAs, but saves from the caller's
            // structure instead of a workspace loaded from storage, and passes false as the final
            // argument.
            var data = new Dictionary<string, string>() 
            {
                { "WSPName", workspaceName },
                { "WSPDescription", description },
                { "CategoryID", GroupIID },
                { "IsPublic", level.ToString()}
            };
            Guid coverGuid = Guid.Empty;
            coverOldIID = coverGuid.ToString();
            return WorkspaceManager.SaveWorkspaceAs(this.CurrentUserIID, item, data, coverOldIID, languageCode, false);

        }
        #endregion

        #region Workspace Pivots
        public WorkspacePivotStructure[] GetWorkspacePivots(string wspIID)
        {
            // Pivots are read for the calling user and localized with the client language.
            return WorkspaceManager.GetWorkspacePivots(this.CurrentUserIID, wspIID, this.ClientLanguage);
        }
        public WorkspacePivotStructure[] SaveWorkspacePivot(string wspIID, long flags, WorkspacePivotStructure[] wspPivotStructures)
        {
            // Returns the pivots the manager hands back after saving, with flags cast to
            // ESaveFlags.
            return WorkspaceManager.SaveWorkspacePivot(this.CurrentUserIID, wspIID, wspPivotStructures, (ESaveFlags)flags, this.ClientLanguage);
        }
        #endregion

        #region Delete Workspace

        /// <summary>删除工作区</summary>
        /// <param name="IID">工作区IID</param>
        public void DeleteWorkspace(string IID)
        {
            // DeleteWorkspace receives null as its first argument.
            WorkspaceManager.DeleteWorkspace(null, IID);
        }
        #endregion

        #region UserDefaultTypeInfo
        /// <summary>
        /// The two Default* font types fan out. A default description font is also written as the
        /// chart and the board description font, and a default hyperlink description font likewise.
        /// Every type, including those two, is then saved under its own type.
        /// </summary>
        public void SaveUserDefaultParameter(long type, string value)
        {
            EMUserDefaultInfoType uType = (EMUserDefaultInfoType)type;
            if (uType == EMUserDefaultInfoType.DefaultDescriptionFont)
            {
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.ChartDescriptionFont, this.CurrentUserIID, value);
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.BoardDescriptionFont, this.CurrentUserIID, value);
            }
            else if (uType == EMUserDefaultInfoType.DefaultHyperlinkDescriptionFont)
            {
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.ChartHyperlinkDescriptionFont, this.CurrentUserIID, value);
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.BoardHyperlinkDescriptionFont, this.CurrentUserIID, value);
            }

            UserParametersInfo.SaveUserDefaultParameterOne(uType, this.CurrentUserIID, value);
        }
        /// <summary>
        /// For a chart description font or chart hyperlink description font, the value is also
        /// written as the matching board font for each chart IID that BoardManager returns for
        /// objectIID. The value is then saved for objectIID itself under the original type.
        /// </summary>
        public void SaveUserDefaultParameterForObject(long type, string objectIID, string value)
        {
            EMUserDefaultInfoType uType = (EMUserDefaultInfoType)type;

            if (uType == EMUserDefaultInfoType.ChartDescriptionFont)
            {
                var chartIIDs = BoardManager.GetChartIIDsOfBoard(objectIID);
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.BoardDescriptionFont, this.CurrentUserIID, chartIIDs, value);
            }
            else if (uType == EMUserDefaultInfoType.ChartHyperlinkDescriptionFont)
            {
                var chartIIDs = BoardManager.GetChartIIDsOfBoard(objectIID);
                UserParametersInfo.SaveUserDefaultParameterBatch(EMUserDefaultInfoType.BoardHyperlinkDescriptionFont, this.CurrentUserIID, chartIIDs, value);
            }

            UserParametersInfo.SaveUserDefaultParameterOne(uType, this.CurrentUserIID, objectIID, value);
        }

        #endregion

        #region Export excel

        public string ExportChart2Excel(string chartdata, string chartPivots, string chattype, string[] OrderColumnNames, string[] CustomColumnNames, bool showRefreshTime)
        {
            // The caller's identity and language come from the session and are passed after the
            // export arguments, not taken from parameters.
            return ExportHandler.ExportChart2Excel(chartdata, chartPivots, chattype, OrderColumnNames, CustomColumnNames, showRefreshTime, this.CurrentUserIID, this.CurrentUserName, this.ClientLanguage);
        }


        public string IsExportToFileComplete(string tid)
        {
            // Looks up the export state by tid and returns the manager's string unchanged.
            return ExportHandler.IsExportToFileComplete(tid);
        }

        #endregion

        #region Management


        public ManagementTree GetManagementTree()
        {
            // The management tree is built for the calling user.
            return ManagementTreeManager.GetManagementTree(this.CurrentUserIID);
        }

        public string[] GetUserEmails()
        {
            return UserManager.GetUserEmails(this.CurrentUserIID);
        }


        /// <summary>
        /// 保存user Options
        /// </summary>
        /// <param name="userParameters">The user parameters.</param>
        /// <param name="emails"></param>
        public void SaveUserOptions(UserParameters userParameters, string emails)
        {
            // The parameters and the email text are saved for the calling user.
            UserParametersInfo.SaveUserOptions(userParameters, emails, CurrentUserIID);
        }


        #region DataTable

        public MDataTableDefines[] GetDataTableList(string catalogIID, string tableName)
        {
            DataTableManager mgr = new DataTableManager();
            // The manager takes the user and language first, then the catalog and name filter.
            return mgr.GetDataTableManagementList(this.CurrentUserIID, this.ClientLanguage, catalogIID, tableName);
        }

        #region DataTableCache

        public void DeleteDataTableCacheSchedule(string iid)
        {
            DataTableCacheManager mgr = new DataTableCacheManager();
            // Deletes the cache schedule with the given IID through a new DataTableCacheManager.
            mgr.DeleteDataTableCacheSchedule(iid);
        }
        public DataTableCacheSchedule[] GetDataTableCacheScheduleList(string name)
        {
            DataTableCacheManager m = new DataTableCacheManager();
            // The name filter and the calling user are passed to the manager's GetList.
            return m.GetList(name, this.CurrentUserIID);
        }

        public void SaveDataTableCache(string data)
        {
            // data must be JSON for a single DataTableCacheSchedule. Errors from deserialization
            // or saving propagate to the caller.
            DataTableCacheSchedule d = JsonConvert.DeserializeObject<DataTableCacheSchedule>(data);
            DataTableCacheManager m = new DataTableCacheManager();
            m.SaveDataTableCacheSchedule(d, this.ClientLanguage);
        }

        public DataTableCacheSchedule GetDataTableCacheSchedule(string iid)
        {
            DataTableCacheManager m = new DataTableCacheManager();
            return m.GetDataTableCacheSchedule(iid);
        }
        #endregion

        public string SaveDatatableActive(DTActiveInfo[] activeInfos)
        {
            // Callers who are not admins get null back and nothing is changed. Admins get whatever
            // SetDatatableActive returns.
            FICUserInfo user = FICHostEnvironment.GetUserByIID(CurrentUserIID);
            if (user.UserType != FICUserTypes.Admin)
                return null;
            DataTableManager mgr = new DataTableManager();
            return mgr.SetDatatableActive(activeInfos);
        }

        public string SaveDatatableActiveForOne(string dtiid, bool active)
        {
            DataTableManager mgr = new DataTableManager();
            // Sets one data table active or inactive through the manager and returns its message.
            return mgr.SetDatatableActive(dtiid, active);
        }

        public MDataTableDefines[] GetDataTableListByType(string NotTableType)
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetDataTableList(CurrentUserIID, NotTableType);
        }

        /// <summary>超出最多可创建的Datatable个数</summary>
        /// <param name="newQuantity"></param>
        /// <returns></returns>
        public bool OverstepDatatableMaxQuantity(long newQuantity)
        {
            // IsOverstep calls this first, so the data table limit takes precedence over the chart
            // limit there.
            DataTableManager mgr = new DataTableManager();
            return mgr.OverstepDatatableMaxQuantity(newQuantity);
        }

        public void DeleteDataTable(string iid)
        {
            DataTableManager mgr = new DataTableManager();
            // No transaction is passed, and the third argument is fixed at false.
            mgr.DeleteDataTable(null, iid, false);
        }

        public string SaveAsDataTableByName(string iid, string name)
        {
            // Only the new name is passed, under the lowercase key "datatablename" in the change
            // dictionary.
            var dict = new Dictionary<string, object>();
            dict.Add("datatablename", name);

            DataTableManager mgr = new DataTableManager();
            return mgr.SaveAsDataTable(iid, dict, ClientLanguage, CurrentUserIID);

        }

        public DTDependencys GetDependencysByDTId(string dtID)
        {
            var mrg = new DataTableManager();
            // Dependencies are returned localized with the client language.
            return mrg.GetDependencysByDTId(dtID, ClientLanguage);
        }

        public TableField[] GetDataTableFields(string dataTableIID)
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetDataTableFields(dataTableIID);
        }

        public EmbedExtendedDataTable[] GetDataTableTypeList()
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetDataTableTypeList(CurrentUserIID);
        }

        public FDataConnection[] GetDataConnectionsInDTM()
        {
            return DataConnectionManager.GetDataConnectionsInDTM(this.CurrentUserIID);
        }

        public string GetExpectResultWithParametersByDCIID(string DCIID, string cmdParas, string cmdType, string languageCode)
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetExpectResultWithParametersByDCIID(DCIID, cmdParas, cmdType, languageCode);
        }

        public void ValidateDataTableNameExists(string dtIId, string dataTableName)
        {
            DataTableManager mgr = new DataTableManager();
            mgr.ValidateDataTableNameExists(dtIId, dataTableName);
        }

        public string GetExpectResultWithParameters(string DCIID, ExcelEntity cmdParas, string cmdType)
        {
            // Serializes the Excel parameters to text and reuses the string-based method with the
            // session language.
            return GetExpectResultWithParametersByDCIID(DCIID, SerializerHelper.Serialize<ExcelEntity>(cmdParas), cmdType, ClientLanguage);
        }

        


        public string ConvertExcelEntity2Str(ExcelEntity bean)
        {
            // The conversion methods here round-trip ExcelEntity and FRPTColumns through
            // SerializerHelper. The client holds them as strings between calls.
            return SerializerHelper.Serialize<ExcelEntity>(bean);
        }

        public ExcelEntity ConvertStr2ExcelEntity(string str)
        {
            return SerializerHelper.Deserialize<ExcelEntity>(str);
        }


        public string ConvertFRPTColumns2Str(FRPTColumns bean)
        {
            return SerializerHelper.Serialize<FRPTColumns>(bean);
        }

        public FRPTColumns ConvertStr2FRPTColumns(string str)
        {
            return SerializerHelper.Deserialize<FRPTColumns>(str);
        }


        /// <summary>
        /// For each cell that has a report, column and row IID, fills in the column letter, the row
        /// number and the localized cell content. Cells missing any of the three are left
        /// unchanged. The column is returned re-serialized as JSON. Any non-empty ID that is not
        /// Guid text throws FormatException.
        /// </summary>
        public string GetFRPTCellNumber(string strFRPTColumn, string languageCode)
        {

            FRPTColumn frptColumn = JsonConvert.DeserializeObject<FRPTColumn>(strFRPTColumn);
            var rs = new ReportService();
            foreach (FRPTCell cell in frptColumn.Cells)
            {
                Guid reportIID = Guid.Empty;
                Guid reportcellcolIID = Guid.Empty;
                Guid reportcellrowIID = Guid.Empty;
                if (!String.IsNullOrEmpty(cell.ReportNO))
                {
                    reportIID = new Guid(cell.ReportNO);
                    if (!String.IsNullOrEmpty(cell.ColumnNO))
                    {
                        reportcellcolIID = new Guid(cell.ColumnNO);
                        if (!String.IsNullOrEmpty(cell.RowNO))
                        {
                            reportcellrowIID = new Guid(cell.RowNO);

                            // The column letter comes from FormulaParser.IndexToLetter applied to
                            // the report's column index. Row is the report row index written as
                            // text.
                            cell.Column = FrsCalculator.FormulaParser.IndexToLetter(FRPTService.GetReportColID(reportIID, reportcellcolIID));
                            cell.Row = FRPTService.GetReportRowID(reportIID, reportcellrowIID).ToString();
                            cell.Description = rs.GetCellContent(reportIID, reportcellrowIID, reportcellcolIID, languageCode);
                           
                        }
                    }
                }
            }

            return JsonConvert.SerializeObject(frptColumn);
        }

        public bool EnableDepartmentType()
        {
            return FICParams.EnableDepartmentType;
        }

        public ReportList GetExpectResultWithParametersByDTTypeIID(string DTTypeIID, string DcIID, string cmdParas, string cmdType)
        {
            // An empty result from the manager gives a new ReportList, not null.
            var result = new ReportList();
            var dtMgr = new DataTableManager();
            var val = dtMgr.GetExpectResultWithParametersByDTTypeIID(DTTypeIID, DcIID, cmdParas, cmdType, ClientLanguage);
            if (!String.IsNullOrEmpty(val))
                result = SerializerHelper.Deserialize<ReportList>(val);
            return result;
        }

        /// <summary>
        /// Serializes the cell as the command parameters and uses the command type "CellIID".
        /// FIExceptions from the manager pass through unchanged, and any other failure becomes a
        /// localized FIError. A result that cannot be deserialized back into an FRPTCell raises a
        /// second localized error.
        /// </summary>
        public FRPTCell GetExpectResultWithParametersByFRSDataFRPTCell(string DTTypeIID, string DcIID, FRPTCell cell)
        {
            var result = string.Empty;
            try
            {
                string cmdParas = SerializerHelper.Serialize<FRPTCell>(cell);
                var dtMgr = new DataTableManager();
                result = dtMgr.GetExpectResultWithParametersByDTTypeIID(DTTypeIID, DcIID, cmdParas, "CellIID", ClientLanguage);
            }
            catch (FIException) { throw; }
            catch (Exception) { throw FIError.Exception(0U, ResManager.GetLanguage(ClientLanguage, "Extend_VALRITRA_FIC_Client_Modules_FRPTDataTableCell_A022")); }
            try
            {
                return SerializerHelper.Deserialize<FRPTCell>(result);
            }
            catch (Exception) { throw FIError.Exception(0U, ResManager.GetLanguage(ClientLanguage, "Extend_VALRITRA_FIC_Client_Modules_FRPTDataTableCell_A023")); }
        }

        public TableField[] GetDataTableFieldsFromStore(string dataTableIID)
        {
            DataTableManager mgr = new DataTableManager();
            // Reads the fields from the stored definition instead of running the SQL.
            return mgr.GetDataTableFieldsFromStore(dataTableIID);
        }

        /// <summary>
        /// A null embedDtTypeIID, or one that is not Guid text, is ignored, and Guid.Empty is used
        /// instead. Each table parameter supplied is checked by CheckTableParams before the query
        /// runs, and a null list becomes an empty one.
        /// </summary>
        public TableField[] GetDataTableFieldsFromSql(string connectionIID, long type, string sqlText, string embedDtTypeIID, TableParams[] tpList, bool isAdvSql, bool twoPhasesExecute,
            string sheetName, string fileName)
        {
            var dtType = Guid.Empty;

            DataTableManager mgr = new DataTableManager();
            try
            {
                dtType = new Guid(embedDtTypeIID);
            }
            catch { }
            TableField[] tfs;

            if (tpList != null)
            {
                foreach (var item in tpList)
                {
                    mgr.CheckTableParams(item);
                }
            }
            else
            {
                tpList = new TableParams[] { };
            }

            tfs = mgr.GetDataTableFieldsFromSql(connectionIID, (EMDataTableType)type, sqlText, dtType, new List<TableParams>(tpList), isAdvSql, twoPhasesExecute, CurrentUserIID, sheetName, fileName);

            return tfs;
        }

        public TableField[] GetDataTableFieldsFromTransformationTable(TransformationTable table)
        {
            DataTableManager mgr = new DataTableManager();
            // The current user IID must be Guid text. The transformation's fields are resolved for
            // that user and language.
            return mgr.GetDataTableFieldsFromTransformationTable(table, new Guid(this.CurrentUserIID), this.ClientLanguage);
        }

        public Plugin[] GetPluginFilter()
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetPluginFilter();
        }

        //取Guage用
        public FieldCanbeY[] GetDataTableFieldsAppData(string dataTableIID)
        {
            DataTableManager mgr = new DataTableManager();
            // Returns fields as FieldCanbeY entries from the manager's GetDataTableFieldsAppData.
            return mgr.GetDataTableFieldsAppData(dataTableIID);
        }

        public FDataConnectionDefines[] GetDataConnections()
        {
            return DataConnectionManager.GetDataConnections(CurrentUserIID).ToArray();

        }

        /// <summary>
        /// Returns exactly the same connection list as GetDataConnections.
        /// </summary>
        public FDataConnectionDefines[] GetDataConnectionsBySqlGenerator()
        {
            return DataConnectionManager.GetDataConnections(CurrentUserIID).ToArray();
        }
        #endregion

        #region Grid layout

        public GridWidth[] GetManagementChartGridLayout(string managementName)
        {
            // Grid layouts are stored per user, and each call passes the calling user with the
            // grid name.
            return OtherManager.GetManagementChartGridLayout(CurrentUserIID, managementName).ToArray();
        }

        public GridWidth[] GetManagementGridLayouts(string[] gridNames)
        {
            return OtherManager.GetManagementGridLayouts(CurrentUserIID, gridNames).ToArray();
        }

        public void SaveChartPersonal(FI.FIC.Contracts.DataObjects.BaseObject.ChartPersonalLanguage language, FI.FIC.Contracts.DataObjects.BaseObject.ChartGridWidth[] gridWiths, string chartIID, string languageCode)
        {
            // Saves the chart's personal language text and grid widths together for the calling
            // user.
            OtherManager.SaveChartPersonal(language, gridWiths, CurrentUserIID, chartIID, languageCode);
        }

        public void SaveChartPersonalLanguage(FI.FIC.Contracts.DataObjects.BaseObject.ChartPersonalLanguage language, string chartIID, string languageCode)
        {
            OtherManager.SaveChartPersonalLanguage(language, chartIID, CurrentUserIID, languageCode);
        }

        public void SaveChartGridLayouts(FI.FIC.Contracts.DataObjects.BaseObject.ChartGridWidth[] gridWiths, string chartIID)
        {
            OtherManager.SaveChartGridLayouts(gridWiths, CurrentUserIID, chartIID);
        }

        public string GetChartPersonal(string chartIID)
        {
            return OtherManager.GetChartPersonal(CurrentUserIID, chartIID);
        }

        public string GetEmailChartPersonal(string chartIID, string userIID)
        {
            // Same lookup as GetChartPersonal, but for the given user instead of the caller.
            return OtherManager.GetChartPersonal(userIID, chartIID);
        }

        #endregion

        public void DeleteDataConnection(string dcIID)
        {
            try
            {
                // No transaction is passed, and the third argument is fixed at false. Any failure
                // is rethrown through ErrorManager.AnalyzeException with this operation's fixed
                // code.
                DataConnectionManager.DeleteDataConnection(null, dcIID, false);
            }
            catch (Exception ex)
            {
                throw (ErrorManager.AnalyzeException(ex.GetExceptionCode(), 0x65027006U, ex));
            }
        }

        public void TestDataConnection(DataConnectionStructure connection)
        {
            OtherManager.TestDataConnection(connection);
        }

        public void SaveDataConnection(DataConnectionStructure connection)
        {
            // The calling user's IID and name are saved together with the connection.
            OtherManager.SaveDataConnection(connection, CurrentUserIID, CurrentUserName);
        }

        public DataConnectionStructure GetDataConnectionStruct(string dcIID)
        {
            // The second argument false is passed on to the manager unchanged.
            return DataConnectionManager.GetDataConnecionStructrue(dcIID, false);
        }
        #endregion Data Connection

        #region Risk Data Source

        public Plugin[] GetPlugin()
        {
            var mgr = new PluginManager();
            // The plugin list is converted to an array for the service contract.
            return mgr.GetPlugin().ToArray();
        }

        public string ValidateSql(string connectionIID, long type, string sqlText, bool isAdvSql, bool twoPhasesExecute, string sheetName, string fileName, TableParams[] tps)
        {
            var mgr = new SqlManager();
            // type is cast to EMDataTableType. The validation result text is returned for display.
            return mgr.ValidateSql(CurrentUserIID, connectionIID, (EMDataTableType)type, sqlText, isAdvSql, twoPhasesExecute, sheetName, fileName, tps, ClientLanguage);
        }

        public string ValidateSqlOnly(string connectionIID, string sqlText)
        {
            var mgr = new SqlManager();
            return mgr.ValidateSql(connectionIID, sqlText);
        }

        /// <summary>
        /// For an existing packaged table, the stored values win for name, description, timeout,
        /// table type, notes and parameters, and for the SQL unless the table is
        /// DailySales-extended. The other incoming fields are kept. A new table gets a fresh IID.
        /// Each parameter is then stamped with the table IID, parameters with both name and caption
        /// empty are dropped, and the rest are checked before saving.
        /// </summary>
        public void SaveDataTable(DataTableStructure item)
        {
            DataTableManager dtMgr = new DataTableManager();
            if (!FICUtility.StringIsNullOrGuidEmpty(item.IID))
            {
                DataTableStructure dtStruct = dtMgr.GetDataTableStructure(new Guid(CurrentUserIID), new Guid(item.IID), ClientLanguage);
                //package中此表的结构通过toolkit修改，web端角色应为只读
                //打包的情况下，只能更新非结构相关的字段

                if (dtStruct != null && dtStruct.IsPackage)
                {
                    if (!FICUtility.IsDailySalesExtendDataTable(dtStruct.DTTypeIID))
                    {
                        //非DailySalesExtendDataTable禁止修改SQL
                        item.DataTableSQL = dtStruct.DataTableSQL;
                    }
                    item.DataTableName = dtStruct.DataTableName;
                    item.Description = dtStruct.Description;
                    item.QueryTimeout = dtStruct.QueryTimeout;
                    item.TableTypeID = dtStruct.TableTypeID;
                    item.TableNotes = dtStruct.TableNotes;
                    item.TableParams = dtStruct.TableParams;
                }
            }

            // This runs after the package check, so an existing IID is never replaced and only new
            // tables get NewGuid.
            if (FICUtility.StringIsNullOrGuidEmpty(item.IID))
            {
                item.IID = System.Guid.NewGuid().ToString();
            }

            if (item.TableParams != null)
            {
                // Iterating backward keeps RemoveAt from skipping the next parameter.
                for (int i = item.TableParams.Count - 1; i >= 0; i--)
                {
                    var tp = item.TableParams[i];
                    tp.DTIID = item.IID;
                    if (string.IsNullOrEmpty(tp.Name) && string.IsNullOrEmpty(tp.Caption))
                    {
                        item.TableParams.RemoveAt(i);
                        continue;
                    }
                    dtMgr.CheckTableParams(tp);
                }
            }


            dtMgr.SaveDataTable(item, CurrentUserIID, ClientLanguage);
        }

        #endregion

        #region 缓存

        public DataTableCacheSchedule[] GetDataTableCacheList()
        {
            DataTableCacheManager mgr = new DataTableCacheManager();
            // The brief-info list is requested with the argument true.
            return mgr.GetDataTableCacheScheduleListBriefInfo(true).ToArray();
        }

        public DataTableStructure GetDataTableStructure(string dataTableIID)
        {
            DataTableManager dtMgr = new DataTableManager();
            // Both the current user IID and dataTableIID must be Guid text, or new Guid throws
            // FormatException.
            return dtMgr.GetDataTableStructure(new Guid(CurrentUserIID), new Guid(dataTableIID), ClientLanguage);
        }

        /// <summary>
        /// 是否可作为CacheDataTable的名称的验证[且未过期、非国际化资源Key]
        /// </summary>
        /// <param name="dataTableName"></param>
        /// <returns></returns>
        public bool ValidateCacheDataTableName(string dataTableIID, string dataTableName)
        {
            DataTableManager dtMgr = new DataTableManager();
            // The name is checked in the context of the client language.
            return dtMgr.ValidateCacheDataTableName(dataTableIID, dataTableName, this.ClientLanguage);
        }
        #endregion Data Table Definite

        #region Data Table Parent Parameters

        public TableParams[] GetDataTableParentParamsFromSql(long type, string sqlText)
        {
            DataTableManager mgr = new DataTableManager();
            // type is cast to EMDataTableType before the SQL text is examined.
            return mgr.GetDataTableParentParamsFromSql((EMDataTableType)type, sqlText).ToArray();
        }

        public string[] GetDataTableParamsRefStatus(string dataTableIID)
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetDataTableParamsRefStatus(dataTableIID).ToArray();
        }

        public TableParams[] GetDataTableParams(string dataTableIID)
        {
            DataTableManager mgr = new DataTableManager();
            return mgr.GetDataTableParams(dataTableIID).ToArray();
        }
        #endregion

        #region Permission
        public DataTablePermission[] GetDataTablePermissions(string ObjectID, long ObjectType)
        {
            // ObjectType is cast to DBObjectType. The same applies to the group permissions below.
            return OtherManager.GetDataTablePermission(ObjectID, (DBObjectType)ObjectType);
        }
        public DataTableGroupPermission[] GetDataTableGroupPermissions(string ObjectID, long ObjectType)
        {
            return OtherManager.GetDataTableGroupPermission(ObjectID, (DBObjectType)ObjectType);
        }
        public void SaveDataTablePermissions(string ObjectID, long ObjectType, bool DTGroup, string[] havePermissions)
        {
            // havePermissions must be non-null, because a new list is built from it for the
            // manager.
            OtherManager mgr = new OtherManager();
            mgr.SaveDataTablePermissions(ObjectID, (DBObjectType)ObjectType, DTGroup, new List<string>(havePermissions));
        }
        #endregion

        #region FilterManagement

        public GlobalFilter[] GetGlobalFilter()
        {
            return GlobalFilterManager.GetGlobalFilter();
        }

        public void DeleteGlobalFilter(string key)
        {
            GlobalFilterManager.DeleteGlobalFilter(key, null, false);
        }

        /// <summary>
        /// A filter with no IID, or with an IID equal to Guid.Empty's text, is treated as new and
        /// gets a fresh IID with the caller as creator. Existing filters keep their creator.
        /// </summary>
        public void SaveGlobalFilter(GlobalFilter entitry)
        {
            if (FICUtility.StringIsNullOrGuidEmpty(entitry.IID))
            {
                entitry.IID = Guid.NewGuid().ToString();
                entitry.Creater = CurrentUserIID;
            }
            GlobalFilterManager.SaveGlobalFilter(entitry);
        }

        public DataTableInfo[] GetDataTableListForUserGroup(string userGroupIID)
        {
            DataTableManager dtMgr = new DataTableManager();
            // The user-group methods in this region convert the manager's lists to arrays and
            // localize them with the client language.
            return dtMgr.GetDataTableListForUserGroup(userGroupIID, ClientLanguage).ToArray();
        }

        public DataTableInfo[] GetHaveTableFilterDataTableListForUserGroup(string userGroupIID)
        {
            DataTableManager dtMgr = new DataTableManager();
            return dtMgr.GetHaveTableFilterDataTableListForUserGroup(userGroupIID, ClientLanguage).ToArray();
        }

        public DataTableInfo[] GetHaveTableFilterDataTableList(string userIID)
        {
            DataTableManager dtMgr = new DataTableManager();
            return dtMgr.GetHaveTableFilterDataTableList(userIID, ClientLanguage).ToArray();
        }

        public GlobalFilterAuthorize[] GetGlobalFilterAuthorizeForGroup(string userGroupIID)
        {
            return GlobalFilterManager.GetGlobalFilterAuthorizeForGroup(userGroupIID);
        }
        public GlobalFilterAuthorize[] GetGlobalFilterAuthorizeForUser(string userIID)
        {
            return GlobalFilterManager.GetGlobalFilterAuthorizeForUser(userIID);
        }

        public TableFilterAuthorize[] GetTableFilterAuthorizeForGroup(string userGroupIID, string tableIID)
        {
            return GlobalFilterManager.GetTableFilterAuthorizeForGroup(userGroupIID, tableIID);
        }

        public TableFilterAuthorize[] GetTableFilterAuthorizeForUser(string useriid, string tableIID)
        {
            return GlobalFilterManager.GetTableFilterAuthorizeForUser(useriid, tableIID);
        }

        public void SaveGlobalFilterAuthorizeForGroup(string userGroupIID, GlobalFilterAuthorize[] globalFilter, TableFilterAuthorize[] tableFilter)
        {
            GlobalFilterManager.SaveGlobalFilterAuthorizeForGroup(userGroupIID, globalFilter, tableFilter);
        }

        public void SaveGlobalFilterAuthorizeForUser(string userIID, GlobalFilterAuthorize[] globalFilter, TableFilterAuthorize[] tableFilter)
        {
            GlobalFilterManager.SaveGlobalFilterAuthorizeForUser(userIID, globalFilter, tableFilter);
        }

        #endregion

        #region FunctionalGroup

        public Category[] GetFunctionalGroups()
        {
            return FunctionalGroupsManager.GetFunctionalGroups().ToArray();
        }

        public Category GetFunctionalGroup(string categoryIID)
        {
            return FunctionalGroupsManager.GetFunctionalGroup(categoryIID);
        }

        public void SaveFunctionalGroup(string categoryIID, string functionalGroupName, string description)
        {
            FunctionalGroupsManager.SaveFunctionalGroup(categoryIID, functionalGroupName, description);
        }

        public void DeleteFunctionalGroup(string categoryIID)
        {
            // Deletes the functional group, passing null as the first argument.
            FunctionalGroupsManager.DeleteFunctionalGroup(null, categoryIID);
        }


        #endregion

        #region Community

        public object GetCommunityList(string isShare, string selectShare, string objeGroup, string groupIID)
        {
            // The share flags arrive as strings and are forwarded with the calling user.
            return CommunityManager.GetCommunityList(isShare, selectShare, objeGroup, groupIID, this.CurrentUserIID);
        }

        public void StopOrAddSharing(string isShare, string objectName, string stopShareingIID)
        {
            CommunityManager.StopOrAddSharing(isShare, objectName, stopShareingIID, this.CurrentUserIID);
        }

        #region DataTableClass

        public DataTableClass[] GetTableClassList()
        {
            return DataTableGroupsManager.GetTableClassList().ToArray();
        }

        public DataTableStructure[] GetTableList()
        {
            return DataTableGroupsManager.GetTableList().ToArray();
        }

        public DBTableField[] GetTableFields(string connectionIID, string[] tables)
        {
            var sqlgen = new SQLGeneratorManager();
            // Reads the field lists for the named tables from the given connection through
            // SQLGeneratorManager.
            return sqlgen.GetTableFields(connectionIID, tables).ToArray();
        }

        public Dictionary<DBTableType, List<DBTableInfo>> GetDBTableInfo(string connectionIID)
        {
            var sqlgen = new SQLGeneratorManager();
            return sqlgen.GetDBTableInfo(connectionIID);
        }

        public string[] GetDataTableNameIIDs(string dTClassIID)
        {
            return DataTableGroupsManager.GetDataTableNameIIDs(dTClassIID);
        }

        public void SaveDataTableGroup(string dataTableClassIID, string dataTableGroupName, string description)
        {
            DataTableGroupsManager.SaveDataTableGroup(dataTableClassIID, dataTableGroupName, description);
        }

        public DataTableClass GetDataTableGroup(string dTClassIID)
        {
            return DataTableGroupsManager.GetDataTableGroup(dTClassIID);
        }

        public void DeleteDataTableGroup(string dataTableClassIID)
        {
            // IsHaveRelation runs for the class before the delete call.
            DataTableGroupsManager.IsHaveRelation(dataTableClassIID);
            DataTableGroupsManager.DeleteDataTableGroup(null, dataTableClassIID);
        }

        public void SaveRelations(string dataTableClassIID, string dataTableNameIIDs)
        {
            // dataTableNameIIDs arrives as a single string and is passed to SaveRelations
            // unchanged.
            DataTableGroupsManager.SaveRelations(dataTableClassIID, dataTableNameIIDs);
        }
        #endregion

        #endregion

        #region Subscribe Message

        public SubscribeMessageByEmail GetSubscribeMessageByEmail()
        {
            // Subscription settings are read for the calling user. GetSubscribeMessageEmailByUser
            // does the same for a given user.
            return WorkspaceManager.GetSubscribeMessageByEmail(this.CurrentUserIID);
        }

        public SubscribeMessageByEmail GetSubscribeMessageEmailByUser(string userIID)
        {
            return WorkspaceManager.GetSubscribeMessageByEmail(userIID);
        }

        public SubscribeMessageStructure[] GetMessageTypeList()
        {

            // Lists the message types for the calling user, passing -1 and an empty group string
            // for the user type and groups.
            SubscribeMessageStructure[] results = MessageTypeManager.GetMessageTypeList(this.CurrentUserIID, ClientLanguage, -1, "");

            return results;
        }

        public SubscribeMessageStructure[] GetMessageTypeListByID(string userIID, long userType, string groups)
        {

            // userType is narrowed to int, and groups is passed as a single string.
            SubscribeMessageStructure[] results = MessageTypeManager.GetMessageTypeList(userIID, ClientLanguage, (int)userType, groups);

            return results;
        }

        public AlertMessageField[] GetAlertMessageList(string groupiid, string messageName)
        {
            return MessageTypeManager.GetAlertMessageList(CurrentUserIID, groupiid, messageName, ClientLanguage);
        }

        public void DeleteMessageType(string messageTypeIID)
        {
            MessageTypeManager mgr = new MessageTypeManager();
            mgr.DeleteMessageType(null, messageTypeIID);
        }

        /// <summary>
        /// Every array element must be an object with Key and Value, and Value's text must be an
        /// integer. A repeated Key throws ArgumentException from Dictionary.Add. For example,
        /// [{Key:"a",Value:"1"}] gives {a: 1}.
        /// </summary>
        public void SaveMessagesActive(JArray pageData)
        {
            var condition = new Dictionary<string, int>();

            foreach (JObject MessageObj in pageData)
            {
                condition.Add(MessageObj["Key"].ToString(), Convert.ToInt32(MessageObj["Value"].ToString()));
            }
            MessageTypeManager.SaveMessagesActive(condition);
        }

        /// <summary>Gets the user emails for subscribe.</summary>
        /// <returns></returns>
        public string[] GetUserEmailsForSubscribe()
        {
            string[] emails = UserManager.GetUserEmailsForSubscribe(this.CurrentUserIID);

            return emails;
        }
        public string[] GetUserTextMessagesForSubscribe()
        {
            string[] emails = UserManager.GetUserTextMessagesForSubscribe(this.CurrentUserIID);

            return emails;
        }


        public string[] GetUserEmailsForSubscribeByID(string userIID)
        {
            string[] emails = UserManager.GetUserEmailsForSubscribe(userIID);

            return emails;
        }
        public string[] GetUserTextMessagesForSubscribeByID(string userIID)
        {
            string[] emails = UserManager.GetUserTextMessagesForSubscribe(userIID);

            return emails;
        }



        /// <summary>
        /// The entity's UserIID is overwritten with the calling user's IID before saving. data must
        /// be a JSON array of UserAlertFilter.
        /// </summary>
        public void SaveSubscribeMessageByEmail(SubscribeMessageByEmail entity, string data)
        {
            entity.UserIID = this.CurrentUserIID;
            List<UserAlertFilter> alerts = JsonConvert.DeserializeObject<List<UserAlertFilter>>(data);
            WorkspaceManager.SaveSubscribeMessageByEmail(entity, alerts, CurrentUserIID);
        }
        #endregion

        #region Chart Filter Period Validate
        /// <summary>验证周期筛选条件是否符合规范</summary>
        /// <param name="PeriodFilters">周期筛选条件集</param>
        /// <returns>符合规范为ture，不符合为false</returns>
        public bool ValidatePeriod(ChartFilter[] PeriodFilters)
        {
            return ChartFilterHandle.ValidatePeriod(PeriodFilters);
        }
        #endregion

        #region DataFormat
        /// <summary>获取格式信息</summary>
        /// <returns></returns>
        public DataTypeFormats GetDataTypeFormats()
        {
            // A DataTypeFormat is built on each call for the client language.
            var dataFormat = new DataTypeFormat(ClientLanguage);
            return dataFormat.Formats();
        }
        /// <summary>
        /// 格式例子
        /// </summary>
        /// <param name="format"></param>
        /// <param name="typ"></param>
        /// <param name="isPivot"></param>
        /// <returns></returns>
        public string GetFormatExample(string format, long typ, bool isPivot)
        {
            var dataFormat = new DataTypeFormat(ClientLanguage);
            // typ is passed as a long, together with the pivot flag, to the formatter for the
            // client language.
            return dataFormat.GetFormatExample(format, typ, isPivot);
        }
        #endregion

        #region SampleDataTableResult

        public SampleDataTableResult GetSampleDataTableResult(string[] datatableIIDs)
        {
            var ds = new DataTableManager();
            // Returns sample results for all the listed data tables in one call.
            return ds.GetSampleDataTableResult(datatableIIDs);
        }
        #endregion

        #region DataTableCreator

        public object GetCopyNameInfo(string selectShare, string objeGroup)
        {
            return CommunityManager.GetCopyNameInfo(selectShare, objeGroup);
        }

        /// <summary>
        /// Returns false at the first parameter whose value fails ValidatePivotValue, and true
        /// otherwise, including for an empty array. The final argument is true when the parameter
        /// has no data source.
        /// </summary>
        public bool ValidatePivotValueByChartParams(ChartParamValue[] chartParms)
        {
            foreach (var item in chartParms)
            {
                if (!ChartFilterHandle.ValidatePivotValue(item.ParaValue, (DBDataType)item.DataType, true, !item.HasDataSource))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Operation

        /// <summary>Saves the user or group operation permissions.
        /// </summary>
        /// <param name="UserOrGroup">Group 或 User.</param>
        /// <param name="objIID">user or group iid.</param>
        /// <param name="havePermissionOperations">The have permission.</param>
        public void SaveUserOrGroupOperationPermissions(string UserOrGroup, string objIID, string[] havePermissionOperations)
        {
            // UserOrGroup is forwarded as text, together with the full list of permitted
            // operations.
            UserManager.SaveUserOrGroupOperationPermissions(UserOrGroup, objIID, havePermissionOperations);
        }

        #endregion

        #region  Data Plugin

        public Plugin[] GetPluginList(string pluginName)
        {
            return new PluginManager().GetPluginList(pluginName);
        }

        public void DeletePlugin(string IID)
        {
            try
            {
                // Delete failures are rethrown through AnalyzeException with this operation's
                // fixed code.
                new PluginManager().DeletePlugin(null, IID, false);
            }
            catch (Exception ex)
            {
                throw (ErrorManager.AnalyzeException(ex.GetExceptionCode(), 0x6502702EU, ex));
            }
        }

        public PluginDependency[] GetDependencysByPluginId(string PluginIID)
        {
            PluginManager mrg = new PluginManager();
            // Dependencies are localized with the client language.
            return mrg.GetDependencysByPluginId(PluginIID, this.ClientLanguage);
        }

        public FDataConnection[] GetDataConnectionList()
        {
            return DataConnectionManager.GetDataConnectionListByUser(CurrentUserIID);
        }

        public void SavePluginStructure(PluginStructure entity)
        {
            PluginManager mrg = new PluginManager();
            mrg.SavePluginStructure(entity, this.CurrentUserIID);
        }

        /// <summary>
        /// Plugins whose IsInnerDataSource is 1 also get their lookup data attached. The structure
        /// returned by the manager must be non-null, because its flag is read.
        /// </summary>
        public PluginStructure GetPluginStructure(string plugIID)
        {
            PluginManager mrg = new PluginManager();
            var result = mrg.GetPluginStructure(plugIID);
            if (result.IsInnerDataSource == 1)
            {
                result.LookDatas = mrg.GetSourceData(plugIID).ToArray();
            }
            return result;
        }

        public DataTable GetPluginPreview(PluginStructure entity)
        {
            PluginManager mrg = new PluginManager();
            // Runs the unsaved plugin definition and returns its rows as a DataTable.
            return mrg.GetPluginData(entity);
        }

        #endregion

        #region Connector

        public DataProviders.Manager.ConnectorConfigStruct GetConnectorConfigs()
        {
            //拿到Web的Connector配置文件
            return FI.FIC.DataProviders.Manager.ConnectorManager.GetConnectorConfigs();
        }

        public AgentInformation[] GetConnectorAgent()
        {
            var mgr = new FI.FIC.DataProviders.Manager.ConnectorManager();
            return mgr.GetConnectorAgent().ToArray();
        }

        public AgentDataConnectionInfo[] GetConnectorAgentDb(string agentIID)
        {
            var mgr = new FI.FIC.DataProviders.Manager.ConnectorManager();
            return mgr.GetConnectorAgentDb(agentIID).ToArray();
        }

        /// <summary>
        /// Expects an '@'-separated string with at least four parts. The first part is matched
        /// against agent IDs and the second against that agent's database IDs, using a
        /// case-sensitive String.Compare. Too few parts logs an error and returns an empty string.
        /// An unknown agent or database throws FIException. The result is a readable summary of
        /// agent name, database name and connection type.
        /// </summary>
        public string GetConnectorConnString(string connStr)
        {
            var parts = connStr.Split('@');
            if (parts.Length < 4)
            {
                FICHostEnvironment.WriteLog(FI.FIC.Contracts.DataObjects.Enumeration.FLogType.ERROR.ToString(),"", "GetConnectorConnString", "Invalid connection string.", connStr);
                return "";
            }
            var mgr = new FI.FIC.DataProviders.Manager.ConnectorManager();
            var agent = mgr.GetConnectorAgent().FirstOrDefault(a => {
                return String.Compare(a.ID, parts[0]) == 0;
            });
            if (agent == null)
            {
                throw new FIException(0x65200028U, "Agent does not exist or was disabled.", null);
            }
            var agentDb = mgr.GetConnectorAgentDb(agent.ID).FirstOrDefault(c => {
                return String.Compare(c.ID, parts[1]) == 0;
            });
            if (agentDb == null)
            {
                throw new FIException(0x65200016U, "Db Connection dose not exist.", null);
            }
            
            return $"Agent: {agent.Name}; AgentDB: {agentDb.Name}; AgentDB Type: {agentDb.ConnectionType.ToString()}";
        }
        #endregion

        #region LOGO Url Setting
        public LogoUrlInfo[] GetLogoUrls()
        {
            var mgr = new LogoUrlManager();
            return mgr.GetLogoUrls(this.ClientLanguage, CurrentUserIID);
        }
        public LogoUrlInfo GetLogoUrlInfoByID(string iid)
        {
            var mgr = new LogoUrlManager();
            return mgr.GetLogoUrlInfoByID(ClientLanguage, iid);
        }
        public void DeleteLogInfo(string iid)
        {
            var mgr = new LogoUrlManager();
            mgr.DeleteLogInfo(iid);
        }
        public void SortLogoUrl(string[] ids)
        {
            var mgr = new LogoUrlManager();
            mgr.SortLogoUrl(ids);
        }
        #endregion

        #region DataSource
        /// <summary>
        /// Loads each distinct data source ID once, in the order of first occurrence. Rows are
        /// reduced to the distinct combinations of ID, Name, PID, IsEnd and HasData, and every
        /// value is read as text. When loading one ID fails, an entry with that ID and null
        /// DataSources is added instead, so one bad source does not fail the whole call.
        /// </summary>
        public DataSourceStructures[] GetDataSources(string[] DataSourceIDList)
        {
            var result = new List<DataSourceStructures>();
            foreach (var str in DataSourceIDList)
            {
                // Exists is a linear search, so the duplicate check costs on the order of n² over
                // the input list.
                if (result.Exists(m => m.ID == str))
                {
                    continue;
                }
                try
                {
                    // ToTable(true, ...) keeps distinct rows over the five named columns. It
                    // throws if any column is missing, and the catch below turns that into an
                    // empty entry.
                    var dt = new PluginManager().GetSourceData(str, null).DefaultView.ToTable(true, new string[] { "ID", "Name", "PID", "IsEnd", "HasData" });
                    var list = new List<DataSourceStructure>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        var ds = new DataSourceStructure();
                        ds.ID = FIDbAccess.GetFieldString(dr["ID"], string.Empty);
                        ds.Name = FIDbAccess.GetFieldString(dr["Name"], string.Empty);
                        ds.PID = FIDbAccess.GetFieldString(dr["PID"], string.Empty);
                        ds.IsEnd = FIDbAccess.GetFieldString(dr["IsEnd"], string.Empty);
                        ds.HasData = FIDbAccess.GetFieldString(dr["HasData"], string.Empty);
                        list.Add(ds);
                    }
                    var dss = new DataSourceStructures();
                    dss.ID = str;
                    dss.DataSources = list.ToArray();
                    result.Add(dss);
                }
                catch
                {
                    result.Add(new DataSourceStructures() { ID = str });
                }
            }

            return result.ToArray();
        }

        #endregion DataSource

        #region GetDTPreviewResult
        public DTPreviewResult GetDTPreviewResult(DataTableStructure dts)
        {
            var dtManager = new DataTableManager();
            // The preview is built from the unsaved structure for the calling user.
            return dtManager.GetDTPreviewResult(dts, CurrentUserIID);
        }

        public DTPreviewResult GetDTPreviewRDataTable(string connectionIID, string sqlText)
        {
            var dtManager = new DataTableManager();
            return dtManager.GetDTPreviewRDataTable(connectionIID, sqlText);
        }

        public bool DataTableEnablePivotLinkage(string dtiid)
        {
            var dt = new DataTableManager();
            return dt.DataTableEnablePivotLinkage(dtiid);
        }
        #endregion GetDTPreviewResult

        #region ChartWizard

        #region ChartWizard - Finalize
        /// <summary>
        /// Checks the Y and pivot expressions first. Format validation runs only when that returns
        /// nothing, so at most one message is returned, and null or empty means valid.
        /// </summary>
        public string ValidateXYZPivot(XData[] xs, YData[] ys, XData z, PivotData[] pivots, string xFieldName, string[] fieldColl, bool isColAndLine)
        {
            var result = DataProviders.CommonOperation.ValidateYPivotExpression(ys, pivots, xFieldName, fieldColl, isColAndLine, this.ClientLanguage);
            if (string.IsNullOrEmpty(result))
            {
                result = DataProviders.CommonOperation.ValidateXYZPivotFormat(xs, ys, z, pivots, this.ClientLanguage);
            }
            return result;
        }

        /// <summary>
        /// Saves the chart with the optional DataTable converted from JSON and returns its IID.
        /// When the IID equals Guid.Empty's text, the chart is new: it gets a fresh IID, the caller
        /// as creator and the current time, and every child collection is stamped with the chart
        /// IID. Otherwise the stored level may override the incoming one. In both cases text is
        /// trimmed and missing language rows are created.
        /// </summary>
        public string SaveChartWithTargetY(BaseChartStructure bcs, JObject dtobj)
        {
            DataTable dt = null;
            if(dtobj != null)
            {
                dt = FICUtility.ConvertToDataTable(dtobj);
            }

            if (bcs.IID == Guid.Empty.ToString())
            {
                bcs.Creater = CurrentUserIID;
                bcs.IID = Guid.NewGuid().ToString();

                bcs.CreateTime = DateTime.Now;

                if (bcs.Filters != null)
                {
                    foreach (ChartFilter filter in bcs.Filters)
                    {
                        // Filters, sorts, parameter values, the total row and target-Y items also
                        // get fresh IIDs of their own, so no client-supplied child IID is reused.
                        filter.ChartIID = bcs.IID;
                        filter.IID = Guid.NewGuid().ToString();
                    }
                }

                if (bcs.Sorts != null)
                {
                    foreach (ChartSort sort in bcs.Sorts)
                    {
                        sort.ChartIID = bcs.IID;
                        sort.IID = Guid.NewGuid().ToString();
                    }
                }

                if (bcs.XS != null)
                {
                    // X, Y and pivot items get only the chart IID. Their own IIDs are kept, and
                    // the language rows created below refer to those IIDs.
                    foreach (ChartX x in bcs.XS)
                    {
                        x.ChartIID = bcs.IID;
                    }
                }
                if (bcs.YS != null)
                {
                    foreach (ChartY y in bcs.YS)
                    {
                        y.ChartIID = bcs.IID;
                    }
                }

                if (bcs.Pivots != null)
                {
                    foreach (ChartPivotStructure pivot in bcs.Pivots)
                    {
                        pivot.ChartIID = bcs.IID;
                    }
                }

                if (bcs.Z != null)
                {
                    bcs.Z.ChartIID = bcs.IID;
                    bcs.Z.IID = Guid.NewGuid().ToString();

                    if (bcs.Z.Sorts != null)
                    {
                        foreach (ChartSort sort in bcs.Z.Sorts)
                        {
                            sort.ChartIID = bcs.IID;
                        }
                    }
                    else
                    {
                        // A Z with no sorts gets an empty list instead of null.
                        bcs.Z.Sorts = new List<ChartSort>();
                    }
                }


                // Only the first drill-down is processed. A URL drill-down drops its pivot, filter
                // and Y settings, a chart drill-down drops its URL, and any other type removes
                // every drill-down.
                if (bcs.DrillDowns != null && bcs.DrillDowns.Count > 0)
                {
                    bcs.DrillDowns[0].ChartIID = bcs.IID;

                    if (bcs.DrillDowns[0].Type == EMDrilldownType.Url)
                    {
                        bcs.DrillDowns[0].DrilldownPivots = null;
                        bcs.DrillDowns[0].DrillDownFilters = null;
                        bcs.DrillDowns[0].DrilldownY = null;
                    }
                    else if (bcs.DrillDowns[0].Type == EMDrilldownType.Chart)
                    {
                        bcs.DrillDowns[0].DrilldownUrl = null;
                    }
                    else
                    {
                        bcs.DrillDowns = null;
                    }

                    
                }

                if (bcs.ParamValues != null)
                {
                    foreach (ChartParamValue pv in bcs.ParamValues)
                    {
                        pv.ChartIID = bcs.IID;
                        pv.IID = Guid.NewGuid().ToString();
                    }
                }

                if (bcs.TotalRow != null)
                {
                    bcs.TotalRow.ChartIID = bcs.IID;
                    bcs.TotalRow.IID = Guid.NewGuid().ToString();

                    if (bcs.TotalRow.TotalColumns != null)
                    {
                        foreach (ChartTotalRowColumnStructure item in bcs.TotalRow.TotalColumns)
                        {
                            item.ChartIID = bcs.IID;
                            item.IID = Guid.NewGuid().ToString();

                            if (item.TotalStructure != null)
                            {
                                foreach (ChartTotalRowColumnObject column in item.TotalStructure)
                                {
                                    column.IID = Guid.NewGuid().ToString();
                                }
                            }
                        }
                    }
                }

                if (bcs.TargetY != null && bcs.TargetY.TargetYProportions != null)
                {
                    foreach (ChartDYPStructure item in bcs.TargetY.TargetYProportions)
                    {
                        item.ChartIID = bcs.IID;
                        item.IID = Guid.NewGuid().ToString();

                        if (item.ProportionColors != null)
                        {
                            foreach (ChartDynamicYColor color in item.ProportionColors)
                            {
                                color.IID = Guid.NewGuid().ToString();
                                // Colors are normalized to the #AARRGGBB form. An empty color
                                // becomes opaque black, #FF000000. A shorter value such as #336699
                                // gets "FF" inserted after the '#', giving #FF336699.
                                if (string.IsNullOrEmpty(color.ForeColor))
                                {
                                    color.ForeColor = "#FF000000";
                                }
                                else if (color.ForeColor.Length < 9)
                                {
                                    color.ForeColor = "#FF" + color.ForeColor.Substring(1);
                                }
                            }
                        }
                    }
                }

                if (bcs.EColumns != null && bcs.EColumns.Count > 0)
                {
                    foreach (var item in bcs.EColumns)
                    {
                        item.ChartIID = bcs.IID;
                    }
                }

                if (bcs.FColumns != null && bcs.FColumns.Count > 0)
                {
                    foreach (var item in bcs.FColumns)
                    {
                        item.ChartIID = bcs.IID;
                    }
                }
                if (bcs.FRows != null && bcs.FRows.Count > 0)
                {
                    foreach (var item in bcs.FRows)
                    {
                        item.ChartIID = bcs.IID;
                    }
                }
                if (bcs.FCells != null && bcs.FCells.Count > 0)
                {
                    foreach (var item in bcs.FCells)
                    {
                        item.ChartIID = bcs.IID;
                        if (item.Languages != null && item.Languages.Count > 0)
                        {
                            foreach (var itemL in item.Languages)
                            {
                                itemL.ChartIID = bcs.IID;
                            }
                        }
                    }
                }

                if (bcs.Languages != null && bcs.Languages.Count > 0)
                {
                    foreach (var item in bcs.Languages)
                    {
                        item.ChartIID = bcs.IID;
                    }
                }
            }
            else
            {
                var existsItem = ChartManager.GetChartItem(bcs.IID, this.CurrentUserIID, this.ClientLanguage);
                // For an existing chart, a stored level above SecuritySeperate replaces the
                // incoming level. When the stored level is at or below it, the client's level is
                // kept.
                if (existsItem.Level > (int)FICLevel.SecuritySeperate)
                    bcs.Level = existsItem.Level;
            }

            // Length limits are 100 characters for the name, 200 for the description and 254 for
            // the title. Longer text is cut, so a 120-character name keeps its first 100
            // characters.
            if (bcs.ChartName != null && bcs.ChartName.Length > 100)
            {
                bcs.ChartName = bcs.ChartName.Substring(0, 100);
            }

            if (bcs.ChartDescription != null && bcs.ChartDescription.Length > 200)
            {
                bcs.ChartDescription = bcs.ChartDescription.Substring(0, 200);
            }

            if (bcs.ChartTitle != null && bcs.ChartTitle.Length > 254)
            {
                bcs.ChartTitle = bcs.ChartTitle.Substring(0, 254);
            }

            if (bcs.XS != null)
            {
                foreach (ChartX x in bcs.XS)
                {
                    // An item with no language row gets one in the client language, built from its
                    // own caption, description and hyperlink text. This ensures every X, Y, Z and
                    // pivot reaches the save with at least one language row.
                    if (x.XLanguages == null || x.XLanguages.Count < 1)
                    {
                        x.XLanguages = new List<ChartXYLanguage>()
                        {
                            new ChartXYLanguage()
                            {
                                ChartIID=bcs.IID,
                                ChartXYCaption=x.Caption,
                                ChartXYDescription=x.Description,
                                ChartXYIID=x.IID,
                                HyperlinkDisplayText=x.HyperlinkDisplayText,
                                IID=Guid.NewGuid().ToString(),
                                LanguageCode=this.ClientLanguage
                            }
                        };
                    }
                }
            }

            if (bcs.YS != null)
            {
                foreach (ChartY y in bcs.YS)
                {
                    if (y.YLanguages == null || y.YLanguages.Count < 1)
                    {
                        y.YLanguages = new List<ChartXYLanguage>()
                        {
                            new ChartXYLanguage()
                            {
                                ChartIID=bcs.IID,
                                ChartXYCaption=y.Caption,
                                ChartXYDescription=y.Description,
                                ChartXYIID=y.IID,
                                HyperlinkDisplayText=y.HyperlinkDisplayText,
                                IID=Guid.NewGuid().ToString(),
                                LanguageCode=this.ClientLanguage
                            }
                        };
                    }
                }
            }

            if (bcs.Z != null)
            {
                if (bcs.Z.ZLanguages == null || bcs.Z.ZLanguages.Count < 1)
                {
                    bcs.Z.ZLanguages = new List<ChartXYLanguage>()
                    {
                        new ChartXYLanguage()
                        {
                            ChartIID=bcs.IID,
                            ChartXYCaption=bcs.Z.Caption,
                            ChartXYDescription=bcs.Z.Description,
                            ChartXYIID=bcs.Z.IID,
                            HyperlinkDisplayText=bcs.Z.HyperlinkDisplayText,
                            IID=Guid.NewGuid().ToString(),
                            LanguageCode=this.ClientLanguage
                        }
                    };
                }
            }

            if (bcs.Pivots != null)
            {
                foreach (ChartPivotStructure pivot in bcs.Pivots)
                {
                    if (pivot.Languages == null || pivot.Languages.Count < 1)
                    {
                        pivot.Languages = new List<ChartPivotLanguage>()
                        {
                            new ChartPivotLanguage()
                            {
                                ChartIID=bcs.IID,
                                ChartPivotCaption=pivot.Caption,
                                ChartPivotDescription=pivot.Description,
                                ChartPivotIID=pivot.IID,
                                IID=Guid.NewGuid().ToString(),
                                LanguageCode=this.ClientLanguage
                            }
                        };
                    }
                }
            }

            // Saved under the calling user's IID and name. The IID returned is the new one for a
            // new chart.
            ChartManager.SaveChart(bcs, dt, this.CurrentUserIID, CurrentUserName, this.ClientLanguage);
            return bcs.IID;
        }

        /// <summary>
        /// Returns an anonymous object with three members. sc is the chart. dtr holds sample data
        /// for its data table, or an empty result when it has none. name is the first drill-down's
        /// destination chart name, or null.
        /// </summary>
        public object GetChartStructure(string chartIID)
        {
            var dcp = new ChartDataProvider(this.ClientLanguage);
            var bcs = dcp.GetChartStructure(chartIID, ClientLanguage, CurrentUserIID);

            var dtr = new SampleDataTableResult();

            if (bcs.DataTableIID != null)
            {
                var mgr = new DataTableManager();
                dtr = mgr.GetSampleDataTableResult(new string[] { bcs.DataTableIID });
            }

            string destChartName = null;
            if (bcs.DrillDowns != null && bcs.DrillDowns.Count > 0)
            {
                destChartName = ChartManager.GetChartName(bcs.DrillDowns[0].DestChartIID);
            }

            return new { sc = bcs, dtr=dtr, name= destChartName };
        }
        #endregion ChartWizard - Finalize

        #endregion ChartWizard

        #region UrlGenerator
        public FI.FIC.DataProviders.UrlGenerator.UrlGenerator[] GetUrlGenerators()
        {
            // Converts the generator list to an array. GetUrlGeneratorsInManagement further down
            // returns a DataTable from UrlGeneratorManager instead.
            return OtherManager.GetUrlGenerators().ToArray();
        }
        #endregion

        #region filter-widget

        public SystemFavorite[] GetSystemFavoriteList()
        {
            return OtherManager.GetSystemFavoriteList();
        }

        public ChartColor[] GetChartColors()
        {
            // Returns every chart color. GetChartColorScheme returns only the colors of one
            // scheme, looked up by IID.
            return ColorSchemeManager.GetChartColors();
        }

        public ChartColor[] GetChartColorScheme(string colorSchemeIID)
        {
            return ColorSchemeManager.GetChartColorSchemeByIID(colorSchemeIID);
        }

        public void SaveSchemeChartColor(ChartColor[] colors, string schemeIID)
        {
            // Saves the whole color array for one scheme.
            ColorSchemeManager.SaveSchemeChartColor(colors, schemeIID);
        }

        public BaseChartStructure[] GetCanUseChartColorCharts()
        {
            return ColorSchemeManager.GetCanUseChartColorCharts();
        }

        public void SaveChartColorScheme(BaseChartStructure[] entities)
        {
            // Saves the color scheme settings carried by the given chart structures.
            ColorSchemeManager.SaveChartColorScheme(entities);
        }

        public void DeleteSchemeChartColor(string schemeIID)
        {
            ColorSchemeManager.DeleteSchemeChartColor(schemeIID);
        }
        #endregion filter-widget

        #region GlobalVariable
        public GlobalVariable[] GetGlobalVariableList()
        {
            return GlobalVariableManager.GetGlobalVariableList();
        }

        public void AddGlobalVariable(GlobalVariable gv)
        {
            // AddGlobalVariable and EditGlobalVariable share SaveGlobalVariable, passing true and
            // false respectively as its second argument.
            GlobalVariableManager.SaveGlobalVariable(gv, true);
        }

        public void EditGlobalVariable(GlobalVariable gv)
        {
            GlobalVariableManager.SaveGlobalVariable(gv, false);
        }

        public void DeleteGlobalVariable(string name)
        {
            // Global variables are deleted by name, not by IID.
            GlobalVariableManager.DeleteGlobalVariable(name);
        }


        #endregion

        #region Snapshot mgr


        public SnapshotDetails[] GetAllSnapshotBriefInfo()
        {
            // Snapshots and job schedules go through SnapshotManager, and cache schedules through
            // CacheScheduleManager or DataTableCacheManager. Each call builds a new manager.
            SnapshotManager sm = new SnapshotManager();
            return sm.GetAllSnapshotBriefInfo().ToArray();
        }

        public DataTableCacheSchedule[] GetAllCacheBriefInfo()
        {
            var sm = new CacheScheduleManager();
            return sm.GetAllCacheBriefInfo().ToArray();
        }

        public SnapshotJobSchedule[] GetAllJobScheduleBriefInfo()
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.GetAllJobScheduleBriefInfo().ToArray();
        }

        public CacheSchedule[] GetAllCacheScheduleBriefInfo()
        {
            var sm = new CacheScheduleManager();
            return sm.GetAllCacheScheduleBriefInfo().ToArray();
        }


        public SnapshotDetails GetSnapshotDetailedInfo(string snapshotID)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.GetSnapshotDetailedInfo(snapshotID);
        }

        public SnapshotJobSchedule GetJobScheduleDetailedInfo(string scheduleID)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.GetJobScheduleDetailedInfo(scheduleID);
        }


        public bool ModifySnapshot(SnapshotDetails snapshotDetails)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.ModifySnapshot(snapshotDetails);
        }

        public bool ModifyJobSchedule(SnapshotJobSchedule job)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.ModifyJobSchedule(job);
        }

        public bool AddSnapshot(SnapshotDetails snapshotDetails)
        {
            SnapshotManager sm = new SnapshotManager();
            // Only AddSnapshot records the calling user. The other add and modify calls pass just
            // the object.
            return sm.AddSnapshot(snapshotDetails, this.CurrentUserIID);
        }

        public bool AddJobSchedule(SnapshotJobSchedule job)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.AddJobSchedule(job);
        }

        public bool ModifyCacheSchedule(CacheSchedule c)
        {
            var sm = new CacheScheduleManager();
            return sm.ModifyCacheSchedule(c);
        }

        public bool AddCacheSchedule(CacheSchedule c)
        {
            var sm = new CacheScheduleManager();
            return sm.AddCacheSchedule(c);
        }

        public CacheSchedule GetCacheScheduleInfo(string iid)
        {
            var sm = new CacheScheduleManager();
            return sm.GetCacheScheduleInfo(iid);
        }

        public bool DeleteSnapshot(string snapshotID)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.DeleteSnapshot(snapshotID);
        }

        public bool DeleteSchedule(string jobID)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.DeleteSchedule(jobID);
        }


        public bool DeleteCacheSchedule(string iid)
        {
            var sm = new CacheScheduleManager();
            return sm.DeleteCacheSchedule(iid);
        }


        public JobLog[] GetAllJobLog()
        {
            SnapshotManager sm = new SnapshotManager();
            // Job logs are listed for the calling user.
            return sm.GetAllJobLog(CurrentUserIID).ToArray();
        }


        public JobLog GetJobLogDetail(long jobLogID)
        {
            SnapshotManager sm = new SnapshotManager();
            // jobLogID is narrowed to int with an explicit cast before the lookup.
            // DeleteJobLogDetail below does the same.
            return sm.GetJobLogDetail((int)jobLogID);
        }

        public bool DeleteJobLogDetail(long jobLogID)
        {
            SnapshotManager sm = new SnapshotManager();
            return sm.DeleteJobLogDetail((int)jobLogID);
        }

        public ExecuteResult ExecuteSnapshot(string snapshotID)
        {
            // Snapshot, job and cache executions each return an ExecuteResult. Results are looked
            // up by IID through GetResult and GetCacheResult.
            return new SnapshotManager().ExecuteSnapshot(snapshotID);
        }

        public ExecuteResult ExecuteJobSchedule(string scheduleID)
        {
            return new SnapshotManager().ExecuteJobSchedule(scheduleID);
        }

        public ExecuteResult ExecuteDataTableCache(string scheduleID)
        {
            return new DataTableCacheManager().ExecuteDataTableCache(scheduleID);
        }


        public ExecuteResult GetResult(string iid)
        {
            return new SnapshotManager().GetResult(iid);
        }

        public ExecuteResult GetCacheResult(string iid)
        {
            return new DataTableCacheManager().GetCacheResult(iid);
        }

        public bool IsInstallFRS()
        {
            // Reads the FRSInstalled flag from FICHostEnvironment.
            return FICHostEnvironment.FRSInstalled;
        }

        public FIDataTable GetSourceDTSchema(string tableID)
        {
            return new SnapshotManager().GetSourceDTSchema(tableID);
        }

        public DataTableStructure GetSourceDTInfo(string tableID)
        {
            return new SnapshotManager().GetSourceDTInfo(tableID);
        }

        public FIDataTable GetFRSDataSource()
        {
            return new SnapshotManager().GetFRSDataSource();
        }

        public string GetCustomerPublisher()
        {
            return new VirtualDataConnectionManager().GetCustomerPublisher();
        }

        public string GetCustomerIDInLicense()
        {
            // Returns the CompanyID value from FICLicense.
            return FICLicense.CompanyID;
        }

        public DataTable GetExistsVirtualDataConnections()
        {
            return new VirtualDataConnectionManager().GetExistsVirtualDataConnections();
        }

        public string ExportVirtualDataConnection(VirtualDC[] list,PackageInfo package)
        {
            // Exports the chosen virtual data connections with the package information and returns
            // the manager's string.
            return new VirtualDataConnectionManager().ExportVirtualDataConnection(list, package);
        }

        public DataTable GetUrlGeneratorsInManagement()
        {
            return new UrlGeneratorManager().GetUrlGenerators(CurrentUserIID);
        }

        public string[] GetReferencedGenerator(string[] generatorIIs)
        {
            // Returns the generator IIDs that UrlGeneratorManager reports for the given list.
            return new UrlGeneratorManager().GetReferencedGenerator(generatorIIs);
        }

        public object GetUserAlertFilter(string iid, string userIID)
        {
            var mgr = new MessageTypeManager();
            // Returns the manager's object as is, so its shape is set by MessageTypeManager.
            return mgr.GetUserAlertFilter(iid, userIID);
        }

        public object GetFleetFilter(string userIID)
        {
            var mgr = new MessageTypeManager();
            return mgr.GetFleetFilter(userIID);
        }


        public void DeleteUrlGeneratorFile(string[] generatorIIs)
        {
            new UrlGeneratorManager().DeleteUrlGeneratorFile(generatorIIs);
        }
        #endregion

        #region Chart Comment 
        public CommentInfo[] GetChartComments(string chartIID)
        {
            var cm = new CommentManager(FICHostEnvironment.FICDbConnectionString);
            // Comments are sorted newest first by their UTC tick value.
            return cm.GetComments(chartIID, "chart").OrderByDescending(i => i.PostedOn_Utc).ToArray();
        }

        public CommentInfo PostChartComments(string chartIID, string message)
        {
            var cm = new CommentManager(FICHostEnvironment.FICDbConnectionString);
            // RefType is always "chart". The timestamp is the server's UTC ticks taken when the
            // object is built, and the comment is returned as built here, not re-read after
            // saving.
            var comment = new CommentInfo() { RefID = chartIID, RefType = "chart", Comments = message, PostedByID = this.CurrentUserID, PostedByName = this.CurrentUserName, PostedOn_Utc = DateTime.UtcNow.Ticks};
            cm.AddComment(comment.RefType, comment.RefID, comment.Comments, comment.PostedByID, comment.PostedByName);

            return comment;
        }

        #endregion

        public KeyValuePair<string, string>[] GetSystemLanguages()
        {
            // Returns the language list as key/value pairs from FICUtility.
            return FICUtility.GetSystemLanguages();
        }

        #region scheduling email

        public List<ReSendEmailSchedule> GetReSendEmailSchedules(string begin)
        {
            // An empty begin means now. Otherwise begin is parsed with the server's current
            // culture, and unreadable text throws FormatException.
            return ScheduleManager.GetReSendEmailSchedules(
                (String.IsNullOrEmpty(begin) ? DateTime.Now :
            DateTime.Parse(begin)), CurrentUserIID);
        }

        public bool ReSendEmailSchedules(string begin)
        {
            // Parses begin the same way as the method above, but no user is passed.
            return ScheduleManager.ReSendEmailSchedules((String.IsNullOrEmpty(begin) ? DateTime.Now :
            DateTime.Parse(begin)));
        }
        #endregion



        #region Share

        public object[] GetShareObjects()
        {
            // Returns a three-element array in fixed order: workspaces and boards filtered at the
            // PublicToMyGroup level, then charts from GetChartsByFilter.
            var wsps = WorkspaceManager.GetWorkspaceByFilter(CurrentUserIID, "", (long)FICLevel.PublicToMyGroup, "", "", ClientLanguage, -1);
            var boards = BoardManager.GetBoardsByFilter(CurrentUserIID, "", (long)FICLevel.PublicToMyGroup, "", "", ClientLanguage);
            var charts = ChartManager.GetChartsByFilter(CurrentUserIID, "", "", 1, "", "", ClientLanguage, false);
            return new object[] { wsps, boards, charts };
        }

        public void DoShareObjects(string[] wsps, string[] boards, string[] charts, string[] chartNames)
        {
            // Sharing uses both the caller's IID and the caller's ID. Chart names are passed
            // alongside the chart IIDs.
            WorkspaceManager.DoShareObjects(wsps, boards, charts, chartNames, CurrentUserIID, this.CurrentUserID, this.ClientLanguage);
        }

        public void SaveFavoriteChart(string chartIID, bool isAdd)
        {
            // The favorite methods pass isAdd through, so the same call both adds and removes.
            ChartManager.SaveFavoriteChart(this.CurrentUserIID, chartIID, isAdd);
        }

        public void SaveFavoriteBoard(string boardIID, bool isAdd)
        {
            ChartManager.SaveFavoriteBoard(this.CurrentUserIID, boardIID, isAdd);
        }

        public void SaveFavoriteWorkSpace(string wspIID, bool isAdd)
        {
            ChartManager.SaveFavoriteWorkSpace(this.CurrentUserIID, wspIID, isAdd);
        }

        public bool GetWorkSpaceFavorite(string wspIID)
        {
            // Reports whether the workspace is a favorite of the calling user.
            return WorkspaceManager.GetWorkSpaceFavorite(this.CurrentUserIID, wspIID);
        }

        #endregion

        #region WorkSpace Filter

        public object[] GetFavoriteListByFilter(string filter, long type)
        {
            // type is narrowed to int, and the filter text and language are forwarded with the
            // caller's IID.
            return WorkspaceManager.GetFavoriteListByFilter(this.CurrentUserIID, ClientLanguage, filter, (int)type);
        }

        #endregion
    }

}
