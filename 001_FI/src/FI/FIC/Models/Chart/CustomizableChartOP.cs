/*
 * Persists and loads the extra parts of a customizable chart (drill-downs, filters, pivots with
 * their sorts, Y series and parameter values) inside the transaction passed in by the base chart
 * operations. Add writes every part after the base step has run. Modify deletes the chart's parts
 * through DeleteChartByIID and then writes them again, so each save replaces the stored set. Get
 * reads the parts back in OrderIndex order and attaches each pivot's sorts. AlterIID gives every
 * part a new GUID tied to the chart's current IID, and SaveCheck rejects repeated Y captions or
 * fields.
 */
namespace FI.FIC.Models.Chart
{
    using FI.FIC.Contracts.DataObjects;
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using Zenlanix.Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.ServiceModel.Channels;
    using ChartXYZFlag = FI.FIC.Contracts.DataObjects.Chart.ChartXYZFlag;

    public abstract class CustomizableChartOP : ChartBaseOP
    {
        /// <summary>
        /// Runs the base step first, then writes each collection keyed by chart.IID; the cast
        /// throws InvalidCastException if the entity is not a CustomizableChart.
        /// </summary>
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            CustomizableChart chart = (CustomizableChart)entity;
            UniversalDataOP.AddDrillDowns(tran, chart.DrillDowns, chart.IID);
            UniversalDataOP.AddFilters(tran, chart.Filters, chart.IID);
            UniversalDataOP.AddPivots(tran, chart.IID, chart.Pivots);
            UniversalDataOP.AddYS(tran, chart.IID, chart.YS);
            UniversalDataOP.AddParamValues(tran, chart.IID, chart.ParamValues);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationDelete(tran, entity);
            this.DeleteChartByIID(tran, entity.IID.ToString());
        }

