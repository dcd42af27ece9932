/*
 * Extends ChartPivot with a chart pivot's full definition. Mapped columns cover captions, the
 * parameter data table, selection and display flags, relation, value bounds and description.
 * Unmapped lists cover sorts, custom data and language captions.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartPivotStructure : ChartPivot
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("TargetCaption")]
        public string TargetCaption { get; set; }
        public List<ChartSort> Sorts { get; set; }
        [FIDatatableColumnMapping("ParamDTIID")]
        public string ParamDTIID { get; set; }
        [FIDatatableColumnMapping("MultiSelect")]
        public bool MultiSelect { get; set; }
        [FIDatatableColumnMapping("ShowIDValue")]
        public bool ShowIDValue { get; set; }
        public List<string> PivotCustomDatas { get; set; }
        [FIDatatableColumnMapping("PivotRelation")]
        public string PivotRelation { get; set; }
        [FIDatatableColumnMapping("MaxPivotValue")]
        public string MaxPivotValue { get; set; }
        [FIDatatableColumnMapping("MinPivotValue")]
        public string MinPivotValue { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        public List<ChartPivotLanguage> Languages { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("IsInstantSearch")]
        public int IsInstantSearch { get; set; }
    }
}
