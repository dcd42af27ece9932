using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Base of the results a chart query returns: the chart's identity, pivots and the user's own settings.
    /// </summary>
    [Serializable]
    public class ChartResultBase
    {
        public string IID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        /// <summary>Name of the chart class (kind of chart), as the export uses it.</summary>
        public string ClassName { get; set; }
        /// <summary>IID of the chart class (kind of chart).</summary>
        public string ClassIID { get; set; }
        public Pivot[] Pivots { get; set; }
        public bool HasData { get; set; }
        /// <summary>The cached data of the chart's data table were out of date.</summary>
        public bool CacheExpired { get; set; }
        /// <summary>UTC ticks of the time the data were read.</summary>
        public long AsofTime { get; set; }
        /// <summary>Display text of the time the data were read ("as of" text of exports).</summary>
        public string TempValue { get; set; }
        public string DataTableIID { get; set; }
        public ChartUserSelfInfoIntf ChartUserSelfValue { get; set; }
        /// <summary>The Y axis starts at zero.</summary>
        public bool StarZero { get; set; }
        public bool AutoRefresh { get; set; }
        public bool UseChartPersonal { get; set; }
        public bool FixedColumnsEnabled { get; set; }
        public int FixedColumns { get; set; }
        public ExtensionColumn[] EColumns { get; set; }
        /// <summary>A pie chart is drawn as a doughnut.</summary>
        public bool Doughnut { get; set; }
        public string MapPath { get; set; }
        public string MapPathTitle { get; set; }
        public string YAxisLable { get; set; }
        public string SecondYAxisLable { get; set; }
        /// <summary>IID of the colour scheme the chart is drawn with.</summary>
        public string ColorScheme { get; set; }
        public bool DisplayDataPoints { get; set; }
        public bool DisplayIndividualValues { get; set; }
        /// <summary>Angle the X labels are inclined by.</summary>
        public int DisplayXWithInclinedValue { get; set; }
    }
}
