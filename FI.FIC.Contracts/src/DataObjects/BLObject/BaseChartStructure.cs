/*
 * Holds a large set of plain settable properties on top of ChartItem, with no logic of its own.
 * Every list starts as null, every int as 0, every bool as false and each DateTime as
 * DateTime.MinValue until a caller assigns it.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class BaseChartStructure : ChartItem
    {
        public GaugeValueSetting GaugeValueSetting { get; set; }
        /// <summary>
        /// YS and SXS share the ChartY element type, XS holds ChartX items, and SeriesName is a
        /// single ChartX.
        /// </summary>
        public List<ChartY> YS { get; set; }
        public bool PivotLinkage { get; set; }
        public List<ChartPivotStructure> Pivots { get; set; }
        public string URL { get; set; }
        public string StockCode { get; set; }
        public List<ChartFilter> Filters { get; set; }
        public string YAxisLable { get; set; }
        public string SecondYAxisLable { get; set; }
        public List<FreeChartCell> FCells { get; set; }
        public List<ChartExtensionColumn> EColumns { get; set; }
        public string DefaultY { get; set; }
        /// <summary>
        /// The ChartSortType value and the Sorts list are separate properties, and nothing here
        /// keeps them consistent.
        /// </summary>
        public ChartSortType ChartSortType { get; set; }
        public List<ChartSort> Sorts { get; set; }
        public List<ChartX> XS { get; set; }
        public string ColorScheme { get; set; }
        public int CreateXByPivot { get; set; }
        public int MaxRecCount { get; set; }
        public string MapPath { get; set; }
        public string MapPathTitle { get; set; }
        public string ChartDescription { get; set; }
        public List<ChartDrillDown> DrillDowns { get; set; }
        public ChartZ Z { get; set; }
        public ChartTargetYStructure TargetY { get; set; }
        public ChartX SeriesName { get; set; }
        public List<ChartY> SXS { get; set; }
        /// <summary>
        /// Same name and type as the property on Alert, which is another subclass of ChartItem.
        /// </summary>
        public List<SubscribeMessage> SubscribeMessages { get; set; }
        public DateTime CreateTime { get; set; }
        public List<ChartParamValue> ParamValues { get; set; }
        public ChartTotalRowStructure TotalRow { get; set; }
        public List<FreeChartColumn> FColumns { get; set; }
        public List<FreeChartRow> FRows { get; set; }
        public List<ChartLanguage> Languages { get; set; }
        public string ChartTitle { get; set; }
        public string DynamicYMatchField { get; set; }
        /// <summary>
        /// CreateTime and ModifyTime are independent values, and nothing here keeps ModifyTime at
        /// or after CreateTime.
        /// </summary>
        public DateTime ModifyTime { get; set; }
        public int FixedColumns { get; set; }
        public List<ScatterTargetStructure> Targets { get; set; }
        public List<ScatterPlotStyle> XYStyles { get; set; }
        public bool IsShowLabel { get; set; }
    }
}
