/*
 * Describes one pivot of a chart result: its kind and value mode, the column and format it works
 * on, what is selected, and the item trees offered for choice.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A pivot of a chart result: its settings, items and selected values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Pivot : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public PivotType Type { get; set; }
        /// <summary>
        /// The property named PivotType is a ChartPivotValueMode; the PivotType enum itself is held
        /// by Type above.
        /// </summary>
        [DataMember]
        public ChartPivotValueMode PivotType { get; set; }
        /// <summary>Where the pivot is shown; 1: above the chart.</summary>
        [DataMember]
        public int Position { get; set; }
        [DataMember]
        public string Column { get; set; }
        [DataMember]
        public int DataType { get; set; }
        [DataMember]
        public string Format { get; set; }
        /// <summary>
        /// UseTimeZone is a string, not a bool.
        /// </summary>
        [DataMember]
        public string UseTimeZone { get; set; }
        [DataMember]
        public DisplayFlag DisplayField { get; set; }
        [DataMember]
        public string DefaultValue { get; set; }
        [DataMember]
        public string[] SelectedValues { get; set; }
        /// <summary>
        /// SelectedDisplayValues is a separate array; nothing here keeps it the same length or
        /// order as SelectedValues.
        /// </summary>
        [DataMember]
        public string[] SelectedDisplayValues { get; set; }
        [DataMember]
        public bool AllowMultiSelect { get; set; }
        [DataMember]
        public bool IsMulting { get; set; }
        /// <summary>
        /// IsInstantSearch is an int, while the neighbouring switches are bools.
        /// </summary>
        [DataMember]
        public int IsInstantSearch { get; set; }
        [DataMember]
        public bool UseDataSource { get; set; }
        [DataMember]
        public bool ShowAll { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        [DataMember]
        public string SelectCaption { get; set; }
        [DataMember]
        public string[] Level { get; set; }
        [DataMember]
        public string SelectedLevel { get; set; }
        /// <summary>
        /// Both item lists are trees through PivotItem.Children; each item starts visible because
        /// PivotItem.Visible defaults to true.
        /// </summary>
        [DataMember]
        public PivotItem[] PivotItemList { get; set; }
        [DataMember]
        public PivotItem[] PivotOtherItemList { get; set; }
    }
}
