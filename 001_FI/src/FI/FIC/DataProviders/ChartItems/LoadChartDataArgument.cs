/*
 * Declares two plain data carriers with no logic: LoadChartDataParameter groups a refresh flag, a
 * parameter list and a table-provider filter, and LoadChartDataArgument bundles a chart structure
 * with drill-down, pivot, filter, selection and locale settings for loading chart data. Callers
 * set properties directly; nothing is validated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;
using FI.FIC.DataProviders.DataTableProvider;
using Newtonsoft.Json;

namespace FI.FIC.DataProviders.ChartItems
{
    public class LoadChartDataParameter
    {
        public bool RefreshNow { get; set; }

        /// <summary>
        /// Created once and exposed only through a getter, so callers change entries in place but
        /// cannot replace or null the list.
        /// </summary>
        private readonly List<FParameter> _Parameters = new List<FParameter>();
        public List<FParameter> Parameters => _Parameters;

        public FDataTableProviderFilter Filter { get; set; }
    }

    /// <summary>
    /// With no member-serialization mode given, Newtonsoft.Json serializes every public property
    /// below, including the DataTable.
    /// </summary>
    [JsonObject]
    public class LoadChartDataArgument
    {
        public BaseChartStructure Item { get; set; }
        public bool RefreshDataImmediate { get; set; }     
        public bool IsDrilldownChart { get; set; }
        public bool IsPreview { get; set; }

        public List<PivotValue> PivotValues { get; set; }
        public List<ChartFilter> Filter { get; set; } 
        public DataTable TargetYData { get; set; }
        public Guid YIID { get; set; }
        public Guid ThisSelectedY { get; set; }
        public HierarchyParameter SelectedX { get; set; }
        public HierarchyParameter SelectedZ { get; set; }

        public int TimeZoneOffset { get; set; }
        public string LangaugeID { get; set; }


        public ChartDrillDown DrillDown { get; set; }
        
        public DrillDownParameter OriginalChartData{ get; set; }
        public Dictionary<string, object> parameters{ get; set; }

        public bool PivotOrSelectedYChanged { get; set; }

        public string StrFRPTRoot { get; set; }        
        public bool IsDrilldownRefresh { get; set; }
    }
}
