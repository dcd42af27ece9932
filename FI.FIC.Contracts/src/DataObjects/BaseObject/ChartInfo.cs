/*
 * Carries a chart's name, class name, description and creator; the creation time is held twice, as
 * a DateTime and as a string, and nothing here keeps the two in step.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string ChartName { get; set; }
        public string ChartClassName { get; set; }
        public string ChartDescription { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTimeValue { get; set; }
        public string CreateTime { get; set; }
    }
}
