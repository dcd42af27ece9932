/*
 * Describes one extension column of a chart: a destination chart by DestChartIID or a ColumnURL,
 * with its header, title, order and an int Type. Its scalar values carry column tags, while
 * Details, Filters, ChartExtensionY, UrlParams and ColumnLanguage carry none.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartExtensionColumn : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("DestChartIID")]
        public string DestChartIID { get; set; }
        /// <summary>
        /// ChartExtensionDetail, ChartExtensionFilter and ChartExtensionY each carry
        /// ChartExtensionIID and ChartIID keys, while ChartExtensionY is held singly here rather
        /// than as a list.
        /// </summary>
        public List<ChartExtensionDetail> Details { get; set; }
        public List<ChartExtensionFilter> Filters { get; set; }
        public ChartExtensionY ChartExtensionY { get; set; }
        [FIDatatableColumnMapping("ColumnURL")]
        public string ColumnURL { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        public List<ChartExtensionColumnParamValue> UrlParams { get; set; }
        /// <summary>
        /// SendAuthentication is an int, not a bool, so more than two values fit its column.
        /// </summary>
        [FIDatatableColumnMapping("SendAuthentication")]
        public int SendAuthentication { get; set; }
        [FIDatatableColumnMapping("ColumnHeader")]
        public string ColumnHeader { get; set; }
        [FIDatatableColumnMapping("ColumnTitle")]
        public string ColumnTitle { get; set; }
        [FIDatatableColumnMapping("Type")]
        public int Type { get; set; }
        public List<ChartExtensionColumnLanguage> ColumnLanguage { get; set; }
    }
}
