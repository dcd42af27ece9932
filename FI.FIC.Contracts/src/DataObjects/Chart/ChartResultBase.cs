using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Base of the results a chart query returns: the chart's identity, pivots and the user's own settings.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartResultBase : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Title { get; set; }
        /// <summary>Name of the chart class (kind of chart), as the export uses it.</summary>
        [DataMember]
        public string ClassName { get; set; }
        /// <summary>IID of the chart class (kind of chart).</summary>
        [DataMember]
        public string ClassIID { get; set; }
        [DataMember]
        public Pivot[] Pivots { get; set; }
        [DataMember]
        public bool HasData { get; set; }
        /// <summary>The cached data of the chart's data table were out of date.</summary>
        [DataMember]
        public bool CacheExpired { get; set; }
        /// <summary>UTC ticks of the time the data were read.</summary>
        [DataMember]
        public long AsofTime { get; set; }
        /// <summary>Display text of the time the data were read ("as of" text of exports).</summary>
        [DataMember]
        public string TempValue { get; set; }
        [DataMember]
        public string DataTableIID { get; set; }
        [DataMember]
        public ChartUserSelfInfoIntf ChartUserSelfValue { get; set; }
        /// <summary>The Y axis starts at zero.</summary>
        [DataMember]
        public bool StarZero { get; set; }
        [DataMember]
        public bool AutoRefresh { get; set; }
        [DataMember]
        public bool UseChartPersonal { get; set; }
        [DataMember]
        public bool FixedColumnsEnabled { get; set; }
        [DataMember]
        public int FixedColumns { get; set; }
        [DataMember]
        public ExtensionColumn[] EColumns { get; set; }
        /// <summary>A pie chart is drawn as a doughnut.</summary>
        [DataMember]
        public bool Doughnut { get; set; }
        [DataMember]
        public string MapPath { get; set; }
        [DataMember]
        public string MapPathTitle { get; set; }
        [DataMember]
        public string YAxisLable { get; set; }
        [DataMember]
        public string SecondYAxisLable { get; set; }
        /// <summary>IID of the colour scheme the chart is drawn with.</summary>
        [DataMember]
        public string ColorScheme { get; set; }
        [DataMember]
        public bool DisplayDataPoints { get; set; }
        [DataMember]
        public bool DisplayIndividualValues { get; set; }
        /// <summary>Angle the X labels are inclined by.</summary>
        [DataMember]
        public int DisplayXWithInclinedValue { get; set; }
    }
}
