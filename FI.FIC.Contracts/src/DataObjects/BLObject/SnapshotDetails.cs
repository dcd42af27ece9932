/*
 * Describes one snapshot inside a job: its source and destination, retry and mail settings, age
 * limit and optional FRS mapping.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class SnapshotDetails : FICDataTransferObject
    {
        /// <summary>
        /// ExecuteCount and RetryCount are plain ints with no bound checked here.
        /// </summary>
        public int ExecuteCount { get; set; }
        public int RetryCount { get; set; }
        public bool MailWhenSucced { get; set; }
        public bool MailWhenFailed { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// SendToFRS and FRSProperties are separate properties, so FRSProperties can be null
        /// whatever the flag says.
        /// </summary>
        public bool SendToFRS { get; set; }
        public EnumAgeUnit AgeUnit { get; set; }
        public int MaxAge { get; set; }
        public string DestDTName { get; set; }
        public string SourceDT { get; set; }
        public string Name { get; set; }
        public string JobID { get; set; }
        public SnapshotToFRS FRSProperties { get; set; }
        /// <summary>
        /// SuccedReceiver and FailReceiver are single strings that sit beside MailWhenSucced and
        /// MailWhenFailed.
        /// </summary>
        public string SuccedReceiver { get; set; }
        public string FailReceiver { get; set; }
        public bool Enabled { get; set; }
        public string Notes { get; set; }
        public string DestDC { get; set; }
        public bool IsPackaged { get; set; }
    }
}
