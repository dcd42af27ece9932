/*
 * Holds a cell's value in one language, keyed by LanguageCode with the cell and chart IIDs. Unlike
 * FreeChartCell, none of its properties carries a column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class FreeChartCellLanguage : FICDataTransferObject
    {
        public string LanguageCode { get; set; }
        public string CellValue { get; set; }
        public string CellIID { get; set; }
        public string ChartIID { get; set; }
    }
}
