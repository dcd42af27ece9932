using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// One value a drilldown passes on to the target chart, taken from the source named by Src.
    /// </summary>
    public class DrillDownPivot : FICDataTransferObject
    {
        /// <summary>
        /// The name under which a value of the source chart is offered to drilldown expressions:
        /// the kind of source and the field name joined by a dot (for example "X.Region"), with
        /// ".Selected" added for the value the user selected on that axis.
        /// </summary>
        public static string MakeFullName(string name, EDrilldownSrc src, bool selected = false)
        {
            string prefix;
            switch (src)
            {
                case EDrilldownSrc.X:
                case EDrilldownSrc.SXS:
                    prefix = "X";
                    break;
                case EDrilldownSrc.Y:
                case EDrilldownSrc.ScatterYValue:
                    prefix = "Y";
                    break;
                case EDrilldownSrc.ZAsix:
                case EDrilldownSrc.ZValue:
                    prefix = "Z";
                    break;
                case EDrilldownSrc.Pivot:
                case EDrilldownSrc.PivotValue:
                    prefix = "Pivot";
                    break;
                default:
                    prefix = src.ToString();
                    break;
            }
            string fullName = prefix + "." + name;
            return selected ? fullName + ".Selected" : fullName;
        }

        [FIDatatableColumnMapping("DrilldownValue")]
        public string DrilldownValue { get; set; }
        public List<string> DrillDownPivotValue { get; set; }
        [FIDatatableColumnMapping("Src")]
        public EDrilldownSrc Src { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DrillDownIID")]
        public string DrillDownIID { get; set; }
        [FIDatatableColumnMapping("Des")]
        public EDrilldownDes Des { get; set; }
        [FIDatatableColumnMapping("DrilldownValueMode")]
        public int DrilldownValueMode { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("PivotCaption")]
        public string PivotCaption { get; set; }
        [FIDatatableColumnMapping("PivotIID")]
        public string PivotIID { get; set; }
    }
}
