/*
 * Holds a pivot's caption and description in one language, keyed by ChartPivotIID and ChartIID;
 * unlike ChartPivot, its properties carry no column tags.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartPivotLanguage : FICDataTransferObject
    {
        public string ChartIID { get; set; }
        public string ChartPivotCaption { get; set; }
        public string ChartPivotDescription { get; set; }
        public string ChartPivotIID { get; set; }
        public string IID { get; set; }
        public string LanguageCode { get; set; }
    }
}
