/*
 * Turns the state of a clicked source chart into settings for the chart being drilled into. That
 * state is its X, Y, Z and pivot values, its selected X/Z levels and its parameters.
 * MapDrilldownPivotValues runs three steps in a fixed order. CalcDrillDownExpression evaluates
 * expression-sourced drilldown pivots and stores the results on each DrillDownPivot.
 * GetPivotsWhileDrillDown reads those stored results through GetRelationString and writes pivot
 * values into chartArgs.PivotValues, and MapDrilldownChartXZLevel then fills SelectedX and
 * SelectedZ. MapDrilldownChartFilter builds Normal filters by substituting bracketed placeholders
 * with source values and merges them with the target item's other filters, while
 * MapDrilldownValues builds the same lookup table as CalcDrillDownExpression but only returns one
 * matched value as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.ResolveConditionHelper
{
    /// <summary>
    /// Holds no state of its own: every member is static and reads or mutates only the
    /// LoadChartDataArgument and lists passed in, so callers decide the order in which the public
    /// entry points run.
    /// </summary>
    public class MapDrilldownHelper
    {
        /// <summary>
        /// Builds a lower-cased name-to-value table from parameters and the source chart's X, Z, Y
        /// and pivot values, then returns the value of the first table name that contains the
        /// DrilldownValue of a drilldown pivot. Pivots are tried in order and names in table order,
        /// and the first hit returns. It returns "" when there are no drilldown pivots, and the
        /// fixed string at the end when nothing matches or any step throws. The pv argument is not
        /// read.
        /// </summary>
        public static string MapDrilldownValues(LoadChartDataArgument chartArgs, List<PivotInfo> pv, string languageCode)
        {            
            // Each caption dictionary's values are matched against the keys of the source chart's
            // value tables, and its keys become the field names passed to
            // DrillDownPivot.MakeFullName. These three calls sit before the try, so an exception
            // here reaches the caller instead of ending in the fallback return.
            var xzCaptionField = OperationInXYZPivot.GetCaptionFieldXZ(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var yCaptionField = OperationInXYZPivot.GetCaptionFieldY(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var pivotCaptionField = OperationInXYZPivot.GetCaptionFieldPivot(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            try
            {
                // Non-null only when the source chart's class id equals the fixed id tested in
                // GetOriginalChartScatterPlotSXS. When set, X names are built with the SXS source,
                // and the Y entry whose key equals this SXS item's IID is stored under its field
                // name.
                var createdChartSxS0 = GetOriginalChartScatterPlotSXS(chartArgs, languageCode);
                var isMessage = (xzCaptionField.Count + yCaptionField.Count <= 0) && (pivotCaptionField.Count <= 0);
                // Unlike CalcDrillDownExpression, this takes every drilldown pivot whatever its
                // Src, and does not skip empty DrilldownValue entries at this point.
                var expressions = chartArgs.DrillDown.DrilldownPivots.ToList();
                if (expressions.Count == 0)
                {
                    return "";
                }
                // MakeKey lower-cases only and does not trim, so names that differ by surrounding
                // spaces stay distinct. A null key throws, which lands in the catch and the
                // fallback return.
                Func<string, string> MakeKey = key => key.ToLower();   // to compare from sql server to .net
                
                // Parameters are written first, so any axis or pivot entry built below under the
                // same lower-cased name overwrites the parameter value.
                var tmpMapping = new Dictionary<string, object>();
                if (chartArgs.parameters != null)
                {
                    foreach (var entry in chartArgs.parameters)
                    {
                        tmpMapping[MakeKey(entry.Key)] = entry.Value;
                    }
                }
                // Shorthand for the source chart's data. Every lookup below reads from this object
                // and none of them writes to it.
                var orgData = chartArgs.OriginalChartData;
                // X and Z share one caption dictionary, so one value-to-keys index serves both
                // loops. Nothing is added when the source has neither X nor Z values.
                if (xzCaptionField.Count > 0)
                {
                    if ((orgData.XValues != null && orgData.XValues.Count > 0) || (orgData.ZValues != null && orgData.ZValues.Count > 0))
                    {
                        // Inverts the caption dictionary, because several field keys can carry the
                        // same caption. For example, {k1:'Region', k2:'region'} gives
                        // {'region':[k1,k2]}, and a source X entry keyed 'REGION' then writes a
                        // name for both k1 and k2.
                        var valueMappingToKeys = xzCaptionField.GroupBy(kv => MakeKey(kv.Value))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                        List<string> keys;
                        if (orgData.XValues != null)
                        {
                            // Each source X entry whose lower-cased key is a known caption yields
                            // one name per field key carrying that caption. Entries with no
                            // caption match are ignored.
                            foreach (var kv in orgData.XValues)
                            {
                                if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                                {
                                    foreach (var k in keys)
                                    {
                                        // The same key yields a different full name depending on
                                        // whether the scatter-plot SXS item exists (SXS source) or
                                        // not (XAsix source). Expressions must use the matching
                                        // form to be found.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, createdChartSxS0 != null ? EDrilldownSrc.SXS : EDrilldownSrc.XAsix))] = kv.Value;
                                        //for xz drilldown
                                        if (!string.IsNullOrEmpty(orgData.SelectedXValue))
                                        {
                                            // The overload with true builds a second name for the
                                            // same key, which receives the source's SelectedXValue
                                            // instead of the clicked X value. It is written only
                                            // when a selected X value exists.
                                            tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, createdChartSxS0 != null ? EDrilldownSrc.SXS : EDrilldownSrc.XAsix, true))] = orgData.SelectedXValue;
                                        }
                                    }
                                }
                            }
                        }
                        if (orgData.ZValues != null)
                        {
                            // Z entries reuse the X/Z caption index built above. Their names
                            // always use the ZAsix source, whether or not an SXS item exists.
                            foreach (var kv in orgData.ZValues)
                            {
                                if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                                {
                                    foreach (var k in keys)
                                    {
                                        // The ZAsix name takes the clicked Z value. A later Z
                                        // entry with the same caption and key overwrites an
                                        // earlier one.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.ZAsix))] = kv.Value;
                                        if (!string.IsNullOrEmpty(orgData.SelectedZValue))
                                        {
                                            tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.ZAsix, true))] = orgData.SelectedZValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Y entries are mapped only when Y captions exist and the source has at least one
                // Y value.
                if (yCaptionField.Count > 0
                    && orgData.YSValues != null && orgData.YSValues.Count > 0)
                {
                    // Same inversion as for X/Z: each lower-cased Y caption maps to every Y field
                    // key that carries it.
                    var valueMappingToKeys = yCaptionField.GroupBy(kv => MakeKey(kv.Value))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> keys;
                    if (orgData.YSValues != null)
                    {
                        foreach (var kv in orgData.YSValues)
                        {
                            if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                            {
                                foreach (var k in keys)
                                {
                                    //for Multiple Y Axis
                                    if (createdChartSxS0 != null && string.Equals(k, createdChartSxS0.IID.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The Y entry belonging to the SXS item is stored under
                                        // the SXS field name with the XAsix source. An expression
                                        // naming that field on the X axis therefore resolves to
                                        // this Y value. Every other key goes under its own YAsix
                                        // name.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(createdChartSxS0.FieldName, EDrilldownSrc.XAsix))] = kv.Value;
                                    }
                                    else
                                    {
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.YAsix))] = kv.Value;
                                    }
                                }
                            }
                        }
                    }
                }
                // Pivot values are mapped only when both the pivot captions and the source pivot
                // values are present. The stored value is the pivot's PValue list, not a single
                // string.
                if (pivotCaptionField != null && pivotCaptionField.Count > 0
                    && orgData.PivotValues != null && orgData.PivotValues.Count > 0)
                {
                    // Unlike X/Z and Y, the pivot index is keyed by the caption dictionary's own
                    // lower-cased keys. These keys are compared with each source pivot's PivotIID
                    // text.
                    var valueMappingToKeys = pivotCaptionField.GroupBy(kv => MakeKey(kv.Key))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> keys;
                    foreach (var kv in orgData.PivotValues)
                    {
                        // PivotIID is turned into text and lower-cased so that it can match the
                        // lower-cased caption keys.
                        if (valueMappingToKeys.TryGetValue(MakeKey(kv.PivotIID.ToString()), out keys))
                        {
                            foreach (var k in keys)
                            {
                                tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.Pivot))] = kv.PValue;
                            }
                        }
                    }
                }
                // Every table name gets a fresh GUID token. The mapping table goes from name to
                // token, and tmpMapVal goes from token to value. tmpMapping keys are already
                // lower-cased, so the Add calls cannot collide.
                var tmpMapVal = new Dictionary<string, object>();
                var mapping = new Dictionary<string, string>();

                foreach (var entry in tmpMapping)
                {
                    // Guid.ToString produces lower-case hex with hyphens, so later lower-casing of
                    // a token by MakeKey still finds it in tmpMapVal.
                    var rstr = Guid.NewGuid().ToString();
                    mapping.Add(entry.Key.ToLower(), rstr);
                    tmpMapVal.Add(rstr, entry.Value);
                }
                // Name resolver for the expression evaluator. A known token returns its stored
                // value, but text equal to '@All' in any case is replaced by the context's All.
                // Unknown names resolve to null.
                var context = new ExpressionContext(
                        (c, name) =>
                        {
                            object v;
                            if (tmpMapVal.TryGetValue(MakeKey(name), out v))
                            {
                                return (v == null || String.Compare("@All", v.ToString(), StringComparison.OrdinalIgnoreCase) != 0) ? v : c.All;
                            }
                            return null;
                        } // get value by name 
                    );

                // Returns on the first hit. Example: DrilldownValue 'reg' matches a table name
                // containing 'reg' anywhere, in any case, and the value stored for that name is
                // returned.
                foreach (var p in expressions)
                {
                    if (!string.IsNullOrEmpty(p.DrilldownValue))
                    {
                       
                        foreach (var map in mapping)
                        {
                           
                            // The test is a case-insensitive substring check on the full table
                            // name, not an exact match, so a short DrilldownValue can match a
                            // longer, unrelated name.
                            if (p.DrilldownValue != null && map.Key.IndexOf(p.DrilldownValue, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                object value="";
                                if (tmpMapVal.TryGetValue(map.Value, out value))
                                {
                                    // A multi-valued entry (such as a pivot's PValue list) yields
                                    // only its first element, and anything else is converted to
                                    // text. An empty list throws and ends in the fallback return.
                                    if (value is List<string>)
                                    {
                                        return (value as List<string>)[0];
                                    }
                                    return value.ToString();
                                }
                            }
                        }
                    }
                }
                
            }
            catch
            {
               
            }
            // Reached when no drilldown pivot matched any name, or when an exception anywhere in
            // the try was swallowed.
            return "no video";
        }

        /// <summary>
        /// map the pivot values and the selected x and z levels of the drilldown chart
        /// </summary>
        public static void MapDrilldownPivotValues(LoadChartDataArgument chartArgs, List<PivotInfo> pv, string languageCode)
        {            
            // The three caption dictionaries are computed once and shared by all three steps
            // below, so every step sees the same mapping of field keys to captions.
            var xzCaptionField = OperationInXYZPivot.GetCaptionFieldXZ(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var yCaptionField = OperationInXYZPivot.GetCaptionFieldY(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var pivotCaptionField = OperationInXYZPivot.GetCaptionFieldPivot(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            // When the pivot or selected Y has changed, nothing is mapped and chartArgs keeps its
            // current pivot values and X/Z selections. Step 1 must run before step 2, because
            // GetRelationString reads the values that CalcDrillDownExpression stores on Expression
            // pivots.
            if (!chartArgs.PivotOrSelectedYChanged)
            {
                // 1. calculate drilldown expression
                CalcDrillDownExpression(chartArgs, xzCaptionField, yCaptionField, pivotCaptionField, languageCode);

                // 2. get pivots from datadrilldown filter field
                GetPivotsWhileDrillDown(chartArgs, xzCaptionField, yCaptionField, pv);

                // 3. Proc SXS chart
                var hxz = MapDrilldownChartXZLevel(chartArgs, xzCaptionField, pivotCaptionField, true);
                // An existing SelectedX object keeps its other settings and only takes the new
                // SelectedValue. A null one is replaced by the fresh parameter, whose
                // ChildrenLeave is -1.
                if (chartArgs.SelectedX == null) chartArgs.SelectedX = hxz; else chartArgs.SelectedX.SelectedValue = hxz.SelectedValue;

                // Same handling for the Z level. With no DowntoZ pivot the value comes back as
                // '@all'.
                hxz = MapDrilldownChartXZLevel(chartArgs, xzCaptionField, pivotCaptionField, false);
                if (chartArgs.SelectedZ == null) chartArgs.SelectedZ = hxz; else chartArgs.SelectedZ.SelectedValue = hxz.SelectedValue;
            }
        }

        /// <summary>
        /// merge the filters
        /// </summary>        
        public static void MapDrilldownChartFilter(LoadChartDataArgument chartArgs, string languageCode)
        {
            // The target item supplies the ChartIID for new filters, the fallback filter list and
            // the pivot filters that are appended.
            var item = chartArgs.Item;
            // Normal filters built from the drilldown filter definitions. This list may be empty
            // when none apply.
            var filters = GetChartFiltersWhileDrillDown(chartArgs, languageCode);
            // With no drilldown filters, the item's own filter list is used as is. Otherwise, the
            // item's Pivot-type filters are appended after the drilldown filters.
            if (filters.Count < 1)
            {//use preview datatable structure's filter
                filters = item.Filters;
            }
            else
            {
                filters.AddRange(item.Filters.Where(f => f.FilterType == EMFilterType.Pivot));
            }
            var normalFilters = new List<ChartFilter>();
            var mappedFilters = new List<ChartFilter>();
            // Splits the list into Normal filters and all other types, so that the non-Normal part
            // can be swapped wholesale below.
            foreach (var f in filters)
            {
                if (f.FilterType == EMFilterType.Normal)
                {
                    normalFilters.Add(f);
                }
                else
                {
                    mappedFilters.Add(f);
                }
            }
            
            // An existing chartArgs.Filter replaces the whole non-Normal part, including any
            // Normal filters it holds. Example: new Normal [a] with an earlier Filter [b,c] gives
            // [a,b,c]; with no earlier Filter and an item pivot filter p it gives [a,p].
            if(chartArgs.Filter!=null)//Two-layer drill-down with filter reservation
            {
                mappedFilters = chartArgs.Filter;
            }
            // A fresh list is built, so the result never shares list identity with item.Filters.
            var xyzFilters = normalFilters.ToList();
            xyzFilters.AddRange(mappedFilters);
            chartArgs.Filter = xyzFilters;

        }

        /// <summary> 
        /// get the selected value of the x or z level
        /// </summary>    
        private static HierarchyParameter MapDrilldownChartXZLevel(LoadChartDataArgument chartArgs, Dictionary<string, string> xyzCaptionField, Dictionary<string, string> pivotCaptionField, bool isX)
        {
            // Default result when no DowntoX/DowntoZ pivot yields a value: '@all', with
            // ChildrenLeave set to -1.
            var retVal = new HierarchyParameter
            {
                SelectedValue = "@all",
                ChildrenLeave = -1
            };
          
            if (chartArgs.DrillDown.DrilldownPivots != null)
            {
                // Only the first drilldown pivot aimed at the requested axis is used. Every branch
                // inside ends the loop, so later pivots with the same destination are ignored.
                foreach (var tp in chartArgs.DrillDown.DrilldownPivots)
                {
                   
                    if ((tp.Des == EDrilldownDes.DowntoZ && !isX) || (tp.Des == EDrilldownDes.DowntoX && isX))
                    {
                        // Y captions are fetched again here rather than passed in.
                        // GetRelationString needs them for YAsix sources.
                        var values = GetRelationString(chartArgs, tp, xyzCaptionField, OperationInXYZPivot.GetCaptionFieldY(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID));
                        if (values != null && values.Count > 0)
                        {
                            var first = values.FirstOrDefault();
                            var lst = first.Key;
                            // GetRelationString returns at most one entry, so this takes the first
                            // found value. An empty value list sets SelectedValue to null.
                            retVal.SelectedValue = lst.Count > 0 ? lst[0] : null;
                            break;
                        }
                        else
                        {
                            // Fallback when GetRelationString found nothing. The name inside the
                            // brackets is looked up directly in the parameters, and its text is
                            // split on commas, so 'a,b' selects 'a'.
                            if (chartArgs.parameters != null && tp.DrilldownValue != null)
                            {
                                object value;
                                // For example, '[City]' gives 'City'. The parameter lookup uses
                                // the dictionary's own key comparer.
                                string subString = GetDrilldownExpressionSubString(tp);
                                if (chartArgs.parameters.TryGetValue(subString, out value))
                                {
                                    string[] splitElements = Convert.ToString(value).Split(',');
                                    retVal.SelectedValue = splitElements.Length > 0 ? splitElements[0] : null;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// Get the first SXS of the original chart when it is a scatter plot chart
        /// </summary>
        private static ChartY GetOriginalChartScatterPlotSXS(LoadChartDataArgument chartArgs, string languageCode)
        {
            // Prefers the chart item already attached to the source data. Only when it is missing
            // is the chart loaded through ChartManager by the drilldown's ChartIID.
            var item = chartArgs.OriginalChartData.ChartItem;
            ChartY createdChartSxS0 = null;
            if (item == null)
            {
                try
                {
                    // Any exception while loading the chart or reading its first SXS entry is
                    // swallowed, which leaves the result null.
                    var chart = ChartManager.GetChartItem(chartArgs.DrillDown.ChartIID.ToString(), null, languageCode);
                    if (string.Equals("3E47D021-F7E6-42EC-96E3-C4626C7E176B", chart.ChartClassIID.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var spPlotChart = chart as ScatterPlotChart;
                        if (spPlotChart != null)
                        {
                            createdChartSxS0 = spPlotChart.SXS[0];
                        }
                    }
                }
                catch {}
            }
            else
            {
                // The attached item is compared with the same fixed class id. On a match its first
                // SXS entry is returned without a type check or a try.
                if (string.Equals("3E47D021-F7E6-42EC-96E3-C4626C7E176B", item.ChartClassIID.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    createdChartSxS0 = item.SXS[0];
                }
            }
            return createdChartSxS0;
        }


        /// <summary>
        /// replace the drilldown expression value
        /// </summary>
        private static void CalcDrillDownExpression(LoadChartDataArgument chartArgs, Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField, Dictionary<string, string> pivotCaptionField, string languageCode)
        {
            // Any exception ends the method silently. Pivots already analysed keep their rewritten
            // values, and the remaining ones stay as they were.
            try
            {
                // Same SXS switch as in MapDrilldownValues: it changes how X names are formed and
                // where the SXS Y value is stored.
                var createdChartSxS0 = GetOriginalChartScatterPlotSXS(chartArgs, languageCode);
                // Message mode means the source chart exposes no X/Z, Y or pivot captions at all.
                var isMessage = (xzCaptionField.Count + yCaptionField.Count <= 0) && (pivotCaptionField.Count <= 0);
                // Only Expression-sourced pivots with text are evaluated. Their DrilldownValue and
                // DrillDownPivotValue are rewritten in place, and GetPivotsWhileDrillDown and
                // MapDrilldownChartXZLevel later read them through GetRelationString.
                var expressions = chartArgs.DrillDown.DrilldownPivots.Where(it => it.Src == EDrilldownSrc.Expression && !string.IsNullOrEmpty(it.DrilldownValue)).ToList();
                if (expressions.Count == 0)
                {
                    return;
                }

                // The lookup table built from here on matches the one in MapDrilldownValues step
                // for step, so both produce the same names for the same source data.
                Func<string, string> MakeKey = key => key.ToLower();   // to compare from sql server to .net
                // Parameters are seeded first, so axis and pivot entries with the same lower-cased
                // name take precedence.
                var tmpMapping = new Dictionary<string, object>();
                if (chartArgs.parameters != null)
                {
                    foreach (var entry in chartArgs.parameters)
                    {
                        tmpMapping[MakeKey(entry.Key)] = entry.Value;
                    }
                }
                var orgData = chartArgs.OriginalChartData;
                // X and Z values are mapped through one shared caption index, and only when X or Z
                // captions exist.
                if (xzCaptionField.Count > 0)
                {
                    if ((orgData.XValues != null && orgData.XValues.Count > 0) || (orgData.ZValues != null && orgData.ZValues.Count > 0))
                    {
                        var valueMappingToKeys = xzCaptionField.GroupBy(kv => MakeKey(kv.Value))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                        List<string> keys;
                        if (orgData.XValues != null) //CopyXValues
                        {
                            foreach (var kv in orgData.XValues)
                            {
                                if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                                {
                                    foreach (var k in keys)
                                    {
                                        
                                        // The name takes the SXS source when the scatter-plot SXS
                                        // item exists and the XAsix source otherwise. The value is
                                        // the clicked X value.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, createdChartSxS0 != null ? EDrilldownSrc.SXS : EDrilldownSrc.XAsix ))] = kv.Value;
                                        //for xz drilldown
                                        if (!string.IsNullOrEmpty(orgData.SelectedXValue))
                                        {
                                            tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, createdChartSxS0 != null ? EDrilldownSrc.SXS : EDrilldownSrc.XAsix, true))] = orgData.SelectedXValue;
                                        }
                                    }
                                }
                            }
                        }
                        if (orgData.ZValues != null) //CopyZValues
                        {
                            foreach (var kv in orgData.ZValues)
                            {
                                if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                                {
                                    foreach (var k in keys)
                                    {
                                        // Z names always use the ZAsix source. The level variant
                                        // is added only when a selected Z value exists.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.ZAsix))] = kv.Value;
                                        if (!string.IsNullOrEmpty(orgData.SelectedZValue))
                                        {
                                            tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.ZAsix, true))] = orgData.SelectedZValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (yCaptionField.Count > 0
                    && orgData.YSValues != null && orgData.YSValues.Count > 0)
                {
                    var valueMappingToKeys = yCaptionField.GroupBy(kv => MakeKey(kv.Value))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> keys;
                    if (orgData.YSValues != null)
                    {
                        foreach (var kv in orgData.YSValues)
                        {
                            if (valueMappingToKeys.TryGetValue(MakeKey(kv.Key), out keys))
                            {
                                foreach (var k in keys)
                                {
                                    //for Multiple Y Axis
                                    if (createdChartSxS0 != null && string.Equals(k, createdChartSxS0.IID.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The SXS item's Y value is filed under the SXS field name
                                        // on the X axis, so X-axis expressions on that field
                                        // resolve to it.
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(createdChartSxS0.FieldName, EDrilldownSrc.XAsix))] = kv.Value;
                                    }
                                    else
                                    {
                                        tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.YAsix))] = kv.Value;
                                    }
                                }
                            }
                        }
                    }
                }
                if (pivotCaptionField != null && pivotCaptionField.Count > 0
                    && orgData.PivotValues != null && orgData.PivotValues.Count > 0)
                {
                    // Pivot entries are indexed by caption key and matched to PivotIID text. Each
                    // one stores the whole PValue list, so expressions on a pivot can evaluate to
                    // a list.
                    var valueMappingToKeys = pivotCaptionField.GroupBy(kv => MakeKey(kv.Key))
                                                            .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> keys;
                    foreach (var kv in orgData.PivotValues)
                    {
                        if (valueMappingToKeys.TryGetValue(MakeKey(kv.PivotIID.ToString()), out keys))
                        {
                            foreach (var k in keys)
                            {
                                tmpMapping[MakeKey(DrillDownPivot.MakeFullName(k, EDrilldownSrc.Pivot))] = kv.PValue;
                            }
                        }
                    }
                }
                //guid occur Special characters, such as -,then mapping value to '-'
                var tmpMapVal = new Dictionary<string, object>();
                var mapping = new Dictionary<string, string>();

                foreach (var entry in tmpMapping)
                {
                    // Each name gets its own GUID token, which AnalyzeDrilldownValue substitutes
                    // into the expression text before evaluation.
                    var rstr = Guid.NewGuid().ToString();
                    mapping.Add(entry.Key.ToLower(), rstr);
                    tmpMapVal.Add(rstr, entry.Value);
                }

                // The resolver looks up evaluator names in tmpMapVal after lower-casing. '@All' in
                // any case becomes the context's All, and unknown names give null.
                var context = new ExpressionContext(
                        (c, name) =>
                        {
                            object v;
                            if (tmpMapVal.TryGetValue(MakeKey(name), out v))
                            {
                                return (v == null || String.Compare("@All", v.ToString(), StringComparison.OrdinalIgnoreCase) != 0) ? v : c.All;
                            }
                            return null;
                        } // get value by name 
                    );

                // Expressions are analysed in list order. Each one is rewritten independently, and
                // an earlier result does not feed a later one.
                foreach (var p in expressions)
                {
                    if (!string.IsNullOrEmpty(p.DrilldownValue))
                    {
                        // In message mode the expression is first analysed normally. If that
                        // leaves the text unchanged, the bracketed name is pulled out and looked
                        // up directly in YSValues.
                        if (isMessage)
                        {
                            try
                            {
                                // The original text is kept so that it can be compared with the
                                // result, to detect whether analysis rewrote the expression.
                                string temporaryVariabledd = p.DrilldownValue;
                                AnalyzeDrilldownValue(mapping, p, context, chartArgs.parameters, isMessage);
                                if (string.Equals(temporaryVariabledd, p.DrilldownValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    string messageKDold = "";
                                    // Takes the text after the first '[' and drops its last
                                    // character, so '[Total]' becomes 'Total'.
                                    int starttmp = p.DrilldownValue.IndexOf("[", StringComparison.Ordinal);
                                    if (starttmp >= 0)
                                    {
                                        messageKDold = p.DrilldownValue.Substring(starttmp + 1);
                                    }
                                    starttmp = messageKDold.LastIndexOf("]", StringComparison.Ordinal);
                                    if (starttmp < messageKDold.Length)
                                    {
                                        messageKDold = messageKDold.Substring(0, messageKDold.Length - 1);

                                    }
                                    // The YSValues lookup uses that dictionary's own key comparer.
                                    // On a hit, the Y text replaces the expression outright.
                                    if (chartArgs.OriginalChartData.YSValues.ContainsKey(messageKDold))
                                    {
                                        p.DrilldownValue = chartArgs.OriginalChartData.YSValues[messageKDold];
                                    }

                                }
                            }
                            catch
                            {
                            }

                        }
                        else
                        {
                            // Outside message mode the analysis result is used as is, and
                            // exceptions go to the outer catch.
                            AnalyzeDrilldownValue(mapping, p, context, chartArgs.parameters, isMessage);
                        }

                    }

                }

              
            }
            catch
            {
            }
        }

        /// <summary>
        /// analyze the drilled down value
        /// </summary>
        private static void AnalyzeDrilldownValue(Dictionary<string, string> tmpMapping,
            DrillDownPivot p, ExpressionContext context, Dictionary<string, object> paramss, bool isMessage)
        {
            //find out parameter
            if (IsContains(p.DrilldownValue, paramss)) return;

            // An expression that mentions any parameter as '[name]' is left untouched by the
            // return above. Otherwise, every table name that appears in brackets is replaced by
            // its GUID token.
            foreach (var kv in tmpMapping)
                if (p.DrilldownValue != null && IsContains(p.DrilldownValue, kv.Key, true))
                {
                    // The whole expression is lower-cased and trimmed before each replacement.
                    // With a name 'abc' mapped to token t, ' [ABC] + 1' becomes '[t] + 1', and
                    // every later pass works on lower-case text.
                    p.DrilldownValue = p.DrilldownValue.ToLower().Trim().Replace(kv.Key.ToLower(), kv.Value);
                }

            // Stays null when evaluation fails and the fallback below does not apply. In that case
            // the pivot's values are left as they were.
            object val = null;
            try
            {
                // Bracketed tokens are resolved through the context's lookup, which returns the
                // stored values or the context's All.
                val = context.Eval(p.DrilldownValue);
            }
            catch
            {
                // On an evaluation error outside message mode, the raw text is kept as a literal
                // unless the whole text is wrapped in one outer pair of brackets. For example,
                // 'abc' is kept, while '[a]-[b]' gives no value.
                if (!isMessage && p.DrilldownValue != null)
                {
                    //For example:"[efgdfge-ga-fgadfg]-[da-eg_ad-ef-aeg]" is not a expression.
                    var begin = p.DrilldownValue.IndexOf("[", StringComparison.Ordinal);
                    var end = p.DrilldownValue.LastIndexOf("]", StringComparison.Ordinal);
                    if (!(begin == 0 && end == p.DrilldownValue.Length - 1))
                    {
                        val = p.DrilldownValue;
                    }
                }
            }

            if (val != null)
            {
                if (val is List<string>)         // to support multi-selection
                {
                    // A list result replaces DrillDownPivotValue outright, so multi-selected
                    // values pass through unchanged.
                    p.DrillDownPivotValue = val as List<string>;
                }

                else
                {
                    // A scalar result is appended, so values from earlier runs on the same
                    // DrillDownPivot are kept ahead of it.
                    if (p.DrillDownPivotValue == null)
                    {
                        p.DrillDownPivotValue = new List<string>();
                    }
                    p.DrillDownPivotValue.Add(Convert.ToString(val));
                }
                if (p.DrillDownPivotValue.Count > 0)
                {

                    // DrilldownValue becomes the first stored value, so later reads see a plain
                    // value instead of the expression. With accumulated scalars this is the oldest
                    // value, not the newest.
                    p.DrilldownValue = p.DrillDownPivotValue[0];
                }
            }
        }

        /// <summary>
        /// whether source contains the dest
        /// </summary>        
        private static bool IsContains(string source, string dest, bool isKuoHao)
        {
            // Null or empty text on either side means no match.
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest)) { return false; }

            // Both sides are trimmed and lower-cased, and with isKuoHao the needle is wrapped in
            // brackets. For example, source 'A+[Qty]' matches dest ' qty ', but 'A+Qty' does not.
            var item = isKuoHao ? $"[{dest.Trim().ToLower()}]" : dest.Trim().ToLower();

            return source.Trim().ToLower().Contains(item);

        }

        /// <summary>
        /// whether source contains the dest
        /// </summary>        
        private static bool IsContains(string source, Dictionary<string, object> dc)
        {
            // True as soon as any dictionary key appears in brackets in source. A null source, a
            // null dictionary and an empty dictionary all give false.
            var flag = false;
            if (string.IsNullOrEmpty(source) || dc == null)
            {
                return false;
            }
            foreach (var kv in dc)
            {
                flag = IsContains(source, kv.Key, true);
                if (flag)
                {
                    break;
                }
            }
            return flag;

        }
        /// <summary>
        /// get drilldown expression sub string
        /// </summary>        
        private static string GetDrilldownExpressionSubString(DrillDownPivot p)
        {
            // Returns the name between brackets, so '[Region]' gives 'Region'. Null gives "", and
            // text without '[' and ']' is returned unchanged.
            var subString = p.DrilldownValue ?? "";
            if (p.DrilldownValue == null)
            {
                return subString;
            }
            // Everything after the first '[' is kept, and the closing bracket is removed below.
            var start = p.DrilldownValue.IndexOf("[", StringComparison.Ordinal);
            if (start >= 0)
            {
                subString = p.DrilldownValue.Substring(start + 1);
            }
            start = subString.LastIndexOf("]", StringComparison.Ordinal);
            if (start >= 0 && start < subString.Length)
            {
                subString = subString.Substring(0, subString.Length - 1);
            }

            return subString;
        }

        /// <summary>
        /// Get the pivot values from drilldown
        /// if the pivot defination matches drill down's filter string
        /// Steps:
        /// 1) get the compare string
        ///     for x and y pivot,get the x ,y value from copyxvalues and copyyvalues.e.g. x1-x equals [x1-x],[x1-y]
        ///     for expression type,replace the parameters value to the compare string
        /// 2) if matches with the compare string,use the pivot value defined in the filter
        /// </summary>        
        private static void GetPivotsWhileDrillDown(LoadChartDataArgument chartArgs, Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField, List<PivotInfo> pvList)
        {
            var item = chartArgs.Item;
            // True only when an item exists and ChartClassDefines.IsFifrsChart accepts its class.
            // Such charts keep every drilldown value and keep their MutiSelect flag when written
            // back.
            var chartClassIID = (item != null) && ChartClassDefines.IsFifrsChart(item.ChartClassIID);
            if (chartArgs.DrillDown != null && item.Pivots != null)
            {
                // Every pivot of the target item is resolved independently, and each result is
                // written back to the matching entry in chartArgs.PivotValues.
                foreach (var pivotstructure in item.Pivots)
                {
                    var value = new List<string>();
                    bool blnExistDrilldown = false;

                    if (chartArgs.DrillDown.DrilldownPivots != null)
                    {
                        #region get drilldown valulist
                        // Only the first drilldown pivot aimed at this pivot's IID is used. Every
                        // branch inside ends the loop.
                        foreach (var tp in chartArgs.DrillDown.DrilldownPivots)
                        {
                            if (tp.Des == EDrilldownDes.Pivot && tp.PivotIID == pivotstructure.IID)
                            {
                                // Returns at most one entry, whose key is the list of found
                                // values.
                                var values = GetRelationString(chartArgs, tp, xzCaptionField, yCaptionField);
                                if (values != null && values.Count > 0)
                                {
                                    blnExistDrilldown = true;
                                    var first = values.FirstOrDefault();
                                    var lst = first.Key;
                                    value = lst;
                                    // Example: values [a,b,c] on a single-select pivot of a
                                    // non-Fifrs chart are cut to [a]. The list can be the one held
                                    // by the source chart's PivotValues or by
                                    // tp.DrillDownPivotValue, so trimming it also changes that
                                    // list.
                                    if (chartClassIID || pivotstructure.MultiSelect || lst.Count <= 1)
                                        break;
                                    lst.RemoveRange(1, lst.Count - 1);
                                    break;
                                }
                                else
                                {
                                    // Fallback when no relation value exists. The bracketed name
                                    // is looked up in the parameters, and its comma-separated
                                    // parts become the values, again cut to one for single-select
                                    // pivots of non-Fifrs charts.
                                    if (chartArgs.parameters != null && tp.DrilldownValue != null)
                                    {
                                        object val;
                                        string subString = GetDrilldownExpressionSubString(tp);
                                        if (chartArgs.parameters.TryGetValue(subString, out val))
                                        {
                                            blnExistDrilldown = true;
                                            // Split always yields at least one part, so a
                                            // parameter found here always marks the drilldown as
                                            // present, even if its text is empty.
                                            string[] ss = Convert.ToString(val).Split(',');
                                            value.AddRange(ss.ToList());

                                            if (chartClassIID || pivotstructure.MultiSelect || value.Count <= 1)
                                                break;
                                            value.RemoveRange(1, value.Count - 1);
                                            break;

                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                    // Without a drilldown value, the pivot keeps the value already in
                    // chartArgs.PivotValues for the same IID. If nothing supplies one, the list
                    // stays empty.
                    if (!blnExistDrilldown && (chartArgs.PivotValues != null))   //drilldown pivot and then return back to un-drilldown
                    {
                        //For multiple selection structure chart, there will be existed more than 1 pivot value.
                        var pstructure = pivotstructure;
                        // The IID match is case-insensitive, and only the first matching entry's
                        // PValue is taken.
                        var tmpPivot = chartArgs.PivotValues.Where(p => string.Compare(p.PivotIID.ToString().ToLower(), pstructure.IID.ToString().ToLower(), StringComparison.OrdinalIgnoreCase) == 0).ToList();
                        if (tmpPivot.Count > 0)
                        {
                            value = tmpPivot[0].PValue;
                        }
                    }
                    // The pivot definition from pvList decides whether names must be turned into
                    // IDs.
                    var tmppv = pvList.FirstOrDefault(p => p.Pivot.IID.Equals(pivotstructure.IID));
                    if (tmppv != null)
                    {
                        // Values are converted only when the pivot definition takes values from a
                        // data source, does not show IDs and already has a PValue list. Each name
                        // is then replaced in place by its ID from the data source.
                        if (tmppv.Pivot.UseDataSource == 1
                            && !tmppv.Pivot.ShowIDValue
                            && tmppv.PivotValue != null
                            && tmppv.PivotValue.PValue != null)
                        {
                            //id from data source
                            for (var i = 0; i < value.Count; i++)
                            {
                                value[i] = CustomizableChartItem.GetIDValueByNameFromDataSource(value[i], tmppv);
                            }
                        }
                    }

                    // Invalid values are replaced by the pivot's default in place before the list
                    // is copied.
                    AnalyzePivotValue(value, pivotstructure);
                    // ProcessMultiValues adds the default only for a null list, so an empty list
                    // is written back empty.
                    var vheld = ProcessMultiValues(pivotstructure, value); //get valu in list,because pivotvalue's type is list

                    // The copy goes to the first PivotValues entry whose IID matches. The Fifrs
                    // flag decides whether MutiSelect is recomputed.
                    UpdateDrilldownChartPivotValue(chartArgs, pivotstructure.IID, vheld, chartClassIID);
                }
            }

        }


        /// <summary>
        /// convert string to specified type
        /// </summary>
        private static string ConvertToSpecialStringByFieldType(DBDataType fieldTyp, string val)
        {
            // Only empty text for Currency, DateTime or Int becomes '@null'. For example, (Int,
            // "") gives '@null', (String, "") gives "", and any non-empty text passes unchanged.
            var retStr = val;
            if (string.IsNullOrEmpty(val))
            {
                switch (fieldTyp)
                {
                    case DBDataType.Currency:
                    case DBDataType.DateTime:
                    case DBDataType.Int:
                        retStr = "@null";
                        break;
                }
            }
            return retStr;
        }

        /// <summary>
        /// analyze if the value is valid
        /// </summary>        
        private static void AnalyzePivotValue(List<string> pivotvalues, ChartPivotStructure pivotstructure)
        {
            // The pivot's stored DataType number is cast to DBDataType, and that type drives both
            // the empty-value rule and validation.
            var pivotFieldDataTyp = (DBDataType)pivotstructure.DataType;
            for (var i = 0; i < pivotvalues.Count; i++)
            {
                var v = pivotvalues[i];
                // System-parameter formulas and '@first'/'@last' in any case are left exactly as
                // they are.
                if (!SystemParamDateProcess.IsSysparamFormula(v) && !string.Equals(v, "@first", StringComparison.OrdinalIgnoreCase) && !string.Equals(v, "@last", StringComparison.OrdinalIgnoreCase))
                {
                    v = ConvertToSpecialStringByFieldType(pivotFieldDataTyp, v); //convert value to specified type
                    if (string.Equals(v, "@null", StringComparison.OrdinalIgnoreCase)) //when value is @null, then set value is @null
                    {
                        pivotvalues[i] = v;
                    }
                    else
                    {
                        bool isValid;
                        if (string.Equals(v, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            // '@all' is valid unless the pivot's mode is NoAll or NotShowALL is 1.
                            isValid = (pivotstructure.ValueMode == ChartPivotValueMode.NoAll || pivotstructure.NotShowALL == 1) ?
                                 false : true;
                        }
                        else
                        {
                            //analyze if the value is valid
                            isValid =
                                AnalyzeIfPivotValueIsValid(pivotFieldDataTyp, v);
                        }

                        if (!isValid)
                        {
                            // Example: an Int pivot given 'abc' receives its DefaultValue, while
                            // '5.00' passes unchanged, because the zero fraction is accepted.
                            pivotvalues[i] = (pivotstructure).DefaultValue;//use the default value for invalid drilldown
                        }
                    }
                }
            }

        }

        /// <summary>
        /// analyze if the value is valid of pivot by specified data type
        /// </summary>        
        private static bool AnalyzeIfPivotValueIsValid(DBDataType pivotTyp, string val)
        {
            // Types outside the switch are always valid, and so are String values.
            var retVal = true;
            var value = val;
            switch (pivotTyp)
            {
                case DBDataType.Bool:
                    // Bool accepts only 'true', 'false', '1' or '0', in any case.
                    if (!(string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)))
                    {
                        retVal = false;
                    }
                    break;
                case DBDataType.DateTime:
                    DateTime dtm;
                    // Parsed with the current culture, so which date texts pass depends on the
                    // process's culture settings.
                    if (!DateTime.TryParse(value, out dtm))
                    {
                        retVal = false;
                    }
                    break;
                case DBDataType.Currency:
                    double dble;
                    // Double.TryParse also uses the current culture, so the decimal separator it
                    // expects follows that culture.
                    if (!Double.TryParse(value, out dble))
                    {
                        retVal = false;
                    }
                    break;
                case DBDataType.Guid:
                    Guid gd;
                    if (!Guid.TryParse(value, out gd))
                    {
                        retVal = false;
                    }
                    break;
                case DBDataType.Int:
                    // Int accepts a decimal point only when every digit after it is zero. For
                    // example, '12.000' is checked as '12' and passes, '12.5' fails, and '.0' is
                    // checked as "" and fails.
                    var indx = value.IndexOf(".", StringComparison.Ordinal);
                    var isNumbver = true;
                    if (indx >= 0)
                    {
                        for (var i = indx + 1; i < value.Length; i++)
                        {
                            if (value[i] != '0')
                            {
                                isNumbver = false;
                                break;
                            }
                        }
                    }
                    if (isNumbver)
                    {
                        if (indx >= 0)
                        {
                            value = value.Substring(0, indx);
                        }
                        int n;
                        if (!Int32.TryParse(value, out n))
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                    break;
                case DBDataType.String:
                    break;

            }

            return retVal;
        }

        /// <summary>
        /// get the relation string
        /// </summary>
        private static Dictionary<List<string>, object> GetRelationString(LoadChartDataArgument chartArgs, DrillDownPivot tp, Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField)
        {
            // Returns a dictionary with at most one entry. Its key is the list of found values,
            // and its value is the source PivotValue object for Pivot sources or null otherwise.
            // An empty dictionary means nothing was found.
            string caption;
            var value = new Dictionary<List<string>, object>();
            object bzobj = null;
            string retValue;
            var found = true;
            var vals = new List<string>();
            // For a Pivot source, DrilldownValue holds a pivot IID that is compared
            // case-insensitively. The source pivot's own PValue list is returned, not a copy.
            if (tp.Src == EDrilldownSrc.Pivot)
            {
                found = false;
                if (chartArgs.OriginalChartData.PivotValues != null)
                {
                    caption = tp.DrilldownValue;
                    foreach (var pv in chartArgs.OriginalChartData.PivotValues)
                    {
                        if (pv.PivotIID.ToString().ToLower() == caption.ToLower())
                        {
                            vals = pv.PValue;
                            bzobj = pv;
                            found = true;
                            break;
                        }
                    }
                }
            }
            else if (tp.Src == EDrilldownSrc.XAsix || tp.Src == EDrilldownSrc.SXS)
            {
                found = false;
                // The X/SXS search requires XValues to exist even when the value is then found in
                // YSValues.
                if (chartArgs.OriginalChartData.XValues != null)
                {
                    // A DrilldownValue that is a caption-field key is translated to its caption,
                    // and otherwise it is used as the caption directly.
                    if (!xzCaptionField.TryGetValue(tp.DrilldownValue, out caption))
                    {
                        caption = tp.DrilldownValue;
                    }
                    if (!string.IsNullOrEmpty(caption))
                    {
                        if (TryGetValue(chartArgs.OriginalChartData.XValues, caption, out retValue))
                        {
                            found = true;
                            vals.Add(retValue);
                        }
                        else if (TryGetValue(chartArgs.OriginalChartData.YSValues, caption, out retValue)) //Scatter-plot chart use
                        {
                            // The second search covers sources whose X-axis name actually refers
                            // to a Y value, as produced for the SXS item.
                            found = true;
                            vals.Add(retValue);
                        }
                    }
                }
            }
            else if (tp.Src == EDrilldownSrc.YAsix)
            {
                found = false;
                if (chartArgs.OriginalChartData.YSValues != null)
                {
                    // Y captions are resolved the same way, and the search runs only over
                    // YSValues.
                    if (!yCaptionField.TryGetValue(tp.DrilldownValue, out caption))
                    {
                        caption = tp.DrilldownValue;
                    }
                    if (TryGetValue(chartArgs.OriginalChartData.YSValues, caption, out retValue))
                    {
                        vals.Add(retValue);
                        found = true;
                    }

                }
            }
            else if (tp.Src == EDrilldownSrc.ZAsix)
            {
                found = false;
                if (chartArgs.OriginalChartData.ZValues != null)
                {
                    // Z sources use the shared X/Z caption dictionary and search ZValues.
                    if (!xzCaptionField.TryGetValue(tp.DrilldownValue, out caption))
                    {
                        caption = tp.DrilldownValue;
                    }
                    if (TryGetValue(chartArgs.OriginalChartData.ZValues, caption, out retValue))
                    {
                        vals.Add(retValue);
                        found = true;
                    }
                }
            }
            else if (tp.Src == EDrilldownSrc.XLevel)
            {
                // Level sources always count as found, even when the selected value is null, which
                // gives a one-element list.
                vals.Add(chartArgs.OriginalChartData.SelectedXValue);
            }
            else if (tp.Src == EDrilldownSrc.ZLevel)
            {
                vals.Add(chartArgs.OriginalChartData.SelectedZValue);
            }
            else if (tp.DrillDownPivotValue != null) //drilldown tool use
            {
                // Any other source, such as Expression, uses the values stored earlier by
                // AnalyzeDrilldownValue.
                vals.AddRange(tp.DrillDownPivotValue);
            }
            else
            {
                // Nothing stored and no known source: the result is an empty dictionary.
                found = false;
            }
            if (found)
            {
                value.Add(vals, bzobj);
            }

            return value;
        }

        /// <summary>
        /// get value from dictionary by key
        /// </summary>
        private static bool TryGetValue(Dictionary<string, string> captionFieldDic, string key, out string value)
        {
            // Linear, case-insensitive key search. On a miss, value is "" and the result is false.
            // If keys differ only by case, the first one enumerated wins.
            var retValue = false;
            value = "";
            foreach (var kv in captionFieldDic)
            {
                if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = kv.Value;
                    retValue = true;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// process multi values for pivot
        /// </summary>        
        private static List<string> ProcessMultiValues(ChartPivotStructure item, IEnumerable<string> value)
        {
            // Always returns a new list: the pivot default alone for null input, otherwise a copy.
            // The caller's list is therefore never shared with PivotValues.
            var vheld = new List<string>();
            if (value == null)
            {
                vheld.Add(item.DefaultValue);
            }
            else
            {
                vheld.AddRange(value);
            }
            return vheld;
        }

        /// <summary>        
        /// update the pivot value of the drilldown chart
        /// </summary>
        /// <param name="pivotcaption"></param>
        /// <param name="pivotValues"></param>        
        private static void UpdateDrilldownChartPivotValue(LoadChartDataArgument chartArgs, string pivotcaption, List<string> pivotValues, bool isFifrsChart)
        {
            // Without pivot values on the argument there is nowhere to write, so the computed
            // values are dropped.
            if (chartArgs.PivotValues == null)
            {
                return;
            }
            // The IID text is compared with pivotcaption in any case. Only the first match is
            // updated, and with no match nothing changes.
            var ls = chartArgs.PivotValues.Where(r => string.Equals(r.PivotIID.ToString(), pivotcaption, StringComparison.OrdinalIgnoreCase)).ToList();

            if (ls.Count > 0)
            {
                ls[0].PValue = pivotValues;
                // Outside Fifrs charts, MutiSelect follows the count: two values set it true and
                // one sets it false. Fifrs charts keep their existing flag.
                if (!isFifrsChart)
                {
                    ls[0].MutiSelect = ls[0].PValue.Count > 1;
                }
            }

        }

        /// <summary>
        /// it is the message type if has no xyz or pivot
        /// </summary>
        private static bool IsTheObjectMessageType(LoadChartDataArgument chartArgs)
        {
            // Message type means all three caption dictionaries are empty. The isMessage flag
            // elsewhere computes the same test inline.
            var xzCaptionField = OperationInXYZPivot.GetCaptionFieldXZ(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var yCaptionField = OperationInXYZPivot.GetCaptionFieldY(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);
            var pivotCaptionField = OperationInXYZPivot.GetCaptionFieldPivot(chartArgs.OriginalChartData, chartArgs.DrillDown.ChartIID);

            if ((xzCaptionField.Count <= 0) && (yCaptionField.Count <= 0) && (pivotCaptionField.Count <= 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the filter for scatter plot drilldown
        /// Steps:
        /// 1) get the drilldown filter fields from dll
        /// 2) get the compare string
        ///     for x and y field,get the x ,y value from copyxvalues and copyyvalues.e.g. x1-x equals [x1-x],[x1-y]
        ///     for expression type,replace the parameters value to the compare string
        /// 3) if matches with the compare string,add the filter to ds 
        /// </summary>        
        private static List<ChartFilter> GetChartFiltersWhileDrillDown(LoadChartDataArgument chartArgs, string languageCode)
        {
            // The target item supplies the ChartIID on every filter built below.
            var item = chartArgs.Item;
            // In message mode, bracketed expressions are resolved by direct YSValues lookup
            // instead of suffix placeholders.
            var isMessage = IsTheObjectMessageType(chartArgs);
            // Decides whether '-x]' placeholders are matched against YSValues or XValues keys.
            var createdChartSxS0 = GetOriginalChartScatterPlotSXS(chartArgs, languageCode);

            var chartFilters = new List<ChartFilter>();
            if (chartArgs.DrillDown != null && chartArgs.DrillDown.DrillDownFilters != null)
            {
                // One candidate Normal filter is built per definition. After its value is
                // resolved, zero, one or two filters are added for it.
                foreach (var pc in chartArgs.DrillDown.DrillDownFilters)
                {
                    
                    // Normalising a null Expresion to "" writes back onto the drilldown definition
                    // object itself.
                    if (string.IsNullOrEmpty(pc.Expresion)) { pc.Expresion = ""; }
                    var cf = new ChartFilter
                                  {
                                      ChartIID = item.IID,
                                      ColumnName = pc.ColumnName,
                                      IID = pc.IID,
                                      OperationString = pc.OperationString,
                                      OrderIndex = pc.OrderIndex,
                                      FilterType = EMFilterType.Normal
                                  };

                    // Text with both brackets is a placeholder expression resolved against the
                    // source chart's data.
                    if (pc.Expresion.Contains("[") && pc.Expresion.Contains("]")) //drilldown message type
                    {
                        // The bracketed name is looked up in YSValues. On a hit, the Y text
                        // becomes the whole filter value, and otherwise the raw expression is
                        // kept.
                        if (isMessage)
                        {
                            cf.FilterValue = pc.Expresion;
                            var start1 = "";
                            var start = pc.Expresion.IndexOf("[", StringComparison.Ordinal);
                            if (start >= 0)
                            {
                                start1 = pc.Expresion.Substring(start + 1);
                            }
                            start = start1.LastIndexOf("]", StringComparison.Ordinal);
                            if (start >= 0 && start < start1.Length)
                            {
                                start1 = start1.Substring(0, start1.Length - 1);
                            }
                            if (chartArgs.OriginalChartData.YSValues != null && chartArgs.OriginalChartData.YSValues.ContainsKey(start1))
                            {
                                cf.FilterValue = chartArgs.OriginalChartData.YSValues[start1];
                            }
                        }
                        else
                        {
                            // Lower-cased once, so placeholders match the lower-cased keys
                            // formatted below. Substituted values keep their own case.
                            var deFilterVal = pc.Expresion.ToLower();
                            // For the source chart class checked here, a placeholder without a
                            // '-pivot]' or '-y]' suffix has its final character replaced by '-y]'.
                            // For example, '[sales]' becomes '[sales-y]'.
                            if (chartArgs.OriginalChartData.ChartItem != null && chartArgs.OriginalChartData.ChartItem.ChartClassIID.ToString().ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD")
                            {
                                //two-dimensional table chart evaluating more than one y, using copyyvalues to get Y axis text
                                if (!deFilterVal.Contains("-pivot]") && !deFilterVal.Contains("-y]"))
                                {
                                    deFilterVal = deFilterVal.Substring(0, deFilterVal.Length - 1) + "-y]";
                                }
                            }
                            // Each block below replaces within deFilterVal and assigns the result
                            // to cf.FilterValue, so a later block that matches supersedes an
                            // earlier one.
                            cf.FilterValue = deFilterVal;
                            if (deFilterVal.Contains("-y]"))
                            {
                                if (chartArgs.OriginalChartData.YSValues != null)
                                {

                                    // Example: YSValues {'Sales':'120'} with 'x >= [sales-y]'
                                    // gives 'x >= 120'. Only the first matching key is replaced.
                                    foreach (var key in chartArgs.OriginalChartData.YSValues.Keys)
                                    {
                                        var tmpKey = string.Format("[{0}-y]", key.ToLower());
                                        if (deFilterVal.Contains(tmpKey))
                                        {
                                            cf.FilterValue = deFilterVal.Replace(tmpKey, chartArgs.OriginalChartData.YSValues[key]);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (deFilterVal.Contains("-pivot]"))
                            {
                                if (chartArgs.OriginalChartData.CopyPivotValues != null)
                                {
                                    foreach (var pivotValue in chartArgs.OriginalChartData.CopyPivotValues)
                                    {
                                        // Pivot placeholders use the pivot IID from
                                        // CopyPivotValues, not PivotValues. They are replaced by
                                        // the values joined with commas, so [a,b] gives 'a,b'.
                                        var tmpKey = string.Format("[{0}-pivot]", pivotValue.PivotIID.ToString().ToLower());
                                        if (deFilterVal.Contains(tmpKey))
                                        {
                                            var tmpVal = string.Join(",", pivotValue.PValue);
                                            cf.FilterValue = deFilterVal.Replace(tmpKey, tmpVal);
                                            break;
                                        }
                                    }
                                }
                            }
                            //for support expression ,such as "[x1-x] and [sys_pa_ci_id82]", must be two conributions
                            if (deFilterVal.Contains("-x]"))
                            {
                                // With the scatter-plot SXS item, '[key-x]' is matched against
                                // YSValues keys. Otherwise it is matched against XValues keys.
                                if (createdChartSxS0 != null)
                                {
                                    foreach (var key in chartArgs.OriginalChartData.YSValues.Keys)
                                    {
                                        var tmpkey = string.Format("[{0}-x]", key.ToLower());
                                        if (deFilterVal.Contains(tmpkey))
                                        {
                                            cf.FilterValue = deFilterVal.Replace(tmpkey, chartArgs.OriginalChartData.YSValues[key]);
                                            break;
                                        }
                                    }
                                }
                                else if (chartArgs.OriginalChartData.XValues != null)
                                {
                                    foreach (var key in chartArgs.OriginalChartData.XValues.Keys)
                                    {
                                        var tmpkey = string.Format("[{0}-x]", key.ToLower());
                                        if (deFilterVal.Contains(tmpkey))
                                        {
                                            cf.FilterValue = deFilterVal.Replace(tmpkey, chartArgs.OriginalChartData.XValues[key]);
                                            break;
                                        }
                                    }
                                }

                            }
                            if (deFilterVal.Contains("-xlevel]"))
                            {
                                // A '-xlevel]' placeholder makes the whole filter value the
                                // selected X level, not just the placeholder's part.
                                cf.FilterValue = chartArgs.OriginalChartData.SelectedXValue;
                            }

                            if (deFilterVal.Contains("-nameseries]"))
                            {
                                if (chartArgs.OriginalChartData.XValues != null)
                                {
                                    foreach (var key in chartArgs.OriginalChartData.XValues.Keys)
                                    {
                                        // Name-series placeholders are matched against XValues
                                        // keys, like plain X placeholders without the SXS switch.
                                        var tmpkey = string.Format("[{0}-nameseries]", key.ToLower());
                                        if (deFilterVal.Contains(tmpkey))
                                        {
                                            cf.FilterValue = deFilterVal.Replace(tmpkey, chartArgs.OriginalChartData.XValues[key]);
                                            break;
                                        }
                                    }
                                }

                            }
                            if (deFilterVal.Contains("-nameserieslevel]"))
                            {
                                // Unlike the X and Z levels, a null SelectedXValue leaves the
                                // earlier value in place.
                                if (chartArgs.OriginalChartData.SelectedXValue != null)
                                    cf.FilterValue = chartArgs.OriginalChartData.SelectedXValue;
                            }


                            //for Z Axis
                            if (deFilterVal.Contains("-z]"))
                            {
                                // Z placeholders are replaced from ZValues, with the first
                                // matching key only.
                                if (chartArgs.OriginalChartData.ZValues != null)
                                {
                                    foreach (var key in chartArgs.OriginalChartData.ZValues.Keys)
                                    {
                                        var tmpkey = string.Format("[{0}-z]", key.ToLower());
                                        if (deFilterVal.Contains(tmpkey))
                                        {
                                            cf.FilterValue = deFilterVal.Replace(tmpkey, chartArgs.OriginalChartData.ZValues[key]);
                                            break;
                                        }
                                    }
                                }

                            }
                            if (deFilterVal.Contains("-zlevel]"))
                            {
                                // A '-zlevel]' placeholder makes the whole filter value the
                                // selected Z level, which may be null.
                                cf.FilterValue = chartArgs.OriginalChartData.SelectedZValue;
                            }

                        }
                    }
                    else if (SystemParamDateProcess.IsSysparamFormula(pc.Expresion)) //drilldown sysparam information
                    {
                        // A system-parameter formula is kept as written, to be resolved later.
                        cf.FilterValue = pc.Expresion;
                    }
                    else if (string.IsNullOrEmpty(pc.Expresion))
                    {
                        // A definition without an expression uses its stored FilterValue.
                        cf.FilterValue = pc.FilterValue;
                    }
                    else
                    {
                        cf.FilterValue = pc.Expresion;
                    }


                    // A null value from the level lookups becomes "" so that the string tests
                    // below can run.
                    if (cf.FilterValue == null)
                    {
                        cf.FilterValue = "";
                    }

                    // '@all' in any case adds no filter at all, except with '<>'.
                    if (string.Equals(cf.FilterValue, "@all", StringComparison.OrdinalIgnoreCase))
                    {
                        // With '<>', '@all' expands into two Normal filters on the same column,
                        // 'is null' and 'is not null', with no value.
                        if (string.Equals(cf.OperationString, "<>", StringComparison.OrdinalIgnoreCase)) //@all <> '' = > is null ||is not null
                        {
                            var tf = new ChartFilter
                            {
                                ColumnName = cf.ColumnName,
                                ChartIID = item.IID,
                                FilterType = EMFilterType.Normal,
                                OperationString = "is null"
                            };
                            chartFilters.Add(tf);

                            tf = new ChartFilter
                                    {
                                        ColumnName = cf.ColumnName,
                                        ChartIID = item.IID,
                                        FilterType = EMFilterType.Normal,
                                        OperationString = "is not null"
                                    };
                            chartFilters.Add(tf);
                        }

                    }
                    else if (string.Equals(cf.FilterValue.Trim(), "@null", StringComparison.OrdinalIgnoreCase))
                    {
                        // '@null' (trimmed, any case) turns '=' or 'in' into a single 'is null'
                        // filter, and '<>' into 'is not null'. Any other operator drops the
                        // filter.
                        if (string.Equals(cf.OperationString, "=", StringComparison.OrdinalIgnoreCase) ||
                           string.Equals(cf.OperationString, "in", StringComparison.OrdinalIgnoreCase))
                        {
                            var tf = new ChartFilter
                            {
                                ColumnName = cf.ColumnName,
                                ChartIID = item.IID,
                                FilterType = EMFilterType.Normal,
                                OperationString = "is null"
                            };
                            chartFilters.Add(tf);
                        }
                        else if (string.Equals(cf.OperationString, "<>", StringComparison.OrdinalIgnoreCase))
                        {
                            var tf = new ChartFilter
                            {
                                ColumnName = cf.ColumnName,
                                ChartIID = item.IID,
                                FilterType = EMFilterType.Normal,
                                OperationString = "is not null"
                            };
                            chartFilters.Add(tf);

                        }

                    }
                    else
                    {
                        // A value that only contains '@null' among other text is kept only for
                        // 'in'. For example, 'a,@null' with '=' is dropped.
                        if (cf.FilterValue.ToLower().Contains("@null"))
                        {
                            if (string.Equals(cf.OperationString, "in", StringComparison.OrdinalIgnoreCase))
                            {
                                chartFilters.Add(cf);
                            }
                        }
                        else
                        {
                            // Any other resolved value keeps the candidate filter with its
                            // original operator.
                            chartFilters.Add(cf);
                        }

                    }
                }
            }

            return chartFilters;
        }

        /// <summary>
        /// analyze filter value
        /// </summary>        
        private static void AnalyzeFilterValue(IEnumerable<ChartFilter> filters, DataTableStructure dtItem)
        {
            // A filter whose value fails validation for its column's type gets a replacement from
            // GetDefaultValByFieldType. System-parameter formulas are skipped. Validation itself
            // may rewrite the operator or value.
            foreach (var cf in filters)
            {
                if (!SystemParamDateProcess.IsSysparamFormula(cf.FilterValue))
                {
                    var isvalid = AnalyzeIfFilterValueIsValid(cf, dtItem);
                    if (!isvalid)
                    {
                        var fType = GetFieldDataType(cf.ColumnName, dtItem);
                        cf.FilterValue = GetDefaultValByFieldType(fType);
                    }
                }
            }
        }

        /// <summary>
        /// get the data tye of specified field
        /// </summary>        
        private static DBDataType GetFieldDataType(string fieldname, DataTableStructure dtItem)
        {
            // A blank field name, a missing structure or an unmatched field is treated as String.
            // The first case-insensitive name match wins.
            var retType = DBDataType.String;
            if (string.IsNullOrEmpty(fieldname) || string.IsNullOrEmpty(fieldname.Trim()) || dtItem == null)
            {
                return retType;
            }
            foreach (var f in dtItem.Fields)
            {
                if (string.Equals(f.FieldName, fieldname, StringComparison.OrdinalIgnoreCase))
                {
                    retType = f.FieldDataType;
                    break;
                }
            }

            return retType;
        }

        /// <summary>
        /// analyze if the value is valid of filter by specified data type
        /// </summary>        
        private static bool AnalyzeIfFilterValueIsValid(ChartFilter cf, DataTableStructure dtItem)
        {
            // A filter without a column or without a table structure counts as invalid, so its
            // value is replaced.
            if (string.IsNullOrEmpty(cf.ColumnName) || string.IsNullOrEmpty(cf.ColumnName.Trim()) || dtItem == null)
            {
                return false;
            }
            // Null tests carry no value and pass whatever the column type.
            if (string.Equals(cf.OperationString,"is null",StringComparison.OrdinalIgnoreCase)||string.Equals(cf.OperationString, "is not null", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            var retVal = true;
            var ft = GetFieldDataType(cf.ColumnName, dtItem);
            switch (ft)
            {
                case DBDataType.Bool:


                    // Each part is checked. An empty part switches the operator to 'is null', and
                    // each valid part writes '1' or '0' into FilterValue, so the value left is
                    // that of the last part.
                    var boolVals = SplitFilterValue(cf.OperationString, cf.FilterValue);
                    foreach (var bv in boolVals)
                    {
                        if (string.IsNullOrEmpty(bv))
                        {
                            cf.OperationString = "is null";
                            continue;
                        }
                        if (!(string.Equals(bv, "true", StringComparison.OrdinalIgnoreCase) ||
                              string.Equals(bv, "false", StringComparison.OrdinalIgnoreCase)))
                        {
                            retVal = false;
                            break;
                        }
                        if (string.Equals(bv, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            cf.FilterValue = "1";
                        }
                        else
                        {
                            cf.FilterValue = "0";
                        }
                    }
                    break;
                case DBDataType.DateTime:
                    // Each date part is parsed with the current culture, and one failing part
                    // makes the whole filter invalid.
                    var dtmVals = SplitFilterValue(cf.OperationString, cf.FilterValue);
                    foreach (var dv in dtmVals)
                    {
                        if (string.IsNullOrEmpty(dv))
                        {
                            cf.OperationString = "is null";
                            continue;
                        }
                        DateTime dtm;
                        if (!DateTime.TryParse(dv, out dtm))
                        {
                            retVal = false;
                            break;
                        }
                    }
                    break;
                case DBDataType.Currency:
                    // Currency parts must parse as Double under the current culture.
                    var doubleVals = SplitFilterValue(cf.OperationString, cf.FilterValue);
                    foreach (var dv in doubleVals)
                    {
                        if (string.IsNullOrEmpty(dv))
                        {
                            cf.OperationString = "is null";
                            continue;
                        }
                        double dble;
                        if (!Double.TryParse(dv, out dble))
                        {
                            retVal = false;
                            break;
                        }
                    }
                    break;
                case DBDataType.Guid:
                    // Each non-empty part must parse as a Guid, and an empty part switches the
                    // operator to 'is null'.
                    var guidVals = SplitFilterValue(cf.OperationString, cf.FilterValue);
                    foreach (var dv in guidVals)
                    {
                        if (string.IsNullOrEmpty(dv))
                        {
                            cf.OperationString = "is null";
                            continue;
                        }
                        Guid gd;
                        if (!Guid.TryParse(dv, out gd))
                        {
                            retVal = false;
                            break;
                        }
                    }
                    break;
                case DBDataType.Int:
                    // Parts must parse as whole Int32 values. Unlike the pivot check, '5.0' is
                    // rejected here.
                    var intVals = SplitFilterValue(cf.OperationString, cf.FilterValue);
                    foreach (var dv in intVals)
                    {
                        if (string.IsNullOrEmpty(dv))
                        {
                            cf.OperationString = "is null";
                            continue;
                        }
                        int n;
                        if (!Int32.TryParse(dv, out n))
                        {
                            retVal = false;
                            break;
                        }
                    }
                    break;
                case DBDataType.String:
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// get default value by field type
        /// </summary>        
        private static string GetDefaultValByFieldType(DBDataType fieldTyp)
        {
            // Builds a replacement of the field's type: a fixed literal for Bool, a fixed DateTime
            // in current-culture format, a random number for Currency and Int, a new GUID for
            // Guid, and "" otherwise.
            var retStr = "";
            switch (fieldTyp)
            {
                case DBDataType.Bool:
                    retStr = "BU";
                    break;
                case DBDataType.DateTime:
                    retStr = new DateTime(2050, 1, 1).ToString();
                    break;
                case DBDataType.Currency:
                    retStr = new Random().NextDouble().ToString();
                    break;
                case DBDataType.Guid:
                    retStr = Guid.NewGuid().ToString();
                    break;
                case DBDataType.Int:
                    retStr = new Random().Next().ToString();
                    break;
                case DBDataType.String:
                default:
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// split the filter value
        /// </summary>
        /// <param name="operatorstring">operator</param>    
        /// <param name="filterValue">source filter value</param>     
        private static string[] SplitFilterValue(string operatorstring, string filterValue)
        {
            // Null becomes "", which returns a single empty part, and validation then switches the
            // operator to 'is null'.
            if (filterValue == null)
            {
                filterValue = "";
            }
            if (string.Equals(operatorstring,"in",StringComparison.OrdinalIgnoreCase))
            {
                // 'in' splits on every comma, so 'a,b,c' gives [a,b,c] and 'a,,b' keeps an empty
                // middle part.
                return filterValue.Split(',');
            }
            if (string.Equals(operatorstring, "between", StringComparison.OrdinalIgnoreCase))
            {
                // 'between' keeps at most two parts, so 'a,b,c' gives [a,b] and 'a' gives [a].
                var filterVals = filterValue.Split(',');
                if (filterVals.Length == 1)
                {
                    return filterVals;
                }
                if (filterVals.Length > 2)
                {
                    var tmp = filterVals.ToList();
                    tmp.RemoveRange(2, filterVals.Length - 2);
                    return tmp.ToArray();
                }
                return filterVals;
            }
            // Any other operator treats the whole value, commas included, as one part.
            return new string[] { filterValue };
        }
    }
}