        /// <summary>
        /// Same cleanup as the entity overload, for callers that hold only the chart key as a
        /// string.
        /// </summary>
        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            this.DeleteChartByIID(tran, key);
        }

        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            CustomizableChart chart = (CustomizableChart)entity;
            chart.Filters = UniversalDataOP.GetChartFilters(chart.IID.ToString());
            // Y series are the ChartXYZ rows whose flag is ChartXYZFlag.Y, returned in OrderIndex
            // order so the series keep their saved sequence.
            List<ChartY> objectsBySQL = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartY>("select * from ChartXYZ where ChartIID={0} and XYZFlag={1} order by OrderIndex", new object[] { chart.IID, ChartXYZFlag.Y }).ToList<ChartY>();
            chart.YS = objectsBySQL;
            List<ChartPivotStructure> list2 = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartPivotStructure>("select * from ChartPivot where ChartIID={0} order by OrderIndex", new object[] { chart.IID }).ToList<ChartPivotStructure>();
            // With no pivot rows the sort query is skipped, which also avoids an empty in() list,
            // and chart.Pivots keeps whatever value it already had.
            if (list2.Count > 0)
            {
                string[] array = (from m in list2 select m.IID.ToString()).ToArray<string>();
                // Builds one parameterised query for all pivots: {0} is the chart IID and {1}..{n}
                // are the pivot IIDs. For pivots p1 and p2, sortHolders is {1},{2}, sortArgs is
                // chartIID, p1, p2, and the SQL ends with in({1},{2}).
                object[] sortArgs = new object[array.Length + 1];
                string[] sortHolders = new string[array.Length];
                sortArgs[0] = chart.IID;
                for (int k = 0; k < array.Length; k++)
                {
                    sortHolders[k] = "{" + (k + 1) + "}";
                    sortArgs[k + 1] = array[k];
                }
                List<ChartSort> source = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartSort>("select * from ChartSort where ChartIID={0} and ObjectIID in(" + string.Join(",", sortHolders) + ")", sortArgs).ToList<ChartSort>();
                using (List<ChartPivotStructure>.Enumerator enumerator = list2.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ChartPivotStructure pi = enumerator.Current;
                        // Splits the single sort result by owning pivot and orders each pivot's
                        // sorts by OrderIndex; a pivot with no matching rows gets an empty list.
                        pi.Sorts = (from m in source
                            where m.ObjectIID.Equals(pi.IID)
                            select m).OrderBy<ChartSort, int>(m => m.OrderIndex).ToList<ChartSort>();
                    }
                }
                chart.Pivots = list2;
            }
            chart.DrillDowns = UniversalDataOP.GetChartDrillDowns(chart.IID.ToString());
            chart.ParamValues = UniversalDataOP.GetChartParaValues(chart.IID.ToString());
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            CustomizableChart chart = (CustomizableChart)entity;
            // Clears every stored part first so that items removed from the chart in memory do not
            // survive in the database; the Add calls then write the current set.
            this.DeleteChartByIID(tran, chart.IID.ToString());
            UniversalDataOP.AddDrillDowns(tran, chart.DrillDowns, chart.IID);
            UniversalDataOP.AddFilters(tran, chart.Filters, chart.IID);
            UniversalDataOP.AddPivots(tran, chart.IID, chart.Pivots);
            UniversalDataOP.AddYS(tran, chart.IID, chart.YS);
            UniversalDataOP.AddParamValues(tran, chart.IID, chart.ParamValues);
        }

        protected CustomizableChartOP()
        {
        }

        public override void AlterIID(ChartItem entity, string oldIID)
        {
            CustomizableChart customizableChart = (CustomizableChart)entity;
            // Index of the current default drill-down, taken before the loop below gives
            // drill-downs new IIDs; if none matches, it stays 0 and the first drill-down becomes
            // the default.
            int num = 0;
            if (customizableChart.DrillDowns != null)
            {
                for (int j = 0; j < customizableChart.DrillDowns.Count; j++)
                {
                    if (customizableChart.DrillDowns[j].IID == customizableChart.DefaultDrillDown)
                    {
                        num = j;
                        break;
                    }
                }
            }
            base.AlterIID(entity, oldIID);
            if (customizableChart.YS != null)
            {
                foreach (ChartY chartY in customizableChart.YS)
                {
                    chartY.IID = Guid.NewGuid().ToString();
                    chartY.ChartIID = customizableChart.IID;
                }
            }
            if (customizableChart.Filters != null)
            {
                foreach (ChartFilter filter in customizableChart.Filters)
                {
                    filter.IID = Guid.NewGuid().ToString();
                    filter.ChartIID = customizableChart.IID;
                }
            }
            if (customizableChart.Pivots != null)
            {
                foreach (ChartPivotStructure pivotStructure in customizableChart.Pivots)
                {
                    pivotStructure.IID = Guid.NewGuid().ToString();
                    pivotStructure.ChartIID = customizableChart.IID;
                }
            }
            if (customizableChart.DrillDowns != null)
            {
                foreach (ChartDrillDown drillDown in customizableChart.DrillDowns)
                {
                    drillDown.IID = Guid.NewGuid().ToString();
                    drillDown.ChartIID = customizableChart.IID;
                }
                // Re-points the default at the same position under its new IID. With drill-downs
                // a, b, c and default b, num is 1 and DefaultDrillDown becomes b's new GUID.
                if (customizableChart.DrillDowns.Count > 0)
                {
                    customizableChart.DefaultDrillDown = customizableChart.DrillDowns[num].IID;
                }
            }
            if (customizableChart.ParamValues != null)
            {
                foreach (ChartParamValue paramValue in customizableChart.ParamValues)
                {
                    paramValue.IID = Guid.NewGuid().ToString();
                    paramValue.ChartIID = customizableChart.IID;
                }
            }
        }

        public override void SaveCheck(ChartItem entity)
        {
            base.SaveCheck(entity);
            CustomizableChart chart = (CustomizableChart)entity;
            // Compares every pair once (i < j), so n Y series cost n(n-1)/2 checks; the first
            // clash throws and stops the check.
            if (chart.YS != null)
            {
                for (int i = 0; i < chart.YS.Count; i++)
                {
                    for (int j = i + 1; j < chart.YS.Count; j++)
                    {
                        if (chart.YS[i].Caption == chart.YS[j].Caption)
                        {
                            throw new Exception(string.Format("The chart Y caption--{0} repeat.", chart.YS[j].Caption));
                        }
                        // Repeated fields are rejected only when both series are field-based, the
                        // chart class is not a column-line one and the field name is non-empty.
                        // For example, two field series on Sales pass on a column-line chart but
                        // throw on any other chart class.
                        if ((((chart.YS[i].YType == ChartYType.ChartYType_AsField) && (chart.YS[j].YType == ChartYType.ChartYType_AsField)) && !ChartClassDefines.IsColumnLine(chart.ChartClassIID)) && (!string.IsNullOrEmpty(chart.YS[i].FieldName) && (chart.YS[i].FieldName == chart.YS[j].FieldName)))
                        {
                            throw new Exception(string.Format("The chart Y field--{0} repeat.", chart.YS[j].FieldName));
                        }
                    }
                }
            }
        }

        public override DataTable GetTargetData(ChartItem entity)
        {
            // Customizable charts supply no target data here; callers get null.
            return null;
        }

        /// <summary>
        /// Null input yields a one-item list holding item.DefaultValue and leaves MultiSelect
        /// unchanged. Otherwise each non-null entry is split on commas, and the pieces are merged
        /// and de-duplicated. MultiSelect is set when more than one value remains, so ["a,b", "b",
        /// null] gives a, b and MultiSelect true. IDictionary.Add rejects a pivot that is already a
        /// key.
        /// </summary>
        private void AddPivotInCollection(IDictionary<ChartPivotStructure, List<string>> pivots, ChartPivotStructure item, List<string> value)
        {
            List<string> list = value;
            if (list == null)
            {
                list = new List<string> { item.DefaultValue };
            }
            else
            {
                list = new List<string>();
                foreach (string str in value)
                {
                    if (str != null)
                    {
                        List<string> list2 = (from m in str.Split(new char[] { ',' }) select m).ToList<string>();
                        if (list2.Count > 0)
                        {
                            list.AddRange(list2);
                        }
                    }
                }
                list = list.Distinct<string>().ToList<string>();
                item.MultiSelect = list.Count > 1;
            }
            pivots.Add(item, list);
        }

        private void AddPivotInCollection(IDictionary<ChartPivotStructure, string> pivots, ChartPivotStructure item, string value)
        {
            string key = value;
            if (string.IsNullOrEmpty(key))
            {
                key = item.DefaultValue;
            }
            if (string.IsNullOrEmpty(key))
            {
                key = "";
            }
            if (item.NotShowALL == 1)
            {
                pivots.Add(item, key.Equals("@all", StringComparison.CurrentCultureIgnoreCase) ? "@First" : key);
            }
            else
            {
                pivots.Add(item, key);
            }
        }

        private void DeleteChartByIID(FIDbTransaction tran, string IID)
        {
            UniversalDataOP.DeleteChartFilters(tran, IID);
            UniversalDataOP.DeleteDrillDowns(tran, IID);
            // ChartPivotData rows are removed first because their subquery reads ChartPivot, which
            // the next statement empties. Only the Y rows of ChartXYZ ({1} is 1) are cleared here,
            // along with UserChartInfo rows whose InfoType is below 2.
            tran.ExecSQL("delete from ChartPivotData where PivotIID in (select IID from ChartPivot where ChartIID={0});\r\n                delete from ChartPivot where ChartIID={0};\r\n                delete from ChartXYZ where ChartIID={0} and XYZFlag={1};\r\n                delete from ChartSort where ChartIID={0};\r\n                delete from UserChartInfo where ChartIID={0} and InfoType<2", new object[] { IID, 1 });
        }
    }
}
