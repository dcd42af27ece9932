/*
 * Describes one pivot of a chart: the field it works on and a target field, its caption, format,
 * data type and default value, and how its value and options are chosen through ValueMode and
 * OptionMode.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartPivot : FICDataTransferObject
    {
        [FIDatatableColumnMapping("FieldName")]
        public string FieldName { get; set; }
        /// <summary>
        /// NotShowALL, UseDataSource and IsFieldPivot are ints while IsTree is a bool, so the
        /// tagged columns mix both kinds.
        /// </summary>
        [FIDatatableColumnMapping("NotShowALL")]
        public int NotShowALL { get; set; }
        [FIDatatableColumnMapping("Format")]
        public string Format { get; set; }
        [FIDatatableColumnMapping("UseDataSource")]
        public int UseDataSource { get; set; }
        [FIDatatableColumnMapping("DefaultValue")]
        public string DefaultValue { get; set; }
        [FIDatatableColumnMapping("ValueMode")]
        public ChartPivotValueMode ValueMode { get; set; }
        [FIDatatableColumnMapping("OptionMode")]
        public EOptionMode OptionMode { get; set; }
        [FIDatatableColumnMapping("DataType")]
        public int DataType { get; set; }
        [FIDatatableColumnMapping("Caption")]
        public string Caption { get; set; }
        [FIDatatableColumnMapping("IsFieldPivot")]
        public int IsFieldPivot { get; set; }
        [FIDatatableColumnMapping("TargetFieldName")]
        public string TargetFieldName { get; set; }
        [FIDatatableColumnMapping("IsTree")]
        public bool IsTree { get; set; }
    }
}
