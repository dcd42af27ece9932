/*
 * Produces a result whose Data is only the item's URL, plus the resolved values of the chart's
 * pivots. DoLoadData pairs each chart pivot with the caller's value or its default and fills pick
 * lists from data sources for pivots that use one. It then substitutes system parameters, resolves
 * @first and @last to row IDs, applies drilldown mapping and returns the pivots keyed by their
 * values. The pivot lists and the source-table cache are instance state shared by these steps, so
 * their order matters.
 */
using System;
using System.Collections.Generic;
using System.Data;

using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.ResolveConditionHelper;
using FI.FIC.Models;
using System.Linq;
using FI.FIC.DataProviders.DataTableProvider;
using Newtonsoft.Json.Linq;
using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.DataProviders.ChartItems
{
    internal class WebChartItem : CustomizedChartItem
    {
        private List<CalculationPivotValue> _pivotValues = new List<CalculationPivotValue>();
        protected internal List<PivotInfo> _Pivots = new List<PivotInfo>();
        /// <summary>
        /// Subset of _Pivots whose structure has UseDataSource == 1, filled by PreparePivotLists.
        /// </summary>
        protected internal List<PivotInfo> _pivotsFromDataSource = new List<PivotInfo>();
        /// <summary>
        /// Source tables keyed by pivot caption, so each data source is fetched once per instance.
        /// Keys compare with exact case, although GetSourceDataTable matches captions ignoring
        /// case.
        /// </summary>
        private Dictionary<string, DataTable> _dataSources = new Dictionary<string, DataTable>();
        protected internal PluginManager dataSource = new PluginManager();

        #region ctor

        public WebChartItem(BaseChartStructure data)
            : base(data)
        {
        }

        #endregion

        private void ChangePivotValueViaDrilldown(LoadChartDataArgument conditions, List<PivotInfo> pv, string languageCode)
        {
            MapDrilldownHelper.MapDrilldownChartFilter(conditions, languageCode);
            MapDrilldownHelper.MapDrilldownPivotValues(conditions, pv, languageCode);
        }

        protected override ChartResultData DoLoadData()
        {
            // Order matters. Pivots must exist before the data-source subset is chosen, and pick
            // lists must be loaded before @first/@last can read their rows. Drilldown mapping runs
            // on the final values just before they are copied into the result.
            this.InitPivotInfo();
            this.PreparePivotLists();

            if (_pivotsFromDataSource.Count > 0)
            {
                this.LoadPivotValuesFromDataSource();
            }

            ChartResultData result = new ChartResultData();
            // Data is the item's URL string rather than a table.
            result.Data = this.Args.Item.URL;
            result.PivotValues = new Dictionary<PivotValue, PivotValueResult>();


            ProcessSystemParamForPivot();
            ProcessFirstAndLast();

            // Drilldown mapping uses the default language code, not a caller-supplied one.
            if (Args.IsDrilldownChart)
                ChangePivotValueViaDrilldown(Args, _Pivots, FICUtility.DefaultLanguageCode);
            foreach (PivotInfo pv in this._Pivots)
            {


                // Dictionary.Add rejects a repeated key, so two pivots sharing one PivotValue
                // object would throw here.
                result.PivotValues.Add(pv.PivotValue.PivotValue, pv.PivotResult);
            }
            result.DataTableLastRefreshDateTime = DateTime.Now;
            return result;
        }


        /// <summary>
        /// 根据 token 参数，转换 Pivot值中需要替换的数据.e.g {"LOGINUSERID":""}
        /// </summary>
        private void ProcessSystemParamForPivot()
        {
            // Collects each distinct first value of pivots that match a chart pivot, mapped to
            // itself, so ProcessSystemParam can rewrite the entries it handles; only the first
            // value of each pivot is considered.
            Dictionary<string, string> usedTokens = new Dictionary<string, string>();

            foreach (var pv in _pivotValues)
            {
                if (pv.PValue.Count == 0) continue;

                if (CheckPivotOrParam(pv.PivotValue) != null && pv.PValue[0] != null
                    && !usedTokens.ContainsKey(pv.PValue[0]))
                {
                    usedTokens.Add(pv.PValue[0], pv.PValue[0]);
                }
            }
            // FiltersHelper.CurrentUserIID is static, so this user setting is shared beyond this
            // instance until it is set again; the time zone comes from the lazily loaded User.
            FI.FIC.DataProviders.DataTableProvider.FiltersHelper.CurrentUserIID = UserIID;
            string userTimeZone = FICUtility.GetUserTimeZone(User.UserTimeZone);
            FI.FIC.DataProviders.DataTableProvider.FiltersHelper.ProcessSystemParam(usedTokens, userTimeZone);

            // Writes back whatever ProcessSystemParam left under each key. Example: if key "T" now
            // maps to "T2", PValue[0] becomes "T2", while untouched keys write back the same
            // string. Any pivot whose first value equals a collected key is updated, including
            // pivots skipped during collection.
            foreach (var pv in _pivotValues)
            {
                if (pv.PValue.Count == 0) continue;
                if (pv.PValue[0] == null)
                    continue;

                string pvString;
                if (usedTokens.TryGetValue(pv.PValue[0], out pvString))
                {
                    pv.PValue[0] = pvString;
                }
            }
        }
        /// <summary>
        /// Compares GUID strings without regard to case and returns the first chart pivot that
        /// matches, or null.
        /// </summary>
        private ChartPivotStructure CheckPivotOrParam(PivotValue pv)
        {
            foreach (ChartPivotStructure pivot in this.Data.Pivots)
            {
                if (string.Equals(pivot.IID.ToString(), pv.PivotIID.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return pivot;
                }
            }
            return null;
        }
        private void ProcessFirstAndLast()
        {
            foreach (var pv in _pivotValues)
            {
                if (pv.PValue.Count > 0 && pv.PValue[0] != null)
                {
                    // A value is resolved only when all of these hold: its first entry contains
                    // @first or @last anywhere, ignoring case; its pivot is a chart pivot using a
                    // data source; PivotValue.PValue is a single entry equal, with exact case, to
                    // the pivot's DefaultValue; and the pick list has rows.
                    if (pv.PValue[0].ToLower().Trim().Contains("@first")
                        || pv.PValue[0].ToLower().Trim().Contains("@last"))
                    {
                        if (CheckPivotOrParam(pv.PivotValue) != null && pv.Pivot.UseDataSource == 1)
                        {
                            string defaultValue = pv.Pivot.DefaultValue;
                            if (pv.PivotValue.PValue != null && pv.PivotValue.PValue.Count == 1 &&
                                pv.PivotValue.PValue[0] == defaultValue && pv.PivotResult.Table.Rows.Count > 0)
                            {
                                // The default itself picks the end, so "@First" and "@first" both
                                // read row 0. A default such as "x@first" passes the tests above
                                // but matches neither branch and is left unchanged.
                                if (string.Equals(defaultValue, "@first", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Reads row 0; an empty pick-list is skipped above. @last
                                    // likewise reads index Count - 1.
                                    object obj = pv.PivotResult.Table.Rows[0]["ID"];
                                    // Both the default and the selection become that row's ID; a
                                    // DBNull ID turns into an empty string through ToString.
                                    pv.PivotValue.DefaultValue = obj == null ? "" : obj.ToString();
                                    pv.PivotValue.PValue = new List<string> { pv.PivotValue.DefaultValue };
                                }
                                else if (string.Equals(defaultValue, "@last", StringComparison.OrdinalIgnoreCase))
                                {
                                    int lastIndex = pv.PivotResult.Table.Rows.Count - 1;
                                    object obj = pv.PivotResult.Table.Rows[lastIndex]["ID"];
                                    pv.PivotValue.DefaultValue = obj == null ? "" : obj.ToString();
                                    pv.PivotValue.PValue = new List<string> { pv.PivotValue.DefaultValue };
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders by PivotIID string, ordinal and case-insensitive. InitPivotInfo uses it to sort
        /// the caller's Args.PivotValues list in place, so the caller sees the list reordered.
        /// </summary>
        protected internal static int SortPivot(PivotValue a, PivotValue b)
        {
            return string.Compare(a.PivotIID.ToString(),
                                   b.PivotIID.ToString(),
                                   StringComparison.OrdinalIgnoreCase);
        }

        protected void InitPivotInfo()
        {
            if (this.Args.PivotValues != null)
            {
                this.Args.PivotValues.Sort(SortPivot);
            }
            if (this.Data.Pivots != null)
            {
                // Each chart pivot gets exactly one PivotInfo. It uses the first caller value
                // whose PivotIID matches, or else a new single-select value built from the pivot's
                // caption, IID, default and parameter table.
                foreach (ChartPivotStructure pivotopt in this.Data.Pivots)
                {
                    PivotValue pivotValue = null;
                    if (this.Args.PivotValues != null)
                    {
                        foreach (PivotValue dtpv in this.Args.PivotValues)
                        {
                            if (dtpv.PivotIID.ToString().Equals(pivotopt.IID.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                pivotValue = dtpv;
                                break;
                            }
                        }
                    }
                    if (pivotValue == null)
                    {
                        pivotValue = new PivotValue()
                        {
                            PivotCaption = pivotopt.Caption,
                            PivotIID = pivotopt.IID,
                            PValue = new List<string> { pivotopt.DefaultValue },
                            DTIID = pivotopt.ParamDTIID,
                            MutiSelect = false,
                            CanMutiSelect = pivotopt.MultiSelect,
                        };
                    }
                    PivotValueResult pivotResult = new PivotValueResult();//其中的值先全部置空，为首次加载用
                    PivotInfo pi = new PivotInfo(pivotopt, pivotValue, pivotResult);
                    _Pivots.Add(pi);

                    // Guarantees a first entry. An empty or null list becomes [default], and a
                    // null first entry is replaced. Example: a caller value [null] on a pivot
                    // whose default is "@first" becomes ["@first"], which ProcessFirstAndLast can
                    // resolve later.
                    if (pi.PivotValue.PValue == null || pi.PivotValue.PValue.Count == 0)//这些东西可能为空
                    {
                        pi.PivotValue.PValue = new List<string>() { pivotopt.DefaultValue };
                    }
                    else
                    {
                        if (pi.PivotValue.PValue[0] == null)
                        {
                            pi.PivotValue.PValue[0] = pivotopt.DefaultValue;
                        }
                    }
                    // Attaching the structure and the still-empty result lets the later steps
                    // reach both through _pivotValues alone.
                    CalculationPivotValue c = pi.PivotValue;
                    _pivotValues.Add(c);
                    c.Pivot = pivotopt;
                    c.PivotResult = pivotResult;
                }
            }
        }

        #region LoadPivotValuesFromDataSource

        protected void PreparePivotLists()
        {
            foreach (PivotInfo pivotInfo in this._Pivots)
            {
                if (pivotInfo.Pivot.UseDataSource == 1)
                {
                    this._pivotsFromDataSource.Add(pivotInfo);
                }
            }
        }

        protected void LoadPivotValuesFromDataSource()
        {
            foreach (PivotInfo pivot in this._pivotsFromDataSource)
            {
                if (pivot.Pivot.UseDataSource == 0)
                {
                    continue;
                }

                DataTable sourceDataTable = null;
                // A null table means no data-source pivot has this caption, and the pivot's pick
                // list stays empty.
                sourceDataTable = this.GetSourceDataTable(pivot.PivotCaption);

                if (sourceDataTable != null)
                {
                    // Copies the DBDataType extended property from the source ID and Name columns
                    // onto the pick-list columns.
                    DataColumn column = pivot.PivotResult.Table.Columns["ID"];
                    if (sourceDataTable.Columns["ID"].ExtendedProperties.Contains("DBDataType"))
                    {
                        column.ExtendedProperties.Add("DBDataType", sourceDataTable.Columns["ID"].ExtendedProperties["DBDataType"]);
                    }

                    column = pivot.PivotResult.Table.Columns["Name"];
                    if (sourceDataTable.Columns["Name"].ExtendedProperties.Contains("DBDataType"))
                    {
                        column.ExtendedProperties.Add("DBDataType", sourceDataTable.Columns["Name"].ExtendedProperties["DBDataType"]);
                    }

                    // BeginLoadData suspends notifications, index upkeep and constraints during
                    // the bulk load. LoadDataRow with true accepts each row, and the last two of
                    // its five values are left null.
                    pivot.PivotResult.Table.BeginLoadData();
                    foreach (DataRow dr in sourceDataTable.Rows)
                    {
                        pivot.PivotResult.Table.LoadDataRow(new object[] { dr["ID"], dr["Name"],dr["PID"],null,null }, true);
                    }
                    pivot.PivotResult.Table.EndLoadData();
                    // From here sourceDataTable refers to the pick list, so the flattening below
                    // edits the pivot's own rows, not the source.
                    sourceDataTable = pivot.PivotResult.Table;

                    // Non-tree pivots are flattened by clearing PID. On the RallaRia site, when
                    // IsFieldPivot is 0, rows that are a parent of another row are removed
                    // instead.
                    if (!pivot.Pivot.IsTree)
                    {
                        if (FICParams.IsRallaRiaSite)
                        {
                            var hasChildValue = pivot.Pivot.IsFieldPivot == 0;
                            var hasParentValueList = sourceDataTable.AsEnumerable().Select(dr => { return dr["PID"] == null ? "" : dr["PID"].ToString(); }).Distinct().ToList();
                            // Runs backwards so RemoveAt does not shift rows not yet visited, and
                            // the parent list was taken before any removal. Example with
                            // IsFieldPivot 0: rows (ID 1, empty PID) and (ID 2, PID 1) leave only
                            // row 2, with its PID cleared.
                            for (var i = sourceDataTable.Rows.Count - 1; i >= 0; i--)
                            {
                                var ID = sourceDataTable.Rows[i]["ID"] == null ? "" : sourceDataTable.Rows[i]["ID"].ToString();
                                if (hasParentValueList.Contains(ID) && hasChildValue)
                                {
                                    sourceDataTable.Rows.RemoveAt(i);
                                }
                                else
                                {
                                    sourceDataTable.Rows[i]["PID"] = "";
                                }
                            }
                        }
                        else
                        {
                            for (var i = sourceDataTable.Rows.Count - 1; i >= 0; i--)
                            {
                                sourceDataTable.Rows[i]["PID"] = "";
                            }
                        }
                    }


                    // With ShowIDValue off, the default and every selected value go through
                    // GetIDValueByNameFromDataSource with this pivot. This runs after the pick
                    // list is loaded and flattened, so the lookup sees the final rows.
                    if (pivot.Pivot.UseDataSource == 1 && !pivot.Pivot.ShowIDValue)
                    {
                        pivot.Pivot.DefaultValue = CustomizableChartItem.GetIDValueByNameFromDataSource(pivot.Pivot.DefaultValue, pivot);

                        if (pivot.PivotValue != null && pivot.PivotValue.PValue != null)
                        {
                            for (int i = 0; i < pivot.PivotValue.PValue.Count; i++)
                            {
                                pivot.PivotValue.PValue[i] = CustomizableChartItem.GetIDValueByNameFromDataSource(pivot.PivotValue.PValue[i], pivot);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// An empty key throws ArgumentNullException with the key itself as the parameter name.
        /// Otherwise the table is fetched through PluginManager on first request and cached.
        /// </summary>
        protected DataTable GetSourceDataTable(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException(keyName);
            }

            string cacheName = keyName;

            if (this._dataSources == null)
            {
                this._dataSources = new Dictionary<string, DataTable>();
            }

            DataTable dt = null;
            if (!this._dataSources.ContainsKey(cacheName))
            {
                DataTable sourceData = null;
                UserManager.GetUser(UserIID.ToString());
                // Every UseDataSource pivot with a matching caption, ignoring case, is fetched,
                // and the last match's table is kept. No match returns null and caches nothing, so
                // a later call tries again.
                foreach (ChartPivotStructure pivotField in this.Data.Pivots)
                {
                    if (pivotField.UseDataSource == 1 && pivotField.Caption.Equals(keyName, StringComparison.OrdinalIgnoreCase))
                    {
                        Guid dsIID = Guid.Empty;
                        // ParamDTIID must parse as a GUID; an empty GUID or a null source table
                        // raises a FIError.
                        dsIID = new Guid(pivotField.ParamDTIID);
                        if (dsIID == Guid.Empty)
                        {
                            throw FIError.Exception(1694961670u, "VALRITRA_Exception_E0X65071006");
                        }

                        sourceData = this.dataSource.GetSourceData(dsIID, null, "", false, -1);
                        if (sourceData == null)
                        {
                            throw FIError.Exception(1694961671u, "VALRITRA_Exception_E0X65071007");
                        }
                    }
                }


                if (sourceData != null)
                {
                    dt = sourceData;
                    this._dataSources.Add(cacheName, sourceData);
                }
            }
            else
            {
                dt = this._dataSources[cacheName];
            }

            return dt;
        }

        #endregion LoadPivotValuesFromDataSource

        /// <summary>
        /// Reporting every entry as expired makes ChartItemBase.LoadCachedData flag any cache hit
        /// as CacheExpired.
        /// </summary>
        protected override bool CachedResultExpired(DateTime cacheTime)
        {


            return true;
        }

        protected override string GetConditionHashCode()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns null: pivot values are worked out inside DoLoadData, not through load
        /// conditions.
        /// </summary>
        protected override LoadChartDataParameter ResolveLoadDataConditions(string languageCode)
        {
            return null;
        }
    }
}
