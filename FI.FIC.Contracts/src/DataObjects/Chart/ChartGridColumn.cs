/*
 * Describes one column of a grid chart result. It gives captions, the field and expression field
 * it shows, its ChartXYZFlag type and alignment, and its database type, format and time zone
 * setting. It also holds visibility, width, filtering, URL and total flags, and sort and order
 * values. ChartGridRow carries the matching rows as DisplayData arrays.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A column of a grid chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartGridColumn : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public string KeyCaption { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string ExpressionFieldName { get; set; }
        [DataMember]
        public ChartXYZFlag Type { get; set; }
        [DataMember]
        public ColumnHorizontalAlignment Alignment { get; set; }
        [DataMember]
        public DBDataType DBDataType { get; set; }
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public string UseTimeZone { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        /// <summary>
        /// Width is a decimal, so fractional widths pass through unchanged.
        /// </summary>
        [DataMember]
        public decimal Width { get; set; }
        /// <summary>
        /// CanFilter and IsURL are ints while Visible and TotalColumn are bools. These two flags
        /// are therefore not limited to two states by their type.
        /// </summary>
        [DataMember]
        public int CanFilter { get; set; }
        [DataMember]
        public string ZValue { get; set; }
        [DataMember]
        public int ClockFormat { get; set; }
        [DataMember]
        public string ColumnBackColor { get; set; }
        [DataMember]
        public int IsURL { get; set; }
        [DataMember]
        public string HyperlinkDisplayText { get; set; }
        /// <summary>
        /// Marks a total column; on the total row, ChartGridRow.Structure carries the JSON of the
        /// total columns.
        /// </summary>
        [DataMember]
        public bool TotalColumn { get; set; }
        /// <summary>
        /// Sort and OrderIndex are separate ints: one for the column's sorting, one for its place
        /// among the columns.
        /// </summary>
        [DataMember]
        public int Sort { get; set; }
        [DataMember]
        public int OrderIndex { get; set; }
    }
}
