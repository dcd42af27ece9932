/*
 * Records one job run for a snapshot: names and IDs, scheduled and actual times, and the outcome.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class JobLog : FICDataTransferObject
    {
        public string SnapshotID { get; set; }
        public string SnapshotName { get; set; }
        public string JobID { get; set; }
        public string JobName { get; set; }
        public DateTime? JobTime { get; set; }
        public DateTime? ActualTime { get; set; }
        /// <summary>
        /// IsAutoExecute and Succed are ints, not bools. JobTime and ActualTime may be null.
        /// </summary>
        public int IsAutoExecute { get; set; }
        public int Succed { get; set; }
        public string ErrorMsg { get; set; }
        public int ID { get; set; }
    }
}
