/*
 * Rewrites a package DataSet during import so that chart references in it point at IIDs.
 * Drill-down filters, URL parameter expressions, drill-down detail values and map link settings
 * that name chart fields by field name or caption are switched to the IIDs of ChartPivot or
 * ChartXYZ rows. IIDs embedded in strings are swapped for new ones through GetNewIID and the
 * shared mapID dictionary. Each DataSet routine checks that its main table exists by name before
 * touching it, then edits rows in place. The public ProcessIsCoverChartAndDTRefreshTime and
 * ProcessCompositionDataTable also read the database through the given FISqlTransaction: they
 * restore stored settings for objects that are not to be overwritten, and they point composition
 * SQL at table IIDs.
 */
using System;
using System.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FI.FIC.Models.Package
{
    /// <summary>
    /// 类：用来对应用包的结构信息进行补充
    /// </summary>
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// 处理需转换统计图pivot标识
        /// </summary>
        private static string ProcessValueReplaceByNewChartPivotIID(string value, IDictionary<string, Guid> mapID)
        {
            // Rewrites pivot IIDs inside value and returns the result; null or empty input comes
            // back unchanged. Bracketed formulas are handled piece by piece, while anything else
            // is treated as one bare GUID string. Each old IID goes to GetNewIID together with
            // mapID and the ChartPivot object type, passed as its integer value in text form.
            if (!string.IsNullOrEmpty(value))
            {
                Guid gPivotIID = Guid.Empty;
                string newGPivotIID = string.Empty;
                // The formula path is taken when '[' appears anywhere and ']' appears after the
                // first character. For example, "[G-Pivot]+1" goes to the loop, and a plain GUID
                // string goes to the else branch.
                if (value.IndexOf('[') >= 0 && value.IndexOf(']') > 0)
                {
                    foreach (string s in FICUtility.GetFormulaList(value))
                    {
                        // A piece is handled only when it contains -Pivot, in any case, after at
                        // least one leading character. A piece that is just "-Pivot", or has no
                        // such suffix, is left alone.
                        if (s.IndexOf("-Pivot", StringComparison.OrdinalIgnoreCase) > 0)
                        {
                            // Removing the suffix leaves the old IID text, e.g. "G-Pivot" gives
                            // "G". ToGuid then decides whether that text is a usable GUID, and a
                            // Guid.Empty result means the piece is skipped.
                            var strPivotIID = FICUtility.Replace(s, "-pivot", "");
                            gPivotIID = ToGuid(strPivotIID);
                            if (gPivotIID != Guid.Empty)
                            {
                                newGPivotIID = GetNewIID((((int)EPackageObject.POT_ChartPivot).ToString()), strPivotIID, mapID).ToString();
                                if (!string.IsNullOrEmpty(newGPivotIID))
                                {
                                    // The replacement runs over the whole value, not just this
                                    // piece, so every occurrence of the old IID is swapped at
                                    // once. The loop still walks the list GetFormulaList built
                                    // from the original value.
                                    value = FICUtility.Replace(value, strPivotIID, newGPivotIID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In the non-formula case the whole value must convert to a GUID. The search
                    // text is the parsed GUID's ToString(), which is the lowercase hyphenated D
                    // form, not the value as it was written.
                    gPivotIID = ToGuid(value);
                    if (gPivotIID != Guid.Empty)
                    {
                        newGPivotIID = GetNewIID((((int)EPackageObject.POT_ChartPivot).ToString()), gPivotIID.ToString(), mapID).ToString();
                        if (!string.IsNullOrEmpty(newGPivotIID))
                        {
                            value = FICUtility.Replace(value, gPivotIID.ToString(), newGPivotIID);
                        }
                    }

                }

            }
            // When no IID qualifies, the input is returned exactly as given.
            return value;
        }

        /// <summary>
        /// 处理需转换统计图XYZ标识
        /// </summary>
        private static string ProcessValueReplaceByNewChartYIID(string value, IDictionary<string, Guid> mapID)
        {
            // Same flow as the pivot variant, but for chart XYZ IIDs: pieces carrying a -Y suffix
            // are mapped with the ChartXYZ object type. Null or empty input is returned as given.
            if (!string.IsNullOrEmpty(value))
            {
                Guid gYIID = Guid.Empty;
                string newGYIID = string.Empty;
                if (value.IndexOf('[') >= 0 && value.IndexOf(']') > 0)
                {
                    foreach (string s in FICUtility.GetFormulaList(value))
                    {
                        // The case-insensitive "-Y" test also matches pieces such as "G-YLevel".
                        // Stripping "-Y" from that gives "GLevel", and the Guid.Empty check below
                        // skips any remainder that ToGuid does not turn into a GUID.
                        if (s.IndexOf("-Y", StringComparison.OrdinalIgnoreCase) > 0)
                        {
                            var strYIID = FICUtility.Replace(s, "-Y", "");
                            gYIID = ToGuid(strYIID);
                            if (gYIID != Guid.Empty)
                            {
                                newGYIID = GetNewIID((((int)EPackageObject.POT_ChartXYZ).ToString()), strYIID, mapID).ToString();
                                if (!string.IsNullOrEmpty(newGYIID))
                                {
                                    // Every occurrence of the old IID in value is rewritten, so an
                                    // IID that appears in several formulas is mapped in one step.
                                    value = FICUtility.Replace(value, strYIID, newGYIID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A plain value must be a GUID as a whole; the search text is the D-format
                    // string of the parsed GUID.
                    gYIID = ToGuid(value);
                    if (gYIID != Guid.Empty)
                    {
                        newGYIID = GetNewIID((((int)EPackageObject.POT_ChartXYZ).ToString()), gYIID.ToString(), mapID).ToString();
                        if (!string.IsNullOrEmpty(newGYIID))
                        {
                            value = FICUtility.Replace(value, gYIID.ToString(), newGYIID);
                        }
                    }

                }
            }
            return value;
        }

        /// <summary>
        /// 处理需转换的地图定位
        /// </summary>
        private static string ProcessMapValueByNewChartYIID(string value, IDictionary<string, Guid> mapID)
        {
            // Null or empty map text yields an empty string, not null.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            // The map is JSON: a list of objects with Key and Value members, read into
            // DictionaryEntry structs, e.g. [{"Key":"<guid>","Value":"<guid>"}].
            var serializer = new JavaScriptSerializer();
            List<System.Collections.DictionaryEntry> list = serializer.Deserialize<List<System.Collections.DictionaryEntry>>(value);
            List<System.Collections.DictionaryEntry> newlist = new List<System.Collections.DictionaryEntry>();
            // DictionaryEntry is a struct, so changing the local copy does not touch list. The
            // changed copy is therefore added to newlist, which keeps the original order.
            for (var i = 0; i < list.Count; i++)
            {
                var entry = list[i];
                Guid gKey = Guid.Empty;
                Guid gValue = Guid.Empty;
                // Both Key and Value must parse as GUIDs. A parse failure, or a null member that
                // throws on ToString, is swallowed. If Key parses but Value does not, gKey is set
                // while gValue stays empty, so the entry is kept unmapped.
                try
                {
                    gKey = new Guid(entry.Key.ToString());
                    gValue = new Guid(entry.Value.ToString());   
                }
                catch { }
                
                // Only pairs whose two sides are both non-empty GUIDs are remapped with the
                // ChartXYZ object type; every other entry passes through untouched.
                if (gKey != Guid.Empty && gValue != Guid.Empty)
                {
                    // GetNewIID receives the Key and Value objects as they were deserialized, not
                    // the parsed GUIDs, together with mapID.
                    entry.Key = GetNewIID((((int)EPackageObject.POT_ChartXYZ).ToString()), entry.Key, mapID);
                    entry.Value = GetNewIID((((int)EPackageObject.POT_ChartXYZ).ToString()), entry.Value, mapID);
                }
                newlist.Add(entry);
            }

            // Serialized back to JSON in the same list-of-Key/Value shape.
            return serializer.Serialize(newlist);
        }

        /// <summary> 
        /// 处理统计图之间和取数表到统计图的联动的过滤表达式
        /// </summary>
        private static void ProcessDrillDownFilter(DataSet dataSet)
        {
            // Rewrites filter expressions of DrillDownFilter rows whose FilterType is the
            // expression kind, using the source chart found through the row's DrillDownIID. Rows
            // of other types, expressions without both brackets, and drill-downs whose chart
            // cannot be found are left as they are.
            string key = "DrillDownFilter";
            if (dataSet.Tables.Contains(key))
            {
                foreach (DataRow dr in dataSet.Tables[key].Rows)
                {
                    //过滤数据源类型为表达式
                    if (Convert.ToInt32(dr["FilterType"]) == (int)EDrilldownUrlParamSrc.Expresion)
                    {
                        string expresion = Convert.ToString(dr["Expresion"]);
                        if (!string.IsNullOrEmpty(expresion) 
                            && expresion.Contains("[")
                            && expresion.Contains("]"))
                        {

                            // FindChartIID sets isListChart only when it finds the chart row;
                            // otherwise this false value stands.
                            bool isListChart = false;
                            string srcChartIID = FindChartIID(dataSet, Convert.ToString(dr["DrillDownIID"]), ref isListChart);
                            // IndexOf <= 0 holds when a suffix is absent or sits at the very
                            // start. With none of the -x], -z], -y] or -pivot] tokens present, the
                            // whole expression is passed to ProcessFilterExpression at once.
                            if (expresion.IndexOf("-x]", StringComparison.OrdinalIgnoreCase) <= 0
                                && expresion.IndexOf("-z]", StringComparison.OrdinalIgnoreCase) <= 0
                                && expresion.IndexOf("-y]", StringComparison.OrdinalIgnoreCase) <= 0
                                && expresion.IndexOf("-pivot]", StringComparison.OrdinalIgnoreCase) <= 0)
                            {
                                if (!string.IsNullOrEmpty(srcChartIID))
                                {
                                    // The text returned by ProcessFilterExpression replaces the
                                    // stored expression.
                                    dr["Expresion"] = ProcessFilterExpression(dataSet, expresion, srcChartIID, isListChart);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(srcChartIID))
                                {
                                    // Axis-tagged expressions are processed piece by piece. Only
                                    // pieces containing -pivot or -y, in any case (which also
                                    // covers -ylevel forms), go through ProcessFilterExpression,
                                    // and each result replaces its piece in the full expression.
                                    // Pieces containing neither keep their text.
                                    foreach (string s in FICUtility.GetFormulaList(expresion))
                                    {
                                        if (s.IndexOf("-pivot", StringComparison.OrdinalIgnoreCase) > 0 || s.IndexOf("-y", StringComparison.OrdinalIgnoreCase) > 0)
                                        {
                                            string expresionTmp = ProcessFilterExpression(dataSet, s, srcChartIID, isListChart);
                                            expresion = FICUtility.Replace(expresion, s, expresionTmp);
                                        }
                                    }
                                    // The expression is written back even when no piece changed.
                                    dr["Expresion"] = expresion;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 处理统计图之间和取数表到统计图的联动的URL配置列表旧数据
        /// </summary>

        private static void ProcessDrillDownUrlParamValueOldData(DataSet dataSet)
        {
            // Upgrades old URL parameter expressions from name-based tokens to IID-based ones. It
            // needs DrilldownUrlParamValues, Drilldown and DrilldownForUrl. ChartPivot and
            // ChartXYZ may be missing, in which case null tables are passed on to the lookup
            // helpers.
            int tabIndexPVs = dataSet.Tables.IndexOf("DrilldownUrlParamValues");
            int tabIndexDUrl = dataSet.Tables.IndexOf("DrilldownForUrl");
            int tabIndexChartpivot = dataSet.Tables.IndexOf("ChartPivot");
            int tabIndexDrilldown = dataSet.Tables.IndexOf("Drilldown");
            int tabIndexChartxyz = dataSet.Tables.IndexOf("ChartXYZ");
            // Inside this branch the three required tables exist, so only dtChartpivot and
            // dtChartxyz can be null.
            if (tabIndexPVs >= 0 && tabIndexDrilldown >= 0 && tabIndexDUrl >= 0)
            {
                var dtPVs = tabIndexPVs >= 0 ? dataSet.Tables[tabIndexPVs] : null;
                var dtChartpivot = tabIndexChartpivot >= 0 ? dataSet.Tables[tabIndexChartpivot] : null;
                var dtDrilldown = tabIndexDrilldown >= 0 ? dataSet.Tables[tabIndexDrilldown] : null;
                var dtDUrl = tabIndexDUrl >= 0 ? dataSet.Tables[tabIndexDUrl] : null;
                var dtChartxyz = tabIndexChartxyz >= 0 ? dataSet.Tables[tabIndexChartxyz] : null;

                // n holds the name to substitute, c the caption to search for, and strNiID the
                // pivot or XYZ row IID. They are reused across rows and overwritten for each
                // candidate.
                string drilldownIID = "";
                string chartIID = "";
                string n = ""; string c = ""; string strNiID = ""; string urlparamIID = ""; string oldstr = "";

                // For each URL link row, the source chart is resolved through the drill-down; rows
                // whose chart is not found are skipped.
                foreach (DataRow dr in dtDUrl.Rows)
                {
                    drilldownIID = dr["DrillDownIID"].ToString();
                    urlparamIID = dr["IID"].ToString();
                    chartIID = GetChartIIDByDrilldownIID(drilldownIID, dtDrilldown);
                    if (!string.IsNullOrEmpty(chartIID))
                    {
                        // Parameter value rows are tied to the link row by sharing its IID.
                        // Several rows may match, and each is processed on its own.
                        foreach (DataRow datad in dtPVs.Select(string.Format("IID='{0}'", urlparamIID)))
                        {
                            // Pivots are looked up again for each parameter row, and oldstr is
                            // reset to that row's ParamExpression, so edits never carry over
                            // between rows.
                            var drpivots = GetChartPivotByChartIID(chartIID, dtChartpivot);
                            oldstr = datad["ParamExpression"].ToString();
                            bool isFoundp = false;
                            foreach (DataRow dp in drpivots)
                            {
                                n = dp["FieldName"].ToString();
                                c = dp["Caption"].ToString();
                                strNiID = dp["IID"].ToString();
                                // Pivot names are replaced only when the expression holds a
                                // "-Pivot]" token; every replacement builds on the previous one,
                                // so with several matches all of them stay in the row.
                                if (oldstr.IndexOf("-Pivot]", StringComparison.OrdinalIgnoreCase) >= 0)
                                {//是统计图透视表，才做处理，if条件成立
                                    // A pivot is matched by FieldName or by Caption. With
                                    // FieldName "Region", Caption "Area" and IID P, both
                                    // "[Region-Pivot]" and "[Area-Pivot]" become "[P-Pivot]".
                                    if (oldstr.IndexOf("[" + n + "-pivot]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + n + "-Pivot]", "[" + strNiID + "-Pivot]");
                                        isFoundp = true;
                                    }

                                    if (oldstr.IndexOf("[" + c + "-pivot]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-Pivot]", "[" + strNiID + "-Pivot]");
                                        isFoundp = true;
                                    }
                                }
                            }
                            // XYZ tokens are tried only when no pivot token matched at all.
                            if (!isFoundp)
                            {
                                var drxyzs = GetChartXYZByChartIID(chartIID, dtChartxyz);
                                foreach (DataRow dy in drxyzs)
                                {
                                    // XYZFlag 1 marks line-data rows. For these the name is
                                    // FieldName when IsManualFill is 0 and CellExpression when it
                                    // is 2. Any other IsManualFill value skips the row, because
                                    // continue inside the switch moves to the next XYZ row.
                                    int flag = Convert.ToInt32(dy["XYZFlag"]);
                                    if (flag == 1)
                                    {
                                        switch (Convert.ToInt32(dy["IsManualFill"]))
                                        {
                                            case 0:
                                                n = dy["FieldName"].ToString();
                                                break;
                                            case 2:
                                                n = dy["CellExpression"].ToString();
                                                break;
                                            default:
                                                continue;
                                        }

                                        strNiID = dy["IID"].ToString();
                                        c = dy["Caption"].ToString();
                                    }
                                    else
                                    {
                                        // Rows that are not line data always use FieldName as the
                                        // name.
                                        n = dy["FieldName"].ToString();
                                        c = dy["Caption"].ToString();
                                        strNiID = dy["IID"].ToString();
                                    }

                                    // At most one caption token per XYZ row is rewritten, checked
                                    // in the order -x, -xlevel, -z, -zlevel, -y. It becomes a name
                                    // token, not an IID: with caption "Month" and field "mon",
                                    // "[Month-x]" becomes "[mon-X]". The closing bracket keeps
                                    // "[c-x]" from matching "[c-xlevel]".
                                    if (oldstr.IndexOf("[" + c + "-x]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-x]", "[" + n + "-X]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-xlevel]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-xlevel]", "[" + n + "-XLevel]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-z]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-z]", "[" + n + "-Z]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-zlevel]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-zlevel]", "[" + n + "-ZLevel]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-y]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-y]", "[" + n + "-Y]");
                                    }

                                    if (flag == 1)  //是线数据，既是x轴组成也是y轴
                                    {
                                        // Line-data rows go one step further, to the IID. Because
                                        // the search ignores case, a caption token rewritten just
                                        // above is caught here as well. With caption "Sales",
                                        // field "amt" and IID G, "[Sales-y]" becomes "[amt-Y]" and
                                        // then "[G-Y]" in one pass.
                                        if (oldstr.IndexOf("[" + n + "-y]", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + n + "-y]", "[" + strNiID + "-Y]");
                                        }

                                        // A bare bracketed name with no suffix is also read as the
                                        // Y value of this line-data row and becomes "[IID-Y]".
                                        if (oldstr.IndexOf("[" + n + "]", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            datad["ParamExpression"] = oldstr = FICUtility.Replace(oldstr, "[" + n + "]", "[" + strNiID + "-Y]");
                                        }
                                    }

                                }


                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理统计图之间和取数表到统计图的联动的旧数据的源刷新配置列表
        /// </summary>

        private static void ProcessDrilldownDetailOldData(DataSet dataSet)
        {
            // Upgrades DrilldownValue in DrillDownDetail rows from names or captions to pivot or
            // XYZ IIDs. It also fills any PivotIID still equal to the empty GUID by matching
            // PivotCaption. DrillDownDetail and Drilldown are required; ChartPivot and ChartXYZ
            // may be null.
            int tabIndexDdD = dataSet.Tables.IndexOf("DrillDownDetail");
            int tabIndexChartpivot = dataSet.Tables.IndexOf("ChartPivot");
            int tabIndexDrilldown = dataSet.Tables.IndexOf("Drilldown");
            int tabIndexChartxyz = dataSet.Tables.IndexOf("ChartXYZ");
            if (tabIndexDdD >= 0 && tabIndexDrilldown >= 0)
            {
                DataTable dtDrilldownDetail = dataSet.Tables[tabIndexDdD];
                var dtChartpivot = tabIndexChartpivot >= 0 ? dataSet.Tables[tabIndexChartpivot] : null;
                DataTable dtDrilldown = dataSet.Tables[tabIndexDrilldown];
                var dtChartxyz = tabIndexChartxyz >= 0 ? dataSet.Tables[tabIndexChartxyz] : null;

                string drilldownIID = "";
                string chartIID = "";
                string n = ""; string c = ""; string strNiID = ""; string oldstr = "";
                FI.FIC.Contracts.DataObjects.Enumeration.EDrilldownSrc drillDownSrc;
                foreach (DataRow dr in dtDrilldownDetail.Rows)
                {
                    // Blank or whitespace-only values skip the whole row, including the PivotIID
                    // fill below.
                    if (dr["DrilldownValue"] == null || string.IsNullOrEmpty(dr["DrilldownValue"].ToString().Trim()))
                    {
                        continue;
                    }

                    drilldownIID = dr["DrillDownIID"].ToString();
                    chartIID = GetChartIIDByDrilldownIID(drilldownIID, dtDrilldown);
                    if (!string.IsNullOrEmpty(chartIID))
                    {
                        // oldstr is trimmed, so whole-value comparisons ignore surrounding spaces,
                        // and rewritten tokens are written back from this trimmed text.
                        oldstr = dr["DrilldownValue"].ToString().Trim();
                        // DrilldownValueMode decides how the value is read. In EDS_TOP mode the
                        // whole value is compared with each pivot's name and caption. In
                        // EDS_Expression mode bracketed tokens are rewritten. Other modes get no
                        // pivot matching.
                        drillDownSrc = GetDrillDownSrc(Convert.ToInt32(dr["DrilldownValueMode"]));
                        var drpivots = GetChartPivotByChartIID(chartIID, dtChartpivot);
                        bool isFoundp = false;
                        foreach (DataRow dp in drpivots)
                        {
                            n = dp["FieldName"].ToString();
                            c = dp["Caption"].ToString();
                            strNiID = dp["IID"].ToString();
                            if (drillDownSrc == FI.FIC.Contracts.DataObjects.Enumeration.EDrilldownSrc.EDS_TOP)
                            {
                                // A whole-value match, ignoring case, stores the pivot IID. oldstr
                                // is not reassigned, so later pivots are still compared with the
                                // original text, and a later match overwrites the stored IID.
                                if (string.Equals(oldstr, n, StringComparison.OrdinalIgnoreCase))
                                {
                                    dr["DrilldownValue"] = strNiID;
                                    isFoundp = true;
                                }
                                if (string.Equals(oldstr, c, StringComparison.OrdinalIgnoreCase))
                                {
                                    dr["DrilldownValue"] = strNiID;
                                    isFoundp = true;
                                }

                            }
                            else if (drillDownSrc == FI.FIC.Contracts.DataObjects.Enumeration.EDrilldownSrc.EDS_Expression)
                            {
                                // Expression mode turns "[name-Pivot]" or "[caption-Pivot]" into
                                // "[IID-Pivot]" and updates oldstr, so later pivots see the edited
                                // text.
                                if (oldstr.IndexOf("[" + n + "-pivot]", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + n + "-Pivot]", "[" + strNiID + "-Pivot]");
                                    isFoundp = true;
                                }

                                if (oldstr.IndexOf("[" + c + "-pivot]", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-Pivot]", "[" + strNiID + "-Pivot]");
                                    isFoundp = true;
                                }
                            }

                        }


                        // XYZ matching runs only when no pivot matched.
                        if (!isFoundp)
                        {
                            var drxyzs = GetChartXYZByChartIID(chartIID, dtChartxyz);
                            foreach (DataRow dy in drxyzs)
                            {
                                // Name selection matches the URL parameter routine. Line-data rows
                                // use FieldName for IsManualFill 0 and CellExpression for 2, and
                                // skip the row otherwise; other rows use FieldName.
                                int xyzFlag = Convert.ToInt32(dy["XYZFlag"]);
                                if (xyzFlag == 1)
                                {
                                    switch (Convert.ToInt32(dy["IsManualFill"]))
                                    {
                                        case 0:
                                            n = dy["FieldName"].ToString();
                                            break;
                                        case 2:
                                            n = dy["CellExpression"].ToString();
                                            break;
                                        default:
                                            continue;
                                    }

                                    strNiID = dy["IID"].ToString();
                                    c = dy["Caption"].ToString();
                                }
                                else
                                {
                                    n = dy["FieldName"].ToString();
                                    c = dy["Caption"].ToString();
                                    strNiID = dy["IID"].ToString();
                                }

                                // In expression mode, the first of the -x, -xlevel, -z, -zlevel
                                // and -y caption tokens found is rewritten to a name token.
                                if (drillDownSrc == FI.FIC.Contracts.DataObjects.Enumeration.EDrilldownSrc.EDS_Expression)
                                {
                                    if (oldstr.IndexOf("[" + c + "-x]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-x]", "[" + n + "-X]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-xlevel]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-xlevel]", "[" + n + "-XLevel]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-z]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-z]", "[" + n + "-Z]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-zlevel]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-zlevel]", "[" + n + "-ZLevel]");
                                    }
                                    else if (oldstr.IndexOf("[" + c + "-y]", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + c + "-y]", "[" + n + "-Y]");
                                    }
                                }
                                else
                                {

                                    // Other modes compare the whole value with the caption and
                                    // store the name. oldstr keeps the old text, so the flag-1
                                    // check below still compares against the original. For
                                    // example, "Sales" becomes "amt" here but is not turned into
                                    // the IID unless the original value already equals the name.
                                    if (string.Equals(oldstr, c, StringComparison.OrdinalIgnoreCase))
                                    {
                                        dr["DrilldownValue"] = n;
                                    }
                                }
                                if (xyzFlag == 1)  //是线数据，既是x轴组成也是y轴
                                {

                                    if (drillDownSrc == FI.FIC.Contracts.DataObjects.Enumeration.EDrilldownSrc.EDS_Expression)
                                    {
                                        // Expression mode turns "[name-y]" into "[IID-Y]",
                                        // including a token produced just above, since the search
                                        // ignores case.
                                        if (oldstr.IndexOf("[" + n + "-y]", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            dr["DrilldownValue"] = oldstr = FICUtility.Replace(oldstr, "[" + n + "-y]", "[" + strNiID + "-Y]");
                                        }
                                    }
                                    else
                                    {
                                        // In non-expression mode, a value equal to the name
                                        // (FieldName or CellExpression) becomes the row IID.
                                        if (string.Equals(oldstr, n, StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["DrilldownValue"] = strNiID;
                                        }
                                    }
                                }

                            }
                        }

                        // A PivotIID still holding the empty GUID text is filled from
                        // PivotCaption. Modes numerically above ETableCellMap.EDataValue search
                        // the chart's XYZ rows, and the others search its pivot rows. Caption is
                        // tried before FieldName for each row, and with several matches the last
                        // row wins because the loop never stops early.
                        string s = dr["PivotIID"].ToString();
                        if (s.Equals(Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (Convert.ToInt32(dr["DrilldownValueMode"])
                                   > Convert.ToInt32(FI.FIC.Contracts.DataObjects.Enumeration.ETableCellMap.EDataValue))
                            {
                                // The chart is looked up again with a third argument of true; an
                                // empty result leaves PivotIID unchanged.
                                chartIID = GetChartIIDByDrilldownIID(drilldownIID, dtDrilldown, true);
                                if (!string.IsNullOrEmpty(chartIID))
                                {
                                    var drxyzs = GetChartXYZByChartIID(chartIID, dtChartxyz);
                                    foreach (DataRow dy in drxyzs)
                                    {
                                        if (dy["Caption"].ToString().Equals(dr["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["PivotIID"] = dy["IID"];
                                        }
                                        else if (dy["FieldName"].ToString().Equals(dr["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["PivotIID"] = dy["IID"];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                chartIID = GetChartIIDByDrilldownIID(drilldownIID, dtDrilldown, true);
                                if (!string.IsNullOrEmpty(chartIID))
                                {
                                    drpivots = GetChartPivotByChartIID(chartIID, dtChartpivot);
                                    foreach (DataRow dp in drpivots)
                                    {
                                        if (dp["Caption"].ToString().Equals(dr["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["PivotIID"] = dp["IID"];
                                        }
                                        else if (dp["FieldName"].ToString().Equals(dr["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["PivotIID"] = dp["IID"];
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 处理统计图之间和取数表到统计图的联动的地图源刷新配置列表
        /// </summary>
        private static void ProcessDrillDownY(DataSet dataSet)
        {
            // Converts DrillDownY rows from captions to XYZ IIDs. DrillDown and ChartXYZ are read
            // by name without a check, so both must be present whenever DrillDownY is.
            if (dataSet.Tables.Contains("DrillDownY"))
            {
                DataTable dtDdY = dataSet.Tables["DrillDownY"];
                DataTable dtDd = dataSet.Tables["DrillDown"];
                DataTable dtXYZ = dataSet.Tables["ChartXYZ"];

                foreach (DataRow dr in dtDdY.Rows)
                {
                    string strDrillDownIID = dr["DrillDownIID"].ToString();
                    // The drill-down row gives both ends of the link, ChartIID and DestChartIID.
                    // Rows with no matching drill-down are skipped.
                    DataRow[] rowsDrilldown = dtDd.Select(string.Format("IID='{0}'", strDrillDownIID));
                    //统计图之间的钻取或者取数表的钻取，因为数据表没有透视表，所以没有处理透视表标识的转换
                    if (rowsDrilldown != null && rowsDrilldown.Length > 0)
                    {
                        //联动的源统计图IID
                        string strChartIID = rowsDrilldown[0]["ChartIID"].ToString();
                        string strDestChartIID = rowsDrilldown[0]["DestChartIID"].ToString();
                        //地图图层
                        if (dr["IsFixedString"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase)
                            || dr["IsFixedString"].ToString().Equals("1", StringComparison.OrdinalIgnoreCase))
                        {
                            //地图图层
                            string strDestYCaption = dr["DestYCaption"].ToString();
                            // IsFixedString counts as set when its text is "true" or "1" in any
                            // case. A non-empty DestYCaption is then replaced by the IID of the
                            // target chart's XYZFlag 1 row with the same caption. With no match
                            // the caption stays, and with duplicates the last match wins.
                            if (!string.IsNullOrEmpty(strDestYCaption))
                            {
                                DataRow[] destXYZ = dtXYZ.Select(string.Format("ChartIID='{0}' AND XYZFlag=1", strDestChartIID));
                                if (destXYZ != null && destXYZ.Length > 0)
                                {
                                    foreach (DataRow dy in destXYZ)
                                    {
                                        if (strDestYCaption.Equals(dy["Caption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            dr["DestYCaption"] = dy["IID"];
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //转换透视表标识
                            //透视字段标识，为追加信息   DrillDownValueManager
                            string strDestMap = dr["Map"].ToString();
                            if (!string.IsNullOrEmpty(strDestMap))
                            {
                                // Map is handled as JSON text. Each "Value":"caption" pair is
                                // rewritten using the target chart's line rows, and each
                                // "Key":"caption" pair using the source chart's. For example,
                                // {"Key":"Sales","Value":"Income"} becomes {"Key":"<source
                                // IID>","Value":"<target IID>"}, the shape
                                // ProcessMapValueByNewChartYIID parses.
                                string strKeyCaption = "\"Key\":\"{0}\"";
                                string strValueCaption = "\"Value\":\"{0}\"";

                                //目标统计图的定位map
                                DataRow[] destXYZ = dtXYZ.Select(string.Format("ChartIID='{0}' AND XYZFlag=1", strDestChartIID));
                                if (destXYZ != null && destXYZ.Length > 0)
                                {
                                    foreach (DataRow dy in destXYZ)
                                    {
                                        //source依据名称匹配替换为ID
                                        strDestMap = FICUtility.Replace(strDestMap,
                                            string.Format(strValueCaption, dy["Caption"].ToString()),
                                            string.Format(strValueCaption, dy["IID"].ToString()));
                                    }
                                }
                                // Source chart rows replace the Key captions; an empty selection
                                // leaves the Keys as captions.
                                DataRow[] sourceXYZ = dtXYZ.Select(string.Format("ChartIID='{0}' AND XYZFlag=1", strChartIID));
                                if (sourceXYZ != null && sourceXYZ.Length > 0)
                                {
                                    foreach (DataRow dy in sourceXYZ)
                                    {
                                        //source依据名称匹配替换为ID
                                        strDestMap = FICUtility.Replace(strDestMap,
                                            string.Format(strKeyCaption, dy["Caption"].ToString()),
                                            string.Format(strKeyCaption, dy["IID"].ToString()));
                                    }
                                }

                                // The map is written back even when nothing was replaced.
                                dr["Map"] = strDestMap;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理覆盖统计图、取数表数据刷新配置、目标线数据、MaxRecCount配置及取数表条件
        /// </summary>
        public static void ProcessIsCoverChartAndDTRefreshTime(DataSet dataSet, FISqlTransaction tran)
        {
            // For charts whose IsCoverRefreshTime is false, the RefreshTimeSpan stored in the
            // database wins over the package. An existing package row takes the database IntValue,
            // and a missing one is imported from the database row. Convert.ToBoolean needs a value
            // in that column, since DBNull throws.
            if (dataSet.Tables.Contains("Chart") && dataSet.Tables.Contains("ChartPropertyValue"))
            {
                var chartTable = dataSet.Tables["Chart"];
                if (chartTable.Columns.Contains("IsCoverRefreshTime"))
                {
                    var iids = new List<string>();
                    foreach (DataRow chartRow in chartTable.Rows)
                    {
                        if (!Convert.ToBoolean(chartRow["IsCoverRefreshTime"]))
                        {
                            iids.Add(chartRow["IID"].ToString());
                        }
                    }
                    if (iids.Count > 0)
                    {
                        // ConvertToSqlFilterType turns the IID list into the text of the IN list,
                        // and the query runs on the given transaction.
                        string dbExistSql = "select * from ChartPropertyValue where PropertyName = 'RefreshTimeSpan' and ChartIID in (" + ConvertToSqlFilterType(iids) + ");";
                        var structTable = GetDataTable(tran, dbExistSql);
                        DataTable chartPropertyValue = dataSet.Tables["ChartPropertyValue"];
                        foreach (DataRow row in structTable.Rows)
                        {
                            DataRow[] source = chartPropertyValue.Select("PropertyName = 'RefreshTimeSpan' AND ChartIID = '" + row["ChartIID"].ToString() + "'");
                            if (source.Length > 0)
                            {
                                // Only the first matching package row is updated.
                                source[0]["IntValue"] = row["IntValue"];
                            }
                            else
                            {
                                chartPropertyValue.ImportRow(row);
                            }
                        }
                    }
                }
            }

            // Data tables follow the same rule: for those with IsCoverRefreshTime false,
            // RefreshTimeSpan is copied from the database row. Database rows without a matching
            // package row are not added.
            if (dataSet.Tables.Contains("DataTable"))
            {
                var dtTable = dataSet.Tables["DataTable"];
                if (dtTable.Columns.Contains("IsCoverRefreshTime"))
                {
                    var iids = new List<string>();
                    foreach (DataRow dtRow in dtTable.Rows)
                    {
                        if (!Convert.ToBoolean(dtRow["IsCoverRefreshTime"]))
                        {
                            iids.Add(dtRow["IID"].ToString());
                        }
                    }
                    if (iids.Count > 0)
                    {
                        string dbExistSql = "select * from DataTable where IID in (" + ConvertToSqlFilterType(iids) + ");";
                        var structTable = GetDataTable(tran, dbExistSql);
                        foreach (DataRow row in structTable.Rows)
                        {
                            DataRow[] source = dtTable.Select("IID = '" + row["IID"].ToString() + "'");
                            if (source.Length > 0)
                            {
                                source[0]["RefreshTimeSpan"] = row["RefreshTimeSpan"];
                            }
                        }
                    }
                }
            }

            //处理覆盖目标线数据
            if (dataSet.Tables.Contains("Chart") && dataSet.Tables.Contains("ChartDynamicYData"))
            {
                // For charts with IsCoverTargetData false, target-line data in ChartDynamicYData
                // is swapped as a whole. The package rows for the chart are removed and the
                // database rows are imported in their place, so a chart with no database rows ends
                // up with none.
                var chartTable = dataSet.Tables["Chart"];
                if (chartTable.Columns.Contains("IsCoverTargetData"))
                {
                    var iids = new List<string>();
                    foreach (DataRow chartRow in chartTable.Rows)
                    {
                        if (!Convert.ToBoolean(chartRow["IsCoverTargetData"]))
                        {
                            iids.Add(chartRow["IID"].ToString());
                        }
                    }
                    if (iids.Count > 0)
                    {
                        string dbExistSql = "select * from ChartDynamicYData where ChartIID in (" + ConvertToSqlFilterType(iids) + ");";
                        var structTable = GetDataTable(tran, dbExistSql);
                        DataTable dataTable = dataSet.Tables["ChartDynamicYData"];
                        foreach (var id in iids)
                        {
                            DataRow[] oldRow = dataTable.Select("ChartIID = '" + id + "'");
                            DataRow[] destRow = structTable.Select("ChartIID = '" + id + "'");
                            if (oldRow.Length > 0)
                            {
                                foreach (var oldr in oldRow)
                                {
                                    // Rows.Remove drops the row from the table outright rather
                                    // than marking it deleted.
                                    dataTable.Rows.Remove(oldr);
                                }
                            }
                            if (destRow.Length > 0)
                            {
                                foreach (var destr in destRow)
                                {
                                    // SetAdded marks the fetched row as Added, and ImportRow
                                    // copies that state, so the imported row carries the Added
                                    // state.
                                    destr.SetAdded();
                                    dataTable.ImportRow(destr);
                                }
                            }
                        }
                    }
                }
            }

            //处理覆盖统计图组合统计图MaxRecCount配置
            if (dataSet.Tables.Contains("Chart") && dataSet.Tables.Contains("ChartPropertyValue"))
            {
                // MaxRecCount follows the same pattern as RefreshTimeSpan, keyed on
                // IsCoverMaxRecCount.
                var chartTable = dataSet.Tables["Chart"];
                if (chartTable.Columns.Contains("IsCoverMaxRecCount"))
                {
                    var iids = new List<string>();
                    foreach (DataRow chartRow in chartTable.Rows)
                    {
                        if (!Convert.ToBoolean(chartRow["IsCoverMaxRecCount"]))
                        {
                            iids.Add(chartRow["IID"].ToString());
                        }
                    }
                    if (iids.Count > 0)
                    {
                        string dbExistSql = "select * from ChartPropertyValue where PropertyName = 'MaxRecCount' and ChartIID in (" + ConvertToSqlFilterType(iids) + ");";
                        var structTable = GetDataTable(tran, dbExistSql);
                        DataTable chartPropertyValue = dataSet.Tables["ChartPropertyValue"];
                        foreach (DataRow row in structTable.Rows)
                        {
                            DataRow[] source = chartPropertyValue.Select("PropertyName = 'MaxRecCount' AND ChartIID = '" + row["ChartIID"].ToString() + "'");
                            if (source.Length > 0)
                            {
                                source[0]["IntValue"] = row["IntValue"];
                            }
                            else
                            {
                                chartPropertyValue.ImportRow(row);
                            }
                        }
                    }
                }
            }

            //覆盖取数表条件
            if (dataSet.Tables.Contains("DataTable") && dataSet.Tables.Contains("TableFilter"))
            {
                // For data tables with IsCoverTableFilter false, non-global table filters
                // (IsGlobal=0) are replaced by those stored in the database, using the same
                // remove-then-import steps as the target-line data. Global filters in the package
                // are not touched.
                var dtTable = dataSet.Tables["DataTable"];
                if (dtTable.Columns.Contains("IsCoverTableFilter"))
                {
                    var iids = new List<string>();
                    foreach (DataRow dtRow in dtTable.Rows)
                    {
                        if (!Convert.ToBoolean(dtRow["IsCoverTableFilter"]))
                        {
                            iids.Add(dtRow["IID"].ToString());
                        }
                    }
                    if (iids.Count > 0)
                    {
                        string dbExistSql = "select * from TableFilter where IsGlobal=0 and DataTableID in (" + ConvertToSqlFilterType(iids) + ");";
                        var structTable = GetDataTable(tran, dbExistSql);
                        DataTable dataTable = dataSet.Tables["TableFilter"];
                        foreach (var iid in iids)
                        {
                            DataRow[] oldRow = dataTable.Select("IsGlobal=0 and DataTableID = '" + iid + "'");
                            DataRow[] destRow = structTable.Select("IsGlobal=0 and DataTableID = '" + iid + "'");
                            if (oldRow.Length > 0)
                            {
                                foreach (var oldr in oldRow)
                                {
                                    dataTable.Rows.Remove(oldr);
                                }
                            }
                            if (destRow.Length > 0)
                            {
                                foreach (var destr in destRow)
                                {
                                    destr.SetAdded();
                                    dataTable.ImportRow(destr);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理取数表组合数据集
        /// </summary>
        public static void ProcessCompositionDataTable(DataSet dataSet, PackageInfo epi, FISqlTransaction tran)
        {
            // Rewrites composition data table SQL so that bracketed table names become table IIDs,
            // then stores the package ID in it. Rows are walked from the last to the first.
            string tableName = "DataTable";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dtTable = dataSet.Tables[tableName];
                for (int i = dtTable.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow dr = dtTable.Rows[i];
                    if (Convert.ToInt32(dr["Type"]) == (int)EDataObjectType.EDOT_CompositionDataTable)
                    {
                        // The DataTableSQL column is read into a DTTableSQL object here and
                        // written back with SetDTTableSQL below.
                        DTTableSQL obj = DataTableSecurity.GetDTTableSQLInfo(Convert.ToString(dr["DataTableSQL"]));
                        List<string> lstTables = new List<string>();
                        // AnalyseSQL fills lstTables with every bracketed name, in order of
                        // appearance.
                        AnalyseSQL(lstTables, obj.DataTableSQL);

                        bool isHas = true;
                        foreach (string tstr in lstTables)
                        {
                            // A name is first matched against the DataTableName of the package's
                            // own data tables, and string.Replace then swaps every "[name]" for
                            // "[IID]". A name listed twice is replaced on its first turn, so the
                            // second turn finds nothing left to swap.
                            DataRow[] destRow = dtTable.Select(string.Format("DataTableName='{0}'", tstr), "datatablename asc");

                            if (destRow.Length > 0)
                            {
                                obj.DataTableSQL = obj.DataTableSQL.Replace("[" + tstr + "]", "[" + Convert.ToString(destRow[0]["IID"]) + "]");
                            }
                            else
                            {
                                // Names not found in the package are looked up in
                                // constructorObject by old object name, the package's constructor
                                // and the construction data table type, with single quotes doubled
                                // for the SQL literal. A name found in neither place stays as it
                                // was.
                                DataTable dataConstructorObject = GetDataTable(tran, "select oldobjectiid from constructorObject where oldobjectname='"
                                    + tstr.Replace("'", "''") + "' and constructor='"
                                    + epi.Contructor.Replace("'", "''")
                                    + "' and ObjectType=" + ((int)EPackageObject.T_ConstructionDataTable).ToString());
                                if (dataConstructorObject.Rows.Count > 0)
                                {
                                    obj.DataTableSQL = obj.DataTableSQL.Replace("[" + tstr + "]", "[" + Convert.ToString(dataConstructorObject.Rows[0]["oldobjectiid"]) + "]");
                                }
                            }

                        }
                        // The package ID is set on every composition row processed, whether or not
                        // any name was replaced.
                        obj.PackageID = epi.PackageID.ToString();
                        if (isHas)
                        {
                            dr["DataTableSQL"] = DataTableSecurity.SetDTTableSQL(obj);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Collects bracketed names recursively. It finds the first '[' and the next ']' after it,
        /// adds the text between them, and recurses on the rest starting at that ']'. For example,
        /// "select * from [A],[B]" adds "A" and then "B". Null or empty input returns null, and
        /// text with no '[' or an unclosed '[' ends the recursion. The pieces are joined again, so
        /// the returned string rebuilds the input.
        /// </summary>
        private static string AnalyseSQL(List<string> lstTables, string strDTSql)
        {
            if (string.IsNullOrEmpty(strDTSql))
            {
                return null;
            }
            int indexPre = strDTSql.IndexOf('[');
            if (indexPre < 0)
            {
                return strDTSql;
            }
            // indexPre is moved past the '[' inside the call, so the search for ']' starts after
            // it and Substring takes only the name; "[]" adds an empty name.
            int indexHou = strDTSql.IndexOf(']', indexPre = indexPre + 1);
            if (indexHou < 0)
            {
                return strDTSql;
            }
            string strtemp = strDTSql.Substring(indexPre, indexHou - indexPre);
            lstTables.Add(strtemp);
            return strDTSql.Substring(0, indexPre) + strtemp + AnalyseSQL(lstTables, strDTSql.Substring(indexHou));
        }

        /// <summary>
        /// 在DT_DRILLDOWN中查找钻取所在的ChartIID，并依据其在Chart中查询Chart的ChartClassIID，
        /// 判断该Chart是否为统计列表类型。
        /// </summary>
        /// <param name="dataSet">包含上钻取信息的DataSet</param>
        /// <param name="drilldownIID">判断条件DrillDownIID</param>
        /// <param name="isListChart">所在的Chart是否为统计列表</param>
        /// <param name="tableName">数据源表名:DrillDown,DrillDownI</param>
        /// <returns>DrillDown所在的Chart的IID</returns>
        private static string FindChartIID(DataSet dataSet, string drilldownIID, ref bool isListChart, string tableName = "DrillDown")
        {
            // Returns the ChartIID of the drill-down row with the given IID. It returns an empty
            // string when the table is missing, when no such row exists, or when a Chart table
            // exists but has no row with that IID. isListChart is set only when the chart row is
            // found, by comparing its upper-cased ChartClassIID with a fixed class GUID.
            string chartIID = "";

            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dtDrilldown = dataSet.Tables[tableName];
                // The filter is set on the table's shared DefaultView and stays in place after the
                // call, so any other reader of this table's DefaultView sees it.
                dtDrilldown.DefaultView.RowFilter = "[IID]='" + drilldownIID + "'";
                if (dtDrilldown.DefaultView.Count > 0)
                {
                    chartIID = Convert.ToString(dtDrilldown.DefaultView[0]["ChartIID"]);
                    // When there is no Chart table, the ChartIID is returned unchecked and
                    // isListChart keeps the caller's value.
                    if (dataSet.Tables.Contains("Chart"))
                    {
                        DataRow[] drs = dataSet.Tables["Chart"].Select("[IID]='" + chartIID + "'");
                        if (drs.Length > 0)
                        {
                            isListChart = Convert.ToString(drs[0]["ChartClassIID"]).ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD";
                        }
                        else
                        {
                            chartIID = "";
                        }
                    }
                }

            }

            return chartIID;
        }
    }
}
