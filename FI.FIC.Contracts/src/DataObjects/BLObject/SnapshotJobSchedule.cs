/*
 * Describes a scheduled snapshot job: its time and offset, the SnapshotDetails it holds, and how
 * it recurs through OccursType with daily, weekly and monthly frequency objects.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class SnapshotJobSchedule : FICDataTransferObject
    {
        public string Name { get; set; }
        /// <summary>
        /// JobTime is nullable, so a schedule can exist with no time set.
        /// </summary>
        public DateTime? JobTime { get; set; }
        public string ID { get; set; }
        public SnapshotDetails[] SnapshotList { get; set; }
        public bool Enabled { get; set; }
        public string Notes { get; set; }
        public int Offset { get; set; }
        public EnumOccursType OccursType { get; set; }
        /// <summary>
        /// All three frequency objects can be set at once, and nothing here ties them to
        /// OccursType.
        /// </summary>
        public DailyFrequencyProperties DailyFrequency { get; set; }
        public WeeklyFrequencyProperties WeeklyFrequency { get; set; }
        public MonthlyFrequencyProperties MonthlyFrequency { get; set; }
    }
}
