/*
 * Marks which weekdays a weekly schedule runs on, with one bool per day from Monday to Sunday. Any
 * mix can be set, including none or all seven.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class WeeklyFrequencyProperties : FICDataTransferObject
    {
        public bool OccursOnMonday { get; set; }
        public bool OccursOnTuesday { get; set; }
        public bool OccursOnWednesday { get; set; }
        public bool OccursOnThursday { get; set; }
        public bool OccursOnFriday { get; set; }
        public bool OccursOnSaturday { get; set; }
        public bool OccursOnSunday { get; set; }
    }
}
