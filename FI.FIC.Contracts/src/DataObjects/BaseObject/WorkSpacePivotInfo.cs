/*
 * Carries a workspace pivot: its caption, the type of its values, its data type and data source,
 * and its display and selection options. It also holds its links to chart or board pivots,
 * captions per language, the selected values and its pivot items.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WorkSpacePivotInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string Caption { get; set; }
        public bool AllowMultiSelect { get; set; }
        public ChartPivotValueMode PivotType { get; set; }
        public int DataType { get; set; }
        public string DataSourceIID { get; set; }
        public bool ShowAll { get; set; }
        public int ShowIDValue { get; set; }
        public int UseGlobalFilter { get; set; }
        /// <summary>
        /// The Chart qualifier picks the Chart namespace's WorkspacePivotRelation. An unqualified
        /// name here would bind to the BaseObject type of the same name.
        /// </summary>
        public Chart.WorkspacePivotRelation[] Relations { get; set; }
        /// <summary>
        /// Holds WorkspacePivotLanguage rows, each pairing a language code with the pivot's caption
        /// in that language.
        /// </summary>
        public List<WorkspacePivotLanguage> Languages { get; set; }
        public string[] SelectedValues { get; set; }
        public bool IsMulting { get; set; }
        public Chart.PivotItem[] PivotItemList { get; set; }
        public string DefaultValue { get; set; }
    }
}
