/*
 * Holds one target line of a scatter plot: its name, colour, line style, visibility and weight.
 * Each property is tagged with a column attribute of the same name.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ScatterTargetStructure : FICDataTransferObject
    {
        [FIDatatableColumnMapping("Name")]
        public string Name { get; set; }
        [FIDatatableColumnMapping("Color")]
        public int Color { get; set; }
        /// <summary>
        /// LineStyle and Weight are plain ints, and no range is checked here.
        /// </summary>
        [FIDatatableColumnMapping("LineStyle")]
        public int LineStyle { get; set; }
        [FIDatatableColumnMapping("Visible")]
        public bool Visible { get; set; }
        [FIDatatableColumnMapping("Weight")]
        public int Weight { get; set; }
    }
}
