/*
 * Describes a daily recurrence. Unset enums read as 0, so FrequencyType defaults to OccursOnce and
 * OccursNumUnit defaults to Hour.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DailyFrequencyProperties : FICDataTransferObject
    {
        public EnumDailyFrequencyType FrequencyType { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? OnceOccursTime { get; set; }
        /// <summary>
        /// A bare count: 30 pairs with Minute or Hour, taken from OccursNumUnit.
        /// </summary>
        public int OccursNum { get; set; }
        public EnumOccursNumUnit OccursNumUnit { get; set; }
    }
}
