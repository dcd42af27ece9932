/*
 * Links a chart to a message it subscribes to, by their IIDs.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class SubscribeMessage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// ChartIID is tagged with column ChartID, and MessageIID with MessageID, so these property
        /// names differ from their column names.
        /// </summary>
        [FIDatatableColumnMapping("ChartID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("MessageID")]
        public string MessageIID { get; set; }
    }
}
