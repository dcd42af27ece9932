using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// What a chart passes to an extended (plug-in, FRPT, FIFRS, daily sales) data table provider
    /// besides the table itself: its fixed filters, the user's table and global filters, the pivots
    /// and fields in use, so the provider can restrict what it loads.
    /// </summary>
    public class LoadDataOtherArgs
    {
        /// <summary>True when the table is loaded for its own preview: no user filters are applied.</summary>
        public bool IsPreviewDT { get; set; }

        /// <summary>User ID (the login name) of the user the data is loaded for.</summary>
        public string LoginUserID { get; set; }

        /// <summary>The chart's fixed filters.</summary>
        public List<ChartFilter> FixedFilter { get; set; }

        /// <summary>The table and global filters that apply to the user.</summary>
        public List<ChartFilter> DTFilter { get; set; }

        public List<ChartPivotStructure> Pivots { get; set; }

        /// <summary>Fields the chart uses.</summary>
        public List<string> UsedFields { get; set; }

        /// <summary>The chart's X axes, whose fields the data is grouped by.</summary>
        public List<ChartX> ChartXs { get; set; }

        /// <summary>Filters on data sources, by data source kind (e.g. "department", "location").</summary>
        public Dictionary<string, string> DataSourceFilters { get; set; }
    }
}
