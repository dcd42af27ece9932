/*
 * Works out the URL parameter values sent when a user drills down from a chart, and keeps an
 * alert's linked SubscribeMessage rows in step with the alert. The public
 * GetUrlParamsWhileDrillDown gets three caption-field maps from UniversalDataOP.
 * CalcDrillDownExpression then evaluates every non-empty ParamExpression against the clicked X, Z,
 * Y and pivot values and writes each result back into the parameter object. After that, the
 * protected overload builds one map per drill-down URL, giving each parameter its text through the
 * bracket-token substitution in GetRelationStringForUrlDrilldown. AlertOP inserts, reloads,
 * deletes and replaces those rows inside the transaction its caller passes in.
 */
using Zenlanix.ServiceModel;
using Newtonsoft.Json;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.DataTableProvider;
using Zenlanix;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Xml.Linq;

using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.DataTableProvider;
using Zenlanix;
using Zenlanix.Data;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Zenlanix;
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC;
    using Enumeration = FI.FIC.Contracts.DataObjects.Enumeration;
    using System.Runtime.Serialization.Formatters.Binary;


    /// <summary>
    /// Holds no fields; each call works only on the objects passed in, although it does change the
    /// ParamExpression values inside them.
    /// </summary>
    public class ChartOperation
    {
        public Dictionary<Guid, Dictionary<string, string>> GetUrlParamsWhileDrillDown(FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown otherArgs,string languageCode,string userIID)
        {
            // The three caption maps are built once and handed to both steps, so expression
            // evaluation and URL building use the same field-to-variable mapping.
            var xzCaptionField = UniversalDataOP.GetCaptionFieldXZ(otherArgs);
            var yCaptionField = UniversalDataOP.GetCaptionFieldY(otherArgs);
            var pivotCaptionField = UniversalDataOP.GetCaptionFieldPivot(otherArgs);
            // Must run before the overload below, because it overwrites ParamExpression in place
            // and the overload reads the rewritten text.
            this.CalcDrillDownExpression(otherArgs, xzCaptionField, yCaptionField, pivotCaptionField,languageCode);
            return this.GetUrlParamsWhileDrillDown(otherArgs, xzCaptionField, yCaptionField, pivotCaptionField,userIID);
        }

        /// <summary>
        /// 计算表达式中的值
        /// </summary>
        protected void CalcDrillDownExpression(FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown otherArgs, Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField, Dictionary<string, string> pivotCaptionField, string languageCode)
        {
            // Any exception that escapes is rethrown by the final catch, either as the FIException
            // it already is or wrapped in a new one.
            try
            {
                var chart = otherArgs.OriginalChartData.ChartItem;
                bool isScreatterOrBubble = false;
                ChartY chartY = null;
                // True only when the X/Z, Y and pivot caption maps are all empty; it chooses the
                // simpler evaluation path for the Y values and for each parameter further down.
                bool noCaptionField = xzCaptionField.Count <= 0 && yCaptionField.Count <= 0 && !(pivotCaptionField.Count > 0);
                if (chart == null)
                {
                    try {
                        // When the input carries no chart item, the chart is loaded by ChartIID.
                        // Any failure is swallowed, which leaves the flag false and chartY null.
                        var chartItem = ChartManager.GetChartItem(otherArgs.DrillDown.ChartIID.ToString(),otherArgs.UserIID, languageCode);
                        // The flag is set by comparing the chart class IID with a fixed
                        // identifier, ignoring case. When it is set, the first SXS entry is kept
                        // as chartY for the Y mapping step.
                        isScreatterOrBubble = string.Equals(chartItem.ChartClassIID , "3E47D021-F7E6-42EC-96E3-C4626C7E176B", StringComparison.OrdinalIgnoreCase);
                        if (isScreatterOrBubble) { 
                            var scatterPlotChart = chartItem as ScatterPlotChart;
                            if (scatterPlotChart != null)
                                chartY = scatterPlotChart.SXS[0];
                        }
                    }
                    catch {
                    }
                }
                else {
                    isScreatterOrBubble = string.Equals(chart.ChartClassIID , "3E47D021-F7E6-42EC-96E3-C4626C7E176B", StringComparison.OrdinalIgnoreCase);
                    if (isScreatterOrBubble)
                    {
                        chartY = chart.SXS[0];
                    }
                }
                // Only URLs that have at least one non-empty ParamExpression are kept. If none are
                // left, nothing is evaluated or rewritten.
                var drillDownUrls = otherArgs.DrillDown.DrilldownUrl.Where(
                   it => { foreach (var paramValue in it.UrlParams) { if (!String.IsNullOrEmpty(paramValue.ParamExpression)) { return true; } } return false; }
               ).ToList();
                if (drillDownUrls.Count == 0)
                    return;

                // Every key in mapVal is lowercased, and the expression context lowercases the
                // names it looks up, so variable names match without regard to case.
                Func<string, string> MakeKey = key => key.ToLower();

                Dictionary<string, object> mapVal = new Dictionary<string, object>();

                //加入外部参数
                if (otherArgs.Parameters != null)
                {
                    foreach (var kv in otherArgs.Parameters)
                    {
                        // External parameters are stored first, so any chart value that maps to
                        // the same lowercased key overwrites them.
                        mapVal[MakeKey(kv.Key)] = kv.Value;
                    }
                }

                var data = otherArgs.OriginalChartData;
                #region Caption类处理
                //XZCaption
                if ((data.XValues != null && data.XValues.Count > 0) || (data.ZValues != null && data.ZValues.Count > 0))
                {
                    //变量名，键：对应的列的字段名，值：对应的变量名
                    Dictionary<string, List<string>> columnDict = xzCaptionField.GroupBy(kv => MakeKey(kv.Value)).ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    // columnDict groups the caption entries by their lowercased value, the column
                    // field name, so one column can feed several variable names. For example,
                    // {"a":"Region","b":"region"} gives "region" → ["a","b"].
                    List<string> items;
                    if (data.XValues != null)
                    {
                        foreach (var kv in data.XValues)
                        {
                            if (columnDict.TryGetValue(MakeKey(kv.Key), out items))
                            {
                                foreach (string name in items)
                                {
                                    // Each variable gets the full name that MakeFullName builds
                                    // with source X, or ScatterYValue when the flag is set. When a
                                    // selected X value exists, a second key built with the extra
                                    // true argument holds it.
                                    mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, isScreatterOrBubble ? Enumeration.EDrilldownSrc.ScatterYValue : Enumeration.EDrilldownSrc.X))] = kv.Value;
                                    if (!String.IsNullOrEmpty(data.SelectedXValue))
                                        mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, isScreatterOrBubble ? Enumeration.EDrilldownSrc.ScatterYValue : Enumeration.EDrilldownSrc.X, true))] = data.SelectedXValue;
                                }
                            }
                        }
                    }
                    if (data.ZValues != null)
                    {
                        foreach (var kv in data.ZValues)
                        {
                            if (columnDict.TryGetValue(MakeKey(kv.Key), out items))
                            {
                                foreach (string name in items)
                                {
                                    // Same as the X loop, but with source ZValue and
                                    // SelectedZValue.
                                    mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, Enumeration.EDrilldownSrc.ZValue))] = kv.Value;
                                    if (!String.IsNullOrEmpty(data.SelectedZValue))
                                        mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, Enumeration.EDrilldownSrc.ZValue, true))] = data.SelectedZValue;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 度量
                //替换度量
                if (yCaptionField != null && data.YSValues != null && data.YSValues.Count > 0)
                {
                    // Groups the Y caption entries by lowercased column name, the same way as for
                    // X/Z, so each clicked measure can set several variables.
                    Dictionary<string, List<string>> columnDict = yCaptionField.GroupBy(kv => MakeKey(kv.Value)).ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> items;
                    if (data.YSValues != null)
                    {
                        foreach (var kv in data.YSValues)
                        {
                            //若图表无pivot时不作处理，否则SYS数据会添加"-Y"后缀，表达式求值会出错
                            if (noCaptionField)
                            {
                                // With no caption fields, the key is built with source Y and then
                                // every "-y" is removed from the lowercased text, so expressions
                                // reach the measure by its plain name.
                                string ystr = MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(kv.Key, Enumeration.EDrilldownSrc.Y));
                                ystr = ystr.ToLower().Replace("-y", "");
                                mapVal[ystr] = kv.Value;
                            }
                            else if (columnDict.TryGetValue(MakeKey(kv.Key), out items))
                            {
                                // On the flagged chart path, a variable whose name equals chartY's
                                // IID is stored under chartY's FieldName with source X. Every
                                // other variable is stored under its own name with source Y.
                                foreach (string name in items)
                                {
                                    //SCATTERPLOT      
                                    if (isScreatterOrBubble && string.Equals(name, ((ChartXYZ)chartY).IID.ToString(), StringComparison.OrdinalIgnoreCase))
                                        mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(((ChartXYZ)chartY).FieldName, Enumeration.EDrilldownSrc.X))] = kv.Value;
                                    else
                                        mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, Enumeration.EDrilldownSrc.Y))] = kv.Value;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Pivot
                if (pivotCaptionField != null && pivotCaptionField.Count > 0 && data.PivotValues != null && data.PivotValues.Count > 0)
                {
                    // Here the grouping uses the key, the pivot IID, so each list holds only that
                    // same key, which is then used as the variable name.
                    Dictionary<string, List<string>> columnDict = pivotCaptionField.GroupBy(kv => MakeKey(kv.Key)).ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
                    List<string> items;
                    //替换SelectedPivot
                    foreach (var pivot in data.PivotValues)
                    {
                        if (columnDict.TryGetValue(MakeKey(pivot.PivotIID.ToString()), out items))
                        {
                            foreach (string name in items)
                            {
                                // Only the first selected value of a pivot is exposed to
                                // expressions; a pivot with no values maps to null.
                                mapVal[MakeKey(FI.FIC.Contracts.DataObjects.BaseObject.DrillDownPivot.MakeFullName(name, Enumeration.EDrilldownSrc.PivotValue))] = pivot.PValue.FirstOrDefault();
                            }
                        }
                    }
                }
                #endregion

                // Variables are resolved by lowercasing the name and looking it up in mapVal.
                // Unknown names return null rather than raising an error.
                var context = new ExpressionContext((c, name) =>
                {
                    object value;
                    if (mapVal.TryGetValue(MakeKey(name), out value))
                        return value;
                    return null;
                });

                // Each ParamExpression is overwritten on the DrillDown objects held by otherArgs.
                // A failure on one parameter is swallowed and leaves that expression as it was.
                foreach (var item in drillDownUrls)
                {
                    foreach (var param in item.UrlParams)
                    {
                        if (!String.IsNullOrEmpty(param.ParamExpression))
                        {
                            try
                            {
                                if (noCaptionField)
                                {
                                    try
                                    {
                                        // With isMessage set to true, a failed evaluation gives
                                        // back the input text unchanged, which the comparison
                                        // below picks up.
                                        var expstr = GetParamExpression(param.ParamExpression, context, true);
                                        // If the text came back unchanged, the name is taken from
                                        // after the first "[" and, when a "]" is present, the last
                                        // character is dropped. For example, "[Sales]" gives
                                        // "Sales", and if YSValues has that key, its value
                                        // replaces the expression.
                                        if (string.Equals(expstr, param.ParamExpression, StringComparison.OrdinalIgnoreCase))
                                        {
                                            string varname = "";
                                            if (!string.IsNullOrEmpty(param.ParamExpression))
                                            {
                                                int index = param.ParamExpression.IndexOf("[");
                                                if (index >= 0)
                                                {
                                                    varname = param.ParamExpression.Substring(index + 1);
                                                }
                                                index = varname.LastIndexOf("]");
                                                if (index >= 0 && index < varname.Length)
                                                {
                                                    varname = varname.Substring(0, varname.Length - 1);
                                                }
                                                if (otherArgs.OriginalChartData.YSValues.ContainsKey(varname))
                                                {
                                                    param.ParamExpression = otherArgs.OriginalChartData.YSValues[varname];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            param.ParamExpression = expstr;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    // With isMessage set to false, an expression that fails and is
                                    // one whole bracket token, such as "[x-x]", becomes an empty
                                    // string.
                                    string exp = GetParamExpression(param.ParamExpression, context, false);
                                    param.ParamExpression = exp;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }

            }
            catch (Exception error)
            {
                // An FIException is rethrown as it is; any other exception is wrapped with a fixed
                // code and its own message.
                throw error as Zenlanix.FIException ?? FIError.Exception(1694654544, error.Message, error);
            }
        }
        /// <summary>
        /// A List&lt;string&gt; result gives its first item, or "" when the list is empty; any
        /// other result goes through ToString, and a null result throws and so falls into the
        /// catch. On failure the input is returned unchanged, unless isMessage is false and the
        /// text starts with "[" and ends with "]". In that case it returns "", so "[abc]" gives ""
        /// but "a+[b]" is kept.
        /// </summary>
        private string GetParamExpression(string expression, ExpressionContext context,bool isMessage) {
                try
                {
                    var value = context.Eval(expression);
                    if (value is List<string>) {
                        var list = value as List<string>;
                        expression = list.Count > 0 ? list[0] : "";
                    }
                    else { 
                        expression = value.ToString();
                    }
                }
                catch {
                    if (!isMessage && expression != null)
                    {
                        var i1 = expression.IndexOf("[");
                        var i2 = expression.LastIndexOf("]");
                        if (i1 == 0 && i2 == (expression.Length - 1))
                        {
                            expression = "";
                        }
                    }
                }
            return expression;
        }
        /// <summary>
        /// 获取下钻的URL参数组
        /// </summary>
        /// <param name="otherArgs"></param>
        /// <returns></returns>
        protected Dictionary<Guid, Dictionary<string, string>> GetUrlParamsWhileDrillDown(FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown otherArgs, 
            Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField, Dictionary<string, string> pivotCaptionField,string userIID)
        {
            // Keyed by each URL's IID parsed as a Guid. A malformed IID makes the Guid constructor
            // throw, and a repeated IID makes Add throw.
            Dictionary<Guid, Dictionary<string, string>> urlMap = new Dictionary<Guid, Dictionary<string, string>>();
            if (otherArgs.DrillDown != null)
            {
                foreach (FI.FIC.Contracts.DataObjects.BaseObject.DrilldownForUrl url in otherArgs.DrillDown.DrilldownUrl)
                {
                    List<string> urlParams = new List<string>();
                    Dictionary<string, string> optionalParam = new Dictionary<string, string>();
                    foreach (FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues item in url.UrlParams)
                    {
                        // The returned map holds one list with the substituted text, and that
                        // list's first string becomes the parameter value. A lookup of the raw
                        // expression in otherArgs.Parameters is used when the map is empty.
                        Dictionary<List<string>, object> retValueList = GetRelationStringForUrlDrilldown(otherArgs, item, xzCaptionField, yCaptionField, pivotCaptionField, userIID);
                        if (retValueList != null && retValueList.Count > 0)
                        {
                            urlParams = retValueList.FirstOrDefault().Key;
                        }
                        else if (otherArgs.Parameters != null && item.ParamExpression != null && otherArgs.Parameters.TryGetValue(item.ParamExpression, out object value))
                        {
                            urlParams.Add(Convert.ToString(value));
                        }
                        // Each parameter name must be unique within a URL, because Add throws on a
                        // duplicate. A parameter with no value gets "".
                        optionalParam.Add(item.ParamName, urlParams.Count > 0 ? urlParams[0] : "");
                    }
                    // URLs with a null IID are left out of the result, even though their
                    // parameters were still worked out.
                    if (url.IID != null)
                    {
                        urlMap.Add(new Guid(url.IID), optionalParam);
                    }
                }
            }
            return urlMap;
        }
        /// <summary>
        /// 获取生成URL参数
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected Dictionary<List<string>, object> GetRelationStringForUrlDrilldown(FI.FIC.Contracts.DataObjects.BLObject.ChartDataInputDrillDown otherArgs, FI.FIC.Contracts.DataObjects.BaseObject.DrilldownUrlParamValues dupv, Dictionary<string, string> xzCaptionField, Dictionary<string, string> yCaptionField, Dictionary<string, string> pivotCaptionField,string userIID)
        {
            // The result is a one-entry dictionary whose key is a list holding the final text and
            // whose value is null.
            Dictionary<List<string>, object> retValue = new Dictionary<List<string>, object>();
            List<string> retStr = new List<string>();
            string varName;
            // A null expression is treated as "", which matches neither branch below and ends up
            // as an empty parameter.
            string analyzeMolecular = dupv.ParamExpression ?? "";
            if (analyzeMolecular.Contains("[") && analyzeMolecular.Contains("]"))
            {
                // Matching and replacing work on a lowercased copy, so any text around the
                // substituted tokens comes out lowercased.
                string strLower = dupv.ParamExpression.ToLower();
                // For a chart whose class matches this fixed identifier and whose expression has
                // no pivot token, "-y" is put before the first "]". So "[sales]" becomes
                // "[sales-y]" and is then matched against YSValues.
                if (otherArgs.OriginalChartData.ChartItem != null && otherArgs.OriginalChartData.ChartItem.ChartClassIID.ToString().ToUpper() == "0C0D543E-C659-4E9F-B408-CE9392A495AD" && !strLower.Contains("-pivot]"))//如果是散点图 -pivot  替换成-y
                {
                    int pIndex = strLower.IndexOf(']');
                    if (pIndex >= 0)
                    {
                        strLower = strLower.Substring(0, pIndex) + "-y" + strLower.Substring(pIndex);
                    }
                }
                analyzeMolecular = strLower;
                // For each token kind, only the first key found in the expression is replaced,
                // though every place that token occurs is replaced. For example, in "[a-x]+[b-x]"
                // only "[a-x]" is replaced.
                if (strLower.Contains("-y]") && otherArgs.OriginalChartData.YSValues != null)
                {
                    foreach (string it in otherArgs.OriginalChartData.YSValues.Keys)
                    {
                        varName = "[" + it.ToLower() + "-y]";
                        if (strLower.Contains(varName))
                        {
                            analyzeMolecular = analyzeMolecular.Replace(varName, otherArgs.OriginalChartData.YSValues[it]);
                            break;
                        }
                    }
                }
                if (strLower.Contains("-pivot]") && otherArgs.OriginalChartData.PivotValues != null)
                {
                    foreach (var it in otherArgs.OriginalChartData.PivotValues)
                    {
                        varName = "[" + it.PivotIID.ToString().ToLower() + "-pivot]";
                        if (strLower.Contains(varName))
                        {
                            // Joins all the selected pivot values with commas: ["A","B"] first
                            // builds ",A,B", and the leading comma is then cut to give "A,B". No
                            // values give "".
                            string selectValue = "";
                            foreach (string sv in it.PValue)
                            {
                                selectValue = selectValue + "," + sv;
                            }
                            if (selectValue != "") {
                                selectValue = selectValue.Substring(1);
                            }
                            analyzeMolecular = analyzeMolecular.Replace(varName, selectValue);
                            break;
                        }
                    }
                }
                if (strLower.Contains("-x]") && otherArgs.OriginalChartData.XValues != null)
                {
                    foreach (string it in otherArgs.OriginalChartData.XValues.Keys)
                    {
                        varName = "[" + it.ToLower() + "-x]";
                        if (strLower.Contains(varName))
                        {
                            analyzeMolecular = analyzeMolecular.Replace(varName, otherArgs.OriginalChartData.XValues[it]);
                            break;
                        }
                    }
                }
                if (strLower.Contains("-z]") && otherArgs.OriginalChartData.ZValues != null)
                {
                    foreach (string it in otherArgs.OriginalChartData.ZValues.Keys)
                    {
                        varName = "[" + it.ToLower() + "-z]";
                        if (strLower.Contains(varName))
                        {
                            analyzeMolecular = analyzeMolecular.Replace(varName, otherArgs.OriginalChartData.ZValues[it]);
                            break;
                        }
                    }
                }
            }
            else if (SystemParamDateProcess.IsSysparamFormula(analyzeMolecular))
            {
                // A system parameter formula is worked out in the time zone of the user named by
                // userIID, using the original text of the expression rather than the lowercased
                // copy.
                var UserTimeZone = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);
                analyzeMolecular = SystemParamDateProcess.ProcessSysparamFormula(dupv.ParamExpression, UserTimeZone);
            }
            //把传入的@all表达式设置为空;
            if (analyzeMolecular.ToLower().Contains("@all"))
            {
                // Removes "@all" in any case, but also lowercases the whole text: "X@ALL" becomes
                // "x", and "@all" alone becomes "".
                analyzeMolecular = analyzeMolecular.ToLower().Replace("@all", "");
            }

            retStr.Add(analyzeMolecular);
            retValue.Add(retStr, null);
            return retValue;
        }
    }
    /// <summary>
    /// Declares no members; all of its behaviour comes from CustomizableChartOP.
    /// </summary>
    public class FRPTOP : CustomizableChartOP
    {
    }
    /// <summary>
    /// Adds the handling of an alert's SubscribeMessage rows to the add, delete, get and modify
    /// hooks of the base chart operations. Each hook calls the base method first.
    /// </summary>
    public class AlertOP : CustomizedChartOP
    {
        /// <summary>
        /// The entity must be an Alert, or the cast throws. Each message gets a new IID and the
        /// alert's IID before it is inserted inside the caller's transaction.
        /// </summary>
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            Alert alert = (Alert)entity;
            if (alert.SubscribeMessages != null)
            {
                foreach (SubscribeMessage item in alert.SubscribeMessages)
                {
                    item.IID = System.Guid.NewGuid().ToString();
                    item.ChartIID = entity.IID;
                    Save_SubscribeMessage(tran, item);
                }
            }
        }

        private static void Save_SubscribeMessage(FIDbTransaction tran, SubscribeMessage tempitem)
        {
            // The values go in as {0}, {1} and {2} arguments to ExecSQL: the MessageID column gets
            // MessageIID and the ChartID column gets ChartIID.
            tran.ExecSQL("insert into  SubscribeMessage(IID,MessageID,ChartID) values({0},{1},{2})",
                tempitem.IID, tempitem.MessageIID, tempitem.ChartIID);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            // Sends the call on to the key overload, so deleting by entity or by key removes both
            // the base information and the messages.
            OtherInformationDelete(tran, entity.IID);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            DeleteSubscribeMessage(tran, key);

        }
        
        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            Alert alert = (Alert)entity;
            // Replaces the alert's list with every row whose ChartID matches. This read goes
            // through the shared FICDbAccess and not through a transaction.
            alert.SubscribeMessages = ManagerBase.FICDbAccess.GetObjectsBySQL<SubscribeMessage>("select * from SubscribeMessage where ChartID={0}", alert.IID).ToList();
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            // Modify replaces everything: all existing rows are deleted and the current list is
            // inserted again with new IIDs, so message IIDs change on every save.
            DeleteSubscribeMessage(tran, entity.IID);
            Alert alert = (Alert)entity;
            if (alert.SubscribeMessages != null)
            {
                foreach (SubscribeMessage item in alert.SubscribeMessages)
                {
                    item.IID = System.Guid.NewGuid().ToString();
                    item.ChartIID = entity.IID;
                    Save_SubscribeMessage(tran, item);
                }
            }
        }
        private void DeleteSubscribeMessage(FIDbTransaction tran, string chartIID)
        {
            // Removes every SubscribeMessage row linked to the chart within the given transaction.
            tran.ExecSQL("delete from SubscribeMessage where ChartID={0}", chartIID);
        }       
    }
}
