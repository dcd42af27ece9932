using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A pivot of a chart result: its settings, items and selected values.
    /// </summary>
    [Serializable]
    public class Pivot
    {
        public string IID { get; set; }
        public string Caption { get; set; }
        public PivotType Type { get; set; }
        public ChartPivotValueMode PivotType { get; set; }
        /// <summary>Where the pivot is shown; 1: above the chart.</summary>
        public int Position { get; set; }
        public string Column { get; set; }
        public int DataType { get; set; }
        public string Format { get; set; }
        public string UseTimeZone { get; set; }
        public DisplayFlag DisplayField { get; set; }
        public string DefaultValue { get; set; }
        public string[] SelectedValues { get; set; }
        public string[] SelectedDisplayValues { get; set; }
        public bool AllowMultiSelect { get; set; }
        public bool IsMulting { get; set; }
        public int IsInstantSearch { get; set; }
        public bool UseDataSource { get; set; }
        public bool ShowAll { get; set; }
        public bool Visible { get; set; }
        public string SelectCaption { get; set; }
        public string[] Level { get; set; }
        public string SelectedLevel { get; set; }
        public PivotItem[] PivotItemList { get; set; }
        public PivotItem[] PivotOtherItemList { get; set; }
    }
}
