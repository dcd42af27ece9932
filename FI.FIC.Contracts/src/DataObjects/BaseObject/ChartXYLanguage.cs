/*
 * Holds the caption, description and hyperlink display text of the item named by ChartXYIID in one
 * language, keyed by ChartIID; its properties carry no column tags.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartXYLanguage : FICDataTransferObject
    {
        public string ChartIID { get; set; }
        public string ChartXYCaption { get; set; }
        public string ChartXYDescription { get; set; }
        public string ChartXYIID { get; set; }
        public string HyperlinkDisplayText { get; set; }
        public string IID { get; set; }
        public string LanguageCode { get; set; }
    }
}
